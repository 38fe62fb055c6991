// Stand-in for the Photon server (the Photon cloud's master and game servers as PUN classic uses
// them): a TCP relay on 127.0.0.1. Each region code is its own lobby with its room list and player
// counts; rooms hold actors, room and player custom properties (merged, a null value removes the
// key, changes go to everyone in the room), a master client (the lowest actor ID once the master
// leaves), RPCs relayed by target with buffering per room (replayed to joiners, removed by
// RemoveRPCs), OnPhotonSerializeView data relayed to the others, and the server time.
// The wire format is the client's (stubs/Photon/Wire.cs): int32 length, op byte, fields; values
// are tagged and stay opaque here except for the Hashtables the server merges.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Relays a TCP protocol on the loopback address: an accept thread gives each connection a Peer
/// with its own receive and send threads. The receive thread reads frames of 1 byte to 64 MiB and
/// runs Handle for each under the sync lock that also guards peers, rooms and the lobby cache; a
/// message that throws is logged and dropped without closing the connection. Replies go on the
/// peer's outbox and its send thread writes them, and Close completes that outbox, which ends the
/// send thread and closes the socket. On disconnect the actor leaves its room, and lobby lists are
/// resent only to peers outside rooms and only when their bytes changed.
/// </summary>
public static class PhotonServer
{
	// client to server
	const byte OpHello = 1, OpPing = 2, OpCreateRoom = 3, OpJoinRoom = 4, OpLeaveRoom = 5, OpSetRoomProps = 6,
		OpSetPlayerProps = 7, OpSetName = 8, OpRpc = 9, OpRemoveRpcs = 10, OpSerialize = 11;
	// server to client
	const byte OpWelcome = 101, OpLobby = 102, OpPong = 103, OpJoined = 104, OpJoinFailed = 105, OpPlayerJoined = 106,
		OpPlayerLeft = 107, OpRoomProps = 108, OpPlayerProps = 109, OpPlayerName = 110, OpRpcCall = 111, OpSerializeData = 112, OpLeft = 113;
	// RPC targets (PhotonTargets order, then one player)
	const byte ToAll = 0, ToOthers = 1, ToMaster = 2, ToAllBuffered = 3, ToOthersBuffered = 4, ToPlayer = 5;

	sealed class Peer
	{
		public TcpClient tcp;
		public NetworkStream stream;
		public readonly BlockingCollection<byte[]> outbox = new BlockingCollection<byte[]>();
		public bool hello, closed;
		public string region = "", name = "";
		public GameRoom room;
		public int actor;
		public Props props = new Props();
	}

	sealed class GameRoom
	{
		public string name, region;
		public bool visible, open, cleanup;
		public int max, master, nextActor = 1;
		public readonly List<Peer> actors = new List<Peer>();
		public readonly Props props = new Props();
		public readonly List<string> lobbyKeys = new List<string>();
		public readonly List<Buffered> buffered = new List<Buffered>();
	}

	sealed class Buffered
	{
		public int sender, view;
		public double time;
		public byte[] payload;
	}

	/// <summary>Custom properties as raw key and value values, in the order they were first set.</summary>
	sealed class Props
	{
		public readonly List<KeyValuePair<byte[], byte[]>> entries = new List<KeyValuePair<byte[], byte[]>>();

		/// <summary>Merges a raw Hashtable value; a null value removes the key.</summary>
		public void Merge(byte[] hashtable)
		{
			if (hashtable == null || hashtable[0] == 0) return;
			Reader r = new Reader(hashtable);
			if (r.Byte() != 12) throw new InvalidDataException("properties are not a Hashtable");
			int n = r.Int();
			for (int i = 0; i < n; i++)
			{
				byte[] k = r.Raw(), v = r.Raw();
				int at = entries.FindIndex(e => e.Key.AsSpan().SequenceEqual(k));
				if (v[0] == 0) { if (at >= 0) entries.RemoveAt(at); }
				else if (at >= 0) entries[at] = new KeyValuePair<byte[], byte[]>(k, v);
				else entries.Add(new KeyValuePair<byte[], byte[]>(k, v));
			}
		}

