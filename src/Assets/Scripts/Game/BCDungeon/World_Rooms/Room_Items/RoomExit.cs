/*
 * Controls one room exit whose child objects are alternative variants, each marked open or closed
 * with a weight. Awake and Update keep the serialized option array sized to the child count, and
 * processExitOptions expands it into weighted open and closed index lists. UseOpenOption or
 * UseClosedOption hides every variant, draws one entry from the matching list with the dungeon's
 * random generator, and shows that child. The drawn list position persists through the save state
 * so the same variant can return. A Player-tagged collider entering the trigger raises
 * onPlayerEnter for listeners.
 */
namespace BCDungeon
{
    using UnityEngine;
    using System.Collections.Generic;
    using UnityEngine.Events;
    using BC;

    [ExecuteInEditMode]
    public class RoomExit : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Player colliders are recognized by this tag rather than by a component.
        /// </summary>
        private const string playerTagName = "Player";

        private Room mRoom;

        // In editor, will take children of the object this component is on, and treat each child object as an option here.
        public SExitOption[] m_exitOptions;

        private UnityEvent m_onPlayerEnter= new UnityEvent();

        /// <summary>
        /// Each option index appears here once per point of weight, so a weighted pick over options
        /// becomes a uniform pick over entries; for example, open options on children 0 and 2 with
        /// weights 2 and 1 give [0, 0, 2].
        /// </summary>
        private List<int> m_openOptionIndices = new List<int>();
        private List<int> m_closedOptionIndices = new List<int>();

        private Transform m_cachedTransform;

        private bool optionsProcessed;
        /// <summary>
        /// Position within the open or closed weighted list, not a child index; -1 means nothing
        /// drawn yet, so the next Use call rolls. Open and closed draws share this one value.
        /// </summary>
        private int m_selectedOptionIndex=-1;

        public UnityEvent onPlayerEnter { get { return m_onPlayerEnter; } }
        /// <summary>
        /// The transform is fetched on first access and reused for the repeated child lookups.
        /// </summary>
        public Transform cachedTransform { get { if(m_cachedTransform==null) { m_cachedTransform=transform; } return m_cachedTransform; } }

        [Tooltip("When we enter the room by this exit, how far do we get offset? (Will be opposite the direction of the exit: If it's a south exit, the offset will be to the north of the exit.)")]
        public float enterOffsetDistance = 2;

        public enum EOptionUsage
        {
            Open,
            Closed
        }

        public ECardinalDirection dir;

        [System.Serializable]
        public struct SExitOption
        {
            public EOptionUsage usage;
            public int weight;
        }

        public Room room
        {
            get { return mRoom; }
        }

        public bool isOpen
        {
            get;
            private set;
        }

        void Awake()
        {
            // When a room is being tested on its own, the exit does no setup here and room stays
            // null.
            if(!DungeonMaster.Instance.isDirectlyTestingRoom)
            {
                mRoom = gameObject.GetComponentInParent(typeof(Room)) as Room;
                // Sizing the array first matters because processExitOptions reads m_exitOptions,
                // whose positions must match the children that the Use methods look up.
                populateOptions();

                processExitOptions();
            }
        }

        /// <summary>
        /// With ExecuteInEditMode this also runs in the editor, so adding or removing child objects
        /// resizes the option array at once; in play it runs every frame but only does work when
        /// the counts differ.
        /// </summary>
        void Update()
        {
            populateOptions();
        }

        #region Triggers
        private void OnTriggerEnter(Collider other)
        {
            if(other.gameObject.CompareTag(playerTagName))
            {
                UseExit();
            }
        }

        /// <summary>
        /// Drops all onPlayerEnter subscribers when the exit is destroyed.
        /// </summary>
        void OnDestroy()
        {
            onPlayerEnter.RemoveAllListeners();
        }
        #endregion

        /// <summary>
        /// Raises onPlayerEnter; it can also be called directly to trigger the exit without a
        /// collision.
        /// </summary>
        public void UseExit()
        {
            onPlayerEnter.Invoke();
        }

        public void SetAvailableDoorOpen()
        {
            // Does nothing until a variant has been drawn; the door is searched for under the
            // child chosen from the open list.
            if (m_selectedOptionIndex >= 0)
            {
                Door door = cachedTransform.GetChild(m_openOptionIndices[m_selectedOptionIndex]).gameObject.GetComponentInChildren<Door>();
                if (door != null)
                {
                    door.mState = Door.State.Open;
                }
            }
        }

