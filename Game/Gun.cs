using UnityEngine;
using System.Collections;

/// <summary>
/// A car's gun, on its "gun" child. The player's gun aims at the nearest live enemy in front and
/// fires while "f" is held; damage and reload come from the car's gun_rocket_* fields and the
/// gun upgrades. In multiplayer the shot goes to the car's NetCar as showFire and doDamage.
/// </summary>
public class Gun : MonoBehaviour
{
	[HideInInspector]
	public Vector3 aimPos = Vector3.zero;
	[HideInInspector]
	public bool isPanning = false;
	public float range = 300;
	public int showFireFrames = 6;
	[HideInInspector]
	public int cShowFire = 0;
	private int damageUpgrade = 0;
	private int rechargeUpgrade = 0;
	private int cReload = 0;
	private Car target = null;
	private Car car = null;
	private Game g = null;

	void Start()
	{
		car = (Car)transform.parent.GetComponent(typeof(Car));
		g = (Game)FindObjectOfType(typeof(Game));
	}

	/// <summary>Damage of one shot, before the target's armour: a tenth of the fire power, +10% a level.</summary>
	public float damage()
	{
		return car.gun_rocket_firePower * 0.1f * (1 + damageUpgrade * 0.1f);
	}

	/// <summary>Frames between shots: the fire rate, 10% fewer a level, at least 5.</summary>
	public int reloadFrames()
	{
		return Mathf.Max(5, Mathf.FloorToInt(car.gun_rocket_fireRate * (1 - rechargeUpgrade * 0.1f)));
	}

	public void assignGunDamageUpgrade(int level)
	{
		damageUpgrade = level;
	}

	public void assignGunRechargeUpgrade(int level)
	{
		rechargeUpgrade = level;
	}

	public void queueTarget(Car newTarget)
	{
		target = newTarget;
		aimPos = newTarget.tf.position;
	}

	public void reset()
	{
		target = null;
		cReload = 0;
		cShowFire = 0;
	}

	public void showFire()
	{
		cShowFire = showFireFrames;
	}

	void Update()
	{
		if(cShowFire > 0) cShowFire--;
		if(cReload > 0) cReload--;
		if(car == null || g == null || !car.isPlayer || !car.isActive || car.cFreezeMode != 0) return;
		if(g.mode != "race" && g.mode != "battle") return;
		target = findTarget();
		if(target == null) return;
		aimPos = target.tf.position;
		if(cReload == 0 && Input.GetKey("f")) fire();
	}

	private Car findTarget()
	{
		Car best = null;
		float bestDist = range;
		foreach(Car c in FindObjectsOfType(typeof(Car)))
		{
			if(c == car || !c.isActive || c.carTypeNum <= 0 || c.tf == null) continue;
			if(c.teamName != string.Empty && c.teamName == car.teamName) continue;
			float dist = Vector3.Distance(c.tf.position, car.tf.position);
			if(dist < bestDist && car.tf.InverseTransformPoint(c.tf.position).z > 0)
			{
				best = c;
				bestDist = dist;
			}
		}
		return best;
	}

	private void fire()
	{
		cReload = reloadFrames();
		showFire();
		float dmg = -damage() * target.armorCoef;
		if(!string.IsNullOrEmpty(Game.multiplayerMode) && car.GetComponent("NetCar"))
		{
			car.SendMessage("showFire", new ArrayList { car });
			car.SendMessage("doDamage", new ArrayList { car, target, dmg });
		}
		else target.addHealth(dmg);
	}
}
