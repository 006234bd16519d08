// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): the Bloom and DepthOfField camera
// components. Nothing is drawn; the components keep what is set on them.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class Bloom : MonoBehaviour
    {
    }

    [RequireComponent(typeof(Camera))]
    public class DepthOfField : MonoBehaviour
    {
    }
}
