/*
 * Registers the kill_dialogue console command, which closes the story popup.
 */
using UnityEngine;

public class StoryPopupConsoleCommands
{
	[Tilde.ConsoleCommand("kill_dialogue", "Clear dialogue popup.")]
	public static void Command_KillDialogue()
	{
		StoryPopupManager.Instance.Close();
	}
}
