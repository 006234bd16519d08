/*
 * Ends the active fishing session when the current fishing player's own object enters this trigger
 * collider, provided a fishing manager is active.
 */
using UnityEngine;

namespace BC
{
    [RequireComponent( typeof( Collider ) )]
    public class FishingExit : MonoBehaviour {

        void OnTriggerEnter( Collider other ) 
        {
            if( FishingPlayer.current != null &&
                other.gameObject == FishingPlayer.current.gameObject &&
                FishingManager.current != null )
            {
                FishingManager.current.EndFishing();
            }
        }
    }
}
