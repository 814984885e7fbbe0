using System.Security.Cryptography;
using System.Text;

namespace Chimera.Library.Components.Services
{
	public class HashService
	{
		public string HashMd5(string input)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
				StringBuilder builder = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
				{
					builder.Append(b.ToString("x2"));
				}
				return builder.ToString();
			}
		}
	}
}
