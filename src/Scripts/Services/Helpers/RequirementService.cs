using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

public class RequirementService
{
	public bool IsRequirementFulfilled(List<Requirement> requirements, CharacterData characterData, List<InventoryData> inventory)
	{
		return IsRequirementFulfilled(requirements, characterData, null, inventory);
	}

	public bool IsRequirementFulfilled(List<Requirement> requirements, CharacterData characterData, StageBalancingData stageBalancingData, List<InventoryData> inventory)
	{
		if (requirements == null)
		{
			return true;
		}
		foreach (Requirement requirement in requirements)
		{
			if (!IsRequirementFulfilled(requirement, characterData, inventory, characterData == null && stageBalancingData != null ? stageBalancingData.StageLevel : -1))
			{
				return false;
			}
		}
		return true;
	}

	public bool IsRequirementFulfilled(Requirement requirement, CharacterData characterData, List<InventoryData> inventory)
	{
		return IsRequirementFulfilled(requirement, characterData, inventory, -1);
	}

	public bool IsRequirementFulfilled(Requirement requirement, CharacterData characterData, List<InventoryData> inventory, int levelOverride)
	{
		if (requirement == null)
		{
			return true;
		}
		int level = levelOverride >= 0 ? levelOverride : (characterData != null ? characterData.Level : 0);
		int requiredValue;
		bool isNumber = int.TryParse(requirement.RequirementValue, out requiredValue);
		switch (requirement.RequirementType)
		{
			case RequirementType.CHARACTER_LEVEL:
				return isNumber && level >= requiredValue;
			case RequirementType.VIP:
				return isNumber && ControllerContainer.Account.CurrentVipLevel >= requiredValue;
			case RequirementType.MainQuestPart:
				if (isNumber)
				{
					return level >= requiredValue;
				}
				return characterData != null && IsProgressReached(characterData, requirement.RequirementValue);
			default:
				return false;
		}
	}

	private bool IsProgressReached(CharacterData characterData, string progressIdent)
	{
		if (characterData.ProgressIdentsConfirmed != null && characterData.ProgressIdentsConfirmed.Contains(progressIdent))
		{
			return true;
		}
		return characterData.CharacterStatsData != null && characterData.CharacterStatsData.MapProgress != null && characterData.CharacterStatsData.MapProgress.ContainsKey(progressIdent);
	}
}
