// The match's prefabs of the GameMenu bundle (_Multiplayer, Armory) and the test map scene "TestMap"
// (Maps.txt: TestMap-1-Yes-Yes; its bundle names the scene), built as GameMenu, RoomMultiplayerMenu
// and the scripts on _Multiplayer expect them: components, tags, children and inspector fields.
using UnityEngine;

namespace GameHost
{
	public static class Match
	{
		public const string TestMap = "TestMap";

		public static void RegisterPrefabs()
		{
			Engine.RegisterPrefab("_Multiplayer", Engine.Build(Multiplayer));
			Engine.RegisterPrefab("Armory", Engine.Build(Armory));
		}

		public static void RegisterScenes()
		{
			Engine.RegisterScene(TestMap, BuildTestMap);
		}

		// ---- _Multiplayer ----

		/// <summary>
		/// The match's object (tag "Network"), spawned by GameMenu at _AllPoints/MultiplayerMenu: the PhotonView that
		/// RoomMultiplayerMenu gives scene view ID 1, RoomMultiplayerMenu (first, so its Start sets the ID before the
		/// others send on it), Scoreboard, PlayerGUI with its HUD, WhoKilledWho, MultiplayerChat, SpawnDestroyPlayer,
		/// LoadMainMenu, BuyMenu, RadarSystem, FinalScreen, WarningGUI, OptionsSetting, InputManager, FramesPerSecond;
		/// children: the welcome (spectator) camera, the enable helper, the "isTyping" flag object, the nuke siren,
		/// the nuke flash, MouseSensitivity/InvertedAim and the HUD (Player.Hud). The spectator prefab is the
		/// player's (Player.RegisterPrefabs gives it to RoomMultiplayerMenu).
		/// </summary>
		public static GameObject Multiplayer()
		{
			GameObject mp = new GameObject("_Multiplayer");
			mp.tag = "Network";
			PhotonView view = mp.AddComponent<PhotonView>();
			view.viewID = 1;
			RoomMultiplayerMenu rmm = Art.Add<RoomMultiplayerMenu>(mp);
			AudioSource sounds = mp.AddComponent<AudioSource>();
			sounds.playOnAwake = false;

			GameObject sensitivity = Art.Child(mp, "MouseSensitivity");
			sensitivity.tag = "MouseSensitivity";
			GameObject inverted = Art.Child(sensitivity, "InvertedAim");

			GameObject helper = Art.Child(mp, "EnableHelper");
			helper.tag = "EnableHelper";
			GameObject typing = Art.Child(mp, "False");
			typing.tag = "isTyping";

			GameObject siren = Art.Child(mp, "NukeSiren");
			AudioSource sirenSource = siren.AddComponent<AudioSource>();
			sirenSource.playOnAwake = false;
			GameObject flash = Art.Child(mp, "WhiteScreen");
			GUITexture white = flash.AddComponent<GUITexture>();
			white.texture = Art.Tex("white");
			flash.transform.localScale = new Vector3(0f, 0f, 1f);

			// The welcome camera: RoomMultiplayerMenu unparents it; its orbit follows a spectated player.
			GameObject welcome = Art.Child(mp, "WelcomeCamera");
			welcome.transform.localPosition = new Vector3(0f, 10f, -20f);
			welcome.transform.localRotation = Quaternion.Euler(20f, 0f, 0f);
			TPSMouseOrbit orbit = Art.Add<TPSMouseOrbit>(welcome);
			WelcomeCamera wc = Art.Add<WelcomeCamera>(welcome);
			wc.mouseOrbit = orbit;
			GameObject lens = Art.Child(welcome, "Camera");
			lens.tag = "MainCamera";
			lens.AddComponent<Camera>();
			lens.AddComponent<AudioListener>();

			rmm.whiteScreen = white;
			rmm.blackSky = new Material(Shader.Find("Skybox/6 Sided"));
			rmm.enableHelper = helper;
			rmm.nukeAudioSource = sirenSource;
			rmm.spectatorCamera = welcome;
			rmm.mapPreviews.Add(Art.Tex(TestMap));

			Scoreboard sb = Art.Add<Scoreboard>(mp);
			sb.rmm = rmm;
			Art.Add<PlayerGUI>(mp);
			Player.Hud(mp);

			WhoKilledWho wkw = Art.Add<WhoKilledWho>(mp);
			GameObject killSounds = Art.Child(mp, "KillSounds");
			wkw.audioSource = killSounds.AddComponent<AudioSource>();
			wkw.audioSource.playOnAwake = false;
			Art.Add<MultiplayerChat>(mp);
			Art.Add<SpawnDestroyPlayer>(mp);
			LoadMainMenu lmm = Art.Add<LoadMainMenu>(mp);
			lmm.rmm = rmm;
			lmm.enabled = false;
			Art.Add<BuyMenu>(mp);
			RadarSystem rs = Art.Add<RadarSystem>(mp);
			rs.inposition = new Vector2(41f, 29f);
			FinalScreen fs = Art.Add<FinalScreen>(mp);
			fs.rmm = rmm;
			fs.finalTextStyle = new GUIStyle();
			fs.finalTextStyle.alignment = TextAnchor.MiddleCenter;
			fs.finalTextStyle.font = Art.Skin.font;
			Art.Add<WarningGUI>(mp);
			OptionsSetting os = Art.Add<OptionsSetting>(mp);
			os.MouseSensitivity = sensitivity;
			os.InvertedAim = inverted;
			InputManager im = Art.Add<InputManager>(mp);
			im.enableHelper = helper;
			Art.Add<FramesPerSecond>(mp);
			return mp;
		}

