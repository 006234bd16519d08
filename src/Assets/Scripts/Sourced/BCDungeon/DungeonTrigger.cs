/*
 * Raises onEnter or onExit whenever any collider enters or leaves this trigger, with no filtering.
 */
using UnityEngine;
using UnityEngine.Events;

public class DungeonTrigger : MonoBehaviour
{
    public UnityEvent onEnter;
    public UnityEvent onExit;
    
    void OnTriggerEnter(Collider other)
    {
        onEnter.Invoke();
    }
    
    void OnTriggerExit(Collider other)
    {
        onExit.Invoke();
    }
}
