/*
 * Moves the world map camera toward a target point every LateUpdate, with that point chosen by one
 * mode in priority order: a fixed look-at point, player panning with per-axis momentum, tracking a
 * transform and then holding on it, or following the player with an optional offset. Targets are
 * clamped to the fixed or demo rectangle and then to GetPlayerPositionBounds unless free pan is
 * on. The camera eases toward the target, with a faster rate while returning to center, and a
 * decaying random shake is added afterwards. Input entry points only set flags read by the next
 * LateUpdate.
 */
using UnityEngine;

/// This class controls the camera that the player sees when exploring the world map. 
/// In addition to player input to move the camera, the camera can track player's movement.
namespace BC
{
    public partial class WorldMapCamera : MonoBehaviour
    {
        /// <summary>
        /// Mouse positions beyond 98% or below 2% of the screen size count as edge panning; at 1920
        /// wide that is x above 1881.6 or below 38.4.
        /// </summary>
        private const float TRIGGER_OFFSCREEN_MOUSE_PERCENT = 0.98f;

        #region Public Data

        
        /// <summary>
        /// The X and Y of these vectors map to world X and Z; the demo pair replaces them when
        /// demoMode is on.
        /// </summary>
        [SerializeField]
        protected Vector2 m_minBounds;
        [SerializeField]
        protected Vector2 m_maxBounds;
        /// <summary>
        /// Only X and Z are used: added to targets in SetTargetWorldPosition and subtracted again
        /// in groundPosition.
        /// </summary>
        public Vector3 offsetFromPlayer;

        [SerializeField]
        protected Vector2 m_minBoundsDemo;
        [SerializeField]
        protected Vector2 m_maxBoundsDemo;
        
        #endregion

        #region Public Properties

		/// <summary>
		/// Camera.
		/// </summary>
		public Camera camera { get; private set; }
        
        /// <summary>
        /// This is used if the camera is trying to track a movable point. Null if the camera isn't tracking anything.
        /// </summary>
        private Transform targetTransform { get; set; }
        
        /// <summary>
        /// Exact positional offset from the camera target
        /// </summary>
        private Vector3 targetOffset { get; set; }

		/// <summary>
		/// When camera is locked onto a walking character or spawned point, this is the maxium amount of time it will.
		/// try to track the locked point.
		/// </summary>
		private float holdOnTargetTimeSecondsRemaining { get; set; }

		/// <summary>
		/// Is the camera currently tracking another point, holding on it, following the player with an offset,
		/// or fully under player control?
		/// </summary>
		public ECameraTargetState trackingState { get; private set; }

        /// <summary>
		/// Camera's Amplify color effect script.
		/// </summary>
        public AmplifyColorEffect colorEffect { get; private set; }

		/// <summary>
		/// Transform
		/// </summary>
		public Transform cachedTransform { get; private set; }

        /// <summary>
        /// Revised soring system that makes more sense from a sound standpoint.
        /// </summary>
        public Transform listenerTransform { get; private set; }

        /// <summary>
        /// The per-frame flag is cleared at the end of every LateUpdate, so SuppressCameraInput has
        /// to be called each frame to keep input blocked.
        /// </summary>
        public bool suppressCameraInput{ get { return m_cameraInputSuppressed || m_returningToCenter; } }

        #endregion

        #region Public Members

        /// <summary>
        /// Bounds for the active mode, with Y fixed at 0.
        /// </summary>
        public Vector3 minBoundsWorld
        {
            get
            {
                if (Singleton<GlobalVars>.Instance.demoMode)
                {
                    return new Vector3(m_minBoundsDemo.x, 0, m_minBoundsDemo.y);
                }
                else
                {
                    return new Vector3(m_minBounds.x, 0, m_minBounds.y);
                }
            }
        }

        public Vector3 maxBoundsWorld
        {
            get
            {
                if (Singleton<GlobalVars>.Instance.demoMode)
                {
                    return new Vector3(m_maxBoundsDemo.x, 0, m_maxBoundsDemo.y);
                }
                else
                {
                    return new Vector3(m_maxBounds.x, 0, m_maxBounds.y);
                }
            }
        }

        /// <summary>
        /// Undoes the X/Z offset added in SetTargetWorldPosition to give the point the camera
        /// frames; Y stays at camera height.
        /// </summary>
        public Vector3 groundPosition 
        {
            get 
            {
                Vector3 offsetLocation = cachedTransform.position;
                offsetLocation.x -= offsetFromPlayer.x;
                offsetLocation.z -= offsetFromPlayer.z;                
                return offsetLocation;
            }
        }

