/*
 * Drives the character selection screen through two sub-states. The parameterless Initialize shows
 * the login state, and Initialize with the loaded character dictionary shows the selection state.
 * Guest and Facebook logins call the content loader, and its completion callback opens the
 * selection state and passes the same data to CharacterSelectionScene. Swipes reach
 * ChangeSelectionTo through the RotateBySwipe found by InitializeRotateBySwipe; this reorders a
 * three-slot positioning array and refreshes the name and level labels once the rotating elements
 * have faded out. StartWithCurrentCharacter locks input, stores the middle slot's class and enters
 * the camp after one second.
 */
using SAC.Shared.Models;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.Enums;

/// <summary>
/// Provides UI interactions for the <see cref="CharacterSelectionScene"/>.
/// </summary>
public class CharacterSelectionUIScene : BaseUIScene
{
    #region Serialized Fields
    [Header("Sub-State Activation")]
    [SerializeField] GameObject m_characterSelectionStateRoot = null;
    /// <summary>
    /// Root of the login buttons, active only in the state set by the parameterless Initialize.
    /// </summary>
    [SerializeField] GameObject m_loginStateRoot = null;

    [Header("Character Selection")]
    [SerializeField] AnimatedButton m_startGameBtn;
    [SerializeField] AnimatedButton m_startAdventureBtn;

    /// <summary>
    /// Label arrays share their indices with m_currentCharacterPositioning: index 0 is the left, 1
    /// the selected middle and 2 the right character.
    /// </summary>
    [SerializeField] TMPro.TextMeshProUGUI[] m_rotatingCharacterNames;
    [SerializeField] TMPro.TextMeshProUGUI[] m_rotatingCharacterLevels;
    [SerializeField] Animator m_rotatingElementsAnimator;
    /// <summary>
    /// Its alpha gates UpdateClassInfoCoroutine, which changes the labels only once the alpha has
    /// reached 0.
    /// </summary>
    [SerializeField] CanvasGroup m_rotatingElementsCanvasGroup;
    [SerializeField] CharacterTooltipBlind m_characterTooltipBlind;
    [Header("Login")]
    [SerializeField] AnimatedButton m_btnFacebookLogin = null;
    #endregion

    #region Private Fields
    private RotateBySwipe m_rotateBySwipe;

    /// <summary>
    /// Class shown in the middle slot, which is also the class passed to the scene when the game
    /// starts.
    /// </summary>
    private ClassSelection m_currentCharacter;

    /// <summary>
    /// Set only in StartWithCurrentCharacter, to the enum name of the chosen class.
    /// </summary>
    private string m_selectedCharacter;

    private Dictionary<ClassSelection, CharacterData> m_characters = new Dictionary<ClassSelection, CharacterData>();

    /// <summary>
    /// Slot order is left, middle, right; UpdateCharacterPositioning rewrites it from the selected
    /// class's integer value.
    /// </summary>
    private ClassSelection[] m_currentCharacterPositioning = { ClassSelection.Warrior, ClassSelection.Seraphim, ClassSelection.Archer };

    /// <summary>
    /// Cached from IsFirstLogin during Initialize; decides which start button shows and whether a
    /// start click is logged.
    /// </summary>
    private bool m_isFirstLogin;
    #endregion

    #region Properties
    /// <summary>
    /// The <see cref="CharacterData.CharacterId"/> of the <see cref="CharacterData"/> object that has been selected.
    /// </summary>
    public string SelectedCharacter { get { return m_selectedCharacter; } }
    #endregion

    /// <summary>
    /// Looked up in the registry on every access, so it yields null until the selection scene has
    /// registered itself.
    /// </summary>
    private CharacterSelectionScene m_characterSelectionScene { get { return m_root.Registry.GetMonoBehaviour<CharacterSelectionScene>(); } }

    protected override void Start()
    {
        base.Start();

        // Registering lets other components fetch this UI through the registry; OnDestroy removes
        // the entry.
        m_root.Registry.AddMonoBehaviour(this);
    }

