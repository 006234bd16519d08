/*
 * Rotates random tips through one label. OnEnable rebuilds the list of tips whose save flag is set
 * or that need no flag. Update alternates between showing a randomly drawn tip for TIPS_SHOW_TIME
 * seconds and hiding it, with state changes stamped in unscaled time. Tips are drawn without
 * repeats from notShownRecords, which is refilled from the available list once it runs empty.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using BC;
using TMPro;
using System.Linq;

namespace BC
{
	public class TipsManager : MonoBehaviour
	{
		private enum TipsState
		{
			Hidden,
			Shown
		}

		private const float SHOW_HIDE_ANIM_TIME = 0f;
		private const float TIPS_SHOW_TIME = 15f;

		private TipsState m_state = TipsState.Hidden;
		private float m_lastStateChangeTime;

		private List<TipRecord> availableRecords { get; set; }
		private List<TipRecord> notShownRecords { get; set; }

		[SerializeField] private TextMeshProUGUI m_tipLabel;
		[SerializeField] private Animator m_tipAnimator;

		void Awake()
		{
			availableRecords = new List<TipRecord>();
			notShownRecords = new List<TipRecord>();

			m_tipLabel.text = string.Empty;
		}

		void OnEnable()
		{
			m_tipLabel.text = string.Empty;
			UpdateTips();
		}

		private void UpdateTips()
		{
			availableRecords.Clear();
			notShownRecords.Clear();

			if (GameState.Exists) {
				foreach (var kvp in TipRecord.All) {
					var tipRecord = kvp;
					// A tip that names a save flag is skipped while GameState reports that flag as
					// 0. Without a GameState, no tip is available and Update does nothing.
					if (!tipRecord.saveFlagNeeded.Blank() && GameState.Instance.GetFlag(tipRecord.saveFlagNeeded) == 0) {
						continue;
					}
					availableRecords.Add(tipRecord);
				}
			}
		}

		void Update()
		{
			if (notShownRecords.Count == 0) {
				notShownRecords.AddRange(availableRecords);
			}

			if (notShownRecords.Count > 0) {
				ControlArtType currentControllArt = AirshipUIManager.Instance.GetControlArtType();

				switch (m_state)
				{
				case TipsState.Hidden:
					if (Slomo.HasTimePassedUnscaled(m_lastStateChangeTime, SHOW_HIDE_ANIM_TIME))
					{
						TipRecord tipToShow = null;
						while (tipToShow == null) {

							if( notShownRecords.Count == 0 ){ return; }
							var tipIndex = UnityEngine.Random.Range(0, notShownRecords.Count);
							tipToShow = notShownRecords[tipIndex];
							notShownRecords.RemoveAt(tipIndex);

							// A tip for another control-art type is dropped for this cycle and
							// another is drawn. XBOX tips are the exception while the control art
							// is GENERIC: continue leaves tipToShow set, so the loop ends and that
							// tip is shown. If the draws run out, Update returns with the state
							// still Hidden.
							if (tipToShow.platformSpecific != ControlArtType.GENERIC) {
								if (currentControllArt == ControlArtType.GENERIC && tipToShow.platformSpecific == ControlArtType.XBOX) {
									continue;
								} else if (tipToShow.platformSpecific != currentControllArt) {
									tipToShow = null;
								}
							}
						}

						m_tipLabel.text = tipToShow.GetText();

						m_tipAnimator.SetBool( "Show", true );
						m_lastStateChangeTime = Time.unscaledTime;
						m_state = TipsState.Shown;
					}
					break;
				case TipsState.Shown:
					if (Slomo.HasTimePassedUnscaled(m_lastStateChangeTime, TIPS_SHOW_TIME))
					{
						m_tipAnimator.SetBool( "Show", false );
						m_lastStateChangeTime = Time.unscaledTime;
						m_state = TipsState.Hidden;
					}
					break;
			}
		}
	}
}
}