        /// <summary>
        /// Marks the exit open and shows one open variant. An existing selection is reused, so
        /// repeated calls and restored saves show the same child; ForceUseOpenOption clears it
        /// first to reroll.
        /// </summary>
        public void UseOpenOption()
        {
            isOpen = true;

            if (hasExitOptions())
            {
                if (!optionsProcessed)
                {
                    processExitOptions();
                }

                // Hides every child that has an option entry before the chosen one is shown, so at
                // most one variant is visible.
                for (int i = 0; i < m_exitOptions.Length; ++i)
                {
                    cachedTransform.GetChild(i).gameObject.SetActive(false);
                }

                // With no open entries (no open options, or all weights zero) every variant stays
                // hidden, yet isOpen is still true.
                if (m_openOptionIndices.Count == 0)
                {
                    return;
                }

                if (m_selectedOptionIndex < 0)
                {
                    // The draw picks an entry position in the weighted list; with [0, 0, 2],
                    // positions 0 and 1 show child 0 and position 2 shows child 2.
                    m_selectedOptionIndex = DungeonMaster.Instance.random.Next(0, m_openOptionIndices.Count);
                }

                cachedTransform.GetChild(m_openOptionIndices[m_selectedOptionIndex]).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Mirror of UseOpenOption for the closed list: marks the exit closed, hides all variants
        /// and shows one closed variant, reusing any existing selection.
        /// </summary>
        public void UseClosedOption()
        {
            isOpen = false;

            if (hasExitOptions())
            {
                if (!optionsProcessed)
                {
                    processExitOptions();
                }

                for (int i = 0; i < m_exitOptions.Length; ++i)
                {
                    cachedTransform.GetChild(i).gameObject.SetActive(false);
                }

                if (m_closedOptionIndices.Count == 0)
                {
                    return;
                }

                if (m_selectedOptionIndex < 0)
                {
                    m_selectedOptionIndex = DungeonMaster.Instance.random.Next(0, m_closedOptionIndices.Count);
                }

                cachedTransform.GetChild(m_closedOptionIndices[m_selectedOptionIndex]).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Clears the remembered draw and rebuilds the weighted lists from the current weights,
        /// then shows a freshly drawn open variant.
        /// </summary>
        public void ForceUseOpenOption()
        {
            m_selectedOptionIndex=-1;
            processExitOptions();

            UseOpenOption();
        }

        /// <summary>
        /// Same as ForceUseOpenOption but rerolls among the closed variants.
        /// </summary>
        public void ForceUseClosedOption()
        {
            m_selectedOptionIndex=-1;
            processExitOptions();

            UseClosedOption();
        }

        private bool hasExitOptions()
        {
            return m_exitOptions.Length > 0;
        }

        /// <summary>
        /// Resizes m_exitOptions to the child count and keeps existing entries by position. New
        /// slots start with usage Open and weight 0, so they are never drawn until they are given
        /// weight; growing from 2 to 3 children keeps options 0 and 1 and appends a default third.
        /// </summary>
        private void populateOptions()
        {
            int numChildren = cachedTransform.childCount;

            if (numChildren != m_exitOptions.Length)
            {
                SExitOption[] newOptions = new SExitOption[numChildren];

                for (int i = 0; i < m_exitOptions.Length && i < newOptions.Length; ++i)
                {
                    newOptions[i]=m_exitOptions[i];
                }

                m_exitOptions=newOptions;
                // The lists are rebuilt because their indices refer to the old option layout.
                processExitOptions();
            }

        }

        /// <summary>
        /// Rebuilds both weighted lists from scratch. A null array leaves the lists and the
        /// processed flag untouched. An option whose weight is 0 or less adds no entries.
        /// </summary>
        private void processExitOptions()
        {
            if (m_exitOptions == null)
            {
                return;
            }

            // process the open and closed indices
            m_openOptionIndices.Clear();
            m_closedOptionIndices.Clear();

            int numOptions = m_exitOptions.Length;
            for (int i = 0; i < numOptions; ++i)
            {
                int numEntries = m_exitOptions[i].weight;

                if (m_exitOptions[i].usage == EOptionUsage.Open)
                {
                    for(int j=0;j<numEntries;++j)
                    {
                        m_openOptionIndices.Add(i);
                    }
                }
                else if (m_exitOptions[i].usage == EOptionUsage.Closed)
                {
                    for (int j = 0; j < numEntries; ++j)
                    {
                        m_closedOptionIndices.Add(i);
                    }
                }
            }

            // Lets the Use methods skip rebuilding on later calls.
            optionsProcessed = true;
        }

        /// <summary>
        /// Only the drawn list position is saved, so restoring it relies on the weights and option
        /// order being the same as when it was saved.
        /// </summary>
        public BaseSaveState ToSaveState()
        {
            return new SaveState(this)
            {
                selectedOptionIndex=m_selectedOptionIndex
            };
        }

        /// <summary>
        /// Restores the drawn position without changing which child is shown; it takes effect on
        /// the next UseOpenOption or UseClosedOption call, while the Force variants discard it.
        /// Save states of any other type are ignored.
        /// </summary>
        public void FromSaveState(BaseSaveState bss)
        {
            SaveState state=bss as SaveState;

            if(state!=null)
            {
                m_selectedOptionIndex=state.selectedOptionIndex;
            }
        }

        public class SaveState : BaseSaveState
        {
            public int selectedOptionIndex=-1;

            public SaveState(MonoBehaviour beh)
                :base(beh)
            {
            }
            public SaveState(string id)
                : base(id)
            {
            }

            /// <summary>
            /// Base data is written first and then the index; Read must consume them in the same
            /// order.
            /// </summary>
            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);

                sfw.WriteInt(selectedOptionIndex);
            }

            /// <summary>
            /// Returns to -1, meaning no draw, so a reset exit rolls again.
            /// </summary>
            public override void Reset()
            {
                base.Reset();

                selectedOptionIndex=-1;
            }

            public override void Read(SaveFileReader sfr)
            {
                base.Read(sfr);

                selectedOptionIndex=sfr.ReadInt();
            }
        }
    }
}
