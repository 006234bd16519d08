/*
 * Declares ELoreState: Locked (0, the default), Active and Complete.
 */
using UnityEngine;

namespace BC
{
    public enum ELoreState
    {
        Locked,
        Active,
        Complete
    }
}
