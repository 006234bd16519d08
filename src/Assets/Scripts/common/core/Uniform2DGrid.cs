/*
 * Buckets objects of type T into a fixed grid over the world XZ plane and tracks which cells the
 * camera sees. Init sizes the cells from the camera's ground footprint, which is found by
 * raycasting two frustum corners, so that a chosen number of cells spans the view. Once the camera
 * has moved far enough, Update collects the cells in that footprint into one of two alternating
 * result lists. It then compares each cell's queryId with queryCount to call OnCellResultAdded for
 * cells newly in view and OnCellResultRemoved for cells that left.
 */
using System.Collections.Generic;
using UnityEngine;


namespace BC
{
    public class Uniform2DGrid< T >
    {
        public class GridCell
        {
            /// <summary>
            /// Tag from the latest Update that saw this cell: a cell is active while queryId &gt;=
            /// queryCount, and -1 starts it inactive.
            /// </summary>
            public int queryId = -1;

            public List< T > objects
            {
                get;
                set;
            }
        }


        public class VisibleCells
        {
            /// <summary>
            /// Count of valid entries in cells; the list is reused, so slots past numResults are
            /// stale.
            /// </summary>
            public int numResults;

            public List< GridCell > cells
            {
                get;
                set;
            }
        }

        protected GridCell[] grid
        {
            get;
            set;
        }


        protected Transform cameraTransform
        {
            get;
            set;
        }


        protected Camera camera
        {
            get;
            set;
        }


        protected Vector3 offset
        {
            get;
            set;
        }


        protected Vector3 lastQueryPos
        {
            get;
            set;
        }


        protected LayerMask cameraCullLayerMask
        {
            get;
            set;
        }


        protected int queryCount
        {
            get;
            set;
        }


        // the world size only
        public float width
        {
            get; protected set;
        }


        public float height
        {
            get; protected set;
        }


        protected float invCellWidth
        {
            get;
            set;
        }


        protected float invCellHeight
        {
            get;
            set;
        }


        // based on the world bounds
        public int numCellsWidth
        {
            get; protected set;
        }


        public int numCellsHeight
        {
            get; protected set;
        }


        /// <summary>
        /// Squared distance: the camera must move 6 units (6*6 = 36) before Update recomputes
        /// visibility.
        /// </summary>
        public float cameraMoveDistSqToRetest = 36f;


        /// <summary>
        /// Swapped each Update, so one buffer keeps the previous visible set while the other is
        /// filled; the removal pass needs both.
        /// </summary>
        protected VisibleCells[] results = new VisibleCells[2];
        private int              currentResultsIdx = 0;

        // the actual culled dimensions
        protected Vector3        minBoundOffset;
        protected Vector3        maxBoundOffset;


        public bool isInit
        {
            get;
            protected set;
        }


        public void Init( float _width, float _height, float _minX, float _minY, Camera _camera, float _visibleCellsWidth, float _visibleCellsHeight )
        {
            // things that cull layers
            string[] layers = new string[] { "Ground", "Obstacles", "VisualObstacles", "Default", "NavMesh" };
            cameraCullLayerMask = LayerMask.GetMask( layers );

            // Must be set before the frustum raycasts below, which read camera and
            // cameraCullLayerMask.
            camera          = _camera;
            cameraTransform = camera.transform;

            // max dimension of tiles on screen (not a culling thing)
            GetMinMaxViewFrustumOnMap( out minBoundOffset, out maxBoundOffset );
            Vector3 worldCoordSpan = maxBoundOffset - minBoundOffset;

            width   = _width;
            height  = _height;
            offset  = new Vector3( _minX, 0f, _minY );

            // cache this since we use it a ton and its key to quantizing things
            invCellWidth  = 1f / ( worldCoordSpan.x / _visibleCellsWidth );
            // Cell size is the view span divided by the requested visible cell count. Example: a
            // span.x of 60 with _visibleCellsWidth 5 gives 12-unit cells, so invCellWidth is 1/12.
            invCellHeight = 1f / ( worldCoordSpan.z / _visibleCellsHeight );

            // Rounded up so a partial cell covers the far edge: a width of 100 with 12-unit cells
            // gives ceil(8.33) = 9 columns.
            numCellsWidth  = Mathf.CeilToInt( width * invCellWidth );
            numCellsHeight = Mathf.CeilToInt( height * invCellHeight );

            grid = new GridCell[ numCellsWidth * numCellsHeight ];

            // Initial list capacity is the visible counts rounded up, plus one row and two
            // columns. Example: 5 wide and 3 high gives (3+1)*(5+2) = 28.
            int expectedResults = ( int ) ( ( Mathf.Ceil( _visibleCellsHeight ) + 1 ) * ( Mathf.Ceil( _visibleCellsWidth ) + 2 ) );
            results[ 0 ] = new VisibleCells();
            results[ 1 ] = new VisibleCells();
            results[ 0 ].cells = new List< GridCell >();
            results[ 1 ].cells = new List< GridCell >();

            results[ 0 ].cells.Capacity = expectedResults;
            results[ 1 ].cells.Capacity = expectedResults;
            isInit = true;
        }


