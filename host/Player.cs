// The player and spectator prefabs, the pools' templates on _xXx8's ObjectPooling, and the HUD objects that
// PlayerGUI writes (Player.Hud, called for _Multiplayer): built as the code expects them, with the fields
// Unity's inspector would fill. Layers as the code's masks tell: 8 the players' character controllers
// (bullets and the aim ray skip them; flames and explosions find them), 9 the ragdoll bones, 10 the remote
// hitboxes (PlayerDamage sets it with their tags and HitBox scripts when a remote player spawns).
using System.Collections.Generic;
using UnityEngine;

namespace GameHost
{
	public static class Player
	{
		/// <summary>The guns of WepConf.txt that GunSelector carries (names as there), with the kinds the code pairs them with.</summary>
		static readonly string[] guns = { "AssaultRifle", "Shotgun", "PaintballGun", "SniperRifle", "RocketLauncher", "Pistol", "Magnum", "Knife" };
		/// <summary>
		/// The gun tables run parallel to guns: Gun(i) reads gunTypes, bulletTypes, singleFire and
		/// reloadTimes at the same index, and MakePlayer loops over guns.Length. Every table must
		/// therefore keep eight entries, in this order, or Gun throws IndexOutOfRangeException. For
		/// example, i = 3 gives SniperRifle, GunType.Sniper, BulletType.Railgun, single fire and a
		/// 2.5 s reload. Pistol and Magnum share both their kind and their bullet type.
		/// </summary>
		static readonly GunType[] gunTypes = { GunType.Rifle, GunType.Shotgun, GunType.Paintball, GunType.Sniper, GunType.RPG, GunType.Pistol, GunType.Pistol, GunType.Knife };
		static readonly BulletType[] bulletTypes = { BulletType.Hammer, BulletType.Blast, BulletType.Plasma, BulletType.Railgun, BulletType.Rocket, BulletType.Hammer, BulletType.Hammer, BulletType.ShotgunCone };
		/// <summary>
		/// Only index 0 (AssaultRifle) is false. The other seven guns get singleFire = true.
		/// </summary>
		static readonly bool[] singleFire = { false, true, true, true, true, true, true, true };
		static readonly float[] reloadTimes = { 1.6f, 2.2f, 1.8f, 2.5f, 2.5f, 1.2f, 1.4f, 1f };

		/// <summary>
		/// Both are null until RegisterPrefabs runs. Pools dereferences playerPrefab, and
		/// Combat.RegisterPrefabs and Match read these fields, so whatever reads them must run
		/// after RegisterPrefabs.
		/// </summary>
		public static GameObject playerPrefab, spectatorPrefab;

		/// <summary>
		/// Registers "Player" and "Spectator", fills _xXx8's ObjectPooling (templates and the player) and gives
		/// _Multiplayer's RoomMultiplayerMenu its spectator prefab (both prefabs are registered before this runs).
		/// </summary>
		public static void RegisterPrefabs()
		{
			// The player has to be built and stored first, because Pools below calls
			// playerPrefab.GetComponent to fill ourPlayerInstance.
			playerPrefab = Engine.Build(MakePlayer);
			spectatorPrefab = Engine.Build(MakeSpectator);
			Engine.RegisterPrefab("Player", playerPrefab);
			Engine.RegisterPrefab("Spectator", spectatorPrefab);
			// _xXx8 and _Multiplayer are found by name. When either one is not registered, its
			// step is skipped without any message, and the pools or the spectator field stay
			// unfilled.
			GameObject x = Engine.Prefab("_xXx8");
			if (x != null)
			{
				Engine.Build(() => Pools(x.GetComponent<ObjectPooling>()));
			}
			GameObject mp = Engine.Prefab("_Multiplayer");
			if (mp != null)
			{
				// This assumes the _Multiplayer prefab carries a RoomMultiplayerMenu;
				// Match.Multiplayer adds one. Without it, this line throws NullReferenceException.
				mp.GetComponent<RoomMultiplayerMenu>().spectatorPrefab = spectatorPrefab;
			}
		}

		// ---- small parts ----

		public static Material Mat(string name)
		{
			// Each call creates a separate Material. Changing one, as TeamMat does with colour and
			// texture, never affects the others.
			Material m = new Material(Shader.Find("Diffuse"));
			m.name = name;
			return m;
		}

		static GameObject Child(GameObject parent, string name, Vector3 localPos)
		{
			// Art.Child has already parented the object and zeroed its localPosition; this line
			// then moves it to the given offset.
			GameObject g = Art.Child(parent, name);
			g.transform.localPosition = localPos;
			return g;
		}

		static MeshRenderer Mesh(GameObject g, string material)
		{
			// The MeshFilter gets no mesh, so the renderer is there for the scripts to toggle and
			// recolour, but it draws no geometry.
			g.AddComponent<MeshFilter>();
			MeshRenderer r = g.AddComponent<MeshRenderer>();
			r.sharedMaterial = Mat(material);
			return r;
		}

		static AudioSource Sound(GameObject g, string clip)
		{
			AudioSource a = g.AddComponent<AudioSource>();
			a.playOnAwake = false;
			// A null name leaves the source with no clip. Several sources here are made that way,
			// for example the charge and footstep sources.
			a.clip = clip == null ? null : Art.Clip(clip);
			return a;
		}

		static AnimationClip Clip(string name)
		{
			// The clip is empty and carries only its name. Each call makes a new instance, so two
			// calls with the same name give two different clips.
			AnimationClip c = new AnimationClip();
			c.name = name;
			return c;
		}

		/// <summary>An Animation holding these clips (the names the scripts play).</summary>
		static Animation Anim(GameObject g, params AnimationClip[] clips)
		{
			Animation a = g.AddComponent<Animation>();
			a.animations = clips;
			// With playAutomatically off, no clip starts on its own; clips play only when the
			// scripts call Play on them.
			a.playAutomatically = false;
			return a;
		}

		static WalkAudios Steps(string name)
		{
			WalkAudios w = new WalkAudios();
			// Each set always holds exactly two clips, the given name with 1 and 2 appended. For
			// example, "StepSnow" gives StepSnow1 and StepSnow2.
			w.audios = new[] { Art.Clip(name + "1"), Art.Clip(name + "2") };
			return w;
		}

