/*
 * Lets the player pick up to a maximum number of allies from a friend list and hands the chosen
 * list back through a callback. Initialize stores the limit, starting selection and callback, then
 * a deferred rebuild creates one blind per friend fetched from ControllerContainer.FriendData.
 * Each blind reports clicks to OnAllySelected, which toggles membership by account ID.
 * UpdateSelectedAlliesText then refreshes the counter and enables select buttons only while below
 * the limit. Confirming passes the list out and goes back on the UI stack.
 */
using System;
using System.Collections.Generic;
using TMPro;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Chimera.UI;
using UnityEngine;

/// <summary>
/// Script for the ally selection screen.
/// </summary>
public class AllySelectionUIScene : BaseUIScene {
	[SerializeField]
	private Transform m_allyBlindContainer;
	[SerializeField]
	private Transform m_allyBlindPrefab;
	[SerializeField]
	private TextMeshProUGUI m_txtSelectedAllies;
	[SerializeField]
	private TutorialStateHandler m_tutorialStateHandler;

	private int m_maxAllyAmount;

	private List<FriendBundleData> m_selectedFriends = new List<FriendBundleData>();
	private List<FriendBundleData> m_availableAllies;

	/// <summary>
	/// Blinds keyed by friend account ID. Only blinds in here get interactivity and selection-state
	/// updates.
	/// </summary>
	private readonly Dictionary<string, FriendlistBlind> m_allyBlindInstances = new Dictionary<string, FriendlistBlind>();

	private Action<List<FriendBundleData>> m_selectionCallback;

	private BattlePreparationUIScene m_battlePreparationUiScene {
		get {
			return m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>();
		}
	}

	protected override void Awake() {
		base.Awake();

		m_root.Registry.AddMonoBehaviour<AllySelectionUIScene>( this );
	}

	/// <summary>
	/// The caller's list is stored itself, not copied, so selections made here change that same
	/// list. A null or empty list makes the deferred rebuild start from an empty selection.
	/// </summary>
	public void Initialize( int maxAllyAmount, List<FriendBundleData> selectedAllies, Action<List<FriendBundleData>> selectionCallback ) {
		m_maxAllyAmount = maxAllyAmount;
		this.m_selectionCallback = selectionCallback;

		m_selectedFriends = selectedAllies ?? new List<FriendBundleData>();

		InitializeFriends( selectedAllies == null || selectedAllies.Count < 1 );

		UpdateSelectedAlliesText();
	}

	private void InitializeFriends( bool clearSelectedFriends = false ) {
		// Old blinds are destroyed and the dictionary emptied inside a delayed callback. Friends
		// are requested only once this object is enabled, so new blinds arrive asynchronously
		// through InitializeFriendBlinds.
		m_root.CallDelayed( new WaitForEndOfFrame(), () => {
			// Remove old blind instances
			for( int i = m_allyBlindContainer.childCount - 1; i >= 0; i-- ) {
				m_root.ReparentAndDestroy( m_allyBlindContainer.GetChild( i ).gameObject, 0f );
			}

			if( clearSelectedFriends && m_selectedFriends != null ) {
				m_selectedFriends.Clear();
			}

			m_allyBlindInstances.Clear();

			m_root.WaitForGameObjectEnabled( gameObject, () => {
				StartCoroutine( ControllerContainer.FriendData.GetAllySelectionFriendlist( 4, InitializeFriendBlinds ) );
			} );
		} );
	}

	private void InitializeFriendBlinds( List<FriendBundleData> friends ) {
		if( friends != null && friends.Count > 0 ) {
			int siblingIndex = 0;
			foreach( FriendBundleData friendData in friends ) {
				if( siblingIndex >= friends.Count ) {
					break;
				}

				// SetParent keeps world scale by default, so local scale is reset to one after
				// parenting.
				Transform defaultTransform = Instantiate( m_allyBlindPrefab );
				defaultTransform.transform.SetParent( m_allyBlindContainer );
				defaultTransform.transform.localScale = Vector3.one;

				FriendlistBlind allyBlind = defaultTransform.GetComponent<FriendlistBlind>();
				// An instance without FriendlistBlind stays in the container but gets no data,
				// dictionary entry or tutorial name.
				if( allyBlind == null ) {
					continue;
				}

				if( friendData != null ) {
					allyBlind.InitializeInAllySelection( friendData, OnAllySelected, OnAllyRemoved );
				}

				// Save reference
				if( friendData != null && !m_allyBlindInstances.ContainsKey( friendData.CharacterBundle.AccountId ) ) {
					// For a duplicate account ID the first blind stays tracked; the later one is
					// shown but not updated.
					m_allyBlindInstances.Add( friendData.CharacterBundle.AccountId, allyBlind );
				}

				// Set id name and add to tutorial
				siblingIndex++;
				// Names are 1-based in list order, so the first usable blind's button becomes
				// AllySelectButton_1 before it is registered with the tutorial handler.
				allyBlind.SelectButton.gameObject.name = "AllySelectButton_" + siblingIndex;
				m_tutorialStateHandler.AddTutorialElement( allyBlind.SelectButton.gameObject );

			}

			ControllerContainer.SocialData.UpdateAchievementServiceAvatars();
		}

		// Runs even for a null or empty friend list, so the counter text is still set.
		RefreshAllyBlindStates();
		UpdateSelectedAlliesText();
	}