        #endregion
        
        #region Awake/Update/LateUpdate

        /// <summary>
        /// Find children script references
        /// </summary>
        void Awake()
        {
            // Get references
            cachedTransform = transform;
			trackingState = ECameraTargetState.None;
            m_cameraMoveVector = Vector3.zero;

            // A child named Listener is expected; SetTargetWorldPosition moves it to each raw
            // target point.
            var listener = gameObject.FindChildByName("Listener", true);
            listenerTransform = listener.transform;

            // Get the known component references

            camera = GetComponent<Camera>();            
            colorEffect = GetComponent<AmplifyColorEffect>();            
            // Requires an AmplifyColorEffect on this object, which starts disabled, and the
            // ModelViewer layer starts hidden.
            colorEffect.enabled = false;
            SetLayerVisible("ModelViewer", false);
        }

        /// <summary>
        /// Replaces any running shake rather than adding to it, then broadcasts the new amount on
        /// cameraShake.
        /// </summary>
        public void Shake(float shake, float shakeAmount, float shakeDecreaseFactor)
        {
            m_shake = shake;
            m_shakeAmount = shakeAmount;
            m_shakeDecreaseFactor = shakeDecreaseFactor;

            GenericContainer container = new GenericContainer();
            container.Set<float>("shakeAmount", m_shakeAmount);
            // Fire off an event reporting that we've shaken the camera.
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("cameraShake", container);
        }

        /// <summary>
        /// Both values fall by deltaTime * factor and reach zero together as soon as either does;
        /// with shake 1, amount 0.7 and factor 1 it ends after 0.7 s. The offset is applied after
        /// the lerp, so the next frame eases on from the shaken spot.
        /// </summary>
        private void ApplyShake()
        {
            Vector3 localPos = cachedTransform.localPosition;
            
            if (m_shake > 0)
            {
                m_shake -= Time.deltaTime * m_shakeDecreaseFactor;
                m_shakeAmount -= Time.deltaTime * m_shakeDecreaseFactor;

                if (m_shakeAmount <= 0 || m_shake <= 0)
                {
                    m_shakeAmount = 0.0f;
                    m_shake = 0.0f;
                }

                // Apply shake to transform position.
                localPos += Random.insideUnitSphere * m_shakeAmount;
            }
            cachedTransform.localPosition = localPos;
        }

        /// <summary>
        /// Input is stored and panning mode switched on; that mode lasts until ResetCamera clears
        /// it.
        /// </summary>
        public bool ApplyCameraInput(Vector2 controlInput)
        {
            if (suppressCameraInput)
            {
                return false;
            }
        
            m_overrideCameraInput = controlInput;
            m_isPlayerMovingCamera = true;

            return true;
        }

		/// <summary>
		/// Converts an edge mouse position into a -1..1 pan input from screen center; at 1920x1080
		/// the point (1900, 540) becomes (940, 0) and then x = 940 / 960, about 0.98. Away from the
		/// edges the previous input is kept, and the result is the panning flag, which stays true
		/// once set.
		/// </summary>
		public bool ApplyCameraMouseInput(Vector2 mouseInput)
		{
            if (suppressCameraInput)
            {
                return false;
            }

		    var screenPercentage = 1f - TRIGGER_OFFSCREEN_MOUSE_PERCENT;
			bool isOffScreen = (mouseInput.x > Screen.width * TRIGGER_OFFSCREEN_MOUSE_PERCENT || 
							    mouseInput.x < Screen.width * screenPercentage || 
							    mouseInput.y > Screen.height * TRIGGER_OFFSCREEN_MOUSE_PERCENT || 
							    mouseInput.y < Screen.height * screenPercentage);
            if (isOffScreen)
			{
				mouseInput -= new Vector2(Screen.width, Screen.height) * 0.5f;
				m_overrideCameraInput.x = Mathf.Clamp(mouseInput.x / (Screen.width * 0.5f), -1, 1);
				m_overrideCameraInput.y = Mathf.Clamp(mouseInput.y / (Screen.height * 0.5f), -1, 1);
                m_lastMouseInput = mouseInput;
				m_isPlayerMovingCamera = true;
			}

		    return m_isPlayerMovingCamera;
		}

        // Look at point. Inhibits Camera change until the camera is reset.
        public void LookAt( Vector3 position )
        {
            SetTargetWorldPosition( position );
            m_isLookingAtPoint = true;
        }

