// The vehicle prefabs of the Vehicles bundle: Hummer and JetShip (the vehicle jobs), with their wrecks.
// Both stand with their root at ground level (GameMenu puts the root on the map's CarPoint / JetPoint).
// Seats are Driver triggers on layer 2 (Ignore Raycast) beside the body; the player is parented to
// the seat (the gunner to the turret) and leaves through the nearest door point's first child. The
// solid colliders are on layer 10, the one the code's masks treat as the cars' (AimTarget's "no car",
// RoomMultiplayerMenu's glitch check and the cameras' masks leave it out; bullets and blasts hit it).
using UnityEngine;

namespace GameHost
{
	public static class Vehicles
	{
		const int CarLayer = 10;
		// Seat triggers: 1.5 x 4 x 4 along a side, 5 x 4 x 1 behind, tall rather than far out: Driver passes the sum of
		// the extents (4.75, 5) to VehicleClient as the reach beyond which the seat is let go, and every place where a
		// player (0.44 m wide of his root) walks or jumps into a trigger lies within that reach of its seat.
		static readonly Vector3 Beside = new Vector3(1.5f, 4f, 4f), Behind = new Vector3(5f, 4f, 1f);

		public static void RegisterPrefabs()
		{
			Engine.RegisterPrefab("Hummer", Engine.Build(Hummer));
			Engine.RegisterPrefab("JetShip", Engine.Build(JetShip));
		}

		/// <summary>
		/// The car (tag "Car"): body box, rigidbody, HummerSync, the car package's AxisCarController, Axles,
		/// SoundController and four wheels (each Wheel's first grandchild holds its collider); driver seat
		/// (left), passenger seat (right), gunner hatch (rear) with the turret: GunRoot (yaw look,
		/// VehicleMiniGun, HummerSync's gunnerSeat) and GunBarrel (pitch look) with the gunner camera and
		/// fire point; the chase camera (SmoothFollow), horn, damage smoke, three door points and the wreck.
		/// </summary>
		public static GameObject Hummer()
		{
			GameObject car = new GameObject("Hummer");
			car.tag = "Car";
			car.layer = CarLayer;
			BoxCollider box = car.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 1f, 0f);
			box.size = new Vector3(2.4f, 2f, 4.8f);
			Rigidbody rb = car.AddComponent<Rigidbody>();
			rb.mass = 1500f;
			rb.centerOfMass = new Vector3(0f, 0.9f, 0f);

			HummerSync hs = Art.Add<HummerSync>(car);
			hs.vehicleBody = Mesh(car, "Body", Vector3.zero);
			hs.CoM = At(car, "CoM", new Vector3(0f, 0.9f, 0f)).transform;
			hs.passengerDoor = Mesh(car, "PassengerDoor", new Vector3(1.2f, 1f, 0.4f));
			CommonParts(hs, car, "HummerWreck", new Vector3(2.4f, 1.6f, 4.8f));

