/*
 * A UI toggle with the same animation scheme as the animated button, plus an Active bool that
 * mirrors isOn. Awake scans the Animator parameters at once and listens to onValueChanged.
 * OnToggleValueChanged acts only when the value differs from isOnTemp, the last state it handled;
 * it then sets Active and raises OnActive or OnInactive. Both events also play the on or off
 * sound. OnEnable and UpdateState push the current interactable and isOn state into Disable and
 * Active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Animator), typeof(RectTransform))]
public class AnimatedToggle : Toggle
{
    #region Constants
    const string BoolHighlight = "Highlight"; //Used for theming
    const string BoolPress = "Press"; //Used for theming
    /// <summary>
    /// Set through SetBoolActive to match isOn.
    /// </summary>
    const string BoolActive = "Active"; //Used for theming
    const string BoolDisable = "Disable"; //Used for theming
    #endregion

    #region Sound
    /// <summary>
    /// m_OnSound plays when the toggle turns on and m_OffSound when it turns off; only their names
    /// reach the audio manager.
    /// </summary>
    public GameObject m_OnSound;
    public GameObject m_OffSound;
    #endregion

    #region Events
    /// <summary>
    /// Raised only by OnToggleValueChanged, so only when isOn really changes.
    /// </summary>
    public UnityEvent OnActive;
    public UnityEvent OnInactive;
    #endregion

    #region Private Variables
    private Animator m_animator;
    private bool hasHighlight;
    private bool hasPress;
    private bool hasActive;
    private bool hasDisable;

    /// <summary>
    /// Last isOn value that was acted on; OnToggleValueChanged compares against it to drop repeat
    /// notifications.
    /// </summary>
    private bool isOnTemp;
    #endregion

    #region Properties
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private AudioManager m_audioPlayer
    {
        get
        {
            return m_root != null ? m_root.AudioManager : null;
        }
    }
    #endregion
    
    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        // The sound is attached to OnActive and OnInactive, not to onValueChanged, so a repeated
        // value plays nothing.
        OnActive.AddListener(PlayButtonSound);
        OnInactive.AddListener(PlayButtonSound);
        m_animator = GetComponent<Animator>();

        // Make a copy of the animator names to avoid getting the name multiple times
        var parameters = m_animator.parameters;

        // Unlike the button, this scan runs directly in Awake and does not wait for the Animator
        // to initialize.
        foreach (AnimatorControllerParameter param in parameters)
        {
            if (param.name == BoolHighlight)
                hasHighlight = true;
            if (param.name == BoolPress)
                hasPress = true;
            if (param.name == BoolActive)
                hasActive = true;
            if (param.name == BoolDisable)
                hasDisable = true;
        }

        // Added after the scan, so the has flags are already set when the first change is handled.
        onValueChanged.AddListener(OnToggleValueChanged);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetBoolDisable(interactable);
        SetBoolActive(isOn);
        // Resets the comparison base, so the next change is measured against the state at enable
        // time.
        isOnTemp = isOn;
    }

    private void PlayButtonSound()
    {
        // isOn already holds the new value when the events fire, so turning on picks m_OnSound.
        var sound = isOn ? m_OnSound : m_OffSound;

        if (sound != null && m_audioPlayer != null)
        {
            m_audioPlayer.PlayFromAsset(sound.name);
        }
    }

    // Calls OnActive and OnInactive depending on the toggle state.
    private void OnToggleValueChanged(bool isOnParam)
    {
        // Example: isOnTemp true and a true notification arrives, so it returns with no animation,
        // event or sound.
        if (isOnParam == isOnTemp)
            return;

        isOnTemp = isOnParam;
        SetBoolActive(isOnParam);

        if (isOnParam)
        {
            if (OnActive != null)
                OnActive.Invoke();
        }
        else
        {
            if (OnInactive != null)
                OnInactive.Invoke();
        }
    }

    #endregion

    #region Overrides

    public override bool IsInteractable()
    {
        bool interactable = base.IsInteractable();
        // Every pointer and select handler calls this, so each one also refreshes Disable.
        SetBoolDisable(interactable);
        return interactable;
    }

    /// <summary>
    /// Used to update button state (Active/Inactive and Interactable/NotInteractable) via an external class.
    /// </summary>
    public void UpdateState()
    {
        // Reapplies Disable and Active from the current state without changing isOnTemp or raising
        // events.
        SetBoolDisable(interactable);
        SetBoolActive(isOn);
    }

    //Called every time the user interact with the toggle
    protected override void OnDidApplyAnimationProperties()
    {
        base.OnDidApplyAnimationProperties();
        SetBoolDisable(interactable);
    }

    //When the mouse enters the gameObject
    override public void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        if (IsInteractable() && hasHighlight)
            m_animator.SetBool(BoolHighlight, true);
    }

    //When the mouse exit the gameObject
    override public void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (IsInteractable() && hasHighlight)
            m_animator.SetBool(BoolHighlight, false);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (IsInteractable() && hasPress)
            m_animator.SetBool(BoolPress, true);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (IsInteractable() && hasPress)
            m_animator.SetBool(BoolPress, false);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        if (IsInteractable() && hasHighlight)
            m_animator.SetBool(BoolHighlight, true);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        if (IsInteractable() && hasHighlight)
            m_animator.SetBool(BoolHighlight, false);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
        if (IsInteractable())
        {
            if (hasPress)
                m_animator.SetBool(BoolPress, true);

            StartCoroutine(OnSubmitFinished());
        }
    }

    // IEnumerator that wait 1 frame to invoke onClick some UnityEvents was not working well!
    IEnumerator OnSubmitFinished()
    {
        // Press stays true for one frame after a submit on an interactable toggle.
        yield return null;

        if (hasPress)
            m_animator.SetBool(BoolPress, false);
    }

    void SetBoolDisable(bool setInteractable)
    {
        if (hasDisable)
            m_animator.SetBool(BoolDisable, !setInteractable);
    }

    void SetBoolActive(bool active)
    {
        // Does nothing if the Animator has no Active parameter.
        if (hasActive)
            m_animator.SetBool(BoolActive, active);
    }
    #endregion
}
