namespace BC
{
	/// <summary>
	/// How many frames of UI input a screen suppresses through AirshipUIManager.SuppressUIInput while it is the
	/// target of input. A help screen over the pause menu suppresses input every frame it is open, one frame at a time.
	/// </summary>
	public static class TargetUI
	{
		/// <summary>
		/// A const, so other assemblies compile in its value and need a rebuild if it changes.
		/// </summary>
		public const int PauseMenu = 1;
	}
}
