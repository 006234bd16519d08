/*
 * Reference-counts a sound bank by id and reconciles its load state lazily: AddRef and Release
 * only change the count, and each Update call then starts an async load once the count is above
 * zero, or unloads the bank once the count is back at zero.
 */
namespace BC
{
    public class SoundBankRef
    {
        public SoundBankRef( string _bankId )
        {
            bankId   = _bankId;
            refCount = 0;
            loaded   = false;
        }


        public string bankId
        {
            get;
            private set;
        }


        public int refCount
        {
            get;
            private set;
        }


        public bool loaded
        {
            get;
            private set;
        }


        public void AddRef()
        {
            ++refCount;
        }


        public void Release()
        {
            // Clamped at zero, so extra releases cannot push the count negative and hold off a
            // later load.
            refCount = UnityEngine.Mathf.Max( refCount - 1, 0 );
        }


        public void Update()
        {
            if ( loaded )
            {
                if ( refCount == 0 )
                {
                    AkBankManager.UnloadBank( bankId );
                    loaded = false;
                }
            }
            else if ( refCount > 0 )
            {
                AkBankManager.LoadBankAsync( bankId, null );
                loaded = true;
            }
        }
    }
}
