/*
 * Keeps this RectTransform positioned over a world-space target. The target position plus an
 * offset rotated by the target is projected through a camera to screen pixels. The result is then
 * scaled by the canvas scaler's reference width over the screen width to give the anchored
 * position. It updates once in Start and then, depending on the chosen mode, on every enable or in
 * every LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWorldToScreenPoint : MonoBehaviour
{
    [SerializeField]
    private Camera m_targetCamera;
    private Transform m_targetTransfrom;
    private Vector3 m_offset;
    private RectTransform rectTransform;
    private Vector2 m_targetPosition;
    private CanvasScaler m_canvasScaler;

    public Transform TargetTransform { set { m_targetTransfrom = value; } }
    public Vector3 Offset { get { return m_offset; } set { m_offset = value; } }
    private Root m_root
    {
        get { return Root.Instance; }
    }
    /// <summary>
    /// Start updates the position in every mode. Always mode uses LateUpdate, so movement made
    /// during Update is already included.
    /// </summary>
    private enum UpdateType { OnStart, OnEnable, Always }
    
    [SerializeField]
    private UpdateType m_updateFrequency = UpdateType.Always;

    private void Awake()
    {
        rectTransform = transform as RectTransform;
        // BattleUIScene must already be registered with Root when this Awake runs. If no camera is
        // assigned, the one tagged MainCamera is used.
        m_canvasScaler = m_root.Registry.GetMonoBehaviour<BattleUIScene>().CombatCanvasScaler;
        if (m_targetCamera == null)
        {
            m_targetCamera = Camera.main;
        }
    }

    private void Start()
    {
        UpdatePosition();
    }

    void OnEnable()
    {
        if (m_updateFrequency == UpdateType.OnEnable)
        {
            UpdatePosition();
        }
    }

    void LateUpdate()
    {
        if (m_updateFrequency == UpdateType.Always)
        {
            UpdatePosition();
        }
    }

    void UpdatePosition()
    {
        // Without a target, the element keeps its last position.
        if (m_targetTransfrom != null)
        {
            // The offset is rotated by the target's rotation, so it is expressed in the target's
            // local axes.
            m_targetPosition = m_targetCamera.WorldToScreenPoint(m_targetTransfrom.position + m_targetTransfrom.rotation * m_offset);
            // With a reference width of 1920 and a screen width of 960, the factor is 2, and
            // screen point (480, 300) becomes (960, 600). The same width-based factor scales both
            // axes.
            float factorWidth = m_canvasScaler.referenceResolution.x / Screen.width;
            rectTransform.anchoredPosition = m_targetPosition * factorWidth;
        }
    }
}