		public byte[] Encode(Func<byte[], bool> keep)
		{
			List<KeyValuePair<byte[], byte[]>> list = keep == null ? entries : entries.Where(e => keep(e.Key)).ToList();
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write((byte)12);
			w.Write(list.Count);
			foreach (KeyValuePair<byte[], byte[]> e in list) { w.Write(e.Key); w.Write(e.Value); }
			w.Flush();
			return ms.ToArray();
		}
	}

	sealed class Reader
	{
		readonly byte[] b;
		int p;
		public Reader(byte[] data, int start = 0) { b = data; p = start; }
		public byte Byte() { Need(1); return b[p++]; }
		public int Int() { Need(4); int v = BitConverter.ToInt32(b, p); p += 4; return v; }
		public double Double() { Need(8); double v = BitConverter.ToDouble(b, p); p += 8; return v; }
		public bool Bool() { return Byte() != 0; }
		public string Str()
		{
			int n = Int();
			if (n < 0) return null;
			Need(n);
			string s = Encoding.UTF8.GetString(b, p, n);
			p += n;
			return s;
		}
		/// <summary>The bytes of one tagged value.</summary>
		public byte[] Raw()
		{
			int start = p;
			Skip();
			return b.AsSpan(start, p - start).ToArray();
		}
		public byte[] Rest() { return b.AsSpan(p).ToArray(); }
		void Skip()
		{
			byte tag = Byte();
			switch (tag)
			{
				case 0: return;
				case 1: case 2: Need(1); p += 1; return;
				case 3: case 5: case 11: Need(4); p += 4; return;
				case 4: case 6: case 8: Need(8); p += 8; return;
				case 9: Need(12); p += 12; return;
				case 10: Need(16); p += 16; return;
				case 7: { int n = Int(); if (n > 0) { Need(n); p += n; } return; }
				case 12: { int n = Int(); for (int i = 0; i < 2 * n; i++) Skip(); return; }
				case 13: { Byte(); int n = Int(); for (int i = 0; i < n; i++) Skip(); return; }
			}
			throw new InvalidDataException("unknown value tag " + tag);
		}
		/// <summary>A string[] value (or null) as a list.</summary>
		public List<string> Strings()
		{
			List<string> list = new List<string>();
			byte tag = Byte();
			if (tag == 0) return list;
			if (tag != 13) throw new InvalidDataException("expected an array");
			Byte();
			int n = Int();
			for (int i = 0; i < n; i++)
			{
				byte t = Byte();
				if (t == 7) list.Add(Str());
				else { p--; Skip(); }
			}
			return list;
		}
		void Need(int n) { if (n < 0 || p + n > b.Length) throw new InvalidDataException("message too short"); }
	}

	sealed class Writer
	{
		readonly MemoryStream ms = new MemoryStream();
		readonly BinaryWriter w;
		public Writer(byte op) { w = new BinaryWriter(ms); w.Write(0); w.Write(op); }
		public Writer Int(int v) { w.Write(v); return this; }
		public Writer Double(double v) { w.Write(v); return this; }
		public Writer Bool(bool v) { w.Write(v); return this; }
		public Writer Byte(byte v) { w.Write(v); return this; }
		public Writer Str(string s)
		{
			if (s == null) { w.Write(-1); return this; }
			byte[] b = Encoding.UTF8.GetBytes(s);
			w.Write(b.Length);
			w.Write(b);
			return this;
		}
		public Writer Bytes(byte[] b) { w.Write(b); return this; }
		public byte[] Frame()
		{
			w.Flush();
			byte[] b = ms.ToArray();
			BitConverter.TryWriteBytes(new Span<byte>(b, 0, 4), b.Length - 4);
			return b;
		}
	}

	static readonly object sync = new object();
	static readonly List<Peer> peers = new List<Peer>();
	static readonly List<GameRoom> rooms = new List<GameRoom>();
	static readonly Dictionary<string, byte[]> lastLobby = new Dictionary<string, byte[]>();
	static TcpListener listener;
	static Stopwatch clock;
	static ManualResetEventSlim stopped = new ManualResetEventSlim();

	/// <summary>Runs the server on this port (below 0: Photon's 5055, 0: a free one) until Stop.</summary>
	public static void Run(int port)
	{
		int p = Start(port < 0 ? 5055 : port);
		Console.WriteLine("photon 127.0.0.1:" + p);
		stopped.Wait();
	}

