using UnityEngine;

/// <summary>
/// A spawn point of a CombatSpawnGroup: where one fighter of a team stands in battle, and the body type of
/// fighter that fits there. BattleManager spawns each fighter at its spawn's position and rotation.
/// </summary>
public class CombatSpawn : MonoBehaviour
{
	public FighterRecord.BodyType bodyType = FighterRecord.BodyType.Normal;

	public override string ToString()
	{
		return string.Format("CombatSpawn {0} ({1})", gameObject.name, bodyType);
	}
}