		static T Box<T>(GameObject parent, string name, Vector3 localPos, Vector3 size) where T : Collider
		{
			GameObject g = Child(parent, name, localPos);
			T c = g.AddComponent<T>();
			// size is read by collider kind. A BoxCollider takes the whole vector as its size. A
			// SphereCollider takes size.x / 2 as its radius and ignores y and z, so the head's
			// (0.3, 0, 0) becomes a radius of 0.15. Any other collider type gets no size at all.
			// The casts go through Collider so the compiler accepts converting the type parameter.
			if (c is BoxCollider)
			{
				((BoxCollider)(Collider)c).size = size;
			}
			else if (c is SphereCollider)
			{
				((SphereCollider)(Collider)c).radius = size.x / 2f;
			}
			return c;
		}

		// ---- the player ----

		/// <summary>
		/// Tag "Player", no PhotonView (SpawnDestroyPlayer adds it). Root: VariableHolder, CharacterController (layer 8),
		/// PlayerController, PlayerLocationSync, PlayerDamage, TeamSetup, FootstepController, VehicleClient, GrenadeThrower,
		/// PickNewWeapon, the yaw TPSMouseLook and EnableHelper. Children: the first-person rig (DeactivateCameraRoot; camera
		/// root with the pitch TPSMouseLook, TPSMouseOrbit and the first-person GunSelector), the third-person soldier
		/// (SoldierAnimation, body, hitboxes, third-person GunSelector, typing bubble), the aim and ground points (AimTarget),
		/// the name label and the ragdoll (PlayerDamage takes it at its first setup). HidePlayer switches the third-person
		/// guns and the name label with the body (VariableHolder.localObjectsDeactivate): shown only on spawned remote copies.
		/// </summary>
		public static GameObject MakePlayer()
		{
			GameObject root = new GameObject("Player");
			root.tag = "Player";
			root.layer = 8;
			// The root's first AudioSource plays the "Spawn" clip and becomes vh.spawnAudio. The
			// root ends up with six AudioSources, and each field below points at its own one.
			AudioSource rootAudio = Sound(root, "Spawn");
			CharacterController cc = root.AddComponent<CharacterController>();
			// With the centre at 1.1 and a height of 2.2, the capsule runs from the root's origin,
			// at the feet, up to 2.2 m.
			cc.center = new Vector3(0f, 1.1f, 0f);
			cc.radius = 0.44f;
			cc.height = 2.2f;
			VariableHolder vh = root.AddComponent<VariableHolder>();
			PlayerController pc = root.AddComponent<PlayerController>();
			PlayerLocationSync pls = root.AddComponent<PlayerLocationSync>();
			PlayerDamage pd = root.AddComponent<PlayerDamage>();
			TeamSetup ts = root.AddComponent<TeamSetup>();
			FootstepController fc = root.AddComponent<FootstepController>();
			VehicleClient vc = root.AddComponent<VehicleClient>();
			GrenadeThrower gt = root.AddComponent<GrenadeThrower>();
			PickNewWeapon pnw = root.AddComponent<PickNewWeapon>();
			// Turning is split: this yaw look on the root handles MouseX, and the pitch look on
			// the camera child handles MouseY. Horizontal turning rotates the whole player;
			// vertical turning tilts only the camera, with the gun that is parented under it.
			TPSMouseLook yaw = root.AddComponent<TPSMouseLook>();
			yaw.axes = RotationAxes.MouseX;
			yaw.vh = vh;
			EnableHelper eh = root.AddComponent<EnableHelper>();

			// Ground probe: AimTarget casts from RayCastPoint (looking down) to place GroundPoint; PlayerController
			// counts the player grounded while they are less than 0.89 apart.
			GameObject rayPoint = Child(root, "RayCastPoint", new Vector3(0f, 0.5f, 0f));
			// A 90° turn about X points this object's forward (+Z) straight down, which is the
			// direction the ground probe casts along.
			rayPoint.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
			GameObject groundPoint = Child(root, "GroundPoint", Vector3.zero);
			AimTarget ground = groundPoint.AddComponent<AimTarget>();
			ground.groundObject = true;
			ground.mainCameraT = rayPoint.transform;

			// First-person rig: playerCameraActivator stays active, its CameraRoot is what it switches.
			GameObject activator = Child(root, "FirstPerson", Vector3.zero);
			DeactivateCameraRoot dcr = activator.AddComponent<DeactivateCameraRoot>();
			// The chain CameraRoot (1.7 m, eye height), then CameraShaker, MainCamera, GunRoot and
			// GunSelector means that a shake or a camera animation moves the camera and the
			// first-person guns together.
			GameObject cameraRoot = Child(activator, "CameraRoot", new Vector3(0f, 1.7f, 0f));
			TPSMouseOrbit orbit = cameraRoot.AddComponent<TPSMouseOrbit>();
			GameObject shaker = Child(cameraRoot, "CameraShaker", Vector3.zero);
			GameObject cam = Child(shaker, "MainCamera", Vector3.zero);
			cam.tag = "MainCamera";
			Camera camera = cam.AddComponent<Camera>();
			camera.fieldOfView = ColorHelper.defaultFOV;
			cam.AddComponent<AudioListener>();
			TPSMouseLook pitch = cam.AddComponent<TPSMouseLook>();
			pitch.axes = RotationAxes.MouseY;
			pitch.vh = vh;
			// The camera and GunRoot each get their own Animation. Both hold a clip named
			// MainCameraIdle, but each is a separate instance made by Clip.
			Animation camAnim = Anim(cam, Clip("MainCameraIdle"), Clip("MainCameraWalk"));
			GameObject gunRoot = Child(cam, "GunRoot", Vector3.zero);
			Animation gunAnim = Anim(gunRoot, Clip("MainCameraIdle"), Clip("WeaponWalkSway"));
			// This sits 0.25 m right, 0.25 m down and 0.4 m forward of the camera, so the
			// first-person guns appear at the lower right of the view.
			GameObject fpGuns = Child(gunRoot, "GunSelector", new Vector3(0.25f, -0.25f, 0.4f));
			GunSelector fpgs = fpGuns.AddComponent<GunSelector>();
			GameObject throwPoint = Child(cam, "ThrowPosition", new Vector3(0.2f, 0f, 0.6f));
			Material hands = Mat("Hands");

			// Third-person soldier (shown on the remote copies; hidden on our own).
			GameObject soldier = Child(root, "Soldier", Vector3.zero);
			SoldierAnimation sa = soldier.AddComponent<SoldierAnimation>();
			List<AnimationClip> soldierClips = new List<AnimationClip>();
			sa.normalSet = Set("Rifle", soldierClips);
			sa.pistolSet = Set("Pistol", soldierClips);
			sa.knifeSet = Set("Knife", soldierClips);
			sa.running = Clip("Run");
			sa.jumpPose = Clip("JumpPose");
			sa.reload = Clip("Reload");
			soldierClips.AddRange(new[] { sa.running, sa.jumpPose, sa.reload });
			Anim(soldier, soldierClips.ToArray());
			GameObject soldierRoot = Child(soldier, "SoldierRoot", Vector3.zero);
			GameObject body = Child(soldierRoot, "Body", Vector3.zero);
			body.AddComponent<MeshFilter>();
			SkinnedMeshRenderer bodyRenderer = body.AddComponent<SkinnedMeshRenderer>();
			bodyRenderer.sharedMaterial = Mat("SoldierBody");
			// Hips at 1 m, then each spine link 0.2 m higher: Spine1 at 1.2 m and Spine2 at 1.4 m
			// above the soldier. The hand, the weapon spawn point and the attachments hang off
			// Spine2 and so follow its rotation.
			GameObject hips = Child(soldier, "Hips", new Vector3(0f, 1f, 0f));
			GameObject spine1 = Child(hips, "Spine1", new Vector3(0f, 0.2f, 0f));
			GameObject spine2 = Child(spine1, "Spine2", new Vector3(0f, 0.2f, 0f));
			GameObject torsoRoot = Child(spine2, "TorsoRoot", Vector3.zero);
			GameObject angleRef = Child(soldier, "AngleReference", new Vector3(0f, 1.5f, 0f));
			sa.vh = vh;
			sa.spine1 = spine1.transform;
			sa.spine2 = spine2.transform;
			sa.soldierRoot = soldierRoot.transform;
			sa.torsoRoot = torsoRoot.transform;
			sa.angleReference = angleRef.transform;

			// Hitboxes: plain colliders listed by body part (PlayerDamage tags them and adds HitBox on remote copies).
			GameObject boxes = Child(soldier, "Hitboxes", Vector3.zero);
			// The head is a sphere with radius 0.15 at 1.7 m. The torso box and the four limb
			// boxes follow. Only these Collider references go to VariableHolder, split by body
			// part.
			Collider head = Box<SphereCollider>(boxes, "HeadBox", new Vector3(0f, 1.7f, 0f), new Vector3(0.3f, 0f, 0f));
			Collider torso = Box<BoxCollider>(boxes, "TorsoBox", new Vector3(0f, 1.2f, 0f), new Vector3(0.5f, 0.6f, 0.3f));
			Collider[] limbs =
			{
				Box<BoxCollider>(boxes, "LeftLegBox", new Vector3(-0.12f, 0.45f, 0f), new Vector3(0.18f, 0.9f, 0.18f)),
				Box<BoxCollider>(boxes, "RightLegBox", new Vector3(0.12f, 0.45f, 0f), new Vector3(0.18f, 0.9f, 0.18f)),
				Box<BoxCollider>(boxes, "LeftArmBox", new Vector3(-0.33f, 1.25f, 0f), new Vector3(0.15f, 0.6f, 0.15f)),
				Box<BoxCollider>(boxes, "RightArmBox", new Vector3(0.33f, 1.25f, 0f), new Vector3(0.15f, 0.6f, 0.15f))
			};

			// The third-person guns hang under RightHand, below Spine2, so they turn with the
			// upper body and not with the root.
			GameObject hand = Child(spine2, "RightHand", new Vector3(0.3f, -0.1f, 0.3f));
			GameObject tpGuns = Child(hand, "ThirdPersonGuns", Vector3.zero);
			GunSelector tpgs = tpGuns.AddComponent<GunSelector>();
			tpgs.thirdPerson = true;
			GameObject weaponSpawn = Child(spine2, "WeaponSpawnPoint", new Vector3(0f, 0f, 0.5f));
			GameObject spectatePoint = Child(root, "SpectatePoint", new Vector3(0f, 2.2f, -3f));
			GameObject nano = Child(spine1, "Nanocompressors", Vector3.zero);
			MeshRenderer nanoRenderer = Mesh(nano, "Nanocompressors");
			nanoRenderer.enabled = false;
			GameObject attachments = Child(spine2, "Attachments", Vector3.zero);
			Mesh(Child(attachments, "LaserLight", new Vector3(0.3f, 0f, 0.5f)), "LaserLight");
			GameObject bubble = Child(soldier, "isTyping", new Vector3(0f, 2.35f, 0f));
			MeshRenderer bubbleRenderer = Mesh(bubble, "TypingBubble");

			// Aim point: AimTarget puts it where the camera looks; remote copies get it from PlayerLocationSync.
			GameObject aim = Child(root, "AimObject", new Vector3(0f, 1.7f, 10f));
			AimTarget aimTarget = aim.AddComponent<AimTarget>();
			aimTarget.mainCameraT = cam.transform;
			sa.aimTarget = aim.transform;

			// Weapons: the same names first- and third-person.
			List<GameObject> fpList = new List<GameObject>(), tpList = new List<GameObject>();
			// Each pass adds one first-person and one third-person gun with the same name, so both
			// lists stay aligned index by index. The Shield is appended last to both, which gives
			// nine entries each, with the Shield at index 8.
			for (int i = 0; i < guns.Length; i++)
			{
				fpList.Add(Gun(fpGuns, i, vh, false));
				tpList.Add(Gun(tpGuns, i, vh, true));
			}
			fpList.Add(Shield(fpGuns, vh));
			tpList.Add(Shield(tpGuns, vh));
			fpgs.variableHolder = vh;
			fpgs.weaponList = fpList.ToArray();
			tpgs.variableHolder = vh;
			tpgs.weaponList = tpList.ToArray();

			// Name label (TeamSetup moves it under _xXx8 and shows it over teammates; hidden with the body).
			NameLabel nl = Label(root, pd, pls);

			// Ragdoll shown at death (kinematic until then).
			RagdollController ragdoll = Ragdoll(root);

			// Wiring, as the inspector would hold it.
			vh.playerCamera = camera;
			vh.playerBody = bodyRenderer;
			vh.gunSelector = fpGuns;
			vh.thirdPersonGunSelector = tpGuns;
			vh.cameraMouseLook = cam;
			vh.controller = cc;
			vh.spectatePoint = spectatePoint.transform;
			vh.controlObjects.playerCamera = cam;
			vh.controlObjects.AimObject = aim;
			vh.controlObjects.CameraShaker = shaker;
			// Arrays such as nanocompressors, sharedScripts, localScripts and
			// localObjectsDeactivate are filled here by hand, since no inspector assigns them in
			// this build.
			vh.nanocompressors = new[] { nanoRenderer };
			vh.weaponSpawnPoint = weaponSpawn.transform;
			vh.playerCameraActivator = activator;
			vh.spawnAudio = rootAudio;
			vh.grenadeThrower = gt;
			vh.sharedScripts = new MonoBehaviour[] { pls, pd, ts, fc };
			vh.localScripts = new MonoBehaviour[] { pc, eh, yaw, pitch, ground, aimTarget, vc, pnw };
			vh.localObjectsDeactivate = new[] { attachments, tpGuns, nl.gameObject };
			// This is an empty array rather than null, so code that loops over flameParticles runs
			// zero times instead of throwing.
			vh.flameParticles = new ParticleSystem[0];
			vh.soldierAnimation = sa;
			vh.headBoxes = new[] { head };
			vh.torsoBoxes = new[] { torso };
			vh.limbsBoxes = limbs;

			pc.RayCastPoint = rayPoint.transform;
			pc.GroundPoint = groundPoint.transform;
			pc.playerCamera = cam.transform;
			pc.mainCamera = cam.transform;
			pc.gunRoot = gunRoot.transform;
			// The field name chargeSOund is used as the script spells it. The clip sits on
			// PlayerController, and its source is a separate, clipless AudioSource on the root.
			pc.chargeSOund = Art.Clip("Charge");
			pc.chargeAudioSource = Sound(root, null);
			pc.cameraAnimation = camAnim;
			pc.weaponAnimation = gunAnim;

			pls.lookTarget = aim.transform;
			pls.cameraRotation = angleRef.transform;
			// The teleport effect is built as its own object through Engine.Build, not as a child
			// of the player.
			pls.teleportEffect = Engine.Build(TeleportEffect);
			pls.isTyping = bubbleRenderer;
			pls.gunSelector = tpGuns;
			pls.weaponSpawnObject = weaponSpawn.transform;

			pd.audioLocation = Sound(root, "Hurt");
			pd.cameraShaker = shaker.transform;
			pd.cam = cam.transform;

			ts.playerBody = new Renderer[] { bodyRenderer };
			ts.handMaterial = hands;
			ts.labelMaterial = nl.mainText.material;
			// Each team gets its own tinted material, with a placeholder texture named after the
			// material, such as BluePlayer.
			ts.bluePlayerMat = TeamMat("BluePlayer", ColorHelper.SelrilioBlue);
			ts.redPlayerMat = TeamMat("RedPlayer", ColorHelper.SelrilioRed);
			ts.nl = nl;

			fc.audioSource = Sound(root, null);
			fc.jumpAudioSource = Sound(root, "Jump");
			fc.walkOnSnow = Steps("StepSnow");
			fc.walkOnMetal = Steps("StepMetal");
			fc.walkOnConcrete = Steps("StepConcrete");
			fc.climbLadder = Steps("StepLadder");
			fc.vh = vh;

			gt.throwPosition = throwPoint.transform;
			gt.vh = vh;
			gt.throwAudio = Sound(root, "Throw");
			gt.gunSelector = fpgs;
			pnw.gunSelector = fpGuns;

			eh.fpsController = pc;
			eh.weaponManager = fpgs;
			eh.mouseLook1 = pitch;
			eh.mouseLook2 = yaw;
			eh.tpsMouseOrbit = orbit;
			dcr.gs = fpgs;
			dcr.soldierCamera = cam.transform;
			dcr.objectToDeactivate = cameraRoot;
			dcr.enableHelper = eh;
			return root;
		}

