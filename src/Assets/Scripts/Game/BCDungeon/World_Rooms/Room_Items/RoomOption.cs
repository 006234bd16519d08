/*
 * Shows exactly one of its child objects, chosen by a weighted random draw. Each child has a
 * parameter slot, and Update keeps the slot array sized to the child count. Each slot's additional
 * weight adds extra draw entries on top of one base entry. SelectOption hides all children and
 * shows the drawn one, and the drawn entry position is saved and restored so the same child
 * reappears. Selection can run in Awake or be triggered from outside.
 */
namespace BCDungeon
{
    using UnityEngine;
    using System.Collections.Generic;
    using BC;

    [ExecuteInEditMode]
    public class RoomOption : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Child index of the shown option, derived from the drawn entry.
        /// </summary>
        public int selectedIdx { get; set; }

        [SerializeField]
        private bool m_selectOptionOnAwake;

        public SOptionParams[] m_optionParams;

        private Transform m_cachedTransform;
        /// <summary>
        /// Position in the weighted entry list, not a child index; -1 means not drawn yet.
        /// </summary>
        private int m_optionIdx=-1;

        public Transform cachedTransform { get { if (m_cachedTransform == null) { m_cachedTransform = transform; } return m_cachedTransform; } }
        /// <summary>
        /// Returns null until a draw has happened.
        /// </summary>
        public GameObject selectedOption { get { if (m_optionIdx < 0) { return null; } return cachedTransform.GetChild(selectedIdx).gameObject; } }

        void Awake()
        {
            if (m_selectOptionOnAwake)
            {
                SelectOption();
            }
        }


        void Update()
        {
            //
            // We solve for the issue of having a different number of children than the number of parameters we're expecting
            // by rebuilding the parameters to be as many as we need. (i.e. if a new child gets added, we add a new slot for
            // the new parameters.)
            //
            int numChildren = cachedTransform.childCount;
            if (numChildren != m_optionParams.Length)
            {
                SOptionParams[] newParams = new SOptionParams[numChildren];

                for (int i = 0; i < m_optionParams.Length && i < newParams.Length; ++i)
                {
                    newParams[i] = m_optionParams[i];
                }

                m_optionParams = newParams;
            }
        }

        /// <summary>
        /// Builds the entry list with one base entry per child plus additionalWeight more: weights
        /// 0 and 2 give [0, 1, 1, 1], so child 1 has three chances in four. A stored position
        /// outside the list, for example after options are removed, is rerolled. With no slots,
        /// nothing is hidden or shown.
        /// </summary>
        public void SelectOption()
        {
            if (m_optionParams.Length > 0)
            {
                List<int> wholeList = new List<int>();
                for (int i = 0; i < m_optionParams.Length; ++i)
                {
                    cachedTransform.GetChild(i).gameObject.SetActive(false);

                    wholeList.Add(i);
                    for (int j = 0; j < m_optionParams[i].additionalWeight; ++j)
                    {
                        wholeList.Add(i);
                    }
                }
                if (m_optionIdx < 0 || m_optionIdx >= wholeList.Count)
                {
                    m_optionIdx = DungeonMaster.Instance.random.Next(0, wholeList.Count);
                }

                selectedIdx = wholeList[m_optionIdx];
                cachedTransform.GetChild(selectedIdx).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Discards the current draw so SelectOption rolls again.
        /// </summary>
        public void ForceSelectOption()
        {
            m_optionIdx = -1;
            SelectOption();
        }

        public BaseSaveState ToSaveState()
        {
            return new SaveState(this)
            {
                selectedOptionIndex=m_optionIdx
            };
        }

        /// <summary>
        /// The restored position is applied at once by calling SelectOption, so the saved child
        /// becomes visible immediately.
        /// </summary>
        public void FromSaveState(BaseSaveState bss)
        {
            SaveState state=bss as SaveState;

            if(state!=null)
            {
                m_optionIdx=state.selectedOptionIndex;
                SelectOption();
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
            /// Written after the base data; Read mirrors this order.
            /// </summary>
            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);

                sfw.WriteInt(selectedOptionIndex);
            }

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
