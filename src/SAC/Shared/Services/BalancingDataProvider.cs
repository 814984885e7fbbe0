using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using SAC.Shared.BalancingData;

namespace SAC.Shared.Services
{
	public class BalancingDataProvider<T> : IBalancingDataProvider<T> where T : class, IBalancingData
	{
		private readonly List<T> m_balancingDataList;
		private readonly Dictionary<string, T> m_balancingDataByNameId = new Dictionary<string, T>();

		public BalancingDataProvider(List<T> balancingDataList)
		{
			m_balancingDataList = balancingDataList;
			foreach (T balancingData in balancingDataList)
			{
				if (balancingData != null && balancingData.NameId != null && !m_balancingDataByNameId.ContainsKey(balancingData.NameId))
				{
					m_balancingDataByNameId.Add(balancingData.NameId, balancingData);
				}
			}
		}

		public List<T> GetBalancingDataList()
		{
			return m_balancingDataList;
		}

		public bool TryGetBalancingData(string nameId, out T balancingData)
		{
			balancingData = null;
			return nameId != null && m_balancingDataByNameId.TryGetValue(nameId, out balancingData);
		}

		public bool IsBuiltFrom(List<T> balancingDataList)
		{
			return ReferenceEquals(m_balancingDataList, balancingDataList);
		}
	}
}