        // simple, straight insert in to a grid, matching a position to a cell
        public virtual void Insert( T _objType, Vector3 pos )
        {
            GridCell cell = GetGridCellAt( pos );
            if ( cell == null )
                return;

            Insert( _objType, cell );
        }


        public virtual void Insert( T _objType, GridCell cell )
        {
            if ( cell.objects == null )
            {
                cell.objects = new List< T >();
            }

            if ( !cell.objects.Contains( _objType ) )
                cell.objects.Add( _objType );

            // Any change to a cell's contents discards the cached visibility; see ClearResults.
            ClearResults();
        }


        /// <summary>
        /// The cell is found from pos, so pos must map to the cell used at insert; otherwise the
        /// object is not found and false is returned.
        /// </summary>
        public virtual bool Remove( T _objType, Vector3 pos )
        {
            GridCell cell     = GetGridCellAt( pos );
            if ( cell != null && cell.objects != null && cell.objects.Contains( _objType ) )
            {
                ClearResults();
                cell.objects.Remove( _objType );
                return true;
            }

            return false;
        }


        public void ClearResults()
        {
            // Zeroing both counts drops the previous set, so no OnCellResultRemoved fires for it.
            // The infinite position forces the next Update past the movement check. Bumping
            // queryCount makes every cell read inactive, so the cells still in view get
            // OnCellResultAdded again.
            results[ 0 ].numResults = 0;
            results[ 1 ].numResults = 0;
            lastQueryPos = new Vector3( Mathf.NegativeInfinity, Mathf.NegativeInfinity, Mathf.NegativeInfinity );

            ++queryCount;
        }


        public void Reset()
        {
            // Drops all cells and their objects but keeps the dimensions set by Init; results and
            // queryCount are untouched.
            grid = new GridCell[ numCellsWidth * numCellsHeight ];
        }


        public GridCell GetGridCellAt( Vector3 pos )
        {
            // just clamp buyt
            int cellCoordX = Mathf.Max( 0, ( int ) ( ( pos[ 0 ] - offset.x ) * invCellWidth ) );
            int cellCoordY = Mathf.Max( 0, ( int ) ( ( pos[ 2 ] - offset.z ) * invCellHeight ) );

            // Offsets below the origin clamp to cell 0, and positions past the far edge get null
            // from the overload below. Example: with origin x 0 and 12-unit cells, x = 30 maps to
            // column 2 and x = -5 maps to column 0.
            return GetGridCellAt( cellCoordX, cellCoordY );
        }


        public GridCell GetGridCellAt( int xCoord, int yCoord )
        {
            // just be safe
            if ( yCoord >= numCellsHeight || xCoord >= numCellsWidth )
            {
                return null;
            }

            // Row-major index: with 9 columns, cell (2, 3) is slot 3*9+2 = 29; a missing slot is
            // created on first access.
            int idx = yCoord * numCellsWidth + xCoord;
            if ( grid[ idx ] == null )
            {
                grid[ idx ] = new GridCell();
            }

            return grid[ idx ];
        }


        protected virtual void GetMinMaxViewFrustumOnMap( out Vector3 min, out Vector3 max )
        {
            Transform camTransform = camera.transform;
            Vector3 rayOrigin = camTransform.position;
            Vector3[ ] corners = new Vector3[ 4 ];
            // Far-plane corners in camera space; corner 0 (bottom-left) and corner 2 (top-right)
            // serve as the opposite ends of the footprint.
            camera.CalculateFrustumCorners( new Rect( 0, 0, 1, 1 ), camera.farClipPlane, Camera.MonoOrStereoscopicEye.Mono, corners );

            // these need to be transformed to the world by the camera
            corners[ 0 ] = camTransform.TransformVector( corners[ 0 ] );
            corners[ 2 ] = camTransform.TransformVector( corners[ 2 ] );

            RaycastHit hit;
            // Each ray runs from the camera through a corner, and only the layers in
            // cameraCullLayerMask can stop it.
            Physics.Raycast( rayOrigin, corners[ 0 ], out hit, Mathf.Infinity, cameraCullLayerMask );
            min = hit.point;

            Physics.Raycast( rayOrigin, corners[ 2 ], out hit, Mathf.Infinity, cameraCullLayerMask );
            max = hit.point;
            return;
        }


        protected virtual void GetViewBoundaryCoordinates( Vector3 minBound, 
                                          Vector3 maxBound, 
                                          out int minX,
                                          out int maxX,
                                          out int minY,
                                          out int maxY )
        {
            // Reads the fields that Update refreshes just before this call, made relative to the
            // grid origin.
            Vector3 minBoundOffset2 = minBoundOffset - offset;
            Vector3 maxBoundOffset2 = maxBoundOffset - offset;

            minX = Mathf.Max( 0, Mathf.FloorToInt( minBoundOffset2.x * invCellWidth ) );
            minY = Mathf.Max( 0, Mathf.FloorToInt( minBoundOffset2.z * invCellHeight ) );

            // The max bound is exclusive and both ends are clamped to the grid. Example: with
            // 12-unit cells, an x range of 25 to 85 gives floor 2.08 = 2 and ceil 7.08 = 8, so
            // columns 2 through 7.
            maxX = Mathf.Min( numCellsWidth, Mathf.CeilToInt( maxBoundOffset2.x * invCellWidth ) );
            maxY = Mathf.Min( numCellsHeight, Mathf.CeilToInt( maxBoundOffset2.z * invCellHeight ) );
        }


