/*
 * Holds one column being synced: the pair it came from, the column's model object, and a name. The
 * pair and the model object are fixed at construction, while the name can be reassigned.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable
{
	using System.Diagnostics;

	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.Model.Pair;
	using Quest.Schema.Common.Interfaces.Tree.Search;
	using Quest.Schema.Common.Model;

	using Quest.Schema.MSSQL.Interfaces;

	internal sealed class SyncColumnInfo
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ISyncPairObject m_original;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly IModelObject m_column;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string m_name;

		public SyncColumnInfo(ISyncPairObject original, IModelObject column, string name)
		{
			m_original = original;
			m_column = column;
			m_name = name;
		}

		public ISyncPairObject Original { [DebuggerStepThrough] get { return m_original; } }

		public IModelObject Column { [DebuggerStepThrough] get { return m_column; } }

		public string Name { [DebuggerStepThrough] get { return m_name; } [DebuggerStepThrough] set { m_name = value; } }

		public override string ToString()
		{
			// Shows the column's last search-level index next to the current name, which can
			// differ from that index once Name is reassigned.
			return string.Format("Column:{0} Name:{1}", this.Column.GetSearchLevels().LastLevel.Index, this.Name);
		}
	}
}
