/*
 * Declares ECameraTargetState, whose last member is None and whose default is Tracking.
 */
using UnityEngine;
using DynamicFogAndMist;

namespace BC
{
    public enum ECameraTargetState
    {
        Tracking,
        Holding,
        Returning,
        Offset,
        Resetting,
        None,
    }
}
