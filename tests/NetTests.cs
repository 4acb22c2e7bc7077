using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class NetTests
{
	/// <summary>
	/// Reuses the RaceTests lookup of the scene's Game, which Room treats as null until a level has
	/// loaded.
	/// </summary>
	static Game G { get { return RaceTests.G; } }
	static Car Me { get { return G.player; } }
	/// <summary>
	/// First throws when no car has that nickname, so a test naming a remote car fails here if the
	/// room lacks it.
	/// </summary>
	static Car Named(string nickname) { return Object.FindObjectsOfType(typeof(Car)).Cast<Car>().First(c => c.nickname == nickname); }
	static PhotonView View(Car car) { return car.GetComponent<PhotonView>(); }
	/// <summary>
	/// True when an RPC of that name was sent to that target group; it does not count how many
	/// times.
	/// </summary>
	static bool Sent(string rpc, PhotonTargets to) { return PhotonNetwork.sentRPCs.Contains(new KeyValuePair<string, PhotonTargets>(rpc, to)); }

	/// <summary>A level in multiplayer: the lobby's room joined (or a new one hosted), through the countdown.</summary>
	static Play Room(string level, string mode, string room, bool host = false)
	{
		Play play = new Play();
		MainMenu.pIsHost = host;
		MainMenu.pRoomName = room;
		Scenes.Start(level, mode);
		// Waits up to 600 frames, because the countdown must finish before the mode becomes race
		// or battle.
		play.Until(() => G != null && (G.mode == "race" || G.mode == "battle"), 600);
		return play;
	}

	[Fact]
	public void NetworkedCarsSendAndFollowTheirState()
	{
		Play play = LobbyTests.Lobby();
		// The upgrade key and XP are set before joining, so they are in place when the garage and
		// the race read them.
		PlayerPrefs.SetInt(".1.1", 2);
		phpLogin.honorPoints = 600;
		play.Type("Nickname:", "Ty");
		play.Click("JOIN");
		play.Until(() => Application.loadedLevelName == "Garage");
		Scenes.Start(Scenes.Race, "race");
		play.Until(() => G.player != null);
		// One more frame lets the player's car finish its setup before its view, tag and stats are
		// checked.
		play.Frames(1);
		Assert.True(View(Me).isMine && Me.isPlayer && Me.tag == "Player");
		// A car's nameID is its view ID as text; the RPCs below address cars by it.
		Assert.Equal("" + View(Me).viewID, Me.nameID);
		Assert.Equal("Ty", Me.nickname);
		Assert.Equal(1, Me.pCurPathNum);
		Assert.Equal(134, Me.topSpeed);
		Car rex = Named("Rex");
		Assert.True(!View(rex).isMine && rex.isNetEnemy && rex.tag == "enemy");
		Assert.Equal(3, rex.curLevel);
		Assert.Equal(0.93f, rex.armorCoef, 3);

		play.Until(() => G.mode == "race", 600);
		play.Frames(10);
		// Reads back the last state the view serialised; its first value is the position, which
		// must match the car within one unit.
		PhotonStream sent = View(Me).lastSent.Reader();
		Assert.True(Vector3.Distance(Me.tf.position, (Vector3)sent.ReceiveNext()) < 1);

		// A written stream in the seven-value order cars serialise: position, rotation, a vector,
		// two floats, another vector and a flag; the second float is read back as steer.
		PhotonStream state = new PhotonStream(true);
		foreach (object o in new object[] { new Vector3(30, 0, 5), Quaternion.identity, Vector3.zero, 0f, 0.5f, Vector3.zero, true }) state.SendNext(o);
		View(rex).Receive(state);
		// Sixty frames give the remote car time to reach the received position.
		play.Frames(60);
		Assert.True(Vector3.Distance(rex.tf.position, new Vector3(30, 0, 5)) < 1);
		Assert.Equal(0.5f, rex.steer);
		// The nametag joins nickname and level, here Rex at level 3.
		Assert.Equal("Rex - 3", rex.tf.Find("Nametag").GetComponent<TextMesh>().text);

		// Mia's car, a clone of the same prefab, stands in the finish box: the player's lap still counts.
		RaceTests.DriveTo(play, Me, 1, Scenes.TrackPoints);
		Assert.Equal(2, Me.pCurLap);
	}

	[Fact]
	public void RanksGoInFinishingOrderAndXPIsSaved()
	{
		Play.Account("racer", "wheels1", 100);
		Play play = Room(Scenes.Race, "race", "Sunday Cup");
		phpLogin.formLogin = "racer";
		phpLogin.isGuest = false;
		phpLogin.honorPoints = 100;
		// The local player is made master of the room before any car reports its finish.
		PhotonNetwork.room.master = PhotonNetwork.player;
		Car rex = Named("Rex"), mia = Named("Mia");
		// Rex reports 20.0 and ranks first; Mia reports 19.5 yet ranks second, because ranks
		// follow arrival order, and her time is raised to 20.1, just past Rex's.
		View(rex).Deliver("RPCrankWon", View(rex).owner, rex.nameID, 20.0);
		Assert.Equal(1, rex.rankWon);
		Assert.Equal("Rex finished 1st place!", G.lastInformMsg);
		View(mia).Deliver("RPCrankWon", View(mia).owner, mia.nameID, 19.5);
		Assert.Equal(2, mia.rankWon);
		Assert.Equal(20.1, mia.rankWonElapsedTime, 5);

		// This car finishes third and its time follows the same rule, 20.1 raised to 20.2.
		Me.finishLine();
		play.Frames(1);
		Assert.Equal(3, Me.rankWon);
		Assert.Equal(20.2, Me.rankWonElapsedTime, 5);
		Assert.Equal(3, Game.totalRacers);
		// Third of three racers lifts 100 XP to 150; the saved score reaches the leaderboard
		// later, so it is polled.
		Assert.Equal(150, phpLogin.honorPoints);
		Assert.Equal("3", PhotonNetwork.player.customProperties["rankWon"]);
		play.Until(() => Play.server.Answer("getLeaders.php", new Dictionary<string, string>()).Contains("racer,150"));
	}

	[Fact]
	public void FlagsAreGrabbedCapturedAndCounted()
	{
		// Hosting this room puts the player on red, so blue's flag is the one to take.
		Play play = Room(Scenes.Arena, "arena", "Flag Test", true);
		Assert.Equal("red", Me.teamName);
		Flag blue = Play.Find<Flag>("flag-blue");
		Me.tf.position = blue.transform.position;
		play.Frames(2);
		Assert.True(Sent("RPCflagGrab", PhotonTargets.Others));
		Assert.Equal(Me.nameID, PhotonNetwork.room.customProperties["flagOwner_blue"]);
		Vector3 redBase = GameObject.Find("BaseTeam-red").transform.position;
		// A spot 5 units from the red base centre still counts as inside it.
		Me.tf.position = redBase + new Vector3(-4, 0, -3);
		play.Frames(2);
		Assert.Equal(1, G.teamRedFlags);
		Assert.Equal(1, PhotonNetwork.room.customProperties["redFlags"]);
		Assert.Equal("", PhotonNetwork.room.customProperties["flagOwner_blue"]);
		Assert.Equal("red", G.winningTeam);
		// The capture earns 200 XP, counts one red flag locally and in the room, and clears blue's
		// flag owner.
		Assert.Equal(200, Me.xpEarned);
		// The car rolls onto the captured flag in its base: the next round still starts with no flag held.
		Me.tf.position = redBase;
		play.Frames(2);
		play.Until(() => G.mode == "countdown", 600);
		// The captured flag leaves its base again once the next round's countdown begins.
		Assert.False(blue.attachedToBase);
		play.Until(() => G.mode == "battle", 600);
		play.Frames(30);
		Assert.Null(Me.flagAttached);
		Me.tf.position = blue.transform.position;
		play.Frames(2);
		Assert.Equal(blue, Me.flagAttached);
		Me.tf.position = redBase;
		play.Frames(2);
		Assert.Equal(1, G.teamRedFlags);
		// flagWon sent to the car ends the match: the level goes back to Splash and the room is
		// left.
		Me.SendMessage("flagWon");
		play.Frames(2);
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.Null(PhotonNetwork.room);

		// A second room, not hosted, where the remote car Zed grabs and captures red's flag
		// through delivered RPCs; the capture raises blue's count.
		play = Room(Scenes.Arena, "arena", "Flag Fight");
		Car zed = Named("Zed");
		View(zed).Deliver("RPCflagGrab", View(zed).owner, zed.nameID, "Zed grabbed red flag!");
		Flag red = Play.Find<Flag>("flag-red");
		Assert.Equal(red, zed.flagAttached);
		Assert.Equal("Zed grabbed red flag!", G.lastInformMsg);
		View(zed).Deliver("RPCflagWon", View(zed).owner, zed.nameID, "Zed captured the flag!");
		Assert.True(red.attachedToBase);
		Assert.Equal(1, G.teamBlueFlags);
	}

	[Fact]
	public void CombatDamagesKillsAndSelfDestructs()
	{
		Play play = Room(Scenes.Arena, "arena", "Flag Fight");
		Car zed = Named("Zed");
		// Zed is put 20 units ahead and its state delivered, so the remote position matches before
		// the player fires.
		zed.tf.position = Me.tf.position + Me.tf.forward * 20;
		View(zed).Receive(State(zed.tf.position));
		// Holding f for two frames fires; damage and the firing effect are sent to all players,
		// this one included.
		Input.Hold("f", 2);
		play.Frames(2);
		Assert.True(Sent("RPCdoDamage", PhotonTargets.All) && Sent("RPCshowFire", PhotonTargets.All));
		Assert.True(Me.gun.cShowFire > 0);

		View(zed).Deliver("RPCshowFire", View(zed).owner, zed.nameID);
		Assert.True(zed.gun.cShowFire > 0);
		// Each delivered hit carries -60, so health goes from 100 to 40, and the second hit takes
		// the car out, giving Zed a kill and blue a team kill.
		View(zed).Deliver("RPCdoDamage", View(zed).owner, zed.nameID, Me.nameID, -60f, 100f);
		Assert.Equal(40, Me.health, 0);
		View(zed).Deliver("RPCdoDamage", View(zed).owner, zed.nameID, Me.nameID, -60f, 100f);
		Assert.False(Me.isActive);
		Assert.Equal(1, zed.killsWon);
		Assert.Equal(1, G.teamBlueKills);
		// A remote car reporting zero health is counted dead on this side too, scoring a kill for
		// red.
		View(zed).Deliver("RPCnewHealth", View(zed).owner, zed.nameID, 0f);
		Assert.False(zed.isActive);
		Assert.Equal(1, G.teamRedKills);

		play = Room(Scenes.Arena, "arena", "Flag Fight");
		zed = Named("Zed");
		View(zed).Deliver("RPCselfDestruct", View(zed).owner, zed.nameID, "Commited Suicide!");
		Assert.False(zed.isActive);
		Assert.Equal("Zed Commited Suicide!", G.lastInformMsg);
		// Pressing r starts a reset: 185 frames later the car destroys itself and tells the
		// others, and a second r after 182 more frames is refused with a wait message.
		Input.Press("r");
		play.Frames(1);
		Assert.Equal("..RESETING..", G.lastInformMsg);
		play.Frames(185);
		Assert.False(Me.isActive);
		Assert.True(Sent("RPCselfDestruct", PhotonTargets.Others));
		play.Frames(182);
		Input.Press("r");
		play.Frames(1);
		Assert.StartsWith("[You cannot Reset for ", G.lastInformMsg);
	}

	/// <summary>
	/// A remote state at the given position, in the seven-value order used above, with steer 0 and
	/// the last flag false.
	/// </summary>
	static PhotonStream State(Vector3 position)
	{
		PhotonStream s = new PhotonStream(true);
		foreach (object o in new object[] { position, Quaternion.identity, Vector3.zero, 0f, 0f, Vector3.zero, false }) s.SendNext(o);
		return s;
	}

	[Fact]
	public void KillXPRules()
	{
		Room(Scenes.Arena, "arena", "Flag Fight");
		Car zed = Named("Zed"), mate = Named("Guest 77");
		PhotonView me = View(Me);
		// Delivers a kill of Zed to this car and returns only the XP that kill added.
		int Kill()
		{
			int before = Me.xpEarned;
			me.Deliver("RPCnewKill", PhotonNetwork.player, Me.nameID, zed.nameID);
			return Me.xpEarned - before;
		}
		Assert.Equal(3, zed.curLevel);
		// Against level-3 Zed a first kill pays 50 + 3 × 5 + 3 × 30 = 155.
		Assert.Equal(50 + 3 * 5 + 3 * 30, Kill());
		// Killing Zed again right away pays only 10.
		Assert.Equal(10, Kill());
		zed.secsSinceKilled = 50;
		// At 50 seconds since Zed's last death the award is halved: 155 / 2 = 77 in integer
		// division.
		Assert.Equal((50 + 15 + 90) / 2, Kill());
		zed.secsSinceKilled = 100;
		Me.assignLevel(2100);
		zed.killsWon = 3;
		// At 100 seconds, with this car at the level from 2100 XP and Zed on 3 kills, the expected
		// sum is 50 + 15 − 30 + 300 = 335.
		int kill = 50 + 15 - 10 * 3 + 300;
		Assert.Equal(kill, Kill());
		zed.secsSinceKilled = 100;
		zed.killedHoldingFlag = true;
		Assert.Equal(kill + Game.xpEarnedForKillingFlagHolder, Kill());
		zed.secsSinceKilled = 100;
		// With a teammate carrying blue's flag, the award adds 0.2 XP per unit that Zed is inside
		// 2000 of that teammate, floored, plus the base times 1.5, floored.
		mate.flagAttached = Play.Find<Flag>("flag-blue");
		float dist = Vector3.Distance(zed.tf.position, mate.tf.position);
		Assert.Equal(kill + Mathf.FloorToInt((2000 - dist) * 0.2f) + Mathf.FloorToInt(kill * 1.5f), Kill());
		// The kill count is mirrored into the player's custom properties as text.
		Assert.Equal("" + Me.killsWon, PhotonNetwork.player.customProperties["killsWon"]);
	}

	[Fact]
	public void RoundsResetAndRestart()
	{
		List<string> log = new List<string>();
		// The host publishes the mode and start time in the room and tells the others to start and
		// reset.
		Play play = Room(Scenes.Arena, "arena", "Round Room", true);
		// Debug output is captured from here on so the message RPC at the end can be checked.
		Debug.output = log.Add;
		Assert.Equal("battle", PhotonNetwork.room.customProperties["curMode"]);
		Assert.Equal(G.startTime, PhotonNetwork.room.customProperties["startTime"]);
		Assert.True(Sent("RPCstartRace", PhotonTargets.Others) && Sent("RPCresetBattle", PhotonTargets.Others));
		// The count is set both locally and in the room, and resetBattleStats must zero both.
		G.teamRedKills = 5;
		PhotonNetwork.room.customProperties["redKills"] = 5;
		Me.SendMessage("resetBattleStats");
		Assert.Equal(0, G.teamRedKills);
		Assert.Equal(0, PhotonNetwork.room.customProperties["redKills"]);
		// nextRound is sent to the others, returns to countdown and shows the player list for 10.
		Me.SendMessage("nextRound");
		Assert.True(Sent("RPCnextRound", PhotonTargets.Others));
		Assert.Equal("countdown", G.mode);
		Assert.Equal(10f, Play.Find<GameManager>("Photon").cDisplayPlayers);
		play.Until(() => G.mode == "battle", 400);
		Me.SendMessage("RPCsendDbMsg", "hello");
		Assert.Contains("[" + PhotonNetwork.playerName + "] hello", log);
	}
}
