/*
 * Builds the alter step for a table constraint. The step is emitted only when source and target
 * differ in the disabled flag; otherwise the result is empty. The work is routed through the
 * inherited GenerateActions, so it can be nested under an alter of the owning object.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.Collections;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerConstraint : SyncWorkerTablePartObject
	{
		public override IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject)
		{
			if (syncObject.IsObjectDifferentByProperties(Infos.IsDisabled))
			{
				return GenerateActions(context, syncObject.GetSearchLevels(), () =>
				                                                              	{
				                                                              		// The editor is keyed to the source object's levels
				                                                              		// and receives only the IsDisabled value from the
				                                                              		// source.
				                                                              		var editor = CreateDDLActionEditor(context, syncObject.Source.GetSearchLevels(), ScriptActions.Infos.Alter);
				                                                              		SetProperties(context, editor, syncObject.Source, Infos.IsDisabled);
				                                                              		return SyncManager.SaveInContainer(context, editor);
				                                                              	});
				
			}
			// Any other property difference produces no alter action here.
			return NullEnumerable<int>.Instance;
		}
	}
}
