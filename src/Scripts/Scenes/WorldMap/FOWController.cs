/*
 * Drives fog-of-war reveal points on a shared material. Each stage has a colour property holding
 * its local x and y, an intensity and a size. AddFogPosition either sets that property at once or
 * queues it for a faded reveal. A single coroutine works through the queue, scaling each entry's
 * intensity by an animation curve.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class FOWController : MonoBehaviour 
{
	[SerializeField]
	private Material m_fogMaterial;
	[SerializeField]
	private float m_fogOfWarIntensity = 1f;
	[SerializeField]
	private float m_fogOfWarSize = 2f;
	[SerializeField]
	private AnimationCurve m_animationCurve;
	private Queue<FogData> m_fogNodesQueue;
	private Coroutine m_fogAnimator;

	public FOWController()
	{
		m_fogNodesQueue = new Queue<FogData>();
	}

	public void SetCurrentStage(int stageID)
	{
		m_fogMaterial.SetFloat ("_StageNodes", stageID);
	}

	public void AddFogPosition(int stageID, Transform referenceTransform, bool fade)
	{
		Vector3 startPosition = referenceTransform.localPosition;
		// Stage IDs start at 1, so stage 3 writes _StagePos2. The r and g channels carry position,
		// b carries intensity and a carries size.
		var currentFogData = new FogData { PropertyName = "_StagePos" + (stageID - 1).ToString(), 
			PropertyValue = new Color(startPosition.x, startPosition.y, m_fogOfWarIntensity, m_fogOfWarSize) };

		if (fade)
		{
			m_fogNodesQueue.Enqueue (currentFogData);
			StartFade ();
		}
		else
		{
			SetFogPositionActive (currentFogData);
		}
	}

	private void StartFade()
	{
		// Only one animator runs at a time; new entries join the queue it is already draining.
		if (m_fogAnimator == null)
		{
			Root.Instance.WaitForGameObjectEnabled (gameObject, () => {
				m_fogAnimator = StartCoroutine (AnimateFog ());
			});
		}
	}

	private IEnumerator AnimateFog()
	{
		while (m_fogNodesQueue.Count > 0) 
		{
			float elapsedTime = 0f;
			// The time of the curve's last key is the length of each fade.
			float duration = m_animationCurve.keys [m_animationCurve.keys.Length - 1].time;
			FogData currentFogData = m_fogNodesQueue.Dequeue ();

			while(elapsedTime <= duration)
			{
				elapsedTime += Time.deltaTime;
				// Only the blue channel (intensity) follows the curve, advancing one step per
				// frame.
				Color animatedValue = new Color(currentFogData.PropertyValue.r, currentFogData.PropertyValue.g, currentFogData.PropertyValue.b * m_animationCurve.Evaluate (elapsedTime), currentFogData.PropertyValue.a);
				m_fogMaterial.SetColor (currentFogData.PropertyName, animatedValue);
				yield return null;
			}
			yield return null;
		}
		// Cleared so the next StartFade can launch a new coroutine.
		m_fogAnimator = null;
	}

	private void SetFogPositionActive(FogData fogDataToActivate)
	{
		m_fogMaterial.SetColor (fogDataToActivate.PropertyName, fogDataToActivate.PropertyValue);
	}

	private class FogData
	{
		public string PropertyName { get; set; }

		public Color PropertyValue { get; set; }
	}
}
