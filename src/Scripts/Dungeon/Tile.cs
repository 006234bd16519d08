/*
 * Tile component that records the connection type on each of its four edges.
 */
using UnityEngine;

public class Tile : MonoBehaviour
{
	[System.Serializable]
	public class Connections
	{
		public ConnectionType north;
		public ConnectionType south;
		public ConnectionType west;
		public ConnectionType east;

		/// <summary>
		/// Quarter turn: old west becomes north, south becomes west, east becomes south, north
		/// becomes east.
		/// </summary>
		public void RotateRight()
		{
			ConnectionType tmp = north;
			north = west;
			west = south;
			south = east;
			east = tmp;
		}

		public bool Matches(Connections c2)
		{
			return north == c2.north && east == c2.east && south == c2.south && west == c2.west;
		}

		public Connections Clone()
		{
			// A shallow copy is enough because every field is an enum.
			return base.MemberwiseClone() as Connections;
		}
	}
						
	public enum ConnectionType
	{
		None,
		Hallway,
		DoubleWideHallway,
		ForestPath,
	}

	public Connections connections = new Connections();

	// Use this for initialization
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
	}
}
