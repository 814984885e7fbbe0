using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

#region Assertions
#endregion

/// <summary>
/// Builds render texture setups on demand from prefabs instead of collecting child setups, so one
/// rendering type can have several instances, addressed by duplicateIndex.
/// </summary>
public class InstantiatingRenderTextureManager : RenderTextureManager
{
    #region Member variables

    /// <summary>
    /// Lists of BaseRenderTextureSetups keyed by their rendering type
    /// </summary>
    private Dictionary<string, List<BaseRenderTextureSetup>> m_renderTextureSetups = new Dictionary<string, List<BaseRenderTextureSetup>>();

    /// <summary>
    /// World-space offset vector which is multiplied by the number of setups already active 
    /// </summary>
    [SerializeField]
    private Vector3 m_setupOffsetVector = new Vector3(10.0f, 0.0f, 0.0f);

    /// <summary>
    /// List of setup prefabs which get instantiated and used if necessary; all possible types must be added as prefabs
    /// </summary>
    [SerializeField]
    private List<BaseRenderTextureSetup> m_renderTextureSetupPrefabs = new List<BaseRenderTextureSetup>();

    #endregion

    #region Initialization methods

    /// <summary>
    /// Replaces the base Awake without calling it, so the base list of child setups stays empty and
    /// every setup here comes from m_renderTextureSetupPrefabs.
    /// </summary>
    protected override void Awake()
    {
        // Ensure that this gameobject is not destroyed between scene loads
        DontDestroyOnLoad(gameObject);
    }

    #endregion

    #region RenderTextureManager methods

    /// <summary>
    /// If the setup at duplicateIndex is missing, every prefab matching the type is instantiated,
    /// appended and given the content. Calls for an index beyond the next one may need several
    /// calls before that index exists.
    /// </summary>
    public override void RenderContent(string renderingType, int duplicateIndex, List<ContentNameAndModelPair> contentList, RawImage targetContainer)
    {
        // Attempt to get the list of managed render texture setups for the given type
        List<BaseRenderTextureSetup> setups = null;
        // A setup counts as present only if the list for this type holds more than duplicateIndex
        // entries.
        if (m_renderTextureSetups.TryGetValue(renderingType, out setups) && setups.Count > duplicateIndex)
        {
            // All necessary setups found, pass on content
            setups[duplicateIndex].RenderContent(renderingType, contentList, targetContainer);
            return;
        }

        // If we are here, the necessary setups are not yet present; instantiate all setups for this rendering type 
        foreach (BaseRenderTextureSetup setupPrefab in m_renderTextureSetupPrefabs)
        {
            if (!setupPrefab.IsOfRenderingType(renderingType))
            {
                // Not the correct prefab for the rendering type
                continue;
            }

            // Ensure that the necessary collections are created
            if (!m_renderTextureSetups.ContainsKey(renderingType))
            {
                // The key is added only once a matching prefab exists, so a type without a prefab
                // never gets an entry.
                m_renderTextureSetups.Add(renderingType, new List<BaseRenderTextureSetup>());
            }
            BaseRenderTextureSetup instantiatedSetup = Instantiate(setupPrefab);
            if (instantiatedSetup == null)
            {
                continue;
            }

            // Move the new setup to the appropriate world position depending on the number of setups already in use
            m_renderTextureSetups[renderingType].Add(instantiatedSetup);
            // Parenting keeps the setup alive across scene loads together with this object.
            // SetParent keeps the world position, so the offset below stays in world space.
            instantiatedSetup.transform.SetParent(transform);
            // The count covers setups of all types and includes the one just added. With the
            // default offset (10,0,0) and two setups already present, the new one moves by
            // (30,0,0) from its prefab position.
            int numberOfUsedSertups = 0;
            foreach (List<BaseRenderTextureSetup> setupsForType in m_renderTextureSetups.Values)
            {
                numberOfUsedSertups += setupsForType.Count;
            }
            instantiatedSetup.transform.position += (m_setupOffsetVector * numberOfUsedSertups);

            // Show content
            instantiatedSetup.RenderContent(renderingType, contentList, targetContainer);
        }
    }

    /// <summary>
    /// Routes the plain overload to index 0. This is required because the base plain overload would
    /// otherwise call back into the indexed one.
    /// </summary>
    public override void RenderContent(string renderingType, List<ContentNameAndModelPair> contentList, RawImage targetContainer)
    {
        // @pre Deprecated method is supposed to be overridden
        RenderContent(renderingType, 0, contentList, targetContainer);
    }

    public override void StopRenderContent(string renderingType, int duplicateIndex)
    {
        List<BaseRenderTextureSetup> setups = null;
        if (m_renderTextureSetups.TryGetValue(renderingType, out setups))
        {
            // An index with no setup is ignored.
            if (setups.Count <= duplicateIndex)
            {
                return;
            }
            setups[duplicateIndex].StopRenderContent(renderingType);
        }
    }

    public override void StopRenderContent(string renderingType)
    {
        // @pre Deprecated method is supposed to be overridden
        StopRenderContent(renderingType, 0);
    }

    public override List<GameObject> GetRenderedContent(string renderingType, int duplicateIndex)
    {
        List<BaseRenderTextureSetup> setups = null;
        if (m_renderTextureSetups.TryGetValue(renderingType, out setups))
        {
            // Always returns a list, empty for an unknown type or index.
            return setups.Count <= duplicateIndex ? new List<GameObject>() : setups[duplicateIndex].GetRenderedContent(renderingType);
        }

        return new List<GameObject>();
    }

    public override List<GameObject> GetRenderedContent(string renderingType)
    {
        // @pre Deprecated method is supposed to be overridden
        return GetRenderedContent(renderingType, 0);
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame. The dictionary is cleared at once, so the next
    /// RenderContent instantiates fresh setups.
    /// </summary>
    public override void ClearRenderTextures()
    {
        // Destroy all instantiated setups
        foreach (KeyValuePair<string, List<BaseRenderTextureSetup>> pair in m_renderTextureSetups)
        {
            foreach (BaseRenderTextureSetup setup in pair.Value)
            {
                Destroy(setup.gameObject);
            }
        }

        // Clear all setup structures
        m_renderTextureSetups.Clear();
    }

    #endregion
}
