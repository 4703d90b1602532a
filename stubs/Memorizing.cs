// Stand-in for the host: Quest.Shared.Memorizing, a cache that makes each value on first use, and a
// holder that makes its one value on first use, once across threads.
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

	/// <summary>The value is made by the factory on the first read of Value, once even when threads race.</summary>
	public sealed class ThreadSafeObjectHolder<T>
	{
		private readonly Lazy<T> m_value;

		public ThreadSafeObjectHolder(Func<T> factory)
		{
			m_value = new Lazy<T>(factory, true);
		}

		public T Value => m_value.Value;
	}
}
