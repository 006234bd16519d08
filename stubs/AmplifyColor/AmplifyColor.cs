// Stand-in for Amplify Color (Amplify Creations): the global AmplifyColorBase / AmplifyColorEffect camera components
// (LUT colour grading). Nothing is drawn; the components keep what is set on them. (AmplifyColor.Quality lives in src.)
using UnityEngine;

public class AmplifyColorBase : MonoBehaviour
{
    /// <summary>Blend between the LUT and the blend LUT, 0 to 1.</summary>
    public float BlendAmount;
    /// <summary>The transform whose position picks the Amplify Color volumes that apply (the camera when null).</summary>
    public Transform TriggerVolumeProxy;
}

public sealed class AmplifyColorEffect : AmplifyColorBase
{
}
