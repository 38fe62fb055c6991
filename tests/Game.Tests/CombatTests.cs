using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;
using static TestGame;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Combat: one room on TestMap with two logged-in players. Bravo, a second host process, creates it
/// (the master client) and plays red with the Shotgun it owns; Alpha, this process, joins and plays blue.
/// </summary>
public class CombatTests : IClassFixture<CombatTests.Room>
{
	const string HashA = "a1a1a1a1a1a1a1a1a1a1a1a1a1a1a1a1", HashB = "b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2b2";
	static readonly string accounts = Path.Combine(Path.GetTempPath(), "combat-tests-accounts-" + Environment.ProcessId + ".txt");

	public sealed class Room : IDisposable
	{
		public readonly SecondPlayer Bravo;
		public readonly RoomMultiplayerMenu Rmm;

		public Room()
		{
			// hash, name, password, xp, kills, deaths, killstreak, rank, memberType, cash, owned, rentedUntil, clans, weaponStats
			File.WriteAllLines(accounts, new[]
			{
				string.Join("\t", HashA, "Alpha", "pa", "100", "10", "5", "3", "2", "Member", "0", "5,22,23", "", "", ""),
				string.Join("\t", HashB, "Bravo", "pb", "100", "10", "5", "3", "2", "Member", "0", "2", "", "", "")
			});
			Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accounts);
			Environment.SetEnvironmentVariable("GAME_COOKIE", "w1337=" + HashA);
			TestGame.Start(Build.BehindLock);
			Bravo = new SecondPlayer("bravo", "w1337=" + HashB);
			Assert.True(Bravo.Shows("\"PLAY NOW\"", 90), Bravo.Last);
			Bravo.Send("click PLAY NOW");
			Assert.True(Bravo.Until(s => Regex.IsMatch(s, "#\\d+ button \\[[^\\]]*\\] \"CREATE SERVER\"\n"), 90), Bravo.Last);
			Bravo.Send("click CREATE SERVER");
			Assert.True(Bravo.Shows("\"Game Mode:\"", 30), Bravo.Last);
			Bravo.Send("click CREATE SERVER");
			Assert.True(Bravo.Shows("\"RED TEAM\"", 90), Bravo.Last);

			Click("PLAY NOW");
			string server = null;
			Assert.True(TestGame.RunUntil(() => (server = Regex.Match(GUIHost.Listing(), "\"(Gaming Server \\d+)\"").Groups[1].Value) != "", 90), GUIHost.Listing());
			Click(server);
			Click("JOIN SERVER");
			RoomMultiplayerMenu rmm = TestGame.InRoom(90);
			Rmm = rmm;
			// each spawns once the other's player pool is built (a spawn that comes sooner finds no copy to show)
			ObjectPooling op = GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>();
			Assert.True(TestGame.RunUntil(() => op.doneSpawn, 60));
			Click("BLUE TEAM");
			Click("SAVE");
			Assert.True(TestGame.RunUntil(() => rmm.Player != null, 60));
			Bravo.Send("click RED TEAM");
			Assert.True(Bravo.Shows("\"Shotgun\"", 30), Bravo.Last);
			Bravo.Send("click Shotgun");
			Bravo.Send("click SAVE");
			Assert.True(TestGame.RunUntil(() => rmm.Player != null && Other() != null, 60), "player " + rmm.Player + "; remote copies: "
				+ string.Join(", ", GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>().remotePlayers.Select(v => v == null ? "null" : v.name + "/" + v.playerTeam + "/" + (v.GetComponent<PhotonView>() != null))));
		}

