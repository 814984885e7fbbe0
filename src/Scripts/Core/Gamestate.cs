using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class Gamestate
{
	private readonly List<Action> m_battleStartActions = new List<Action>();
	private readonly List<Action<bool>> m_waitingForNextWaveChangedActions = new List<Action<bool>>();
	private readonly Dictionary<string, float> m_timeScaleReasons = new Dictionary<string, float>();
	private bool m_isWaitingForNextWave = true;

	public int m_CurrentWave;
	public bool m_DisplayedDailyRewardPopupThisSession;
	public bool m_WorldChapterMapIsVisible = true;

	public BattleType CurrentBattleType { get; set; }
	public ChapterDifficulty CurrentDifficulty { get; set; }
	public int CurrentChapterId { get; set; }
	public string CurrentStageId { get; set; }
	public string CurrentDungeonId { get; set; }
	public List<InventoryData> CurrentStageLoot { get; set; }
	public UpgradeUIScene.Category LastUpgradeCategory { get; set; }
	public bool IsStartSequenceActive { get; set; }
	public bool IsWaitingForNextSequenceStep { get; set; }
	public bool IsAutoBattleActive { get; set; }
	public bool IsBossFightRunning { get; set; }
	public bool StoppedMusicThisBattle { get; set; }
	public FriendBundleData[] SelectedAllies { get; private set; }
	public Dictionary<string, string> SelectedFriendIds { get; private set; }

	public Gamestate()
	{
		ClearSelectedFriends();
	}

	public bool IsWaitingForNextWave
	{
		get { return m_isWaitingForNextWave; }
		set
		{
			if (m_isWaitingForNextWave == value)
			{
				return;
			}
			m_isWaitingForNextWave = value;
			foreach (Action<bool> action in m_waitingForNextWaveChangedActions.ToArray())
			{
				action(value);
			}
		}
	}

	public bool IsTestStage()
	{
		return !string.IsNullOrEmpty(CurrentStageId) && CurrentStageId.IndexOf("test", StringComparison.OrdinalIgnoreCase) >= 0;
	}

	public void AddBattleStartAction(Action action)
	{
		if (!m_battleStartActions.Contains(action))
		{
			m_battleStartActions.Add(action);
		}
	}

	public void RemoveBattleStartAction(Action action)
	{
		m_battleStartActions.Remove(action);
	}

	public void CallBattleStartActions()
	{
		foreach (Action action in m_battleStartActions.ToArray())
		{
			action();
		}
	}

	public void AddWaitingForNextWaveChangedAction(Action<bool> action)
	{
		if (!m_waitingForNextWaveChangedActions.Contains(action))
		{
			m_waitingForNextWaveChangedActions.Add(action);
		}
	}

	public void RemoveWaitingForNextWaveChangedAction(Action<bool> action)
	{
		m_waitingForNextWaveChangedActions.Remove(action);
	}

	public void AddTimeScaleReason(string reason, float timeScale)
	{
		m_timeScaleReasons[reason] = timeScale;
		UpdateTimeScale();
	}

	public void RemoveTimeScaleReason(string reason)
	{
		m_timeScaleReasons.Remove(reason);
		UpdateTimeScale();
	}

	public void SetSelectedFriendDatas(List<FriendBundleData> selectedFriends)
	{
		ClearSelectedFriends();
		if (selectedFriends == null)
		{
			return;
		}

		SelectedAllies = selectedFriends.ToArray();
		foreach (FriendBundleData friend in SelectedAllies)
		{
			if (friend != null && friend.CharacterBundle != null && friend.CharacterBundle.Character != null)
			{
				SelectedFriendIds[friend.CharacterBundle.AccountId] = friend.CharacterBundle.Character.CharacterId;
			}
		}
	}

	public FriendBundleData GetSelectedFriend(int index)
	{
		return index >= 0 && index < SelectedAllies.Length ? SelectedAllies[index] : null;
	}

	public void ClearSelectedFriends()
	{
		SelectedAllies = new FriendBundleData[0];
		SelectedFriendIds = new Dictionary<string, string>();
	}

	private void UpdateTimeScale()
	{
		float timeScale = 1f;
		foreach (float reasonTimeScale in m_timeScaleReasons.Values)
		{
			timeScale = Mathf.Min(timeScale, reasonTimeScale);
		}
		Time.timeScale = timeScale;
	}
}
