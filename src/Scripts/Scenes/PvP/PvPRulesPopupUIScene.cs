/*
 * Shows the PvP daily rank rewards in a list of reward elements that are set up in the scene. Each
 * element is filled from the balancing entry at the same index, and unused elements are hidden.
 * Entries beyond the element count are not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.BalancingData;

public class PvPRulesPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private List<PvPRankRewardListElement> m_pvpRankRewardList;

	protected override void Awake()
	{
		base.Awake();
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour<PvPRulesPopupUIScene>(this);
		}
	}

	public void Intialize()
	{
		// The reward entries come from balancing data in the order the provider returns them, and
		// element i always shows entry i.
		List<DailyRankRewardBalancingData> dailyRankRewardList = DIContainer.BalancingProvider.GetBalancingDataProvider<DailyRankRewardBalancingData>().GetBalancingDataList();
		for (int i = 0; i < m_pvpRankRewardList.Count; i++)
		{
			if (i < dailyRankRewardList.Count)
				m_pvpRankRewardList[i].Intialize(dailyRankRewardList[i]);

			// Elements are switched on or off on every call, so a shorter reward list hides
			// elements left over from an earlier call.
			m_pvpRankRewardList[i].gameObject.SetActive(i < dailyRankRewardList.Count);
		}
	}

	public void ClosePvPRules()
	{
		m_uiRoot.RemoveUiState();
	}

    public void OnCloseButtonPressed()
    {
        ControllerContainer.UiStack.Back();
    }
}
