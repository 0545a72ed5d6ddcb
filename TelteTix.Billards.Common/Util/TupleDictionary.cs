/*
 * An ordered list of key/value pairs with dictionary-style access, for binding to the UI. Every
 * access to _items holds _sync. After each change, OnChanged raises property changes for Count and
 * Item[] and a Reset collection change. When the change comes from another thread, these events
 * are posted to the SynchronizationContext captured at construction. Lookups are linear scans with
 * the default equality comparer. Enumeration, Keys and Values return copies, so callers may change
 * the dictionary while iterating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 可绑定的有序字典：按加入顺序保存键值对，变化通知界面（从其他线程修改时通知转到创建它的线程）
    /// </summary>
    public class TupleDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<KeyValuePair<TKey, TValue>> _items = new List<KeyValuePair<TKey, TValue>>();
        private readonly object _sync = new object();
        /// <summary>
        /// Captured when the object is constructed. On a thread with no context, such as a pool
        /// thread, this is null and events are raised on whichever thread makes the change.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public TupleDictionary()
        {
        }

        public int Count
        {
            get { lock (_sync) { return _items.Count; } }
        }

        /// <summary>
        /// 键的快照，遍历时可以修改字典
        /// </summary>
        public List<TKey> Keys
        {
            get { lock (_sync) { return _items.Select(x => x.Key).ToList(); } }
        }

        public List<TValue> Values
        {
            get { lock (_sync) { return _items.Select(x => x.Value).ToList(); } }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (_sync)
                {
                    int index = IndexOf(key);
                    if (index < 0)
                    {
                        // A missing key throws, as Dictionary does.
                        throw new KeyNotFoundException();
                    }
                    return _items[index].Value;
                }
            }
            // A new key is appended at the end; an existing key is replaced in its current
            // position. Change events are raised even when the value is the same.
            set
            {
                lock (_sync)
                {
                    int index = IndexOf(key);
                    if (index < 0)
                    {
                        _items.Add(new KeyValuePair<TKey, TValue>(key, value));
                    }
                    else
                    {
                        _items[index] = new KeyValuePair<TKey, TValue>(key, value);
                    }
                }
                // Events are raised after the lock is released, so handlers do not run while
                // holding _sync.
                OnChanged();
            }
        }

        public void Add(TKey key, TValue value)
        {
            // -1 tells InsertAt to append.
            InsertAt(-1, key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            InsertAt(-1, item.Key, item.Value);
        }

        /// <summary>
        /// 加到最前面
        /// </summary>
        public void Insert(TKey key, TValue value)
        {
            // Puts the item at position 0; a duplicate key is rejected as in Add.
            InsertAt(0, key, value);
        }

        public bool Remove(TKey key)
        {
            lock (_sync)
            {
                int index = IndexOf(key);
                if (index < 0)
                {
                    // A missing key returns false and raises no events.
                    return false;
                }
                _items.RemoveAt(index);
            }
            OnChanged();
            return true;
        }

        public bool ContainsKey(TKey key)
        {
            lock (_sync)
            {
                return IndexOf(key) >= 0;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _items.Clear();
            }
            // Events are raised even when the list was already empty.
            OnChanged();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_sync)
            {
                // The copy is made under the lock, and the enumerator walks the copy, so later
                // changes are not seen.
                return _items.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void InsertAt(int index, TKey key, TValue value)
        {
            lock (_sync)
            {
                if (IndexOf(key) >= 0)
                {
                    // A duplicate key throws ArgumentException, as Dictionary.Add does.
                    throw new ArgumentException("An item with the same key has already been added.");
                }
                _items.Insert(index < 0 ? _items.Count : index, new KeyValuePair<TKey, TValue>(key, value));
            }
            OnChanged();
        }

        private int IndexOf(TKey key)
        {
            // For reference types a null key is allowed, and two null keys compare equal, so at
            // most one null key can be added.
            EqualityComparer<TKey> comparer = EqualityComparer<TKey>.Default;
            for (int i = 0; i < _items.Count; i++)
            {
                if (comparer.Equals(_items[i].Key, key))
                {
                    return i;
                }
            }
            return -1;
        }

        private void OnChanged()
        {
            // Events are posted only when there is a context and the caller is not the creating
            // thread. Post is asynchronous, so handlers may run after further changes and see the
            // newer state.
            if (_context != null && Thread.CurrentThread.ManagedThreadId != _threadId)
            {
                _context.Post(state => RaiseChanged(), null);
                return;
            }
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            // Reset is raised instead of Add or Remove, so bound views re-read the whole
            // collection.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
