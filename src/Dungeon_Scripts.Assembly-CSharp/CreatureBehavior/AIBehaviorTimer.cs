/*
 * Serializable gate for AI behaviors: IsTime turns true once Time.time has passed both a randomly
 * drawn activation time and a randomly drawn cooldown time.
 */
namespace BC.AI
{
    using UnityEngine;

    [System.Serializable]
    public class AIBehaviorTimer
    {
        public float minActivationTime;
        public float maxActivationTime;
        public float minCooldownTime;
        public float maxCooldownTime;

        #region Properties

        float activationTime { get; set; }
        float cooldownTime { get; set; }
        #endregion

        public AIBehaviorTimer()
        {
            activationTime = 0.0f;
            cooldownTime = 0.0f;
        }

        public void SetNextActivationTime()
        {
            // Example: at time 10 with a 1 to 3 range, activation opens between 11 and 13. Both
            // times start at 0, so a fresh timer is already open.
            activationTime = Time.time + Random.Range(minActivationTime, maxActivationTime);
        }

        public void SetNextCooldownTime()
        {
            cooldownTime = Time.time + Random.Range(minCooldownTime, maxCooldownTime);
        }

        public bool IsTime()
        {
            float now = Time.time;

            return now >= activationTime && now >= cooldownTime;
        }
    }
}
