/*
 * Reapplies the color field to the object's materials at start and whenever it changes afterwards.
 */
using UnityEngine;

public class MaterialColor : MonoBehaviour
{
    public Color color;
    Color mPreviousMaterialColor;

	private void Start ()
	{
		Apply();
	}

	private void Apply ()
	{
		mPreviousMaterialColor = color;
		gameObject.SetMaterialColor(color, false);
	}

	private void Update ()
	{
		if (mPreviousMaterialColor != color)
		{
			Apply();
		}
	}
}
