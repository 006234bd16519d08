using UnityEngine;

using Rewired;

/// <summary>
/// Owns Time.timeScale, which combines pause, the debug scale and a lerped slomo scale.
/// </summary>
public class Slomo : Singleton<Slomo>
{
	bool mPaused = false;
	bool mSuperPaused = false;

	float mDebugTimeScale = 1f;

	float mSlomoTimeScale = 1f;
	float m_pauseOverTime = 0f;	// amount of time to pause global slomo over
	
	// Goal Velocity is trying to match goal
	float mSlomoTimeScaleGoalVelocity = 0f;	/// set to zero to indicate done lerping
	float mSlomoTimeScaleGoal = 0f;

	/// <summary>
	/// -1 means no timed pause is pending.
	/// </summary>
	float m_pauseForTimeStart = -1f;
	float m_pauseForTimeAmt = -1f;

	Player playerInput { get; set; }

	void Slowmo() {
	}

	public void Initialize()
	{
		playerInput = ReInput.players.GetPlayer( BC.GlobalVars.Instance.currentPlayerId );
	}

	void Reset() {
		// Leaves the pause state and any running lerp untouched.
		mDebugTimeScale = mSlomoTimeScale = 1f;
	}

	public static bool HasTimePassedUnscaled(float fromTime, float timePassed) {
		return Time.unscaledTime > fromTime + timePassed;
	}

	public static bool HasTimePassedScaled(float fromTime, float timePassed) {
		return Time.time > fromTime + timePassed;
	}

	public bool superPaused {
		get {
			return mSuperPaused;
		}
		set {
			mSuperPaused = value;
		}
	}

	public bool paused {
		get {
			return mPaused;
		}
	}

	// NOTE - BattleChasers does NOT do the normal Unity time thing, so UI animations, etc will be affected by 
	// anything that does SetPaused or LerpTimeScale. If we want UI animation to run even when  the game 
	// is technically "paused", we need to make all relevant UI views animations use AnimatorUpdateMode.UnscaledTime
	// Note that if you do this, any UI animation you start after the pause is called will be at normal speed,
	// wont behave as you hope, and you'll have no idea whats going on. I did it with dungeon FTUE.
	public void SetPaused(bool value)
	{
		// Events fire only on a real change, so a repeated call with the same value stays silent.
		if (mPaused != value){
			if (value) {
				BC.SimpleEventSystem.Instance.NotifyEvent ("gamePaused");
			} else {
				BC.SimpleEventSystem.Instance.NotifyEvent ("gameUnpaused");
			}
		}
		mPaused = value;
	}

	public void LerpTimeScale(float lerpTime, float goalTimeScale)
	{
		mSlomoTimeScaleGoal = goalTimeScale;

		float timeScaleDelta = mSlomoTimeScaleGoal - mSlomoTimeScale;
		if (timeScaleDelta != 0)
		{
			// Velocity is per unscaled second. Going from 1 to 0.25 over 0.5 s gives 1.5 per
			// second.
			mSlomoTimeScaleGoalVelocity = Mathf.Abs (timeScaleDelta / lerpTime);
		}
		else
		{
			mSlomoTimeScaleGoalVelocity = 0f;
		}
	}

	public void PauseForSeconds (float time)
	{
		m_pauseForTimeStart = Time.unscaledTime;
		m_pauseForTimeAmt = time;

		SetPaused (true);
	}

	// Update is called once per frame
	public void Update ()
	{
		HandleDebugKeys();

		if (mPaused || mSuperPaused)
		{
			// Pausing overrides the debug and slomo scales and also freezes any slomo lerp.
			Time.timeScale = 0;
		}
		else 
		{
			// Applied before this frame's lerp step, so the new scale takes effect next frame.
			Time.timeScale = mDebugTimeScale * mSlomoTimeScale;

			if (mSlomoTimeScaleGoalVelocity != 0f)
			{
				float deltaTime = Time.unscaledDeltaTime * mDebugTimeScale; // cause everything else is slomo too

				mSlomoTimeScale = Mathf.MoveTowards(mSlomoTimeScale, mSlomoTimeScaleGoal, mSlomoTimeScaleGoalVelocity*deltaTime);

				if (mSlomoTimeScale == mSlomoTimeScaleGoal)
				{
					// Snaps exactly onto the goal and zeroes the velocity, which marks the lerp as
					// finished.
					mSlomoTimeScaleGoal = mSlomoTimeScale;
					mSlomoTimeScaleGoalVelocity = 0f;
				}
			}
		}

		// I moved this code because when you use the hard paused, you can't resume by pressing the key
		// because it wont run HandleDebugKeys...
		if (m_pauseForTimeStart >= 0 && HasTimePassedUnscaled( m_pauseForTimeStart, m_pauseForTimeAmt ) )
		{
			// Also ends any pause set elsewhere, since this unpauses unconditionally.
			SetPaused( false );
			m_pauseForTimeStart = -1;
			m_pauseForTimeAmt = -1;
		}
	}

	void HandleDebugKeys()
	{
		if (BC.GameKey.GetDebugButtonDown(playerInput, 41))
		{
			// The debug key cycles the time scale from 1 to 0, then to 0.1, then back to 1.
			if (mDebugTimeScale == 0)
			{
				mDebugTimeScale = 0.1f;
			}
			else if (mDebugTimeScale == 0.1f)
			{
				mDebugTimeScale = 1;
			}
			else
			{
				mDebugTimeScale = 0;
			}
		}
	}
}