		public void Dispose()
		{
			Bravo.Dispose();
		}
	}

	readonly Room room;

	public CombatTests(Room room)
	{
		this.room = room;
		// a key press keeps both players from the match's idle kick (121 s without input)
		room.Bravo.Send("key F12");
		Input.Press(KeyCode.F12);
		Program.RunFrames(0.05);
		Input.Release(KeyCode.F12);
	}

	// ---- the rules shots rest on ----

	/// <summary>
	/// A shot through a hitbox (HitBox → PlayerDamage) costs the weapon's head, torso or limbs damage; the master
	/// (Bravo) keeps the health: the same damage run here, where it is not the master, changes nothing.
	/// </summary>
	[Fact]
	public void HitsCostTheWeaponsDamageByBodyPartAndOnlyTheMasterKeepsTheHealth()
	{
		VariableHolder b = Alive();
		float h = Health();
		Fired();
		int wp = Weapon("AssaultRifle");
		Hit(b.limbsBoxes[0], wp);
		Assert.True(TestGame.RunUntil(() => Health() == h - 15f, 5), "limbs: " + Health());
		Hit(b.torsoBoxes[0], wp);
		Assert.True(TestGame.RunUntil(() => Health() == h - 15f - 22f, 5), "torso: " + Health());
		Hit(b.headBoxes[0], wp);
		Assert.True(TestGame.RunUntil(() => Health() == h - 15f - 22f - 40f, 5), "head: " + Health());

		float before = Health();
		Engine.Call(b.GetComponent<PlayerDamage>(), "ExecuteDamage", new float[] { wp, 1f, 0f, 0f, 0f, 0f }, PhotonNetwork.player);
		TestGame.RunUntil(() => false, 1);
		Assert.Equal(before, Health());
	}

	// ---- the jobs ----

	/// <summary>
	/// The assault rifle fires while Fire is held and its ammo drops on the HUD; a shot at a wall leaves a hole on it
	/// and stops there; Reload fills the clip from the reserve, and an empty clip reloads by itself; Aim zooms to the
	/// weapon's field of view; the switch keys take the pistol (one shot a press), the knife, and back; a rocket flies
	/// to the wall and explodes. Fire held clip after clip till a rifle's reserve is spent keeps the frame rate, so
	/// the fire-rate guard takes no shot for a cheat and Alpha walks on.
	/// </summary>
	[Fact]
	public void WeaponsFireReloadAimSwitchAndTheirShotsStopAtTheWall()
	{
		VariableHolder me = Me();
		GunSelector gs = Rifle();
		Stand(new Vector3(-20f, 0f, 27f), 0f, -3f);
		BulletTraceGenerator rifle = gs.weaponScript.bulletTraceGeneratorScript;
		TestGame.RunUntil(() => !rifle.isReloading, 5);
		int ammo = rifle.ammo, reserve = rifle.reserveAmmo;
		Hold(KeyCode.Mouse0, 0.4);
		Assert.True(rifle.ammo < ammo - 1, "automatic fire: " + ammo + " -> " + rifle.ammo);
		Assert.True(TestGame.RunUntil(() => me.controlObjects.ammoCounter == rifle.ammo && Shows("] \"" + rifle.ammo + "\""), 3), GUIHost.Listing());
		ObjectPooling op = GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>();
		Assert.True(TestGame.RunUntil(() => op.buleltHoles.Any(h => h.renderer.enabled && Mathf.Abs(h.transform.position.z - 39.49f) < 0.02f && Mathf.Abs(h.transform.position.x + 20f) < 1.5f), 3), "no hole on the wall");
		Assert.Contains(op.normalBullets, t => Mathf.Abs(t.transform.position.z - 39.5f) < 0.05f && Mathf.Abs(t.transform.position.x + 20f) < 1.5f);
		Assert.DoesNotContain(op.normalBullets, t => t.transform.position.z > 39.6f && t.transform.position.y < 3.9f);

		int shot = rifle.maxAmmoPerClip - rifle.ammo;
		reserve = rifle.reserveAmmo;
		Key(KeyCode.R);
		Assert.True(TestGame.RunUntil(() => rifle.ammo == rifle.maxAmmoPerClip && !rifle.isReloading, 6), "reload: " + rifle.ammo);
		Assert.Equal(reserve - shot, rifle.reserveAmmo);
		// the last rounds of a clip: it empties and reloads by itself
		rifle.ammo = 3;
		Input.Press(KeyCode.Mouse0);
		bool emptied = TestGame.RunUntil(() => rifle.ammo == 0, 8);
		Input.Release(KeyCode.Mouse0);
		Assert.True(emptied);
		Assert.True(TestGame.RunUntil(() => rifle.ammo == rifle.maxAmmoPerClip, 8), "no reload of the empty clip");

		Camera cam = me.playerCamera;
		Key(KeyCode.Mouse1);
		Assert.True(TestGame.RunUntil(() => Mathf.Abs(cam.fieldOfView - gs.weaponScript.aimFOV) < 1f, 3), "aim: " + cam.fieldOfView);
		Key(KeyCode.Mouse1);
		Assert.True(TestGame.RunUntil(() => Mathf.Abs(cam.fieldOfView - ColorHelper.defaultFOV) < 1f, 3), "aim off: " + cam.fieldOfView);

		Key(KeyCode.Alpha2);
		Assert.True(TestGame.RunUntil(() => gs.selectedWeapon.name == "Pistol" && me.controlObjects.selectedWeapon == "Pistol", 3));
		BulletTraceGenerator pistol = gs.weaponScript.bulletTraceGeneratorScript;
		TestGame.RunUntil(() => false, gs.weaponScript.timeToTake + 0.2);
		ammo = pistol.ammo;
		// one press fires (the shots its frame is owed at the fire rate); holding on fires no more
		Input.Press(KeyCode.Mouse0);
		Assert.True(TestGame.RunUntil(() => pistol.ammo < ammo, 3));
		ammo = pistol.ammo;
		Program.RunFrames(0.6);
		Input.Release(KeyCode.Mouse0);
		Assert.Equal(ammo, pistol.ammo);
		Key(KeyCode.Alpha1);
		Assert.True(TestGame.RunUntil(() => gs.selectedWeapon.name == "Knife", 3));
		Key(KeyCode.Alpha2);
		Assert.True(TestGame.RunUntil(() => gs.selectedWeapon.name == "AssaultRifle", 3));

		// rifle shots at the Hummer (tag Car) cost it the bullet damage (VehicleData: 15)
		float car = CarHealth();
		Stand(new Vector3(-20f, 0f, -10f), 180f, -5f);
		Hold(KeyCode.Mouse0, 0.5);
		Assert.True(TestGame.RunUntil(() => CarHealth() < car, 5), "the Hummer was not hurt: " + CarHealth() + "; Hummer at " + GameObject.Find("Hummer n1").transform.position
			+ "; traces at " + string.Join(" ", op.normalBullets.Select(t => t.transform.position)));
		Assert.Equal(0f, (car - CarHealth()) % 15f);

		// a rocket launcher in the primary slot, as a picked-up one comes (name, clip, reserve): its rocket flies
		// to the Hummer and explodes, which costs the Hummer the explosive damage (45)
		gs.PickNewWeapon("RocketLauncher§1§6");
		TestGame.RunUntil(() => false, gs.weaponScript.timeToTake + 0.2);
		Stand(new Vector3(-20f, 0f, -2f), 180f, -3f);
		BulletTraceGenerator launcher = gs.weaponScript.bulletTraceGeneratorScript;
		car = CarHealth();
		Key(KeyCode.Mouse0);
		Assert.True(TestGame.RunUntil(() => launcher.ammo == 0, 3), "not fired");
		Projectile rocket = null;
		Assert.True(TestGame.RunUntil(() => (rocket = op.rpgProjectiles.FirstOrDefault(r => r.explosion.particles[0].isPlaying)) != null, 6), "no explosion");
		Assert.False(rocket.missileBody.enabled);
		Assert.True(rocket.explosion.audioEffect.isPlaying);
		Assert.True(Mathf.Abs(rocket.explosion.transform.position.z + 17.6f) < 1f, "exploded at " + rocket.explosion.transform.position);
		Assert.True(TestGame.RunUntil(() => CarHealth() == car - 45f, 5), "the blast cost the Hummer " + (car - CarHealth()));

		// a new rifle's 150 rounds up into the sky, where each bullet flies its 3.5 s; Fire is let go while an empty
		// clip reloads (held on, Bravo's copy of Alpha fires on through the reload, each shot checked against the
		// last interval Alpha sent: one last shot a frame early, as frames vary, would count twenty times)
		gs = Rifle();
		rifle = gs.weaponScript.bulletTraceGeneratorScript;
		Stand(new Vector3(-20f, 0f, 20f), 0f, 30f);
		int frames = Time.frameCount;
		DateTime start = DateTime.UtcNow;
		bool spent = TestGame.RunUntil(() =>
		{
			if (rifle.isReloading) Input.Release(KeyCode.Mouse0); else Input.Press(KeyCode.Mouse0);
			return rifle.ammo == 0 && rifle.reserveAmmo == 0;
		}, 45);
		Input.Release(KeyCode.Mouse0);
		string rate = (Time.frameCount - frames) / (DateTime.UtcNow - start).TotalSeconds + " frames a second";
		Assert.True(spent, "left " + rifle.ammo + " + " + rifle.reserveAmmo + ", " + rate);
		Program.RunFrames(3);
		Assert.False(Rmm.amm.blk, "blocked after the burst, " + rate + ", strikes " + PhotonNetwork.player.customProperties[PhotonNetwork.player.ID + PhotonNetwork.player.name]);
		Vector3 from = me.transform.position;
		Hold(KeyCode.W, 1);
		Assert.True(Vector3.Distance(from, me.transform.position) > 2f, "walked from " + from + " to " + me.transform.position);
	}

	/// <summary>
	/// Alpha shoots Bravo down: Bravo's ragdoll falls, the kill feed shows "Alpha" and "Bravo" in both processes,
	/// Alpha's kills, Bravo's deaths and the blue score rise, Bravo's weapon drops in both, and Bravo's screen counts
	/// down its respawn, after which it stands at a red spawn point with full health.
	/// </summary>
	[Fact]
	public void AKillShowsInBothFeedsAndScoresDropsTheWeaponAndTheVictimRespawns()
	{
		VariableHolder b = Alive();
		Vector2 mine = KillsDeaths(PhotonNetwork.player), his = KillsDeaths(BravoPlayer);
		int blue = (int)PhotonNetwork.room.customProperties["BlueScore"];
		Fired();
		GunSelector gs = Pistol();
		// six metres in front of Bravo, each shot aimed low at its chest (the recoil of one would lift the next over its head)
		Vector3 at = b.transform.position;
		Stand(at + b.transform.forward * 6f, b.transform.eulerAngles.y + 180f, -6f);
		PlayerDamage pd = b.GetComponent<PlayerDamage>();
		// (each hit pushes Bravo back a little: it falls where it stands when it dies)
		Vector3 fell = at;
		Assert.True(TestGame.RunUntil(() =>
		{
			fell = b.transform.position;
			Key(KeyCode.Mouse0);
			Program.RunFrames(0.3);
			Me().cameraMouseLook.GetComponent<TPSMouseLook>().rotationY = -6f;
			return b.playerTeam == string.Empty;
		}, 15), "Bravo alive with " + Health());
		Assert.True(room.Bravo.Shows("You will respawn in", 10), room.Bravo.Last);
		Assert.True(pd.bodyRagdoll.body.enabled);
		Assert.True(Vector3.Distance(pd.bodyRagdoll.transform.position, fell) < 1f);

		WhoKilledWho wkw = Rmm.wkw;
		Assert.True(TestGame.RunUntil(() => wkw.whoKillWho.Any(k => k.killer == "Alpha" && k.killed == "Bravo" && k.killType.x == Weapon("Pistol")), 5));
		Assert.True(TestGame.RunUntil(() => FeedRow(GUIHost.Listing(), "Alpha", "Bravo"), 5), GUIHost.Listing());
		Assert.Contains(wkw.xpd, x => x.text == "Not enough players, no XP was gained");
		Assert.True(TestGame.RunUntil(() => KillsDeaths(PhotonNetwork.player) == mine + new Vector2(1f, 0f) && KillsDeaths(BravoPlayer) == his + new Vector2(0f, 1f)
			&& (int)PhotonNetwork.room.customProperties["BlueScore"] == blue + 1, 5));
		ObjectPoolingCS opcs = GameObject.FindWithTag("xxx8").GetComponent<ObjectPoolingCS>();
		PickItem drop = opcs.items.Where(i => i.isActive && i.name.StartsWith("Shotgun§0§0§")).OrderBy(i => Vector3.Distance(i.transform.position, fell)).FirstOrDefault();
		Assert.NotNull(drop);
		Assert.True(Vector3.Distance(drop.transform.position, fell) < 3f);

		Assert.Contains("active true", room.Bravo.Where(drop.name));
		Assert.True(room.Bravo.Until(s => FeedRow(s, "Alpha", "Bravo"), 10), room.Bravo.Last);
		VariableHolder again = Alive();
		Assert.True(Rmm.RedSpawnPoints.Any(p => Vector3.Distance(p.position, again.transform.position) < 1.5f), "respawned at " + again.transform.position);
	}

	/// <summary>
	/// For the logged-in players AccountManager uploads the match's numbers to SaveUserScore.php: Alpha's account
	/// gains the kill (and the rifle's kill in its weapon stats), Bravo's the death; no XP with two players in the room.
	/// </summary>
	[Fact]
	public void KillsAndDeathsReachTheAccountsThroughSaveUserScore()
	{
		VariableHolder b = Alive();
		Program.RunFrames(4);
		string[] alpha = Account("Alpha"), bravo = Account("Bravo");
		Kill(b);
		Assert.True(TestGame.RunUntil(() => int.Parse(Account("Alpha")[4]) > int.Parse(alpha[4]) && int.Parse(Account("Bravo")[5]) > int.Parse(bravo[5]), 20),
			string.Join(" | ", Account("Alpha")) + "\n" + string.Join(" | ", Account("Bravo")));
		Assert.Equal(alpha[3], Account("Alpha")[3]);
		Assert.Matches("(^|,)1:\\d+:0($|,)", Account("Alpha")[13]);
		Assert.True(Kills(Account("Alpha")[13]) > Kills(alpha[13]));
	}

	/// <summary>
	/// The throw key throws the selected extra item, three a life, and the other process sees it fly: the plasma
	/// grenade sticks to Bravo and its blast hurts it; the trap mine goes off when Bravo walks up to it, and another
	/// when it is shot; the tomahawk hits Bravo and hurts it.
	/// </summary>
	[Fact]
	public void ThrowablesFlyForBothSticksExplodeAndHurtThreeALife()
	{
		ArmoryMainMenu amm = Rmm.amm;
		GrenadeThrower gt = (GrenadeThrower)Me().grenadeThrower;
		VariableHolder b = Alive();
		Fired();

		// the grenade, thrown at Bravo from four metres
		Ready(gt, "PlasmaGrenade");
		Stand(b.transform.position + b.transform.forward * 4f, b.transform.eulerAngles.y + 180f, 0f);
		Key(KeyCode.V);
		Assert.True(TestGame.RunUntil(() => gt.additionalCount == 2, 3));
		Grenade grenade = GameObject.Find("PlasmaGrenadeBlueTeam").GetComponent<Grenade>();
		Assert.True(TestGame.RunUntil(() => grenade.collidedObject != null, 3), "the grenade stuck to nothing");
		Assert.True(TestGame.RunUntil(() => Health() < 100f, 5), "the blast missed Bravo: " + Health());
		Assert.True(grenade.explosion.particles[0].isPlaying);
		Assert.DoesNotContain("-3000", room.Bravo.Where("PlasmaGrenadeBlueTeam"));
		// two more, thrown at the west wall far off (Alpha, in the blast of the first, would not outlive three), then
		// the throws are spent
		Stand(new Vector3(-20f, 0f, 10f), 270f, 0f);
		Program.RunFrames(0.8);
		Key(KeyCode.V);
		Assert.True(TestGame.RunUntil(() => gt.additionalCount == 1, 3));
		Program.RunFrames(1.1);
		Key(KeyCode.V);
		Assert.True(TestGame.RunUntil(() => gt.additionalCount == 0, 3));
		Program.RunFrames(1.1);
		Key(KeyCode.V);
		Program.RunFrames(1);
		Assert.Equal(0, gt.additionalCount);

		// a mine three metres before Bravo, which Bravo walks into
		b = Alive();
		Fired();
		Ready(gt, "TrapMine");
		Vector3 spot = b.transform.position + b.transform.forward * 3.5f;
		Stand(spot - b.transform.forward * 0.7f, b.transform.eulerAngles.y, 0f);
		Key(KeyCode.V);
		TrapMine mine = null;
		Assert.True(TestGame.RunUntil(() => (mine = MineNear(spot)) != null, 3), "no mine");
		Assert.DoesNotContain("-3000", room.Bravo.Where("TrapMineBlueTeam"));
		Stand(spot + b.transform.forward * 8f, 0f, 0f);
		room.Bravo.Send("hold W 1.5");
		Assert.True(TestGame.RunUntil(() => mine.explosionPrefab.particles[0].isPlaying, 10), "the mine did not go off");
		Assert.True(TestGame.RunUntil(() => Health() < 100f, 5), "the mine missed Bravo: " + Health());

		// a mine shot six times goes off
		Fired();
		Pistol();
		Stand(new Vector3(-20f, 0f, -10f), 0f, 0f);
		Key(KeyCode.V);
		Assert.True(TestGame.RunUntil(() => (mine = MineNear(new Vector3(-20f, 0f, -9.3f))) != null, 3), "no second mine");
		Program.RunFrames(1.5);
		Vector3 eye = Me().playerCamera.transform.position;
		float down = -Mathf.Atan2(eye.y - mine.mineHP.collider.bounds.center.y, mine.transform.position.z + 16f) * Mathf.Rad2Deg;
		Stand(new Vector3(-20f, 0f, -16f), 0f, down);
		// shot by shot, each aimed at it (the recoil of one would lift the next over it)
		Assert.True(TestGame.RunUntil(() =>
		{
			Key(KeyCode.Mouse0);
			Program.RunFrames(0.2);
			Me().cameraMouseLook.GetComponent<TPSMouseLook>().rotationY = down;
			return mine.explosionPrefab.particles[0].isPlaying;
		}, 10), "the shot mine did not go off");

		// the tomahawk, thrown at Bravo from five metres
		b = Alive();
		Fired();
		Ready(gt, "Tomahawk");
		Stand(b.transform.position + b.transform.forward * 5f, b.transform.eulerAngles.y + 180f, 0f);
		Key(KeyCode.V);
		Assert.True(TestGame.RunUntil(() => Health() < 100f, 5), "the tomahawk missed Bravo: " + Health());
		Assert.True(GameObject.Find("TomahawkBlueTeam").GetComponent<Tomahawk>().collidedObject == b.transform);
		Assert.DoesNotContain("-3000", room.Bravo.Where("TomahawkBlueTeam"));
	}

	/// <summary>
	/// Walking onto Bravo's dropped shotgun offers it; Use/Pick swaps it for the held rifle (which drops in turn) and
	/// takes it out of both games. A dropped pistol, which Alpha carries, gives its ammo instead. The coin of a
	/// headshot kill adds a coin when walked onto and vanishes from both games.
	/// </summary>
	[Fact]
	public void DroppedWeaponsSwapOrGiveAmmoAndCoinsAreTaken()
	{
		VariableHolder me = Me();
		GunSelector gs = Rifle();
		BuyMenu bm = Rmm.bm;
		int coins = ColorHelper.cnst - bm.cc;

		// a headshot kill: the coin and the shotgun fall where Bravo stood
		VariableHolder b = Alive();
		List<WeaponPickUp> earlier = UnityEngine.Object.FindObjectsOfType(typeof(WeaponPickUp)).Cast<WeaponPickUp>().ToList();
		List<string> bravosEarlier = room.Bravo.Find("Coin ", 111, 999);
		// the weapons Bravo dropped in earlier tests are cleared here (as their time-out does), so none lies where this one falls
		ObjectPoolingCS opcs = GameObject.FindWithTag("xxx8").GetComponent<ObjectPoolingCS>();
		foreach (PickItem i in opcs.items.Where(i => i.isActive)) i.QuickDeactivate();
		Kill(b);
		PickItem drop = null;
		Assert.True(TestGame.RunUntil(() => (drop = opcs.items.FirstOrDefault(i => i.isActive && i.name.StartsWith("Shotgun§"))) != null, 5));
		WeaponPickUp coin = null;
		Assert.True(TestGame.RunUntil(() => (coin = UnityEngine.Object.FindObjectsOfType(typeof(WeaponPickUp)).Cast<WeaponPickUp>().FirstOrDefault(o => !earlier.Contains(o))) != null, 5), "no coin");
		string bravosCoin = room.Bravo.Find("Coin ", 111, 999).Except(bravosEarlier).FirstOrDefault();
		Assert.NotNull(bravosCoin);

		// (an earlier headshot kill may have left a coin at the same spot; each is taken) Alpha walks there once the
		// shotgun beside it can be picked (0.5 s after it fell), as a weapon is offered only on walking onto it then
		Vector3 c = coin.transform.position;
		int here = UnityEngine.Object.FindObjectsOfType(typeof(WeaponPickUp)).Count(o => Vector3.Distance(((WeaponPickUp)o).transform.position, c) < 1.5f);
		Program.RunFrames(0.6);
		Stand(c, 0f, 0f);
		Assert.True(TestGame.RunUntil(() => coin == null, 5), "the coin was not taken");
		Assert.Equal(coins + here, ColorHelper.cnst - bm.cc);
		Assert.True(TestGame.RunUntil(() => Shows("] \"" + (coins + here) + "\""), 3));
		Assert.True(TestGame.RunUntil(() => room.Bravo.Where(bravosCoin).Contains("not found"), 5), "Bravo still has " + bravosCoin);

		Stand(new Vector3(drop.transform.position.x, 0f, drop.transform.position.z), 0f, 0f);
		Assert.True(TestGame.RunUntil(() => me.GetComponent<PickNewWeapon>().currentWeapon == drop && Shows("to pick"), 5), "not offered");
		Key(KeyCode.F);
		Assert.True(TestGame.RunUntil(() => gs.chosenWeapons[0].name == "Shotgun" && gs.selectedWeapon.name == "Shotgun", 3));
		BulletTraceGenerator shotgun = gs.weaponScript.bulletTraceGeneratorScript;
		Assert.Equal(shotgun.maxAmmoPerClip, shotgun.ammo);
		Assert.Equal(0, shotgun.reserveAmmo);
		Assert.False(drop.isActive);
		Assert.Contains(opcs.items, i => i.isActive && i.name.StartsWith("AssaultRifle§"));
		Assert.True(TestGame.RunUntil(() => (room.Bravo.Where(drop.name) ?? "").Contains("-1500"), 5), "Bravo still shows " + drop.name);

		// Bravo's pistol: Alpha carries one, so the pick gives its ammo
		b = Alive();
		room.Bravo.Send("key Alpha2");
		Assert.True(TestGame.RunUntil(() => b.controlObjects.selectedWeapon == "Pistol", 10), "Bravo holds " + b.controlObjects.selectedWeapon);
		Kill(b);
		Assert.True(TestGame.RunUntil(() => (drop = opcs.items.FirstOrDefault(i => i.isActive && i.name.StartsWith("Pistol§"))) != null, 5));
		// a dropped weapon is taken only by walking onto it once it can be picked (0.5 s): Alpha, who may stand where
		// Bravo fell (its spawn point, where the shotgun lay), steps off and back on
		Program.RunFrames(0.7);
		BulletTraceGenerator pistol = gs.chosenWeapons[1].GetComponent<MachineGun>().bulletTraceGeneratorScript;
		int reserve = pistol.reserveAmmo = pistol.ammoLimit - pistol.maxAmmoPerClip - 1;
		Vector3 spot = new Vector3(drop.transform.position.x, 0f, drop.transform.position.z);
		Stand(spot + new Vector3(4f, 0f, 0f), 0f, 0f);
		Stand(spot, 0f, 0f);
		Assert.True(TestGame.RunUntil(() => !drop.isActive, 5), "the pistol was not taken");
		Assert.Equal(reserve + pistol.maxAmmoPerClip, pistol.reserveAmmo);
		Assert.Contains(Rmm.wkw.xpd, x => x.text == "You just picked ammo for Pistol");
	}

	/// <summary>
	/// At the armory its key opens the buy menu: with no coins both offers say NOT ENOUGH COINS; with coins "USE IT"
	/// restocks the ammo for one, or for three teleports the player to the enemy base.
	/// </summary>
	[Fact]
	public void TheArmoryBuyMenuSellsAmmoAndTeleportsForCoinsOnly()
	{
		RoomMultiplayerMenu rmm = Rmm;
		BuyMenu bm = rmm.bm;
		VariableHolder me = Me();
		GunSelector gs = me.gunSelector.GetComponent<GunSelector>();
		while (ColorHelper.cnst - bm.cc > 0)
		{
			bm.cc++;
		}
		Stand(new Vector3(0f, 0f, 1f), 0f, 0f);
		Assert.True(TestGame.RunUntil(() => !bm.blockDisplay && Shows("to enter/leave Armory Spot"), 5), "not at the armory");
		Key(KeyCode.G);
		Assert.True(TestGame.RunUntil(() => Shows("\"ARMORY SPOT\""), 3), GUIHost.Listing());
		Assert.Equal(2, Regex.Matches(GUIHost.Listing(), "\"NOT ENOUGH COINS\"").Count);
		Assert.False(Shows("\"USE IT\""));

		// three coins, as three coin pickups give them
		bm.AD();
		bm.AD();
		bm.AD();
		BulletTraceGenerator rifle = gs.chosenWeapons[0].GetComponent<MachineGun>().bulletTraceGeneratorScript;
		rifle.reserveAmmo = 1;
		Assert.True(TestGame.RunUntil(() => Regex.Matches(GUIHost.Listing(), "\"USE IT\"").Count == 2, 3), GUIHost.Listing());
		Assert.Null(GUIHost.Click(UseIt(0)));
		Assert.True(TestGame.RunUntil(() => !rmm.buyMenu && ColorHelper.cnst - bm.cc == 2, 3));
		Assert.Equal(rifle.ammoLimit, rifle.reserveAmmo);
		Assert.Contains(rmm.wkw.xpd, x => x.text.StartsWith("Ammo Restock"));

		Key(KeyCode.G);
		Assert.True(TestGame.RunUntil(() => Shows("\"ARMORY SPOT\""), 3));
		Assert.Equal(1, Regex.Matches(GUIHost.Listing(), "\"USE IT\"").Count);
		Assert.Equal(1, Regex.Matches(GUIHost.Listing(), "\"NOT ENOUGH COINS\"").Count);
		bm.AD();
		Assert.True(TestGame.RunUntil(() => Regex.Matches(GUIHost.Listing(), "\"USE IT\"").Count == 2, 3));
		Assert.Null(GUIHost.Click(UseIt(1)));
		Assert.True(TestGame.RunUntil(() => rmm.RedSpawnPoints.Any(p => Vector3.Distance(p.position, me.transform.position) < 1.5f), 3), "at " + me.transform.position);
		Assert.Equal(0, ColorHelper.cnst - bm.cc);
	}

	// ---- helpers ----

	static float CarHealth()
	{
		return ((float[])PhotonNetwork.room.customProperties["Hummer n1 HP"])[0];
	}

	static string[] Account(string name)
	{
		return File.ReadAllLines(accounts).Select(l => l.Split('\t')).First(f => f[1] == name);
	}

	// the kills of weapon ID 1 in an account's weapon stats ("id:kills:xp", comma-separated)
	static int Kills(string stats)
	{
		string e = stats.Split(',').FirstOrDefault(x => x.StartsWith("1:"));
		return e == null ? 0 : int.Parse(e.Split(':')[1]);
	}

	/// <summary>
	/// Makes the item the spawn menu's extra item and lets the thrower set up for it, as a spawn does; then waits out
	/// a reload (of the shots Fired took), during which nothing is thrown.
	/// </summary>
	static void Ready(GrenadeThrower gt, string item)
	{
		ArmoryMainMenu amm = Rmm.amm;
		amm.selectedAdditional = amm.additionalWeapons.First(w => w.name == item);
		Engine.Call(gt, "Setup", true);
		Program.RunFrames(0.5);
		Assert.True(TestGame.RunUntil(() => !Me().controlObjects.isReload, 6), "reloading");
	}

	static TrapMine MineNear(Vector3 p)
	{
		ObjectPoolingCS opcs = GameObject.FindWithTag("xxx8").GetComponent<ObjectPoolingCS>();
		return opcs.mines.FirstOrDefault(m => m.enabled && m.mineBody.enabled && Vector3.Distance(new Vector3(m.transform.position.x, 0f, m.transform.position.z), new Vector3(p.x, 0f, p.z)) < 1.5f);
	}

	// the control number of the n-th "USE IT" on the screen
	static string UseIt(int n)
	{
		return "#" + Regex.Matches(GUIHost.Listing(), "^#(\\d+) button \\[[^\\]]*\\] \"USE IT\"", RegexOptions.Multiline)[n].Groups[1].Value;
	}

	/// <summary>Alpha's gun selector with the assault rifle in the primary slot, in hand and ready.</summary>
	static GunSelector Rifle()
	{
		GunSelector gs = Me().gunSelector.GetComponent<GunSelector>();
		Assert.True(TestGame.RunUntil(() =>
		{
			if (gs.selectedWeapon != gs.chosenWeapons[0]) Key(KeyCode.Alpha2);
			return gs.selectedWeapon == gs.chosenWeapons[0];
		}, 10));
		if (gs.chosenWeapons[0].name != "AssaultRifle")
		{
			gs.PickNewWeapon("AssaultRifle§30§120");
		}
		Program.RunFrames(gs.weaponScript.timeToTake + 0.2);
		Assert.True(TestGame.RunUntil(() => !gs.weaponScript.bulletTraceGeneratorScript.isReloading, 6));
		return gs;
	}

	static VariableHolder Me()
	{
		Assert.True(TestGame.RunUntil(() => Rmm.Player != null, 20), "Alpha has no player");
		return Rmm.Player.GetComponent<VariableHolder>();
	}

	static Vector2 KillsDeaths(PhotonPlayer p)
	{
		return (Vector2)p.customProperties["KillsDeaths"];
	}

	/// <summary>Puts Alpha's player there, turned to that heading, its camera pitched that much (up is positive).</summary>
	static void Stand(Vector3 position, float yaw, float pitch)
	{
		VariableHolder me = Me();
		me.transform.position = position;
		me.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
		me.cameraMouseLook.GetComponent<TPSMouseLook>().rotationY = pitch;
		Program.RunFrames(0.3);
	}

	static void Key(KeyCode k)
	{
		Input.Press(k);
		int end = Time.frameCount + 1;
		TestGame.RunUntil(() => Time.frameCount > end, 5);
		Input.Release(k);
		end = Time.frameCount + 1;
		TestGame.RunUntil(() => Time.frameCount > end, 5);
	}

	static void Hold(KeyCode k, double seconds)
	{
		Input.Press(k);
		Program.RunFrames(seconds);
		Input.Release(k);
		Program.RunFrames(0.1);
	}

	/// <summary>Whether a screen shows a kill-feed row (texts on one line of the HUD) with the killer and the killed.</summary>
	static bool FeedRow(string screen, string killer, string killed)
	{
		Func<string, string, string> row = (line, text) =>
		{
			System.Text.RegularExpressions.Match m = Regex.Match(line, "^guitext \\[-?\\d+,(-?\\d+) [^\\]]*\\] \"" + Regex.Escape(text) + "\"$");
			return m.Success ? m.Groups[1].Value : null;
		};
		string[] lines = screen.Split('\n');
		HashSet<string> rows = new HashSet<string>(lines.Select(l => row(l, killer)).Where(y => y != null));
		return lines.Any(l => rows.Contains(row(l, killed) ?? "-"));
	}

	static RoomMultiplayerMenu Rmm { get { return GameObject.FindWithTag("Network").GetComponent<RoomMultiplayerMenu>(); } }

	static PhotonPlayer BravoPlayer { get { return PhotonNetwork.playerList.First(p => p != PhotonNetwork.player); } }

	static float Health()
	{
		object h = BravoPlayer.customProperties["PlayerData"];
		return h == null ? -1f : (float)h;
	}

	/// <summary>Bravo's copy here: the pooled remote player holding Bravo's view, spawned.</summary>
	static VariableHolder Other()
	{
		ObjectPooling op = GameObject.FindWithTag("xxx8").GetComponent<ObjectPooling>();
		return op.remotePlayers == null ? null : op.remotePlayers.FirstOrDefault(v => v && v.GetComponent<PhotonView>() != null && v.playerTeam != string.Empty && v.name == "Bravo");
	}

	/// <summary>Waits till Bravo's copy is spawned; a hurt Bravo is killed first, so it comes back with full health.</summary>
	static VariableHolder Alive()
	{
		Assert.True(TestGame.RunUntil(() => Other() != null && Health() >= 0f, 20), "Bravo not alive: " + Health());
		if (Health() < 100f)
		{
			Kill(Other());
		}
		Assert.True(TestGame.RunUntil(() => Other() != null && Health() == 100f, 20), "Bravo not alive: " + Health());
		// the copy glides and turns to where Bravo stands (PlayerLocationSync smooths its news): wait till it rests
		Transform t = Other().transform;
		Vector3 p = Vector3.zero, f = Vector3.zero;
		TestGame.RunUntil(() =>
		{
			bool rests = Vector3.Distance(p, t.position) < 0.01f && Vector3.Distance(f, t.forward) < 0.01f;
			p = t.position;
			f = t.forward;
			Program.RunFrames(0.25);
			return rests;
		}, 5);
		return Other();
	}

	static int Weapon(string name)
	{
		return Rmm.amm.miniWeaponList.FindIndex(w => w.name == name);
	}

	/// <summary>What a bullet does to the collider it hits (BulletTrace): ApplyDamage with weapon, 0, hit x/z, shooter x/z.</summary>
	static void Hit(Collider box, int wp)
	{
		Vector3 p = box.bounds.center;
		Vector3 me = Rmm.Player.transform.position;
		box.SendMessage("ApplyDamage", new float[] { wp, 0f, p.x, p.z, me.x, me.z }, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Fires the rifle at the north wall unless Alpha fired lately: the master refuses damage from a player whose
	/// firing stamp (which it renews as it sees the player fire) is more than 30 s older than the victim's news.
	/// </summary>
	static void Fired()
	{
		Func<float, bool> fresh = age => PhotonNetwork.player.customProperties["FiringStamp"] == null
			|| (float)PhotonNetwork.time - (float)PhotonNetwork.player.customProperties["FiringStamp"] < age;
		if (fresh(20f))
		{
			return;
		}
		// pistol shots at the north wall (each a SFire the master sees); it renews the stamp when over 25 s old
		Pistol();
		Stand(new Vector3(-20f, 0f, 27f), 0f, 0f);
		Assert.True(TestGame.RunUntil(() =>
		{
			Key(KeyCode.Mouse0);
			Program.RunFrames(0.4);
			return fresh(5f);
		}, 15), "no fresh firing stamp");
	}

	/// <summary>Alpha's gun selector with the pistol (the secondary slot) in hand and ready.</summary>
	static GunSelector Pistol()
	{
		GunSelector gs = Me().gunSelector.GetComponent<GunSelector>();
		Assert.True(TestGame.RunUntil(() =>
		{
			if (gs.selectedWeapon != gs.chosenWeapons[1]) Key(KeyCode.Alpha2);
			return gs.selectedWeapon == gs.chosenWeapons[1];
		}, 10));
		Program.RunFrames(gs.weaponScript.timeToTake + 0.2);
		BulletTraceGenerator pistol = gs.weaponScript.bulletTraceGeneratorScript;
		if (pistol.ammo == 0) Key(KeyCode.R);
		Assert.True(TestGame.RunUntil(() => !pistol.isReloading && pistol.ammo > 0, 6));
		return gs;
	}

	/// <summary>Kills Bravo with head shots of the assault rifle (as bullets hit) and waits for the respawn.</summary>
	static void Kill(VariableHolder b)
	{
		Fired();
		int wp = Weapon("AssaultRifle");
		Assert.True(TestGame.RunUntil(() =>
		{
			if (Health() >= 0f) Hit(b.headBoxes[0], wp);
			return b.playerTeam == string.Empty;
		}, 10), "Bravo alive with " + Health() + ", team " + b.playerTeam + ", firing stamp " + PhotonNetwork.player.customProperties["FiringStamp"] + " at " + PhotonNetwork.time
			+ ", teammate " + b.GetComponent<PlayerDamage>().fjji338s + ", head box " + b.headBoxes[0].enabled + " " + b.headBoxes[0].tag);
	}
}
