/*
 * Keeps the attached camera rendering for m_turnOffSpeed seconds after the component is enabled or
 * after RefreshRenderTexture, then disables the camera.
 */
using UnityEngine;
using System.Collections;

public class CameraDeactivationHandler : MonoBehaviour
{
    private Camera m_Camera;

    [SerializeField]
    private float m_turnOffSpeed = 1.0f;

    private void Start()
    {
        m_Camera = gameObject.GetComponent<Camera>();
        m_Camera.enabled = true;
    }

    private void OnEnable()
    {
        StartCoroutine(DeactivateAfterTime());
    }

    private IEnumerator DeactivateAfterTime()
    {
        // Start runs before this wait ends, so m_Camera is already assigned when it is used below.
        yield return new WaitForSeconds(m_turnOffSpeed);
        m_Camera.enabled = false;
    }

    public void RefreshRenderTexture()
    {
        m_Camera.enabled = true;
        StartCoroutine(DeactivateAfterTime());
    }
}
