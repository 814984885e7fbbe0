using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

#region Assertions
#endregion

/// <summary>
/// One item of content handed to the setups: a display name and an untyped model.
/// </summary>
public class ContentNameAndModelPair
{
    #region Public member variables

    public string ContentName;
    public object Model;

    #endregion

    #region Constructor

    public ContentNameAndModelPair(string name, object model)
    {
        ContentName = name;
        Model = model;
    }

    #endregion
}

/// <summary>
/// Passes every call on to all setups found below it. The plain and the duplicateIndex overloads
/// call each other here, so a subclass that overrides a plain overload to call the indexed one must
/// also override the indexed one.
/// </summary>
public class RenderTextureManager : MonoBehaviour
{
    #region Member variables

    /// <summary>
    /// List of available render texture setups
    /// </summary>
    private List<BaseRenderTextureSetup> m_renderTextureSetups = new List<BaseRenderTextureSetup>();

    #endregion

    #region Initialization methods

    /// <summary>
    /// includeInactive is true, so disabled child setups are collected too. A subclass that
    /// overrides Awake without calling base collects none.
    /// </summary>
    protected virtual void Awake()
    {
        // Ensure that this gameobject is not destroyed between scene loads
        DontDestroyOnLoad(gameObject);

        // Get child render texture setups
        BaseRenderTextureSetup[] childSetups = GetComponentsInChildren<BaseRenderTextureSetup>(true);
        foreach (BaseRenderTextureSetup childSetup in childSetups)
        {
            m_renderTextureSetups.Add(childSetup);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Pass on content for rendering to the target image
    /// </summary>
    /// <param name="renderingType">Type of rendering setup which should be used</param>
    /// <param name="duplicateIndex">In case of multiple possible instances of the rendering type, index of which to use</param>
    /// <param name="contentList">List of name / model pairs for content to be shown</param>
    /// <param name="targetContainer">Target to which to apply the render texture material</param>
    public virtual void RenderContent(string renderingType, int duplicateIndex, List<ContentNameAndModelPair> contentList, RawImage targetContainer)
    {
        // @pre Child implementation of new method is supposed to override this
        RenderContent(renderingType, contentList, targetContainer);
    }

    /// <summary>
    /// Pass on content for rendering to the target image
    /// </summary>
    /// <param name="renderingType">Type of rendering setup which should be used</param>
    /// <param name="contentList">List of name / model pairs for content to be shown</param>
    /// <param name="targetContainer">Target to which to apply the render texture material</param>
    public virtual void RenderContent(string renderingType, List<ContentNameAndModelPair> contentList, RawImage targetContainer)
    {
        // Find the appropriate setup for the rendering type
        foreach (BaseRenderTextureSetup setup in m_renderTextureSetups)
        {
            // Every collected setup receives the call together with the rendering type; no
            // filtering by type happens here.
            setup.RenderContent(renderingType, contentList, targetContainer);
        }
    }

    /// <summary>
    /// Stop rendering all rendering types
    /// </summary>
    public virtual void StopRenderAllContent()
    {
        // Uses the setups' parameterless stop, which is not tied to a rendering type.
        foreach (BaseRenderTextureSetup setup in m_renderTextureSetups)
        {
            setup.StopRenderContent();
        }
    }

    /// <summary>
    /// Stop rendering content for the specified rendering type; also used to reset setups so incoming changes can be applied
    /// </summary>
    /// <param name="renderingType">Type of rendering setup to stop</param>
    /// <param name="duplicateIndex">In case of multiple possible instances of the rendering type, index of which to use</param>
    public virtual void StopRenderContent(string renderingType, int duplicateIndex)
    {
        // @pre Child implementation of new method is supposed to override this
        StopRenderContent(renderingType);
    }

    /// <summary>
    /// Stop rendering content for the specified rendering type; also used to reset setups so incoming changes can be applied
    /// </summary>
    /// <param name="renderingType">Type of rendering setup to stop</param>
    public virtual void StopRenderContent(string renderingType)
    {
        foreach (BaseRenderTextureSetup setup in m_renderTextureSetups)
        {
            setup.StopRenderContent(renderingType);
        }
    }

    /// <summary>
    /// Gets the gameobjects which are currently used for rendering within the respective setup
    /// </summary>
    /// <param name="renderingType">Type of rendering setup whoose render content should be returned</param>
    /// <param name="duplicateIndex">In case of multiple possible instances of the rendering type, index of which to use</param>
    /// <returns>List of active and rendered gameobjects</returns>
    public virtual List<GameObject> GetRenderedContent(string renderingType, int duplicateIndex)
    {
        // The base ignores duplicateIndex and merges the content of all setups.
        return GetRenderedContent(renderingType);
    }

    /// <summary>
    /// Gets the gameobjects which are currently used for rendering within the respective setup
    /// </summary>
    /// <param name="renderingType">Type of rendering setup whoose render content should be returned</param>
    /// <returns>List of active and rendered gameobjects</returns>
    public virtual List<GameObject> GetRenderedContent(string renderingType)
    {
        // The result is empty, never null, when there are no setups.
        List<GameObject> result = new List<GameObject>();
        foreach (BaseRenderTextureSetup setup in m_renderTextureSetups)
        {
            result.AddRange(setup.GetRenderedContent(renderingType));
        }
        return result;
    }

    /// <summary>
    /// Clears all render textures so that new content can be rendered
    /// </summary>
    public virtual void ClearRenderTextures()
    {
        // Can be implemented in children if supported
    }

    #endregion
}
