/*
 * Shortens a proposed movement so a collider's leading edge stays over walkable ground.
 * ValidateMovePosition builds two layer masks lazily on its first call, raises the probe start by
 * 5 units and lengthens the ray by the same amount. It then clips the X and Z components
 * separately before clipping the combined move. getValidMove binary-searches along the move with
 * straight-down raycasts. Ground counts only if it is hit, not on the NoWalk layer and, with
 * terrain edge detection on, painted above the threshold on some alphamap.
 */
using UnityEngine;

namespace BC
{
    public class PhysicsUtil
    {
        private static Vector3 down = new Vector3( 0.0f, -1.0f, 0.0f );
        private static Vector3 upwardAdjust = new Vector3( 0.0f, 5.0f, 0.0f );
        /// <summary>
        /// Zero marks "not computed yet"; both masks are static and shared by all callers.
        /// </summary>
        private static int maskValue = 0;
        private static int noWalkMaskValue = 0;
        private const float epsilon = 0.0001f; // small value
        private const float upwardAdjustAmount = 5.0f;


        /// <summary>
        /// move is replaced in place, and a zero-length move is left untouched. Any negative mask,
        /// including the default −1, selects the cached mask that excludes Ignore Raycast and UI.
        /// </summary>
        public static void ValidateMovePosition( ref Vector3 move, Vector3 colliderPos, float colliderRadius, float downwardCastLength, int mask = -1 )
        {
            if( maskValue == 0 )
            {
                string[] ignoredNames = new string[] {
                    "Ignore Raycast",
                    "UI"
                };
                maskValue = ~LayerMask.GetMask( ignoredNames );
            }

            if( noWalkMaskValue == 0 )
            {
                string[] noWalkNames = new string[] {
                    "NoWalk"
                };
                noWalkMaskValue = LayerMask.GetMask( noWalkNames );
            }

            if( mask < 0 )
                mask = maskValue;

            if( move.sqrMagnitude > 0.0f )
            {
                // add a small amount upwards to ease collision detection
                Vector3 adjustedMove = move;
                Vector3 adjustedColliderPos = colliderPos + upwardAdjust;
                // The cast is lengthened by the same 5 units the start point was raised, so the
                // ray still reaches downwardCastLength below the original position.
                downwardCastLength += 5.0f;

                if (Mathf.Abs( adjustedMove.x ) > 0.0f)
                {
                    Vector3 xMove = new Vector3();
                    xMove.x = adjustedMove.x;
                    xMove.y = adjustedMove.y;
                    // Each axis is probed separately with the vertical part kept and is replaced
                    // only if the result is shorter, so a blocked axis does not cancel the free
                    // one and the mover can slide along an edge.
                    Vector3 validXMove = getValidMove( ref xMove, adjustedColliderPos, colliderRadius, downwardCastLength, mask );

                    if (Mathf.Abs( validXMove.x ) < Mathf.Abs( adjustedMove.x ))
                        adjustedMove.x = validXMove.x;
                }

                if (Mathf.Abs( adjustedMove.z ) > 0.0f)
                {
                    Vector3 zMove = new Vector3();
                    zMove.z = adjustedMove.z;
                    zMove.y = adjustedMove.y;
                    Vector3 validZMove = getValidMove( ref zMove, adjustedColliderPos, colliderRadius, downwardCastLength, mask );
                    
                    if (Mathf.Abs( validZMove.z ) < Mathf.Abs( adjustedMove.z ))
                        adjustedMove.z = validZMove.z;
                }

                // The combined pass catches diagonal gaps that neither single axis would hit.
                adjustedMove = getValidMove( ref adjustedMove, adjustedColliderPos, colliderRadius, downwardCastLength, mask );

                move = adjustedMove;
            }
        }

