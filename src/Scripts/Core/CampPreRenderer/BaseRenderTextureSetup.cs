/*
 * Base for a render setup component that answers only to its own serialized rendering type. The
 * typed public calls compare the caller's type with m_renderingType and forward to the abstract
 * hooks only on a match. On a mismatch they do nothing, or return a new empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class BaseRenderTextureSetup: MonoBehaviour
{
    #pragma warning disable
	[SerializeField]
	protected string m_renderingType;

	public bool IsOfRenderingType(string renderType)
	{
		return m_renderingType == renderType;
	}

	public void RenderContent(string renderingType, List<ContentNameAndModelPair> contentList, RawImage targetContainer)
	{
		if(m_renderingType != renderingType)
		{
			return;
		}

		RenderContentForSetup(contentList, targetContainer);
	}

	public void StopRenderContent(string renderingType)
	{
		if(m_renderingType != renderingType)
		{
			return;
		}

		StopRenderContentForSetup();
	}

	public List<GameObject> GetRenderedContent(string renderingType)
	{
		if(m_renderingType != renderingType)
		{
			return new List<GameObject>();
		}

		return GetRenderedContentForSetup();
	}

	/// <summary>
	/// Unlike the typed overload, this stops rendering whatever type is requested.
	/// </summary>
	public void StopRenderContent()
	{
		StopRenderContentForSetup();
	}

	protected abstract List<GameObject> GetRenderedContentForSetup();

	protected abstract void RenderContentForSetup(List<ContentNameAndModelPair> contentList, RawImage targetContainer);

	protected abstract void StopRenderContentForSetup();
}
