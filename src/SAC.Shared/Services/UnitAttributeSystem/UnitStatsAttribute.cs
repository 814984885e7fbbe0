using System;
using System.Collections.Generic;
using SAC.Shared.Enums;

namespace SAC.Shared.Services.UnitAttributeSystem
{
	public class UnitStatsAttribute
	{
		private const float RatingBase = 100f;
		private const float RatingPerLevel = 20f;

		private readonly Dictionary<string, AttributeModifier> m_modifiers = new Dictionary<string, AttributeModifier>();
		private readonly AttributeCapType m_capType;
		private readonly float m_capValue;
		private Action<float> m_changeValueAction;

		public UnitStatsAttribute(AttributeCapType capType, float capValue)
		{
			m_capType = capType;
			m_capValue = capValue;
		}

		public void SetChangeValueAction(Action<float> changeValueAction)
		{
			m_changeValueAction = changeValueAction;
		}

		public void AddAttributeModifier(string name, AttributeModifier modifier)
		{
			float oldValue = GetAttributeValueWithoutCap();
			m_modifiers[name] = modifier;
			NotifyChange(oldValue);
		}

		public void RemoveAttributeModifier(string name)
		{
			float oldValue = GetAttributeValueWithoutCap();
			if (m_modifiers.Remove(name))
			{
				NotifyChange(oldValue);
			}
		}

		public float GetAttributeValue(float baseValue = 0f, int opponentLevel = -1, float additionalFlat = 0f, float additionalPercent = 1f)
		{
			float value = GetAttributeValueWithoutCap(baseValue, additionalFlat, additionalPercent);
			if (opponentLevel < 0)
			{
				return value;
			}
			float percentage = value <= 0f ? 0f : value / (value + RatingBase + RatingPerLevel * opponentLevel);
			if (m_capType != AttributeCapType.Ignore && percentage > m_capValue)
			{
				percentage = m_capValue;
			}
			return percentage;
		}

		public float GetAttributeValueWithoutCap(float baseValue = 0f, float additionalFlat = 0f, float additionalPercent = 1f)
		{
			float flat = baseValue + additionalFlat;
			float additivePercent = 0f;
			float multiplier = additionalPercent;
			foreach (AttributeModifier modifier in m_modifiers.Values)
			{
				switch (modifier.ModifierType)
				{
					case AttributeModifierType.Flat:
					case AttributeModifierType.FlatIncrease:
						flat += modifier.Value;
						break;
					case AttributeModifierType.PercentileIncreaseAdditive:
						additivePercent += modifier.Value;
						break;
					case AttributeModifierType.Percent:
						multiplier *= modifier.Value;
						break;
				}
			}
			return flat * (1f + additivePercent) * multiplier;
		}

		private void NotifyChange(float oldValue)
		{
			float newValue = GetAttributeValueWithoutCap();
			if (m_changeValueAction != null && oldValue > 0f && newValue != oldValue)
			{
				m_changeValueAction(newValue / oldValue);
			}
		}
	}
}
