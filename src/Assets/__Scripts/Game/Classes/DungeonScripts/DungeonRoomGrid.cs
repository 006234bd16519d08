using UnityEngine;
using System.Collections.Generic;

using BCDungeon;
namespace BC {
	/// <summary>
	/// Grid over one room's XZ footprint. Renderers are enabled when their cells are added to the
	/// results and disabled when none of their cells stay active.
	/// </summary>
	public class DungeonRoomGrid : Uniform2DGrid<Renderer> {
		Bounds roomBounds;
		int layerMask;

		List<Renderer> roomRenderers = new List<Renderer>();

		public static DungeonRoomGrid current { get; set; }

		Ray cameraRay;

		Plane bottomPlane { get; set; }

		public void Init(Room room) {
			// Get renderers within the dungeon room.
			layerMask = LayerMask.GetMask("Ground", "NavMesh");

			// Includes inactive children, but Insert rejects any whose GameObject is inactive.
			var rendererList = room.gameObject.GetComponentsInChildren<Renderer>(true);
			// A default Bounds starts at the origin with zero size, so the room bounds always
			// include the world origin too.
			roomBounds = new Bounds();
			foreach(var renderer in rendererList) {
				if (renderer.enabled) {
					roomBounds.Encapsulate(renderer.bounds);
				}
			}

			// Initialize grid cells.
			Vector3 min = roomBounds.min;
			Vector3 max = roomBounds.max;


			bottomPlane = new Plane(Vector3.up, min);

			Init((max.x - min.x), (max.z - min.z), (min.x), (min.z), DungeonCamera.Instance.camera, 6.0f, 5.0f);

			// Only renderers accepted by Insert are tracked, so exempt ones are never toggled by
			// this grid.
			foreach(var renderer in rendererList) {
				if (renderer.enabled && Insert(renderer)) { 
					roomRenderers.Add(renderer);
				}
			}
		}

		// Cache objects needed to be activated overtime and ignore objects that are dictated to be active.
		// Returns whether the object is within the grid or grid validation.
		public bool Insert(Renderer renderer) {
			// Exempt renderers stay under their own control and are never stored in any cell.
			if (!renderer.gameObject.activeSelf ||
				renderer.gameObject.GetComponentInParent<GridCullExempt>() != null ||
				renderer.gameObject.GetComponentInChildren<GridCullExempt>() != null ||
				renderer.gameObject.GetComponentInParent<DungeonAI>() != null || 
				renderer.gameObject.GetComponentInChildren<Portal>() != null ||
				renderer.gameObject.GetComponentInParent<PlayMakerFSM>() != null ||
				renderer.gameObject.GetComponentInChildren<PlayMakerFSM>() != null ||
				renderer.gameObject.GetComponentInChildren<pb_Object>() != null ||
				renderer.gameObject.GetComponentInChildren<ParticleSystem>() != null) {
				return false;
			}
				
			// Get renderer's AABB and get min/max cell ranges.
			// Check each cell in renderer's AABB for valid cells, and store the renderer in the valid cell.
			Bounds bounds = renderer.bounds;

			Vector3 min = bounds.min;
			Vector3 max = bounds.max;

			// Find min and max cells, needed to include the object in the grid.
			int minX = Mathf.Max(0, Mathf.FloorToInt(((min.x) - offset.x) * invCellWidth));
			// Cell ranges include the min and exclude the max, and are clamped to the grid.
			// Example: cell width 6, offset 0, x from 4 to 13 gives cells 0 to 2.
			int maxX = Mathf.Min(numCellsWidth, Mathf.CeilToInt(((max.x) - offset.x) * invCellWidth));

			int minZ = Mathf.Max(0, Mathf.FloorToInt(((min.z) - offset.z) * invCellHeight));
			int maxZ = Mathf.Min(numCellsHeight, Mathf.CeilToInt(((max.z) - offset.z) * invCellHeight));

			for (int i = minZ; i < maxZ; i++) {
				for (int j = minX; j < maxX; j++) {
					if (GetGridCellAt(j, i) != null) {
						Insert(renderer, GetGridCellAt(j, i));
					}
				}
			}

			return true;
		}




		// Update in grid, update camera.
		override public void Update() {
			base.Update();

			// Keeps the previous camera when no DungeonCamera exists.
			if (DungeonCamera.Exists) {
				camera = DungeonCamera.Instance.camera;
				cameraTransform = DungeonCamera.Instance.cachedTransform;
			}
		}

