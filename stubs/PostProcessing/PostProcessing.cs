// Stand-in for Unity's Post-processing Stack v1 (UnityEngine.PostProcessing): the PostProcessingBehaviour camera component
// and its PostProcessingProfile asset. Nothing is drawn; the component keeps what is set on it.
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    [RequireComponent(typeof(Camera))]
    public class PostProcessingBehaviour : MonoBehaviour
    {
    }
}
