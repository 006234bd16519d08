/*
 * Builds a grid that compares how an item would change each hero's displayed stats. Awake clears
 * the parents of the templates. It then clones one row per displayed stat and one hero column per
 * hero in the game, and hands every column the shared list of rows. Populate clears all rows,
 * assigns unlocked heroes to columns in order together with the item, refreshes each column, and
 * shows the grid only for gear. The two Populate overloads differ only in comparing a record at a
 * preview power or a concrete item instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BC;
using UnityEngine.EventSystems;

namespace BC
{
	public class HeroStatCompareGrid : UIBehaviour
	{
		#region Member Fields.	
		[SerializeField] protected HeroItemDeltaUI	m_heroIconColumnTemplate	= null;
		[SerializeField] protected StatItemDeltaUI	m_heroStatRowTemplate		= null;
		[SerializeField] protected StatItemDeltaUI  m_heroLevelReqRowTemplate	= null;
		#endregion

		#region Properties.
		private List<HeroItemDeltaUI> heroItems { get; set; }
		private List<StatItemDeltaUI> statItemDeltas { get; set; }
		#endregion

		#region Awake.
		protected override void Awake()
		{
			base.Awake();

			// Create items from templates.
			heroItems 		= new List<HeroItemDeltaUI>();
			statItemDeltas	= new List<StatItemDeltaUI>();

			// Templates are deactivated so that only their clones appear; each clone is activated
			// after Instantiate.
			m_heroIconColumnTemplate.gameObject.SetActive( false );
			Transform parent = m_heroIconColumnTemplate.transform.parent;
			// Destroys every sibling of the column template, so only the columns cloned below sit
			// beside it.
			for( int i = parent.childCount - 1; i >= 0; i-- )
			{
				Transform child = parent.GetChild( i );
				if ( child != m_heroIconColumnTemplate.transform )
					Destroy( child.gameObject );
			}

			m_heroStatRowTemplate.gameObject.SetActive( false );
			m_heroLevelReqRowTemplate.gameObject.SetActive( false );
			// The stat and level-requirement templates share this parent. Both are kept and all
			// other children are destroyed.
			parent = m_heroStatRowTemplate.transform.parent;
			for( int i = parent.childCount - 1; i >= 0; i-- )
			{
				Transform child = parent.GetChild( i );
				if ( child != m_heroStatRowTemplate.transform && child != m_heroLevelReqRowTemplate.transform )
					Destroy( child.gameObject );
			}

			// foreach possible stat, create it.
			foreach( Stats.StatType stat in Stats.DisplayedStats )
			{
				// The level requirement row uses its own template; every other displayed stat uses
				// the ordinary stat row template.
				if ( stat == Stats.StatType.ReqLevel )
					AddStatDelta( m_heroLevelReqRowTemplate, stat, Stats.GetStatLocString( stat, false ) );
				else
					AddStatDelta( m_heroStatRowTemplate, stat, Stats.GetStatLocString( stat, false ) );
			}

			// foreach hero, create it.
			for( int i = 0; i < Singleton<GameState>.Instance.GetTotalHeroesCount(); i++ )
				AddHeroDelta( i );
		}
		#endregion

		#region Methodss.
		private StatItemDeltaUI AddStatDelta( StatItemDeltaUI template, Stats.StatType stat, LocString ls = null )
		{
			// Rows are stored at the stat's displayed index, so list order follows
			// Stats.DisplayedStats. A negative index creates no clone and returns null.
			int index = Stats.DisplayedStatIndex( stat );
			if ( index >= 0 )
			{
				StatItemDeltaUI statItemDelta = Instantiate<StatItemDeltaUI>( template, template.transform.parent, false );
				statItemDelta.gameObject.SetActive( true );

				// Clear out any previous data.
				statItemDelta.ClearStatDeltas();

				// Set stat type text.
				statItemDelta.SetStatText( ls );

				// Fill in an empty list.
				while( statItemDeltas.Count <= index )
					statItemDeltas.Add( null );
				// Padding with nulls lets an index past the end be assigned. For example, index 4
				// with 2 entries adds nulls at 2, 3 and 4, then stores the row at 4.
				statItemDeltas[ index ] = statItemDelta;

				return statItemDelta;
			}

			return null;
		}

		private HeroItemDeltaUI AddHeroDelta( int statIndex )
		{
			HeroItemDeltaUI heroItemDelta = Instantiate<HeroItemDeltaUI>( m_heroIconColumnTemplate, m_heroIconColumnTemplate.transform.parent, false );
			heroItemDelta.gameObject.SetActive( true );

			// Clear out any previous data.
			heroItemDelta.heroStats 	= null;
			heroItemDelta.itemRecord	= null;
			heroItemDelta.statIndex		= statIndex;

			// Every column shares the same row objects, by displayed index. This needs
			// statItemDeltas filled for each displayed stat, which is why Awake builds the rows
			// before adding hero columns.
			for ( int i = 0; i < Stats.DisplayedStats.Length; i++ )
				heroItemDelta.statDeltas[ i ] = statItemDeltas[ i ];

			heroItems.Add( heroItemDelta );

			return heroItemDelta;
		}

		/// <summary>
		/// Columns beyond the number of unlocked heroes get a null hero and item, which
		/// HeroStatDeltaBase draws as an unknown hero.
		/// </summary>
		public void Populate( ItemRecord item, float power )
		{
			// Clear out any previous data.
			foreach( StatItemDeltaUI deltaItem in statItemDeltas )
				deltaItem.ClearStatDeltas();

			// If the item is null or if it is not gear, we should make sure things are disabled.
			if ( item != null && item.IsGear() )
			{
				// Easiest case is if the item is gear.
				List<FighterStats> heroesUnlocked = Singleton<GameState>.Instance.GetUnlockedHeroes();
				for ( int i = 0; i < heroItems.Count; i++ )
				{
					HeroItemDeltaUI heroItem = heroItems[i];
					heroItem.statIndex = i;

					// Unlocked heroes fill the columns in list order. For example, 3 unlocked
					// heroes and 5 columns leaves columns 3 and 4 without a hero.
					if ( i < heroesUnlocked.Count )
					{
						heroItem.heroStats 				= heroesUnlocked[i];
						heroItem.itemRecord 			= item;
						heroItem.itemPowerLevelPreview 	= power;
					}
					else
					{
						heroItem.heroStats 	= null;
						heroItem.itemRecord = null;
					}
					// Refresh redraws immediately if the setters above marked the column dirty,
					// instead of waiting for its LateUpdate.
					heroItem.Refresh();
				}
			}

			// Hides the grid for a null or non-gear item; the rows were still cleared above.
			gameObject.SetActive( item != null && item.IsGear() );
		}

		/// <summary>
		/// Setting itemInstance on a column nulls its item record, so the column compares this
		/// concrete instance rather than a record at a preview power.
		/// </summary>
		public void Populate( ItemInstance item )
		{
			// Clear out any previous data.
			foreach( StatItemDeltaUI deltaItem in statItemDeltas )
				deltaItem.ClearStatDeltas();

			// If the item is null or if it is not gear, we should make sure things are disabled.
			if ( item != null && item.record.IsGear() )
			{
				// Easiest case is if the item is gear.
				List<FighterStats> heroesUnlocked = Singleton<GameState>.Instance.GetUnlockedHeroes();
				for ( int i = 0; i < heroItems.Count; i++ )
				{
					HeroItemDeltaUI heroItem = heroItems[i];
					heroItem.statIndex = i;

					if ( i < heroesUnlocked.Count )
					{
						heroItem.heroStats 		= heroesUnlocked[i];
						heroItem.itemInstance 	= item;
					}
					else
					{
						heroItem.heroStats 	= null;
						heroItem.itemInstance = null;
					}
					heroItem.Refresh();
				}
			}

			gameObject.SetActive( item != null && item.record.IsGear() );
		}
		#endregion
	}
}
