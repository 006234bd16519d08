/*
 * Holds inspector-set values for target highlights: good and bad effect colors, each with a
 * mouse-over variant, plus alpha and fighter brightness.
 */
using UnityEngine;

public class TargetCircle : MonoBehaviour {
	public Color goodEffectColor;
	public Color goodEffectMouseOverColor;
	public Color badEffectColor;
	public Color badEffectMouseOverColor;
	public float alpha = 1.0f;
    public float fighterBrightness = 1.0f;
}
