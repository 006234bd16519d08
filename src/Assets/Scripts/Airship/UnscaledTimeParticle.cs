/*
 * Keeps a particle system animating while time scale is below 0.01 by stepping it with unscaled
 * delta time each frame.
 */
using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour
{
	private ParticleSystem thisParticleSystem { get; set; }

	private void Awake()
	{
		thisParticleSystem = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (Time.timeScale < 0.01f)
		{
			thisParticleSystem.Simulate(Time.unscaledDeltaTime, true, false);
			thisParticleSystem.Play();
		}
	}
}
