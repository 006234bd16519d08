/*
 * Keeps a reusable stack of T objects, one pool per T through the Singleton base. Grab pops the
 * most recently freed object or constructs a new one. Free and FreeRange call OnEnterPool on each
 * object and then push it back. m_totalAllocated counts every object constructed by Preallocate or
 * Grab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class Pool<T> : Singleton<Pool<T>> where T: Poolable, new()
    {
        private List<T> m_pool;
        private int m_totalAllocated;

        public Pool()
        {
            m_pool = new List<T>();
        }

        public void Preallocate( int count )
        {
            // Tops the pool up to count rather than adding count more; with 3 held, Preallocate(5)
            // creates 2.
            while( m_pool.Count < count )
            {
                m_pool.Add( new T() );
                ++m_totalAllocated;
            }
        }

        public T Grab()
        {
            if( m_pool.Count > 0 )
            {
                // Objects leave the pool in last-in, first-out order; OnEnterPool at free time is
                // the only reset hook.
                T retVal = m_pool[m_pool.Count - 1];
                m_pool.RemoveAt( m_pool.Count - 1 );
                return retVal;
            }
            else
            {
                ++m_totalAllocated;
                return new T();
            }
        }

        public void FreeRange( IEnumerable<T> range )
        {
            foreach (T obj in range)
            {
                obj.OnEnterPool();
                m_pool.Add( obj );
            }
        }

        public void Free( T obj )
        {
            obj.OnEnterPool();
            m_pool.Add( obj );
        }
    }
}
