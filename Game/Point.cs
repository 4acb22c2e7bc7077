using UnityEngine;

/// <summary>One point of the track, facing along it.</summary>
public class Point
{
	public Vector3 position;
	public Quaternion rotation;

	public Point(Vector3 position, Quaternion rotation)
	{
		this.position = position;
		this.rotation = rotation;
	}
}
