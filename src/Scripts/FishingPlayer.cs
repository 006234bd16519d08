/*
 * Drives the player character in fishing mode: it walks the character relative to the camera, runs
 * a cast sequence through the Idle, Casting, Fishing and Reeling states, and plays the reeling
 * contest in which the stick must push against the hooked fish's swim direction. Update reads
 * input each frame and sets moveDir and moveSpeed, which FixedUpdate then applies through the
 * CharacterController. The cast button or the "onFishingCast" event sets doCast: the first press
 * starts the meter and the second commits castMagnitude. CastFishingLine then launches the line,
 * and AssignHookedFish moves the state to Reeling. Each reeling outcome ends in stopFishing, which
 * restores the idle state through ResetState.
 */
using UnityEngine;


namespace BC
{
	public class FishingPlayer : MonoBehaviour
	{
        #region Static Variables

        /// <summary>
        /// Set in OnEnable and cleared in OnDisable, so it is null while no instance is enabled.
        /// </summary>
        public static FishingPlayer current { get; private set; }

        #endregion

        #region Public Variables

        public Transform cachedTransform { get; private set; }
		public FishingLine fishingLine { get; private set; }
		#endregion

		#region Private Variables

		private Transform visualTransform { get; set; }
		private GameObject visual { get; set; }
		private DungeonCharacterTriggers visualTriggers { get; set; }
		private Animator visualAnimator { get; set; }
		private CharacterController charController { get; set; }
        private Rewired.Player playerInput { get; set; }
        private FighterStats currFighterStats { get; set; }
		private Vector3 moveDir { get; set; }
		private float moveSpeed { get; set; }
		private float heading {get; set;}
		[SerializeField]
		private float m_pauseTimeSeconds;
		public float inputDelay { get; private set; }

		[SerializeField]
		private FishingRodStats m_fishingRodStats = new FishingRodStats();
		private FishingRodStats fishingRod { get { return m_fishingRodStats; } }

		[SerializeField]
		private float m_maxDistFromFishingAreaToCast = 4f;

		private GameObject alertObj{ get; set; }
		private Animator alertAnimator{ get; set; }
		private float pauseTimeSecondsRemaining{ get; set; }
		private BoxCollider fishingAreaBox{ get; set; }
		private FishStats m_fishStats = new FishStats();
		public FishStats fishInfo { get { return m_fishStats; } }
		public Vector3 fishSwimDir { get; private set; }
		private Vector3 fishSwimTargetDir{ get; set; }
		public Fish hookedFish { get; private set; }

		private float directionChangeTimer{ get; set; }
		private float lineSnapTimer{ get; set; }
		private float fishSpeedChangeTimer{ get; set; }

		private float fishSwimSpeed{ get; set; }
		private float fishSwimTargetSpeed{ get; set; }
		/// <summary>
		/// Runs from 1 down toward 0 as lineSnapTimer approaches the snap limit. For example, a
		/// timer of 1 s, a snap time of 4 s and a lineStrength of 1 give 1 - 1/4 = 0.75. It can go
		/// negative only for the frame in which the line snaps.
		/// </summary>
		public float normalizedCurrentLineStrength
		{
			get
			{
				return fishInfo != null ? 
						1f - lineSnapTimer / (fishInfo.fishingLineSnapTimeSeconds * fishingRod.lineStrength) : 1f;
			}
		}
		public float errorFactor { get; private set; }
		public bool isPlayerReeling { get; private set; }

		public Vector3 inputDir { get; set; }
		public Vector3 castDir { get; set; }
		private Vector3 frozenLookDir{ get; set; }
        public float maxCastSpeed { get; set; }
		public float castMagnitude { get; set; }
		private float tryCatchTime{ get; set; }

		private enum EFishingState
		{
			Idle,
			Casting,
			Fishing,
			Reeling,
		}
		public bool withinCastDistance{ get; set; }
		public bool canCast{ get; set; }
		public bool doCast{ get; set; }

		private EFishingState fishingState { get; set; }
		private float powerReelTimer{ get; set; }
		private float powerModeDelay{ get; set; }
		private bool frozen{ get; set; }
		private bool showingResult{ get; set; }
		public bool attemptCatch{ get; set; }

		/// <summary>
		/// The getter reports whether the book is open on any page, but setting it to true always
		/// opens the fishing page. Setting it to false closes the book whatever page is showing.
		/// </summary>
		private bool fishBookOpen { 
			get { return UIBehaviourSingleton<BigBookUI>.Instance.isOpen;}
			set{ if(value){UIBehaviourSingleton<BigBookUI>.Instance.OpenFishing(true);}
				 else{UIBehaviourSingleton<BigBookUI>.Instance.CloseBook();} }
		}

