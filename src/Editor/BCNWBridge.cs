/*
 * Declares a MonoBehaviour subclass whose body defines no members.
 */
using UnityEngine;

public class BCNWBridge : MonoBehaviour
{

}
