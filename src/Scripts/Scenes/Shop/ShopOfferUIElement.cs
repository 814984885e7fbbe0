/*
 * Fills one shop offer tile from balancing data and runs its purchase. Initialize stores the
 * offer, category and store-product data and locks in-game-currency offers whose requirements are
 * unmet. It then calls RefreshSaleDependedDisplay, which works out the price, sale and event
 * state, header text and price button. The price and header id are shared state: vendor offers
 * (those with chests) take them from a loot entry, other offers from balancing, and the sale check
 * can overwrite the price with a discount. The scene's discount timer calls
 * CountdownDiscountTimer, which counts the sale down one second per call and refreshes the tile
 * when the sale ends. OnBuyButtonPressed starts either a store purchase or an in-game currency
 * purchase, and DisplayPurchaseResult updates the tile afterwards.
 */
using System;
using System.Collections.Generic;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopOfferUIElement : MonoBehaviour
{
	/// <summary>
	/// Reads the singleton on every access, so the value is never cached here.
	/// </summary>
	private Root m_root              { get { return Root.Instance; } }
	/// <summary>
	/// Looks the scene up in the registry on every access and gives null when no Root exists.
	/// </summary>
	private ShopUIScene m_shopUIScene{ get { return m_root != null ? m_root.Registry.GetMonoBehaviour<ShopUIScene>() : null; } }

	public ShopOfferBalancingData ShopOfferBalancingData{ get { return m_shopOfferBalancingData; } }
	public bool IsSaleActive 					{ get; private set; }
	/// <summary>
	/// After a refresh this may be the discounted price for in-game currency offers, because the
	/// sale check writes the discount into the same field. For real-money offers it stays the
	/// regular store price.
	/// </summary>
	public KeyValuePair<InventorySubType, float> CurrentPrice	{ get { return m_shopOfferPrice; } }

	#region Fields
#pragma warning disable
	//Text
	[Header("Text")]
	[SerializeField]
	private TextMeshProUGUI m_headerText;
	[SerializeField]
	private TextMeshProUGUI m_nameVipText;
	[SerializeField]
	private TextMeshProUGUI m_earnableVipText;
	[SerializeField]
	private TextMeshProUGUI m_earnableCurrencyText;
	[SerializeField]
	private TextMeshProUGUI m_itemRarityText;
	[SerializeField]
	private TextMeshProUGUI m_timerText;
	[SerializeField]
	private TextMeshProUGUI m_priceAmountText;
	[SerializeField]
	private TextMeshProUGUI m_eventDetailsText;

	//Images
	[Header("Images")]
	[SerializeField]
	private Image m_offerImage;
	[SerializeField]
	private Image m_offerRarityImage;
	[SerializeField]
	private Image m_earnableCurrencyImage;
	[SerializeField]
	private Image m_costImage;
	[SerializeField]
	private GameObject m_offerHighlightDiamond;
	[SerializeField]
	private GameObject m_offerHighlightGold;
	[SerializeField]
	private GameObject m_inventoryBlindRoot;
	[SerializeField]
	private GameObject m_inventoryBlindPrefab;

	//Tags
	[Header("Tags")]
	[SerializeField]
	private GameObject m_eventTag;
	[SerializeField]
	private GameObject m_saleTag;
	[SerializeField]
	private TextMeshProUGUI m_twoLinesSaleText;

	//Timed Payput
	[Header("Timed Payout")]
	[SerializeField]
	private GameObject m_timedPayoutDisplay;
	[SerializeField]
	private Image m_timedPayoutCurrency;
	[SerializeField]
	private TextMeshProUGUI m_timedPayoutAmountText;
	[SerializeField]
	private TextMeshProUGUI m_timedPayoutTimeText;
	[SerializeField]
	private TextMeshProUGUI m_timedPayoutSequenceText;

	//LockState
	[Header("LockState")]
	[SerializeField]
	private GameObject m_lockMarker;
	[SerializeField]
	private TextMeshProUGUI m_lockLevelText;
	[SerializeField]
	private CanvasGroup m_offerCanvasGroup;
	[SerializeField]
	private AnimatedButton m_offerBuyButton;

	//Purchase
	[Header("Purchase")]
	[SerializeField]
	private Animator m_purchaseAnimator;

	//RarityColor
	[Header("Rarity Colors")]
	[SerializeField]
	private List<ItemRarityColor> m_itemRarityColors;

	/// <summary>
	/// Serializable so the rarity-to-color pairs can be edited in the Inspector.
	/// InitializeLootPrice takes the first entry matching the rarity, and a rarity with no entry
	/// leaves the text color unchanged.
	/// </summary>
	[Serializable]
	private class ItemRarityColor
	{
		public ItemRarity ItemRarity;
		public Color RarityColor;
	}
	#pragma warning restore

	#region "NormalFields"
	/// <summary>
	/// Drives the "Disable" look of the buy button, set by IntializePurchaseButtonState.
	/// </summary>
	[SerializeField]
	private Animator m_purchaseButtonAnimator;

	//data for shop & shop offer 
	private ShopOfferBalancingData m_shopOfferBalancingData;
	private ShopCategoryBalancingData m_shopCategoryBalancingData;

	/// <summary>
	/// Chooses between the store-product path and the in-game currency path in pricing, sale
	/// detection and buying.
	/// </summary>
	private bool m_isRealMoneyOffer;
	private PurchasableUnit m_purchasableUnit;
	/// <summary>
	/// Used in place of the regular unit for the price label and the purchase while IsSaleActive is
	/// true.
	/// </summary>
	private PurchasableUnit m_discountPurchasableUnit;
	private PurchasableUnitBalancingData m_purchasableUnitBalancingData;

	private bool m_isEventActive;
	private EventBalancingData m_activeEventBalancingData;

	/// <summary>
	/// Currency type and amount. The default pair means "no price", and InitializePurchaseButton
	/// then leaves the label alone.
	/// </summary>
	private KeyValuePair<InventorySubType, float> m_shopOfferPrice;
	/// <summary>
	/// True when the offer lists chests. Such offers get their price, header and reward icon from a
	/// loot entry instead of plain balancing fields.
	/// </summary>
	private bool m_isVendorOffer;

	//data processed by initiliaze/refreshpurchase
	private string m_headerLocaId;
	/// <summary>
	/// Only counted down for in-game currency offers; real-money sales keep a zero span, so their
	/// timer stays hidden.
	/// </summary>
	private TimeSpan m_discountTimeLeft;
	/// <summary>
	/// Created once per tile and kept; later refreshes reuse it.
	/// </summary>
	private InventoryBlind m_inventoryBlind;
	private LootBalancingData m_shopOfferLoot;
	#endregion
	#endregion

	#region Initialization

	/// <summary>
	/// Stores nothing when the offer data is null: the tile is hidden before any field is touched.
	/// </summary>
	public void Initialize(ShopOfferBalancingData shopOfferBalancingData, bool isRealMoneyOffer, ShopCategoryBalancingData shopCategoryBalancingData, PurchasableUnit purchasableUnit, PurchasableUnit discountPurchasableUnit, PurchasableUnitBalancingData purchasableUnitBalancingData)
	{
		if(shopOfferBalancingData != null)
		{
			m_shopOfferBalancingData = shopOfferBalancingData;
		}
		else
		{
			HideShopOffer();
			return;
		}

		m_purchasableUnit = purchasableUnit;
		m_discountPurchasableUnit = discountPurchasableUnit;
		m_purchasableUnitBalancingData = purchasableUnitBalancingData;

		// A null category keeps whatever category a previous call stored.
		if(shopCategoryBalancingData != null)
		{
			m_shopCategoryBalancingData = shopCategoryBalancingData;
		}

		m_isRealMoneyOffer = isRealMoneyOffer;

		// Only in-game currency offers can be locked.
		if(!m_isRealMoneyOffer)
		{
			CheckBuyRequirement();
		}

		// Must be set before the refresh, which branches on it.
		m_isVendorOffer = m_shopOfferBalancingData.OfferChests != null && m_shopOfferBalancingData.OfferChests.Count > 0;

		// Passes true so the loot reward icon is built once, here, and not on later refreshes.
		RefreshSaleDependedDisplay(true);

		if(!string.IsNullOrEmpty(m_shopOfferBalancingData.CurrencyOfferContent))
		{
			// A currency reward shows the currency icon and amount; otherwise the rarity text
			// takes that place (false means "do not hide").
			IntializeCurrencyReward();
			ToggleEarnedCurrencyDisplay(false);
		}
		else
		{
			ToggleEarnedCurrencyDisplay(true);
		}
			
		// Highlight art and timed payouts belong only to the miscellaneous category.
		if(m_shopCategoryBalancingData != null && m_shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.MISCELLANOUS)
		{
			InitializeCurrencyOfferImage();
			InitializeTimedPayoutDisplay();
		}

		m_shopUIScene.AddDiscountTimerListener(CountdownDiscountTimer);
		// Runs after the refresh so it sees the final price.
		IntializePurchaseButtonState();

		if(DIContainer.ShopHelper.IsVendorShopOffer(shopOfferBalancingData) && DIContainer.ShopHelper.IsShopOfferSoldOut(m_root.Character.GetFullCharacterData(), shopOfferBalancingData))
		{
			// Deferred until the object is active, since the animator bool is set on a tile that
			// may not be enabled yet.
			m_root.WaitForGameObjectEnabled( gameObject, SetShopOfferSoldOut );
		}

		//Workaround because the Shop Scene was not rendered in the first frame
		if(IsSaleActive && m_isEventActive)
		{
			m_root.WaitForGameObjectEnabled( gameObject, () =>
				{
					m_purchaseAnimator.SetBool( "EventSale", true );
				});
		}
	}

	/// <summary>
	/// Locks the tile when the requirements are unmet and unlocks it otherwise. The fulfilled check
	/// always runs, and its result sets the final state.
	/// </summary>
	private void CheckBuyRequirement()
	{
		if(m_shopOfferBalancingData.Requirement == null || m_shopOfferBalancingData.Requirement.Count < 1)
		{
			HandleLockState(false);
		}

		bool isRequirementFullfilled = DIContainer.RequirementService.IsRequirementFulfilled(m_shopOfferBalancingData.Requirement, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());

		if(isRequirementFullfilled)
		{
			HandleLockState(false);
			return;
		}
		else
		{
			HandleLockState(true);
			InitalizeLockedState();
		}			
	}

	/// <summary>
	/// Locked means the lock marker is shown, the buy button component is disabled and the tile is
	/// faded to 30% alpha. Each target is skipped when it is unassigned.
	/// </summary>
	private void HandleLockState(bool lockShopOffer)
	{
		if(m_lockMarker != null)
		{
			m_lockMarker.SetActive(lockShopOffer);
		}

		if(m_offerBuyButton != null)
		{
			m_offerBuyButton.enabled = !lockShopOffer;
		}

		if(m_offerCanvasGroup != null)
		{
			m_offerCanvasGroup.alpha = lockShopOffer ? 0.3f : 1.0f;
		}
	}

	/// <summary>
	/// Shows only the first character-level requirement, e.g. the translated "txt_level" plus "
	/// 12". Without one, the lock text keeps its prefab value.
	/// </summary>
	private void InitalizeLockedState()
	{
		Requirement levelRequirement = m_shopOfferBalancingData.Requirement.Find( requirement => requirement.RequirementType == RequirementType.CHARACTER_LEVEL );

		if(levelRequirement != null)
		{
			m_lockLevelText.text = DIContainer.LocaService.Tr("txt_level") + " " + levelRequirement.RequirementValue;
		}
	}

	private void SetShopOfferSoldOut()
	{
		if(m_purchaseAnimator != null)
		{
			m_purchaseAnimator.SetBool( "SoldOut", true );
		}
	}

	/// <summary>
	/// ignoreShopHelper keeps the current IsSaleActive for in-game offers, so an expired sale is
	/// not re-evaluated as active.
	/// </summary>
	private void InitializeSaleState(bool ignoreShopHelper = false)
	{
		// Captured before IsDiscountAvailable overwrites m_shopOfferPrice through its out
		// parameter, so the percentage can compare old and new prices.
		KeyValuePair<InventorySubType, float> originalPrice = m_shopOfferPrice;

		if(m_isRealMoneyOffer)
		{
			// For store products a sale is active whenever the controller reports a non-empty
			// discount product id.
			IsSaleActive = !string.IsNullOrEmpty(ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(m_purchasableUnitBalancingData));
		}
		else if(!ignoreShopHelper)
		{
			IsSaleActive = DIContainer.ShopHelper.IsDiscountAvailable(m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), m_shopOfferBalancingData, m_shopOfferPrice, out m_shopOfferPrice);
		}

		if(m_saleTag != null)
		{
			m_saleTag.SetActive(IsSaleActive);		
		}

		if(IsSaleActive)
		{
			m_discountTimeLeft = m_isRealMoneyOffer ? new TimeSpan() : TimeSpan.FromSeconds(DIContainer.ShopHelper.GetDiscountTimeLeft(m_shopOfferBalancingData));

			if(m_timerText != null)
			{
				m_timerText.enabled = m_discountTimeLeft.TotalSeconds > 0;
				m_timerText.text = string.Format(DIContainer.LocaService.Tr("menu_shop_sale_discount_txt"), DIContainer.FormattingHelper.FormatTimeSpanToString(m_discountTimeLeft));
			}

			m_twoLinesSaleText.transform.parent.gameObject.SetActive(IsSaleActive);

			string percentageText = string.Empty;
			// Real-money prices come from the parsed store strings and fall back to balancing
			// values when parsing fails. For example, an original of 100 and a discount of 75
			// gives floor((1 - 0.75) * 100) = 25%, and 100 and 67 gives 33%.
			if(m_shopOfferBalancingData.DiscountPrice.Key != InventorySubType.NONE || m_isRealMoneyOffer)
			{
				float originalPriceValue;
				if(!m_isRealMoneyOffer || m_purchasableUnit == null || !float.TryParse(m_purchasableUnit.Price, out originalPriceValue))
				{
					originalPriceValue = originalPrice.Value;
				}

				float discountedPriceValue;
				if(!m_isRealMoneyOffer || m_discountPurchasableUnit == null || !float.TryParse(m_discountPurchasableUnit.Price, out discountedPriceValue))
				{
					discountedPriceValue = m_shopOfferPrice.Value;
				}

				percentageText = string.Format("{0}%", Mathf.FloorToInt((1.0f - (discountedPriceValue / originalPriceValue)) * 100));
			}
			else if(m_shopOfferBalancingData.DiscountPercentagePrice < 1)
			{
				percentageText = string.Format("{0}%", (1.0f - m_shopOfferBalancingData.DiscountPercentagePrice) * 100);
			}

			m_twoLinesSaleText.text = percentageText;
		}
		else
		{
			if(m_timerText != null)
			{
				m_timerText.enabled = false;
			}
		}
	}

	/// <summary>
	/// Does nothing while the tile is hidden. With no sale it refreshes on every call, so a sale
	/// that starts later is picked up.
	/// </summary>
	private void CountdownDiscountTimer()
	{
		if(this.gameObject == null || this.gameObject.activeInHierarchy == false)
			return;
		
		if( !IsSaleActive )
		{
			RefreshSaleDependedDisplay();
		}
		else if( m_shopOfferBalancingData.DiscountEndDateTime > 0 )
		{
			// Assumes one call per second; the span only decreases when the discount has an end
			// date.
			m_discountTimeLeft = m_discountTimeLeft.Subtract(new TimeSpan(0, 0, 1));

			if(m_discountTimeLeft.TotalSeconds <= 0)
			{
				IsSaleActive = false;
				// Unsubscribes so the expired sale is not counted down again.
				m_shopUIScene.RemoveDiscountTimerListener(CountdownDiscountTimer);

				// The refresh resets the price to the regular value. ignoreShopHelper keeps
				// IsSaleActive false instead of asking the helper again.
				RefreshSaleDependedDisplay(false, true);
			}
			else if(m_timerText != null)
			{
				m_timerText.enabled = true;
				m_timerText.text = string.Format(DIContainer.LocaService.Tr("menu_shop_sale_discount_txt"), DIContainer.FormattingHelper.FormatTimeSpanToString(m_discountTimeLeft));
			}
		}
	}

	/// <summary>
	/// Clears the event flag and tag first, so an event from an earlier refresh does not stay
	/// shown.
	/// </summary>
	private void InitializeEventState()
	{
		m_isEventActive = false;

		if(m_eventTag != null)
		{
			m_eventTag.SetActive(false);
		}

		EventBalancingData eventBalancingData = null;
		// The account's purchase event data is passed by ref, so the helper can change it.
		if(DIContainer.EventHelper.TryGetActivePurchaseEventForShopOffer(m_shopOfferBalancingData.NameId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), ref ControllerContainer.Account.m_PurchaseEventData, out eventBalancingData))
		{
			m_isEventActive = true;
			m_activeEventBalancingData = eventBalancingData;

			if(m_eventTag != null)
			{
				m_eventTag.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Order matters: the price is set first, the sale check then reads and may replace it, and the
	/// header and button run last because the loot price step can change the header id.
	/// </summary>
	public void RefreshSaleDependedDisplay(bool initializeLootPrefab = false, bool ignoreShopHelper = false)
	{
		if(m_isVendorOffer)
		{
			if(initializeLootPrefab)
			{
				InitializeLootReward();
			}

			InitializeLootPrice();
		}
		else
		{
			bool requirementsFullfilled = DIContainer.RequirementService.IsRequirementFulfilled(m_shopOfferBalancingData.DisplayRequirements, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());

			// Display requirements show or hide the whole tile on each refresh.
			gameObject.SetActive(requirementsFullfilled);

			m_headerLocaId = m_shopOfferBalancingData.LocaId;
			// Resets to the regular balancing price, dropping any discount written by an earlier
			// sale check.
			m_shopOfferPrice = m_shopOfferBalancingData.Price;

			//Inject actual price from the app store
			if(m_isRealMoneyOffer)
			{
				if(m_purchasableUnit != null)
				{
					float productPrice = 0f;
					if(float.TryParse(m_purchasableUnit.Price, out productPrice))
					{
						// Keeps the currency type and swaps in the parsed store amount. If parsing
						// fails, the balancing amount stays.
						m_shopOfferPrice = new KeyValuePair<InventorySubType, float>(m_shopOfferPrice.Key, productPrice);
					}
				}
			}
		}

		InitializeSaleState(ignoreShopHelper);
		InitializeEventState();

		m_root.WaitForGameObjectEnabled( gameObject, () =>
			{
				m_purchaseAnimator.SetBool("EventSale", IsSaleActive && m_isEventActive);
			});

		InitializeHeaderText();
		InitializePurchaseButton();
	}

	/// <summary>
	/// Real-money offers for players at VIP level 0 use a layout that adds the VIP level the
	/// purchase would reach. All other cases use the plain header.
	/// </summary>
	private void InitializeHeaderText()
	{
		bool playerHasNoVip = m_isRealMoneyOffer && ControllerContainer.Account.CurrentVipLevel == 0;

		if(playerHasNoVip)
		{
			m_nameVipText.text = DIContainer.LocaService.Tr(m_headerLocaId);

			LootBalancingData balancingData = null;
			if(!DIContainer.BalancingProvider.TryGetBalancingData(m_shopOfferBalancingData.CurrencyOfferContent, out balancingData))
			{
				DebugLog.Error("Couldn't find LootBalancingData for currency reward with nameId: " + m_shopOfferBalancingData.CurrencyOfferContent);
				// Returns before the layout parents are toggled, so visibility stays as it was.
				return;
			}

			// The VIP level is derived from the reward's currency amount, read from the offer's
			// currency loot entry.
			int vipLevel = ControllerContainer.Account.GetVipLevelByPurchasedDiamonds(balancingData.Value);

			m_earnableVipText.text = string.Format(DIContainer.LocaService.Tr("txt_shop_ui_earnable_vip"), vipLevel);
		}
		else
		{
			m_headerText.text = DIContainer.LocaService.Tr(m_headerLocaId);
		}

		if(m_nameVipText != null)
		{
			m_nameVipText.transform.parent.gameObject.SetActive(playerHasNoVip);
		}

		m_headerText.transform.parent.gameObject.SetActive(!playerHasNoVip);
	}

	private void InitializeCurrencyOfferImage()
	{
		if(m_offerHighlightDiamond != null)
		{
			// Slot 1 shows the diamond highlight and slot 2 the gold one; any other slot shows
			// neither.
			m_offerHighlightDiamond.SetActive(m_shopCategoryBalancingData.DisplaySlot == 1);
		}

		if(m_offerHighlightGold != null)
		{
			m_offerHighlightGold.SetActive(m_shopCategoryBalancingData.DisplaySlot == 2);
		}

		// Without an icon id, the prefab's sprite stays.
		if(string.IsNullOrEmpty(m_shopOfferBalancingData.AssetIconId))
		{
			return;
		}

		Sprite offerSprite = null;
		if(DIContainer.AssetService.TryGetInterfaceSprite(m_shopOfferBalancingData.AssetIconId, out offerSprite))
		{
			m_offerImage.sprite = offerSprite;
			m_offerImage.SetNativeSize();
		}
	}

	private void InitializePurchaseButton()
	{
		if(m_shopOfferPrice.Equals(new KeyValuePair<InventorySubType, float>()))
		{
			return; //No Shopprice available
		}
			
		PurchasableUnit purchasableUnit;
		string currencyCode;
		decimal finalPrice;

		if(m_isRealMoneyOffer)
		{
			//Format Currency Name/Code
			purchasableUnit = IsSaleActive ? m_discountPurchasableUnit : m_purchasableUnit;
			// During a sale the label shows the discounted store product. A missing currency code
			// falls back to "$", and an unparsable price falls back to the balancing amount.
			currencyCode = purchasableUnit != null && !string.IsNullOrEmpty(purchasableUnit.CurrencyCode) ? purchasableUnit.CurrencyCode : "$";
			finalPrice = purchasableUnit != null && !string.IsNullOrEmpty(purchasableUnit.Price) && decimal.TryParse(purchasableUnit.Price, out finalPrice) ? finalPrice : (decimal)m_shopOfferPrice.Value;
			m_priceAmountText.text = DIContainer.FormattingHelper.FormatCurrency(finalPrice, currencyCode);

			//Hide RealMoneyCostLock Image
			m_costImage.enabled = false;
		}
		else
		{	
			// The amount is cast to int, so 12.7 shows as 12.
			m_priceAmountText.text = DIContainer.FormattingHelper.FormatNumberToDK((int)m_shopOfferPrice.Value);
			ControllerContainer.ShopData.SetCurrencySprite(m_costImage, m_shopOfferPrice.Key);

			// For item pieces, item piece chances and skill points, interactability is left
			// unchanged.
			if(m_shopOfferPrice.Key != InventorySubType.ITEM_PIECE_CHANCE && m_shopOfferPrice.Key != InventorySubType.ITEM_PIECE && m_shopOfferPrice.Key != InventorySubType.SKILLPOINT) //No ItemPieces or SkillPoints
			{
				float missingCurrency = 0;
				m_offerBuyButton.interactable = ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_shopOfferPrice, out missingCurrency);
			}
		}
	}

	/// <summary>
	/// Builds the reward icon for vendor offers from the loot entry the scene loaded for this
	/// offer's id.
	/// </summary>
	private void InitializeLootReward()
	{
		if(m_inventoryBlindPrefab == null || m_inventoryBlindRoot == null)
		{
			return;
		}

		string loadedShopOfferLoot = string.Empty;

		if(m_shopUIScene != null)
		{
			loadedShopOfferLoot = m_shopUIScene.GetLoadedShopOfferLootBalancing(m_shopOfferBalancingData.NameId);
		}

		m_shopOfferLoot = DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>( loadedShopOfferLoot );

		// A missing loot entry hides the whole tile.
		if(string.IsNullOrEmpty(loadedShopOfferLoot) || m_shopOfferLoot == null)
		{
			HideShopOffer();
			return;
		}
			
		// Loot without a type or content keeps the tile but shows no icon.
		if(m_shopOfferLoot.InventorySubType == InventorySubType.NONE || string.IsNullOrEmpty(m_shopOfferLoot.ContentName))
		{
			return;
		}

		if(m_inventoryBlind == null)
		{
			InventoryData inventoryData = DIContainer.LootService.GetInventoryDataFromLootBalancingData(m_shopOfferLoot);
			if(inventoryData != null)
			{
				GameObject inventoryBlindInstance = Instantiate(m_inventoryBlindPrefab);
				m_inventoryBlind = inventoryBlindInstance.GetComponent<InventoryBlind>();
				m_inventoryBlind.Initialize(inventoryData, null, new InventoryBlind.InventoryBlindSettings(false, false, true, true, true));

				// Parented first, then scale and position are reset so the icon sits at the root's
				// origin at unit size.
				inventoryBlindInstance.transform.SetParent(m_inventoryBlindRoot.transform);
				inventoryBlindInstance.transform.localScale = Vector3.one;
				inventoryBlindInstance.transform.localPosition = Vector3.zero;
			}
		}
	}

	private void InitializeLootPrice()
	{
		if(m_shopOfferLoot != null)
		{
			// The offer's own price wins; the loot's shop price is used only when the offer's
			// price type is NONE.
			m_shopOfferPrice = m_shopOfferBalancingData.Price.Key != InventorySubType.NONE ? m_shopOfferBalancingData.Price : m_shopOfferLoot.ShopPrice;

			var contentLoot = DIContainer.LootService.GetContentFromLootBalancingData(m_shopOfferLoot);
			//Handle Text
			if(!contentLoot.Equals(new KeyValuePair<IItemBalancingData, string>()) && m_itemRarityText != null)
			{
				string rarityText = string.Empty;
				ItemRarity rarity = ItemRarity.COMMON;

				if(contentLoot.Key is ResourceBalancingData || contentLoot.Key is ConsumablesBalancingData)
				{
					// Resources and consumables show a count such as "x 5" and keep COMMON for the
					// color lookup.
					rarityText = "x " + m_shopOfferLoot.Value;
				}
				else
				{
					// The text key is clamped to at least rarity 1, but the color uses the raw
					// rarity.
					int itemRarity = contentLoot.Key.Rarity > 0 ? contentLoot.Key.Rarity : 1;
					rarityText = DIContainer.LocaService.Tr("rarity_" + itemRarity);

					rarity = (ItemRarity)contentLoot.Key.Rarity;
				}

				m_itemRarityText.text = rarityText;

				ItemRarityColor itemRarityColor = m_itemRarityColors.Find( itemRarityColorObject => itemRarityColorObject.ItemRarity == rarity );
				if(itemRarityColor != null)
				{
					m_itemRarityText.color = itemRarityColor.RarityColor;
				}

				// The header becomes the content name plus "_name", or the loot's own id when the
				// content name is empty.
				m_headerLocaId = string.IsNullOrEmpty(contentLoot.Value) ? m_shopOfferLoot.NameId : contentLoot.Value + "_name";
			}
		}
		else
		{
			HideShopOffer();
		}
	}

	/// <summary>
	/// Shows the currency icon ("Icon_" plus the content name) and the amount, plus a VIP bonus
	/// line when the player has VIP.
	/// </summary>
	private void IntializeCurrencyReward()
	{
		//Value
		LootBalancingData balancingData = null;
		if(!DIContainer.BalancingProvider.TryGetBalancingData(m_shopOfferBalancingData.CurrencyOfferContent, out balancingData))
		{
			DebugLog.Error("Couldn't find LootBalancingData for currency reward with nameId: " + m_shopOfferBalancingData.CurrencyOfferContent);
			return;
		}

		//Icon
		Sprite contentIcon = null;
		if(m_root.SpriteAssignment.TryGetSprite("Icon_" + balancingData.ContentName, out contentIcon))
		{
			m_earnableCurrencyImage.sprite = contentIcon;
			m_earnableCurrencyImage.SetNativeSize();
		}

		//Text
		m_earnableCurrencyText.text = "+" + DIContainer.FormattingHelper.FormatNumberToDK(balancingData.Value);

		if(ControllerContainer.Account.CurrentVipLevel > 0)
		{
			VIPBalancingData currentBalancingData = ControllerContainer.Account.GetCurrentVipBalancingData();
			// Real-money offers use the bonus for any payment; other offers use the bonus for
			// bundles paid with the hard currency.
			float currencyMultiplier = m_isRealMoneyOffer ? currentBalancingData.BonusHCForAnyPayment : currentBalancingData.BonusScForHcPaidBundle;

			// Truncated: 1000 with a 0.15 multiplier gives a bonus of 150, shown on a second line
			// as "Vip: +150". A bonus of zero adds no line.
			int vipBoost = (int)(balancingData.Value * currencyMultiplier);
			if(vipBoost > 0)
			{
				m_earnableCurrencyText.text += string.Format("\n Vip: +{0}", DIContainer.FormattingHelper.FormatNumberToDK(vipBoost));
			}
		}
	}

	private void InitializeTimedPayoutDisplay()
	{
		if(m_shopOfferBalancingData.TimedPayoutMission.Key != "NULL") // NameId for no mission
		{
			m_timedPayoutDisplay.SetActive(true);

			// If the mission is missing, the display stays visible with its texts unset.
			MissionBalancingData missionBalancing = DIContainer.BalancingProvider.GetBalancingData<MissionBalancingData>(m_shopOfferBalancingData.TimedPayoutMission.Key);
			if(missionBalancing == null)
			{
				return;
			}

			// The mission pair's value fills in the day count.
			m_timedPayoutTimeText.text = string.Format(DIContainer.LocaService.Tr("menu_shop_payout_days_txt"), m_shopOfferBalancingData.TimedPayoutMission.Value);

			// The payout amount is read from the mission's reward chest for the offer's level
			// range.
			LootBalancingData lootBalancing = DIContainer.LootService.GetLootFromChest(missionBalancing.RewardChestId, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), m_shopOfferBalancingData.MinLevelRange, m_shopOfferBalancingData.MaxLevelRange);
			if(lootBalancing != null)
			{
				ControllerContainer.ShopData.SetCurrencySprite(m_timedPayoutCurrency, lootBalancing.InventorySubType);
				m_timedPayoutAmountText.text = "+" + lootBalancing.Value;
			}

			m_timedPayoutSequenceText.text = DIContainer.LocaService.Tr("menu_shop_payout_everyday_txt");
		}
		else
		{
			m_timedPayoutDisplay.SetActive(false);
		}
	}

	/// <summary>
	/// Uses the same three excluded price types as InitializePurchaseButton. Other types make the
	/// button look disabled when the player cannot afford the offer.
	/// </summary>
	private void IntializePurchaseButtonState()
	{
		if(m_shopOfferPrice.Key != InventorySubType.ITEM_PIECE_CHANCE && m_shopOfferPrice.Key != InventorySubType.ITEM_PIECE && m_shopOfferPrice.Key != InventorySubType.SKILLPOINT)
		{
			//Hide skillpoints & itempieches
			float missingCurrency = 0;
			m_purchaseButtonAnimator.SetBool("Disable", !ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_shopOfferPrice, out missingCurrency));
		}
	}

	/// <summary>
	/// The currency icon and text are shown exactly when the rarity text is hidden.
	/// </summary>
	private void ToggleEarnedCurrencyDisplay(bool hideEarnedCurrency)
	{
		if(m_earnableCurrencyImage != null)
		{
			m_earnableCurrencyImage.enabled = !hideEarnedCurrency;
		}

		if(m_earnableCurrencyText != null)
		{
			m_earnableCurrencyText.enabled = !hideEarnedCurrency;
		}

		if(m_itemRarityText != null)
		{
			m_itemRarityText.enabled = hideEarnedCurrency;
		}
	}

	/// <summary>
	/// Hides the tile and logs an error, so a bad balancing entry hides only this offer.
	/// </summary>
	private void HideShopOffer()
	{
		gameObject.SetActive(false);
		DebugLog.Error(GetType(), "The ShopOffer was deactivated because it couldn't be initialized correctly. Check the ShopOfferBalancing!");
	}
	#endregion

    #region Buy
	/// <summary>
	/// Real-money purchases buy the discounted unit while a sale is active, and the callback only
	/// reports success. In-game purchases pass three checks in order: deal restock, inventory space
	/// and currency.
	/// </summary>
	public void OnBuyButtonPressed()
    {
		if(m_isRealMoneyOffer)
		{
			ControllerContainer.InAppPurchaseController.HandleInAppPurchase(IsSaleActive ? m_discountPurchasableUnit : m_purchasableUnit, (PurchaseAnalyticsData transactionData) =>
				{
					DisplayPurchaseResult(true);
				});
		}
		else
		{			
			if(m_shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.DEALS && !ControllerContainer.ShopData.IsCategoryRestockValid(m_shopCategoryBalancingData))
			{
				// The popup's confirm action restocks the category, and the purchase stops here.
				DIContainer.PopupService.DisplayConfirmationPopup (DIContainer.LocaService.Tr("txt_restock_invalid_header"), DIContainer.LocaService.Tr("txt_restock_invalid"), m_shopUIScene.VendorCategoryTopBar.RestockCategory);
				return;
			}

			// Items that stack onto existing inventory skip the capacity check.
			bool itemPutOnStack = m_shopOfferLoot != null ? DIContainer.InventoryHelper.CanItemBePutOnAStack(m_root.Inventory.GetAllDataUnsorted(), DIContainer.LootService.GetInventoryDataFromLootBalancingData(m_shopOfferLoot)) : false;
			if(!itemPutOnStack)
			{
				// Vendor offers need one free slot and other offers none. The scene's save
				// callback is handed to the capacity check.
				if(!ControllerContainer.InventoryData.HasCharacterEnoughInventoryCapacity( DIContainer.ShopHelper.IsVendorShopOffer(m_shopOfferBalancingData) ? 1 : 0, "Menu_Shop", m_shopUIScene.SaveLastDisplayedCategory))
				{
					return;
				}
			}

			//player has not enough currency to buy item
			float missingCurrency;
			if(!ControllerContainer.ShopData.HasPlayerEnoughCurrency(m_shopOfferPrice, out missingCurrency))
			{	
				DIContainer.PopupService.DisplayMissingCurrencyPopup(m_shopOfferPrice, missingCurrency, DIContainer.LocaService.Tr(m_headerLocaId), "Menu_Shop");
				return;
			}

			ControllerContainer.ShopData.BuyShopOffer(m_shopOfferBalancingData.NameId, DisplayPurchaseResult);
		}
	}

	/// <summary>
	/// On success this logs the purchase, plays the buy animation, marks vendor offers sold out and
	/// refreshes the category and tile. On failure it shows a server error popup.
	/// </summary>
	private void DisplayPurchaseResult(bool wasSuccessful)
	{
		if(wasSuccessful)
		{
			DIContainer.GetAnalyticsSystem ().LogEventWithParameters ("shop_purchase", DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters (new Dictionary<string, string> () {
				{"category_name", m_shopCategoryBalancingData.NameId},
				{"source_link", ControllerContainer.ShopData.LastSourceLink}
			}));

			m_purchaseAnimator.SetTrigger("Buy");

			if(DIContainer.ShopHelper.IsVendorShopOffer(m_shopOfferBalancingData))
			{
				m_purchaseAnimator.SetBool("SoldOut", true);
			}

			m_shopUIScene.UpdateOfferInShopCategory(m_shopCategoryBalancingData);
			RefreshSaleDependedDisplay();

			if(m_shopOfferLoot != null)
			{
				// Offers whose loot is priced in gold also raise the gold-offer event when it has
				// listeners.
				if(m_shopOfferLoot.ShopPrice.Key == InventorySubType.GOLD && ControllerContainer.EventRegistry.OnBoughtGoldOffer != null)
				{
					ControllerContainer.EventRegistry.OnBoughtGoldOffer();
				}
			}
		}
		else
		{
			DIContainer.PopupService.DisplayNotificationPopup ("txt_server_error");
		}
	}
    #endregion
}
