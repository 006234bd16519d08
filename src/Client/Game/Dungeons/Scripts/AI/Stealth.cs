/*
 * Fades an object's material alpha between fully visible and m_stealthAlphaValue through an
 * AirshipRenderMaterialsManager, adding one if none exists. isHidden picks the fade direction each
 * frame, and a ForceVisible timer overrides it toward visible until the timer runs out.
 * SetHiddenFlag posts a sound event when the flag changes and restarts the transition clock.
 * Hiding turns the dungeonMaterialManager off, and it is turned back on only once alpha reaches 1.
 */
using UnityEngine;

namespace BC.AI
{
	public class Stealth : MonoBehaviour
	{
		[SerializeField]
		private string m_stealthEffectSound;
		
		[SerializeField]
		private string m_unstealthEffectSound;
		
		[SerializeField]
		private AirshipRenderMaterialsManager.NormalMapParams m_normalMapParams = new AirshipRenderMaterialsManager.NormalMapParams();
		
		[SerializeField]
		private AirshipRenderMaterialsManager.SpecularParams m_specularParams = new AirshipRenderMaterialsManager.SpecularParams();
		
		[SerializeField]
		private float m_stealthAlphaValue = 0.1f;
		
		[SerializeField]
		private float m_stealthTransitionTimeSeconds = 1.0f;
		
		[SerializeField]
		private bool m_startHidden = true;
		
		private AirshipRenderMaterialsManager materialsManager { get; set; }
		public Transform cachedTransform { get; private set; }

		private SkillShotCombatEffect stealthCombatEffect { get; set; }
		private float secondsElapsed { get; set; }
		private float alpha { get; set; }
		private float forceRevealDurationSeconds { get; set; }
		
		public bool isHidden { get; set; }
		
		protected virtual void Awake()
		{
			this.materialsManager = gameObject.GetComponent<AirshipRenderMaterialsManager>();
			
			if(materialsManager == null)
			{
				materialsManager = gameObject.AddComponent<AirshipRenderMaterialsManager>();
			}
			
			materialsManager.SetMapParams(m_normalMapParams, m_specularParams);
			
			this.forceRevealDurationSeconds = 0.0f;
			this.secondsElapsed = 0.0f;
			this.isHidden = this.m_startHidden;
			// A hidden start begins at 0, and the first hidden update sets alpha to the stealth
			// alpha.
			this.alpha = this.isHidden ? 0.0f : 1.0f;
			this.cachedTransform = this.transform;
			// Running Update here applies the starting alpha before the first frame is drawn.
			Update();
		}
		
		protected virtual void Start()
		{
			this.stealthCombatEffect = this.gameObject.GetComponent<SkillShotCombatEffect>();
		}

		//======================================================================
		//Methods
		//======================================================================
		protected virtual void Update()
		{
			// While the force-reveal timer is above 0 the object fades in even if it is hidden;
			// the timer counts down only here.
			if(this.isHidden && forceRevealDurationSeconds <= 0.0f)
			{
				UpdateHidden();
			}
			else
			{
				if(forceRevealDurationSeconds > 0.0f)
				{
					forceRevealDurationSeconds -= Time.deltaTime;
				}

				UpdateVisible();
			}
		}

		public void SetHiddenFlag(bool _isHidden)
		{
			//Fire off SFX if I went through the hidden flag.
			if(_isHidden != this.isHidden)
			{
				if(_isHidden && !m_stealthEffectSound.Blank())
				{
					AkSoundEngine.PostEvent(m_stealthEffectSound, this.gameObject);
				}
				else if(!m_unstealthEffectSound.Blank())
				{
					AkSoundEngine.PostEvent(m_unstealthEffectSound, this.gameObject);
				}
				
				// Restarting the clock gives each change a full transition time.
				this.secondsElapsed = 0.0f;
			}
			
			this.isHidden = _isHidden;
		}
		
		public void SetHidden()
		{
			this.SetHiddenFlag(true);
		}
		
		public void SetHiddenInTimeSeconds(float transitionTimeSeconds)
		{
			// The new transition time is kept for every later transition, not only for this one.
			this.m_stealthTransitionTimeSeconds = transitionTimeSeconds;
			this.SetHidden();
		}
		
		public void SetVisible()
		{
			this.SetHiddenFlag(false);
		}
		
		public void SetVisibleInTimeSeconds(float transitionTimeSeconds)
		{
			this.m_stealthTransitionTimeSeconds = transitionTimeSeconds;
			this.SetVisible();
		}
		
		public void SetStealthAlpha(float value)
		{
			this.m_stealthAlphaValue = value;
		}

		public void ForceVisible(float durationSeconds)
		{
			this.forceRevealDurationSeconds = durationSeconds;
		}

		private void UpdateHidden()
		{
			if(this.materialsManager == null)
			{
				return;
			}
			
			if((this.materialsManager.dungeonMaterialManager != null) && this.materialsManager.dungeonMaterialManager.enabled)
			{
				this.materialsManager.dungeonMaterialManager.enabled = false;
			}
			
			secondsElapsed += Time.deltaTime;
			
			if(secondsElapsed < this.m_stealthTransitionTimeSeconds)
			{
				// Fades at a fixed rate from the current alpha: with a 1 s transition, alpha drops
				// about 0.017 per frame at 60 fps and stops at the stealth alpha, and once the
				// time is up it is set there. A transition time of 0 skips this branch, so alpha
				// is set at once.
				float fadeRate = (1.0f/this.m_stealthTransitionTimeSeconds); //how much to fade per second
				alpha = alpha - (fadeRate*Time.deltaTime); //how much to fade this frame
				alpha = Mathf.Max(alpha, this.m_stealthAlphaValue); //clamp
				materialsManager.SetAlpha(alpha);
			}
			else if(alpha != this.m_stealthAlphaValue)
			{
				alpha = this.m_stealthAlphaValue;
				materialsManager.SetAlpha(alpha);
			}
		}

		private void UpdateVisible()
		{
			if(this.materialsManager == null)
			{
				return;
			}
			
			secondsElapsed += Time.deltaTime;
			
			if(secondsElapsed < this.m_stealthTransitionTimeSeconds)
			{
				float fadeRate = (1.0f/this.m_stealthTransitionTimeSeconds);
				alpha = alpha + (fadeRate*Time.deltaTime);
				alpha = Mathf.Min(alpha, 1.0f);
				materialsManager.SetAlpha(alpha);
				// Returning here keeps the dungeonMaterialManager off until the fade-in has
				// finished.
				return;
			}
			else if(alpha != 1.0f)
			{
				alpha = 1.0f;
				materialsManager.SetAlpha(alpha);
			}
			
			if((this.materialsManager.dungeonMaterialManager != null) && !this.materialsManager.dungeonMaterialManager.enabled)
			{
				this.materialsManager.dungeonMaterialManager.enabled = true;
			}
		}
	}
}
