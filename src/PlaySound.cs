/*
 * Exposes an audio clip and a volume that defaults to 1 as inspector fields.
 */
using UnityEngine;


public class PlaySound : MonoBehaviour
{
	public AudioClip audioClip;
	public float volume = 1;

	public void Start ()
	{
	}
}
