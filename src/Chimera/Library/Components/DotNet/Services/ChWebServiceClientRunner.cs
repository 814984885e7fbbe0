using UnityEngine;

namespace Chimera.Library.Components.DotNet.Services
{
	public class ChWebServiceClientRunner : MonoBehaviour
	{
		public ChWebServiceClient Client { get; set; }

		private void Update()
		{
			if (Client != null)
			{
				Client.DeliverFinishedRequests();
			}
		}
	}
}
