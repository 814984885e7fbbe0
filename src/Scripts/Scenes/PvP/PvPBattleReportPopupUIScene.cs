/*
 * Lists the player's recent PvP results in a fixed set of list elements that are set up in the
 * scene. Initialize reverses the results, fills one element per result and hides any unused
 * elements. Results beyond the element count are logged as an error and not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Models;
using SAC.Shared.BalancingData;

public class PvPBattleReportPopupUIScene : Chimera.UI.BaseUIScene
{
	[SerializeField]
	private List<PvPBattleReportListElement> m_battleReportListElements;

	protected override void Awake()
	{
		base.Awake();
		m_root.Registry.AddMonoBehaviour<PvPBattleReportPopupUIScene>(this);
	}

	public void Initialize(List<PvpResultData> pvpResultDatas)
	{
		// The caller's list is reversed in place, so after this call the caller sees the new order
		// too.
		pvpResultDatas.Reverse();
		if(pvpResultDatas.Count > m_battleReportListElements.Count)
		{
			DebugLog.Error("More pvp result data that currently displayable is available, please instantiate more BattleReportListElements");
		}

		// The loop runs over the elements, not the results. With 5 elements and 3 results,
		// elements 0–2 are filled and shown, and elements 3 and 4 are hidden.
		for (int i = 0; i < m_battleReportListElements.Count; i++)
		{
			if(i < pvpResultDatas.Count)
				m_battleReportListElements[i].Initialize(pvpResultDatas[i]);

			m_battleReportListElements[i].gameObject.SetActive(i < pvpResultDatas.Count);
		}
	}

    public void CloseBattleReportPopup()
    {
        m_uiRoot.RemoveUiState();
    }

    public void OnCloseButtonPressed()
    {
        ControllerContainer.UiStack.Back();
    }
}
