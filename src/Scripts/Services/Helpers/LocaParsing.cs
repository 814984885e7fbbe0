using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class LocaParsing
{
	private static readonly Regex s_colorTagRegex = new Regex(@"\[([0-9a-fA-F]{6})\](.*?)\[-\]");
	private static readonly Regex s_parameterRegex = new Regex(@"\{([A-Za-z_][A-Za-z0-9_]*)\}");

	private static readonly InventorySubType[] s_currencyIconOrder =
	{
		InventorySubType.Gold,
		InventorySubType.Diamond,
		InventorySubType.Stamina,
		InventorySubType.SkillPoint,
		InventorySubType.HonorTokens,
		InventorySubType.Gemstone,
		InventorySubType.SpiritDust,
		InventorySubType.FRIENDREPUTATION
	};

	public string GetLocalizedStringWithColorTags(string locaKey)
	{
		return s_colorTagRegex.Replace(DIContainer.LocaService.Tr(locaKey), "<color=#$1>$2</color>");
	}

	public int GetCurrencyIconId(InventorySubType currency)
	{
		return System.Array.IndexOf(s_currencyIconOrder, currency);
	}

	public string GetLocalizedSkillDescription(string skillNameId, int level, bool isSpirit, bool bonusOnly)
	{
		string locaKey = skillNameId + (bonusOnly ? "_bonus" : "_desc");
		Dictionary<string, float> parameters = null;
		SkillBalancingData skillBalancingData;
		if (!isSpirit && DIContainer.BalancingProvider.TryGetBalancingData(skillNameId, out skillBalancingData))
		{
			parameters = skillBalancingData.SkillParameters;
		}
		PassiveSkillBalancingData passiveSkillBalancingData;
		if (isSpirit && DIContainer.BalancingProvider.TryGetBalancingData(skillNameId, out passiveSkillBalancingData))
		{
			parameters = new Dictionary<string, float> { { "value", passiveSkillBalancingData.BonusPerLevel } };
		}
		return ReplaceParameters(GetLocalizedStringWithColorTags(locaKey), parameters, level);
	}

	public string GetLocalizedWeaponSkillDescription(InventoryDataPackage inventoryDataPackage)
	{
		string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(inventoryDataPackage.m_InventoryData.WeaponSkill);
		if (string.IsNullOrEmpty(skillNameId))
		{
			return string.Empty;
		}
		return GetLocalizedSkillDescription(skillNameId, inventoryDataPackage.m_InventoryData.Value, false, false);
	}

	public string GetLocalizedItemDescription(InventoryDataPackage inventoryDataPackage)
	{
		string locaIdent = inventoryDataPackage.m_ItemBalancingData != null && !string.IsNullOrEmpty(inventoryDataPackage.m_ItemBalancingData.LocaIdent)
			? inventoryDataPackage.m_ItemBalancingData.LocaIdent
			: inventoryDataPackage.m_InventoryName;
		Dictionary<string, float> parameters = new Dictionary<string, float> { { "value", inventoryDataPackage.m_InventoryData.Value } };
		return ReplaceParameters(GetLocalizedStringWithColorTags(locaIdent + "_desc"), parameters, 1);
	}

	private string ReplaceParameters(string text, Dictionary<string, float> parameters, int level)
	{
		if (parameters == null || string.IsNullOrEmpty(text))
		{
			return text;
		}
		return s_parameterRegex.Replace(text, match =>
		{
			float value;
			if (!parameters.TryGetValue(match.Groups[1].Value, out value))
			{
				return match.Value;
			}
			return (value * System.Math.Max(level, 1)).ToString("0.##", CultureInfo.InvariantCulture);
		});
	}
}
