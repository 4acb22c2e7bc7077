/*
 * Once a networked play level starts, Start waits for the connection, joins or creates the room,
 * writes the player's login, honor points, upgrades and zeroed round results to its properties,
 * picks a team in the arena, and spawns the car that becomes Game.player. After that, the other
 * methods are called as events happen. refreshSortThePlayerList and finish set cDisplayPlayers,
 * and informKillTexture sets cShowKill. Update counts both timers down, and OnGUI shows the list
 * or the kill XP while they are positive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The room's side of a race or arena level, on the "Photon" object: it makes or joins the room
/// the lobby chose, brings in the player's networked car, keeps the room's and the player's custom
/// properties, ranks the players, shows the player list and the kill XP, and saves the XP earned.
/// </summary>
public class GameManager : MonoBehaviour
{
	public string carPrefabName = "car";
	public int maxPlayers = 10;
	/// <summary>Seconds the player list stays on screen.</summary>
	[HideInInspector]
	public float cDisplayPlayers = 0;
	[HideInInspector]
	public PhotonPlayer[] sortedPlayerList = null;
	[HideInInspector]
	public bool finished = false;
	[HideInInspector]
	public bool clockRunning = false;
	[HideInInspector]
	public int killXPShown = 0;
	[HideInInspector]
	public string lastSaveResult = string.Empty;
	private float cShowKill = 0;
	private Game g;

	IEnumerator Start()
	{
		g = (Game)FindObjectOfType(typeof(Game));
		// With no Game, outside a play level, in single player (empty multiplayerMode) or with
		// dbNetOff, no room is touched and no car is spawned here.
		if(g == null || !g.isPlayLevel || string.IsNullOrEmpty(Game.multiplayerMode) || Game.dbNetOff) yield break;
		while(!PhotonNetwork.connected) yield return null;
		if(PhotonNetwork.room == null) joinRoom();
		setMyCustomProp("login", phpLogin.formLogin);
		setMyCustomProp("honorPoints", string.Empty + phpLogin.honorPoints);
		setMyCustomProp("upgrades", phpLogin.getUpgradesTxt());
		resetMyProps();
		string team = string.Empty;
		if(Game.multiplayerMode == "arena")
		{
			team = teamWithFewerPlayers();
			setMyCustomProp("teamName", team);
		}
		// The car is spawned at the origin, and assignTeam or initPos then places it.
		Car car = (Car)PhotonNetwork.Instantiate(carPrefabName, Vector3.zero, Quaternion.identity, 0).GetComponent(typeof(Car));
		g.player = car;
		if(team != string.Empty) car.assignTeam(team);
		else car.initPos();
	}

	private void joinRoom()
	{
		// A host always creates the room, and JoinRoom is not even tried. A guest creates it only
		// when JoinRoom returns false, for example when the room is missing or full.
		if(MainMenu.pIsHost || !PhotonNetwork.JoinRoom(MainMenu.pRoomName))
		{
			Hashtable props = new Hashtable();
			props["levelName"] = Application.loadedLevelName;
			props["levelReq"] = MainMenu.pLevelReq;
			props["netVersion"] = Game.netVersion;
			props["roomNicknames"] = PhotonNetwork.playerName;
			props["roomLogins"] = phpLogin.formLogin;
			PhotonNetwork.CreateRoom(MainMenu.pRoomName, true, true, maxPlayers, props);
		}
		else
		{
			// The names are appended to the room's comma-separated list, so "p1" becomes "p1,p2".
			setMyRoomProp("roomNicknames", PhotonNetwork.room.customProperties["roomNicknames"] + "," + PhotonNetwork.playerName);
			setMyRoomProp("roomLogins", PhotonNetwork.room.customProperties["roomLogins"] + "," + phpLogin.formLogin);
		}
	}

	private string teamWithFewerPlayers()
	{
		int red = 0;
		int blue = 0;
		foreach(PhotonPlayer p in PhotonNetwork.playerList)
		{
			// A player with no teamName yet counts for neither team.
			if(object.Equals(p.customProperties["teamName"], "red")) red++;
			else if(object.Equals(p.customProperties["teamName"], "blue")) blue++;
		}
		// Ties go to red. With red 2 and blue 2 the player joins red, and with red 3 and blue 2
		// the player joins blue.
		return red <= blue ? "red" : "blue";
	}

	public void setMyRoomProp(string key, object value)
	{
		// Only the one key is sent, so the room's other properties keep their values.
		Hashtable props = new Hashtable();
		props[key] = value;
		PhotonNetwork.room.SetCustomProperties(props);
	}

	public void setMyCustomProp(string key, object value)
	{
		Hashtable props = new Hashtable();
		props[key] = value;
		PhotonNetwork.player.SetCustomProperties(props);
	}

	/// <summary>The player's round results back to nothing.</summary>
	public void resetMyProps()
	{
		// The results are stored as strings because propInt reads them with "as string", so a
		// stored int would read back as 0.
		setMyCustomProp("xpEarned", "0");
		setMyCustomProp("flagsWon", "0");
		setMyCustomProp("killsWon", "0");
		setMyCustomProp("rankWon", "0");
		setMyCustomProp("rankWonElapsedTime", "0");
	}

	public void startClock()
	{
		clockRunning = true;
	}

	public void finish()
	{
		finished = true;
		clockRunning = false;
		cDisplayPlayers = 10f;
	}

	/// <summary>The finishing time of the last car ranked so far (0 before any).</summary>
	public double prevRankTime
	{
		get
		{
			double time = 0;
			foreach(Car c in FindObjectsOfType(typeof(Car)))
				if(c.rankWon == Game.rankCount && c.rankWon > 0) time = c.rankWonElapsedTime;
			return time;
		}
	}

	/// <summary>XP for finishing in place rank among Game.totalRacers: 50, and 100 more for each car behind.</summary>
	public int getMyRankPointsEarned(int rank)
	{
		if(rank < 1) return 0;
		// With 4 racers, first place earns 50 + 300 = 350 and fourth place earns 50. A rank past
		// totalRacers still earns 50.
		return 50 + 100 * Mathf.Max(0, Game.totalRacers - rank);
	}

	private static int propInt(PhotonPlayer p, string key)
	{
		int n = 0;
		// A missing key or a value that is not a numeric string reads as 0.
		int.TryParse(p.customProperties[key] as string, out n);
		return n;
	}

	/// <summary>The players sorted by finishing place in a race (the unranked last), else by flags and kills.</summary>
	public IEnumerator refreshSortThePlayerList()
	{
		yield return null;
		if(Game.multiplayerMode == "race")
			sortedPlayerList = PhotonNetwork.playerList.OrderBy(p => propInt(p, "rankWon") > 0 ? propInt(p, "rankWon") : int.MaxValue).ToArray();
		else
			sortedPlayerList = PhotonNetwork.playerList.OrderByDescending(p => propInt(p, "flagsWon") * 10 + propInt(p, "killsWon")).ToArray();
		cDisplayPlayers = 10f;
	}

	public IEnumerator LeaveRoom()
	{
		PhotonNetwork.LeaveRoom();
		yield return null;
		// The room is left one frame before the Splash level loads.
		Application.LoadLevel("Splash");
	}

	public void informKillTexture(int xp)
	{
		killXPShown = xp;
		cShowKill = 3;
	}

	public void startSavePlayerData()
	{
		// Guests' honor points are never saved.
		if(!phpLogin.isGuest) StartCoroutine(savePlayerData());
	}

	private IEnumerator savePlayerData()
	{
		WWWForm form = new WWWForm();
		form.AddField("hash", phpLogin.hash);
		form.AddField("loginName", phpLogin.formLogin);
		form.AddField("honorPoints", string.Empty + phpLogin.honorPoints);
		WWW www = new WWW(phpLogin.URL_playerUpdate, form);
		while(!www.isDone && www.error == null) yield return null;
		lastSaveResult = www.error != null ? www.error : www.text;
		print("savePlayerData: " + lastSaveResult);
		www.Dispose();
	}

	void Update()
	{
		if(cDisplayPlayers > 0) cDisplayPlayers -= Time.deltaTime;
		if(cShowKill > 0) cShowKill -= Time.deltaTime;
	}

	void OnGUI()
	{
		if(cShowKill > 0) GUI.Label(new Rect(Screen.width / 2 - 50, 150, 200, 30), "+" + killXPShown + " XP");
		if(cDisplayPlayers <= 0 || PhotonNetwork.room == null) return;
		// Until a sort has run, the room's own unsorted order is shown.
		PhotonPlayer[] list = sortedPlayerList ?? PhotonNetwork.playerList;
		int i = 0;
		// The ++i numbers rows from 1, and each row sits 20 pixels below the previous one.
		foreach(PhotonPlayer p in list)
			GUI.Label(new Rect(Screen.width / 2 - 150, 200 + 20 * i, 300, 20), (++i) + ". " + p.name + "  XP: " + p.customProperties["xpEarned"]);
	}
}
