/*
 * Draws every camera frame through the assigned material's first pass, binding the source image as
 * _MainTex, and turns itself off in Start without image-effect support.
 */
using UnityEngine;


[ExecuteInEditMode]
public class PostVFXVignette : MonoBehaviour 
{
	public Material material;
	

	void Start () 
	{
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }
	
	public void OnRenderImage (RenderTexture source, RenderTexture destination) {

        if (!enabled || material == null)
        {
            return;
        }
        material.SetTexture("_MainTex", source);
        Graphics.Blit(source, destination, material, 0);
	}
}
