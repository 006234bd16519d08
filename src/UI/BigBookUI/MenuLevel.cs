namespace BC
{
	/// <summary>
	/// Priority with which a full-screen menu suppresses the other input schemes
	/// (InputSchemeManager.SuppressAllSchemesExcept / SuppressSchemes: the highest priority of the frame wins).
	/// Popups ask with 2-3, movies with 5-6 and the debug menu with 10, so a popup or a movie opened on top of
	/// one of these menus takes over the input.
	/// </summary>
	public enum MenuLevel
	{
		OverlayMenu = 1,	// the big book, opened over the world, a dungeon or a combat
		PauseMenu = 2
	}
}
