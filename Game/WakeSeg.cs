using UnityEngine;

/// <summary>
/// One segment of a boat's wake: it belongs to the boat that laid it and fades away after
/// lifeTime seconds.
/// </summary>
public class WakeSeg : MonoBehaviour
{
	public float lifeTime = 3;
	private Car parentCar;
	private float age = 0;

	public void setParent(Car car)
	{
		parentCar = car;
	}

	void Update()
	{
		age += Time.deltaTime;
		if(age > lifeTime) Destroy(gameObject);
	}
}
