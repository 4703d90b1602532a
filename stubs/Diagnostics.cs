// Stand-in for the host: Quest.Shared.Diagnostics, the debugger views of collections (what a
// debugger shows for a collection: its items, one row each).
using System.Collections.Generic;
using System.Linq;

namespace Quest.Shared.Diagnostics
{
	public interface IDebugViewCollection
	{
		DebugItem[] Items { get; }
	}

	public sealed class DebugItem
	{
		public DebugItem(int index, object value)
		{
			Index = index;
			Value = value;
		}

		public int Index { get; }
		public object Value { get; }

		public override string ToString() => $"[{Index}] {Value}";
	}

	public sealed class DebugViewCollection<TCollection, TItem> : IDebugViewCollection
		where TCollection : IEnumerable<TItem>
	{
		private readonly TCollection m_collection;

		public DebugViewCollection(TCollection collection)
		{
			m_collection = collection;
		}

		public DebugItem[] Items => m_collection.Select((item, i) => new DebugItem(i, item)).ToArray();
	}
}