		// ---- Armory ----

		/// <summary>
		/// An armory spot (tag "Armory", RadarSystem marks it): ArmorySpot with a trigger a player walks into, its
		/// screen icon (a GUITexture it moves to the spot's viewport point), the point the icon follows and the
		/// energy wall that grows in nuke mode.
		/// </summary>
		public static GameObject Armory()
		{
			GameObject a = new GameObject("Armory");
			a.tag = "Armory";
			SphereCollider trigger = a.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 3f;
			ArmorySpot spot = Art.Add<ArmorySpot>(a);

			GameObject icon = Art.Child(a, "ArmoryIcon");
			icon.transform.localScale = new Vector3(0f, 0f, 1f);
			GUITexture it = icon.AddComponent<GUITexture>();
			it.texture = Art.Tex("armoryIcon");
			it.pixelInset = new Rect(-16f, -16f, 32f, 32f);
			icon.SetActive(false);
			spot.armoryIcon = icon.transform;

			GameObject display = Art.Child(a, "PositionDisplay");
			display.transform.localPosition = new Vector3(0f, 3f, 0f);
			spot.positionDisplay = display.transform;

			GameObject wall = Art.Child(a, "EnergyWall");
			wall.AddComponent<MeshFilter>();
			wall.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Transparent/Diffuse"));
			wall.SetActive(false);
			spot.energyWall = wall;
			return a;
		}

		// ---- the test map ----

