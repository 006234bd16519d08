using UnityEngine;

/*
 * A dungeon projectile (arrow traps, AI spawned shots, skill-shot projectiles) that can be
 * fired from a source position towards a target position, optionally homing on targetObj.
 * */
public interface IProjectile
{
	void Launch(GameObject sourceObj, Vector3 source, Vector3 target, GameObject targetObj = null, bool fireFromSource = false);
}
