using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes onEnter when an object tagged "Player" enters this 2D trigger collider; other colliders
/// are ignored.
/// </summary>
public class CutsceneTrigger : MonoBehaviour {
    public UnityEvent onEnter = new UnityEvent();

    const string playerString = "Player"; 

    void Start() {
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.CompareTag(playerString)) {
            Debug.Log("CutsceneTrigger.Enter");
            onEnter.Invoke();
        }
    }
}