		#endregion

		#region Unity

		/// <summary>
		/// Caches components and sets defaults, including the 3 s delay before power reeling. Start
		/// and OnEnable depend on these values being ready.
		/// </summary>
		void Awake()
		{
			maxCastSpeed = GlobalVars.Instance.maxCastSpeed;
            cachedTransform = transform;
			moveDir = Vector3.forward;
            charController = gameObject.GetComponent<CharacterController>();
            fishingLine = gameObject.GetComponentInChildren<FishingLine>();
            fishingState = EFishingState.Idle;
            canCast = true;
            withinCastDistance = false;
            powerModeDelay = 3f;
            fishSpeedChangeTimer = 0f;
		}

		void Start()
		{
			playerInput = Rewired.ReInput.players.GetPlayer(GlobalVars.Instance.currentPlayerId);
            // Adding the manager's forward and up vectors and normalizing the sum aims the cast 45
            // degrees upward from the manager's forward direction, provided those two vectors are
            // perpendicular unit vectors.
            castDir = FishingManager.current.cachedTransform.forward + FishingManager.current.cachedTransform.up;
			castDir = castDir.normalized;
            fishingLine.Hide();

			this.alertObj = gameObject.FindChildByName("AlertObj");
			this.alertAnimator = this.alertObj.GetComponentInChildren<Animator>();
			alertAnimator.SetBool("InRange", false);

			// The spawner's box collider defines the fishing area, and Update measures the cast
			// distance against it every frame.
			fishingAreaBox = FishSpawner.current.GetComponent<BoxCollider>();
		}

