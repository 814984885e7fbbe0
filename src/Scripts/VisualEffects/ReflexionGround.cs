/*
 * Feeds a realtime reflection texture into one material of this object's renderer. Start picks the
 * material and removes the component on Low or None devices. Otherwise Update polls GlobalAmbient
 * in the registry and, once it reports a created reflection, copies the values from
 * ReflectionManager into the material each frame. Polling stops eight seconds after Start, and on
 * destroy the REFLREALTIME_ON keyword is switched off.
 */
using UnityEngine;

public class ReflexionGround : MonoBehaviour
{
    // Для текущей поверхности устанавливает материал, получающий текстуру с отражением

    public int m_targetMaterialId = 0; // Индекс материала в Renderer
    public float m_ReflectRTIntensity = 1f;
    public float m_ReflectRTSpecular = 1f;
    public float m_ReflectRTBlur = 0.02f;
    public RenderTexture m_ReflectionTexture;  // Текстура отражения
    private Material m_material; // Материал для переопределения ИД отражения
    private bool m_isActive = false;

    private Root m_root { get { return Root.Instance; } }
    private DeviceClass m_deviceClass
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<DeviceClass>();
        }
    }

    void Start()
    {       
        MeshRenderer l_mr = gameObject.GetComponent<MeshRenderer>();
        if (l_mr != null)
        {
            // Renderer.materials returns per-renderer instances, so the edits below do not touch
            // the shared asset; m_targetMaterialId must be a valid index.
            m_material = l_mr.materials[m_targetMaterialId];
        }

        // Проверяем тип устройства. Если low или none, то компонент не нужен, удаляем себя
        if (m_root != null && m_deviceClass != null)
        {
            // Without a root or DeviceClass, m_isActive stays false and Update never refreshes.
            // Destroy here also runs OnDestroy, which disables the keyword.
            if (m_deviceClass.GetDeviceClass() == DeviceClassType.Low
                || m_deviceClass.GetDeviceClass() == DeviceClassType.None)
            {
                m_isActive = false;
                Destroy (this);
            }
            else
            {
                m_isActive = true;
            }
        }

        Invoke("StopChecking", 8f);
    }

    void Update()
    {    
        if (m_isActive && m_root != null)
        {
            GlobalAmbient l_ga = m_root.Registry.GetMonoBehaviour<GlobalAmbient>();
            if (l_ga != null && l_ga.m_IsReflectionCreated)
            {
                RefreshValues();
            }
        }
    }

    void OnDestroy()
    {
        DisableRealTimeReflection();
    }

    public void StopChecking()
    {
        m_isActive = false;
    }

    public void RefreshValues()
    {
        UpdateMaterial();

        // Values come from ReflectionManager; the local fields are only copies and are overwritten
        // on every refresh.
        ReflectionManager l_reflectionManager = m_root != null ? m_root.Registry.GetMonoBehaviour<ReflectionManager>() : null;
        if (m_material == null || l_reflectionManager == null)
            return;

        m_ReflectRTIntensity = l_reflectionManager.ReflectRTIntensity;
        m_ReflectRTSpecular = l_reflectionManager.ReflectRTSpecular;
        m_ReflectRTBlur = l_reflectionManager.ReflectRTBlur;
        m_ReflectionTexture = l_reflectionManager.m_ReflectionTexture;

        EnableRealTimeReflection();

        // Each property is set only if the material's shader declares it.
        if (m_material.HasProperty("RefRTTex"))
            m_material.SetTexture("RefRTTex", m_ReflectionTexture);
        if (m_material.HasProperty("_RefRT"))
            m_material.SetFloat("_RefRT", m_ReflectRTIntensity);
        if (m_material.HasProperty("_RefRTSpec"))
            m_material.SetFloat("_RefRTSpec", m_ReflectRTSpecular);
        if (m_material.HasProperty("_RefRTBlur"))
            m_material.SetFloat("_RefRTBlur", m_ReflectRTBlur);
    }

    private void EnableRealTimeReflection()
    {
        if (m_material != null && !m_material.IsKeywordEnabled("REFLREALTIME_ON"))
            m_material.EnableKeyword("REFLREALTIME_ON");
    }

    private void DisableRealTimeReflection()
    {
        UpdateMaterial();
        if (m_material != null && m_material.IsKeywordEnabled("REFLREALTIME_ON"))
            m_material.DisableKeyword("REFLREALTIME_ON");
    }

    /// <summary>
    /// Fills only a missing material, and then from slot 0, not from m_targetMaterialId.
    /// </summary>
    private void UpdateMaterial()
    {
        if (m_material != null)
            return;

        MeshRenderer l_mr = gameObject.GetComponent<MeshRenderer>();
        if (l_mr != null && l_mr.materials.Length > 0)
        {
            m_material = l_mr.materials[0];
        }
    }
}
