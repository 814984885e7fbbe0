using SAC.Shared.BalancingData;
using UnityEngine;

public class ConsumableBase
{
	private readonly float m_cooldown;
	private float m_cooldownEndTime;

	public ConsumableBase(int consumableDatabaseId)
	{
		ConsumablesBalancingData consumablesBalancingData;
		if (DIContainer.BalancingProvider.TryGetBalancingData(DIContainer.BalancingProvider.DatabaseIdToNameId(consumableDatabaseId), out consumablesBalancingData))
		{
			m_cooldown = consumablesBalancingData.Cooldown;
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
		m_cooldownEndTime = Time.time + m_cooldown;
		return true;
	}
}
