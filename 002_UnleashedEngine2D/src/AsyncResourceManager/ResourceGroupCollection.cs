/*
 * Maps integer keys to ResourceGroup objects through the IDictionary interface, backed by a
 * private Dictionary. Lookups, inserts, removals and clears each run inside a Monitor lock, so
 * threads calling them serialize on it. Each locked member follows one pattern: acquire with
 * Monitor.Enter(lock, ref flag), make a single dictionary call, and in finally release only if the
 * flag shows the lock was taken. Enumeration returns the inner dictionary's enumerator directly,
 * and Dispose disposes each stored group in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace AsyncResourceManager
{
    public class ResourceGroupCollection : IDictionary<int, ResourceGroup>, IDisposable
    {
        /// <summary>
        /// Backing store; every locked member reads or writes it while holding mLock.
        /// </summary>
        readonly Dictionary<int,ResourceGroup> mGroups = new Dictionary<int,ResourceGroup>();
        /// <summary>
        /// Static, so every ResourceGroupCollection instance locks on this one object, and two
        /// collections block each other as well.
        /// </summary>
        static object mLock = new object();

        #region IDictionary<int,ResourceGroup> Members

        public bool ContainsKey(int key)
        {
            // Monitor.Enter sets this flag to true only once the lock is held, so if Enter throws
            // before acquiring, the finally block skips Exit rather than releasing a lock this
            // thread does not own.
            var flag = false;
            bool result;
            try
            {
                Monitor.Enter(mLock, ref flag);
                result = mGroups.ContainsKey(key);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
            return result;
        }

        public void Add(int key, ResourceGroup value)
        {
            var flag = false;
            try
            {
                Monitor.Enter(mLock, ref flag);
                // Dictionary.Add throws ArgumentException on a duplicate key; the finally block
                // still releases the lock before the exception leaves.
                mGroups.Add(key, value);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
        }

        public bool Remove(int key)
        {
            var flag = false;
            bool result;
            try
            {
                Monitor.Enter(mLock, ref flag);
                // Returns false, with nothing changed, when the key is absent.
                result = mGroups.Remove(key);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
            return result;
        }

        public bool TryGetValue(int key, out ResourceGroup value)
        {
            var flag = false;
            bool result;
            try
            {
                Monitor.Enter(mLock, ref flag);
                // On a missing key, value is set to null and false is returned; no exception is
                // thrown.
                result = mGroups.TryGetValue(key, out value);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
            return result;
        }

        /// <summary>
        /// The parameter named index is the dictionary key, not a position in any ordering.
        /// </summary>
        public ResourceGroup this[int index]
        {
            get
            {
                var flag = false;
                ResourceGroup result;
                try
                {
                    Monitor.Enter(mLock, ref flag);
                    // A missing key throws KeyNotFoundException here; the lock is still released
                    // by finally.
                    result = mGroups[index];
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(mLock);
                    }
                }
                return result;
            }

            set
            {
                var flag = false;
                try
                {
                    Monitor.Enter(mLock, ref flag);
                    // Unlike Add, the setter overwrites an existing entry with the same key
                    // instead of throwing.
                    mGroups[index] = value;
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(mLock);
                    }
                }
            }
        }

        public ICollection<int> Keys
        {
            get
            {
                var flag = false;
                ICollection<int> result;
                try
                {
                    Monitor.Enter(mLock, ref flag);
                    result = this.mGroups.Keys;
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(mLock);
                    }
                }
                return result;
            }
        }

        public ICollection<ResourceGroup> Values
        {
            get
            {
                var flag = false;
                ICollection<ResourceGroup> result;
                try
                {
                    Monitor.Enter(mLock, ref flag);
                    result = this.mGroups.Values;
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(mLock);
                    }
                }
                return result;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<int,ResourceGroup>> Members

        public void Add(KeyValuePair<int, ResourceGroup> item)
        {
            var flag = false;
            try
            {
                Monitor.Enter(mLock, ref flag);
                // Only the pair's key and value are stored; behaves like Add(int, ResourceGroup),
                // including throwing on a duplicate key.
                mGroups.Add(item.Key, item.Value);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
        }

        public void Clear()
        {
            var flag = false;
            try
            {
                Monitor.Enter(mLock, ref flag);
                // Removes entries without disposing the groups they held.
                mGroups.Clear();
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
        }

        public bool Contains(KeyValuePair<int, ResourceGroup> item)
        {
            var flag = false;
            bool result;
            try
            {
                Monitor.Enter(mLock, ref flag);
                result = this.mGroups.ContainsKey(item.Key);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
            return result;
        }

        public void CopyTo(KeyValuePair<int, ResourceGroup>[] array, int arrayIndex)
        {
        }

        public bool Remove(KeyValuePair<int, ResourceGroup> item)
        {
            var flag = false;
            bool result;
            try
            {
                Monitor.Enter(mLock, ref flag);
                result = this.mGroups.Remove(item.Key);
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(mLock);
                }
            }
            return result;
        }

        public int Count
        {
            get { return mGroups.Count; }
        }

        public bool IsReadOnly
        {
            // Always false: adds, removes and clears are all permitted.
            get { return false; }
        }

        #endregion

        #region IEnumerable<KeyValuePair<int,ResourceGroup>> Members

        /// <summary>
        /// Explicit generic implementation, used by foreach over
        /// IEnumerable&lt;KeyValuePair&lt;int, ResourceGroup&gt;&gt;; it yields the dictionary's
        /// pairs in its own order.
        /// </summary>
        IEnumerator<KeyValuePair<int, ResourceGroup>> IEnumerable<KeyValuePair<int, ResourceGroup>>.GetEnumerator()
        {
            return mGroups.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return mGroups.GetEnumerator();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Groups are disposed but stay in the dictionary afterwards, so later lookups still return
        /// them.
        /// </summary>
        public void Dispose()
        {
            foreach (var pair in mGroups)
            {
                pair.Value.Dispose();
            }
        }

        #endregion
    }
}
