namespace BC
{
	/// <summary>
	/// The kinds of book label, by the input action whose button icon they show.
	/// </summary>
	public static class BookLabel
	{
		public static class eType
		{
			public const int RightBumper = RewiredConsts.Action.Toggle_Menu_Right;	// right shoulder button
		}
	}
}
