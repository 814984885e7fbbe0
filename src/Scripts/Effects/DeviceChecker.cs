/*
 * Switches graphics quality at scene start, based on the device class that DeviceClass computes.
 * Start reads the class once through the Root registry. It then sets paired global shader
 * keywords, turns the two lists of post-processing scripts on or off and, for low-end devices,
 * switches off extra renderers. Nothing here runs again later, so a class change after Start has
 * no effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeviceChecker : MonoBehaviour
{
    // Сценарий для оптимизации графики под текущее устройство

    [SerializeField]
    private List<MonoBehaviour> m_highPostFX;   // Эффекты пост обработки для high устройств
    [SerializeField]
    private List<MonoBehaviour> m_midPostFX;    // Эффекты пост обработки для high и mid устройств
    [SerializeField]
    private List<Renderer> m_highRenderers; // Рендереры для high устройств

    private Root m_root { get { return Root.Instance; } }
    /// <summary>
    /// Does a registry lookup on every read, and is null until DeviceClass.Awake has registered
    /// itself.
    /// </summary>
    private DeviceClass m_deviceClass
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<DeviceClass>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Unity does not fix the Start order between objects, so if this runs before
        // DeviceClass.Start it reads DeviceClass's serialized default rather than the measured
        // class.
        SetDeviceGraphics();
    }

    /// <summary>
    /// Установка графических функций в зависимости от типа устройства
    /// </summary>
    private void SetDeviceGraphics()
    {
        if (m_root != null && m_deviceClass != null)
        {
            DeviceClassType l_dct = m_deviceClass.GetDeviceClass();
            switch (l_dct)
            {
                // None and Low share one branch, and it is the only branch that touches
                // m_highRenderers. Each ON/OFF keyword pair is set together, so one of the two
                // stays enabled globally.
                case DeviceClassType.None:
                case DeviceClassType.Low:
                    Shader.DisableKeyword("GRAPHICSHD_ON");
                    Shader.EnableKeyword("GRAPHICSHD_OFF");
                    Shader.DisableKeyword("REFLREALTIME_ON");
                    Shader.EnableKeyword("REFLREALTIME_OFF");
                    TogglePostFX(m_highPostFX, false);
                    TogglePostFX(m_midPostFX, false);
                    DisableRenderer(m_highRenderers);
                    break;
                case DeviceClassType.Mid:
                    Shader.DisableKeyword("GRAPHICSHD_OFF");
                    Shader.EnableKeyword("GRAPHICSHD_ON");
                    Shader.DisableKeyword("REFLREALTIME_OFF");
                    Shader.EnableKeyword("REFLREALTIME_ON");
                    TogglePostFX(m_highPostFX, false);
                    TogglePostFX(m_midPostFX, true);
                    break;
                case DeviceClassType.High:
                    Shader.DisableKeyword("GRAPHICSHD_OFF");
                    Shader.EnableKeyword("GRAPHICSHD_ON");
                    Shader.DisableKeyword("REFLREALTIME_OFF");
                    Shader.EnableKeyword("REFLREALTIME_ON");
                    TogglePostFX(m_highPostFX, true);
                    TogglePostFX(m_midPostFX, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Every entry must be assigned; an empty list does nothing.
    /// </summary>
    private void TogglePostFX(List<MonoBehaviour> scripts, bool enabled)
    {
        for (int i = 0; i < scripts.Count; i++)
        {
            scripts[i].enabled = enabled;
        }
    }

    private void DisableRenderer(List<Renderer> renderers)
    {
        for (int i = 0; i < renderers.Count; i++)
        {
            renderers[i].enabled = false;
        }
    }
}
