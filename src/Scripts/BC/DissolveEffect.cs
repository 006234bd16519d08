/*
 * Drives a dissolve amount between 0 (visible) and 1 (dissolved) on an
 * AirshipRenderMaterialsManager, which it finds on the same object or adds if none is there. Awake
 * configures the manager and sets the starting state. Each Update then moves the amount linearly
 * toward the target given by isDissolved and passes it to the manager's SetDissolve. The Set
 * methods only change the target and restart the timer, so reversing mid-way continues from the
 * current amount instead of jumping.
 */
using UnityEngine;

namespace BC
{
    public class DissolveEffect : MonoBehaviour
    {
        [SerializeField]
        private Material m_dissolveMaterialOverride;
        [SerializeField]
        private bool m_startDissolved;
        [SerializeField]
        [Range(0, 1)]
        private float m_debugTestDissolve;

        [SerializeField]
        private AirshipRenderMaterialsManager.NormalMapParams m_normalMapParams = new AirshipRenderMaterialsManager.NormalMapParams();
        [SerializeField]
        private AirshipRenderMaterialsManager.SpecularParams m_specularParams = new AirshipRenderMaterialsManager.SpecularParams();
        [SerializeField]
        private float m_transitionTimeSeconds = 1.0f;

        private AirshipRenderMaterialsManager materialsManager { get; set; }
        
        public Transform cachedTransform { get; private set; }
        private float secondsElapsed { get; set; }

        /// <summary>
        /// Current dissolve amount, held in 0..1 by the clamps in the update steps.
        /// </summary>
        private float effectValue { get; set; }
        //false means the object is visible

        public bool isDissolved { get; set; }

        protected virtual void Awake()
        {
            materialsManager = GetComponent<AirshipRenderMaterialsManager>();

            if (materialsManager == null)
            {
                materialsManager = gameObject.AddComponent<AirshipRenderMaterialsManager>();
            }
            materialsManager.SetMapParams(m_normalMapParams, m_specularParams);

            // Only override the material if it has been set...
            if (m_dissolveMaterialOverride != null)
            {
                materialsManager.dissolveShaderMaterial = m_dissolveMaterialOverride;
            }
            
            secondsElapsed = 0;
            isDissolved = m_startDissolved;
            // The amount starts exactly at its target, so there is no ramp at startup.
            effectValue = isDissolved ? 1 : 0;
            cachedTransform = transform;

            // Runs one step at once so the manager can receive the starting amount before the
            // first frame. If that step already passes the transition time, nothing is sent,
            // because the amount is already at its target.
            Update();
        }

        protected virtual void Start()
        {

        }

        protected virtual void Update()
        {
            if (isDissolved) UpdateDissolved();
            else UpdateVisible();
        }

        public void SetDissolvedFlag(bool _isDissolved)
        {
            // The timer restarts only on a real change, so asking for the same state again does
            // not extend a running transition.
            if (_isDissolved != isDissolved) secondsElapsed = 0;
            isDissolved = _isDissolved;
        }

        public void SetDissolved()
        {
            SetDissolvedFlag(true);
        }

        public void SetDissolvedInTimeSeconds(float transitionTimeSeconds)
        {
            // The new duration is stored and also applies to every later transition.
            m_transitionTimeSeconds = transitionTimeSeconds;
            SetDissolved();
        }

        public void SetVisible()
        {
            SetDissolvedFlag(false);
        }

        public void SetNonDissolvedInTimeSeconds(float transitionTimeSeconds)
        {
            m_transitionTimeSeconds = transitionTimeSeconds;
            SetVisible();
        }

        void UpdateDissolved()
        {
            if (materialsManager == null) return;
            secondsElapsed += Time.deltaTime;
            // With a zero or negative duration this is never true, so the amount snaps straight to
            // the target.
            if (secondsElapsed < m_transitionTimeSeconds)
            {
                // Rate per second. With a 1 s duration and 0.02 s frames, each frame adds 0.02 and
                // the amount reaches 1 after 50 frames. Starting part-way, say at 0.4, it reaches
                // 1 early and the clamp holds it there.
                float deltaValue = 1f / m_transitionTimeSeconds;
                effectValue += deltaValue * Time.deltaTime;
                effectValue = Mathf.Min(effectValue, 1.0f);
                materialsManager.SetDissolve(effectValue);
            }
            else if (effectValue != 1.0f)
            {
                // Once the time is up, sets exactly 1 in case frame steps left it short. Later
                // frames send nothing.
                effectValue = 1.0f;
                materialsManager.SetDissolve(effectValue);
            }
        }

        /// <summary>
        /// Mirror of UpdateDissolved, moving toward 0 instead.
        /// </summary>
        void UpdateVisible()
        {
            if (materialsManager == null) return;
            secondsElapsed += Time.deltaTime;
            if (secondsElapsed < m_transitionTimeSeconds)
            {
                float deltaValue = 1f / m_transitionTimeSeconds;
                effectValue -= deltaValue * Time.deltaTime;
                effectValue = Mathf.Max(effectValue, 0.0f);
                materialsManager.SetDissolve(effectValue);
            }
            else if (effectValue != 0.0f)
            {
                effectValue = 0.0f;
                materialsManager.SetDissolve(effectValue);
            }
        }
    }

}
