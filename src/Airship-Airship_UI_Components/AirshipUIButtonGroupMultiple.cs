/*
 * Button group that lets several buttons be selected at once by keeping a list of selected child
 * indexes in selection order. The single-selection members of the base group are reinterpreted:
 * assigning selectedIndex adds to the list, and reading it returns the earliest still-selected
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

using Random = UnityEngine.Random;
using Corale.Colore.Annotations;

namespace BC
{
	[AddComponentMenu( "Airship/AirshipUIButtonGroupMultiple" )]
	public class AirshipUIButtonGroupMultiple : AirshipButtonGroup
	{
		protected List<int> m_selectedIndexes = new List<int>();

		public override int selectedIndex
		{
			get
			{
				// Returns -1 when nothing is selected; otherwise it returns the first index added.
				// For example, selecting 3 and then 1 reports 3 until 3 is deselected.
				return m_selectedIndexes.Count > 0 ? m_selectedIndexes[0] : -1;
			}

			protected set
			{
				// Duplicates are ignored, so each index appears once and a single Remove clears
				// it.
				if ( !m_selectedIndexes.Contains( value ) )
				{
					m_selectedIndexes.Add( value );
				}
			}
		}

		public override AirshipButton selectedButton
		{
			get
			{
				return this.GetChildByIndex( this.selectedIndex );
			}

			protected set
			{
				this.selectedIndex = this.FindChildIndex( value );
			}
		}

		public override bool SelectButton( AirshipButton btn )
		{
			if ( btn != null && IsDirectChild( btn ) )
			{
				btn.selected = true;
				this.selectedIndex = FindChildIndex( btn );
				return true;
			}
			return false;
		}

		public override AirshipButton SelectButtonByIndex( int index )
		{
			AirshipButton btn = this.GetChildByIndex( index );
			if ( btn != null )
			{
				btn.selected = true;
				this.selectedIndex = index;
			}
			return btn;
		}

		public override void DeselectButton( AirshipButton btn )
		{
			if ( btn != null && IsDirectChild( btn ) )
			{
				btn.selected = false;
				// List.Remove here takes the index value, not a position in the list.
				this.m_selectedIndexes.Remove( this.FindChildIndex( btn ) );
			}
		}

		public override void DeselectButtons()
		{
			for ( int i = 0; i < m_selectedIndexes.Count; ++i )
			{
				int selectedIndex = this.m_selectedIndexes[i];
				AirshipButton btn = this.GetChildByIndex(selectedIndex);
				if ( btn != null )
				{
					btn.selected = false;
				}
			}
			this.m_selectedIndexes.Clear();
		}
	}
}
