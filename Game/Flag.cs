using UnityEngine;

/// <summary>
/// A team's flag in the arena ("flag-red", "flag-blue"): carried by a car, set in a base, or
/// dropped where its holder died.
/// </summary>
public class Flag : MonoBehaviour
{
	[HideInInspector]
	public bool attachedToBase = false;
	[HideInInspector]
	public Car holder = null;
	public Vector3 carryOffset = new Vector3(0, 2, 0);
	private Vector3 homePos;
	private Quaternion homeRot;

	void Awake()
	{
		homePos = transform.position;
		homeRot = transform.rotation;
	}

	public void attachTo(Car car)
	{
		holder = car;
		attachedToBase = false;
		transform.parent = car.transform;
		transform.localPosition = carryOffset;
	}

	public void attachTo(GameObject @base)
	{
		release();
		attachedToBase = true;
		// A flag set in a base takes no pickups until it goes home again.
		collider.enabled = false;
		transform.parent = @base.transform;
		transform.localPosition = carryOffset;
	}

	public void drop()
	{
		release();
		attachedToBase = false;
		transform.parent = null;
		Vector3 pos = transform.position;
		pos.y = homePos.y;
		transform.position = pos;
	}

	/// <summary>The flag has no holder any more: the room's owner of it goes too.</summary>
	private void release()
	{
		if(holder != null) holder.SendMessage("removeFlagOwner", name.Substring(name.IndexOf('-') + 1));
		holder = null;
	}

	/// <summary>Back where the round started it.</summary>
	public void returnHome()
	{
		drop();
		transform.position = homePos;
		transform.rotation = homeRot;
		collider.enabled = true;
	}
}
