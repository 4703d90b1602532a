/*
 * Base for objects that belong to a table. Each create and drop entry point hands its base-class
 * work, as a delegate, to GenerateActions. When the current action parent is a container,
 * GenerateActions opens an Alter editor on the parent object's levels and nests the generated
 * actions under it. Otherwise it returns the actions directly.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.Common.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal abstract class SyncWorkerTablePartObject : SyncWorker
	{
		public override IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
		{
			return GenerateActions(context, syncObject.GetSearchLevels(), ()=> base.GenerateActionsCreate(context, syncObject));
		}

		public override IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
		{
			return GenerateActions(context, syncObject.GetSearchLevels(), () => base.GenerateActionsDrop(context, syncObject));
		}

		public override IEnumerable<int> GenerateActionsCreateEmpty(SyncContext context, SearchLevels<string> levels)
		{
			return GenerateActions(context, levels, () => base.GenerateActionsCreateEmpty(context, levels));
		}

		public override IEnumerable<int> GenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
		{
			return GenerateActions(context, levels, () => base.GenerateActionsDropEmpty(context, levels));
		}

		/// <summary>
		/// This is an iterator, so nothing runs, including the context swap and the call to
		/// actionsMethod, until the caller enumerates the result.
		/// </summary>
		protected IEnumerable<int> GenerateActions(SyncContext context, SearchLevels<string> levels, Func<IEnumerable<int>> actionsMethod)
		{
			if (context.ActionParent.IsContainer) // Need to create a container for the actions
			{
				var editor = CreateDDLActionEditor(context, levels.GetParentLevels(),
				                                   ScriptActions.Infos.Alter);
				// SaveContext and RestoreContext bracket the change of ActionParent, so the child
				// actions attach to the new editor. The finally block restores the previous parent
				// even if generating them throws.
				context.SaveContext();
				try
				{
					context.ActionParent = editor;
					AddChildActions(actionsMethod());
				}
				finally
				{
					context.RestoreContext();
				}

				// The editor is saved into the outer container only after its children are
				// attached and the context has been restored.
				foreach (var action in SyncManager.SaveInContainer(context, editor))
					yield return action;
			}
			else
			{
				foreach (var action in actionsMethod())
					yield return action;
			}
		}
	}
}
