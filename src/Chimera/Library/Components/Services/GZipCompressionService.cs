using System.IO;
using System.IO.Compression;
using Chimera.Library.Components.Interfaces;

namespace Chimera.Library.Components.Services
{
	public class GZipCompressionService : ICompressionService
	{
		public byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
				{
					gzip.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		public byte[] Decompress(byte[] data)
		{
			if (!IsGZipped(data))
			{
				return data;
			}

			using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				gzip.CopyTo(output);
				return output.ToArray();
			}
		}

		private static bool IsGZipped(byte[] data)
		{
			return data != null && data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b;
		}
	}
}
