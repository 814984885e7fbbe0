using System.Collections.Generic;
using System;
using UnityEngine;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;

/// <summary>
/// Controller for feature unlocks.
/// </summary>
public class UnlockController
{
    Root m_root;
    /// <summary>
    /// Localisation keys shown on level-up. A feature missing here is logged and left out of the
    /// reward text.
    /// </summary>
    private Dictionary<FeatureType, string> m_featureIdentDict = new Dictionary<FeatureType, string>()
    {
        { FeatureType.ActiveSkills,     "featurename_active_skills" },
        { FeatureType.Campaign,         "ui_menu_camp_feature_worldmap" },
        { FeatureType.CampaignElite,    "featurename_campaign_elite" },
        { FeatureType.CampaignVeteran,  "featurename_campaign_veteran" },
        { FeatureType.Dungeon,          "ui_menu_camp_feature_dungeon" },
        { FeatureType.Expedition,       "ui_menu_camp_feature_expedition" },
        { FeatureType.Friendship,       "ui_menu_camp_feature_friends" },
        { FeatureType.Gacha,            "ui_menu_camp_feature_gacha" },
        { FeatureType.Inventory,        "ui_element_shortcuts_btn_inventory" },
        { FeatureType.Mailbox,          "ui_menu_camp_feature_messages" },
        { FeatureType.Pvp,              "ui_menu_camp_feature_pvp" },
        { FeatureType.Quests,           "ui_element_shortcuts_btn_quests" },
        { FeatureType.Rankings,         "ui_menu_camp_feature_rankings" },
        { FeatureType.Shop,             "ui_menu_camp_feature_shop" },
        { FeatureType.SkillPoints,      "featurename_passive_skills" },
        { FeatureType.Spirit,           "featurename_spirit" },
        { FeatureType.EnhanceUpgrade,   "featurename_upgrade_enhance" },
        { FeatureType.Evolution,        "featurename_upgrade_evolution" },
        { FeatureType.Forge,            "featurename_upgrade_forge" },
    };

	/// <summary>
	/// Gets the reward text for the level.
	/// </summary>
	/// <returns>The reward text for the level.</returns>
	/// <param name="level">Level.</param>
	/// <param name="isChampionLevel">If set to <c>true</c> is champion level.</param>
	public string GetRewardTextForLevel( int level, bool isChampionLevel ) {
	    // Levels below 1 return null, but missing balancing returns an empty string, so callers
	    // must handle both.
	    if ( level < 1 )
	        return null;

		int numRewards = 0;

	    string rewardText = string.Empty;

	    List<FeatureType> unlockedFeatures;
	    Dictionary<InventorySubType, int> currencyRewards;

		// get balancing
		UserProgressBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>( level.ToString() );
		if ( balancingData == null )
			return string.Empty;
	    
		// what should we show, champion or user level ups
		unlockedFeatures = isChampionLevel ? balancingData.UnlockedChampionFeatures : balancingData.UnlockedFeatures;
		
		// is there any feature unlocked at this level?
		if ( unlockedFeatures != null && unlockedFeatures.Count > 0 ) {
			// go through all unlocked features for this level
			foreach ( FeatureType item in unlockedFeatures ) {
				// break after x
				if ( numRewards >= 4 )
					break;

				// get feature display name
				string featureIdent = GetFeatureIdent( item );
				if ( !string.IsNullOrEmpty( featureIdent ) ) {
					// add new line
					rewardText += DIContainer.LocaService.Tr( featureIdent ) + "\n";
					numRewards++;
				}
			}
		}
	    
		// what should we show, champion or user level ups
		currencyRewards = isChampionLevel ? balancingData.ChampionCurrencyRewards : balancingData.CurrencyRewards;
		
		// is there any currency reward at this level?
		if ( currencyRewards != null && currencyRewards.Count > 0 ) {
			// go through all currency rewards for this level
			foreach ( var item in currencyRewards ) {
				// break after x
				if ( numRewards >= 4 )
					break;

				{
					// add new line
					rewardText += "+" + item.Value + " " + DIContainer.LocaService.Tr( item.Key + "_name" ) + "\n";
					numRewards++;
				}
			}
		}

		return rewardText;
    }

    /// <summary>
    /// Gets the display text for all the attributes that are increased on the user level up
    /// </summary>
    /// <param name="level">User level</param>
    /// <returns>Text containing all levelup power name ids</returns>
	public string GetPowerIncreasedText( int level, bool isChampionLevel ) {
		// Root is fetched lazily on first use and then reused.
		if ( m_root == null )
			m_root = Root.Instance;

		string textString = string.Empty;
        List<LootBalancingData> lootList;

		// get balancing
		UserProgressBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<UserProgressBalancingData>( level.ToString() );
		if ( balancingData == null )
			return string.Empty;
	
		// default attributes
		textString += DIContainer.LocaService.Tr( "txt_basicattributes_increased" ) + "\n";

        // optional power ups
        var chestRewards = isChampionLevel ? balancingData.ChampionChestRewards : balancingData.ChestRewards;
        // The loot service receives the current character and full inventory along with the chest
        // list.
        lootList = DIContainer.LootService.GetLootFromChests(chestRewards,
            m_root.Character.GetFullCharacterData(), m_root.Inventory.GetAllDataUnsorted());
        if ( lootList != null && lootList.Count > 0)
        {
            foreach( LootBalancingData lootData in lootList )
            {
                textString += DIContainer.LocaService.Tr(lootData.ContentName + "_name") + "\n";
            }
        }

		return textString;
    }

    /// <summary>
    /// Determines whether this instance is feature unlocked.
    /// </summary>
    /// <returns><c>true</c> if the feature is unlocked; otherwise, <c>false</c>.</returns>
    /// <param name="featureType">Feature Type for which to perform check.</param>
    public bool IsFeatureUnlocked(FeatureType featureType) 
    {
        // A stored "FeaturesUnlocked" of 1 reports every feature as unlocked, whatever the
        // character has.
        bool isFeatureUnlocked = Root.Instance.Character.GetUnlockedFeatures().Contains(featureType) || DIContainer.StorageService.GetInt("FeaturesUnlocked", 0) == 1;

        return isFeatureUnlocked;
    }

    /// <summary>
    /// Gets the unlock level for a feature.
    /// </summary>
    /// <returns>The feature's unlock level.</returns>
    /// <param name="featureType">Feature Type.</param>
    public int GetFeatureUnlockLevel(FeatureType featureType) 
    {
        return DIContainer.BalancingProvider.GetFeatureUnlockLevel(featureType);
    }

    private string GetFeatureIdent(FeatureType featureType) 
    {
        string identifier = string.Empty;

        // retrieve indentifier string for the featureType
        if (!m_featureIdentDict.TryGetValue(featureType, out identifier))
        {
            // On a miss, TryGetValue overwrites identifier with null, so callers get null, not an
            // empty string.
            DebugLog.Error("Couldn't find Feature with Ident: " + featureType);
        }

        return identifier;
    }
}
