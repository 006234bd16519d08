namespace BC
{
	using System.Collections.Generic;

	public class AchievementRecord : BaseRecord<AchievementRecord>
	{
		/// <summary>
		/// One parsed catalog entry. Both ids are empty for '#' entries, and idTwo is empty unless
		/// the entry had a colon.
		/// </summary>
		public struct SRecordCount
		{
			public string id;
			public string idTwo;
			public int count;

			public SRecordCount(string _id, string _idTwo, int _count)
			{
				id = _id;
				idTwo = _idTwo;
				count = _count;
			}
		}

		public string steamAchievementID;

		public int	ps4AchievementID = -1;

		public int xboneAchievementID = -1;

		public int switchAchievementID = -1;

		public LocString displayName;

		public LocString description;

		public bool manuallyUnlocked;

		public bool trackProgress;

		public int monsterKillCount;

		public int dungeonCompletionCount;

		public int xpGained;

		public int itemsCraftedCount;

		public int goldGained;

		public int shadowCoinGained;

		public int heroSkinsUnlocked;

		public int beastPerksUnlocked;

		public int level3BurstsUnlocked;

		public int battleArenaRecord;

		public int beastmasterTargetsKilled;

		public int	customCondition = -1;

		public List<string> hasUnlockedHeroes = new List<string>();

		public List<string> dungeonIdsCompleted = new List<string>();

		public List<string> fighterIdsKilled = new List<string>();

		public List<string> itemIdsCrafted = new List<string>();

		public List<string> fishCaughtCount = new List<string>();

		/// <summary>
		/// Parsed forms of the raw id lists above. They stay null until OnCreationComplete runs.
		/// </summary>
		public List<SRecordCount> dungeonsCompleted;

		public List<SRecordCount> fightersKilled;

		public List<SRecordCount> itemsCrafted;

		public List<SRecordCount> fishesCaught;

		// OnCreationComplete callback is where you should manage any loading, caching or otherwise massaging of the
		// data you loaded in.
		public override void OnCreationComplete()
		{
			// localized strings are a special case, so they are not automatically loaded for us.
			displayName = CreateLocString("displayName");
			description	= CreateLocString("description");

			// Must run after the raw lists are loaded. Each call builds a new output list, so
			// running it again does not add to earlier results.
			recordCountHelper( dungeonIdsCompleted, out dungeonsCompleted );
			recordCountHelper( fighterIdsKilled, out fightersKilled );
			recordCountHelper( itemIdsCrafted, out itemsCrafted );
			recordCountHelper( fishCaughtCount, out fishesCaught );
		}

		// parse id and count from catalog id string 
		// id - count : (optional number of chests opened, defaults entry as one fish caught, or no dungeon completed)
		// id #       : (process id for entry tracking) 
		// id (       : (no mentioned count)
		private void recordCountHelper( List<string> rawIdList, out List<SRecordCount> recordList )
		{
			recordList = new List<SRecordCount>();

			foreach ( string catalogEntry in rawIdList )
			{
				int numberPos = catalogEntry.IndexOf( '#' );
				if ( numberPos >= 0 )
				{
					// Everything after '#' must be an integer or Parse throws. For example, "x#12"
					// gives count 12 with both ids empty.
					int id = System.Int32.Parse( catalogEntry.Substring( numberPos+1, catalogEntry.Length-numberPos-1 ) );
					recordList.Add( new SRecordCount( string.Empty, string.Empty, id ) );
				}
				else 
				{
					// readable format for data tables is 
					//		<Dungeon Instance ID (name) >:<Number of Dungeons completed> ( # of Chests Opened )
					//	OR
					//		<Fighter ID>:<Number of Fighters killed>
					//	OR
					//		<Fish ID> ( # of fish caught of that type)
					//	OR
					//		<Dungeon Instance ID>:<Monster Killed ID>

					// find important symbols
					int parenthesesPos = catalogEntry.IndexOf('(');
					int parenthesesEndPos = catalogEntry.IndexOf(')');
					int colonPos = catalogEntry.IndexOf(':');

					// assign initial id based on whether or not id colon is present
					// assign number initially to 1 (for default fish caught and no chests completed)
					if ( colonPos >= 0 )
					{
						string idOne = catalogEntry.Substring( 0, colonPos );
						// idTwo stops at '(' or at the end. For example, "d1:f2(3)" gives ("d1",
						// "f2", 3), and "d1:f2" gives count 1.
						string idTwo = catalogEntry.Substring( colonPos+1, (parenthesesPos < 0 ? catalogEntry.Length : parenthesesPos) - colonPos-1 );
						int number = ( parenthesesPos >= 0 && parenthesesEndPos >= 0 && parenthesesEndPos > parenthesesPos ) ? System.Int32.Parse( catalogEntry.Substring( parenthesesPos+1, parenthesesEndPos-parenthesesPos-1 ) ) : 1; 
						recordList.Add( new SRecordCount( idOne, idTwo, number ) );
					}
					else if ( parenthesesPos < 0 )
					{
						// no colon or parenthesis present, so split entry id differently
						
						// in this case, the ')' character proves curious (assumption is a space is not present and needs one)
						if ( parenthesesEndPos >= 0 )
						{
							// Assumes ')' is the last character and drops it. For example, "cod)"
							// gives id "cod" with count 1.
							recordList.Add( new SRecordCount( catalogEntry.Substring( 0, catalogEntry.Length-1 ), string.Empty, 1 ) );							
						}
						else 
						{
							recordList.Add( new SRecordCount( catalogEntry, string.Empty, 1 ) );														
						}
					}
					else 
					{
						// no colon present
						string id = catalogEntry.Substring( 0, parenthesesPos );
						// calculate how far to next chest string (or end of text)
						int nextEntryPos = parenthesesEndPos >= 0 ? parenthesesEndPos-parenthesesPos-1 : catalogEntry.Length-parenthesesPos-1;
						int number = System.Int32.Parse( catalogEntry.Substring( parenthesesPos+1, nextEntryPos ) );
						recordList.Add( new SRecordCount( id, string.Empty, number ) );
					}

				}
			}
		}
	}
}
