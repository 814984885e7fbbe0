/*
 * Drives one gacha open button and its tooltip. Callers set the cost display through
 * SwitchStateAndUpdate, which hides both icon groups and then shows the one for the cost type with
 * its amount. SetTooltipState sets the top caption and picks a tooltip text for the chest type.
 * For single opens, that text counts down to the next spree using the player's opened-chest count
 * and a limit read from global balancing. ToggleVisibility shows or hides the button together with
 * the tooltip's panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SAC.Shared.Enums;
using TMPro;
using SAC.Shared.BalancingData;

public class GachaFrontUIElement : MonoBehaviour 
{

	/// <summary>
	/// Maps each chest type to three tooltip loca keys: single try, single try when the next open
	/// completes a spree, and multi try. A chest type with no entry here makes SetTooltipState log
	/// an error and return.
	/// </summary>
	private Dictionary<ChestType, GachaTooltipLoca> m_toolTipLocaIdents = new Dictionary<ChestType, GachaTooltipLoca>()
	{
		{ChestType.Bronze	, new GachaTooltipLoca("ui_menu_gacha_txt_singletrybronze"	, "ui_menu_gacha_txt_nexttrybronze", 	"ui_menu_gacha_txt_multitrybronze") },
		{ChestType.Silver	, new GachaTooltipLoca("ui_menu_gacha_txt_singletrysilver"	, "ui_menu_gacha_txt_nexttrysilver", 	"ui_menu_gacha_txt_multitrysilver") },
		{ChestType.Gold		, new GachaTooltipLoca("ui_menu_gacha_txt_singletrygold"	, "ui_menu_gacha_txt_nexttrybronze", 	"ui_menu_gacha_txt_multitrygold") }
	};

	#region UI Handling
	[SerializeField]
	private TextMeshProUGUI m_tooltipText;

	[SerializeField]
	private TextMeshProUGUI m_buttonTopText;

	[SerializeField]
	private bool m_isAgainButton;

	[SerializeField]
	private TextMeshProUGUI m_buttonText;

	[SerializeField]
	private GameObject m_keyGameObject;

	[SerializeField]
	private Image m_imageKey;

	[SerializeField]
	private Image m_currencyImage;

	[SerializeField]
	private GameObject m_diamondGameObject;

	/// <summary>
	/// Holds the last state given to SwitchStateAndUpdate, read through GachaCostType.
	/// </summary>
	private GachaCostType m_currentState;
	#endregion

	#region Internals
	private SpriteAssignment m_spriteAssignment;
	private GachaUIScene m_gachaUiScene;
	#endregion
	public GachaCostType GachaCostType 
	{
		get {return m_currentState;}
	}

	private Root m_root { get {return Root.Instance;}}

	public void SwitchStateAndUpdate(GachaCostType state, int costAmount = 0, string keyName = "")
	{
		// The sprite lookup and scene are fetched once and kept. If Root is missing they stay
		// null, so the key and currency branches return with both icon groups hidden and the old
		// amount text left in place.
		if(m_root != null)
		{
			if(m_spriteAssignment == null)
				m_spriteAssignment = m_root.SpriteAssignment; 
			if(m_gachaUiScene == null)
				m_gachaUiScene = m_root.Registry.GetMonoBehaviour<GachaUIScene>();
		}
		m_diamondGameObject.SetActive(false);
		m_keyGameObject.SetActive(false);
		m_currentState = state;
		switch(state)
		{
		case GachaCostType.Free:
			m_buttonText.text = DIContainer.LocaService.Tr("ui_menu_gacha_free");
			break;
		case GachaCostType.Key:
			ChangeButtonToKey(costAmount, keyName);
			break;
		case GachaCostType.Gold:
			ChangeButtonToCurrency(costAmount, false);
			break;
		case GachaCostType.Diamond:
			ChangeButtonToCurrency(costAmount, true);
			break;
		}
	}

	private void IntializeButtonTopText(bool isSpreeChest)
	{
		string locaIdent = m_isAgainButton ? "menu_gacha_open_again_btn" : "menu_gacha_open_btn";
		int triesAmount = isSpreeChest ? 10 : 1;
		// The caption's placeholder gets 10 for a spree chest and 1 otherwise.
		m_buttonTopText.text = string.Format(DIContainer.LocaService.Tr(locaIdent), triesAmount);
	}

	public void ToggleVisibility(bool setVisible)
	{
		gameObject.SetActive(setVisible);
		if(m_tooltipText != null)
		{
			// The tooltip's parent object is switched with this button, so the tooltip panel shows
			// and hides along with it.
			m_tooltipText.transform.parent.gameObject.SetActive(setVisible);
		}
	}

	public void SetTooltipState(GachaBalancingData currentGachaBalancing, bool isSpreeChest)
	{
		// The caption is set before the lookup, so it changes even when the chest type has no
		// tooltip keys.
		IntializeButtonTopText(isSpreeChest);
		string tooltipText = string.Empty;
		GachaTooltipLoca tooltipLocaIdent;

		if(!m_toolTipLocaIdents.TryGetValue(currentGachaBalancing.ChestType, out tooltipLocaIdent))
		{
			DebugLog.Error(GetType(), string.Format("No loca for gacha type: {0} found!", currentGachaBalancing.ChestType), null);
			return;
		}

		if(isSpreeChest)
		{
			tooltipText = DIContainer.LocaService.Tr(tooltipLocaIdent.MultiTryLocaIdent);
		}
		else
		{
			//1/10. 2/10...
			int openedChests = 0;
			SAC.Shared.Models.CharacterStatsData characterStats = m_root.Character.GetFullCharacterData().CharacterStatsData;
			if((characterStats != null) && (characterStats.OpenedGachaChestType != null))
			{
				characterStats.OpenedGachaChestType.TryGetValue((int) currentGachaBalancing.ChestType, out openedChests);
			}
			int maxOpenedChests = 0;
			// The balancing key is built from the enum member name, so ChestType.Silver gives
			// "SilverSpreeCount". With no such entry the limit stays 0 and the plain single-try
			// text is used.
			string name = string.Format("{0}SpreeCount", System.Enum.GetName(typeof(ChestType), currentGachaBalancing.ChestType));
			SAC.Shared.BalancingData.GlobalBalancingData globalBalancing = DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>(name);
			if(globalBalancing != null)
			{
				maxOpenedChests = (int) globalBalancing.NumberValue;
			}

			// Example with limit 10: after 9 opens, (9+1)%10 is 0, so the spree text shows 10 - 9
			// % 10 = 1. After 3 opens the plain text shows 7. The openedChests > 0 check stops a
			// limit of 1 from matching before any chest is opened.
			if(maxOpenedChests > 0 && (openedChests+1)%maxOpenedChests == 0 && openedChests > 0)
			{
				string locaText = DIContainer.LocaService.Tr(tooltipLocaIdent.SingleTryLocaIdentSpree);
				tooltipText = string.Format(locaText, 10 - (openedChests % 10));
			}
			else
			{
				string locaText = DIContainer.LocaService.Tr(tooltipLocaIdent.SingleTryLocaIdent);
				tooltipText = string.Format(locaText, 10 - (openedChests % 10));
			}
		}
		m_tooltipText.text = tooltipText;
	}

	private void ChangeButtonToKey(int neededKeyAmount, string keyName)
	{
		if(m_spriteAssignment == null)
		{
			return;
		}
		m_keyGameObject.SetActive(true);
		m_buttonText.text = neededKeyAmount.ToString();

		// The key icon is looked up by this name. If no sprite matches, the previous sprite stays
		// on the image.
		string keyIconName = "Icon_"+keyName+"_Large";
		Sprite keySprite;
		if(m_spriteAssignment.TryGetSprite(keyIconName, out keySprite, false))
		{
			m_imageKey.sprite = keySprite;
		}
	}

	private void ChangeButtonToCurrency(int neededGoldAmount, bool setToDiamonds)
	{
		if(m_spriteAssignment == null)
		{
			return;
		}
		// Gold and diamond costs share one icon group and differ only in sprite. SetNativeSize
		// then resizes the image to fit whichever sprite it holds.
		m_diamondGameObject.SetActive(true);
		m_buttonText.text = neededGoldAmount.ToString();

		string currencyIconName = setToDiamonds ? "Icon_Diamond" : "Icon_Gold";
		Sprite currencySprite;
		if(m_spriteAssignment.TryGetSprite(currencyIconName, out currencySprite, false))
		{
			m_currencyImage.sprite = currencySprite;
		}
		
		m_currencyImage.SetNativeSize();
	}

	private struct GachaTooltipLoca
	{
		public string SingleTryLocaIdent;
		public string SingleTryLocaIdentSpree;
		public string MultiTryLocaIdent;

		public GachaTooltipLoca(string singleTryLocaIdent, string singleTryLocaIdentSpree, string multiTryLocaIdent)
		{
			SingleTryLocaIdent = singleTryLocaIdent;
			SingleTryLocaIdentSpree = singleTryLocaIdentSpree;
			MultiTryLocaIdent = multiTryLocaIdent;
		}
	}
}
