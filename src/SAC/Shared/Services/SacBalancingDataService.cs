using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;

namespace SAC.Shared.Services
{
	public class SacBalancingDataService
	{
		private readonly IBalancingDataLoaderService m_balancingDataLoaderService;
		private readonly Dictionary<Type, object> m_providers = new Dictionary<Type, object>();
		private readonly Dictionary<int, string> m_nameIdsByDatabaseId = new Dictionary<int, string>();
		private List<NamesBalancingData> m_indexedNames;

		public SacBalancingDataService(IBalancingDataLoaderService balancingDataLoaderService)
		{
			m_balancingDataLoaderService = balancingDataLoaderService;
		}

		public BalancingDataProvider<T> GetBalancingDataProvider<T>() where T : class, IBalancingData
		{
			List<T> balancingDataList = m_balancingDataLoaderService.GetBalancingDataList<T>();

			object cachedProvider;
			BalancingDataProvider<T> provider = m_providers.TryGetValue(typeof(T), out cachedProvider) ? (BalancingDataProvider<T>)cachedProvider : null;
			if (provider == null || !provider.IsBuiltFrom(balancingDataList))
			{
				provider = new BalancingDataProvider<T>(balancingDataList);
				m_providers[typeof(T)] = provider;
			}
			return provider;
		}

		public T GetBalancingData<T>(string nameId) where T : class, IBalancingData
		{
			T balancingData;
			TryGetBalancingData(nameId, out balancingData);
			return balancingData;
		}

		public bool TryGetBalancingData<T>(string nameId, out T balancingData) where T : class, IBalancingData
		{
			return GetBalancingDataProvider<T>().TryGetBalancingData(nameId, out balancingData);
		}

		public int NameIdToDatabaseId(string nameId)
		{
			NamesBalancingData namesBalancingData = GetBalancingData<NamesBalancingData>(nameId);
			return namesBalancingData != null ? namesBalancingData.DatabaseId : -1;
		}

		public string DatabaseIdToNameId(int databaseId)
		{
			List<NamesBalancingData> names = m_balancingDataLoaderService.GetBalancingDataList<NamesBalancingData>();
			if (!ReferenceEquals(names, m_indexedNames))
			{
				m_nameIdsByDatabaseId.Clear();
				foreach (NamesBalancingData namesBalancingData in names)
				{
					m_nameIdsByDatabaseId[namesBalancingData.DatabaseId] = namesBalancingData.NameId;
				}
				m_indexedNames = names;
			}

			string nameId;
			return m_nameIdsByDatabaseId.TryGetValue(databaseId, out nameId) ? nameId : string.Empty;
		}

		public FriendsBalancingData GetFriendsBalancingData(int reputation)
		{
			FriendsBalancingData result = null;
			foreach (FriendsBalancingData friendsBalancingData in GetBalancingDataProvider<FriendsBalancingData>().GetBalancingDataList())
			{
				if (friendsBalancingData.RequiredReputation <= reputation && (result == null || friendsBalancingData.RequiredReputation > result.RequiredReputation))
				{
					result = friendsBalancingData;
				}
			}
			return result;
		}

		public int GetFeatureUnlockLevel(FeatureType featureType)
		{
			return GetUnlockLevel(
				progress => progress.UnlockedFeatures != null && progress.UnlockedFeatures.Contains(featureType),
				progress => progress.UnlockedChampionFeatures != null && progress.UnlockedChampionFeatures.Contains(featureType));
		}

		public int GetSkillUnlockLevel(string skillNameId)
		{
			return GetUnlockLevel(
				progress => ContainsLootFor(progress.ChestRewards, skillNameId),
				progress => ContainsLootFor(progress.ChampionChestRewards, skillNameId));
		}

		private int GetUnlockLevel(Predicate<UserProgressBalancingData> unlocksAtLevel, Predicate<UserProgressBalancingData> unlocksAtChampionLevel)
		{
			int characterLevel = int.MaxValue;
			int championLevel = int.MaxValue;
			foreach (UserProgressBalancingData progress in GetBalancingDataProvider<UserProgressBalancingData>().GetBalancingDataList())
			{
				int level;
				if (!int.TryParse(progress.NameId, out level))
				{
					continue;
				}
				if (level < characterLevel && unlocksAtLevel(progress))
				{
					characterLevel = level;
				}
				if (level < championLevel && unlocksAtChampionLevel(progress))
				{
					championLevel = level;
				}
			}

			if (characterLevel != int.MaxValue)
			{
				return characterLevel;
			}
			return championLevel != int.MaxValue ? -championLevel : 0;
		}

		private bool ContainsLootFor(List<string> lootNameIds, string contentName)
		{
			if (lootNameIds == null)
			{
				return false;
			}
			foreach (string lootNameId in lootNameIds)
			{
				LootBalancingData loot = GetBalancingData<LootBalancingData>(lootNameId);
				if (loot != null && loot.ContentName == contentName)
				{
					return true;
				}
			}
			return false;
		}
	}
}
