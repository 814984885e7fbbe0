/*
 * Tells the player how much of a currency they lack for an offer and can take them to the matching
 * shop category. Initialize stores the price's currency category, the scene the popup came from
 * and an optional callback, then fills the texts. GoToMissingCurrenyCategory starts the shop load,
 * either directly or through that callback. The load may first initialize the shop scene, and
 * after that SwitchUIToShop and SwitchToShopOfferUI move the UI to the shop and open the category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SAC.Shared.Enums;
using SAC.Shared.BalancingData;

public class MissingCurrencyPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private TextMeshProUGUI m_headerText;
	[SerializeField]
	private TextMeshProUGUI m_descriptionText;
	[SerializeField]
	private TextMeshProUGUI m_offerNameText;

	private ShopUIScene m_shopUIScene;
	private NotificationPopupUIScene m_notificationPoupUiScene;
	private Action<Action> m_onChangeUiToShopCallback;
	private string m_shopCategoryToOpen;
	private string m_lastUIScene;
	/// <summary>
	/// Maps each currency to its shop category name. A currency not listed here leaves the category
	/// to open as null.
	/// </summary>
	private Dictionary<InventorySubType, string> m_currencyShopCategories = new Dictionary<InventorySubType, string> {
		{InventorySubType.SoftCurrency, "GoldCategory"},
		{InventorySubType.PremiumCurrency, "DiamondCategory"}
	};

	protected override void Awake ()
	{
		base.Awake ();
		m_root.Registry.AddMonoBehaviour<MissingCurrencyPopupUIScene> (this);
	}

	public void Initialize(KeyValuePair<InventorySubType, float> price, float currentAmount, string localizedOfferName, string lastUiScene, Action<Action> onChangeUiToShopCallback = null)
	{
		// A price equal to the default pair (default key, value 0) is treated as no price, and the
		// popup keeps its previous contents.
		if(price.Equals(default(KeyValuePair<InventorySubType, float>)))
		{
			return;
		}

		m_lastUIScene = lastUiScene;
		// TryGetValue writes null into the field when the currency is not in the map, so an old
		// category from an earlier call cannot carry over.
		m_currencyShopCategories.TryGetValue(price.Key, out m_shopCategoryToOpen);
		m_onChangeUiToShopCallback = onChangeUiToShopCallback;
		// The key is built from the currency enum name in lower case, for example
		// "txt_plural_softcurrency" for SoftCurrency.
		string currencyName = DIContainer.LocaService.Tr("txt_plural_" + price.Key.ToString().ToLower());
		m_headerText.text = string.Format(DIContainer.LocaService.Tr("txt_NotEnough"), currencyName);
		int currencyIconId = DIContainer.LocaParsing.GetCurrencyIconId(price.Key);
		// The missing amount is the price minus what the player has, truncated by the int cast.
		// For example, a price of 150 with 40.5 owned gives 109.5, which is shown as 109.
		m_descriptionText.text = string.Format(DIContainer.LocaParsing.GetLocalizedStringWithColorTags("popup_missingcurrency_dsc_info"), DIContainer.FormattingHelper.FormatNumberToDK((int)(price.Value - currentAmount)), currencyIconId);
		m_offerNameText.text = localizedOfferName;
	}

    public void GoToMissingCurrenyCategory()
    {
		// With a callback, the caller receives LoadShopUI and decides when to run it, for example
		// after its own UI change has finished.
		if(m_onChangeUiToShopCallback != null)
		{
			m_onChangeUiToShopCallback(LoadShopUI);
		}
		else
		{
			LoadShopUI();
		}
	}

	private void LoadShopUI()
	{
		// The shop scene is looked up in the registry once and cached. If it is not registered
		// yet, the lookup is tried again on the next call.
		if(m_shopUIScene == null)
		{
			m_shopUIScene = m_root.Registry.GetMonoBehaviour<ShopUIScene> ();
		}

		// The shop is initialized first only when the popup did not come from the shop itself.
		// SwitchUIToShop runs as the completion callback, and the loading spinner stays up until
		// then.
		if(m_shopUIScene != null && m_lastUIScene != "Menu_Shop")
		{
			m_uiRoot.ShowUIElement("Element_LoadingSpinner");
			m_shopUIScene.Initialize(m_lastUIScene, SwitchUIToShop, true);
		}
		else
		{
			// This path is taken either when the popup came from the shop or when no shop scene
			// was found. With no shop scene, false is passed and the player sees the server error.
			SwitchUIToShop(m_shopUIScene != null);
		}

		// The shop-open event and the source link are recorded only when the player is entering
		// the shop from another scene. This still happens when the shop scene lookup failed.
		if(m_lastUIScene != "Menu_Shop")
		{
			DIContainer.GetAnalyticsSystem().LogEventWithParameters("shop_open", DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(
															new Dictionary<string, string>()
															{
																{ "category_name", m_shopCategoryToOpen },
																{ "source_link", m_lastUIScene }
															})  );
			ControllerContainer.ShopData.LastSourceLink = m_lastUIScene;
		}
	}

	private void SwitchUIToShop(bool shopWasInitializedSuccessfully)
	{
		if(shopWasInitializedSuccessfully)
		{
			// If the target category is still waiting for product information, the player gets an
			// "IAP not available" notification and stays on the popup.
			if (m_shopUIScene.IsCategoryWaitingForProductInfo(m_shopCategoryToOpen))
			{
				DIContainer.PopupService.DisplayNotificationPopup("txt_iap_not_available_error");
			}
			else
			{
				// The order matters: the popup service is told about the accept first, then the UI
				// switches to the shop state if needed, and then the stack entry is removed.
				DIContainer.PopupService.OnAccept(PopupType.MissingCurrency);
				if (m_lastUIScene != "Menu_Shop")
				{
					m_uiRoot.SwitchUiState("Menu_Shop");
				}
				ControllerContainer.UiStack.RemoveNextObjectFromStack();
				// The category can only be opened once the shop's game object is active, so the
				// jump waits for that.
				m_root.WaitForGameObjectEnabled(m_shopUIScene.gameObject, SwitchToShopOfferUI);
			}
		}
		else
		{
			DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
		}
	}

	private void SwitchToShopOfferUI()
	{
		m_shopUIScene.GoToShopCategory(m_shopCategoryToOpen);
	}

    public void CloseMissingCurrencyPopup()
    {
        ControllerContainer.UiStack.Back();
    }
}
