/*
 * Checks the player car's tuning rules in a started race: gears and engine power, turn limits, lap
 * counting, health limits and the armor floor.
 */
using UnityEngine;
using Xunit;

public class CarRulesTests
{
	[Fact]
	public void GearsAndEnginePower()
	{
		RaceTests.Race();
		Car car = RaceTests.Player;
		float[] gears = RaceTests.Field<float[]>(car, "gearSpeeds");
		float[] forces = RaceTests.Field<float[]>(car, "engineForceValues");
		// Each gear adds three quarters of the previous gear's gain: 30, then +22.5, then +16.875,
		// and so on.
		Assert.Equal(new[] { 30f, 52.5f, 69.375f, 82.03125f, 91.52344f }, gears);
		// First-gear force is 30 squared times 120 over the top gear speed: 30·30·120/91.52344 ≈
		// 1180.0.
		Assert.Equal(30f * 30f * 120f / gears[4], forces[0], 1);
		Assert.Equal(10f, car.EvaluateNormPower(0));
		Assert.Equal(1f, car.EvaluateNormPower(1));
		Assert.Equal(0.1f, car.EvaluateNormPower(2), 4);
		car.throttle = 1;
		// Two hundred calls at full throttle let the power climb and settle at the first-gear
		// force.
		for (int i = 0; i < 200; i++) car.CalculateEnginePower(Vector3.zero);
		Assert.Equal(forces[0], RaceTests.Field<float>(car, "currentEnginePower"));
		car.throttle = 0;
		car.CalculateEnginePower(Vector3.zero);
		// With the throttle released, one call lowers the power by 200 per second of frame time.
		Assert.Equal(forces[0] - 200 * Time.deltaTime, RaceTests.Field<float>(car, "currentEnginePower"), 2);
	}

	[Fact]
	public void TurnLimitsFollowSpeed()
	{
		RaceTests.Race();
		Car car = RaceTests.Player;
		Assert.Equal(15f, car.EvaluateSpeedToTurn(0));
		Assert.Equal(12.5f, car.EvaluateSpeedToTurn(30));
		Assert.Equal(10f, car.EvaluateSpeedToTurn(60));
		Assert.Equal(10f, car.EvaluateSpeedToTurn(200));
	}

	[Fact]
	public void ALapNeedsMoreThanHalfThePoints()
	{
		Play play = RaceTests.Race();
		Car car = RaceTests.Player;
		Collider finish = GameObject.Find("FinishBox").collider;
		// Exactly half the track points leaves the lap at 1; one point more than half completes
		// the lap and resets the count of points met.
		car.pcPathsMetCurLap = Scenes.TrackPoints / 2;
		car.OnTriggerEnter(finish);
		Assert.Equal(1, car.pCurLap);
		car.pcPathsMetCurLap = Scenes.TrackPoints / 2 + 1;
		car.OnTriggerEnter(finish);
		Assert.Equal(2, car.pCurLap);
		Assert.Equal(0, car.pcPathsMetCurLap);
	}

	[Fact]
	public void HealthIsCappedAndIgnoredWhileFrozenOrDead()
	{
		RaceTests.Race();
		Car car = RaceTests.Player;
		// Adding 50 stays at the cap of 100; a loss is ignored while frozen, and gains are ignored
		// once health reaches 0 and the car is inactive.
		car.addHealth(50);
		Assert.Equal(100, car.health);
		car.startFreezeMode();
		car.addHealth(-30);
		Assert.Equal(100, car.health);
		car.stopFreezeMode();
		car.updateHealth(0);
		Assert.False(car.isActive);
		car.addHealth(20);
		Assert.Equal(0, car.health);
	}

	[Fact]
	public void ShieldUpgradesStopAtTheArmorFloor()
	{
		RaceTests.Race();
		Car car = RaceTests.Player;
		// Twenty shield levels would push the armor coefficient lower, but it stops at 0.05.
		car.assignUpgrades(new[] { 0, 0, 0, 20, 0, 0, 0 });
		Assert.Equal(0.05f, car.armorCoef);
	}
}
