/*
 * Declares iTweenFSMType, listing tween kinds from all through look.
 */
using UnityEngine;

public enum iTweenFSMType { all, move, rotate, scale, shake, position, value, look }
