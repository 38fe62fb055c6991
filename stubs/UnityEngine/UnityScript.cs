// Stand-in for Unity's UnityScript runtime helpers that the C# scripts call.
using System.Globalization;

namespace UnityScript.Lang
{
	public static class UnityBuiltins
	{
		// like UnityScript's parseFloat: the number at the start of the text, NaN when there is none
		public static float parseFloat(string value)
		{
			string s = (value ?? "").Trim();
			for (int n = s.Length; n > 0; n--)
			{
				float f;
				if (float.TryParse(s.Substring(0, n), NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
			}
			return float.NaN;
		}
	}
}
