/*
 * Opens the garage as a guest with a chosen XP and checks that upgrades are bought and sold with
 * bucks, kept across a reload, capped at the maximum, cleared when overspent and hidden when the
 * car is locked. Helpers click every plus or minus button of the stat rows and sum the stored
 * upgrade levels.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GarageTests
{
	static Play Garage(int xp)
	{
		Play play = LobbyTests.Lobby();
		phpLogin.honorPoints = xp;
		play.Click("Garage");
		play.Until(() => play.Shows("$"));
		return play;
	}

	/// <summary>
	/// Bought levels are stored per car and stat under keys of the form ".car.stat".
	/// </summary>
	static int Bought() { return Enumerable.Range(1, Game.totalUpgrades).Sum(i => PlayerPrefs.GetInt("." + Game.chosenCarNum + "." + i)); }

	/// <summary>Clicks a plus (or minus) button of the stats, while there is one; the number of clicks.</summary>
	static int ClickAll(Play play, bool plus)
	{
		int clicks = 0;
		for (int stat = 1; stat <= Game.totalUpgrades && clicks < 100; stat++)
			while (clicks < 100)
			{
				// The stat rows follow the money label; each row is marked by its image, and its
				// buttons start two controls after that image.
				List<GUIControl> after = GUI.controls.SkipWhile(c => !c.text.StartsWith("$")).Skip(1).ToList();
				int dots = after.Select((c, i) => c.text == "[image]" ? i : -1).Where(i => i >= 0).ElementAt(stat - 1);
				int bought = PlayerPrefs.GetInt(".1." + stat);
				List<GUIControl> buttons = after.Skip(dots + 2).TakeWhile(c => c.kind == "button").ToList();
				// Once a stat has a level bought its first button sells, so the plus button is the
				// second one.
				GUIControl b = plus ? buttons.Skip(bought > 0 ? 1 : 0).FirstOrDefault() : bought > 0 ? buttons[0] : null;
				if (b == null) break;
				GUI.Click(b.number);
				play.Frames(2);
				clicks++;
			}
		return clicks;
	}

	[Fact]
	public void UpgradesAreBoughtWithBucksSoldBackAndKept()
	{
		Play play = Garage(600);
		// 600 XP gives 220 bucks.
		Assert.Equal(220, phpLogin.totalMotorBucks);
		Assert.True(GameObject.Find("GarageCar").GetComponent("NetCar") == null && GameObject.Find("GarageCar").GetComponent("PhotonView") == null);
		Assert.True(play.Shows("$220"));
		Assert.True(ClickAll(play, true) > 0);
		int spent = phpLogin.getTotalBucksSpent();
		Assert.True(spent > 0 && Bought() > 0);
		Assert.Equal(220 - spent, phpLogin.curMotorBucks);
		// Buying stops only when each stat is maxed or its next level costs more than the bucks
		// left.
		Assert.True(Enumerable.Range(1, Game.totalUpgrades).All(i =>
			Game.getBaseCarUpgrade(1, i) + PlayerPrefs.GetInt(".1." + i) >= Game.maxUpgradeLevelPerStat
			|| Game.costForUpgrade(Game.getBaseCarUpgrade(1, i) + PlayerPrefs.GetInt(".1." + i)) > phpLogin.curMotorBucks));

		Engine.Load("Garage");
		play.Frames(2);
		Assert.Equal(220 - spent, phpLogin.curMotorBucks);
		Assert.True(play.Shows("$" + (220 - spent)));

		ClickAll(play, false);
		Assert.Equal(0, Bought());
		Assert.Equal(220, phpLogin.curMotorBucks);
	}

	[Fact]
	public void GarageRulesMaxedOverspentAndLocked()
	{
		Play play = Garage(12000);
		PlayerPrefs.SetInt(".1.1", Game.maxUpgradeLevelPerStat - Game.getBaseCarUpgrade(1, 1));
		play.Frames(1);
		Assert.True(play.Shows("Maxed"));
		// Five stored levels with no XP are more than the bucks allow, so reloading the garage
		// clears every purchase.
		PlayerPrefs.SetInt(".1.2", 5);
		phpLogin.honorPoints = 0;
		Engine.Load("Garage");
		play.Frames(2);
		Assert.Equal(0, Bought());
		Game.curChoiceLocked = true;
		play.Frames(1);
		Assert.False(play.Shows("$"));
	}

	[Fact]
	public void LobbyButtonReturnsToTheLobbyLoggedIn()
	{
		Play play = Garage(0);
		play.Click("LOBBY");
		play.Until(() => play.Shows("Choose Map:"));
		Assert.Equal("Splash", Application.loadedLevelName);
		Assert.True(phpLogin.logged);
	}
}