		/// <summary>
		/// Resets the camera to how it was originally setup. Removes any focus on any object too.
		/// </summary>
		public void ResetCamera(bool resetImmediately = false)
		{
            m_isPlayerMovingCamera = false;
            m_isLookingAtPoint = false;
            m_returningToCenter = true;
            m_cameraMoveSpeed = new Vector2(cameraMoveMinSpeed, cameraMoveMinSpeed);
            targetOffset = Vector3.zero;
			trackingState = ECameraTargetState.None;

            if (resetImmediately)
            {
                LateUpdate( );
                cachedTransform.position = m_targetPosition;
            }
        }

        /// <summary>
        /// Update's move speed and position every frame.
        /// </summary>
        void LateUpdate()
        {
            // Manage player state before time scale is dropped.
            // Everything in this function is 3D based except the speed values.
            if (Time.timeScale != 0)
            {
                // Branch order sets priority: look-at, player panning, tracking or holding, then
                // following the player.
                Vector3 position = cachedTransform.position;
                if (m_isLookingAtPoint)
                {
                    // Do nothing
                }
                else if (m_isPlayerMovingCamera)
                {
                    // Per axis, speed drops when input is below 0.5 or points against the current
                    // momentum, and rises otherwise, between min and max; at the defaults it takes
                    // 50 frames of steady input to go from 50 to 300.
                    if (Mathf.Abs(m_overrideCameraInput.x) < 0.5f || Mathf.Sign(m_overrideCameraInput.x) != Mathf.Sign(m_cameraMoveVector.x))
                    {
                        m_cameraMoveSpeed.x = Mathf.Max(m_cameraMoveSpeed.x - cameraMoveAcceleration, cameraMoveMinSpeed);
                    }
                    else
                    {
                        m_cameraMoveSpeed.x = Mathf.Min(m_cameraMoveSpeed.x + cameraMoveAcceleration, cameraMoveMaxSpeed);
                    }

                    if (Mathf.Abs(m_overrideCameraInput.y) < 0.5f || Mathf.Sign(m_overrideCameraInput.y) != Mathf.Sign(m_cameraMoveVector.y))
                    {
                        m_cameraMoveSpeed.y = Mathf.Max(m_cameraMoveSpeed.y - cameraMoveAcceleration, cameraMoveMinSpeed);
                    }
                    else
                    {
                        m_cameraMoveSpeed.y = Mathf.Min(m_cameraMoveSpeed.y + cameraMoveAcceleration, cameraMoveMaxSpeed);
                    }
                    
                    // Momentum eases toward the input by deltaTime * momentumFalloff (about 6% a
                    // frame at 60 fps); the step it gives is applied per frame without deltaTime.
                    m_cameraMoveVector = Vector2.Lerp(m_cameraMoveVector, m_overrideCameraInput, Time.deltaTime * momentumFalloff);
                    position = cachedTransform.position;
                    position.x += m_cameraMoveVector.x * m_cameraMoveSpeed.x;
                    position.z += m_cameraMoveVector.y * m_cameraMoveSpeed.y;
                    
                    // Clamped first to the fixed or demo rectangle, then to the player bounds
                    // unless debug free pan is on.
                    Vector2 minPosition;
                    Vector2 maxPosition;
                    GetPlayerPositionBounds(out minPosition, out maxPosition);
                    
                    if (Singleton<GlobalVars>.Instance.demoMode)
                    {
                        position.x = Mathf.Clamp(position.x, m_minBoundsDemo.x, m_maxBoundsDemo.x);
                        position.z = Mathf.Clamp(position.z, m_minBoundsDemo.y, m_maxBoundsDemo.y);
                    }
                    else
                    {
                        position.x = Mathf.Clamp(position.x, m_minBounds.x, m_maxBounds.x);
                        position.z = Mathf.Clamp(position.z, m_minBounds.y, m_maxBounds.y);
                    }

                    if (!Singleton<GlobalVars>.Instance.debugWorldMapFreePan)
                    {
                        position.x = Mathf.Clamp(position.x, minPosition.x, maxPosition.x);
                        position.z = Mathf.Clamp(position.z, minPosition.y, maxPosition.y);
                    }
					// Written directly, so the listener is not moved and offsetFromPlayer is not
					// added while panning.
					m_targetPosition = position;
                }
                else if ((trackingState == ECameraTargetState.Tracking || trackingState == ECameraTargetState.Holding))
                {
                    TrackTarget();
                }
                else if (BehaviourSingleton<WorldMapPlayer>.Exists)  // revert to default of tracking player, but don't track while playing the NAV cutscene
                {
                    position = cachedTransform.position;
                    Vector3 playerPosition = BehaviourSingleton<WorldMapPlayer>.Instance.cachedTransform.position;
                    position.x = playerPosition.x;
                    position.z = playerPosition.z;
                    position.y = playerPosition.y;
					if (trackingState == ECameraTargetState.Offset)
					{
                        position += targetOffset;
                    }
                    SetTargetWorldPosition(position);
                }

                float lerpSpeed = m_returningToCenter ? returnLerpSpeed : cameraLerpSpeed;
                // Eases a fixed fraction of the gap each frame: at speed 2 and 0.016 s a frame
                // that is 3.2%.
                cachedTransform.position = Vector3.Lerp(cachedTransform.position, m_targetPosition, Time.deltaTime * lerpSpeed);

                // camera shake
                ApplyShake();

                // Returning to center ends within 25 units, which also frees input again.
                if (m_returningToCenter == true)
                {
                    if (Mathf.Abs((cachedTransform.position - m_targetPosition).magnitude) < 25f)
                    {
                        m_returningToCenter = false;
                    }
                }

                
                m_cameraInputSuppressed = false;
            }
        }

