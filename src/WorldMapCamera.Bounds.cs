using UnityEngine;

/// The part of the world map camera that keeps the player on screen while the camera is panned.
namespace BC
{
    public partial class WorldMapCamera
    {
        /// <summary>
        /// Gives the range (x/z, world space) of camera positions that keep the player inside the view, short of the
        /// screen edge margin that pans the camera (TRIGGER_OFFSCREEN_MOUSE_PERCENT). The view is measured on the
        /// ground plane through the player; without a camera or a view of that plane the range is the tracking position.
        /// </summary>
        private void GetPlayerPositionBounds(out Vector2 minPosition, out Vector2 maxPosition)
        {
            Vector3 playerPosition = BehaviourSingleton<WorldMapPlayer>.Exists ? BehaviourSingleton<WorldMapPlayer>.Instance.cachedTransform.position : groundPosition;

            Vector2 trackPosition = new Vector2(playerPosition.x + offsetFromPlayer.x, playerPosition.z + offsetFromPlayer.z);
            minPosition = trackPosition;
            maxPosition = trackPosition;

            if (camera == null)
            {
                return;
            }

            Plane ground = new Plane(Vector3.up, playerPosition);
            Vector3 viewCenter;
            if (!RaycastViewportToGround(ground, 0.5f, 0.5f, out viewCenter))
            {
                return;
            }

            // the largest rectangle around the view center that is inside the view on the ground (the view is a trapezoid in perspective)
            float margin = 1f - TRIGGER_OFFSCREEN_MOUSE_PERCENT;
            float lowEdge = margin;
            float highEdge = 1f - margin;
            Vector3 bottomLeft, bottomRight, topLeft, topRight;
            if (!RaycastViewportToGround(ground, lowEdge, lowEdge, out bottomLeft) ||
                !RaycastViewportToGround(ground, highEdge, lowEdge, out bottomRight) ||
                !RaycastViewportToGround(ground, lowEdge, highEdge, out topLeft) ||
                !RaycastViewportToGround(ground, highEdge, highEdge, out topRight))
            {
                return;
            }

            float minOffsetX = Mathf.Max(Mathf.Min(bottomLeft.x, bottomRight.x), Mathf.Min(topLeft.x, topRight.x)) - viewCenter.x;
            float maxOffsetX = Mathf.Min(Mathf.Max(bottomLeft.x, bottomRight.x), Mathf.Max(topLeft.x, topRight.x)) - viewCenter.x;
            float minOffsetZ = Mathf.Max(Mathf.Min(bottomLeft.z, topLeft.z), Mathf.Min(bottomRight.z, topRight.z)) - viewCenter.z;
            float maxOffsetZ = Mathf.Min(Mathf.Max(bottomLeft.z, topLeft.z), Mathf.Max(bottomRight.z, topRight.z)) - viewCenter.z;

            // the player is seen while (player - view center) is within the offsets; the camera keeps its place relative to the view center
            Vector3 cameraPosition = cachedTransform.position;
            float cameraFromCenterX = cameraPosition.x - viewCenter.x;
            float cameraFromCenterZ = cameraPosition.z - viewCenter.z;

            minPosition = new Vector2(playerPosition.x - maxOffsetX + cameraFromCenterX, playerPosition.z - maxOffsetZ + cameraFromCenterZ);
            maxPosition = new Vector2(playerPosition.x - minOffsetX + cameraFromCenterX, playerPosition.z - minOffsetZ + cameraFromCenterZ);

            if (minPosition.x > maxPosition.x)
            {
                minPosition.x = maxPosition.x = trackPosition.x;
            }
            if (minPosition.y > maxPosition.y)
            {
                minPosition.y = maxPosition.y = trackPosition.y;
            }
        }

        private bool RaycastViewportToGround(Plane ground, float viewportX, float viewportY, out Vector3 hitPoint)
        {
            Ray ray = camera.ViewportPointToRay(new Vector3(viewportX, viewportY, 0f));
            float distance;
            if (ground.Raycast(ray, out distance))
            {
                hitPoint = ray.GetPoint(distance);
                return true;
            }

            hitPoint = Vector3.zero;
            return false;
        }
    }
}
