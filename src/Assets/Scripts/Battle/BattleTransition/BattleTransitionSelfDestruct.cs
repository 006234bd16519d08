/*
 * Two seconds after being added, hides the object's renderers, optionally raises
 * "combatShatterEnd", then destroys the object 0.1 seconds later.
 */
using UnityEngine;
using System.Collections;

public class BattleTransitionSelfDestruct : MonoBehaviour
{
    public bool notifyEvent { get; set; }

    IEnumerator Start()
    {
        yield return new WaitForSeconds(2.0f);

        gameObject.SetRendererEnabled(false);

        if (notifyEvent)
        {
            BC.SimpleEventSystem.Instance.NotifyEvent("combatShatterEnd");
        }

        Destroy(gameObject, 0.1f);
    }
}
