/*
 * A spatial grid of world map GameObjects. Objects in cells that the base Uniform2DGrid reports as
 * entering the view are activated, and those in cells leaving the view are deactivated. Update
 * first takes the player's current node out of the grid when it is found inactive, so view culling
 * no longer toggles it, and returns the previously held node to the grid. Grid y indexes world z.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
	public class WorldMapGrid : Uniform2DGrid<GameObject>
	{
		private const float DESIRED_HEIGHT_CELLS = 3;
		/// <summary>
		/// These cell counts go to the base Init; their 16/3 to 3 ratio matches a 16:9 view.
		/// </summary>
		private const float DESIRED_WIDTH_CELLS = 16.0f / 3;
		
		private GameObject currentMapNode { get; set; }
		
		public void Init(float _width, float _height, float _minX, float _minY, WorldMapCamera _camera)
		{
			this.Init(_width, _height, _minX, _minY, _camera.camera, DESIRED_WIDTH_CELLS, DESIRED_HEIGHT_CELLS);
		}
		
		public void Insert(GameObject _gameObject)
		{
			base.Insert(_gameObject, _gameObject.transform.position);
		}
		
		public void Remove(GameObject _gameObject, bool _active = true)
		{
			// The object's current position must lead to the cell it was inserted into. The active
			// state changes only when the removal succeeds, and by default the object is left
			// active.
			if (base.Remove(_gameObject, _gameObject.transform.position))
			{
				if (_gameObject.activeSelf != _active)
					_gameObject.SetActive(_active);
			}
		}
		
		public void DeactivateAllObjects()
		{
			foreach (GridCell cell in this.grid)
			{
				if (cell != null && cell.objects != null)
				{
					foreach (GameObject gameObject in cell.objects)
					{
						gameObject.SetActive(false);
					}
				}
			}
		}
		
		public override void Update()
		{
			if (BehaviourSingleton<WorldMapPlayer>.Instance != null &&
			    BehaviourSingleton<WorldMapPlayer>.Instance.currNode != null &&
			    !BehaviourSingleton<WorldMapPlayer>.Instance.currNode.gameObject.activeSelf)
			{
				GameObject node = BehaviourSingleton<WorldMapPlayer>.Instance.currNode.gameObject;
				if (node != currentMapNode)
				{
					if (currentMapNode != null)
						Insert(currentMapNode);
					// The node was inactive, so Remove's default turns it back on as it leaves
					// grid control.
					Remove(node);
					currentMapNode = node;
				}
			}
			
			base.Update();
		}
		
		protected override void GetViewBoundaryCoordinates(Vector3 minBound, Vector3 maxBound, out int minX, out int maxX, out int minY, out int maxY)
		{
			Vector3 minWorldBoundsOffset	= this.minBoundOffset - this.offset;
			Vector3 maxWorldBoundsOffset	= this.maxBoundOffset - this.offset;
			
			// The base class's stored bounds are converted to cell indices relative to the grid
			// offset. The x range starts one cell earlier and the y range ends one cell later, and
			// both are clamped to the grid. For example, a min x of 130 with 50-wide cells gives
			// floor(2.6) - 1 = 1.
			minX = Mathf.Max(0, Mathf.FloorToInt(minWorldBoundsOffset.x * this.invCellWidth) - 1);
			minY = Mathf.Max(0, Mathf.FloorToInt(minWorldBoundsOffset.z * this.invCellHeight));
			
			maxX = Mathf.Min(this.numCellsWidth, Mathf.CeilToInt(maxWorldBoundsOffset.x * this.invCellWidth));
			maxY = Mathf.Min(this.numCellsHeight, Mathf.CeilToInt(maxWorldBoundsOffset.z * this.invCellHeight) + 1);
		}
		
		protected override void OnCellResultAdded(GridCell cell)
		{
			SetCellObjectsActive(cell, true);
		}
		
		protected override void OnCellResultRemoved(GridCell cell)
		{
			SetCellObjectsActive(cell, false);		
		}
		
		private void SetCellObjectsActive(GridCell cell, bool active)
		{
			if (cell !=null && cell.objects != null)
			{
				foreach (GameObject gameObject in cell.objects)
				{
					gameObject.SetActive(active);
				}
			}					
		}
	
	}
}
