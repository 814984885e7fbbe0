/*
 * Renders pass 0 of the material into a persistent buffer at 1/ScreenPart size, then composites it
 * as _MaskTex over the source in pass 1. Each frame it also aligns the main camera's depth texture
 * mode with _depthMode and tells the shader through USEDEPTH.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PostVFXMotionBlur : MonoBehaviour
{
    public Material material;
    public DepthTextureMode _depthMode = DepthTextureMode.None;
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
    }

    void CreateBuffers()
    {
        if(!tempRtA)
        {
            tempRtA = new RenderTexture(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
            tempRtA.hideFlags = HideFlags.DontSave;
            tempRtA.useMipMap = false;
            tempRtA.filterMode = FilterMode.Trilinear;
        }
        if(!tempRtB)
        {
            tempRtB = new RenderTexture(Screen.width / ScreenPart, Screen.height / ScreenPart, 0);
            tempRtB.hideFlags = HideFlags.DontSave;
            tempRtB.useMipMap = false;
            tempRtB.filterMode = FilterMode.Trilinear;
        }

        // Needs a camera tagged MainCamera. With Depth, the camera is switched and USEDEPTH set to
        // 1 only when its mode differs. Otherwise, if the camera already matches _depthMode it is
        // reset to None with USEDEPTH 0, so with None this runs every frame.
        if (_depthMode == DepthTextureMode.Depth)
        {
            if (Camera.main.depthTextureMode != _depthMode)
            {
                Camera.main.depthTextureMode = _depthMode;
                material.SetFloat("USEDEPTH", 1.0f);
            }
        }
        else
        {
            if (Camera.main.depthTextureMode == _depthMode)
            {
                Camera.main.depthTextureMode = DepthTextureMode.None;
                material.SetFloat("USEDEPTH", 0.0f);
            }
        }
    }

    public void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!enabled || material == null)
            return;

        // Runs after the material check, since it writes USEDEPTH into the material.
        CreateBuffers();

        Graphics.Blit(source, tempRtB, material, 0);

        material.SetTexture("_MaskTex", tempRtB);
        Graphics.Blit(source, destination, material, 1);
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
