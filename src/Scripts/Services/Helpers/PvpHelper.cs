using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class PvpHelper
{
	private const string DefaultPvpStageNameId = "stage_pvp";

	public StageBalancingData GetPvpStageBalancingData()
	{
		GlobalBalancingData pvpStageName;
		string stageNameId = DIContainer.BalancingProvider.TryGetBalancingData("PvPStageNameId", out pvpStageName) && !string.IsNullOrEmpty(pvpStageName.StringValue) ? pvpStageName.StringValue : DefaultPvpStageNameId;
		StageBalancingData stageBalancingData;
		return DIContainer.BalancingProvider.TryGetBalancingData(stageNameId, out stageBalancingData) ? stageBalancingData : null;
	}

	public int GetMaxChancesPerDay()
	{
		StageBalancingData pvpStage = GetPvpStageBalancingData();
		return pvpStage != null ? pvpStage.Chances : 0;
	}

	public bool HasEnoughPvpChancesToday(CharacterData characterData, StageBalancingData pvpStageBalancingData)
	{
		if (characterData == null || pvpStageBalancingData == null)
		{
			return false;
		}
		int triesToday = characterData.CharacterStatsData != null ? characterData.CharacterStatsData.NumberOfPvpTriesToday : 0;
		return triesToday < pvpStageBalancingData.Chances;
	}

	public bool IsPvpMatchAvailable(ref CharacterData characterData)
	{
		if (characterData == null || characterData.UnlockedFeatures == null || !characterData.UnlockedFeatures.Contains(FeatureType.Pvp))
		{
			return false;
		}
		return HasEnoughPvpChancesToday(characterData, GetPvpStageBalancingData());
	}

	public Dictionary<InventorySubType, float> GetDailyRankReward(long rank)
	{
		Dictionary<InventorySubType, float> reward = new Dictionary<InventorySubType, float>();
		foreach (DailyRankRewardBalancingData rankReward in DIContainer.BalancingProvider.GetBalancingDataProvider<DailyRankRewardBalancingData>().GetBalancingDataList())
		{
			if (rank < rankReward.HighestRank || rank > rankReward.LowestRank)
			{
				continue;
			}
			AddReward(reward, InventorySubType.Gold, rankReward.GoldReward);
			AddReward(reward, InventorySubType.Diamond, rankReward.DiamondReward);
			AddReward(reward, InventorySubType.HonorTokens, rankReward.HonorTokenReward);
			break;
		}
		return reward;
	}

	private void AddReward(Dictionary<InventorySubType, float> reward, InventorySubType inventorySubType, int amount)
	{
		if (amount > 0)
		{
			reward[inventorySubType] = amount;
		}
	}
}
