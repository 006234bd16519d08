/*
 * Lets a developer steer a creature by clicking. Update raycasts each new left-click from the main
 * camera through the cursor onto the "NavMesh" layer and stores the hit point, and UpdateBehavior
 * hands that point to SetMoveTarget every frame while the behavior runs.
 */
using UnityEngine;

namespace BC.AI
{
	public class DebugPathingBehavior : MoveBehavior
	{
		private const int MOUSE_LEFT_ACTION_ID = 42;

		#region Behavior API
		public override string behaviorName
		{
			get { return "Debug Pathing Behavior"; }
		}

        private Vector3 moveTarget { get; set; }

		public override bool CanExecuteBehavior()
		{
			return enabled;
		}

		public override EBehaviorUpdateStatus UpdateBehavior()
		{
            // moveTargetTransform is only assigned in the base StartBehavior, so retargeting waits
            // until the behavior has started.
            if (moveTargetTransform != null)
            {
                SetMoveTarget(moveTarget);
            }
            return base.UpdateBehavior();
		}

		public override void EndBehavior()
		{

		}

        #endregion

        #region Utility
        void Start()
        {
            // The first target is the creature's own position, so it holds still until the first
            // click.
            moveTarget = behaviorController.controlledDungeonAI.cachedTransform.position;
            movementType = EMovementState.Running;
        }
        void Update()
        {
            int pathingLayerMask = 1 << LayerMask.NameToLayer("NavMesh");
            Rewired.Player rewiredPlayer = BattleChasersApplication.Instance.playerInput;

            if(rewiredPlayer.GetButtonDown(MOUSE_LEFT_ACTION_ID))
            {
                Vector2 cursorPos = GameKey.GetCursorScreenPos(rewiredPlayer);
                Ray ray = Camera.main.ScreenPointToRay(cursorPos);
                RaycastHit hit;
                // A click that hits nothing on the NavMesh layer leaves the previous target in
                // place.
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, pathingLayerMask))
                {
                    moveTarget = hit.point;
                }
            }
        }
        #endregion
    }
}
