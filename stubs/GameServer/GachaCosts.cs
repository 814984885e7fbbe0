// Game server stand-in: what opening a gacha costs: a ready free try (its timer restarts), else the first currency of its cost that the character can pay; a watched ad pays with the chest's ready ad try.
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

namespace GameServerStub
{
	public static class GachaCosts
	{
		private static readonly Dictionary<InventorySubType, KeyValuePair<TimerType, string>> s_freeTries = new Dictionary<InventorySubType, KeyValuePair<TimerType, string>>
		{
			{ InventorySubType.GachaTryItem, new KeyValuePair<TimerType, string>(TimerType.GachaTimerItem, "GachaTryItemRefillTime") },
			{ InventorySubType.GachaTryGem, new KeyValuePair<TimerType, string>(TimerType.GachaTimerGem, "GachaTryGemRefillTime") },
			{ InventorySubType.GachaTryPromotion, new KeyValuePair<TimerType, string>(TimerType.GachaTimerPromotion, "GachaTryPromotionRefillTime") },
			{ InventorySubType.GachaTryAdItem, new KeyValuePair<TimerType, string>(TimerType.AdGachaTimerItem, "GachaTryAdItemRefillTime") },
			{ InventorySubType.GachaTryAdGem, new KeyValuePair<TimerType, string>(TimerType.AdGachaTimerGem, "GachaTryAdGemRefillTime") },
			{ InventorySubType.GachaTryAdPromotion, new KeyValuePair<TimerType, string>(TimerType.AdGachaTimerPromotion, "GachaTryAdPromotionRefillTime") }
		};

		public static void PayWithAd(AccountState state, CharacterData character, GachaBalancingData gacha)
		{
			KeyValuePair<TimerType, string> adTry;
			if (!s_freeTries.TryGetValue(gacha.ValidAdSubType, out adTry) || AccountState.Now - character.Timers[adTry.Key] < (long)state.Balancing.Get<GlobalBalancingData>(adTry.Value).NumberValue * 60)
			{
				throw AccountState.Wrong("gacha '" + gacha.NameId + "' has no ad try ready");
			}
			character.Timers[adTry.Key] = AccountState.Now;
		}

		public static void Pay(AccountState state, CharacterData character, GachaBalancingData gacha, int amount)
		{
			Dictionary<InventorySubType, int> cost = amount > 1 && gacha.OpenTenCost != null ? gacha.OpenTenCost : gacha.Cost;
			KeyValuePair<InventorySubType, int> toPay = new KeyValuePair<InventorySubType, int>(InventorySubType.None, 0);
			foreach (KeyValuePair<InventorySubType, int> entry in cost ?? new Dictionary<InventorySubType, int>())
			{
				KeyValuePair<TimerType, string> freeTry;
				if (s_freeTries.TryGetValue(entry.Key, out freeTry))
				{
					long refill = (long)state.Balancing.Get<GlobalBalancingData>(freeTry.Value).NumberValue * 60;
					if (amount == 1 && AccountState.Now - character.Timers[freeTry.Key] >= refill)
					{
						character.Timers[freeTry.Key] = AccountState.Now;
						return;
					}
					continue;
				}
				InventoryData stack = character.Inventory.Find(i => i.Subtype == (int)entry.Key && i.IsStackable());
				if (toPay.Key == InventorySubType.None || (stack != null && stack.Value >= entry.Value && !Affords(character, toPay)))
				{
					toPay = entry;
				}
			}
			state.Spend(character, toPay.Key, toPay.Value);
		}

		private static bool Affords(CharacterData character, KeyValuePair<InventorySubType, int> cost)
		{
			InventoryData stack = character.Inventory.Find(i => i.Subtype == (int)cost.Key && i.IsStackable());
			return stack != null && stack.Value >= cost.Value;
		}
	}
}
