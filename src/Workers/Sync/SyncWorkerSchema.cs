/*
 * For schema objects, adds a SchemaCreate message naming the object's search levels through
 * SyncManager, then leaves generating the create-empty actions to the base SyncWorker.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerSchema : SyncWorker
	{
		public override IEnumerable<int> GenerateActionsCreateEmpty(SyncContext context, SearchLevels<string> levels)
		{
			SyncManager.AddActionMessage(context, new Message(Messages.Synchronizer.SchemaCreate)
			{
				{
					CommonMsgArguments.Obj,
					levels
				}
			});
			return base.GenerateActionsCreateEmpty(context, levels);
		}
	}
}
