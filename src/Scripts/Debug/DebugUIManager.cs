/*
 * A debug overlay that collects cheat and test routines into named categories and shows only the
 * categories configured for the current scene. InitializeContent fills m_debugActions with button
 * and slider descriptors that wrap the private routines, and fills m_categorySetups with the
 * category keys each scene may show. Start caches Root.Instance, subscribes OnSceneChange, then
 * runs InitializeContent before InitializeUI, which instantiates one category prefab per key with
 * its action widgets. On each scene change, categories whose object name ends with a listed key
 * are activated and all others hidden. The routines reach game systems through DIContainer,
 * ControllerContainer and the cached m_root, and many send inventory changes to the server and
 * apply the returned character and inventory data.
 */
using FyberPlugin;
using UnityEngine;
using System;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using Chimera.Library.Components.Interfaces;
using Facebook.Unity;
using UnityEngine.UI;

using Assets.Scripts.Infrastructure;
using com.adjust.sdk;
using SAC.Shared.Services;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class DebugUIManager : MonoBehaviour
{
	/// <summary>
	/// Page size handed to every category button, and the threshold for adding a pager: with the
	/// default of 3, any category holding 4 or more actions gets a pager object.
	/// </summary>
	[SerializeField]
	private int m_maxActionsPerPage = 3;
	/// <summary>
	/// Panel shown and hidden by OpenCloseDebugUI; Start and OnEnable both force it inactive.
	/// </summary>
	[SerializeField]
	private GameObject m_debugUIRoot;
	/// <summary>
	/// Instantiated once per category whose action count exceeds m_maxActionsPerPage; it must carry
	/// a DebugUIActionPager component.
	/// </summary>
	[SerializeField]
	private GameObject m_actionPagerPrefab;
	/// <summary>
	/// Instantiated for every DebugSimpleButton action, including the separator entries that have a
	/// null callback; it must carry DebugUIActionButtonSimple.
	/// </summary>
	[SerializeField]
	private GameObject m_actionButtonPrefab;
	/// <summary>
	/// Instantiated for DebugNumberInput actions; it must carry DebugUINumberInput.
	/// </summary>
	[SerializeField]
	private GameObject m_actionNumberInputPrefab;
	/// <summary>
	/// Instantiated for DebugSlider actions such as the timescale slider; it must carry
	/// DebugUIActionSlider.
	/// </summary>
	[SerializeField]
	private GameObject m_actionSlider;
	/// <summary>
	/// Instantiated once per category key; it needs a RectTransform and a DebugUICategoryButton
	/// whose m_SubPanelTransform receives the pager and action widgets.
	/// </summary>
	[SerializeField]
	private GameObject m_categoryPrefab;
	/// <summary>
	/// Parent of all category objects; InitializeUI destroys its existing children before building
	/// new ones.
	/// </summary>
	[SerializeField]
	private Transform m_contentFolder;
	/// <summary>
	/// Shows "&gt;" while the panel is closed and "&lt;" while it is open.
	/// </summary>
	[SerializeField]
	private Text m_openCloseLabel;

	/// <summary>
	/// Scene name to the set of category keys visible in that scene; each key must equal a key of
	/// m_debugActions, because OnSceneChange matches it against the end of the category object
	/// names.
	/// </summary>
	Dictionary<string, HashSet<string>> m_categorySetups		= new Dictionary<string, HashSet<string>>();
	/// <summary>
	/// Category key to the actions shown in that category, in the order the buttons are created and
	/// numbered; stays null until InitializeContent runs.
	/// </summary>
	Dictionary<string, List<DebugAction>> m_debugActions		= null;
	/// <summary>
	/// Category objects created by InitializeUI and iterated by OnSceneChange; null until
	/// InitializeUI has run.
	/// </summary>
	List<GameObject> m_categories								= null;
	/// <summary>
	/// Mirrors whether m_debugUIRoot is active; OpenCloseDebugUI flips it and derives the label
	/// from it.
	/// </summary>
	bool m_isDebugUIOpened										= false;
	/// <summary>
	/// Non-null while a proxy is active. Both proxy buttons share this field, so pressing the
	/// second one while the first is on switches the proxy off instead of changing the address.
	/// </summary>
	Uri m_proxyUri;
	/// <summary>
	/// Root.Instance cached by Start; almost every action dereferences it, so they rely on Start
	/// having found a Root.
	/// </summary>
	Root m_root;
	/// <summary>
	/// Screen size captured on the first SetResolution call, so later percentages are always
	/// applied to that size rather than to the already reduced one.
	/// </summary>
	Vector2 m_deviceScreenResolution;

	// DebugContent start ---------------------------------------------
	#region Plugins
	private void FlurryPluginSendDebugEvent()
	{
		// Logs two fixed test events through the analytics system, one after the other; no result
		// is checked.
		DIContainer.GetAnalyticsSystem().LogEvent("debug_test_event", false);
		DIContainer.GetAnalyticsSystem().LogEvent("debug_test_event_2", false);
	}
    
	private void BranchIoPluginTwitter()
	{
		string message = "Check out this cool game!";
		// Asks the Branch plugin for a short link; the callback runs when the link or an error
		// arrives, and a non-empty error string ends the flow after logging.
		Branch.getShortURL(delegate(string url, string error) {
			if (!String.IsNullOrEmpty(error)) 
			{
				DebugLog.Error("Branch", error);
			}
			else 
			{
				DebugLog.Log("Branch.io", "Got short url share link " + url);

				// Message and link are joined with a space, percent-escaped, and every "%20" is
				// turned into "+", so "Check out" becomes "Check+out" inside the query value.
				string escapedMessage = Uri.EscapeDataString(String.Format("{0} {1}", message, url)).Replace("%20", "+");
				string linkUri = String.Format("twitter://post?message={0}", escapedMessage);
			
				DebugLog.Log("Branch.io", "Opening Twitter app link escaped is " + linkUri);
				Application.OpenURL(linkUri);
			}
		});
	}

	private void FyberPluginShowAd()
	{
		// Passes OnAdStarted and OnAdFinished as callbacks, so music stops while the ad plays and
		// resumes afterwards.
		DIContainer.GetAdRewardsService().ShowAd(OnAdStarted, OnAdFinished);
	}

	/// <summary>
	/// Called by the ad service when the ad begins playing.
	/// </summary>
	private void OnAdStarted()
	{
		m_root.AudioManager.StopMusic();
	}

	/// <summary>
	/// Resumes music whether or not the ad finished successfully; the success flag is ignored.
	/// </summary>
	private void OnAdFinished(bool success)
	{
		m_root.AudioManager.ResumeMusic();
	}

	private void AdjustPluginSendDebugEvent()
	{
		// Builds an Adjust event from a fixed token and sends it straight to the Adjust SDK,
		// bypassing the analytics system used above.
		AdjustEvent adjustEvent = new AdjustEvent("debug_test_event");
		Adjust.trackEvent(adjustEvent);
	}

	private void TestLocalNotifications()
	{
		DebugLog.Log(this.GetType(), "Testing local push notifications...");

		// Cancels all pending local notifications first, so repeated presses do not pile up
		// delayed test notifications.
		DIContainer.GetLocalNotificationService().CancelAllLocalNotifications();
		// Shows one notification immediately and sets the app icon badge to 1.
		DIContainer.GetLocalNotificationService().PresentLocalNotificationNow(new LocalNotificationPlatformIndependent()
			{
				AlertBody = "Local Alert Body",
				AlertAction = "Local Alert Action",
				AlertSubheader = "Local Alert Subheader",
				ApplicationIconBadgeNumber = 1
			});
		// Schedules a second notification fifteen seconds after the current local time, with a
		// line break in its body.
		DIContainer.GetLocalNotificationService().ScheduleLocalNotification(new LocalNotificationPlatformIndependent()
			{
				AlertBody = "Local Alert Body " + Environment.NewLine + "15sec delayed",
				AlertAction = "Local Alert Action 15sec delayed",
				AlertSubheader = "Local Alert Subheader 15sec delayed",
				FireDate = DateTime.Now.AddSeconds(15),
			});
	}
	
	private void ToggleShortNotificationTime()
	{
		// Flips a stored 0/1 flag; a missing key reads as 0, so the first press stores 1 and the
		// next press stores 0 again.
		int isOn = DIContainer.StorageService.GetInt("ShortNotificationTime", 0);
		DIContainer.StorageService.SetInt("ShortNotificationTime", (isOn == 0) ? 1 : 0);
	}
	
	private void UpsightInfo()
	{
		// Writes the plugin version, app token, public key and sender id reported by the Upsight
		// plugin to the debug log.
		DebugLog.Log("Upsight", "> plugin version: " + Upsight.getPluginVersion());
		DebugLog.Log("Upsight", "> app token: " + Upsight.getAppToken());
		DebugLog.Log("Upsight", "> public key: " + Upsight.getPublicKey());
		DebugLog.Log("Upsight", "> sender ID: " + Upsight.getSid());
	}
	
	private void UpsightSetMilestone(UpsightScope milestone)
	{
		// Forwards the scope to the Upsight controller, passing 0 as its second argument.
		ControllerContainer.UpsightController.SetMilestone(milestone, 0);
	}
	
	private void UpsightPrepareBillboard(UpsightScope milestone)
	{
		// Prepares the next billboard only if the controller reports content as already prepared;
		// the milestone argument is used only in the log message of the other branch.
		if (ControllerContainer.UpsightController.IsNextBillboardContentPrepared())
		{
			ControllerContainer.UpsightController.PrepareNextBillboard();
		}
		else
		{
			DebugLog.Log("Upsight", "Content for " + milestone + " is not ready to be shown!");
		}
	}
	
	private void UpsightClearClientRecords()
	{
		// Both storage keys begin with the character name, so only the records of the current
		// character are deleted.
		string openMilestoneKey = m_root.Character.GetCharacterName() + "upsight_open_milstones";
		string displayMilestoneKey = m_root.Character.GetCharacterName() + "upsight_displayed_milstones";
		DIContainer.StorageService.DeleteKey(openMilestoneKey);
		DIContainer.StorageService.DeleteKey(displayMilestoneKey);
	}

	#endregion Plugins
	// DebugContent end ------------------------------------------------

	#region Content

	public void InitializeContent()
	{
		// Recreates the action map on every call; m_categorySetups is not cleared here, so a
		// second call would reach Dictionary.Add with keys that already exist and throw.
		m_debugActions = new Dictionary<string, List<DebugAction>>();

		// General
		this.m_debugActions.Add("General", new List<DebugAction>());
		// General category, listed in every scene setup below.
		this.m_debugActions["General"].Add(new DebugSimpleButton("Reset Timescale", TimescaleNormal));
		// The slider writes Time.timeScale through TimescaleSlider, reads it back through
		// GetCurrentTimescale so the control can follow external changes, and is limited to 0.2 to
		// 2.
		this.m_debugActions["General"].Add(new DebugSlider("Timescale", TimescaleSlider, GetCurrentTimescale, 0.2f, 2f));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Toggle FPS", ToggleFPS));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Toggle DebugLog", OnScreenDebugToggle));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Show Memory Used", ShowMemoryUsed));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Toggle Tutorial", ToggleTutorial));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Toggle Sequence", ToggleTutorialSequence));
		this.m_debugActions["General"].Add(new DebugSimpleButton("AB Cache Info", LogAssetBundleCachingInformation));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Check AB Cache", CheckAssetBundlesForCaching));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Clean AB Cache", PrepareAssetBundleCacheCleanUp));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Delete Account", DeletePlayerPrefs));
		// The lambdas read the support and feedback URLs when pressed, not when the menu is built.
		this.m_debugActions["General"].Add(new DebugSimpleButton("Log Support URL", () => DebugLog.Log(GetType(), DIContainerConfiguration.GetSacSupportUrl())));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Log Feedback URL", () => DebugLog.Log(GetType(), DIContainerConfiguration.GetSacFeedbackUrl())));
		
		// Fades the music out over two seconds and then stops it.
		this.m_debugActions["General"].Add(new DebugSimpleButton("Stop music",  () => m_root.AudioManager.FadeOutAndStopMusic(2f)));
		
		// Switches the localisation service to the language key "Debug".
		this.m_debugActions["General"].Add(new DebugSimpleButton("Debug Loca", () => SetLanguage("Debug")));

		// Each resolution button scales the size captured on the first SetResolution call, so
		// pressing "Res 90%" after "Res 60%" returns to 90% of the original size.
		this.m_debugActions["General"].Add(new DebugSimpleButton("Res 100%", () => SetResolution(1f)));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Res 90%", () => SetResolution(0.9f)));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Res 80%", () => SetResolution(0.8f)));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Res 70%", () => SetResolution(0.7f)));
		this.m_debugActions["General"].Add(new DebugSimpleButton("Res 60%", () => SetResolution(0.6f)));
		// Logs screen and hardware figures as one multi-line warning.
		this.m_debugActions["General"].Add(new DebugSimpleButton("Debug Device Specs", () => DebugDeviceSpecs()));

		// Separator entries use a null callback; they only produce a labelled divider button.
		m_debugActions["General"].Add(new DebugSimpleButton("-------------------------", null));

		// Writes a fixed value under the guestaccountid storage key; nothing else happens until
		// other code reads that key.
		m_debugActions["General"].Add(new DebugSimpleButton("Use SO test acc", () => DIContainer.StorageService.SetString("guestaccountid", "00000651")));

		// Battle
		this.m_debugActions.Add("Battle", new List<DebugAction>());
		// Battle actions look up CoreGameplay or enemies in the scene, so they are only listed in
		// the Battleground and Plugins scene setups.
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Fill Ultimate", FillUltiAmount));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Heal Heroes", HealHeroes));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Kill Friend Left", KillFriendA));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Kill Friend Right", KillFriendB));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Kill One Enemy", KillOneEnemy));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Kill All Enemies", KillAllEnemies));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Almost Kill Enemies", AlmostKillEnemies));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Kill Hero", KillHero));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Almost Kill Hero", AlmostKillHero));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("-------------", null));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Instant Win", InstantWin));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Toggle Cooldown", ToggleCooldown));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Toggle Godmode", ToggleGodmode));
		this.m_debugActions["Battle"].Add(new DebugSimpleButton("Toggle DmgConsole", ToggleDebugConsole));

		// Character
		this.m_debugActions.Add("Character", new List<DebugAction>());
		// Character actions change inventory or progress on the server for the currently selected
		// character.
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Toggle Stages Solved", ToogleStagesSolved));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Level up 1", LevelUpOnce));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Level up 5", LevelUpFiveTimes));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add some Items", AddSomeItems));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add forge Items", AddForgeItems));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add 1000 Diamonds", AddDiamonds));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add 10 Spiritsouls", AddSpiritSouls));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add 100 BlitzTickets", AddBlitzTickets));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Add Consumables", AddConsumables));
		this.m_debugActions["Character"].Add(new DebugSimpleButton("Reset Stamina", ResetStamina));

		// TestCharacter
		this.m_debugActions.Add("TestCharacter", new List<DebugAction>());
		// Each entry runs the full chain in SetCharacterAndEquipmentToLevel for targets 5 to 80 in
		// steps of 5.
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 5",  () => SetCharacterAndEquipmentToLevel(5)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 10",  () => SetCharacterAndEquipmentToLevel(10)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 15", () => SetCharacterAndEquipmentToLevel(15)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 20",  () => SetCharacterAndEquipmentToLevel(20)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 25",  () => SetCharacterAndEquipmentToLevel(25)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 30",  () => SetCharacterAndEquipmentToLevel(30)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 35",  () => SetCharacterAndEquipmentToLevel(35)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 40",  () => SetCharacterAndEquipmentToLevel(40)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 45", () => SetCharacterAndEquipmentToLevel(45)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 50",  () => SetCharacterAndEquipmentToLevel(50)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("---------------------", null));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 55",  () => SetCharacterAndEquipmentToLevel(55)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 60",  () => SetCharacterAndEquipmentToLevel(60)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 65",  () => SetCharacterAndEquipmentToLevel(65)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 70",  () => SetCharacterAndEquipmentToLevel(70)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 75", () => SetCharacterAndEquipmentToLevel(75)));
		this.m_debugActions["TestCharacter"].Add(new DebugSimpleButton("Set TestCharacter 80",  () => SetCharacterAndEquipmentToLevel(80)));

		// IAPs
		this.m_debugActions.Add("IAPs", new List<DebugAction>());
		// IAP actions query store product data or consume purchased products.
		this.m_debugActions["IAPs"].Add(new DebugSimpleButton("Get all products", GetAllPurchasableProducts));
		this.m_debugActions["IAPs"].Add(new DebugSimpleButton("Get SpecialOffer products", TestSpecialOfferIAPUnitRequest));
		this.m_debugActions["IAPs"].Add(new DebugSimpleButton("Consume s diamond bundle", ConsumeSmallDiamondBundle));
		this.m_debugActions["IAPs"].Add(new DebugSimpleButton("Consume s d diamond bundle", ConsumeSmallDiscountDiamondBundle));

		// Cameras FX
		this.m_debugActions.Add("Cameras FX", new List<DebugAction>());
		// Camera actions act on the CameraController in the registry and on the global texture
		// quality limit.
		this.m_debugActions["Cameras FX"].Add(new DebugSimpleButton("Dynamic Camera ON/OFF", DynamicCamera));
		this.m_debugActions["Cameras FX"].Add(new DebugSimpleButton("Toggle Camera DOF", ToggleDof));
		this.m_debugActions["Cameras FX"].Add(new DebugSimpleButton("Set Full Resolution", SetFullRes));
		this.m_debugActions["Cameras FX"].Add(new DebugSimpleButton("Set Half Resolution", SetHalfRes));
		this.m_debugActions["Cameras FX"].Add(new DebugSimpleButton("Set Quarter Resultion", SetQuarterRes));

		// Server Test
		this.m_debugActions.Add("ServerTest", new List<DebugAction>());
		// Server test actions either run a ping and login sequence or set the simulated error
		// fields on Root.
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Send Ping", SendPing));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Toggle Server Test", ToggleServerErrorTest));
		// The URL passed in is used only when the proxy is off; when it is on, either button
		// clears it.
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Toggle Proxy localhost:8888", () => ToggleProxy("http://localhost:8888")));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Toggle Proxy 192.168.11.50:8888", () => ToggleProxy("http://192.168.11.50:8888")));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("-----------", null));
		// Each button stores one REST result code in Root.m_ErrorToTest; ToggleServerErrorTest
		// switches the test mode itself.
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: Fail", () => SetServerResultTo(RESTResultEnum.SYSTEM_ERROR)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: Timeout", () => SetServerResultTo(RESTResultEnum.DATABASE_SHORT_TIMEOUT_ERROR)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: TokenExpired", () => SetServerResultTo(RESTResultEnum.SESSION_EXPIRED)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: ApiVersionExpired", () => SetServerResultTo(RESTResultEnum.ApiVersionExpired)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: DataNotFound", () => SetServerResultTo(RESTResultEnum.DATA_NOT_FOUND_ERROR)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: DatabaseError", () => SetServerResultTo(RESTResultEnum.DATABASE_INTERNAL_ERROR)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: SignatureError", () => SetServerResultTo(RESTResultEnum.SIGNATURE_CHECK_ERROR)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: BalancingError", () => SetServerResultTo(RESTResultEnum.SERVER_NOT_BEHIND_LOAD_BALANCER)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: InvalidToken", () => SetServerResultTo(RESTResultEnum.INVALID_TOKEN)));
		this.m_debugActions["ServerTest"].Add(new DebugSimpleButton("Set Result: BalancingVersionExpired", () => SetServerResultTo(RESTResultEnum.BalancingVersionExpired)));

		// Plugins
		this.m_debugActions.Add("Plugins", new List<DebugAction>());
		// Plugin checks that each send one event or query to a third-party SDK or platform
		// service.
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Adjust Debug Event", AdjustPluginSendDebugEvent));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Flurry Debug Event", FlurryPluginSendDebugEvent));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Fyber Show Ad", FyberPluginShowAd));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Branch.io Twitter", BranchIoPluginTwitter));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Local Notification", TestLocalNotifications));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Toggle Short Notification Time", ToggleShortNotificationTime));
		// Logs the access token carried in the login result once the Facebook login finishes.
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("FB Login", () => DIContainer.FacebookService.Login((ILoginResult result) => DebugLog.Log(this.GetType(), "FB Login result: " + result.AccessToken))));
		// Passed as a method group, so the Facebook service instance is read when
		// InitializeContent runs, not when the button is pressed.
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("FB Logout", DIContainer.FacebookService.Logout));
		// The three system-info buttons log the local country code, the advertising identifier and
		// the vendor identifier, each fetched at press time.
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Log CountryCode", () => DebugLog.Log(this.GetType(), "GetLocalCountryCode: " + DIContainerConfiguration.GetSystemInfo().GetLocalCountryCode())));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Log IDFA", () => DebugLog.Log(this.GetType(), "GetAdvertisingIdentifier: " + DIContainerConfiguration.GetSystemInfo().GetAdvertisingIdentifier())));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Log IDFV", () => DebugLog.Log(this.GetType(), "GetVendorIdentifier: " + DIContainerConfiguration.GetSystemInfo().GetVendorIdentifier())));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("---Upsight---", null));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Info", UpsightInfo));
		#pragma warning disable 0618
		// Sets a milestone and then shows content for the same scope, so these two buttons are
		// meant to be pressed in that order.
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Set 'account_menu_test'", () => UpsightSetMilestone(UpsightScope.account_menu_test)));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Show Content", () => UpsightPrepareBillboard(UpsightScope.account_menu_test)));
		this.m_debugActions["Plugins"].Add(new DebugSimpleButton("Clear Records", UpsightClearClientRecords));
		#pragma warning restore 0618

		// Servers
		this.m_debugActions.Add("Global Servers", new List<DebugAction>());
		// Each server button switches the environment and region through SACServerConfiguration;
		// the three stress buttons differ only in region.
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("stress Ireland", () => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("stress", SACServerConfiguration.ServerRegions.EU_WEST_1_IRELAND)));
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("stress North Virginia", () => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("stress", SACServerConfiguration.ServerRegions.US_EAST_1_NORTHVIRGINIA)));
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("stress Singapore", () => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("stress", SACServerConfiguration.ServerRegions.AP_SOUTHEAST_1_SINGAPORE)));

		// The label is built once, when content is initialised, while the lambda rebuilds the
		// "live-" environment name from GetDashedApiVersion at press time.
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("live-" + SACServerConfiguration.GetDashedApiVersion() + " Ireland",
																		() => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("live-" + SACServerConfiguration.GetDashedApiVersion(), SACServerConfiguration.ServerRegions.EU_WEST_1_IRELAND)));
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("live-" + SACServerConfiguration.GetDashedApiVersion() + " North Virginia",
																		() => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("live-" + SACServerConfiguration.GetDashedApiVersion(), SACServerConfiguration.ServerRegions.US_EAST_1_NORTHVIRGINIA)));
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("live-" + SACServerConfiguration.GetDashedApiVersion() + " Singapore",
																		() => SACServerConfiguration.SetCurrentServerEnvironmentAndRegionForTesting("live-" + SACServerConfiguration.GetDashedApiVersion(), SACServerConfiguration.ServerRegions.AP_SOUTHEAST_1_SINGAPORE)));

		// Restores the default server URL through the test-only configuration method.
		this.m_debugActions["Global Servers"].Add(new DebugSimpleButton("Set Default Server", SACServerConfiguration.SetServerUrlToDefaultForTesting));

		// Scene name to visible category keys; a scene with no entry shows no categories at all,
		// and "TestScene" shows only General.
		m_categorySetups.Add("DeveloperConsole", new HashSet<string> { "General", "ServerTest", "Plugins", "Global Servers" });
		m_categorySetups.Add("CharacterSelection", new HashSet<string> { "General", "ServerTest", "Plugins", "Global Servers", "IAPs" });
		m_categorySetups.Add("Camp", new HashSet<string>{"General", "Character", "TestCharacter","ServerTest", "Plugins", "Global Servers", "IAPs"});
		m_categorySetups.Add("Gacha", new HashSet<string>{"General", "Character", "ServerTest", "Plugins", "Global Servers"});
		m_categorySetups.Add("Battleground", new HashSet<string>{"General", "Battle", "Cameras FX", "ServerTest", "Plugins", "Global Servers"});
		m_categorySetups.Add("Plugins", new HashSet<string>{ "General", "Battle", "ServerTest", "Plugins","Global Servers"});
		m_categorySetups.Add("TestScene", new HashSet<string>{"General"});

	}
	
	/// <summary>
	/// Flips the proxy on or off. Pressing localhost first sets that URI; pressing either button
	/// again sets null.
	/// </summary>
	private void ToggleProxy(string url)
	{
		if (m_proxyUri == null)
		{
			m_proxyUri = new Uri(url);
		}
		else
		{
			m_proxyUri = null;
		}
		
		// Sends the current state to DIContainer, including null when the proxy is switched off.
		DIContainer.SetProxy(m_proxyUri);
	}
	
	private void SetFullRes()
	{
		// masterTextureLimit 0 uses full-size textures; each step up drops one mip level, so 1
		// halves and 2 quarters texture resolution.
		QualitySettings.masterTextureLimit = 0;
	}
	
	private void SetHalfRes()
	{
		QualitySettings.masterTextureLimit = 1;
	}
	
	private void SetQuarterRes()
	{
		QualitySettings.masterTextureLimit = 2;
	}
	
	private void ToggleDof()
	{
		// The CameraController is looked up in the registry at press time, so the button only
		// works in scenes that register one.
		m_root.Registry.GetMonoBehaviour<CameraController>().ToggleDOF();
	}
	
	private void DynamicCamera()
	{
		// Inverts the controller's public m_DynamicCamera field; the registry lookup is done
		// twice, once to read and once to write.
		m_root.Registry.GetMonoBehaviour<CameraController>().m_DynamicCamera = !m_root.Registry.GetMonoBehaviour<CameraController>().m_DynamicCamera;
	}

	private void SetLanguage(string language)
	{
		DIContainer.LocaService.SetLanguage(language);
	}

	private void OnScreenDebugToggle()
	{
		// FindObjectOfType returns the first active OnScreenDebugLog; the component is enabled or
		// disabled, and its GameObject stays active.
		OnScreenDebugLog screenDebugLog = GameObject.FindObjectOfType<OnScreenDebugLog>();
		if (screenDebugLog != null)
		{
			screenDebugLog.enabled = !screenDebugLog.enabled;
		}
	}

	private void ShowMemoryUsed()
	{
		
		Debug.Log("****************** Used Memory **********************");
		// Dividing twice by 1024 gives whole megabytes, truncated: 5,767,168 bytes gives 5632 KB
		// and then 5 MB.
		Debug.Log("Used Heap Size: " + UnityEngine.Profiler.usedHeapSize / 1024 / 1024 + " MB");
		Debug.Log("Mono Used Size: " + UnityEngine.Profiler.GetMonoUsedSize() / 1024 / 1024 + " MB");
		Debug.Log("Total Unused Reserved Memory: " + UnityEngine.Profiler.GetTotalUnusedReservedMemory() / 1024 / 1024 + " MB");
		
		Debug.Log("******************* After Memory optimation **********");
		// UnloadUnusedAssets returns an AsyncOperation that is not awaited, so the second set of
		// figures is taken right after the unload starts and the GC.Collect runs.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		
		Debug.Log("Used Heap Size: " + UnityEngine.Profiler.usedHeapSize / 1024 / 1024 + " MB");
		Debug.Log("Mono Used Size: " + UnityEngine.Profiler.GetMonoUsedSize() / 1024 / 1024 + " MB");
		Debug.Log("Total Unused Reserved Memory: " + UnityEngine.Profiler.GetTotalUnusedReservedMemory() / 1024 / 1024 + " MB");
		Debug.Log("******************************************************");
	}

	private void ShowFacebookId()
	{
		// Only logs on iOS or Android players; on other platforms nothing is written.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
		{
			// All three conditions must hold, including a current access token, before the user id
			// is logged.
			if (DIContainer.FacebookService != null && AccessToken.CurrentAccessToken != null && DIContainer.FacebookService.GetUserId() != null)
			{
				Debug.Log("***** Facebook ID: " + DIContainer.FacebookService.GetUserId());
			}
			else
			{
				Debug.Log("***** Facebook ID not set.");
			}
		}
	}

	private void ToggleFPS()
	{
		// The FPS display is optional; without a registered DebugUIFPS the button does nothing.
		DebugUIFPS fpsController = m_root.Registry.GetMonoBehaviour<DebugUIFPS>();
		if (fpsController == null)
		{
			return;
		}
		
		fpsController.ToggleFPS();
	}

	private void TimescaleSlider(float value)
	{
		// Called by the slider with values between 0.2 and 2; Time.timeScale scales all
		// scaled-time gameplay.
		Time.timeScale = value;
	}
	
	private float GetCurrentTimescale()
	{
		return Time.timeScale;
	}

	private void TimescaleNormal()
	{
		// Restores normal game speed after slider changes.
		Time.timeScale = 1f;
	}

	private void LoadTestScene()
	{
		m_root.SceneLoader.LoadScene("TestScene");
	}

	private void LoadDummyScene()
	{
		m_root.SceneLoader.LoadScene("TestScene2");
		// UIRoot is deactivated right after the load request, so the shared UI is hidden while the
		// second test scene is in use.
		m_root.Registry.GetMonoBehaviour<UIRoot>().gameObject.SetActive(false);
	}

	public void SetResolution(float precentageChange)
	{
		// default(Vector2) is (0,0), so only the first call stores the current screen size; for
		// example 1920x1080 with 0.9 becomes 1728x972, and a later 0.8 becomes 1536x864.
		if (m_deviceScreenResolution == default(Vector2))
		{
			m_deviceScreenResolution = new Vector2(Screen.width, Screen.height);
		}
		// Both products are truncated to int, and the third argument requests fullscreen.
		Screen.SetResolution((int)(m_deviceScreenResolution.x * precentageChange), (int)(m_deviceScreenResolution.y * precentageChange), true);
	}

	private void DebugDeviceSpecs()
	{
		// Logs screen size, dpi, processor count and frequency, system memory and graphics memory
		// in one warning.
		Debug.LogWarning(	"Screen width: " + Screen.width + "\n" +
				 			"Screen height: " + Screen.height + "\n" +
				 			"Screen dpi: " + Screen.dpi + "\n" +

							"Processor Count: " + SystemInfo.processorCount + "\n" +
							"Processor Frequency: " + SystemInfo.processorFrequency + "\n" +
							"System Memory Size: "+ SystemInfo.systemMemorySize + "\n" +
							"Graphics Memory Size: " + SystemInfo.graphicsMemorySize);
	}

	private void DeletePlayerPrefs()
	{
		// Deletes every PlayerPrefs key, including the cheat flags this class keeps there
		// (SolveAllStagesCheatActive, CooldownCheat, Godmode, StaminaCD).
		PlayerPrefs.DeleteAll();
	}

	private void ToggleTutorial()
	{
		// Same 0/1 flip as ToggleShortNotificationTime, for the tutorial-deactivated flag.
		int isOn = DIContainer.StorageService.GetInt("TutorialDeactivated", 0);
		DIContainer.StorageService.SetInt("TutorialDeactivated", (isOn == 0) ? 1 : 0);
	}
	
	private void ToggleTutorialSequence()
	{
		// Same 0/1 flip for the tutorial-sequence flag.
		int isOn = DIContainer.StorageService.GetInt("IsTutorialSequenceDisabled", 0);
		DIContainer.StorageService.SetInt("IsTutorialSequenceDisabled", (isOn == 0) ? 1 : 0);
	}
	
	private void SetCharacterAndEquipmentToLevel(int level)
	{
		// Shows the loading spinner, then chains three server-backed steps: set level, upgrade
		// skills and passives, equip test gear. The spinner is hidden only in the last callback,
		// so it stays visible if a step never calls back.
		m_root.Registry.GetMonoBehaviour<UIRoot>().ShowUIElement("Element_LoadingSpinner");
		
		SetCharacterLevelTo(level, () => 
		{
			UpgradeSkillsAndPassives(level, () => 
			{
				EquipTestCharacter(() => 
				{
					m_root.Registry.GetMonoBehaviour<UIRoot>().HideUIElement("Element_LoadingSpinner");
				});
			});
		});
	}
	
	private void SetCharacterLevelTo(int level, Action onCharacterLevelUpFinished = null)
	{
		// Number of levels still missing: for example a target of 10 at level 7 gives 3; at level
		// 12 it gives -2, and the callback runs at once.
		int levelToAdd = level - m_root.Character.GetCurrentLevel();
		if(levelToAdd < 1)
		{
			if(onCharacterLevelUpFinished != null)
			{
				onCharacterLevelUpFinished();
			}
			return;
		}
		// LevelUp grants the summed XP and calls the continuation only after the server answer has
		// been applied.
		LevelUp(levelToAdd, onCharacterLevelUpFinished);
	}
	
	private void UpgradeSkillsAndPassives(int level, Action onSkillsAndPassivesUpgraded)
	{
		// Skill ids mapped to the number of levels each still needs to reach the target level.
		Dictionary <string, int> skillsToUpgrade = GetSkillsAndPassivesToUpgrade(level);
		// With nothing to upgrade, the continuation runs immediately and no resources or requests
		// are sent.
		if(skillsToUpgrade == null || skillsToUpgrade.Count < 1)
		{
			if(onSkillsAndPassivesUpgraded != null)
			{
				onSkillsAndPassivesUpgraded();
			}
			return;
		}
		
		// The upgrade costs are computed and granted first, so the following skill upgrade request
		// has the resources it needs.
		List<InventoryData> inventoryDataListToAdd = GetNeededSkillsUpgradeCosts(level);
		
		AddLootToInventoryAndUpdateData(inventoryDataListToAdd, () =>
		{
			// Runs only after the granted loot has been applied locally; the upgrade response then
			// replaces inventory and character data.
			DIContainer.SACWebClient.SkillUpgrades((SkillUpgradeResponseDTO response) => 
			{
				List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
				if (lootListFromServer != null)
				{
					DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
					m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
				}

				if(response.Character != null)
				{
					m_root.Character.UpdateCharacterData(response.Character, false);
				}

				// Stamina and skill points are re-read from the updated character so their
				// displays match the server result.
				m_root.Stamina.FetchUpdateFromCharacter();
				m_root.SkillPoints.FetchUpdateFromCharacter();
				
				if(onSkillsAndPassivesUpgraded != null)
				{
					onSkillsAndPassivesUpgraded();
				}

			}, m_root.Character.GetCharacterName(), skillsToUpgrade);
		});
	}
	
	private Dictionary <string, int> GetSkillsAndPassivesToUpgrade(int level)
	{
		// Active and passive player skills are taken from PLAYERSKILL inventory entries, where
		// Value holds the current skill level.
		List<InventoryData> activeSkills = m_root.Inventory.GetInventoryByType(InventoryType.PLAYERSKILL).FindAll(skillData => skillData.Subtype == (int)InventorySubType.PLAYERSKILL_ACTIVESKILL	||
			 																						skillData.Subtype == (int)InventorySubType.PLAYERSKILL_PASSIVESKILL);
		Dictionary<string, int> skillsToUpgrade = new Dictionary<string, int>(activeSkills.Count);
		for (int i = 0; i < activeSkills.Count; i++)
		{
			// Target 20 with a skill at level 15 gives 5 levels to add; skills at or above the
			// target are left out.
			int skillLevel = level - activeSkills[i].Value;
			if (skillLevel > 0)
			{
				skillsToUpgrade.Add(activeSkills[i].Id, skillLevel);
			}
		}
		return skillsToUpgrade;
	}

	private List<InventoryData> GetNeededSkillsUpgradeCosts(int level)
	{
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>();
		
		// The provider may be missing, and in that case a null cost list is passed to the cost
		// calculations.
		IBalancingDataProvider<UpgradeCostBalancingData> upgradeCostBalancingDataProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<UpgradeCostBalancingData>();
		List<UpgradeCostBalancingData> upgradeCostBalancingDataList = null;
		
		if (upgradeCostBalancingDataProvider != null)
		{
			upgradeCostBalancingDataList = upgradeCostBalancingDataProvider.GetBalancingDataList();
		}
		
		// Active and ultimate skill costs are computed first, then passive costs are merged into
		// the same totals per subtype.
		Dictionary<InventorySubType, int> itemUpgradeCostNeeded = GetUpgradeCostForActiveSkillsUntilLevel(level, upgradeCostBalancingDataList);
		AddUpgradeCost(ref itemUpgradeCostNeeded, GetUpgradeCostForPassivesUntilLevel(level, upgradeCostBalancingDataList));
		
		foreach (var upgradeCostNeeded in itemUpgradeCostNeeded)
		{
			// The names data is looked up by the subtype enum's name, for example the string
			// produced by InventorySubType.ToString for that key.
			NamesBalancingData indexData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(upgradeCostNeeded.Key.ToString());
			// One inventory entry per cost subtype, whose Value is the summed cost and whose Type
			// is derived from the subtype by InventoryHelper.
			inventoryDataListToAdd.Add(new InventoryData()
				{
					Id = indexData.NameId,
					Name = (int)((indexData != null) ? indexData.DatabaseId : 0),
					Type = (int)DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(upgradeCostNeeded.Key),
					Subtype = (int)upgradeCostNeeded.Key,
					Value = (int)upgradeCostNeeded.Value
				});
		}
		return inventoryDataListToAdd;
	}
	
	private Dictionary<InventorySubType, int> GetUpgradeCostForPassivesUntilLevel(int level, List<UpgradeCostBalancingData> upgradeCostBalancingDataList)
	{
		Dictionary<InventorySubType, int> itemUpgradeCostNeeded = new Dictionary<InventorySubType, int>();
		
		// Each passive skill is walked level by level from its current level up to the target,
		// adding that level's passive cost.
		List<InventoryData> passiveSkills = m_root.Inventory.GetPassivePlayerSkills();
		foreach (var skillData in passiveSkills)
		{
			int skillLevel = skillData.Value;
			while (skillLevel < level)
			{
				// The balancing row is found by an exact string comparison with the next level: a
				// skill at level 3 with target 5 uses rows "4" and "5".
				UpgradeCostBalancingData upgradeCostBalancingData = upgradeCostBalancingDataList.Find((UpgradeCostBalancingData upgradeCostBalancing) => upgradeCostBalancing.NameId == (skillLevel + 1).ToString());
				AddUpgradeCost(ref itemUpgradeCostNeeded, upgradeCostBalancingData.PassiveSkills);
				skillLevel++;
			}
		}
		return itemUpgradeCostNeeded;
	}
	
	private Dictionary<InventorySubType, int> GetUpgradeCostForActiveSkillsUntilLevel(int level, List<UpgradeCostBalancingData> upgradeCostBalancingDataList)
	{
		Dictionary<InventorySubType, int> itemUpgradeCostNeeded = new Dictionary<InventorySubType, int>();
		
		// Active skills grouped by slot; the slot decides which cost table of a balancing row
		// applies.
		Dictionary<SkillSlot, List<InventoryData>> activeSkills = m_root.Inventory.GetActivePlayerSkills();
		foreach (var currentSkillDataList in activeSkills)
		{
			for (int i = 0; i < currentSkillDataList.Value.Count; i++)
			{
				int skillLevel = currentSkillDataList.Value[i].Value;
				while (skillLevel < level)
				{
					// Here NameId is parsed as an int before comparison; a NameId that does not
					// parse yields 0 and never matches a level of 1 or more.
					UpgradeCostBalancingData upgradeCostBalancingData = upgradeCostBalancingDataList.Find((UpgradeCostBalancingData upgradeCostBalancing) =>
					{
						int balancingLevel = 0;
						int.TryParse(upgradeCostBalancing.NameId, out balancingLevel);
						return balancingLevel == (skillLevel + 1);
					});
					// Ultimate slots use UltimateSkill costs and the three selection slots use
					// ActiveSkills costs; any other slot adds nothing but still advances the
					// level.
					switch (currentSkillDataList.Key)
					{
					case SkillSlot.ULTIMATE:
						AddUpgradeCost(ref itemUpgradeCostNeeded, upgradeCostBalancingData.UltimateSkill);
						break;
					case SkillSlot.SELECTION_01:
					case SkillSlot.SELECTION_02:
					case SkillSlot.SELECTION_03:
						AddUpgradeCost(ref itemUpgradeCostNeeded, upgradeCostBalancingData.ActiveSkills);
						break;
					}
					skillLevel++;
				}
			}
		}
		return itemUpgradeCostNeeded;
	}
	
	/// <summary>
	/// Adds per-subtype amounts into the running totals: {A:100} merged with {A:50, B:2} becomes
	/// {A:150, B:2}.
	/// </summary>
	private void AddUpgradeCost(ref Dictionary<InventorySubType, int> upgradeCostDictionary, Dictionary<InventorySubType, int> upgradeCostsToAdd)
	{
		foreach (var upgradeCostToAdd in upgradeCostsToAdd)
		{
			if (!upgradeCostDictionary.ContainsKey(upgradeCostToAdd.Key))
			{
				upgradeCostDictionary.Add(upgradeCostToAdd.Key, upgradeCostToAdd.Value);
			}
			else
			{
				upgradeCostDictionary[upgradeCostToAdd.Key] += upgradeCostToAdd.Value;
			}
		}
	}
	
	private void EquipTestCharacter(Action onCharacterLevelUpFinished)
	{
		// Equipment the test character should wear, rolled from the cheat chests.
		List<InventoryData> testEquipmentNeeded = GetTestEquipmentToAdd();
		
		List<InventoryData> currentInventoryList = m_root.Inventory.GetAllDataUnsorted();
		
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>(testEquipmentNeeded);
		// Drops every item whose Name (the database id) is already in the inventory, so only
		// missing pieces are granted.
		inventoryDataListToAdd.RemoveAll(equipment => currentInventoryList.Exists(inventoryData => inventoryData.Name == equipment.Name));
		
		AddLootToInventoryAndUpdateData(inventoryDataListToAdd, () =>
		{
			Dictionary<InventorySubType, string> equippedItems = new Dictionary<InventorySubType, string>(testEquipmentNeeded.Count);
			// After the grant has been applied, the refreshed inventory is searched for items
			// whose Name matches a wanted piece, including ones owned before.
			List<InventoryData> iventoryDataToEquip = m_root.Inventory.GetAllDataUnsorted().FindAll(inventoryData => testEquipmentNeeded.Exists(equipment => equipment.Name == inventoryData.Name));
			
			for (int i = 0; i < iventoryDataToEquip.Count; i++)
			{
				// Keyed by subtype, and Dictionary.Add requires each subtype to appear only once
				// among the matched items; a second item of the same subtype would throw.
				equippedItems.Add((InventorySubType)iventoryDataToEquip[i].Subtype, iventoryDataToEquip[i].Id);
			}
			
			// Sends only the equipment map, with empty skill and spirit maps; items are equipped
			// locally only on ACTION_SUCCEEDED, and the continuation runs whatever the result.
			DIContainer.SACWebClient.EquipCharacter((EquipCharacterResponseDTO response) => 
			{
				if(response.Result == RESTResultEnum.ACTION_SUCCEEDED)
				{
					for(int i = 0; i < iventoryDataToEquip.Count; i++)
					{
						m_root.Character.EquipItem(iventoryDataToEquip[i], true);
					}
				}
				
				if(onCharacterLevelUpFinished != null)
				{
					onCharacterLevelUpFinished();
				}
			}, m_root.Character.GetCharacterName(), equippedItems, new Dictionary<SkillSlot, string>(), new Dictionary<SpiritSlot, string>());

		});
	}
	
	private List<InventoryData> GetTestEquipmentToAdd()
	{
		// One cheat chest per equipment slot, eight in all.
		List<string> chestList = new List<string>()
			{
				"chest_cheat_equipment_uncommon_weapon",
				"chest_cheat_equipment_uncommon_offhand",
				"chest_cheat_equipment_uncommon_ring",
				"chest_cheat_equipment_uncommon_necklace",
				"chest_cheat_equipment_uncommon_belt",
				"chest_cheat_equipment_uncommon_boots",
				"chest_cheat_equipment_uncommon_armor",
				"chest_cheat_equipment_uncommon_earrings"
			};
		
		// Rolls loot from those chests using the character's full data and current inventory, with
		// 5 as the last argument.
		List<LootBalancingData> testEquipmentNeeded = DIContainer.LootService.GetLootFromChests(chestList, m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), 5);
		
		// Turns the rolled balancing entries into inventory entries, passing 1 as the second
		// argument.
		List<InventoryData> inventoryDataListToAdd = DIContainer.LootService.GetInventoryDataFromLootBalancingData(testEquipmentNeeded, 1);
		
		return inventoryDataListToAdd;
	}
	
	private void AddSomeItems()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>();
		InventoryData inventoryData = null;
		// Only the three named characters get weapons; for any other name an empty list is still
		// sent to the server.
		if (m_root.Character.GetCharacterName() == "Warrior")
		{
			inventoryData = new InventoryData();
			// Every weapon lookup is null-checked, and an entry without names data is simply
			// skipped.
			NamesBalancingData mainHand_Warrior_1_2 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Warrior_1_2");
			if(mainHand_Warrior_1_2 != null)
			{
				inventoryData.Id = mainHand_Warrior_1_2.NameId;
				inventoryData.Name = mainHand_Warrior_1_2.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}

			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Warrior_1_3 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Warrior_1_3");
			if(mainHand_Warrior_1_3 != null)
			{
				inventoryData.Id = mainHand_Warrior_1_3.NameId;
				inventoryData.Name = mainHand_Warrior_1_3.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}

			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Warrior_1_4 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Warrior_1_4");
			if(mainHand_Warrior_1_4 != null)
			{
				inventoryData.Id = mainHand_Warrior_1_4.NameId;
				inventoryData.Name = mainHand_Warrior_1_4.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}
		}
		else if (m_root.Character.GetCharacterName() == "Archer")
		{
			inventoryData = new InventoryData();
			
			NamesBalancingData mainHand_Archer_1_2 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Archer_1_2");
			if(mainHand_Archer_1_2 != null)
			{
				inventoryData.Id = mainHand_Archer_1_2.NameId;
				inventoryData.Name = mainHand_Archer_1_2.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}
			
			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Archer_1_3 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Archer_1_3");
			if(mainHand_Archer_1_3 != null)
			{
				inventoryData.Id = mainHand_Archer_1_3.NameId;
				inventoryData.Name = mainHand_Archer_1_3.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}
			
			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Archer_1_4 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Archer_1_4");
			if(mainHand_Archer_1_4 != null)
			{
				inventoryData.Id = mainHand_Archer_1_4.NameId;
				inventoryData.Name = mainHand_Archer_1_4.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}
		}
		else if (m_root.Character.GetCharacterName() == "Seraphim")
		{
			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Seraphim_1_2 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Seraphim_1_2");
			if(mainHand_Seraphim_1_2 != null)
			{
				inventoryData.Id = mainHand_Seraphim_1_2.NameId;
				inventoryData.Name = mainHand_Seraphim_1_2.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				// Seraphim amounts differ from the other characters: 10, 20 and 1 of the three
				// weapons, against 1 each for Warrior and Archer.
				inventoryData.Value = 10;
				inventoryDataListToAdd.Add(inventoryData);
			}
			
			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Seraphim_1_3 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Seraphim_1_3");
			if(mainHand_Seraphim_1_3 != null)
			{
				inventoryData.Id = mainHand_Seraphim_1_3.NameId;
				inventoryData.Name = mainHand_Seraphim_1_3.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 20;
				inventoryDataListToAdd.Add(inventoryData);
			}
			
			inventoryData = new InventoryData();
			NamesBalancingData mainHand_Seraphim_1_4 = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Seraphim_1_4");
			if(mainHand_Seraphim_1_4 != null)
			{
				inventoryData.Id = mainHand_Seraphim_1_4.NameId;
				inventoryData.Name = mainHand_Seraphim_1_4.DatabaseId;
				inventoryData.Type = (int)InventoryType.EQUIPMENT;
				inventoryData.Subtype = (int)InventorySubType.EQUIPMENT_WEAPON;
				inventoryData.Value = 1;
				inventoryDataListToAdd.Add(inventoryData);
			}
		}

		// Sent with the CharacterId from the full character data; on success only the inventory is
		// replaced, and character data is left as it was.
		webClient.AddLootToInventory((AddInventoryResponseDTO response) =>
			{
				if (response != null)
				{
					List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
					if (lootListFromServer != null)
					{
						DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
						m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
					}
				}
				else
				{
					DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
				}
			}, m_root.Character.GetFullCharacterData().CharacterId, inventoryDataListToAdd);
	}
	
	private void AddForgeItems()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		
		// Grants 10 of every blueprint and 30 of every resource that has names data.
		List<BlueprintBalancingData> blueprintBalancingDataList = DIContainer.BalancingProvider.GetBalancingDataProvider<BlueprintBalancingData>().GetBalancingDataList();
		List<ResourceBalancingData> resourceBalancingDataList =  DIContainer.BalancingProvider.GetBalancingDataProvider<ResourceBalancingData>().GetBalancingDataList();
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>(blueprintBalancingDataList.Count + resourceBalancingDataList.Count);
		for (int i = 0; i < blueprintBalancingDataList.Count; i++)
		{
			NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(blueprintBalancingDataList[i].NameId);
			if (namesBalancingData == null)
			{
				continue;
			}
			
			inventoryDataListToAdd.Add(new InventoryData()
				{
					Id = namesBalancingData.NameId,
					Name = (int)namesBalancingData.DatabaseId,
					Type = (int)InventoryType.BLUEPRINT,
					Subtype = (int)InventorySubType.BLUEPRINT_QUEST,
					Value = 10
				});
		}
		for (int i = 0; i < resourceBalancingDataList.Count; i++)
		{
			NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(resourceBalancingDataList[i].NameId);
			// Resources whose type is a spirit soul are skipped, like entries without names data.
			if (namesBalancingData == null || DIContainer.InventoryHelper.IsSpiritSoul(resourceBalancingDataList[i].ResourceType))
			{
				continue;
			}
			
			inventoryDataListToAdd.Add(new InventoryData()
				{
					Id = namesBalancingData.NameId,
					Name = (int)namesBalancingData.DatabaseId,
					Type = (int)InventoryType.BLUEPRINT,
					Subtype = (int)resourceBalancingDataList[i].ResourceType,
					Value = 30
				});
		}
		
		webClient.AddLootToInventory((AddInventoryResponseDTO response) =>
			{
				if (response != null)
				{
					List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
					if (lootListFromServer != null)
					{
						DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
						m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
					}
				}
				else
				{
					DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
				}
			}, m_root.Character.GetFullCharacterData().CharacterId, inventoryDataListToAdd);
	}

	private void ResetStamina()
	{
		// Clears the stored stamina cooldown in PlayerPrefs before topping stamina up.
		PlayerPrefs.SetFloat("StaminaCD", 0f);

		// The local stamina entry is changed in place to the amount missing up to the cap: cap 120
		// and current 45 sends 75.
		InventoryData staminaInventory = Root.Instance.Inventory.GetInventoryByType(InventoryType.CURRENCY).Find(currency => currency.Subtype == (int)InventorySubType.CURRENCY_STAMINA);
		staminaInventory.Value = (int)DIContainer.BalancingProvider.GetBalancingData<GlobalBalancingData>("StaminaCap").NumberValue - staminaInventory.Value;

		DIContainer.SACWebClient.AddLootToInventory((AddInventoryResponseDTO response) => 
		{
			if (response != null)
			{
				List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
				if (lootListFromServer != null)
				{
					DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
					m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
				}
				// Besides the inventory, character data is updated and stamina and skill points
				// are re-read, so the stamina display reflects the new value.
				if(response.Character != null)
				{
					m_root.Character.UpdateCharacterData(response.Character, false);
				}
				m_root.Stamina.FetchUpdateFromCharacter();
				m_root.SkillPoints.FetchUpdateFromCharacter();
			}
			else
			{
				DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
			}
		}, m_root.Character.GetFullCharacterData().CharacterId, new List<InventoryData>{staminaInventory});
	}
	
	private void AddConsumables()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>();
		NamesBalancingData indexNamesBalancingData = null;
		// Each of the five consumables is added only if its names data exists: 5 health and 5
		// ultimate potions, then 2, 3 and 3 of the three scrolls.
		indexNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Potion_Health");
		if (indexNamesBalancingData != null)
		{
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = indexNamesBalancingData.NameId;
			inventoryData.Name = indexNamesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.CONSUMABLE;
			inventoryData.Subtype = (int)InventorySubType.CONSUMABLE_INGAME_ITEM;
			inventoryData.Value = 5;
			inventoryDataListToAdd.Add(inventoryData);
		}

		indexNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Potion_Ultimate");
		if (indexNamesBalancingData != null)
		{
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = indexNamesBalancingData.NameId;
			inventoryData.Name = indexNamesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.CONSUMABLE;
			inventoryData.Subtype = (int)InventorySubType.CONSUMABLE_INGAME_ITEM;
			inventoryData.Value = 5;
			inventoryDataListToAdd.Add(inventoryData);
		}

		indexNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Scroll_Heal");
		if (indexNamesBalancingData != null)
		{
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = indexNamesBalancingData.NameId;
			inventoryData.Name = indexNamesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.CONSUMABLE;
			inventoryData.Subtype = (int)InventorySubType.CONSUMABLE_GACHA;
			inventoryData.Value = 2;
			inventoryDataListToAdd.Add(inventoryData);
		}

		indexNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Scroll_Resurrect");
		if (indexNamesBalancingData != null)
		{
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = indexNamesBalancingData.NameId;
			inventoryData.Name = indexNamesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.CONSUMABLE;
			inventoryData.Subtype = (int)InventorySubType.CONSUMABLE_GACHA;
			inventoryData.Value = 3;
			inventoryDataListToAdd.Add(inventoryData);
		}

		indexNamesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Scroll_Dispel");
		if (indexNamesBalancingData != null)
		{
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = indexNamesBalancingData.NameId;
			inventoryData.Name = indexNamesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.CONSUMABLE;
			inventoryData.Subtype = (int)InventorySubType.CONSUMABLE_GACHA;
			inventoryData.Value = 3;
			inventoryDataListToAdd.Add(inventoryData);
		}
		
		webClient.AddLootToInventory((AddInventoryResponseDTO response) => 
		{
			if (response != null)
			{
				List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
				if (lootListFromServer != null)
				{
					DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
					m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
				}
			}
			else
			{
				DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
			}
		}, m_root.Character.GetFullCharacterData().CharacterId, inventoryDataListToAdd);
	}
	
	private void AddDiamonds()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		
		NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Diamond");
		InventoryData inventoryData = new InventoryData();
		// Grants 1000 diamonds as a single CURRENCY_DIAMOND entry.
		inventoryData.Id = namesBalancingData.NameId;
		inventoryData.Name = namesBalancingData.DatabaseId;
		inventoryData.Type = (int)InventoryType.CURRENCY;
		inventoryData.Subtype = (int)InventorySubType.CURRENCY_DIAMOND;
		inventoryData.Value = 1000;
		
		webClient.AddLootToInventory((AddInventoryResponseDTO response) =>
			{
				if (response != null)
				{
					List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
					if (lootListFromServer != null)
					{
						DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
						m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
						
						// The resource bar is refreshed only if one is registered and a loot list
						// could be read from the response.
						ResourcesUIElement resourcesUIElement = m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
						if (resourcesUIElement != null)
						{
							resourcesUIElement.RefreshResourceBar();
						}
					}
				}
				else
				{
					DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
				}
			}, m_root.Character.GetFullCharacterData().CharacterId, new List<InventoryData>() { inventoryData });
	}
	
	private void AddSpiritSouls()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		
		// Twelve spirit soul subtypes, each mapped to the names-data key used to look up its id.
		Dictionary<InventorySubType, string> namesBalancingToAdd = new Dictionary<InventorySubType, string>()
		{
			{ InventorySubType.SOUL_HEALTH, "SpiritSoulResilience" },
			{ InventorySubType.SOUL_ULTIMATE, "SpiritSoulUltimate" },
			{ InventorySubType.SOUL_MAGICRESIST, "SpiritSoulMagicResist" },
			{ InventorySubType.SOUL_SKILLDAMAGE, "SpiritSoulSkillDamage" },
			{ InventorySubType.SOUL_CRITCHANCE, "SpiritSoulCritChance" },
			{ InventorySubType.SOUL_COOLDOWN, "SpiritSoulReducedCooldown" },
			{ InventorySubType.SOUL_ARMOR, "SpiritSoulArmorRating" },
			{ InventorySubType.SOUL_BLOCKCHANCE, "SpiritSoulDRfromPlayers" },
			{ InventorySubType.SOUL_DODGECHANCE, "SpiritSoulEvade" },
			{ InventorySubType.SOUL_GOLDBONUS, "SpiritSoulLifePerKill" },
			{ InventorySubType.SOUL_CRITFACTOR, "SpiritSoulPenetration" },
			{ InventorySubType.SOUL_THORNS, "SpiritSoulThorns" }
		};
		
		List<InventoryData> inventoryDataListToAdd = new List<InventoryData>();
		
		foreach(KeyValuePair<InventorySubType, string> keyValuePair in namesBalancingToAdd)
		{
			NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(keyValuePair.Value);
			
			// If any one of the twelve entries is missing, the method returns and no request is
			// sent at all.
			if (namesBalancingData == null)
			{
				return;
			}
			
			InventoryData inventoryData = new InventoryData();
			inventoryData.Id = namesBalancingData.NameId;
			inventoryData.Name = namesBalancingData.DatabaseId;
			inventoryData.Type = (int)InventoryType.BLUEPRINT;
			inventoryData.Subtype = (int)keyValuePair.Key;
			// Each soul is granted 10 times, with Type BLUEPRINT and its soul subtype.
			inventoryData.Value = 10;
			
			inventoryDataListToAdd.Add(inventoryData);
		}

		webClient.AddLootToInventory((AddInventoryResponseDTO response) =>
			{
				if (response != null)
				{
					List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
					if (lootListFromServer != null)
					{
						DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
						m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
					}
				}
				else
				{
					DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
				}
			}, m_root.Character.GetFullCharacterData().CharacterId, inventoryDataListToAdd);
	}
	
	private void AddBlitzTickets()
	{
		SacWebClient webClient = DIContainer.SACWebClient;
		
		// Without names data for the ticket nothing is sent.
		NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("BlitzTicket");
		if (namesBalancingData == null)
		{
			return;
		}
		InventoryData inventoryData = new InventoryData()
		{
			Id = namesBalancingData.NameId,
			Name = namesBalancingData.DatabaseId,
			Type = (int)InventoryType.CURRENCY,
			Subtype = (int)InventorySubType.CURRENCY_BLITZTICKET,
			Value = 100
		};
		
		webClient.AddLootToInventory((AddInventoryResponseDTO response) => 
		{
			if (response != null)
			{
				List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
				if (lootListFromServer != null)
				{
					DebugLog.Log(this.GetType(), "Inventory with Loot Count:" + lootListFromServer.Count);
					m_root.Inventory.ReceiveInitialUpdate(lootListFromServer, false);
					
					ResourcesUIElement resourcesUIElement = m_root.Registry.GetMonoBehaviour<ResourcesUIElement>();
					if (resourcesUIElement != null)
					{
						resourcesUIElement.RefreshResourceBar();
					}
				}
			}
			else
			{
				DebugLog.Error(this.GetType(), "Inventory with Loot is null !");
			}
		}, m_root.Character.GetFullCharacterData().CharacterId, new List<InventoryData>() { inventoryData });
	}

	private void ToogleStagesSolved()
	{
		// Flips the PlayerPrefs cheat flag: a stored 1 becomes 0, and any other value, including a
		// missing key, becomes 1.
		PlayerPrefs.SetInt("SolveAllStagesCheatActive", PlayerPrefs.GetInt("SolveAllStagesCheatActive", 0) == 1 ? 0 : 1);
	}

	private void LevelUpOnce()
	{
		LevelUp(1);
	}
	
	private void LevelUpFiveTimes()
	{
		LevelUp(5);
	}
	
	/// <summary>
	/// Sums CharacterXP from the progress rows for each level to gain: at level 3 with levelToAdd 2
	/// it reads rows "4" and "5".
	/// </summary>
	private void LevelUp(int levelToAdd, Action OnLevelUpFinished = null)
	{
		int experienceToAdd = 0;
		int currentLevel = m_root.Character.GetCurrentLevel();
		int levelLimit = currentLevel + levelToAdd;
		for (int i = currentLevel; i < levelLimit; i++)
		{
			UserProgressBalancingData userProgressBalancingData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>((i+1).ToString());
			experienceToAdd = experienceToAdd + userProgressBalancingData.CharacterXP;
		}
		
		// A total of 0, such as when levelToAdd is 0 or less and the loop never runs, is replaced
		// by 60000 XP.
		if(experienceToAdd == 0)
		{
			experienceToAdd = 60000;
		}
			
		NamesBalancingData indexData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Experience");
		// The XP is granted as a CURRENCY_XP entry and the server derives the level change from
		// it.
		InventoryData inventoryDataToAdd = new InventoryData()
		{
			Id = indexData.NameId,
			Name = indexData != null ? indexData.DatabaseId : 0,
			Type = (int)InventoryType.CURRENCY,
			Subtype = (int)InventorySubType.CURRENCY_XP,
			Value = experienceToAdd
		};

		// OnLevelUpFinished is passed on and therefore runs only after the server answer has been
		// applied.
		AddLootToInventoryAndUpdateData(new List<InventoryData>() { inventoryDataToAdd }, OnLevelUpFinished);
	}

	/// <summary>
	/// Shared grant path for the level and skill chains. The web request takes the character name
	/// as identifier, and the callback is called only when the response, its character and its
	/// inventory blob are all non-null; otherwise nothing happens.
	/// </summary>
	private void AddLootToInventoryAndUpdateData(List<InventoryData> inventoryDataListToAdd, Action OnAddLootToInventoryFinished = null)
	{
		DIContainer.SACWebClient.AddLootToInventory((AddInventoryResponseDTO response) => 
			{
				if (response != null && response.Character != null && response.InventoryBlob != null)
				{
					// Character data is applied before the inventory, and stamina, skill points
					// and the resource bar are refreshed afterwards.
					m_root.Character.UpdateCharacterData(response.Character, false);
					m_root.Inventory.ReceiveInitialUpdate(DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob), false);
					m_root.Stamina.FetchUpdateFromCharacter();
					m_root.SkillPoints.FetchUpdateFromCharacter();
					m_root.Registry.GetMonoBehaviour<ResourcesUIElement>().RefreshResourceBar();
					if(OnAddLootToInventoryFinished != null)
					{
						OnAddLootToInventoryFinished();
					}
				}
			}, m_root.Character.GetCharacterName(), inventoryDataListToAdd);
	}
	
	private void ToggleTestFacebookId()
	{
		// Switches the stored test avatar id between "0" (also the default when the key is
		// missing) and a fixed alternative string.
		string testFacebookId = PlayerPrefs.GetString("TestFacebookIdAvatar", "0");
		PlayerPrefs.SetString("TestFacebookIdAvatar", (testFacebookId == "0") ? "000000000000000" : "0");
	}
	
	// ServerTest

	private void SendPing()
	{
		// Ping, login and purchase calls are chained: Login runs only from the ping success
		// callback, and InAppPurchase only from a login that returns an account.
		SacWebClient webClient = DIContainer.SACWebClient;
		
		DebugLog.Log(typeof(DebugUIManager), "Ping...");
		webClient.Ping((int pingResponseDto) =>
			{
				DebugLog.Log(typeof(DebugUIManager), "Ping success");
				Login(webClient);
			});
	}
	
	private void ToggleServerErrorTest()
	{
		Root.Instance.m_TestServerError = !Root.Instance.m_TestServerError;
	}
	
	private void SetServerResultTo(RESTResultEnum serverResult)
	{
		Root.Instance.m_ErrorToTest = serverResult;
	}
	
	private void Login(SacWebClient sacWebClient)
	{
		DebugLog.Log(typeof(DebugUIManager), "Login...");
		
		// Login is sent with empty credentials and zero timestamps; accountId is overwritten in
		// the callback but is not read afterwards.
		string accountId = string.Empty;
		string email = string.Empty;
		string password = string.Empty;
		long lastLogin = 0L;
		string deviceId = string.Empty;
		string iosPushToken = string.Empty;
		string androidPushToken = string.Empty;
		long currentDateAndTimeUtc = 0L;
		string iosLoginAppleNumeric = string.Empty;
		
		sacWebClient.Login((AccountResponseDto response) =>
			{
				if (response != null && response.Account != null)
				{
					accountId = response.Account.AccountId;
					DebugLog.Log(typeof(DebugUIManager), "Account Id:" + response.Account.AccountId);
					
					// Continues to the purchase test only when the response carries an account.
					InAppPurchase(sacWebClient);
				}
				else
				{
					DebugLog.Error(typeof(DebugUIManager), "Account is null !");
				}
				
			}, accountId, email, DIContainerConfiguration.BalancingDataVersion, password, lastLogin, androidPushToken, currentDateAndTimeUtc, iosLoginAppleNumeric, deviceId, iosPushToken, false);
	}

	private void InAppPurchase(SacWebClient sacWebClient)
	{
		DebugLog.Log(typeof(DebugUIManager), "Get InAppPurchase...");
		
		// The purchase test always uses the character name "Archer" and fixed test transaction
		// strings.
		string selectedCharacterName = "Archer";
		PurchaseAnalyticsData purchaseAnalyticsData = new PurchaseAnalyticsData()
		{
			ProductId = "Test-ProductId",
			TransactionId = "Test-TransactionId",
			TransactionReceipt = "Test-TransactionReceipt"
		};
		
		sacWebClient.InAppPurchase((InAppPurchaseResponseDto getIapResponseDto) => 
			{
				// Both outcomes are logged at error level, with the message telling whether the
				// response object was null.
				if(getIapResponseDto != null)
				{
					DebugLog.Error(typeof(DebugUIManager), "getIapResponseDto is not null !");
				}
				else
				{
					DebugLog.Error(typeof(DebugUIManager), "getIapResponseDto is null !");
				}
			}, selectedCharacterName, purchaseAnalyticsData);
	}
	
	/// <summary>
	/// Only characterId and the list are sent; the returned inventory size is logged and local
	/// inventory is left unchanged.
	/// </summary>
	private void AddLootToInventory(SacWebClient sacWebClient, string accountId, string characterId, List<InventoryData> lootListToAdd)
	{
		DebugLog.Log(typeof(DebugUIManager), "AddLootToInventory...");
		
		sacWebClient.AddLootToInventory((AddInventoryResponseDTO response) =>
			{
				if (response != null)
				{
					List<InventoryData> lootListFromServer = (response.InventoryBlob != null) ? DIContainer.InventoryBlobHelper.ToInventoryList(response.InventoryBlob) : null;
					if (lootListFromServer != null)
					{
						DebugLog.Log(typeof(DebugUIManager), "Inventory with Loot Count:" + lootListFromServer.Count);
					}
				}
				else
				{
					DebugLog.Error(typeof(DebugUIManager), "Inventory with Loot is null !");
				}
			}, characterId, lootListToAdd);
	}
	
	private void EquipCharacter(SacWebClient sacWebClient, string accountId, string characterId, Dictionary<InventorySubType, string> equippedItems, 
	                            Dictionary<SkillSlot, string> equippedSkills, Dictionary<SpiritSlot, string> equippedSpirits)
	{
		DebugLog.Log(typeof(DebugUIManager), "EquipCharacter...");
		
		sacWebClient.EquipCharacter((EquipCharacterResponseDTO response) =>
			{
				// Logs the result code by its enum name.
				DebugLog.Log(typeof(DebugUIManager), "EquipCharacter Result:" + System.Enum.GetName(typeof(RESTResultEnum), response.Result));
			}, characterId, equippedItems, equippedSkills, equippedSpirits);
	}

	private void GetAllPurchasableProducts()
	{
		// The product request starts only when the confirmation popup is accepted.
		DIContainer.PopupService.DisplayConfirmationPopup("InAppPuchase", "ReallyWannaBuy?", OnPurchasableAccepted);
	}

	private void OnPurchasableAccepted()
	{
		List<string> purchasableProductIds = new List<string>();
		IBalancingDataProvider<PurchasableUnitBalancingData> purchasableUnitProvider = DIContainer.BalancingProvider.GetBalancingDataProvider<PurchasableUnitBalancingData>();
		if (purchasableUnitProvider != null)
		{
			foreach (PurchasableUnitBalancingData purchasableUnitBalancingData in purchasableUnitProvider.GetBalancingDataList())
			{
				// The controller picks the product id for each purchasable unit; units with a null
				// or empty id are skipped.
				string purchasableProductId = ControllerContainer.InAppPurchaseController.GetCorrectProductId(purchasableUnitBalancingData);
				if (!String.IsNullOrEmpty(purchasableProductId))
				{
					purchasableProductIds.Add(purchasableProductId);
				}
			}
		}
		// Product data arrives asynchronously in RequestCallback.
		DIContainer.IapService.RequestProductData(purchasableProductIds.ToArray(), RequestCallback);
	}

	private void RequestCallback(List<PurchasableUnit> purchasableUnits)
	{
		// A null list ends silently, while an empty list logs that no units came back.
		if (purchasableUnits == null)
		{
			return;
		}
		if (purchasableUnits.Count > 0)
		{
			foreach (PurchasableUnit purchasableUnit in purchasableUnits)
			{
				DebugLog.Log(this.GetType(), "Got purchasable unit: " + purchasableUnit);
			}
		}
		else
		{
			DebugLog.Log(this.GetType(), "Didn't get any purchasable units!");
		}
	}

	private void SendFakeIapRequest()
	{
		// Sends fixed fake receipt, product, transaction, currency and amount values to the server
		// purchase call.
		PurchaseAnalyticsData purchaseAnalyticsData = new PurchaseAnalyticsData()
			{
				TransactionReceipt = "FakeReceipt",
				ProductId = "FakeProductId",
				TransactionId = "FakeTransactionId",
				RealCurrency = "FakeCurrencyCode",
				RealAmount = 666.0f
			};

		DIContainer.SACWebClient.InAppPurchase((response) =>
 			{
 				if (response == null)
				{
 					return;
 				}

 				// Logs the character, inventory blob, purchase events and VIP data of a non-null
 				// response.
 				DebugLog.Log(this.GetType(), String.Format("iap response -> character: {0}, inventoryBlob: {1}, purchase events: {2}, vip data: {3}", response.Character, response.InventoryBlob, response.PurchaseEvents, response.VipData));
 			}, m_root.Character.GetCharacterName(), purchaseAnalyticsData);
	}

	private void TestSpecialOfferIAPUnitRequest()
	{
		string[] specialOfferKeys = new string[] { "SpecialOffer_01", "SpecialOffer_02" };
		// Capacity for two ids per offer key, the regular and the discounted product; Contains
		// prevents duplicates when both resolve to the same id.
		List<string> productIds = new List<string>(specialOfferKeys.Length * 2);
		for (int i = 0; i < specialOfferKeys.Length; i++)
		{
			// Offers without balancing data are skipped.
			PurchasableUnitBalancingData purchasableUnitBalancingData = DIContainer.BalancingProvider.GetBalancingData<PurchasableUnitBalancingData>(specialOfferKeys[i]);
			if (purchasableUnitBalancingData == null)
			{
				continue;
			}

			string correctProductId = ControllerContainer.InAppPurchaseController.GetCorrectProductId(purchasableUnitBalancingData);
			string correctDiscountProductId = ControllerContainer.InAppPurchaseController.GetCorrectDiscountProductId(purchasableUnitBalancingData);
			if (!productIds.Contains(correctProductId))
			{
				productIds.Add(correctProductId);
			}
			if (!productIds.Contains(correctDiscountProductId))
			{
				productIds.Add(correctDiscountProductId);
			}
		}

		// Logs every returned purchasable unit.
		DIContainer.IapService.RequestProductData(productIds.ToArray(), (List<PurchasableUnit> purchasableUnits) =>
			{
				for (int i = 0; i < purchasableUnits.Count; i++)
				{
					DebugLog.Log("Got purchasable unit: " + purchasableUnits[i]);
				}
			});
	}

	private void ConsumeSmallDiamondBundle()
	{
		// Consumes a fixed Google Play product through the Prime31 GoogleIAB plugin so it can be
		// bought again while testing.
		var productId = "com.obriria.sacredlegends.gp.iap.diamond_offer_01";
		DebugLog.Log("Consuming: " + productId);
		Prime31.GoogleIAB.consumeProduct(productId);
	}

	private void ConsumeSmallDiscountDiamondBundle()
	{
		// Same as ConsumeSmallDiamondBundle, for the discounted variant of that product.
		var productId = "com.obriria.sacredlegends.gp.iap.diamond_offer_01_dc";
		DebugLog.Log("Consuming: " + productId);
		Prime31.GoogleIAB.consumeProduct(productId);
	}
	
	private void TestStageLootRool()
	{
	}
	
	private void TestGachaLootRoll()
	{
	}

	private void TestExpeditionLootRoll()
	{
	}
	
	private void TestLootRoll(Dictionary<string, int> chestToRollFrom, StageBalancingData stageBalancingData=null)
	{
	}

	#region DebugRatingPopup

	private void TestRatingPopup()
	{
		 // Shows the rating popup through the popup service.
		 DIContainer.PopupService.DisplayRatingPopup();
	}

	#endregion DebugRatingPopup

	#region Battle

	private void InstantRestartBattle()
	{
		// Normal speed is restored before the restart, so a slider change does not carry into the
		// new battle.
		Time.timeScale = 1f;
		
		// Health bars are cleaned up and the hero is moved back to the preparation screen before
		// the battle scene is reloaded.
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().CleanupHealthbars();
		
		Root.Instance.Registry.GetMonoBehaviour<CharacterSlotHandler>().ReparentCharacter(CharacterType.Hero, ScreenType.BattlePreparation, false);
		
		Root.Instance.Registry.GetMonoBehaviour<BattlePreparationUIScene>().LoadBattleScene();
	}

	private void FillUltiAmount()
	{
		// The ultimate charge is set only for an initialized hero; 1000 is written directly into
		// the stats.
		if (m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero.IsInitialized)
		{
			m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero.Stats.CurrentUltiloadAmount = 1000f;
		}
	}

	private void ToggleCooldown()
	{
		// Flips the cooldown cheat flag in PlayerPrefs, with the same 1-to-0, otherwise-to-1 rule
		// as ToogleStagesSolved.
		PlayerPrefs.SetInt("CooldownCheat", PlayerPrefs.GetInt("CooldownCheat", 0) == 1 ? 0 : 1);
	}
	
	private void ToggleGodmode()
	{
		// Flips the god mode flag the same way.
		PlayerPrefs.SetInt("Godmode", PlayerPrefs.GetInt("Godmode", 0) == 1 ? 0 : 1);
	}

	private void HealHeroes()
	{
		// Outside a battle no CoreGameplay is registered and the button does nothing.
		CoreGameplay coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		if (coreGameplay == null)
		{
			return;
		}

		// Each unit is restored to full health only if it is initialized, so empty friend slots
		// are skipped.
		if (coreGameplay.FriendA.IsInitialized)
		{
			coreGameplay.FriendA.Stats.CurrentHealth = coreGameplay.FriendA.Stats.MaxHealth;
		}
		if (coreGameplay.FriendB.IsInitialized)
		{
			coreGameplay.FriendB.Stats.CurrentHealth = coreGameplay.FriendB.Stats.MaxHealth;
		}
		if (coreGameplay.Hero.IsInitialized)
		{
			coreGameplay.Hero.Stats.CurrentHealth = coreGameplay.Hero.Stats.MaxHealth;
		}
	}

	private void KillFriendA()
	{
		KillUnit(m_root.Registry.GetMonoBehaviour<CoreGameplay>().FriendA);
	}

	private void KillFriendB()
	{
		KillUnit(m_root.Registry.GetMonoBehaviour<CoreGameplay>().FriendB);
	}

	private void KillOneEnemy()
	{
		// Picks whichever active AIEnemy FindObjectOfType returns first.
		AIEnemy aiEnemy = GameObject.FindObjectOfType<AIEnemy>();

		if (aiEnemy != null)
		{
			KillUnit(aiEnemy.GetComponent<GEUnit>());
		}
	}

	private void KillAllEnemies()
	{
		AIEnemy[] aiEnemies = GameObject.FindObjectsOfType<AIEnemy>();

		foreach (AIEnemy aiEnemy in aiEnemies)
		{
			if (aiEnemy != null)
			{
				// The GEUnit component on each enemy is killed; KillUnit ignores a missing
				// component.
				KillUnit(aiEnemy.GetComponent<GEUnit>());
			}
		}
	}

	private void AlmostKillEnemies()
	{
		AIEnemy[] aiEnemies = GameObject.FindObjectsOfType<AIEnemy>();
		
		foreach (AIEnemy aiEnemy in aiEnemies)
		{
			if (aiEnemy != null)
			{
				// Sets every enemy to 10% of its maximum health.
				LowerHealthToPercent(aiEnemy.GetComponent<GEUnit>(), 0.1f);
			}
		}
	}

	private void KillHero()
	{
		KillUnit(m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero);
	}

	private void AlmostKillHero()
	{
		// Leaves the hero at 10% of maximum health.
		LowerHealthToPercent(m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero, 0.1f);
	}

	private void InstantWin()
	{
		// Calls OnSpawningFinished on the battle UI first, then kills every enemy currently in the
		// scene.
		m_root.Registry.GetMonoBehaviour<BattleUIScene>().OnSpawningFinished();
		KillAllEnemies();
	}

	private void KillUnit(GEUnit unit)
	{
		if (unit != null)
		{
			// True damage of 100 times maximum health: a unit with 500 max health takes 50000.
			unit.ReceiveTrueDamage(unit.Stats.MaxHealth * 100f);
			// PlayHit is called with false after the damage.
			unit.PlayHit(false);
		}
	}

	private void LowerHealthToPercent(GEUnit unit, float percent)
	{
		// Sets health directly to the given fraction of the maximum, without going through damage:
		// 800 max health with 0.1 leaves 80.
		unit.Stats.CurrentHealth = unit.Stats.MaxHealth * percent;
		unit.PlayHit(false);
	}

	private void ToggleDebugConsole()
	{
		if (m_root.Registry.GetMonoBehaviour<DebugDamageConsole>() != null)
		{
			// Shows or hides the damage console's content object, which needs a registered
			// DebugDamageConsole.
			m_root.Registry.GetMonoBehaviour<DebugDamageConsole>().m_content.SetActive(!m_root.Registry.GetMonoBehaviour<DebugDamageConsole>().m_content.activeSelf);
		}
	}
	#endregion Battle

	private void LogAssetBundleCachingInformation()
	{
		// Cache figures are converted to whole megabytes by dividing twice by 1024, truncating any
		// remainder.
		Debug.Log(string.Format("Available Diskspace: {0} MB", Caching.maximumAvailableDiskSpace/1024/1024));
		Debug.Log(string.Format("Unused bytes in Cache: {0} MB", Caching.spaceFree/1024/1024));
		Debug.Log(string.Format("Used bytes in Cache: {0} MB", Caching.spaceOccupied/1024/1024));
	}
	
	private void CheckAssetBundlesForCaching()
	{
		foreach (AssetBundleMetaData metaData in SACServerConfiguration.AssetBundleMetaDataList)
		{
			// For each asset bundle, checks whether its versioned URL and version are already in
			// Unity's cache.
			Debug.Log(string.Format("AssetBundle {0} is cached: {1}", 
                              metaData.AssetProviderCategory, 
                              Caching.IsVersionCached(DIContainer.AssetLoader.GetVersionizedAssetUrl(metaData.DefaultFilename), 
                                                      DIContainer.AssetLoader.GetAssetVersion(metaData.DefaultFilename))));
		}
	}
	
	private void PrepareAssetBundleCacheCleanUp()
	{
		// Only sets the cleanup flag in storage; the log message says the cache is cleaned on the
		// next game start.
		DIContainer.StorageService.SetInt("AssetBundleCacheCleanUp", 1);
		Debug.Log("AssetBundle cache will be cleaned on next game start.");
	}

	#endregion Content

	#region Unity-Routines

	void Awake()
	{
		// Keeps the debug overlay alive across scene loads; Start repeats the call.
		DontDestroyOnLoad(gameObject);
	}

	// Use this for initialization
	void Start() 
	{
		DontDestroyOnLoad(gameObject);
		
		// Without a Root instance, Start returns before subscribing or building anything, so
		// m_debugActions and m_categories stay null.
		m_root = Root.Instance;
		if (m_root == null)
		{
			return;
		}
		
		// Removing the handler before adding it keeps OnSceneChange from being subscribed twice.
		m_root.SceneLoader.OnSceneChange -= OnSceneChange;
		m_root.SceneLoader.OnSceneChange += OnSceneChange;
		
		// Content must be built before the UI, because InitializeUI creates widgets from
		// m_debugActions.
		InitializeContent();
		InitializeUI();

		m_isDebugUIOpened = false;
		m_debugUIRoot.SetActive(false);
		m_openCloseLabel.text = ">";
	}

	void OnEnable()
	{
		// Hides the panel on every enable; m_isDebugUIOpened and the label are left as they were.
		m_debugUIRoot.SetActive(false);
	}

	#endregion Unity-Routines

	#region Button-Callbacks
	
	public void OpenCloseDebugUI()
	{
		// Flips the open state and applies it to both the panel and the label.
		m_isDebugUIOpened = !m_isDebugUIOpened;
		m_debugUIRoot.SetActive(m_isDebugUIOpened);

		m_openCloseLabel.text = m_isDebugUIOpened ? "<" : ">";
	}

	#endregion Button-Callbacks

	#region Member-Functions

	private void OnSceneChange(string sceneName)
	{
		HashSet<GameObject> categoriesForScene = new HashSet<GameObject>();
		
		HashSet<string> denominators;
		// A scene with no entry leaves the set empty, which hides every category below.
		if (m_categorySetups.TryGetValue(sceneName, out denominators) && denominators != null)
		{
			foreach (string denominator in denominators)
			{
				foreach (GameObject category in m_categories)
				{
					// Category objects are named like "3_Category_Battle", so the key "Battle"
					// matches through the end of the name; a key that ends another key, such as
					// "Servers" inside "Global Servers", would match both.
					if (category.name.EndsWith(denominator))
					{
						categoriesForScene.Add(category);
					}
				}
			}
		}
		
		foreach (GameObject category in m_categories)
		{
			// Skips entries whose objects have already been destroyed.
			if (category != null && category.gameObject != null)
			{
				// Every category not selected for the scene is deactivated.
				category.SetActive(categoriesForScene.Contains(category));
			}
		}
	}

	private void InitializeUI()
	{
		m_categories = new List<GameObject>();
		
		foreach (Transform childTF in m_contentFolder)
		{
			// Destroy takes effect at the end of the frame, so the old children still exist while
			// the new ones are added.
			GameObject.Destroy(childTF.gameObject);
		}
		
		foreach (string categoryKey in m_debugActions.Keys)
		{
			GameObject categoryGameObject = Instantiate(m_categoryPrefab, Vector3.zero, Quaternion.identity);
			categoryGameObject.transform.SetParent(m_contentFolder);
			categoryGameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			categoryGameObject.transform.localScale = Vector3.one;
			// The int additions happen before the string concatenation: the first category is
			// named "1_Category_General", the second "2_Category_Battle", and so on.
			categoryGameObject.name = 1 + m_categories.Count + "_Category_" + categoryKey;
			
			DebugUICategoryButton categoryButton = categoryGameObject.GetComponent<DebugUICategoryButton>();
			categoryButton.Initialize(categoryKey, m_maxActionsPerPage);
			
			// A pager is added only when the actions exceed one page; with page size 3, the 17
			// TestCharacter entries get one and a 3-entry category would not.
			if (this.m_debugActions[categoryKey].Count > m_maxActionsPerPage)
			{
				GameObject pagerGameObject = Instantiate(m_actionPagerPrefab, Vector3.zero, Quaternion.identity);
				DebugPager debugPager = new DebugPager("Pager");
				pagerGameObject.GetComponent<DebugUIActionPager>().Initialize(debugPager.ActionName, categoryButton);
				pagerGameObject.name = "01_" + debugPager.ActionName;
				// The pager sits in the category's sub panel but is not passed to
				// categoryButton.Add, unlike the action widgets.
				pagerGameObject.transform.SetParent(categoryGameObject.GetComponent<DebugUICategoryButton>().m_SubPanelTransform);
				pagerGameObject.transform.localScale = Vector3.one;
			}
			
			// Counter starting at 1, used to prefix the widget names.
			int i = 1;
			foreach (DebugAction debugAction in this.m_debugActions[categoryKey])
			{
				categoryButton.Add(CreateActionButton(debugAction, i, categoryButton.m_SubPanelTransform));
				i++;
			}
			
			m_categories.Add(categoryGameObject);
		}
	}

	private GameObject CreateActionButton(DebugAction buttonData, int counter, Transform parentTo)
	{
		GameObject actionButton = null;
		// The prefab is chosen from the runtime type of the descriptor; DebugSimpleButton passes
		// its m_CallAction field, which may be null for separators.
		if (buttonData is DebugSimpleButton)
		{
			actionButton = Instantiate(m_actionButtonPrefab, Vector3.zero, Quaternion.identity);
			DebugSimpleButton debugSimpleButton = buttonData as DebugSimpleButton;
			actionButton.GetComponent<DebugUIActionButtonSimple>().Initialize(buttonData.ActionName, debugSimpleButton.m_CallAction);
		}
		else if (buttonData is DebugSlider)
		{
			actionButton = Instantiate(m_actionSlider, Vector3.zero, Quaternion.identity);
			DebugSlider debugSlider = buttonData as DebugSlider;
			actionButton.GetComponent<DebugUIActionSlider>().Initialize(debugSlider.ActionName, debugSlider.CallAction, debugSlider.UpdateFunction, debugSlider.MinSliderValue, debugSlider.MaxSliderValue);
		}
		else if (buttonData is DebugNumberInput)
		{
			actionButton = Instantiate(m_actionNumberInputPrefab, Vector3.zero, Quaternion.identity);
			DebugNumberInput debugNumberInput = buttonData as DebugNumberInput;
			actionButton.GetComponent<DebugUINumberInput>().Initialize(debugNumberInput.ActionName, debugNumberInput.CallAction);
		}
		// Counters below 10 are zero-padded: 7 gives "07_Toggle Godmode" and 12 gives "12_Add
		// Consumables".
		actionButton.name = (counter < 10 ? "0" : string.Empty) + counter + "_" + buttonData.ActionName;
		actionButton.transform.SetParent(parentTo);
		actionButton.transform.localScale = Vector3.one;

		return actionButton;
	}
	#endregion Member-Functions
}