	/// <summary>Starts the server in the background (port 0: a free one) and returns its port.</summary>
	public static int Start(int port)
	{
		lock (sync)
		{
			if (listener != null) throw new InvalidOperationException("the Photon server stand-in is already running");
			// Only local clients can connect, and this one TCP listener serves lobby and rooms
			// alike; Photon accepts remote clients and splits these between a master server and
			// game servers.
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			l.Start();
			listener = l;
			clock = Stopwatch.StartNew();
			stopped = new ManualResetEventSlim();
			new Thread(() => Accept(l)) { IsBackground = true, Name = "Photon server accept" }.Start();
			return ((IPEndPoint)l.LocalEndpoint).Port;
		}
	}

	public static void Stop()
	{
		lock (sync)
		{
			if (listener == null) return;
			listener.Stop();
			listener = null;
			foreach (Peer p in peers.ToList()) Close(p);
			peers.Clear();
			rooms.Clear();
			lastLobby.Clear();
			stopped.Set();
		}
	}

	/// <summary>
	/// Server time is seconds since the last Start as a double; Photon's server timestamp counts
	/// milliseconds in an Int32 that wraps around.
	/// </summary>
	static double Now { get { return clock.Elapsed.TotalSeconds; } }

	static void Accept(TcpListener l)
	{
		while (true)
		{
			TcpClient c;
			try { c = l.AcceptTcpClient(); }
			catch (Exception) { return; }
			c.NoDelay = true;
			Peer peer = new Peer { tcp = c, stream = c.GetStream() };
			lock (sync)
			{
				if (listener != l) { c.Close(); return; }
				peers.Add(peer);
			}
			new Thread(() => Write(peer)) { IsBackground = true, Name = "Photon server send" }.Start();
			new Thread(() => Read(peer)) { IsBackground = true, Name = "Photon server receive" }.Start();
		}
	}

	static void Write(Peer peer)
	{
		try
		{
			foreach (byte[] frame in peer.outbox.GetConsumingEnumerable()) peer.stream.Write(frame, 0, frame.Length);
		}
		catch (Exception) { }
		try { peer.tcp.Close(); } catch (Exception) { }
	}

	static void Read(Peer peer)
	{
		try
		{
			byte[] head = new byte[4];
			while (true)
			{
				ReadFully(peer.stream, head);
				int n = BitConverter.ToInt32(head, 0);
				if (n <= 0 || n > 64 << 20) throw new InvalidDataException("bad frame length " + n);
				byte[] data = new byte[n];
				ReadFully(peer.stream, data);
				lock (sync)
				{
					if (peer.closed) return;
					try { Handle(peer, data); }
					catch (Exception e) { Console.Error.WriteLine("photon: message " + data[0] + " dropped: " + e.Message); }
				}
			}
		}
		catch (Exception) { }
		lock (sync)
		{
			if (peer.closed) return;
			if (peer.room != null) RemoveActor(peer);
			peers.Remove(peer);
			Close(peer);
			if (peer.hello) LobbyChanged(peer.region);
		}
	}

	static void ReadFully(NetworkStream s, byte[] buffer)
	{
		int got = 0;
		while (got < buffer.Length)
		{
			int n = s.Read(buffer, got, buffer.Length - got);
			if (n <= 0) throw new EndOfStreamException();
			got += n;
		}
	}

	static void Close(Peer p)
	{
		if (p.closed) return;
		p.closed = true;
		p.outbox.CompleteAdding();
	}

	static void Send(Peer p, byte[] frame)
	{
		if (p.closed) return;
		try { p.outbox.Add(frame); } catch (InvalidOperationException) { }
	}