			// The car package: controller, axles, wheels, sounds.
			AxisCarController acc = car.AddComponent<AxisCarController>();
			Axles axles = car.AddComponent<Axles>();
			Vector3[] wheelPos = { new Vector3(-1f, 0.4f, 1.5f), new Vector3(1f, 0.4f, 1.5f), new Vector3(-1f, 0.4f, -1.5f), new Vector3(1f, 0.4f, -1.5f) };
			string[] wheelNames = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
			hs.wheels = new Wheel[4];
			for (int i = 0; i < 4; i++)
			{
				GameObject w = At(car, wheelNames[i], wheelPos[i]);
				hs.wheels[i] = w.AddComponent<Wheel>();
				GameObject model = Mesh(w, "Model", Vector3.zero);
				GameObject wheelCollider = At(model, "Collider", Vector3.zero);
				wheelCollider.layer = CarLayer;
				BoxCollider wc = wheelCollider.AddComponent<BoxCollider>();
				wc.size = new Vector3(0.3f, 0.8f, 0.8f);
			}
			axles.frontAxle.leftWheel = hs.wheels[0];
			axles.frontAxle.rightWheel = hs.wheels[1];
			axles.rearAxle.leftWheel = hs.wheels[2];
			axles.rearAxle.rightWheel = hs.wheels[3];
			SoundController sc = car.AddComponent<SoundController>();
			sc.engineThrottleSource = Sound(car, "EngineThrottle", true);
			sc.engineNoThrottleSource = Sound(car, "EngineNoThrottle", true);
			sc.startEngineSource = Sound(car, "StartEngine", false);
			sc.transmissionSource = Sound(car, "Transmission", true);
			sc.brakeNoiseSource = Sound(car, "BrakeNoise", true);
			sc.crashHiSpeedSource = Sound(car, "CrashHiSpeed", false);
			sc.crashLowSpeedSource = Sound(car, "CrashLowSpeed", false);
			sc.scrapeNoiseSource = Sound(car, "ScrapeNoise", true);
			sc.ABSTriggerSource = Sound(car, "ABSTrigger", false);
			sc.shiftTriggerSource = Sound(car, "ShiftTrigger", false);
			sc.windSource = Sound(car, "Wind", true);
			sc.skidSource = new[] { Sound(car, "SkidFront", true), Sound(car, "SkidRear", true) };
			sc.rollingNoiseSource = new[] { Sound(car, "RollingNoise", true) };
			hs.carComponents = new MonoBehaviour[] { acc };
			hs.carHorn = Sound(car, "Horn", true);
			hs.carHorn.clip = Art.Clip("CarHorn");

			// Seats.
			Driver driver = Seat(hs, car, "DriverSeat", Driver.SeatType.Driver, new Vector3(-0.5f, 0.6f, 0.4f), new Vector3(-1.45f, 0f, 0f), Beside);
			driver.tag = "Car";
			hs.driverSeat = driver.transform;
			hs.passengerSeat = Seat(hs, car, "PassengerSeat", Driver.SeatType.Passenger, new Vector3(0.5f, 0.6f, 0.4f), new Vector3(1.45f, 0f, 0f), Beside);
			Driver hatch = Seat(hs, car, "GunnerHatch", Driver.SeatType.Gunner, new Vector3(0f, 2f, -0.8f), new Vector3(0f, -1f, -2.1f), Behind);

			// Turret: kept at its world heading while manned; GunRoot turns with the mouse's x, GunBarrel with its y.
			GameObject turret = At(car, "Turret", new Vector3(0f, 2f, -0.8f));
			IgnoreParentRotation ipr = turret.AddComponent<IgnoreParentRotation>();
			GameObject gunRoot = At(turret, "GunRoot", Vector3.zero);
			TPSMouseLook yaw = Art.Add<TPSMouseLook>(gunRoot);
			yaw.axes = RotationAxes.MouseX;
			yaw.isGunner = true;
			AudioSource gunAudio = gunRoot.AddComponent<AudioSource>();
			gunAudio.playOnAwake = false;
			GameObject barrel = Mesh(gunRoot, "GunBarrel", new Vector3(0f, 1.4f, 0.4f));
			TPSMouseLook pitch = Art.Add<TPSMouseLook>(barrel);
			pitch.axes = RotationAxes.MouseY;
			pitch.isGunner = true;
			GameObject gunnerCamera = At(barrel, "GunnerCamera", new Vector3(0f, 0.4f, 0.3f));
			gunnerCamera.AddComponent<Camera>();
			gunnerCamera.SetActive(false);
			GameObject muzzle = Mesh(barrel, "MuzzleFlash", new Vector3(0f, 0f, 1.7f));
			VehicleMiniGun vmg = Art.Add<VehicleMiniGun>(gunRoot);
			vmg.gunnerCamera = gunnerCamera.transform;
			vmg.firePoint = At(barrel, "FirePoint", new Vector3(0f, 0f, 1.6f)).transform;
			vmg.muzzleFlash = muzzle;
			vmg.audioSource = gunAudio;
			vmg.ipr = ipr;
			vmg.gunRoot = gunRoot.transform;
			vmg.gunBarrel = barrel.transform;
			hatch.gunTransform = gunRoot.transform;
			hatch.mountedGun = vmg;
			hs.gunnerSeat = gunRoot.transform;
			hs.gunnerCamera = gunnerCamera;
			hs.gunnerMouseLooks = new MonoBehaviour[] { yaw, pitch };

