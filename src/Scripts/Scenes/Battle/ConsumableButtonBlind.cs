/*
 * Drives one battle button for an equipped consumable. Initialize reads the inventory entry and
 * its balancing data and shows the icon and count. RefreshVisuals keeps the cooldown fill,
 * countdown text and amount label in step with the ConsumableBase state. A press must pass the
 * wave, initialization, stock, cooldown and per-impact checks; then
 * ConsumableBase.TryUseConsumable runs and the use callback gets the database id. Each press that
 * passes lowers both the local count and the shared InventoryData.Value, then either clears the
 * button at zero or starts RunCooldownCoroutine. Update toggles interactability as the game state
 * enters or leaves the wait for the next wave.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsumableButtonBlind : MonoBehaviour
{
	#region SerializeFields

	[SerializeField]
	private TextMeshProUGUI m_amountLabel;

	[SerializeField]
	private Image m_consumableImage;

	[SerializeField]
	private GameObject m_emptyState;

	[SerializeField]
	private Image m_cooldownImage;

	[SerializeField]
	private TextMeshProUGUI m_cooldownText;

	#endregion SerializeFields

	/// <summary>
	/// Local copy of the stack count. RefreshVisuals resyncs it from
	/// m_consumableInventoryData.Value, and OnButtonPressed lowers both values together.
	/// </summary>
	private int m_itemAmount;

	/// <summary>
	/// Full cooldown from balancing data. RefreshVisuals divides the remaining cooldown by it for
	/// the overlay fill, so 3 of 12 seconds left gives 0.25.
	/// </summary>
	private float m_fullCooldown;
	/// <summary>
	/// Marks the stack as empty. While no cooldown is running, this keeps the overlay fully filled.
	/// </summary>
	private bool m_arePotionsEmpty;

	private System.Action<string> m_onUseAction;

	private InventoryData m_consumableInventoryData;

	private ConsumablesBalancingData m_consumablesBalancingData;
	private string m_consumableNameId;
	private string m_consumableDatabaseId;

	public string ConsumableDatabaseId => m_consumableDatabaseId;

	private bool m_isButtonInitialized;

	/// <summary>
	/// Stops a second RunCooldownCoroutine from starting. OnDisable resets it because coroutines
	/// stop when the GameObject is deactivated, and a flag left true would block every later
	/// cooldown routine.
	/// </summary>
	private bool m_activeCooldownRoutine;

	private ConsumableBase m_consumableBase;

	private SACAssetProvider m_assetProvider;

	private Root m_root;

	private AnimatedButton m_animatedButton;

	private void Awake()
	{
		m_root = Root.Instance;
		m_animatedButton = GetComponent<AnimatedButton>();
	}

	private void Start()
	{
		// The provider is looked up in Start, not Awake, so Initialize (through InitializeIcon)
		// needs Start to have run first.
		m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
	}

	private void OnDisable()
	{
		m_activeCooldownRoutine = false;
	}

	private void Update()
	{
		// When Root.Instance is null, the button's interactability is left as it is.
		if (m_root == null)
		{
			return;
		}
		// Writes interactable only when it differs from the wanted state, keeping the button
		// disabled for the whole wait between waves and enabling it again afterwards.
		if (m_root.Gamestate.IsWaitingForNextWave && m_animatedButton.IsInteractable())
		{
			m_animatedButton.interactable = false;
		}
		else if (!m_root.Gamestate.IsWaitingForNextWave && !m_animatedButton.IsInteractable())
		{
			m_animatedButton.interactable = true;
		}
	}

	/// <summary>
	/// Resets the button for a new inventory entry. If no balancing data is found, it logs and
	/// returns before m_isButtonInitialized is set, so a failed first call leaves presses and
	/// refreshes doing nothing.
	/// </summary>
	public void Initialize(InventoryData consumableInventoryData, System.Action<string> onUseAction)
	{
		m_emptyState.SetActive(false);
		m_consumableImage.gameObject.SetActive(true);
		m_onUseAction = onUseAction;
		m_consumableInventoryData = consumableInventoryData;
		m_consumableDatabaseId = consumableInventoryData.Id;
		m_consumableNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(consumableInventoryData.Name);
		if (!string.IsNullOrEmpty(m_consumableNameId))
		{
			m_consumablesBalancingData = DIContainer.BalancingProvider.GetBalancingData<ConsumablesBalancingData>(m_consumableNameId);
		}
		if (m_consumablesBalancingData == null)
		{
			DebugLog.Error(GetType(), "Couldn't find ConsumablesBalancing for NameId: " + m_consumableNameId);
			return;
		}
		m_consumableBase = new ConsumableBase(consumableInventoryData.Name);
		m_fullCooldown = m_consumablesBalancingData.Cooldown;
		m_itemAmount = consumableInventoryData.Value;
		// A count of zero or less marks the stack as empty, and RefreshVisuals then calls
		// ClearBlind.
		m_arePotionsEmpty = m_itemAmount < 1;

		m_consumableImage.enabled = true;
		InitializeIcon();
		m_isButtonInitialized = true;
		RefreshVisuals();
	}

	/// <summary>
	/// Switches to the empty-slot look and clears the initialized flag. On a button that was never
	/// initialized, or is already cleared, it does nothing.
	/// </summary>
	public void ClearBlind()
	{
		if (!m_isButtonInitialized)
		{
			return;
		}
		m_consumableImage.enabled = false;
		m_amountLabel.text = "0";
		m_itemAmount = 0;
		m_isButtonInitialized = false;
		m_emptyState.SetActive(true);
		m_consumableImage.gameObject.SetActive(false);
	}

	private void InitializeIcon()
	{
		Sprite sprite = null;
		// If the lookup fails, the image keeps the sprite it already had.
		if (m_assetProvider.TryGetInterfaceSprite(m_consumablesBalancingData.IconName, out sprite))
		{
			m_consumableImage.sprite = sprite;
			m_consumableImage.SetNativeSize();
		}
	}

	/// <summary>
	/// Returns silently when the cooldown image is unassigned or the button is not initialized, and
	/// logs an error when a label is missing.
	/// </summary>
	public void RefreshVisuals()
	{
		if (m_cooldownImage == null || !m_isButtonInitialized)
		{
			return;
		}
		if (m_amountLabel == null)
		{
			DebugLog.Error(GetType(), "Amount text has not been assigned!");
			return;
		}
		if (m_cooldownText == null)
		{
			DebugLog.Error(GetType(), "Cooldown text has not been assigned!");
			return;
		}
		// An empty stack with no running cooldown shows a full overlay. Otherwise the fill tracks
		// remaining over full cooldown, and the overlay shows only while cooling down.
		if (m_arePotionsEmpty && !m_consumableBase.IsOnCooldown())
		{
			m_cooldownImage.fillAmount = 1f;
			m_cooldownImage.enabled = true;
		}
		else
		{
			if (m_consumableBase != null && m_consumableBase.IsOnCooldown())
			{
				m_cooldownImage.fillAmount = m_consumableBase.GetCurrentCooldown() / m_fullCooldown;
			}
			// IsOnCooldown treats a missing ConsumableBase as cooling down, which keeps the
			// overlay on.
			m_cooldownImage.enabled = IsOnCooldown();
		}
		if (m_consumableInventoryData != null)
		{
			// Re-reading the shared InventoryData picks up changes made to the same entry by other
			// code.
			m_itemAmount = m_consumableInventoryData.Value;
		}
		if (m_itemAmount < 1)
		{
			ClearBlind();
			m_arePotionsEmpty = true;
		}
		else
		{
			m_amountLabel.text = m_itemAmount.ToString();
			if (!(m_cooldownText != null) || m_consumableBase == null)
			{
				return;
			}
			// Rounds to the nearest second: 0.4 seconds left gives 0 and hides the text, while 0.6
			// gives 1 and shows it.
			int cooldownSeconds = Mathf.RoundToInt(m_consumableBase.GetCurrentCooldown());
			m_cooldownText.gameObject.SetActive(cooldownSeconds > 0);
			if (cooldownSeconds > 0)
			{
				m_cooldownText.text = string.Empty + cooldownSeconds;
			}
		}
	}

	/// <summary>
	/// The use callback fires only when TryUseConsumable succeeds, but the count below is lowered
	/// whenever the checks above pass.
	/// </summary>
	public void OnButtonPressed()
	{
		if (m_root.Gamestate.IsWaitingForNextWave)
		{
			return;
		}
		if (!m_isButtonInitialized)
		{
			return;
		}
		if (m_itemAmount < 1 || IsOnCooldown() || !AllowConsumableUsage())
		{
			return;
		}
		if (m_consumableBase != null && m_consumableBase.TryUseConsumable())
		{
			m_onUseAction(m_consumableDatabaseId);
		}
		// With 2 left, a press leaves 1 and starts the cooldown routine. With 1 left, the count
		// reaches 0 and the button is cleared, so no cooldown routine runs.
		if (m_itemAmount <= 0)
		{
			return;
		}
		m_itemAmount--;
		// Also lowers the shared InventoryData, which RefreshVisuals reads back into m_itemAmount.
		m_consumableInventoryData.Value--;
		if (m_itemAmount < 1)
		{
			ClearBlind();
			m_arePotionsEmpty = true;
		}
		else
		{
			StartCoroutine(RunCooldownCoroutine());
			RefreshVisuals();
		}
	}

	/// <summary>
	/// Waits one frame per loop and refreshes on each frame unless the game is waiting for a wave
	/// or a sequence step. After the cooldown ends it refreshes once more, which hides the overlay
	/// and text. A start while another routine runs exits at once.
	/// </summary>
	public IEnumerator RunCooldownCoroutine()
	{
		if (m_activeCooldownRoutine)
		{
			yield break;
		}
		m_activeCooldownRoutine = true;
		if (m_consumableBase != null)
		{
			while (m_consumableBase.IsOnCooldown())
			{
				yield return null;
				if (!m_root.Gamestate.IsWaitingForNextWave && !m_root.Gamestate.IsWaitingForNextSequenceStep)
				{
					RefreshVisuals();
				}
			}
		}
		m_activeCooldownRoutine = false;
		RefreshVisuals();
	}

	/// <summary>
	/// Returns true when no ConsumableBase exists, so an uninitialized button counts as cooling
	/// down and OnButtonPressed ignores it.
	/// </summary>
	public bool IsOnCooldown()
	{
		bool result = true;
		if (m_consumableBase != null)
		{
			result = m_consumableBase.IsOnCooldown();
		}
		return result;
	}

	/// <summary>
	/// Blocks a use that would have no effect, checking impact names in order and acting on the
	/// first match. Revive needs a dead target, self-heal a hurt hero, friend heal a hurt target,
	/// ultimate fill a bar under 1000, and debuff removal a debuffed ally or a buffed enemy. Other
	/// impacts, or missing balancing data, allow the use.
	/// </summary>
	private bool AllowConsumableUsage()
	{
		if (m_consumablesBalancingData == null)
		{
			return true;
		}
		if (m_consumablesBalancingData.Impacts.Contains("ConsumablesRevive"))
		{
			// Only this lookup passes true as the last GetTargets argument. At least one target
			// must have zero health or less.
			List<GEUnit> targets = DIContainer.Targeting.GetTargets(m_consumablesBalancingData.TargetType, m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero, null, true);
			return targets.Where((GEUnit t) => t.Stats.CurrentHealth <= 0f).Count() > 0;
		}
		if (m_consumablesBalancingData.Impacts.Contains("ConsumableModerateHealSelf"))
		{
			GEUnit hero = m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero;
			return hero.Stats.CurrentHealth < hero.Stats.MaxHealth;
		}
		if (m_consumablesBalancingData.Impacts.Contains("ModerateHealFriends"))
		{
			List<GEUnit> targets = DIContainer.Targeting.GetTargets(m_consumablesBalancingData.TargetType, m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero, null, false);
			return targets.Where((GEUnit t) => t.Stats.CurrentHealth < t.Stats.MaxHealth).Count() > 0;
		}
		if (m_consumablesBalancingData.Impacts.Contains("ConsumablesFillUltimate"))
		{
			GEUnit hero = m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero;
			return hero.Stats.CurrentUltiloadAmount < 1000f;
		}
		if (m_consumablesBalancingData.Impacts.Contains("RemoveAllDebuffs"))
		{
			List<GEUnit> targets = DIContainer.Targeting.GetTargets(m_consumablesBalancingData.TargetType, m_root.Registry.GetMonoBehaviour<CoreGameplay>().Hero, null, false);
			if (targets.Count > 0)
			{
				foreach (GEUnit target in targets)
				{
					UnitParty party = target.Stats.Party;
					if ((party == UnitParty.Hero || party == UnitParty.Friend) && target.Stats.ActiveDebuffs.Count > 0)
					{
						return true;
					}
					if ((party == UnitParty.Monster || party == UnitParty.PvPEnemy) && target.Stats.ActiveBuffs.Count > 0)
					{
						return true;
					}
				}
			}
			return false;
		}
		return true;
	}
}
