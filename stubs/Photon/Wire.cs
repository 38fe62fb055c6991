// Stand-in for the Photon client library's wire layer (what PUN's PhotonPeer does under
// PhotonNetwork): length-prefixed binary messages over TCP to the Photon server stand-in
// (stubs/Servers/PhotonServer.cs), and the encoding of the values PUN can send.
//
// Frame: int32 length (little endian), then the message: one op byte and its fields.
// Fields: int32, double, bool (one byte), string (int32 byte count, -1 = null, then UTF-8),
// value (one tag byte, then its body):
//   0 null, 1 byte, 2 bool, 3 int, 4 long, 5 float, 6 double, 7 string, 8 Vector2, 9 Vector3,
//   10 Quaternion, 11 PhotonPlayer (its actor id), 12 Hashtable (int32 count, then key and value
//   as values), 13 array (element tag, int32 count, then each element as a value; element tag
//   14 = object[]).
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

internal static class Op
{
	// client to server
	public const byte Hello = 1, Ping = 2, CreateRoom = 3, JoinRoom = 4, LeaveRoom = 5, SetRoomProps = 6,
		SetPlayerProps = 7, SetName = 8, Rpc = 9, RemoveRpcs = 10, Serialize = 11;
	// server to client
	public const byte Welcome = 101, Lobby = 102, Pong = 103, Joined = 104, JoinFailed = 105, PlayerJoined = 106,
		PlayerLeft = 107, RoomProps = 108, PlayerProps = 109, PlayerName = 110, RpcCall = 111, SerializeData = 112, Left = 113;
}

internal sealed class WireWriter
{
	readonly MemoryStream ms = new MemoryStream();
	readonly BinaryWriter w;

	public WireWriter(byte op)
	{
		w = new BinaryWriter(ms);
		w.Write(0);
		w.Write(op);
	}

	public WireWriter Int(int v) { w.Write(v); return this; }
	public WireWriter Byte(byte v) { w.Write(v); return this; }
	public WireWriter Bool(bool v) { w.Write(v); return this; }
	public WireWriter Double(double v) { w.Write(v); return this; }
	public WireWriter Str(string s)
	{
		if (s == null) { w.Write(-1); return this; }
		byte[] b = Encoding.UTF8.GetBytes(s);
		w.Write(b.Length);
		w.Write(b);
		return this;
	}

	public WireWriter Value(object v)
	{
		if (v == null) { w.Write((byte)0); return this; }
		if (v is Array)
		{
			Array a = (Array)v;
			if (a.Rank != 1) throw new ArgumentException("PhotonNetwork cannot send a multi-dimensional array");
			w.Write((byte)13);
			Type et = a.GetType().GetElementType();
			w.Write(et == typeof(object) ? (byte)14 : Tag(et));
			w.Write(a.Length);
			foreach (object e in a) Value(e);
			return this;
		}
		byte tag = Tag(v.GetType());
		w.Write(tag);
		switch (tag)
		{
			case 1: w.Write((byte)v); break;
			case 2: w.Write((bool)v); break;
			case 3: w.Write((int)v); break;
			case 4: w.Write((long)v); break;
			case 5: w.Write((float)v); break;
			case 6: w.Write((double)v); break;
			case 7: Str((string)v); break;
			case 8: { Vector2 x = (Vector2)v; w.Write(x.x); w.Write(x.y); break; }
			case 9: { Vector3 x = (Vector3)v; w.Write(x.x); w.Write(x.y); w.Write(x.z); break; }
			case 10: { Quaternion x = (Quaternion)v; w.Write(x.x); w.Write(x.y); w.Write(x.z); w.Write(x.w); break; }
			case 11: w.Write(((PhotonPlayer)v).ID); break;
			case 12:
			{
				IDictionary d = (IDictionary)v;
				w.Write(d.Count);
				foreach (DictionaryEntry e in d) { Value(e.Key); Value(e.Value); }
				break;
			}
		}
		return this;
	}

	static byte Tag(Type t)
	{
		if (t == typeof(byte)) return 1;
		if (t == typeof(bool)) return 2;
		if (t == typeof(int)) return 3;
		if (t == typeof(long)) return 4;
		if (t == typeof(float)) return 5;
		if (t == typeof(double)) return 6;
		if (t == typeof(string)) return 7;
		if (t == typeof(Vector2)) return 8;
		if (t == typeof(Vector3)) return 9;
		if (t == typeof(Quaternion)) return 10;
		if (typeof(PhotonPlayer).IsAssignableFrom(t)) return 11;
		if (typeof(IDictionary).IsAssignableFrom(t)) return 12;
		throw new ArgumentException("PhotonNetwork cannot send a value of type " + t.Name);
	}

	/// <summary>The frame: length prefix filled in.</summary>
	public byte[] Frame()
	{
		w.Flush();
		byte[] b = ms.ToArray();
		BitConverter.TryWriteBytes(new Span<byte>(b, 0, 4), b.Length - 4);
		if (!BitConverter.IsLittleEndian) Array.Reverse(b, 0, 4);
		return b;
	}
}

internal sealed class WireReader
{
	readonly byte[] b;
	readonly BinaryReader r;

	public WireReader(byte[] message)
	{
		b = message;
		r = new BinaryReader(new MemoryStream(message));
	}

	public int Position { get { return (int)r.BaseStream.Position; } }
	public byte[] Data { get { return b; } }
	public byte Byte() { return r.ReadByte(); }
	public int Int() { return r.ReadInt32(); }
	public bool Bool() { return r.ReadBoolean(); }
	public double Double() { return r.ReadDouble(); }
	public string Str()
	{
		int n = r.ReadInt32();
		return n < 0 ? null : Encoding.UTF8.GetString(r.ReadBytes(n));
	}

	public object Value()
	{
		byte tag = r.ReadByte();
		switch (tag)
		{
			case 0: return null;
			case 1: return r.ReadByte();
			case 2: return r.ReadBoolean();
			case 3: return r.ReadInt32();
			case 4: return r.ReadInt64();
			case 5: return r.ReadSingle();
			case 6: return r.ReadDouble();
			case 7: return Str();
			case 8: return new Vector2(r.ReadSingle(), r.ReadSingle());
			case 9: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 10: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
			case 11: return PhotonNetwork.PlayerFor(r.ReadInt32());
			case 12:
			{
				ExitGames.Client.Photon.Hashtable h = new ExitGames.Client.Photon.Hashtable();
				int n = r.ReadInt32();
				for (int i = 0; i < n; i++) { object k = Value(); h[k] = Value(); }
				return h;
			}
			case 13:
			{
				Type et = ElementType(r.ReadByte());
				Array a = Array.CreateInstance(et, r.ReadInt32());
				for (int i = 0; i < a.Length; i++) a.SetValue(Value(), i);
				return a;
			}
		}
		throw new InvalidDataException("unknown value tag " + tag);
	}

	static Type ElementType(byte tag)
	{
		switch (tag)
		{
			case 1: return typeof(byte);
			case 2: return typeof(bool);
			case 3: return typeof(int);
			case 4: return typeof(long);
			case 5: return typeof(float);
			case 6: return typeof(double);
			case 7: return typeof(string);
			case 8: return typeof(Vector2);
			case 9: return typeof(Vector3);
			case 10: return typeof(Quaternion);
			case 11: return typeof(PhotonPlayer);
			case 12: return typeof(ExitGames.Client.Photon.Hashtable);
			case 14: return typeof(object);
		}
		throw new InvalidDataException("unknown array element tag " + tag);
	}
}
