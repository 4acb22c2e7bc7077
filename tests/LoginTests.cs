using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LoginTests
{
	/// <summary>
	/// Starts a fresh run on the default Splash level and steps frames until the sign-in screen
	/// appears, so every test begins from that screen.
	/// </summary>
	static Play LoginScreen()
	{
		Play play = new Play();
		play.Until(() => play.Shows("Sign In"));
		return play;
	}

	/// <summary>
	/// Only fills in the fields and clicks; the caller decides how to wait for the answer.
	/// </summary>
	static void SignIn(Play play, string login, string password)
	{
		play.Type("Login ID:", login);
		play.Type("Password:", password);
		play.Click("Sign In");
	}

	[Fact]
	public void SignInReadsNicknameAndXPAndShowsTheLobby()
	{
		Play.Account("walt", "wheels1", 650);
		Play play = LoginScreen();
		play.Type("Login ID:", "walt");
		play.Type("Password:", "wheels1");
		// Pressing return instead of clicking checks that the keyboard also submits the same
		// sign-in.
		Input.Press("return");
		play.Until(() => play.Shows("LOGOUT"));
		Assert.Equal("walt", PlayerPrefs.GetString("savedLogin"));
		Assert.Equal("walt", Game.login);
		Assert.Equal(650, phpLogin.honorPoints);
		Assert.False(phpLogin.isGuest);
	}

	[Fact]
	public void NewAccountLogsInWithZeroXPAndCancelReturns()
	{
		Play play = LoginScreen();
		play.Click("New Account");
		play.Click("Cancel");
		Assert.True(play.Shows("Sign In"));
		play.Click("New Account");
		play.Type("Login ID:", "newbie");
		play.Type("Password:", "abc");
		play.Click("Create Account");
		// A three-letter password is refused within the click's two frames, so no wait is needed
		// before reading the screen.
		Assert.Contains("at least 5 characters", play.Screen());
		play.Type("Password:", "abcdef");
		play.Click("Create Account");
		play.Until(() => phpLogin.logged);
		Assert.Equal("newbie", PlayerPrefs.GetString("nickname"));
		Assert.Equal("newbie", PhotonNetwork.playerName);
		Assert.Equal("newbie", Game.login);
		Assert.Equal(0, phpLogin.xp);

		play = LoginScreen();
		play.Click("New Account");
		play.Type("Login ID:", "newbie");
		play.Type("Password:", "abcdef");
		play.Click("Create Account");
		play.Until(() => play.Shows("That Login ID already exists"));
	}

	[Fact]
	public void GuestPlaysWithZeroXP()
	{
		Play play = LoginScreen();
		play.Click("Play as Guest");
		Assert.True(phpLogin.logged && phpLogin.isGuest);
		Assert.Equal(0, phpLogin.xp);
		Assert.True(play.Shows("LOGOUT"));
	}

	[Fact]
	public void XPStatsSetLevelBucksAndRank()
	{
		Play.Account("topdog", "wheels1", 99000);
		Play.Account("rookie", "wheels1", 650);
		Play play = new Play();
		phpLogin.formLogin = "rookie";
		phpLogin.honorPoints = 650;
		// Seeds the first upgrade slot for this login at 2; it comes back as the first of seven
		// dot-terminated values in the upgrades text.
		PlayerPrefs.SetInt("rookie.1.1", 2);
		phpLogin.updateXPstats();
		Assert.Equal(3, phpLogin.curLevel);
		Assert.Equal(3, Game.curPlayerLevel);
		Assert.Equal(1000, phpLogin.xpNeeded);
		Assert.Equal(100 + 6 * Game.bucksPerLevel, phpLogin.totalMotorBucks);
		Assert.Equal(phpLogin.totalMotorBucks - Game.costForUpgrade(2) - Game.costForUpgrade(3), phpLogin.curMotorBucks);
		Assert.Equal("2.0.0.0.0.0.0.", phpLogin.getUpgradesTxt());
		Assert.Equal(new[] { 2, 0, 0, 0, 0, 0, 0 }, phpLogin.getUpgradesList("2.0.0.0.0.0.0."));
		// Rank arrives later from the server, so it is polled; topdog's 99000 XP means rookie is
		// not the only ranked account.
		play.Until(() => phpLogin.curRank > 0);
		Assert.Equal(phpLogin.curRank, Game.curRank);
	}

	[Fact]
	public void WelcomeBackAfterConnecting()
	{
		Play play = new Play();
		PlayerPrefs.SetString("savedLogin", "walt");
		Engine.Load("Splash");
		// Two frames show the connecting text, but the welcome for the stored login waits on the
		// server's answer.
		play.Frames(2);
		Assert.True(play.Shows("...Connecting..."));
		play.Until(() => play.Shows("Welcome back, walt!"));
	}

	[Fact]
	public void SignInErrorsShowTheirMessages()
	{
		Play.Account("walt", "wheels1", 650);
		Play.Account("rex", "wheels1", 650);
		Play play = LoginScreen();
		// The short password is caught on screen right away, unlike the server-side failures
		// below, each of which is polled.
		SignIn(play, "walt", "abc");
		Assert.Contains("Please enter your Password", play.Screen());
		// Each row is a login, a password and a fragment of the message the screen must show; the
		// rows run in order on the same screen.
		var cases = new[] {
			new[] { "nobody", "wheels1", "cannot find that Login" },
			new[] { "walt", "wrong12", "Login or Password is wrong" },
			new[] { "", "wheels1", "must enter your Login and Password" },
			new[] { "rex", "wheels1", "already logged in" } };
		foreach (string[] c in cases)
		{
			SignIn(play, c[0], c[1]);
			play.Until(() => play.Shows(c[2]));
		}
		phpLogin.hash = "stale";
		SignIn(play, "walt", "wheels1");
		play.Until(() => play.Shows("ERROR! (Sorry)"));
		phpLogin.phpPath = "http://127.0.0.1:1/";
		SignIn(play, "walt", "wheels1");
		play.Until(() => play.Shows("ERROR! (Sorry)") && !play.Shows("Connecting"));
		Assert.False(phpLogin.logged);
	}
}
