public static class ControllerContainer
{
	private static AccountController s_account;
	private static UiStackController s_uiStack;
	private static SocialDataController s_socialData;
	private static EventRegistry s_eventRegistry;
	private static LoadingSpinnerController s_loadingSpinnerController;
	private static ShopDataController s_shopData;
	private static FriendDataController s_friendData;
	private static SkillDataController s_skillData;
	private static MissionDataController s_missionDataController;
	private static InAppPurchaseController s_inAppPurchaseController;
	private static UpsightController s_upsightController;
	private static StageDataController s_stageData;
	private static PvPDataController s_pvPData;
	private static EventController s_event;
	private static InventoryDataController s_inventoryData;
	private static AttentionDataController s_attentionData;
	private static MessageDataController s_messageData;
	private static BattleDataController s_battleData;
	private static ServerErrorHandler s_serverErrorHandler;
	private static HarvestController s_harvest;
	private static DungeonDataController s_dungeonController;
	private static DailyRewardController s_dailyReward;
	private static SpecialOfferController s_specialOfferController;
	private static GachaDataController s_gachaData;
	private static LeaderboardDataController s_leaderboardData;

	public static AccountController Account
	{
		get { return s_account ?? (s_account = new AccountController(DIContainer.SACWebClient, DIContainer.StorageService, DIContainer.Logger)); }
	}

	public static UiStackController UiStack
	{
		get { return s_uiStack ?? (s_uiStack = new UiStackController()); }
	}

	public static SocialDataController SocialData
	{
		get { return s_socialData ?? (s_socialData = new SocialDataController()); }
	}

	public static EventRegistry EventRegistry
	{
		get { return s_eventRegistry ?? (s_eventRegistry = new EventRegistry()); }
	}

	public static LoadingSpinnerController LoadingSpinnerController
	{
		get { return s_loadingSpinnerController ?? (s_loadingSpinnerController = new LoadingSpinnerController()); }
	}

	public static ShopDataController ShopData
	{
		get { return s_shopData ?? (s_shopData = new ShopDataController()); }
	}

	public static FriendDataController FriendData
	{
		get { return s_friendData ?? (s_friendData = new FriendDataController()); }
	}

	public static SkillDataController SkillData
	{
		get { return s_skillData ?? (s_skillData = new SkillDataController()); }
	}

	public static MissionDataController MissionDataController
	{
		get { return s_missionDataController ?? (s_missionDataController = new MissionDataController()); }
	}

	public static InAppPurchaseController InAppPurchaseController
	{
		get { return s_inAppPurchaseController ?? (s_inAppPurchaseController = new InAppPurchaseController()); }
	}

	public static UpsightController UpsightController
	{
		get { return s_upsightController ?? (s_upsightController = new UpsightController(DIContainer.Logger)); }
	}

	public static StageDataController StageData
	{
		get { return s_stageData ?? (s_stageData = new StageDataController()); }
	}

	public static PvPDataController PvPData
	{
		get { return s_pvPData ?? (s_pvPData = new PvPDataController()); }
	}

	public static EventController Event
	{
		get { return s_event ?? (s_event = new EventController()); }
	}

	public static InventoryDataController InventoryData
	{
		get { return s_inventoryData ?? (s_inventoryData = new InventoryDataController()); }
	}

	public static AttentionDataController AttentionData
	{
		get { return s_attentionData ?? (s_attentionData = new AttentionDataController()); }
	}

	public static MessageDataController MessageData
	{
		get { return s_messageData ?? (s_messageData = new MessageDataController()); }
	}

	public static BattleDataController BattleData
	{
		get { return s_battleData ?? (s_battleData = new BattleDataController()); }
	}

	public static ServerErrorHandler ServerErrorHandler
	{
		get { return s_serverErrorHandler ?? (s_serverErrorHandler = new ServerErrorHandler()); }
	}

	public static HarvestController Harvest
	{
		get { return s_harvest ?? (s_harvest = new HarvestController(DIContainer.TimingService, DIContainer.Logger)); }
	}

	public static DungeonDataController DungeonController
	{
		get { return s_dungeonController ?? (s_dungeonController = new DungeonDataController()); }
	}

	public static DailyRewardController DailyReward
	{
		get { return s_dailyReward ?? (s_dailyReward = new DailyRewardController()); }
	}

	public static SpecialOfferController SpecialOfferController
	{
		get { return s_specialOfferController ?? (s_specialOfferController = new SpecialOfferController()); }
	}

	public static GachaDataController GachaData
	{
		get { return s_gachaData ?? (s_gachaData = new GachaDataController()); }
	}

	public static LeaderboardDataController LeaderboardData
	{
		get { return s_leaderboardData ?? (s_leaderboardData = new LeaderboardDataController()); }
	}

	public static void ResetController()
	{
		s_shopData = null;
		s_friendData = null;
		s_skillData = null;
		s_missionDataController = null;
		s_stageData = null;
		s_pvPData = null;
		s_event = null;
		s_inventoryData = null;
		s_attentionData = null;
		s_messageData = null;
		s_battleData = null;
		s_harvest = null;
		s_dungeonController = null;
		s_dailyReward = null;
		s_specialOfferController = null;
		s_gachaData = null;
		s_leaderboardData = null;
	}
}
