using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Assets.Scripts.Infrastructure;
using Chimera.Library.Components.DotNet;
using Chimera.Library.Components.DotNet.Services;
using Chimera.Library.Components.Interfaces;
using Chimera.Library.Components.Models;
using Chimera.Library.Components.Services;
using Chimera.Library.Components.Unity3D;
using Chimera.Library.Components.Unity3D.Services;
using Newtonsoft.Json;
using SAC.Shared.Services;
using ILogger = Chimera.Library.Components.Interfaces.ILogger;

public static class DIContainer
{
	private static ILogger s_logger;
	private static IStorageService s_storageService;
	private static LocaLoader s_locaLoader;
	private static LocaService s_locaService;
	private static IBalancingDataLoaderService s_balancingDataLoaderService;
	private static ICompressionService s_compressionService;
	private static HashService s_hashService;
	private static SacBalancingDataService s_balancingProvider;
	private static ClientConfig s_clientConfig;
	private static TimeSynchronizationServiceImpl s_timingService;
	private static IInternetConnectionChecker s_internetConnectionChecker;
	private static SacWebClient s_sacWebClient;
	private static SACAssetLoader s_assetLoader;
	private static TimingHelper s_timingHelper;
	private static PopupService s_popupService;
	private static FormattingService s_formattingService;
	private static TargetingService s_targetingService;
	private static InventoryService s_inventoryService;
	private static CharacterService s_characterService;
	private static CombatService s_combatService;
	private static BuffService s_buffService;
	private static SkillService s_skillService;
	private static FxPreloadService s_fxPreloadService;
	private static MultitouchGestureService s_input;
	private static IIapService s_iapService;
	private static FyberAdRewardsServiceImpl s_adRewardsService;
	private static BranchIoReferralServiceImpl s_referralService;
	private static IInvitationService s_invitationService;
	private static IPushNotificationService s_remotePushNotificationService;
	private static InventoryHelper s_inventoryHelper;
	private static InventoryBlobHelper s_inventoryBlobHelper;
	private static ShopHelper s_shopHelper;
	private static EventHelper s_eventHelper;
	private static PvpHelper s_pvpHelper;
	private static RequirementService s_requirementService;
	private static LootService s_lootService;
	private static AnalyticsHelper s_analyticsHelper;
	private static LocaParsing s_locaParsing;
	private static AchievementService s_achievementService;
	private static SAC.Shared.Services.FacebookService.FacebookService s_facebookService;
	private static IAnalyticsSystem s_analyticsSystem;
	private static LocalNotificationService s_localNotificationService;
	private static IWebProxy s_systemProxy;

	public static ILogger Logger
	{
		get { return s_logger ?? (s_logger = new UnityLogger()); }
	}

	public static IStorageService StorageService
	{
		get { return s_storageService ?? (s_storageService = new StorageService()); }
	}

	public static LocaService LocaService
	{
		get { return s_locaService ?? (s_locaService = new LocaService(GetLocaLoader(), StorageService, Enum.GetNames(typeof(Language)))); }
	}

	public static SacBalancingDataService BalancingProvider
	{
		get { return s_balancingProvider ?? (s_balancingProvider = new SacBalancingDataService(GetBalancingDataLoaderService())); }
	}

	public static SACAssetLoader AssetLoader
	{
		get { return s_assetLoader ?? (s_assetLoader = new SACAssetLoader(Logger)); }
	}

	public static SACAssetProvider AssetService
	{
		get { return Root.Instance != null && Root.Instance.Registry != null ? Root.Instance.Registry.GetMonoBehaviour<SACAssetProvider>() : null; }
	}

	public static SacWebClient SACWebClient
	{
		get
		{
			return s_sacWebClient ?? (s_sacWebClient = new SacWebClient(
				new ChWebServiceClient(SACServerConfiguration.GameServerBaseUrl, Logger),
				Logger,
				TimingService,
				DIContainerConfiguration.ClientVersionNumber(),
				SACServerConfiguration.ThreeFigureStoreVersion,
				InternetConnectionChecker));
		}
	}

	public static TimeSynchronizationServiceImpl TimingService
	{
		get { return s_timingService ?? (s_timingService = new TimeSynchronizationServiceImpl()); }
	}

	public static TimingHelper TimingHelper
	{
		get { return s_timingHelper ?? (s_timingHelper = new TimingHelper()); }
	}

	public static PopupService PopupService
	{
		get { return s_popupService ?? (s_popupService = new PopupService()); }
	}

	public static FormattingService FormattingHelper
	{
		get { return s_formattingService ?? (s_formattingService = new FormattingService()); }
	}

	public static TargetingService Targeting
	{
		get { return s_targetingService ?? (s_targetingService = new TargetingService()); }
	}

	public static InventoryService Inventory
	{
		get { return s_inventoryService ?? (s_inventoryService = new InventoryService()); }
	}

	public static CharacterService Character
	{
		get { return s_characterService ?? (s_characterService = new CharacterService()); }
	}

	public static CombatService Combat
	{
		get { return s_combatService ?? (s_combatService = new CombatService()); }
	}

	public static BuffService Buffs
	{
		get { return s_buffService ?? (s_buffService = new BuffService()); }
	}

	public static SkillService SkillService
	{
		get { return s_skillService ?? (s_skillService = new SkillService()); }
	}

