/*
 * Drives the lobby through the GUI host the way a player would, then checks the relay underneath
 * with bare socket clients. The job tests start the menu, click and type by label or control
 * number, and read the text listing of the screen. They then check the resulting Photon room; one
 * also drives a second player client. The rule tests use RelayPeer clients, each with its own TCP
 * connection to the address in GAME_PHOTON, to check RPC routing, buffering, property broadcast,
 * lobby listing and master hand-over. After each input the helpers wait a fixed count of frames so
 * the GUI redraws before the next read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using GameHost;
using UnityEngine;
using Xunit;

/// <summary>The lobby's jobs (server list, create, join, into the map) and the relay rules the match rests on.</summary>
public class LobbyTests
{
	// ---- the jobs ----

	[Fact]
	public void PlayNowListsTheRegionsRoomsTheFiltersHideThemAFullRoomRefusesAJoinAndADoubleClickJoinsAnOpenOne()
	{
		StartMenu();
		// Each peer makes a room holding just itself: an open eight-seat room in eu and a one-seat
		// room in us, which is therefore full.
		using (RelayPeer bot = RelayPeer.InRoom("eu", "Bot Room", 8), full = RelayPeer.InRoom("us", "Full Room", 1))
		{
			Click("PLAY NOW");
			ScanEnds();
			// Each cell is its own listing line, so the pattern walks from the room name through
			// map, player count and mode on consecutive lines.
			Assert.Matches("\"Bot Room\"\n[^\n]*\"TestMap\"\n[^\n]*\"1 / 8\"\n[^\n]*\"TDM\"", Screen());
			Assert.Matches("\"Full Room\"\n[^\n]*\"TestMap\"\n[^\n]*\"1 / 1\"", Screen());
			Assert.Contains("Servers Created: 2", Screen());

			// Hide Full is a toggle: the first click hides the one-seat room and the second brings
			// it back before the search check.
			Click("Hide Full");
			Assert.DoesNotContain("Full Room", Screen());
			Assert.Contains("Bot Room", Screen());
			Click("Hide Full");
			int search = ControlAfter(Screen(), "Search:", "textfield");
			// Typed in lower case, "full" is asserted to still find Full Room and to hide Bot
			// Room.
			Type(search, "full");
			Assert.DoesNotContain("Bot Room", Screen());
			Assert.Contains("Full Room", Screen());
			Type(search, "zzz");
			Assert.Contains("Can't find server with given name.", Screen());
			Type(search, "");

			// A room made after the scan appears only once REFRESH has run a new scan.
			using (RelayPeer late = RelayPeer.InRoom("jp", "Late Room", 8))
			{
				Click("REFRESH");
				ScanEnds();
				Assert.Contains("\"Late Room\"", Screen());
			}

			Click("Full Room");
			Click("JOIN SERVER");
			// Full Room already holds its one player, so the join fails and no room is entered.
			Assert.True(TestGame.RunUntil(() => Screen().Contains("Error: Unable to join server"), 20), Screen());
			Assert.Null(PhotonNetwork.room);

			// back to the list: a double click on an open room without a password joins it
			Click("#" + ControlAfter(Screen(), "Error: Unable to join server", "button [^\n]*\"MAIN MENU\""));
			Click("PLAY NOW");
			ScanEnds();
			// A bare click with no frames waited, followed at once by the helper's click, puts the
			// two clicks close enough together to form the double click.
			Assert.Null(GUIHost.Click("Bot Room"));
			Click("Bot Room");
			Assert.True(TestGame.RunUntil(() => PhotonNetwork.room != null && PhotonNetwork.room.name == "Bot Room", 30), Screen());
		}
	}

	[Fact]
	public void ARefreshStartedDuringAScanReplacesItAndListsEachRoomOnce()
	{
		StartMenu();
		using (RelayPeer asia = RelayPeer.InRoom("jp", "Asia Room", 8))
		{
			Click("PLAY NOW");
			ConnectMenu cm = GameObject.FindWithTag("Network").GetComponent<ConnectMenu>();
			// Lets the scan started by PLAY NOW run a while, so that the refresh below overlaps
			// it.
			Program.RunFrames(1.5);
			// what REFRESH does once a scan has run 23 s
			cm.refreshRooms = false;
			cm.RerfeshServersRemote();
			ScanEnds();
			Program.RunFrames(8);
			PublishMaps pm = GameObject.FindWithTag("xxx8").GetComponent<PublishMaps>();
			// PublishMaps, on the object tagged xxx8, holds the listed servers; the room must
			// appear once even though two scans reached its region.
			Assert.Single(pm.createdServers, s => s.serverInfo.name == "Asia Room");
			Assert.Contains("Servers Created: 1", Screen());
		}
	}

	[Fact]
	public void CreateServerMakesTheRoomAsChosenAndItsMapSceneGetsMultiplayer()
	{
		StartMenu();
		Click("PLAY NOW");
		ScanEnds();
		Click("CREATE SERVER");
		Assert.True(TestGame.RunUntil(() => Screen().Contains("Server Region:"), 5));
		Type(ControlAfter(Screen(), "Server Name:", "textfield"), "Lobby Test");
		// The buttons are found by their labels: > after the Game Mode row and < after the Player
		// Limit row.
		Click("#" + ControlAfter(Screen(), "Game Mode:", "button [^\n]*\">\""));
		// One press of < is asserted to give 12, while the private-room test shows a default room
		// listing 14 seats.
		Click("#" + ControlAfter(Screen(), "Player Limit:", "button [^\n]*\"<\""));
		Assert.Contains("\"Elimination\"", Screen());
		Assert.Contains("\"12\"", Screen());
		Click("CREATE SERVER");

		// Waits until the map scene is loaded and its RoomMultiplayerMenu reports weConnected.
		Assert.True(TestGame.RunUntil(() => Application.loadedLevelName == GameHost.Match.TestMap && Rmm() != null && Rmm().weConnected, 30), Screen());
		Assert.Equal("Lobby Test", PhotonNetwork.room.name);
		Assert.Equal(12, PhotonNetwork.room.maxPlayers);
		Assert.Equal("TestMap", PhotonNetwork.room.customProperties["MapName"]);
		Assert.Equal("Elimination", PhotonNetwork.room.customProperties["GameMode"]);
		Assert.Equal(GameHost.Match.TestMap, Rmm().currentLevel.name);
		// The test map is asserted to give two spawn points per team and an Armory clone.
		Assert.Equal(2, Rmm().RedSpawnPoints.Count);
		Assert.Equal(2, Rmm().BlueSpawnPoints.Count);
		Assert.NotNull(GameObject.Find("Armory(Clone)"));
		Assert.Contains("LEAVE SERVER", Screen());

		// What the region's lobby lists is what the creator chose.
		using (RelayPeer lobby = new RelayPeer(PhotonNetwork.PhotonServerSettings.PreferredRegion.ToString()))
		{
			// A fresh peer in the game's preferred region reads the relay's lobby list directly,
			// bypassing the game's GUI.
			RelayPeer.Listed room = lobby.Lobby().Single(r => r.name == "Lobby Test");
			Assert.Equal(1, room.players);
			Assert.Equal(12, room.max);
			Assert.Equal("TestMap", room.props["MapName"]);
			Assert.Equal("Elimination", room.props["GameMode"]);
		}
	}

	[Fact]
	public void ASecondPlayerSeesThePrivateRoomAndJoinsItWithItsPasswordOnly()
	{
		StartMenu();
		Click("PLAY NOW");
		ScanEnds();
		Click("CREATE SERVER");
		Assert.True(TestGame.RunUntil(() => Screen().Contains("Server Region:"), 5));
		Type(ControlAfter(Screen(), "Server Name:", "textfield"), "Secret Room");
		Click("Private?");
		Type(ControlAfter(Screen(), "Password:", "textfield"), "abc");
		Click("CREATE SERVER");
		Assert.True(TestGame.RunUntil(() => Rmm() != null && Rmm().weConnected, 30), Screen());

		// SecondPlayer takes text commands: click by label, or type into a numbered control.
		using (SecondPlayer b = new SecondPlayer("lobby", null))
		{
			Assert.True(b.Shows("\"PLAY NOW\"", 30));
			b.Send("click PLAY NOW");
			Assert.True(b.Until(screen => screen.Contains("\"Secret Room\"") && screen.Contains("\"CREATE SERVER\"\n"), 40), b.Last);
			// The private room has a privateIcon line before its name and 14 seats, since its
			// limit was left unchanged.
			Assert.Matches("privateIcon\n[^\n]*\"Secret Room\"\n[^\n]*\"TestMap\"\n[^\n]*\"1 / 14\"\n[^\n]*\"TDM\"", b.Last);
			b.Send("click Secret Room");
			Assert.True(b.Shows("Enter Password", 10), b.Last);
			// The password field's number is read from the second player's last screen and reused
			// for both attempts.
			int field = ControlAfter(b.Last, "Enter Password", "textfield");
			b.Send("type #" + field + " xyz");
			b.Send("click JOIN SERVER");
			Assert.True(b.Shows("[Wrong Password]", 10), b.Last);
			b.Send("type #" + field + " abc");
			b.Send("click JOIN SERVER");
			Assert.True(b.Shows("\"LEAVE SERVER\"", 40), b.Last);
			// The screen header names the map scene, so the second player has left the menu.
			Assert.StartsWith("--- screen: " + GameHost.Match.TestMap, b.Last);
			// Both ends must agree: the host sees two players and the joiner's screen shows 2 of
			// 14.
			Assert.True(TestGame.RunUntil(() => PhotonNetwork.playerList.Length == 2, 5));
			Assert.Contains("Players: 2 / 14", b.Last);
		}
	}

	// ---- rules ----

	[Fact]
	public void RoomsSortOpenFirstThenByPingAndEqualRoomsCompareEqual()
	{
		PublishMaps pm = Engine.Build(() => new GameObject("pm").AddComponent<PublishMaps>());
		// Rooms differ only by the Password property and ping; an empty password counts as open.
		Func<string, int, PublishMaps.CreatedServer> room = (password, ping) =>
		{
			RoomInfo info = new RoomInfo();
			info.customProperties["Password"] = password;
			return new PublishMaps.CreatedServer(info, null, ping, "Europe");
		};
		PublishMaps.CreatedServer open = room("", 50), locked = room("x", 10), fast = room("", 20);
		// The open room comes first even though the locked one has the lower ping (50 against 10).
		Assert.True(pm.SortCustomRooms(open, locked) < 0);
		// Among open rooms the lower ping comes first (20 before 50).
		Assert.True(pm.SortCustomRooms(fast, open) < 0);
		Assert.Equal(0, pm.SortCustomRooms(open, room("", 50)));
		// Equal rooms, and a room compared with itself, must give 0, which List.Sort needs for a
		// consistent order.
		Assert.Equal(0, pm.SortCustomRooms(open, open));
		// Of forty rooms, every third is locked and pings alternate between 10 and 11, so many
		// compare equal; after sorting, no adjacent pair may be out of order.
		List<PublishMaps.CreatedServer> many = Enumerable.Range(0, 40).Select(i => room(i % 3 == 0 ? "x" : "", 10 + i % 2)).ToList();
		many.Sort(pm.SortCustomRooms);
		for (int i = 1; i < many.Count; i++)
		{
			Assert.True(pm.SortCustomRooms(many[i - 1], many[i]) <= 0);
		}
	}

	[Fact]
	public void RelayRoutesRpcsByTargetAndReplaysBufferedOnesUntilRemoved()
	{
		EnsureServers();
		using (RelayPeer p1 = RelayPeer.InRoom("eu", "Rpc Room", 8), p2 = RelayPeer.Joining("eu", "Rpc Room"))
		{
			// Others reaches p2 but not the sender, whose ping comes back with no RPC before it.
			p1.Rpc(1, PhotonTargets.Others, 0, "toOthers");
			Assert.Equal("toOthers", p2.NextRpc().method);
			Assert.Empty(p1.RpcsBeforePong());
			// MasterClient from p2 reaches p1, the room's creator, with p2 as sender.
			p2.Rpc(1, PhotonTargets.MasterClient, 0, "toMaster");
			RelayPeer.Call call = p1.NextRpc();
			Assert.Equal("toMaster", call.method);
			Assert.Equal(p2.actor, call.sender);
			Assert.Empty(p2.RpcsBeforePong());
			// The target cast from 5, with p2's actor number, is asserted to reach p2 carrying the
			// argument 7.
			p1.Rpc(1, (PhotonTargets)5, p2.actor, "toPlayer", 7);
			call = p2.NextRpc();
			Assert.Equal(new object[] { 7 }, call.args);
			// Buffered RPCs are delivered now and also stored for later joiners.
			p1.Rpc(1, PhotonTargets.AllBuffered, 0, "spawn1");
			Assert.Equal("spawn1", p2.NextRpc().method);
			p2.Rpc(1, PhotonTargets.OthersBuffered, 0, "spawn2");
			Assert.Equal("spawn2", p1.NextRpc().method);
			using (RelayPeer p3 = RelayPeer.Joining("eu", "Rpc Room"))
			{
				// A joiner gets the stored RPCs in send order, before the answer to its first
				// ping.
				Assert.Equal(new[] { "spawn1", "spawn2" }, p3.RpcsBeforePong().Select(c => c.method));
			}
			// Removing by p1's actor drops only p1's buffered call, so a later joiner replays
			// spawn2 alone.
			p1.RemoveRpcs(p1.actor);
			// (the relay reads each peer on its own: the pong tells the removal is done before the next peer joins)
			Assert.Empty(p1.RpcsBeforePong());
			using (RelayPeer p4 = RelayPeer.Joining("eu", "Rpc Room"))
			{
				Assert.Equal(new[] { "spawn2" }, p4.RpcsBeforePong().Select(c => c.method));
			}
		}
	}

	[Fact]
	public void RelayBroadcastsPropertiesAndTheLobbyListsOnlyTheExposedOnes()
	{
		EnsureServers();
		// The lobby peer only reads the us room list; p1 creates its room with a Hidden property
		// that is left out of the exposed keys.
		using (RelayPeer lobby = new RelayPeer("us"), p1 = RelayPeer.InRoom("us", "Props Room", 8), p2 = RelayPeer.Joining("us", "Props Room"))
		{
			RelayPeer.Listed listed = lobby.Lobby().Single(r => r.name == "Props Room");
			Assert.Equal(2, listed.players);
			Assert.Equal("TestMap", listed.props["MapName"]);
			Assert.False(listed.props.ContainsKey("Hidden"));

			// Setting GameStatus to null is asserted below to drop it from the lobby's listed
			// properties.
			p2.SetRoomProps(new Dictionary<string, object> { { "RedScore", 3 }, { "GameStatus", null } });
			foreach (RelayPeer p in new[] { p1, p2 })
			{
				// Every peer in the room gets the change, including the one that sent it.
				Dictionary<string, object> h = (Dictionary<string, object>)RelayPeer.Value(p.Next(108));
				Assert.Equal(3, h["RedScore"]);
			}
			p1.SetPlayerProps(p2.actor, new Dictionary<string, object> { { "TeamName", "RedTeam" } });
			foreach (RelayPeer p in new[] { p1, p2 })
			{
				// The player property message carries the target actor, then the changed
				// properties.
				BinaryReader r = p.Next(109);
				Assert.Equal(p2.actor, r.ReadInt32());
				Assert.Equal("RedTeam", RelayPeer.Value(r) is Dictionary<string, object> d ? d["TeamName"] : null);
			}
			listed = lobby.Lobby().Single(r => r.name == "Props Room");
			Assert.False(listed.props.ContainsKey("GameStatus"));
			using (RelayPeer p3 = RelayPeer.Joining("us", "Props Room"))
			{
				// A later joiner gets the current room and player properties in its join reply.
				Assert.Equal(3, p3.joinedRoomProps["RedScore"]);
				Assert.Equal("RedTeam", p3.joinedPlayerProps[p2.actor]["TeamName"]);
			}
		}
	}

	[Fact]
	public void TheMasterPassesToTheLowestActorLeftWhenTheMasterLeaves()
	{
		EnsureServers();
		using (RelayPeer p1 = RelayPeer.InRoom("jp", "Master Room", 8), p2 = RelayPeer.Joining("jp", "Master Room"), p3 = RelayPeer.Joining("jp", "Master Room"))
		{
			// The creator is master for every joiner.
			Assert.Equal(p1.actor, p3.master);
			// After op 5 with an empty body from p1, each other peer gets a message naming p1 and
			// then p2, the lowest actor left.
			p1.Send(5, w => { });
			foreach (RelayPeer p in new[] { p2, p3 })
			{
				BinaryReader r = p.Next(107);
				Assert.Equal(p1.actor, r.ReadInt32());
				Assert.Equal(p2.actor, r.ReadInt32());
			}
			// Closing p2's connection without op 5 is asserted to hand over the same way, naming
			// p2 and then p3.
			p2.Dispose();
			BinaryReader left = p3.Next(107);
			Assert.Equal(p2.actor, left.ReadInt32());
			Assert.Equal(p3.actor, left.ReadInt32());
		}
	}

	// ---- helpers ----

	static RoomMultiplayerMenu Rmm()
	{
		// Returns null while no object tagged Network exists, so wait conditions can poll it
		// before the map scene is up.
		GameObject net = GameObject.FindWithTag("Network");
		return net == null ? null : net.GetComponent<RoomMultiplayerMenu>();
	}

	static void EnsureServers()
	{
		// RelayPeer reads the relay address from GAME_PHOTON; the game is started only when that
		// variable is empty, otherwise the named relay is used as it is.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PHOTON")))
		{
			TestGame.Start(Build.BehindLock);
		}
	}

	static void StartMenu()
	{
		// GAME_COOKIE is cleared in this process's environment before each menu start, so no
		// earlier test's value carries into it.
		Environment.SetEnvironmentVariable("GAME_COOKIE", null);
		TestGame.Start(Build.BehindLock);
		Assert.True(TestGame.RunUntil(() => Screen().Contains("\"PLAY NOW\""), 15));
	}

	static string Screen()
	{
		return GUIHost.Listing();
	}

	// The region scan that PLAY NOW and REFRESH start (ConnectMenu.refreshRooms) has ended.
	static void ScanEnds()
	{
		ConnectMenu cm = GameObject.FindWithTag("Network").GetComponent<ConnectMenu>();
		// Both must hold, the flag cleared and the player count text drawn; three more frames then
		// let the list render.
		Assert.True(TestGame.RunUntil(() => !cm.refreshRooms && Screen().Contains("Players Connected"), 30), Screen());
		Frames(3);
	}

	static void Click(string target)
	{
		// GUIHost.Click returns null on success, so any text it returns becomes the failure
		// message; six frames then let the click take effect.
		Assert.Null(GUIHost.Click(target));
		Frames(6);
	}

	static void Type(int control, string text)
	{
		// Type also returns null on success; three frames let the field update.
		Assert.Null(GUIHost.Type(control, text));
		Frames(3);
	}

	static void Frames(int n)
	{
		// Counts from the current frame, so Frames(0) returns at once; RunUntil fails the test if
		// the frames have not passed within its limit of 20.
		int end = Time.frameCount + n;
		Assert.True(TestGame.RunUntil(() => Time.frameCount >= end, 20));
	}

	// The number of the first control listed after the line holding the text whose kind (and rest) match.
	static int ControlAfter(string screen, string text, string kind)
	{
		// The kind is a regular expression placed after the control number: with "Server Name:"
		// and textfield, a later line such as "#5 textfield ..." gives 5.
		string[] lines = screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.Contains(text));
		Assert.True(at >= 0, text + " not on the screen:\n" + screen);
		// First throws when no matching control follows the text.
		string line = lines.Skip(at + 1).First(l => Regex.IsMatch(l, "^#\\d+ " + kind));
		return int.Parse(Regex.Match(line, "^#(\\d+)").Groups[1].Value);
	}

	/// <summary>
	/// A bare client of the Photon stand-in's relay, speaking its protocol (stubs/Photon/Wire.cs): int32 length, op byte,
	/// fields; tagged values (0 null, 3 int, 7 string, 12 hashtable, 13 array).
	/// </summary>
	sealed class RelayPeer : IDisposable
	{
		/// <summary>
		/// One TCP connection per peer; closing it takes the peer out of its room, as the master
		/// test shows.
		/// </summary>
		readonly TcpClient tcp;
		readonly NetworkStream stream;
		/// <summary>
		/// Latest lobby payload without its op byte, kept by Read from the welcome or a lobby
		/// message and parsed by Lobby.
		/// </summary>
		byte[] lobby;
		/// <summary>
		/// Own actor number and the master's, both taken from the join reply.
		/// </summary>
		public int actor, master;
		public Dictionary<string, object> joinedRoomProps;
		public Dictionary<int, Dictionary<string, object>> joinedPlayerProps = new Dictionary<int, Dictionary<string, object>>();

		/// <summary>
		/// One room entry of the lobby list: name, player count, seat limit and exposed properties.
		/// </summary>
		public sealed class Listed
		{
			public string name;
			public int players, max;
			public Dictionary<string, object> props;
		}

		/// <summary>
		/// One received RPC: sending actor, view id, method and arguments.
		/// </summary>
		public sealed class Call
		{
			public int sender, view;
			public string method;
			public object[] args;
		}

		public RelayPeer(string region)
		{
			// GAME_PHOTON holds host:port; an unset variable makes this throw.
			string[] a = Environment.GetEnvironmentVariable("GAME_PHOTON").Split(':');
			tcp = new TcpClient(a[0], int.Parse(a[1]));
			// Blocking reads give up after ten seconds, which also covers a socket that never
			// sends while Next waits.
			tcp.ReceiveTimeout = 10000;
			stream = tcp.GetStream();
			// The hello holds a double, the region and the peer name; its welcome reply carries
			// the region's first lobby snapshot.
			Send(1, w => { w.Write(0.0); Str(w, region); Str(w, "peer"); });
			Next(101);
		}

		/// <summary>Makes a room as ConnectMenu does (its lobby properties, one not exposed) and is its first actor.</summary>
		public static RelayPeer InRoom(string region, string room, int max)
		{
			RelayPeer p = new RelayPeer(region);
			// Password is empty, so the room lists as open; Hidden is left out of the key list
			// written below, so the lobby must not show it.
			Dictionary<string, object> props = new Dictionary<string, object> { { "MapName", "TestMap" }, { "GameMode", "TDM" }, { "GameStatus", "Play" },
				{ "Password", "" }, { "Creator", "peer" }, { "NukeMode", 0 }, { "RegisteredOnly", "False" }, { "Hidden", 1 } };
			p.Send(3, w =>
			{
				// Field order must match the wire layout: name, two booleans, seat limit, one more
				// boolean, then properties, exposed keys, player name and player properties.
				Str(w, room); w.Write(true); w.Write(true); w.Write(max); w.Write(false);
				Hash(w, props);
				Strings(w, props.Keys.Where(k => k != "Hidden").ToArray());
				Str(w, "peer"); Hash(w, new Dictionary<string, object>());
			});
			// Blocks until the join reply, so actor and master are set before the peer is
			// returned.
			p.ReadJoined();
			return p;
		}

		public static RelayPeer Joining(string region, string room)
		{
			RelayPeer p = new RelayPeer(region);
			p.Send(4, w => { Str(w, room); Str(w, "peer"); Hash(w, new Dictionary<string, object>()); });
			p.ReadJoined();
			return p;
		}

		void ReadJoined()
		{
			BinaryReader r = Next(104);
			// Skips the room name, an int and two booleans that the tests don't check.
			ReadStr(r); r.ReadInt32(); r.ReadBoolean(); r.ReadBoolean();
			actor = r.ReadInt32();
			master = r.ReadInt32();
			// Player entries follow: actor, a skipped name, then that player's properties; room
			// properties come last.
			int n = r.ReadInt32();
			for (int i = 0; i < n; i++)
			{
				int id = r.ReadInt32();
				ReadStr(r);
				joinedPlayerProps[id] = (Dictionary<string, object>)Value(r);
			}
			joinedRoomProps = (Dictionary<string, object>)Value(r);
		}

		public void Rpc(int view, PhotonTargets target, int targetActor, string method, params object[] args)
		{
			// View, target as a byte, target actor, method, then the arguments as a tagged array.
			Send(9, w => { w.Write(view); w.Write((byte)target); w.Write(targetActor); Str(w, method); Array(w, args); });
		}

		/// <summary>
		/// These only send; any result shows up in later messages read with Next.
		/// </summary>
		public void RemoveRpcs(int who) { Send(10, w => w.Write(who)); }
		public void SetRoomProps(Dictionary<string, object> h) { Send(6, w => Hash(w, h)); }
		public void SetPlayerProps(int who, Dictionary<string, object> h) { Send(7, w => { w.Write(who); Hash(w, h); }); }

		public Call NextRpc()
		{
			return ReadCall(Next(111));
		}

		/// <summary>The RPCs that arrive before the answer to a ping sent now (the relay keeps each peer's order).</summary>
		public List<Call> RpcsBeforePong()
		{
			// A ping; while waiting, messages other than RPCs and the pong are dropped, with no
			// deadline beyond the socket's read timeout.
			Send(2, w => w.Write(0.0));
			List<Call> calls = new List<Call>();
			while (true)
			{
				byte op;
				BinaryReader r = Read(out op);
				if (op == 103) return calls;
				if (op == 111) calls.Add(ReadCall(r));
			}
		}

		static Call ReadCall(BinaryReader r)
		{
			Call c = new Call { sender = r.ReadInt32(), view = r.ReadInt32() };
			// A double sent with each RPC is skipped unread.
			r.ReadDouble();
			c.method = ReadStr(r);
			c.args = (object[])Value(r);
			return c;
		}

		/// <summary>The region's room list as the relay last sent it (read up to the answer of a ping sent now).</summary>
		public List<Listed> Lobby()
		{
			// Reading up to the pong ensures any lobby message sent before it has already replaced
			// the snapshot.
			Send(2, w => w.Write(0.0));
			Next(103);
			BinaryReader last = new BinaryReader(new MemoryStream(lobby));
			List<Listed> list = new List<Listed>();
			// Three int32 header fields before the room count are skipped.
			last.ReadInt32(); last.ReadInt32(); last.ReadInt32();
			int n = last.ReadInt32();
			for (int i = 0; i < n; i++)
			{
				Listed l = new Listed { name = ReadStr(last), players = last.ReadInt32(), max = last.ReadInt32() };
				// One boolean per room, skipped, sits between the seat limit and the properties.
				last.ReadBoolean();
				l.props = (Dictionary<string, object>)Value(last);
				list.Add(l);
			}
			return list;
		}

		public BinaryReader Next(byte op)
		{
			// The deadline is checked only between messages.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (true)
			{
				if (DateTime.UtcNow > end) throw new TimeoutException("no message " + op);
				byte got;
				BinaryReader r = Read(out got);
				// Non-matching messages are dropped, so a test must ask for messages in the order
				// they arrive.
				if (got == op) return r;
			}
		}

		BinaryReader Read(out byte op)
		{
			byte[] head = ReadBytes(4);
			// The length prefix counts the op byte and the fields but not itself.
			byte[] body = ReadBytes(BitConverter.ToInt32(head, 0));
			op = body[0];
			// the lobby: in the welcome after the two times, or a lobby message
			if (op == 101) lobby = body.Skip(17).ToArray();
			if (op == 102) lobby = body.Skip(1).ToArray();
			// The returned reader starts after the op byte.
			return new BinaryReader(new MemoryStream(body, 1, body.Length - 1));
		}

		byte[] ReadBytes(int n)
		{
			byte[] b = new byte[n];
			for (int got = 0; got < n;)
			{
				// A read can return fewer bytes than asked, so the loop continues; zero means the
				// relay closed the connection.
				int k = stream.Read(b, got, n - got);
				if (k <= 0) throw new EndOfStreamException();
				got += k;
			}
			return b;
		}

		public void Send(byte op, Action<BinaryWriter> body)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			// Placeholder for the length, filled in once the body size is known.
			w.Write(0);
			w.Write(op);
			body(w);
			w.Flush();
			byte[] frame = ms.ToArray();
			// Writes the frame size minus the prefix: a ping, being an op byte plus one double, is
			// 4 + 1 + 8 = 13 bytes with a length of 9.
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), frame.Length - 4);
			stream.Write(frame, 0, frame.Length);
		}

		static void Str(BinaryWriter w, string s)
		{
			// UTF-8 bytes behind an int32 byte count.
			byte[] b = Encoding.UTF8.GetBytes(s);
			w.Write(b.Length);
			w.Write(b);
		}

		static void Val(BinaryWriter w, object v)
		{
			// Only null, int and string are written; any other value fails the string cast.
			if (v == null) w.Write((byte)0);
			else if (v is int) { w.Write((byte)3); w.Write((int)v); }
			else { w.Write((byte)7); Str(w, (string)v); }
		}

		static void Hash(BinaryWriter w, Dictionary<string, object> h)
		{
			w.Write((byte)12);
			w.Write(h.Count);
			// Keys also go through Val, so they go out as tagged strings.
			foreach (KeyValuePair<string, object> e in h) { Val(w, e.Key); Val(w, e.Value); }
		}

		static void Strings(BinaryWriter w, string[] a)
		{
			// Array tag, then an element type byte, the count and the tagged elements.
			w.Write((byte)13);
			w.Write((byte)7);
			w.Write(a.Length);
			foreach (string s in a) Val(w, s);
		}

		static void Array(BinaryWriter w, object[] a)
		{
			// Same array layout with a different element type byte; Value skips that byte when
			// reading.
			w.Write((byte)13);
			w.Write((byte)14);
			w.Write(a.Length);
			foreach (object o in a) Val(w, o);
		}

		static string ReadStr(BinaryReader r)
		{
			int n = r.ReadInt32();
			// A negative length stands for null.
			return n < 0 ? null : Encoding.UTF8.GetString(r.ReadBytes(n));
		}

		public static object Value(BinaryReader r)
		{
			byte tag = r.ReadByte();
			switch (tag)
			{
				case 0: return null;
				case 2: return r.ReadBoolean();
				case 3: return r.ReadInt32();
				case 5: return r.ReadSingle();
				case 6: return r.ReadDouble();
				case 7: return ReadStr(r);
				case 8: return new Vector2(r.ReadSingle(), r.ReadSingle());
				case 12:
				{
					Dictionary<string, object> h = new Dictionary<string, object>();
					int n = r.ReadInt32();
					// Keys are cast to string, so a non-string key throws.
					for (int i = 0; i < n; i++) { string k = (string)Value(r); h[k] = Value(r); }
					return h;
				}
				case 13:
				{
					// The element type byte is ignored, since each element carries its own tag.
					r.ReadByte();
					object[] a = new object[r.ReadInt32()];
					for (int i = 0; i < a.Length; i++) a[i] = Value(r);
					return a;
				}
			}
			// Any other tag stops parsing with InvalidDataException.
			throw new InvalidDataException("value tag " + tag);
		}

		public void Dispose()
		{
			tcp.Dispose();
		}
	}
}
