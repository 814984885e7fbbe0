/*
 * Sets up the scroll and potion consumable buttons at each battle start and tallies what was used.
 * Awake registers the component and a battle-start action. That action waits until the object is
 * enabled and a Battlefield is registered, clears the tally, and initializes or clears each button
 * from the character's equipped inventory. Each button reports uses through AddToUsedConsumables,
 * and UpdateTempInventoryWithUsedConsumables later subtracts the tally from the consumable
 * inventory as a temporary change. TryActivateSkillImpact applies a consumable impact to its
 * targets and plays their effects.
 */
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class MenuConsumable : MonoBehaviour
{
	#region SerializeFields

	[SerializeField]
	private ConsumableButtonBlind m_scrollButton;

	[SerializeField]
	private ConsumableButtonBlind m_potionButton;

	#endregion SerializeFields

	private CoreGameplay m_coreGameplay;

	/// <summary>
	/// Number of uses per consumable database id in the current battle.
	/// </summary>
	private Dictionary<string, int> m_consumablesUsedThisBattle = new Dictionary<string, int>();

	private Root m_root => Root.Instance;

	public Dictionary<string, int> ConsumablesUsedThisBattle => m_consumablesUsedThisBattle;

	/// <summary>
	/// Looked up on every access, so the wait loop sees the Battlefield as soon as it is
	/// registered.
	/// </summary>
	private Battlefield m_battlefield => m_root.Registry.GetMonoBehaviour<Battlefield>();

	private void Awake()
	{
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour<MenuConsumable>(this);
			m_root.Gamestate.AddBattleStartAction(Initialize);
		}
	}

	/// <summary>
	/// Undoes both Awake registrations so a destroyed instance is not called at the next battle
	/// start.
	/// </summary>
	private void OnDestroy()
	{
		if (m_root != null)
		{
			m_root.Registry.RemoveMonoBehaviour<MenuConsumable>();
			m_root.Gamestate.RemoveBattleStartAction(Initialize);
		}
	}

	private void Initialize()
	{
		m_root.WaitForGameObjectEnabled(base.gameObject, delegate
		{
			StartCoroutine(WaitForBattlegroundLoaded());
		});
	}

	private IEnumerator WaitForBattlegroundLoaded()
	{
		while (m_battlefield == null)
		{
			// Polls once per frame until the Battlefield exists.
			yield return new WaitForEndOfFrame();
		}
		// Cleared before the buttons are set up, so the tally counts only uses from this battle.
		m_consumablesUsedThisBattle.Clear();
		if (m_scrollButton != null)
		{
			InventoryData equippedInventory = m_root.Character.GetEquippedInventory(InventorySubType.Scroll);
			if (equippedInventory != null)
			{
				m_scrollButton.Initialize(equippedInventory, AddToUsedConsumables);
			}
			else
			{
				m_scrollButton.ClearBlind();
			}
		}
		if (m_potionButton != null)
		{
			InventoryData equippedInventory = m_root.Character.GetEquippedInventory(InventorySubType.Potion);
			if (equippedInventory != null)
			{
				m_potionButton.Initialize(equippedInventory, AddToUsedConsumables);
			}
			else
			{
				m_potionButton.ClearBlind();
			}
		}
		// m_coreGameplay is set only after the buttons are set up, and until then
		// StartVfxForSkillImpact plays nothing.
		if (m_root != null)
		{
			m_coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		}
	}

	/// <summary>
	/// Hits each target once with factor 1 and no crit. Logs and returns false when targeting
	/// yields null or no targets. The last GetTargets argument is true only for a ConfuseEnemies
	/// impact.
	/// </summary>
	public bool TryActivateSkillImpact(SkillLogicImpact skillLogicImpact, ConsumablesBalancingData consumablesBalancingData)
	{
		List<GEUnit> targets = DIContainer.Targeting.GetTargets(consumablesBalancingData.TargetType, skillLogicImpact.Unit, null, skillLogicImpact.SkillImpactBalancing.ImpactType == ImpactType.ConfuseEnemies);
		if (targets == null || targets.Count < 1)
		{
			DebugLog.Error("Couldn't find targets for consumable impact: " + consumablesBalancingData.NameId);
			return false;
		}
		foreach (GEUnit target in targets)
		{
			skillLogicImpact.SingleHit(target, 1f, crit: false);
			if (skillLogicImpact.SkillImpactBalancing != null)
			{
				StartVfxForSkillImpact(target, skillLogicImpact.SkillImpactBalancing);
			}
		}
		return true;
	}

	private void StartVfxForSkillImpact(GEUnit target, SkillImpactBalancingData skillImpactBalancing)
	{
		string effectName = skillImpactBalancing.EffectName;
		VisualEffectPlayer visualEffectPlayer = m_root.Registry.GetComponent<VisualEffectPlayer>();
		// Effects play only while the hero is initialized and alive. The effect setting name is
		// the impact's EffectName with a "Vfx_" prefix.
		if (!(visualEffectPlayer == null) && m_coreGameplay != null && m_coreGameplay.Hero.IsInitialized && m_coreGameplay.Hero.Stats.CurrentHealth > 0f)
		{
			visualEffectPlayer.TryPlayEffectSetting(target.gameObject, "Vfx_" + effectName, VFXTrigger.Start, 0, null);
		}
	}

	/// <summary>
	/// Two calls with the same id leave a count of 2. Null or empty ids are ignored.
	/// </summary>
	public void AddToUsedConsumables(string consumableId)
	{
		if (!string.IsNullOrEmpty(consumableId))
		{
			if (m_consumablesUsedThisBattle.ContainsKey(consumableId))
			{
				m_consumablesUsedThisBattle[consumableId]++;
			}
			else
			{
				m_consumablesUsedThisBattle.Add(consumableId, 1);
			}
		}
	}

	/// <summary>
	/// For each tallied id that has an inventory entry, Value is lowered by the count (5 minus 2
	/// leaves 3) and applied as a temporary update. Ids with no entry are skipped, and the tally
	/// itself is kept.
	/// </summary>
	public void UpdateTempInventoryWithUsedConsumables()
	{
		if (m_consumablesUsedThisBattle.Count <= 0)
		{
			return;
		}
		foreach (KeyValuePair<string, int> usedConsumable in m_consumablesUsedThisBattle)
		{
			InventoryData inventory = m_root.Inventory.GetInventory(InventoryType.CONSUMABLE, usedConsumable.Key);
			if (inventory != null)
			{
				inventory.Value -= usedConsumable.Value;
				m_root.Inventory.GetInventoryContainerByType(InventoryType.CONSUMABLE).ApplyTempUpdate(ContentUpdateType.Change, inventory.Id, inventory);
			}
		}
	}
}
