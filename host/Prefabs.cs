// The prefabs that the asset bundles name (web/Game/Production/Bundles2/*.unity3d), built as the
// code expects them: components, tags, children and the fields Unity's inspector would fill.
// The match, player, vehicle and combat prefabs (_Multiplayer, Armory, Hummer, JetShip, the player, ...)
// are built in Match, Player, Vehicles and Combat.
using System.Collections.Generic;
using UnityEngine;

namespace GameHost
{
	public static class Prefabs
	{
		static bool registered;

		/// <summary>Builds every prefab once and registers it under its bundle name.</summary>
		public static void RegisterAll()
		{
			if (registered)
			{
				return;
			}
			registered = true;
			Engine.RegisterPrefab("_Network", Engine.Build(Network));
			Engine.RegisterPrefab("_xXx8", Engine.Build(XXx8));
			Match.RegisterPrefabs();
			Player.RegisterPrefabs();
			Vehicles.RegisterPrefabs();
			Combat.RegisterPrefabs();
		}

		/// <summary>
		/// The main menu's object (tag "Network"): MainMenu, ConnectMenu, OptionsSetting, InputManager, LoadingSequence
		/// (ConnectMenu moves it to the "xxx8" object), FramesPerSecond and the click sounds' AudioSource; children
		/// "MouseSensitivity" (tag "MouseSensitivity", its first child "InvertedAim": OptionsSetting publishes both
		/// values in their names for TPSMouseLook/TPSMouseOrbit) and the background music.
		/// </summary>
		public static GameObject Network()
		{
			GameObject net = new GameObject("_Network");
			net.tag = "Network";
			AudioSource sounds = net.AddComponent<AudioSource>();
			sounds.playOnAwake = false;

			GameObject sensitivity = Art.Child(net, "MouseSensitivity");
			sensitivity.tag = "MouseSensitivity";
			GameObject inverted = Art.Child(sensitivity, "InvertedAim");
			GameObject music = Art.Child(net, "BackgroundMusic");
			AudioSource musicSource = music.AddComponent<AudioSource>();
			musicSource.clip = Art.Clip("MenuMusic");
			musicSource.loop = true;
			musicSource.playOnAwake = false;

			Art.Add<MainMenu>(net);
			Art.Add<ConnectMenu>(net);
			OptionsSetting os = Art.Add<OptionsSetting>(net);
			os.MouseSensitivity = sensitivity;
			os.InvertedAim = inverted;
			os.backgroundMusic = musicSource;
			Art.Add<InputManager>(net);
			LoadingSequence ls = Art.Add<LoadingSequence>(net);
			ls.LoadingAnimation1 = Art.Frames("LoadingAnimation", 8);
			Art.Add<FramesPerSecond>(net);
			return net;
		}

		/// <summary>
		/// The object that lives through every scene (tag "xxx8"): ArmoryMainMenu with its weapon lists, xXx88,
		/// PublishMaps, LoadCustomMap, DownloadMapBundle, ObjectPooling, ObjectPoolingCS with its templates, uy75.
		/// </summary>
		public static GameObject XXx8()
		{
			GameObject x = new GameObject("_xXx8");
			x.tag = "xxx8";

			ArmoryMainMenu amm = Art.Add<ArmoryMainMenu>(x);
			amm.primaryWeapons = Weapons("AssaultRifle", "Shotgun", "PaintballGun", "SniperRifle", "RocketLauncher");
			amm.secondaryWeapons = Weapons("Pistol", "Magnum");
			amm.additionalWeapons = Weapons("PlasmaGrenade", "TrapMine", "Tomahawk");
			amm.specialItems = Weapons("Knife", "Shield", "HummerTurret", "JetShipRockets", "ExplodedVehicle", "VehicleCollision", "Nanocompressors");

			Art.Add<xXx88>(x);
			Art.Add<PublishMaps>(x);
			Art.Add<LoadCustomMap>(x);
			Art.Add<DownloadMapBundle>(x);
			// Its pools' templates (bullets, holes, hit particles, cases, rockets, explosions, players) come with the
			// match; Begin is called only there.
			Art.Add<ObjectPooling>(x);
			ObjectPoolingCS opcs = Art.Add<ObjectPoolingCS>(x);
			opcs.grenades = new[] { GrenadeTemplate() };
			opcs.mines = new[] { MineTemplate() };
			opcs.tomahawks = new[] { TomahawkTemplate() };
			opcs.items = new[] { PickItemTemplate() };
			Art.Add<uy75>(x);
			return x;
		}

