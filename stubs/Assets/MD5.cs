// Stand-in for the asset-store VP.MD5 helper: lower-case hex MD5 of the UTF-8 text, handed on to
// the framework's MD5.
using System.Security.Cryptography;
using System.Text;

namespace VP
{
	public static class MD5
	{
		public static string md5(string text)
		{
			byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in hash) sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
