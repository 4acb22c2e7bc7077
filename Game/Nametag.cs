using UnityEngine;

/// <summary>
/// The tag over a car: it takes the car's team colour, and an enemy's tag shows for a while once
/// the enemy is hit.
/// </summary>
public class Nametag : MonoBehaviour
{
	public int showEnemyTagFrames = 120;
	[HideInInspector]
	public string teamName = string.Empty;
	private int cShowEnemyTag = 0;

	public void assignTeam(string team)
	{
		teamName = team;
		if(renderer != null) renderer.material = (Material)Resources.Load("nametag" + team);
	}

	public void showEnemyTag()
	{
		cShowEnemyTag = showEnemyTagFrames;
		if(renderer != null) renderer.enabled = true;
	}

	void Update()
	{
		if(cShowEnemyTag > 0 && --cShowEnemyTag == 0 && renderer != null) renderer.enabled = false;
	}
}
