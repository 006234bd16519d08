using UnityEngine;
using System;
using System.Collections.Generic;
using BC;

/// <summary>
/// Plays one randomly chosen clip once on start. Needs an AudioSource on the same object.
/// </summary>
public class DungeonMusic : MonoBehaviour
{
	public List<AudioClip> musicPieces;						// list of pieces to randomly select from. 

	private AudioSource mAudioSource;							// mAudioSource reference.

	void Start ()
	{
		// Setup COMPONENTS.
		mAudioSource = GetComponent<AudioSource>();		// Reference the AudioSource component.


		StartMusic ();							// Start Music

	}

	private void StartMusic(){
		// An empty list leaves the object silent.
		if(musicPieces.Count > 0){
			//Randomly select a piece
			int randMusicPiece = UnityEngine.Random.Range(0, musicPieces.Count);  // Choose random piece

			mAudioSource.clip = musicPieces[randMusicPiece];  //Set music peice
			mAudioSource.Play();									// Play!
		}
	}
		
}
