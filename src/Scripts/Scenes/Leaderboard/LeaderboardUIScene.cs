/*
 * Hosts the leaderboard screen with three ranking panels (power, PvP and master) and the toggles
 * and animators that switch between them. Initialize creates the panels' element pools and loads
 * the requested category. Start hooks the UI child's add events, so each time the screen is added
 * the hero is shown in the PvP arena setup and the toggles are resynced to the requested category.
 * Category switches are ignored until the add has finished; after that they load the new panel,
 * and its callback hides the old animator and shows the new one. Closing unloads all pools and
 * returns to camp.
 */
using Chimera.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardUIScene : BaseUIScene
{
	/// <summary>
	/// Inspector-configured link between one category state and its toggle, animator and root
	/// object; lookups in this class find entries by LeaderboardUiState.
	/// </summary>
	[Serializable]
	private class LeaderboardUICategory
	{
		public LeaderboardUiState LeaderboardUiState;
		public Animator CategoryAnimator;
		public AnimatedToggle CategoryToggle;
		public GameObject CategoryRoot;
	}

	[SerializeField]
	private List<LeaderboardUICategory> m_leaderboardUiCategories;

	[SerializeField]
	public PvPCategoryRankings m_powerRankings;

	[SerializeField]
	public PvPCategoryRankings m_pvpRankings;

	[SerializeField]
	public PvPCategoryRankings m_masterRankings;

	private string m_lastSceneName;

	/// <summary>
	/// The category last requested, which may still be loading, as opposed to
	/// m_currentDisplayedLeaderboardUiState, which only changes once that category's initialization
	/// callback has run.
	/// </summary>
	private LeaderboardUiState m_leaderboardUiStateToDisplay;

	private LeaderboardUiState m_currentDisplayedLeaderboardUiState;

	/// <summary>
	/// Stays false until the first AddFinished; GoToLeaderboardCategory does nothing before that.
	/// </summary>
	private bool m_togglesActivated;

	/// <summary>
	/// Looked up in the registry on every access and may be null, which EnableCharacterDisplay
	/// checks.
	/// </summary>
	private CharacterSlotHandler m_characterSlotHandler => m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();

	protected override void Awake()
	{
		base.Awake();
		m_root.Registry.AddMonoBehaviour(this);
	}

	protected override void Start()
	{
		base.Start();
		// These listeners run on every add of the UI child, not just the first, so the toggle
		// state is rechecked each time the screen opens.
		m_uiChild.AddStarted.AddListener(VerifyUiStateWhenEnabled);
		m_uiChild.AddStarted.AddListener(EnableCharacterDisplay);
		m_uiChild.AddFinished.AddListener(delegate
		{
			m_togglesActivated = true;
		});
	}

	public void EnableCharacterDisplay()
	{
		if (m_characterSlotHandler != null)
		{
			m_characterSlotHandler.SetSetupActive(ScreenType.PvPArena, true);
			m_characterSlotHandler.ReparentCharacter(CharacterType.Hero, ScreenType.PvPArena);
		}
	}

	public void Initialize(LeaderboardUiState leaderboardUiState, Action onLeaderboardUiInitializedCallback, string lastSceneName = null)
	{
		// Uses the displayed state from before this call, so the toggle of the previously shown
		// category is switched on first.
		LeaderboardUICategory leaderboardUICategory = m_leaderboardUiCategories.Find((LeaderboardUICategory leaderboardUiCategory) => leaderboardUiCategory.LeaderboardUiState == m_currentDisplayedLeaderboardUiState);
		leaderboardUICategory.CategoryToggle.isOn = true;
		// A null or empty name keeps the scene name stored earlier.
		if (!string.IsNullOrEmpty(lastSceneName))
		{
			m_lastSceneName = lastSceneName;
		}
		// Both states are set equal, so the callback of this first load triggers Show but no Hide.
		m_leaderboardUiStateToDisplay = leaderboardUiState;
		m_currentDisplayedLeaderboardUiState = leaderboardUiState;
		InitializePrefabs();
		InitializeLeaderboardCategory(m_leaderboardUiStateToDisplay, onLeaderboardUiInitializedCallback);
	}

	private void InitializePrefabs()
	{
		m_powerRankings.IntializeRankElementObjectPool();
		m_pvpRankings.IntializeRankElementObjectPool();
		m_masterRankings.IntializeRankElementObjectPool();
	}

	private void UnloadPrefabs()
	{
		m_powerRankings.UnloadRankElementObjectPool();
		m_pvpRankings.UnloadRankElementObjectPool();
		m_masterRankings.UnloadRankElementObjectPool();
		// A forced collection followed by UnloadUnusedAssets lets assets referenced only by the
		// released pool elements be freed.
		GC.Collect();
		Resources.UnloadUnusedAssets();
	}

	private void InitializeLeaderboardCategory(LeaderboardUiState leaderboardUiState, Action onInitializeFinishedCallback)
	{
		switch (leaderboardUiState)
		{
		case LeaderboardUiState.Power:
			m_powerRankings.Initialize(onInitializeFinishedCallback, SAC.Shared.Enums.LeaderboardType.PowerRanking);
			break;
		case LeaderboardUiState.PvP:
			m_pvpRankings.Initialize(onInitializeFinishedCallback, SAC.Shared.Enums.LeaderboardType.PvpRanking);
			break;
		case LeaderboardUiState.Master:
			m_masterRankings.Initialize(onInitializeFinishedCallback, SAC.Shared.Enums.LeaderboardType.MasterRanking);
			break;
		default:
			// Any state outside the three handled ones, such as an out-of-range int cast in
			// GoToLeaderboardCategory, throws here.
			throw new ArgumentOutOfRangeException("leaderboardUiState", leaderboardUiState, null);
		}
	}

	private void VerifyUiStateWhenEnabled()
	{
		// Coroutines cannot be started on an inactive GameObject, so the check waits until this
		// object is enabled.
		base.m_root.WaitForGameObjectEnabled(base.gameObject, delegate
		{
			StartCoroutine(VerifyCorrectUiState(m_leaderboardUiStateToDisplay));
		});
	}

	private IEnumerator VerifyCorrectUiState(LeaderboardUiState leaderboardUiState)
	{
		// All toggles are cleared first and the target one is turned on only after the frame ends,
		// so only the requested category's toggle ends up on.
		foreach (LeaderboardUICategory pvpUiCategory in m_leaderboardUiCategories)
		{
			if (pvpUiCategory.CategoryToggle != null)
			{
				pvpUiCategory.CategoryToggle.isOn = false;
			}
		}
		LeaderboardUICategory activeLeaderboardUiCategoryUiCategory = m_leaderboardUiCategories.Find((LeaderboardUICategory leaderboardUiCategory) => leaderboardUiCategory.LeaderboardUiState == leaderboardUiState);
		if (activeLeaderboardUiCategoryUiCategory != null)
		{
			yield return new WaitForEndOfFrame();
			if (!activeLeaderboardUiCategoryUiCategory.CategoryToggle.isOn)
			{
				activeLeaderboardUiCategoryUiCategory.CategoryToggle.isOn = true;
			}
			// The SetActive trigger fires only when the category root is still inactive and its
			// animator's Show flag is not already set.
			if (!activeLeaderboardUiCategoryUiCategory.CategoryRoot.activeInHierarchy && !activeLeaderboardUiCategoryUiCategory.CategoryAnimator.GetBool("Show"))
			{
				activeLeaderboardUiCategoryUiCategory.CategoryAnimator.SetTrigger("SetActive");
			}
		}
	}

	public void GoToLeaderboardCategory(int leaderboardUiStateId)
	{
		if (m_togglesActivated)
		{
			// The int comes from the UI and is cast straight to the enum.
			m_leaderboardUiStateToDisplay = (LeaderboardUiState)leaderboardUiStateId;
			InitializeLeaderboardCategory(m_leaderboardUiStateToDisplay, OnUiSubstateInitializedCallback);
		}
	}

	private void OnUiSubstateInitializedCallback()
	{
		LeaderboardUICategory leaderboardUICategory = m_leaderboardUiCategories.Find((LeaderboardUICategory leaderboardUiCategory) => leaderboardUiCategory.LeaderboardUiState == m_currentDisplayedLeaderboardUiState);
		// The old category is hidden only when it differs from the new one, so reselecting the
		// current category just replays Show.
		if (leaderboardUICategory != null && leaderboardUICategory.CategoryAnimator != null && m_currentDisplayedLeaderboardUiState != m_leaderboardUiStateToDisplay)
		{
			leaderboardUICategory.CategoryAnimator.SetTrigger("Hide");
		}
		LeaderboardUICategory categoryToDisplay = m_leaderboardUiCategories.Find((LeaderboardUICategory pvpUiCategory) => pvpUiCategory.LeaderboardUiState == m_leaderboardUiStateToDisplay);
		if (categoryToDisplay != null && categoryToDisplay.CategoryAnimator != null)
		{
			categoryToDisplay.CategoryAnimator.SetTrigger("Show");
		}
		// Recorded last, after the animators are triggered, so the lookup above still finds the
		// previous category.
		m_currentDisplayedLeaderboardUiState = m_leaderboardUiStateToDisplay;
	}

	public void CloseLeaderboardUI()
	{
		UnloadPrefabs();
		m_root.SACUiLoader.GoBackToCamp();
	}

	public UIChild GetLeaderboartdUiChild()
	{
		return m_uiChild;
	}
}
