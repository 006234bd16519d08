using Rewired;
using UnityEngine;

//util to contain extra information to identify what this line is all about
//related to the playLineAtPosition function, takes a dungeonai and offsets the position
namespace BC 
{
	public class DungeonDialogueBubbleLine : DialogueBubbleLine 
	{
		//null if we are positioning at the gameobject. otherwise, we are positioning above the dungeon ai
		public DungeonAI ai;
		
		//null if we are positioning at the ai. otherwise, we are positioning above this gameobject.
		public GameObject gameObject;
		
		//offset from the ai to position.
		public Vector2 offset = Vector3.zero;
	}
}
