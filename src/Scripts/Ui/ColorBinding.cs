/*
 * Applies a colour from the shared ColorReferences asset to the Graphic on this object, also in
 * edit mode. Awake caches the Graphic and, if the static accessor initializes, applies the colour.
 * m_SelectedIndex holds a stored entry index, which is turned into a list position through the
 * accessor's m_Indexes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("Chimera/Color Binding")]
[DisallowMultipleComponent, ExecuteInEditMode]
public class ColorBinding : MonoBehaviour
{
    #region SerializeFields
    /// <summary>
    /// Holds a ColorData m_Index value, not a list position; -1 or any value missing from the list
    /// falls back to the first colour.
    /// </summary>
    [SerializeField]
    public int m_SelectedIndex = -1;
    #endregion

    #region Private Variables
    // Cached ImageTargets
    private Graphic m_targetGraphic;
    // ColorReferences container
    private ColorReferences m_colorReferences;
    #endregion

    #region MonoBehaviour
    // Use this for initialization
    void Awake()
    {
        m_targetGraphic = GetComponent<Graphic>();

        if (m_targetGraphic == null)
        {
            Debug.LogWarning(GetType() + " - Awake: There is no Text/Image/RawImage component attached!", gameObject);
            return;
        }

        // Initialize clears and rebuilds the accessor's shared lists, so this happens in each
        // binding's Awake.
        if (ColorReferencesAccessor.Initialize())
            UpdateColor();
    }
    #endregion

    #region Public Methods
    public void UpdateColor(int index = -1)
    {
        if (ColorReferencesAccessor.m_ColorReferences == null)
            return;

        m_colorReferences = ColorReferencesAccessor.m_ColorReferences;

        if (m_targetGraphic != null && m_colorReferences.m_ColorDatas.Count > 0)
        {
            // Example: m_Indexes [5, 9, 2] and m_SelectedIndex 9 give position 1, while 7 gives -1
            // and so 0. An explicit index argument is used as a position directly.
            if (index == -1)
            {
                // Searches for the real list index
                index = ColorReferencesAccessor.m_Indexes.IndexOf(m_SelectedIndex);

                // If the index was not found 0 will be used as the default reference
                if (index < 0)
                    index = 0;
            }

            if (m_targetGraphic is TextMeshProUGUI)
                (m_targetGraphic as TextMeshProUGUI).color = m_colorReferences.m_ColorDatas[index].m_Color;
            else
                m_targetGraphic.color = m_colorReferences.m_ColorDatas[index].m_Color;
        }
    }
    #endregion
}
