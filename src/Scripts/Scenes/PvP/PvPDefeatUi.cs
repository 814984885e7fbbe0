/*
 * Shows the PvP defeat screen. It fills in both fighters' names and swaps in banner sprites from
 * the asset service. Each time the screen starts showing, it rebuilds the hero in the PvP arena
 * setup and, one second later, plays a losing animation on the hero and a cheer on the enemy. It
 * registers itself in the root registry in Awake so other code can find it by type.
 */
using Chimera.UI;
using UnityEngine;
using UnityEngine.UI;

public class PvPDefeatUi : BaseUIScene
{
    [SerializeField] private Text m_playerNameText = null;
    [SerializeField] private Text m_enemyNameText = null;
    [SerializeField] private Image m_upgradeImage = null;
    [SerializeField] private Image m_enhanceImage = null;

	private PvPUIScene m_pvpUiScene
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<PvPUIScene>();
		}
	}

    private CharacterSlotHandler m_characterSlotHandler
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour(this);
    }

    protected override void Start()
    {
        base.Start();
        // The character display is rebuilt each time this UI child starts being added, not only
        // once.
        m_uiChild.AddStarted.AddListener(ActivateCharacterDisplay);

        SetupImages();
    }

    public void Initialize(string enemyName)
    {
        m_playerNameText.text = ControllerContainer.Account.PlayerName;
        m_enemyNameText.text = enemyName;
    }

    private void ActivateCharacterDisplay()
    {
        m_characterSlotHandler.RecreateHero();
		m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, true);
        m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.PvPArena);
		// Invoke finds the method by its name string, so renaming CheerHeros without changing this
		// string silently stops the animations.
		Invoke("CheerHeros", 1.0f);
    }

	private void CheerHeros()
	{
        // Both characters must exist and have an Animator by the time this runs, one second after
        // ActivateCharacterDisplay.
        m_characterSlotHandler.GetCharacterTransform(CharacterType.Hero).GetComponent<Animator>().SetTrigger("Loose");
        m_characterSlotHandler.GetCharacterTransform(CharacterType.PvPEnemy).GetComponent<Animator>().SetTrigger("Cheer");
    }

    public void OnConfirmButtonPressed()
    {
        OnBackButtonPressed();
    }

    /// <summary>
    /// Returns through the UI loader, whereas OnConfirmButtonPressed uses the base back action.
    /// </summary>
    public void GoBackToPvPUi()
    {
        m_root.SACUiLoader.SwitchToPvpUi();
    }

    private void SetupImages()
    {
        Sprite icon;
        // If a sprite is not found, the image keeps its current sprite.
        if (DIContainer.AssetService.TryGetInterfaceSprite("Banner_Upgrade", out icon))
        {
            m_upgradeImage.sprite = icon;
        }

        if (DIContainer.AssetService.TryGetInterfaceSprite("Banner_Enhance", out icon))
        {
            m_enhanceImage.sprite = icon;
        }
    }
}
