/*
 * Declares an empty BCDungeon MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using BC;

namespace BCDungeon
{
    public class Cellar : MonoBehaviour
    {
    }
}
