/*
 * Hooks for the enemy introduction screen: they set the time scale, fill the enemy text from the
 * Battlefield, end the wave wait, and switch the UI back to combat.
 */
using System.Collections;
using Chimera.UI;
using TMPro;
using UnityEngine;

public class EnemyIntroductionUIScene : BaseUIScene
{
	#region SerializeFields

	[SerializeField]
	private TextMeshProUGUI m_enemyText;

	#endregion SerializeFields

	private Battlefield m_battleField;

	private void OnEnable()
	{
		if (m_root != null)
		{
			m_battleField = m_root.Registry.GetMonoBehaviour<Battlefield>();
		}
	}

	public void SetTimeScale(float timeScale)
	{
		// The camera animator runs on scaled time only at a time scale of 1, and on unscaled time
		// otherwise, so it keeps moving while the game is slowed.
		m_root.Registry.GetMonoBehaviour<CameraController>().m_animator.updateMode = ((timeScale == 1f) ? AnimatorUpdateMode.Normal : AnimatorUpdateMode.UnscaledTime);
		Time.timeScale = timeScale;
	}

	public void TriggerEnemyIntroductionSkill()
	{
		string enemyText = m_battleField.TriggerEnemyIntroductionSkill();
		if (!string.IsNullOrEmpty(enemyText))
		{
			m_enemyText.text = enemyText;
		}
		else
		{
			m_enemyText.text = string.Empty;
		}
	}

	public void StartNextWave()
	{
		m_root.Gamestate.IsWaitingForNextWave = false;
	}

	public void SwitchUIToBattle()
	{
		m_uiRoot.SwitchUiState("Menu_Combat");
		StartCoroutine(ContinueBattle());
	}

	/// <summary>
	/// Waits one frame after the UI switch, then enables the camera again, restarts consumable
	/// cooldowns and removes the RemoveFinished listeners.
	/// </summary>
	private IEnumerator ContinueBattle()
	{
		yield return null;
		m_root.Registry.GetMonoBehaviour<CameraController>().enabled = true;
		m_root.Registry.GetMonoBehaviour<BattleUIScene>().RestartAllConsumableCooldowns();
		m_uiChild.RemoveFinished.RemoveAllListeners();
	}
}
