// Stand-in for the Wwise (Audiokinetic) Unity integration: namespace AK.Wwise (src has `using AK;` and uses none of its types).
namespace AK.Wwise
{
    // The game only imports the AK namespace; none of its types are used.
    internal static class WwiseNamespace { }
}
