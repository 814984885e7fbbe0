/*
 * A UI button that drives optional Animator bool parameters named Highlight, Press and Disable
 * from pointer, selection and submit events, and plays a sound on click. Awake adds the sound to
 * onClick, caches the Animator and, in play mode, starts a coroutine that records which of those
 * parameters exist. Each SetBool is skipped until the matching has flag is true, so a missing
 * parameter is simply ignored. Disable mirrors the interactable state on enable, on each
 * IsInteractable call and after animation properties apply. A submit sets Press and clears it one
 * frame later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Class for the animated button
/// </summary>
[RequireComponent(typeof(Animator))]
public class AnimatedButton : Button
{
    #region Constants
    /// <summary>
    /// These must match the Animator parameter names exactly, because the scan compares them with
    /// ==; a parameter named "press" would not be found.
    /// </summary>
    protected const string BoolHighlight = "Highlight"; //Used for theming
    protected const string BoolPress = "Press"; //Used for theming
    protected const string BoolDisable = "Disable"; //Used for theming
    #endregion

    #region SerializeFields
    /// <summary>
    /// Only this GameObject's name reaches the audio manager, so the sound is looked up by that
    /// name.
    /// </summary>
    [SerializeField] public GameObject m_submitSound;
    #endregion

    #region Protected Variables
    protected Animator m_animator;
    /// <summary>
    /// Stays false until FindAnimatorParameterNames finds the parameter, so SetBool calls made
    /// before the scan ends are skipped.
    /// </summary>
    protected bool hasHighlight;
    protected bool hasPress;
    protected bool hasDisable;
    #endregion

    #region Properties
    protected Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    protected AudioManager m_audioPlayer
    {
        get
        {
            // Null when Root.Instance is null, which PlayButtonSound checks before playing.
            return m_root != null ? m_root.AudioManager : null;
        }
    }
    #endregion

    #region MonoBehaviour
    protected override void Awake()
    {
        base.Awake();
        onClick.AddListener(PlayButtonSound);
        m_animator = GetComponent<Animator>();

        // In edit mode no scan is started, so the has flags stay false and no Animator bool is
        // ever set.
        if (Application.isPlaying)
        {
            m_root.WaitForGameObjectEnabled(gameObject, delegate ()
            {
                StartCoroutine(FindAnimatorParameterNames());
            });
        }
    }

    // Searches in animator if some parameters booleans exist
    IEnumerator FindAnimatorParameterNames()
    {
        // Checks once per frame until the Animator is initialized, then reads its parameter list.
        while (!m_animator.isInitialized)
            yield return null;

        foreach (var param in m_animator.parameters)
        {
            if (param.name == BoolHighlight)
                hasHighlight = true;
            if (param.name == BoolPress)
                hasPress = true;
            if (param.name == BoolDisable)
                hasDisable = true;
        }
    }

    private void PlayButtonSound()
    {
        if (m_submitSound != null && m_audioPlayer != null)
        {
            m_audioPlayer.PlayFromAsset(m_submitSound.name);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetBoolDisable(interactable);
    }
    #endregion

    #region Overrides

    public override bool IsInteractable()
    {
        // Each pointer and select handler calls this, so each one also refreshes Disable as a side
        // effect.
        bool interactable = base.IsInteractable();
        SetBoolDisable(interactable);
        return interactable;
    }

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
        // Press stays true for one frame after a submit; a submit on a non-interactable button
        // starts no coroutine.
        yield return null;

        if (hasPress)
            m_animator.SetBool(BoolPress, false);
    }

    void SetBoolDisable(bool setInteractable)
    {
        // Inverse mapping: interactable true sets Disable false, and false sets it true.
        if (hasDisable)
            m_animator.SetBool(BoolDisable, !setInteractable);
    }
    #endregion

    #region Utils
    /// <summary>
    /// Lets other code clear Press directly; does nothing if the Animator has no Press parameter.
    /// </summary>
    public void ResetPressedButtonState()
    {
        if (hasPress)
            m_animator.SetBool(BoolPress, false);
    }
    #endregion
}
