/*
 * Mirrors a Slider's current, minimum and maximum values into three text labels and first passes
 * the current value to the overridable NewSliderValue hook. Start runs the update once, so the
 * labels are filled before any later call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#region Assertions
#endregion

public class SliderUpdater : MonoBehaviour
{
    #region Member variables

    [SerializeField]
    private TextMeshProUGUI m_Current;
    [SerializeField]
    private TextMeshProUGUI m_Start;
    [SerializeField]
    private TextMeshProUGUI m_End;
    
    [SerializeField]
    private Slider m_Slider;

    #endregion

    #region Initialization methods

    public void Start()
    {
        UpdateSlider();
    }

    #endregion

    #region Public methods

    public void UpdateSlider()
    {
        NewSliderValue(m_Slider.value);
        // Whole-number sliders print without decimals (3 shows as "3"); others round to two
        // places, so 3.456 shows as "3.46".
        if (m_Slider.wholeNumbers)
        {
            m_Current.text = m_Slider.value.ToString("0");
            m_Start.text = m_Slider.minValue.ToString("0");
            m_End.text = m_Slider.maxValue.ToString("0");
        }else
        {
            m_Current.text = m_Slider.value.ToString("0.00");
            m_Start.text = m_Slider.minValue.ToString("0.00");
            m_End.text = m_Slider.maxValue.ToString("0.00");
        }
        
    }

    #endregion

    #region abstract Methods

    /// <summary>
    /// Empty here; it runs before the labels change, on every UpdateSlider call.
    /// </summary>
    public virtual void NewSliderValue(float sliderValue)
    {

    }

    #endregion
}