		/// <summary>
		/// TestMap: ground and walls (colliders) and "_AllPoints" with what GameMenu and RoomMultiplayerMenu look
		/// for: MultiplayerMenu, SpectatorCamera, SpawnPoints (two RedSpawn, two BlueSpawn), MapName (child 0 named
		/// as the map: CheckOurMap compares it with the room's MapName), Armory, the vehicles' CarPoint1 (Hummer),
		/// CarPoint5 (a CarPoint with 5 gets a JetShip) and JetPoint1, Ladders, _MetalObjects, _Snow/Dirt,
		/// _InvisibleWalls and a TriggerDamage zone under the ground.
		/// </summary>
		public static void BuildTestMap()
		{
			GameObject level = new GameObject("Level");
			Block(level, "Ground", new Vector3(0f, -0.5f, 0f), new Vector3(120f, 1f, 120f));
			Block(level, "WallNorth", new Vector3(0f, 2f, 40f), new Vector3(80f, 4f, 1f));
			Block(level, "WallSouth", new Vector3(0f, 2f, -40f), new Vector3(80f, 4f, 1f));
			Block(level, "WallEast", new Vector3(40f, 2f, 0f), new Vector3(1f, 4f, 80f));
			Block(level, "WallWest", new Vector3(-40f, 2f, 0f), new Vector3(1f, 4f, 80f));
			Block(level, "Cover1", new Vector3(-8f, 1f, 0f), new Vector3(2f, 2f, 6f));
			Block(level, "Cover2", new Vector3(8f, 1f, 0f), new Vector3(2f, 2f, 6f));

			GameObject all = new GameObject("_AllPoints");
			Point(all, "MultiplayerMenu", new Vector3(0f, 30f, 0f), 0f);
			GameObject spectator = Point(all, "SpectatorCamera", new Vector3(0f, 15f, -35f), 0f);
			spectator.transform.rotation = Quaternion.Euler(25f, 0f, 0f);
			GameObject spawns = Point(all, "SpawnPoints", Vector3.zero, 0f);
			Point(spawns, "RedSpawn", new Vector3(-4f, 0.1f, 30f), 180f);
			Point(spawns, "RedSpawn", new Vector3(4f, 0.1f, 30f), 180f);
			Point(spawns, "BlueSpawn", new Vector3(-4f, 0.1f, -30f), 0f);
			Point(spawns, "BlueSpawn", new Vector3(4f, 0.1f, -30f), 0f);
			GameObject mapName = Point(all, "MapName", Vector3.zero, 0f);
			Point(mapName, TestMap, Vector3.zero, 0f);
			Point(all, "Armory", new Vector3(0f, 0f, 0f), 0f);
			Point(all, "CarPoint1", new Vector3(-20f, 0.5f, -20f), 0f);
			Point(all, "CarPoint5", new Vector3(20f, 0.5f, 20f), 180f);
			Point(all, "JetPoint1", new Vector3(20f, 0.5f, -20f), 0f);

			GameObject ladders = Point(all, "Ladders", Vector3.zero, 0f);
			Block(ladders, "Ladder1", new Vector3(0f, 2f, 39f), new Vector3(1f, 4f, 0.5f)).layer = 2; // rays skip it, as the glitch check needs
			GameObject metal = Point(all, "_MetalObjects", Vector3.zero, 0f);
			Block(metal, "Crate1", new Vector3(-15f, 0.75f, 10f), new Vector3(1.5f, 1.5f, 1.5f));
			GameObject snow = Point(all, "_Snow/Dirt", Vector3.zero, 0f);
			Block(snow, "DirtPatch", new Vector3(15f, 0.05f, -10f), new Vector3(6f, 0.1f, 6f));
			GameObject invisible = Point(all, "_InvisibleWalls", Vector3.zero, 0f);
			Block(invisible, "Ceiling", new Vector3(0f, 60f, 0f), new Vector3(120f, 1f, 120f));
			GameObject kill = Block(all, "TriggerDamage", new Vector3(0f, -30f, 0f), new Vector3(400f, 2f, 400f));
			kill.GetComponent<Collider>().isTrigger = true;
		}

		static GameObject Point(GameObject parent, string name, Vector3 position, float yaw)
		{
			GameObject g = new GameObject(name);
			g.transform.parent = parent.transform;
			g.transform.position = position;
			g.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
			return g;
		}

		// A box with its collider and a renderer (its material named after a shader, as GameMenu re-finds shaders).
		static GameObject Block(GameObject parent, string name, Vector3 position, Vector3 size)
		{
			GameObject g = Point(parent, name, position, 0f);
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			g.AddComponent<BoxCollider>().size = size;
			return g;
		}
	}
}
