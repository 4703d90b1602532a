/*
 * Keeps objects in insertion order in a list and maps each object's search-level key to its list
 * position in a dictionary, so items can be reached either by position or by key. Add appends an
 * item and records its position. Removing or inserting rebuilds the whole map, because the
 * positions of later items shift. Keys must be unique across the collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Shared.Diagnostics;

namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	[DebuggerTypeProxy(typeof(SyncStepCollection<>.DebugView))]
	[DebuggerDisplay("Count = {Count}")]
    public class SyncStepCollection<TVal> : IEnumerable<TVal> 
		where TVal: class, IModelCommonObject
    {
		/// <summary>
		/// Maps each item's search-level key to its current position in m_objectStorage, so it must
		/// be rebuilt whenever positions shift.
		/// </summary>
		private readonly Dictionary<SearchLevels<string>, int> m_indexStorage = new Dictionary<SearchLevels<string>,int>();
		/// <summary>
		/// Holds the items in order, and enumeration follows this order.
		/// </summary>
		private readonly List<TVal> m_objectStorage = new List<TVal>();
		public int Count
		{
			[DebuggerStepThrough]
			get { return m_objectStorage.Count; }
		}

		public TVal this[int pIndex]
		{
			get
			{
				return m_objectStorage[pIndex];
			}
		}

		/// <summary>
		/// When the key is absent this returns null rather than throwing, because TVal is
		/// constrained to a reference type.
		/// </summary>
		public TVal this[SearchLevels<string> key]
		{
			get
			{
				int index = IndexOf(key);
				if(index < 0)
					return default(TVal);
				return m_objectStorage[index];
			}
		}

		/// <summary>
		/// Unlike Add, a duplicate key returns false instead of throwing and leaves both stores
		/// unchanged.
		/// </summary>
		public bool AddWithCheck(TVal value)
		{
			if(Contains(value.GetSearchLevels()))
				return false;
			Add(value);
			return true;
		}

		[DebuggerStepThrough]
		public bool Contains(SearchLevels<string> key)
		{
			return m_indexStorage.ContainsKey(key);
		}

		public bool Contains(TVal value)
		{
			return m_indexStorage.ContainsKey(value.GetSearchLevels());
		}

		/// <summary>
		/// The index entry records the new item's position, so the key-to-position map stays in
		/// step with the list; a duplicate key throws before the list is touched.
		/// </summary>
		[DebuggerStepThrough]
		public void Add(TVal value)
		{
			m_indexStorage.Add(value.GetSearchLevels(), m_objectStorage.Count);
			m_objectStorage.Add(value);
		}

		public int IndexOf(SearchLevels<string> key)
		{
			int index;
			if (m_indexStorage.TryGetValue(key, out index)) 
				return index;
			return -1;
		}

		public int IndexOf(TVal value)
		{
			return IndexOf(value.GetSearchLevels());
		}

		/// <summary>
		/// Every item after pIndex drops by one position. For example, removing index 1 from [a, b,
		/// c] moves c from position 2 to 1, so the whole key map is rebuilt.
		/// </summary>
		public void RemoveAt(int pIndex)
		{
			m_objectStorage.RemoveAt(pIndex);
			reindex();
		}

		public void Remove(TVal value)
		{
			Remove(value.GetSearchLevels());
		}

		public void Remove(SearchLevels<string> key)
		{
			var index = IndexOf(key);
			RemoveAt(index);
		}

		/// <summary>
		/// Insertion pushes every later item up by one position, so the map is rebuilt just as for
		/// removal.
		/// </summary>
		public void Insert(int index, TVal value)
		{
			m_objectStorage.Insert(index, value);
			reindex();
		}

		public bool TryGetValue(SearchLevels<string> key, out TVal value)
		{
			value = null;
			int index = IndexOf(key);
			if (index < 0)
				return false;
			value = m_objectStorage[index];
			return true;
		}

		public void Clear()
		{
			m_indexStorage.Clear();
			m_objectStorage.Clear();
		}

		/// <summary>
		/// Rebuilds the map from scratch in list order, which costs O(n) for each removal or
		/// insertion. Dictionary.Add throws if two items share a key.
		/// </summary>
		private void reindex()
		{
			m_indexStorage.Clear();
			for (int i = 0; i < m_objectStorage.Count; i++)
				m_indexStorage.Add(m_objectStorage[i].GetSearchLevels(), i);
		}

    	public IEnumerator<TVal> GetEnumerator()
    	{
			return m_objectStorage.GetEnumerator();
    	}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Debugger proxy that wraps the collection in a DebugViewCollection, so the debugger shows
		/// the items through the Items property.
		/// </summary>
		private sealed class DebugView: IDebugViewCollection
		{
			private readonly DebugViewCollection<SyncStepCollection<TVal>, TVal> m_collection;

			public DebugView(SyncStepCollection<TVal> obj)
			{
				m_collection = new DebugViewCollection<SyncStepCollection<TVal>, TVal>(obj);
			}

			public DebugItem[] Items
			{
				[DebuggerStepThrough]
				get { return m_collection.Items; }
			}
		}
    }
}
