using System;
using System.Text;
using Chimera.Library.Components.Interfaces;
using Newtonsoft.Json;
using SAC.Shared.BalancingData;

namespace Chimera.Library.Components.DotNet
{
	public class CompressedBalancingDataLoaderManager : IGenericCachedBalancingDataManager
	{
		private readonly IBalancingDataLoaderService m_balancingDataLoaderService;
		private readonly ICompressionService m_compressionService;

		public event Action OnBalancingDataInitialized;

		public CompressedBalancingDataLoaderManager(IBalancingDataLoaderService balancingDataLoaderService, ICompressionService compressionService)
		{
			m_balancingDataLoaderService = balancingDataLoaderService;
			m_compressionService = compressionService;
		}

		public void Init(byte[] serializedBalancingData)
		{
			string json = Encoding.UTF8.GetString(m_compressionService.Decompress(serializedBalancingData)).TrimStart('\uFEFF');
			SerializedBalancingDataContainer container = JsonConvert.DeserializeObject<SerializedBalancingDataContainer>(json);
			m_balancingDataLoaderService.Load(container);

			if (OnBalancingDataInitialized != null)
			{
				OnBalancingDataInitialized();
			}
		}
	}
}
