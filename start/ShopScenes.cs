// The start's shop, refresh and VIP scenes: the parts that their prefabs hold (category slots, offer prefabs, panel animators, refresh offer blinds, VIP perk rows and level buttons).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using static SceneData;

public static class ShopScenes
{
	private const int ShopCategorySlots = 6;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name == "Menu_Shop")
		{
			SetUpShop(sceneRoot);
		}
		else if (sceneRoot.name == "Popup_Refresh")
		{
			SetUpRefreshOffers(sceneRoot.GetComponent<RefreshPopupUIScene>());
		}
		else if (sceneRoot.name == "Menu_Vip")
		{
			GiveTextsOwnObjects(sceneRoot, true);
			SetUpVipLevelButtons(sceneRoot.GetComponent<VipUIScene>());
			SetUpVipPerks(sceneRoot.GetComponentInChildren<VipPerkDisplayElement>(true));
		}
	}

	private static void SetUpRefreshOffers(RefreshPopupUIScene popup)
	{
		GiveTextsOwnObjects(popup.gameObject, true);
		foreach (bool adOffer in new[] { true, false })
		{
			RefreshOfferBlind blind = (RefreshOfferBlind)GetField(popup, adOffer ? "m_leftRefreshOfferBlind" : "m_rightRefreshOfferBlind");
			AnimatedButton buy = NewPart<AnimatedButton>(blind.gameObject, "BuyButton");
			buy.onClick.AddListener(() => popup.PurchaseRefreshOffer(adOffer));
			SetField(blind, "m_buyButton", buy);
			SetField(blind, "m_buyButtonPriceImage", NewPart<UnityEngine.UI.Image>(buy.gameObject, "PriceImage"));
			SetField(blind, "m_refillImage", NewPart<UnityEngine.UI.Image>(blind.gameObject, "RefillImage"));
		}
	}

	private static void SetUpVipLevelButtons(VipUIScene vip)
	{
		foreach (bool next in new[] { true, false })
		{
			AnimatedButton button = NewPart<AnimatedButton>(vip.gameObject, next ? "NextVipLevel" : "PreviousVipLevel");
			button.onClick.AddListener(() => vip.DisplayNextVipPerkDisplay(next));
			button.onClick.AddListener(vip.InitializeVipDataDisplay);
			SetField(vip, next ? "m_showNextVipPerkButton" : "m_showPreviousVipPerkButton", button);
		}
	}

	private static void SetUpShop(GameObject sceneRoot)
	{
		ShopUIScene shop = sceneRoot.GetComponent<ShopUIScene>();
		SetField(shop, "m_categoriesAnimator", NewPanelAnimator(sceneRoot, "Categories", "Visible"));
		SetField(shop, "m_currencyOfferAnimator", NewPanelAnimator(sceneRoot, "CurrencyOffers", "Hidden"));
		SetField(shop, "m_vendorOfferAnimator", NewPanelAnimator(sceneRoot, "VendorOffers", "Hidden"));
		SetField(shop, "m_currencyCategoryTopBar", NewPart<ShopTopBarUIElement>(sceneRoot, "CurrencyTopBar"));
		SetField(shop, "m_vendorCategoryTopBar", NewPart<ShopTopBarUIElement>(sceneRoot, "VendorTopBar"));
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		prefabs.transform.SetParent(sceneRoot.transform, false);
		GameObject currencyOffer = NewPart<ShopOfferUIElement>(prefabs, "CurrencyOffer").gameObject;
		ShopOfferUIElement vendorOffer = NewPart<ShopOfferUIElement>(prefabs, "VendorOffer");
		SetField(vendorOffer, "m_inventoryBlindPrefab", NewPart<InventoryBlind>(prefabs, "InventoryBlind").gameObject);
		foreach (ShopOfferUIElement offer in new[] { currencyOffer.GetComponent<ShopOfferUIElement>(), vendorOffer })
		{
			foreach (string text in new[] { "m_headerText", "m_nameVipText", "m_twoLinesSaleText" })
			{
				SetField(offer, text, NewChild(NewChild(offer.gameObject, text.Substring(2) + "Box"), text.Substring(2)).AddComponent<TMPro.TextMeshProUGUI>());
			}
		}
		FieldInfo setupsField = typeof(ShopUIScene).GetField("m_shopCategoryElementSetups", BindingFlags.Instance | BindingFlags.NonPublic);
		IList setups = (IList)setupsField.GetValue(shop);
		for (int slot = 1; slot <= ShopCategorySlots; slot++)
		{
			ShopCategoryUIElement category = NewPart<ShopCategoryUIElement>(sceneRoot, "Category" + slot);
			SetField(category, "m_currencyOfferPrefab", currencyOffer);
			SetField(category, "m_vendorOfferPrefab", vendorOffer.gameObject);
			object setup = Activator.CreateInstance(setupsField.FieldType.GetGenericArguments()[0], true);
			SetField(setup, "slotIndex", slot);
			SetField(setup, "shopCategoryUIElement", category);
			setups.Add(setup);
		}
	}

	private static void SetUpVipPerks(VipPerkDisplayElement display)
	{
		FieldInfo perksField = typeof(VipPerkDisplayElement).GetField("m_vipPerks", BindingFlags.Instance | BindingFlags.NonPublic);
		IList perks = (IList)perksField.GetValue(display);
		Type perkType = perksField.FieldType.GetGenericArguments()[0];
		foreach (object type in Enum.GetValues(perkType.GetField("m_PerkType").FieldType))
		{
			object perk = Activator.CreateInstance(perkType, true);
			GameObject perkObject = new GameObject(type.ToString());
			perkObject.transform.SetParent(display.transform, false);
			SetField(perk, "m_PerkType", type);
			SetField(perk, "m_VipPerk", perkObject);
			SetField(perk, "m_VipPerkNameText", NewPart<TMPro.TextMeshProUGUI>(perkObject, "Name"));
			SetField(perk, "m_VipPerkBonusText", NewPart<TMPro.TextMeshProUGUI>(perkObject, "Bonus"));
			SetField(perk, "m_VipPerkNameLocaIdent", "txt_vip_ui_perks_" + type.ToString().ToLowerInvariant());
			perks.Add(perk);
		}
	}
}
