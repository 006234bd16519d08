/*
 * Journal page singleton that lists unlocked daily objectives and unlocked minor objectives in two
 * scroll boxes. Awake registers the instance, loads the two shared check-ring sprites once and
 * hides the entry templates. Each OnEnable repopulates both lists. Entry clones are pooled: the
 * pools grow to fit, and unused clones are hidden. Populate then sets a two-frame countdown, which
 * LateUpdate uses to reset and rescroll both boxes to the top.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using BC;
using Object = UnityEngine.Object;
using TMPro;

namespace BC
{
	public class JournalUI : UIBehaviourSingleton<JournalUI>
	{
		#region Types

		private enum JournalPageState
		{
			Something
		}

		#endregion


		#region Static Properties

		/// <summary>
		/// Shared by all instances. They are loaded once by InitLoads, and each one gets a single
		/// AddRef.
		/// </summary>
		public static ResourceRef<Sprite> completedSprite { get; set; }
		public static ResourceRef<Sprite> uncompletedSprite { get; set; }

		#endregion


		#region Members 

		[SerializeField] private ObjectiveEntryUI		m_objectiveEntryTemplate = null;
		[SerializeField] private ObjectiveEntryUI		m_secondaryObjEntryTemplate = null;
		[SerializeField] private AirshipUIScrollableBox	m_objectivesScrollBox = null;
		[SerializeField] private AirshipUIScrollableBox	m_secondaryObjectivesScrollBox = null;
		/// <summary>
		/// Frames left for the scroll fix-up. With 2, the first frame resets both boxes and scrolls
		/// to the top, and the second frame only scrolls to the top again.
		/// </summary>
		private int m_dirtyFrames;

		#endregion


		#region Properties

		private JournalPageState state { get; set; }
		private AirshipUIComponent uiContainer { get; set; }

		#region Page State Control
		private List<ObjectiveEntryUI> objectiveUIs { get; set; }
		private List<ObjectiveEntryUI> secObjectiveUIs { get; set; }
		#endregion

		public bool visible
		{
			get
			{
				// Setting this to true activates the object, which runs OnEnable and so
				// repopulates.
				return gameObject.activeSelf;
			}
			set
			{
				gameObject.SetActive( value );
			}
		}

		public void TakeFocus()
		{
			this.uiContainer.TakeFocus();
		}

		public void PopulateBookLabels( UnityAction backCallback )
		{
			UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel( BookLabel.eType.RightBumper, "BookUI/CloseBook", backCallback, false );
		}

		#endregion


		#region Functions

		#region GameObject Initialization/Destruction	========================================================================
		protected override void Awake()
		{
			// Registration happens before the early-out, so the instance is registered even when
			// the rest of Awake is skipped.
			UIBehaviourSingleton<JournalUI>.RegisterSingletonInstance( this );

			if( BattleChasersApplication.Instance.EarlyOutFromAwake( gameObject ) )
			{
				return;
			}

			this.InitLoads();

			base.Awake();

			this.objectiveUIs = new List<ObjectiveEntryUI>();
			this.secObjectiveUIs = new List<ObjectiveEntryUI>();

			m_objectiveEntryTemplate.gameObject.SetActive( false );
			m_secondaryObjEntryTemplate.gameObject.SetActive( false );

			uiContainer = GetComponent<AirshipUIComponent>();
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.Populate();
		}

		protected override void OnDestroy()
		{
			UIBehaviourSingleton<JournalUI>.DeregisterSingletonInstance( this );
			base.OnDestroy();
		}

		private void LateUpdate()
		{
			if( m_dirtyFrames > 0 )
			{
				if( m_dirtyFrames > 1 )
				{
					m_objectivesScrollBox.ResetScroll();
					m_secondaryObjectivesScrollBox.ResetScroll();
				}
				m_objectivesScrollBox.SetVerticalScrollValue( 0, true );
				m_secondaryObjectivesScrollBox.SetVerticalScrollValue( 0, true );
				m_dirtyFrames--;
			}
		}

		/// <summary>
		/// Each sprite is loaded only while its static is null, so repeated Awakes load nothing
		/// more.
		/// </summary>
		public void InitLoads()
		{
			if ( uncompletedSprite == null )
			{
				uncompletedSprite = Singleton<ResourceSystem>.Instance.Load<Sprite>( "ui_icons|UI_BookUI_CheckRing" );
				uncompletedSprite.AddRef();
			}
			if ( completedSprite == null )
			{
				completedSprite = Singleton<ResourceSystem>.Instance.Load<Sprite>( "ui_icons|UI_BookUI_CheckRingSelected" );
				completedSprite.AddRef();
			}
		}


		#endregion


		#region Page State Control ==================================================================================================================

		private void Populate()
		{
			// Daily objectives are kept unless their state in GameState is Locked, in record
			// order.
			List<ObjectiveRecord> dailyObjectives = BaseRecord<ObjectiveRecord>.All.FindAll( r => ( r.type == ObjectiveRecord.ObjectiveType.Daily && Singleton<GameState>.Instance.GetObjectiveState( r.id ) != ObjectiveRecord.State.Locked ) );
			ObjectiveEntryUI entryUI;
			ObjectiveRecord or;

			Transform parentTransform = m_objectiveEntryTemplate.transform.parent;
			int i = 0;
			// The pool only grows. Existing clones are reused, and surplus clones are hidden
			// further down.
			while( objectiveUIs.Count < dailyObjectives.Count )
			{
				entryUI = Object.Instantiate( m_objectiveEntryTemplate, parentTransform, false );
				// Forces unit scale on each new clone.
				entryUI.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				objectiveUIs.Add( entryUI );
			}
			for( ; i < dailyObjectives.Count; ++i )
			{
				or = dailyObjectives[ i ];
				entryUI = objectiveUIs[ i ];
				ObjectiveRecord.State objectiveState = Singleton<GameState>.Instance.GetObjectiveState( or.id );
                // True only for the final index; with three objectives, only i = 2.
                bool isLastEntry = i >= dailyObjectives.Count - 1;
				entryUI.Populate( or, objectiveState == ObjectiveRecord.State.Complete, isLastEntry );
				entryUI.gameObject.SetActive( true );
			}
			// i carries on from the filled count, so every clone past the list is hidden.
			for( ; i < objectiveUIs.Count; i++ )
			{
				objectiveUIs[ i ].gameObject.SetActive( false );
			}


			List<ObjectiveRecord> dailySecObjectives = BaseRecord<ObjectiveRecord>.All.FindAll( r => ( r.type == ObjectiveRecord.ObjectiveType.Minor && Singleton<GameState>.Instance.GetObjectiveState( r.id ) != ObjectiveRecord.State.Locked ) );
			parentTransform = m_secondaryObjEntryTemplate.transform.parent;
			while( secObjectiveUIs.Count < dailySecObjectives.Count )
			{
				entryUI = Object.Instantiate( m_secondaryObjEntryTemplate, parentTransform, false );
				entryUI.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
				secObjectiveUIs.Add( entryUI );
			}
			// i is reset here because it still holds the end index of the daily loop.
			for( i = 0; i < dailySecObjectives.Count; ++i )
			{
				or = dailySecObjectives[ i ];
				entryUI = secObjectiveUIs[ i ];
				ObjectiveRecord.State objectiveState = Singleton<GameState>.Instance.GetObjectiveState( or.id );
                bool isLastEntry = i >= dailySecObjectives.Count - 1;
				entryUI.Populate( or, objectiveState == ObjectiveRecord.State.Complete, isLastEntry );
				entryUI.gameObject.SetActive( true );
			}
			for( ; i < secObjectiveUIs.Count; i++ )
			{
				secObjectiveUIs[ i ].gameObject.SetActive( false );
			}
			// Scrolling is redone over the next two LateUpdates, after the new entries have been
			// laid out.
			m_dirtyFrames = 2;
		}


		#endregion

		#endregion

	}
}
