using UnityEngine;

/// <summary>
/// The skid marks a car leaves: a ring of marks, each joined to the one before it on the same
/// wheel, the oldest overwritten once the ring is full.
/// </summary>
public class Skidmarks : MonoBehaviour
{
	public int maxMarks = 1024;
	public float minDistance = 0.1f;
	[HideInInspector]
	public int numMarks = 0;
	private Vector3[] markPos;
	private Vector3[] markNormal;
	private float[] markIntensity;
	private int[] markLastIndex;

	/// <summary>Adds a mark and returns its index, to be handed back as lastIndex for the next one.</summary>
	public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
	{
		if(intensity > 1) intensity = 1;
		if(intensity <= 0) return -1;
		if(markPos == null)
		{
			markPos = new Vector3[maxMarks];
			markNormal = new Vector3[maxMarks];
			markIntensity = new float[maxMarks];
			markLastIndex = new int[maxMarks];
		}
		int index = numMarks % maxMarks;
		markPos[index] = pos + normal * 0.02f;
		markNormal[index] = normal;
		markIntensity[index] = intensity;
		markLastIndex[index] = lastIndex;
		numMarks++;
		return index;
	}
}