		static Material TeamMat(string name, Color c)
		{
			Material m = Mat(name);
			m.mainTexture = Art.Tex(name);
			// These properties are set by name. The colour passed in becomes both the specular
			// colour and the main colour.
			m.SetFloat("_Shininess", 0.3f);
			m.SetColor("_SpecColor", c);
			m.color = c;
			return m;
		}

		static SoldierAnimation.AnimationSet Set(string prefix, List<AnimationClip> all)
		{
			SoldierAnimation.AnimationSet s = new SoldierAnimation.AnimationSet();
			s.idle = Clip(prefix + "Idle");
			s.walk = Clip(prefix + "Walk");
			s.fire = Clip(prefix + "Fire");
			s.crouchIdle = Clip(prefix + "CrouchIdle");
			s.crouchWalk = Clip(prefix + "CrouchWalk");
			s.crouchFire = Clip(prefix + "CrouchFire");
			// Six clips per set go into the shared list; the three sets, called one after another,
			// add 18.
			all.AddRange(new[] { s.idle, s.walk, s.fire, s.crouchIdle, s.crouchWalk, s.crouchFire });
			return s;
		}

		/// <summary>
		/// A gun named as in WepConf.txt: MachineGun with its BulletTraceGenerator (child at the muzzle: MachineGun
		/// Setup pairs them), BulletCaseGenerator and muzzleFlashGenerator; first-person ones have the Animation
		/// MachineGun plays.
		/// </summary>
		static GameObject Gun(GameObject parent, int i, VariableHolder vh, bool thirdPerson)
		{
			// i indexes both guns and the parallel tables declared at the top of the class. It
			// must stay below guns.Length.
			string name = guns[i];
			GameObject g = Child(parent, name, Vector3.zero);
			MachineGun mg = g.AddComponent<MachineGun>();
			mg.gunType = gunTypes[i];
			mg.singleFire = singleFire[i];
			mg.bulletType = bulletTypes[i];
			mg.reloadTime = reloadTimes[i];
			mg.fireAudio = Art.Clip(name + "Fire");
			mg.reloadAudio = Art.Clip(name + "Reload");
			mg.takeInSound = Art.Clip(name + "TakeIn");
			mg.variableHolder = vh;
			mg.audioSource = Sound(g, null);
			mg.takeInAudioSource = Sound(g, null);
			// Only SniperRifle (Sniper) and PaintballGun (Paintball) get a scope texture; every
			// other gun leaves scopeTexture unset.
			if (mg.gunType == GunType.Sniper || mg.gunType == GunType.Paintball)
			{
				mg.scopeTexture = Art.Tex(name + "Scope");
			}
			// Only first-person copies get an Animation and a Model child. Third-person copies
			// carry the MachineGun and its generators but no model of their own.
			if (!thirdPerson)
			{
				mg.animations.idle = Clip(name + "Idle");
				mg.animations.fire = Clip(name + "Fire");
				mg.animations.reload = Clip(name + "Reload");
				mg.animations.takeIn = Clip(name + "TakeIn");
				mg.animations.noAmmoTakeIn = Clip(name + "NoAmmoTakeIn");
				Anim(g, mg.animations.idle, mg.animations.fire, mg.animations.reload, mg.animations.takeIn, mg.animations.noAmmoTakeIn);
				Mesh(Child(g, "Model", Vector3.zero), name);
			}
			GameObject muzzle = Child(g, "BulletTraceGenerator", new Vector3(0f, 0.05f, 0.6f));
			BulletTraceGenerator btg = muzzle.AddComponent<BulletTraceGenerator>();
			btg.pointAudioSource = Sound(muzzle, null);
			mg.bulletTraceGeneratorScript = btg;
			// Every gun, the Knife included, gets a BulletTraceGenerator. Only non-knife guns get
			// a muzzle flash.
			if (mg.gunType != GunType.Knife)
			{
				GameObject flash = Child(g, "MuzzleFlash", new Vector3(0f, 0.05f, 0.65f));
				muzzleFlashGenerator mfg = flash.AddComponent<muzzleFlashGenerator>();
				mfg.muzzleFlash = Mesh(Child(flash, "Flash", Vector3.zero), "MuzzleFlash");
				// The flash renderer starts disabled, so nothing shows until the flash generator
				// enables it.
				mfg.muzzleFlash.enabled = false;
				mg.muzzleFlashGeneratorScript = mfg;
			}
			// The Knife and the RocketLauncher (RPG) get no case ejector. So the RocketLauncher
			// has a flash but no cases, the Knife has neither, and the other six have both.
			if (mg.gunType != GunType.Knife && mg.gunType != GunType.RPG)
			{
				GameObject eject = Child(g, "BulletCaseGenerator", new Vector3(0.05f, 0.05f, 0.2f));
				mg.bulletCaseGeneratorScript = eject.AddComponent<BulletCaseGenerator>();
			}
			return g;
		}

