using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class MissionDataController
{
	private const string MetaMissionObjective = "MissionsClaimed";

	private readonly MissionDataCache m_missionDataCache = new MissionDataCache();
	private bool m_isRegisteredToEvents;

	public MissionDataCache MissionDataCache
	{
		get { return m_missionDataCache; }
	}

	public void GetCurrentMissionData(Action<List<MissionBundleData>> callback)
	{
		RegisterToEvents();
		List<MissionBundleData> missionBundleDataList = new List<MissionBundleData>();
		CharacterData characterData = Root.Instance.Character.GetFullCharacterData();
		if (characterData != null && characterData.ActiveMissions != null)
		{
			foreach (KeyValuePair<string, MissionData> activeMission in characterData.ActiveMissions)
			{
				MissionBalancingData missionBalancingData;
				if (!DIContainer.BalancingProvider.TryGetBalancingData(activeMission.Key, out missionBalancingData))
				{
					continue;
				}
				missionBundleDataList.Add(CreateMissionBundleData(missionBalancingData, activeMission.Value ?? new MissionData()));
			}
		}
		foreach (KeyValuePair<MissionBalancingData, MissionResult> localChange in m_missionDataCache.LocalMissionChanges)
		{
			MissionBundleData missionBundleData = localChange.Key != null ? missionBundleDataList.Find(mission => mission.m_MissionBalancingData.NameId == localChange.Key.NameId) : null;
			if (missionBundleData == null)
			{
				continue;
			}
			if (localChange.Value == MissionResult.IncreaseCurrentAmount && !missionBundleData.IsFulfilled)
			{
				missionBundleData.IncreaseObjectiveAmount(1);
			}
			else if (localChange.Value == MissionResult.Claimed || localChange.Value == MissionResult.NotifyMissionRewardClaimed)
			{
				missionBundleData.IsClaimed = true;
			}
		}
		missionBundleDataList.ForEach(CheckForLocalMissionFulfillment);
		m_missionDataCache.UpdateMissionDataCache(missionBundleDataList);
		if (callback != null)
		{
			callback(missionBundleDataList);
		}
	}

	public void CheckForLocalMissionFulfillment(MissionBundleData missionBundleData)
	{
		if (missionBundleData == null || missionBundleData.m_MissionBalancingData == null || missionBundleData.IsFulfilled)
		{
			return;
		}
		CharacterData characterData = Root.Instance.Character.GetFullCharacterData();
		if (characterData == null)
		{
			return;
		}
		string objective = missionBundleData.m_MissionBalancingData.Objective.ToString();
		int objectiveAmount = missionBundleData.m_MissionBalancingData.ObjectiveAmount;
		if ((objective == "LevelReached" && characterData.Level >= objectiveAmount)
			|| (objective == "UpdatePvPRank" && characterData.PvpRank > 0 && characterData.PvpRank <= objectiveAmount))
		{
			missionBundleData.IsFulfilled = true;
		}
	}

	public int GetProgressAmount(MissionBundleData missionBundleData)
	{
		int pendingMetaClaims = 0;
		if (IsMissionNameIdProgressMission(missionBundleData.m_MissionBalancingData.NameId))
		{
			pendingMetaClaims = m_missionDataCache.LocalMissionChanges.FindAll(change => change.Value == MissionResult.MetaMissionClaimed && change.Key != null && change.Key.NameId == missionBundleData.m_MissionBalancingData.NameId).Count;
		}
		if (missionBundleData.m_MissionUiType == MissionUiType.Daily)
		{
			return pendingMetaClaims + (missionBundleData.m_DailyData != null ? missionBundleData.m_DailyData.FinishAmount : 0);
		}
		return pendingMetaClaims + (missionBundleData.m_QuestData != null ? missionBundleData.m_QuestData.Amount : 0);
	}

	public MissionBundleData GetProgressMission(MissionUiType missionUiType, List<MissionBundleData> missionBundleDataList)
	{
		if (missionBundleDataList == null)
		{
			return null;
		}
		return missionBundleDataList.Find(mission => mission.m_MissionUiType == missionUiType && mission.m_MissionBalancingData != null && IsMissionNameIdProgressMission(mission.m_MissionBalancingData.NameId));
	}

	public bool IsMissionNameIdProgressMission(string missionNameId)
	{
		MissionBalancingData missionBalancingData;
		return DIContainer.BalancingProvider.TryGetBalancingData(missionNameId, out missionBalancingData) && missionBalancingData.Objective.ToString() == MetaMissionObjective;
	}

	public bool IsClaimableMissionAvailable(MissionUiType missionUiType)
	{
		return m_missionDataCache.MissionBundleDataList != null && m_missionDataCache.GetClaimableMissionAmount(missionUiType) > 0;
	}

	public bool IsMissionValidDailyToDisplay(MissionBundleData missionBundleData)
	{
		return missionBundleData.m_MissionUiType == MissionUiType.Daily && missionBundleData.m_MissionBalancingData != null
			&& !IsMissionNameIdProgressMission(missionBundleData.m_MissionBalancingData.NameId);
	}

	public bool IsMissionValidQuestToDisplay(MissionBundleData missionBundleData)
	{
		return missionBundleData.m_MissionUiType == MissionUiType.Quest && missionBundleData.m_MissionBalancingData != null && !missionBundleData.IsClaimed
			&& !IsMissionNameIdProgressMission(missionBundleData.m_MissionBalancingData.NameId);
	}

	public void SortMissions(ref List<MissionBundleData> missionBundleDataList)
	{
		missionBundleDataList.Sort((first, second) =>
		{
			int order = GetSortOrder(first).CompareTo(GetSortOrder(second));
			return order != 0 ? order : string.CompareOrdinal(first.m_MissionBalancingData.NameId, second.m_MissionBalancingData.NameId);
		});
	}

	private int GetSortOrder(MissionBundleData missionBundleData)
	{
		if (missionBundleData.IsClaimed)
		{
			return 2;
		}
		return missionBundleData.IsFulfilled ? 0 : 1;
	}

	private MissionBundleData CreateMissionBundleData(MissionBalancingData missionBalancingData, MissionData missionData)
	{
		MissionBundleData missionBundleData = new MissionBundleData { m_MissionBalancingData = missionBalancingData, m_QuestData = missionData };
		if (missionBalancingData.MissionType == MissionType.Daily)
		{
			missionBundleData.m_MissionUiType = MissionUiType.Daily;
			missionBundleData.m_DailyData = new DailyMissionData { FinishAmount = missionData.Amount, IsClaimed = missionData.IsClaimed };
		}
		else
		{
			missionBundleData.m_MissionUiType = MissionUiType.Quest;
			missionBundleData.m_DailyData = new DailyMissionData();
		}
		return missionBundleData;
	}

	private void RegisterToEvents()
	{
		if (m_isRegisteredToEvents)
		{
			return;
		}
		m_isRegisteredToEvents = true;
		EventRegistry eventRegistry = ControllerContainer.EventRegistry;
		eventRegistry.OnEnemyKilled += () => IncreaseMissions("EnemyKilled");
		eventRegistry.OnBossKilled += () => IncreaseMissions("BossKilled");
		eventRegistry.OnNormalStageCompleted += () => IncreaseMissions("NormalStageCompleted");
		eventRegistry.OnVeteranStageCompleted += () => IncreaseMissions("VeteranStageCompleted");
		eventRegistry.OnEliteStageCompleted += () => IncreaseMissions("EliteStageCompleted");
		eventRegistry.OnChapterCompleted += chapter => IncreaseMissions("ChapterCompleted");
		eventRegistry.OnPvPOpponentDefeated += () => IncreaseMissions("PvPOpponentDefeated");
		eventRegistry.OnStageBlitzed += () => IncreaseMissions("StageBlitzed");
		eventRegistry.OnTakeAllyToBattle += () => IncreaseMissions("TakeAllyToBattle");
		eventRegistry.OnFriendInvitedToAllyList += () => IncreaseMissions("FriendInvitedToAllyList");
		eventRegistry.OnGiftSent += () => IncreaseMissions("GiftSent");
		eventRegistry.OnExpeditionStarted += () => IncreaseMissions("ExpeditionStarted");
		eventRegistry.OnEnhanceItem += () => IncreaseMissions("EnhanceItem");
		eventRegistry.OnMaxEnhanceItem += rarity => IncreaseMissions("MaxEnhanceItem");
		eventRegistry.OnEvolveItem += () => IncreaseMissions("EvolveItem");
		eventRegistry.OnForgeItem += rarity => IncreaseMissions("ForgeItem");
		eventRegistry.OnSkillUpgrade += level => IncreaseMissions("SkillUpgrade");
		eventRegistry.OnBoughtGoldOffer += () => IncreaseMissions("BoughtGoldOffer");
		eventRegistry.OnOpenTreasureChest += () => IncreaseMissions("OpenTreasureChest");
		eventRegistry.OnOpenSilverTreasureChest += () => IncreaseMissions("OpenSilverTreasureChest");
		eventRegistry.OnOpenGoldTreasureChest += () => IncreaseMissions("OpenGoldTreasureChest");
		eventRegistry.OnLevelUp += () => IncreaseMissions("LevelUp");
		eventRegistry.OnLevelReached += level => RaiseMissionsTo("LevelReached", level);
		eventRegistry.OnUpdateAllyAmount += amount => RaiseMissionsTo("UpdateAllyAmount", amount);
		eventRegistry.OnEquipRare += amount => RaiseMissionsTo("EquipRare", amount);
		eventRegistry.OnEquipEpic += amount => RaiseMissionsTo("EquipEpic", amount);
		eventRegistry.OnEquipLegendary += amount => RaiseMissionsTo("EquipLegendary", amount);
		eventRegistry.OnUpdatePvPRank += rank => CompleteMissionsWhen("UpdatePvPRank", objectiveAmount => rank > 0 && rank <= objectiveAmount);
	}

	private List<MissionBundleData> GetActiveMissions(string objectiveName)
	{
		MissionObjectiveType objectiveType;
		if (m_missionDataCache.MissionBundleDataList == null || !Enum.TryParse(objectiveName, out objectiveType))
		{
			return new List<MissionBundleData>();
		}
		return m_missionDataCache.GetCurrentActiveMissionsWithObjective(objectiveType);
	}

	private void IncreaseMissions(string objectiveName)
	{
		foreach (MissionBundleData missionBundleData in GetActiveMissions(objectiveName))
		{
			m_missionDataCache.AddMissionChange(missionBundleData, MissionResult.IncreaseCurrentAmount);
		}
	}

	private void RaiseMissionsTo(string objectiveName, int amount)
	{
		foreach (MissionBundleData missionBundleData in GetActiveMissions(objectiveName))
		{
			while (!missionBundleData.IsFulfilled && GetProgressAmount(missionBundleData) < amount)
			{
				m_missionDataCache.AddMissionChange(missionBundleData, MissionResult.IncreaseCurrentAmount);
			}
		}
	}

	private void CompleteMissionsWhen(string objectiveName, Predicate<int> isFulfilled)
	{
		foreach (MissionBundleData missionBundleData in GetActiveMissions(objectiveName))
		{
			while (!missionBundleData.IsFulfilled && isFulfilled(missionBundleData.m_MissionBalancingData.ObjectiveAmount))
			{
				m_missionDataCache.AddMissionChange(missionBundleData, MissionResult.IncreaseCurrentAmount);
			}
		}
	}
}
