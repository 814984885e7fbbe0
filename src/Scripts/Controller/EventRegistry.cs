using System;

public class EventRegistry
{
	public Action OnEnemyKilled;
	public Action OnBossKilled;
	public Action OnNormalStageCompleted;
	public Action OnVeteranStageCompleted;
	public Action OnEliteStageCompleted;
	public Action<int> OnChapterCompleted;
	public Action OnPvPOpponentDefeated;
	public Action<int> OnUpdatePvPRank;
	public Action OnStageBlitzed;
	public Action OnTakeAllyToBattle;
	public Action<int> OnUpdateAllyAmount;
	public Action OnFriendInvitedToAllyList;
	public Action OnGiftSent;
	public Action OnExpeditionStarted;
	public Action OnEnhanceItem;
	public Action<int> OnMaxEnhanceItem;
	public Action OnEvolveItem;
	public Action<int> OnForgeItem;
	public Action<int> OnSkillUpgrade;
	public Action OnBoughtGoldOffer;
	public Action OnOpenTreasureChest;
	public Action OnOpenSilverTreasureChest;
	public Action OnOpenGoldTreasureChest;
	public Action OnLevelUp;
	public Action<int> OnLevelReached;
	public Action<int> OnEquipRare;
	public Action<int> OnEquipEpic;
	public Action<int> OnEquipLegendary;
}