			// Doors: exits more than 2.75 from the centre of mass.
			hs.doorPoints = new[] { Door(car, "DoorLeft", new Vector3(-3.2f, 0f, 0f)), Door(car, "DoorRight", new Vector3(3.2f, 0f, 0f)), Door(car, "DoorBack", new Vector3(0f, 0f, -4.2f)) };

			// Chase camera.
			GameObject chase = At(car, "VehicleCamera", new Vector3(0f, 3f, -8f));
			chase.AddComponent<Camera>();
			SmoothFollow follow = chase.AddComponent<SmoothFollow>();
			follow.target = car.transform;
			follow.car = car;
			follow.distance = 8f;
			follow.height = 3f;
			chase.SetActive(false);
			hs.vehicleCamera = chase;
			return car;
		}

		/// <summary>
		/// The jet (tag "Jet"): body box, rigidbody, HummerSync (jetShip), FlyController with the root's mouse
		/// look (both axes steer it), DoubleFire with two rocket points and four rocket meshes, the pilot seat,
		/// two door points, the camera root that FlyController carries along, the engine sound and the wreck.
		/// </summary>
		public static GameObject JetShip()
		{
			GameObject jet = new GameObject("JetShip");
			jet.tag = "Jet";
			jet.layer = CarLayer;
			BoxCollider box = jet.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.75f, 0f);
			box.size = new Vector3(3f, 1.5f, 6f);
			Rigidbody rb = jet.AddComponent<Rigidbody>();
			rb.mass = 800f;
			rb.centerOfMass = new Vector3(0f, 0.75f, 0f);
			AudioSource rocketAudio = jet.AddComponent<AudioSource>();
			rocketAudio.playOnAwake = false;

			HummerSync hs = Art.Add<HummerSync>(jet);
			hs.jetShip = true;
			GameObject body = Mesh(jet, "JetBody", Vector3.zero);
			hs.vehicleBody = body;
			hs.CoM = At(jet, "CoM", new Vector3(0f, 0.75f, 0f)).transform;
			CommonParts(hs, jet, "JetShipWreck", new Vector3(3f, 1.2f, 6f));

			Driver pilot = Seat(hs, jet, "PilotSeat", Driver.SeatType.Driver, new Vector3(0f, 0.6f, 0.5f), new Vector3(-2.25f, 0f, 0f), Beside);
			pilot.tag = "Car";
			hs.driverSeat = pilot.transform;
			hs.doorPoints = new[] { Door(jet, "DoorLeft", new Vector3(-3.5f, 0f, 0f)), Door(jet, "DoorRight", new Vector3(3.5f, 0f, 0f)) };

			GameObject cameraRoot = At(jet, "JetCameraRoot", Vector3.zero);
			At(cameraRoot, "JetCamera", new Vector3(0f, 4.5f, -5f)).AddComponent<Camera>();
			cameraRoot.SetActive(false);
			hs.vehicleCamera = cameraRoot;

			AudioSource engine = Sound(jet, "Engine", true);
			TPSMouseLook steer = Art.Add<TPSMouseLook>(jet);
			steer.axes = RotationAxes.MouseXAndY;
			FlyController fly = Art.Add<FlyController>(jet);
			fly.jetCameraRoot = cameraRoot.transform;
			fly.jetBody = body;
			fly.jetEngine = engine;
			fly.playerIdlePoint = pilot.transform;
			fly.scriptstoDeactivate = new MonoBehaviour[] { steer };
			fly.normalSpeed = 12f;
			fly.acelerationSpeed = 30f;
			hs.carComponents = new MonoBehaviour[] { fly, steer };
			hs.carAudios = new[] { engine };

