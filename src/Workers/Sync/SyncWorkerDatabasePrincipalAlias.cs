/*
 * Builds the drop action for a database principal alias: one Drop editor at the object's search
 * levels, carrying the referenced login only when the object has one, saved into the current
 * action container.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerDatabasePrincipalAlias : SyncWorker
	{
		public override IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
		{
			var editor = CreateDDLActionEditor(context, syncObject.GetSearchLevels(), ScriptActions.Infos.Drop);
			SetPropertyIfExists(context, editor, syncObject, Infos.ReferencedLogin);
			return SyncManager.SaveInContainer(context, editor);
		}

	}
}
