// Stand-in for the host: Quest.Shared.Memorizing, a cache that makes each value on first use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quest.Shared.Memorizing
{
	/// <summary>Values are made by the factory on the first GetValue of their key; enumerating yields the values made so far.</summary>
	public class ObjectCache<TKey, TValue> : IEnumerable<TValue>
	{
		private readonly Dictionary<TKey, TValue> m_values = new Dictionary<TKey, TValue>();
		private readonly Func<TKey, TValue> m_factory;

		public ObjectCache(Func<TKey, TValue> factory)
		{
			m_factory = factory;
		}

		public TValue GetValue(TKey key)
		{
			if (!m_values.TryGetValue(key, out var value))
			{
				value = m_factory(key);
				m_values.Add(key, value);
			}
			return value;
		}

		public bool TryGetValue(TKey key, out TValue value) => m_values.TryGetValue(key, out value);

		public IEnumerator<TValue> GetEnumerator() => m_values.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