			DoubleFire df = Art.Add<DoubleFire>(jet);
			df.aimObject = At(jet, "AimPoint", new Vector3(0f, 0.5f, 150f)).transform;
			df.playerSeat = pilot.transform;
			df.firePoint1 = At(body, "RocketPoint1", new Vector3(-1.3f, 0.3f, 2f)).transform;
			df.firePoint2 = At(body, "RocketPoint2", new Vector3(1.3f, 0.3f, 2f)).transform;
			df.rockets = new[] { Mesh(body, "Rocket1", new Vector3(-1.3f, 0.3f, 0.5f)), Mesh(body, "Rocket2", new Vector3(1.3f, 0.3f, 0.5f)),
				Mesh(body, "Rocket3", new Vector3(-1f, 0.3f, 0.5f)), Mesh(body, "Rocket4", new Vector3(1f, 0.3f, 0.5f)) };
			return jet;
		}

		// What both vehicles carry: the unused enter prompt, damage smoke and the wreck.
		static void CommonParts(HummerSync hs, GameObject root, string wreckName, Vector3 wreckSize)
		{
			Art.Add<VehicleGUI>(root);
			hs.lowDamage = Smoke(root, "LowDamage");
			hs.mediumDamage = Smoke(root, "MediumDamage");
			hs.highDamage = Smoke(root, "HighDamage");
			hs.destroyedVehicle = Wreck(wreckName, wreckSize);
		}

		/// <summary>The wreck HummerSync leaves where it blew up: a falling body and the blast (ExplosionDamage) in its child.</summary>
		static GameObject Wreck(string name, Vector3 size)
		{
			GameObject wreck = new GameObject(name);
			wreck.layer = CarLayer;
			BoxCollider box = wreck.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, size.y / 2f, 0f);
			box.size = size;
			DestroyedVehicle dv = wreck.AddComponent<DestroyedVehicle>();
			dv.body = wreck.AddComponent<Rigidbody>();
			Mesh(wreck, "Burnt", Vector3.zero);
			GameObject blast = At(wreck, "Explosion", new Vector3(0f, 1f, 0f));
			ExplosionDamage ex = blast.AddComponent<ExplosionDamage>();
			ex.audioEffect = Sound(blast, "Blast", false);
			ex.audioEffect.clip = Art.Clip("VehicleExplosion");
			ex.particles = new[] { blast.AddComponent<ParticleSystem>() };
			ex.particles[0].playOnAwake = false;
			dv.explosion = ex;
			return wreck;
		}

		static Driver Seat(HummerSync hs, GameObject root, string name, Driver.SeatType type, Vector3 pos, Vector3 triggerCenter, Vector3 triggerSize)
		{
			GameObject g = At(root, name, pos);
			g.layer = 2;
			BoxCollider trigger = g.AddComponent<BoxCollider>();
			trigger.isTrigger = true;
			trigger.center = triggerCenter;
			trigger.size = triggerSize;
			Driver d = g.AddComponent<Driver>();
			d.seatType = type;
			d.hs = hs;
			return d;
		}

		static GameObject Door(GameObject root, string name, Vector3 pos)
		{
			GameObject door = At(root, name, pos);
			At(door, "Exit", new Vector3(0f, 0.05f, 0f));
			return door;
		}

		static ParticleSystem Smoke(GameObject root, string name)
		{
			return At(root, name, new Vector3(0f, 1.5f, 1.5f)).AddComponent<ParticleSystem>();
		}

		static AudioSource Sound(GameObject parent, string name, bool loop)
		{
			AudioSource a = At(parent, name, Vector3.zero).AddComponent<AudioSource>();
			a.clip = Art.Clip(name);
			a.loop = loop;
			a.playOnAwake = false;
			return a;
		}

		static GameObject Mesh(GameObject parent, string name, Vector3 pos)
		{
			GameObject g = At(parent, name, pos);
			g.AddComponent<MeshFilter>();
			g.AddComponent<MeshRenderer>();
			return g;
		}

		static GameObject At(GameObject parent, string name, Vector3 pos)
		{
			GameObject g = Art.Child(parent, name);
			g.transform.localPosition = pos;
			return g;
		}
	}
}
