/*
 * Trigger component that raises onPlayerEnter when a Player-tagged collider enters; the overworld
 * scene and exit object name are only stored here for other code to read.
 */
using UnityEngine;
using UnityEngine.Events;

public class RoomExitToOverworld : MonoBehaviour
{
    public string overworldScene;
    public string overworldExitObjectName;

    private const string playerTagName = "Player";

    [HideInInspector]
    public UnityEvent onPlayerEnter = new UnityEvent();

    #region Triggers
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag(playerTagName))
        {
            onPlayerEnter.Invoke();
        }
    }

    void OnTriggerExit(Collider other)
    {
    }
    #endregion
}
