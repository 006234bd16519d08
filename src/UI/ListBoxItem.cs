/*
 * Holds a row's position in its ListBox, assigned when the row is added.
 */
using UnityEngine;

namespace BC
{
	public class ListBoxItem : MonoBehaviour
	{

		public int listIndex
		{
			get;
			set;
		}
	}
}
