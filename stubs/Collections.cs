// Stand-in for the host: Quest.Shared.Collections, sequence helpers.
using System.Collections.Generic;

namespace Quest.Shared.Collections
{
	public static class Enumerable
	{
		/// <summary>The sequences one after the other, each enumerated only when reached.</summary>
		public static IEnumerable<T> Combine<T>(params IEnumerable<T>[] sequences)
		{
			foreach (IEnumerable<T> sequence in sequences)
			{
				foreach (T item in sequence)
				{
					yield return item;
				}
			}
		}
	}

	public static class NullEnumerable<T>
	{
		public static readonly IEnumerable<T> Instance = new T[0];
	}
}