	// ---- messages (under sync) ----
	static void Handle(Peer peer, byte[] data)
	{
		Reader r = new Reader(data);
		byte op = r.Byte();
		if (op != OpHello && !peer.hello) throw new InvalidDataException("no hello yet");
		GameRoom room = peer.room;
		switch (op)
		{
			case OpHello:
			{
				double sentAt = r.Double();
				// Lobbies are split by region alone; Photon also keeps apart clients with
				// different AppIds or game versions.
				peer.region = r.Str() ?? "";
				peer.name = r.Str() ?? "";
				peer.hello = true;
				Send(peer, new Writer(OpWelcome).Double(sentAt).Double(Now).Bytes(LobbyBody(peer.region)).Frame());
				LobbyChanged(peer.region);
				break;
			}
			case OpPing:
				Send(peer, new Writer(OpPong).Double(r.Double()).Double(Now).Frame());
				break;
			case OpCreateRoom:
			{
				string name = r.Str();
				bool visible = r.Bool(), open = r.Bool();
				int max = r.Int();
				bool cleanup = r.Bool();
				byte[] props = r.Raw();
				List<string> lobbyKeys = r.Strings();
				string playerName = r.Str();
				byte[] playerProps = r.Raw();
				if (room != null) { Fail(peer, 1, "already in a room"); break; }
				if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
				if (FindRoom(peer.region, name) != null) { Fail(peer, 1, "A game with the specified id already exists."); break; }
				GameRoom created = new GameRoom { name = name, region = peer.region, visible = visible, open = open, max = max, cleanup = cleanup };
				created.props.Merge(props);
				created.lobbyKeys.AddRange(lobbyKeys);
				rooms.Add(created);
				AddActor(peer, created, playerName, playerProps);
				break;
			}
			case OpJoinRoom:
			{
				string name = r.Str();
				string playerName = r.Str();
				byte[] playerProps = r.Raw();
				if (room != null) { Fail(peer, 0, "already in a room"); break; }
				GameRoom found = FindRoom(peer.region, name);
				if (found == null) Fail(peer, 0, "Game does not exist");
				else if (!found.open) Fail(peer, 0, "Game closed");
				else if (found.max > 0 && found.actors.Count >= found.max) Fail(peer, 0, "Game full");
				else AddActor(peer, found, playerName, playerProps);
				break;
			}
			case OpLeaveRoom:
				if (room == null) break;
				RemoveActor(peer);
				Send(peer, new Writer(OpLeft).Frame());
				Send(peer, new Writer(OpLobby).Bytes(LobbyBody(peer.region)).Frame());
				break;
			case OpSetRoomProps:
			{
				byte[] h = r.Raw();
				if (room == null) break;
				room.props.Merge(h);
				ToRoom(room, null, new Writer(OpRoomProps).Bytes(h).Frame());
				LobbyChanged(room.region);
				break;
			}
			case OpSetPlayerProps:
			{
				int actor = r.Int();
				byte[] h = r.Raw();
				if (room == null) break;
				Peer target = room.actors.FirstOrDefault(a => a.actor == actor);
				if (target == null) break;
				target.props.Merge(h);
				ToRoom(room, null, new Writer(OpPlayerProps).Int(actor).Bytes(h).Frame());
				break;
			}
			case OpSetName:
				peer.name = r.Str() ?? "";
				if (room != null) ToRoom(room, peer, new Writer(OpPlayerName).Int(peer.actor).Str(peer.name).Frame());
				break;
			case OpRpc:
			{
				int view = r.Int();
				byte target = r.Byte();
				int targetActor = r.Int();
				byte[] payload = r.Rest();
				if (room == null) break;
				double now = Now;
				byte[] frame = new Writer(OpRpcCall).Int(peer.actor).Int(view).Double(now).Bytes(payload).Frame();
				switch (target)
				{
					case ToAll: case ToOthers:
						ToRoom(room, peer, frame);
						break;
					case ToAllBuffered: case ToOthersBuffered:
						room.buffered.Add(new Buffered { sender = peer.actor, view = view, time = now, payload = payload });
						ToRoom(room, peer, frame);
						break;
					case ToMaster:
					{
						Peer m = room.actors.FirstOrDefault(a => a.actor == room.master);
						if (m != null) Send(m, frame);
						break;
					}
					case ToPlayer:
					{
						Peer p = room.actors.FirstOrDefault(a => a.actor == targetActor);
						if (p != null) Send(p, frame);
						break;
					}
				}
				break;
			}
			case OpRemoveRpcs:
			{
				int actor = r.Int();
				// Cached RPCs are removed here only by sender; Photon's room cache can also be
				// cleared by event content, which PUN uses to drop one PhotonView's RPCs.
				if (room != null) room.buffered.RemoveAll(b => b.sender == actor);
				break;
			}
			case OpSerialize:
			{
				int view = r.Int();
				byte[] payload = r.Rest();
				if (room != null) ToRoom(room, peer, new Writer(OpSerializeData).Int(peer.actor).Int(view).Double(Now).Bytes(payload).Frame());
				break;
			}
			default:
				throw new InvalidDataException("unknown op");
		}
	}

