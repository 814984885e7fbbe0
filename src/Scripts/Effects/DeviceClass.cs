/*
 * Classifies the device from its CPU, memory and screen figures, and lowers the render resolution
 * on dense displays. Awake registers the component in the Root registry so other components can
 * find it. Start then captures the starting screen size and DPI, stores the class and resizes the
 * screen once. GetDeviceClass returns the serialized value until Start has run.
 */
using UnityEngine;

public class DeviceClass : MonoBehaviour
{
    // Класс определяет классификацию устройства по его характеристикам

    [SerializeField]
    private DeviceClassType m_deviceClassType = DeviceClassType.High;

    // Настройки изменения разрешения
    private int m_dpiMin = 150;
    private int m_dpiMax = 450;
    private int m_resolutionPercentMin = 70;
    private int m_resolutionPercentMax = 100;
    private int m_highResWidthMin = 1920;
    private int m_highResWidthMax = 2560;
    private int m_highResFactorMin = 80;
    private int m_highResFactorMax = 100;

    // Параметры экрана при старте приложения
    private int startScreenWidth;
    private int startScreenHeight;
    private float startScreenDpi;

    private void Awake()
    {
        Root.Instance.Registry.AddMonoBehaviour<DeviceClass>(this);
    }

	void Start()
    {
        startScreenWidth = Screen.width;
        startScreenHeight = Screen.height;
        startScreenDpi = Screen.dpi;

        // Определяем параметры девайса
        SetDeviceClass();

        // Изменяем разрешение в зависимости от DPI и размеров экрана
        ChangeResolution();
    }

    /// <summary>
    /// Определение класса устройства по его характеристикам
    /// </summary>
    private void SetDeviceClass()
    {
        m_deviceClassType = GetDeviceSpecs();
    }

    /// <summary>
    /// Изменения разрешения в зависимости от DPI и размеров экрана
    /// </summary>
    private void ChangeResolution()
    {
        // Skipped when DPI is at most 150 or the screen is not larger than 1024x576. Example: DPI
        // 300 on 1600x900 gives 300/30 = 10 DPI per percent, so the scale is 100 - 150/10 = 85%.
        // That makes 1360x765, and the height is then rounded down to the multiple of 4, 764.
        if (startScreenDpi > m_dpiMin && startScreenWidth > 1024 && startScreenHeight > 576)
        {
            float l_pdiDiff = (m_dpiMax - m_dpiMin) / (float)(m_resolutionPercentMax - m_resolutionPercentMin);
            float l_resPercent = m_resolutionPercentMax - (startScreenDpi - m_dpiMin) / l_pdiDiff;
            l_resPercent = (Mathf.Clamp(l_resPercent, m_resolutionPercentMin, m_resolutionPercentMax) / 100.0f);

            // Applies only above 1920 pixels wide, at 640/20 = 32 pixels per percent. Width 2240
            // gives 100 - 320/32 = 90%, which is multiplied into the DPI scale and clamped again
            // to 70–100%.
            if (startScreenWidth > m_highResWidthMin)
            {
                float l_HighResFactorDiff = (m_highResWidthMax - m_highResWidthMin) / (float)(m_highResFactorMax - m_highResFactorMin);
                float l_widthFactor = m_highResFactorMax - (startScreenWidth - m_highResWidthMin) / l_HighResFactorDiff;
                l_widthFactor = (Mathf.Clamp(l_widthFactor, m_highResFactorMin, m_highResFactorMax) / 100.0f);

                l_resPercent = Mathf.Clamp(l_resPercent * l_widthFactor, m_resolutionPercentMin / 100.0f, m_resolutionPercentMax / 100.0f);
            }

            int l_width = (int)(startScreenWidth * l_resPercent);
            int l_height = (int)(startScreenHeight * l_resPercent);
            l_width = l_width - (l_width % 4);
            l_height = l_height - (l_height % 4);
            Screen.SetResolution(l_width, l_height, true);
        }
    }

    /// <summary>
    /// Получение класса устройства по его параметрам
    /// </summary>
    /// <returns></returns>
    private DeviceClassType GetDeviceSpecs()
    {
        int l_pc = SystemInfo.processorCount;
        int l_pf = SystemInfo.processorFrequency;
        int l_mem = SystemInfo.systemMemorySize;
        int l_gmem = SystemInfo.graphicsMemorySize;

        // Low if any of these holds: at most 2 cores, width under 1024, under 1024 MB of RAM, or
        // at most 1200 MHz. Otherwise Mid with at most 4 cores or at most 512 MB of video memory,
        // otherwise High. None is never returned.
        if (l_pc <= 2 || Screen.width < 1024 || l_mem < 1024 || l_pf <= 1200)
            return DeviceClassType.Low;
        else if (l_pc <= 4 || l_gmem <= 512)
            return DeviceClassType.Mid;
        else
            return DeviceClassType.High;
    }

    /// <summary>
    /// Получить класс устройства
    /// </summary>
    /// <returns></returns>
    public DeviceClassType GetDeviceClass()
    {
        return m_deviceClassType;
    }

    void OnDestroy()
    {
        Root.Instance.Registry.RemoveMonoBehaviour<DeviceClass>();
    }
}
