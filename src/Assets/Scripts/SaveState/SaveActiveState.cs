/*
 * Saves and restores whether a GameObject is active by itself. ToSaveState copies
 * gameObject.activeSelf into a SaveState, Write stores it as one bool, and FromSaveState applies
 * it with SetActive.
 */
using UnityEngine;
using BCDungeon;

namespace BC
{
    public class SaveActiveState : MonoBehaviour, ISaveable
    {
        public class SaveState : BaseSaveState
        {
            public bool isActiveSelf;

            public SaveState(MonoBehaviour beh) : base(beh)
            {
                
            }

            public SaveState(string id) : base(id)
            {
            }

            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);

                sfw.WriteBool(isActiveSelf);
            }

            public override void Reset()
            {
                base.Reset();

                isActiveSelf = true;
            }

            public override void Read(SaveFileReader sfr)
            {
                // Saves older than version 82 hold no data here, so nothing is read and
                // isActiveSelf keeps its current value, which Reset sets to true.
                if (sfr.version >= 82)
                {
                    base.Read(sfr);

                    isActiveSelf = sfr.ReadBool();
                }
            }
        }

        public BaseSaveState ToSaveState()
        {
            return new SaveState(this) {isActiveSelf = gameObject.activeSelf};
        }

        public void FromSaveState(BaseSaveState bss)
        {
            var ss = bss as SaveState;
            // A state of any other BaseSaveState type is ignored.
            if (ss != null)
            {
                gameObject.SetActive(ss.isActiveSelf);
            }
        }
    }
}
