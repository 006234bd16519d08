using UnityEngine.EventSystems;

namespace BC
{
	/// <summary>
	/// The signed-in Xbox profile panel of the main menu, shown by MainMenu on the save/load and game screens.
	/// Its gamertag and picture are art set up in the scene; on PC no profile is signed in, so it adds nothing.
	/// </summary>
	public class XboxPlayerProfileUI : UIBehaviour
	{
	}
}
