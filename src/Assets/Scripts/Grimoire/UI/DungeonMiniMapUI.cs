/*
 * Draws a dungeon minimap and lets the player pan it, focus rooms and, in portal mode, pick a
 * destination room. The first refresh that finds dungeon tiles creates one room object per tile on
 * a diagonal grid, plus an exit object between linked rooms and one for the dungeon entrance.
 * Dungeon events and the debug toggle set a dirty flag, and Update then refreshes room visibility,
 * exit sprites, icons, objectives and the explored percentage, recomputes the pan bounds and snaps
 * to the current room. Stick input pans with acceleration and momentum, and mouse drags pan
 * directly, both clamped to those bounds. Once input stops, the view eases back to the current
 * room.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Rewired;

namespace BCDungeon {
	/// <summary>
	/// Pointer down and up start and end mouse dragging of the map layer.
	/// </summary>
	public class DungeonMiniMapUI : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
		/// <summary>
		/// Alpha passed to room sprites and exits of visited rooms; unvisited but shown rooms use
		/// the fainter value below.
		/// </summary>
		const float VISITED_ALPHA = 1f;
		const float NOT_VISITED_ALPHA = 0.25f;

		[Header("Prefabs")]
		[SerializeField]
		private DungeonMiniMapRoomIcons m_roomIconsPrefab = null;
		[SerializeField]
		private GameObject m_defaultRoomPrefab = null;
		[SerializeField]
		private GameObject m_defaultExit_NS = null;
		[SerializeField]
		private GameObject m_defaultExit_EW = null;
		[SerializeField]
		private GameObject m_objectiveTemplate = null;

		[Header("Setup")]
		[SerializeField]
		private GameObject m_dimmer = null;
		[SerializeField]
		private GameObject m_mapLayer = null;

		[Header("Camera Controls")]
		public float cameraMoveMinSpeed = 50f;
		public float cameraMoveMaxSpeed = 400f;
		public float cameraMoveAcceleration = 8f;
		public float cameraLerpSpeed = 2f;
		public float returnLerpSpeed = 5f;
		public float momentumFalloff = 4f;

		/// <summary>
		/// Normal leaves room buttons disabled and allows dragging; Portals enables only rooms with
		/// active selection portals. ShowMinimap(true) resets it to Normal.
		/// </summary>
		MiniMapState m_state;

		BC.AirshipUIRoot uiRoot { get; set; }
		RectTransform cachedTransform { get; set; }
		Player playerInput { get; set; }
		TextMeshProUGUI debugRoomName { get; set; }
		Animator eyeTool { get; set; }
		Animator mapTool { get; set; }
		GameObject dungeonObjectivesObj { get; set; }
		TextMeshProUGUI dungeonNameLabel { get; set; }
		TextMeshProUGUI discoveredLabel { get; set; }
		List<GameObject> objectiveEntries { get; set; }

		/// <summary>
		/// Starts true so the first Update tries to build the map; it stays set while
		/// UpdateDungeonMinimap finds no tiles, so the build is retried each frame.
		/// </summary>
		bool m_isDirty = true;
		bool m_isMapCreated = false;
		bool m_debug = false;
		/// <summary>
		/// When set, the next Update snaps the layer to the clamped target instead of easing, then
		/// clears the flag.
		/// </summary>
		bool m_instantMove = false;
		/// <summary>
		/// True while a stick pan or mouse drag is in progress; the back button is ignored
		/// meanwhile.
		/// </summary>
		bool m_isMovingCamera = false;
		/// <summary>
		/// Latest stick vector from ApplyCameraInput; m_minimapMoveVector eases toward it to give
		/// momentum.
		/// </summary>
		Vector2 m_overrideMinimapInput;
		Vector2 m_minimapMoveVector;
		Vector2 m_targetPosition;
		float m_minimapMoveSpeed;
		/// <summary>
		/// Chooses returnLerpSpeed over cameraLerpSpeed until the layer reaches its target.
		/// </summary>
		bool m_returningToCenter = false;
		bool m_holdingMouseMove = false;
		/// <summary>
		/// Layer position and pointer position captured on pointer down; the drag target is the
		/// first plus the pointer's movement since the second.
		/// </summary>
		Vector2 m_mapPositionOnClick;
		Vector2 m_mouseClickOrigin;

		/// <summary>
		/// Clamp range for the map layer's anchoredPosition, rebuilt in ResetMovingCamera from the
		/// visible rooms. Both start at zero, so the range includes the origin.
		/// </summary>
		Vector2 m_minBounds;
		Vector2 m_maxBounds;

		[HideInInspector]
		public RoomSelectEvent onTileSelected = new RoomSelectEvent();

		/// <summary>
		/// Null until the first successful build and again after Clear; a null value makes the next
		/// UpdateDungeonMinimap recreate every room.
		/// </summary>
		Dictionary<DungeonLayout.TileData, DungeonMiniMapRoom> tileDictionary { get; set; }

		static BC.LocString discoveredLocStr { get; set; }
		/// <summary>
		/// Static and shared by all minimap instances: the sprites are loaded once, and each
		/// instance adds a reference in Awake and releases it in OnDestroy.
		/// </summary>
		static Dictionary<string, BC.ResourceRef<Sprite>> RoomSpritesDictionary { get; set; }

		/// <summary>
		/// Dictionary.Add throws on a repeated name; Awake calls this only from its loop over
		/// distinct exit combinations.
		/// </summary>
		static void AddMinimapSprite( string name ) {
			RoomSpritesDictionary.Add(name, Singleton<BC.ResourceSystem>.Instance.Load<Sprite>(name));
		}
		/// <summary>
		/// The integer values 0 and 1 become the digits of the room sprite id.
		/// </summary>
		enum ExitState {
			None = 0,
			Exit,
		}

		/// <summary>
		/// Example: west Exit, north None, south None, east Exit gives
		/// "dungeon_icons|UI_minimap_roomA1B0C0D1". With two states per side there are 16 ids, all
		/// loaded in Awake.
		/// </summary>
		static string GetIdForRoomSprite(ExitState west, ExitState north, ExitState south, ExitState east) {
			return string.Format("dungeon_icons|UI_minimap_roomA{0}B{1}C{2}D{3}", (int)west, (int)north, (int)south, (int)east);
		}

		/// <summary>
		/// The indexer throws for an id that was not preloaded; ids from GetIdForRoomSprite are
		/// always present. The stored ResourceRef is converted implicitly to the returned Sprite.
		/// </summary>
		static Sprite GetRoomSprite(string id) {
			return RoomSpritesDictionary[id];
		}

		/// <summary>
		/// Caches labels and animators by child name, loads the shared sprites the first time any
		/// instance wakes, and ends with Clear so the map layer starts empty.
		/// </summary>
		protected override void Awake() {
			if( discoveredLocStr == null ) {
				discoveredLocStr = new BC.LocString("DungeonMiniMapUI/Discovered");
			}

			base.Awake();

			uiRoot = GetComponent<BC.AirshipUIRoot>();
			// Registers the back handler with the UI root.
			uiRoot.AddInputCallback(3, BC.UIKeyState.Pressed, OnBackPressed);

			eyeTool = gameObject.FindChildByName("eye", true).GetComponent<Animator>();
			mapTool = gameObject.FindChildByName("map", true).GetComponent<Animator>();
			dungeonObjectivesObj = gameObject.FindChildByName("ObjectiveLayoutGroup", true);
			debugRoomName = gameObject.FindChildByName("DebugRoomName", true).GetComponent<TextMeshProUGUI>();
			dungeonNameLabel = gameObject.FindChildByName("TextMeshPro_DungeonName", true).GetComponent<TextMeshProUGUI>();
			discoveredLabel = gameObject.FindChildByName("TextMeshPro_Explored", true).GetComponent<TextMeshProUGUI>();

			if( RoomSpritesDictionary == null ) {
				RoomSpritesDictionary = new Dictionary<string, BC.ResourceRef<Sprite>>();
				foreach( ExitState west in System.Enum.GetValues(typeof(ExitState)) ) {
					foreach( ExitState north in System.Enum.GetValues(typeof(ExitState)) ) {
						foreach( ExitState south in System.Enum.GetValues(typeof(ExitState)) ) {
							foreach( ExitState east in System.Enum.GetValues(typeof(ExitState)) ) {
								AddMinimapSprite(GetIdForRoomSprite(west, north, south, east));
							}
						}
					}
				}
			}
			//increment ref counts to keep all icons loaded while the minimap exists
			foreach( string key in RoomSpritesDictionary.Keys) {
				RoomSpritesDictionary[key].AddRef();
			}

			// The map layer's RectTransform is what panning moves and what rooms and exits are
			// parented to.
			cachedTransform = m_mapLayer.GetComponent<RectTransform>();

			m_objectiveTemplate.SetActive(false);

			Clear();
		}

		/// <summary>
		/// Start runs once the object is first enabled. After registering listeners it hides
		/// itself, so the map stays hidden until ShowMinimap or ShowMinimapPortals is called.
		/// </summary>
		protected override void Start() {
			base.Start();
			playerInput = ReInput.players.GetPlayer(Singleton<BC.GlobalVars>.Instance.currentPlayerId);

			// Entering a room also recenters the view; the other three events only request a
			// refresh.
			Singleton<BC.SimpleEventSystem>.Instance.RegisterEventListener("enterDungeonRoom", OnEnterNewRoom);
			Singleton<BC.SimpleEventSystem>.Instance.RegisterEventListener("roomInfoEvent", OnRoomInfoEvent);
			Singleton<BC.SimpleEventSystem>.Instance.RegisterEventListener("portalUpdated", OnRoomInfoEvent);
			Singleton<BC.SimpleEventSystem>.Instance.RegisterEventListener("postRoomUpdate", OnRoomInfoEvent);
			gameObject.SetActive(false);
			m_dimmer.SetActive(false);
			m_mapLayer.SetActive(false);
		}

		/// <summary>
		/// Releases the references added in Awake and removes the same four listeners registered in
		/// Start.
		/// </summary>
		protected override void OnDestroy() {
			base.OnDestroy();
			//decrement ref counts to release all icons loaded while the minimap exists
			foreach( string key in RoomSpritesDictionary.Keys ) {
				RoomSpritesDictionary[key].Release();
			}

			Singleton<BC.SimpleEventSystem>.Instance.DeregisterEventListener("enterDungeonRoom", OnEnterNewRoom);
			Singleton<BC.SimpleEventSystem>.Instance.DeregisterEventListener("roomInfoEvent", OnRoomInfoEvent);
			Singleton<BC.SimpleEventSystem>.Instance.DeregisterEventListener("portalUpdated", OnRoomInfoEvent);
			Singleton<BC.SimpleEventSystem>.Instance.DeregisterEventListener("postRoomUpdate", OnRoomInfoEvent);
		}

		/// <summary>
		/// Back closes the map unless a pan is in progress.
		/// </summary>
		void OnBackPressed() {
			if( m_isMovingCamera ) return;
			ShowMinimap(false);
		}

		/// <summary>
		/// Destroys the rooms and exits under the map layer and drops the tile lookup, so the next
		/// refresh rebuilds the map from scratch. Destroy takes effect at the end of the frame.
		/// </summary>
		public void Clear() {
			m_minBounds = Vector2.zero;
			m_maxBounds = Vector2.zero;
			foreach( Transform child in m_mapLayer.GetComponentInChildren<Transform>() ) {
				Destroy(child.gameObject);
			}
			if( tileDictionary != null ) {
				tileDictionary.Clear();
				tileDictionary = null;
			}
			m_isMapCreated = false;
		}

		/// <summary>
		/// Showing resets to Normal and marks the map dirty. The map layer itself is activated by
		/// UpdateDungeonMinimap only when tiles exist, while hiding deactivates it directly.
		/// </summary>
		public void ShowMinimap( bool show ) {
			gameObject.SetActive(show);
			if( show ) {
				m_dimmer.SetActive(true);
				m_state = MiniMapState.Normal;
				m_isDirty = true;
			} else {
				m_dimmer.SetActive(false);
				m_mapLayer.SetActive(false);
			}
		}

		/// <summary>
		/// Same as showing the map, but room buttons with active selection portals become
		/// selectable, and selecting one closes the map.
		/// </summary>
		public void ShowMinimapPortals() {
			m_state = MiniMapState.Portals;
			m_dimmer.SetActive(true);
			gameObject.SetActive(true);
			m_isDirty = true;
		}

		public bool IsShown() {
			return gameObject.activeSelf;
		}

		/// <summary>
		/// Cancels any easing back to center. Returns true, which Update stores as
		/// m_isMovingCamera.
		/// </summary>
		public bool ApplyCameraInput(Vector2 controlInput) {
			m_returningToCenter = false;
			m_overrideMinimapInput = controlInput;
			return true;
		}

		/// <summary>
		/// Recomputes the bounds from rooms active in the hierarchy, so hidden rooms do not extend
		/// the pan range, then targets the current room. The default leaves instantMove false, so
		/// the view eases back to the room.
		/// </summary>
		public void ResetMovingCamera( bool instantMove = false ) {
			m_isMovingCamera = false;
			m_returningToCenter = true;
			m_minimapMoveSpeed = cameraMoveMinSpeed;
			m_minBounds = new Vector2(0f, 0f);
			m_maxBounds = new Vector2(0f, 0f);
			foreach( var tile in tileDictionary.Keys ) {
				if( tileDictionary[tile].gameObject.activeInHierarchy ) {
					AddToBounds(ref m_minBounds, ref m_maxBounds, tileDictionary[tile].rectTransform);
				}
			}
			PositionMapAtRoom(GetCurrentDungeonTile());
			m_instantMove = instantMove;
		}

		void PositionMapAtRoom( DungeonLayout.TileData tile ) {
			PositionMapAtRoom(GetRoomForTile(tile));
		}

		/// <summary>
		/// Negating the room's position moves the layer so that room sits at the layer's anchor
		/// point. A null room leaves the target unchanged.
		/// </summary>
		void PositionMapAtRoom( DungeonMiniMapRoom room ) {
			if( room != null ) {
				m_targetPosition = -room.rectTransform.anchoredPosition;
			}
		}

		void OnRoomInfoEvent(BC.GenericContainer data) {
			m_isDirty = true;
		}

		/// <summary>
		/// The dirty flag makes the next Update rebuild, and that rebuild ends with
		/// ResetMovingCamera(true), which snaps the view to the new room.
		/// </summary>
		void OnEnterNewRoom( BC.GenericContainer data ) {
			if( IsShown() ) {
				m_instantMove = true;
				m_isDirty = true;
				ResetMovingCamera();
			}
		}

		// Assumes that bounds and target are in the same coordinate space
		void ClampTargetLocation( ref Vector2 target ) {
			target.x = Mathf.Clamp(target.x, m_minBounds.x, m_maxBounds.x);
			target.y = Mathf.Clamp(target.y, m_minBounds.y, m_maxBounds.y);
		}

		/// <summary>
		/// The order matters: the debug flag is synced first so a toggle triggers a refresh this
		/// frame, the map is refreshed before any movement, and input suppression is reapplied
		/// every frame in debug or portal mode.
		/// </summary>
		void Update() {
			if( m_debug != Singleton<BC.GlobalVars>.Instance.minimapDebug ) {
				m_debug = Singleton<BC.GlobalVars>.Instance.minimapDebug;
				m_isDirty = true;
			}

			if( m_isDirty ) {
				if( UpdateDungeonMinimap() ) {
					m_isDirty = false;
				}
			}

			// No movement is processed until the rooms exist, because the bounds and target depend
			// on them.
			if( m_isMapCreated ) {
				if( m_instantMove ) {
					ClampTargetLocation(ref m_targetPosition);
					cachedTransform.anchoredPosition = m_targetPosition;
					m_instantMove = false;
				} else if( playerInput != null ) {
					float moveX = 0f;
					float moveY = 0f;

					if( m_holdingMouseMove ) {
						// Example: a click at (100,100) with the layer at (0,0), and the pointer
						// now at (130,90), gives a target of (30,-10) before clamping.
						m_targetPosition = m_mapPositionOnClick + (Vector2)Input.mousePosition - m_mouseClickOrigin;
					} else {
						// The axes are read crosswise and passed on as (-horizontal, -vertical),
						// so pushing the stick right moves the layer left and the view pans right.
						moveX = playerInput.GetAxis(RewiredConsts.Action.Camera_Vertical);
						moveY = playerInput.GetAxis(RewiredConsts.Action.Camera_Horizontal);
					}

					// When the stick is released, an active pan ends and the view starts easing
					// back to the current room.
					if( (moveY != 0f) || (moveX != 0f) ) {
						m_isMovingCamera = ApplyCameraInput(new Vector2(-moveY, -moveX));
					} else {
						if( m_isMovingCamera ) {
							ResetMovingCamera();
						}
					}

					// Speed ramps per frame. With the defaults and a full stick (magnitude 1), it
					// grows 50, 58, 66, and so on, reaching the 400 cap after about 44 frames.
					// Below half tilt it drops by 8 per frame toward 50. The offset is the eased
					// move vector times this speed, added to the current layer position each
					// frame.
					if( m_isMovingCamera ) {
						m_targetPosition = cachedTransform.anchoredPosition;
						float inputVel = Mathf.Abs(m_overrideMinimapInput.magnitude);
						if( inputVel < 0.5f ) {
							m_minimapMoveSpeed = Mathf.Max(m_minimapMoveSpeed - cameraMoveAcceleration, cameraMoveMinSpeed);
						} else {
							m_minimapMoveSpeed = Mathf.Min(m_minimapMoveSpeed + (inputVel * cameraMoveAcceleration), cameraMoveMaxSpeed);
						}
						m_minimapMoveVector = Vector2.Lerp(m_minimapMoveVector, m_overrideMinimapInput, Time.unscaledDeltaTime * momentumFalloff);
						m_targetPosition = cachedTransform.anchoredPosition;
						m_targetPosition.x += m_minimapMoveVector.x * m_minimapMoveSpeed;
						m_targetPosition.y += m_minimapMoveVector.y * m_minimapMoveSpeed;
					}
					// Clamping applies to both dragging and stick panning.
					ClampTargetLocation(ref m_targetPosition);

					if( m_holdingMouseMove ) {
						cachedTransform.anchoredPosition = m_targetPosition;
					} else {
						// Each frame the layer closes a fraction of the remaining gap, equal to
						// unscaledDeltaTime times the lerp speed. Unscaled time keeps the easing
						// going even when Time.timeScale is zero.
						float lerpSpeed = m_returningToCenter ? returnLerpSpeed : cameraLerpSpeed;
						if( (cachedTransform.anchoredPosition - m_targetPosition).magnitude > float.Epsilon ) {
							cachedTransform.anchoredPosition = Vector3.Lerp(cachedTransform.anchoredPosition, m_targetPosition, Time.unscaledDeltaTime * lerpSpeed);
						} else {
							// Once within epsilon, the easing back to center ends with an exact
							// snap to the target.
							if( m_returningToCenter ) {
								m_returningToCenter = false; //done returning to center
								cachedTransform.anchoredPosition = m_targetPosition;
							}
						}
					}
				}
			}
			if( m_debug || m_state == MiniMapState.Portals ) {
				Singleton<BC.InputSchemeManager>.Instance.SuppressAllSchemesExcept(BC.InputSchemeType.Default, BC.InputSchemeManager.Layer.Debug);
			}
		}

		GameObject GetRoomPrefabForTile( DungeonLayout.TileData currTile ) {
			return m_defaultRoomPrefab;
		}

		GameObject GetExitPrefabForDirection( ECardinalDirection direction ) {
			switch( direction ) {
			case ECardinalDirection.East:
			case ECardinalDirection.West:
				return m_defaultExit_EW;
			case ECardinalDirection.North:
			case ECardinalDirection.South:
				return m_defaultExit_NS;
			}
			return null;
		}

		/// <summary>
		/// Returns null when there is no layout.
		/// </summary>
		public DungeonLayout.TileData GetCurrentDungeonTile() {
			DungeonLayout layout = DungeonMaster.Instance.GetDungeonLayout();
			if( layout != null ) {
				return layout.GetTileAt(DungeonMaster.Instance.currentDungeon.currRoomLocation);
			}
			return null;
		}

		public DungeonLayout.TileData GetStartingTile() {
			DungeonLayout layout = DungeonMaster.Instance.GetDungeonLayout();
			if( layout != null ) {
				return layout.GetStartTile();
			}
			return null;
		}

		/// <summary>
		/// Returns None when there is no layout; CreateExitsForTile then adds no entrance exit.
		/// </summary>
		public ECardinalDirection GetStartingDirection() {
			DungeonLayout layout = DungeonMaster.Instance.GetDungeonLayout();
			if( layout != null ) {
				return layout.startDirection;
			}
			return ECardinalDirection.None;
		}

		/// <summary>
		/// Orders tiles by length minus width, ascending. Example: a tile at width 2, length 1 has
		/// key -1 and sorts before a tile at 0,0 with key 0. Equal keys return 1, never 0.
		/// </summary>
		int SortFrontToBack( DungeonLayout.TileData a, DungeonLayout.TileData b ) {
			if( -a.tileCoord.width + a.tileCoord.length < -b.tileCoord.width + b.tileCoord.length ) {
				return -1;
			}
			return 1;
		}

		/// <summary>
		/// Dragging is allowed only in Normal mode or while minimap debug is on.
		/// </summary>
		public void OnPointerDown( PointerEventData eventData ) {
			if( m_state == MiniMapState.Normal || Singleton<BC.GlobalVars>.Instance.minimapDebug ) {
				m_holdingMouseMove = true;
				m_isMovingCamera = true;
				m_mouseClickOrigin = eventData.position;
				m_mapPositionOnClick = cachedTransform.anchoredPosition;
			}
		}

		/// <summary>
		/// Releasing ends the drag and starts easing back to the current room.
		/// </summary>
		public void OnPointerUp( PointerEventData eventData ) {
			if( m_holdingMouseMove ) {
				m_holdingMouseMove = false;
				ResetMovingCamera();
			}
		}

		/// <summary>
		/// Returns false only when there are no tiles, which keeps m_isDirty set so Update retries.
		/// Otherwise it refreshes every room, the objectives and the labels, then snaps the view,
		/// and returns true.
		/// </summary>
		bool UpdateDungeonMinimap() {
			List<DungeonLayout.TileData> currTiles = DungeonMaster.Instance.GetCurrentDungeonTiles();
			if( currTiles.Count == 0 ) {
				//no layout, let the GameObject activeness continue to reflect what it should be.
				return false;
			}

			m_mapLayer.SetActive(true);
			// The map and eye animators show whether the dungeon map and treasure map are held.
			mapTool.SetBool("enable", DungeonMaster.Instance.currentDungeon.hasDungeonMap);
			eyeTool.SetBool("enable", DungeonMaster.Instance.currentDungeon.hasTreasureMap);

			DungeonLayout.TileData startTile = GetStartingTile();
			DungeonLayout.TileData currTile = GetCurrentDungeonTile();

			// The rooms are built once. An exit is created only toward a neighbor whose room
			// already exists, so each linked pair gets one exit, made when the second room of the
			// pair is processed.
			if( tileDictionary == null ) {
				tileDictionary = new Dictionary<DungeonLayout.TileData, DungeonMiniMapRoom>();
				foreach( var tile in currTiles ) {
					CreateTile(tile);
					CreateExitsForTile(tile, startTile);
				}

				currTiles.Sort(SortFrontToBack);

				if( !DungeonMaster.Instance.isMicroDungeon ) {
					dungeonNameLabel.gameObject.SetActive(true);
					dungeonNameLabel.text = DungeonMaster.Instance.currentDungeon.dungeonName;
				} else {
					dungeonNameLabel.gameObject.SetActive(false);
				}

				objectiveEntries = new List<GameObject>();

				m_isMapCreated = true;
			}

			// One state per direction, overwritten from each room's exits before that room's
			// sprite id is built.
			Dictionary<ECardinalDirection, ExitState> exitsStatus = new Dictionary<ECardinalDirection, ExitState>();
			foreach( ECardinalDirection direction in System.Enum.GetValues(typeof(ECardinalDirection)) ) {
				exitsStatus.Add(direction, ExitState.None);
			}

			string id = null;

			int numDefinedRooms = 0;
			int numDiscoveredRooms = 0;

			//setup connected exits and update visited state for rooms and exits
			foreach( var tile in tileDictionary.Keys ) {
				++numDefinedRooms;
				DungeonMiniMapRoom room = GetRoomForTile(tile);
				SRoomInfo info = tile.GetRoomInfo();
				// A room is shown if it was visited, if the dungeon map is held, or in debug.
				// Otherwise it is shown, faded, when a room across one of its exits has been
				// visited.
				bool showRoom = m_debug || info.hasBeenVisited || DungeonMaster.Instance.currentDungeon.hasDungeonMap;
				if( info.hasBeenVisited ) {
					++numDiscoveredRooms;
				}
				if( !showRoom ) {
					foreach( var exit in room.exits.Keys ) {
						if( room.exits[exit] != null ) {
							if( room.exits[exit].rooms[exit].tileData.hasBeenVisited ) {
								showRoom = true;
								break;
							}
						}
					}
				}

				// A linked side is drawn open on the sprite. An unlinked side is drawn open only
				// while the room is unvisited and there is no dungeon map, so unexplored rooms do
				// not reveal their walls.
				foreach( var exit in room.exits.Keys ) {
					if( room.exits[exit] != null ) {
						room.exits[exit].SetExitVisible(exit.Flip(), showRoom, info.hasBeenVisited ? VISITED_ALPHA : NOT_VISITED_ALPHA);
						exitsStatus[exit] = ExitState.Exit;
					} else {
						exitsStatus[exit] = (info.hasBeenVisited || DungeonMaster.Instance.currentDungeon.hasDungeonMap) ? ExitState.None : ExitState.Exit;
					}
				}
				// The entrance side of the start room is always drawn open, with both ends of its
				// exit fully opaque. This relies on CreateExitsForTile having stored that exit.
				if( tile == startTile ) {
					ECardinalDirection toStart = GetStartingDirection();
					exitsStatus[toStart] = ExitState.Exit;
					room.exits[toStart].SetExitVisible(toStart, true, 1f);
					room.exits[toStart].SetExitVisible(toStart.Flip(), true, 1f);
				}
				// Hidden rooms skip the rest, so their sprite, icons and button keep the values
				// they last had.
				room.gameObject.SetActive(showRoom);
				if( !showRoom ) {
					continue;
				}

				id = GetIdForRoomSprite(exitsStatus[ECardinalDirection.West], exitsStatus[ECardinalDirection.North], exitsStatus[ECardinalDirection.South], exitsStatus[ECardinalDirection.East]);
				room.SetRoomSprite(GetRoomSprite(id), info.hasBeenVisited ? VISITED_ALPHA : NOT_VISITED_ALPHA);

				room.icons.ClearIcons();

				room.icons.debugName.text = m_debug ? tile.roomName : string.Empty;

				// Enemy icons show the strongest threat: boss over miniboss over normal
				// encounters.
				bool showIcon = DungeonMaster.Instance.currentDungeon.hasTreasureMap || Singleton<BC.GlobalVars>.Instance.showDungeonMapIcons || m_debug;
				if( showIcon ) {
					room.icons.SetVisible(DungeonMiniMapIcon.Boss, info.hasActiveBoss);
					room.icons.SetVisible(DungeonMiniMapIcon.Miniboss, info.hasActiveMiniboss && !info.hasActiveBoss);
					room.icons.SetVisible(DungeonMiniMapIcon.Enemy, info.hasActiveEncounters && !info.hasActiveMiniboss && !info.hasActiveBoss);
					room.icons.SetVisible(DungeonMiniMapIcon.Chest, info.hasUnopenedChests);
					room.icons.SetVisible(DungeonMiniMapIcon.Crafting, info.hasCraftingStation);
					room.icons.SetVisible(DungeonMiniMapIcon.Fishing, info.hasFishingSpot);
					room.icons.SetVisible(DungeonMiniMapIcon.Shrine, info.hasShrines);
					room.icons.SetVisible(DungeonMiniMapIcon.Event, info.hasEvents);
					room.icons.SetVisible(DungeonMiniMapIcon.Lore, info.hasUnclaimedLore);
					room.icons.SetVisible(DungeonMiniMapIcon.Resources, info.hasUnclaimedResources);
					room.icons.SetVisible(DungeonMiniMapIcon.Stairs, info.hasCellar);
					room.icons.SetVisible(DungeonMiniMapIcon.DungeonObjective, info.hasActiveDungeonObjectives);
				}

				// Portal icons need either icon permission or a visit, although PortalOff is not
				// gated. The basic question mark marks unvisited rooms while other icons are
				// hidden.
				bool showPortals = showIcon || info.hasBeenVisited;
				room.icons.SetVisible(DungeonMiniMapIcon.QuestionMarkGold, false);
				room.icons.SetVisible(DungeonMiniMapIcon.PortalOff, (info.hasLinkedPortals && !info.hasActiveLinkedPortals) || (info.hasUnstablePortals && !info.hasActiveUnstablePortals));
				room.icons.SetVisible(DungeonMiniMapIcon.PortalLinked, info.hasActiveLinkedPortals && showPortals);
				room.icons.SetVisible(DungeonMiniMapIcon.PortalUnstable, info.hasActiveUnstablePortals && showPortals);
				room.icons.SetVisible(DungeonMiniMapIcon.TeleportActive, info.hasActiveSelectionPortals && showPortals);
				room.icons.SetVisible(DungeonMiniMapIcon.TeleportInactive, info.hasSelectionPortals && !info.hasActiveSelectionPortals && showPortals);
				room.icons.SetVisible(DungeonMiniMapIcon.QuestionMarkBasic, !info.hasBeenVisited && !showIcon);

				bool isTile = currTile == tile;
				room.isCurrent = isTile;

				// Debug makes every shown room focusable, Portals only those with an active
				// selection portal, and Normal none. The current room takes focus in the first two
				// cases.
				if( Singleton<BC.GlobalVars>.Instance.minimapDebug ) {
					room.button.SetUIEnabled(true);
					room.button.focusable = true;
					if( isTile ) {
						room.button.TakeFocus();
					}
				} else if( m_state == MiniMapState.Portals ) {
					room.button.SetUIEnabled(info.hasActiveSelectionPortals);
					room.button.focusable = info.hasActiveSelectionPortals;
					if( isTile ) {
						room.button.TakeFocus();
					}
				} else {
					room.button.SetUIEnabled(false);
					room.button.focusable = false;
				}
				room.button.selected = false;
			}

			// Only unlocked objectives of this dungeon are listed. Entries are appended until they
			// match the objective count, their text is written once at creation, and their check
			// marks are refreshed on each call.
			if( !DungeonMaster.Instance.isMicroDungeon ) {
				string currDungeonId = DungeonMaster.Instance.currentDungeon.dungeonId;
				var objectives = ObjectiveRecord.All.FindAll((ObjectiveRecord r) => {
					return r.type == ObjectiveRecord.ObjectiveType.Dungeon
						&& r.dungeonId == currDungeonId
						&& Singleton<GameState>.Instance.GetObjectiveState(r.id) != ObjectiveRecord.State.Locked;
				});
				while( objectiveEntries.Count < objectives.Count ) {
					int newIndex = objectiveEntries.Count;
					GameObject newEntry = Instantiate(m_objectiveTemplate, m_objectiveTemplate.transform.parent);
					newEntry.FindChildByName("TextMeshPro_ObjectiveText", true).GetComponent<TextMeshProUGUI>().text = objectives[newIndex].description;
					newEntry.SetActive(true);
					objectiveEntries.Add(newEntry);
				}
				for( int i = 0; i < objectiveEntries.Count; ++i ) {
					ObjectiveRecord.State state = Singleton<GameState>.Instance.GetObjectiveState(objectives[i].id);
					objectiveEntries[i].FindChildByName("CheckEmpty", true).SetActive(state == ObjectiveRecord.State.Active);
					objectiveEntries[i].FindChildByName("CheckFilled", true).SetActive(state == ObjectiveRecord.State.Complete);
				}
				dungeonObjectivesObj.SetActive(objectives.Count > 0);

				discoveredLabel.gameObject.SetActive(true);
				// Integer percent, truncated: 7 discovered of 9 gives 700 / 9 = 77.
				discoveredLabel.text = discoveredLocStr.Format((numDiscoveredRooms * 100) / numDefinedRooms);
			} else {
				dungeonObjectivesObj.SetActive(false);
				discoveredLabel.gameObject.SetActive(false);
			}

			// The UI root takes focus only when rooms can be selected, that is, in debug or portal
			// mode.
			uiRoot.focusable = Singleton<BC.GlobalVars>.Instance.minimapDebug || m_state == MiniMapState.Portals;

			if( Singleton<BC.GlobalVars>.Instance.debugMapRoomName ) {
				debugRoomName.gameObject.SetActive(true);
				debugRoomName.text = string.Format("{0}  ---  {1}", DungeonMaster.Instance.currentDungeon.dungeonId, currTile.roomName);
			} else {
				debugRoomName.gameObject.SetActive(false);
			}
			// Bounds are recomputed after room visibility is settled, and the view snaps to the
			// current room.
			ResetMovingCamera(true);
			return true;
		}

		bool RoomExistsForTile( DungeonLayout.TileData currTile ) {
			return tileDictionary.ContainsKey(currTile);
		}

		/// <summary>
		/// Null and already-mapped tiles are skipped. Positions use a diagonal grid with a step of
		/// 0.75 times the room size. Example: for a 100 by 60 room at width 2, length 1, x = (2 +
		/// 1) * 100 * 0.75 = 225 and y = (1 - 2) * 60 * 0.75 = -45.
		/// </summary>
		void CreateTile( DungeonLayout.TileData currTile ) {
			if( currTile == null ) {
				return;
			}
			if( !RoomExistsForTile(currTile) ) {
				GameObject newTileGO = Instantiate(GetRoomPrefabForTile(currTile), cachedTransform, false);
				DungeonMiniMapRoom newTile = newTileGO.AddComponent<DungeonMiniMapRoom>();
				DungeonMiniMapRoomIcons newIcons = Instantiate(m_roomIconsPrefab, newTile.rectTransform, false);
				newTile.icons = newIcons;
				// Focusing a room pans the view to it, and selecting it runs the debug or portal
				// action.
				newTile.button.onFocused.AddListener(() => {
					OnRoomFocused(newTile);
				});
				newTile.button.onSelected.AddListener(() => {
					OnRoomSelected(newTile);
				});
				uiRoot.AddToChildList(newTile.button);
				newTile.rectTransform.localScale = Vector3.one;
				Vector2 createPosition = new Vector2();
				createPosition.x = (currTile.tileCoord.width + currTile.tileCoord.length) * newTile.rectTransform.rect.width * 0.75f;
				createPosition.y = currTile.tileCoord.width * -newTile.rectTransform.rect.height * 0.75f + currTile.tileCoord.length * newTile.rectTransform.rect.height * 0.75f;
				newTile.rectTransform.anchoredPosition = createPosition;
				newTile.SetTile(currTile);
				tileDictionary.Add(currTile, newTile);
			}
		}

		void OnRoomFocused( DungeonMiniMapRoom room ) {
			PositionMapAtRoom(room);
		}

		/// <summary>
		/// The button is deselected at once. In debug, unless a room is loading, it logs the tile's
		/// details and enters the dungeon at that tile. In portal mode it reports a tile other than
		/// the current one and closes the map either way.
		/// </summary>
		void OnRoomSelected( DungeonMiniMapRoom room ) {
			room.button.selected = false;
			if( Singleton<BC.GlobalVars>.Instance.minimapDebug ) {
				if( DungeonMaster.Instance.isLoadingRoom == false && room.tileData != null ) {
					string debugString = "TILE INFO: " + room.tileData.roomName;
					debugString += "\nBranch Depth: " + room.tileData.branchDepth;
					debugString += "\nBranch Dir: " + room.tileData.branchDir;
					debugString += "\nDist from start: " + room.tileData.distanceFromStartTile;
					debugString += "\nEncounter difficulty factor: " + room.tileData.encounterDifficultyFactor;
					debugString += "\nVisited: " + room.tileData.hasBeenVisited;
					debugString += "\nNum active bosses: " + room.tileData.numActiveBossEncounters;
					debugString += "\nNum active minibosses: " + room.tileData.numActiveMinibossEncounters;
					debugString += "\nNum active encounters: " + room.tileData.numActiveNormalEncounters;
					debugString += "\nNum shrines: " + room.tileData.numShrines;
					debugString += "\nNum events: " + room.tileData.numEvents;
					debugString += "\nNum unclaimed lore: " + room.tileData.numUnclaimedLore;
					debugString += "\nNum unclaimed resources: " + room.tileData.numUnclaimedResources;
					debugString += "\nNum unopened chests: " + room.tileData.numUnopenedChests;

					debugString += "\nNeighbor tiles: ";

					foreach( var neighbor in room.tileData.neighborTiles ) {
						debugString += neighbor.roomName + ", ";
					}

					Debug.Log(room.tileData.roomName + " pressed");
					Debug.Log(debugString);
					DungeonMaster.Instance.EnterDungeon(room.tileData.tileCoord, LoadSceneMode.Additive);
				}
			} else if( m_state == MiniMapState.Portals ) {
				if( room.tileData != GetCurrentDungeonTile() ) {
					onTileSelected.Invoke(room.tileData);
				}
				ShowMinimap(false);
			}
		}

		/// <summary>
		/// Tiles sharing a width are North or South by length, and tiles sharing a length are East
		/// or West by width. Equal coordinates give South, and tiles that differ in both give None.
		/// </summary>
		ECardinalDirection GetDirectionToNeighbor( DungeonLayout.TileData from, DungeonLayout.TileData to ) {
			if( from.tileCoord.width == to.tileCoord.width ) {
				if( from.tileCoord.length < to.tileCoord.length ) {
					return ECardinalDirection.North;
				} else {
					return ECardinalDirection.South;
				}
			}
			if( from.tileCoord.length == to.tileCoord.length ) {
				if( from.tileCoord.width < to.tileCoord.width ) {
					return ECardinalDirection.East;
				} else {
					return ECardinalDirection.West;
				}
			}
			return ECardinalDirection.None;
		}

		/// <summary>
		/// Each exit sits at the midpoint between the two rooms and is linked both ways: each room
		/// stores the exit under the direction toward the other, and the exit stores each room
		/// under the direction leading to it.
		/// </summary>
		void CreateExitsForTile( DungeonLayout.TileData currTile, DungeonLayout.TileData startingTile ) {
			if( currTile == null ) {
				return;
			}
			DungeonMiniMapRoom room = GetRoomForTile(currTile);
			foreach( var neighbor in currTile.neighborTiles ) {
				DungeonMiniMapRoom neighborRoom = GetRoomForTile(neighbor);
				if( neighborRoom != null ) {
					ECardinalDirection currToNeighbor = GetDirectionToNeighbor(currTile, neighbor);
					ECardinalDirection neighborToCurr = currToNeighbor.Flip();
					GameObject newTileGO = Instantiate(GetExitPrefabForDirection(currToNeighbor), cachedTransform, false);
					DungeonMiniMapExit newTile = newTileGO.AddComponent<DungeonMiniMapExit>();
					newTile.rectTransform.localScale = Vector3.one;
					Vector2 checkPosition = (room.rectTransform.anchoredPosition - neighborRoom.rectTransform.anchoredPosition) * 0.5f;
					Vector2 createPosition = neighborRoom.rectTransform.anchoredPosition + checkPosition;
					newTile.rectTransform.anchoredPosition = createPosition;
					neighborRoom.exits[neighborToCurr] = newTile;
					newTile.rooms[currToNeighbor] = neighborRoom;
					room.exits[currToNeighbor] = newTile;
					newTile.rooms[neighborToCurr] = room;
				}
			}

			// The entrance exit sits halfway between the start room and the grid cell one step in
			// the start direction, matching the offsets in CreateTile. Only the start room is
			// linked to it.
			if( currTile == startingTile ) {
				ECardinalDirection startDir = GetStartingDirection();
				if( startDir != ECardinalDirection.None ) {
					GameObject newTileGO = Instantiate(GetExitPrefabForDirection(startDir), cachedTransform, false);
					DungeonMiniMapExit newTile = newTileGO.AddComponent<DungeonMiniMapExit>();
					newTile.rectTransform.localScale = Vector3.one;
					Vector2 startPos = Vector2.zero;
					switch( startDir ) {
					case ECardinalDirection.South:
						startPos = room.rectTransform.anchoredPosition - new Vector2(room.rectTransform.rect.width * 0.75f, room.rectTransform.rect.height * 0.75f);
						break;
					case ECardinalDirection.West:
						startPos = room.rectTransform.anchoredPosition - new Vector2(room.rectTransform.rect.width * 0.75f, -room.rectTransform.rect.height * 0.75f);
						break;
					case ECardinalDirection.East:
						startPos = room.rectTransform.anchoredPosition - new Vector2(-room.rectTransform.rect.width * 0.75f, room.rectTransform.rect.height * 0.75f);
						break;
					case ECardinalDirection.North:
						startPos = room.rectTransform.anchoredPosition - new Vector2(-room.rectTransform.rect.width * 0.75f, -room.rectTransform.rect.height * 0.75f);
						break;
					}

					Vector2 checkPosition = (room.rectTransform.anchoredPosition - startPos) * 0.5f;
					Vector2 createPosition = startPos + checkPosition;
					newTile.rectTransform.anchoredPosition = createPosition;
					room.exits[startDir] = newTile;
					newTile.rooms[startDir.Flip()] = room;
				}
			}

		}

		/// <summary>
		/// Returns null for a null or unmapped tile.
		/// </summary>
		DungeonMiniMapRoom GetRoomForTile( DungeonLayout.TileData currTile ) {
			if( currTile == null ) {
				return null;
			}
			if( RoomExistsForTile(currTile) ) {
				return tileDictionary[currTile];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Widens the bounds to cover this room's clamp span. Example: with a 1000-wide layer and a
		/// 100-wide room at x = 225, xMin = -500 - 225 + 50 = -675 and xMax = 500 - 225 - 50 = 225.
		/// The bounds only grow, starting from the values passed in.
		/// </summary>
		void AddToBounds( ref Vector2 minBounds, ref Vector2 maxBounds, RectTransform addedRectTransform ) {
			float xMin = -cachedTransform.rect.width * 0.5f - addedRectTransform.anchoredPosition.x + addedRectTransform.rect.width * 0.5f;
			float yMin = -cachedTransform.rect.height * 0.5f - addedRectTransform.anchoredPosition.y + addedRectTransform.rect.height * 0.5f;
			float xMax = cachedTransform.rect.width * 0.5f - addedRectTransform.anchoredPosition.x - addedRectTransform.rect.width * 0.5f;
			float yMax = cachedTransform.rect.height * 0.5f - addedRectTransform.anchoredPosition.y - addedRectTransform.rect.height * 0.5f;
			if( xMin < minBounds.x ) {
				minBounds.x = xMin;
			}
			if( yMin < minBounds.y ) {
				minBounds.y = yMin;
			}
			if( xMax > maxBounds.x ) {
				maxBounds.x = xMax;
			}
			if( yMax > maxBounds.y ) {
				maxBounds.y = yMax;
			}
		}

		enum MiniMapState {
			Normal = 0,
			Portals
		}
	}
}
