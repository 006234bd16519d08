namespace BC
{
	/// <summary>
	/// Input actions whose button icons the book labels and command bars show, by the role they play in the UI.
	/// </summary>
	public static class AirshipButtonIconRef
	{
		public const int cancel = RewiredConsts.Action.Back;
	}
}
