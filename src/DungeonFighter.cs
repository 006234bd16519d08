/// <summary>
/// BaseFighter subclass that adds no members of its own.
/// </summary>
public class DungeonFighter : BaseFighter
{

}
