// Stand-in for Photon Unity Networking classic (PUN 1.x): PhotonNetwork and its room, player and
// settings types, written from how the game calls them. It talks to the Photon server stand-in
// (stubs/Servers/PhotonServer.cs) at the setting GAME_PHOTON (host:port); each region code is its
// own lobby there. Incoming messages are read on a background thread and handled on the main
// thread at the start of each frame, while isMessageQueueRunning is true; PUN's callbacks go to
// every script by message (Engine.SendToAll).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Runs a Photon session from the main thread. A background thread reads length-prefixed frames
/// from one TCP connection into a queue, and Pump drains that queue at each frame start. Handling
/// those frames updates the room, player and view tables and calls callbacks by name on every
/// script. A generation counter, bumped under the send lock whenever a connection closes, makes
/// frames from an older connection get dropped.
/// </summary>
public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum CloudRegionCode { eu, us, jp }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public class ServerSettings
{
	public CloudRegionCode PreferredRegion;
}

public class TypedLobby { }

public class RoomOptions
{
	public bool isVisible = true;
	public bool isOpen = true;
	public int maxPlayers;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}

/// <summary>A room as the lobby lists it: only the properties its creator exposed to the lobby.</summary>
public class RoomInfo
{
	internal string roomName;
	internal int players, max;
	internal readonly Hashtable props = new Hashtable();

	public string name { get { return roomName; } }
	public int playerCount { get { return players; } }
	public int maxPlayers { get { return max; } }
	public Hashtable customProperties { get { return props; } }
}

/// <summary>The room we are in, with all its properties.</summary>
public class Room : RoomInfo
{
	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetRoomProperties(this, propertiesToSet); }
}

/// <summary>One object per actor of the room (and one for us): the code compares them by reference.</summary>
public class PhotonPlayer
{
	internal int actorID = -1;
	internal string nickName = "";
	internal readonly Hashtable props = new Hashtable();

	/// <summary>
	/// Equals and GetHashCode are not overridden here, so two objects for one actor ID are
	/// different players. PUN's PhotonPlayer compares players by their ID.
	/// </summary>
	internal PhotonPlayer() { }

	public int ID { get { return actorID; } }
	public string name { get { return nickName; } }
	public Hashtable customProperties { get { return props; } }
	public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.masterId == actorID; } }
	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetPlayerProperties(this, propertiesToSet); }
}

public static class PhotonNetwork
{
	public static ServerSettings PhotonServerSettings = new ServerSettings();
	public static bool autoCleanUpPlayerObjects = true;
	public static int unreliableCommandsLimit = 20;
	/// <summary>
	/// Here the rate is fixed at 10 serialize rounds a second. In PUN, sendRateOnSerialize is a
	/// settable PhotonNetwork property.
	/// </summary>
	const int sendRateOnSerialize = 10;
	const double pingInterval = 1.0;

	// ---- session state (main thread) ----
	static ConnectionState state = ConnectionState.Disconnected;
	static readonly PhotonPlayer local = new PhotonPlayer();
	static Room current;
	static readonly Dictionary<int, PhotonPlayer> actors = new Dictionary<int, PhotonPlayer>();
	static readonly List<PhotonPlayer> inRoom = new List<PhotonPlayer>();
	static PhotonPlayer[] playerArray = new PhotonPlayer[0];
	internal static int masterId;
	static RoomInfo[] roomList = new RoomInfo[0];
	static byte[] roomListData;
	static int roomCount, playerCount, playersInRoomsCount;
	static bool queueRunning = true;
	static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
	static int lastViewSub;

	// ---- connection ----
	sealed class Incoming
	{
		public int gen, kind;
		public byte[] data;
		public double at;
	}
	const int Message = 0, ConnectFailed = 1, ConnectionLost = 2, LocalDisconnect = 3;
	static readonly object sendLock = new object();
	static readonly ConcurrentQueue<Incoming> incoming = new ConcurrentQueue<Incoming>();
	static TcpClient tcp;
	static NetworkStream stream;
	static int gen;
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static double timeOffset, lastTime, lastPingSent = -100, lastSerialize;
	static bool timeKnown;
	static int roundTrip;