		/// <summary>The "Shield" slot: PortableShield (no MachineGun; GunSelector sends it Initialize).</summary>
		static GameObject Shield(GameObject parent, VariableHolder vh)
		{
			GameObject g = Child(parent, "Shield", Vector3.zero);
			PortableShield ps = g.AddComponent<PortableShield>();
			ps.vh = vh;
			// The animation clip and the audio clip share the name "ShieldTakeIn" but are
			// different objects of different types.
			ps.takeInAnimation = Clip("ShieldTakeIn");
			Anim(g, ps.takeInAnimation);
			ps.takeInSound = Art.Clip("ShieldTakeIn");
			ps.takeInAudioSource = Sound(g, null);
			Mesh(Child(g, "Model", Vector3.zero), "Shield");
			return g;
		}

		/// <summary>
		/// NameLabel (rootChild "Label" that TeamSetup shows over teammates; rootRootChild "Visible" that the label hides
		/// behind the camera), its name texts, health line and rank icons. The texts share one material: TeamSetup's labelMaterial.
		/// </summary>
		static NameLabel Label(GameObject root, PlayerDamage pd, PlayerLocationSync pls)
		{
			GameObject g = Child(root, "NameLabel", Vector3.zero);
			NameLabel nl = g.AddComponent<NameLabel>();
			GameObject label = Child(g, "Label", Vector3.zero);
			// Label starts inactive, so no name shows until something activates it.
			label.SetActive(false);
			GameObject visible = Child(label, "Visible", Vector3.zero);
			Material mat = Mat("NameLabel");
			GameObject main = Child(visible, "Name", Vector3.zero);
			nl.mainText = main.AddComponent<GUIText>();
			nl.mainText.material = mat;
			nl.mainText.fontSize = 14;
			// The shadow at (-39, -1) sits one pixel right of and one pixel below the name at
			// (-40, 0).
			nl.mainText.pixelOffset = new Vector2(-40f, 0f);
			GameObject shadow = Child(visible, "NameShadow", Vector3.zero);
			nl.shadowText = shadow.AddComponent<GUIText>();
			nl.shadowText.fontSize = 14;
			nl.shadowText.color = Color.black;
			nl.shadowText.pixelOffset = new Vector2(-39f, -1f);
			GameObject hp = Child(visible, "HPLine", Vector3.zero);
			// A zero scale makes the GUITexture's size come from its pixel inset alone. This
			// health line sets no inset, though.
			hp.transform.localScale = Vector3.zero;
			nl.hpLine = hp.AddComponent<GUITexture>();
			nl.hpLine.texture = Art.Tex("NameLabelHP");
			nl.Top1 = Icon(visible, "Top1");
			nl.Top100 = Icon(visible, "Top100");
			nl.rootChild = label;
			nl.rootRootChild = visible;
			nl.player = root.transform;
			nl.pd = pd;
			nl.pls = pls;
			return nl;
		}

