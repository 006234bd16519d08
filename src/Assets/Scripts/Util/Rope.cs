/*
 * Simulates a hanging rope as a chain of point masses and draws it with a LineRenderer. In Awake
 * the particle lists are created. In Start the renderer is found or added and external forces are
 * collected. Each FixedUpdate first grows or shrinks the chain to m_numSegments particles. It then
 * draws the positions settled by the previous step and runs one position-based step: forces,
 * damping, integration, repeated distance-constraint passes, velocity from displacement, and a
 * copy into prevPositions. When attachment transforms are set, the first and last particles are
 * pinned to them on every constraint pass.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    /// <summary>
    /// The attribute makes Unity run this component's lifecycle callbacks in the editor as well as
    /// in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class Rope : MonoBehaviour
    {
        /// <summary>
        /// When set, particle 0 is moved onto this transform's position at the start of every
        /// constraint pass.
        /// </summary>
        [SerializeField]
        private Transform m_endAttachmentTransformA;

        /// <summary>
        /// When set, the last particle is pinned here, the same way particle 0 is pinned to A.
        /// </summary>
        [SerializeField]
        private Transform m_endAttachmentTransformB;

        /// <summary>
        /// This is added to the external forces and scaled by each particle's inverse mass, so it
        /// acts as a force rather than a fixed acceleration.
        /// </summary>
        [SerializeField]
        private Vector3 m_gravity = new Vector3 (0f, -10f, 0f);

        /// <summary>
        /// Fraction of velocity removed each fixed step: 0.002 multiplies every velocity by 0.998.
        /// </summary>
        [SerializeField]
        private float m_dampening = 0.002f;

        /// <summary>
        /// Split evenly across particles: with mass 1 and 4 segments, each particle weighs 0.25, so
        /// its inverse mass is 4.
        /// </summary>
        [SerializeField]
        private float m_ropeMass = 1f;

        /// <summary>
        /// Sets each neighbour rest distance as length / m_numSegments. With 4 particles that is
        /// 0.25, and the 3 links span 0.75.
        /// </summary>
        [SerializeField]
        private float m_ropeLength = 1f;

        /// <summary>
        /// Clamped into 0..1 inside solveConstraints and converted there to a per-pass stiffness.
        /// </summary>
        [SerializeField]
        private float m_stiffness = 0.8f;

        /// <summary>
        /// Number of particles that updateLength keeps in the lists. N particles give N-1 distance
        /// constraints.
        /// </summary>
        [SerializeField]
        private int m_numSegments = 1;

        /// <summary>
        /// How many times solveConstraints runs per fixed step. It is also the root used to spread
        /// stiffness over the passes.
        /// </summary>
        [SerializeField]
        private int m_numSolverIterations = 4;

        /// <summary>
        /// Set in Awake; addParticle uses its position as the rope's starting point.
        /// </summary>
        public Transform cachedTransform { get; private set; }

        /// <summary>
        /// Assigned in Start, so Show, Hide, addParticle and removeParticle need Start to have run.
        /// </summary>
        private LineRenderer lineRenderer { get; set; }
        /// <summary>
        /// Gathered once in Start from this object and its children; their forces are summed onto
        /// gravity every step.
        /// </summary>
        private IExternalForce[] externalForces {get; set;}

        #region Physics Data

        /// <summary>
        /// Appended in particle order, so constraint k links particle k+1 to particle k and the
        /// last entry belongs to the last particle.
        /// </summary>
        private List<DistanceConstraint> distConstraints { get; set; }

        /// <summary>
        /// Turns drawing back on without touching the simulation, which keeps running either way.
        /// </summary>
        public void Show ()
        {
			lineRenderer.enabled = true;
        }

        /// <summary>
        /// Pairs two particle indices with the rest distance that solveConstraints tries to keep
        /// between them.
        /// </summary>
        private class DistanceConstraint
        {
            public int idxA { get; private set; }

            public int idxB { get; private set; }

            public float restLength { get; private set; }

            public DistanceConstraint (int particleOneIdx, int particleTwoIdx, float _restLength)
            {
                idxA = particleOneIdx;
                idxB = particleTwoIdx;
                restLength = _restLength;
            }
        }

        // All are parallel lists
        private List<Vector3> prevPositions { get; set; }
        /// <summary>
        /// Index i in positions, prevPositions, velocities and invMass always refers to the same
        /// particle; add and remove keep the lists the same length.
        /// </summary>
        private List<Vector3> positions { get; set; }
        private List<Vector3> velocities { get; set; }
        private List<float> invMass { get; set; }

        /// <summary>
        /// Recomputed in updateLength before each particle is added. Particles that already exist
        /// keep the value they were created with.
        /// </summary>
        private float particleInvMass { get; set; }
        private float particleDist { get; set; }

		/// <summary>
		/// Kept equal to the particle count by addParticle and removeParticle, and used as the
		/// LineRenderer vertex count.
		/// </summary>
		private int numRenderVerts{ get; set; }

        #endregion

        // Use this for initialization
        void Awake ()
        {
            // The lists are created here rather than in Start so that they exist before any other
            // callback touches them.
            distConstraints = new List<DistanceConstraint> ();
            prevPositions = new List<Vector3> ();
            positions = new List<Vector3> ();
            velocities = new List<Vector3> ();
            invMass = new List<float> ();

            cachedTransform = transform;

            // Example: mass 2 and 4 segments give a particle mass of 0.5, so the inverse mass is
            // 2.
            particleInvMass = 1f / (m_ropeMass / m_numSegments); 
            particleDist = m_ropeLength / m_numSegments;
        }

        void Start ()
        {
            // An existing LineRenderer is reused as configured; only an added one gets these
            // default colours, material and width.
            lineRenderer = gameObject.GetComponent<LineRenderer> ();
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.AddComponent<LineRenderer> ();
                lineRenderer.SetColors (Color.blue, Color.white);
                lineRenderer.material = new Material (Shader.Find ("Particles/Additive"));
                lineRenderer.SetWidth (0.02f, 0.02f);
            }

            // Particles are only added in FixedUpdate, so the count is normally 0 here and grows
            // as addParticle runs.
            lineRenderer.SetVertexCount (numRenderVerts);
            externalForces = gameObject.GetComponentsInChildren<IExternalForce> ();
        }

        /// <summary>
        /// Draws a cyan sphere at each particle's last settled position.
        /// </summary>
        private void OnDrawGizmos ()
        {
            Gizmos.color = Color.cyan;
            int numPositions = positions.Count;
            for (int i = 0; i < numPositions; ++i)
            {
                Gizmos.DrawSphere (prevPositions [i], 0.1f);
            }
        }

        public void Hide ()
        {
			lineRenderer.enabled = false;
        }

        /// <summary>
        /// The chain is resized first so the drawing loop and the physics step see matching list
        /// sizes. Drawing happens before physicsUpdate, so the line shows the result of the
        /// previous step.
        /// </summary>
        void FixedUpdate ()
        {
            updateLength ();
			for (int i = 0; i < numRenderVerts; i++)
            {
				lineRenderer.SetPosition (i, prevPositions[i]);
            }
            physicsUpdate ();
        }

        /// <summary>
        /// Empties all particle data. The next FixedUpdate rebuilds m_numSegments particles from
        /// the current transform, so the rope snaps back to its starting layout.
        /// </summary>
        public void Reset ()
        {
			numRenderVerts = 0;
            prevPositions.Clear ();
            positions.Clear ();
            velocities.Clear ();
            invMass.Clear ();
            distConstraints.Clear ();
        }

        /// <summary>
        /// Brings the particle count to m_numSegments by adding at or removing from the end.
        /// Example: 2 particles and a target of 4 adds 2.
        /// </summary>
        private void updateLength ()
        {
            int numPositions = positions.Count;
            if (numPositions == m_numSegments)
            {
                return;
            }
            else if (numPositions < m_numSegments)
            {
                for (int i = 0; i < (m_numSegments - numPositions); ++i)
                {
                    // Refreshed inside the loop so that new particles pick up current edits to
                    // mass and length.
                    particleInvMass = 1f / (m_ropeMass / m_numSegments); 
                    particleDist = m_ropeLength / m_numSegments;
                    addParticle ();
                }
            }
            else
            {
                // Removes from the tail, so particle 0 and its attachment stay in place.
                for (int i = 0; i < (numPositions - m_numSegments); ++i)
                {
                    removeParticle ();
                }
            }
        }

        /// <summary>
        /// One position-based dynamics step: positions are predicted from velocity, corrected by
        /// constraints, and the correction is folded back into the velocities.
        /// </summary>
        private void physicsUpdate ()
        {
            int numParticles = positions.Count;

            float deltaTimeSeconds = Time.fixedDeltaTime;

            applyForces (deltaTimeSeconds);
            dampenVelocities (deltaTimeSeconds);
            applyVelocity (deltaTimeSeconds);

            // Each extra pass reduces the remaining stretch further; the per-pass stiffness
            // accounts for how many passes run.
            for (int i = 0; i < m_numSolverIterations; ++i)
            {
                solveConstraints (deltaTimeSeconds);
            }

            // This must run after the constraint passes so that the velocities include the
            // corrections. It must also run before updatePositions overwrites prevPositions.
            updateVelocity (deltaTimeSeconds);
            updatePositions (deltaTimeSeconds);
        }

        /// <summary>
        /// One combined force is applied to every particle. A particle's velocity change is dt ×
        /// inverse mass × force, so lighter particles speed up more.
        /// </summary>
        private void applyForces (float deltaTimeSeconds)
        {
            Vector3 force = m_gravity;
            if (externalForces != null)
            {
                foreach (var extForce in externalForces)
                {
                    force += extForce.GetForce ();
                }
            }

            for (int i = 0; i < velocities.Count; ++i)
            {
                velocities [i] += deltaTimeSeconds * invMass [i] * force;
            }
        }

        /// <summary>
        /// Damping is applied once per step and is not scaled by the time step.
        /// </summary>
        private void dampenVelocities (float deltaTimeSeconds)
        {
            float dampening = 1f - m_dampening;
            for (int i = 0; i < velocities.Count; ++i)
            {
                velocities [i] *= dampening;
            }
        }

        /// <summary>
        /// Moves each particle by its velocity to get an unconstrained prediction that the
        /// constraint passes then correct.
        /// </summary>
        private void applyVelocity (float delaTimeSeconds)
        {
            for (int i = 0; i < positions.Count; ++i)
            {
                positions [i] += delaTimeSeconds * velocities [i];
            }
        }

        /// <summary>
        /// Velocity is the net displacement over the step. Example: a move of 0.02 in a 0.02 s step
        /// gives 1 unit per second.
        /// </summary>
        private void updateVelocity (float deltaTimeSeconds)
        {
            float inverseTime = 1f / deltaTimeSeconds;
            for (int i = 0; i < velocities.Count; ++i)
            {
                velocities [i] = (positions [i] - prevPositions [i]) * inverseTime;
            }
        }

        /// <summary>
        /// The settled positions become the start of the next step and the points the line draws.
        /// </summary>
        private void updatePositions (float deltaTimeSeconds)
        {
            for (int i = 0; i < positions.Count; ++i)
            {
                prevPositions [i] = positions [i];
            }
        }

        /// <summary>
        /// Stiffness is spread over the passes as 1-(1-k)^(1/n). Example: k 0.8 and n 4 give about
        /// 0.331 per pass, and 0.669^4 ≈ 0.2 of the error remains, which matches a single pass at
        /// 0.8.
        /// </summary>
        private void solveConstraints (float deltaTimeSeconds)
        {
            // The serialized field itself is clamped, so out-of-range inspector values are
            // rewritten.
            m_stiffness = Mathf.Max (0f, m_stiffness);
            m_stiffness = Mathf.Min (1f, m_stiffness);

            float stiffnessExp = 1f / m_numSolverIterations;
            float stiffness = 1f - Mathf.Pow(1f - m_stiffness, stiffnessExp);

            // Both the position and the previous position are pinned, so the pin itself adds no
            // velocity to the end particle.
            if (positions.Count > 0)
            {
                if (m_endAttachmentTransformA != null)
                {
                    Vector3 fixedPos = m_endAttachmentTransformA.position;
                    positions [0] = fixedPos;
                    prevPositions [0] = fixedPos;
                }

                if (m_endAttachmentTransformB != null)
                {
                    Vector3 fixedPos = m_endAttachmentTransformB.position;
                    positions [positions.Count - 1] = fixedPos;
                    prevPositions [prevPositions.Count - 1] = fixedPos;
                }
            }

            // Constraints are solved one after another, and each one reads positions already moved
            // by earlier constraints in the same pass.
            foreach (var constraint in distConstraints)
            {
                int particleOneIdx = constraint.idxA;
                int particleTwoIdx = constraint.idxB;

                Vector3 particleOnePos = positions [particleOneIdx];
                Vector3 particleTwoPos = positions [particleTwoIdx];

                Vector3 difference = particleTwoPos - particleOnePos;

                // The squared length is compared first, and the square root is only taken when the
                // length differs from the rest length.
                float dist = difference.sqrMagnitude;
                float restLength = constraint.restLength;

                if (Mathf.Abs (dist - (restLength * restLength)) > 0f)
                {
                    // difference points from particle A to particle B. When stretched, adding the
                    // correction to A and subtracting it from B pulls them together; when
                    // compressed, it pushes them apart.
                    difference.Normalize ();
                    float actualDist = Mathf.Sqrt (dist);
                    float constraintError = actualDist - restLength;
                    Vector3 correction = difference * constraintError;

                    // Only stretch beyond 0.001 is softened by stiffness; compression and tiny
                    // stretch are removed in full.
                    if (constraintError > 0.001f)
                    {
                        correction *= stiffness;
                    }

                    // Each particle moves in proportion to its share of the inverse mass. With
                    // equal masses and an error of 0.1 at full strength, each particle moves 0.05.
                    float invMassSum = 1f / (invMass [particleOneIdx] + invMass [particleTwoIdx]);

                    positions [particleOneIdx] += correction * (invMass [particleOneIdx] * invMassSum);
                    positions [particleTwoIdx] -= correction * (invMass [particleTwoIdx] * invMassSum);
                }
            }
        }

        /// <summary>
        /// Places the new particle particleDist × its index away from the object, along the
        /// direction from A to B when both ends are attached and straight down otherwise. Example:
        /// index 2 with a distance of 0.25 lands 0.5 away.
        /// </summary>
        private void addParticle ()
        {
            Vector3 pos = cachedTransform.position;

            if (m_endAttachmentTransformB != null && m_endAttachmentTransformA != null)
            {
                pos += (m_endAttachmentTransformB.position - m_endAttachmentTransformA.position).normalized * particleDist * positions.Count;
            }
            else
            {
                pos += Vector3.down * particleDist * positions.Count;
            }

			prevPositions.Add (pos);
			positions.Add (pos);
			velocities.Add (Vector3.zero);
			invMass.Add (particleInvMass);

            int numParticles = positions.Count; 
            if (numParticles > 1)
            {
                // Links the new particle to the one before it with the current particleDist as its
                // rest length.
                distConstraints.Add (new DistanceConstraint (numParticles - 1, numParticles - 2, particleDist));
            }
			numRenderVerts++;
			// The line's vertex count grows with the chain; this call needs the LineRenderer from
			// Start.
			lineRenderer.SetVertexCount (numRenderVerts);
        }

        /// <summary>
        /// Drops the last particle and the last constraint together, which stay matched because
        /// constraints are appended in particle order.
        /// </summary>
        private void removeParticle ()
        {
			prevPositions.RemoveAt (prevPositions.Count - 1);
			positions.RemoveAt (positions.Count - 1);
			velocities.RemoveAt (velocities.Count - 1);
			invMass.RemoveAt (invMass.Count - 1);
            distConstraints.RemoveAt (distConstraints.Count - 1);
			numRenderVerts--;
			lineRenderer.SetVertexCount (numRenderVerts);
        }
    }
}
