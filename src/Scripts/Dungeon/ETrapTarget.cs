namespace BC
{
	/// <summary>
	/// Who sets off a Trap.
	/// </summary>
	public enum ETrapTarget
	{
		PLAYER,		///< The player's party
		ENEMIES		///< Dungeon AI (enemies) walking into it
	}
}