	static GameRoom FindRoom(string region, string name)
	{
		return rooms.FirstOrDefault(x => x.region == region && x.name == name);
	}

	static void Fail(Peer peer, byte create, string message)
	{
		Send(peer, new Writer(OpJoinFailed).Byte(create).Str(message).Frame());
	}

	static void ToRoom(GameRoom room, Peer except, byte[] frame)
	{
		foreach (Peer p in room.actors) if (p != except) Send(p, frame);
	}

	static void AddActor(Peer peer, GameRoom room, string playerName, byte[] playerProps)
	{
		peer.room = room;
		peer.actor = room.nextActor++;
		peer.name = playerName ?? "";
		peer.props = new Props();
		peer.props.Merge(playerProps);
		room.actors.Add(peer);
		if (room.actors.Count == 1) room.master = peer.actor;

		Writer joined = new Writer(OpJoined).Str(room.name).Int(room.max).Bool(room.open).Bool(room.visible)
			.Int(peer.actor).Int(room.master).Int(room.actors.Count);
		foreach (Peer a in room.actors) joined.Int(a.actor).Str(a.name).Bytes(a.props.Encode(null));
		Send(peer, joined.Bytes(room.props.Encode(null)).Frame());
		ToRoom(room, peer, new Writer(OpPlayerJoined).Int(peer.actor).Str(peer.name).Bytes(peer.props.Encode(null)).Frame());
		foreach (Buffered b in room.buffered)
			Send(peer, new Writer(OpRpcCall).Int(b.sender).Int(b.view).Double(b.time).Bytes(b.payload).Frame());
		LobbyChanged(room.region);
	}

	static void RemoveActor(Peer peer)
	{
		GameRoom room = peer.room;
		room.actors.Remove(peer);
		if (room.cleanup) room.buffered.RemoveAll(b => b.sender == peer.actor);
		if (room.actors.Count == 0) rooms.Remove(room);
		else
		{
			if (room.master == peer.actor) room.master = room.actors.Min(a => a.actor);
			ToRoom(room, null, new Writer(OpPlayerLeft).Int(peer.actor).Int(room.master).Frame());
		}
		peer.room = null;
		peer.actor = 0;
		LobbyChanged(room.region);
	}

	// ---- lobbies ----
	static byte[] LobbyBody(string region)
	{
		List<GameRoom> here = rooms.Where(x => x.region == region).ToList();
		int players = peers.Count(p => p.hello && !p.closed && p.region == region);
		int inRooms = here.Sum(x => x.actors.Count);
		MemoryStream ms = new MemoryStream();
		BinaryWriter w = new BinaryWriter(ms);
		w.Write(here.Count);
		w.Write(players);
		w.Write(inRooms);
		List<GameRoom> listed = here.Where(x => x.visible).ToList();
		w.Write(listed.Count);
		foreach (GameRoom x in listed)
		{
			byte[] name = Encoding.UTF8.GetBytes(x.name);
			w.Write(name.Length);
			w.Write(name);
			w.Write(x.actors.Count);
			w.Write(x.max);
			w.Write(x.open);
			w.Write(x.props.Encode(k => IsLobbyKey(x, k)));
		}
		w.Flush();
		return ms.ToArray();
	}

	static bool IsLobbyKey(GameRoom room, byte[] key)
	{
		if (key.Length < 5 || key[0] != 7) return false;
		string s = Encoding.UTF8.GetString(key, 5, key.Length - 5);
		return room.lobbyKeys.Contains(s);
	}

	/// <summary>Sends the region's lobby to the peers in it if it changed.</summary>
	static void LobbyChanged(string region)
	{
		byte[] body = LobbyBody(region);
		byte[] last;
		if (lastLobby.TryGetValue(region, out last) && last.AsSpan().SequenceEqual(body)) return;
		lastLobby[region] = body;
		byte[] frame = new Writer(OpLobby).Bytes(body).Frame();
		foreach (Peer p in peers) if (p.hello && p.room == null && p.region == region) Send(p, frame);
	}
}
