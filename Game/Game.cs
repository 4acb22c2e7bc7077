using UnityEngine;
using System.Collections;

/// <summary>
/// The game's central script: the project's rules (levels, XP, motor bucks, upgrades) as data,
/// and, on a level's Game object, the race: its player and track, the modes from the countdown
/// to the finish, laps, messages, and the arena's teams and rounds.
/// </summary>
public class Game : MonoBehaviour
{
	// ---- the project ----
	public static string title = "MotorArena";
	public static string gameVersion = "1.0";
	public static int netVersion = 1;
	public static string[] levelNames = { "Speedway", "Arena", "ComingSoon" };
	public static int numAvailableMaps = 2;
	/// <summary>Shown XP is the stored XP times this.</summary>
	public static float xpCoef = 1f;
	public static string login = string.Empty;
	public static int curRank = 0;
	public static int curPlayerLevel = 0;

	// ---- levels: the total XP at which each level starts ----
	public static int[] levelXP = { 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600, 4500, 5500, 6600, 7800, 9100, 10500, 12000 };

	// ---- garage: cars are numbered from 1 as in Car's carTypeNum list ----
	public static int chosenCarNum = 1;
	public static bool curChoiceLocked = false;
	public static int totalUpgrades = 7;
	public static int kSpeed = 0;
	public static int kGunDamage = 1;
	public static int kGunRecharge = 2;
	public static int kShield = 3;
	public static int kShieldRecharge = 4;
	public static int kTurbo = 5;
	public static int kTurboRecharge = 6;
	public static int bucksPerLevel = 20;
	public static int maxUpgradeLevelPerStat = 6;
	/// <summary>The price of going up from each stat level.</summary>
	public static int[] upgradeCosts = { 20, 40, 70, 110, 160, 220, 290 };
	/// <summary>The stat levels each car starts with, stats 1 to totalUpgrades, for cars 1 to 6.</summary>
	public static int[][] baseCarUpgrades = {
		new int[] { 2, 1, 1, 2, 1, 1, 1 },
		new int[] { 3, 1, 1, 1, 1, 2, 1 },
		new int[] { 1, 2, 1, 3, 2, 1, 1 },
		new int[] { 2, 1, 2, 1, 1, 2, 2 },
		new int[] { 3, 2, 1, 0, 1, 1, 2 },
		new int[] { 2, 2, 2, 2, 1, 1, 1 }
	};

	// ---- races and the arena ----
	public static Paths paths = null;
	public static string multiplayerMode = string.Empty;
	public static string arenaMode = "ctf";
	public static bool dbNetOff = false;
	public static int maxDistToTrack = 100;
	public static float playerOptimizeDist = 500;
	public static int speedometerVers = 1;
	public static int rankCount = 0;
	public static int totalRacers = 1;
	public static float flagWinBonusCoef = 100;
	public static int xpEarnedForKillingFlagHolder = 50;
	public static float countdownSeconds = 3;
	public static float roundSeconds = 300;
	public static float roundOverSeconds = 5;

	[HideInInspector]
	public Car player = null;
	[HideInInspector]
	public string mode = "init";
	[HideInInspector]
	public bool paused = false;
	public bool isPlayLevel = true;
	[HideInInspector]
	public int cframe = 0;
	[HideInInspector]
	public double startTime = 0;
	[HideInInspector]
	public double elapsedTime = 0;
	public int totalLaps = 3;
	[HideInInspector]
	public int curLap = 1;
	public float respawnDelay = 3;
	public int unlockLevel = 1;
	public string groundType = "street";
	public GameObject water;
	[HideInInspector]
	public CarCam cam = null;
	public bool dbFinish = false;
	[HideInInspector]
	public string lastInformMsg = string.Empty;
	[HideInInspector]
	public int teamBlueKills = 0;
	[HideInInspector]
	public int teamRedKills = 0;
	[HideInInspector]
	public int teamBlueFlags = 0;
	[HideInInspector]
	public int teamRedFlags = 0;
	[HideInInspector]
	public string winningTeam = string.Empty;
	[HideInInspector]
	public int countdownNum = 0;

	public static int calcLevel(int xp)
	{
		int level = 0;
		while(level + 1 < levelXP.Length && xp >= levelXP[level + 1]) level++;
		return level;
	}

	/// <summary>The total XP at which the next level starts (the last level's start past the table).</summary>
	public static int calcXPNeededForNextLevel(int xp)
	{
		return levelXP[Mathf.Min(calcLevel(xp) + 1, levelXP.Length - 1)];
	}

	public static int getBaseCarUpgrade(int car, int stat)
	{
		return baseCarUpgrades[car - 1][stat - 1];
	}

	public static int costForUpgrade(int level)
	{
		return upgradeCosts[Mathf.Clamp(level, 0, upgradeCosts.Length - 1)];
	}

	/// <summary>The level's camera and track, found before any script's Start needs them.</summary>
	void Awake()
	{
		cam = (CarCam)FindObjectOfType(typeof(CarCam));
		paths = (Paths)FindObjectOfType(typeof(Paths));
	}

	IEnumerator Start()
	{
		if(!isPlayLevel)
		{
			player = findPlayer();
			yield break;
		}
		rankCount = 0;
		// In multiplayer the player's car arrives from the network once the room is joined.
		while(player == null)
		{
			player = findPlayer();
			if(player == null) yield return null;
		}
		if(string.IsNullOrEmpty(multiplayerMode))
		{
			int id = 0;
			foreach(Car c in FindObjectsOfType(typeof(Car)))
				if(c != player) c.setID(++id);
		}
		StartCoroutine(setMode("countdown"));
	}

