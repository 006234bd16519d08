/*
 * Unlocks a hero that is still locked: marks it unlocked, forces the starting level, equips each
 * starting gear item, then advances all vendor inventories by one. An unknown hero, an unknown
 * item or a failed equip is logged, and the rest carries on. A blank id or an already unlocked
 * hero changes nothing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sets the value of a save flag.")]
	public class UnlockHero : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The id of the hero (Fighter) to unlock")]
		public string heroID;

		[RequiredField]
		[Tooltip("Comma-separated list of starting gear items")]
		public string startingGear;
		
		[RequiredField]
		public int startingLevel;

		public override void Reset()
		{
			this.heroID = string.Empty;
			this.startingGear = string.Empty;
			this.startingLevel = 1;
		}
		
		public override void OnEnter()
		{
			if (!heroID.Blank()) {
				FighterStats stats = Singleton<GameState>.Instance.GetFighterStats(heroID);
				if (stats == null) {
					LogError(string.Format("no hero with id '{0}'", heroID));
				} else if (!stats.isUnlocked) {
					stats.isUnlocked = true;
					// The level is forced before any gear is equipped.
					stats.ForceLevel(startingLevel);

					// Ids are not trimmed, so "sword, shield" looks up " shield".
					string[] gearIds = startingGear.Split(',');
					
					foreach(string gearId in gearIds) {
						ItemRecord record = BaseRecord<ItemRecord>.Find(gearId);
						if (record == null) {
							LogError(string.Format("no item with id '{0}'", gearId));
						} else {
							// A new ItemInstance is built for every gear id.
							ItemInstance instance = new ItemInstance(record, 1);
							if (!stats.AttemptToEquip(instance)) {
								LogError(string.Format("{0} cant equip item '{1}'", heroID, gearId));
							}
						}
					}

					// This runs once, after all gear, and only on the path where the hero was just
					// unlocked.
					Singleton<BC.VendorsManager>.Instance.UpdateAllVendorInventories(1);
				}
			}
			Finish();
		}
	}
}
