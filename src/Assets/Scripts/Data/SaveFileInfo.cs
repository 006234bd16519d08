namespace BC
{
	// Save-format versions, as written by SaveFileWriter (SAVEFILE_VERSION) and read back through
	// SaveFileReader.version: data added in version N is only read when sfr.version >= _VERSION_N.
	public static class SaveFileInfo
	{
		public const int _VERSION_04 = 4;
		public const int _VERSION_71 = 71;
		public const int _VERSION_92 = 92;
		public const int _VERSION_94 = 94;
	}
}
