namespace BC
{
	/// <summary>
	/// Which columns BaseRecord&lt;T&gt;.LoadFromData reads from a record table.
	/// </summary>
	public enum ELoadRecordFlag
	{
		All,						///< Every column; OnCreationComplete is called on each record and unresolved references are reported
		IdsAndTags,					///< Every column; the records are not completed (no OnCreationComplete)
		IdsAndTagsAndDebugColor,	///< Only the 'id', 'tags' and 'debugColor' columns
		IdsOnly						///< Only the 'id' and 'tags' columns
	}
}
