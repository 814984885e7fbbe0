using System.Collections.Generic;
using SAC.Shared.BalancingData;

namespace Chimera.Library.Components.Interfaces
{
	public interface IBalancingDataProvider<T> where T : class, IBalancingData
	{
		List<T> GetBalancingDataList();
	}
}
