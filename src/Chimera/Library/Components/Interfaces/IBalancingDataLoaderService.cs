using System.Collections.Generic;
using SAC.Shared.BalancingData;

namespace Chimera.Library.Components.Interfaces
{
	public interface IBalancingDataLoaderService
	{
		bool IsLoaded { get; }

		void Load(SerializedBalancingDataContainer container);

		List<T> GetBalancingDataList<T>() where T : class, IBalancingData;
	}
}