	private Car findPlayer()
	{
		foreach(Car c in FindObjectsOfType(typeof(Car)))
			if(c.isPlayer) return c;
		return null;
	}

	private double now()
	{
		return string.IsNullOrEmpty(multiplayerMode) ? Time.time : PhotonNetwork.time;
	}

	void Update()
	{
		cframe++;
		if(mode == "race" || mode == "battle") elapsedTime = now() - startTime;
		if(mode == "battle" && elapsedTime > roundSeconds) StartCoroutine(setMode("roundOver"));
	}

	public IEnumerator setMode(string newMode)
	{
		mode = newMode;
		sendToPlayer("updateMode", newMode);
		switch(newMode)
		{
		case "countdown":
			if(multiplayerMode == "arena" && PhotonNetwork.isMasterClient) sendToPlayer("resetBattle", null);
			for(countdownNum = (int)countdownSeconds; countdownNum > 0; countdownNum--)
			{
				inform(countdownNum.ToString(), 1);
				yield return new WaitForSeconds(1);
			}
			inform("GO!", 1);
			if(PhotonNetwork.isMasterClient && !string.IsNullOrEmpty(multiplayerMode))
			{
				sendToPlayer("resetClock", null);
				if(multiplayerMode == "arena") sendToPlayer("resetBattleStats", null);
				sendToPlayer("startRace", null);
			}
			else StartRace();
			break;
		case "finish":
			player.startFreezeMode();
			inform("FINISHED!  " + elapsedTime.ToString("0.00") + "s", 5);
			if(multiplayerMode == "race") sendToPlayer("rankWon", null);
			break;
		case "flagCaptured":
		case "roundOver":
			sendToPlayer("addMyHonorPoints", null);
			yield return new WaitForSeconds(roundOverSeconds);
			if(PhotonNetwork.isMasterClient) sendToPlayer("nextRound", null);
			break;
		}
	}

	private void sendToPlayer(string message, object value)
	{
		if(player != null && player.GetComponent("NetCar") != null) player.SendMessage(message, value);
	}

	/// <summary>Starts the race clock: the race, or in the arena the battle.</summary>
	public void StartRace()
	{
		startTime = now();
		elapsedTime = 0;
		mode = multiplayerMode == "arena" ? "battle" : "race";
		sendToPlayer("updateMode", mode);
	}

	public void setLap(int lap)
	{
		curLap = lap;
		if(lap <= totalLaps) inform("LAP " + lap + "/" + totalLaps, 2);
	}

	public void inform(string msg)
	{
		inform(msg, 2);
	}

	public void inform(string msg, float seconds)
	{
		StartCoroutine(inform(msg, seconds, Color.white));
	}

	public IEnumerator inform(string msg, float seconds, Color color)
	{
		lastInformMsg = msg;
		yield return new WaitForSeconds(seconds);
		if(lastInformMsg == msg) lastInformMsg = string.Empty;
	}

	public Car getCarNamed(string nameID)
	{
		foreach(Car c in FindObjectsOfType(typeof(Car)))
			if(c.nameID == nameID) return c;
		return null;
	}

	public Car getTeamFlagger(string team)
	{
		foreach(Car c in FindObjectsOfType(typeof(Car)))
			if(c.teamName == team && c.flagAttached != null) return c;
		return null;
	}

	public void updateTeamStats()
	{
		sendToPlayer("updateTeamStats", null);
	}

	public void flagCaptured()
	{
		StartCoroutine(setMode("flagCaptured"));
	}

	/// <summary>Clears the teams' kills and flags before a battle.</summary>
	public void resetBattle()
	{
		teamBlueKills = 0;
		teamRedKills = 0;
		teamBlueFlags = 0;
		teamRedFlags = 0;
		foreach(Car c in FindObjectsOfType(typeof(Car))) c.killsWon = 0;
	}

	/// <summary>A new round: flags home, the player back at its team's start, and the countdown.</summary>
	public void resetRound()
	{
		winningTeam = string.Empty;
		foreach(Flag f in FindObjectsOfType(typeof(Flag))) f.returnHome();
		foreach(Car c in FindObjectsOfType(typeof(Car))) c.flagAttached = null;
		if(player != null)
		{
			player.revive();
			player.flagsWon = 0;
			player.xpEarned = 0;
			player.addedMyHonorPoints = false;
			player.initPos();
		}
		StartCoroutine(setMode("countdown"));
	}

	void OnGUI()
	{
		if(!isPlayLevel) return;
		if(lastInformMsg != string.Empty) GUI.Label(new Rect(Screen.width / 2 - 150, 100, 300, 40), lastInformMsg);
		if(player == null) return;
		if(multiplayerMode != "arena") GUI.Label(new Rect(20, 20, 200, 20), "LAP " + Mathf.Min(curLap, totalLaps) + "/" + totalLaps);
		GUI.Label(new Rect(20, 40, 200, 20), "TIME " + elapsedTime.ToString("0.00"));
		GUI.Label(new Rect(20, 60, 200, 20), "HEALTH " + Mathf.CeilToInt(player.health));
		if(multiplayerMode == "arena")
			GUI.Label(new Rect(20, 80, 300, 20), "RED " + teamRedFlags + " flags " + teamRedKills + " kills   BLUE " + teamBlueFlags + " flags " + teamBlueKills + " kills");
	}
}
