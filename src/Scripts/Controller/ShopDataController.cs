/*
 * Handles the shop side of the client. It reports whether any shop category holds a discounted
 * offer the player has not yet seen, and builds function-trigger parameters from the current game
 * state. It opens a shop category through a scene initialization and a UI state switch, checks
 * VIP-level prices, and sends purchase requests whose responses update inventory, character and
 * account data. GoToShopCategory stores m_isInShop and m_lastShopCategoryName before starting
 * initialization, because the SwitchUiToShop and SwitchToShopOfferUi callbacks read them later.
 * Scene objects are looked up from the registry on every access rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chimera.UI;
using SAC;
using SAC.Client;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for Data
/// </summary>
public class ShopDataController
{
    /// <summary>
    /// Whether the UI was already in the "Menu_Shop" state when GoToShopCategory ran;
    /// SwitchUiToShop uses it to skip a redundant state switch.
    /// </summary>
    private bool m_isInShop;
    /// <summary>
    /// Category to show once the asynchronous shop initialization and the wait for the scene object
    /// finish.
    /// </summary>
    private string m_lastShopCategoryName;
    public string LastSourceLink = string.Empty;

    public ShopDataController()
    {
    }

    #region Properties

    // Private
    private Root m_root
    {
        // Each private property resolves on every access, so the values reflect the registry at
        // call time.
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour <UIRoot> (); }
    }

    private ShopUIScene m_shopUIScene
    {
        get { return m_root.Registry.GetMonoBehaviour <ShopUIScene> (); }
    }

    private ResourcesUIElement m_resourcesUiElement
    {
        get { return m_root.Registry.GetMonoBehaviour <ResourcesUIElement> (); }
    }

    #endregion

    public bool HasShopUnwitnessedSaleOffers ()
    {
	    // Scans every category and gives each one only the offers whose CategoryId equals the
	    // category NameId and whose display requirements the current character and inventory meet;
	    // it stops at the first category with an unseen discount.
	    List <ShopCategoryBalancingData> shopCategoryBalancingDatas = DIContainer.BalancingProvider.GetBalancingDataProvider <ShopCategoryBalancingData> ().GetBalancingDataList ();
	    List <ShopOfferBalancingData> allShopOfferBalancingData = DIContainer.BalancingProvider.GetBalancingDataProvider <ShopOfferBalancingData> ().GetBalancingDataList ();

        for (int shopCategoryIndex = 0; shopCategoryIndex < shopCategoryBalancingDatas.Count; shopCategoryIndex++)
        {
            List <ShopOfferBalancingData> shopOfferBalancingDataFromCategory = allShopOfferBalancingData.FindAll (
					shopOffer => shopOffer.CategoryId == shopCategoryBalancingDatas [shopCategoryIndex].NameId && 
					DIContainer.RequirementService.IsRequirementFulfilled (shopOffer.DisplayRequirements, m_root.Character.GetFullCharacterData (), m_root.Inventory.GetAllDataUnsorted ()));
            
            if (HasCategoryUnwitnessedSaleOffers (shopCategoryBalancingDatas [shopCategoryIndex].NameId, shopOfferBalancingDataFromCategory))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns false for an empty offer list; otherwise returns true at the first offer that
    /// currently has a discount and whose NameId is not among the witnessed idents.
    /// </summary>
    public bool HasCategoryUnwitnessedSaleOffers (string categoryNameId, List <ShopOfferBalancingData> shopOfferBalancingDataFromCategory)
    {
        bool hasShopUnwitnessedSaleOffers = false;
        // Enum.Parse throws if the category NameId is not the name of an AttentionDataType member,
        // so each checked category id must match one.
        AttentionDataType attentionDataTypeEnum = (AttentionDataType) Enum.Parse (typeof (AttentionDataType), categoryNameId);
        List <string> witnessedShopOffers = ControllerContainer.AttentionData.GetWitnessedIdentsForScreenType (attentionDataTypeEnum);

	    for (int shopOfferIndex = 0; shopOfferIndex < shopOfferBalancingDataFromCategory.Count; shopOfferIndex++)
	    {
		    ShopOfferBalancingData shopOfferBalancingData = shopOfferBalancingDataFromCategory [shopOfferIndex];
            if (DIContainer.ShopHelper.IsDiscountAvailable (m_root.Character.GetFullCharacterData (), m_root.Inventory.GetAllDataUnsorted (), shopOfferBalancingData) && 
                    !witnessedShopOffers.Contains (shopOfferBalancingData.NameId))
            {
                hasShopUnwitnessedSaleOffers = true;
                break;
            }
	    }

        return hasShopUnwitnessedSaleOffers;
    }

    /// <summary>
    /// Gets the FunctionTrigger parameters for the given trigger type
    /// </summary>
    public KeyValuePair <FunctionTriggerType, string[]> GetFunctionTriggerParameter (FunctionTriggerType functionTriggerType)
    {
        // The default pair, with a null parameter array, is returned for ClientLogin and for any
        // trigger type not listed below.
        KeyValuePair <FunctionTriggerType, string[]> functionTriggerParameters = new KeyValuePair <FunctionTriggerType, string[]> ();

        switch (functionTriggerType)
        {
            // Client Login
            case FunctionTriggerType.ClientLogin:
                break;

            // Enter World Map Stage
            case FunctionTriggerType.EnterWorldMapStage:
                // Stage-based triggers (world map and NPC attack) pass the current stage id as
                // their only parameter.
                functionTriggerParameters = new KeyValuePair <FunctionTriggerType, string[]> (functionTriggerType, new string[]
                {
                    m_root.Gamestate.CurrentStageId
                });
                break;

            // Attack NPC
            case FunctionTriggerType.AttackNPC:
                functionTriggerParameters = new KeyValuePair <FunctionTriggerType, string[]> (functionTriggerType, new string[]
                {
                    m_root.Gamestate.CurrentStageId
                });
                break;

            // Enter PVP
            case FunctionTriggerType.EnterPVP:
                // PVP triggers pass the current dungeon id instead of the stage id.
                functionTriggerParameters = new KeyValuePair <FunctionTriggerType, string[]> (functionTriggerType, new string[]
                {
                    m_root.Gamestate.CurrentDungeonId
                });
                break;

            // Enter PVP Raid
            case FunctionTriggerType.EnterPVPRaid:
                functionTriggerParameters = new KeyValuePair <FunctionTriggerType, string[]> (functionTriggerType, new string[]
                {
                    m_root.Gamestate.CurrentDungeonId
                });
                break;
        }

        return functionTriggerParameters;
    }

    /// <summary>
    /// Goes to the given shop category
    /// </summary>
    public void GoToShopCategory (string categoryName, string shopOpeningSourceStateName, string previousStateName = "")
    {
        // save if in Shop
        m_isInShop = m_uiRoot.CurrentState == "Menu_Shop";

        // save category
        m_lastShopCategoryName = categoryName;

        // Initialize Shop and switch UI
        m_shopUIScene.Initialize (string.IsNullOrEmpty (previousStateName) ? m_uiRoot.CurrentState : previousStateName, 
                                  SwitchUiToShop, true);

        // The analytics event records the category and the state the shop was opened from; the
        // same source name is then kept as LastSourceLink on the shared shop controller.
        DIContainer.GetAnalyticsSystem ().LogEventWithParameters ("shop_open", DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters (new Dictionary <string, string> { { "category_name", categoryName }, { "source_link", shopOpeningSourceStateName } }), false);
        ControllerContainer.ShopData.LastSourceLink = shopOpeningSourceStateName;
    }

    /// <summary>
    /// Compares a price against the player's VIP inventory entry with the matching subtype. A price
    /// equal to the default pair returns false, and a None key returns true; both report 0 as the
    /// current amount. For example, a price of 3 against a matching entry of 2 returns false with
    /// currentAmount 2.
    /// </summary>
    public bool HasPlayerEnoughCurrency (KeyValuePair <InventorySubType, float> shopOfferPrice, out float currentAmount)
    {
        bool hasPlayerEnoughVipLevel = false;
        float playerCurrencyAmount = 0;

        if (!shopOfferPrice.Equals (default (KeyValuePair <InventorySubType, float>)))
        {
            // VIP with 0.0 Cost
            if (shopOfferPrice.Key == InventorySubType.None)
            {
                hasPlayerEnoughVipLevel = true;
            }
            else
            {
                // VIP
                List <InventoryData> playerVipList = Root.Instance.Inventory.GetInventoryByType (InventoryType.VIP);
    
                foreach (InventoryData playerVip in playerVipList)
                {
                    // The subtype is compared as an int and the first matching entry decides; with
                    // no match the result stays false and the amount 0.
                    if ((int) shopOfferPrice.Key == playerVip.Subtype)
                    {
                        playerCurrencyAmount = playerVip.Value;
                        hasPlayerEnoughVipLevel = playerVip.Value >= shopOfferPrice.Value;
                        break;
                    }
                }
            }
        }

        currentAmount = playerCurrencyAmount;

        return hasPlayerEnoughVipLevel;
    }

    /// <summary>
    /// Optionally shows the spinner, then sends the offer id, the character id and any trigger
    /// parameters. The response callback hides the spinner and applies the server state only on an
    /// OK result.
    /// </summary>
    public void BuyShopOffer (string shopOfferNameId, Action <bool> onPurchaseFinishedCallback, Dictionary <FunctionTriggerType, string[]> functionTriggerParameters = null, bool showLoadingSpinner = true)
    {
        if (showLoadingSpinner)
        {
            m_uiRoot.ShowUIElement ("Element_LoadingSpinner");
        }

        // Send Buy Shop-Offer
        DIContainer.SACWebClient.BuyShopOffer ((BuyShopOfferResponseDTO response) =>
            {
                // Hide Spinner
                if (showLoadingSpinner)
                {
                    m_root.HideLoadingSpinner ();
                }
                
                // If response successful then parse and save
                if (response != null && response.Result == RESTResultEnum.OK)
                {
                    // Parse Inventory Blob
                    List <InventoryData> inventoryData = response.InventoryBlob != null ?
                        DIContainer.InventoryBlobHelper.ToInventoryList (response.InventoryBlob) : null;

                    // Update Inventory Data
                    if (inventoryData != null && inventoryData.Count > 0)
                    {
                        // The inventory is updated only when the blob parses to a non-empty list;
                        // a missing or empty blob leaves local inventory as it was.
                        m_root.Inventory.ReceiveInitialUpdate (inventoryData, false);
                    }

                    // Update Character Data
                    m_root.Character.UpdateCharacterData (response.Character, false);

                    // Update VIP Data
                    if (response.VipData != null)
                    {
                        ControllerContainer.Account.m_PlayerVipData = response.VipData;
                    }

                    // Update Purchase Events Data
                    if (response.PurchaseEvents != null)
                    {
                        ControllerContainer.Account.m_PurchaseEventData = response.PurchaseEvents;
                    }

                    // Refresh Resource Bar
                    m_resourcesUiElement.RefreshResourceBar ();
                }
                
                // Notify Shop UI
                if (onPurchaseFinishedCallback != null)
                {
                    // The callback runs for every response, including null or failed ones, and
                    // receives false in those cases.
                    onPurchaseFinishedCallback.Invoke (response != null && response.Result == RESTResultEnum.OK);
                }
            }, m_root.Character.GetFullCharacterData ().CharacterId, shopOfferNameId, 
                functionTriggerParameters);
    }
    
    public bool IsCategoryRestockValid (ShopCategoryBalancingData shopCategoryBalancingData)
    {
        // Returns true only when a restock timer exists and its current value is below 1; a
        // category without a timer is never restock-valid.
        CurrencyTimer currencyTimer = m_root.GetShopCategoryRestockTimer (shopCategoryBalancingData.NameId);
        int currencyValue = currencyTimer != null ? currencyTimer.GetCurrentCurrencyValue () : 0;

        return (currencyTimer != null && currencyValue < 1);
    }
    
    /// <summary>
    /// Sets the price currency for shop offers.
    /// </summary>
    public void SetCurrencySprite (Image currencyImage, InventorySubType currencySubType)
    {
        Sprite subTypeSprite;

        // The sprite key is "Icon_" followed by the enum value's name; if it is not found, the
        // image is left unchanged and an error is logged.
        if (m_root.SpriteAssignment.TryGetSprite ("Icon_" + currencySubType, out subTypeSprite, false))
        {
            currencyImage.enabled = true;
            currencyImage.sprite = subTypeSprite;
            // Resizes the image to the sprite's own pixel size so that differently sized currency
            // icons are not stretched.
            currencyImage.SetNativeSize ();
        }
        else
        {
            DebugLog.Error (GetType (), "Couldn't find cost sprite for InventorySubType: " + currencySubType, null);
        }
    }

    #region Private methods

    /// <summary>
    /// Callback for the shop scene initialization. If the remembered category is still waiting for
    /// product info, only a popup is shown. Otherwise resource auto-update is paused during the
    /// switch and turned back on after the switch to "Menu_Shop" finishes, or at once if the shop
    /// was already open.
    /// </summary>
    private void SwitchUiToShop (bool shopWasInitializedSuccessfully)
    {
        if (shopWasInitializedSuccessfully)
        {
            if (m_shopUIScene.IsCategoryWaitingForProductInfo (m_lastShopCategoryName))
            {
                DIContainer.PopupService.DisplayNotificationPopup ("txt_iap_not_available_error");
            }
            else
            {
                m_resourcesUiElement.SetAutoUpdate (false);

                if (!m_isInShop)
                {
                    m_uiRoot.SwitchUiState ("Menu_Shop", () => m_resourcesUiElement.SetAutoUpdate (true));
                }
                else
                {
                    m_resourcesUiElement.SetAutoUpdate (true);
                }

                // Opening the category waits until the shop scene object is enabled, since the
                // state switch may not have activated it yet.
                m_root.WaitForGameObjectEnabled (m_shopUIScene.gameObject, SwitchToShopOfferUi);
            }

        }
        else
        {
            // A failed initialization shows a server error popup and leaves the UI state
            // unchanged.
            DIContainer.PopupService.DisplayNotificationPopup ("txt_server_error");
        }
    }

    private void SwitchToShopOfferUi ()
    {
        // Switch to Category
        m_shopUIScene.GoToShopCategory (m_lastShopCategoryName);
    }

    /// <summary>
    /// BoughtShopOffer maps an offer NameId to a (purchase count, timestamp) pair. Before pricing,
    /// counts are reset for offers in the listed set only; all other ids are skipped. The price is
    /// then computed from the stats data, even when that data is null or empty.
    /// </summary>
    public KeyValuePair <InventorySubType, float> UpdateLocalDataAndGetPurchaseAmountDependendPrice (ShopOfferBalancingData shopOfferBalancingData)
	{
		CharacterStatsData characterStatsData = m_root.Character.GetFullCharacterData ().CharacterStatsData;

		if (characterStatsData != null && 
            characterStatsData.BoughtShopOffer != null && 
            characterStatsData.BoughtShopOffer.Count > 0)
        {
			long time = DIContainer.TimingService.GetCurrentTimestamp ();
			// The keys are copied to a list first because assigning dictionary entries while
			// enumerating its keys would invalidate the enumerator.
			List <string> nameIds = new List <string> (characterStatsData.BoughtShopOffer.Keys.Count);
            HashSet <string> exceptionNameIdsForUpdate = new HashSet <string> {"ReviveScrollInBattle", "RerollPvPEnemies", "ResetLimitedPvPTries", "StaminaBundleLarge", "SkillPointsLarge"};

			foreach (var nameId in characterStatsData.BoughtShopOffer.Keys)
            {
				nameIds.Add (nameId);
			}

			foreach (var nameId in nameIds)
            {
                if (!exceptionNameIdsForUpdate.Contains(nameId))
                {
                    continue;
                }

                long timeDifference = time - characterStatsData.BoughtShopOffer [nameId].Value;

				// Example: a count of 3 stamped at T, checked at T plus one day or later, becomes
				// (0, T); the timestamp is kept, and a count of 0 is left alone.
				if (timeDifference >= DateConst.ONE_DAY_IN_SECONDS && characterStatsData.BoughtShopOffer [nameId].Key > 0)
                {
                    m_root.Character.GetFullCharacterData ().CharacterStatsData.BoughtShopOffer [nameId] = new KeyValuePair <int, long> (0, characterStatsData.BoughtShopOffer [nameId].Value);
				}
			}
		}

		return DIContainer.ShopHelper.GetPurchaseAmountDependendPrice (characterStatsData, shopOfferBalancingData);
	}
    #endregion
}
