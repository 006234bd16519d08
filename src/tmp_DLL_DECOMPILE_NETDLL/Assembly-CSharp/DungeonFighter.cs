public class DungeonFighter : BaseFighter
{

}
