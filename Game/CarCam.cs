using UnityEngine;

/// <summary>
/// The race camera, on the main camera: it follows the player's car and tells whether it is under
/// the level's water.
/// </summary>
public class CarCam : MonoBehaviour
{
	[HideInInspector]
	public bool isUnderwater = false;
	private Game g;

	void Start()
	{
		g = (Game)FindObjectOfType(typeof(Game));
	}

	void LateUpdate()
	{
		if(g == null) return;
		if(g.isPlayLevel && g.player != null && g.player.tf != null && g.player.isActive) g.player.moveCamToCar();
		isUnderwater = g.water != null && transform.position.y < g.water.transform.position.y;
	}
}
