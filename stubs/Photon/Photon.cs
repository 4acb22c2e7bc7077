// Stand-in for the networking library (PhotonNetwork and its types): a plain in-process stand-in
// of the game's server. Connecting joins a lobby whose rooms, other than those this client makes,
// come from lobby.json beside this file. In a room, RPCs run on this client for All (and for
// MasterClient where it is the master); Others reach no other client here and are only recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient }

public class PhotonPlayer
{
	public int ID;
	public string name = "";
	public Hashtable customProperties = new Hashtable();
	public PhotonPlayer(int id, string name) { ID = id; this.name = name; }
	public void SetCustomProperties(Hashtable props) { foreach (DictionaryEntry e in new Hashtable(props)) customProperties[e.Key] = e.Value; }
	public override string ToString() { return name; }
}

public class RoomInfo
{
	public string name;
	public int maxPlayers = 10;
	public Hashtable customProperties = new Hashtable();
	public List<PhotonPlayer> players = new List<PhotonPlayer>();
	public int playerCount { get { return players.Count; } }
}

public class Room : RoomInfo
{
	public PhotonPlayer master;
	public void SetCustomProperties(Hashtable props) { foreach (DictionaryEntry e in new Hashtable(props)) customProperties[e.Key] = e.Value; }
}

public struct PhotonMessageInfo
{
	public PhotonPlayer sender;
	public PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

public class PhotonStream
{
	readonly List<object> data = new List<object>();
	int read;
	public bool isWriting;
	public PhotonStream(bool write) { isWriting = write; }
	public void SendNext(object value) { data.Add(value); }
	public object ReceiveNext() { return data[read++]; }
	/// <summary>The same data, to be read back.</summary>
	public PhotonStream Reader() { PhotonStream s = new PhotonStream(false); s.data.AddRange(data); return s; }
}

public class PhotonView : MonoBehaviour
{
	public int viewID;
	public PhotonPlayer owner;
	public bool isMine;
	/// <summary>What the view sent at the last network tick.</summary>
	public PhotonStream lastSent;

	public void RPC(string method, PhotonTargets target, params object[] args)
	{
		PhotonNetwork.sentRPCs.Add(new KeyValuePair<string, PhotonTargets>(method, target));
		if (target == PhotonTargets.All || (target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient))
			Deliver(method, PhotonNetwork.player, args);
	}

