namespace BC
{
	using UnityEngine;


	public class WorldMapTileRenderer : MonoBehaviour
	{
		public void AddRoad( Vector3 startPos, Vector3 endPos )
		{
		}

		/// <summary>
		/// Unity also calls a method named Reset when the component is added or reset in the
		/// editor.
		/// </summary>
		public void Reset()
		{ }

	} // end class WorldMapTileRenderer

} // end namespace BC
