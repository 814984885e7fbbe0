using System.Collections.Generic;

namespace Chimera.Library.Components.DotNet.Interfaces
{
	public interface IChWebRequest
	{
		string Url { get; }
		HttpMethods HttpMethod { get; }
		Dictionary<string, string> Headers { get; }
		byte[] PostData { get; }
	}
}
