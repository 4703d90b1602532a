/*
 * Syncs aggregates like other objects but never alters one in place: an Alter decision from the
 * base worker becomes DropCreate. Parameter children are initialized through the function worker's
 * shared helper.
 */
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	class SyncWorkerAggregate : SyncWorker
	{
		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			var result = base.GetSyncMethod(context, pairObj);
			switch (result)
			{
				case SyncMethods.Alter:
					return SyncMethods.DropCreate;
				default:
					return result;
			}
		}

		internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
		{
			SyncWorkerFunction.InitializeCreateChilds_Parameters(this, context, syncObject);
		}
	}
}
