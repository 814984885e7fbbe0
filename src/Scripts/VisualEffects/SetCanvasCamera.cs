using UnityEngine;

// Ensure Class have a Canvas
[RequireComponent(typeof(Canvas)), DisallowMultipleComponent]
public class SetCanvasCamera : MonoBehaviour
{
    private Canvas m_canvas;

    void Awake()
    {
        m_canvas = GetComponent<Canvas>();

        // Camera.allCameras lists only enabled cameras; if several carry the tag, the last one
        // wins, and if none does, worldCamera is left unchanged.
        foreach (Camera camera in Camera.allCameras)
        {
            // Change worldCamera to UICamera
            if (camera.CompareTag("UICamera"))
                m_canvas.worldCamera = camera;
        }
    }

}
