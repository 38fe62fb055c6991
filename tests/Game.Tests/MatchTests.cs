using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>The match: spawn menu and spawning, team, moving, ladder, footsteps, HUD, the other player, pause menu and leaving.</summary>
public class MatchTests
{
	static readonly string accounts = Path.Combine(Path.GetTempPath(), "match-tests-accounts-" + Environment.ProcessId + ".txt");

	// ---- entering and spawning ----

	/// <summary>
	/// The welcome camera shows on entering; the spawn key (J) opens the spawn menu, which lists the purchased weapons (an
	/// account owning the Magnum); SAVE keeps the chosen secondary; BLUE TEAM gives the team and the player spawns at a blue
	/// point carrying it.
	/// </summary>
	[Fact]
	public void SpawnMenuListsPurchasedWeaponsAndThePlayerSpawnsAtItsTeamPointWithTheSavedChoice()
	{
		File.WriteAllLines(accounts, new[] { string.Join("\t", "match1", "Carrier", "pw", "100", "0", "0", "0", "2", "Member", "0", "12", "", "", "") });
		Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accounts);
		RoomMultiplayerMenu rmm = EnterRoom("w1337=match1");
		Assert.True(rmm.spectatorCamera.activeSelf);
		Press(KeyCode.J);
		Assert.True(TestGame.RunUntil(() => rmm.spawnMenu && Shows("\"SPAWN MENU\""), 3));
		Click("Secondary");
		Assert.True(TestGame.RunUntil(() => Shows("\"Magnum\"") && Shows("\"Pistol\""), 5));
		Click("Magnum");
		Assert.True(TestGame.RunUntil(() => rmm.amm.selectedSecondary.name == "Magnum", 5));
		Click("SAVE");
		Assert.False(rmm.spawnMenu);
		Press(KeyCode.Tab);
		Click("BLUE TEAM");
		Assert.True(TestGame.RunUntil(() => (string)PhotonNetwork.player.customProperties["TeamName"] == "BlueTeam", 5));
		Click("SAVE");
		GameObject player = Spawned(rmm);
		Assert.Contains(rmm.BlueSpawnPoints, p => Vector3.Distance(p.position, player.transform.position) < 0.5f);
		GunSelector gs = player.GetComponent<VariableHolder>().gunSelector.GetComponent<GunSelector>();
		Assert.Equal(new[] { "AssaultRifle", "Magnum" }, gs.chosenWeapons.Take(2).Select(w => w.name));
		Assert.Equal("AssaultRifle", gs.selectedWeapon.name);
		Press(KeyCode.Alpha2);
		Assert.True(TestGame.RunUntil(() => gs.selectedWeapon.name == "Magnum", 3));
		Assert.False(rmm.spectatorCamera.activeSelf);
		Environment.SetEnvironmentVariable("GAME_COOKIE", "");
	}

	// ---- moving ----

	/// <summary>
	/// W walks at ForwardSpeedMultiplier (6) on the ground; sprint is faster and drains energy, which comes back after;
	/// C crouches (slower); Space jumps; the mouse turns the player; a fall from high up costs health (FallDamage).
	/// </summary>
	[Fact]
	public void MovementKeysWalkSprintCrouchJumpTurnAndAFallHurts()
	{
		RoomMultiplayerMenu rmm = EnterRoom("");
		GameObject player = Spawn(rmm, "RED TEAM");
		PlayerController pc = player.GetComponent<PlayerController>();
		VariableHolder vh = player.GetComponent<VariableHolder>();
		Transform t = player.transform;
		Assert.True(pc.isGrounded);
		Assert.Equal(6f, pc.fsmp12);

		float walk = Speed(t, KeyCode.W);
		Assert.InRange(walk, 3.5f, 7f);
		Input.Press(KeyCode.LeftShift);
		float run = Speed(t, KeyCode.W);
		Input.Release(KeyCode.LeftShift);
		Assert.True(run > walk * 1.3f, "sprint " + run + " walk " + walk);
		Assert.True(vh.energy < 90f);
		float drained = vh.energy;
		Assert.True(TestGame.RunUntil(() => vh.energy > drained + 5f, 4));

		Press(KeyCode.C);
		Assert.True(TestGame.RunUntil(() => pc.crouch && vh.controlObjects.Crouch, 2));
		float crouched = Speed(t, KeyCode.S);
		Assert.True(crouched < walk * 0.8f, "crouch " + crouched + " walk " + walk);
		Press(KeyCode.C);
		Assert.True(TestGame.RunUntil(() => !pc.crouch, 2));

		float ground = t.position.y, top = ground;
		Assert.True(TestGame.RunUntil(() => pc.isGrounded && vh.energy > 20f, 3));
		Input.Press(KeyCode.Space);
		TestGame.RunUntil(() => (top = Mathf.Max(top, t.position.y)) > ground + 0.5f, 2);
		Input.Release(KeyCode.Space);
		Assert.True(top > ground + 0.5f, "jumped to " + top);
		Assert.True(TestGame.RunUntil(() => pc.isGrounded && t.position.y < ground + 0.05f, 3));

		float yaw = t.eulerAngles.y;
		Input.MoveMouse(60f, 0f);
		Assert.True(TestGame.RunUntil(() => Math.Abs((t.eulerAngles.y - yaw + 540f) % 360f - 180f) > 5f, 2));

		PlayerDamage pd = player.GetComponent<PlayerDamage>();
		Assert.Equal(100f, pd.eeddf);
		t.position += new Vector3(0f, 40f, 0f);
		Assert.True(TestGame.RunUntil(() => pd.eeddf < 100f, 10), "health " + pd.eeddf);
		Assert.True(pd.eeddf > 0f);
	}

	/// <summary>The ladder (GameMenu made it a Ladder trigger) is climbed walking into it; steps sound of the ladder on it, of snow on the dirt patch, of metal on the crate.</summary>
	[Fact]
	public void LadderIsClimbedAndFootstepsFollowMetalAndSnowSurfaces()
	{
		RoomMultiplayerMenu rmm = EnterRoom("");
		GameObject player = Spawn(rmm, "RED TEAM");
		Transform t = player.transform;
		VariableHolder vh = player.GetComponent<VariableHolder>();
		Transform ladder = GameObject.Find("Ladder1").transform;
		Assert.NotNull(ladder.GetComponent<Ladder>());
		t.position = new Vector3(ladder.position.x, 0f, ladder.position.z - 3f);
		t.rotation = Quaternion.identity;
		Input.Press(KeyCode.W);
		bool climbed = TestGame.RunUntil(() => vh.controlObjects.onLadder && vh.controlObjects.surfaceTag == 3 && t.position.y > 1.5f, 8);
		Input.Release(KeyCode.W);
		Assert.True(climbed, "at " + t.position);

		t.position = new Vector3(-20f, 0f, 20f);
		Assert.True(TestGame.RunUntil(() => !vh.controlObjects.onLadder && vh.controlObjects.surfaceTag == 0, 5));
		FootstepController steps = player.GetComponent<FootstepController>();
		Assert.Equal("StepSnow", Surface(steps, t, GameObject.Find("DirtPatch").transform.position + new Vector3(0f, 0.2f, 0f)));
		Assert.Equal("StepMetal", Surface(steps, t, GameObject.Find("Crate1").transform.position + new Vector3(0f, 0.8f, 0f)));
		Assert.Equal("StepConcrete", Surface(steps, t, new Vector3(-20f, 0f, 20f)));
	}

	// ---- HUD ----

	/// <summary>Health, energy, ammo (clip and reserve), coins, the round timer and both team scores show as HUD texts; the radar draws with the armory mark.</summary>
	[Fact]
	public void HudShowsHealthAmmoCoinsTimerScoresAndTheRadar()
	{
		RoomMultiplayerMenu rmm = EnterRoom("");
		Spawn(rmm, "BLUE TEAM");
		Assert.True(TestGame.RunUntil(() => Shows("guitext", "\"100\"") && Shows("guitext", "\"30\"") && Shows("guitext", "\"120\""), 5));
		PlayerGUI pg = rmm.GetComponent<PlayerGUI>();
		Assert.Equal("100", pg.totalHP.main.text);
		Assert.Equal("100", pg.totalEnergy.main.text);
		Assert.Equal("30", pg.totalAmmo.main.text);
		Assert.Equal("120", pg.reserveAmmo.main.text);
		Assert.Equal("0", pg.coinCounter.main.text);
		Assert.Matches("^0\\d:\\d\\d$", pg.roundTime.main.text);
		Assert.Equal("0", pg.redScore.main.text);
		Assert.Equal("0", pg.blueScore.main.text);
		Assert.True(Shows("texture", "radar") && Shows("texture", "armory") && Shows("guitexture", "AssaultRifleIcon"));
	}

	// ---- two players ----

	/// <summary>
	/// A second process creates a room and spawns on the blue team; this one joins: the first player's copy is at its blue
	/// point, follows its walk and wears the blue colour. This player takes the red team (the team buttons keep the teams
	/// even) and spawns; the copy's name label shows once this player is on its team, and the radar marks the teammate.
	/// Tab lists both players with kills, deaths and ping and the room's info; OPTIONS opens the options; when the first
	/// player leaves, this process reports it and the copy hides.
	/// </summary>
	[Fact]
	public void TheFirstPlayersCopyFollowsItsMovesWithColourAndLabelAndTheScoreboardListsBoth()
	{
		Environment.SetEnvironmentVariable("GAME_COOKIE", "");
		TestGame.Start(Build.BehindLock);
		using (SecondPlayer other = new SecondPlayer("match", ""))
		{
			Assert.True(other.Shows("\"PLAY NOW\"", 60), other.Tail());
			other.Send("click PLAY NOW");
			Assert.True(other.Shows("\"REFRESH\"", 60), other.Tail());
			for (int i = 0; i < 5 && !other.Shows("\"Game Mode:\"", 1); i++) other.Send("click CREATE SERVER", "wait 3");
			for (int i = 0; i < 5 && !other.Shows("\"BLUE TEAM\"", 20); i++) other.Send("click CREATE SERVER", "wait 3");
			other.Send("click BLUE TEAM");
			Assert.True(other.Shows("\"SAVE\"", 30), other.Tail());
			other.Send("click SAVE");
			Assert.True(other.Shows("HPLine", 30), other.Tail());

			Click("PLAY NOW");
			Assert.True(TestGame.RunUntil(() => Shows("Gaming Server"), 20));
			string room = GUIHost.Listing().Split('\n').First(l => l.Contains("Gaming Server")).Split('"')[1];
			Click(room);
			Click("JOIN SERVER");
			RoomMultiplayerMenu rmm = Entered();
			PhotonPlayer them = PhotonNetwork.playerList.First(p => p != PhotonNetwork.player);
			VariableHolder copy = null;
			Assert.True(TestGame.RunUntil(() => (copy = rmm.GetComponent<SpawnDestroyPlayer>().op.remotePlayers.FirstOrDefault(r => r.name == them.name && r.playerTeam == "BlueTeam")) != null, 20));
			Assert.True(copy.CompareTag("Remote") && copy.playerBody.enabled);
			Assert.Contains(rmm.BlueSpawnPoints, p => Vector3.Distance(p.position, copy.transform.position) < 0.6f);
			Assert.Same(copy.GetComponent<TeamSetup>().bluePlayerMat, copy.playerBody.sharedMaterial);
			Vector3 start = copy.transform.position;
			other.Send("hold W 2");
			Assert.True(TestGame.RunUntil(() => Vector3.Distance(start, copy.transform.position) > 4f, 20), "copy at " + copy.transform.position);

			Assert.False(Enabled("BLUE TEAM"));
			Spawn(rmm, "RED TEAM");
			NameLabel label = copy.GetComponent<TeamSetup>().nl;
			Assert.False(label.rootChild.activeSelf);
			rmm.SwapTeam("BlueTeam");
			Assert.True(TestGame.RunUntil(() => label.rootChild.activeSelf && label.mainText.text == them.name, 10));
			Assert.True(TestGame.RunUntil(() => Shows("texture", "navtexture"), 5));

			Press(KeyCode.Tab);
			Assert.True(TestGame.RunUntil(() => rmm.isPaused && Shows("label", "\"" + them.name + "\"") && Shows("label", "\"" + PhotonNetwork.playerName + "\""), 5));
			Assert.True(Shows("label", "\"Players: 2 / 14\"") && Shows("label", "\"Map: TestMap\"") && Shows("label", "\"Game Mode: TDM\""));
			Click("OPTIONS");
			Assert.True(TestGame.RunUntil(() => rmm.options && Shows("\"Mouse Sensitivity:\""), 3));

			other.Send("key Tab", "wait 2", "click LEAVE SERVER");
			Assert.True(TestGame.RunUntil(() => PhotonNetwork.playerList.Length == 1, 30), other.Tail());
			Assert.True(TestGame.RunUntil(() => Shows("guitext", "\"left server\"") && !copy.playerBody.enabled && !label.gameObject.activeSelf, 10));
			Assert.True(other.Shows("\"PLAY NOW\"", 30), other.Tail());
		}
	}

	/// <summary>In the pause menu RED TEAM switches the team (TeamName) and respawns the player at a red point; LEAVE SERVER returns to the main menu.</summary>
	[Fact]
	public void TeamSwitchRespawnsAtTheOtherTeamsPointAndLeaveServerReturnsToTheMainMenu()
	{
		RoomMultiplayerMenu rmm = EnterRoom("");
		GameObject player = Spawn(rmm, "BLUE TEAM");
		Press(KeyCode.Tab);
		Click("RED TEAM");
		Assert.True(TestGame.RunUntil(() => (string)PhotonNetwork.player.customProperties["TeamName"] == "RedTeam", 5));
		Click("SAVE");
		Assert.True(TestGame.RunUntil(() => rmm.Player != null && rmm.RedSpawnPoints.Any(p => Vector3.Distance(p.position, rmm.Player.transform.position) < 0.5f), 12));
		Assert.True(TestGame.RunUntil(() => rmm.Player.GetComponent<VariableHolder>().playerTeam == "RedTeam", 20));

		Press(KeyCode.Tab);
		Click("LEAVE SERVER");
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == Scenes.MainMenu && Shows("\"PLAY NOW\""), 20));
		Assert.Null(PhotonNetwork.room);
	}

	/// <summary>
	/// Out of bounds costs a life with FallDamage 101: a player stuck inside a block is caught by the glitch check (its rays
	/// from above and from the match object find the block between), and one that drops into the map's TriggerDamage zone
	/// dies there.
	/// </summary>
	[Fact]
	public void GlitchCheckAndKillZoneKillWithFallDamage()
	{
		RoomMultiplayerMenu rmm = EnterRoom("");
		GameObject player = Spawn(rmm, "RED TEAM");
		player.transform.position = GameObject.Find("Cover1").transform.position - new Vector3(0f, 0.9f, 0f);
		Assert.True(TestGame.RunUntil(() => rmm.Player == null && Deaths() == 1f, 12));

		player = Spawned(rmm);
		Assert.Equal(100f, player.GetComponent<PlayerDamage>().eeddf);
		player.transform.position = new Vector3(0f, -30.5f, 75f);
		Assert.True(TestGame.RunUntil(() => rmm.Player == null && Deaths() == 2f, 8));
	}

	static float Deaths()
	{
		return ((Vector2)PhotonNetwork.player.customProperties["KillsDeaths"]).y;
	}

	// ---- helpers ----

	/// <summary>Horizontal speed while the key is held for a second.</summary>
	static float Speed(Transform t, KeyCode key)
	{
		Vector3 a = t.position;
		float t0 = Time.time;
		Input.Press(key);
		TestGame.RunUntil(() => false, 1);
		Input.Release(key);
		Vector3 d = t.position - a;
		d.y = 0f;
		return d.magnitude / (Time.time - t0);
	}

	/// <summary>Drops the player onto that point from 6 m (a landing after a long fall plays a step) and returns the step clip's name without its number.</summary>
	static string Surface(FootstepController steps, Transform t, Vector3 at)
	{
		// (a landing the step controller's LateUpdate misses on a slow frame is dropped again)
		for (int i = 0; i < 3 && (i == 0 || steps.audioSource.clip == null); i++)
		{
			Assert.True(TestGame.RunUntil(() => steps.vh.controlObjects.isGrounded, 3));
			t.position = at + new Vector3(0f, 6f, 0f);
			steps.audioSource.clip = null;
			TestGame.RunUntil(() => steps.audioSource.clip != null, 5);
		}
		return steps.audioSource.clip == null ? null : steps.audioSource.clip.name.TrimEnd('1', '2');
	}

	static void Press(KeyCode key)
	{
		Input.Press(key);
		Program.RunFrames(0.05);
		Input.Release(key);
		Program.RunFrames(0.05);
	}

	/// <summary>Starts behind the lock (with this cookie), creates a TDM room of 4 on TestMap and waits till the match and its pools are ready.</summary>
	static RoomMultiplayerMenu EnterRoom(string cookie)
	{
		Environment.SetEnvironmentVariable("GAME_COOKIE", cookie);
		TestGame.Start(Build.BehindLock);
		Click("PLAY NOW");
		Click("CREATE SERVER");
		Assert.True(TestGame.RunUntil(() => Shows("\"Player Limit:\""), 5));
		for (int i = 0; i < 5; i++)
		{
			string[] lines = GUIHost.Listing().Split('\n');
			string less = lines.SkipWhile(l => !l.Contains("\"Player Limit:\"")).First(l => l.Contains("\"<\""));
			Assert.Null(GUIHost.Click(less.Substring(0, less.IndexOf(' '))));
			Program.RunFrames(0.1);
		}
		Assert.True(TestGame.RunUntil(() => Shows("label", "\"4\""), 3));
		Click("CREATE SERVER");
		return Entered();
	}

	/// <summary>Waits till the match runs (its pools are built before that).</summary>
	static RoomMultiplayerMenu Entered()
	{
		RoomMultiplayerMenu rmm = TestGame.InRoom(60);
		Assert.True(rmm.GetComponent<SpawnDestroyPlayer>().op.doneSpawn);
		return rmm;
	}

	/// <summary>Picks the team in the pause menu, saves the spawn menu and waits for the player.</summary>
	static GameObject Spawn(RoomMultiplayerMenu rmm, string team)
	{
		Click(team);
		Click("SAVE");
		return Spawned(rmm);
	}

	static GameObject Spawned(RoomMultiplayerMenu rmm)
	{
		Assert.True(TestGame.RunUntil(() => rmm.Player != null && rmm.Player.GetComponent<PlayerController>().enabled, 15));
		Program.RunFrames(0.5);
		return rmm.Player;
	}
}