	/// <summary>Runs the named [RPC] method of this view's scripts, as a message from the sender.</summary>
	public void Deliver(string method, PhotonPlayer sender, params object[] args)
	{
		foreach (MonoBehaviour s in gameObject.components.OfType<MonoBehaviour>().ToList())
			foreach (MethodInfo m in Engine.Methods(s.GetType(), method))
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] call = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)
					? args.Concat(new object[] { new PhotonMessageInfo(sender) }).ToArray() : args;
				if (ps.Length == call.Length) { m.Invoke(s, call); return; }
			}
	}

	/// <summary>Hands a stream of state to this view's scripts to read.</summary>
	public void Receive(PhotonStream stream)
	{
		Deliver("OnPhotonSerializeView", owner, stream.isWriting ? stream.Reader() : stream);
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public static class PhotonNetwork
{
	/// <summary>The lobby's rooms and players online, read at each connection.</summary>
	public static string lobbyFile = Path.Combine(AppContext.BaseDirectory, "lobby.json");
	public static float connectDelay = 0.5f;
	public static int ticksPerSecond = 10;
	public static PhotonPlayer player = new PhotonPlayer(1, "");
	public static Room room;
	public static List<RoomInfo> rooms = new List<RoomInfo>();
	public static List<KeyValuePair<string, PhotonTargets>> sentRPCs = new List<KeyValuePair<string, PhotonTargets>>();
	static float connectedAt = -1;
	static int nextViewID = 1;
	static readonly List<PhotonPlayer> arriving = new List<PhotonPlayer>();

	public static void ConnectUsingSettings(string gameVersion)
	{
		connectedAt = Time.time + connectDelay;
		rooms = ReadLobby();
		Engine.afterUpdate -= Tick;
		Engine.afterUpdate += Tick;
	}
	public static bool connected { get { return connectedAt >= 0 && Time.time + 1e-4f >= connectedAt; } }
	public static void Disconnect() { connectedAt = -1; room = null; }
	public static string playerName { get { return player.name; } set { player.name = value; } }
	public static RoomInfo[] GetRoomList() { return connected ? rooms.ToArray() : new RoomInfo[0]; }
	public static int countOfRooms { get { return connected ? rooms.Count : 0; } }
	public static int countOfPlayers { get { return connected ? rooms.Sum(r => r.playerCount) + (room == null ? 1 : 0) : 0; } }
	public static bool isMasterClient { get { return room != null && room.master == player; } }
	/// <summary>Seconds since the connection.</summary>
	public static double time { get { return connected ? Math.Round(Time.time - connectedAt, 3) : 0; } }
	public static PhotonPlayer[] playerList { get { return room != null ? room.players.ToArray() : new[] { player }; } }

	public static void CreateRoom(string roomName, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties)
	{
		room = new Room { name = roomName, maxPlayers = maxPlayers, master = player, customProperties = customRoomProperties };
		room.players.Add(player);
		rooms.Add(room);
	}

	/// <summary>
	/// Joins a lobby room; the other players' cars already in it arrive as remote views at the next
	/// network tick, from the prefab each one lists ("car" unless given).
	/// </summary>
	public static bool JoinRoom(string roomName)
	{
		RoomInfo info = rooms.FirstOrDefault(r => r.name == roomName);
		if (info == null || info.playerCount >= info.maxPlayers) return false;
		List<PhotonPlayer> others = info.players.ToList();
		room = new Room { name = info.name, maxPlayers = info.maxPlayers, customProperties = info.customProperties, master = others.FirstOrDefault() ?? player };
		room.players.AddRange(others);
		room.players.Add(player);
		rooms[rooms.IndexOf(info)] = room;
		arriving.AddRange(others);
		return true;
	}

	public static void LeaveRoom()
	{
		if (room == null) return;
		room.players.Remove(player);
		if (room.playerCount == 0) rooms.Remove(room);
		room = null;
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
	{
		return Spawn(prefabName, player, position, rotation);
	}

	static GameObject Spawn(string prefabName, PhotonPlayer owner, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = (GameObject)Resources.Load(prefabName);
		GameObject copy = (GameObject)Engine.Clone(prefab, position, rotation, o =>
		{
			PhotonView view = o.GetComponent<PhotonView>();
			view.owner = owner;
			view.isMine = owner == player;
			view.viewID = owner.ID * 1000 + nextViewID++;
		});
		copy.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(owner));
		return copy;
	}

	/// <summary>Each network tick the owned views write their state into a stream.</summary>
	static void Tick()
	{
		foreach (PhotonPlayer p in arriving.ToArray())
			if (room != null && room.players.Contains(p)) Spawn((p.customProperties["prefab"] as string) ?? "car", p, Vector3.zero, Quaternion.identity);
		arriving.Clear();
		if (room == null || Time.frameCount % Math.Max(1, (int)Math.Round(1 / Time.deltaTime / ticksPerSecond)) != 0) return;
		foreach (PhotonView v in UnityEngine.Object.FindObjectsOfType(typeof(PhotonView)))
			if (v.isMine)
			{
				PhotonStream s = new PhotonStream(true);
				v.Deliver("OnPhotonSerializeView", player, s);
				v.lastSent = s;
			}
	}

	static List<RoomInfo> ReadLobby()
	{
		List<RoomInfo> list = new List<RoomInfo>();
		if (!File.Exists(lobbyFile)) return list;
		int id = 2;
		foreach (JsonElement r in JsonDocument.Parse(File.ReadAllText(lobbyFile)).RootElement.GetProperty("rooms").EnumerateArray())
		{
			RoomInfo info = new RoomInfo { name = r.GetProperty("name").GetString(), maxPlayers = r.GetProperty("maxPlayers").GetInt32(), customProperties = Props(r) };
			foreach (JsonElement p in r.GetProperty("players").EnumerateArray())
				info.players.Add(new PhotonPlayer(id++, p.GetProperty("name").GetString()) { customProperties = Props(p) });
			list.Add(info);
		}
		return list;
	}
	static Hashtable Props(JsonElement e)
	{
		Hashtable h = new Hashtable();
		JsonElement props;
		if (e.TryGetProperty("customProperties", out props))
			foreach (JsonProperty p in props.EnumerateObject())
				h[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString();
		return h;
	}
}