	private void UpdateSelectedAlliesText() {
		if( m_txtSelectedAllies != null ) {
			m_txtSelectedAllies.text = string.Format( DIContainer.LocaService.Tr( "menu_allyselection_txt_allyamount" ), m_selectedFriends != null ? m_selectedFriends.Count : 0, m_maxAllyAmount );
		}

		// Update blind interactivity states
		bool allAlliesSelected = m_selectedFriends != null && m_selectedFriends.Count < m_maxAllyAmount;
		// Buttons stay interactable only while fewer than m_maxAllyAmount friends are selected.
		// With a limit of 3, two selections keep them enabled and a third disables them all.
		foreach( FriendlistBlind blind in m_allyBlindInstances.Values ) {
			blind.SetSelectButtonInteractable( allAlliesSelected );
		}
	}

	public void RefreshAllyBlindStates() {
		if( m_allyBlindInstances == null ) {
			return;
		}

		foreach( FriendlistBlind blind in m_allyBlindInstances.Values ) {
			blind.UpdateSelectButtonState( m_selectedFriends );
			blind.RefreshButtonState();
		}
	}

	public void OnAllySelected( FriendBundleData selectedFriendBundleData ) {
		if( m_selectedFriends == null ) {
			return;
		}

		// Clicking a selected friend removes it, and an unselected one is added only if a slot is
		// free. With a limit of 2 and two selected, a third click changes nothing.
		if( m_selectedFriends.Exists( friendDataCollection => friendDataCollection.CharacterBundle.AccountId == selectedFriendBundleData.CharacterBundle.AccountId ) ) {
			int id = m_selectedFriends.FindIndex( friendDataCollection => friendDataCollection.CharacterBundle.AccountId == selectedFriendBundleData.CharacterBundle.AccountId );
			m_selectedFriends.RemoveAt( id );
		} else if( m_selectedFriends.Count < m_maxAllyAmount && !m_selectedFriends.Exists( friendDataCollection => friendDataCollection.CharacterBundle.AccountId == selectedFriendBundleData.CharacterBundle.AccountId ) ) {
			m_selectedFriends.Add( selectedFriendBundleData );
		}

		UpdateSelectedAlliesText();
	}

	public void OnRefreshAlly( FriendBundleData friendData, Action<bool> onRefreshSuccessfulCallback ) {
		// Without this balancing entry the method returns and onRefreshSuccessfulCallback is never
		// called.
		var data = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>( "RefreshFriendCharacter" );

		if( data == null ) {
			return;
		}

		float playerCurrency = 0;
		bool isCharacterFree = false;

		KeyValuePair<InventorySubType, float> usedCurrency = DIContainer.ShopHelper.GetPrice( m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted(), data, default( KeyValuePair<InventorySubType, float> ), friendData.RefreshFriendCharacterAmount, out isCharacterFree );

		// On missing currency, this state is popped and a one-shot listener reopens ally selection
		// when battle preparation finishes its add transition. RemoveAllListeners clears every
		// listener on that event.
		if( !ControllerContainer.ShopData.HasPlayerEnoughCurrency( usedCurrency, out playerCurrency ) ) {
			DIContainer.PopupService.DisplayMissingCurrencyPopup( usedCurrency, playerCurrency,
		DIContainer.LocaService.Tr( "shopoffer_refresh_ally_selection" ), "Menu_BattlePreparation" );

			m_uiRoot.RemoveUiState();

			// Redirect to ally selection after returning to battle preparation
			UIChild battlePrepUiChild = m_uiRoot.GetUiChildForState( "Menu_BattlePreparation" );
			if( battlePrepUiChild != null ) {
				battlePrepUiChild.AddFinished.AddListener( () => {
					battlePrepUiChild.AddFinished.RemoveAllListeners();
					m_battlePreparationUiScene.CharacterSelection.ShowAllySelection();
				} );
			}

			return;
		}

		// The friend's account ID is sent as the AccountId trigger argument. The result is
		// reported only through the callback.
		ControllerContainer.ShopData.BuyShopOffer( data.NameId, onRefreshSuccessfulCallback, new Dictionary<FunctionTriggerType, string[]>() {
			{ FunctionTriggerType.AccountId, new string[] { friendData.CharacterBundle.AccountId } }
		} );
	}

	public void OnConfirmPressed() {
		if( m_selectionCallback != null ) {
			// The callback receives the live selection list, not a copy.
			m_selectionCallback( m_selectedFriends );
		}

		OnBackButtonPressed();
	}

	public void OnClearPressed() {
		m_selectedFriends.Clear();

		foreach( FriendlistBlind blind in m_allyBlindInstances.Values ) {
			blind.Unselect();
		}

		RefreshAllyBlindStates();

		UpdateSelectedAlliesText();
	}

	private void OnAllyRemoved( FriendBundleData friendData ) {
		if( friendData != null && m_allyBlindInstances != null ) {
			// Only stops tracking the blind; a selected friend stays in m_selectedFriends.
			m_allyBlindInstances.Remove( friendData.CharacterBundle.AccountId );
		}
	}

	private void CloseThisUi() {
		// Remove current ui state from stack
		m_uiRoot.RemoveUiState();
	}
}