	static PhotonNetwork()
	{
		Engine.FrameStart += Pump;
	}

	// ---- public surface ----
	public static ConnectionState connectionState { get { return state; } }
	public static bool connected { get { return state == ConnectionState.Connected; } }
	public static Room room { get { return current; } }
	public static PhotonPlayer player { get { return local; } }
	public static PhotonPlayer[] playerList { get { return playerArray; } }
	public static PhotonPlayer masterClient { get { return current == null ? null : Find(masterId); } }
	public static bool isMasterClient { get { return current != null && masterId == local.actorID; } }
	public static int countOfRooms { get { return roomCount; } }
	public static int countOfPlayers { get { return playerCount; } }
	public static int countOfPlayersInRooms { get { return playersInRoomsCount; } }

	public static string playerName
	{
		get { return local.nickName; }
		set
		{
			local.nickName = value ?? "";
			if (current != null) Send(new WireWriter(Op.SetName).Str(local.nickName));
		}
	}

	public static bool isMessageQueueRunning
	{
		get { return queueRunning; }
		set { queueRunning = value; }
	}

	/// <summary>Server time in seconds.</summary>
	public static double time
	{
		get
		{
			if (!timeKnown) return 0;
			double t = Math.Floor((Now + timeOffset) * 1000.0) / 1000.0;
			if (t < lastTime) t = lastTime;
			lastTime = t;
			return t;
		}
	}

	public static int GetPing() { return roundTrip; }

