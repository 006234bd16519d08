/*
 * The four directions a dungeon room tile can connect in, as used by DungeonLayout,
 * Room exits and the dungeon maps. The first four values are the real directions
 * (callers loop over 0..3 and build exit flags as 1 << (int)dir): North/South
 * move along a tile's length, East/West along its width.
 * None and DIR_NONE both mean "no direction"; they keep separate values because
 * callers build dictionaries from Enum.GetValues, which would repeat an aliased value.
 * */
public enum ECardinalDirection
{
	North,
	South,
	East,
	West,
	None,
	DIR_NONE
}
