using System;
using System.Collections.Generic;
using Chimera.Library.Components.DotNet.Interfaces;

namespace Chimera.Library.Components.DotNet.Services
{
	public class ChWebRequest : IChWebRequest
	{
		public string Url { get; set; }
		public HttpMethods HttpMethod { get; set; }
		public Dictionary<string, string> Headers { get; set; }
		public byte[] PostData { get; set; }
		public int Priority { get; set; }
		public object RequestDto { get; set; }
		public Type ResponseType { get; set; }
		public Action<object, object, bool, int> Deliver { get; set; }
	}
}
