/*
 * Assigns a sorting layer and order to a list of renderers at start, and drives the shader float
 * "_Alpha" on their shared materials. Each frame it watches an optional CanvasGroup and, whenever
 * its alpha changes, writes that alpha scaled by m_maxAlpha. Separately, Fade can play the fade-in
 * or fade-out curve over the curve's own length, clamped to m_maxAlpha. Because sharedMaterial is
 * written, every object using those materials sees the same alpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SetSortingLayer : MonoBehaviour
{
	[SerializeField]
	private int m_sortingOrder;
	[SerializeField]
	private string m_sortingLayer;
	[SerializeField]
	private List<Renderer> m_renderer;
	[SerializeField]
	private CanvasGroup m_canvasGroup;

	[SerializeField, Header ("Values for fade between World and Chapter maps")]
	private bool m_useFadeCurves;
	[SerializeField]
	private AnimationCurve m_fadeIn;
	[SerializeField]
	private AnimationCurve m_fadeOut;
	[SerializeField]
	private float m_maxAlpha = 1.0f;

	/// <summary>
	/// Last canvas alpha seen; it starts at 0, so a group that is already at alpha 0 triggers no
	/// write until its alpha changes.
	/// </summary>
	private float m_tempCanvasAlpha;
	private float m_tempAlpha;
	private float m_combineAlpha = 1.0f;

	void Start()
	{
		SetSorting();
	}

	void OnEnable()
	{
		if (RefreshTempCanvasAlpha ())
		{
			m_combineAlpha = m_tempAlpha * m_maxAlpha;
			FadeAlpha ();
		}
	}

	void Update()
	{
		if (m_canvasGroup == null)
		{
			return;
		}
		if (RefreshTempCanvasAlpha ())
		{
			m_combineAlpha = m_tempAlpha * m_maxAlpha;
			FadeAlpha ();
		}
	}

	/// <summary>
	/// The fade length is the time of the curve's last key, so the curve needs at least one key; a
	/// curve whose last key is at 0.5 gives 0.5 seconds.
	/// </summary>
	public float GetFadeInDuration ()
	{
		return m_fadeIn.keys[m_fadeIn.keys.Length - 1].time;
	}

	public float GetFadeOutDuration ()
	{
		return m_fadeOut.keys[m_fadeOut.keys.Length - 1].time;
	}

	private void SetSorting()
	{
		if (m_renderer == null)
		{
			return;
		}
		for (int i = 0; i < m_renderer.Count; i++)
		{
			if (m_renderer[i] == null)
			{
				return;
			}
			m_renderer[i].sortingLayerName = m_sortingLayer;
			m_renderer[i].sortingOrder = m_sortingOrder;
		}
		return;
	}

	private bool RefreshTempCanvasAlpha ()
	{
		if (m_canvasGroup == null)
		{
			return false;
		}
		if (m_tempAlpha != m_canvasGroup.alpha)
		{
			m_tempAlpha = m_canvasGroup.alpha;
			return true;
		}
		return false;
	}

	private void FadeAlpha ()
	{
		if (m_renderer == null)
		{
			return;
		}
		if (m_canvasGroup == null)
		{
			return;
		}
		for (int i = 0; i < m_renderer.Count; i++)
		{
			if (m_renderer[i] == null)
			{
				return;
			}
			m_renderer[i].sharedMaterial.SetFloat ("_Alpha", m_combineAlpha);
		}
	}

	/// <summary>
	/// Does nothing unless m_useFadeCurves is set. The animation runs as its own coroutine, so this
	/// enumerator finishes after one frame rather than when the fade ends.
	/// </summary>
	public IEnumerator Fade(bool fadeIn = true)
	{
		if (m_useFadeCurves)
		{
			yield return new WaitForEndOfFrame ();

			StartCoroutine (AnimateFade (fadeIn ? m_fadeIn : m_fadeOut));
		}
	}

	private IEnumerator AnimateFade (AnimationCurve animation)
	{
		float animationTime = 0;
		float fadeDuration = animation.keys[animation.keys.Length - 1].time;

		while (animationTime < fadeDuration)
		{
			animationTime += Time.deltaTime;

			foreach (Renderer effectRenderer in m_renderer)
			{
				if (effectRenderer == null)
				{
					continue;
				}
				// Time is capped at the last key so the final step samples the curve's end, and
				// the result is clamped to 0..m_maxAlpha; with m_maxAlpha 0.8, a curve value of 1
				// writes 0.8.
				effectRenderer.sharedMaterial.SetFloat("_Alpha", Mathf.Clamp (animation.Evaluate (Mathf.Min (animationTime, fadeDuration)), 0, m_maxAlpha));
			}
			yield return null;
		}
	}
}
