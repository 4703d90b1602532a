/*
 * Treats a column change as sync-critical when any property other than its order index differs;
 * otherwise the owned-sub-object check decides.
 */
using System;

using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	internal class DependWorkerColumn : DependWorkerOwnedSubObject
	{
		protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj) {
			foreach (var prop in obj.Properties) {
				// A difference in order index alone is skipped here, so a pure reorder falls
				// through to the base check.
				if (prop.Key.Index != ObjProperty.Infos.OrderIndex.Index) 
					if (SyncHelper.IsDifferent(prop.Value.Status))
						return true;
			}
			return base.IsSyncCriticalChange(model, obj);
		}
	}
}
