using UnityEngine;

public class ASGizmos
{	/// <summary>
	/// Point on circle helper.
	/// </summary>
	/// <returns>The on circle helper.</returns>
	/// <param name="theta">Theta.</param>
	/// <param name="center">Center.</param>
	/// <param name="radius">Radius.</param>
	private static Vector3 PointOnCircleHelper(float theta, Vector2 center, float radius)
	{
		// The circle lies in the XY plane with z fixed at 0.
		return new Vector3(center.x + radius*Mathf.Cos(theta), center.y + radius*Mathf.Sin(theta), 0.0f);
	}
	
	/// <summary>
	/// Draws the circle2 d.
	/// </summary>
	/// <param name="center">Center.</param>
	/// <param name="radius">Radius.</param>
	public static void DrawCircle2D(Vector2 center, float radius)
	{
		// Steps 0.1 rad, about 63 segments; the last runs from 6.2 to 6.3, just past 2π, so the
		// circle closes.
		for(float a = 0.0f; a < Mathf.PI*2.0f; a += 0.1f)
		{
			Vector3 start = PointOnCircleHelper(a, center, radius);
			Vector3 end = PointOnCircleHelper(a + 0.1f, center, radius);
			
			Gizmos.DrawLine(start, end);
		}
	}
}
