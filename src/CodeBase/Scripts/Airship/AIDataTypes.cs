/*
 * Declares BC.AI types: walking and running movement states, the contract a creature behavior
 * implements, and the status values its update returns.
 */
using UnityEngine;


namespace BC
{
    namespace AI
    {

        public enum EMovementState
        {
            Idle,
            Walking,
            Running,
        }

        public interface ICreatureBehavior
        {
            string                     behaviorName { get; }
            bool                       CanExecuteBehavior();
            void                       StartBehavior();
            void                       PreUpdate();
            EBehaviorUpdateStatus      UpdateBehavior();
            void                       EndBehavior();
        }

        public enum EYieldType
        {
            NORMAL,
            FINISH_ON_CHANGE,
            /// <summary>
            /// YIELD is another name for NORMAL, so both equal 0 and a switch cannot have a case
            /// for each.
            /// </summary>
            YIELD = NORMAL
        }

        public enum EBehaviorUpdateStatus
        {
            CONTINUE,
            YIELD,
            FINISH_ON_CHANGE_YIELD,
            FINISHED
        }

    }
    
}
