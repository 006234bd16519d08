/*
 * Extension methods on ECardinalDirection. Flip returns the opposite direction. UnitVector and
 * UnitVector3 map a direction to a unit step: on the 2D plane north is +y, and on the 3D ground
 * plane north is +z with y left at zero. Any value other than the four compass points, such as
 * None, falls through to None or a zero vector.
 */
using UnityEngine;

public static class ExtensionMethods
{
    /// <summary>
    /// Vector2 and Vector3 are structs, so callers get a copy of these shared unit vectors and
    /// cannot change the fields through the returned value.
    /// </summary>
    static Vector2 northVec = new Vector2(0.0f, 1.0f);
    static Vector2 southVec = new Vector2(0.0f, -1.0f);
    static Vector2 westVec = new Vector2(-1.0f, 0.0f);
    static Vector2 eastVec = new Vector2(1.0f, 0.0f);
    
    static Vector3 northVec3 = new Vector3(0.0f, 0.0f, 1.0f);
    static Vector3 southVec3 = new Vector3(0.0f, 0.0f, -1.0f);
    static Vector3 westVec3 = new Vector3(-1.0f, 0.0f, 0.0f);
    static Vector3 eastVec3 = new Vector3(1.0f, 0.0f, 0.0f);

    public static ECardinalDirection Flip(this ECardinalDirection dir)
    {
        if (dir == ECardinalDirection.North) return ECardinalDirection.South;
        else if (dir == ECardinalDirection.South) return ECardinalDirection.North;
        else if (dir == ECardinalDirection.West) return ECardinalDirection.East;
        else if (dir == ECardinalDirection.East) return ECardinalDirection.West;
        return ECardinalDirection.None;
    }

    public static Vector2 UnitVector(this ECardinalDirection dir)
    {
        if (dir == ECardinalDirection.North) return northVec;
        else if (dir == ECardinalDirection.South) return southVec;
        else if (dir == ECardinalDirection.West) return westVec;
        else if (dir == ECardinalDirection.East) return eastVec;
        return Vector2.zero;
    }

    public static Vector3 UnitVector3(this ECardinalDirection dir)
    {
        if (dir == ECardinalDirection.North) return northVec3;
        else if (dir == ECardinalDirection.South) return southVec3;
        else if (dir == ECardinalDirection.West) return westVec3;
        else if (dir == ECardinalDirection.East) return eastVec3;
        // Vector2.zero converts implicitly to a Vector3 of (0,0,0), so the 3D lookup also yields a
        // zero vector for None.
        return Vector2.zero;
    }
}