        /// <summary>
        /// The lower bound starts at the leading edge and the upper bound at leading edge plus
        /// move. If the upper bound is valid, the move is returned unchanged. Otherwise the
        /// midpoint is tested: a valid midpoint pushes lower past it by epsilon, an invalid one
        /// pulls upper before it. Example: a 4-unit x move, radius 0.5, ground ending 2 units
        /// ahead: the bounds converge near 2, giving about 1.5. A purely vertical move has zero
        /// direction, so the loop never runs.
        /// </summary>
        private static Vector3 getValidMove( ref Vector3 move, Vector3 colliderPos, float colliderRadius, float downwardCastLength, int mask )
        {
            
            Vector3 retVal = move;

            // drop the y-axis
            Vector3 directionalMove = move;
            directionalMove.y = 0.0f;
            Vector3 direction = directionalMove.normalized;

            // how much to shift the pulling search vector
            Vector3 shiftVector = direction * epsilon;

            // how much to shift our collider position towards the movement
            // we want the leading edge of our collider to check if the direction is accessible
            Vector3 leadingEdgeVector = direction * colliderRadius;

            Vector3 base_point = colliderPos + leadingEdgeVector;

            Vector3 lowerBound = base_point;
            Vector3 upperBound = lowerBound + move;
            Vector3 midpoint = (lowerBound + upperBound) * 0.5f;

            // Loops while upper is still ahead of lower; the epsilon shifts shrink the interval
            // every pass, so the bounds eventually cross and the loop ends.
            while( Vector3.Dot( upperBound - lowerBound, direction ) > 0.0f )
            {
                // detect if we hit the floor
                RaycastHit upper_hitInfo;
                bool move_endpoint_valid =
                    Physics.Raycast( upperBound, down, out upper_hitInfo, downwardCastLength, mask ) && 
                    isValidHit( ref upper_hitInfo ) &&
                    ( !Singleton<GlobalVars>.Instance.terrainEdgeDetectionEnabled || hasTerrainHit( ref upper_hitInfo ) );

                if (move_endpoint_valid)
                {
                    break;
                }
                else
                {
                    RaycastHit mid_hitInfo;
                    bool midpoint_valid =
                        Physics.Raycast( midpoint, down, out mid_hitInfo, downwardCastLength, mask ) && 
                        isValidHit( ref mid_hitInfo ) &&
                        ( !Singleton<GlobalVars>.Instance.terrainEdgeDetectionEnabled || hasTerrainHit( ref mid_hitInfo ) );

                    // determine if the midpoint is valid
                    if (midpoint_valid)
                    {
                        lowerBound = midpoint + shiftVector;
                    }
                    else
                    {
                        upperBound = midpoint - shiftVector;
                    }

                }


                midpoint = (lowerBound + upperBound) * 0.5f;
                retVal = midpoint - base_point;
            }

            return retVal;
        }

        private static bool isValidHit( ref RaycastHit hitInfo )
        {
            // A hit on a NoWalk-layer object is rejected by testing the layer's bit against the
            // cached mask.
            return hitInfo.collider != null && ((1 << hitInfo.collider.gameObject.layer) & noWalkMaskValue) == 0;
        }

        private static bool hasTerrainHit( ref RaycastHit hitInfo )
        {
            Terrain terrain = hitInfo.collider.gameObject.GetComponent<Terrain>();
            // Only terrains with the Custom material type are checked; any other collider passes.
            if( terrain != null && terrain.materialType == Terrain.MaterialType.Custom )
            {
                TerrainData data = terrain.terrainData;
                Vector3 scale = data.size;
                Vector3 local_hit_location = hitInfo.point - terrain.GetPosition();
                // Converts the hit point into alphamap texel coordinates. Example: terrain width
                // 100, alphamap width 512, hit 25 units in gives 128.
                int x = Mathf.FloorToInt( local_hit_location.x / scale.x * data.alphamapWidth );
                int y = Mathf.FloorToInt( local_hit_location.z / scale.z * data.alphamapHeight );

                bool hit_succeeded = false;
                foreach (Texture2D layer_map in data.alphamapTextures)
                {
                    // Each alphamap texture packs layers into its colour channels; the point
                    // passes if any texture's grayscale mix exceeds the threshold.
                    if (layer_map.GetPixel(x, y).grayscale > Singleton<GlobalVars>.Instance.terrainEdgeThreshold)
                    {
                        hit_succeeded = true;
                        break;
                    }
                }

                return hit_succeeded;
            }
            else
            {
                return true;
            }
        }
    }
}
