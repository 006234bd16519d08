/*
 * Stores a station's State and, if the GameObject has an Animator (cached in Awake), sets its
 * "Active" bool true only while the state is Active.
 */
using UnityEngine;

namespace BC
{
    class WorldBlinkStation : MonoBehaviour
    {
        public enum State
        {
            None,
            Locked,
            Inactive,
            Active,
        }
        Animator animator { get; set; }
        State state { get; set; }
        public void SetState(State s)
        {
            state = s;
            if(animator != null)
                animator.SetBool("Active", state == State.Active);
        }
        private void Awake()
        {
            animator = GetComponent<Animator>();
        }
    }
}