		static GameObject Icon(GameObject parent, string name)
		{
			GameObject g = Child(parent, name, Vector3.zero);
			g.transform.localScale = Vector3.zero;
			GUITexture t = g.AddComponent<GUITexture>();
			t.texture = Art.Tex(name);
			// Both rank icons use the same inset, so Top1 and Top100 sit in the same 12×12 spot to
			// the left of the name. Both start inactive.
			t.pixelInset = new Rect(-60f, -22f, 12f, 12f);
			g.SetActive(false);
			return g;
		}

		/// <summary>RagdollController with its body, camera (CameraCollision), default camera target and bones (layer 9).</summary>
		static RagdollController Ragdoll(GameObject root)
		{
			GameObject g = Child(root, "Ragdoll", Vector3.zero);
			RagdollController rc = g.AddComponent<RagdollController>();
			GameObject body = Child(g, "RagdollBody", Vector3.zero);
			body.AddComponent<MeshFilter>();
			rc.body = body.AddComponent<SkinnedMeshRenderer>();
			// The ragdoll body gets its own "SoldierBody" material instance and stays disabled,
			// while the soldier's body is a separate renderer.
			rc.body.sharedMaterial = Mat("SoldierBody");
			rc.body.enabled = false;
			GameObject nano = Child(g, "RagdollNanocompressors", Vector3.zero);
			MeshRenderer nanoRenderer = Mesh(nano, "Nanocompressors");
			nanoRenderer.enabled = false;
			rc.nanocompressors = new Renderer[] { nanoRenderer };
			GameObject target = Child(g, "CameraTarget", new Vector3(0f, 0.5f, 0f));
			rc.defaultCamTarget = target.transform;
			GameObject cam = Child(g, "RagdollCamera", new Vector3(0f, 2.5f, -3f));
			rc.cam = cam.AddComponent<Camera>();
			rc.cc = cam.AddComponent<CameraCollision>();
			rc.cc.pointToLookAt = target.transform;
			cam.AddComponent<AudioListener>();
			// The ragdoll camera and its AudioListener start inactive, so they do not compete with
			// the player's camera.
			cam.SetActive(false);
			rc.ragdollAudio = Sound(g, "Ragdoll");
			List<Rigidbody> bones = new List<Rigidbody>();
			// There are exactly two bones: a pelvis at 0.95 m and a chest at 1.35 m. Each is a
			// 0.4×0.4×0.3 box on layer 9, with a kinematic Rigidbody collected in order into
			// rc.ragdoll.
			foreach (KeyValuePair<string, Vector3> b in new[] { new KeyValuePair<string, Vector3>("RagdollPelvis", new Vector3(0f, 0.95f, 0f)), new KeyValuePair<string, Vector3>("RagdollChest", new Vector3(0f, 1.35f, 0f)) })
			{
				BoxCollider c = Box<BoxCollider>(g, b.Key, b.Value, new Vector3(0.4f, 0.4f, 0.3f));
				c.gameObject.layer = 9;
				Rigidbody rb = c.gameObject.AddComponent<Rigidbody>();
				rb.isKinematic = true;
				bones.Add(rb);
			}
			rc.ragdoll = bones.ToArray();
			return rc;
		}

