/*
 * When it starts, finds the DungeonAIs that the current dungeon reports within radius of this
 * object's position and stuns each one for duration seconds.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkillShotStunEffect : MonoBehaviour, ISkillShot
{
	public float radius = 1f;
	public float duration = 6f;

	public GameObject caster { get; set; }
	public int sourceLevel { get; set; }

	private void Start()
	{
		List<DungeonAI> ais = new List<DungeonAI>();
		BCDungeon.DungeonMaster.Instance.currentDungeon.FindAIs( ais, this.transform.position, radius, false );

		foreach ( DungeonAI ai in ais )
		{
			ai.Stun( duration );
		}
	}
}