		public void DeactivateAllRenderers() {
			foreach(var entry in roomRenderers) {
				if (entry != null) {
					EnableRenderer(entry, false);
				}
			}
			ClearResults();
		}

		public void EnableAllRenderers() {
			foreach(var entry in roomRenderers) {
				if (entry != null) {
					EnableRenderer(entry, true);
				}
			}
			ClearResults();
		}

		public void EnableRenderer(Renderer renderer, bool isActive) {
			// Ignore objects with a collider so that they still exert the propers forces/do collision detection properly.
			if (((1 << renderer.gameObject.layer) & layerMask) != 0 && renderer.gameObject.GetComponentInChildren<Collider>() != null) {
				renderer.enabled = isActive;
			} else {
				renderer.gameObject.SetActive(isActive);
			}
		}

		#region Uniform2DGrid implementation

		protected override void GetViewBoundaryCoordinates(Vector3 minBound, Vector3 maxBound, out int minX, out int maxX, out int minY, out int maxY)
		{
			// Uses the base's offset bounds. Only the X upper edge is widened by 10%: 30 units at
			// cell width 6 gives ceil(5.5) = 6 cells.
			Vector3 minInside = minBoundOffset - offset;
			Vector3 maxInside = maxBoundOffset - offset;

			minX = Mathf.Max(0, Mathf.FloorToInt(minInside.x * invCellWidth));
			minY = Mathf.Max(0, Mathf.FloorToInt(minInside.z * invCellHeight));

			maxX = Mathf.Min(numCellsWidth, Mathf.CeilToInt(maxInside.x * invCellWidth * 1.1f));
			maxY = Mathf.Min(numCellsHeight, Mathf.CeilToInt(maxInside.z * invCellHeight));
		}

		protected override void OnCellResultAdded(GridCell cell) {
			SetCellRenderersActive(cell);
		}
		protected override void OnCellResultRemoved(GridCell cell) {
			SetCellRenderersInactive(cell);
		}
		#endregion

		void SetCellRenderersActive(GridCell cell) {
			if (cell != null && cell.objects != null) {
				for(int j = 0; j < cell.objects.Count; j++) {
					// Remove objects that have gone nil after gameobject deletion.
					var entry = cell.objects[j];
					// Swap-remove: the last entry fills slot j and j is checked again, so order
					// within the cell is not kept.
					if (entry == null || entry.gameObject == null) {
						int lastIndex = cell.objects.Count - 1;
						cell.objects[j] = cell.objects[lastIndex];
						cell.objects.RemoveAt(lastIndex);
						j--;
					} else {
						EnableRenderer(entry, true);
					}
				}
			}
		}
		void SetCellRenderersInactive(GridCell cell) {
			if (cell != null && cell.objects != null) {
				for(int j = 0; j < cell.objects.Count; j++) {
					// Remove objects that have gone nil after gameobject deletion.
					var entry = cell.objects[j];
					if (entry == null || entry.gameObject == null) {
						int lastIndex = cell.objects.Count - 1;
						cell.objects[j] = cell.objects[lastIndex];
						cell.objects.RemoveAt(lastIndex);
						j--;
					} else {
						// Since objects can lie in multiple cells, make sure it doesn't lie in another cell that's active.
						// Don't remove the object, since it still lies in the cell, and it's too costly to keep track of it's added num.
						var bounds = entry.bounds;

						Vector3 min = bounds.min;
						Vector3 max = bounds.max;

						// Find min and max cells, needed to include the object in the grid.
						int minX = Mathf.Max(0, Mathf.FloorToInt(((min.x) - offset.x) * invCellWidth));
						int maxX = Mathf.Min(numCellsWidth, Mathf.CeilToInt(((max.x) - offset.x) * invCellWidth));

						int minZ = Mathf.Max(0, Mathf.FloorToInt(((min.z) - offset.z) * invCellHeight));
						int maxZ = Mathf.Min(numCellsHeight, Mathf.CeilToInt(((max.z) - offset.z) * invCellHeight));
						bool isValid = false;
						// Setting both counters to their ends leaves both loops at the first
						// active cell.
						for (int i = minZ; i < maxZ; i++) {
							for (int k = minX; k < maxX; k++) {
								if (IsCellActive(GetGridCellAt(k, i))) {
									isValid = true;
									i = maxZ;
									k = maxX;
								}
							}
						}
						if (!isValid) {
							EnableRenderer(entry, false);
						}
					}
				}
			}
		}
	}
}
