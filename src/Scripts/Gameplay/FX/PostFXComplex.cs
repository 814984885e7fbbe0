/*
 * Draws a blurred copy of the screen with a vignette in one shader composite, and stands in for
 * the DOF and vignette components on the same object. OnEnable builds a material from _shaderDOF,
 * disables those components and remembers them for OnDisable, then pushes all inspector values
 * into the material. Each frame BlurProcess re-sends only the values that changed since the cached
 * m_ copies. It then downsamples and blurs into two temporary buffers and composites them with the
 * source. On Low devices a single pass is used instead.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostFXComplex : MonoBehaviour
{
    // Сценарий для создания размытых картинок и виньетки за 1 проход

    [Range(0.1f, 10.0f)]
    public float _vignetteRadius = 1.2f; // Размер виньетки
    [Range(0.1f, 10.0f)]
    public float _vignetteTintRadius = 1.3f; // Размер виньетки
    public Color _vignetteTint = new Color(0f, 0f, 0f, 0.5f); // Цвет виньетки
    public Shader _shaderDOF = null; // Шейдер для создания размытых картинок
    public Texture2D maskBlur = null;

    public float _vignetteOffsetX = 0;
    public float _vignetteOffsetY = 0;
    public float _blurRadius = 1.2f; // Размер размытия
    public float _blurFirstStep = 0.5f; // Первый шаг размытия
    [Range(0f, 3f)]
    public float _blurSecondStep = 1.1f; // Второй шаг размытия
    public float _blurOffsetX = 0; // Центр размытия по горизонтали
    public float _blurOffsetY = 0; // Центр размытия по вертикали
    /// <summary>
    /// Buffer divisor: a 1920x1080 screen gives 640x360 blur buffers.
    /// </summary>
    private int ScreenPart = 3; // Во сколько раз уменьшаем итоговый экран

    /// <summary>
    /// Cached copies of the public values last sent to the material; BlurProcess compares against
    /// them so SetFloat runs only when an inspector value changes.
    /// </summary>
    private float m_vignetteOffsetX = 0;
    private float m_vignetteOffsetY = 0;
    private float m_vignetteRadius = 1.2f; // Размер жыщеика
    private float m_vignetteTintRadius = 1.3f; // Размер жыщеика
    private Color m_vignetteTint = new Color(0f, 0f, 0f, 0.5f); // Цвет жыщеика
    private float m_blurRadius = 1.2f; // Размер размытия
    private float m_blurFirstStep = 0.5f; // Первый шаг размытия
    [Range(0f, 3f)]
    private float m_blurSecondStep = 1.1f; // Второй шаг размытия
    private float m_blurOffsetX = 0; // Центр размытия по горизонтали
    private float m_blurOffsetY = 0; // Центр размытия по вертикали
    private Material m_material = null; // Материал шейдера размытия
    private PostVFXDOF m_postFXDOF = null;
    private PostVFXVignette m_postFXVignette = null;

    /// <summary>
    /// Set false only when the registered device class is Low; None or a missing DeviceClass keeps
    /// the full blur path.
    /// </summary>
    private bool isGRAPHICSHD_ON = true;
    private Root m_root = null;

    void OnEnable()
    {
        if(!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        // Without both the shader and the mask no material is made and the rest of the setup is
        // skipped, so OnRenderImage just copies source to destination.
        if(_shaderDOF != null && maskBlur != null)
        {
            m_material = new Material(_shaderDOF);
        }
        else
            return;
        // Only a component that was enabled is disabled and kept. An already disabled one is
        // forgotten, so OnDisable does not switch on something that was off before.
        m_postFXDOF = gameObject.GetComponent<PostVFXDOF>();
        if (m_postFXDOF != null && m_postFXDOF.enabled)
            m_postFXDOF.enabled = false;
        else
            m_postFXDOF = null;

        m_postFXVignette = gameObject.GetComponent<PostVFXVignette>();
        if (m_postFXVignette != null && m_postFXVignette.enabled)
            m_postFXVignette.enabled = false;
        else
            m_postFXVignette = null;

        m_vignetteOffsetX = _vignetteOffsetX;
        m_vignetteOffsetY = _vignetteOffsetY;
        m_vignetteRadius = _vignetteRadius; // Размер жыщеика
        m_vignetteTint = _vignetteTint; // Цвет жыщеика
        m_vignetteTintRadius = _vignetteTintRadius;
        m_blurOffsetX = _blurOffsetX;
        m_blurOffsetY = _blurOffsetY;
        m_blurRadius = _blurRadius; // Размер размытия
        m_blurFirstStep = _blurFirstStep; // Первый шаг размытия
        m_blurSecondStep = _blurSecondStep; // Второй шаг размытия

        // Sends every value once, so the material is complete before the first frame.
        if (m_material != null)
        {
            m_material.SetFloat("_vignetteOffsetX", _vignetteOffsetX);
            m_material.SetFloat("_vignetteOffsetY", _vignetteOffsetY);
            m_material.SetFloat("_VignetteRadius", _vignetteRadius); // Размер жыщеика
			m_material.SetFloat("_VignetteTintRadius", _vignetteTintRadius); // Размер жыщеика
            m_material.SetColor("_VignetteTint", _vignetteTint); // Цвет жыщеика
            m_material.SetFloat("_offsetX", _blurOffsetX);
            m_material.SetFloat("_offsetY", _blurOffsetY);
            m_material.SetFloat("_MaskRadius", m_blurRadius); // Размер размытия
            m_material.SetFloat("_blurVar", _blurFirstStep); // Первый шаг размытия
            m_material.SetFloat("_blurValue", _blurSecondStep); // Второй шаг размытия
            m_material.SetTexture("_Mask", maskBlur);
        }

        // The device class is read once per enable; if this runs before DeviceClass.Start, it sees
        // the serialized default.
        Root l_root = Root.Instance;
        if (l_root != null)
        {
            DeviceClass l_deviceClass = l_root.Registry.GetMonoBehaviour<DeviceClass>();
            if (l_deviceClass != null)
            {
                DeviceClassType l_classType = l_deviceClass.GetDeviceClass();
                if (l_classType == DeviceClassType.Low)
                {
                    isGRAPHICSHD_ON = false;
                }
            }
        }
    }

    void OnDisable()
    {
        if (m_postFXDOF != null)
            m_postFXDOF.enabled = true;
        if (m_postFXVignette != null)
            m_postFXVignette.enabled = true;
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if(!enabled)
            return;

        // Falls back to a plain copy when BlurProcess has no material to render with.
        if(!BlurProcess(source, destination))
            Graphics.Blit(source, destination);
    }

    bool BlurProcess(RenderTexture source, RenderTexture destination)
    {
        if (m_material == null)
        {
            return false;
        }
        // On Low devices pass 2 blits straight from source to destination, with no buffers and no
        // parameter refresh.
        if(!isGRAPHICSHD_ON)
        {
            Graphics.Blit(source, destination, m_material, 2);
            return true;
        }

        // Sized from Screen at 1/ScreenPart and taken from the temporary pool; both must be
        // released before the method returns.
        RenderTexture l_bufferA = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
        RenderTexture l_bufferB = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);

        if (m_vignetteOffsetX != _vignetteOffsetX || m_vignetteOffsetY != _vignetteOffsetY)
        {
            m_vignetteOffsetX = _vignetteOffsetX;
            m_vignetteOffsetY = _vignetteOffsetY;
            m_material.SetFloat("_vignetteOffsetX", _vignetteOffsetX);
            m_material.SetFloat("_vignetteOffsetY", _vignetteOffsetY);
        }
        if (m_vignetteRadius != _vignetteRadius)
        {
            m_vignetteRadius = _vignetteRadius;
            m_material.SetFloat("_VignetteRadius", _vignetteRadius); // Размер жыщеика
        }
        if (m_vignetteTintRadius != _vignetteTintRadius)
        {
            m_vignetteTintRadius = _vignetteTintRadius;
            m_material.SetFloat("_VignetteTintRadius", _vignetteTintRadius); // Размер жыщеика
        }
        if (m_vignetteTint != _vignetteTint)
        {
            m_vignetteTint = _vignetteTint;
            m_material.SetColor("_VignetteTint", _vignetteTint); // Цвет жыщеика
        }
        if (m_blurFirstStep != _blurFirstStep)
        {
            m_blurFirstStep = _blurFirstStep;
            m_material.SetFloat("_blurVar", _blurFirstStep); // Первый шаг размытия
        }
        if (m_blurSecondStep != _blurSecondStep)
        {
            m_blurSecondStep = _blurSecondStep;
            m_material.SetFloat("_blurValue", m_blurSecondStep); // Второй шаг размытия
        }
        if (m_blurRadius != _blurRadius)
        {
            m_blurRadius = _blurRadius;
            m_material.SetFloat("_MaskRadius", _blurRadius); // Размер размытия
        }
        if(m_blurOffsetX != _blurOffsetX)
        {
            m_blurOffsetX = _blurOffsetX;
            m_material.SetFloat("_offsetX", _blurOffsetX);
        }
        if (m_blurOffsetY != _blurOffsetY)
        {
            m_blurOffsetY = _blurOffsetY;
            m_material.SetFloat("_offsetY", _blurOffsetY);
        }

        // One buffer texel in UV units, from the source size with integer division: 1920/3 = 640,
        // so offsetX = 1/640.
        float l_offsetX = 1.0f / (source.width / ScreenPart); 
        float l_offsetY = 1.0f / (source.height / ScreenPart);
        // The first pass 0 downsamples the source into bufferB with four diagonal taps at ±1.5
        // texels.
        m_material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 1.5f * l_offsetY, -1.5f * l_offsetX, 1.5f * l_offsetY));
        m_material.SetVector("_OffsetsB", new Vector4(-1.5f * l_offsetX, -1.5f * l_offsetY, 1.5f * l_offsetX, -1.5f * l_offsetY));
        Graphics.Blit(source, l_bufferB, m_material, 0);

        // The plain copy below does not read these horizontal offsets; they are in place for the
        // second pass 0 from bufferA into bufferB.
        m_material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 0, -1.5f * l_offsetX, 0));
        m_material.SetVector("_OffsetsB", new Vector4(0.5f * l_offsetX, 0, -0.5f * l_offsetX, 0));
        Graphics.Blit(l_bufferB, l_bufferA);

        l_bufferB.DiscardContents();

        Graphics.Blit(l_bufferA, l_bufferB, m_material, 0);

        // Diagonal offsets are restored, and the blurred bufferB is bound as _Bloom for pass 1,
        // which composites it with the full-resolution source into destination.
        m_material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 1.5f * l_offsetY, -1.5f * l_offsetX, 1.5f * l_offsetY));
        m_material.SetVector("_OffsetsB", new Vector4(-1.5f * l_offsetX, -1.5f * l_offsetY, 1.5f * l_offsetX, -1.5f * l_offsetY));
        m_material.SetTexture("_Bloom", l_bufferB);

        Graphics.Blit(source, destination, m_material, 1);

        RenderTexture.ReleaseTemporary(l_bufferA);
        RenderTexture.ReleaseTemporary(l_bufferB);

        return true;
    }
}
