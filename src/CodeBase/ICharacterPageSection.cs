namespace BC
{
	/// <summary>
	/// A section of the character page (equipment, perks, abilities, bio...): CharacterPageUI shows one section at a
	/// time, lets it register its input events on the page's container and hands it the focus.
	/// </summary>
	public interface ICharacterPageSection
	{
		CharacterPageUI.CharacterPageSection section { get; }

		AirshipUIContainer uiContainer { get; }

		bool visible { get; set; }

		void TakeFocus();

		void RegisterPageInputEvents(AirshipUIContainer container);

		void DeegisterPageInputEvents(AirshipUIContainer container);
	}
}
