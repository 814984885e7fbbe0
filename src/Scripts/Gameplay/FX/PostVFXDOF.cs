/*
 * Blurs the screen through a material. It downsamples diagonally into a buffer at 1/ScreenPart
 * size, copies it, blurs horizontally back, then composites the blurred buffer as _Bloom over the
 * source. PostFXComplex disables this component while active and re-enables it afterwards.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostVFXDOF : MonoBehaviour
{
    public Material material;
    public Texture2D mask;
    private RenderTexture tempRtA;
    private RenderTexture tempRtB;
    public int ScreenPart = 3;

    void Start()
    {
        if(!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        // A missing material disables the component at Start; a missing mask is only checked per
        // frame.
        if(!material)
        {
            enabled = false;
            return;
        }
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if(!enabled || material == null || mask == null)
            return;

        // Per-frame temporaries, released at the end of OnRenderImage.
        RenderTexture l_bufferA = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
        RenderTexture l_bufferB = RenderTexture.GetTemporary(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);

        float l_offsetX = 1.0f / (source.width / ScreenPart); 
        float l_offsetY = 1.0f / (source.height / ScreenPart);
        material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 1.5f * l_offsetY, -1.5f * l_offsetX, 1.5f * l_offsetY));
        material.SetVector("_OffsetsB", new Vector4(-1.5f * l_offsetX, -1.5f * l_offsetY, 1.5f * l_offsetX, -1.5f * l_offsetY));
        Graphics.Blit(source, l_bufferB, material, 0);

        // Set for the second pass 0 below; the plain copy in between does not use the material.
        material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 0, -1.5f * l_offsetX, 0));
        material.SetVector("_OffsetsB", new Vector4(0.5f * l_offsetX, 0, -0.5f * l_offsetX, 0));
        Graphics.Blit(l_bufferB, l_bufferA);

        l_bufferB.DiscardContents();

        Graphics.Blit(l_bufferA, l_bufferB, material, 0);

        material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 1.5f * l_offsetY, -1.5f * l_offsetX, 1.5f * l_offsetY));
        material.SetVector("_OffsetsB", new Vector4(-1.5f * l_offsetX, -1.5f * l_offsetY, 1.5f * l_offsetX, -1.5f * l_offsetY));
        material.SetTexture("_Bloom", l_bufferB);

        Graphics.Blit(source, destination, material, 1);

        RenderTexture.ReleaseTemporary(l_bufferA);
        RenderTexture.ReleaseTemporary(l_bufferB);
    }
}
