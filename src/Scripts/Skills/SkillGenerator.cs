/*
 * Builds skill objects by reflection. The skill name selects balancing data, whose NameId is taken
 * as the class name, looked up in the running assembly and cached by type name. The new instance
 * is built with the unit as its only constructor argument. It is then initialised with the
 * balancing parameters, impacts and a skill level. That level comes from a hero's or friend's
 * inventory when found, otherwise from the unit's level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using SAC.Shared.BalancingData;
using SAC.Shared.Models;

/// <summary>
/// Creates instances of skills based on their name.
/// </summary>
public class SkillGenerator
{
    /// <summary>
    /// Maps a type's full name to its Type so reflection lookups happen once per skill class.
    /// </summary>
    private Dictionary<string, Type> m_SkillsGlossar = new Dictionary<string, Type>();

    public SkillGenerator()
    {

    }

	public BaseSkill CreateNewSkill(string skillName, GEUnit unit)
    {
        // Null or empty names return null without logging.
        if(string.IsNullOrEmpty(skillName))
        {
            return null;
        }

        // The balancing entry is keyed by the given skill name; its NameId then names the class to
        // build.
        SAC.Shared.BalancingData.SkillBalancingData skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SAC.Shared.BalancingData.SkillBalancingData>(skillName);
        if (skillBalancingData == null)
        {
            DebugLog.Error(GetType(), "Couldn't find skill balancing for skill: " + skillName);
            return null;
        }

        object instance = null;
        // The skill class needs a public constructor taking one GEUnit; otherwise
        // Activator.CreateInstance throws.
        object[] parameters = { unit };
        
        if(m_SkillsGlossar.ContainsKey(skillBalancingData.NameId))
        {
            instance = Activator.CreateInstance(m_SkillsGlossar[skillBalancingData.NameId], parameters);
        }
        else
        {
            // GetType needs the namespace-qualified name and returns null when no such type
            // exists.
            Type skillType = Assembly.GetExecutingAssembly().GetType(skillBalancingData.NameId);
            Type baseSkillType = typeof(BaseSkill);

            // Types that exist but do not derive from BaseSkill are not cached and end in the
            // error below.
            if(skillType != null && baseSkillType.IsAssignableFrom(skillType))
            {
                // The cache key is the type's full name, which matches NameId on the next call
                // when NameId is that full name.
                m_SkillsGlossar.Add(skillType.ToString(), skillType);
                instance = Activator.CreateInstance(skillType, parameters);
            }
        }

        if(instance != null && instance is BaseSkill)
        {
            // Leveling uses NameId, not the name passed in.
            int skillLevel = GetSkillLevel(unit.Stats, skillBalancingData.NameId);

            BaseSkill baseSkill = instance as BaseSkill;
            // Initialisation happens before the skill is returned, so callers get a configured
            // skill.
            baseSkill.InitWithParams(skillBalancingData.SkillParameters, skillBalancingData.FriendImpact, skillBalancingData.EnemyImpact, skillLevel);
            return baseSkill;
        }

        // Reached when the type is unknown or not a BaseSkill.
        DebugLog.Error(GetType(), "No valid skill data found for skill name: " + skillName);
        return null;
    }

    /// <summary>
    /// Returns the skill level of the specified skill for the given unit stats.
    /// </summary>
    /// <param name="unitStats">Stats how to look for information.</param>
    /// <param name="skillName">Name of skill, for which the skill level should be searched.</param>
    /// <returns>Level of the skill as integer.</returns>
    private int GetSkillLevel(UnitStats unitStats, string skillName)
    {
        //Hero and Friend
        if (!unitStats.IsPlayersEnemy && unitStats.Inventory != null && unitStats.Inventory.Count > 0)
        {
            // Translates the skill name into the numeric ID that inventory entries store in Name.
            NamesBalancingData namesBalancingData = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>(skillName);
            if (namesBalancingData == null)
            {
                DebugLog.Error(this.GetType(), "Couldn't find skill name balancing for skill: " + skillName);
            }
            else
            {
                int skillNameID = namesBalancingData.DatabaseId;

                // Takes the first SKILL-type inventory entry with that ID, or null when none
                // exists.
                InventoryData inventoryData = unitStats.Inventory.Find(inv => inv.Type == InventoryTypes.SKILL && inv.Name == skillNameID);

                if (inventoryData != null)
                {
                    Debug.Log(">>> (Hero/Friend)-Skill level: " + inventoryData.Value);
                    // The inventory value is the skill level.
                    return inventoryData.Value;
                }
            }
        }

        //Monster
        if (!unitStats.IsPlayersEnemy && skillName != unitStats.WeaponSkill
            && skillName != unitStats.MeleeAttackSkill && skillName != unitStats.RangeAttackSkill)
        {
            // Only logs; the method still falls back to the unit's level below.
            DebugLog.Error(this.GetType(), "Skill level cannot be found in inventory of the hero or a friend. This must not happen! SkillName: " + skillName);
        }

        // Also the result for enemies, for units without inventory and for failed lookups.
        return unitStats.Level;
    }
}
