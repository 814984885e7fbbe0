/*
 * Shows an average and a current frame rate while toggled on. Two coroutines count frames over
 * unscaled time and color the text by two thresholds. Start registers the component with Root's
 * registry and hides the display. ToggleFPS does nothing unless all three references are assigned.
 * Switching on starts both coroutines and sets the target frame rate to 60; switching off stops
 * them and sets it to 30.
 */
using System.Collections;
using UnityEngine.UI;

namespace UnityEngine
{
	public class DebugUIFPS : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_fpsDisplay;

		[SerializeField]
		private Text m_averageText;

		[SerializeField]
		private Text m_currentText;

		[SerializeField]
		private int m_averageInterval = 2;

		[SerializeField]
		private float m_currentInterval = 0.2f;

		[SerializeField]
		private int m_thresholdLow = 15;

		[SerializeField]
		private int m_thresholdMid = 25;

		private Color m_colorLow = Color.red;
		private Color m_colorMid = Color.yellow;
		private Color m_colorHigh = Color.green;

		private void Start()
		{
			Root.Instance.Registry.AddMonoBehaviour(this);
			
			if (m_fpsDisplay != null)
			{
				m_fpsDisplay.SetActive(false);
			}
		}

		public void ToggleFPS()
		{
			if (m_fpsDisplay != null && m_averageText != null && m_currentText != null)
			{
				if (m_fpsDisplay.activeSelf == true)
				{
					// This stops both measuring loops, because no other coroutines are started
					// here.
					StopAllCoroutines();
					m_fpsDisplay.SetActive(false);
					Application.targetFrameRate = 30;
				}
				else
				{
					m_fpsDisplay.SetActive(true);
					StartCoroutine(CalculateAverageFPS());
					StartCoroutine(CalculateCurrentFPS());
					Application.targetFrameRate = 60;
				}
			}
		}

		private IEnumerator CalculateAverageFPS()
		{
			float time = 0;
			float frames = 0;

			while (true)
			{
				// Measure interval
				time += Time.unscaledDeltaTime;
				// Each loop pass is one frame, because of the yield at its end.
				frames++;

				// The strict comparison waits until the interval is exceeded. For example, 58
				// frames in 2.01 s gives 28.86, which the cast truncates to 28.
				if (time > m_averageInterval)
				{
					// Calculate FPS
					int averageFps = (int)(frames / time);

					// Display on text element
					m_averageText.text = "avg: " + averageFps.ToString();

					// Below 15 shows red, 15 to 24 shows yellow, and 25 and above shows green.
					if (averageFps < m_thresholdLow)
					{
						m_averageText.color = m_colorLow;
					}
					else if (averageFps < m_thresholdMid)
					{
						m_averageText.color = m_colorMid;
					}
					else
					{
						m_averageText.color = m_colorHigh;
					}

					// Reset counter
					time = 0;
					frames = 0;
				}
				// Waits exactly one frame before counting again.
				yield return null;
			}
		}

		private IEnumerator CalculateCurrentFPS()
		{
			float time = 0;
			float frames = 0;

			while (true)
			{
				// Measure interval
				time += Time.unscaledDeltaTime;
				frames++;

				// Uses the shorter 0.2 s window. For example, 12 frames in 0.21 s gives 57.
				if (time > m_currentInterval)
				{
					// Calculate FPS
					int currentFps = (int)(frames / time);

					// Display on text element
					m_currentText.text = "cur: " + currentFps.ToString();

					if (currentFps < m_thresholdLow)
					{
						m_currentText.color = m_colorLow;
					}
					else if (currentFps < m_thresholdMid)
					{
						m_currentText.color = m_colorMid;
					}
					else
					{
						m_currentText.color = m_colorHigh;
					}

					// Reset counter
					time = 0;
					frames = 0;
				}
				yield return null;
			}
		}
	}
}
