/*
 * Starts the MovieTexture held in an FSM object variable, applying the loop setting before Play.
 * The action then either finishes at once or stays in the state until playback stops, because
 * OnUpdate reads the variable again on every frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Plays a Movie Texture. Use the Movie Texture in a Material, or in the GUI.")]
	public class PlayMovieTextureAirship : FsmStateAction
	{
		[RequiredField]
		[ObjectType(typeof(MovieTexture))]
		public FsmObject movieTexture;
		
		public FsmBool loop;
		
		public FsmBool waitUntilComplete;

		public override void Reset()
		{
			movieTexture = null;
			loop = false;
			waitUntilComplete = true;
		}
		
		// Code that runs on entering the state.
		public override void OnEnter()
		{
			MovieTexture texture = movieTexture.Value as MovieTexture;

			if (texture != null)
			{
				texture.loop = loop.Value;
				texture.Play();
			}

			// With no texture, or when the state should not wait, the action finishes on entry and
			// OnUpdate does no polling.
			if (texture == null || !waitUntilComplete.Value)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate ();
			
			MovieTexture texture = movieTexture.Value as MovieTexture;
			
			if (texture == null || !texture.isPlaying)
			{
				Finish ();
			}
		}
	}
}
