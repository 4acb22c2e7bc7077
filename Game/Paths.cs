using UnityEngine;

/// <summary>
/// The track: its child objects, in order, become its points, each facing the next one (the last
/// faces the first, where the track is a loop).
/// </summary>
public class Paths : MonoBehaviour
{
	public UnityScript.Lang.Array points = new UnityScript.Lang.Array();

	void Awake()
	{
		int count = transform.GetChildCount();
		for(int i = 0; i < count; i++)
		{
			Vector3 pos = transform.GetChild(i).position;
			Vector3 next = transform.GetChild((i + 1) % count).position;
			points.Add(new Point(pos, count > 1 ? Quaternion.LookRotation(next - pos) : transform.GetChild(i).rotation));
		}
	}
}
