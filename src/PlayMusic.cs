/*
 * Keeps background music going. Start finds or adds an AudioSource and plays a random clip from
 * m_audioClips. Update moves this object to Camera.current and starts another random clip whenever
 * playback stops. An empty clip list disables the component, which stops Update.
 */
using UnityEngine;

using System.Collections.Generic;

public class PlayMusic : MonoBehaviour
{
	public List<AudioClip> m_audioClips;
	private AudioSource m_audioSource;
	public float m_volume = 1;
	public bool m_loop = true;

	void Start ()
	{
		try {  m_audioSource = GetComponent<AudioSource>(); } catch { /* Just in case the game version changes */ }
		if(m_audioSource == null)
		{
			m_audioSource = gameObject.AddComponent<AudioSource>();
		}
		MoveToCamera();
		StartMusic();
	}
	
	void Update ()
	{
		MoveToCamera();
		if(m_audioSource.isPlaying == false)
		{
			StartMusic();
		}
	}

	void MoveToCamera()
	{
		// Skipped whenever Camera.current is null, so the object keeps its last position.
		if (Camera.current != null) this.transform.position = Camera.current.transform.position;
	}

	void StartMusic()
	{
		if(m_audioClips.Count > 0)
		{
			// Each pick is independent, so the same clip can play twice in a row.
			int randomIndex = Random.Range(0, m_audioClips.Count);
			this.m_audioSource.clip = m_audioClips[randomIndex];
			this.m_audioSource.volume = m_volume;
			this.m_audioSource.Play();
		}
		else
		{
			this.enabled = false;
		}
	}
}
