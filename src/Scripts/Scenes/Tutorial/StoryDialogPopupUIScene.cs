/*
 * Plays a story dialog line by line, switching between a left and a right speaker panel.
 * StartDialog picks the lines for a dialog id and sorts them by step position. If there are no
 * lines or the dialog was already played, it just calls the callback; otherwise it stops any
 * running dialog, queues the lines and shows the popup UI state. DoDialog starts once the UI
 * child's AddFinished fires, and it waits on each line until TriggerNextDialogLine is called.
 * After the last line the dialog is saved to the server, and only in the response is the UI hidden
 * and the finished callback called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Story;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;

public class StoryDialogPopupUIScene : BaseUIScene
{
    /// <summary>
    /// Lines of the current dialog in step order; DoDialog dequeues one line per advance.
    /// </summary>
    private Queue<StoryBalancingData> m_dialogQueue = new Queue<StoryBalancingData>();

    /// <summary>
    /// Cleared at the start of each line and set by TriggerNextDialogLine. The coroutine checks it
    /// once per frame.
    /// </summary>
    private bool m_dialogLineIsReady;
    /// <summary>
    /// Holds whether the shortcuts were visible before the popup opened, so HideDialogSystem can
    /// show them again.
    /// </summary>
    private bool m_showShortCut;

    private Coroutine m_dialogCoroutine;

    /// <summary>
    /// Cleared right after it is called, so each callback runs at most once.
    /// </summary>
    private Action m_dialogFinished;

    [SerializeField]
    private Animator m_LeftDialog;
    [SerializeField]
    private Animator m_RightDialog;

    [SerializeField]
    private Image m_LeftImage;
    [SerializeField]
    private Image m_RightImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_LeftName;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_RightName;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_LeftText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_RightText;

    [SerializeField]
    private GameObject m_LeftBtn;
    [SerializeField]
    private GameObject m_RightBtn;

    private Animator m_worldMapAnimator;

    private bool m_inBattle;
    private string m_currentDialogNameId;

    /// <summary>
    /// Looked up in the registry on every access and may be null.
    /// </summary>
    private WorldMapUIScene m_worldMapUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<WorldMapUIScene>();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        // The dialog coroutine starts only after the popup's add animation ends, not inside
        // StartDialog.
        m_uiChild.AddFinished.AddListener(() =>
        {
            m_dialogCoroutine = StartCoroutine(DoDialog());
        });
    }

    public bool StartDialog(string dialogNameId, Action dialogFinishedCallback, bool inBattle)
    {
        m_currentDialogNameId = dialogNameId;

        m_worldMapAnimator = m_worldMapUiScene == null ? null : m_worldMapUiScene.BackButtonAnimator;

        List<StoryBalancingData> relevantDialoges = DIContainer.BalancingProvider.GetBalancingDataProvider<StoryBalancingData>()
            .GetBalancingDataList().FindAll(storyBalancingData => storyBalancingData.DialogNameId == dialogNameId);

        // Only the first line is checked for having been played. When the check fails, the
        // callback runs at once, no UI is shown and the method returns false.
        if (relevantDialoges.Count < 1 || m_root.Character.WasStoryDialogAlreadyPlayed(relevantDialoges[0]))
        {
            if (dialogFinishedCallback != null)
            {
                dialogFinishedCallback();
            }

            return false;
        }

        // An earlier dialog is stopped, its UI is hidden and its callback is run before being
        // replaced, so its caller is not left waiting.
        if (m_dialogCoroutine != null)
        {
            StopCoroutine(m_dialogCoroutine);

            HideDialogSystem();

            m_dialogCoroutine = null;

            if (m_dialogFinished != null)
            {
                m_dialogFinished();
                m_dialogFinished = null;
            }
        }

        m_dialogFinished = dialogFinishedCallback;

        // List.Sort is not stable, so lines with the same step position may play in any order.
        relevantDialoges.Sort(
            (dialogLine1, dialogLine2) =>
            {
                int comparer = dialogLine1.DialogStepPosition.CompareTo(dialogLine2.DialogStepPosition);
                return comparer;
            });

        m_dialogQueue = new Queue<StoryBalancingData>(relevantDialoges);

        m_inBattle = inBattle;

        ShowDialogSystem(m_inBattle);

        return true;
    }

    public IEnumerator DoDialog()
    {
        if (m_root == null)
        {
            yield break;
        }

        bool firstLine = true;

        StoryBalancingData nextLine = null;

        // Peek leaves the first line in the queue; it only activates the panel on that line's
        // side.
        if (m_dialogQueue != null && m_dialogQueue.Count > 0)
        {
            nextLine = m_dialogQueue.Peek();

            if (nextLine.ScreenPosition == DialogPositionType.one)
            {
                m_LeftDialog.SetTrigger("SetActive");
            }
            else
            {
                m_RightDialog.SetTrigger("SetActive");
            }
        }

        // Tracks which side spoke last, so buttons and Show/Hide triggers change only when the
        // speaker side changes.
        bool lastLineLeft = false;
        bool lastLineRight = false;

        while (m_dialogQueue != null && m_dialogQueue.Count > 0)
        {
            Sprite icon = null;

            m_dialogLineIsReady = false;

            nextLine = m_dialogQueue.Dequeue();

            // "Player" uses an avatar named after the character, "Tutorial_Avatar" comes from the
            // sprite assignment, and any other name comes from the interface sprites.
            if (nextLine.IconName == "Player")
            {
                var iconName = "Avatar_" + m_root.Character.GetCharacterName();

                m_root.SpriteAssignment.TryGetSprite(iconName, out icon);
            }
            else if (nextLine.IconName == "Tutorial_Avatar")
            {
                m_root.SpriteAssignment.TryGetSprite(nextLine.IconName, out icon);
            }
            else
            {
                DIContainer.AssetService.TryGetInterfaceSprite(nextLine.IconName, out icon);
            }

            if (nextLine.ScreenPosition == DialogPositionType.one)
            {
                if (icon != null)
                {
                    m_LeftImage.sprite = icon;
                }
                else
                {
                    Debug.LogError("Asset not found: " + nextLine.IconName);
                }

                // Without a CharacterLocaId, the name key is the icon name plus "_Name".
                m_LeftName.text = string.IsNullOrEmpty(nextLine.CharacterLocaId) ? DIContainer.LocaService.Tr(nextLine.IconName + "_Name") : DIContainer.LocaService.Tr(nextLine.CharacterLocaId);
                m_LeftText.text = DIContainer.LocaService.Tr(nextLine.DialogTextLocaId);

                if (!lastLineLeft)
                {
                    m_LeftBtn.SetActive(true);
                    m_RightBtn.SetActive(false);

                    // On the first line the panel was already activated by "SetActive", so
                    // Show/Hide is skipped.
                    if (!firstLine)
                    {
                        m_LeftDialog.SetTrigger("Show");
                        m_RightDialog.SetTrigger("Hide");
                    }
                }

                lastLineLeft = true;
                lastLineRight = false;
            }
            else
            {
                if (icon != null)
                {
                    m_RightImage.sprite = icon;
                }
                else
                {
                    Debug.LogError("Asset not found: " + nextLine.IconName);
                }

                m_RightName.text = string.IsNullOrEmpty(nextLine.CharacterLocaId) ? DIContainer.LocaService.Tr(nextLine.IconName + "_Name") : DIContainer.LocaService.Tr(nextLine.CharacterLocaId);
                m_RightText.text = DIContainer.LocaService.Tr(nextLine.DialogTextLocaId);

                if (!lastLineRight)
                {
                    m_LeftBtn.SetActive(false);
                    m_RightBtn.SetActive(true);

                    if (!firstLine)
                    {
                        m_LeftDialog.SetTrigger("Hide");
                        m_RightDialog.SetTrigger("Show");
                    }
                }

                lastLineLeft = false;
                lastLineRight = true;
            }

            // Yields one frame at a time until the next line is requested.
            while (!m_dialogLineIsReady)
            {
                yield return null;
            }

            firstLine = false;
        }

        // Reached only after the queue is empty; a coroutine stopped by StartDialog never gets
        // here, so an interrupted dialog is not saved.
        SaveDialogAsCompleted(m_currentDialogNameId);

        m_dialogCoroutine = null;
    }
    
    private void SaveDialogAsCompleted(string dialogNameId)
    {
        m_root.Character.GetFullCharacterData().CharacterStatsData.LastStoryStepFinished = dialogNameId;

        // The spinner reason is removed only in the response, so hiding the UI and calling the
        // callback also wait for the server.
        ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("UpdateStoryProgress");

        DIContainer.SACWebClient.SetStoryProgress(response =>
        {
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("UpdateStoryProgress");

            HideDialogSystem();

            if (m_dialogFinished != null)
            {
                m_dialogFinished();
                m_dialogFinished = null;
            }

            DebugLog.Log(string.Format("Saved story progress with NameId: '{0}'", dialogNameId));
        }, m_root.Character.GetCharacterName(), dialogNameId);
    }

    private void HideDialogSystem()
    {
        // Outside battle this removes the state pushed by AddUiState. In battle the state was
        // switched instead, so it is switched back to "Menu_Combat".
        if (!m_inBattle)
        {
            m_uiRoot.RemoveUiState();
        }
        else
        {
            m_uiRoot.SwitchUiState("Menu_Combat");
        }

        if (m_worldMapAnimator != null)
        {
            m_worldMapAnimator.SetTrigger("Show");
        }

        // Shortcuts come back only if they were visible before, and the flag is cleared only when
        // the element is found.
        if (m_showShortCut)
        {
            ShortcutsUIElement ms = m_root.Registry.GetMonoBehaviour<ShortcutsUIElement>();
            if (ms != null)
            {
                m_showShortCut = false;
                ms.ShowUIElement();
            }
        }
    }

    private void ShowDialogSystem(bool inBattle)
    {
        if (m_uiRoot != null)
        {
            if (!inBattle)
            {
                m_uiRoot.AddUiState("Popup_StoryDialog");
            }
            else
            {
                m_uiRoot.SwitchUiState("Popup_StoryDialog");
            }
        }

        if (m_worldMapAnimator != null)
        {
            m_worldMapAnimator.SetTrigger("Hide");
        }

        ShortcutsUIElement ms = m_root.Registry.GetMonoBehaviour<ShortcutsUIElement>();
        if (ms != null)
        {
            // Saves visibility before hiding so it can be restored afterwards.
            m_showShortCut = ms.IsShown;
            ms.HideUIElement();
        }
    }

    /// <summary>
    /// Each line clears this flag when it starts, so a call made while no line is waiting has no
    /// lasting effect.
    /// </summary>
    public void TriggerNextDialogLine()
    {
        m_dialogLineIsReady = true;
    }
}