		/// <summary>Inspector entries of ArmoryMainMenu: the names match the blocks of WepConf.txt, which fill the rest.</summary>
		public static List<ArmoryMainMenu.Weapon> Weapons(params string[] names)
		{
			List<ArmoryMainMenu.Weapon> list = new List<ArmoryMainMenu.Weapon>();
			foreach (string n in names)
			{
				ArmoryMainMenu.Weapon w = new ArmoryMainMenu.Weapon();
				w.name = n;
				w.icon = Art.Tex(n + "Icon");
				w.characteristics = new ArmoryMainMenu.WeaponCharacteristics();
				w.damage = new ArmoryMainMenu.WeaponDamage();
				list.Add(w);
			}
			return list;
		}

		// Pooled throwables: the parts their Deactivate/Initialize touch. Kinematic while parked.
		static Rigidbody Body(GameObject g)
		{
			Rigidbody rb = g.AddComponent<Rigidbody>();
			rb.isKinematic = true;
			return rb;
		}

		public static Grenade GrenadeTemplate()
		{
			GameObject g = new GameObject("Grenade");
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			g.AddComponent<SphereCollider>().radius = 0.15f;
			Body(g);
			AudioSource timer = g.AddComponent<AudioSource>();
			timer.clip = Art.Clip("GrenadeTimer");
			timer.playOnAwake = false;
			GameObject trail = Art.Child(g, "Trail");
			Grenade gr = Art.Add<Grenade>(g);
			gr.trailParticle = trail.AddComponent<ParticleEmitter>();
			gr.trailParticle.emit = false;
			gr.trail = trail.AddComponent<ParticleAnimator>();
			gr.audioTimer = timer;
			return gr;
		}

		public static TrapMine MineTemplate()
		{
			GameObject g = new GameObject("TrapMine");
			SphereCollider trigger = g.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 2f;
			AudioSource a = g.AddComponent<AudioSource>();
			a.playOnAwake = false;
			TrapMine tm = Art.Add<TrapMine>(g);
			tm.mineBody = Part(g, "MineBody");
			tm.flareBlue = Part(g, "FlareBlue");
			tm.flareRed = Part(g, "FlareRed");
			GameObject hp = Art.Child(g, "MineHP");
			hp.AddComponent<SphereCollider>().radius = 0.3f;
			TrapMineHP mineHP = hp.AddComponent<TrapMineHP>();
			mineHP.tp = tm;
			tm.mineHP = mineHP;
			return tm;
		}

		static MeshRenderer Part(GameObject parent, string name)
		{
			GameObject g = Art.Child(parent, name);
			g.AddComponent<MeshFilter>();
			MeshRenderer r = g.AddComponent<MeshRenderer>();
			r.enabled = false;
			return r;
		}

		public static Tomahawk TomahawkTemplate()
		{
			GameObject g = new GameObject("Tomahawk");
			g.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.5f, 0.3f);
			Body(g);
			AudioSource a = g.AddComponent<AudioSource>();
			a.playOnAwake = false;
			Tomahawk t = Art.Add<Tomahawk>(g);
			t.axe = Part(g, "Axe").transform;
			t.audioSource = a;
			return t;
		}

		/// <summary>A dropped weapon: one hidden child per droppable gun, shown by name.</summary>
		public static PickItem PickItemTemplate()
		{
			GameObject g = new GameObject("PickItem");
			g.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 1f);
			Body(g);
			PickItem p = Art.Add<PickItem>(g);
			string[] guns = { "AssaultRifle", "Shotgun", "PaintballGun", "SniperRifle", "RocketLauncher", "Pistol", "Magnum" };
			p.itemList = new GameObject[guns.Length];
			for (int i = 0; i < guns.Length; i++)
			{
				GameObject gun = Art.Child(g, guns[i]);
				gun.AddComponent<MeshFilter>();
				gun.AddComponent<MeshRenderer>();
				gun.SetActive(false);
				p.itemList[i] = gun;
			}
			return p;
		}
	}
}
