/*
 * After each render of the attached camera, including in edit mode, copies its image through pass
 * 0 of the material into that camera's target texture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderCameraToTexture : MonoBehaviour
{
    private Camera      _camera;
    public Material     _materialCombineRT;   

    void Start ()
    {
        _camera = gameObject.GetComponent<Camera>();
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) 
    {
        Graphics.Blit(source, _camera.targetTexture, _materialCombineRT, 0);
    }
}
