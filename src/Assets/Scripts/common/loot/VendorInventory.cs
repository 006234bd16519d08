/*
 * An Inventory for a vendor that also tracks an age in days for each entry and a set of item/entry
 * pairs that are on sale. Sales are kept as two parallel lists indexed together, and ages as a
 * dictionary keyed by entry id. Write saves the sales, then the ages, then the base inventory, and
 * Read consumes them in that same order.
 */
using System.Collections.Generic;

namespace BC
{
	class VendorInventory : Inventory, ISaveState
	{
		// sales and dates
		private Dictionary< string, int >		m_entryAges;
		/// <summary>
		/// Must stay the same length as m_saleEntryIds: index i of each list forms one sale pair.
		/// </summary>
		private List< string >					m_itemsOnSale;
		private List< string >					m_saleEntryIds;

		public string m_vendorId;

		public VendorInventory() 
			: base()
		{
			m_entryAges		= new Dictionary< string, int >();
			m_itemsOnSale	= new List< string >();
			m_saleEntryIds	= new List< string >();
		}


		public override bool canOverrideMaxStack
		{
			get
			{
				return true;
			}
		}


		public override void Reset()
		{
			base.Reset();

			m_entryAges.Clear();
			m_itemsOnSale.Clear();
			m_saleEntryIds.Clear();
		}


		public bool IsEntryActive( string entryId )
		{
			// An entry counts as active exactly when it has an age recorded.
			return m_entryAges.ContainsKey( entryId );
		}


		public int GetEntryAge( string entryId )
		{
			if ( IsEntryActive( entryId ) )
				return m_entryAges[ entryId ];

			// -1 marks an entry that has no recorded age.
			return -1;
		}


		public void IncreaseEntryAge( string entryId, int days )
		{
			// An unknown entry starts at days, so this call also makes the entry active.
			if ( IsEntryActive( entryId ) )
				m_entryAges[ entryId ] += days;
			else
				m_entryAges.Add( entryId, days );
		}


		public void RemoveEntryAge( string entryId )
		{
			m_entryAges.Remove( entryId );
		}


		public void PutOnSale( string itemId, string entryId )
		{
			// A repeated pair is ignored, but the same item can be on sale under several entries.
			if(!IsOnSale( itemId, entryId ) )
			{
				m_itemsOnSale.Add( itemId );
				m_saleEntryIds.Add( entryId );
			}
		}


		public bool IsOnSale( string itemId, string entryId )
		{
			for ( int i = 0; i < m_itemsOnSale.Count; i++ )
			{
				if( m_itemsOnSale[ i ] == itemId && m_saleEntryIds[ i ] == entryId ) {
					return true;
				}
			}

			return false;
		}


		public void TakeOffSale( string itemId, string entryId )
		{
			for ( int i = 0; i < m_itemsOnSale.Count; i++ )
			{
				if( m_itemsOnSale[ i ] == itemId && m_saleEntryIds[ i ] == entryId ) {
					m_itemsOnSale.RemoveAt( i );
					m_saleEntryIds.RemoveAt( i );
				}
			}
		}


		public void ClearSalesForEntry( string entryId )
		{
			// Stepping i back after a removal rechecks the slot the next pair just shifted into.
			for( int i = 0; i < m_itemsOnSale.Count; i++ )
				if( m_saleEntryIds[ i ] == entryId ) 
				{
					m_itemsOnSale.RemoveAt( i );
					m_saleEntryIds.RemoveAt( i );
					--i;
				}
		}


		public bool HasSale()
		{
			return m_itemsOnSale.Count > 0;
		}


		public void ClearAllSales()
		{
			m_itemsOnSale.Clear();
			m_saleEntryIds.Clear();
		}


		override public void Write( SaveFileWriter sfw )
		{
			int numSales = m_itemsOnSale.Count;
			sfw.WriteInt( numSales );
			for ( int i = 0; i < numSales; i++ )
			{
				sfw.WriteString( m_itemsOnSale[ i ] );
				sfw.WriteString( m_saleEntryIds[ i ] );
			}

			sfw.WriteInt( m_entryAges.Count );
			foreach ( var pair in m_entryAges )
			{
				sfw.WriteString( pair.Key );
				sfw.WriteInt( pair.Value );
			}

			base.Write( sfw );
	    }


		override public void Read( SaveFileReader sfr )
		{
			int numSales = sfr.ReadInt();
			m_itemsOnSale = new List< string >();
			m_saleEntryIds.Clear();
			for ( int i = 0; i < numSales; i++ )
			{
				m_itemsOnSale.Add( sfr.ReadString() );
				// Entry ids appear only in saves from version 67 on; older saves store item ids
				// alone.
				if ( sfr.version >= 67 )
				{
					m_saleEntryIds.Add( sfr.ReadString() );
				}
			}
			// For version 66 or earlier, the item ids just read are dropped, so sales start empty
			// while the reader has still moved past them.
			if ( sfr.version <= 66 )
			{
				// ignore incompatible format
				m_itemsOnSale.Clear();
			}

			m_entryAges = new Dictionary< string, int >();
			int numEntryAges = sfr.ReadInt();
			for ( int i = 0; i < numEntryAges; i++ )
			{
				string entryId = sfr.ReadString();
				int age = sfr.ReadInt();
				m_entryAges.Add( entryId, age );
			}

			base.Read( sfr );
		}
	}
}