        public virtual void Update()
        {
            Vector3 cameraPos = cameraTransform.position;

            // camera moved far enough?
            if ( !Singleton< GlobalVars >.Instance.gridDebugEnabled )
            {
                // let this get broken by grid debug
                if ( ( cameraPos - lastQueryPos ).sqrMagnitude < cameraMoveDistSqToRetest )
                {
                    // Skipped while the camera is within 6 units of the last query, unless grid
                    // debug forces a rescan every frame.
                    return;
                }
            }

            lastQueryPos = cameraPos;

            VisibleCells oldResults = results[ currentResultsIdx ];
            VisibleCells newResults = results[ currentResultsIdx ^ 1 ];
            currentResultsIdx ^= 1;

            GetMinMaxViewFrustumOnMap( out minBoundOffset, out maxBoundOffset );

            int minX, maxX, minY, maxY;
            GetViewBoundaryCoordinates( minBoundOffset, maxBoundOffset, out minX, out maxX, out minY, out maxY );

            Vector3 currentCameraPos = cameraTransform.position;

            // Old list slots are overwritten first, so the list grows only when a view needs more
            // cells than any earlier view.
            newResults.numResults = 0;
            // get the cells that are visible and put them in the result set
            for ( int idxY = minY; idxY < maxY; ++idxY )
            {
                for ( int idxX = minX; idxX < maxX; ++idxX )
                {
                    GridCell cell = GetGridCellAt( idxX, idxY );
                    if ( cell != null )
                    {
                        if ( newResults.numResults < newResults.cells.Count )
                        {
                            newResults.cells[ newResults.numResults++ ] = cell;
                        }
                        else
                        {
                            newResults.cells.Add( cell );
                            newResults.numResults++;
                        }
                    }
                }
            }

            // mark results that are active and call event on newly found results
            // querty id will be kept, but next time we dont add these objecvts
            for ( int i = 0; i < newResults.numResults; ++i )
            {
                GridCell result = newResults.cells[ i ];
                // A cell that was not in the previous set has queryId below queryCount and is
                // reported as added; it is then tagged queryCount + 1. Example: with queryCount 4,
                // cells seen last time hold 4 and new ones hold 3 or -1.
                if ( result != null && result.queryId < queryCount )
                {
                    OnCellResultAdded( result );
                }

                // avoid updating deactivated cells that match active cells for deactivation pass
                result.queryId = queryCount + 1;
            }

            // now, increment so all inactive cells are easy to detect
            // update on inactive results that aren't the new set
            ++queryCount;

            // After the increment, cells tagged in this pass equal queryCount, while cells that
            // left view still hold one less, so only those trigger OnCellResultRemoved. Example:
            // queryCount goes from 4 to 5, the new set holds 5 and a departed cell holds 4.
            for ( int i = 0; i < oldResults.numResults; ++i )
            {
                GridCell result = oldResults.cells[ i ];
                if ( result != null && result.queryId < queryCount )
                {
                    OnCellResultRemoved( result );
                }
            }
        }


        protected bool IsCellActive( GridCell cell )
        {
            // True only for cells tagged by the latest Update; ClearResults makes every cell
            // inactive until the next Update.
            return cell.queryId >= queryCount;
        }


        public bool IsPositionActive( Vector3 pos )
        {
            // early out if we haven't initialized
            if (!isInit || !Singleton<GlobalVars>.Instance.dungeonGridEnabled)
            {
                // Every position counts as active before Init, or when grid culling is switched
                // off globally.
                return true;
            }

            GridCell cell = GetGridCellAt( pos );
            // Positions past the far edge get no cell and so read as inactive.
            return cell != null && IsCellActive( cell );
        }


        protected virtual void OnCellResultAdded( GridCell cell )
        {
        }


        protected virtual void OnCellResultRemoved( GridCell cell )
        {
        }
    }


    public class Util
    {
        // djb2
        public static ulong Hash( string str )
        {
            // djb2: hash = hash * 33 + char, done as a shift and an add, and ulong wraps on
            // overflow in an unchecked context. Example: "a" (97) gives 5381*33 + 97 = 177670.
            ulong hash = 5381;
            for ( int i = 0; i < str.Length; ++i )
            {
                hash = ( ( hash << 5 ) + hash ) + str[ i ];
            }

            return hash;
        }


        public static void LogWithTimestamp( string msg )
        {
            Debug.Log( System.DateTime.Now.ToString() + ": " + msg );    
        }
    }
}
