/*
 * Console commands that read, set, clear or cycle named global variables through the GlobalVars
 * singleton, plus one that reloads the active scene. The variable commands take the key from
 * vals[0].
 */
using System;
using UnityEngine;
using Tilde;

namespace BC
{
	//////////////////////////////////////
	public class GlobalVarsConsoleCommands
	{
		[Tilde.ConsoleCommand("set", "Set a global variable")]
		public static void Command_Set(string[] vals)
		{
			string key = vals[0];
			// With only a key given, the variable is set to an empty string.
			string val = (vals.Length > 1) ? vals[1] : string.Empty;
			Singleton<GlobalVars>.Instance.Set(key, val);
		}

		[Tilde.ConsoleCommand("cycle", "Set a global variable to each in a list of values")]
		public static void Command_Cycle(string[] vals)
		{
			// Grab some variables
			string key = vals[0];
			// The second argument is a comma-separated list of values, such as "low,mid,high".
			string[] cycleVals = vals[1].Split(',');
			
			// Set current value
			string curVal = Singleton<GlobalVars>.Instance.Get(key);
			// An empty current value leaves the variable as it is, so a cycle cannot start from an
			// unset variable.
			if (curVal != string.Empty)
			{
				for (int i = 0; i < cycleVals.Length; i++)
				{
					// Check for match
					if (curVal == cycleVals[i])
					{
						// Set next value, or go to beginning
						int index = ((i + 1) >= cycleVals.Length) ? 0 : i + 1;
						// With "low,mid,high" and a current value of "high", the index wraps to 0
						// and "low" is set; a value that is not in the list is left unchanged.
						Singleton<GlobalVars>.Instance.Set(key, cycleVals[index]);
					}
				}
			}
		}
		
		[Tilde.ConsoleCommand("clear", "Clear a global string variable")]
		public static void Command_Clear(string[] vals)
		{
			string key = vals[0];
			Singleton<GlobalVars>.Instance.Set(key, string.Empty);
		}

		[Tilde.ConsoleCommand("reload", "Reload the current scene")]
		public static void Command_Reload(string[] vals)
		{
			// The active scene is loaded again by its name.
			UnityEngine.SceneManagement.SceneManager.LoadScene(
				UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		[Tilde.ConsoleCommand("get", "Get current value of global variable")]
		public static void Command_Get(string[] vals)
		{
			string key = vals[0];
			Debug.Log("Current value of " + key + ": " + Singleton<GlobalVars>.Instance.Get(key));
		}
	}
}