    /// <summary>
    /// Sets up the rotation-by-swipe template for the character select scene.
    /// </summary>
    public void InitializeRotateBySwipe()
    {
        var selectionScene = m_root.Registry.GetMonoBehaviour<CharacterSelectionScene>();

        if (selectionScene != null)
        {
            m_rotateBySwipe = selectionScene.CharacterRotator;
        }

        // StartWithCurrentCharacter uses m_rotateBySwipe, so this method needs to have found a
        // rotator before the game is started.
        if (m_rotateBySwipe != null)
        {
            // The rotator reports swipes through ChangeSelectionTo and starts at the current
            // class.
            m_rotateBySwipe.Initialize(this, ChangeSelectionTo, m_currentCharacter);
        }
    }

    private void OnDestroy()
    {
        m_root.Registry.RemoveMonoBehaviour<CharacterSelectionUIScene>();
    }

    /// <summary>
    /// Initializes the <see cref="CharacterSelectionUIScene"/> with the given starting arguments.
    /// </summary>
    /// <param name="characterDatas"> The given <see cref="CharacterData"/> dictionary. </param>
    /// <param name="currentClass"> The current <see cref="ClassSelection"/> of the character. </param>
    public void Initialize(Dictionary<ClassSelection, CharacterData> characterDatas, ClassSelection currentClass)
    {
        // Re-enabled here because StartWithCurrentCharacter disables both buttons.
        m_startGameBtn.interactable = true;
        m_startAdventureBtn.interactable = true;
        m_characters = characterDatas;
        m_currentCharacter = currentClass;
        // Positions are rebuilt before UpdateClassInfo reads them, so the labels fill at once
        // without waiting for a fade.
        UpdateCharacterPositioning((int)currentClass);
        UpdateClassInfo();
        m_isFirstLogin = IsFirstLogin();

        m_startGameBtn.gameObject.SetActive(!m_isFirstLogin);
        m_startAdventureBtn.gameObject.SetActive(m_isFirstLogin);

        // On a first login both roots stay hidden; DisplayStartAdventureDialog reveals the
        // selection root later.
        m_characterSelectionStateRoot.SetActive(!m_isFirstLogin);
        m_loginStateRoot.SetActive(false);
        m_characterSelectionScene.CharacterRotator.InteractionBlocked = false;

        if (m_isFirstLogin)
        {
            //Displays dialog waits for it to complete and then lets player start his first mission
            DisplayStartAdventureDialog();
        }
    }

