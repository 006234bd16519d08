/*
 * Draws a debug minimap of the current dungeon layout with immediate-mode GUI, and loads a room
 * when its tile is clicked. Update polls DungeonMaster for the current dungeon every frame. OnGUI
 * then walks every used tile, draws connector strips between tiles whose exits match, and draws
 * each tile as a labelled clickable box. It finishes by redrawing the current room in green on
 * top. All boxes go through drawQuad, which recolours one shared static 1x1 texture and style
 * created in Start, so Start must run before anything is drawn.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;

namespace BCDungeon
{
    public class DebugDungeonMapUI : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; drawQuad sets its background to s_texture before every box.
        /// </summary>
        private static GUIStyle s_rectStyle;

        /// <summary>
        /// Stays null until DungeonMaster exists, and drawDungeonMinimap returns early while it is
        /// null.
        /// </summary>
        private Dungeon currentDungeon { get; set; }
        private Transform cachedTransform { get; set; }
        private CanvasScaler parentCanvasScaler { get; set; }

        private void Start()
        {
            cachedTransform = transform;
            // Only whether this component exists matters: when present, drawing is scaled by
            // screen size relative to 1920x1080.
            parentCanvasScaler = cachedTransform.parent.GetComponent<CanvasScaler>();

            // The texture and style are static, so they are created once and reused by every
            // instance.
            if (s_texture == null)
            {
                s_texture = new Texture2D(1, 1);
            }

            if (s_rectStyle == null)
            {
                s_rectStyle = new GUIStyle();
            }
        }

        private void Update()
        {
            if (DungeonMaster.Instance != null)
            {
                //get the current dungeon so we can see the layout and stuff
                currentDungeon = DungeonMaster.Instance.currentDungeon;
            }
        }

        private void OnGUI()
        {
            drawDungeonMinimap();
        }

        /// <summary>
        /// Draws a small minimap representing all the room tiles. current location is it's own color.
        /// </summary>
        private void drawDungeonMinimap()
        {
            // if there is no dungeon then return
            if (BattleChasersApplication.Instance.initComplete == false || currentDungeon == null)
                return;

            DungeonLayout dungeonLayout = currentDungeon.dungeonLayout;
            // Nothing is drawn until the layout reports that its tile data is initialized.
            if (dungeonLayout != null && dungeonLayout.IsDataInitialized)
            {
                Color roomColor = new Color(0.7f, 0.7f, 0.7f, 0.75f);//gray
                Color currentRoomColor = new Color(0f, 1.0f, 0.2f, 0.75f);//bright green

                int dungeonWidth = dungeonLayout.dungeonWidth;
                int dungeonLength = dungeonLayout.dungeonLength;

                Vector3 scaleFactor = new Vector3(1, 1, 1);
                if (parentCanvasScaler != null)
                {
                    // For example, a 3840x2160 screen gives a scale of (2, 2), so a 60 px tile
                    // covers 120 screen pixels.
                    scaleFactor.x = UnityEngine.Screen.width / 1920f;
                    scaleFactor.y = UnityEngine.Screen.height / 1080f;
                }

                //have 60px square tiles. will always be bottom left 
                int shiftXOrigin = -60 * dungeonWidth / 2;
                // GUI.matrix puts the origin at screen centre, so these integer offsets position
                // the grid around it. With dungeonWidth 4 and dungeonLength 4 they are -120 and
                // 60.
                int shiftZOrigin = 30 * dungeonLength / 2;
                for (int mapLength = 0; mapLength < dungeonLength; mapLength++)
                {
                    for (int mapWidth = 0; mapWidth < dungeonWidth; mapWidth++)
                    {
                        //get info about the tile
                        DungeonLayout.TileData tileData = dungeonLayout.GetTileAt(mapWidth, mapLength);
                        // Unused grid cells get no box and no connectors.
                        if (tileData.isUsed == false)
                            continue;

                        // find tile width and length, shift for screen offset
                        int tileWidth = shiftXOrigin + (tileData.tileCoord.width * 2 * 60);
                        // Tiles sit 120 px apart (2 * 60), which leaves a 60 px gap for
                        // connectors. Length is subtracted, so larger length coordinates draw
                        // higher on screen. Coord (1, 2) with origins -120 and 60 lands at (0,
                        // -180).
                        int tileLength = shiftZOrigin - (tileData.tileCoord.length * 2 * 60);

                        //draw the connections using the exit flags on the tiles
                        int exitFlags = tileData.requiredExitDirFlags;
                        // will check each direction 
                        int numExitDirs = 4;
                        // Indices 0 and 1 are treated as one axis and 2 and 3 as the other by the
                        // rect maths below.
                        for (int j = 0; j < numExitDirs; j++)
                        {
                            ECardinalDirection dir = (ECardinalDirection)j;
                            int flag = DungeonLayout.GetFlagForDir(dir);
                            // Directions without an exit flag on this tile get no connector.
                            if ((flag & exitFlags) == 0)
                                continue;

                            DungeonLayout.TileData neighbor = dungeonLayout.GetNextTileInDirection(tileData, dir);
                            if (neighbor == null || neighbor.isUsed == false)
                                continue;


                            ECardinalDirection opposite = ExtensionMethods.Flip(dir);
                            // A link is drawn only when the neighbour has the matching exit back,
                            // so one-sided exits show nothing. Each valid link is drawn twice,
                            // once from each end.
                            if ((neighbor.requiredExitDirFlags & DungeonLayout.GetFlagForDir(opposite)) == 0)
                                continue;

                            // get new width and length for the neighbor
                            int neighborTileWidth = shiftXOrigin + (neighbor.tileCoord.width * 2 * 60);
                            int neighborTileLength = shiftZOrigin - (neighbor.tileCoord.length * 2 * 60);

                            // For j 0 or 1 the connector is a 1x60 vertical line at the tile's x
                            // centre, starting at the midpoint of the two tiles' y values. With
                            // tile y 0 and neighbour y -120 it spans -60 to 0, which fills the gap
                            // exactly. For j 2 or 3 it is a 60x1 horizontal line, placed the same
                            // way on x.
                            int width = j > 1 ? (neighborTileWidth + tileWidth) / 2 : tileWidth + 30;
                            int length = j < 2 ? (neighborTileLength + tileLength) / 2 : tileLength + 30;
                            int sizeW = j > 1 ? 60 : 1;
                            int sizeL = j < 2 ? 60 : 1;

                            // Passing null tileData keeps the gray colour and adds no button.
                            drawQuad(new Rect(width, length, sizeW, sizeL), roomColor, scaleFactor, null);
                        }

                        //draw the quad
                        drawQuad(new Rect(tileWidth, tileLength, 60, 60), roomColor, scaleFactor, tileData);
                    }
                }

                //get the current room's tile
                var currentTile = dungeonLayout.GetTileAt(currentDungeon.currRoomLocation);

                //draw the current room tile by itself after all others
                drawQuad(new Rect(
                    shiftXOrigin + (currentTile.tileCoord.width * 2 * 60),
                    shiftZOrigin - (currentTile.tileCoord.length * 2 * 60),
                    61,
                    61),
                    currentRoomColor, scaleFactor, currentTile);
            }
        }

        /// <summary>
        /// Custom function for drawing quads with a specified color.
        /// </summary>
        private void drawQuad(Rect position, Color color, Vector3 scale, DungeonLayout.TileData tileData)
        {
            // Boxes are coloured by branch depth, except the current room, which keeps the colour
            // passed in. Depths above 3 also keep the passed colour.
            if (tileData != null && tileData != currentDungeon.dungeonLayout.GetTileAt(currentDungeon.currRoomLocation))
            {
                switch (tileData.branchDepth)
                {
                    case 0: color = Color.red; break;
                    case 1: color = Color.yellow; break;
                    case 2: color = Color.white; break;
                    case 3: color = Color.cyan; break;
                    default: break;
                }
            }

            // The single shared texture is recoloured and applied again for every box, before that
            // box is drawn.
            s_texture.SetPixel(0, 0, color);
            s_texture.Apply();

            s_rectStyle.normal.background = s_texture;

            // The matrix puts the origin at screen centre, takes rotation from this object's local
            // rotation and scale from scaleFactor. Every Rect is therefore centre-relative, and
            // the matrix stays set after this call.
            GUI.matrix = Matrix4x4.TRS(new Vector3(0, 0, 0) { x = Screen.width / 2, y = Screen.height / 2 }, cachedTransform.localRotation, scale);
            GUI.Box(position, GUIContent.none, s_rectStyle);

            if (tileData != null)
            {
                // This changes the shared GUI skin, so it affects every button drawn with that
                // skin.
                GUI.skin.button.wordWrap = true;

                // The label shows the distance from the start tile above the room name.
                string buttonLabel = tileData.distanceFromStartTile.ToString() + "\n" + tileData.roomName;
                // Clicks are ignored while a room is loading. Otherwise the clicked room is loaded
                // additively.
                if (GUI.Button(position, buttonLabel) && DungeonMaster.Instance.isLoadingRoom == false)
                {
                    Debug.Log(tileData.roomName + " pressed");
                    DungeonMaster.Instance.EnterDungeon(tileData.tileCoord, UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
            }
        }

        /// <summary>
        /// Created lazily in Start, not here.
        /// </summary>
        private static Texture2D s_texture = null;
    }
}
