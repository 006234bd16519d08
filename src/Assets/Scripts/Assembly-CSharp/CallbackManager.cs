using System.Collections.Generic;

namespace BC
{
    /// <summary>
    /// 
    /// A manager class meant for delaying calls until the next 
    /// update. Callbacks added are kept pending and are all run, 
    /// then cleared, each time DoUpdate is called.
    /// 
    /// </summary>
    public class CallbackManager : Singleton<CallbackManager>
    {
        public delegate void Callback();
        
        public CallbackManager()
        {
            pendingCallbacks = new List<Callback>();
        }
        
        private List<Callback> pendingCallbacks { get; set; }

        public void Add(Callback cb)
        {
            pendingCallbacks.Add(cb);
        }
        
        public void DoUpdate()
        {
            // The list is swapped before running. A callback that calls Add during this loop lands
            // in the new list and runs on the next DoUpdate, without disturbing this enumeration.
            var callbacks = pendingCallbacks;
            pendingCallbacks = new List<Callback>();
            foreach (var cb in callbacks)
            {
                cb();
            }
            
            callbacks.Clear();
        }
    }
}
