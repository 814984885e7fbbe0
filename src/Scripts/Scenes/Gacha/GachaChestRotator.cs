/*
 * Turns a ring of three gacha chests in 120-degree steps, driven by taps on two direction
 * colliders or by horizontal drags. Awake registers the component in the Root registry. Start
 * subscribes to the shared input events, and OnDestroy removes those handlers again. Each step
 * runs as a coroutine that tells the UI scene which chest is selected and moves the InFront
 * animator flag to it. The coroutine then eases the rotation over a fixed duration through a
 * curve. Input is ignored while a step runs, while interaction is blocked, while the pointer is
 * over UI, or while a tutorial is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Enums;

public class GachaChestRotator : MonoBehaviour
{
    [SerializeField]
    private float m_rotationDuration = 0.5f;

    [SerializeField]
    private Camera m_gachaSceneCamera;

    [SerializeField]
    private List<Transform> m_chestSockets;

    [SerializeField]
    private List<Animator> m_chestAnimators;

    [SerializeField]
    private AnimationCurve m_rotationCurve;

    [SerializeField]
    private List<GameObject> m_directionColliders;

    private GachaUIScene m_gachaScene;

    [SerializeField]
    private float m_swipeThreshold = 30;

    /// <summary>
    /// Current yaw in degrees; starting at 0 and stepping by 120 or 240 modulo 360 keeps it at 0,
    /// 120 or 240.
    /// </summary>
    private float CurrentY = 0.0f;

    [SerializeField]
    private List<Transform> m_rotationTransforms;

    /// <summary>
    /// Set inside the coroutine before its first yield, so input arriving later in the same frame
    /// is already rejected.
    /// </summary>
    private bool m_isRotating;

    public bool IsRotating
    {
        get { return this.m_isRotating; }
    }

    private Root m_root;
    private Chimera.UI.UIRoot m_uiRoot;

    /// <summary>
    /// Set when a drag begins over UI, so the rest of that drag cannot rotate chests even after the
    /// pointer leaves the UI.
    /// </summary>
    private bool m_swipeBlocked = false;

    private bool m_interactionBlocked = false;

    public bool InteractionBlocked
    {
        get { return this.m_interactionBlocked; }
        set { this.m_interactionBlocked = value; }
    }

    private TutorialController m_tutorialController
    {
        get
        {
            // Resolved through the registry on every access rather than cached.
            return this.m_root.Registry.GetMonoBehaviour<TutorialController>();
        }
    }

    private void Awake()
    {
        m_root = Root.Instance;

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour<GachaChestRotator>(this);
        }
    }

    // Use this for initialization
    private void Start()
    {
        if (m_root != null)
        {
            m_gachaScene = m_root.Registry.GetMonoBehaviour<GachaUIScene>();
            m_uiRoot = m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        }

        if (m_chestAnimators.Count > 0 && m_chestAnimators[0] != null)
            m_chestAnimators[0].SetBool("InFront", true);

        // Removing before adding keeps each handler subscribed only once.
        DIContainer.Input.OnTap -= OnTap;
        DIContainer.Input.OnTap += OnTap;

        DIContainer.Input.OnDrag -= OnDrag;
        DIContainer.Input.OnDrag += OnDrag;

        DIContainer.Input.OnStartDrag -= OnStartDrag;
        DIContainer.Input.OnStartDrag += OnStartDrag;

        DIContainer.Input.OnStopDrag -= OnStopDrag;
        DIContainer.Input.OnStopDrag += OnStopDrag;
    }

    private void OnTap(Vector2 tapPosition)
    {
        if (this.m_isRotating || this.m_interactionBlocked || this.m_uiRoot.IsPointerOverGameObject() || this.m_tutorialController.IsTutorialActive)
        {
            return;
        }

        Ray ray = m_gachaSceneCamera.ScreenPointToRay(tapPosition);

        RaycastHit hit;

        // The ray is cast at most 30 units from the camera.
        if (Physics.Raycast(ray, out hit, 30))
        {
            GameObject hitObject = hit.collider.gameObject;

            // The first direction collider rotates with clockwise = true, the second with false;
            // the count checks cover shorter lists.
            if (m_directionColliders.Count > 0 && hitObject == m_directionColliders[0])
            {
                StartCoroutine(RotateChests(true));
            }
            else if (m_directionColliders.Count > 1 && hitObject == m_directionColliders[1])
            {
                StartCoroutine(RotateChests(false));
            }
        }
    }

    void OnStartDrag(Vector2 tapPosition)
    {
        if (this.m_isRotating || this.m_interactionBlocked || this.m_tutorialController.IsTutorialActive)
        {
            return;
        }

        if (this.m_uiRoot.IsPointerOverGameObject())
        {
            this.m_swipeBlocked = true;
        }
    }

    void OnStopDrag(Vector2 startPosition, Vector2 endPosition)
    {
        // The swipe block is kept while interaction is blocked, so ending a drag does not reopen
        // swiping then.
        if (!this.m_interactionBlocked)
        {
            this.m_swipeBlocked = false;
        }
    }

    void OnDrag(Vector2 tapPosition, Vector2 deltaDistance)
    {
        // The horizontal part of the drag delta must reach the threshold, 30 by default, before a
        // drag counts as a swipe.
        if (this.m_isRotating || this.m_swipeBlocked || this.m_interactionBlocked || Mathf.Abs(deltaDistance.x) < m_swipeThreshold || this.m_uiRoot.IsPointerOverGameObject() || this.m_tutorialController.IsTutorialActive)
        {
            return;
        }

        if (deltaDistance.x >= 0)
        {
            StartCoroutine(RotateChests(true));
        }
        else
        {
            StartCoroutine(RotateChests(false));
        }
    }

    // rotate to direction
    IEnumerator RotateChests(bool clockwise)
    {
        m_isRotating = true;

        m_root.AudioManager.PlayFromAsset("Sfx_UI_SwitchPillar");

        float timer = 0.0f;

        // The chest index is the yaw divided by 120, so 0, 120 and 240 give indices 0, 1 and 2.
        int currentChestIndex = (int)(CurrentY / 120);

        // Adding 240 equals turning back 120, so clockwise goes through indices 0, 2, 1, 0, and
        // the other direction goes 0, 1, 2, 0.
        CurrentY = (CurrentY + (clockwise ? 240 : 120)) % 360.0f;

        int nextChestIndex = (int)(CurrentY / 120);

        if (m_gachaScene != null)
        {
            // The index is passed on directly as a GachaChestType value.
            m_gachaScene.SetCurrentGachaChest((GachaChestType) nextChestIndex);
        }

        if (m_chestAnimators.Count > currentChestIndex && m_chestAnimators[currentChestIndex] != null)
            m_chestAnimators[currentChestIndex].SetBool("InFront", false);
        if (m_chestAnimators.Count > nextChestIndex && m_chestAnimators[nextChestIndex] != null)
            m_chestAnimators[nextChestIndex].SetBool("InFront", true);

        // The start rotation is read from this object's transform, while the loop writes to the
        // listed rotation transforms.
        Quaternion startRotation = transform.rotation;
        Quaternion targetRotation = Quaternion.Euler(new Vector3(0, CurrentY, 0));

        // The clamp below makes the timer land exactly on the duration, so the last frame uses t =
        // 1; e.g. with 0.5 s and 0.2 s frames, t goes 0.4, 0.8, 1.
        while (timer != m_rotationDuration)
        {
            timer += Time.deltaTime;

            if (timer > m_rotationDuration)
            {
                timer = m_rotationDuration;
            }

            float t = timer / m_rotationDuration;

            foreach (Transform rotationTransform in m_rotationTransforms)
            {
                // The curve reshapes progress, and Quaternion.Lerp clamps its factor to 0 to 1, so
                // curve values outside that range do not overshoot.
                rotationTransform.rotation = Quaternion.Lerp(startRotation, targetRotation, m_rotationCurve.Evaluate(t));
            }

            foreach (Transform socket in m_chestSockets)
            {
                // The sockets are reset to face world -Z every frame, so the chests keep their
                // facing while their parents turn.
                socket.rotation = Quaternion.LookRotation(Vector3.back);
            }

            yield return null;
        }

        // Cleared only after the final frame, so input stays blocked for the whole animation.
        m_isRotating = false;
    }

    /// <summary>
    /// Removing the handlers keeps the shared input object from calling into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        DIContainer.Input.OnTap -= OnTap;

        DIContainer.Input.OnDrag -= OnDrag;

        DIContainer.Input.OnStartDrag -= OnStartDrag;

        DIContainer.Input.OnStopDrag -= OnStopDrag;
    }
}