		void OnDestroy()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingCast", onFishingCast);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingBack", onFishingBack);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingBook", onFishingBook);
		}

		void OnEnable()
		{
			current = this;
			this.fishBookOpen = false;
			this.moveDir = Vector3.forward;
			// Atan2 of the negated components maps forward (0,0,1) to Atan2(0,-1), which is a
			// heading of 180 degrees. Update applies this heading to the visual's local rotation.
			this.heading = Mathf.Atan2(-this.moveDir.x, -this.moveDir.z) * Mathf.Rad2Deg;
			this.ResetState();
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFishingCast", onFishingCast);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFishingBack", onFishingBack);
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFishingBook", onFishingBook);
		}

		void OnDisable()
		{
			current = null;
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingCast", onFishingCast);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingBack", onFishingBack);
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFishingBook", onFishingBook);
		}

		/// <summary>
		/// Returns the player to Idle, unfreezes movement, re-enables casting, and zeroes the snap,
		/// power-reel and error values so the next cast starts fresh. The UI is reset only when a
		/// FishingUI instance exists.
		/// </summary>
		private void ResetState()
		{
			this.fishingState = EFishingState.Idle;
			this.frozen = false;
			this.attemptCatch = false;
			this.canCast = true;
			this.withinCastDistance = false;

			this.powerReelTimer = 0f;
			this.powerModeDelay = 3f;

			this.lineSnapTimer = 0f;
			this.errorFactor = 0f;
			this.inputDir = Vector3.zero;
			this.fishSwimDir = Vector3.zero;
			if(FishingUI.current != null)
			{
				FishingUI.current.GoCanCast();
				FishingUI.current.ResetCastSlider();
			}
		}
	    /// <summary>
	    /// Skips movement while a result is shown or the bite pause runs, so the character holds
	    /// still. inputDelay only counts down here, which means it does not run down during those
	    /// times either.
	    /// </summary>
	    void FixedUpdate()
		{
			if(this.showingResult)
			{
				return;
			}
			if(this.pauseTimeSecondsRemaining > 0f)
			{
				return;
			}
	        if (inputDelay > 0f)
	        {
	            inputDelay -= Time.fixedDeltaTime;
	        }
	        if (charController != null)
	        {
	            // Get the movement of the character.
	            Vector3 movement = moveDir * moveSpeed * Time.fixedDeltaTime;
	            // Prevent movement from pushing us into penetrating objects.
	            if (movement.sqrMagnitude > 0)
	            {
	                PhysicsUtil.ValidateMovePosition(ref movement, cachedTransform.position, charController.radius, 1.0f + charController.height * 0.5f);
	            }
	            // Gravity is applied as a fixed downward step each tick rather than built up as a
	            // velocity. At a fixedDeltaTime of 0.02 the character drops 0.196 units per step.
	            movement.y -= 9.8f * Time.fixedDeltaTime;
	            charController.Move(movement);
	        }
		}

		/// <summary>
		/// Handles, in order: the bite pause, the book toggle, the reel UI, dismissing a result,
		/// movement input, and then casting and reeling. Each early return skips every step after
		/// it.
		/// </summary>
		private void Update()
		{
			if(Camera.main == null)
			{
				return;
			}
			// While the pause after a bite runs, the line simulation is frozen and the alert faces
			// the camera. On the frame the pause expires, the alert is hidden and the reel
			// animation and splash sound start, and the frame then carries on normally.
			if(this.pauseTimeSecondsRemaining > 0f)
			{
				this.pauseTimeSecondsRemaining -= Time.deltaTime;
				if(this.pauseTimeSecondsRemaining <= 0)
				{
					this.fishingLine.pauseSimulation = false;
					if(this.alertAnimator != null)
					{
						this.alertAnimator.SetBool("InRange", false);
					}
					visualAnimator.SetTrigger("FishingReel");
					AkSoundEngine.PostEvent("fish_splash", this.gameObject);
				}
				else
				{
					this.fishingLine.pauseSimulation = true;
					this.alertObj.transform.rotation = Camera.main.transform.rotation;
					return;
				}
			}

			//Toggle book
			if(playerInput.GetButtonDown((int)RewiredConsts.Action.Fishing_Toggle_Book))
			{
				fishBookOpen = !fishBookOpen;
			}
			else if(fishBookOpen && playerInput.GetButtonDown((int)RewiredConsts.Action.Back))
			{
				fishBookOpen = false;
			}

			// The reel UI shows in every state except Idle. The power-reel indicator turns on once
			// powerModeDelay reaches zero, which happens only after it has counted down during
			// Reeling.
			if(fishingState == EFishingState.Idle)
			{
				FishingManager.current.ToggleReelUI(false);
			}
			else
			{
				FishingManager.current.ToggleReelUI(true);
				if(powerModeDelay > 0)
				{
					FishingManager.current.SetPowerReel(false);
				}
				else
				{
					FishingManager.current.SetPowerReel(true);
				}
			}

			//if we caught a fish, we can exit it with this. 
			if(showingResult)
			{
				//Check if return to cast is available
				if(!Singleton<AirshipUIManager>.Instance.IsUIActive())
				{
					// Select or a click closes the result screen. Back closes it only on a
					// joystick or custom controller. Nothing here runs while another UI is active.
					if( playerInput.GetButtonDown((int)RewiredConsts.Action.Select) || 
						( playerInput.GetButtonDown((int)RewiredConsts.Action.Back) && (
						Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == Rewired.ControllerType.Joystick
						|| Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == Rewired.ControllerType.Custom) )
						|| playerInput.GetButtonDown((int)RewiredConsts.Action.Movement_ClickToMove))
					{
						this.showingResult = false;
						FishingManager.current.ShowDefeat(false);
						FishingManager.current.ShowVictory(false, null, null, 0);
						FishingUI.current.GoCanCast();
					}
				}
				return;
			}

			float horizInput = playerInput.GetAxis((int)RewiredConsts.Action.Move_Horizontal);
			float vertInput = playerInput.GetAxis((int)RewiredConsts.Action.Move_Vertical);

			// With click-and-hold movement, the cursor's screen offset from the character becomes
			// stick input. For example, a cursor 200 px to the right with a norm value of 100
			// gives 2, which the clamp below cuts to 1.
			if(GlobalVars.Instance.clickHoldToMove && !Singleton<AirshipUIManager>.Instance.IsUIActive() &&
			   playerInput.GetButtonTimePressed((int)RewiredConsts.Action.Movement_ClickToMove) > 0)
			{
				Vector2 cursorPos = GameKey.GetCursorScreenPos(playerInput);
				Vector3 screenPos = FishingCamera.current.mCamera.WorldToScreenPoint(cachedTransform.position);
				
				if(GlobalVars.Instance.clickToMoveNormValue > 0)
				{
					horizInput = (cursorPos.x - screenPos.x + GlobalVars.Instance.clickToMoveDungeonOffset.x) / GlobalVars.Instance.clickToMoveNormValue;
					vertInput = (cursorPos.y - screenPos.y + GlobalVars.Instance.clickToMoveDungeonOffset.y) / GlobalVars.Instance.clickToMoveNormValue;
				}
				else
				{
					horizInput = (cursorPos.x - screenPos.x + GlobalVars.Instance.clickToMoveDungeonOffset.x);
					vertInput = (cursorPos.y - screenPos.y + GlobalVars.Instance.clickToMoveDungeonOffset.y);
				}
			}

			// Movement is blocked while the character visual reports frozen, while the player is
			// frozen for fishing, or while an input delay is pending.
			bool triggersDisable = (visualTriggers && visualTriggers.frozen) || this.frozen || inputDelay > 0;

			horizInput = Mathf.Clamp(horizInput, -1f, 1f);
			vertInput = Mathf.Clamp(vertInput, -1f, 1f);
			
			float targetSpeed = 0;

			if(!triggersDisable)
			{
				if(horizInput != 0 || vertInput != 0)
				{
					Vector3 camForward = Camera.main.transform.forward;
					camForward.y = 0;
					camForward.Normalize();
					Vector3 camRight = Camera.main.transform.right;
					camRight.y = 0;
					camRight.Normalize();
					// Builds the direction on the ground plane from the camera's flattened axes,
					// so pushing up always moves away from the camera. The length is capped at 1
					// so a diagonal is no faster than a straight push.
					Vector3 targetDir = (horizInput * camRight) + (vertInput * camForward);
					targetDir = Vector3.ClampMagnitude(targetDir, 1f);

					// Lerping between two unit vectors can leave moveDir shorter than 1. The dot
					// check below normalizes it again once it is within about 25 degrees of the
					// target.
					moveDir = Vector3.Lerp(moveDir, targetDir, Time.deltaTime * GlobalVars.Instance.dungeonPlayerTurnSpeed);

					//set target move speed based on joystick position, gives us analog control of movement speed
					float tsmag = targetDir.magnitude;
					heading = Mathf.Atan2(-moveDir.x, -moveDir.z) * Mathf.Rad2Deg;

					// The speed scales with how far the stick is pushed but never falls below the
					// minimum speed. For example, a half push against a maximum of 6 gives 3,
					// unless the minimum is higher.
					targetSpeed = GlobalVars.Instance.dungeonPlayerMoveSpeedMax * tsmag;
					//keep from being too slow.
					targetSpeed = Mathf.Max(targetSpeed, GlobalVars.Instance.dungeonPlayerMoveSpeedMin);

					//keep from micro turning when joystick is unaltered
					Vector3 normCurrDir = moveDir.normalized;
					float dot = Vector3.Dot(normCurrDir, targetDir.normalized);
					if(dot > 0.9f)
					{
						moveDir = normCurrDir;
					}
					ItemContainer.isHarvesting = false;
				}
				else
				{
					if (frozen) {
						moveDir = Vector3.Lerp(moveDir, frozenLookDir, Time.deltaTime * GlobalVars.Instance.dungeonPlayerTurnSpeed);
						heading = Mathf.Atan2(-moveDir.x, -moveDir.z) * Mathf.Rad2Deg;
						targetSpeed = 0f;
					} else {
						targetSpeed = 0f;	
					}
				}
			}
			else if(frozen)
			{
				// While frozen for fishing, the character turns toward frozenLookDir at walking
				// turn speed and stays still. frozenLookDir is the manager's forward direction
				// after a cast starts and the direction to the lure during Reeling.
				moveDir = Vector3.Lerp(moveDir, frozenLookDir, Time.deltaTime * GlobalVars.Instance.dungeonPlayerTurnSpeed);
				heading = Mathf.Atan2(-moveDir.x, -moveDir.z) * Mathf.Rad2Deg;
				targetSpeed = 0f;
			}
			else
			{
				targetSpeed = 0f;
			}

			// Uses separate rates for speeding up and slowing down. An acceleration time of 0.5 s
			// gives a rate of 2, so each frame moves the speed 2 × deltaTime of the way toward the
			// target.
			float easeRate = 1f;
			if(targetSpeed > moveSpeed)
			{
				easeRate = 1f/GlobalVars.Instance.moveSpeedAccelerationTimeSeconds;
			}
			else
			{
				easeRate = 1f/GlobalVars.Instance.moveSpeedDecelerationTimeSeconds;
			}

			// final movespeed handling	
			moveSpeed = Mathf.Lerp(moveSpeed, targetSpeed, Time.deltaTime * easeRate);


            if (visual)
            {
				visualTransform.localRotation = Quaternion.Euler(0f, heading, 0f);
			}

			//do not continue if we are in a frozen state
			if(inputDelay > 0)
			{
				return;
			}

			// Code from here on runs only after every pending input delay has run out.
			if (visualAnimator) 
			{
				visualAnimator.SetFloat("MoveSpeed", moveSpeed);
			}

			// Compares squared distances to avoid a square root: with the default 4 units the
			// limit is 16. A character inside the box has a distance of 0.
			float distSqr = m_maxDistFromFishingAreaToCast * m_maxDistFromFishingAreaToCast;
			Vector3 currPos = cachedTransform.position;

			float closestPointDistSqr = (fishingAreaBox.ClosestPointOnBounds(currPos) - currPos).sqrMagnitude;
			this.withinCastDistance = closestPointDistSqr <= distSqr;

			// Casting needs the player to be within range, casting to be allowed, and both a rod
			// and a lure equipped. Back is handled in this block as well, so it cannot cancel
			// fishing when any of these conditions fails.
			if(this.withinCastDistance && this.canCast && Singleton<GameState>.Instance.fishingGear.rod != null
				&& Singleton<GameState>.Instance.fishingGear.lure != null)
			{
				if(playerInput.GetButtonDown((int)RewiredConsts.Action.Fishing_Cast))
				{
					this.doCast = true;
				}
				if(doCast)
				{
					switch(fishingState)
					{
					case EFishingState.Idle:
						// Advances the state by incrementing the enum, so the order Idle, Casting,
						// Fishing, Reeling must not change.
						fishingState++;
						Debug.Log("Start casting meter.");
						visualAnimator.SetTrigger("FishingStart");
						DelayInput(0.5f);
						FishingUI.current.GoCasting();
						frozen = true;
						frozenLookDir = FishingManager.current.cachedTransform.forward;
						break;
					case EFishingState.Casting:
						if(BehaviourSingleton<ControllerRumbleManager>.Instance != null)
						{
							BehaviourSingleton<ControllerRumbleManager>.Instance.Rumble(1f, 1f);
						}
						fishingState++;
						Debug.Log("Cast line.");
						fishingLine.Reset();
						visualAnimator.SetTrigger("FishingCast");
						DelayInput(0.02f);
						FishingUI.current.GoHasCast();
						// Maps the slider range 0–1 onto minFishCastMagnitude–1. For example, a
						// slider value of 0.5 with a minimum of 0.2 gives 0.5 × 0.8 + 0.2 = 0.6.
						castMagnitude = (FishingUI.current.GetSliderValue() * (1f - GlobalVars.Instance.minFishCastMagnitude))
							+ GlobalVars.Instance.minFishCastMagnitude;
						// Casting stays blocked until CastFishingLine sets canCast back to true.
						this.canCast = false;
						break;
					}
					doCast = false;
				}
				else if(fishingState != EFishingState.Idle && playerInput.GetButtonDown((int)RewiredConsts.Action.Back))
				{
					// Cancels the current cast or catch and adds a short input delay so the same
					// press does not start a new cast.
					AkSoundEngine.PostEvent("fish_no_bite", this.gameObject);
					stopFishing();
					DelayInput(0.2f);
				}
	        }

			// attemptCatch is set from outside this component. If no fish bites within
			// fishLureWaitTimeSeconds, counted from CastFishingLine, fishing stops with the
			// no-bite sound.
			if(fishingState == EFishingState.Fishing && attemptCatch)
			{
				if(tryCatchTime > 0)
				{
					tryCatchTime -= Time.deltaTime;
				}
				else
				{
					AkSoundEngine.PostEvent("fish_no_bite", this.gameObject);
					stopFishing();
				}
			}
			else if(fishingState == EFishingState.Reeling)
			{
				frozenLookDir = (fishingLine.lurePosition - cachedTransform.position).normalized;
				fishSwimSpeed = Mathf.Lerp(fishSwimSpeed, fishSwimTargetSpeed, Time.deltaTime);
				fishSpeedChangeTimer -= Time.deltaTime;
				// Every 0.8 s a new target speed is drawn between half and 1.5 times the fish's
				// swim speed. fishSwimSpeed eases toward that target each frame.
				if(fishSpeedChangeTimer <= 0)
				{
					fishSpeedChangeTimer = 0.8f;
					fishSwimTargetSpeed = UnityEngine.Random.Range(fishInfo.swimSpeed * 0.5f, fishInfo.swimSpeed * 1.5f);
				}

				if(powerModeDelay > 0)
				{
					powerModeDelay -= Time.deltaTime;
				}

				// Reeling ends in a catch once the lure comes within 2 units of the player along
				// Z. It ends in an escape once the lure passes poolEnd along Z.
				if(fishingLine.lurePosition.z < cachedTransform.position.z + 2f)
				{
					Debug.Log("Success! You caught a fish.");
					stopFishing();
					victory();
					if(hookedFish.gameObject != null)
					{
						GameObject.Destroy(hookedFish.gameObject);
					}
					return;
				}
				else if(fishingLine.lurePosition.z > FishingManager.current.poolEnd.position.z)
				{
					Debug.Log("Failure. Fish got away...");
					stopFishing();
					failure();
					return;
				}

				// In the reeling contest the stick maps to fixed world axes rather than camera
				// axes: up gives -X and right gives +Z.
				inputDir = new Vector3(-vertInput, 0f, horizInput);
				inputDir = inputDir.normalized;

				if(inputDir.magnitude > 0f)
				{
					if(!isPlayerReeling)
					{
						isPlayerReeling = true;
						AkSoundEngine.PostEvent("fish_reel_on", this.gameObject);
					}
				}
				else
				{ 
					if(isPlayerReeling)
					{
						isPlayerReeling = false;
						AkSoundEngine.PostEvent("fish_reel_off", this.gameObject);
					}
				}

				float cosSimilarity = Vector3.Dot(fishSwimDir, inputDir);
				// Maps the dot product of the fish's direction and the input to a 0–1 strain value
				// for the rumble. With a tolerance t of 0.425, opposing input (cos -1) gives 0, a
				// perpendicular push (cos 0) gives about 0.365, and pushing along the fish (cos 1)
				// gives 1.
				errorFactor = Mathf.Max(0f, (cosSimilarity + 1f - fishingRod.lineSnapTolerance) / (2f-fishingRod.lineSnapTolerance));
					
				if(BehaviourSingleton<ControllerRumbleManager>.Instance != null)
				{
					if(errorFactor > float.Epsilon)
					{
						float val = Mathf.Min(1f, errorFactor * 1.5f + 0.1f);
						BehaviourSingleton<ControllerRumbleManager>.Instance.Rumble(val, val);
					}
					else
					{
						BehaviourSingleton<ControllerRumbleManager>.Instance.Rumble(0.015f, 0.015f);
					}
				}

				// Strain builds when the input is not close enough to straight along or against
				// the fish, or when it points with the fish at all. With t at 0.425, cos -0.7 is
				// safe but cos -0.5 adds time. The timer only falls back to zero in ResetState.
				if((1f - Mathf.Abs(cosSimilarity)) > fishingRod.lineSnapTolerance || cosSimilarity > 0)
				{
					lineSnapTimer += Time.deltaTime;
					if(lineSnapTimer > fishInfo.fishingLineSnapTimeSeconds * fishingRod.lineStrength)
					{
						Debug.Log("Failure. Fishing line snapped!!!");
						stopFishing();
						failure();
						return;
					}
				}

				// Only opposing input reels the line in, because Min(0, …) turns any positive
				// alignment into no pull. For example, cos -1 with a reelSpeed of 0.5 gives a pull
				// of 0.5 against the fish's direction.
				Vector3 reelVector = fishSwimDir * Mathf.Min(0f, cosSimilarity * fishingRod.reelSpeed);
				if(powerReelTimer > 0f)
				{
					reelVector *= fishingRod.powerModeFactor;
				}
				powerReelTimer -= UnityEngine.Time.deltaTime;
				float finalSpeed = GlobalVars.Instance.maxReelSpeed;
				// The fish's own swim and the player's pull are added together, then capped at
				// maxReelSpeed before being handed to the line.
				Vector3 finalVelocity = Vector3.ClampMagnitude(fishSwimDir * fishSwimSpeed + reelVector, finalSpeed);
				fishingLine.SetLureVelocity(finalVelocity);

				directionChangeTimer += Time.deltaTime;

				if(directionChangeTimer > fishInfo.directionalChangeTime)
				{
					directionChangeTimer = 0f;
					Vector2 coin = UnityEngine.Random.insideUnitCircle;
					// Using the absolute value of one coordinate as Z keeps every new target
					// pointed toward +Z, away from the catch line and toward poolEnd.
					fishSwimTargetDir = new Vector3(coin.y, 0f, Mathf.Abs(coin.x));
					fishSwimTargetDir = fishSwimTargetDir.normalized;
				}
				fishSwimDir = Vector3.Lerp(fishSwimDir, fishSwimTargetDir, Time.deltaTime * fishInfo.turnSpeed);
				fishSwimDir = fishSwimDir.normalized;

				hookedFish.cachedTransform.rotation = Quaternion.LookRotation(fishSwimDir);
			}
		}

		/// <summary>
		/// Converts gear stats into rod values, announces the lure's attributes, and launches the
		/// line along castDir at castMagnitude × maxCastSpeed. It then starts the bite timer that
		/// Update counts down while attemptCatch is set.
		/// </summary>
		public void CastFishingLine()
		{
			GameState.Fishing fishgear = Singleton<GameState>.Instance.fishingGear;
			fishingRod.reelSpeed = fishgear.rod.ReelStrength() * 0.1f;
			int lsi = Mathf.Clamp(fishgear.rod.LineStrength(), 1, 100);
			// Line strength 1–100 maps linearly to 0.515–2.0; for example, 50 gives 1.25. This
			// multiplies the fish's snap time.
			fishingRod.lineStrength = (((float)lsi * 0.01f)*1.5f)+0.5f;
			int lhi = Mathf.Clamp(fishgear.lure.LureHold(), 1, 100);
			// Lure hold 1–100 maps to a snap tolerance of 0.0575–0.8; for example, 50 gives 0.425.
			// A higher tolerance widens the range of stick angles that do not strain the line.
			fishingRod.lineSnapTolerance = (((float)lhi * 0.01f)*0.75f)+0.05f;

			GenericContainer ef = new GenericContainer();
			ef.Set<int>("lureAttraction", fishgear.lure.record.fishingLureAttraction);
			ef.Set<float>("lureLevel", fishgear.lure.itemPowerLevel);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("SetLureAttributes", ef);

			this.canCast = true;
			if(BehaviourSingleton<ControllerRumbleManager>.Instance != null)
			{
				BehaviourSingleton<ControllerRumbleManager>.Instance.Rumble(1f, 1f);
			}
			visualAnimator.ResetTrigger("FishingFail");
			fishingLine.CastLine((castMagnitude * maxCastSpeed) * castDir);
			DelayInput(1.0f);

			fishSpeedChangeTimer = 0f;
			tryCatchTime = Singleton<GlobalVars>.Instance.fishLureWaitTimeSeconds;
		}

		/// <summary>
		/// Draws the fish's swim direction from the lure and the player's reeling input from the
		/// character, so the two can be compared in the editor.
		/// </summary>
		private void OnDrawGizmos()
		{
			if(this.fishingLine != null && this.cachedTransform != null)
			{
				Gizmos.color = Color.magenta;
				Vector3 p0 = this.fishingLine.lurePosition;
				Vector3 fsd = p0 + this.fishSwimDir;
				Gizmos.DrawLine(p0, fsd);
				Gizmos.DrawSphere(fsd, 0.1f);

				Vector3 p1 = this.cachedTransform.position;
				Vector3 id = p1 + this.inputDir;
				Gizmos.DrawLine(p1, id);
				Gizmos.DrawSphere(id, 0.1f);
			}
		}
		#endregion
		#region Events
		private void onFishingCast(GenericContainer data)
		{
			if(canCast)
			{
				doCast = true;
			}
		}

		/// <summary>
		/// The first Back closes the book. A later Back stops fishing only when casting is allowed,
		/// so it cannot cut a cast that is still in the air.
		/// </summary>
		private void onFishingBack(GenericContainer data)
		{
			if(fishBookOpen)
			{
				fishBookOpen = false;
			}
			else if(canCast)
			{
				stopFishing();
			}
		}

		private void onFishingBook(GenericContainer data)
		{
			fishBookOpen = true;
		}
		#endregion
		#region Public
		/// <summary>
		/// Hooks the fish. It copies the fish's record values into fishInfo, switches to Reeling,
		/// parents the fish to the lure, and starts the bite pause during which Update holds the
		/// line still.
		/// </summary>
		public void AssignHookedFish(Fish _fish)
		{
            AkSoundEngine.PostEvent("fish_bite", gameObject);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("fishOnLine");
			hookedFish = _fish;
			this.hookedFish.CalculateWeightAndSpeed();
			FishRecord fishRecord = hookedFish.fishRecord;
			// Turns a frequency into a period; for example, a frequency of 2 gives a direction
			// change every 0.5 s. A frequency of zero gives infinity, so the fish never changes
			// direction.
			fishInfo.directionalChangeTime = 1f / fishRecord.directionalChangeFrequency;
			fishInfo.fishingLineSnapTimeSeconds = fishRecord.fishingLineSnapTimeSeconds;
			fishInfo.weight = hookedFish.weight;
			fishInfo.swimSpeed = hookedFish.speed;
			fishInfo.turnSpeed = fishRecord.turnSpeed;

			Singleton<SimpleEventSystem>.Instance.NotifyEvent("LureDeactivate");
			fishingState = EFishingState.Reeling;

			FishingUI.current.GoReeling();

			hookedFish.cachedTransform.SetParent(fishingLine.lureTransform);
			hookedFish.cachedTransform.localPosition = Vector3.zero;
			if(hookedFish.visualAnimator != null)
			{
				hookedFish.visualAnimator.SetBool("Escaping", true);
			}

			startReeling();
			this.pauseTimeSecondsRemaining = this.m_pauseTimeSeconds;
			if(this.alertAnimator != null)
			{
				this.alertAnimator.SetBool("InRange", true);
			}
		}

		/// <summary>
		/// Records the catch and opens the result screen. Records tagged "item" are left out of the
		/// fish inventory and catch registration, but their item reward is still granted.
		/// </summary>
		private void victory()
		{
			showingResult = true;

			bool isItem = hookedFish.fishRecord.tags.Contains("item");
			if(!isItem)
			{
				Singleton<GameState>.Instance.inventory.AddFish(hookedFish.fishRecord, false);
			}

            // Rounds the reward quantity up; for example, a weight of 7.2 over a denominator of 2
            // gives 3.6, which becomes 4.
            int w = Mathf.CeilToInt(hookedFish.weight / hookedFish.weightDenominator);

			ItemInstance reward = null;
			if(hookedFish.fishRecord.itemReward != null)
			{
				reward = new ItemInstance(hookedFish.fishRecord.itemReward, w, -1);
				Singleton<GameState>.Instance.inventory.AddItem(reward, false, true);
			}

			FishingManager.current.ShowVictory(true, this.hookedFish, reward, w);

			if(!isItem)
			{
				hookedFish.fishRecord.RegisterCaughtFish(hookedFish.weight);
			}

			FishingUI.current.GoResult();
		}

		/// <summary>
		/// Shows the defeat screen. showingResult then makes Update wait for a dismiss press, and
		/// makes FixedUpdate skip movement until then.
		/// </summary>
		private void failure()
		{
            AkSoundEngine.PostEvent("fish_lost", gameObject);
			showingResult = true;
			FishingManager.current.ShowDefeat(true);
			FishingUI.current.GoResult();
		}

		/// <summary>
		/// Starts the fish swimming straight along the manager's forward direction, with no pending
		/// turn.
		/// </summary>
		void startReeling()
		{
			fishSwimTargetDir = fishSwimDir = FishingManager.current.cachedTransform.forward;
            fishingLine.StartReeling();
		}

		/// <summary>
		/// Shared exit for cancel, no-bite, catch, escape and snap. It clears rumble, notifies
		/// listeners, resets state, and hides the line, and it sends the reel-off sound only when
		/// the player was reeling.
		/// </summary>
		void stopFishing()
		{
			if(BehaviourSingleton<ControllerRumbleManager>.Instance != null)
			{
				BehaviourSingleton<ControllerRumbleManager>.Instance.ClearRumble();
			}
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("StopFishing");
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("LureDeactivate");
			Debug.Log("Stop casting meter.");
			
			ResetState();
			visualAnimator.SetTrigger("FishingFail");
			visualAnimator.SetTrigger("FishingEnd");
			fishingLine.Hide();
			fishingLine.Reset();
			if(isPlayerReeling)
			{
				isPlayerReeling = false;
				AkSoundEngine.PostEvent("fish_reel_off", this.gameObject);
			}
		}

		/// <summary>
		/// Delays add up rather than replace each other, so 0.5 s and then 0.02 s give 0.52 s.
		/// FixedUpdate counts the total down.
		/// </summary>
		public void DelayInput(float delay)
		{
			this.inputDelay += delay;
		}

		/// <summary>
		/// Replaces the character model: it destroys any previous visual, then instantiates the
		/// fighter's dungeon prefab under the "visual" child. A null fighter leaves no visual.
		/// </summary>
		public void SetVisual(FighterStats fighter)
	    {
	        // Remove the previous visual first.
	        if (visual != null)
	        {
	            UnityEngine.Object.Destroy(visual);
	            visual = null;
	        }

	        currFighterStats = fighter;

	        if (currFighterStats != null)
	        {
	            GameObject parentGO = gameObject.FindChildByName("visual");
	            visual = (GameObject)GameObject.Instantiate(currFighterStats.record.dungeonPrefab, Vector3.zero, Quaternion.identity);
	            currFighterStats.UpdateFighterVisual(visual);

				// When the model has a rod tip, the fishing line is attached to it.
				GameObject go = visual.FindChildByName("FishingRod_Tip");
				if(go != null)
				{
					fishingLine.attachmentTransform = go.transform;
				}

				visualTransform = visual.transform;
	            visualTransform.SetParent(parentGO.transform, false);
	            visualTransform.localPosition = Vector3.zero;

	            visualAnimator = visual.GetComponent<Animator>();
				visualTriggers = visual.GetComponent<DungeonCharacterTriggers>();
	        }
	    }
		#endregion
    }
}
