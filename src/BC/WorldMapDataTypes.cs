/*
 * Plain holders for world map data: an option's action id, interaction type, payload and text, and
 * a character's visual objects with its previous position and move speed.
 */
using UnityEngine;
using System;

namespace BC
{
    internal class NodeOptionData
    {
		public int				actionId;
		public WorldAltInteractType type;
		public System.Object	data;
		public string			text;
	}
	
	internal class VisualData
	{
		public FighterStats			fighterStats	{ get; set; }
		public Transform			cachedTransform	{ get; set; }
		public GameObject 			visual			{ get; set; }
		public Animator				visualAnimator	{ get; set; }
		public DungeonCharacterTriggers visualTriggers{ get; set; }
		public Vector3				prevPos			{ get; set; }
		public float				moveSpeed		{ get; set; }				
	}
}