        public void SuppressCameraInput()
        {
            m_cameraInputSuppressed = true;
        }

        /// <summary>
        /// LayerMask.GetMask returns 0 for an unknown layer, which leaves the mask unchanged.
        /// </summary>
        public void SetLayerVisible(string layerName, bool visible)
        {
            int flag = LayerMask.GetMask(layerName);
            if (flag != 0)
            {
                // Show
                if (visible)
                {
                    camera.cullingMask |= flag; 
                }
                // Hide
                else
                {
                    camera.cullingMask &= ~flag; 
                }
            }
        }

        /// <summary>
        /// The listener goes to the raw point; the camera target gets the X/Z offset and the bounds
        /// clamps and keeps its current height. For example, a point at (10, 0, 10) with offset (0,
        /// 50, -40) targets (10, camera y, -30) before clamping.
        /// </summary>
        public void SetTargetWorldPosition(Vector3 targetPos)
        {
            listenerTransform.position = targetPos;
            Vector3 position = cachedTransform.position;
            targetPos.x += offsetFromPlayer.x;
            targetPos.z += offsetFromPlayer.z;

            Vector2 minPosition;
            Vector2 maxPosition;
            GetPlayerPositionBounds(out minPosition, out maxPosition);

            if (Singleton<GlobalVars>.Instance.demoMode)
            {
                targetPos.x = Mathf.Clamp(targetPos.x, m_minBoundsDemo.x, m_maxBoundsDemo.x);
                targetPos.z = Mathf.Clamp(targetPos.z, m_minBoundsDemo.y, m_maxBoundsDemo.y);
            }
            else
            {
                targetPos.x = Mathf.Clamp(targetPos.x, m_minBounds.x, m_maxBounds.x);
                targetPos.z = Mathf.Clamp(targetPos.z, m_minBounds.y, m_maxBounds.y);
            }

            if (!Singleton<GlobalVars>.Instance.debugWorldMapFreePan)
            {
                targetPos.x = Mathf.Clamp(targetPos.x, minPosition.x, maxPosition.x);
                targetPos.z = Mathf.Clamp(targetPos.z, minPosition.y, maxPosition.y);
            }

            targetPos.y = position.y;
            m_targetPosition = targetPos;
        }

		/// <summary>
		/// Tracks the pos of the transform until it arrives, then attempts to hold on the position for x seconds.
		/// </summary>
		public void TargetTransform(Transform _targetTransform, float _timeToHoldOnTargetSeconds)
        {
			targetTransform = _targetTransform;
			holdOnTargetTimeSecondsRemaining = _timeToHoldOnTargetSeconds;
			trackingState = ECameraTargetState.Tracking;
		}

		/// <summary>
		/// Follows the player with the given positional offset.
		/// </summary>
		public void TrackOffset(Vector3 _targetOffset)
        {
			targetOffset = _targetOffset;
			trackingState = ECameraTargetState.Offset;
		}
        
