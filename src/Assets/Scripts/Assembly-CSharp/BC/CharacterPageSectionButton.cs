/*
 * Pairs a serialized character-page section with the AirshipButton on the same GameObject, found
 * in Awake, and exposes both read-only.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class CharacterPageSectionButton : UIBehaviour 
	{
		[SerializeField]
		CharacterPageUI.CharacterPageSection m_section;

		public CharacterPageUI.CharacterPageSection section
		{
			get { return m_section; }
		}

		public AirshipButton button { get; private set; }

		protected override void Awake() 
		{
			base.Awake();

			button = GetComponent<AirshipButton>();
		}


	}
}
