using System;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;

namespace Chimera.Library.Components.DotNet
{
	public class BalancingDataLoaderService : IBalancingDataLoaderService
	{
		private Dictionary<string, string> m_serializedBalancingData = new Dictionary<string, string>();
		private readonly Dictionary<Type, object> m_balancingDataLists = new Dictionary<Type, object>();

		public bool IsLoaded { get; private set; }

		public void Load(SerializedBalancingDataContainer container)
		{
			m_serializedBalancingData = container != null && container.AllBalancingData != null
				? container.AllBalancingData
				: new Dictionary<string, string>();
			m_balancingDataLists.Clear();
			IsLoaded = container != null;
		}

		public List<T> GetBalancingDataList<T>() where T : class, IBalancingData
		{
			object cachedList;
			if (m_balancingDataLists.TryGetValue(typeof(T), out cachedList))
			{
				return (List<T>)cachedList;
			}

			List<T> balancingDataList = null;
			string serializedList;
			if (m_serializedBalancingData.TryGetValue(typeof(T).Name, out serializedList) && !string.IsNullOrEmpty(serializedList))
			{
				balancingDataList = JsonConvert.DeserializeObject<List<T>>(serializedList);
			}

			balancingDataList = balancingDataList ?? new List<T>();
			m_balancingDataLists.Add(typeof(T), balancingDataList);
			return balancingDataList;
		}
	}
}
