/*
 * Drives the lobby reached as a guest: connection status and counts, nickname and level, map
 * choice, room creation and the room list, finding players, leaders, news, logout and the loading
 * screen with a missing level. Rooms and counts come from the lobby file read at connection,
 * unless a test points it at another file.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	/// <summary>The lobby, reached as a guest.</summary>
	public static Play Lobby(string lobbyFile = null)
	{
		Play play = new Play();
		// The lobby file must be set before the game connects, since rooms are read only at
		// connection.
		if (lobbyFile != null) PhotonNetwork.lobbyFile = lobbyFile;
		play.Until(() => play.Shows("Play as Guest"));
		play.Click("Play as Guest");
		play.Until(() => play.Shows("Choose Map:"));
		return play;
	}

	static List<string> RoomRow(Play play, string room)
	{
		// Takes the label quoting the room's name and the next two controls; a room that is not
		// listed gives an empty list.
		return GUI.controls.SkipWhile(c => !c.text.StartsWith("\"" + room)).Take(3).Select(c => c.text).ToList();
	}

	[Fact]
	public void ConnectingShowsUntilConnectedWithCounts()
	{
		Play play = new Play();
		// Marking the login as done lets the splash go straight to connecting.
		phpLogin.logged = true;
		play.Frames(1);
		Assert.True(play.Shows("... Connecting To Network ...") && play.Shows("Connecting to server..."));
		play.Until(() => play.Shows("Choose Map:"));
		// The player count sums the lobby rooms' players and adds this client while it is in no
		// room.
		Assert.True(play.Shows("10 Players\n6 Rooms"));
		Assert.StartsWith("Guest ", PhotonNetwork.playerName);
	}

	[Fact]
	public void NicknameDropsSeparatorsAndIsSaved()
	{
		Play play = Lobby();
		phpLogin.honorPoints = 350;
		phpLogin.updateXPstats();
		// The separators ~ , " and ' are dropped from the nickname.
		play.Type("Nickname:", "Ro~c,k\"y'");
		play.Frames(1);
		Assert.Equal("Rocky", PhotonNetwork.playerName);
		Assert.Equal("Rocky", PlayerPrefs.GetString("nickname"));
		// 350 XP shows as level 2, with 250 given as the need.
		Assert.Contains(GUI.controls, c => c.text.StartsWith("Level: 2   Rank: ") && c.text.EndsWith("\nXP: 350  (need: 250)"));
	}

	[Fact]
	public void ChooseMapPicksAvailableMapsOnly()
	{
		Play play = Lobby();
		Assert.Equal("Speedway", MainMenu.chosenMapName);
		Assert.Contains(GUI.controls, c => c.kind == "label" && c.text == "[ Coming Soon ]");
		play.Click("Arena");
		Assert.Equal("Arena", MainMenu.chosenMapName);
		Game.numAvailableMaps = 1;
		play.Click("Speedway");
		play.Click("Arena");
		Assert.Equal("Speedway", MainMenu.chosenMapName);
		Assert.Contains(GUI.controls, c => c.kind == "label" && c.text == "Arena");
	}

	[Fact]
	public void CreateRoomKeepsValidNameAndLevelAndLoadsGarage()
	{
		// A lobby file that does not exist gives an empty lobby.
		Play play = Lobby("no-lobby.json");
		phpLogin.honorPoints = 700;
		phpLogin.updateXPstats();
		// The # and ! are dropped from the room name, and "007" parses to level 7.
		play.Type("Create Room:", "My #Room!");
		play.Type("Level Req:", "007");
		Assert.Equal("My Room", MainMenu.pRoomName);
		Assert.Equal(7, MainMenu.pLevelReq);
		play.Frames(1);
		Assert.Contains(GUI.controls, c => c.kind == "text" && c.text == "3");
		play.Click("NEW");
		Assert.True(MainMenu.pIsHost);
		play.Until(() => Application.loadedLevelName == "Garage");
	}

	[Fact]
	public void RoomListFollowsTheRules()
	{
		Play play = Lobby();
		Assert.Equal(new[] { "\"Sunday Cup\"  [Speedway] 2/10", "[ Count: 30 ]", "JOIN" }, RoomRow(play, "Sunday Cup"));
		Assert.DoesNotContain("JOIN", RoomRow(play, "Pro Lane"));
		Assert.DoesNotContain("JOIN", RoomRow(play, "Next Version"));
		Assert.Empty(RoomRow(play, "Racing Now"));
		Assert.Equal("[FULL]", RoomRow(play, "Full House")[1]);
		// Flag Fight is listed only once Arena is the chosen map.
		Assert.Empty(RoomRow(play, "Flag Fight"));
		play.Click("Arena");
		Assert.Equal("JOIN", RoomRow(play, "Flag Fight")[1]);
		play.Click("JOIN");
		Assert.False(MainMenu.pIsHost);
		Assert.Equal("Flag Fight", MainMenu.pRoomName);
		Assert.Equal("Arena", MainMenu.chosenMapName);
		play.Until(() => Application.loadedLevelName == "Garage");
	}

	[Fact]
	public void FindMatchesPlayersByPrefix()
	{
		Play play = Lobby();
		play.Click("Find");
		play.Type("Find Player:", "MI");
		play.Frames(1);
		List<string> found = GUI.controls.SkipWhile(c => c.text != "Players:").Skip(1).Take(3).Select(c => c.text).ToList();
		Assert.Equal(new[] { "Mia", "[Speedway]   \"Sunday Cup\"", "JOIN" }, found);
		play.Click("JOIN");
		Assert.Equal("Sunday Cup", MainMenu.pRoomName);
	}

	[Fact]
	public void LeadersListsNamesXPAndLevel()
	{
		Play.Account("leader", "wheels1", 999999);
		Play play = Lobby();
		play.Click("Leaders");
		play.Until(() => play.Shows("1. "));
		// The leader's level is the last index of the XP table, reached by 999999 XP.
		Assert.Equal(new[] { "1. ", "leader", "999999", "" + (Game.levelXP.Length - 1) }, GUI.controls.SkipWhile(c => c.text != "1. ").Take(4).Select(c => c.text));
		play = Lobby();
		// No server is expected at port 1, so the request fails and the apology shows.
		phpLogin.URL_getLeaders = "http://127.0.0.1:1/getLeaders.php";
		play.Click("Leaders");
		play.Until(() => play.Shows("Cannot connect at this time."));
	}

	[Fact]
	public void NewsShowsTheServersTextOrTheApology()
	{
		Play play = Lobby();
		play.Click("News");
		play.Until(() => play.Shows("Welcome to the track!"));
		// The same for news, by moving the PHP base path to that address.
		phpLogin.phpPath = "http://127.0.0.1:1/";
		play.Click("Lobby");
		play.Click("News");
		play.Until(() => play.Shows("Cannot connect at this time."));
	}

	[Fact]
	public void LogoutReturnsToTheLoginScreenDisconnected()
	{
		Play play = Lobby();
		play.Click("LOGOUT");
		play.Frames(1);
		Assert.False(phpLogin.logged);
		Assert.False(PhotonNetwork.connected);
		Assert.True(play.Shows("...Connecting...") && !play.Shows("Choose Map:"));
	}

	[Fact]
	public void LoadingCountsUpAndFallsBackToSplashForAMissingLevel()
	{
		Play play = Lobby();
		play.Click("Garage");
		// The loading image shows while the garage loads.
		Assert.True(GameObject.Find("LoadingImg").renderer.enabled);
		play.Until(() => Application.loadedLevelName == "Garage");
		play = Lobby();
		MainMenu menu = Play.Find<MainMenu>("Menu");
		// Runs the private loadLevel coroutine on a level that does not exist; the progress text
		// turns to Error and the game falls back to the splash scene with the loading image
		// hidden.
		menu.StartCoroutine((IEnumerator)typeof(MainMenu).GetMethod("loadLevel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { "Nowhere" }));
		GUIText progText = Play.Find<GUIText>("progText");
		play.Until(() => progText.text == "Error");
		play.Frames(1);
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.False(GameObject.Find("LoadingImg").renderer.enabled);
	}
}
