/*
 * Pairs a buffable object with the seconds it has spent inside a trigger area.
 */
namespace BC
{
    using UnityEngine;

    public class BuffableObjectInTrigger 
    {
        public ICombatBuffObject buffableObj;
        public float timeInTrigger;

        public BuffableObjectInTrigger(ICombatBuffObject obj)
        {
            buffableObj = obj;
        }
    }
}
