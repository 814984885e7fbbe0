using System.IO;

namespace Chimera.Library.Components.Services.Zip
{
	public class CRC32
	{
		private const uint Polynomial = 0xEDB88320u;

		private static readonly uint[] s_table = CreateTable();

		public int GetCrc32(Stream stream)
		{
			uint crc = 0xFFFFFFFFu;
			int value;
			while ((value = stream.ReadByte()) != -1)
			{
				crc = (crc >> 8) ^ s_table[(crc ^ (uint)value) & 0xFF];
			}
			return unchecked((int)(crc ^ 0xFFFFFFFFu));
		}

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint entry = i;
				for (int bit = 0; bit < 8; bit++)
				{
					entry = (entry & 1) != 0 ? (entry >> 1) ^ Polynomial : entry >> 1;
				}
				table[i] = entry;
			}
			return table;
		}
	}
}
