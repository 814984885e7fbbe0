/*
 * Publishes scene-wide lighting, fog, wind and texture settings as global shader values and
 * keywords, and applies the background colour and LUT to the battlefield camera. OnEnable
 * registers the component in the Root registry and pushes every stored value through
 * InitializeAmbient. After that, each public property setter stores its value and republishes just
 * that one global. Start builds the extra scene objects: a reflection manager on devices above the
 * low class, and a copy of the effect plane attached to the battlefield camera. With
 * ExecuteInEditMode these also run in the editor, and each Root lookup is null-checked.
 */
using UnityEngine;

[DisallowMultipleComponent, ExecuteInEditMode]
public class GlobalAmbient : MonoBehaviour
{
    /// <summary>
    /// Added to m_intensity before the lighting value is published; each of the two can be changed
    /// through its own property.
    /// </summary>
    [SerializeField]
    private float m_intensityChange;

    [SerializeField]
    private float m_intensity = 1.8f;

    [SerializeField]
    private Color m_bounceLight = Color.white;

    [SerializeField]
    private Color m_ambientLight = Color.black;

    [SerializeField]
    private Color m_characterTint = Color.white;

    [SerializeField]
    private Color m_fogColor = Color.white;

    /// <summary>
    /// Passed to the shaders unchanged as _FogSettings.
    /// </summary>
    [SerializeField]
    private Vector4 m_fogSettings = Vector4.zero;

    [SerializeField]
    private Texture m_bRDF;

    [SerializeField]
    private Texture m_lut;

    [SerializeField]
    private Texture m_reflect;

    [SerializeField]
    private Texture m_noise;

    [SerializeField]
    private float m_wind = 0.45f;

    [SerializeField]
    private bool m_indoor = true;

    [SerializeField]
    public GameObject ReflectionManagerPrefab;
    /// <summary>
    /// SetReflectionRealTime sets this even when it returns without building anything.
    /// </summary>
    [HideInInspector]
    public bool m_IsReflectionCreated;

    [SerializeField]
    private GameObject m_cameraEffectPlane;

    [SerializeField]
    private Color m_backgroundColor;

    /// <summary>
    /// Looked up afresh on each access. Returns null when there is no Root or no registered
    /// CameraController, otherwise that controller's BattlefieldCamera.
    /// </summary>
    private Camera m_mainCamera
    {
        get
        {
            if (m_root == null || m_root.Registry.GetMonoBehaviour<CameraController>() == null)
            {
                return null;
            }
			return Root.Instance.Registry.GetMonoBehaviour<CameraController>().BattlefieldCamera;
        }
    }

    /// <summary>
    /// Each setter stores the value, then republishes only its own global.
    /// </summary>
    public float Intensity
    {
        get
        {
            return m_intensity;
        }
        set
        {
            m_intensity = value;
            SetLightingIntensity(m_intensity+m_intensityChange);
        }
    }

    public float IntensityChange
    {
        get
        {
            return m_intensityChange;
        }
        set
        {
            m_intensityChange = value;
            SetLightingIntensity(m_intensity + m_intensityChange);
        }
    }

    public Color BounceLight
    {
        get
        {
            return m_bounceLight;
        }
        set
        {
            m_bounceLight = value;
            SetBounceLight(m_bounceLight);
        }
    }

    public Color AmbientLight
    {
        get
        {
            return m_ambientLight;
        }
        set
        {
            m_ambientLight = value;
            SetAmbientLight(m_ambientLight);
        }
    }

    public Color CharacterTint
    {
        get
        {
            return m_characterTint;
        }
        set
        {
            m_characterTint = value;
            SetCharacterTint(m_characterTint);
        }
    }

    public Color FogColor
    {
        get
        {
            return m_fogColor;
        }
        set
        {
            m_fogColor = value;
            SetFogColor(m_fogColor);
        }
    }

    public Vector4 FogSettings
    {
        get
        {
            return m_fogSettings;
        }
        set
        {
            m_fogSettings = value;
            SetFogSettings(m_fogSettings);
        }
    }

    public Texture BRDF
    {
        get
        {
            return m_bRDF;
        }
        set
        {
            m_bRDF = value;
            SetBRDF(m_bRDF);
        }
    }

    public Texture LUT
    {
        get
        {
            return m_lut;
        }
        set
        {
            m_lut = value;
            SetLUT(m_lut);
        }
    }

    public Texture Reflect
    {
        get
        {
            return m_reflect;
        }
        set
        {
            m_reflect = value;
            SetReflect(m_reflect);
        }
    }

    public Texture Noise
    {
        get
        {
            return m_noise;
        }
        set
        {
            m_noise = value;
            SetNoise(m_noise);
        }
    }
    

    public float Wind
    {
        get
        {
            return m_wind;
        }
        set
        {
            m_wind = value;
            SetWind(m_wind);
        }
    }

