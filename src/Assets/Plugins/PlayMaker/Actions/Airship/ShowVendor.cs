/*
 * Opens a vendor window. When showActor is set and the vendor id also names a story actor, it
 * first plays one random non-blank line for that actor on the left, drawing from the sale lines
 * while that vendor has a sale. The line stays up while the window shows, for at most four
 * unscaled seconds. It closes earlier if stat comparison opens. OnUpdate keeps blocking other
 * story lines each frame until the line closes. The action finishes once the vendor window stops
 * showing.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Vendor window popup")]
	public class ShowVendor : FsmStateAction
	{
		[Tooltip("Which type of vendor window.")]
		public BC.VendorsUI.VendorType vendorType;
		
		[Tooltip("Determines which VendorEntryRecords get shown.")]
		public FsmString vendorRecordID;
		
		[Tooltip("Show actor?")]
		public bool showActor;
		
		[HideInInspector] public VendorLine[] linesToSay;
		[HideInInspector] public VendorLine[] linesIfSale;
		
		private const float ShowVendorLineTime = 4f;
		
		private bool m_lineShown;
		private float m_timeStartShow;
		
		public override void Reset()
		{
			this.showActor = false;
			this.vendorType = BC.VendorsUI.VendorType.None;
			this.vendorRecordID = string.Empty;
			
			this.m_lineShown = false;
			this.m_timeStartShow = 0f;
		}

		public override void OnEnter()
		{
			// The vendor record id is reused as the story actor id. With no matching actor, no
			// line plays and the window opens with Actor.None.
			StoryActorRecord actorRecord = BaseRecord<StoryActorRecord>.Find(this.vendorRecordID.Value);
			
			if (showActor && actorRecord != null) {
				var options = new System.Collections.Generic.List<VendorLine>();
				
				// If a sale is on but every sale line is blank, options stays empty and no line
				// plays; the ordinary lines are not used as a fallback.
				if (linesIfSale.Length > 0 && BC.VendorsManager.Instance.HasSale(vendorRecordID.Value)) {
					foreach(var sale in linesIfSale) {
						if (!sale.line.Blank()) {
							options.Add(sale);
						}
					}
				} else {
					foreach(var greeting in linesToSay) {
						if (!greeting.line.Blank()) {
							options.Add(greeting);
						}
					}
				}
				
				if (options.Count > 0) {
					// The int overload excludes the maximum, so three options give index 0, 1 or
					// 2.
					int index = UnityEngine.Random.Range(0, options.Count);
					VendorLine line = options[index];
					
					BehaviourSingleton<StoryPopupManager>.Instance.PlayLine(
						actorRecord.actorEnum,
						StoryPopupManager.CharacterPosition.Left,
						line.line,
						StoryPopupManager.Mode.Normal,
						StoryPopupManager.TextType.Compressed,
						line.style
					);
					BehaviourSingleton<StoryPopupManager>.Instance.Proceed();
					BehaviourSingleton<StoryPopupManager>.Instance.SuppressNewLinesForFrame();
					
					this.m_lineShown = true;
					// Unscaled time keeps the four-second limit running even when the time scale
					// is slowed or zero.
					this.m_timeStartShow = Time.unscaledTime;
				}
			}
			
			UIBehaviourSingleton<BC.VendorsUI>.Instance.ShowVendor(vendorType, vendorRecordID.Value, actorRecord != null ? actorRecord.actorEnum : StoryActorRecord.Actor.None);
		}
		
		public override void OnUpdate()
		{
			if (this.m_lineShown) {
				// Any one of three conditions closes the line: the window closed, stat comparison
				// is showing, or four seconds have passed.
				if (!UIBehaviourSingleton<BC.VendorsUI>.Instance.isShowing || UIBehaviourSingleton<BC.VendorsUI>.Instance.isStatCompareShowing ||
				    Slomo.HasTimePassedUnscaled(this.m_timeStartShow, ShowVendorLineTime)) {
					BehaviourSingleton<StoryPopupManager>.Instance.CloseDialogue(StoryPopupManager.CharacterPosition.Left);
					this.m_lineShown = false;
				} else {
					// The suppression lasts a single frame, so it has to be renewed on every
					// update while the line is up.
					BehaviourSingleton<StoryPopupManager>.Instance.SuppressNewLinesForFrame();
				}
			}
			
			if (!UIBehaviourSingleton<BC.VendorsUI>.Instance.isShowing) {
				this.Finish();
			}
		}
		
		[System.Serializable]
		public class VendorLine {
			public StoryPopupManager.Style style;
			public string line = string.Empty;
		}
	}
}
