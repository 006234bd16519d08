/*
 * Registers a console command that starts one fixed test movie through the MoviePlayer singleton,
 * and does nothing while a movie is already playing.
 */
using UnityEngine;
using Tilde;

public class MoviePlayerConsoleCommands {

	[ConsoleCommand("play_movie_test", "Plays a test movie")]
    public static void Command_PlayMovieTest(string[] vals)
    {
        if (!BehaviourSingleton<MoviePlayer>.Instance.IsPlaying())
        {
            BehaviourSingleton<MoviePlayer>.Instance.PlayMovie("Video/MG01.mp4", false, "MG01", false, true, false);
        }
    }
}