		static GameObject TeleportEffect()
		{
			GameObject g = new GameObject("TeleportEffect");
			g.AddComponent<ParticleSystem>();
			// Sound turns playOnAwake off; this line turns it back on for this one source, so the
			// teleport sound plays as the effect appears. TimedObjectDestructor gets a timeOut of
			// 2.
			Sound(g, "Teleport").playOnAwake = true;
			g.AddComponent<TimedObjectDestructor>().timeOut = 2f;
			return g;
		}

		// ---- the spectator ----

		/// <summary>
		/// Tag "Spectator": PhotonView observing SimplePosSync, Rigidbody, SimplePosSync (camera, the owner's scripts,
		/// the shape remote players see, the typing bubble), SpectatorCam and its mouse look.
		/// </summary>
		public static GameObject MakeSpectator()
		{
			GameObject g = new GameObject("Spectator");
			g.tag = "Spectator";
			PhotonView pv = g.AddComponent<PhotonView>();
			Rigidbody rb = g.AddComponent<Rigidbody>();
			// No gravity keeps the spectator floating. freezeRotation stops physics from turning
			// the body, which leaves rotation to the mouse look.
			rb.useGravity = false;
			rb.freezeRotation = true;
			g.AddComponent<SphereCollider>().radius = 0.4f;
			SimplePosSync sps = g.AddComponent<SimplePosSync>();
			// SimplePosSync is the PhotonView's only observed component.
			pv.ObservedComponents = new List<Component> { sps };
			TPSMouseLook look = g.AddComponent<TPSMouseLook>();
			look.axes = RotationAxes.MouseXAndY;
			SpectatorCam sc = g.AddComponent<SpectatorCam>();
			GameObject cam = Art.Child(g, "SpectatorCamera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.AddComponent<AudioListener>();
			GameObject shape = Art.Child(g, "Shape");
			Mesh(shape, "SpectatorShape");
			// The shape starts inactive, and the bubble's renderer starts disabled.
			shape.SetActive(false);
			GameObject bubble = Child(g, "isTyping", new Vector3(0f, 0.6f, 0f));
			Mesh(bubble, "TypingBubble").enabled = false;
			sps.mcamera = cam;
			sps.components = new MonoBehaviour[] { sc, look };
			sps.shape = shape;
			sps.ic = bubble.AddComponent<isChatting>();
			sc.mouseLook = look;
			return g;
		}

		// ---- the pools' templates ----

		/// <summary>Index 0 of each of ObjectPooling's arrays is the template Begin clones; ourPlayerInstance is the player.</summary>
		static bool Pools(ObjectPooling op)
		{
			// Each array holds one element, the index-0 template. buleltHoles is used as the field
			// is spelled in the script.
			op.normalBullets = new[] { BulletTraceTemplate() };
			op.buleltHoles = new[] { BulletHoleTemplate() };
			op.dustParticles = new[] { Particles("DustParticles") };
			op.metalParticles = new[] { Particles("MetalParticles") };
			op.bloodParticles = new[] { Particles("BloodParticles") };
			op.bulletCases = new[] { BulletCaseTemplate() };
			op.rpgProjectiles = new[] { ProjectileTemplate() };
			op.rpgExplosions = new[] { Explosion("RocketExplosion") };
			op.jetExplosions = new[] { Explosion("JetExplosion") };
			// This dereferences playerPrefab. It only works because RegisterPrefabs builds the
			// player before it schedules Pools.
			op.ourPlayerInstance = playerPrefab.GetComponent<VariableHolder>();
			return true;
		}

		static Material Trail(string name, Color tint)
		{
			Material m = Mat(name);
			m.SetColor("_TintColor", tint);
			return m;
		}

		public static BulletTrace BulletTraceTemplate()
		{
			GameObject g = new GameObject("BulletTrace");
			BulletTrace bt = g.AddComponent<BulletTrace>();
			bt.tr = g.AddComponent<TrailRenderer>();
			bt.tr.sharedMaterial = Mat("Trail");
			// Every trail tint has alpha 0.5, and each bullet type gets its own material. The
			// TrailRenderer itself starts with a plain "Trail" material.
			bt.normalTrail = Trail("NormalTrail", new Color(1f, 0.9f, 0.6f, 0.5f));
			bt.blastTrail = Trail("BlastTrail", new Color(1f, 0.5f, 0.2f, 0.5f));
			bt.plasmaTrail = Trail("PlasmaTrail", new Color(0.3f, 0.6f, 1f, 0.5f));
			bt.railTrail = Trail("RailTrail", new Color(0.4f, 1f, 0.4f, 0.5f));
			bt.gravityTrail = Trail("GravityTrail", new Color(0.7f, 0.3f, 1f, 0.5f));
			bt.vehicleTrail = Trail("VehicleTrail", new Color(1f, 1f, 0.3f, 0.5f));
			return bt;
		}

		public static BulletHole BulletHoleTemplate()
		{
			GameObject g = new GameObject("BulletHole");
			Mesh(g, "BulletHole").enabled = false;
			BulletHole bh = g.AddComponent<BulletHole>();
			bh.hitSound = Sound(g, "BulletHit");
			return bh;
		}

		public static HitParticle Particles(string name)
		{
			GameObject g = new GameObject(name);
			HitParticle hp = g.AddComponent<HitParticle>();
			ParticleSystem ps = g.AddComponent<ParticleSystem>();
			ps.playOnAwake = false;
			// The particles neither start on their own nor repeat; each burst has to be played
			// explicitly.
			ps.loop = false;
			hp.particles = new[] { ps };
			return hp;
		}

		public static BulletCase BulletCaseTemplate()
		{
			GameObject g = new GameObject("BulletCase");
			Mesh(g, "BulletCase").enabled = false;
			return g.AddComponent<BulletCase>();
		}

		public static Projectile ProjectileTemplate()
		{
			GameObject g = new GameObject("Rocket");
			Projectile p = g.AddComponent<Projectile>();
			// The capsule runs along Z (direction 2), which is the rocket's forward axis: 0.6 m
			// long with a radius of 0.1.
			p.missileCollider = g.AddComponent<CapsuleCollider>();
			((CapsuleCollider)p.missileCollider).radius = 0.1f;
			((CapsuleCollider)p.missileCollider).height = 0.6f;
			((CapsuleCollider)p.missileCollider).direction = 2;
			p.audioEffect = Sound(g, null);
			p.missileBody = Mesh(Child(g, "Missile", Vector3.zero), "Rocket");
			// One template carries both bodies, the rocket and the jet rocket, along with both
			// flight clips.
			p.missileBody2 = Mesh(Child(g, "JetMissile", Vector3.zero), "JetRocket");
			p.fireAudio = Art.Clip("RocketFly");
			p.fireAudio2 = Art.Clip("JetRocketFly");
			p.trail = Child(g, "Trail", new Vector3(0f, 0f, -0.3f)).AddComponent<TrailRenderer>();
			p.trail.sharedMaterial = Mat("RocketTrail");
			ParticleSystem smoke = Child(g, "Smoke", new Vector3(0f, 0f, -0.3f)).AddComponent<ParticleSystem>();
			smoke.playOnAwake = false;
			p.particles = new[] { smoke };
			return p;
		}

		public static ExplosionDamage Explosion(string name)
		{
			GameObject g = new GameObject(name);
			ExplosionDamage e = g.AddComponent<ExplosionDamage>();
			// The sound is named after the explosion. For example, "RocketExplosion" gets a clip
			// called RocketExplosion. Combat.Explosion also builds the grenade and mine explosions
			// through this method.
			e.audioEffect = Sound(g, name);
			ParticleSystem ps = g.AddComponent<ParticleSystem>();
			ps.playOnAwake = false;
			ps.loop = false;
			e.particles = new[] { ps };
			return e;
		}

		// ---- the HUD ----

		/// <summary>
		/// Builds the HUD objects PlayerGUI writes under parent (the _Multiplayer prefab, inside Engine.Build) as child
		/// "HUD" (PlayerGUI.mainHUD) and fills PlayerGUI's fields: texts with their shadow as child 0, textures placed in
		/// viewport units (PlayerGUI's pixel insets tell the corners: the health and ammo block bottom right, the kill feed top
		/// right, chat bottom left).
		/// </summary>
		public static void Hud(GameObject parent)
		{
			PlayerGUI pg = parent.GetComponent<PlayerGUI>();
			GameObject hud = Art.Child(parent, "HUD");
			pg.mainHUD = hud.transform;

			// The arguments to Text are viewport x and y, a pixel offset and a font size. For
			// example, RoundTime sits at top centre (0.5, 1) and is shifted 22 px left and 10 px
			// down.
			pg.whoUKilled = Text(hud, "WhoYouKilled", 0.5f, 0.7f, -80f, 0f, 20);
			pg.inventoryMenuInfo = Text(hud, "InventoryMenuInfo", 0.5f, 0.3f, -120f, 0f, 16);
			pg.respawnTimer = Text(hud, "RespawnTimer", 0.5f, 0.6f, -110f, 0f, 20);
			pg.chatInfo = Text(hud, "ChatInfo", 0f, 0f, 20f, 30f, 14);
			pg.roundTime = Text(hud, "RoundTime", 0.5f, 1f, -22f, -10f, 20);
			pg.blueScore = Text(hud, "BlueScore", 0.5f, 1f, -70f, -10f, 20);
			pg.redScore = Text(hud, "RedScore", 0.5f, 1f, 50f, -10f, 20);
			pg.armoryMenuInfo = Text(hud, "ArmoryMenuInfo", 0.5f, 0f, -150f, 60f, 14);

			GameObject info = Art.Child(hud, "WeaponInfo");
			// Local positions add up. Children placed at local (0, 0) under WeaponInfo end up at
			// its point (1, 0), the bottom right, where their negative pixel offsets pull them
			// back on screen.
			info.transform.localPosition = new Vector3(1f, 0f, 0f);
			pg.weaponInfo = info;
			pg.reserveAmmo = Text(info, "ReserveAmmo", 0f, 0f, -90f, 80f, 16);
			pg.totalAmmo = Text(info, "Ammo", 0f, 0f, -150f, 80f, 24);
			pg.weaponIcon = Picture(info, "WeaponIcon", 0f, 0f, new Rect(-221f, 52f, 64f, 32f));
			pg.totalHP = Text(info, "HP", 0f, 0f, -250f, 50f, 16);
			pg.totalEnergy = Text(info, "Energy", 0f, 0f, -250f, 115f, 16);
			pg.hpLine = Picture(info, "HPLine", 0f, 0f, new Rect(-215f, 39f, 150f, 7f));
			pg.energyLine = Picture(info, "EnergyLine", 0f, 0f, new Rect(-215f, 104f, 150f, 7f));
			info.SetActive(false);

			pg.normalScope = Picture(hud, "NormalScope", 0.5f, 0.5f, new Rect(-512f, -384f, 1024f, 768f));
			GameObject coin = Art.Child(hud, "CoinIcon");
			// The coin root sits at (0, 1), the top left. Its picture at local (0, 0) uses inset
			// (265, -60), and the counter text sits at (290, -40) beside it.
			coin.transform.localPosition = new Vector3(0f, 1f, 0f);
			Picture(coin, "Coin", 0f, 0f, new Rect(265f, -60f, 20f, 20f));
			pg.coinIcon = coin;
			pg.coinCounter = Text(hud, "Coins", 0f, 1f, 290f, -40f, 16);
			pg.enterVehicle = Text(hud, "EnterVehicle", 0.5f, 0.4f, -130f, 0f, 16);
			pg.showXP = Text(hud, "ShowXP", 0.5f, 0f, -20f, 0f, 20);
			pg.chatMessage = Text(hud, "ChatMessage", 0f, 0f, 20f, 55f, 14);
			pg.infoMessage = Text(hud, "InfoMessage", 1f, 0f, -23f, 213f, 20);
			pg.wkwMessage = KillFeedRow(hud);

			GameObject vehicle = Art.Child(hud, "VehicleHUD");
			vehicle.transform.localPosition = new Vector3(1f, 0f, 0f);
			pg.vehicleHUDRoot = vehicle;
			pg.speedometer = Text(vehicle, "Speedometer", 0f, 0f, -150f, 80f, 24);
			pg.vehicleHP = Text(vehicle, "VehicleHP", 0f, 0f, -250f, 50f, 16);
			Picture(vehicle, "VehicleIcon", 0f, 0f, new Rect(-221f, 100f, 64f, 32f));
			vehicle.SetActive(false);

			pg.weaponToPick = Text(hud, "WeaponToPick", 0.5f, 0.35f, -120f, 0f, 16);
			pg.weaponToPickPreview = Picture(hud, "WeaponToPickPreview", 0.5f, 0.35f, new Rect(-32f, 220f, 64f, 32f));
			pg.weaponToPickPreview.gameObject.SetActive(false);
			pg.spectatorNote = Text(hud, "SpectatorNote", 0.5f, 0.12f, -150f, 0f, 16);
			pg.nukeIcon = Picture(hud, "NukeIcon", 0.5f, 1f, new Rect(-16f, -90f, 32f, 32f));
			pg.nukeIcon.gameObject.SetActive(false);
			pg.nukeTime = Text(hud, "NukeTime", 0.5f, 1f, -30f, -95f, 18);

			pg.hitMark = Picture(hud, "HitMark", 0.5f, 0.5f, new Rect(-2f, -2f, 4f, 4f));
			pg.hitMarkAudio = Sound(hud, "HitMark");
			pg.hitMarkAudio2 = Sound(hud, "HitMark");
			GameObject cross = Art.Child(hud, "Crosshair");
			cross.transform.localPosition = new Vector3(0.5f, 0.5f, 0f);
			pg.crosshair = new PlayerGUI.CrosshairParts();
			pg.crosshair.root = cross;
			pg.crosshair.up = Picture(cross, "CrosshairUp", 0f, 0f, new Rect(-1f, 40f, 2f, 9f));
			pg.crosshair.down = Picture(cross, "CrosshairDown", 0f, 0f, new Rect(-1f, -49f, 2f, 9f));
			pg.crosshair.left = Picture(cross, "CrosshairLeft", 0f, 0f, new Rect(-49f, -1f, 9f, 2f));
			pg.crosshair.right = Picture(cross, "CrosshairRight", 0f, 0f, new Rect(40f, -1f, 9f, 2f));
			cross.SetActive(false);
			// This is the one Picture with an x/y scale of 1 and a zero inset. At the centre
			// point, a GUITexture with a scale of 1 covers the whole screen.
			pg.bloodyScreen = Picture(hud, "BloodyScreen", 0.5f, 0.5f, new Rect(0f, 0f, 0f, 0f));
			pg.bloodyScreen.transform.localScale = new Vector3(1f, 1f, 0f);
			pg.hitDetectors = new PlayerGUI.HitDetectors();
			// The four hit markers surround the centre, each 80 px out. For example, the top one
			// spans x -64 to 64 and y 80 to 112.
			pg.hitDetectors.up = Picture(hud, "HitUp", 0.5f, 0.5f, new Rect(-64f, 80f, 128f, 32f));
			pg.hitDetectors.down = Picture(hud, "HitDown", 0.5f, 0.5f, new Rect(-64f, -112f, 128f, 32f));
			pg.hitDetectors.left = Picture(hud, "HitLeft", 0.5f, 0.5f, new Rect(-112f, -64f, 32f, 128f));
			pg.hitDetectors.right = Picture(hud, "HitRight", 0.5f, 0.5f, new Rect(80f, -64f, 32f, 128f));
		}

		/// <summary>A GUIText at a viewport point with a pixel offset, and its shadow as child 0 (one pixel right and down).</summary>
		static PlayerGUI.GUITextField Text(GameObject parent, string name, float vx, float vy, float ox, float oy, int size)
		{
			GameObject g = Art.Child(parent, name);
			g.transform.localPosition = new Vector3(vx, vy, 0f);
			GUIText main = g.AddComponent<GUIText>();
			main.fontSize = size;
			main.pixelOffset = new Vector2(ox, oy);
			// Each text gets its own material named after it, and so does its shadow. No two texts
			// share a material here.
			main.material = Mat(name + "Text");
			GameObject s = Art.Child(g, name + "Shadow");
			GUIText shadow = s.AddComponent<GUIText>();
			shadow.fontSize = size;
			shadow.color = Color.black;
			// The shadow is offset one pixel right and one pixel down. For example, RoundTime's
			// (-22, -10) gives a shadow at (-21, -11).
			shadow.pixelOffset = new Vector2(ox + 1f, oy - 1f);
			shadow.material = Mat(name + "Shadow");
			return new PlayerGUI.GUITextField(main, shadow);
		}

		/// <summary>A GUITexture at a viewport point, sized by its pixel inset (zero scale).</summary>
		static GUITexture Picture(GameObject parent, string name, float vx, float vy, Rect inset)
		{
			GameObject g = Art.Child(parent, name);
			g.transform.localPosition = new Vector3(vx, vy, 0f);
			g.transform.localScale = Vector3.zero;
			GUITexture t = g.AddComponent<GUITexture>();
			t.texture = Art.Tex(name);
			t.pixelInset = inset;
			return t;
		}

		/// <summary>One kill-feed row (WKWMessage, the template PlayerGUI clones), top right.</summary>
		static WKWMessage KillFeedRow(GameObject hud)
		{
			GameObject g = Art.Child(hud, "KillFeed");
			// The row's texts and icons all anchor at the top right (1, 1). The killer, middle and
			// killed texts sit 300, 150 and 20 px left of the edge. The row starts inactive.
			WKWMessage w = g.AddComponent<WKWMessage>();
			w.killer = Text(g, "Killer", 1f, 1f, -300f, -20f, 14);
			w.middleText = Text(g, "Middle", 1f, 1f, -150f, -20f, 14);
			w.killed = Text(g, "Killed", 1f, 1f, -20f, -20f, 14);
			w.weaponIcon = Picture(g, "KillWeapon", 1f, 1f, new Rect(-200f, -47f, 64f, 25f));
			w.headshotIcon = Picture(g, "KillHeadshot", 1f, 1f, new Rect(-230f, -47f, 25f, 25f));
			g.SetActive(false);
			return w;
		}
	}
}
