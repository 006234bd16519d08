/*
 * Asks GameState to add the hero with the given id to the party. A blank id does nothing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add a hero to the player's party.")]
	public class AddHeroToParty : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The id of the hero (Fighter)")]
		public string heroID;

		
		public override void Reset()
		{
			heroID = string.Empty;
		}
		
		public override void OnEnter()
		{
			if( !heroID.Blank() )
			{
				// A false result is only logged as an error. The action finishes either way.
				if( !Singleton<GameState>.Instance.AddHeroToParty(heroID, true) )
				{
					LogError(string.Format("Can't add hero '{0}'", heroID));
				}
			}
			Finish();
		}
	}
}
