/*
 * A sync worker that never alters: an Alter result from the base becomes DropCreate, and any other
 * result passes through unchanged.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.Actions;
	using Quest.Schema.Common.Interfaces.Model.Pair;
	using Quest.Schema.MSSQL.Interfaces;
	using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

	internal class SyncWorkerAssembly : SyncWorker
	{
		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			SyncMethods result = base.GetSyncMethod(context, pairObj);			
			return result == SyncMethods.Alter ? SyncMethods.DropCreate : result;
		}

		internal override void InitializeCreateProperties(SyncContext context, IModelObject syncObject, DDLPropActionEdit editor)
		{
			base.InitializeCreateProperties(context, syncObject, editor);
			// Only the first child matched by 786435 is used, and its Content goes to
			// SetPropertyIfExists; with no such child, only the base properties are set.
			foreach (IModelObject assemblyFile in syncObject.GetChildren(786435))
			{
				SetPropertyIfExists(context, editor, assemblyFile, ObjProperty.Infos.Content);
				break;
			}
		}
	}
}
