using UnityEngine;

/*
 * A component on a spawned dungeon skill-shot object (projectile, impact effect, aim mesh...).
 * Whoever spawns the skill shot tells each of its ISkillShot components who cast it and
 * at what level the source skill was.
 * */
public interface ISkillShot
{
	GameObject caster { get; set; }

	int sourceLevel { get; set; }
}
