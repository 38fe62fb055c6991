using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameHost;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>
/// The vehicle jobs on the test map: a Hummer at CarPoint1, JetShips at CarPoint5 and JetPoint1, as GameMenu
/// spawns them. The map is entered once for the class (a room this process creates, so it is the master client)
/// and a player spawned in the blue team; each test seats it where it needs and leaves it standing again.
/// </summary>
public class VehicleTests : IClassFixture<VehicleTests.Map>
{
	public class Map
	{
		public readonly RoomMultiplayerMenu rmm;

		public Map()
		{
			Environment.SetEnvironmentVariable("GAME_COOKIE", "");
			TestGame.Start(Build.BehindLock);
			Click("PLAY NOW");
			Click("CREATE SERVER");
			Assert.True(TestGame.RunUntil(() => Shows("\"Server Name:\""), 10));
			Click("CREATE SERVER");
			Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Match.TestMap && Vehicle("Hummer n1") != null && Vehicle("Hummer n1").setupDone && Vehicle("Hummer n1").photonView != null, 40));
			rmm = GameObject.FindWithTag("Network").GetComponent<RoomMultiplayerMenu>();
			// Until the round plays, the master keeps resetting the vehicles' health (HummerSync).
			Assert.True(TestGame.RunUntil(() => rmm.weConnected && rmm.gameStatus == "Play", 15));
			// The pools (players too) are built over a few seconds; a spawn before that takes the template.
			Assert.True(TestGame.RunUntil(() => GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>().doneSpawn, 30));
			Click("BLUE TEAM");
			Click("SAVE");
			Assert.True(TestGame.RunUntil(() => rmm.Player != null && rmm.Player.GetComponent<CharacterController>().enabled, 15));
			Program.RunFrames(0.5);
		}
	}

	readonly RoomMultiplayerMenu rmm;
	public VehicleTests(Map map)
	{
		rmm = map.rmm;
		// A test that failed seated leaves the player there, one that killed him waits for his respawn:
		// the next one starts standing.
		Assert.True(TestGame.RunUntil(() => rmm.Player != null && (rmm.Player.transform.parent != null || Me.controller.enabled), 20));
		if (rmm.Player.transform.parent != null)
		{
			Leave();
		}
	}

	static void Frames(int n)
	{
		int end = Time.frameCount + n;
		TestGame.RunUntil(() => Time.frameCount >= end, 20);
	}

	// One press, as the host's "key" command: down for a frame, then up.
	static void Key(KeyCode k)
	{
		Input.Press(k);
		Frames(1);
		Input.Release(k);
		Frames(1);
	}

	// Holds the key till the condition holds (or the time is up); returns whether it held.
	static bool HoldUntil(KeyCode k, Func<bool> condition, double seconds)
	{
		Input.Press(k);
		try
		{
			return TestGame.RunUntil(condition, seconds);
		}
		finally
		{
			Input.Release(k);
			Frames(1);
		}
	}

	static void Hold(KeyCode k, double seconds)
	{
		Input.Press(k);
		Program.RunFrames(seconds);
		Input.Release(k);
		Frames(1);
	}

	static HummerSync Vehicle(string name)
	{
		GameObject g = GameObject.Find(name);
		return g == null ? null : g.GetComponent<HummerSync>();
	}

	static float Health(string name)
	{
		return ((float[])PhotonNetwork.room.customProperties[name + " HP"])[0];
	}

	// The vehicle's room property as HummerSync keeps it: health and respawn time.
	static void SetHealth(string name, float health, float respawnAt)
	{
		ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
		h.Add(name + " HP", new float[] { health, respawnAt });
		PhotonNetwork.room.SetCustomProperties(h);
	}

	VariableHolder Me { get { return rmm.Player.GetComponent<VariableHolder>(); } }

	/// <summary>Puts the player on the ground inside the seat's trigger and waits till his VehicleClient holds the seat.</summary>
	Transform StandAt(Driver seat)
	{
		Transform me = rmm.Player.transform;
		Vector3 c = seat.collider.bounds.center;
		me.position = new Vector3(c.x, seat.transform.root.position.y + 0.05f, c.z);
		Assert.True(TestGame.RunUntil(() => me.GetComponent<VehicleClient>().seat == seat && Me.enterVehicle, 5), "at " + me.position + ", seat " + me.GetComponent<VehicleClient>().seat);
		Program.RunFrames(0.8);
		return me;
	}

	/// <summary>Seats the player by Use/Pick and waits till he sits under the transform.</summary>
	Transform Enter(Driver seat, Transform parent)
	{
		Transform me = StandAt(seat);
		Key(KeyCode.F);
		Assert.True(TestGame.RunUntil(() => me.parent == parent, 5));
		Program.RunFrames(0.8);
		return me;
	}

	void Leave()
	{
		Transform me = rmm.Player.transform;
		Program.RunFrames(0.8);
		Key(KeyCode.F);
		Assert.True(TestGame.RunUntil(() => me.parent == null && Me.controller.enabled, 5));
	}

	[Fact]
	public void UseSeatsTheDriverAndUseAgainLeavesThroughTheNearestDoor()
	{
		HummerSync car = Vehicle("Hummer n1");
		Driver seat = car.driverSeat.GetComponent<Driver>();
		// walked in from behind along the car, through the outer part of the seat's trigger
		Transform me = rmm.Player.transform;
		BoxCollider box = seat.GetComponent<BoxCollider>();
		Vector3 start = seat.transform.TransformPoint(box.center + new Vector3(-box.size.x / 2f - 0.2f, 0f, -box.size.z / 2f - 2f));
		me.position = new Vector3(start.x, seat.transform.root.position.y + 0.05f, start.z);
		me.rotation = Quaternion.LookRotation(new Vector3(seat.transform.forward.x, 0f, seat.transform.forward.z));
		Program.RunFrames(0.3);
		Assert.True(HoldUntil(KeyCode.W, () => me.GetComponent<VehicleClient>().seat == seat && Me.enterVehicle, 5), "at " + me.position);
		Assert.True(TestGame.RunUntil(() => Shows("to enter/leave Vehicle"), 3));
		Program.RunFrames(0.8);
		Key(KeyCode.F);
		Assert.True(TestGame.RunUntil(() => me.parent == seat.transform, 5), "at " + me.position);
		Program.RunFrames(0.8);
		Assert.Equal(seat.transform.position, me.position);
		Assert.False(Me.controller.enabled);
		Assert.True(car.vehicleCamera.activeSelf && car.haveDriver && Me.areWeDriver);
		Assert.Same(PhotonNetwork.player, PhotonNetwork.room.customProperties["Hummer n1 owner"]);
		Assert.True(TestGame.RunUntil(() => car.photonView != null && car.photonView.owner == PhotonNetwork.player, 10));

		Leave();
		Vector3 exit = car.doorPoints[0].transform.GetChild(0).position;
		Assert.True(new Vector2(exit.x - me.position.x, exit.z - me.position.z).magnitude < 0.3f, "left at " + me.position + ", door " + exit);
		Assert.False(car.vehicleCamera.activeSelf);
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.room.customProperties["Hummer n1 owner"] == null && !car.haveDriver, 3));
	}

	[Fact]
	public void UseAsThePlayerStepsOutOfTheSeatsReachSeatsNobody()
	{
		HummerSync car = Vehicle("Hummer n1");
		Transform me = StandAt(car.passengerSeat);
		TextWriter err = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		try
		{
			me.position += new Vector3(0f, 0f, -12f);
			Key(KeyCode.F);
			Program.RunFrames(0.3);
		}
		finally
		{
			Console.SetError(err);
		}
		Assert.DoesNotContain("VehicleClient", log.ToString());
		Assert.Null(me.parent);
		Assert.Null(me.GetComponent<VehicleClient>().seat);
	}

	[Fact]
	public void AnOwnerIdChangedAgainWhileTheViewIsAssignedLeavesOneViewWithTheNewerId()
	{
		HummerSync car = Vehicle("Hummer n1");
		Assert.True(TestGame.RunUntil(() => car.photonView != null && car.photonView.viewID > 0, 5));
		Action<int> ownerID = id =>
		{
			ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
			h.Add("Hummer n1 ownerID", id);
			PhotonNetwork.room.SetCustomProperties(h);
		};
		// At a slow frame rate (each frame past the 0.25 s check) the second ID comes while the first view is assigned.
		Action slowFrame = () => { System.Threading.Thread.Sleep(260); Engine.Frame(); };
		int later = PhotonNetwork.AllocateViewID();
		slowFrame();
		ownerID(PhotonNetwork.AllocateViewID());
		slowFrame();
		ownerID(later);
		slowFrame();
		Assert.True(TestGame.RunUntil(() => car.photonView != null && car.photonView.viewID == later, 5));
		Frames(12);
		Assert.Single(car.GetComponents<PhotonView>());
		Assert.Equal(later, car.photonView.viewID);
	}

	/// <summary>Rolls its vehicle along x at each physics step while on; takes the vehicle's CheckClear.</summary>
	public class Roll : MonoBehaviour
	{
		public bool on = true;
		void FixedUpdate() { if (on) transform.position += new Vector3(0.02f, 0f, 0f); }
		void CheckClear() { }
	}

	[Fact]
	public void AVehicleSyncDriverWhoSitsBackInWhileItRollsIsReleasedOnHisNextLeave()
	{
		GameObject v = new GameObject("Rover");
		v.AddComponent<Rigidbody>();
		VehicleSync vs = v.AddComponent<VehicleSync>();
		Roll roll = v.AddComponent<Roll>();
		GameObject[] parts = new[] { "Idle", "Seat", "Leave", "Body", "Audios", "Engine", "Start" }.Select(s => new GameObject(s)).ToArray();
		foreach (GameObject p in parts) p.transform.parent = v.transform;
		vs.jet = true;
		vs.idlePoint = parts[0]; vs.passengerSeat = parts[1]; vs.leavePoints = parts[2]; vs.jetBody = parts[3]; vs.allAudios = parts[4];
		vs.engineAudio = parts[5].AddComponent<AudioSource>();
		vs.vehicleInitialPoint = parts[6].transform;
		vs.sitIntoCar = roll;
		v.transform.position = new Vector3(0f, 40f, -60f);
		Transform driver = new GameObject("Rider").transform;
		driver.parent = vs.idlePoint.transform;
		Frames(2);
		vs.SendMessage("AssignOwner");
		Program.RunFrames(0.5);
		Assert.Same(PhotonNetwork.player, PhotonNetwork.room.customProperties["RoverStartOwner"]);
		// he leaves it rolling (the release waits for it to slow), sits back in, leaves again and it stops
		driver.parent = null;
		Program.RunFrames(0.3);
		driver.parent = vs.idlePoint.transform;
		Program.RunFrames(0.3);
		driver.parent = null;
		Program.RunFrames(0.3);
		Assert.Same(PhotonNetwork.player, PhotonNetwork.room.customProperties["RoverStartOwner"]);
		roll.on = false;
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.room.customProperties["RoverStartOwner"] == null, 3));
		UnityEngine.Object.Destroy(v);
		UnityEngine.Object.Destroy(driver.gameObject);
	}

	[Fact]
	public void TheDriversMovementKeysDriveTheHummerAndFireSoundsTheHorn()
	{
		HummerSync car = Vehicle("Hummer n1");
		Enter(car.driverSeat.GetComponent<Driver>(), car.driverSeat);
		Vector3 start = car.transform.position;
		Hold(KeyCode.W, 1.0);
		Vector3 moved = car.transform.position - start;
		Assert.True(Vector3.Dot(moved, car.transform.forward) > 5f, "moved " + moved);
		Assert.Equal(car.driverSeat.position, rmm.Player.transform.position);

		Assert.True(HoldUntil(KeyCode.Mouse0, () => car.carHorn.isPlaying, 3));
		Assert.True(TestGame.RunUntil(() => !car.carHorn.isPlaying, 3));
		Leave();
	}

	[Fact]
	public void TheGunnersBulletsShootDownAJetWhoseBlastDamagesTheHummerNearby()
	{
		HummerSync car = Vehicle("Hummer n1"), jet = Vehicle("JetShip3");
		Assert.True(TestGame.RunUntil(() => jet.photonView != null && jet.photonView.isMine && Health("JetShip3") == 500f, 5));
		Driver hatch = car.GetComponentsInChildren<Driver>().Single(d => d.seatType == Driver.SeatType.Gunner);
		Enter(hatch, car.gunnerSeat);
		Assert.True(car.gunnerCamera.activeSelf);
		Assert.Same(Me, hatch.mountedGun.vh);

		// The jet 12 ahead of the car; the gunner's camera (turret yaw, barrel pitch) on its body.
		jet.transform.position = car.transform.position + car.transform.forward * 12f;
		Program.RunFrames(0.3);
		Transform cam = car.gunnerCamera.transform;
		Vector3 to = jet.GetComponent<Collider>().bounds.center - cam.position;
		car.gunnerSeat.rotation = Quaternion.Euler(0f, (float)(Math.Atan2(to.x, to.z) * 180 / Math.PI), 0f);
		hatch.mountedGun.gunBarrel.GetComponent<TPSMouseLook>().rotationY = (float)(Math.Asin(to.y / to.magnitude) * 180 / Math.PI);
		float carHealth = Health("Hummer n1");
		Frames(2);
		Hold(KeyCode.Mouse0, 0.3);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") < 500f, 3), "health " + Health("JetShip3"));
		Assert.Equal(0f, (500f - Health("JetShip3")) % 15f);

		// Two hits left: shot down.
		SetHealth("JetShip3", 30f, 0f);
		Assert.True(HoldUntil(KeyCode.Mouse0, () => Health("JetShip3") == -9999f, 3), "health " + Health("JetShip3"));

		DestroyedVehicle wreck = UnityEngine.Object.FindObjectsOfType(typeof(DestroyedVehicle)).Cast<DestroyedVehicle>().Last();
		Assert.True(wreck.explosion.particles[0].isPlaying);
		Assert.Equal(carHealth - 45f, Health("Hummer n1"));
		Leave();
		Assert.Null(hatch.mountedGun.vh);
		SetHealth("JetShip3", -9999f, (float)PhotonNetwork.time + 0.5f);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") == 500f, 4));
	}

	[Fact]
	public void ThePilotFliesTheJetFasterWithAimAndFiresFourRocketsThenReloads()
	{
		HummerSync jet = Vehicle("JetShip2");
		Enter(jet.driverSeat.GetComponent<Driver>(), jet.driverSeat);
		DoubleFire df = jet.GetComponent<DoubleFire>();
		Assert.True(TestGame.RunUntil(() => jet.GetComponent<FlyController>().enabled && !jet.rigidbody.useGravity, 3), "not flying");

		// Nose up: it climbs. Then level from the north edge southwards, plain and with Aim held.
		jet.GetComponent<TPSMouseLook>().rotationY = 30f;
		Vector3 start = jet.transform.position;
		Program.RunFrames(1.0);
		Assert.True(jet.transform.position.y > start.y + 3f, "at " + jet.transform.position);
		jet.GetComponent<TPSMouseLook>().rotationY = 0f;
		jet.transform.position = new Vector3(0f, 20f, 35f);
		Program.RunFrames(0.5);
		Vector3 p = jet.transform.position;
		Program.RunFrames(1.0);
		float normal = (jet.transform.position - p).magnitude;
		jet.transform.position = new Vector3(0f, 20f, 35f);
		Input.Press(KeyCode.Mouse1);
		Program.RunFrames(1.0);
		p = jet.transform.position;
		Program.RunFrames(1.0);
		Input.Release(KeyCode.Mouse1);
		Assert.True((jet.transform.position - p).magnitude > normal * 1.5f, "boosted " + (jet.transform.position - p).magnitude + " normal " + normal);

		// Fire: its rockets go (from the pool, aimed ahead of it) and the ones on its body vanish; they come back one by one.
		jet.transform.position = new Vector3(0f, 20f, 35f);
		Assert.Equal(4, df.currentAmmo);
		ObjectPooling op = GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>();
		Assert.True(HoldUntil(KeyCode.Mouse0, () => df.currentAmmo == 0, 4), "rockets " + df.currentAmmo);
		Assert.All(df.rockets, r => Assert.False(r.activeSelf));
		// (a reload that falls within the burst adds its rocket to it)
		Assert.InRange(op.rpgProjectiles.Count(m => m.aimObject == df.aimObject && m.missileType == 2), 4, 6);
		Assert.True(TestGame.RunUntil(() => df.currentAmmo == 1 && df.rockets[0].activeSelf, 7), "rockets " + df.currentAmmo);
		Leave();
	}

	[Fact]
	public void KillZoneDestroysTheVehicleLeavesAnExplodingWreckAndItRespawns()
	{
		HummerSync car = Vehicle("JetShip3");
		Assert.True(TestGame.RunUntil(() => car.photonView != null && car.photonView.isMine && Health("JetShip3") > 0f, 5));
		car.transform.position = new Vector3(-20f, -30f, -20f);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") == -9999f, 5));
		DestroyedVehicle wreck = UnityEngine.Object.FindObjectsOfType(typeof(DestroyedVehicle)).Cast<DestroyedVehicle>().Last();
		Assert.True(wreck.explosion.particles[0].isPlaying);
		Assert.Equal(3000f, car.transform.position.x);
		Assert.True(((float[])PhotonNetwork.room.customProperties["JetShip3 HP"])[1] > PhotonNetwork.time + 30);

		// The respawn time (35 s) brought forward: at it the owner restores the health and the spawn point.
		SetHealth("JetShip3", -9999f, (float)PhotonNetwork.time + 0.5f);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") == 500f && car.transform.position.x == car.spawnPoint.position.x, 4));
	}

	[Fact]
	public void FlippedVehicleReturnsToItsSpawnPointAfterItsTime()
	{
		HummerSync jet = Vehicle("JetShip2");
		Assert.True(TestGame.RunUntil(() => jet.photonView != null && jet.photonView.isMine, 5));
		jet.transform.position = new Vector3(10f, 0f, 10f);
		jet.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
		jet.flippedVehicleTimer = 89.9f;
		Assert.True(TestGame.RunUntil(() => jet.transform.position.x == 20f && jet.transform.position.z == 20f, 2));
		Assert.Equal(0f, jet.transform.eulerAngles.z);
	}

	[Fact]
	public void RidersOfAVehicleThatExplodesAreThrownOutAndDie()
	{
		HummerSync jet = Vehicle("JetShip3");
		Assert.True(TestGame.RunUntil(() => jet.photonView != null && jet.photonView.isMine && Health("JetShip3") == 500f, 5));
		Transform me = Enter(jet.driverSeat.GetComponent<Driver>(), jet.driverSeat);
		Assert.Contains(me.GetComponent<PlayerDamage>(), jet.playersInside);
		Assert.True(TestGame.RunUntil(() => jet.photonView != null && jet.photonView.owner == PhotonNetwork.player, 10));

		jet.transform.position = new Vector3(20f, -30f, -20f);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") == -9999f && me.parent == null, 5), "parent " + me.parent);
		Assert.Equal(-1f, (float)PhotonNetwork.player.customProperties["PlayerData"]);
		SetHealth("JetShip3", -9999f, (float)PhotonNetwork.time + 0.5f);
		Assert.True(TestGame.RunUntil(() => Health("JetShip3") == 500f, 4));
	}

	/// <summary>
	/// With a second player (another host process, red team) at his spawn: he sees the driver in his seat and the
	/// car move, and the car driven into him at speed hurts him (the master keeps his health), though the driver's
	/// last shot was long ago.
	/// </summary>
	[Fact]
	public void TheOtherPlayerSeesTheDriverAndTheCarMoveAndACarDrivenIntoHimHurtsHim()
	{
		using (SecondPlayer b = new SecondPlayer("vehicle", ""))
		{
			string room = PhotonNetwork.room.name;
			Assert.True(b.Shows("\"PLAY NOW\"", 90), b.Tail());
			b.Send("click PLAY NOW");
			Assert.True(b.Shows(room, 90), b.Tail());
			Assert.True(TestGame.RunUntil(() => { b.Send("click " + room); return b.Shows("\"JOIN SERVER\"", 5); }, 60), b.Tail());
			b.Send("click JOIN SERVER");
			Assert.True(b.Shows("\"RED TEAM\"", 120), b.Tail());
			b.Send("click RED TEAM");
			Assert.True(b.Shows("\"SAVE\"", 60), b.Tail());
			b.Send("click SAVE");
			PhotonPlayer other = null;
			VariableHolder copy = null;
			Assert.True(TestGame.RunUntil(() =>
			{
				other = PhotonNetwork.playerList.FirstOrDefault(p => p != PhotonNetwork.player);
				GameObject g = other == null ? null : GameObject.Find(other.name);
				copy = g == null ? null : g.GetComponent<VariableHolder>();
				return copy != null && copy.controller.enabled && copy.transform.position.z > 20f;
			}, 90), b.Tail());

			HummerSync car = Vehicle("Hummer n1");
			Transform me = Enter(car.driverSeat.GetComponent<Driver>(), car.driverSeat);
			Assert.True(TestGame.RunUntil(() => car.photonView != null && car.photonView.owner == PhotonNetwork.player, 10));
			Assert.True(b.Where(rmm.Player.name, w => Vector3.Distance(w, me.position) < 1.5f, 30), b.Tail());

			// The driver last fired a while ago (as the master stamps a firing player): a run-over still counts.
			ExitGames.Client.Photon.Hashtable stamp = new ExitGames.Client.Photon.Hashtable();
			stamp.Add("FiringStamp", (float)PhotonNetwork.time - 60f);
			PhotonNetwork.player.SetCustomProperties(stamp);

			// The car 12 short of him, facing him; full throttle.
			Vector3 target = copy.transform.position;
			car.transform.position = new Vector3(target.x, car.transform.position.y, target.z - 12f);
			car.transform.rotation = Quaternion.identity;
			Program.RunFrames(0.3);
			Assert.True(HoldUntil(KeyCode.W, () => other.customProperties["PlayerData"] != null && (float)other.customProperties["PlayerData"] < 100f, 5), "health " + other.customProperties["PlayerData"] + ", car " + car.transform.position + ", him " + copy.transform.position);
			Assert.True(b.Where("Hummer n1", w => Vector3.Distance(w, car.transform.position) < 2f, 30), b.Tail());
			Leave();
		}
	}
}
