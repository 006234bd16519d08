/*
 * Starts a movie from StreamingAssets through the shared MoviePlayer singleton, passing the path,
 * the loop flag, an optional Wwise event name and the screen-shatter hold flag. If
 * waitUntilComplete is set, OnUpdate polls the player each frame and finishes once it reports it
 * is no longer playing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Plays a Movie from StreamingAssets.")]
	public class PlayStreamingMovieAirship : FsmStateAction
	{
		[RequiredField]
		public FsmString path;
		
		public FsmString wwiseEvent;
		
		public FsmBool loop;
		
		public FsmBool waitUntilComplete;
		
		public FsmBool holdForScreenShatter;

		public override void Reset()
		{
			path = null;
			wwiseEvent = null;
			loop = false;
			waitUntilComplete = true;
			holdForScreenShatter = false;
		}
		
		// Code that runs on entering the state.
		public override void OnEnter()
		{
			Debug.Log ("PlayStreamingMovieAirship.OnEnter()");
			
			// A wwiseEvent field that was never assigned is sent as an empty string.
			MoviePlayer.Instance.PlayMovie(path.Value, loop.Value, wwiseEvent != null ? wwiseEvent.Value : string.Empty, holdForScreenShatter.Value);
			
			if (!waitUntilComplete.Value)
			{
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate ();
			
			// The check asks the shared player whether anything is playing; it holds no handle to
			// this movie.
			if (!MoviePlayer.Instance.IsPlaying())
			{
				Debug.Log ("PlayStreamingMovieAirship.OnUpdate(): Finished playing movie.");
				Finish ();
			}
		}
	}
}