    /// <summary>
    /// Has no setter, so it comes only from the serialized field.
    /// </summary>
    public bool Indoor
    {
        get
        {
            return m_indoor;
        }
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private void Start()
    {
        m_IsReflectionCreated = false;
        // The flag is cleared and then tested, so SetReflectionRealTime runs on every Start.
        if(!m_IsReflectionCreated) SetReflectionRealTime();
        SetCameraFxPlane();
    }

    private void OnEnable()
    {
        // Removing first replaces any GlobalAmbient already registered, so the registry holds the
        // most recently enabled one.
        if (m_root != null)
        {
            m_root.Registry.RemoveMonoBehaviour<GlobalAmbient>();
            m_root.Registry.AddMonoBehaviour<GlobalAmbient>(this);
        }
        // Runs even when no Root exists, so the globals are still set.
        InitializeAmbient();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Re-publishes every stored value. The LUT reaches the camera effect through
    /// SetCameraSettings; the global _LutTex is written only by the LUT setter.
    /// </summary>
    private void InitializeAmbient()
    {
        SetLightingIntensity(m_intensity+m_intensityChange);
        SetCharacterTint(m_characterTint);
        SetBounceLight(m_bounceLight);
        SetAmbientLight(m_ambientLight);
        SetFogColor(m_fogColor);
        SetFogSettings(m_fogSettings);
        SetBRDF(m_bRDF);
        SetReflect(m_reflect);
        SetNoise(m_noise);
        SetWind(m_wind);
        SetCameraSettings();
        SetStage();
    }

    private void SetStage()
    {
        // Exactly one of the two keywords is enabled at a time.
        if (Indoor)
        {
            Shader.DisableKeyword("INDOOR_OFF");
            Shader.EnableKeyword("INDOOR_ON");
        }
        else
        {
            Shader.DisableKeyword("INDOOR_ON");
            Shader.EnableKeyword("INDOOR_OFF");
        }
    }

    private void SetLightingIntensity(float value)
    {
        // Negative sums become 0, and indoor scenes get half. For example, 1.8 + 0.4 = 2.2 is
        // published as 1.1 indoors, and 1.0 + -1.5 is published as 0.
        value = Mathf.Max(value, 0f);
        value = Indoor ? value * 0.5f : value;
        Shader.SetGlobalFloat("_LMI", value);
    }

    private void SetBounceLight(Color value)
    {
        Shader.SetGlobalVector("_BounceLight", value);
    }

    private void SetCharacterTint(Color value)
    {
        Shader.SetGlobalVector("_CharacterTint", value);
    }

    private void SetAmbientLight(Color value)
    {
        Shader.SetGlobalVector("_AmbientLight", value);
    }

    private void SetFogColor(Color value)
    {
        Shader.SetGlobalVector("_FogColor", value);
    }

    private void SetFogSettings(Vector4 value)
    {
        Shader.SetGlobalVector("_FogSettings", value);
    }

    private void SetBRDF(Texture value)
    {
        Shader.SetGlobalTexture("_BRDFTex", value);
    }

    private void SetLUT(Texture value)
    {
        Shader.SetGlobalTexture("_LutTex", value);
    }

    private void SetReflect(Texture value)
    {
        Shader.SetGlobalTexture("_Reflect2D", value);
    }

    private void SetNoise(Texture value)
    {
        Shader.SetGlobalTexture("_Noise", value);
    }

    private void SetWind(float value)
    {
        // Kept between 0.01 and 1: the default 0.45 passes through, 2 becomes 1 and 0 becomes
        // 0.01.
        Shader.SetGlobalFloat("_WiStr", Mathf.Clamp(value, 0.01f, 1f));
    }

    private void SetCameraFxPlane()
    {
        if (m_mainCamera == null || m_cameraEffectPlane == null)
        {
            return;
        }
        // The copy keeps the prefab's local offset but is re-aimed straight along the camera.
        GameObject obj = Instantiate(m_cameraEffectPlane);
        obj.transform.SetParent(m_mainCamera.transform);
        obj.transform.localPosition = m_cameraEffectPlane.transform.localPosition;
        obj.transform.localRotation = Quaternion.identity;
    }

    private void SetCameraSettings()
    {
        if (m_mainCamera == null)
        {
            return;
        }
        m_mainCamera.backgroundColor = m_backgroundColor;

        AmplifyColorEffect amplifyEffect = m_mainCamera.gameObject.GetComponent<AmplifyColorEffect>();

        // The LUT is assigned only when both the texture and the camera's AmplifyColorEffect
        // exist.
        if (LUT != null && amplifyEffect != null)
        {
            amplifyEffect.LutTexture = LUT;
        }
    }

    private void SetReflectionRealTime()
    {
        m_IsReflectionCreated = true;
        DeviceClassType deviceType;
        if (m_root != null)
        {
            DeviceClass deviceClass = m_root.Registry.GetMonoBehaviour<DeviceClass>();
            deviceType = deviceClass.GetDeviceClass();
        }
        else
        {
            // Without a Root the device counts as Low, so no reflection manager is built.
            deviceType = DeviceClassType.Low;
        }
        // A device class left at its enum default value is also skipped, as is a missing prefab.
        if (deviceType == default(DeviceClassType) || deviceType == DeviceClassType.Low || ReflectionManagerPrefab == null)
        {
            return;
        }

        // Spawned at the world origin with no rotation before being parented.
        GameObject reflectionContainer = Instantiate(ReflectionManagerPrefab, Vector3.zero, Quaternion.Euler(Vector3.zero));
        if (reflectionContainer == null)
        {
            return;
        }

        ReflectionManager rManager = reflectionContainer.GetComponent<ReflectionManager>();
        if (rManager == null)
        {
            return;
        }

        CameraController cameraController = null;
        if (m_root != null)
        {
            cameraController = m_root.Registry.GetMonoBehaviour<CameraController>();
        }
        if (cameraController != null)
        {
            Transform CameraTransform = cameraController.transform;
            // Parented under the camera controller when one is registered, so the local position
            // set below is relative to it; otherwise that position is in world space.
            reflectionContainer.transform.parent = CameraTransform;
        }
        reflectionContainer.transform.localPosition = new Vector3(0, -0.05f, 0f);
    }
}
