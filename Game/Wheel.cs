using UnityEngine;

/// <summary>
/// One wheel of a Car: its collider, its graphics, whether it steers or drives, and the state of
/// its skid marks.
/// </summary>
public class Wheel
{
	public WheelCollider collider;
	public Transform wheelGraphic;
	public Transform tireGraphic;
	public bool steerWheel = false;
	public bool driveWheel = false;
	public Vector3 wheelVelo = Vector3.zero;
	public Vector3 groundSpeed = Vector3.zero;
	public int lastSkidmark = -1;
	public float lastEmitTime = 0;
	public Vector3 lastEmitPosition = Vector3.zero;
}
