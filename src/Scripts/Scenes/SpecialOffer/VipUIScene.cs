/*
 * Drives the VIP screen, which has a status bar comparing the player's purchased diamonds with the
 * threshold of the next VIP level. It also has a pager that shows the perks of one VIP level
 * through VipPerkDisplayElement. When the UI child starts being added, UpdateCurrentVipData starts
 * the pager at the player's level and redraws both parts. Init only records which UI state CloseUi
 * returns to.
 */
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.BalancingData;
using UnityEngine;

public class VipUIScene : BaseUIScene
{
    public class VipUiSceneParameters : IUiSceneParameters
    {
        public string NextUiScene { get; set; }
        public string PreviousScene { get; set; }
    }
    
    private VipUiSceneParameters m_sceneParameters;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_currentVipLevel;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_nextVipLevel;
    [SerializeField]
    private UnityEngine.UI.Image m_progressBar;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_progressBarForegroundText;
    [SerializeField]
    private TMPro.TextMeshProUGUI m_progressBarBackgroundText;
    
    [SerializeField] 
    private VipPerkDisplayElement m_vipPerkDisplayElement;
    [SerializeField]
    private List<UnityEngine.UI.Image> m_navigationDots;
    [SerializeField]
    private AnimatedButton m_showNextVipPerkButton;
    [SerializeField]
    private AnimatedButton m_showPreviousVipPerkButton;
    
    private string m_previousStateName;

    /// <summary>
    /// Level whose perks the pager shows; UpdateCurrentVipData sets it to at least 1, and
    /// DisplayNextVipPerkDisplay moves it one step at a time between 1 and 10.
    /// </summary>
    private int m_currentlyDisplayedVipLevel;
    
    protected override void Awake()
    {
        base.Awake();

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
        m_uiChild.AddStarted.AddListener(UpdateCurrentVipData);
    }
    
    public override void Init(IUiSceneParameters initParameters)
    {
        m_sceneParameters = initParameters as VipUiSceneParameters;
        if (m_sceneParameters == null)
        {
            DebugLog.Error(GetType(),"UI scene parameters are null!");
            return;
        }
        
        m_previousStateName = m_sceneParameters.PreviousScene;
    }
    
    public override void CloseUi()
    {
        m_uiRoot.SwitchUiState(m_previousStateName);
    }

    //called on add started
    private void UpdateCurrentVipData()
    {
        // A player below level 1 still starts the pager at level 1, the lowest page.
        m_currentlyDisplayedVipLevel = (ControllerContainer.Account.CurrentVipLevel < 1 ? 1 : ControllerContainer.Account.CurrentVipLevel);
        
        InitializeVipStatusBar();
        InitializeVipDataDisplay();
    }

    private void InitializeVipStatusBar()
    {
        // The bar caps at level 9 so the next level shown is at most 10: a player at level 12 sees
        // 9 and 10, and one at level 0 sees 0 and 1.
        var displayedCurrentVipLevel = ControllerContainer.Account.CurrentVipLevel > 9 ? 9 : ControllerContainer.Account.CurrentVipLevel;
        var nextVipLevel = displayedCurrentVipLevel + 1;
        
        m_currentVipLevel.text = string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"), displayedCurrentVipLevel);
        m_nextVipLevel.text = string.Format(DIContainer.LocaService.Tr("txt_resource_vip_level"), nextVipLevel);

        // Balancing records are keyed by the level number as a string. With no record for the next
        // level, the level labels are set but the bar and progress texts are left unchanged.
        var vipData = DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>(nextVipLevel.ToString());
        if (vipData == null)
        {
            return;
        }

        // The text caps the owned count at the threshold, so with 500 needed and 750 owned it
        // reads 500 / 500. Image.fillAmount clamps the fill of 1.5 to a full bar.
        var progressString =  $"{System.Math.Min(vipData.DiamondsPurchased, ControllerContainer.Account.m_PlayerVipData.Diamonds)} / {vipData.DiamondsPurchased}";
        m_progressBarForegroundText.text = progressString;
        m_progressBarBackgroundText.text = progressString;
        m_progressBar.fillAmount = (float)ControllerContainer.Account.m_PlayerVipData.Diamonds / vipData.DiamondsPurchased;
    }
    
    public void InitializeVipDataDisplay()
    {
        var vipBalancingData = DIContainer.BalancingProvider.GetBalancingData<VIPBalancingData>(m_currentlyDisplayedVipLevel.ToString());
        m_vipPerkDisplayElement.UpdatePerkDisplay(vipBalancingData);
        
        UpdateNavigationDots(m_currentlyDisplayedVipLevel);

        // Paging stops at 10 and 1, so the buttons are hidden at those ends to match the guard in
        // DisplayNextVipPerkDisplay.
        m_showNextVipPerkButton.gameObject.SetActive(m_currentlyDisplayedVipLevel < 10);
        m_showPreviousVipPerkButton.gameObject.SetActive(m_currentlyDisplayedVipLevel > 1);
    }

    private void UpdateNavigationDots(int currentDisplayedVipLevel)
    {
        Sprite selected = null;
        Sprite unselected = null;
        m_root.SpriteAssignment.TryGetSprite("Dot", out unselected);
        m_root.SpriteAssignment.TryGetSprite("Dot_Selected", out selected);
        
        for (var i = 0; i < m_navigationDots.Count; i++)
        {
            // Dot index i stands for level i + 1, so level 3 marks the third dot; a level beyond
            // the dot count marks none.
            m_navigationDots[i].sprite = (i+1) == currentDisplayedVipLevel ? selected : unselected;
        }
    }
    
    /// <summary>
    /// Function for navigating between different VIP levels
    /// </summary>
    /// <param name="displayNextPerk">Current Displayed VIP Level will get increased if this is true. Otherwise it will get decreased.</param>
    public void DisplayNextVipPerkDisplay(bool displayNextPerk)
    {
        // Only the stored level moves here, by one step and never past 1 or 10. The shown perks
        // and buttons follow it when InitializeVipDataDisplay runs.
        if (displayNextPerk && m_currentlyDisplayedVipLevel == 10 || !displayNextPerk && m_currentlyDisplayedVipLevel == 1)
        {
            return;
        }
        
        m_currentlyDisplayedVipLevel = displayNextPerk ? m_currentlyDisplayedVipLevel + 1 : m_currentlyDisplayedVipLevel - 1;
    }

    public void GoToDiamondShop()
    {
        ControllerContainer.ShopData.GoToShopCategory("DiamondCategory", "VIPUIScene");
    }
}
