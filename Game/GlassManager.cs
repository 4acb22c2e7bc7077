/*
 * Keeps a shared audio countdown, reset to zero at start and lowered by each frame's elapsed time.
 */
using UnityEngine;
public struct GlassMark
{
	public Color[] markTexture;
	
	public GlassMark (Color[] p_markTexture)
	{
		markTexture = p_markTexture;
	}
}
public class GlassManager : MonoBehaviour
{
	public static float timeToPlayAudio;
	
	void Start ()
	{
		timeToPlayAudio = 0;
	}
	
	void Update ()
	{
		timeToPlayAudio -= Time.deltaTime;
	}

}
