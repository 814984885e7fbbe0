using TMPro;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent, AddComponentMenu("Chimera/Text Style Binding"), ExecuteInEditMode]
public class TextStyleBinding : MonoBehaviour
{
    #region SerializeFields
    [SerializeField]
    public int m_SelectedIndex = -1;
    #endregion

    #region Private Variables
    // Cached Text
    private TextMeshProUGUI m_targetText;
    // TextStyleReferences container
    private TextStyleReferences m_textStyleReferences;
    // Region index in case we have more than one pallet available
    private int m_regionIndex;
    // store the language that is being used to update text asset
    private string m_currentLanguage;
    //TextStyleBinding on game object with some text that is always the same at the spoken language
    private GameObject m_dynamicTextInstance;
    //string refers to the language that was already used to update the TextStyle
    private HashSet<string> m_dynamicTextLanguages = new HashSet<string>();
    #endregion

    #region MonoBehaviour
    // Use this for initialization
    void Awake()
    {
        m_targetText = GetComponent<TextMeshProUGUI>();

        if (m_targetText == null)
        {
            Debug.LogWarning(GetType() + " - Awake: There is no TextMeshProUGUI component attached!", gameObject);
            return;
        }

        // Awake always initializes region 0; OnEnable, which runs after Awake, reinitializes when
        // the used region differs.
        if (TextStyleReferencesAccessor.Initialize(0))
            UpdateTextStyle();
    }

    // Update is called when the text style bind is enable
    void OnEnable()
    {
        // Update the text style in the case the region has changed
        if (m_regionIndex != TextStyleReferencesAccessor.GetUsedRegionIndex())
        {
            if (TextStyleReferencesAccessor.Initialize(TextStyleReferencesAccessor.GetUsedRegionIndex()))
            {
                UpdateTextStyle();
            }
        }
    }
    #endregion

    #region Public Methods
    public void UpdateTextStyle(int index = -1)
    {
        if (TextStyleReferencesAccessor.m_TextStyleReferences == null)
            return;

        m_textStyleReferences = TextStyleReferencesAccessor.m_TextStyleReferences;
        m_regionIndex = TextStyleReferencesAccessor.GetUsedRegionIndex();

        // m_regionIndex must be a valid index into m_TextStyleRegions, or this throws.
        if (m_targetText != null && m_textStyleReferences.m_TextStyleRegions[m_regionIndex].m_TextStyleDatas.Count > 0)
        {
            if (index == -1)
            {
                // Searches for the real list index
                index = TextStyleReferencesAccessor.m_Indexes.IndexOf(m_SelectedIndex);

                // If the index was not found 0 will be used as the default reference
                if (index < 0)
                    index = 0;
            }

            TextStyleData textStyleData = m_textStyleReferences.m_TextStyleRegions[m_regionIndex].m_TextStyleDatas[index];

            //look for the font in the resources
            if (textStyleData.m_Font == null && !string.IsNullOrEmpty(textStyleData.m_FontPath))
            {
                // Drops the first 17 characters and then the extension; the path must be longer
                // than 17 characters and contain a '.', or Substring or Remove throws.
                string fontPath = textStyleData.m_FontPath.Substring(17);

                // Is used Resources.Load in order to always keep the asset in memory
                fontPath = fontPath.Remove(fontPath.LastIndexOf('.')); // removes extension at the end of name;
                // The loaded font is stored on the shared style data, so later bindings using the
                // same style skip the load.
                textStyleData.m_Font = Resources.Load(fontPath, typeof(TMP_FontAsset)) as TMP_FontAsset;
            }
            if (textStyleData.m_Font != null)
                m_targetText.font = textStyleData.m_Font;
            else if (TextStyleReferencesAccessor.HasAssetLoadingFunction() && TextStyleReferencesAccessor.Initialize(TextStyleReferencesAccessor.GetUsedRegionIndex()))
            {
                UpdateTextStyle();
                return;
            }

            //look for the material in the resources
            if (textStyleData.m_FontMaterial == null && !string.IsNullOrEmpty(textStyleData.m_MaterialPath))
            {
                // Same fixed 17-character prefix and extension stripping as the font path, with
                // the same length and '.' requirements.
                string materialPath = textStyleData.m_MaterialPath.Substring(17);

                // Is used Resources.Load in order to always keep the asset in memory
                materialPath = materialPath.Remove(materialPath.LastIndexOf('.')); // removes extension at the end of name;

                textStyleData.m_FontMaterial = Resources.Load(materialPath, typeof(Material)) as Material;
            }
            if (textStyleData.m_FontMaterial != null)
                m_targetText.fontSharedMaterial = textStyleData.m_FontMaterial;
            else if (TextStyleReferencesAccessor.HasAssetLoadingFunction() && TextStyleReferencesAccessor.Initialize(TextStyleReferencesAccessor.GetUsedRegionIndex()))
            {
                UpdateTextStyle();
                return;
            }

            // m_UpperCase adds the UpperCase flag to whichever weight and slant is chosen.
            switch (textStyleData.m_FontStyle)
            {
                case FontStyle.Normal:
                    if (!textStyleData.m_UpperCase)
                        m_targetText.fontStyle = FontStyles.Normal;
                    else
                        m_targetText.fontStyle = FontStyles.UpperCase;
                    break;
                case FontStyle.Bold:
                    if (!textStyleData.m_UpperCase)
                        m_targetText.fontStyle = FontStyles.Bold;
                    else
                        m_targetText.fontStyle = FontStyles.UpperCase | FontStyles.Bold;
                    break;
                case FontStyle.Italic:
                    if (!textStyleData.m_UpperCase)
                        m_targetText.fontStyle = FontStyles.Italic;
                    else
                        m_targetText.fontStyle = FontStyles.UpperCase | FontStyles.Italic;
                    break;
                case FontStyle.BoldAndItalic:
                    if (!textStyleData.m_UpperCase)
                        m_targetText.fontStyle = FontStyles.Italic | FontStyles.Bold;
                    else
                        m_targetText.fontStyle = FontStyles.UpperCase | FontStyles.Italic | FontStyles.Bold;
                    break;
            }
            // With autosizing on, the text shrinks from m_FontSize down to m_MinSize; with the
            // defaults, 24 and 12, it renders between 12 and 24.
            m_targetText.fontSize = m_targetText.fontSizeMax = textStyleData.m_FontSize;
            m_targetText.fontSizeMin = textStyleData.m_MinSize;
            m_targetText.characterSpacing = textStyleData.m_CharacterSpacing;
            m_targetText.lineSpacing = textStyleData.m_LineSpacing;
            m_targetText.paragraphSpacing = textStyleData.m_ParagraphSpacing;
            m_targetText.enableAutoSizing = true; //AutoSize should always be enabled so the localization process doesn't overlflow the text, it is overwritten by the fontSizeMin and fontSizeMax variables.
        }
    }
    #endregion
}
