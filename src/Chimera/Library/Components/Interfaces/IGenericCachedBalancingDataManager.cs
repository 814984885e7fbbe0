using System;

namespace Chimera.Library.Components.Interfaces
{
	public interface IGenericCachedBalancingDataManager
	{
		event Action OnBalancingDataInitialized;

		void Init(byte[] serializedBalancingData);
	}
}
