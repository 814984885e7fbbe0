/*
 * Adds bloom through a shared material, using persistent buffers at 1/ScreenPart of the screen
 * size. Start binds the mask as the material's _MainTex. Each frame, pass 1 writes the source into
 * tempRtB, and pass 2 blurs it into tempRtA with diagonal offsets and back into tempRtB with
 * horizontal ones. Pass 4 then composites tempRtB as _SecondTex over the source. OnDisable
 * destroys the buffers so they are rebuilt on the next enable.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostVFXBloom : MonoBehaviour
{
    public Material material;
    public Texture2D mask;
    public float intensity = 0.7f;
    public float threshhold = 0.75f;
    public RenderTexture tempRtA;
    public RenderTexture tempRtB;
    public int ScreenPart = 4;

    void Start()
    {
        if(!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }

        if(material != null && mask != null)
        {
            material.SetTexture("_MainTex", mask);
        }
    }

    void CreateBuffers()
    {
        // Each buffer is created only when missing, at the screen size of that moment, and keeps
        // that size until OnDisable frees it.
        if(!tempRtA)
        {
            tempRtA = new RenderTexture(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
            tempRtA.hideFlags = HideFlags.DontSave;
            tempRtA.useMipMap = false;
            tempRtA.filterMode = FilterMode.Bilinear;
        }
        if(!tempRtB)
        {
            tempRtB = new RenderTexture(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
            tempRtB.hideFlags = HideFlags.DontSave;
            tempRtB.useMipMap = false;
            tempRtB.filterMode = FilterMode.Bilinear;
        }
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Returns without writing destination when the material or mask is missing.
        if(!enabled || material == null || mask == null)
            return;

        CreateBuffers();

        // w = intensity / (1 - threshhold), for example 0.7 / 0.25 = 2.8; threshhold must stay
        // below 1 for w to be finite.
        material.SetVector("_Parameter", new Vector4(0.0f, 0.0f, threshhold, intensity / (1.0f - threshhold)));

        float l_offsetX = 1.0f / (source.width / ScreenPart);
        float l_offsetY = 1.0f / (source.height / ScreenPart);

        Graphics.Blit(source, tempRtB, material, 1);

        material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 1.5f * l_offsetY, -1.5f * l_offsetX, 1.5f * l_offsetY));
        material.SetVector("_OffsetsB", new Vector4(-1.5f * l_offsetX, -1.5f * l_offsetY, 1.5f * l_offsetX, -1.5f * l_offsetY));

        Graphics.Blit(tempRtB, tempRtA, material, 2);

        material.SetVector("_OffsetsA", new Vector4(1.5f * l_offsetX, 0, -1.5f * l_offsetX, 0));
        material.SetVector("_OffsetsB", new Vector4(0.5f * l_offsetX, 0, -0.5f * l_offsetX, 0));

        Graphics.Blit(tempRtA, tempRtB, material, 2);

        material.SetTexture("_SecondTex", tempRtB);
        Graphics.Blit(source, destination, material, 4);
    }

    void OnDisable()
    {
        if(tempRtA)
        {
            DestroyImmediate(tempRtA);
            tempRtA = null;
        }
        if(tempRtB)
        {
            DestroyImmediate(tempRtB);
            tempRtB = null;
        }
    }
}
