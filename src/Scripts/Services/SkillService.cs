using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;


public class SkillService 
{
	// the AppDomain the code is executed in won't be reloaded if the state changes, for new types added this service is responsible
	private Dictionary<string, System.Type> m_SkillsGlossar = new Dictionary<string, System.Type>();

	public SkillService ()
	{
	}


	/// <summary>
	/// Returns null for an empty name, for missing balancing, or when NameId does not resolve to a
	/// BaseSkill subtype in the executing assembly.
	/// </summary>
	public BaseSkill CreateNewSkill(string skillName, GEUnit unit)
	{	
		if (string.IsNullOrEmpty(skillName))
		{
			return null;
		}

		SkillBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(skillName);
		if (balancingData == null)
		{
			DebugLog.Error(this.GetType(), "Couldn't find skill balancing for skill: " + skillName);
			return null;
		}

		// create instance of the respective skill
		object skillInstance = null;
		object[] parameters = { unit };
		// The cache is keyed by the NameId string, so a type is looked up by reflection only once.
		if (m_SkillsGlossar.ContainsKey (balancingData.NameId)) 
		{
			// Skill types need a public constructor taking a single GEUnit, or CreateInstance
			// throws.
			skillInstance = System.Activator.CreateInstance (m_SkillsGlossar[balancingData.NameId] ,parameters);
		} 
		else 
		{
			System.Type type = System.Reflection.Assembly.GetExecutingAssembly().GetType(balancingData.NameId);
			System.Type baseSkillType = typeof(BaseSkill);
			// A type that is not a BaseSkill is not cached, so every later request for it repeats
			// the lookup and logs the error again.
			if (type != null && baseSkillType.IsAssignableFrom(type))
			{
				m_SkillsGlossar.Add(type.ToString(), type);
				skillInstance = System.Activator.CreateInstance (type ,parameters);
			}
		}
			
		if (skillInstance is BaseSkill) 
		{
			// init skill with params from balancing
			int skillLevel = this.GetSkillLevel (unit.Stats, balancingData.NameId);
			BaseSkill instance = skillInstance as BaseSkill;
			instance.InitWithParams (balancingData.SkillParameters, balancingData.FriendImpact, balancingData.EnemyImpact, skillLevel);
			return instance;
		} 
		else 
		{
			DebugLog.Error(this.GetType(), "No valid skill data found for skill name: " + skillName);
		}

		return null;
	}

	/// <summary>
	/// Get level of skill for specific skill
	/// </summary>
	/// <param name="unitStats">be careful, class will only be filled for player unit</param>
	/// <param name="skillName">skill id of skill</param>
	/// <returns></returns>
	private int GetSkillLevel (UnitStats unitStats, string skillName)
	{
		// The unit level is the default. Enemies always get it, and so does any case below that
		// finds nothing better.
		int skillLevel = unitStats.Level;
		if (unitStats.IsPlayersEnemy) 
		{
				return skillLevel;
		} 
		else 
		{
			if (skillName == unitStats.MeleeAttackSkill || skillName == unitStats.RangeAttackSkill) 
			{
					return skillLevel;
				
			} 
			else if (skillName == unitStats.WeaponSkill) 
			{
				// nevertheless overwritten by real equipped weapon
				string equippedWeaponID = unitStats.EquippedWeaponIdent;
				if (!string.IsNullOrEmpty (equippedWeaponID)) 
				{
					// The equipped weapon's inventory Value replaces the unit level. If no weapon
					// is equipped, the unit level stays.
					InventoryData equippedWeapon = unitStats.Inventory.Find ((InventoryData obj) => obj.Id == equippedWeaponID);
					
						if (equippedWeapon != null) 
						{
							skillLevel = equippedWeapon.Value;
						}
						else 
						{
							DebugLog.Error(this.GetType(), "Equipped weapon cannot be found in inventory! ");
						}
					}	
			}
			else 
			{
				// skill rank up
				if (unitStats.Inventory != null && unitStats.Inventory.Count > 0) 
				{
					// get the actual skill id for this skill
					NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(skillName);
					if (namesBalancingData != null)
					{
						// Skill inventory entries match by the numeric database id, not by the
						// skill name string.
						int skillNameID = namesBalancingData.DatabaseId;

						// check if skill ident is in unit inventory
						InventoryData skill = unitStats.Inventory.Find((InventoryData inventoryData) => inventoryData.Type == (int)InventoryType.Skill && inventoryData.Name == skillNameID);
						if (skill != null)
						{
							skillLevel = skill.Value;
						} 
						else 
						{
							// take hero lvl if friend doesn't have this skill otherwise log error
							if (unitStats.Party == UnitParty.Friend || unitStats.Party == UnitParty.PvPEnemy) 
							{
								skillLevel = unitStats.Level;
							}
							else
							{
								DebugLog.Error(this.GetType(), "Skill level cannot be found in inventory of the hero or a friend. This must not happen! SkillName: " + skillName);
							}
						}
					}
					else
					{
						DebugLog.Error(this.GetType(), "Couldn't find skill name balancing for skill: " + skillName);
					}
					
				}
			}
		}

		return skillLevel;
	}

}
