/*
 * Holds the four glow colors FighterUI chooses between.
 */
using UnityEngine;

public class FighterUIPrefab : MonoBehaviour
{
	public Color goodEffectColor;
	public Color goodEffectMouseOverColor;
	public Color badEffectColor;
	public Color badEffectMouseOverColor;

}
