namespace BC.AI
{
	/// <summary>
	/// The kind of path DungeonAIPath searches for when it repaths.
	/// </summary>
	public enum EPathType
	{
		Normal,		///< Straight to the target
		Flee,		///< Away from the target, for pathSearchLength
		Random		///< A random wander from the target, for pathSearchLength
	}
}