        // Renders rectangle with debug lines
        void OnDrawGizmos()
        {
            Gizmos.DrawLine(new Vector3(m_minBounds.x, debugGizmoYPosition, m_minBounds.y), new Vector3(m_minBounds.x, debugGizmoYPosition, m_maxBounds.y));
            Gizmos.DrawLine(new Vector3(m_minBounds.x, debugGizmoYPosition, m_maxBounds.y), new Vector3(m_maxBounds.x, debugGizmoYPosition, m_maxBounds.y));
            Gizmos.DrawLine(new Vector3(m_maxBounds.x, debugGizmoYPosition, m_maxBounds.y), new Vector3(m_maxBounds.x, debugGizmoYPosition, m_minBounds.y));
            Gizmos.DrawLine(new Vector3(m_maxBounds.x, debugGizmoYPosition, m_minBounds.y), new Vector3(m_minBounds.x, debugGizmoYPosition, m_minBounds.y));

            Gizmos.DrawLine(new Vector3(m_minBoundsDemo.x, debugGizmoYPosition, m_minBoundsDemo.y), new Vector3(m_minBoundsDemo.x, debugGizmoYPosition, m_maxBoundsDemo.y));
            Gizmos.DrawLine(new Vector3(m_minBoundsDemo.x, debugGizmoYPosition, m_maxBoundsDemo.y), new Vector3(m_maxBoundsDemo.x, debugGizmoYPosition, m_maxBoundsDemo.y));
            Gizmos.DrawLine(new Vector3(m_maxBoundsDemo.x, debugGizmoYPosition, m_maxBoundsDemo.y), new Vector3(m_maxBoundsDemo.x, debugGizmoYPosition, m_minBoundsDemo.y));
            Gizmos.DrawLine(new Vector3(m_maxBoundsDemo.x, debugGizmoYPosition, m_minBoundsDemo.y), new Vector3(m_minBoundsDemo.x, debugGizmoYPosition, m_minBoundsDemo.y));
        }

        #endregion



        #region Private Members

        /// <summary>
        /// Tracking becomes Holding once the camera's ground point is within 0.1 units (0.01
        /// squared) of the target; the hold timer counts down only after that, and at zero the
        /// state returns to None so the next frame follows the player.
        /// </summary>
        private void TrackTarget()
        {
            // We're holding while our target moves, so decrement time remaining
            if (trackingState == ECameraTargetState.Holding)
            {
                holdOnTargetTimeSecondsRemaining -= Time.deltaTime;
                if (holdOnTargetTimeSecondsRemaining <= 0)
                {
                    trackingState = ECameraTargetState.None;
                }
            }
            // We're tracking. Look for walk target to move and stop.
            else if (trackingState == ECameraTargetState.Tracking)
            {
                SetTargetWorldPosition(targetTransform.position);

                // Check if we're both at the target position
                Vector3 checkPosition = targetTransform.position - (cachedTransform.position - offsetFromPlayer);
                checkPosition.y = 0;
                float distSqr = checkPosition.sqrMagnitude;                
                if (distSqr < 0.01f)
                {
                    trackingState = ECameraTargetState.Holding;
                }
            }
		}

        /// <summary>
        /// The pan speeds scale the per-frame step in LateUpdate, and the lerp values are rates per
        /// second.
        /// </summary>
        public float cameraMoveMinSpeed = 50;
        public float cameraMoveMaxSpeed = 300;
        public float cameraMoveAcceleration = 5.0f;
        public float cameraLerpSpeed = 2.0f;
        public float returnLerpSpeed = 5f;
        public float momentumFalloff = 4;
        public float debugGizmoYPosition = 1000f;



        private Vector2 m_lastMouseInput;
        /// <summary>
        /// Pan state read by LateUpdate: the latest input, the momentum vector eased toward it, and
        /// the current speed for each axis.
        /// </summary>
        private Vector2 m_overrideCameraInput;
        private Vector2 m_cameraMoveVector;
        private bool m_isPlayerMovingCamera;
        private bool m_isLookingAtPoint;
        /// <summary>
        /// Point the camera eases toward; set by every mode.
        /// </summary>
        private Vector3 m_targetPosition;
        private Vector2 m_cameraMoveSpeed;
        private bool m_returningToCenter;
        private bool m_cameraInputSuppressed;

        private float m_shakeAmount = 0.7f;
        private float m_shakeDecreaseFactor = 1.0f;
        /// <summary>
        /// Starts at 0, so nothing shakes until Shake is called.
        /// </summary>
        private float m_shake;
        
        #endregion
    }
}
