// Stand-in for the host: the search-level paths (Quest.Schema.Common.Interfaces.Tree.Search) that
// name an object in a model tree: one level per tree depth, each a name and a type index.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Model.Dependencies;

namespace Quest.Schema.Common.Interfaces.Tree.Search
{
	/// <summary>One step of a path: the object's name (Index) and its type index.</summary>
	public sealed class SearchLevel<T>
	{
		public SearchLevel(T index, int typeIndex)
		{
			Index = index;
			TypeIndex = typeIndex;
		}

		public T Index { get; }
		public int TypeIndex { get; }
		public int StrongTypeIndex => TypeIndex & SearchLevels.BaseTypeMask;

		public override bool Equals(object obj) =>
			obj is SearchLevel<T> l && l.TypeIndex == TypeIndex && Equals(l.Index, Index);

		public override int GetHashCode() => HashCode.Combine(Index, TypeIndex);

		public override string ToString() => $"{Index}";
	}

	/// <summary>
	/// A path whose first level stands at tree depth BeginTreeLevel (2 server, 3 database, 4 owner
	/// or database object, 5 schema object, 6 its child). Property values that point at other
	/// objects are SearchLevels; the model resolves them to SearchLevels&lt;string&gt;.
	/// </summary>
	public abstract class SearchLevels
	{
		public const int BaseTypeMask = 0x7FFFC000;

		public abstract byte BeginTreeLevel { get; }
		public abstract int Count { get; }
		public abstract int LastLevelTypeIndex { get; }
		public abstract string FullName { get; }
		public int LastLevelStrongTypeIndex => LastLevelTypeIndex & BaseTypeMask;
		/// <summary>The object the path was made from, when it came from a model; null otherwise.</summary>
		public virtual DirectLink Link => null;
		/// <summary>Restricted levels are taken as they are, the others are resolved from an object.</summary>
		public SearchLevelsTypes Type { get; set; }
		public int ObjectLevel => BeginTreeLevel + Count - 1;

		public override string ToString() => FullName;
	}

	public class SearchLevels<T> : SearchLevels, IEnumerable<SearchLevel<T>>
	{
		private readonly List<SearchLevel<T>> m_levels;
		private readonly byte m_begin;

		public SearchLevels(byte beginTreeLevel, params SearchLevel<T>[] levels)
		{
			m_begin = beginTreeLevel;
			m_levels = new List<SearchLevel<T>>(levels);
		}

		public SearchLevels(int capacity, byte beginTreeLevel)
		{
			m_begin = beginTreeLevel;
			m_levels = new List<SearchLevel<T>>(capacity);
		}

		public override byte BeginTreeLevel => m_begin;
		public override int Count => m_levels.Count;
		public SearchLevel<T> this[int index] => m_levels[index];
		public SearchLevel<T> LastLevel => m_levels.Count == 0 ? null : m_levels[m_levels.Count - 1];
		public override int LastLevelTypeIndex => LastLevel?.TypeIndex ?? 0;
		public override string FullName => string.Join(".", m_levels.Select(l => "[" + l.Index + "]"));

		public void Add(SearchLevel<T> level) => m_levels.Add(level);
		public void Add(T index, int typeIndex) => m_levels.Add(new SearchLevel<T>(index, typeIndex));
		public void RemoveLastLevel() => m_levels.RemoveAt(m_levels.Count - 1);

		public SearchLevels<T> Clone() => new SearchLevels<T>(m_begin, m_levels.ToArray()) { Type = Type };

		/// <summary>The names, one per level.</summary>
		public T[] Indexes => m_levels.Select(l => l.Index).ToArray();
		public T[] ToIndexArray() => Indexes;

		/// <summary>The path of the parent: every level but the last.</summary>
		public SearchLevels<T> GetParentLevels() => new SearchLevels<T>(m_begin, m_levels.Take(Math.Max(0, m_levels.Count - 1)).ToArray());

		/// <summary>The levels that stand at tree depths from..to.</summary>
		public SearchLevels<T> GetLevels(int from, int to)
		{
			int start = Math.Max(from, m_begin);
			return new SearchLevels<T>((byte)start, m_levels.Skip(start - m_begin).Take(to - start + 1).ToArray());
		}

		/// <summary>The same path with every type index cut to its base type.</summary>
		public SearchLevels<T> ToStrongTyped() =>
			new SearchLevels<T>(m_begin, m_levels.Select(l => new SearchLevel<T>(l.Index, l.StrongTypeIndex)).ToArray());

		public IEnumerator<SearchLevel<T>> GetEnumerator() => m_levels.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override bool Equals(object obj) =>
			obj is SearchLevels<T> o && o.m_begin == m_begin && o.m_levels.SequenceEqual(m_levels);

		public override int GetHashCode()
		{
			var hash = new HashCode();
			hash.Add(m_begin);
			foreach (var level in m_levels)
				hash.Add(level);
			return hash.ToHashCode();
		}
	}

	public enum SearchLevelsTypes
	{
		Normal = 0,
		Restricted,
	}

	/// <summary>
	/// A path as a model hands it out: the levels of one of its objects plus the link to that
	/// object, so that a reference read from a property still knows what it points at.
	/// </summary>
	public class SearchLink : SearchLevels<string>
	{
		private readonly DirectLink m_link;

		public SearchLink(DirectLink link, SearchLevels<string> levels) : base(levels.BeginTreeLevel, levels.ToArray())
		{
			m_link = link;
		}

		public override DirectLink Link => m_link;
	}
}
