using SAC.Shared.BalancingData;
using UnityEngine;

public class ConsumableBase
{
	private readonly float m_cooldown;
	private readonly ConsumablesBalancingData m_consumablesBalancingData;
	private float m_cooldownEndTime;

	public ConsumableBase(int consumableDatabaseId)
	{
		if (DIContainer.BalancingProvider.TryGetBalancingData(DIContainer.BalancingProvider.DatabaseIdToNameId(consumableDatabaseId), out m_consumablesBalancingData))
		{
			m_cooldown = m_consumablesBalancingData.Cooldown;
		}
	}

	public bool IsOnCooldown()
	{
		return GetCurrentCooldown() > 0f;
	}

	public float GetCurrentCooldown()
	{
		return Mathf.Max(0f, m_cooldownEndTime - Time.time);
	}

	public bool TryUseConsumable()
	{
		if (IsOnCooldown())
		{
			return false;
		}
		MonoBehaviourRegistry registry = Root.Instance.Registry;
		foreach (string impact in m_consumablesBalancingData.Impacts)
		{
			registry.GetMonoBehaviour<MenuConsumable>().TryActivateSkillImpact(new SkillLogicImpact(impact, registry.GetMonoBehaviour<CoreGameplay>().Hero, registry.GetMonoBehaviour<Battlefield>(), 1), m_consumablesBalancingData);
		}
		m_cooldownEndTime = Time.time + m_cooldown;
		return true;
	}
}
