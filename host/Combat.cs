// What the combat jobs add to the prefabs that others build: the coin a headshot drops (PlayerDamage.coin),
// and the parts ObjectPoolingCS's templates (from Prefabs) still lack: the grenade's and the mine's explosions,
// the mine's hit-point collider that bullets find, and the trigger a dropped weapon is walked onto with.
// Layers as the code's masks tell: 2 (bullets, aim rays and explosions skip it) for the triggers a shot must pass.
using UnityEngine;

namespace GameHost
{
	public static class Combat
	{
		/// <summary>Gives the player prefab its coin and completes _xXx8's thrown-item and pickup templates (registered before this runs).</summary>
		public static void RegisterPrefabs()
		{
			GameObject x = Engine.Prefab("_xXx8");
			if (x != null)
			{
				Engine.Build(() => Throwables(x.GetComponent<ObjectPoolingCS>()));
			}
			if (Player.playerPrefab != null)
			{
				Player.playerPrefab.GetComponent<PlayerDamage>().coin = Engine.Build(Coin);
				Engine.Build(() => Hitboxes(Player.playerPrefab.GetComponent<VariableHolder>()));
			}
			// The armory's trigger is no obstacle: shots pass it, and RoomMultiplayerMenu's check for a player stuck
			// in geometry (a ray from above, which skips layer 2) must not find it around a player at the armory.
			GameObject armory = Engine.Prefab("Armory");
			if (armory != null)
			{
				armory.layer = 2;
			}
		}

		/// <summary>
		/// The coin (WeaponPickUp): a PhotonView that PlayerDamage.SpawnOnNetwork gives the allocated ID, and a trigger
		/// on the ground that a player walks into.
		/// </summary>
		public static GameObject Coin()
		{
			GameObject g = new GameObject("Coin");
			g.layer = 2;
			g.AddComponent<PhotonView>();
			SphereCollider trigger = g.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 0.8f;
			trigger.center = new Vector3(0f, 0.4f, 0f);
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>().sharedMaterial = Player.Mat("Coin");
			Art.Add<WeaponPickUp>(g);
			return g;
		}

		/// <summary>
		/// Grenade and TrapMine get their explosion (a child ExplosionDamage, as the pool's clones each need their own);
		/// the mine's proximity trigger goes to layer 2 and its hit-point collider is tagged "Car" (BulletTrace sends
		/// MineDamage to what it hits with that tag); the dropped weapon gets a trigger (layer 2) around its body.
		/// </summary>
		static bool Throwables(ObjectPoolingCS opcs)
		{
			Grenade grenade = opcs.grenades[0];
			grenade.explosion = Explosion(grenade.gameObject, "GrenadeExplosion");
			TrapMine mine = opcs.mines[0];
			mine.explosionPrefab = Explosion(mine.gameObject, "MineExplosion");
			mine.gameObject.layer = 2;
			mine.mineHP.gameObject.tag = "Car";
			PickItem item = opcs.items[0];
			item.gameObject.layer = 2;
			SphereCollider trigger = item.gameObject.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 1f;
			return true;
		}

		/// <summary>
		/// Kinematic rigidbodies on the hitboxes, as on a skeleton's moving colliders: ExplosionDamage counts a player
		/// exposed when what its line of sight meets first has a rigidbody, and that is one of the player's own hitboxes.
		/// </summary>
		static bool Hitboxes(VariableHolder vh)
		{
			foreach (Collider[] boxes in new[] { vh.headBoxes, vh.torsoBoxes, vh.limbsBoxes })
			{
				foreach (Collider box in boxes)
				{
					box.gameObject.AddComponent<Rigidbody>().isKinematic = true;
				}
			}
			return true;
		}

		static ExplosionDamage Explosion(GameObject parent, string name)
		{
			ExplosionDamage e = Player.Explosion(name);
			e.transform.parent = parent.transform;
			e.transform.localPosition = Vector3.zero;
			return e;
		}
	}
}