    private void DisplayStartAdventureDialog()
    {
        // The dialog waits until this object is enabled. If no TutorialUiElement is registered,
        // the callback returns early and the selection root stays hidden.
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            var tutorial = m_root.Registry.GetMonoBehaviour<TutorialUiElement>();

            if (tutorial == null)
            {
                return;
            }

            m_uiRoot.ShowUIElement("Element_Tutorial");

            StartCoroutine(tutorial.DisplayDialog("ui_element_tutorial_txt_start_adventure", delegate
            {
                m_uiRoot.HideUIElement("Element_Tutorial");
                // The selection root reappears 0.3 seconds after the tutorial element is hidden.
                m_root.CallDelayed(0.3f, () =>
                {
                    m_characterSelectionStateRoot.SetActive(true);
                });

                DIContainer.GetAnalyticsSystem().LogEventWithParameters("LoginChurn_19_ClickedIntroSeraphim",
                    DIContainer.AnalyticsHelper.GetStandardPayload(), false);
            }));
        });
    }

    /// <summary>
    /// Initializes the <see cref="CharacterSelectionUIScene"/>.
    /// </summary>
    public void Initialize()
    {
        // Login state: swiping is blocked and only the login root is visible.
        m_characterSelectionScene.CharacterRotator.InteractionBlocked = true;
        m_characterSelectionStateRoot.SetActive(false);
        m_loginStateRoot.SetActive(true);
        // The Facebook button is clickable only when the social layer reports Facebook as active.
        m_btnFacebookLogin.interactable = ControllerContainer.SocialData.IsFacebookActive();
    }

    /// <summary>
    /// Changes to the character with the given id.
    /// </summary>
    /// <param name="characterId"> The character to load characterdata for. </param>
    public void ChangeSelectionTo(int characterId)
    {
        // A negative id leaves the selection unchanged and only fires the SwitchChests animator
        // trigger.
        if (characterId < 0)
        {
            m_rotatingElementsAnimator.SetTrigger("SwitchChests");
            return;
        }

        m_currentCharacter = (ClassSelection)characterId;
        UpdateCharacterPositioning(characterId);

        // Passing false makes the label refresh wait until the rotating elements have faded out.
        StartCoroutine(UpdateClassInfoCoroutine(false));
    }

    private void UpdateCharacterPositioning(int currentCharacterId)
    {
        // Each slot is written only if the array is long enough. For id 2, left is (2+1)%3 = 0,
        // middle is 2 and right is (2+2)%3 = 1; for id 0 the order is 1, 0, 2.
        if (m_currentCharacterPositioning.Length > 0)
        {
            //left mini
            m_currentCharacterPositioning[0] = (ClassSelection)(((int)currentCharacterId + 1) % 3);
        }
        if (m_currentCharacterPositioning.Length > 1)
        {
            //middle selected
            m_currentCharacterPositioning[1] = (ClassSelection)currentCharacterId;
        }
        if (m_currentCharacterPositioning.Length > 2)
        {
            //right mini
            m_currentCharacterPositioning[2] = (ClassSelection)(((int)currentCharacterId + 2) % 3);
        }
    }

    IEnumerator UpdateClassInfoCoroutine(bool forceUpdate)
    {
        // Polls once per frame until the alpha reaches 0, so the text swaps while hidden;
        // forceUpdate true skips the wait.
        while (m_rotatingElementsCanvasGroup.alpha > 0f && forceUpdate == false)
        {
            yield return new WaitForEndOfFrame();
        }

        UpdateClassInfo();
    }

    /// <summary>
    /// Updates the class information panel.
    /// </summary>
    void UpdateClassInfo()
    {
        for (int i = 0; i < m_currentCharacterPositioning.Length; ++i)
        {
            // Only slots that have a name label are filled; the level label uses the same index.
            if (i < m_rotatingCharacterNames.Length)
            {
                // The localisation key is built from the lower-cased enum name, so Archer gives
                // class_name_archer.
                m_rotatingCharacterNames[i].text = DIContainer.LocaService.Tr("class_name_" + m_currentCharacterPositioning[i].ToString().ToLower());

                CharacterData characterData;
                // A class missing from the dictionary keeps its previous level text.
                if (m_characters.TryGetValue(m_currentCharacterPositioning[i], out characterData))
                {
                    // A positive ChampionLevel replaces the normal level. ChampionLevel 3 shows
                    // the champion-level text followed by 3, while ChampionLevel 0 with Level 12
                    // shows the level text followed by 12.
                    bool isChampion = characterData.ChampionLevel > 0;
                    m_rotatingCharacterLevels[i].text = isChampion ? DIContainer.LocaService.Tr("generic_txt_championlevel") + " " +
                        characterData.ChampionLevel : DIContainer.LocaService.Tr("txt_level") + " " + characterData.Level;
                }
            }
        }

        // The tooltip follows the selected class, not the slot order.
        m_characterTooltipBlind.DisplayTooltipForClass(m_currentCharacter);
    }

    /// <summary>
    /// Starts the game with the given character.
    /// </summary>
    public void StartWithCurrentCharacter()
    {
        // Starting needs at least three loaded characters; with fewer, the click does nothing.
        if (m_characters.Count < 3)
        {
            return;
        }

        if (m_isFirstLogin)
        {
            DIContainer.GetAnalyticsSystem().LogEventWithParameters("LoginChurn_20_ClickedStartAdventure", DIContainer.AnalyticsHelper.GetStandardPayload(), false);
        }

        m_startGameBtn.interactable = false;
        m_startAdventureBtn.interactable = false;
        // Buttons and swiping are locked so the selection cannot change during the one-second
        // delay.
        m_rotateBySwipe.InteractionBlocked = true;
        m_selectedCharacter = m_currentCharacter.ToString();
        m_characterSelectionScene.SelectCharacter(m_currentCharacter);
        // After UpdateCharacterPositioning the middle slot equals m_currentCharacter; IsFirstLogin
        // reads this stored value on later visits.
        DIContainer.StorageService.SetInt("LastLoadedCharacter", (int)m_currentCharacterPositioning[1]);
        ControllerContainer.ResetController();
        StartCoroutine(StartGameWithDelay());
    }

    IEnumerator StartGameWithDelay()
    {
        yield return new WaitForSeconds(1);

        CharacterData currentCharacterData;
        // If the selected class has no data, the coroutine ends without leaving the scene and the
        // inputs stay locked.
        if (m_characters.TryGetValue(m_currentCharacterPositioning[1], out currentCharacterData))
        {
            m_root.GoToCamp(currentCharacterData, true);
        }
    }

    /// <summary>
    /// Logs the player in as a guest.
    /// </summary>
    public void GuestLogin()
    {
        m_uiRoot.ShowUIElement("Element_LoadingSpinner");

        var achievementServiceId = ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin();
        var socialType = DIContainer.AchievementService.GetSocialType();

        // Records Unlinked when the plugin returns no achievement id, and the social type's name
        // otherwise.
        ControllerContainer.Account.SetLastLoginPlatform(string.IsNullOrEmpty(achievementServiceId) ? "Unlinked" : socialType.ToString());

        if (!m_root.m_TestGamecenter && !m_root.m_TestGooglePlay)
        {
            // The Game Center and Google Play test flags suppress the started-before marker.
            DIContainer.StorageService.SetInt("apphasbeenstartedbefore", 1);
        }

        // A guest login sends no Facebook id. The achievement id goes to whichever of the Game
        // Center and Google Play arguments matches the social type, and the other gets an empty
        // string.
        m_root.ContentLoader.Login(string.Empty, socialType == SocialType.Gamecenter ? achievementServiceId : string.Empty, socialType == SocialType.Googleplay ? achievementServiceId : string.Empty, () =>
        {
            m_root.HideLoadingSpinner();
            // On completion the selection state opens with Seraphim selected, and the scene builds
            // characters from the same loaded data.
            Initialize(m_root.ContentLoader.LoadedCharacterDatas, ClassSelection.Seraphim);
            m_characterSelectionScene.InitializeCharacters(m_root.ContentLoader.LoadedCharacterDatas, true);
        }, true);
    }

    /// <summary>
    /// Checks if the user logged in for the first time
    /// </summary>
    public bool IsFirstLogin()
    {
        bool isFirstLogin = true;

        int lastLoadedCharacter;

        lastLoadedCharacter = DIContainer.StorageService.GetInt("LastLoadedCharacter", -1);

        //We dont have to check for the level if we played the game with more than one character
        if (lastLoadedCharacter > 0)
        {
            isFirstLogin = false;
        }
        else
        {
            foreach (KeyValuePair<ClassSelection, CharacterData> keyValue in m_root.ContentLoader.LoadedCharacterDatas)
            {
                if (keyValue.Value.Level > 1)
                {
                    isFirstLogin = false;
                    break;
                }
            }
        }

        return isFirstLogin;
    }

    /// <summary>
    /// Logs the player in via facebook.
    /// </summary>
    public void FacebookLogin()
    {
        ControllerContainer.SocialData.LoginFacebook(FacebookLoginCallback);
    }

    private void FacebookLoginCallback(bool success)
    {
        // A false result returns before the spinner is shown and leaves the login state unchanged.
        if (!success)
        {
            return;
        }

        m_uiRoot.ShowUIElement("Element_LoadingSpinner");
        ControllerContainer.Account.SetLastLoginPlatform("Facebook");

        if (!m_root.m_TestGamecenter && !m_root.m_TestGooglePlay)
        {
            DIContainer.StorageService.SetInt("apphasbeenstartedbefore", 1);
        }

        var achievementServiceId = ControllerContainer.SocialData.GetAchievementServiceIdFromPlugin();

        // Follows the same flow as GuestLogin, but sends the Facebook id from the plugin and
        // records Facebook as the platform.
        m_root.ContentLoader.Login(ControllerContainer.SocialData.GetFacebookIdFromPlugin(), DIContainer.AchievementService.GetSocialType() == SocialType.Gamecenter ? achievementServiceId : string.Empty, DIContainer.AchievementService.GetSocialType() == SocialType.Googleplay ? achievementServiceId : string.Empty, () =>
        {
            m_root.HideLoadingSpinner();
            Initialize(m_root.ContentLoader.LoadedCharacterDatas, ClassSelection.Seraphim);
            m_characterSelectionScene.InitializeCharacters(m_root.ContentLoader.LoadedCharacterDatas, true);
        }, true);
    }
}