	/// <summary>The lobby's visible rooms: the same array until the list changes.</summary>
	public static RoomInfo[] GetRoomList() { return roomList; }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (state != ConnectionState.Disconnected)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
			return false;
		}
		state = ConnectionState.Connecting;
		int g;
		lock (sendLock) g = ++gen;
		string region = PhotonServerSettings.PreferredRegion.ToString();
		string name = local.nickName;
		Thread t = new Thread(() => Receive(g, region, name)) { IsBackground = true, Name = "Photon receive" };
		t.Start();
		return true;
	}

	public static void Disconnect()
	{
		if (state == ConnectionState.Disconnected) return;
		CloseConnection();
		ResetRoom();
		ResetLobby();
		state = ConnectionState.Disconnected;
		incoming.Enqueue(new Incoming { kind = LocalDisconnect });
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!CanJoin("CreateRoom")) return false;
		if (roomOptions == null) roomOptions = new RoomOptions();
		Send(new WireWriter(Op.CreateRoom).Str(roomName ?? "").Bool(roomOptions.isVisible).Bool(roomOptions.isOpen)
			.Int(roomOptions.maxPlayers).Bool(autoCleanUpPlayerObjects).Value(roomOptions.customRoomProperties)
			.Value(roomOptions.customRoomPropertiesForLobby).Str(local.nickName).Value(local.props));
		return true;
	}

	public static bool JoinRoom(string roomName)
	{
		if (!CanJoin("JoinRoom")) return false;
		Send(new WireWriter(Op.JoinRoom).Str(roomName ?? "").Str(local.nickName).Value(local.props));
		return true;
	}

	public static bool LeaveRoom()
	{
		if (current == null || state != ConnectionState.Connected)
		{
			Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room");
			return false;
		}
		Send(new WireWriter(Op.LeaveRoom));
		return true;
	}

	/// <summary>A free view ID of ours: actor ID * 1000 + 1..999.</summary>
	public static int AllocateViewID()
	{
		for (int i = 0; i < 999; i++)
		{
			lastViewSub = lastViewSub % 999 + 1;
			int id = local.actorID * 1000 + lastViewSub;
			if (FindView(id) == null) return id;
		}
		throw new Exception("AllocateViewID() failed. All 999 view IDs of player " + local.actorID + " are in use.");
	}

	/// <summary>Removes the buffered RPCs that this player sent from the room.</summary>
	public static void RemoveRPCs(PhotonPlayer targetPlayer)
	{
		if (current == null || targetPlayer == null) return;
		Send(new WireWriter(Op.RemoveRpcs).Int(targetPlayer.actorID));
	}

	// ---- internals used by the other types ----
	static double Now { get { return clock.Elapsed.TotalSeconds; } }

	static bool CanJoin(string what)
	{
		if (state != ConnectionState.Connected) { Debug.LogError(what + " failed: not connected (state " + state + ")"); return false; }
		if (current != null) { Debug.LogError(what + " failed: already in a room"); return false; }
		return true;
	}

	internal static void SetRoomProperties(Room r, Hashtable h)
	{
		if (h == null) return;
		MergeProps(r.props, h);
		if (r == current && state == ConnectionState.Connected) Send(new WireWriter(Op.SetRoomProps).Value(h));
	}

	internal static void SetPlayerProperties(PhotonPlayer p, Hashtable h)
	{
		if (h == null) return;
		MergeProps(p.props, h);
		if (current == null || state != ConnectionState.Connected) return;
		PhotonPlayer known;
		if (p == local || actors.TryGetValue(p.actorID, out known) && known == p) Send(new WireWriter(Op.SetPlayerProps).Int(p.actorID).Value(h));
	}

	static void MergeProps(Hashtable target, IDictionary changes)
	{
		foreach (DictionaryEntry e in changes.Cast<DictionaryEntry>().ToList())
		{
			if (e.Value == null) target.Remove(e.Key);
			else target[e.Key] = e.Value;
		}
	}

	static PhotonPlayer Find(int id)
	{
		foreach (PhotonPlayer p in inRoom) if (p.actorID == id) return p;
		return null;
	}

	/// <summary>The player object of an actor ID met in a message (one object per actor).</summary>
	internal static PhotonPlayer PlayerFor(int id)
	{
		if (id == local.actorID) return local;
		PhotonPlayer p;
		if (actors.TryGetValue(id, out p)) return p;
		p = new PhotonPlayer { actorID = id };
		if (current != null) actors[id] = p;
		return p;
	}

	internal static PhotonPlayer ViewOwner(int viewId)
	{
		if (current == null || viewId == 0) return null;
		int ownerId = viewId / 1000;
		return ownerId == 0 ? masterClient : Find(ownerId);
	}

	internal static bool IsViewMine(int viewId)
	{
		int ownerId = viewId / 1000;
		return ownerId == 0 ? isMasterClient : current != null && ownerId == local.actorID;
	}

	internal static void RegisterView(PhotonView view, int oldId, int newId)
	{
		PhotonView v;
		if (oldId != 0 && views.TryGetValue(oldId, out v) && ReferenceEquals(v, view)) views.Remove(oldId);
		if (newId != 0) views[newId] = view;
	}

	static PhotonView FindView(int id)
	{
		PhotonView v;
		if (!views.TryGetValue(id, out v)) return null;
		if (v == null) { views.Remove(id); return null; }
		return v;
	}

	// ---- RPCs ----
	internal static void RPC(PhotonView view, string method, PhotonTargets target, object[] args)
	{
		if (args == null) args = new object[0];
		if (!CanSend(view, method)) return;
		byte t = (byte)target;
		if (target == PhotonTargets.MasterClient && isMasterClient)
		{
			Execute(view.viewID, method, args, local, time);
			return;
		}
		Send(new WireWriter(Op.Rpc).Int(view.viewID).Byte(t).Int(0).Str(method).Value(args));
		if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered) Execute(view.viewID, method, args, local, time);
	}

	internal static void RPC(PhotonView view, string method, PhotonPlayer target, object[] args)
	{
		if (args == null) args = new object[0];
		if (!CanSend(view, method)) return;
		if (target == null) { Debug.LogError("RPC " + method + " was not sent: the target player is null"); return; }
		if (target == local) { Execute(view.viewID, method, args, local, time); return; }
		Send(new WireWriter(Op.Rpc).Int(view.viewID).Byte(5).Int(target.actorID).Str(method).Value(args));
	}

	static bool CanSend(PhotonView view, string method)
	{
		if (current == null || state != ConnectionState.Connected)
		{
			Debug.LogWarning("RPC " + method + " was not sent: not in a room");
			return false;
		}
		if (view.viewID == 0) { Debug.LogError("RPC " + method + " was not sent: the PhotonView has no view ID"); return false; }
		return true;
	}

	static readonly Dictionary<string, MethodInfo[]> rpcMethods = new Dictionary<string, MethodInfo[]>();

	static MethodInfo[] RpcMethods(Type type, string name)
	{
		string key = type.AssemblyQualifiedName + ":" + name;
		MethodInfo[] r;
		if (rpcMethods.TryGetValue(key, out r)) return r;
		List<MethodInfo> list = new List<MethodInfo>();
		for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (m.Name == name && m.IsDefined(typeof(UnityEngine.RPC), true) && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
		return rpcMethods[key] = list.ToArray();
	}

	/// <summary>Arguments must match the parameter types exactly (an int is no float); a last PhotonMessageInfo parameter is filled in.</summary>
	static bool Fits(MethodInfo m, object[] args, out bool withInfo)
	{
		ParameterInfo[] ps = m.GetParameters();
		withInfo = ps.Length == args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
		if (ps.Length != args.Length && !withInfo) return false;
		for (int i = 0; i < args.Length; i++)
		{
			Type pt = ps[i].ParameterType;
			if (args[i] == null) { if (pt.IsValueType) return false; }
			else if (!pt.IsInstanceOfType(args[i])) return false;
		}
		return true;
	}

	static void Execute(int viewId, string method, object[] args, PhotonPlayer sender, double timestamp)
	{
		PhotonView view = FindView(viewId);
		if (view == null)
		{
			Debug.LogWarning("Received RPC \"" + method + "\" for view ID " + viewId + " but this PhotonView does not exist!");
			return;
		}
		bool found = false;
		foreach (UnityEngine.MonoBehaviour mb in view.gameObject.GetComponents<UnityEngine.MonoBehaviour>())
		{
			foreach (MethodInfo m in RpcMethods(mb.GetType(), method))
			{
				bool withInfo;
				if (!Fits(m, args, out withInfo)) continue;
				found = true;
				object[] call = args;
				if (withInfo)
				{
					call = new object[args.Length + 1];
					args.CopyTo(call, 0);
					call[args.Length] = new PhotonMessageInfo(sender, timestamp, view);
				}
				try
				{
					object r = m.Invoke(mb, call);
					if (r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
				}
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				break;
			}
		}
		if (!found)
			Debug.LogError("PhotonView with ID " + viewId + " has no method \"" + method + "\" marked with the [RPC] attribute that takes "
				+ args.Length + " argument(s): " + string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name)));
	}

	// ---- OnPhotonSerializeView ----
	static readonly Dictionary<Type, MethodInfo> serializeMethods = new Dictionary<Type, MethodInfo>();

	static void CallSerialize(Component c, PhotonStream s, PhotonMessageInfo info)
	{
		Type type = c.GetType();
		MethodInfo m;
		if (!serializeMethods.TryGetValue(type, out m))
		{
			for (Type t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, new[] { typeof(PhotonStream), typeof(PhotonMessageInfo) }, null);
			serializeMethods[type] = m;
		}
		if (m == null) return;
		try { m.Invoke(c, new object[] { s, info }); }
		catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
	}

	static void RunViewUpdate()
	{
		double now = time;
		foreach (PhotonView v in views.Values.ToList())
		{
			if (v == null || v.synchronization == ViewSynchronization.Off || !v.isMine) continue;
			if (v.ObservedComponents == null || v.ObservedComponents.Count == 0 || !v.gameObject.activeInHierarchy) continue;
			PhotonStream s = new PhotonStream(true, null);
			PhotonMessageInfo info = new PhotonMessageInfo(local, now, v);
			foreach (Component c in v.ObservedComponents.ToList()) if (c != null) CallSerialize(c, s, info);
			object[] data = s.Data;
			if (data.Length == 0) continue;
			// When anything has changed, the whole stream is sent again. PUN's
			// ReliableDeltaCompressed sends only the changed values. In both, unchanged data is
			// skipped.
			if (v.synchronization != ViewSynchronization.Unreliable && SameData(v.lastOnSerializeDataSent, data)) continue;
			v.lastOnSerializeDataSent = data;
			Send(new WireWriter(Op.Serialize).Int(v.viewID).Value(data));
		}
	}

	static bool SameData(object a, object b)
	{
		if (a is Array && b is Array)
		{
			Array x = (Array)a, y = (Array)b;
			if (x.Length != y.Length || x.GetType() != y.GetType()) return false;
			for (int i = 0; i < x.Length; i++) if (!SameData(x.GetValue(i), y.GetValue(i))) return false;
			return true;
		}
		return Equals(a, b);
	}

	static void ReceiveSerialize(PhotonPlayer sender, int viewId, double timestamp, object[] data)
	{
		PhotonView v = FindView(viewId);
		if (v == null || v.ObservedComponents == null || v.ObservedComponents.Count == 0) return;
		PhotonStream s = new PhotonStream(false, data);
		PhotonMessageInfo info = new PhotonMessageInfo(sender, timestamp, v);
		foreach (Component c in v.ObservedComponents.ToList()) if (c != null) CallSerialize(c, s, info);
		v.lastOnSerializeDataReceived = data;
	}

	// ---- the frame pump ----
	static void Pump()
	{
		Incoming m;
		while (queueRunning && incoming.TryDequeue(out m))
		{
			try { Handle(m); }
			catch (Exception e) { Debug.LogException(e); }
		}
		if (state != ConnectionState.Connected) return;
		if (Now - lastPingSent >= pingInterval)
		{
			lastPingSent = Now;
			Send(new WireWriter(Op.Ping).Double(Now));
		}
		if (current != null && Now - lastSerialize >= 1.0 / sendRateOnSerialize)
		{
			lastSerialize = Now;
			RunViewUpdate();
		}
	}

	static void Handle(Incoming m)
	{
		if (m.kind == LocalDisconnect) { Engine.SendToAll("OnDisconnectedFromPhoton"); return; }
		if (m.gen != gen) return;
		if (m.kind == ConnectFailed)
		{
			if (state != ConnectionState.Connecting) return;
			CloseConnection();
			state = ConnectionState.Disconnected;
			Engine.SendToAll("OnFailedToConnectToPhoton");
			return;
		}
		if (m.kind == ConnectionLost)
		{
			CloseConnection();
			ResetRoom();
			ResetLobby();
			state = ConnectionState.Disconnected;
			Engine.SendToAll("OnDisconnectedFromPhoton");
			return;
		}
		WireReader r = new WireReader(m.data);
		byte op = r.Byte();
		switch (op)
		{
			case Op.Welcome:
				// Reaching Connected calls no callback here. PUN announces a new connection with
				// callbacks such as OnConnectedToPhoton.
				state = ConnectionState.Connected;
				TimeSync(r.Double(), r.Double(), m.at);
				lastPingSent = Now;
				ReadLobby(r);
				break;
			case Op.Lobby:
				ReadLobby(r);
				break;
			case Op.Pong:
				TimeSync(r.Double(), r.Double(), m.at);
				break;
			case Op.Joined:
				ReadJoined(r);
				Engine.SendToAll("OnJoinedRoom");
				break;
			case Op.JoinFailed:
			{
				bool create = r.Byte() == 1;
				Debug.LogWarning((create ? "CreateRoom" : "JoinRoom") + " failed: " + r.Str());
				Engine.SendToAll(create ? "OnPhotonCreateGameFailed" : "OnPhotonJoinRoomFailed");
				break;
			}
			case Op.PlayerJoined:
			{
				if (current == null) break;
				PhotonPlayer p = PlayerFor(r.Int());
				p.nickName = r.Str();
				p.props.Clear();
				MergeProps(p.props, (IDictionary)r.Value());
				if (!inRoom.Contains(p)) inRoom.Add(p);
				PlayersChanged();
				Engine.SendToAll("OnPhotonPlayerConnected", p);
				break;
			}
			case Op.PlayerLeft:
			{
				if (current == null) break;
				PhotonPlayer p = PlayerFor(r.Int());
				int newMaster = r.Int();
				inRoom.Remove(p);
				bool switched = newMaster != masterId;
				masterId = newMaster;
				PlayersChanged();
				Engine.SendToAll("OnPhotonPlayerDisconnected", p);
				if (switched) Engine.SendToAll("OnMasterClientSwitched", masterClient);
				break;
			}
			case Op.RoomProps:
			{
				if (current == null) break;
				Hashtable h = (Hashtable)r.Value();
				MergeProps(current.props, h);
				Engine.SendToAll("OnPhotonCustomRoomPropertiesChanged", h);
				break;
			}
			case Op.PlayerProps:
			{
				if (current == null) break;
				PhotonPlayer p = PlayerFor(r.Int());
				Hashtable h = (Hashtable)r.Value();
				MergeProps(p.props, h);
				Engine.SendToAll("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { p, h } });
				break;
			}
			case Op.PlayerName:
			{
				if (current == null) break;
				PhotonPlayer p = PlayerFor(r.Int());
				p.nickName = r.Str();
				break;
			}
			case Op.RpcCall:
			{
				if (current == null) break;
				PhotonPlayer sender = PlayerFor(r.Int());
				int viewId = r.Int();
				double ts = r.Double();
				string method = r.Str();
				object[] args = (object[])r.Value() ?? new object[0];
				Execute(viewId, method, args, sender, ts);
				break;
			}
			case Op.SerializeData:
			{
				if (current == null) break;
				PhotonPlayer sender = PlayerFor(r.Int());
				int viewId = r.Int();
				double ts = r.Double();
				ReceiveSerialize(sender, viewId, ts, (object[])r.Value());
				break;
			}
			case Op.Left:
				ResetRoom();
				Engine.SendToAll("OnLeftRoom");
				break;
			default:
				Debug.LogError("Photon: unknown message " + op);
				break;
		}
	}

	/// <summary>The ping is the time from sending to handling the answer (so it includes the wait for the
	/// next frame, as a client's service loop does); the clock offset uses the answer's arrival.</summary>
	static void TimeSync(double sentAt, double serverTime, double arrived)
	{
		roundTrip = (int)Math.Round(Math.Max(0, Now - sentAt) * 1000.0);
		timeOffset = serverTime + Math.Max(0, arrived - sentAt) / 2 - arrived;
		timeKnown = true;
	}

	static void ReadLobby(WireReader r)
	{
		roomCount = r.Int();
		playerCount = r.Int();
		playersInRoomsCount = r.Int();
		int start = r.Position;
		byte[] listData = new byte[r.Data.Length - start];
		Array.Copy(r.Data, start, listData, 0, listData.Length);
		if (roomListData != null && listData.SequenceEqual(roomListData)) return;
		// A changed room list just replaces the array. PUN also calls OnReceivedRoomListUpdate on
		// every script.
		roomListData = listData;
		int n = r.Int();
		RoomInfo[] list = new RoomInfo[n];
		for (int i = 0; i < n; i++)
		{
			RoomInfo info = new RoomInfo();
			info.roomName = r.Str();
			info.players = r.Int();
			info.max = r.Int();
			r.Bool();
			MergeProps(info.props, (IDictionary)r.Value());
			list[i] = info;
		}
		roomList = list;
	}

	static void ReadJoined(WireReader r)
	{
		ResetRoom();
		Room room = new Room();
		room.roomName = r.Str();
		room.max = r.Int();
		r.Bool();
		r.Bool();
		current = room;
		local.actorID = r.Int();
		masterId = r.Int();
		int n = r.Int();
		for (int i = 0; i < n; i++)
		{
			PhotonPlayer p = PlayerFor(r.Int());
			p.nickName = r.Str();
			Hashtable pp = (Hashtable)r.Value();
			if (p != local) { p.props.Clear(); MergeProps(p.props, pp); }
			inRoom.Add(p);
		}
		MergeProps(room.props, (Hashtable)r.Value());
		lastViewSub = 0;
		PlayersChanged();
	}

	static void PlayersChanged()
	{
		playerArray = inRoom.ToArray();
		if (current != null) current.players = inRoom.Count;
	}

	static void ResetRoom()
	{
		current = null;
		actors.Clear();
		inRoom.Clear();
		playerArray = new PhotonPlayer[0];
		masterId = 0;
		local.actorID = -1;
	}

	static void ResetLobby()
	{
		roomList = new RoomInfo[0];
		roomListData = null;
		roomCount = playerCount = playersInRoomsCount = 0;
	}

	// ---- socket ----
	static void Send(WireWriter w)
	{
		byte[] frame = w.Frame();
		lock (sendLock)
		{
			if (stream == null) return;
			try { stream.Write(frame, 0, frame.Length); }
			catch (Exception) { }
		}
	}

	static void CloseConnection()
	{
		lock (sendLock)
		{
			gen++;
			if (tcp != null) { try { tcp.Close(); } catch (Exception) { } }
			tcp = null;
			stream = null;
		}
	}

	static void Receive(int g, string region, string name)
	{
		TcpClient c = new TcpClient();
		NetworkStream s;
		try
		{
			string address = Environment.GetEnvironmentVariable("GAME_PHOTON");
			if (string.IsNullOrEmpty(address)) address = "127.0.0.1:5055";
			int colon = address.LastIndexOf(':');
			string host = address.Substring(0, colon);
			int port = int.Parse(address.Substring(colon + 1));
			if (!c.ConnectAsync(host, port).Wait(5000)) throw new TimeoutException("connect to " + address + " timed out");
			c.NoDelay = true;
			s = c.GetStream();
			lock (sendLock)
			{
				if (g != gen) { c.Close(); return; }
				tcp = c;
				stream = s;
				byte[] hello = new WireWriter(Op.Hello).Double(Now).Str(region).Str(name).Frame();
				s.Write(hello, 0, hello.Length);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Photon: cannot connect: " + (e is AggregateException ? e.InnerException.Message : e.Message));
			try { c.Close(); } catch (Exception) { }
			incoming.Enqueue(new Incoming { gen = g, kind = ConnectFailed });
			return;
		}
		try
		{
			byte[] head = new byte[4];
			while (true)
			{
				ReadFully(s, head);
				int n = BitConverter.ToInt32(head, 0);
				if (n <= 0 || n > 64 << 20) throw new InvalidDataException("bad frame length " + n);
				byte[] data = new byte[n];
				ReadFully(s, data);
				incoming.Enqueue(new Incoming { gen = g, kind = Message, data = data, at = Now });
			}
		}
		catch (Exception)
		{
			incoming.Enqueue(new Incoming { gen = g, kind = ConnectionLost });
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
}
