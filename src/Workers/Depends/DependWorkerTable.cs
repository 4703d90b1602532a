/*
 * Sets the table rules for dependency sync. A change counts as critical only when some child
 * column differs in schema-relevant properties, and foreign-key links are ignored before the base
 * rules run.
 */
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.MSSQL.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    class DependWorkerTable : DependWorkerOwnedObject
	{
		protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
		{
			if (IsColumnsChanged(obj))
				return true;

			return false;
		}

		private static bool IsColumnsChanged(ISyncPairObject obj)
		{
			// Stops at the first differing column, so a table with no columns reports no critical
			// change.
			foreach (var column in obj.GetChildren(ObjTypes.Column))
			{
				if (SyncHelper.IsObjectDifferentExcludeNonSchema(column))
					return true;
			}
			return false;
		}

		protected override bool IsSyncIgnoreDepend(Depend depend, bool above)
		{
			if (depend.Link.StrongTypeIndex == ObjTypes.ForeignKey)
				return true;

			return base.IsSyncIgnoreDepend(depend, above);
		}
	}
}
