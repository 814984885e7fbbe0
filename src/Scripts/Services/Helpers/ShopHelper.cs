using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class ShopHelper
{
	private const long DefaultSpecialOfferDuration = 86400;

	public bool IsDiscountAvailable(CharacterData characterData, List<InventoryData> inventory, ShopOfferBalancingData shopOfferBalancingData)
	{
		KeyValuePair<InventorySubType, float> discountPrice;
		return IsDiscountAvailable(characterData, inventory, shopOfferBalancingData, shopOfferBalancingData != null ? shopOfferBalancingData.Price : default(KeyValuePair<InventorySubType, float>), out discountPrice);
	}

	public bool IsDiscountAvailable(CharacterData characterData, List<InventoryData> inventory, ShopOfferBalancingData shopOfferBalancingData, KeyValuePair<InventorySubType, float> price, out KeyValuePair<InventorySubType, float> finalPrice)
	{
		finalPrice = price;
		if (shopOfferBalancingData == null || GetDiscountTimeLeft(shopOfferBalancingData) <= 0)
		{
			return false;
		}
		if (!shopOfferBalancingData.DiscountPrice.Equals(default(KeyValuePair<InventorySubType, float>)))
		{
			finalPrice = shopOfferBalancingData.DiscountPrice;
			return true;
		}
		if (shopOfferBalancingData.DiscountPercentagePrice > 0f)
		{
			finalPrice = new KeyValuePair<InventorySubType, float>(price.Key, (float)Math.Ceiling(price.Value * (1f - shopOfferBalancingData.DiscountPercentagePrice / 100f)));
			return true;
		}
		return false;
	}

	public double GetDiscountTimeLeft(ShopOfferBalancingData shopOfferBalancingData)
	{
		if (shopOfferBalancingData == null || shopOfferBalancingData.DiscountEndDateTime <= 0)
		{
			return 0;
		}
		return Math.Max(0, shopOfferBalancingData.DiscountEndDateTime - DIContainer.TimingService.GetCurrentTimestamp());
	}

	public KeyValuePair<InventorySubType, float> GetPrice(CharacterData characterData, List<InventoryData> inventory, ShopOfferBalancingData shopOfferBalancingData, KeyValuePair<InventorySubType, float> defaultPrice, int purchaseAmount, out bool hadSale)
	{
		KeyValuePair<InventorySubType, float> price = defaultPrice.Equals(default(KeyValuePair<InventorySubType, float>)) ? shopOfferBalancingData.Price : defaultPrice;
		price = new KeyValuePair<InventorySubType, float>(price.Key, price.Value * (Math.Max(purchaseAmount, 0) + 1));
		KeyValuePair<InventorySubType, float> discountPrice;
		hadSale = IsDiscountAvailable(characterData, inventory, shopOfferBalancingData, price, out discountPrice);
		return hadSale ? discountPrice : price;
	}

	public KeyValuePair<InventorySubType, float> GetPurchaseAmountDependendPrice(CharacterStatsData characterStatsData, ShopOfferBalancingData shopOfferBalancingData)
	{
		int boughtAmount = 0;
		KeyValuePair<int, long> boughtOffer;
		if (characterStatsData != null && characterStatsData.BoughtShopOffer != null && characterStatsData.BoughtShopOffer.TryGetValue(shopOfferBalancingData.NameId, out boughtOffer))
		{
			boughtAmount = boughtOffer.Key;
		}
		return new KeyValuePair<InventorySubType, float>(shopOfferBalancingData.Price.Key, shopOfferBalancingData.Price.Value * (boughtAmount + 1));
	}

	public bool IsVendorShopOffer(ShopOfferBalancingData shopOfferBalancingData)
	{
		ShopCategoryBalancingData shopCategoryBalancingData;
		return shopOfferBalancingData != null && DIContainer.BalancingProvider.TryGetBalancingData(shopOfferBalancingData.CategoryId, out shopCategoryBalancingData)
			&& shopCategoryBalancingData.ShopCategoryType == ShopCategoryType.Vendor;
	}

	public bool IsShopOfferSoldOut(CharacterData characterData, ShopOfferBalancingData shopOfferBalancingData)
	{
		KeyValuePair<int, long> boughtOffer;
		if (characterData == null || characterData.CharacterStatsData == null || characterData.CharacterStatsData.BoughtShopOffer == null
			|| !characterData.CharacterStatsData.BoughtShopOffer.TryGetValue(shopOfferBalancingData.NameId, out boughtOffer) || boughtOffer.Key <= 0)
		{
			return false;
		}
		ShopCategoryBalancingData shopCategoryBalancingData;
		if (!DIContainer.BalancingProvider.TryGetBalancingData(shopOfferBalancingData.CategoryId, out shopCategoryBalancingData) || shopCategoryBalancingData.RestockTime <= 0)
		{
			return true;
		}
		return DIContainer.TimingService.GetCurrentTimestamp() - boughtOffer.Value < shopCategoryBalancingData.RestockTime;
	}

	public string GetKeyForSpecialOfferData(SpecialOfferBalancingData specialOfferBalancingData, string characterName)
	{
		return specialOfferBalancingData.NameId + "_" + characterName;
	}

	public bool IsSpecialOfferValid(SpecialOfferBalancingData specialOfferBalancingData, CharacterData characterData, List<InventoryData> inventory, SpecialOfferData specialOfferData, PlayerVipData playerVipData, Dictionary<string, SpecialOfferData> specialOfferDataList, ShopHelper shopHelper, long lastRealMoneyPurchaseTimestamp)
	{
		if (specialOfferData == null || specialOfferData.OfferActivationTimeStamp <= 0)
		{
			return false;
		}
		return DIContainer.TimingService.GetCurrentTimestamp() < specialOfferData.OfferActivationTimeStamp + GetSpecialOfferDuration();
	}

	public bool CanSpecialOfferDurationBeStarted(SpecialOfferData specialOfferData, SpecialOfferBalancingData specialOfferBalancingData, CharacterData characterData, List<InventoryData> inventory, PlayerVipData playerVipData, Dictionary<string, SpecialOfferData> specialOfferDataList, ShopHelper shopHelper, long lastRealMoneyPurchaseTimestamp)
	{
		if (specialOfferData == null || specialOfferData.OfferActivationTimeStamp > 0 || characterData == null)
		{
			return false;
		}
		if (characterData.Level < specialOfferBalancingData.MinLevelRange || (specialOfferBalancingData.MaxLevelRange > 0 && characterData.Level > specialOfferBalancingData.MaxLevelRange))
		{
			return false;
		}
		long now = DIContainer.TimingService.GetCurrentTimestamp();
		foreach (SpecialOfferData otherOffer in specialOfferDataList.Values)
		{
			if (otherOffer != specialOfferData && otherOffer.OfferActivationTimeStamp > 0 && now < otherOffer.OfferActivationTimeStamp + GetSpecialOfferDuration())
			{
				return false;
			}
		}
		return true;
	}

	private long GetSpecialOfferDuration()
	{
		GlobalBalancingData globalBalancingData;
		if (DIContainer.BalancingProvider.TryGetBalancingData("SpecialOfferDuration", out globalBalancingData))
		{
			return (long)globalBalancingData.NumberValue;
		}
		return DefaultSpecialOfferDuration;
	}
}
