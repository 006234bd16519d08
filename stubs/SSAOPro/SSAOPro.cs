// Stand-in for SSAO Pro (Thomas Hourdel): the global SSAOPro camera component (screen-space ambient occlusion).
// Nothing is drawn; the component keeps what is set on it.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class SSAOPro : MonoBehaviour
{
}
