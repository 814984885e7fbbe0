/*
 * Turns game actions into request DTOs, sends them through the injected web service client, and
 * routes each typed response to the caller's callback. The constructor ties request DTO types to
 * an endpoint, an HTTP method and a private handler, and stores a per-type listener whose
 * EnqueueRequest pairs each sent request with its callback. Public request methods stamp a DTO
 * with CreateDto, then either send it through Enqueue or, while m_isBusy is set, park a closure in
 * m_requestQueue. Every response handler first runs ServerErrorHandling; on success most handlers
 * log, call back and call CheckRequestQueue to release the next parked request. AccountData,
 * stored by a successful Login, supplies the account id and token that most calls need, and it
 * decides whether the pre-send hook signs a request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Chimera.Library.Components.DotNet.Interfaces;
using Chimera.Library.Components.DotNet.Services;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Character;
using SAC.Shared.DTO.Expedition;
using SAC.Shared.DTO.Friend;
using SAC.Shared.DTO.Leaderboard;
using SAC.Shared.DTO.Player;
using SAC.Shared.DTO.Shop;
using SAC.Shared.DTO.Story;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Security;
using UnityEngine;
using ILogger = Chimera.Library.Components.Interfaces.ILogger;

namespace Assets.Scripts.Infrastructure
{
	public partial class SacWebClient
	{
	    /// <summary>
	    /// Transport that actually carries the requests. The constructor registers each endpoint
	    /// and response listener on it and installs the signing hook. Enqueue hands it every
	    /// outgoing DTO together with the headers, priority and persist flag.
	    /// </summary>
	    private readonly IChWebServiceClient m_webServiceClient;
        /// <summary>
        /// Shared with every GenericResponseListener created at registration and with the
        /// SignatureService built while signing, so all request traffic logs through the same
        /// logger.
        /// </summary>
        private readonly ILogger m_logger;
	    /// <summary>
	    /// Read only by CreateDto to stamp request timestamps. After a successful response, the
	    /// client/server time difference is updated through DIContainer.TimingService, not through
	    /// this field.
	    /// </summary>
	    private readonly TimeSynchronizationServiceImpl m_timingService;
        /// <summary>
        /// Consulted only when a response times out. ServerErrorHandling asks it about connectivity
        /// before reporting the failure.
        /// </summary>
        private readonly IInternetConnectionChecker m_connectionChecker;

       /// <summary>
       /// Null until the first successful Login response that is not an AppMaximize refresh. Almost
       /// every request method refuses to run while it is null. CreateDto takes the user token from
       /// it, and AddSignatureIfNecessary signs nothing without it.
       /// </summary>
       public AccountData AccountData { get; private set; }
       /// <summary>
       /// Set once in the constructor and stamped onto every request DTO by CreateDto.
       /// </summary>
       public string ClientVersion { get; private set; }
       /// <summary>
       /// Sent only inside the account requests built by Login and AppMaximize.
       /// GetVersionizedAssetList takes its own store version argument instead.
       /// </summary>
       public string StoreVersion { get; private set; }

        /// <summary>
        /// Maps a request DTO type to the EnqueueRequest method of the listener registered for that
        /// type. The constructor fills it once. Enqueue looks a type up here to park the caller's
        /// callback before the request goes out. A type missing from the map is still sent, but no
        /// listener from this class is set up for it.
        /// </summary>
        private readonly Dictionary<Type, Action<object, Action<object>>> m_enqueueRequestDtOsAndCallbacks = new Dictionary<Type, Action<object, Action<object>>>();
        /// <summary>
        /// Deferred sends, first in first out. Request methods push a closure here while m_isBusy
        /// is set. CheckRequestQueue pops and runs one closure per finished response, so queued
        /// requests leave strictly one after another, in the order they were queued.
        /// </summary>
        private readonly Queue<Action> m_requestQueue = new Queue<Action>();
	    /// <summary>
	    /// Enforces one request in flight: Enqueue sets it, and CheckRequestQueue and
	    /// ResetRequestQueue clear it. Example: GetFriends is sent and sets it. SetPlayerName,
	    /// called before that answer, is queued. OnGetFriendsResponse then calls CheckRequestQueue,
	    /// which clears the flag and immediately runs the SetPlayerName closure, and that closure
	    /// sets the flag again.
	    /// </summary>
	    private bool m_isBusy;

        /// <summary>
        /// Wires everything before first use: it stores the collaborators, installs the signing
        /// hook and registers the request types. Registration must be complete before any request
        /// method runs, because Enqueue depends on the map it fills. Registering the same request
        /// type twice would throw from Dictionary.Add inside RegisterTypesCallbacksEndpointsFor.
        /// </summary>
        public SacWebClient(IChWebServiceClient webServiceClient, ILogger logger, TimeSynchronizationServiceImpl timingService, string clientVersion, string storeVersion, IInternetConnectionChecker connectionChecker)
	    {
            m_webServiceClient = webServiceClient;

            m_logger = logger;
			m_timingService = timingService;
		    m_connectionChecker = connectionChecker;

		    ClientVersion = clientVersion;

			StoreVersion = storeVersion;

	        // The hook receives the outgoing web request. Installing it here means signing uses
	        // AccountData as it stands whenever the transport runs the hook, not as it stood when
	        // the DTO was built.
	        m_webServiceClient.SetPreSendHook(AddSignatureIfNecessary);
            // Each registration ties a request DTO type to an endpoint path, an HTTP method and
            // the private handler that receives the typed response. The handler must match
            // GenericResponseListener's delegate for that request/response pair.
            RegisterTypesCallbacksEndpointsFor<PingRequestDTO, PingResponseDTO>("ping", HttpMethods.GET, OnPingResponse);
            // The maintenance check is the only endpoint in this list registered with POST; every
            // other endpoint here uses GET.
            RegisterTypesCallbacksEndpointsFor<MaintenanceCheckRequestDTO, MaintenanceCheckResponseDTO>("maintenance", HttpMethods.POST, OnGetScheduledMaintenanceResponse);
			// Login and AppMaximize both send AccountRequestDto, so they share this endpoint and
			// one handler. OnAccountResponse tells them apart by the request's AppMaximize flag.
			RegisterTypesCallbacksEndpointsFor<AccountRequestDto, AccountResponseDto>("account", HttpMethods.GET, OnAccountResponse);
			RegisterTypesCallbacksEndpointsFor<LinkAccountRequestDto, LinkAccountResponseDto>("account/link", HttpMethods.GET, OnLinkAccountResponse);
			RegisterTypesCallbacksEndpointsFor<EquipCharacterRequestDTO, EquipCharacterResponseDTO>("character/equip", HttpMethods.GET, OnEquipCharacterResponse);
			RegisterTypesCallbacksEndpointsFor<SkillUpgradeRequestDTO, SkillUpgradeResponseDTO>("character/skillupgrades", HttpMethods.GET, OnSkillUpgradesResponse);
			RegisterTypesCallbacksEndpointsFor<CharactersRequestDto, CharactersResponseDto>("characters", HttpMethods.GET, OnGetCharactersResponse);
			RegisterTypesCallbacksEndpointsFor<SetStoryProgressRequestDto, SetStoryProgressResponseDto>("character/setstoryprogress", HttpMethods.GET, OnSetStoryProgressResponse);
			RegisterTypesCallbacksEndpointsFor<UpsightMilestoneRequestDto, UpsightMilestoneResponseDto>("character/upsightmilestone", HttpMethods.GET, OnUpsightMilestoneResponse);
			RegisterTypesCallbacksEndpointsFor<AddInventoryRequestDTO, AddInventoryResponseDTO>("inventory/add", HttpMethods.GET, OnAddLootToInventoryResponse);
			RegisterTypesCallbacksEndpointsFor<SellInventoryItemRequestDTO, SellInventoryItemResponseDTO>("shop/sellinventoryitems", HttpMethods.GET, OnSellInventoryItemsResponse);
			RegisterTypesCallbacksEndpointsFor<BuyShopOfferRequestDTO, BuyShopOfferResponseDTO>("shop/buyshopoffer", HttpMethods.GET, OnBuyShopOfferResponse);
			RegisterTypesCallbacksEndpointsFor<GetShopOfferLootRequestDto, GetShopOfferLootResponseDto>("shop/getshopofferloot", HttpMethods.GET, OnGetShopOfferLootResponse);
			RegisterTypesCallbacksEndpointsFor<ClaimPurchaseEventRequestDto, ClaimPurchaseEventResponseDto>("shop/claimpurchaseevent", HttpMethods.GET, OnClaimPurchaseEventResponse);
			RegisterTypesCallbacksEndpointsFor<InAppPurchaseRequestDto, InAppPurchaseResponseDto>("shop/iap", HttpMethods.GET, OnInAppPurchaseResponse);
			RegisterTypesCallbacksEndpointsFor<ActivateSpecialOfferRequestDto, ActivateSpecialOfferResponseDto>("shop/activatespecialoffer", HttpMethods.GET, OnActivateSpecialOfferResponse);
			RegisterTypesCallbacksEndpointsFor<BattleStartRequestDTO, BattleStartResponseDTO>("battle/start", HttpMethods.GET, OnBattleStartResponse);
			RegisterTypesCallbacksEndpointsFor<BattleEndRequestDTO, BattleEndResponseDTO>("battle/end", HttpMethods.GET, OnBattleEndResponse);
			// The asset list is registered like the account-bound calls, but
			// GetVersionizedAssetList does not require a login before sending it.
			RegisterTypesCallbacksEndpointsFor<AssetInfoRequestDTO, AssetInfoResponseDTO>("assets/list", HttpMethods.GET, OnAssetInfoResponse);
			RegisterTypesCallbacksEndpointsFor<GachaRequestDto, GachaResponseDto>("gacha/use", HttpMethods.GET, OnGachaResponse);
			RegisterTypesCallbacksEndpointsFor<GetAllMissionsRequestDto, GetAllMissionsResponseDto>("mission/getall", HttpMethods.GET, OnGetAllMissionsResponse);
			RegisterTypesCallbacksEndpointsFor<MissionFinishedRequestDto, MissionFinishedResponseDto>("mission/finished", HttpMethods.GET, OnMissionFinishedResponse);
			RegisterTypesCallbacksEndpointsFor<FetchMessagesRequestDTO, FetchMessagesResponseDTO>("message/getall", HttpMethods.GET, OnFetchMessagesResponse);
			RegisterTypesCallbacksEndpointsFor<OpenMessagesRequestDTO, OpenMessagesResponseDTO>("message/open", HttpMethods.GET, OnOpenMessagesResponse);
			RegisterTypesCallbacksEndpointsFor<FusionEnhanceRequestDto, FusionEnhanceResponseDto>("fusion/enhance", HttpMethods.GET, OnFusionEnhanceResponse);
			RegisterTypesCallbacksEndpointsFor<FusionEvolveRequestDto, FusionEvolveResponseDto>("fusion/evolve", HttpMethods.GET, OnFusionEvolveResponse);
			RegisterTypesCallbacksEndpointsFor<FusionForgeRequestDto, FusionForgeResponseDto>("fusion/forge", HttpMethods.GET, OnFusionForgeResponse);
			RegisterTypesCallbacksEndpointsFor<PvpRequestDto, PvpResponseDto>("pvp/enemies", HttpMethods.GET, OnGetPvpMatchesResponse);
			RegisterTypesCallbacksEndpointsFor<PvpStartRequestDto, PvpStartResponseDto>("pvp/start", HttpMethods.GET, OnPvpStartResponse);
			RegisterTypesCallbacksEndpointsFor<PvpEndRequestDto, PvpEndResponseDto>("pvp/end", HttpMethods.GET, OnPvpEndResponse);
			RegisterTypesCallbacksEndpointsFor<ClaimPvpRewardsRequestDto, ClaimPvpRewardsResponseDto>("pvp/claim", HttpMethods.GET, OnClaimPvpRewardsResponse);
			RegisterTypesCallbacksEndpointsFor<PvpResultsRequestDto, PvpResultsResponseDto>("pvp/results", HttpMethods.GET, OnPvpResultsResponse);
			RegisterTypesCallbacksEndpointsFor<GetPvpRanksRequestDto, GetPvpRanksResponseDto>("pvp/ranks", HttpMethods.GET, OnGetPvpRanksResponse);
			RegisterTypesCallbacksEndpointsFor<DailyLoginRewardsRequestDto, DailyLoginRewardsResponseDto>("dailyloginrewards", HttpMethods.GET, OnGetDailyLoginRewardsResponse);
			RegisterTypesCallbacksEndpointsFor<ClaimDailyLoginRewardRequestDto, ClaimDailyLoginRewardResponseDto>("dailyloginrewards/claim", HttpMethods.GET, OnClaimDailyLoginRewardResponse);
			RegisterTypesCallbacksEndpointsFor<PlayerNameRequestDto, PlayerNameResponseDto>("player/name", HttpMethods.GET, OnSetPlayerNameResponse);
            RegisterTypesCallbacksEndpointsFor<TutorialTaskFinishedRequestDto, TutorialTaskFinishedResponseDto>("player/tutorial", HttpMethods.GET, OnTutorialTaskFinishedResponse);
			RegisterTypesCallbacksEndpointsFor<GetPlayerVipRequestDto, GetPlayerVipResponseDto>("player/vip", HttpMethods.GET, OnGetPlayerVipResponse);
            RegisterTypesCallbacksEndpointsFor<ExpeditionStartRequestDto, ExpeditionStartResponseDto>("expedition/start", HttpMethods.GET, OnExpeditionStartResponse);
            RegisterTypesCallbacksEndpointsFor<ClaimExpeditionRequestDto, ClaimExpeditionResponseDto>("expedition/claim", HttpMethods.GET, OnClaimExpeditionResponse);
            RegisterTypesCallbacksEndpointsFor<ExpeditionUpdateRequestDto, ExpeditionUpdateResponseDto>("expedition/update", HttpMethods.GET, OnExpeditionUpdateResponse);
            RegisterTypesCallbacksEndpointsFor<LeaderboardTopRanksRequestDto, LeaderboardTopRanksResponseDto>("leaderboard/topranks", HttpMethods.GET, OnLeaderboardTopRanksResponse);
			// Friend endpoints. FindByReferralCode is the only one among them whose request DTO
			// carries no AccountId.
			RegisterTypesCallbacksEndpointsFor<InviteFriendRequestDto, InviteFriendResponseDto>("friend/add", HttpMethods.GET, OnInviteFriendResponse);
			RegisterTypesCallbacksEndpointsFor<AcceptFriendRequestDto, AcceptFriendResponseDto>("friend/accept", HttpMethods.GET, OnAcceptFriendResponse);
			RegisterTypesCallbacksEndpointsFor<DeclineFriendRequestDto, DeclineFriendResponseDto>("friend/decline", HttpMethods.GET, OnDeclineFriendResponse);
			RegisterTypesCallbacksEndpointsFor<SendResourcesRequestDto, SendResourcesResponseDto>("friend/sendresources", HttpMethods.GET, OnSendResourcesResponse);
			RegisterTypesCallbacksEndpointsFor<AskStaminaRequestDto, AskStaminaResponseDto>("friend/askstamina", HttpMethods.GET, OnAskStaminaResponse);
			RegisterTypesCallbacksEndpointsFor<GiveStaminaRequestDto, GiveStaminaResponseDto>("friend/givestamina", HttpMethods.GET, OnGiveStaminaResponse);
			RegisterTypesCallbacksEndpointsFor<GetFriendsRequestDto, GetFriendsResponseDto>("friend/getfriends", HttpMethods.GET, OnGetFriendsResponse);
			RegisterTypesCallbacksEndpointsFor<FindFacebookFriendsRequestDto, FindFacebookFriendsResponseDto>("friend/findfbfriends", HttpMethods.GET, OnFindFacebookFriendsResponse);
			RegisterTypesCallbacksEndpointsFor<GetSuggestedFriendsRequestDto, GetSuggestedFriendsResponseDto>("friend/getsuggestedfriends", HttpMethods.GET, OnSuggestedFriendsResponse);
			RegisterTypesCallbacksEndpointsFor<FindByReferralCodeRequestDto, FindByReferralCodeResponseDto>("friend/findbyreferralcode", HttpMethods.GET, OnFindByReferralCodeResponse);
			// A new endpoint needs three things: a registration line here, a public method that
			// builds and enqueues its DTO, and a private handler with the delegate's signature.
			RegisterTypesCallbacksEndpointsFor<InviteRewardRequestDto, InviteRewardResponseDto>("friend/invitereward", HttpMethods.GET, OnInviteRewardResponse);
        }

        /// <summary>
        /// Goes straight to Enqueue, skipping both the login check and the m_isBusy check, so it
        /// can be sent while another request still awaits its answer. Like any send, it sets
        /// m_isBusy.
        /// </summary>
        public void Ping(Action<int> callback)
        {
            Enqueue(CreateDto(new PingRequestDTO()), callback);
        }

	    /// <summary>
	    /// The Action&lt;int&gt; given to Ping arrives here wrapped as Action&lt;object&gt;. The
	    /// wrapper built in Enqueue casts back to int, so the value passed to callback must be a
	    /// boxed int.
	    /// </summary>
	    private void OnPingResponse(PingRequestDTO request, PingResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
            // If ServerErrorHandling rejects the response, the failure has already gone to the
            // server error handler and nothing below runs, including CheckRequestQueue.
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            if (timeout)
            {
                m_logger.Error("Ping response has a timeout!");
                return;
            }
            // A response that passed ServerErrorHandling but carries a status other than 200 is
            // only logged. The callback is not invoked and CheckRequestQueue is not called, so
            // m_isBusy stays set until something else clears it.
            if (responseHttpStatus != 200)
            {
                m_logger.Error("Ping response is " + responseHttpStatus);
                return;
            }

            m_logger.Debug("Ping response is OK.");

		    // Reaching this line means the status is exactly 200, so 200 is the only value a Ping
		    // caller ever receives.
		    callback(responseHttpStatus);
            
	        // Clears m_isBusy even if a request that was sent while this ping was outstanding is
	        // still waiting for its answer.
	        CheckRequestQueue();
	    }

        /// <summary>
        /// Like Ping, goes directly to Enqueue with no login or busy check, so it can run before
        /// Login. In that case CreateDto stamps an empty user token.
        /// </summary>
        public void GetScheduledMaintenance(Action<MaintenanceCheckResponseDTO> callback)
        {
            m_logger.Debug("Get scheduled maintenance request.");

            Enqueue(CreateDto(new MaintenanceCheckRequestDTO()), callback);
        }

        /// <summary>
        /// Hands the whole DTO to the caller, who reads Result, MaintenanceStartTime and
        /// MaintenanceStatus from it.
        /// </summary>
        private void OnGetScheduledMaintenanceResponse(MaintenanceCheckRequestDTO request, MaintenanceCheckResponseDTO response, bool timeout, int httpResponseCode, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, httpResponseCode, callback)) return;
            
            m_logger.DebugFormat("GetScheduledMaintenance response is OK. Result: {0}, MaintenanceStartTime: {1}, MaintenanceStatus: {2}", 
                Enum.GetName(typeof(RESTResultEnum), response.Result),
                response.MaintenanceStartTime, response.MaintenanceStatus);

            callback(response);

            CheckRequestQueue();
        }

		/// <summary>
		/// Has no AccountData check, because its successful response is what sets AccountData. With
		/// appMaximize true, the request takes AppMaximize's path: OnAccountResponse neither stores
		/// the account nor calls back.
		/// </summary>
		public void Login(Action<AccountResponseDto> callback, string accountId, string culture, int balancingDataVersion,
			string email, long facebookId, string publisherId, long twitterId, string vendorId, string gamecenterId,
			string googlePlayId, bool appMaximize = false)
		{
			// Built before the busy check. A queued login therefore carries the timestamp, the
			// analytics snapshot and the user token (empty on a first login) from this moment, not
			// from when it is finally sent.
			var accountRequestDto = CreateDto(new AccountRequestDto
			{
				AccountId = accountId,
				Culture = culture,
				Email = email,
				FacebookId = facebookId,
				GamecenterId = gamecenterId,
                GooglePlayId = googlePlayId,
				PublisherId = publisherId,
				TwitterId = twitterId,
				VendorId = vendorId,
				BalancingDataVersion = balancingDataVersion,
                PlayerAnalytics = DIContainerConfiguration.GetPlayerAnalyticsData(),
				StoreVersion = StoreVersion,
                AppMaximize = appMaximize
			});
			m_logger.DebugFormat(
				"Login request. AccountId: '{0}', Culture: '{1}', Email: '{2}', FacebookId: '{3}', GamecenterId: '{4}', GooglePlayId: '{5}', PublisherId: '{6}', TwitterId: '{7}', VendorId: '{8}', BalancingDataVersion: '{9}'",
				accountRequestDto.AccountId,
				accountRequestDto.Culture,
				accountRequestDto.Email,
				accountRequestDto.FacebookId,
				accountRequestDto.GamecenterId,
                accountRequestDto.GooglePlayId,
				accountRequestDto.PublisherId,
				accountRequestDto.TwitterId,
				accountRequestDto.VendorId,
				accountRequestDto.BalancingDataVersion);
			
		    // While another request is outstanding, the prebuilt DTO is captured in a closure and
		    // queued. CheckRequestQueue later passes it unchanged to Enqueue.
		    if (m_isBusy)
		    {
                m_requestQueue.Enqueue(() => Enqueue(accountRequestDto, callback));
		        return;
		    }

            Enqueue(accountRequestDto, callback);
		}
		
	    /// <summary>
	    /// Handles both full logins and AppMaximize refreshes. Only a full login updates
	    /// AccountData and reaches the caller; both kinds drain the request queue.
	    /// </summary>
	    private void OnAccountResponse(AccountRequestDto request, AccountResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
            // On timeout, a null response or a non-success Result, the error is already reported
            // and this handler returns at once. It neither calls back nor drains the queue, so
            // m_isBusy stays set until CheckRequestQueue or ResetRequestQueue is called.
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            // The flag is read from the original request, not the response, so a Login call made
            // with appMaximize true also takes the silent path.
            if (!request.AppMaximize)
            {
                // From here on, request methods pass their login check and CreateDto stamps this
                // account's token. The log below dereferences AccountData, so a success response
                // is expected to carry a non-null Account. Otherwise a NullReferenceException ends
                // the handler before callback and CheckRequestQueue.
                AccountData = response.Account;

	            // The token is written as *** in this log line while its expiry time is shown in
	            // full.
	            m_logger.DebugFormat(
		            "Login response is OK. Result: '{0}', AccountId: '{1}', BanReason: '{2}', BannedUntil: '{3}', CreationDate: '{4}', Culture: '{5}', Email: '{6}', FacebookId: '{7}', PublisherId: '{8}', TwitterId: '{9}', VendorId: '{10}', IsGuestAccount: '{11}', Usertoken: '{12}', TokenExpiresAt: '{13}', IsNewAccount: '{14}'",
		            Enum.GetName(typeof (RESTResultEnum), response.Result),
		            AccountData.AccountId,
		            AccountData.BanReason,
		            AccountData.BannedUntil,
		            AccountData.CreationDate,
		            AccountData.Culture,
		            AccountData.EMail,
		            AccountData.FacebookId,
		            AccountData.PublisherId,
		            AccountData.TwitterId,
		            AccountData.VendorId,
		            AccountData.IsGuestAccount,
		            "***",
		            AccountData.TokenExpiresAt,
                    response.IsNewAccount);

                // Reached only for full logins, so an AppMaximize caller is never called back on
                // success.
                callback(response);
            }

	        // Runs on both branches, so a silent AppMaximize refresh still releases the next
	        // queued request.
	        CheckRequestQueue();
	    }

        /// <summary>
        /// Requires a login because the account to link to is AccountData.AccountId. googlePlayId
        /// defaults to null when omitted.
        /// </summary>
        public void LinkAccount(Action<AccountData> callback, long facebookId, string gamecenterId, string publisherId, long twitterId, string googlePlayId = null)
        {
            // Without a login, the call is logged and abandoned: nothing is queued or sent and the
            // callback never runs. Callers must not wait on it. Every later request method with
            // this check behaves the same way.
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }
            var linkAccountRequestDto = CreateDto(new LinkAccountRequestDto
            {
                AccountId = AccountData.AccountId,
                FacebookId = facebookId,
                GamecenterId = gamecenterId,
                PublisherId = publisherId,
                TwitterId = twitterId,
                GooglePlayId = googlePlayId
            });
            m_logger.DebugFormat(
                "LinkAccount request. AccountId: '{0}', FacebookId: '{1}', GameCenterId: '{2}', PublisherId: '{3}', TwitterId: '{4}', GooglePlayId: '{5}'",
                linkAccountRequestDto.AccountId,
                linkAccountRequestDto.FacebookId,
                linkAccountRequestDto.GamecenterId,
                linkAccountRequestDto.PublisherId,
                linkAccountRequestDto.TwitterId,
                linkAccountRequestDto.GooglePlayId
                );
			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(linkAccountRequestDto, callback));
				return;
			}

            Enqueue(linkAccountRequestDto, callback);
        }

        private void OnLinkAccountResponse(LinkAccountRequestDto request, LinkAccountResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("LinkAccount response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            // The caller receives the cached AccountData, not content from LinkAccountResponseDto.
            // This handler copies nothing from the response into AccountData.
            callback(AccountData);

            CheckRequestQueue();
        }

	    /// <summary>
	    /// Sends an AccountRequestDto with AppMaximize set and only the account id, culture and
	    /// vendor id filled in. It does not check AccountData; the caller supplies the account id
	    /// directly.
	    /// </summary>
	    public void AppMaximize(Action<AccountResponseDto> callback, string accountId, string culture, string vendorId)
	    {
	        var accountRequestDto = CreateDto(new AccountRequestDto
	        {
	            AccountId = accountId,
	            Culture = culture,
                VendorId = vendorId,
                PlayerAnalytics = DIContainerConfiguration.GetPlayerAnalyticsData(),
                StoreVersion = StoreVersion,
                AppMaximize = true
	        });

	        m_logger.DebugFormat("AppMaximize fake login request. AccountId: '{0}', Culture: '{1}', VendorId: '{2}'",
	            accountRequestDto.AccountId,
	            accountRequestDto.Culture,
	            accountRequestDto.VendorId);

            // Unlike the other request methods, a busy client drops this call instead of queueing
            // it, and the caller's callback never runs.
            if (m_isBusy)
            {
                m_logger.Debug("Aborted AppMaximize request, because SACWebClient is busy waiting for another request.");
                return;
            }

	        // Even when sent, the callback is not invoked on success, because OnAccountResponse
	        // skips it for AppMaximize requests. It is handed to HandleServerError only if the
	        // response fails.
	        Enqueue(accountRequestDto, callback);
	    }

	    /// <summary>
	    /// Any of the three equipment dictionaries may be null. The log below reports a null one as
	    /// the word null instead of throwing.
	    /// </summary>
	    public void EquipCharacter(Action<EquipCharacterResponseDTO> callback, string characterId,
			Dictionary<InventorySubType, string> equippedItems, Dictionary<SkillSlot, string> equippedSkills,
			Dictionary<SpiritSlot, string> equippedSpirits)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var equipCharacterRequestDto = CreateDto(new EquipCharacterRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				EquippedItems = equippedItems,
				EquippedSkills = equippedSkills,
				EquippedSpirits = equippedSpirits
			});
			// Counts are formatted with the invariant culture, so the log text does not change
			// with the device locale.
			m_logger.DebugFormat(
				"EquipCharacter request. AccountId: '{0}', CharacterId: '{1}', EquippedItems.Count: '{2}', EquippedSkills.Count: '{3}', EquippedSpirits.Count: '{4}'",
				equipCharacterRequestDto.AccountId,
				equipCharacterRequestDto.CharacterId,
				equipCharacterRequestDto.EquippedItems != null
					? equipCharacterRequestDto.EquippedItems.Count.ToString(CultureInfo.InvariantCulture)
					: "null",
				equipCharacterRequestDto.EquippedSkills != null
					? equipCharacterRequestDto.EquippedSkills.Count.ToString(CultureInfo.InvariantCulture)
					: "null",
				equipCharacterRequestDto.EquippedSpirits != null
					? equipCharacterRequestDto.EquippedSpirits.Count.ToString(CultureInfo.InvariantCulture)
					: "null");

			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(equipCharacterRequestDto, callback));
				return;
			}

            Enqueue(equipCharacterRequestDto, callback);
		}

        private void OnEquipCharacterResponse(EquipCharacterRequestDTO request, EquipCharacterResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
            m_logger.DebugFormat("EquipCharacter response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            // Callbacks run before CheckRequestQueue, while m_isBusy is still set. A request
            // issued from inside the callback is therefore queued behind any already waiting,
            // rather than sent at once.
            callback(response);

            // Reached only if the callback returns normally. An exception thrown by the callback
            // skips this call and leaves m_isBusy set.
            CheckRequestQueue();
        }

		/// <summary>
		/// skillsToUpgrade may be null; the log prints null for it. The dictionary goes into the
		/// DTO as given.
		/// </summary>
		public void SkillUpgrades(Action<SkillUpgradeResponseDTO> callback, string characterId, Dictionary<string, int> skillsToUpgrade)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var skillUpgradeRequestDto = CreateDto(new SkillUpgradeRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				SkillsToUpgrade = skillsToUpgrade
			});
			m_logger.DebugFormat("UpgradeSkills request. AccountId: '{0}', CharacterId: '{1}', SkillsToUpgrade.Count: '{2}'",
				skillUpgradeRequestDto.AccountId,
				skillUpgradeRequestDto.CharacterId,
				skillUpgradeRequestDto.SkillsToUpgrade != null
				? skillUpgradeRequestDto.SkillsToUpgrade.Count.ToString(CultureInfo.InvariantCulture)
				: "null");
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(skillUpgradeRequestDto, callback));
				return;
			}

            Enqueue(skillUpgradeRequestDto, callback);
		}
		
		private void OnSkillUpgradesResponse(SkillUpgradeRequestDTO request, SkillUpgradeResponseDTO response,
			bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("SkillUpgrades response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		 /// <summary>
		 /// accountAndCharacter must not be null. Its Count is read for logging right after the DTO
		 /// is built, and a null list would throw before anything is queued or sent.
		 /// </summary>
		 public void GetCharacters(Action<CharactersResponseDto> callback, List<KeyValuePair<string, string>> accountAndCharacter)
        {
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var charactersRequestDto = CreateDto(new CharactersRequestDto
			{
                AccountAndCharacter = accountAndCharacter,
				AccountId = AccountData.AccountId
			});
			m_logger.DebugFormat("GetCharacters request. AccountAndCharacter.Count '{0}'", accountAndCharacter.Count);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(charactersRequestDto, callback));
				return;
			}

            Enqueue(charactersRequestDto, callback);
        }

        private void OnGetCharactersResponse(CharactersRequestDto request, CharactersResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// A null Characters collection is logged as count 0, so an empty answer does not break
			// the log line.
			m_logger.DebugFormat("GetCharacters response is OK. Result: '{0}', response.Characters.Count: '{1}'", Enum.GetName(typeof(RESTResultEnum), response.Result), response.Characters != null ? response.Characters.Count : 0);

            callback(response);
            
            CheckRequestQueue();
        }

		/// <summary>
		/// The character id and the last finished story step are sent exactly as given. No ordering
		/// or validation of the step happens in this method.
		/// </summary>
		public void SetStoryProgress(Action<SetStoryProgressResponseDto> callback, string characterId, string lastStoryStepFinished)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var setStoryProgressRequestDto = CreateDto(new SetStoryProgressRequestDto
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				LastStoryStepFinished = lastStoryStepFinished
			});
			m_logger.DebugFormat("SetStoryProgress request. AccountId: '{0}', CharacterId: '{1}', LastStoryStepFinished: '{2}'",
				setStoryProgressRequestDto.AccountId,
				setStoryProgressRequestDto.CharacterId,
				setStoryProgressRequestDto.LastStoryStepFinished);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(setStoryProgressRequestDto, callback));
				return;
			}

            Enqueue(setStoryProgressRequestDto, callback);
		}

		private void OnSetStoryProgressResponse(SetStoryProgressRequestDto request, SetStoryProgressResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("SetStoryProgress response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// Every argument, including signatureData, is copied into the DTO and written in full to
		/// the debug log.
		/// </summary>
		public void UpsightMilestone(Action<UpsightMilestoneResponseDto> callback, string characterId, string milestoneName, string productId, int quantity, string signatureData)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var upsightMilestoneRequestDto = CreateDto(new UpsightMilestoneRequestDto
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				MilestoneName = milestoneName,
				ProductId = productId,
				Quantity = quantity,
				SignatureData = signatureData
			});
			m_logger.DebugFormat("UpsightMilestone request. AccountId: '{0}', CharacterId: '{1}', MilestoneName: '{2}',ProductId: '{3}', Quantity: '{4}', SignatureData: '{5}'",
				upsightMilestoneRequestDto.AccountId,
				upsightMilestoneRequestDto.CharacterId,
				upsightMilestoneRequestDto.MilestoneName,
                upsightMilestoneRequestDto.ProductId,
                upsightMilestoneRequestDto.Quantity,
                upsightMilestoneRequestDto.SignatureData);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(upsightMilestoneRequestDto, callback));
				return;
			}

            Enqueue(upsightMilestoneRequestDto, callback);
		}

		private void OnUpsightMilestoneResponse(UpsightMilestoneRequestDto request, UpsightMilestoneResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("UpsightMilestone response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// lootListToAdd may be null; the log then prints null instead of a count.
		/// </summary>
		public void AddLootToInventory(Action<AddInventoryResponseDTO> callback, string characterId, List<InventoryData> lootListToAdd)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var addInventoryRequestDto = CreateDto(new AddInventoryRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				InventoryListToAdd = lootListToAdd
			});
			m_logger.DebugFormat("AddLootToInventory request. AccountId: '{0}', CharacterId: '{1}', InventoryListToAdd: '{2}'",
				addInventoryRequestDto.AccountId,
				addInventoryRequestDto.CharacterId,
				addInventoryRequestDto.InventoryListToAdd != null
				? addInventoryRequestDto.InventoryListToAdd.Count.ToString(CultureInfo.InvariantCulture)
				: "null");
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(addInventoryRequestDto, callback));
				return;
			}

            Enqueue(addInventoryRequestDto, callback);
		}
		
		private void OnAddLootToInventoryResponse(AddInventoryRequestDTO request, AddInventoryResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			// The returned InventoryBlob is logged only by its Length, or as null when the
			// response has none.
			m_logger.DebugFormat("AddLootToInventory response is OK. Result: '{0}', InventoryBlob.Length: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.InventoryBlob != null ? response.InventoryBlob.Length.ToString(CultureInfo.InvariantCulture) : "null");

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// inventoryItemsToSell may be null as far as this method is concerned; the log prints null
		/// for it.
		/// </summary>
		public void SellInventoryItems(Action<SellInventoryItemResponseDTO> callback, string characterId, Dictionary<string, int> inventoryItemsToSell)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var sellInventoryRequestDto = CreateDto(new SellInventoryItemRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				InventoryItemsToSell = inventoryItemsToSell
			});
			m_logger.DebugFormat("SellInventoryItems request. AccountId: '{0}', CharacterId: '{1}', InventoryItemsToSell: '{2}'",
				sellInventoryRequestDto.AccountId,
				sellInventoryRequestDto.CharacterId,
				sellInventoryRequestDto.InventoryItemsToSell != null
				? sellInventoryRequestDto.InventoryItemsToSell.Count.ToString(CultureInfo.InvariantCulture)
				: "null");
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(sellInventoryRequestDto, callback));
				return;
			}

            Enqueue(sellInventoryRequestDto, callback);
		}
		
		private void OnSellInventoryItemsResponse(SellInventoryItemRequestDTO request, SellInventoryItemResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("SellInventoryItems response is OK. Result: '{0}', Inventory.Count: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.InventoryBlob != null ? response.InventoryBlob.Length.ToString(CultureInfo.InvariantCulture) : "null");

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// triggerParameters is optional and stays null when omitted. It is sent in the DTO but not
		/// logged.
		/// </summary>
		public void BuyShopOffer(Action<BuyShopOfferResponseDTO> callback, string characterId, string shopOfferNameId, Dictionary<FunctionTriggerType, string[]> triggerParameters = null)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var buyShopOfferRequestDto = CreateDto(new BuyShopOfferRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				ShopOfferNameId = shopOfferNameId,
				TriggerParameters = triggerParameters
			});
			m_logger.DebugFormat("BuyShopOffer request. AccountId: '{0}', CharacterId: '{1}', ShopOfferNameId: '{2}'",
				buyShopOfferRequestDto.AccountId,
				buyShopOfferRequestDto.CharacterId,
				buyShopOfferRequestDto.ShopOfferNameId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(buyShopOfferRequestDto, callback));
				return;
			}

            Enqueue(buyShopOfferRequestDto, callback);
		}
		
		private void OnBuyShopOfferResponse(BuyShopOfferRequestDTO request, BuyShopOfferResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("BuyShopOffer response is OK. Result: '{0}', Inventoryblob.Length: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.InventoryBlob != null ? response.InventoryBlob.Length.ToString(CultureInfo.InvariantCulture) : "null");

			callback(response);

	        CheckRequestQueue();
		}

	    /// <summary>
	    /// restockShopCategoryId is optional. Without it, null is sent, and the log shows an empty
	    /// value because string formatting renders null as empty text.
	    /// </summary>
	    public void GetShopOfferLoot(Action<GetShopOfferLootResponseDto> callback, string characterId, string restockShopCategoryId = null)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var getShopOfferLootRequestDto = CreateDto(new GetShopOfferLootRequestDto
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
                RestockShopCategoryId = restockShopCategoryId
			});
			m_logger.DebugFormat("GetShopOfferLoot request. AccountId: '{0}', CharacterId: '{1}', RestockShopCategoryId: '{2}'",
				getShopOfferLootRequestDto.AccountId,
				getShopOfferLootRequestDto.CharacterId,
				getShopOfferLootRequestDto.RestockShopCategoryId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(getShopOfferLootRequestDto, callback));
				return;
			}

            Enqueue(getShopOfferLootRequestDto, callback);
		}
		
		private void OnGetShopOfferLootResponse(GetShopOfferLootRequestDto request, GetShopOfferLootResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			// A null ShopOfferLoot collection shows as null in the log instead of a count.
			m_logger.DebugFormat("GetShopOfferLoot response is OK. Result: '{0}', ShopOfferLoot.Count: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.ShopOfferLoot != null ? response.ShopOfferLoot.Count.ToString(CultureInfo.InvariantCulture) : "null");

			callback(response);

	        CheckRequestQueue();
		}

		public void ClaimPurchaseEvent(Action<ClaimPurchaseEventResponseDto> callback, string characterId, string purchaseEventNameId)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var claimPurchaseEventRequestDto = CreateDto(new ClaimPurchaseEventRequestDto
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				PurchaseEventNameId = purchaseEventNameId
			});
			m_logger.DebugFormat("ClaimPurchaseEvent request. AccountId: '{0}', CharacterId: '{1}', PurchaseEventNameId: '{2}'",
				claimPurchaseEventRequestDto.AccountId,
				claimPurchaseEventRequestDto.CharacterId,
				claimPurchaseEventRequestDto.PurchaseEventNameId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(claimPurchaseEventRequestDto, callback));
				return;
			}

            Enqueue(claimPurchaseEventRequestDto, callback);
		}
		
		private void OnClaimPurchaseEventResponse(ClaimPurchaseEventRequestDto request, ClaimPurchaseEventResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			// The count of returned PurchaseEvents is logged, with null shown as null.
			m_logger.DebugFormat("ClaimPurchaseEvent response is OK. Result: '{0}', PurchaseEvents.Count: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.PurchaseEvents != null ? response.PurchaseEvents.Count.ToString(CultureInfo.InvariantCulture) : "null");

			callback(response);

	        CheckRequestQueue();
		}

        /// <summary>
        /// purchaseAnalytics must not be null. Its fields are read for the request log before
        /// anything is queued or sent, and a null would throw there.
        /// </summary>
        public void InAppPurchase(Action<InAppPurchaseResponseDto> callback, string characterId, PurchaseAnalyticsData purchaseAnalytics)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }
            var inAppPurchaseRequestDto = CreateDto(new InAppPurchaseRequestDto
            {
                AccountId = AccountData.AccountId,
                CharacterId = characterId,
                PurchaseAnalytics = purchaseAnalytics
            });
            // PaymentPlatform is logged by enum name. For a value the enum does not define,
            // Enum.GetName yields null, which prints as empty.
            m_logger.DebugFormat(
                "InAppPurchase request. AccountId: '{0}', CharacterId: '{1}', ProductId: '{2}', TransactionId: '{3}',TransactionReceipt: '{4}', PaymentPlatform: '{5}', RealCurrency: '{6}', RealAmount: '{7}'",
                inAppPurchaseRequestDto.AccountId,
                inAppPurchaseRequestDto.CharacterId,
                inAppPurchaseRequestDto.PurchaseAnalytics.ProductId,
                inAppPurchaseRequestDto.PurchaseAnalytics.TransactionId,
                inAppPurchaseRequestDto.PurchaseAnalytics.TransactionReceipt,
                Enum.GetName(typeof(PaymentPlatform), inAppPurchaseRequestDto.PurchaseAnalytics.PaymentPlatform),
                inAppPurchaseRequestDto.PurchaseAnalytics.RealCurrency,
                inAppPurchaseRequestDto.PurchaseAnalytics.RealAmount);

            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(inAppPurchaseRequestDto, callback));
                return;
            }

            Enqueue(inAppPurchaseRequestDto, callback);
        }

        private void OnInAppPurchaseResponse(InAppPurchaseRequestDto request, InAppPurchaseResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("InAppPurchase response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// specialOfferNameIds must not be null, because its Count is read for the log before the
		/// request is queued or sent.
		/// </summary>
		public void ActivateSpecialOffer(Action<ActivateSpecialOfferResponseDto> callback, string characterId, List<string> specialOfferNameIds)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var activateSpecialOfferRequestDto = CreateDto(new ActivateSpecialOfferRequestDto
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
                SpecialOfferNameIds = specialOfferNameIds
			});
			m_logger.DebugFormat("ActivateSpecialOffer request. AccountId: '{0}', CharacterId: '{1}', specialOfferNameIds.Count: '{2}'",
				activateSpecialOfferRequestDto.AccountId,
				activateSpecialOfferRequestDto.CharacterId,
                activateSpecialOfferRequestDto.SpecialOfferNameIds.Count);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(activateSpecialOfferRequestDto, callback));
				return;
			}

            Enqueue(activateSpecialOfferRequestDto, callback);
		}
		
		private void OnActivateSpecialOfferResponse(ActivateSpecialOfferRequestDto request, ActivateSpecialOfferResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("ActivateSpecialOffer response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// selectedFriends becomes CharactersOfOtherPlayers and may be null; the log shows null for
		/// it. dungeonNameId is optional and defaults to null.
		/// </summary>
		public void BattleStart(Action<BattleStartResponseDTO> callback, string characterId, string stage,
			ChapterDifficulty chapterDifficulty, Dictionary<string, string> selectedFriends, int blitzAmount, string dungeonNameId = null)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var battleStartRequestDto = CreateDto(new BattleStartRequestDTO
			{
				AccountId = AccountData.AccountId,
				CharacterId = characterId,
				Stage = stage,
				Difficulty = chapterDifficulty,
				CharactersOfOtherPlayers = selectedFriends,
                BlitzAmount = blitzAmount,
                DungeonNameId = dungeonNameId
			});
			m_logger.DebugFormat("BattleStart request. AccountId: '{0}', CharacterId: '{1}', Stage: '{2}', Difficulty: '{3}', CharactersOfOtherPlayers.Count: '{4}', BlitzAmount: '{5}', DungeonNameId: '{6}'",
				battleStartRequestDto.AccountId,
				battleStartRequestDto.CharacterId,
				battleStartRequestDto.Stage,
				battleStartRequestDto.Difficulty,
				selectedFriends != null ? selectedFriends.Count.ToString(CultureInfo.InvariantCulture) : "null",
                battleStartRequestDto.BlitzAmount,
                battleStartRequestDto.DungeonNameId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(battleStartRequestDto, callback));
				return;
			}

            Enqueue(battleStartRequestDto, callback);
		}

		private void OnBattleStartResponse(BattleStartRequestDTO request, BattleStartResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("BattleStart response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}
		/// <summary>
		/// Only stage, reason, consumedItems and stars are required. The other arguments default to
		/// 0, null or false and are sent with those values when omitted. consumedItems may be null,
		/// which the log reports as null.
		/// </summary>
		public void BattleEnd(Action<BattleEndResponseDTO> callback, string stage, BattleEndReason reason, Dictionary<string, int> consumedItems, int stars,
			int stageDuration = 0, int friendsRefreshed = 0, List<string> skillsTaken = null, List<string> spiritsTaken = null, int remainingEnergy = 0, int revive = 0,
            bool hasUsedAutoBattle = false, string dungeonNameId = null)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var battleEndRequestDto = CreateDto(new BattleEndRequestDTO
			{
				AccountId = AccountData.AccountId,
				Stage = stage,
				Reason = reason,
				ConsumedItems = consumedItems,
				Stars = stars,
				StageDuration = stageDuration,
                FriendsRefreshed = friendsRefreshed,
                SkillsTaken = skillsTaken,
                SpiritsTaken = spiritsTaken,
                RemainingEnergy = remainingEnergy,
                Revive = revive,
                HasAutoBattleUsed = hasUsedAutoBattle,
                DungeonNameId = dungeonNameId
			});
			m_logger.DebugFormat("BattleEnd request. AccountId: '{0}', Stage: '{1}', Win: '{2}', ConsumedItems.Count: '{3}', Stars: '{4}',DungeonNameId: '{5}'", 
				battleEndRequestDto.AccountId, battleEndRequestDto.Stage, battleEndRequestDto.Reason, consumedItems != null ? consumedItems.Count.ToString(CultureInfo.InvariantCulture) : "null", 
                battleEndRequestDto.Stars, battleEndRequestDto.DungeonNameId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(battleEndRequestDto, callback));
				return;
			}

            Enqueue(battleEndRequestDto, callback);
		}

		private void OnBattleEndResponse(BattleEndRequestDTO request, BattleEndResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("BattleEnd response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

        /// <summary>
        /// gachaAmount defaults to 1 and adId to null when omitted. Both values are sent and logged
        /// exactly as they arrive.
        /// </summary>
        public void Gacha(Action<GachaResponseDto> callback, string characterId, string gachaNameId, int gachaAmount = 1, string adId = null)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var gachaRequestDto = CreateDto(new GachaRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId,
				GachaNameId = gachaNameId,
                Amount = gachaAmount,
                AdId = adId
			});
			m_logger.DebugFormat("Gacha request. AccountId: '{0}', CharacterId: '{1}', GachaNameId: '{2}', Amount: '{3}', AdId: '{4}'", 
                gachaRequestDto.AccountId,
                gachaRequestDto.CharacterId,
                gachaRequestDto.GachaNameId, gachaRequestDto.Amount, gachaRequestDto.AdId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(gachaRequestDto, callback));
				return;
			}

            Enqueue(gachaRequestDto, callback);
		}

		private void OnGachaResponse(GachaRequestDto request, GachaResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("Gacha response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

	    /// <summary>
	    /// Carries just the account id from the current login and the given character id, plus the
	    /// fields CreateDto stamps.
	    /// </summary>
	    public void GetAllMissions(Action<GetAllMissionsResponseDto> callback, string characterId)
	    {
	        if (AccountData == null)
	        {
	            m_logger.Debug("You are not logged in!");
	            return;
	        }
	        var getAllMissionsRequestDto = CreateDto(new GetAllMissionsRequestDto
	        {
	            AccountId = AccountData.AccountId,
                CharacterId = characterId
	        });
	        m_logger.DebugFormat("GetAllMissions request. AccountId: '{0}', CharacterId: '{1}'",
	            getAllMissionsRequestDto.AccountId,
                getAllMissionsRequestDto.CharacterId);

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(getAllMissionsRequestDto, callback));
	            return;
	        }

            Enqueue(getAllMissionsRequestDto, callback);
	    }

	    private void OnGetAllMissionsResponse(GetAllMissionsRequestDto request, GetAllMissionsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
	        if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

	        m_logger.DebugFormat("GetAllMissions response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

	        callback(response);

	        CheckRequestQueue();
	    }

	    /// <summary>
	    /// finishedMissions must not be null. Its Count is read for logging before the request is
	    /// queued or sent.
	    /// </summary>
	    public void MissionFinished(Action<MissionFinishedResponseDto> callback, string accountId, string characterId, List<KeyValuePair<string, MissionResult>> finishedMissions)
	    {
	        if (AccountData == null)
	        {
	            m_logger.Debug("You are not logged in!");
	            return;
	        }
	        var missionFinishedRequestDto = CreateDto(new MissionFinishedRequestDto
	        {
	            AccountId = AccountData.AccountId,
                CharacterId = characterId,
                FinishedMissions = finishedMissions
	        });
            m_logger.DebugFormat("MissionFinished request. AccountId: '{0}', CharacterId: '{1}', FinishedMissions.Count: '{2}'",
	            missionFinishedRequestDto.AccountId,
                missionFinishedRequestDto.CharacterId,
                missionFinishedRequestDto.FinishedMissions.Count);

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(missionFinishedRequestDto, callback));
	            return;
	        }

            Enqueue(missionFinishedRequestDto, callback);
	    }

	    private void OnMissionFinishedResponse(MissionFinishedRequestDto request, MissionFinishedResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
	        if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

	        m_logger.DebugFormat("MissionFinished response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

	        callback(response);

	        CheckRequestQueue();
	    }

	    public void FetchMessages(Action<FetchMessagesResponseDTO> callback, string characterId)
        {
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
            var fetchMessagesRequestDto = CreateDto(new FetchMessagesRequestDTO()
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId
			});
            m_logger.DebugFormat("FetchMessages request. AccountId: '{0}', CharacterId: '{1}'", 
                fetchMessagesRequestDto.AccountId,
                fetchMessagesRequestDto.CharacterId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(fetchMessagesRequestDto, callback));
				return;
			}

            Enqueue(fetchMessagesRequestDto, callback);
        }

        private void OnFetchMessagesResponse(FetchMessagesRequestDTO request, FetchMessagesResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("FetchMessages response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

	    /// <summary>
	    /// messageIds must not be null. String.Join throws ArgumentNullException for a null array
	    /// while the log line is built, before anything is queued.
	    /// </summary>
	    public void OpenMessages(Action<OpenMessagesResponseDTO> callback, string characterId, string[] messageIds)
	    {
	        if (AccountData == null)
	        {
	            m_logger.Debug("You are not logged in!");
	            return;
	        }
	        var openMessagesRequestDto = CreateDto(new OpenMessagesRequestDTO()
	        {
	            AccountId = AccountData.AccountId,
	            CharacterId = characterId,
                MessagesId = messageIds
	        });
            m_logger.DebugFormat("OpenMessages request. AccountId: '{0}', CharacterId: '{1}', messagesId: '{2}'",
	            openMessagesRequestDto.AccountId,
                openMessagesRequestDto.CharacterId,
                String.Join(", ", openMessagesRequestDto.MessagesId));

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(openMessagesRequestDto, callback));
	            return;
	        }

            Enqueue(openMessagesRequestDto, callback);
	    }

        private void OnOpenMessagesResponse(OpenMessagesRequestDTO request, OpenMessagesResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("OpenMessages response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

		/// <summary>
		/// isGamecenterFriend and isGooglePlayFriend default to false, so only the friend id and
		/// the Facebook flag must always be supplied.
		/// </summary>
		public void InviteFriend(Action<InviteFriendResponseDto> callback, string friendId, bool isFacebookFriend, bool isGamecenterFriend = false, bool isGooglePlayFriend = false)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var inviteFriendRequestDto = CreateDto(new InviteFriendRequestDto()
			{
				AccountId = AccountData.AccountId,
				FriendId = friendId,
				IsFacebookFriend = isFacebookFriend,
				IsGamecenterFriend = isGamecenterFriend,
				IsGooglePlayFriend = isGooglePlayFriend
			});

			m_logger.DebugFormat(
				"AddFriend request. AccountId: '{0}', FriendId: '{1}', IsFacebookFriend: '{2}', IsGamecenterFriend: '{3}', IsGooglePlayFriend; '{4}'",
				inviteFriendRequestDto.AccountId,
				inviteFriendRequestDto.FriendId,
				inviteFriendRequestDto.IsFacebookFriend,
				inviteFriendRequestDto.IsGamecenterFriend,
				inviteFriendRequestDto.IsGooglePlayFriend);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(inviteFriendRequestDto, callback));
				return;
			}

			Enqueue(inviteFriendRequestDto, callback);
		}

		private void OnInviteFriendResponse(InviteFriendRequestDto request, InviteFriendResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("AddFriend response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// friends must not be null, because its Count is read for the log before the request is
		/// queued or sent.
		/// </summary>
		public void AcceptFriend(Action<AcceptFriendResponseDto> callback, List<string> friends)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var acceptFriendRequestDto = CreateDto(new AcceptFriendRequestDto()
			{
				AccountId = AccountData.AccountId,
				Friends = friends
			});

			m_logger.DebugFormat("AcceptFriend request. AccountId: '{0}', Friends.Count: '{1}'",
				acceptFriendRequestDto.AccountId,
				acceptFriendRequestDto.Friends.Count);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(acceptFriendRequestDto, callback));
				return;
			}

			Enqueue(acceptFriendRequestDto, callback);
		}

		private void OnAcceptFriendResponse(AcceptFriendRequestDto request, AcceptFriendResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("AcceptFriend response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// friendIds must not be null. Its Count is logged before queueing, in the same way as in
		/// AcceptFriend.
		/// </summary>
		public void DeclineFriend(Action<DeclineFriendResponseDto> callback, List<string> friendIds)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var declineFriendRequestDto = CreateDto(new DeclineFriendRequestDto()
			{
				AccountId = AccountData.AccountId,
				FriendIds = friendIds
			});

			m_logger.DebugFormat("DeclineFriend request. AccountId: '{0}', FriendIds.Count: '{1}'",
				declineFriendRequestDto.AccountId,
				declineFriendRequestDto.FriendIds.Count);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(declineFriendRequestDto, callback));
				return;
			}

			Enqueue(declineFriendRequestDto, callback);
		}

		private void OnDeclineFriendResponse(DeclineFriendRequestDto request, DeclineFriendResponseDto response,
			bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("DeclineFriend response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// Takes no argument beyond the callback. The request carries only the account id and the
		/// fields CreateDto stamps.
		/// </summary>
		public void GetFriends(Action<GetFriendsResponseDto> callback)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var getFriendsRequestDto = CreateDto(new GetFriendsRequestDto()
			{
				AccountId = AccountData.AccountId
			});

			m_logger.DebugFormat("GetFriends request. AccountId: '{0}'", getFriendsRequestDto.AccountId);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(getFriendsRequestDto, callback));
				return;
			}

			Enqueue(getFriendsRequestDto, callback);
		}

		private void OnGetFriendsResponse(GetFriendsRequestDto request, GetFriendsResponseDto response,
			bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("GetFriends response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		public void FindFacebookFriends(Action<FindFacebookFriendsResponseDto> callback, List<string> facebookIds)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var findFacebookFriendsRequestDto = CreateDto(new FindFacebookFriendsRequestDto()
			{
				AccountId = AccountData.AccountId,
				FacebookIds = facebookIds
			});

			// The Facebook ids are sent in the DTO but not logged; only the account id appears in
			// this debug line.
			m_logger.DebugFormat("FindFacebookFriends request. AccountId: '{0}'",
				findFacebookFriendsRequestDto.AccountId);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(findFacebookFriendsRequestDto, callback));
				return;
			}

			Enqueue(findFacebookFriendsRequestDto, callback);
		}

		private void OnFindFacebookFriendsResponse(FindFacebookFriendsRequestDto request, FindFacebookFriendsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("FindFacebookFriends response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}
		/// <summary>
		/// combatPower is sent as given; this method applies no range check to it.
		/// </summary>
		public void GetSuggestedFriends(Action<GetSuggestedFriendsResponseDto> callback, int combatPower)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var getSuggestedFriendsRequestDto = CreateDto(new GetSuggestedFriendsRequestDto()
			{
				AccountId = AccountData.AccountId,
                CombatPower = combatPower
			});

			m_logger.DebugFormat("GetSuggestedFriends request. AccountId: '{0}', CombatPower: '{1}'",
                getSuggestedFriendsRequestDto.AccountId,
                getSuggestedFriendsRequestDto.CombatPower);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(getSuggestedFriendsRequestDto, callback));
				return;
			}

			Enqueue(getSuggestedFriendsRequestDto, callback);
		}

		private void OnSuggestedFriendsResponse(GetSuggestedFriendsRequestDto request, GetSuggestedFriendsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("GetSuggestedFriends response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}
            
        public void SendResources(Action<SendResourcesResponseDto> callback, List<string> friendIds)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var sendResourcesRequestDto = CreateDto(new SendResourcesRequestDto()
			{
				AccountId = AccountData.AccountId,
				FriendIds = friendIds
			});

			m_logger.DebugFormat("SendResources request. AccountId: '{0}', FriendId: '{1}'",
				sendResourcesRequestDto.AccountId,
				sendResourcesRequestDto.FriendIds);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(sendResourcesRequestDto, callback));
				return;
			}

			Enqueue(sendResourcesRequestDto, callback);
		}

        private void OnSendResourcesResponse(SendResourcesRequestDto request, SendResourcesResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("SendResources response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// Takes no target. The request carries only the caller's account id and the stamped
		/// fields.
		/// </summary>
		public void AskStamina(Action<AskStaminaResponseDto> callback)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var askStaminaRequestDto = CreateDto(new AskStaminaRequestDto()
			{
				AccountId = AccountData.AccountId
			});

			m_logger.DebugFormat("AskStamina request. AccountId: '{0}'",
				askStaminaRequestDto.AccountId);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(askStaminaRequestDto, callback));
				return;
			}

			Enqueue(askStaminaRequestDto, callback);
		}

        private void OnAskStaminaResponse(AskStaminaRequestDto request, AskStaminaResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("AskStamina response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// friendIds is sent in the DTO's Friends field. It is not null-checked, but it is only
		/// logged as an object, so a null list does not throw here.
		/// </summary>
		public void GiveStamina(Action<GiveStaminaResponseDto> callback, List<string> friendIds)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}

			var giveStaminaRequestDto = CreateDto(new GiveStaminaRequestDto()
			{
				AccountId = AccountData.AccountId,
                Friends = friendIds
			});

			m_logger.DebugFormat("GiveStamina request. AccountId: '{0}', FriendIds: '{1}'",
                giveStaminaRequestDto.AccountId,
                giveStaminaRequestDto.Friends);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(giveStaminaRequestDto, callback));
				return;
			}

			Enqueue(giveStaminaRequestDto, callback);
		}

        private void OnGiveStaminaResponse(GiveStaminaRequestDto request, GiveStaminaResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("GiveStamina response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

		/// <summary>
		/// Requires a login even though the DTO carries no AccountId. Apart from the referral code,
		/// the request is tied to the caller only through the token CreateDto stamps.
		/// </summary>
		public void FindByReferralCode(Action<FindByReferralCodeResponseDto> callback, string referralCode)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var findByReferralCodeRequestDto = CreateDto(new FindByReferralCodeRequestDto
			{
                ReferralCode = referralCode
			});
			m_logger.DebugFormat("FindByReferralCode request. ReferralCode: '{0}'",
                findByReferralCodeRequestDto.ReferralCode);

			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(findByReferralCodeRequestDto, callback));
				return;
			}

            Enqueue(findByReferralCodeRequestDto, callback);
		}

        private void OnFindByReferralCodeResponse(FindByReferralCodeRequestDto request, FindByReferralCodeResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("FindByReferralCode response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}
		/// <summary>
		/// Unlike FindByReferralCode, this request also carries the caller's AccountId and a
		/// Facebook flag alongside the referral code.
		/// </summary>
		public void InviteRewardByReferalCode(Action<InviteRewardResponseDto> callback, string referralCode, bool isFacebookFriend)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var inviteRewardRequestDto = CreateDto(new InviteRewardRequestDto
			{
                AccountId = AccountData.AccountId,
				ReferralCode = referralCode,
                IsFacebookFriend = isFacebookFriend
			});
			m_logger.DebugFormat("InviteRewardByReferalCode request. ReferralCode: '{0}', IsFacebookFriend: '{1}'",
			   inviteRewardRequestDto.ReferralCode, inviteRewardRequestDto.IsFacebookFriend);

			if (m_isBusy)
			{
				m_requestQueue.Enqueue(() => Enqueue(inviteRewardRequestDto, callback));
				return;
			}

			Enqueue(inviteRewardRequestDto, callback);
		}

		private void OnInviteRewardResponse(InviteRewardRequestDto request, InviteRewardResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("InviteRewardByReferalCode response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

        /// <summary>
        /// fusionItems must not be null. Its Count is logged before the request is queued or sent.
        /// </summary>
        public void FusionEnhance(Action<FusionEnhanceResponseDto> callback, string characterId, string itemToEnhance, List<string> fusionItems)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var fusionEnhanceRequestDto = CreateDto(new FusionEnhanceRequestDto
			{
                AccountId = AccountData.AccountId,
				CharacterId = characterId,
                ItemToEnhance = itemToEnhance,
                FusionItems = fusionItems
			});
			m_logger.DebugFormat("FusionEnhance request. AccountId: '{0}', CharacterId: '{1}', ItemToEnhance: '{2}', FusionItems.Count: '{3}'",
                fusionEnhanceRequestDto.AccountId, 
                fusionEnhanceRequestDto.CharacterId, 
                fusionEnhanceRequestDto.ItemToEnhance, 
                fusionEnhanceRequestDto.FusionItems.Count);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(fusionEnhanceRequestDto, callback));
				return;
			}

            Enqueue(fusionEnhanceRequestDto, callback);
		}

		private void OnFusionEnhanceResponse(FusionEnhanceRequestDto request, FusionEnhanceResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// Logs only whether Character and InventoryBlob came back, not their contents. The
			// caller reads both from the response.
			m_logger.DebugFormat("FusionEnhance response is OK. Result: '{0}', Character exist: '{1}', Inventory exist: '{2}'",
                Enum.GetName(typeof (RESTResultEnum), response.Result), response.Character != null, response.InventoryBlob != null);

			callback(response);

	        CheckRequestQueue();
		}

	    public void FusionEvolve(Action<FusionEvolveResponseDto> callback, string characterId, string itemToEvolve)
	    {
	        if (AccountData == null)
	        {
	            m_logger.Debug("You are not logged in!");
	            return;
	        }
	        var fusionEvolveRequestDto = CreateDto(new FusionEvolveRequestDto
	        {
	            AccountId = AccountData.AccountId,
                CharacterId = characterId,
                ItemToEvolve = itemToEvolve
	        });
            m_logger.DebugFormat("FusionEvolve request. AccountId: '{0}', CharacterId: '{1}', ItemToEvolve: '{2}'",
	            fusionEvolveRequestDto.AccountId,
                fusionEvolveRequestDto.CharacterId,
                fusionEvolveRequestDto.ItemToEvolve);

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(fusionEvolveRequestDto, callback));
	            return;
	        }

            Enqueue(fusionEvolveRequestDto, callback);
	    }

	    private void OnFusionEvolveResponse(FusionEvolveRequestDto request, FusionEvolveResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
	        if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

	        m_logger.DebugFormat("FusionEvolve response is OK. Result: '{0}', Inventory exist: '{1}'",
	            Enum.GetName(typeof (RESTResultEnum), response.Result), response.InventoryBlob != null);

	        callback(response);

	        CheckRequestQueue();
	    }

	    /// <summary>
	    /// amount is sent as given. This method does not check it against any range.
	    /// </summary>
	    public void FusionForge(Action<FusionForgeResponseDto> callback, string characterId, string blueprintItemId, int amount)
	    {
	        if (AccountData == null)
	        {
	            m_logger.Debug("You are not logged in!");
	            return;
	        }
	        var fusionForgeRequestDto = CreateDto(new FusionForgeRequestDto
	        {
	            AccountId = AccountData.AccountId,
                CharacterId = characterId,
                BlueprintItemId = blueprintItemId,
                Amount = amount
	        });
            m_logger.DebugFormat("FusionForge request. AccountId: '{0}', CharacterId: '{1}', BlueprintItemId: '{2}', Amount: '{3}'",
	            fusionForgeRequestDto.AccountId,
                fusionForgeRequestDto.CharacterId,
                fusionForgeRequestDto.BlueprintItemId,
                fusionForgeRequestDto.Amount);

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(fusionForgeRequestDto, callback));
	            return;
	        }

            Enqueue(fusionForgeRequestDto, callback);
	    }

	    private void OnFusionForgeResponse(FusionForgeRequestDto request, FusionForgeResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
	    {
	        if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

	        m_logger.DebugFormat("FusionForge response is OK. Result: '{0}', Inventory exist: '{1}'",
	            Enum.GetName(typeof (RESTResultEnum), response.Result), response.InventoryBlob != null);

	        callback(response);

	        CheckRequestQueue();
	    }

		public void GetPvpMatches(Action<PvpResponseDto> callback, string characterId)
        {
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var pvpRequestDto = CreateDto(new PvpRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId
			});
			m_logger.DebugFormat("GetPvpMatches request. AccountId: '{0}', CharacterId: '{1}'", 
                pvpRequestDto.AccountId,
                pvpRequestDto.CharacterId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(pvpRequestDto, callback));
				return;
			}

            Enqueue(pvpRequestDto, callback);
        }

        private void OnGetPvpMatchesResponse(PvpRequestDto request, PvpResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// A null Enemies list is logged as count 0.
			m_logger.DebugFormat("GetPvpMatches response is OK. Result: '{0}', Enemys.Count: '{1}'", Enum.GetName(typeof(RESTResultEnum), response.Result), response.Enemies != null ? response.Enemies.Count : 0);

            callback(response);

            CheckRequestQueue();
        }

        /// <summary>
        /// The opponent is identified by both its account id and its character id, and both are
        /// sent as given.
        /// </summary>
        public void PvpStart(Action<PvpStartResponseDto> callback, string characterId, string enemyAccountId, string enemyCharacterId)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var pvpStartRequestDto = CreateDto(new PvpStartRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId,
                EnemyAccountId = enemyAccountId,
                EnemyCharacterId = enemyCharacterId
			});
			m_logger.DebugFormat("PvpStart request. AccountId: '{0}', CharacterId: '{1}', EnemyAccountId: '{2}', EnemyCharacterId: '{3}'", 
                pvpStartRequestDto.AccountId, 
                pvpStartRequestDto.CharacterId,
                pvpStartRequestDto.EnemyAccountId,
                pvpStartRequestDto.EnemyCharacterId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(pvpStartRequestDto, callback));
				return;
			}

            Enqueue(pvpStartRequestDto, callback);
		}

		private void OnPvpStartResponse(PvpStartRequestDto request, PvpStartResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("PvpStart response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}
		/// <summary>
		/// win and arenaDuration are required. The taken skills and spirits default to null, and
		/// the auto-battle flag defaults to false.
		/// </summary>
		public void PvpEnd(
			Action<PvpEndResponseDto> callback, 
			string characterId, 
			string enemyAccountId, 
			string enemyCharacterId, 
			bool win,
            int arenaDuration,
            List<string> skillsTaken = null, 
            List<string> spiritsTaken = null, 
            bool hasAutoBattleUsed = false)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var pvpEndRequestDto = CreateDto(new PvpEndRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId,
                EnemyAccountId = enemyAccountId,
                EnemyCharacterId = enemyCharacterId,
                Win = win,
                ArenaDuration = arenaDuration,
                SkillsTaken = skillsTaken,
                SpiritsTaken = spiritsTaken,
                HasAutoBattleUsed = hasAutoBattleUsed
			});
			m_logger.DebugFormat("PvpEnd request. AccountId: '{0}', CharacterId: '{1}', EnemyAccountId: '{2}', EnemyCharacterId: '{3}', Win: '{4}', ArenaDuration: '{5}'",
                                    pvpEndRequestDto.AccountId, 
                                    pvpEndRequestDto.CharacterId,
                                    pvpEndRequestDto.EnemyAccountId,
                                    pvpEndRequestDto.EnemyCharacterId,
                                    pvpEndRequestDto.Win,
                                    pvpEndRequestDto.ArenaDuration);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(pvpEndRequestDto, callback));
				return;
			}

            Enqueue(pvpEndRequestDto, callback);
		}

		private void OnPvpEndResponse(PvpEndRequestDto request, PvpEndResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("PvpEnd response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// rewards must not be null. Its Count is logged before the request is queued or sent.
		/// </summary>
		public void ClaimPvpRewards(Action<ClaimPvpRewardsResponseDto> callback, string characterId, List<string> rewards)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var claimPvpRewardsRequestDto = CreateDto(new ClaimPvpRewardsRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId,
                Rewards = rewards
			});
			m_logger.DebugFormat("ClaimPvpRewards request. AccountId: '{0}', CharacterId: '{1}', Rewards.Count: '{2}'", 
                claimPvpRewardsRequestDto.AccountId,
                claimPvpRewardsRequestDto.CharacterId,
                claimPvpRewardsRequestDto.Rewards.Count);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(claimPvpRewardsRequestDto, callback));
				return;
			}

            Enqueue(claimPvpRewardsRequestDto, callback);
		}

		private void OnClaimPvpRewardsResponse(ClaimPvpRewardsRequestDto request, ClaimPvpRewardsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("ClaimPvpRewards response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		public void PvpResults(Action<PvpResultsResponseDto> callback, string characterId)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var pvpResultsRequestDto = CreateDto(new PvpResultsRequestDto
			{
				AccountId = AccountData.AccountId,
                CharacterId = characterId
			});
			m_logger.DebugFormat("PvpResults request. AccountId: '{0}', CharacterId: '{1}'", 
                pvpResultsRequestDto.AccountId,
                pvpResultsRequestDto.CharacterId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(pvpResultsRequestDto, callback));
				return;
			}

            Enqueue(pvpResultsRequestDto, callback);
		}

		private void OnPvpResultsResponse(PvpResultsRequestDto request, PvpResultsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// A null PvpResults list is logged as count 0.
			m_logger.DebugFormat("PvpResults response is OK. Result: '{0}', PvpResults.Count: '{1}'", Enum.GetName(typeof (RESTResultEnum), response.Result), response.PvpResults != null ? response.PvpResults.Count : 0);

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// Requires a login but sends no AccountId. Only the account/character pairs and the
		/// stamped token identify the request.
		/// </summary>
		public void GetPvpRanks(Action<GetPvpRanksResponseDto> callback, List<KeyValuePair<string,string>> accountAndCharacter)
        {
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var getPvpRanksRequestDto = CreateDto(new GetPvpRanksRequestDto
			{
                AccountAndCharacter = accountAndCharacter
			});
			m_logger.DebugFormat("GetPvpRanks request. AccountAndCharacter.Count: '{0}'", 
                getPvpRanksRequestDto.AccountAndCharacter);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(getPvpRanksRequestDto, callback));
				return;
			}

            Enqueue(getPvpRanksRequestDto, callback);
        }

        private void OnGetPvpRanksResponse(GetPvpRanksRequestDto request, GetPvpRanksResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// A null Ranks list is logged as count 0.
			m_logger.DebugFormat("GetPvpRanks response is OK. Result: '{0}', Ranks.Count: '{1}'", Enum.GetName(typeof(RESTResultEnum), response.Result), response.Ranks != null ? response.Ranks.Count : 0);

            callback(response);

            CheckRequestQueue();
        }

		public void GetDailyLoginRewards(Action<DailyLoginRewardsResponseDto> callback)
        {
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var getDailyLoginRewardsRequestDto = CreateDto(new DailyLoginRewardsRequestDto
			{
				AccountId = AccountData.AccountId
			});
			m_logger.DebugFormat("GetDailyLoginRewards request. AccountId: '{0}'", 
                getDailyLoginRewardsRequestDto.AccountId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(getDailyLoginRewardsRequestDto, callback));
				return;
			}

            Enqueue(getDailyLoginRewardsRequestDto, callback);
        }

        private void OnGetDailyLoginRewardsResponse(DailyLoginRewardsRequestDto request, DailyLoginRewardsResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			// If DailyLoginRewards is null, the log shows the word null instead of its NameId.
			m_logger.DebugFormat("GetDailyLoginRewards response is OK. Result: '{0}', Enemys.DailyLoginRewards.NameId: '{1}'", Enum.GetName(typeof(RESTResultEnum), response.Result), response.DailyLoginRewards != null ? response.DailyLoginRewards.NameId : "null");

            callback(response);

            CheckRequestQueue();
        }

		/// <summary>
		/// Takes no reward identifier; the request carries only the account and the stamped fields.
		/// </summary>
		public void ClaimDailyLoginReward(Action<ClaimDailyLoginRewardResponseDto> callback)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var claimDailyLoginRewardRequestDto = CreateDto(new ClaimDailyLoginRewardRequestDto
			{
				AccountId = AccountData.AccountId
			});
			m_logger.DebugFormat("ClaimDailyLoginReward request. AccountId: '{0}'", 
                claimDailyLoginRewardRequestDto.AccountId);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(claimDailyLoginRewardRequestDto, callback));
				return;
			}

            Enqueue(claimDailyLoginRewardRequestDto, callback);
		}
		
		private void OnClaimDailyLoginRewardResponse(ClaimDailyLoginRewardRequestDto request, ClaimDailyLoginRewardResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("ClaimDailyLoginReward response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		/// <summary>
		/// playerName is sent and logged as given. This method does not check length or content.
		/// </summary>
		public void SetPlayerName(Action<PlayerNameResponseDto> callback, string playerName)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var playerNameRequestDto = CreateDto(new PlayerNameRequestDto
			{
				AccountId = AccountData.AccountId,
                PlayerName = playerName
			});
			m_logger.DebugFormat("SetPlayerName request. AccountId: '{0}', PlayerName: '{1}'", 
                playerNameRequestDto.AccountId,
                playerNameRequestDto.PlayerName);
			
			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(playerNameRequestDto, callback));
				return;
			}

            Enqueue(playerNameRequestDto, callback);
		}
		
		private void OnSetPlayerNameResponse(PlayerNameRequestDto request, PlayerNameResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
            
			m_logger.DebugFormat("SetPlayerName response is OK. Result: '{0}'", Enum.GetName(typeof (RESTResultEnum), response.Result));

			callback(response);

	        CheckRequestQueue();
		}

		public void GetPlayerVip(Action<GetPlayerVipResponseDto> callback)
		{
			if (AccountData == null)
			{
				m_logger.Debug("You are not logged in!");
				return;
			}
			var getPlayerVipRequestDto = CreateDto(new GetPlayerVipRequestDto
				{
				AccountId = AccountData.AccountId
			});
			m_logger.DebugFormat("GetPlayerVip request. AccountId: '{0}'",
				getPlayerVipRequestDto.AccountId);

			if (m_isBusy)
			{
                m_requestQueue.Enqueue(() => Enqueue(getPlayerVipRequestDto, callback));
				return;
			}

            Enqueue(getPlayerVipRequestDto, callback);
		}

		private void OnGetPlayerVipResponse(GetPlayerVipRequestDto request, GetPlayerVipResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
		{
			if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

			m_logger.DebugFormat("GetPlayerVip response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

			callback(response);

			CheckRequestQueue();
		}

             /// <summary>
             /// The finished tutorial task is sent as given, together with the account id.
             /// </summary>
             public void TutorialTaskFinished(Action<TutorialTaskFinishedResponseDto> callback, string finishedTutorialTask)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }
            var tutorialRequestDto = CreateDto(new TutorialTaskFinishedRequestDto
            {
                AccountId = AccountData.AccountId,
                FinishedTutorialTask = finishedTutorialTask
            });
            m_logger.DebugFormat("TutorialTaskFinished request. AccountId: '{0}', FinishedTutorialTask: '{1}'", 
                tutorialRequestDto.AccountId,
                tutorialRequestDto.FinishedTutorialTask);
            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(tutorialRequestDto, callback));
                return;
            }

            Enqueue(tutorialRequestDto, callback);
        }

        private void OnTutorialTaskFinishedResponse(TutorialTaskFinishedRequestDto request, TutorialTaskFinishedResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("TutorialTaskFinished response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

        /// <summary>
        /// The expedition is named by expeditionNameId together with the character starting it.
        /// </summary>
        public void ExpeditionStart(Action<ExpeditionStartResponseDto> callback, string characterId, string expeditionNameId)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }

            ExpeditionStartRequestDto expeditionStartRequestDto = CreateDto(new ExpeditionStartRequestDto()
            {
                AccountId = AccountData.AccountId,
                CharacterId = characterId,
                ExpeditionNameId = expeditionNameId
            });
            m_logger.DebugFormat("ExpeditionStart request. AccountId: '{0}', CharacterId: '{1}', ExpeditionNameId: '{2}'",
                expeditionStartRequestDto.AccountId,
                expeditionStartRequestDto.CharacterId,
                expeditionStartRequestDto.ExpeditionNameId);

            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(expeditionStartRequestDto, callback));
                return;
            }

            Enqueue(expeditionStartRequestDto, callback);
        }

        private void OnExpeditionStartResponse(ExpeditionStartRequestDto request, ExpeditionStartResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("ExpeditionStart response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

        public void ClaimExpedition(Action<ClaimExpeditionResponseDto> callback, string characterId, string expeditionNameId)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }

            ClaimExpeditionRequestDto claimExpeditionRequestDto = CreateDto(new ClaimExpeditionRequestDto()
            {
                AccountId = AccountData.AccountId,
                CharacterId = characterId
            });
            m_logger.DebugFormat("ClaimExpedition request. AccountId: '{0}', CharacterId: '{1}'",
                claimExpeditionRequestDto.AccountId,
                claimExpeditionRequestDto.CharacterId);

            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(claimExpeditionRequestDto, callback));
                return;
            }

            Enqueue(claimExpeditionRequestDto, callback);
        }

        private void OnClaimExpeditionResponse(ClaimExpeditionRequestDto request, ClaimExpeditionResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("ClaimExpedition response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

        public void ExpeditionUpdate(Action<ExpeditionUpdateResponseDto> callback, string characterId)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }

            ExpeditionUpdateRequestDto expeditionUpdateRequestDto = CreateDto(new ExpeditionUpdateRequestDto()
            {
                AccountId = AccountData.AccountId,
                CharacterId = characterId
            });
            m_logger.DebugFormat("ExpeditionUpdate request. AccountId: '{0}', CharacterId: '{1}'",
                expeditionUpdateRequestDto.AccountId,
                expeditionUpdateRequestDto.CharacterId);

            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(expeditionUpdateRequestDto, callback));
                return;
            }

            Enqueue(expeditionUpdateRequestDto, callback);
        }

        private void OnExpeditionUpdateResponse(ExpeditionUpdateRequestDto request, ExpeditionUpdateResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("ExpeditionUpdate response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

        /// <summary>
        /// leaderboardType is sent in the DTO and logged by enum name.
        /// </summary>
        public void LeaderboardTopRanks(Action<LeaderboardTopRanksResponseDto> callback, LeaderboardType leaderboardType, string characterId)
        {
            if (AccountData == null)
            {
                m_logger.Debug("You are not logged in!");
                return;
            }

            LeaderboardTopRanksRequestDto leaderboardTopRanksRequestDto = CreateDto(new LeaderboardTopRanksRequestDto()
            {
                AccountId = AccountData.AccountId,
                CharacterId = characterId,
                LeaderboardType = leaderboardType
            });
            m_logger.DebugFormat("LeaderboardTopRanks request. AccountId: '{0}', CharacterId: '{1}', LeaderboardType: '{2}'",
                leaderboardTopRanksRequestDto.AccountId,
                leaderboardTopRanksRequestDto.CharacterId,
                Enum.GetName(typeof(LeaderboardType), leaderboardType));

            if (m_isBusy)
            {
                m_requestQueue.Enqueue(() => Enqueue(leaderboardTopRanksRequestDto, callback));
                return;
            }

            Enqueue(leaderboardTopRanksRequestDto, callback);
        }

        private void OnLeaderboardTopRanksResponse(LeaderboardTopRanksRequestDto request, LeaderboardTopRanksResponseDto response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;

            m_logger.DebugFormat("LeaderboardTopRanks response is OK. Result: '{0}'", Enum.GetName(typeof(RESTResultEnum), response.Result));

            callback(response);

            CheckRequestQueue();
        }

        /// <summary>
        /// Has no login check, so it can run before Login. The store version sent is the argument,
        /// not the StoreVersion property. Unlike Ping, it still respects m_isBusy.
        /// </summary>
        public void GetVersionizedAssetList(Action<AssetInfoResponseDTO> callback, string threeFigureStoreVersion)
        {
			var assetInfoRequestDto = CreateDto(new AssetInfoRequestDTO
			{
                StoreVersion = threeFigureStoreVersion
			});
            m_logger.DebugFormat("GetVersionizedAssetList for store version {0}", threeFigureStoreVersion);

	        if (m_isBusy)
	        {
                m_requestQueue.Enqueue(() => Enqueue(assetInfoRequestDto, callback));
	            return;
	        }

            Enqueue(assetInfoRequestDto, callback);
        }

        private void OnAssetInfoResponse(AssetInfoRequestDTO request, AssetInfoResponseDTO response, bool timeout, int responseHttpStatus, Action<object> callback)
        {
            if (!ServerErrorHandling(request, response, timeout, responseHttpStatus, callback)) return;
        
            // A null AssetFilesMap is logged as count 0.
            m_logger.DebugFormat("AssetInfo: Result: '{0}', AssetFilesMap.Count: '{1}'", Enum.GetName(typeof(RESTResultEnum), response.Result), response.AssetFilesMap != null ? response.AssetFilesMap.Count : 0);

            callback(response);
                
            CheckRequestQueue();
        }

	    /// <summary>
	    /// Marks the client idle and, if anything is waiting, starts exactly one deferred request.
	    /// That request's Enqueue call sets m_isBusy again. Successful handlers call this at their
	    /// end. Because it is public, code that deals with a failed response can call it to let the
	    /// queue move on. The next request starts synchronously inside the current call stack.
	    /// </summary>
	    public void CheckRequestQueue()
	    {
	        // Cleared first, so the dequeued closure, which calls Enqueue, is what sets the flag
	        // again. With an empty queue, the client simply stays idle.
	        m_isBusy = false;
			if (m_requestQueue.Count > 0)
			{
				// Only the oldest closure runs now. The rest wait for the next CheckRequestQueue,
				// one per finished response.
				var nextRequest = m_requestQueue.Dequeue();
				if (nextRequest != null)
				{
					nextRequest();
				}
				
			}
	    }

        /// <summary>
        /// Drops every deferred request without running it or calling its callback, and marks the
        /// client idle. Requests already handed to the transport are not withdrawn by this.
        /// </summary>
        public void ResetRequestQueue()
        {
            m_isBusy = false;
            m_requestQueue.Clear();
        }

        /// <summary>
        /// Stamps the shared request fields onto a DTO and returns the same instance, so callers
        /// can wrap an object initializer in it. Before login, UserToken is string.Empty. The
        /// timestamp comes from m_timingService at build time, so a DTO queued behind a busy
        /// request carries the time it was created, not the time it is sent.
        /// </summary>
        private TRequest CreateDto<TRequest>(TRequest dto) where TRequest : BaseRequestDTO
        {
			dto.UserToken = AccountData != null ? AccountData.Usertoken : string.Empty;
            dto.Timestamp = m_timingService.GetCurrentTimestamp();
            dto.ClientVersion = ClientVersion;
            // Application.platform is Unity's RuntimePlatform enum. Its name, for example Android,
            // becomes PlatformName.
            dto.PlatformName = Application.platform.ToString();
            return dto;
        }

        /// <summary>
        /// Sends a request immediately; it never checks m_isBusy, which is left to its callers.
        /// Order: mark busy, build headers, park the callback with the type's listener, then hand
        /// the DTO to the transport. priority and persist pass through unchanged. The wrapper casts
        /// the handler's object back to TCallback, so a handler must pass a value of that type or
        /// the cast throws InvalidCastException.
        /// </summary>
        public void Enqueue<TRequest, TCallback>(TRequest request, Action<TCallback> callback, int priority = 1, bool persist = false, Dictionary<string, string> additionalHeaders = null)
            where TRequest : BaseRequestDTO
        {
            m_isBusy = true;

            // A caller-supplied dictionary is used as is and gets the essential headers added to
            // it. AddEssentialHeaders uses Dictionary.Add, so the dictionary must not already
            // contain Accept-Encoding, User-Agent or, with compression on, Content-Encoding;
            // otherwise an ArgumentException is thrown.
            additionalHeaders = additionalHeaders ?? new Dictionary<string, string>();
            AddEssentialHeaders(ref additionalHeaders);

            Action<object, Action<object>> biFunc;
            // A request type without a registration is logged as an error but still sent below,
            // with no listener from this class waiting for its answer.
            if (!m_enqueueRequestDtOsAndCallbacks.TryGetValue(typeof(TRequest), out biFunc))
            {
                m_logger.ErrorFormat("No m_enqueueRequestDTOsAndCallbacks entry for type '{0}'", typeof(TRequest));
            }
            else
            {
                // With a null callback, nothing is parked with the listener and only a warning is
                // logged; the request itself is still sent.
                if (callback != null)
                {
                    // The typed callback is wrapped so the listener can store every callback as
                    // Action<object> regardless of the caller's type.
                    biFunc(request, o => callback((TCallback)o));
                }
                else
                {
                    m_logger.WarnFormat("No callback set for request '{0}'", typeof(TRequest));
                }
            }

            // The base URL is the same for all requests. The endpoint path and HTTP method were
            // tied to TRequest when the constructor registered it.
            m_webServiceClient.Enqueue(SACServerConfiguration.GameServerBaseUrl, additionalHeaders, priority, persist, request);
        }

        private partial class GenericResponseListener<TRequest, TResponse> : IChResponseListener<TResponse> where TRequest : BaseRequestDTO where TResponse : BaseResponseDTO, new()
        {
            /// <summary>
            /// Signature shared by every response handler in this class: the original request DTO,
            /// the typed response, whether the call timed out, the HTTP status and the caller's
            /// callback in its object-typed form. Each registered request type gets its own
            /// listener instance of the nested generic class.
            /// </summary>
            public delegate void WebRequestResponseHandler(TRequest request, TResponse response, bool isTimeout, int httpResponseCode, Action<object> responseCallback);

            /// <summary>
            /// The handler supplied at registration, one of the private On...Response methods of
            /// the outer class.
            /// </summary>
            private readonly WebRequestResponseHandler m_onResponse;
            private readonly ILogger m_logger;
            /// <summary>
            /// Requests and callbacks live in two parallel first-in-first-out queues.
            /// EnqueueRequest always adds to both together, so the Nth stored request lines up with
            /// the Nth stored callback.
            /// </summary>
            private readonly Queue<object> m_requests = new Queue<object>();
            private readonly Queue<Action<object>> m_responseCallbacks = new Queue<Action<object>>();

            public GenericResponseListener(WebRequestResponseHandler onResponse, ILogger logger)
            {
                m_onResponse = onResponse;
                m_logger = logger;
            }

            /// <summary>
            /// Reached through the map entry that Enqueue looks up. It stores the request and its
            /// callback as a pair and sends nothing itself.
            /// </summary>
            public void EnqueueRequest(object requestDto, Action<object> responseCallback)
            {
                m_requests.Enqueue(requestDto);
                m_responseCallbacks.Enqueue(responseCallback);
            }
        }

        /// <summary>
        /// Performs three registrations per request type. The transport learns which endpoint and
        /// HTTP method serve TRequest and which response type to expect. A new listener wrapping
        /// the handler joins the transport's response broadcaster. The listener's EnqueueRequest is
        /// stored under typeof(TRequest) for Enqueue. Dictionary.Add throws if TRequest was already
        /// registered.
        /// </summary>
        private void RegisterTypesCallbacksEndpointsFor<TRequest, TResponse>(string endpoint, HttpMethods httpMethods, GenericResponseListener<TRequest, TResponse>.WebRequestResponseHandler callback)
            where TRequest : BaseRequestDTO
            where TResponse : BaseResponseDTO, new()
        {
            m_webServiceClient.RegisterResponseTypeAndService<TRequest, TResponse>(endpoint, httpMethods);
            var genericResponseListener = new GenericResponseListener<TRequest, TResponse>(callback, m_logger);
            m_webServiceClient.ResponseBroadcaster.Register(genericResponseListener);
            m_enqueueRequestDtOsAndCallbacks.Add(typeof(TRequest), genericResponseListener.EnqueueRequest);
        }

        /// <summary>
        /// Always asks for gzip responses and adds an empty User-Agent. AddSignatureIfNecessary
        /// later sets its own User-Agent on the web request when an account is logged in.
        /// </summary>
        private void AddEssentialHeaders(ref Dictionary<string, string> headers)
        {
            headers.Add("Accept-Encoding", "gzip");
            headers.Add("User-Agent", string.Empty);

            // Content-Encoding gzip is announced only when
            // DIContainerConfiguration.UseCompressedWebRequests is on. The body itself is not
            // compressed in this method.
            if(DIContainerConfiguration.UseCompressedWebRequests)
                headers.Add("Content-Encoding", "gzip");
        }

        /// <summary>
        /// Gate at the top of every response handler: it returns true only for a non-null response
        /// that did not time out and whose Result is SUCCESS. Each failure goes to
        /// ControllerContainer.ServerErrorHandler with the request and the caller's callback.
        /// Returning false makes the handler stop before CheckRequestQueue. Checks run in this
        /// order: timeout, null response, result code.
        /// </summary>
        private bool ServerErrorHandling<TRequest, TResponse>(TRequest request, TResponse response, bool timeout, int responseHttpStatus, Action<object> callback) where TResponse : BaseResponseDTO where TRequest : BaseRequestDTO
        {
            if (timeout)
            {
                m_logger.ErrorFormat("'{0}': Response has a timeout!", typeof (TResponse).Name);
                // Returns false right away. The failure is reported only when the connectivity
                // check invokes its callback, and either answer reports ERR_GENERAL with no
                // localisation id.
                m_connectionChecker.CheckInternetConnection(available =>
                {
                    if (available) ControllerContainer.ServerErrorHandler.HandleServerError(RESTResultEnum.ERR_GENERAL, null, request, callback);
                    else ControllerContainer.ServerErrorHandler.HandleServerError(RESTResultEnum.ERR_GENERAL, null, request, callback);
                });             
                return false;
            }
            // A missing response without a timeout is also treated as ERR_GENERAL, with no
            // localisation id.
            if (response == null)
            {
                m_logger.ErrorFormat("'{0}': Response is null!", typeof (TResponse).Name);
                ControllerContainer.ServerErrorHandler.HandleServerError(RESTResultEnum.ERR_GENERAL, null, request, callback);
                return false;
            }
            // Example: a response whose Result is anything but SUCCESS is passed on with its own
            // result code and ErrorLocaIdent. The calling handler then returns before invoking its
            // callback or draining the queue.
            if (response.Result != RESTResultEnum.SUCCESS)
            {
                ControllerContainer.ServerErrorHandler.HandleServerError(response.Result, response.ErrorLocaIdent, request, callback);
                m_logger.DebugFormat("Error: Response Result: {0}", Enum.GetName(typeof (RESTResultEnum), response.Result));
                return false;
            }

	        // Only successful responses adjust the client/server time difference, using the
	        // server's Timestamp. Failed or timed-out responses leave it unchanged.
	        DIContainer.TimingService.UpdateClientServerTimeDifference(response.Timestamp);
            return true;
        }

        // Used to add an authentication signature to the request.
        private void AddSignatureIfNecessary(IChWebRequest request)
        {
            var webRequestUrl = request.Url;

            var signatureService = new SignatureService(m_logger);

            // Without a logged-in account, the request goes out unsigned. Before the first
            // successful Login, this covers Ping, the maintenance check, the asset list and Login
            // itself.
            if (AccountData == null)
                return;

            // the standard user agent would mess with our signatures
            request.Headers.Remove("User-Agent");
            // Replaces any User-Agent already present with the fixed value. That value then
            // becomes part of the headers given to the signature.
            request.Headers.Add("User-Agent", "x");

            var uri = new Uri(webRequestUrl);
            var host = uri.GetLeftPart(UriPartial.Authority);

            // The signature inputs are the HTTP method, the server API version, the request
            // headers, the UTF-8 decoded body (an empty string when there is no body), the user
            // token and the key constant from Keys. A fixed local host URI, an empty string and an
            // empty dictionary take the remaining places, so the request's actual URL is not among
            // the inputs.
            signatureService.AddSignature(
                new Uri("http://localhost"),
                request.HttpMethod.ToString(),
                string.Empty,
                SACServerConfiguration.ThreeFigureServerApiVersion,
                request.Headers,
                new Dictionary<string,string>(),
                request.PostData != null ? Encoding.UTF8.GetString(request.PostData) : string.Empty,
                AccountData.Usertoken,
                Keys.Secret);
        }

	}
}
