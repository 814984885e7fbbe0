using UnityEngine;

/// <summary>
/// Controls and applies the blur on 3D World objects post VFX.
/// </summary>
[ExecuteInEditMode]
public class PostVFXBlur : MonoBehaviour
{
    /// <summary>
    /// Material should have PostVFXBlur shader.
    /// </summary>
    public Material material;

    /// <summary>
    /// Divisor for the blur target size. For example, 1920x1080 with 3 gives 640x360. It must not
    /// be zero, because the integer division below would throw.
    /// </summary>
    public int ScreenPart = 3;
    
    private void Start()
    {
        // Disable if we don't support image effects
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        if (!material)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Called by the camera to apply the image effect.
    /// </summary>
    /// <param name="source">Source render texture.</param>
    /// <param name="destination">Destination render texture.</param>
    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!enabled || material == null)
        {
            return;
        }

        var rtTmp = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
        // One texel of the downsampled target. The integer division happens before the float
        // division, so 1920 / 3 = 640 and tx = 1/640.
        var tx = 1.0f / (source.width / ScreenPart);
        var ty = 1.0f / (source.height / ScreenPart);
        material.SetVector("_OffsetsA", new Vector4(1.5f * tx, 1.5f * ty, -1.5f * tx, 1.5f * ty));
        material.SetVector("_OffsetsB", new Vector4(-1.5f * tx, -1.5f * ty, 1.5f * tx, -1.5f * ty));
        Graphics.Blit(source, rtTmp, material, 0);

        var rtTmp2 = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
        
        // Horizontal-only offsets. They are read by the material pass at 58, since the blit at 55
        // uses no material.
        material.SetVector("_OffsetsA", new Vector4(1.5f * tx, 0, -1.5f * tx, 0));
        material.SetVector("_OffsetsB", new Vector4(0.5f * tx, 0, -0.5f * tx, 0));                
        Graphics.Blit(rtTmp, rtTmp2);
        // rtTmp is overwritten by the next blit, so its old contents can be dropped.
        rtTmp.DiscardContents();

        Graphics.Blit(rtTmp2, rtTmp, material, 0);
        material.SetVector("_OffsetsA", new Vector4(1.5f * tx, 1.5f * ty, -1.5f * tx, 1.5f * ty));
        material.SetVector("_OffsetsB", new Vector4(-1.5f * tx, -1.5f * ty, 1.5f * tx, -1.5f * ty));
        
        // Pass 1 reads the blurred result through _Bloom, so this must be bound before the final
        // blit.
        material.SetTexture("_Bloom", rtTmp);
        
        Graphics.Blit(source, destination, material, 1);

        // Released only after the final blit, because the material still samples rtTmp until then.
        RenderTexture.ReleaseTemporary(rtTmp2);
        RenderTexture.ReleaseTemporary(rtTmp);
    }
}
