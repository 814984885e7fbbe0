/*
 * Replaces the live view of a tagged camera with a captured still image. SetBlur(true) finds an
 * enabled camera with the tag, disables it, spawns the blur camera prefab as its child with the
 * same settings, renders one frame at a quarter of the screen size into a Texture2D shown in the
 * RawImage, and then disables the blur camera. SetBlur(false) destroys the blur camera and
 * re-enables the tagged camera. A non-null blur camera marks the blurred state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenBlur : MonoBehaviour
{
    [SerializeField]
    private GameObject m_prefabBlurCamera;
    [SerializeField]
    private RawImage m_screenCaptured;
    [SerializeField]
    private string m_cameraToBlurTag = "MainCamera";

    private Camera m_mainCamera;
    private Camera m_camera;
    private RenderTexture m_tempRT;

    /// <summary>
    /// Prevents a second capture. It is cleared only by SetBlur(false).
    /// </summary>
    private bool m_isShowBlur;

    public void SetBlur(bool doBlur, RawImage image)
    {
        // Passing null keeps the RawImage that was previously assigned.
        if (image != null)
        {
            m_screenCaptured = image;
        }

        if (doBlur && m_camera == null)
        {
            // Camera.allCameras lists only enabled cameras, and if several carry the tag, the last
            // one found wins.
            foreach (Camera cam in Camera.allCameras)
            {
                if (cam.CompareTag(m_cameraToBlurTag))
                {
                    m_mainCamera = cam;
                }
            }

            // If no camera matched and none was cached from an earlier call, nothing changes.
            if (m_mainCamera == null)
                return;

            m_mainCamera.enabled = false;
            GameObject blurCameraClone = Instantiate(m_prefabBlurCamera, Vector3.zero, Quaternion.identity);
            if (blurCameraClone != null)
            {
                // Parenting at zero local offset gives the blur camera the tagged camera's pose.
                // CopyFrom below then matches its settings.
                blurCameraClone.transform.parent = m_mainCamera.transform;
                blurCameraClone.transform.localPosition = Vector3.zero;
                blurCameraClone.transform.localScale = Vector3.one;
                blurCameraClone.transform.localRotation = Quaternion.Euler(Vector3.zero);
                m_camera = blurCameraClone.GetComponent<Camera>();
            }
            if (m_camera != null)
            {
                m_camera.CopyFrom(m_mainCamera);
            }

            GetCameraScreenImage();
        }
        else if (!doBlur && m_camera != null)
        {
            // Destroy takes effect at the end of the frame, while the tagged camera renders again
            // immediately.
            Destroy(m_camera.gameObject);
            m_mainCamera.enabled = true;
            m_isShowBlur = false;
        }
    }

    private RenderTexture GetRenderTextureFromCache()
    {
        // A screen of 1920x1080 gives a 480x270 texture with no depth buffer.
        RenderTexture tex = new RenderTexture(Screen.width / 4, Screen.height / 4, 0);
        tex.useMipMap = false;
        tex.filterMode = FilterMode.Bilinear;
        return tex;
    }

    private void GetCameraScreenImage()
    {
        if (!m_isShowBlur)
        {
            m_screenCaptured.texture = GetCameraFrame(m_camera.targetTexture);
            // The blur camera stops rendering after the single capture, and the still image stays
            // on the RawImage.
            m_camera.enabled = false;

            m_isShowBlur = true;
        }
    }

    public Texture2D GetCameraFrame(RenderTexture source)
    {
        RenderTexture rt = GetRenderTextureFromCache();
        Texture2D image = new Texture2D(rt.width, rt.height);
        m_camera.targetTexture = rt;
        m_camera.Render();

        // ReadPixels copies from the active render texture, so rt has to be made active before the
        // read.
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0f, 0f, image.width, image.height), 0, 0);
        // The pixels pass through a JPG encode and reload before Apply uploads them.
        byte[] imageData = image.EncodeToJPG();
        image.LoadImage(imageData);
        image.Apply();

        m_camera.targetTexture = null;
        RenderTexture.active = null;

        // Frees the render texture's GPU data. The returned Texture2D holds its own copy of the
        // pixels.
        rt.Release();
        return image;
    }
}
