/*
 * A partition function worker that turns any Alter into DropCreate and, on create, adds create
 * actions for its PartitionParameter children in order-index order.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.Model.Pair;
	using Quest.Schema.MSSQL.Interfaces;
	using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

	internal class SyncWorkerPartitionFunction : SyncWorker
	{
		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			SyncMethods result = base.GetSyncMethod(context, pairObj);			
			return result == SyncMethods.Alter ? SyncMethods.DropCreate : result;
		}

		internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
		{
			// Unlike the function and procedure workers, this method makes no stub-mode or Named
			// check before adding children.
			foreach (IModelObject parameter in syncObject.GetChildren(
				ObjTypes.PartitionParameter).OrderByOrderIndex())
			{
				AddChildActions(SyncManager.GenerateActionsCreate(context, parameter));
			}
		}
	}
}