	public static FxPreloadService FxPreloader
	{
		get { return s_fxPreloadService ?? (s_fxPreloadService = new FxPreloadService(Logger, BalancingProvider)); }
	}

	internal static MultitouchGestureService Input
	{
		get { return s_input ?? (s_input = new MultitouchGestureService()); }
	}

	public static IIapService IapService
	{
		get { return s_iapService ?? (s_iapService = new IapPrime31ServiceImpl(Logger)); }
	}

	public static IInternetConnectionChecker InternetConnectionChecker
	{
		get { return s_internetConnectionChecker ?? (s_internetConnectionChecker = new InternetConnectionChecker()); }
	}

	public static InventoryHelper InventoryHelper
	{
		get { return s_inventoryHelper ?? (s_inventoryHelper = new InventoryHelper()); }
	}

	public static InventoryBlobHelper InventoryBlobHelper
	{
		get { return s_inventoryBlobHelper ?? (s_inventoryBlobHelper = new InventoryBlobHelper()); }
	}

	public static ShopHelper ShopHelper
	{
		get { return s_shopHelper ?? (s_shopHelper = new ShopHelper()); }
	}

	public static EventHelper EventHelper
	{
		get { return s_eventHelper ?? (s_eventHelper = new EventHelper()); }
	}

	public static PvpHelper PvpHelper
	{
		get { return s_pvpHelper ?? (s_pvpHelper = new PvpHelper()); }
	}

	public static RequirementService RequirementService
	{
		get { return s_requirementService ?? (s_requirementService = new RequirementService()); }
	}

	public static LootService LootService
	{
		get { return s_lootService ?? (s_lootService = new LootService()); }
	}

	public static AnalyticsHelper AnalyticsHelper
	{
		get { return s_analyticsHelper ?? (s_analyticsHelper = new AnalyticsHelper()); }
	}

	public static LocaParsing LocaParsing
	{
		get { return s_locaParsing ?? (s_locaParsing = new LocaParsing()); }
	}

	public static AchievementService AchievementService
	{
		get { return s_achievementService ?? (s_achievementService = new AchievementService()); }
	}

	public static SAC.Shared.Services.FacebookService.FacebookService FacebookService
	{
		get { return s_facebookService ?? (s_facebookService = new SAC.Shared.Services.FacebookService.FacebookService()); }
	}

	public static LocaLoader GetLocaLoader()
	{
		return s_locaLoader ?? (s_locaLoader = new LocaLoader());
	}

	public static IBalancingDataLoaderService GetBalancingDataLoaderService()
	{
		return s_balancingDataLoaderService ?? (s_balancingDataLoaderService = new BalancingDataLoaderService());
	}

	public static ICompressionService GetCompressionService()
	{
		return s_compressionService ?? (s_compressionService = new GZipCompressionService());
	}

	public static HashService GetHashService()
	{
		return s_hashService ?? (s_hashService = new HashService());
	}

	public static ClientConfig GetClientConfig()
	{
		if (s_clientConfig == null)
		{
			string json = new StreamReader(typeof(DIContainer).Assembly.GetManifestResourceStream("ClientConfig.json")).ReadToEnd();
			s_clientConfig = JsonConvert.DeserializeObject<ClientConfig>(json.Replace("{GameServerBaseUrl}", SACServerConfiguration.GameServerBaseUrl));
		}
		return s_clientConfig;
	}

	public static IAnalyticsSystem GetAnalyticsSystem()
	{
		return s_analyticsSystem ?? (s_analyticsSystem = new AnalyticsSystemNullImpl());
	}

	public static LocalNotificationService GetLocalNotificationService()
	{
		return s_localNotificationService ?? (s_localNotificationService = new LocalNotificationService());
	}

	public static FyberAdRewardsServiceImpl GetAdRewardsService()
	{
		return s_adRewardsService ?? (s_adRewardsService = new FyberAdRewardsServiceImpl());
	}

	public static BranchIoReferralServiceImpl GetReferralService()
	{
		return s_referralService ?? (s_referralService = new BranchIoReferralServiceImpl());
	}

	public static IInvitationService GetInvitationService()
	{
		return s_invitationService ?? (s_invitationService = new InvitationServiceUrlSchemeImpl());
	}

	public static IPushNotificationService GetRemotePushNotificationService()
	{
		if (s_remotePushNotificationService == null)
		{
			ClientConfig config = GetClientConfig();
			s_remotePushNotificationService = string.IsNullOrEmpty(config.AwsIdentityPoolId)
				? (IPushNotificationService)new PushNotificationServiceNullImpl()
				: new PushNotificationServiceAwsSnsImpl(new CronJobInvoker(), config.AwsIdentityPoolId, config.AwsTopicSubscriptionArn).InitAndroid(config.GoogleConsoleProjectId, config.AwsAndroidPlatformApplicationArn);
		}
		return s_remotePushNotificationService;
	}

	public static void SetProxy(Uri proxyUri)
	{
		if (s_systemProxy == null)
		{
			s_systemProxy = HttpClient.DefaultProxy;
		}
		HttpClient.DefaultProxy = proxyUri != null ? new WebProxy(proxyUri) : s_systemProxy;
		Logger.Log(typeof(DIContainer), "Proxy set to " + (proxyUri != null ? proxyUri.ToString() : "system default"));
	}
}
