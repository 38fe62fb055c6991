// The player and spectator prefabs and the pools' templates (the match jobs).
using UnityEngine;

namespace GameHost
{
	public static class Player
	{
		public static void RegisterPrefabs()
		{
		}
	}
}
