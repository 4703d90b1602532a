/*
 * Routes each sync operation on a model object to a worker chosen by the object's type, and builds
 * comment, print, script, session-option and error-check actions itself. Most Generate methods
 * first record the object's new sync state in the context, then hand back the worker's action
 * indexes. SaveInContainer is the shared save path: for a container parent it moves queued
 * messages onto the action and returns the indexes counted while saving.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Shared.Collections;
using Quest.Shared.Memorizing;

using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Options;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.Actions.ActionEdits;
using Quest.Schema.Common.Interfaces.Tree.Search;
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	static class SyncManager
	{
		/// <summary>
		/// Holds the type-to-worker table produced by LoadSyncWorkers; every GetSyncWorker call
		/// reads it through Value.
		/// </summary>
		static readonly ThreadSafeObjectHolder<Dictionary<int, SyncWorker>> ms_workers
            = new ThreadSafeObjectHolder<Dictionary<int, SyncWorker>>(LoadSyncWorkers);

		/// <summary>
		/// Keys are ObjTypes constants matched against the masked index in GetSyncWorker. A type
		/// that is absent here falls back to SyncWorkerEmpty.
		/// </summary>
		static Dictionary<int, SyncWorker> LoadSyncWorkers()
		{
			return new Dictionary<int, SyncWorker>()
			{
				{ObjTypes.Aggregate, new SyncWorkerAggregate()},
				{ObjTypes.Assembly, new SyncWorkerAssembly()},
				{ObjTypes.AssemblyFile, new SyncWorkerAssemblyFile()},
				{ObjTypes.Check, new SyncWorkerCheck()},
				{ObjTypes.Column, new SyncWorkerColumn()},
				{ObjTypes.DatabasePrincipal, new SyncWorkerDatabasePrincipal()},
				{ObjTypes.DatabasePrincipalAlias,new SyncWorkerDatabasePrincipalAlias()},
				{ObjTypes.ServerPrincipal, new SyncWorkerServerPrincipal()},
				{ObjTypes.DDLTrigger, new SyncWorkerDDLTrigger()},
				{ObjTypes.Default, new SyncWorkerDefault()},
				{ObjTypes.DefaultDRI, new SyncWorkerDefaultDRI()},
				{ObjTypes.DMLTrigger, new SyncWorkerDMLTrigger()},
				{ObjTypes.ExtendedProperty, new SyncWorkerExtendedProperty()},
				{ObjTypes.ForeignKey, new SyncWorkerForeignKey()},
				{ObjTypes.FullTextIndex, new SyncWorkerFullTextIndex()},
				{ObjTypes.Function, new SyncWorkerFunction()},
				{ObjTypes.Index, new SyncWorkerIndex()},
				{ObjTypes.Key, new SyncWorkerKey()},
				{ObjTypes.PartitionFunction, new SyncWorkerPartitionFunction()},
				{ObjTypes.PartitionScheme, new SyncWorkerPartitionScheme()},
				{ObjTypes.PartitionParameter, new SyncWorkerPartitionParameter()},
				{ObjTypes.Procedure, new SyncWorkerProcedure()},
				{ObjTypes.Rule, new SyncWorkerRule()},
				{ObjTypes.Schema, new SyncWorkerSchema()},
				{ObjTypes.Statistic, new SyncWorkerStatistic()},
				{ObjTypes.Synonym, new SyncWorkerSynonym()},
				{ObjTypes.Table, new SyncWorkerTable()},
				{ObjTypes.Type, new SyncWorkerType()},
				{ObjTypes.View, new SyncWorkerView()},
				{ObjTypes.XmlCollection, new SyncWorkerXmlCollection()},
				{ObjTypes.Sequence, new SyncWorkerSequence()}
			};
		}

		public static SyncWorker GetSyncWorker(int typeIndex)
		{
            // Clears any bits outside ObjType.Masks.Type before the lookup, so only the type part
            // of the index picks the worker.
            int idx = typeIndex & ObjType.Masks.Type;
		    SyncWorker result;
		    return ms_workers.Value.TryGetValue(idx, out result)
		        ? result
		        : SyncWorkerEmpty.Instance;
		}

		internal static Message AddActionMessage(this SyncContext context, Message message)
		{
			// Refuses a message whose argument list fails its own check. Queued messages are later
			// attached to the next action saved into a container parent.
			if (!message.CheckArguments())
				throw new Exception("Invalid message argument list");

			context.ActionMessages.Add(message);

			return message;
		}

		/// <summary>
		/// This is an iterator, so none of its body runs until the result is enumerated. A caller
		/// that discards the sequence saves nothing and leaves the queued messages in place.
		/// </summary>
		internal static IEnumerable<int> SaveInContainer(SyncContext context, IActionEdit editor)
		{
			// Queued messages go onto this action only for a container parent. The list is cleared
			// so they are not attached to a later action as well; for other parents they stay
			// queued.
			if (context.ActionParent.IsContainer)
			{
				foreach (var message in context.ActionMessages)
					editor.Messages.Add(message);
				context.ActionMessages.Clear();
			}

			context.NotifyActionCreated(editor);

			if (context.ActionParent.IsContainer)
			{
				// The counter runs only around SaveAction, so the indexes yielded below are the
				// ones counted during this save.
				context.ActionManager.EnableActionCounter();
			}

			context.ActionParent.SaveAction(editor);

			if (context.ActionParent.IsContainer)
			{
				// A non-container parent still saves the action, but the caller receives an empty
				// sequence.
				foreach (var actionIndex in context.ActionManager.DisableActionCounter())
				{
					yield return actionIndex;
				}
			}
		}

		public static SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject syncObject)
		{
			return GetSyncWorker(syncObject.Type.Index).GetSyncMethod(context, syncObject);
		}

		public static bool TestReferencesChanged(SyncContext context, ISyncPairObject syncObject)
		{
			return GetSyncWorker(syncObject.Type.Index).TestReferencesChanged(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsDrop(SyncContext context, IModelObject syncObject)
		{
		    // The Dropped mark is recorded when this method is called, before any of the worker's
		    // actions are enumerated.
		    context.MarkDropped(syncObject.GetSearchLevels());
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsDrop(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsCreate(SyncContext context, IModelObject syncObject)
		{
            context.MarkCreated(syncObject.GetSearchLevels());
            return GetSyncWorker(syncObject.TypeIndex).GenerateActionsCreate(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsAlter(SyncContext context, ISyncPairObject syncObject, bool alterManual)
		{
            // ChangeState runs eagerly here, while generateActionsAlter is an iterator. The
            // Altered state is therefore set even if the returned sequence is never enumerated.
            context.ChangeState(syncObject.GetSearchLevels(), ObjectSyncState.Altered);
			return generateActionsAlter(context, syncObject, alterManual);
		}

        private static IEnumerable<int> generateActionsAlter(SyncContext context, ISyncPairObject syncObject, bool alterManual)
        {
            // Worker alter actions run when alterManual forces them or when schema properties
            // other than the authorization principal differ. For example, a change in the
            // principal alone skips this block and reaches only the step below.
            if (alterManual || SyncHelper.IsObjectDifferentExcludeNonSchema(syncObject, ObjProperty.Infos.AuthorizationPrincipal))
            {
                foreach (var actionIndex in GetSyncWorker(syncObject.Type.Index).GenerateActionsAlter(context, syncObject))
                    yield return actionIndex;
            }

			// A changed authorization principal adds authorization actions built from the Source
			// side of the pair, after any worker alter actions.
			if (SyncHelper.IsObjectDifferentByProperties(syncObject, ObjProperty.Infos.AuthorizationPrincipal))
			{
				foreach (var actionIndex in GenerateActionsCreateAuthorization(context, syncObject.Source))
					yield return actionIndex;
			}
		}

		public static IEnumerable<int> GenerateActionsUnbind(SyncContext context, IModelObject mainObject, IModelObject refObject)
		{
			return GetSyncWorker(mainObject.TypeIndex).GenerateActionsUnbind(context, mainObject, refObject);
		}

        public static IEnumerable<int> GenerateActionsBind(SyncContext context, IModelObject mainObject, SearchLevels<string> refObject)
		{
			return GetSyncWorker(mainObject.TypeIndex).GenerateActionsBind(context, mainObject, refObject);
		}

		public static IEnumerable<int> GenerateActionsRecompile(SyncContext context, IModelObject syncObject)
		{
			context.ChangeState(syncObject.GetSearchLevels(), ObjectSyncState.Recompiled);
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsRecompile(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsCreateStub(SyncContext context, IModelObject syncObject)
		{
			context.ChangeState(syncObject.GetSearchLevels(), ObjectSyncState.Created);
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsCreateStub(context, syncObject);
		}

        public static IEnumerable<int> GenerateActionsAlterStub(SyncContext context, IModelObject syncObject)
        {
            context.ChangeState(syncObject.GetSearchLevels(), ObjectSyncState.Altered);
            return GetSyncWorker(syncObject.TypeIndex).GenerateActionsAlterStub(context, syncObject);
        }

        public static IEnumerable<int> GenerateActionsCreateEmpty(SyncContext context, SearchLevels<string> levels)
		{
			// No model object exists yet, so the worker is chosen from the type of the last search
			// level.
			return GetSyncWorker(levels.LastLevelTypeIndex).GenerateActionsCreateEmpty(context, levels);
		}

		public static IEnumerable<int> GenerateActionsDropEmpty(SyncContext context, SearchLevels<string> levels)
		{
			return GetSyncWorker(levels.LastLevelTypeIndex).GenerateActionsDropEmpty(context, levels);
		}

		public static IEnumerable<int> GenerateActionsDropAuthorization(SyncContext context, IModelObject syncObject)
		{
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsDropAuthorization(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsCreateAuthorization(SyncContext context, IModelObject syncObject)
		{
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsCreateAuthorization(context, syncObject);
		}

		public static IEnumerable<int> GenerateActionsComment(SyncContext context, string text, params Message[] messages)
		{
			// The given messages are attached directly. Any messages queued in the context are
			// added as well, through SaveInContainer, when the parent is a container.
			var action = (CommentActionEdit)context.ActionParent.CreateAction(ScriptActions.Infos.Comment);
			action.Text = text;
			foreach (Message message in messages)
				action.Messages.Add(message);
			return SaveInContainer(context, action);
		}

		public static IEnumerable<int> GenerateActionsPrint(SyncContext context, string text)
		{
			var action = (TextActionEdit)context.ActionParent.CreateAction(ScriptActions.Infos.Print);
			action.Content.SetConfiguration(ActionConfigurations.NoGo, true);
			text = text ?? string.Empty;
			// A null text becomes empty, and each single quote is doubled to keep the text valid
			// inside a T-SQL string literal. For example, it's becomes it''s.
			action.Text = text.Replace("'", "''");
			return SaveInContainer(context, action);
		}

		public static IEnumerable<int> GenerateActionsScript(SyncContext context, string script, bool addErrorCheck)
		{
			var action = (TextActionEdit)context.ActionParent.CreateAction(ScriptActions.Infos.Script);
			action.Text = script;
			// ErrorCheck is set only on request, while NoGo is set on every script action.
			if (addErrorCheck)
				action.Content.SetConfiguration(ActionConfigurations.ErrorCheck, true);
			action.Content.SetConfiguration(ActionConfigurations.NoGo, true);
			return SaveInContainer(context, action);
		}

		public static IEnumerable<int> GenerateActionsRename(SyncContext context, IModelObject syncObject, string oldName, string newName)
		{
            context.ChangeState(syncObject.GetSearchLevels(), ObjectSyncState.Renamed);
            return GetSyncWorker(syncObject.TypeIndex).GenerateActionsRename(context, syncObject, oldName, newName);
		}

		public static IEnumerable<int> GenerateActionsCreateGrant(SyncContext context, IModelObject syncObject, IModelObject grantObject)
		{
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsCreateGrant(context, syncObject, grantObject);
		}

		public static IEnumerable<int> GenerateActionsDropGrant(SyncContext context, IModelObject syncObject, IModelObject grantObject)
		{
			return GetSyncWorker(syncObject.TypeIndex).GenerateActionsDropGrant(context, syncObject, grantObject);
		}

        public static IEnumerable<int> SetSessionOptions<T>(SyncContext context, T value, params SessionOptionInfo<T>[] options)
		{
            // Every option passed shares the one value, which is set after all options are added.
            var action = (SetSessionOptionActionEdit)context.ActionParent.CreateActionEdit(ScriptActions.Infos.SetSessionOption);
			foreach (var option in options)
				action.AddOption(option);
			action.SetValue(value);
			return SaveInContainer(context, action);
		}

		public static IEnumerable<int> GenerateActionsErrorCheck(SyncContext context, bool inTransaction)
		{
			// With the transaction-and-error-checks option off, no script is built and an empty
			// action sequence is returned.
			if (context.Options.Get(Quest.Schema.MSSQL.Interfaces.Options.Model.Sync.AddTransactionAndErrorChecks))
			{
				if (inTransaction)
				{
					// Inside a transaction, an error from the previous statement first rolls back
					// any open transaction. SET NOEXEC ON then stops later statements from
					// executing; outside a transaction only NOEXEC is set.
					return GenerateActionsScript(context, "IF @@ERROR <> 0 BEGIN IF @@TRANCOUNT > 0 ROLLBACK SET NOEXEC ON END", false);
				}
				else
				{
					return GenerateActionsScript(context, "IF @@ERROR <> 0 SET NOEXEC ON", false);
				}
			}
			return SyncWorker.NoActions();
		}
	}
}
