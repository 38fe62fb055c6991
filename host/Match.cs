// The match's prefabs and the test map scene (the lobby and match jobs).
using UnityEngine;

namespace GameHost
{
	public static class Match
	{
		public static void RegisterPrefabs()
		{
		}

		public static void RegisterScenes()
		{
		}
	}
}
