namespace GALDALIA
{
	using UnityEngine;

	using GALDALIA.Pools;
	using GALDALIA.Engine;

	public class WorldMapTileRenderer : MonoBehaviour
	{
		public void AddRoad( Vector3 startPos, Vector3 endPos )
		{
		}

		public void Reset()
		{ }

	} // end class WorldMapTileRenderer

} // end namespace GALDALIA
