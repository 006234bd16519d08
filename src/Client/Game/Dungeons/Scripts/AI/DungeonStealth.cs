/*
 * Sets the inherited stealth flag each frame from proximity. An object with a DungeonPlayer parent
 * is revealed while any AI lies within m_detectableRadius. Any other object is revealed while the
 * player does. forceVisible keeps it revealed.
 */
using UnityEngine;
using System.Collections.Generic;
using BCDungeon;

namespace BC.AI
{
	public class DungeonStealth : Stealth
	{
		private List<DungeonAI> nearbyAIs = new List<DungeonAI>();

		[SerializeField]
		private float m_detectableRadius = 1.0f;

		private DungeonPlayer player { get; set; }

		public bool forceVisible { get; set; }

		protected override void Start()
		{
			base.Start();

			this.forceVisible = false;

			player = gameObject.GetComponentInParent<DungeonPlayer>();
		}

		protected override void Update()
		{
			// The flag is updated first so that this frame's base fade already moves toward it.
			UpdateVisibility();
			base.Update();
		}

		private void UpdateVisibility()
		{
			bool shouldBeHidden = true;

			if(player != null)
			{
				DungeonMaster.Instance.currentDungeon.FindAIs(this.nearbyAIs, cachedTransform.position, m_detectableRadius, false);
				
				if(this.nearbyAIs != null && this.nearbyAIs.Count > 0)
				{
					shouldBeHidden = false;
				}
				else
				{
					shouldBeHidden = true;
				}
			}
			else if(DungeonPlayer.Exists)
			{
				Vector3 playerPosition = DungeonPlayer.InstanceNoCreate.cachedTransform.position;
				// Comparing squared distances avoids a square root; with a radius of 1.0 the
				// player must be within 1 unit.
				if((playerPosition - cachedTransform.position).sqrMagnitude <= m_detectableRadius*m_detectableRadius)
				{
					shouldBeHidden = false;
				}
				else
				{
					shouldBeHidden = true;
				}
			}

			this.SetHiddenFlag(shouldBeHidden && !this.forceVisible);
		}
		
	}
}
