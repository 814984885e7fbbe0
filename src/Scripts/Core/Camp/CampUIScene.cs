/*
 * Registers the camp UI scene and reacts to it being added to or removed from the UI. When it
 * starts being added, the camp is activated and ambient audio fades up. Once it is added, and
 * unless a feature is loading or a tutorial is active, it refreshes messages and then friends and
 * walks a callback chain that shows popups. Removal fades ambient audio down again.
 */
using Chimera.UI;
using UnityEngine;

public class CampUIScene : BaseUIScene
{
    [SerializeField]
    private Transform m_tutorialRoot;

    public Transform TutorialRoot { get { return m_tutorialRoot; } }

    /// <summary>
    /// Looked up on each access and used to skip the return-to-camp chain during a tutorial.
    /// </summary>
    private TutorialController m_tutorialController
    {
        get { return m_root.Registry.GetMonoBehaviour<TutorialController>(); }
    }

    protected override void Awake()
    {
        base.Awake();

        // Without a root the scene is not registered and none of the listeners below are attached.
        if (m_root == null)
        {
            return;
        }

        m_root.Registry.AddMonoBehaviour<CampUIScene>(this);
        m_uiChild.AddStarted.AddListener(
            () =>
            {
                m_root.Registry.GetMonoBehaviour<Camp>()?.ActivateCamp();
                m_root.AudioManager.FadeAmbientVolumeOverTime(1.0f);
            });
        m_uiChild.AddFinished.AddListener(
            () =>
            {
                // No refresh or popups run while a feature is loading or a tutorial is active.
                if (m_root.SACUiLoader.IsFeatureLoading || m_tutorialController.IsTutorialActive)
                {
                    return;
                }

                ControllerContainer.UpsightController.SetMilestone(UpsightScope.player_return_to_camp, 0);
                ControllerContainer.UpsightController.CheckForConditionalMilestones();

                // Each UpdateContent returns a flag, and only when it is true is a spinner reason
                // added; friend data is requested only inside the message callback, and the friend
                // callback removes both reasons.
                var shouldWait = ControllerContainer.MessageData.UpdateContent(
                    (messageList) =>
                    {
                        var anotherShouldWait = ControllerContainer.FriendData.UpdateContent(
                            (friendlist) =>
                            {
                                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("LoadingMessages");
                                ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("LoadingFriends");
                                ControllerContainer.FriendData.DisplayIncentivePopup(
                                    () =>
                                    {
                                        ControllerContainer.SpecialOfferController.DisplaySpecialOffers(
                                            () =>
                                            {
                                                // All spinner reasons are cleared before at most one
                                                // popup is chosen: the daily reward once per
                                                // session, else a new event not yet shown today,
                                                // else prepared billboard content, else the rating
                                                // popup.
                                                ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
                                                if (!m_root.Gamestate.m_DisplayedDailyRewardPopupThisSession &&
                                                    ControllerContainer.DailyReward.ShowRewardUi(false) == true)
                                                {
                                                    // Set only when the reward UI reports that it was
                                                    // shown, so a false result lets the later checks run
                                                    // in the same pass.
                                                    m_root.Gamestate.m_DisplayedDailyRewardPopupThisSession = true;
                                                    return;
                                                }
                                                if (ControllerContainer.Event.IsNewEventAvailable() && !ControllerContainer.Event.HaveEventsBeenShownToday())
                                                {
                                                    ControllerContainer.Event.ShowEventUI();
                                                    return;
                                                }
                                                if (ControllerContainer.UpsightController.IsNextBillboardContentPrepared())
                                                {
                                                    ControllerContainer.UpsightController.PrepareNextBillboard();
                                                    return;
                                                }
                                                DIContainer.PopupService.DisplayRatingPopup();
                                            }
                                        );
                                    }
                                    );
                            }
                            );
                        if (anotherShouldWait)
                        {
                            ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("LoadingFriends");
                        }
                    }
                    );
                if (shouldWait)
                {
                    ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("LoadingMessages");
                }
            }
        );
        m_uiChild.RemoveStarted.AddListener(
            () =>
            {
                // Mirrors the fade to full volume that runs when the scene starts being added.
                m_root.AudioManager.FadeAmbientVolumeOverTime(0.0f);
            });
    }
}
