/*
 * Keeps an on-screen rich-text log of damage calculations in three stages, each appended by a
 * public Feed method that formats a DamageCalculationData record as a colored block. Awake
 * registers the component with Root's registry and subscribes to waiting-for-next-wave changes
 * when Root exists, then empties the log and hides the content panel. OnDestroy removes both
 * again. Entries pile up in one string until the waiting state turns false, which clears it.
 */
using TMPro;
using UnityEngine;

public class DebugDamageConsole : MonoBehaviour
{
	private Root m_root { get { return Root.Instance; } }

	[SerializeField] public GameObject m_content;
	[SerializeField] private TextMeshProUGUI m_txtDamageLog;

	void Awake()
	{
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour(this);
			m_root.Gamestate.AddWaitingForNextWaveChangedAction(WaitingForWaveAction);
		}

		// Clear console entries
		m_txtDamageLog.text = string.Empty;
		m_content.SetActive(false);
	}

	void OnDestroy()
	{
		if (m_root != null)
		{
			m_root.Registry.RemoveMonoBehaviour<DebugDamageConsole>();
			m_root.Gamestate.RemoveWaitingForNextWaveChangedAction(WaitingForWaveAction);
		}
	}

	private string GenerateDamageCalculationText(DamageCalculationData dmgData)
	{
		// Orange marks monster rows and green all others; the matching closing color tag is at the
		// end of the last format string.
		string colorPrefix = dmgData.IsMonster ? "<color=orange>" : "<color=green>";

		string message = colorPrefix + string.Format("Name: {0}, Impact: {1}, ScaleValue: {2}", dmgData.UnitType, dmgData.ImpactName, dmgData.ScaleValue) + "\n";
		// A NaN flat damage drops this part, so the second line then starts directly with " +
		// Attr".
		message += float.IsNaN(dmgData.BaseFlatDmg) ? string.Empty : string.Format("Flatdmg: {0:f}", dmgData.BaseFlatDmg);
		// For monsters the {3} placeholder is left out of the format string, so
		// CHBoostedAttackPowerValue is passed but not printed. string.Format ignores unused
		// arguments. The "f" specifier prints fixed-point numbers.
		message += string.Format(" + Attr {0:f} @ {1:f}% = {2:f} " + (dmgData.IsMonster ? string.Empty : "+ CHBoosts = {3:f} ") + "+ Buffs = {4:f} + Crit = {5:f}</color>", dmgData.AttributeValue, dmgData.PercentageValue, dmgData.BaseAttackPowerValue, dmgData.CHBoostedAttackPowerValue, dmgData.BuffedDmgValue, dmgData.AfterCritCalc);

		return message;
	}

	private string GenerateAdditionalCalculationText(DamageCalculationData dmgData)
	{
		string colorPrefix = dmgData.IsMonster ? "<color=orange>" : "<color=green>";
		string message = colorPrefix + string.Format("TargetName: {0}, Impact: {1}", dmgData.UnitType, dmgData.ImpactName) + "\n";
		// In this stage BaseFlatDmg and BaseAttackPowerValue carry the damage before and after the
		// additional attributes.
		message += string.Format("DamageBeforeAdding: {0:f}, DamageAfterAdding: {1:f}</color>", dmgData.BaseFlatDmg, dmgData.BaseAttackPowerValue);

		return message;
	}

	private string GenerateResistanceCalculationText(DamageCalculationData dmgData)
	{
		string colorPrefix = dmgData.IsMonster ? "<color=orange>" : "<color=green>";
		string message = colorPrefix + string.Format("Name: {0}, DamageType: {1}", dmgData.UnitType, dmgData.ImpactName) + "\n";
		// Here PercentageValue is the reduction percent and BaseAttackPowerValue the damage left
		// after it, for example 100 and 20% giving 80.
		message += string.Format("DamageBefore: {0:f}, - {1:f}% Reduction = {2:f}</color>", dmgData.BaseFlatDmg, dmgData.PercentageValue, dmgData.BaseAttackPowerValue);

		return message;
	}

	// ----- PUBLIC METHODS -----------------------

	public void FeedImpactDamage(DamageCalculationData dmgData)
	{
		// Appends rather than replaces, so every fed calculation stays visible until the next
		// clear.
		m_txtDamageLog.text += "\n----- 1. damage calculation -----\n" + GenerateDamageCalculationText(dmgData);
	}

	public void FeedDamageAfterAdditionals(DamageCalculationData dmgData)
	{
		m_txtDamageLog.text += "\n----- 2. adding additional attributes -----\n" + GenerateAdditionalCalculationText(dmgData);
	}

	public void FeedDamageAfterResistance(DamageCalculationData dmgData)
	{
		m_txtDamageLog.text += "\n----- 3. apply resistance -----\n" + GenerateResistanceCalculationText(dmgData);
	}

	// ----- PRIVATE METHODS -----------------------

	private void WaitingForWaveAction(bool isWaiting)
    {
		// The log is wiped only when waiting ends; a true value leaves it untouched.
		if (!isWaiting)
        {
			m_txtDamageLog.text = string.Empty;
		}
	}
}

/// <summary>
/// A plain carrier whose fields change meaning with the stage that prints it.
/// </summary>
public class DamageCalculationData
{
	public string UnitType { get; set; }
	public string ImpactName { get; set; }
	public float ScaleValue { get; set; }
	public bool IsMonster { get; set; }

	public float BaseFlatDmg { get; set; }
	public float PercentageValue { get; set; }
	public float AttributeValue { get; set; }
	public float BaseAttackPowerValue { get; set; }
	public float CHBoostedAttackPowerValue { get; set; }
	public float BuffedDmgValue { get; set; }
	public float AfterCritCalc { get; set; }
}
