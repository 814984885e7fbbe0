/*
 * Provides a title-label base class and three debug-menu controls built on it. One control is a
 * button that runs a stored Action. Another is a pager that steps a DebugUICategoryButton through
 * its pages. The third is a slider that maps its 0–1 position onto a min–max range. Each control
 * needs Initialize before it does anything useful. The slider polls a getter every frame to follow
 * an outside value, and it reports changes through a callback.
 */
using System;
using UnityEngine.UI;

namespace UnityEngine
{
	#region DebugUIActionButtonBase
	public abstract class DebugUIActionButtonBase : MonoBehaviour
	{
		[SerializeField]
		protected Text m_titleLabel;

		protected DebugUIActionButtonBase()
		{
		}

		public void BaseInitialize(string title)
		{
			m_titleLabel.text = title;
		}
	}
	#endregion

	#region DebugUIActionButtonSimple
	public class DebugUIActionButtonSimple : DebugUIActionButtonBase
	{
		private Action m_action;

		public DebugUIActionButtonSimple()
		{
			this.m_action = null;
		}

		public void Initialize(string title, Action action)
		{
			base.BaseInitialize(title);
			this.m_action = action;
		}

		public void CallAction()
		{
			// Before Initialize, or with a null action, a click does nothing.
			if (this.m_action != null)
			{
				this.m_action();
			}
		}
	}
	#endregion

	#region DebugUIActionPager
	public class DebugUIActionPager : DebugUIActionButtonBase
	{
		private DebugUICategoryButton m_category;

		public DebugUIActionPager()
		{
			
		}

		public void Initialize(string title, DebugUICategoryButton categoryButton)
		{
			m_titleLabel.text = title;
			m_category = categoryButton;
			// The label always ends up showing "Page 1", which matches the first page that opening
			// a category selects.
			m_titleLabel.text = "Page 1";
		}

		public void ChangePage(int direction)
		{
			int currentPage = m_category.ChangePage(direction);
			// ChangePage returns a zero-based index, so index 1 shows as "Page 2".
			m_titleLabel.text = "Page " + (currentPage + 1);
		}
	}
	#endregion

	#region DebugUIActionSlider
	public class DebugUIActionSlider : DebugUIActionButtonBase
	{
		[SerializeField]
		private Text m_minValueTxt;

		[SerializeField]
		private Text m_maxValueTxt;

		[SerializeField]
		private Text m_currentValueTxt;

		private DebugUICategoryButton m_category;

		private Action<float> m_callAction;

		private Func<float> m_updateFunction;

		private float m_minSliderValue;

		private float m_maxSliderValue;

		private float m_valueRange;

		private Slider m_slider;

		public DebugUIActionSlider()
		{
			
		}

		void Update()
		{
			if (m_updateFunction == null || m_slider == null)
			{
				return;
			}

			// The getter's value is normalized into the slider's range. For example, with min 10,
			// max 30 and a value of 20, (20 − 10) / 20 = 0.5.
			float value = m_updateFunction() - m_minSliderValue;
			m_slider.value = value / m_valueRange;
			if (m_currentValueTxt != null)
			{
				// The label shows the slider position mapped back into min–max units.
				m_currentValueTxt.text = string.Empty + GetCalculatedSliderValue(m_slider.value);
			}
		}

		public void Initialize(string title, Action<float> callAction, Func<float> updateFunction, float minSliderValue, float maxSliderValue)
		{
			// The Slider must sit on the same GameObject as this component.
			m_slider = GetComponent<Slider>();
			m_titleLabel.text = title;
			m_callAction = callAction;
			m_updateFunction = updateFunction;
			m_minSliderValue = minSliderValue;
			m_maxSliderValue = maxSliderValue;

			if (m_minValueTxt != null)
			{
				m_minValueTxt.text = string.Empty + minSliderValue;
			}
			if (m_maxValueTxt != null)
			{
				m_maxValueTxt.text = string.Empty + maxSliderValue;
			}

			m_valueRange = m_maxSliderValue - m_minSliderValue;
		}

		public void UpdateSliderValue(float value)
		{
			if (m_callAction != null)
			{

				// The incoming position is treated as 0–1 and converted first. For example, 0.25
				// with a range of 10 to 30 gives 15.
				m_callAction(GetCalculatedSliderValue(value));
			}
		}

		private float GetCalculatedSliderValue(float sliderValue)
		{
			return m_minSliderValue + ((m_maxSliderValue - m_minSliderValue) * sliderValue);
		}
	}
    #endregion
}
