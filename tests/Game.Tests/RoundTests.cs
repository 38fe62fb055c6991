using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;
using static TestGame;

/// <summary>Rounds and the final screen, chat, spectator and fly mode, nuke mode, master switch, kicks, guards.</summary>
public class RoundTests
{
	// ---- the rules of a round's end ----

	/// <summary>
	/// TDM ends only by time (TDMRoundDuration): the team with more kills wins, equal scores draw; every process
	/// shows the result and the final screen, and 15 s later the master starts the next round with scores reset.
	/// </summary>
	[Fact]
	public void TdmRoundEndsAtItsTimeWonByTheHigherScoreOrDrawnAndTheNextRoundResetsTheScores()
	{
		using (new WebCopy(tdm: 5, egm: 150))
		{
			RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
			Click("RED TEAM");
			Assert.True(TestGame.RunUntil(() => rmm.teamName == "RedTeam", 5));
			// a kill credited to a red player (what PlayerDamage does on the killer's side) raises the red score
			rmm.wkw.AddKillNotification("Bot", new Vector2(0f, 0f));
			Assert.True(TestGame.RunUntil(() => Room("RedScore") as int? == 1, 5));
			Assert.Equal("Play", Room("GameStatus"));
			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "RedWin", 8));
			Assert.True(TestGame.RunUntil(() => Shows("\"Match is Over\""), 3));
			Assert.True(TestGame.RunUntil(() => Shows("\"RED TEAM WON\""), 6));

			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Play", 17));
			Assert.True(TestGame.RunUntil(() => Room("RedScore") as int? == 0 && Room("BlueScore") as int? == 0, 3));
			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Draw", 8));
			Assert.True(TestGame.RunUntil(() => Shows("\"DRAW\""), 6));
		}
	}

	// ---- chat ----

	/// <summary>
	/// The chat key opens the field and shows the typing marker over the player in the other process; Enter sends
	/// the line to both chat boxes in the sender's team colour; team chat reaches teammates only; SendChat masks
	/// listed words and makes a sender of quick messages wait.
	/// </summary>
	[Fact]
	public void ChatReachesBothOrOnlyTheTeamWithMarkerColourCensorshipAndAntiSpam()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Spawn(rmm, "RED TEAM");
		MultiplayerChat mc = rmm.GetComponent<MultiplayerChat>();
		using (SecondPlayer b = new SecondPlayer("chat", ""))
		{
			b.Join(PhotonNetwork.room.name, "BLUE TEAM");
			VariableHolder other = null;
			Assert.True(TestGame.RunUntil(() => (other = rmm.GetComponent<SpawnDestroyPlayer>().op.remotePlayers.FirstOrDefault(v => v.playerTeam == "BlueTeam")) != null, 20), "remote player");
			b.Send("key T");
			Assert.True(b.Shows("\"Say:\"", 10), b.Last);
			b.Send("type #" + b.ControlAfter("\"Say:\"") + " hello red", "key Return");
			Assert.True(TestGame.RunUntil(() => mc.messages.Any(m => m.text == "hello red " && m.color == ColorHelper.SelrilioBlue), 15), "blue line");
			Assert.True(b.Shows(other.name + ":  hello red", 10), b.Last);

			Say(KeyCode.Y, "red only");
			Assert.True(TestGame.RunUntil(() => mc.messages.Any(m => m.messageType == "[TEAM]" && m.text == "red only " && m.color == ColorHelper.SelrilioRed), 10), "red team line");
			Say(KeyCode.T, "what a shit shot");
			Assert.True(TestGame.RunUntil(() => mc.messages.Any(m => m.text == "what a **** shot "), 10), "masked");
			Assert.True(b.Shows("what a **** shot", 10), b.Last);
			Assert.False(b.Saw("red only", 0));

			// quick messages: once the sends come faster than the counter drains (+1.5 a send, -1 a second, over
			// 2.15) the sender waits 5 s with no field to type in
			for (int n = 0; n < 6 && mc.nextTimeChat <= 0f; n++) Say(KeyCode.T, "spam " + n);
			Key(KeyCode.T);
			Assert.True(TestGame.RunUntil(() => Shows("to send new message"), 3), "wait notice");
			Assert.DoesNotContain("name=ChatField", GUIHost.Listing());
			Assert.True(TestGame.RunUntil(() => Shows("name=ChatField"), 7), "field back");
			Key(KeyCode.Return);

			// while the other player types, its copy here shows the marker
			Renderer marker = other.GetComponent<PlayerLocationSync>().isTyping;
			Assert.False(marker.enabled);
			b.Send("key T");
			Assert.True(TestGame.RunUntil(() => marker.enabled, 10), "marker on");
			b.Send("key Return");
			Assert.True(TestGame.RunUntil(() => !marker.enabled, 10), "marker off");
		}
	}

	// ---- spectator and fly mode ----

	/// <summary>
	/// FLY MODE in the pause menu spawns the spectator: its HUD note and radar show, the movement keys fly it (a
	/// sideways move keeps its height, forward follows the view), the other process's copy follows it; RED TEAM
	/// brings the player back.
	/// </summary>
	[Fact]
	public void FlyModeSpawnsTheSpectatorThatFliesWithTheKeysSeenByTheOtherAndTheTeamButtonBringsThePlayerBack()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Spawn(rmm, "RED TEAM");
		using (SecondPlayer b = new SecondPlayer("spectator", ""))
		{
			b.Join(PhotonNetwork.room.name, null);
			Key(KeyCode.Tab);
			Click("FLY MODE");
			Assert.True(TestGame.RunUntil(() => rmm.Spectator != null && rmm.Player == null, 15), "spectator");
			Assert.True(TestGame.RunUntil(() => Shows("\"Flying Spectator Mode\"") && Shows("] radar"), 5), GUIHost.Listing());
			Transform sp = rmm.Spectator.transform;
			Assert.True(b.Where(sp.name, p => Vector3.Distance(p, sp.position) < 0.5f, 20), b.Last);

			Hold(KeyCode.W, 1.5);
			Assert.True(sp.position.z > rmm.spectatorInitialPos.position.z + 3f, "forward " + sp.position);
			Vector3 here = sp.position;
			Assert.True(b.Where(sp.name, p => Vector3.Distance(p, here) < 0.5f, 20), "copy follows " + here + " " + b.Last);

			Input.MoveMouse(0f, 8f);
			Engine.Frame();
			Assert.True(sp.eulerAngles.x > 270f, "looks up " + sp.eulerAngles);
			float y = sp.position.y;
			Hold(KeyCode.D, 1);
			Assert.True(Mathf.Abs(sp.position.y - y) < 0.05f && sp.position.x > here.x + 2f, "sideways " + sp.position);
			Hold(KeyCode.W, 1);
			Assert.True(sp.position.y > y + 2f, "up along the view " + sp.position);

			Key(KeyCode.Tab);
			Click("RED TEAM");
			Assert.True(TestGame.RunUntil(() => rmm.Player != null && rmm.Spectator == null, 15), "player back");
			Assert.Equal("RedTeam", rmm.teamName);
		}
	}

	// ---- nuke mode ----

	/// <summary>
	/// In a Nuke Mode room the master schedules the blast 150-179 s ahead; from then on the siren sounds and the
	/// HUD counts down the room's NukeMode seconds; at their end the blast kills a player away from the armory,
	/// who respawns after those seconds. (The test brings the scheduled time forward the way the master's
	/// SetNukeTime writes it, rather than wait the 150 s, and sets the room's NukeMode to 8 s rather than 30.)
	/// </summary>
	[Fact]
	public void NukeSirenCountsDownThenTheBlastKillsAnExposedPlayerWhoRespawnsAfterTheNukeDelay()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", true);
		Assert.Equal(30, Room("NukeMode"));
		Spawn(rmm, "RED TEAM");
		Assert.True(TestGame.RunUntil(() => Room("NextNukeExplosion") != null, 10), "scheduled");
		float ahead = (float)Room("NextNukeExplosion") - (float)PhotonNetwork.time;
		Assert.InRange(ahead, 140f, 180f);

		ExitGames.Client.Photon.Hashtable soon = new ExitGames.Client.Photon.Hashtable();
		soon.Add("NextNukeExplosion", (float)PhotonNetwork.time + 4f);
		soon.Add("NukeMode", 8);
		PhotonNetwork.room.SetCustomProperties(soon);
		Assert.True(TestGame.RunUntil(() => rmm.nukeMode, 12), "siren window");
		Assert.True(rmm.nukeAudioSource.isPlaying && rmm.nukeAudioSource.clip == rmm.nukeSiren, "siren");
		Assert.True(TestGame.RunUntil(() => Shows("\"Hide At Armory Spot\"") && Shows("] NukeIcon"), 5), GUIHost.Listing());
		Assert.Equal(8f, rmm.nukeDelay);

		Assert.True(rmm.bm.blockDisplay, "away from the armory");
		Assert.True(TestGame.RunUntil(() => !rmm.nukeMode, 12), "blast");
		Assert.True(TestGame.RunUntil(() => rmm.Player == null && rmm.spawnDelay, 5), "killed");
		Assert.True(rmm.timer > 3 && rmm.timer <= 8, "respawn in " + rmm.timer);
		Assert.True(rmm.nukeAudioSource.clip == rmm.nukeExplosion);
	}

	// ---- master switch ----

	/// <summary>When the master client leaves, the other process becomes master and runs the round on: it ends it by time.</summary>
	[Fact]
	public void WhenTheMasterLeavesTheOtherBecomesMasterAndTheRoundGoesOn()
	{
		using (new WebCopy(tdm: 30, egm: 150))
		using (SecondPlayer b = new SecondPlayer("master", ""))
		{
			Environment.SetEnvironmentVariable("GAME_COOKIE", "");
			TestGame.Start(Build.BehindLock);
			b.Create("Master Room");
			RoomMultiplayerMenu rmm = JoinRoom("Master Room");
			Assert.False(PhotonNetwork.isMasterClient);
			Spawn(rmm, "RED TEAM");
			Key(KeyCode.Tab);

			b.Leave();
			Assert.True(TestGame.RunUntil(() => PhotonNetwork.isMasterClient && PhotonNetwork.room.playerCount == 1, 30), "master now");
			Assert.NotNull(rmm.Player);
			string status = rmm.gameStatus;
			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string != status, 40), "the round goes on");
			Assert.Equal(status == "Play" ? "Draw" : "Play", Room("GameStatus"));
		}
	}

	// ---- kicks ----

	/// <summary>
	/// A logged-in player who joins while the same account (the last word of the name) is in the room is warned
	/// and leaves 5 s later for the main menu; a name that only ends alike ("SuperBob" beside "Bob") stays.
	/// </summary>
	[Fact]
	public void TheSameAccountJoiningAgainIsWarnedAndLeavesButANameEndingAlikeStays()
	{
		string accountsBefore = Environment.GetEnvironmentVariable("GAME_ACCOUNTS");
		string accounts = Path.Combine(Path.GetTempPath(), "round-tests-accounts-" + Environment.ProcessId + ".txt");
		File.WriteAllLines(accounts, new[] { Account("bob", "Bob"), Account("superbob", "SuperBob") });
		Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accounts);
		try
		{
			TestGame.Start(Build.BehindLock);
			using (SecondPlayer b = new SecondPlayer("duplicate", "w1337=bob"))
			{
				b.Create("Dup Room");

				RoomMultiplayerMenu rmm = LoggedIn("w1337=superbob", "Dup Room");
				Assert.Equal("SuperBob", PhotonNetwork.playerName);
				// the check comes 1.5 s after joining: no warning, and the idle timer (which starts once it passed) runs
				Assert.True(TestGame.RunUntil(() => rmm.timeBeingInactive > 0.5f, 8), "checked");
				Assert.False(Shows("already in game"), GUIHost.Listing());
				Assert.NotNull(PhotonNetwork.room);

				LoggedIn("w1337=bob", "Dup Room");
				Assert.Equal("Bob", PhotonNetwork.playerName);
				Assert.True(TestGame.RunUntil(() => Shows("\"ATTENTION\"") && Shows("This account already in game. Disconnecting in 5 seconds"), 10), GUIHost.Listing());
				Assert.True(TestGame.RunUntil(() => PhotonNetwork.room == null && Application.loadedLevelName == Scenes.MainMenu, 15), "left");
				Assert.True(TestGame.RunUntil(() => Shows("\"PLAY NOW\""), 10));
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_ACCOUNTS", accountsBefore);
			Environment.SetEnvironmentVariable("GAME_COOKIE", "");
		}
	}

	// An account line of the web stand-in's file: hash, name, password, xp, kills, deaths, killstreak, rank, memberType, cash, owned, rentedUntil, clans, weaponStats.
	static string Account(string hash, string name)
	{
		return string.Join("\t", hash, name, "pw", "100", "10", "5", "3", "2", "Member", "0", "", "", "", "");
	}

	// Starts behind the lock with the page's cookie, waits for the login, then joins the room.
	static RoomMultiplayerMenu LoggedIn(string cookie, string room)
	{
		Environment.SetEnvironmentVariable("GAME_COOKIE", cookie);
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => Shows("\"PLAY NOW\""), 30));
		AccountManager am = GameObject.FindWithTag("AccountManager").GetComponent<AccountManager>();
		Assert.True(TestGame.RunUntil(() => am.loginProcessFinished && am.usrData.loggedIn, 15), "login");
		return JoinRoom(room);
	}

	/// <summary>
	/// With no mouse move and no key, the idle timer warns from 110 s and leaves the room at 121 s, back to the
	/// main menu (the test starts the timer at 108 s rather than wait that long idle).
	/// </summary>
	[Fact]
	public void IdleKickWarnsThenLeavesTheRoomForTheMainMenu()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Assert.True(TestGame.RunUntil(() => rmm.timeBeingInactive > 0.5f, 5));
		rmm.timeBeingInactive = 108f;
		Assert.True(TestGame.RunUntil(() => Shows("\"ATTENTION\"") && Shows("You appear to be inactive. Disconnecting in: "), 8));
		Assert.True(TestGame.RunUntil(() => PhotonNetwork.room == null && Application.loadedLevelName == Scenes.MainMenu, 20));
		Assert.True(TestGame.RunUntil(() => Shows("\"PLAY NOW\""), 10));
	}

	/// <summary>
	/// Elimination (EGMRoundDuration): time running out is a tie; once both teams had a living player, the team
	/// left alive wins the round (+1, next round at once, scores kept); the team that reaches 10 ends the match
	/// (final screen, then scores reset). Both processes show the results; a living player drops the dead's chat.
	/// Blue starts at 9 wins through the master's own ResetTeamScores rather than nine more rounds.
	/// </summary>
	[Fact]
	public void EliminationRoundTiesAtItsTimeIsWonByTheTeamLeftAliveAndTenWinsEndTheMatch()
	{
		using (new WebCopy(tdm: 600, egm: 20))
		{
			RoomMultiplayerMenu rmm = EnterRoom("Elimination", false);
			Spawn(rmm, "RED TEAM");
			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Draw", 25), "time out");
			Assert.True(TestGame.RunUntil(() => Shows("\"Tie\""), 3), "tie");
			Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Play", 8), "next round");
			Assert.Equal(0, Room("BlueScore"));

			using (SecondPlayer b = new SecondPlayer("elimination", ""))
			{
				b.Join(PhotonNetwork.room.name, "BLUE TEAM");
				Assert.True(TestGame.RunUntil(() => rmm.gameStatus == "Play" && rmm.restSeconds > 4 && rmm.redTeamAlive == 1 && rmm.blueTeamAlive == 1 && rmm.Player != null, 90), "both alive");
				int red = rmm.redTeamScore, blue = rmm.blueTeamScore;
				// the red player dies (the fall damage RoomMultiplayerMenu deals a glitching player)
				rmm.Player.SendMessage("FallDamage", 101f);
				Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "BlueWin", 5), "blue win");
				Assert.Equal(blue + 1, Room("BlueScore"));
				Assert.Equal(red, Room("RedScore"));
				Assert.True(TestGame.RunUntil(() => Shows("\"+1 for Blue Team\""), 3), "+1");
				// chat from the dead: a living player in Elimination drops it
				Say(KeyCode.T, "from the dead");
				Assert.True(TestGame.RunUntil(() => rmm.GetComponent<MultiplayerChat>().messages.Any(m => m.messageType == "[DEAD]" && m.text == "from the dead "), 5), "dead line");
				Assert.True(b.Shows("\"+1 for Blue Team\"", 8), b.Last);
				Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Play", 8), "round after a win");
				Assert.Equal(blue + 1, Room("BlueScore"));
				Assert.True(TestGame.RunUntil(() => rmm.Player != null, 15), "alive again");
				Say(KeyCode.T, "back alive");
				Assert.True(b.Shows(PhotonNetwork.playerName + ":  back alive", 15), b.Last);
				Assert.DoesNotContain("from the dead", b.Last);

				Assert.True(TestGame.RunUntil(() => rmm.gameStatus == "Play" && rmm.restSeconds > 10, 10), "round running");
				rmm.ResetTeamScores(-1, 9);
				Assert.True(TestGame.RunUntil(() => rmm.blueTeamScore == 9 && rmm.restSeconds > 4 && rmm.redTeamAlive == 1 && rmm.blueTeamAlive == 1 && rmm.Player != null, 30), "both alive again " + rmm.blueTeamScore + " " + rmm.gameStatus + " " + rmm.restSeconds + " " + rmm.redTeamAlive + "/" + rmm.blueTeamAlive + " " + (rmm.Player != null) + "\n" + b.Last);
				rmm.Player.SendMessage("FallDamage", 101f);
				Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "BlueWin" && Room("BlueScore") as int? == 10, 5), "tenth win");
				Assert.True(TestGame.RunUntil(() => Shows("\"Match is Over\""), 3), "match over");
				Assert.True(TestGame.RunUntil(() => Shows("\"BLUE TEAM WON\""), 6), "final screen");
				Assert.True(b.Shows("\"BLUE TEAM WON\"", 10), b.Last);
				Assert.True(TestGame.RunUntil(() => Room("GameStatus") as string == "Play", 17), "new match");
				Assert.True(TestGame.RunUntil(() => Room("BlueScore") as int? == 0 && Room("RedScore") as int? == 0, 3), "scores reset");
			}
		}
	}

	// ---- guards ----

	/// <summary>
	/// uy75 counts the strikes the master gives a player (PlayerLocationSync's checks call AddPlayer); up to 3 the
	/// player plays on, the 4th sets amm.blk: movement freezes and shots spawn no bullets.
	/// </summary>
	[Fact]
	public void FourStrikesFromTheMasterBlockThePlayersMovesAndShots()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Spawn(rmm, "RED TEAM");
		GameObject x = GameObject.FindWithTag("xxx8");
		uy75 uy = x.GetComponent<uy75>();
		ArmoryMainMenu amm = x.GetComponent<ArmoryMainMenu>();
		string key = PhotonNetwork.player.ID + PhotonNetwork.player.name;
		for (int n = 1; n <= 3; n++)
		{
			uy.AddPlayer(PhotonNetwork.player);
			Assert.True(TestGame.RunUntil(() => PhotonNetwork.player.customProperties[key] as int? == n, 5), "strike " + n);
		}
		TestGame.RunUntil(() => false, 1.5);
		Assert.False(amm.blk);
		Assert.True(Walks(rmm), "walks after 3 strikes");
		Assert.True(Shoots(rmm), "shoots after 3 strikes");

		uy.AddPlayer(PhotonNetwork.player);
		Assert.True(TestGame.RunUntil(() => amm.blk, 5), "blocked");
		Assert.False(Walks(rmm), "frozen");
		Assert.False(Shoots(rmm), "no bullets");
	}

	/// <summary>
	/// BulletTraceGenerator's fire-rate check: shots closer together than the weapon's rate (here several in one
	/// long frame, as a fire-rate hack sends them) raise its warnings; past 3 the master strikes the player each
	/// time they change, and at the 4th strike (uy75) its shots spawn no bullets and it cannot move.
	/// </summary>
	[Fact]
	public void ShotsFasterThanTheFireRateRaiseWarningsUntilTheMastersStrikesBlockThePlayer()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Spawn(rmm, "RED TEAM");
		ArmoryMainMenu amm = GameObject.FindWithTag("xxx8").GetComponent<ArmoryMainMenu>();
		VariableHolder vh = rmm.Player.GetComponent<VariableHolder>();
		string key = PhotonNetwork.player.ID + PhotonNetwork.player.name;
		Assert.True(Shoots(rmm), "shoots");
		Assert.Equal(0, vh.wrnings);
		Assert.Null(PhotonNetwork.player.customProperties[key]);

		Input.Press(KeyCode.Mouse0);
		DateTime end = DateTime.UtcNow.AddSeconds(60);
		while (!amm.blk && DateTime.UtcNow < end)
		{
			System.Threading.Thread.Sleep(600);
			Engine.Frame();
		}
		Input.Release(KeyCode.Mouse0);
		Engine.Frame();
		Assert.True(amm.blk, "blocked, warnings " + vh.wrnings + " strikes " + PhotonNetwork.player.customProperties[key]);
		Assert.True(PhotonNetwork.player.customProperties[key] as int? > 3);
		Assert.False(Shoots(rmm), "no bullets");
		Assert.False(Walks(rmm), "frozen");
	}

	/// <summary>
	/// The speed-hack guard: xXx88 compares the game's clock with the wall clock's seconds; once the game ran
	/// more than 5 s ahead (timeDrift), movement stays frozen, even after the game's time runs at its pace again.
	/// </summary>
	[Fact]
	public void GameTimeRunningAheadOfTheClockFreezesThePlayerByTimeDrift()
	{
		RoomMultiplayerMenu rmm = EnterRoom("TDM", false);
		Spawn(rmm, "RED TEAM");
		xXx88 xx8 = GameObject.FindWithTag("xxx8").GetComponent<xXx88>();
		Assert.True(xx8.timeDrift <= 5 && Walks(rmm), "walks");

		// game time at three times the clock's pace (as a speed hack makes it), single frames as fast as they come
		System.Diagnostics.Stopwatch fw = System.Diagnostics.Stopwatch.StartNew();
		for (int f = 0; f < 20; f++) Engine.Frame();
		double perFrame = fw.Elapsed.TotalSeconds / 20;
		Time.timeScale = 3f;
		try
		{
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			while (xx8.timeDrift <= 6 && DateTime.UtcNow < end) Engine.Frame();
		}
		finally
		{
			Time.timeScale = 1f;
		}
		Assert.True(xx8.timeDrift > 5, "drift " + xx8.timeDrift + " frame " + perFrame);
		Assert.False(Walks(rmm), "frozen");
		Assert.True(xx8.timeDrift > 5, "drift stays " + xx8.timeDrift);
	}

	// ---- in-process helpers ----

	static object Room(string key)
	{
		return PhotonNetwork.room == null ? null : PhotonNetwork.room.customProperties[key];
	}

	// A key pressed for one frame (single frames, as quick as a player types).
	static void Key(KeyCode k)
	{
		Input.Press(k);
		Engine.Frame();
		Input.Release(k);
		Engine.Frame();
	}

	// Whether the player moves while W is held for a second.
	static bool Walks(RoomMultiplayerMenu rmm)
	{
		Vector3 from = rmm.Player.transform.position;
		Hold(KeyCode.W, 1);
		return Vector3.Distance(from, rmm.Player.transform.position) > 0.5f;
	}

	// Whether holding Fire for a moment hands out bullets from the pool.
	static bool Shoots(RoomMultiplayerMenu rmm)
	{
		ObjectPooling op = rmm.GetComponent<SpawnDestroyPlayer>().op;
		int from = op.normalBulletIndex;
		Hold(KeyCode.Mouse0, 0.6);
		TestGame.RunUntil(() => false, 0.3);
		return op.normalBulletIndex != from;
	}

	// A key held down this long (in real time).
	static void Hold(KeyCode k, double seconds)
	{
		Input.Press(k);
		TestGame.RunUntil(() => false, seconds);
		Input.Release(k);
		Engine.Frame();
	}

	/// <summary>
	/// Opens the chat with its key, types the line and sends it with Enter, as quick as frames allow: two frames
	/// (each key goes up with the next frame).
	/// </summary>
	static void Say(KeyCode chatKey, string text)
	{
		// as a player, not within the 0.01 s after the last send in which the chat closes again
		Program.RunFrames(0.05);
		Input.Press(chatKey);
		Engine.Frame();
		Input.Release(chatKey);
		string field = GUIHost.Listing().Split('\n').FirstOrDefault(l => l.Contains("name=ChatField"));
		Assert.True(field != null, GUIHost.Listing());
		Assert.Null(GUIHost.Type(int.Parse(Regex.Match(field, "^#(\\d+)").Groups[1].Value), text));
		Input.Press(KeyCode.Return);
		Engine.Frame();
		Input.Release(KeyCode.Return);
	}

	/// <summary>Picks the team in the pause menu, saves the spawn menu and waits for the player.</summary>
	static void Spawn(RoomMultiplayerMenu rmm, string team)
	{
		Click(team);
		Click("SAVE");
		Assert.True(TestGame.RunUntil(() => rmm.Player != null, 15));
		// armed: the weapon's ammo is on the HUD, and it is drawn a moment later
		VariableHolder vh = rmm.Player.GetComponent<VariableHolder>();
		Assert.True(TestGame.RunUntil(() => vh.controlObjects.ammoCounter > 0, 10));
		TestGame.RunUntil(() => false, 1.5);
	}

	/// <summary>Starts behind the lock, creates a room of that mode on TestMap through the lobby and waits till the match runs.</summary>
	static RoomMultiplayerMenu EnterRoom(string mode, bool nuke)
	{
		Environment.SetEnvironmentVariable("GAME_COOKIE", "");
		TestGame.Start(Build.BehindLock);
		Click("PLAY NOW");
		Click("CREATE SERVER");
		Assert.True(TestGame.RunUntil(() => Shows("\"Game Mode:\""), 5));
		if (mode == "Elimination")
		{
			Click(">");
			Assert.True(TestGame.RunUntil(() => Shows("\"Elimination\""), 3));
		}
		if (nuke) Click("Nuke Mode");
		Click("CREATE SERVER");
		return TestGame.InRoom(40);
	}

	/// <summary>From the main menu: PLAY NOW, the room in the list, JOIN SERVER; waits till the match runs.</summary>
	static RoomMultiplayerMenu JoinRoom(string room)
	{
		Click("PLAY NOW");
		Assert.True(TestGame.RunUntil(() => Shows("\"" + room + "\"") && Enabled("CREATE SERVER"), 40), GUIHost.Listing());
		// a row of the list is a label: a click on it selects the room
		Click(room);
		Click("JOIN SERVER");
		return TestGame.InRoom(40);
	}

	/// <summary>
	/// A copy of web/ in the temp folder whose xXx88.json has these round durations, served by its own web
	/// stand-in process; GAME_WEB points at it until disposed (web/ itself is shared and stays as it is).
	/// </summary>
	sealed class WebCopy : IDisposable
	{
		readonly Process server;
		readonly string before;

		public WebCopy(int tdm, int egm)
		{
			TestGame.Start(Build.BehindLock);
			before = Environment.GetEnvironmentVariable("GAME_WEB");
			string root = Path.Combine(Path.GetTempPath(), "round-tests-web-" + Environment.ProcessId);
			string web = Program.FindWebRoot();
			foreach (string f in Directory.GetFiles(web, "*", SearchOption.AllDirectories))
			{
				string to = Path.Combine(root, Path.GetRelativePath(web, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to, true);
			}
			string json = Path.Combine(root, "Game", "Production", "xXx88.json");
			string text = File.ReadAllText(json);
			text = Regex.Replace(text, "(\"TDMRoundDuration\"\\s*,\\s*\"value\"\\s*:\\s*\")\\d+", "${1}" + tdm);
			text = Regex.Replace(text, "(\"EGMRoundDuration\"\\s*,\\s*\"value\"\\s*:\\s*\")\\d+", "${1}" + egm);
			File.WriteAllText(json, text);
			ProcessStartInfo psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Servers.dll"));
			psi.ArgumentList.Add("web");
			psi.ArgumentList.Add("0");
			psi.ArgumentList.Add(root);
			server = Process.Start(psi);
			string line = server.StandardOutput.ReadLine() ?? "";
			System.Text.RegularExpressions.Match m = Regex.Match(line, "^web (\\S+)");
			Assert.True(m.Success, "web copy did not start: " + line);
			Environment.SetEnvironmentVariable("GAME_WEB", m.Groups[1].Value);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_WEB", before);
			if (PhotonNetwork.connected) PhotonNetwork.Disconnect();
			try { server.Kill(); server.WaitForExit(5000); } catch (InvalidOperationException) { }
		}
	}
}
