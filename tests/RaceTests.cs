/*
 * Runs single-player levels frame by frame and checks driving, the computer opponents, laps,
 * damage and respawn, upgrades, arena flags and the follow camera. Race starts a Play on the
 * level, can switch to an arena mode, moves the water plane, then waits for the countdown to end.
 * Input is held or pressed for a number of frames and then that many frames are stepped. DriveTo
 * teleports a car along the track points one frame per point, which is how the lap tests pass the
 * checkpoints, and private fields such as turbo juice are read by reflection through Field.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RaceTests
{
	/// <summary>
	/// Searches the scene on each call, so it follows every new level a test loads.
	/// </summary>
	public static Game G { get { return (Game)Object.FindObjectOfType(typeof(Game)); } }
	public static Car Player { get { return G.player; } }
	public static Car Enemy(int n) { return Play.Find<Car>("Enemy" + n); }
	/// <summary>
	/// GetField gives null for an unknown name, so a misspelt field makes this throw.
	/// </summary>
	public static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o); }

	/// <summary>A level started as the player would, run through its countdown.</summary>
	public static Play Race(string level = Scenes.Race, string arenaMode = null, float waterY = -100)
	{
		Play play = new Play(level);
		// The mode is set after the level has loaded but before the countdown ends.
		if (arenaMode != null) Game.multiplayerMode = arenaMode;
		// By default the water sits 100 below the origin, out of the way; raising it to 20 drowns
		// the car.
		G.water.transform.position = new Vector3(0, waterY, 0);
		play.Until(() => G.mode == "race" || G.mode == "battle", 400);
		return play;
	}

	/// <summary>Moves a car along the track's points, a frame at each.</summary>
	internal static void DriveTo(Play play, Car car, int from, int to)
	{
		// Indices wrap with the modulo, so driving from 1 to TrackPoints ends on point 0, the
		// finish, and makes one full lap.
		for (int i = from; i <= to; i++)
		{
			car.tf.position = Scenes.PointAt(i % Scenes.TrackPoints);
			play.Frames(1);
		}
	}

	[Fact]
	public void DriveThrottleSteerBrakeTurboJumpAndReset()
	{
		Play play = Race();
		Car car = Player;
		Vector3 start = car.tf.position;
		Vector3 forward = car.tf.forward;
		Input.Hold("w", 120);
		play.Frames(120);
		// Measures progress along the starting heading, so moving sideways alone would not pass.
		Assert.True(Vector3.Dot(car.tf.position - start, forward) > 10);
		Assert.True(car.rb.velocity.magnitude > 5);

		Quaternion heading = car.tf.rotation;
		Vector3 right = car.tf.right;
		Input.Hold("w", 60);
		Input.Hold("d", 60);
		play.Frames(60);
		Assert.True(Quaternion.Angle(heading, car.tf.rotation) > 20);
		// After holding d, the nose points partly toward the old right side.
		Assert.True(Vector3.Dot(car.tf.forward, right) > 0);

		// Held for two frames, the handbrake is on after one frame and off two frames later.
		Input.Hold("x", 2);
		play.Frames(1);
		Assert.True(car.handbrake);
		play.Frames(2);
		Assert.False(car.handbrake);

		// Turbo held for 60 frames is on and draining at frame 30 and off after 61; 60 more frames
		// without it add one recharge rate to the juice.
		Input.Hold("left shift", 60);
		play.Frames(30);
		Assert.True(car.turboActive);
		float juice = Field<float>(car, "turboJuice");
		Assert.True(juice < 100);
		play.Frames(31);
		Assert.False(car.turboActive);
		juice = Field<float>(car, "turboJuice");
		play.Frames(60);
		Assert.Equal(juice + car.turboJuiceRechargeRate, Field<float>(car, "turboJuice"), 2);

		// A jump lifts the car above y 1 within five frames, and 600 frames bring at least two
		// wheels back down.
		Input.Hold("space", 1);
		play.Frames(5);
		Assert.True(car.tf.position.y > 1);
		play.Frames(600);
		Assert.True(car.wheelsOnGround >= 2);

		// Reset returns the car to path point 1, 2 units up, whatever point it had reached.
		car.pCurPathNum = 12;
		Input.Press("r");
		play.Frames(1);
		Assert.Equal(1, car.pCurPathNum);
		Assert.Equal(Scenes.PointAt(1) + new Vector3(0, 2, 0), car.tf.position);
	}

	[Fact]
	public void ComputerOpponentsFollowTheTrack()
	{
		Play play = Race();
		// Enemy 2 is tuned faster than Enemy 1, whose goal starts at point 5 and stays four or
		// five points ahead as it drives.
		Assert.True(Field<float>(Enemy(2), "enemySpeedCoef") > Field<float>(Enemy(1), "enemySpeedCoef"));
		Assert.Equal(5, Enemy(1).pGoalPathNum);
		play.Frames(600);
		Assert.True(Enemy(1).pCurPathNum > 2 && Enemy(2).pCurPathNum > 2);
		Assert.InRange(Enemy(1).pGoalPathNum - Enemy(1).pCurPathNum, 4, 5);
		Assert.True(Vector3.Distance(Enemy(1).tf.position, Scenes.PointAt(Enemy(1).pCurPathNum)) < 30);

		// Once the player is 15 points ahead, Enemy 1 is moved to its goal point within a frame.
		Player.pCurPathNum = Enemy(1).pCurPathNum + 15;
		int goal = Enemy(1).pGoalPathNum;
		play.Frames(1);
		Assert.Equal(Scenes.PointAt(goal), Enemy(1).tf.position);
	}

	[Fact]
	public void LapsCountAtTheFinishBoxAndTheLastLapFinishes()
	{
		Play play = Race();
		// With two laps, points 1 to 10 then 0 still leave lap 1; each full pass from 1 to the
		// wrap adds a lap, and the second ends the race.
		G.totalLaps = 2;
		Car car = Player;
		DriveTo(play, car, 1, 10);
		DriveTo(play, car, 0, 0);
		Assert.Equal(1, car.pCurLap);
		DriveTo(play, car, 1, Scenes.TrackPoints);
		Assert.Equal(2, car.pCurLap);
		Assert.Equal("LAP 2/2", G.lastInformMsg);
		DriveTo(play, car, 1, Scenes.TrackPoints);
		Assert.Equal("finish", G.mode);
		Assert.True(car.cFreezeMode != 0);
		Assert.StartsWith("FINISHED!", G.lastInformMsg);

		// An opponent that met 20 points on its last lap and reaches point 0 finishes and cuts its
		// throttle.
		Car enemy = Enemy(1);
		enemy.pcPathsMetCurLap = 20;
		enemy.pCurLap = 2;
		enemy.tf.position = Scenes.PointAt(0);
		play.Frames(2);
		Assert.True(enemy.enemyIsFinished);
		Assert.Equal(0, enemy.throttle);

		play = Race();
		// Placing the car at 0, 0, −TrackRadius reads as driving the wrong way and takes the car
		// out of play.
		Player.tf.position = new Vector3(0, 0, -Scenes.TrackRadius);
		play.Frames(1);
		Assert.Equal("WRONG WAY!", G.lastInformMsg);
		Assert.False(Player.isActive);
	}

	[Fact]
	public void DamageExplodeRespawnDrownAndFlip()
	{
		Play play = Race();
		Car car = Player;
		Transform bar = car.tf.Find("HealthBar");
		// Health 100 minus 40 leaves about 60, and the green bar scales to about 0.6.
		car.addHealth(-40);
		Assert.True(car.health > 59 && car.health < 61);
		Assert.True(bar.Find("HealthGreen").renderer.enabled);
		Assert.True(bar.Find("HealthGreen").localScale.y < 0.61f);
		play.Frames(10);
		// The bar's depth scale is the inverse of the armour coefficient.
		Assert.Equal(1 / car.armorCoef, bar.localScale.z, 3);
		int parts = Object.FindObjectsOfType(typeof(Rigidbody)).Length;
		// The explosion adds 1 + 4 rigidbodies to the scene.
		car.addHealth(-100);
		Assert.False(car.isActive);
		Assert.Equal(parts + 1 + 4, Object.FindObjectsOfType(typeof(Rigidbody)).Length);
		Vector3 died = car.tf.position;
		// After respawnDelay seconds at 60 frames each, the car returns at full health at one of
		// the four respawn points, over 100 units away.
		play.Frames((int)(60 * G.respawnDelay) + 1);
		Assert.True(car.isActive);
		Assert.Equal(100, car.health);
		Assert.True(Vector3.Distance(died, car.tf.position) > 100);
		Assert.Contains(Enumerable.Range(1, 4).Select(i => GameObject.Find("respawn" + i).transform.position), p => p == car.tf.position);

		// Left upside down for resetTime seconds, the car is righted.
		car.tf.rotation = Quaternion.Euler(0, 0, 180);
		play.Frames((int)(60 * car.resetTime) + 2);
		Assert.True(car.tf.up.y > 0.99f);

		play = Race(waterY: 20);
		play.Until(() => !Player.isActive, 300);
		Assert.True(G.cam.isUnderwater);
	}

	[Fact]
	public void UpgradesApplyOnceAndLevelIsSet()
	{
		Race();
		Car car = Player;
		float top = car.topSpeed, turbo = car.turboThrottleCoef, recharge = car.turboJuiceRechargeRate;
		int regen = car.healthRegenRate;
		// These seven levels add 14 top speed, take armour to 0.79, add 2 regen, 0.08 turbo and 8
		// recharge, and set gun damage and reload; a second call with all fives leaves top speed
		// unchanged.
		car.assignUpgrades(new[] { 2, 1, 3, 3, 2, 1, 4 });
		Assert.Equal(top + 14, car.topSpeed);
		Assert.Equal(1f - 0.21f, car.armorCoef, 3);
		Assert.Equal(regen + 2, car.healthRegenRate);
		Assert.Equal(turbo + 0.08f, car.turboThrottleCoef, 3);
		Assert.Equal(recharge + 8, car.turboJuiceRechargeRate);
		Assert.Equal(car.gun_rocket_firePower * 0.11f, car.gun.damage(), 3);
		Assert.Equal((int)(car.gun_rocket_fireRate * 0.7f), car.gun.reloadFrames());
		car.assignUpgrades(new[] { 5, 5, 5, 5, 5, 5, 5 });
		Assert.Equal(top + 14, car.topSpeed);
		// 650 XP gives level 3, matching the login tests.
		car.assignLevel(650);
		Assert.Equal(3, car.curLevel);
		Assert.Equal(650, car.curXP);
	}

	[Fact]
	public void ArenaTeamsGrabCaptureAndDropFlags()
	{
		Play play = Race(Scenes.Arena, "arena");
		Car car = Player;
		// Red's enemy team is blue, and red's spawn point becomes the car's start.
		car.assignTeam("red");
		Assert.Equal("blue", car.enemyTeamName);
		Assert.Equal(GameObject.Find("spawnPos_red").transform.position, car.startTrans.position);
		Flag blue = Play.Find<Flag>("flag-blue");
		car.tf.position = blue.transform.position;
		play.Frames(2);
		Assert.Equal(blue, car.flagAttached);
		Assert.Equal(car.transform, blue.transform.parent);
		car.tf.position = GameObject.Find("BaseTeam-red").transform.position;
		play.Frames(2);
		Assert.Null(car.flagAttached);
		Assert.True(blue.attachedToBase);

		Flag red = Play.Find<Flag>("flag-red");
		// Attached by hand and then killed at 50, 0, 50, the car leaves the flag unparented on
		// that spot and is marked as killed holding a flag.
		red.attachTo(car);
		car.flagAttached = red;
		car.tf.position = new Vector3(50, 0, 50);
		car.addHealth(-100);
		Assert.Null(red.transform.parent);
		Assert.Equal(new Vector3(50, 0, 50), red.transform.position);
		Assert.True(car.killedHoldingFlag);
	}

	[Fact]
	public void FollowCamAndGlassTimer()
	{
		Play play = Race();
		Transform sky = GameObject.Find("Sky").transform;
		// The sky follows 50 units above the main camera.
		Assert.Equal(Camera.main.transform.position + new Vector3(0, 50, 0), sky.position);
		// The glass timer counts down by one frame's delta time each frame.
		float timer = GlassManager.timeToPlayAudio;
		play.Frames(1);
		Assert.Equal(timer - Time.deltaTime, GlassManager.timeToPlayAudio, 4);
	}
}
