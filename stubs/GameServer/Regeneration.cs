// Game server stand-in: stamina and skill points that refill over time from the character's timers, kept as the client's timer items.
using System;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public class Regeneration
	{
		public static readonly Regeneration[] All =
		{
			new Regeneration(InventorySubType.Stamina, InventorySubType.StaminaGain, TimerType.StaminaRegeneration, "StaminaCap", "StaminaRefillTime"),
			new Regeneration(InventorySubType.SkillPoint, InventorySubType.SkillGain, TimerType.SkillPointRegeneration, "SkillPointCap", "SkillPointRefillTime")
		};

		private readonly InventorySubType m_currency;
		private readonly InventorySubType m_gain;
		private readonly TimerType m_timer;
		private readonly string m_cap;
		private readonly string m_refillTime;

		private Regeneration(InventorySubType currency, InventorySubType gain, TimerType timer, string cap, string refillTime)
		{
			m_currency = currency;
			m_gain = gain;
			m_timer = timer;
			m_cap = cap;
			m_refillTime = refillTime;
		}

		public static Regeneration Of(InventorySubType currency)
		{
			return Array.Find(All, r => r.m_currency == currency);
		}

		public static void Settle(CharacterData character, Balancing balancing)
		{
			foreach (Regeneration regeneration in All)
			{
				regeneration.Refill(character, balancing);
			}
		}

		public void Refill(CharacterData character, Balancing balancing)
		{
			InventoryData currency = character.Inventory.Find(i => i.Subtype == (int)m_currency && i.IsStackable());
			if (currency == null)
			{
				return;
			}
			long timer;
			if (!character.Timers.TryGetValue(m_timer, out timer))
			{
				timer = AccountState.Now;
			}
			int cap = Number(balancing, m_cap);
			int refillTime = Math.Max(1, Number(balancing, m_refillTime));
			if (currency.Value < cap)
			{
				int refill = (int)Math.Min((AccountState.Now - timer) / refillTime, cap - currency.Value);
				if (refill > 0)
				{
					currency.Value += refill;
					timer += (long)refill * refillTime;
				}
			}
			character.Timers[m_timer] = timer;
			InventoryData gain = character.Inventory.Find(i => i.Subtype == (int)m_gain);
			if (gain == null)
			{
				character.LastInventoryId++;
				gain = new InventoryData { Id = character.CharacterId + "_" + character.LastInventoryId, Name = currency.Name, Type = (int)Balancing.TypeOf(m_gain), Subtype = (int)m_gain };
				character.Inventory.Add(gain);
			}
			gain.Value = currency.Value;
		}

		public void Spending(CharacterData character, Balancing balancing)
		{
			InventoryData currency = character.Inventory.Find(i => i.Subtype == (int)m_currency && i.IsStackable());
			if (currency != null && currency.Value >= Number(balancing, m_cap))
			{
				character.Timers[m_timer] = AccountState.Now;
			}
		}

		private static int Number(Balancing balancing, string nameId)
		{
			return (int)balancing.Get<GlobalBalancingData>(nameId).NumberValue;
		}
	}
}
