/*
 * Simulates and draws a fishing line as a chain of point particles solved with position-based
 * dynamics. Particle 0 is the lure end, mirrored from the lure's Rigidbody, and the last particle
 * is pinned on each solver pass to the attachment transform or to this object. CastLine launches
 * the lure and grows the chain from the pinned end while it flies; when the lure stops below the
 * player it splashes down, starts oscillating and arms a catch. StartReeling switches to a mode
 * that adds or drops particles with distance and keeps the lure inside the fishing bounds. Update
 * copies the positions into a LineRenderer tinted by the player's error factor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace BC
{
    public class FishingLine : MonoBehaviour
    {
        [SerializeField] GameObject m_splashEffectPrefab;
        [SerializeField] GameObject m_reelingCenteredSplashEffectPrefab;
        [SerializeField] GameObject m_reelingSplashEffectPrefab;
        [SerializeField] float m_reelingSplashEffectOffsetDistance = 1.2f;
        /// <summary>
        /// Applied scaled by each particle's inverse mass, so the lure particle (inverse mass 1/30
        /// with the default weight) falls far slower than rope particles. During a cast it is also
        /// added unscaled to the cast velocity.
        /// </summary>
        [SerializeField] Vector3 m_gravity = new Vector3(0.0f, -10.0f, 0.0f);
        /// <summary>
        /// Mass given to the lure Rigidbody and the source of particle 0's inverse mass.
        /// </summary>
        [SerializeField] float m_lureWeight = 30.0f;
        /// <summary>
        /// Fraction of every particle velocity removed each physics step; 0.002 keeps 99.8%.
        /// </summary>
        [SerializeField] float m_dampening = 0.002f;
        [SerializeField] float m_ropeMass = 1.0f;

        /// <summary>
        /// These lists are indexed alike: 0 is the lure end and the last entry the pinned end.
        /// Every add and remove touches each list, so their counts stay equal, with one fewer
        /// constraint than particles.
        /// </summary>
        List<DistanceConstraint> m_distConstraints = new List<DistanceConstraint>();
        List<Vector3> m_prevPositions = new List<Vector3>();
        List<Vector3> m_positions = new List<Vector3>();
        List<Vector3> m_velocities = new List<Vector3>();
        List<float> m_invMass = new List<float>();

        [SerializeField] float m_ropeLength = 1.0f;
        [SerializeField] float m_stiffness = 0.8f;
        /// <summary>
        /// Divides the rope length and mass, and caps growth while casting; reeling may add one
        /// particle beyond it.
        /// </summary>
        [SerializeField] int m_numSegments = 1;
        /// <summary>
        /// Constraint passes per physics step; this count also sets how stiffness is split across
        /// the passes.
        /// </summary>
        [SerializeField] int m_numSolverIterations = 4;
        /// <summary>
        /// Speed cap applied only by SetLureVelocity and AddLureVelocity.
        /// </summary>
        [SerializeField] float m_maxVelocity = 5.0f;

        public Transform cachedTransform { get; private set; }
        public Transform lureTransform { get; private set; }

        GameObject lureVisual { get; set; }
        OscillatingMovement lureOscillation { get; set; }
        Rigidbody lureRB { get; set; }

        LineRenderer lineRenderer { get; set; }

        GameObject splashEffect { get; set; }
        GameObject reelingCenteredSplashEffect { get; set; }
        GameObject reelingSplashEffect { get; set; }

        /// <summary>
        /// Lure velocity during flight, decayed and pulled by gravity each step until splashdown.
        /// </summary>
        Vector3 castVelocity { get; set; }

        public Vector3 lurePosition { get { return lureTransform.position; } }
        public Vector3 fixedPos { get { return (attachmentTransform != null) ? attachmentTransform.position : cachedTransform.position; } }
        /// <summary>
        /// Attachment position from the last casting step, used to carry the whole rope along when
        /// the rod moves.
        /// </summary>
        Vector3 attachmentPrevPos { get; set; }
        public Transform attachmentTransform { get; set; }

        float particleInvMass { get; set; }
        float particleDist { get; set; }
        int numRenderVerts { get; set; }
        float removeTimer { get; set; }
        float castTimer { get; set; }
        bool isCasting { get; set; }
        bool isReeling { get; set; }
        public bool pauseSimulation { get; set; }
        private void Awake()
        {
            pauseSimulation = false;
            cachedTransform = transform;
            // Splitting the rope evenly gives the per-particle inverse mass and rest spacing; mass
            // 1 over 4 segments, for example, gives inverse mass 4, and length 1 gives spacing
            // 0.25. Both are computed only here.
            particleInvMass = 1.0f / (m_ropeMass / m_numSegments);
            particleDist = m_ropeLength / m_numSegments;
            lineRenderer = gameObject.GetComponent<LineRenderer>();
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
            lineRenderer.startColor = Color.blue;
            lineRenderer.endColor = Color.white;
            lineRenderer.material = new Material(Shader.Find("Particles/Additive"));
            lineRenderer.startWidth = 0.02f;
            lineRenderer.endWidth = 0.02f;
            lineRenderer.numPositions = numRenderVerts;
            lineRenderer.sortingOrder = 3;

            // Lure setup runs only if a descendant named Lure exists. Its oscillation starts off
            // and stays off until splashdown.
            var lureObj = gameObject.FindChildByName("Lure", true);
            if (lureObj != null)
            {
                lureTransform = lureObj.transform;
                lureRB = lureObj.GetComponent<Rigidbody>();
                lureRB.mass = m_lureWeight;
                lureVisual = lureObj.FindChildByName("visual", true);
                lureOscillation = lureObj.GetComponent<OscillatingMovement>();
                lureOscillation.enabled = false;
            }
        }

        private void Start()
        {
            Reset();
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            foreach (Vector3 pos in m_prevPositions)
            {
                Gizmos.DrawSphere(pos, 0.1f);
            }
        }

        private void Update()
        {
            // Draws the positions snapshotted at the end of the last physics step. An errorFactor
            // of 0 gives a blue-to-white line and 1 an all-red one, with alpha forced to 1.
            for (int i = 0; i < numRenderVerts; i++)
            {
                lineRenderer.SetPosition(i, m_prevPositions[i]);
                Color startColor = (1.0f - FishingPlayer.current.errorFactor) * Color.blue + FishingPlayer.current.errorFactor * Color.red;
                startColor.a = 1.0f;
                lineRenderer.startColor = startColor;
                Color endColor = (1.0f - FishingPlayer.current.errorFactor) * Color.white + FishingPlayer.current.errorFactor * Color.red;
                endColor.a = 1.0f;
                lineRenderer.endColor = endColor;
            }
        }

        private void FixedUpdate()
        {
            // While paused, the lure is held still and neither the rope nor the lure is stepped.
            if (pauseSimulation)
            {
                lureRB.velocity = Vector3.zero;
                return;
            }
            if (isCasting || isReeling)
            {       
                // Growth decisions use where the lure will be after this step if it keeps particle
                // 0's velocity. addParticleDist is how much each current segment would have to
                // stretch to span that distance, and removeParticleDist is 40% of the spacing.
                Vector3 lurePos = lureTransform.position;
                Vector3 lureFuturePos = lurePos + m_velocities[0] * Time.fixedDeltaTime;
                float fixedLureDist = (lureFuturePos - fixedPos).magnitude;
                float maxRopeLength = m_positions.Count * particleDist;
                float addParticleDist = fixedLureDist / m_positions.Count - particleDist;
                float removeParticleDist = particleDist * 0.4f;
           
                if (isCasting)
                {
                    // The cast loses 1.2% of its speed per step and gains gravity, then overrides
                    // particle 0's velocity.
                    castVelocity *= 0.988f;
                    castVelocity += m_gravity * Time.fixedDeltaTime;
                    m_velocities[0] = castVelocity;

                    Vector3 attachmentPos = attachmentTransform.position;
                    // Shifting every particle by the attachment's movement keeps the line hanging
                    // from the rod when it moves mid-flight.
                    Vector3 attachmentDelta = attachmentPos - attachmentPrevPos;
                    attachmentPrevPos = attachmentPos;

                    for (int i = 0; i < m_positions.Count; i++)
                    {
                        m_positions[i] += attachmentDelta;
                        m_prevPositions[i] += attachmentDelta;
                    }
                }
                // Example: spacing 1, two particles and the lure 3.2 away give 3.2/2 - 1 = 0.6.
                // That is above 0.4, so one particle is added, up to m_numSegments.
                if (isCasting && addParticleDist > removeParticleDist && m_positions.Count < m_numSegments)
                {
                    addParticle();
                }
                else if (isReeling && m_positions.Count <= m_numSegments)
                {
                    // While reeling, slack is measured against twice the current rope length. A
                    // particle is added when the gap exceeds two spacings; otherwise one is
                    // dropped as long as more than two remain.
                    addParticleDist = (lureFuturePos - fixedPos).magnitude - maxRopeLength * 2.0f;
                    float minFreeRopeDist = particleDist * 2.0f;
                    if (addParticleDist > minFreeRopeDist)
                    {
                        addParticle();
                    }
                    else if (addParticleDist <= minFreeRopeDist && m_positions.Count > 2)
                    {
                        addParticleDist += removeParticleDist;
                        removeParticle();
                    }                  
                    // A zero inverse mass makes the lure particle immune to gravity and to
                    // constraint corrections, so it moves only by the velocity set on it, which
                    // the step merely damps.
                    m_invMass[0] = 0.0f;
                }
                else if (!isCasting && addParticleDist <= particleDist && m_positions.Count > 2)
                {
                    // Reached only while reeling with more particles than m_numSegments. It drops
                    // 1 particle, or 2 when the stretch nears a full spacing; for example, 0.9
                    // spacing divided by 0.4 spacing truncates to 2.
                    int maxAmountToRemove = Mathf.Max(1, (int)(addParticleDist / removeParticleDist));
                    for (int i = 0; i < maxAmountToRemove; i++)
                    {
                        removeParticle();
                    }
                }
            }

            physicsUpdate();

            int numParticles = m_positions.Count;

            if (lureTransform != null && numParticles > 0)
            {
                // Pushes the lure back inside the fishing bounds on x by adding the velocity that
                // covers the overshoot in one step. For example, min x 0, the lure at -0.5 and a
                // 0.02 s step add 25 to the x velocity.
                if (isReeling && FishSpawner.current != null)
                {
                    Bounds fishingBounds = FishSpawner.current.fishingBounds;
                    Vector3 boundaryMin = fishingBounds.min;
                    Vector3 boundaryMax = fishingBounds.max;
                    Vector3 lurePos = lureTransform.position;
                    if (lurePos.x < boundaryMin.x)
                    {
                        float xDelta = boundaryMin.x - lurePos.x;
                        float xVel = xDelta / Time.fixedDeltaTime;
                        Vector3 vel = m_velocities[0];
                        vel.x += xVel;
                        m_velocities[0] = vel;
                    }
                    else if (lurePos.x > boundaryMax.x)
                    {
                        float xDelta = boundaryMax.x - lurePos.x;
                        float xVel = xDelta / Time.fixedDeltaTime;
                        Vector3 vel = m_velocities[0];
                        vel.x += xVel;
                        m_velocities[0] = vel;
                    }
                }
                // The lure Rigidbody is authoritative for particle 0, so its position replaces the
                // simulated one each step.
                m_prevPositions[0] = lureTransform.position;
                m_positions[0] = lureTransform.position;
                // A lure that has nearly stopped below the player counts as landed. During a cast
                // this triggers the splashdown, which clears isCasting so it happens once.
                if (!isReeling && lureRB.velocity.sqrMagnitude < 0.001f && lureRB.position.y < FishingPlayer.current.cachedTransform.position.y)
                {
                    if (isCasting)
                    {
                        AkSoundEngine.PostEvent("fish_lure_splash", gameObject);
                        if (m_splashEffectPrefab != null)
                        {
                            splashEffect = GameObject.Instantiate(m_splashEffectPrefab, lureRB.position, Quaternion.identity);
                        }
                        if (BehaviourSingleton<ControllerRumbleManager>.Instance != null)
                        {
                            BehaviourSingleton<ControllerRumbleManager>.Instance.Rumble(1.0f, 1.0f);
                        }
                        float timeInAir = Time.time - castTimer;
                        Debug.Log("Time in air: " + timeInAir);
                        isCasting = false;
                        lureOscillation.SetLocalRange();
                        lureOscillation.enabled = true;
                        // Splashdown arms the catch attempt and broadcasts LureActivate with the
                        // landing point.
                        FishingPlayer.current.attemptCatch = true;
                        GenericContainer gc = new GenericContainer();
                        gc.Set("lurePos", lureRB.position);
                        SimpleEventSystem.Instance.NotifyEvent("LureActivate", gc);
                    }
                }
                else
                {
                    // Otherwise the simulated velocity drives the Rigidbody, so the lure follows
                    // the rope solve.
                    lureRB.velocity = m_velocities[0];
                }
            }
            // This snapshot is both what Update draws and the base the next step's updateVelocity
            // measures displacement from.
            for (int i = 0; i < numParticles; i++)
            {
                m_prevPositions[i] = m_positions[i];
            }

            if (reelingCenteredSplashEffect != null)
            {
                reelingCenteredSplashEffect.transform.position = lureTransform.position;
            }
        }

        /// <summary>
        /// Runs one position-based step. Forces and damping change the velocities, positions move
        /// by them, and constraints pull the positions back into shape. Velocities are then
        /// recomputed from the net displacement, so constraint corrections carry into the next
        /// step.
        /// </summary>
        void physicsUpdate()
        {
            float fixedDT = Time.fixedDeltaTime;

            applyForces(fixedDT);
            dampenVelocities(fixedDT);
            applyVelocity(fixedDT);
            for (int i = 0; i < m_numSolverIterations; ++i)
            {
                solveConstraints(fixedDT);
            }
            updateVelocity(fixedDT);
        }

        /// <summary>
        /// Restores a two-particle rope at the pinned end with a heavy lure particle and removes
        /// the reeling effects; Start calls it, and castLine reuses it before each cast.
        /// </summary>
        public void Reset()
        {
            m_prevPositions.Clear();
            m_positions.Clear();
            m_velocities.Clear();
            m_invMass.Clear();
            m_distConstraints.Clear();
            numRenderVerts = 0;
            lureOscillation.enabled = false;
            isReeling = false;
            isCasting = false;
            if (reelingSplashEffect != null)
            {
                Destroy(reelingSplashEffect);
            }
            if (reelingCenteredSplashEffect != null)
            {
                Destroy(reelingCenteredSplashEffect);
            }
            addParticle();
            addParticle();
            // Particle 0 is the lure, so its inverse mass comes from the lure weight rather than
            // the rope share.
            m_invMass[0] = 1.0f / m_lureWeight;
            if (lureTransform != null)
            {
                lureTransform.position = m_positions[0];
            }
        }

        public void StartReeling()
        {
            if (lureOscillation != null)
            {
                lureOscillation.enabled = false;
            }
            removeTimer = 0.2f;
            isReeling = true;
            // When this prefab is set, a hooked fish is needed: the splash is placed behind the
            // fish by the offset distance along its forward axis, parented to it and turned -90
            // degrees about Y. The centered splash below is unparented and follows the lure in
            // FixedUpdate. The landing splash is removed.
            if (m_reelingSplashEffectPrefab != null)
            {
                reelingSplashEffect = GameObject.Instantiate(m_reelingSplashEffectPrefab,
                    lureTransform.position - FishingPlayer.current.hookedFish.cachedTransform.forward * m_reelingSplashEffectOffsetDistance,
                    Quaternion.identity,
                    FishingPlayer.current.hookedFish.cachedTransform);
                Quaternion effectRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
                reelingSplashEffect.transform.localRotation = effectRotation;
            }
            if (m_reelingCenteredSplashEffectPrefab != null)
            {
                reelingCenteredSplashEffect = GameObject.Instantiate(m_reelingCenteredSplashEffectPrefab);
                reelingCenteredSplashEffect.transform.position = lureTransform.position;
            }
            if (splashEffect != null)
            {
                Destroy(splashEffect);
            }
        }

        /// <summary>
        /// Show and Hide both reset the line to its untinted colors.
        /// </summary>
        public void Show()
        {
            lineRenderer.startColor = Color.blue;
            lineRenderer.endColor = Color.white;
            lineRenderer.enabled = true;
            lureVisual.SetActive(true);
        }

        public void Hide()
        {
            lineRenderer.startColor = Color.blue;
            lineRenderer.endColor = Color.white;
            lineRenderer.enabled = false;
            lureVisual.SetActive(false);
        }

        public void SetLureVelocity(Vector3 velocity)
        {
            // Example: with a cap of 5, (6, 8, 0), whose length is 10, becomes (3, 4, 0);
            // velocities under the cap pass through unchanged.
            if (velocity.sqrMagnitude > (m_maxVelocity * m_maxVelocity))
            {
                m_velocities[0] = velocity.normalized * m_maxVelocity;
            }
            else
            {
                m_velocities[0] = velocity;
            }
        }

        public void AddLureVelocity(Vector3 velocity)
        {
            // The sum is clamped, not the added amount.
            m_velocities[0] += velocity;
            if (m_velocities[0].sqrMagnitude > (m_maxVelocity * m_maxVelocity))
            {
                m_velocities[0] = m_velocities[0].normalized * m_maxVelocity;
            }
        }

        public void SetPosition(Vector3 pos)
        {
            if (cachedTransform != null)
            {
                cachedTransform.position = pos;
            }
        }

        /// <summary>
        /// attachmentTransform must be set before casting, since this method and the casting step
        /// read its position directly. Once castLine finishes, the previous attachment position is
        /// set to the current one, so the first casting step carries no jump.
        /// </summary>
        public void CastLine(Vector3 velocity)
        {
            castTimer = Time.time;
            castVelocity = velocity;
            attachmentPrevPos = FishingPlayer.current.cachedTransform.position + FishingPlayer.current.cachedTransform.forward * 100.0f;
            castLine();
            attachmentPrevPos = attachmentTransform.position;
        }

        void castLine()
        {
            // Reset clears isCasting, so the immediate FixedUpdate runs as a plain step in which
            // the lure Rigidbody can take the cast velocity, and Update draws it. Only afterwards
            // does isCasting turn on growth for later steps.
            Reset();
            for (int i = 0; i < m_positions.Count; i++)
            {
                m_velocities[i] = castVelocity;
                m_positions[i] = fixedPos;
                m_prevPositions[i] = fixedPos;
            }
            FixedUpdate();
            Update();
            Show();
            isCasting = true;
        }
        void applyForces(float deltaTimeSeconds)
        {
            for (int i = 0; i < m_velocities.Count; ++i)
            {
                // Gravity scales with inverse mass, so a particle with zero inverse mass gets
                // none.
                m_velocities[i] += deltaTimeSeconds * m_invMass[i] * m_gravity;
            }
        }

        void dampenVelocities(float deltaTimeSeconds)
        {
            float retainmentMult = 1.0f - m_dampening;
            for (int i = 0; i < m_velocities.Count; ++i)
            {
                m_velocities[i] *= retainmentMult;
            }
        }

        void applyVelocity(float delaTimeSeconds)
        {
            for (int i = 0; i < m_positions.Count; ++i)
            {
                m_positions[i] += delaTimeSeconds * m_velocities[i];
            }
        }

        void updateVelocity(float deltaTimeSeconds)
        {
            // Velocity is the displacement since the last snapshot divided by the step, which
            // turns solver corrections into motion.
            float deltaTimeSecondsInv = 1.0f / deltaTimeSeconds;
            for (int i = 0; i < m_velocities.Count; ++i)
            {
                m_velocities[i] = (m_positions[i] - m_prevPositions[i]) * deltaTimeSecondsInv;
            }
        }

        void solveConstraints(float deltaTimeSeconds)
        {
            // Stiffness is clamped to [0, 1] and split so that applying the per-pass value over
            // all passes matches it: 1 - (1 - k)^(1/n). For example, k 0.8 and 4 passes give about
            // 0.331, since 0.669^4 ≈ 0.2.
            m_stiffness = Math.Max(0, m_stiffness);
            m_stiffness = Mathf.Min(1, m_stiffness);
            float stiffnessIterationInv = 1.0f / m_numSolverIterations;
            float stiffnessPerIteration = 1.0f - Mathf.Pow(1.0f - m_stiffness, stiffnessIterationInv);

            // The last particle is pinned on every pass; constraints may still move it, but the
            // next pass puts it back.
            if (m_positions.Count > 0)
            {
                Vector3 fixedPos = this.fixedPos;
                m_positions[m_positions.Count - 1] = fixedPos;
                m_prevPositions[m_prevPositions.Count - 1] = fixedPos;
            }

            foreach (var constraint in m_distConstraints)
            {
                int pointOneIdx = constraint.idxA;
                int pointTwoIdx = constraint.idxB;
                Vector3 pointOne = m_positions[pointOneIdx];
                Vector3 pointTwo = m_positions[pointTwoIdx];
                Vector3 diff = pointTwo - pointOne;
                float currDistSq = diff.sqrMagnitude;
                float minDist = constraint.restLength;
                // Only exact lengths are skipped. Stretch above 0.001 is softened by the per-pass
                // stiffness, while compression and smaller errors are corrected in full.
                if (Mathf.Abs(currDistSq - minDist * minDist) > 0.0f)
                {
                    diff.Normalize();
                    float currDist = Mathf.Sqrt(currDistSq);
                    float distError = currDist - minDist;
                    Vector3 correction = diff * distError;
                    if (distError > 0.001f)
                    {
                        correction *= stiffnessPerIteration;
                    }
                    // The error is split by inverse mass, each end moving toward the other. With
                    // the lure at 1/30 and a rope particle at 1, the lure moves 1/31 of the error
                    // and the rope particle 30/31.
                    float invMassSum = 1.0f / (m_invMass[pointOneIdx] + m_invMass[pointTwoIdx]);               
                    m_positions[pointOneIdx] += correction * (m_invMass[pointOneIdx] * invMassSum);
                    m_positions[pointTwoIdx] -= correction * (m_invMass[pointTwoIdx] * invMassSum);
                }
            }
        }

        /// <summary>
        /// Builds the full rope of m_numSegments particles, all at the pinned end, with a heavy
        /// lure particle, and snaps the lure to it.
        /// </summary>
        public void GenerateEntireRope()
        {
            m_prevPositions.Clear();
            m_positions.Clear();
            m_velocities.Clear();
            m_invMass.Clear();
            m_distConstraints.Clear();
            numRenderVerts = 0;

            for (int i = 0; i < m_numSegments; i++)
            {
                addParticle();
            }
            m_invMass[0] = 1.0f / m_lureWeight;
            if (lureTransform != null)
            {
                lureTransform.position = m_prevPositions[0];
            }
        }

        /// <summary>
        /// Appends a particle at the pinned end and links it to the previous one at rest spacing,
        /// so the chain grows from the rod side and particle 0 stays the lure. During a cast, the
        /// former last particle takes the lure's velocity and the new one the cast velocity.
        /// </summary>
        void addParticle()
        {
            m_prevPositions.Add(this.fixedPos);
            m_positions.Add(this.fixedPos);
            if (isCasting)
            {
                if (m_velocities.Count > 0)
                {
                    m_velocities[m_velocities.Count - 1] = m_velocities[0];
                }
                m_velocities.Add(castVelocity);
            }
            else
            {
                m_velocities.Add(Vector3.zero);
            }
            m_invMass.Add(particleInvMass);
            // idx is the new count, so idx - 1 is the new particle and idx - 2 its neighbour; the
            // second add, for example, links 1 to 0, and the first adds no constraint.
            int idx = m_positions.Count;
            if (idx > 1)
            {
                m_distConstraints.Add(new DistanceConstraint(idx - 1, idx - 2, particleDist));
            }
            numRenderVerts++;
            lineRenderer.numPositions = numRenderVerts;
        }
        /// <summary>
        /// Drops the last particle and the last constraint, so the chain shrinks from the rod side
        /// while particle 0 stays the lure.
        /// </summary>
        void removeParticle()
        {
            m_prevPositions.RemoveAt(m_prevPositions.Count - 1);
            m_positions.RemoveAt(m_positions.Count - 1);
            m_velocities.RemoveAt(m_velocities.Count - 1);
            m_invMass.RemoveAt(m_invMass.Count - 1);
            m_distConstraints.RemoveAt(m_distConstraints.Count - 1);
            numRenderVerts--;
            lineRenderer.numPositions = numRenderVerts;
        }

        /// <summary>
        /// Links two particle indices with the length the solver restores between them.
        /// </summary>
        private class DistanceConstraint
        {
            public DistanceConstraint(int particleOneIdx, int particleTwoIdx, float _restLength)
            {
                idxA = particleOneIdx;
                idxB = particleTwoIdx;
                restLength = _restLength;
            }
            public int idxA { get; private set; }
            public int idxB { get; private set; }
            public float restLength { get; private set; }
        }
    }
}
