/*
 * Instantiates an effect and, if attach is given, parents it there keeping its local position,
 * rotation and scale.
 */
using UnityEngine;

public class Effects 
{
    public Effects()
    {

    }

    // Attaches a gameobject/effect to another gameobject
    public static GameObject SpawnEffect(GameObject effect, GameObject attach)
    {
        GameObject effectInstance = GameObject.Instantiate(effect);

        if (attach)
            effectInstance.transform.SetParent(attach.transform, false);

        return effectInstance;
    }
}
