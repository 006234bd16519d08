/*
 * Holds friendly and enemy colors; HeroReadySound does nothing.
 */
using UnityEngine;

public class SelectionCircle : MonoBehaviour
{
	public Color friendlyColor = Color.green;
	public Color enemyColor = Color.red;
	
	public void HeroReadySound () {}

}
