/*
 * Runs MSSQL synchronization for a compared source and target pair inside the onion pipeline and
 * returns the layers built from the action manager. RunProcess reads the divisor, pair model and
 * selection from the container. With no selection, it builds one by walking the pair tree. It then
 * either hands the work to the legacy Sync through a SyncContext or, when the version check fails,
 * saves only a comment action.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Layers;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.OnionMechanism.Modules;
using Quest.Schema.MSSQL.ActionConverter;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.Sync.SyncLegacy;
using Quest.Shared;
using Quest.Shared.Processing;
using System;
using System.Collections.Generic;
using MssqlDivisor = Quest.Schema.Common.Interfaces.TwoPartDivisor<Quest.Schema.Common.Interfaces.IntervalDivisor<System.Version>, Quest.Schema.Common.Interfaces.ArrayDivisor<Quest.Schema.MSSQL.Interfaces.ServerEngineEditions>>;

namespace Quest.Schema.MSSQL.Sync
{
	public sealed class SynchronizerModule : ModuleWithActionManager
	{
		public override ModuleInfo Info => ModuleInfos.Synchronizer;

		public SynchronizerModule() : base(ProviderPlatforms.Default, ModuleConfigurations.AutomaticOptimization | ModuleConfigurations.AutomaticUnload)
		{
		}

		protected override LayerList RunProcess(ICallBack callback, OnionContainer container, ActionManager manager)
		{
			// A null result cast to MssqlDivisor stays null, so a missing value reaches the checks
			// below, while a divisor of another type throws InvalidCastException here.
			MssqlDivisor divisor = (MssqlDivisor)container.GetHigherValue<Divisor>(OnionInfos.Divisor);
			ISyncPairModel pairModel = (ISyncPairModel)container.GetHigherValue<ISinglePairModel>(OnionInfos.PairModel);
			SelectedObjectCollection selected = container.GetHigherValue<SelectedObjectCollection>(OnionInfos.SelectedObjects);
			if (divisor == null)
			{
				throw new ApplicationException("Can't find MSSQL divisor");
			}
			if (pairModel == null)
			{
				throw new ApplicationException("Pair model is undefined");
			}
			// With no explicit selection, objects are gathered from pairModel.GetObject(3)
			// downward, and Permission is listed so that permission objects have their children
			// walked too.
			selected = selected ?? SelectAllObjects(pairModel.SyncStatusManager, pairModel.GetObject(3), new List<int>
			{
				ObjTypeGroup.Infos.Permission
			});

			MssqlDivisor sourceDivisor = (MssqlDivisor)pairModel.Source.Divisor;
			MssqlDivisor targetDivisor = (MssqlDivisor)pairModel.Target.Divisor;
			// When Check is false nothing is synchronized, and the else branch records the reason
			// as a comment action so the generated layers still carry it.
			if (SupportedSyncChecker.Check(sourceDivisor, targetDivisor))
			{
				ActionVirtualConverter converter = new ActionVirtualConverter(divisor);
				OptionsStorage options = Options.Clone();
				// The pair's compare options are applied to the object returned by Clone, not to
				// Options directly.
				options.Apply(pairModel.CompareContext.Options);
				var context = new SyncContext(pairModel, manager, converter, options);
				// Save handling is set before Process so that actions saved during synchronization
				// go through the context.
				manager.SetSaveHandling(context.ActionSaveHandling);
				SyncLegacy.Sync sync = new SyncLegacy.Sync(context);
				sync.Process(selected, callback);
			}
			else
			{
				CommentActionEdit comment = (CommentActionEdit)manager.CreateAction(ScriptActions.Infos.Comment);
				comment.Text = "Object synchronization from SQL Server of a later version to SQL Server of a previous version is not supported.";
				comment.Messages.Add(new Message(CommonMessages.Synchronizer.CannotSynchronizeFromHigherVersion));
				manager.SaveAction(comment);
			}
			return GenerateLayers(manager);
		}

		private static SelectedObjectCollection SelectAllObjects(ISyncStatusManager manager, ISyncPairObject obj, List<int> loopChildrenParentTypes)
		{
			SelectedObjectCollection selectedObjectCollection = new SelectedObjectCollection();
			// The root's own type is added so the walk descends into the root's children, and the
			// caller's list is extended in place.
			if (!loopChildrenParentTypes.Contains(obj.Type.Index))
			{
				loopChildrenParentTypes.Add(obj.Type.Index);
			}
			SelectAllObjects(manager, obj, loopChildrenParentTypes, selectedObjectCollection);
			return selectedObjectCollection;
		}

		/// <summary>
		/// Depth-first walk: each visited object with status Unique is added, and an object's
		/// children are visited only when its type index is in the list. For example, with the list
		/// {root type, Permission}, a child of another type is itself checked but its children are
		/// skipped.
		/// </summary>
		private static void SelectAllObjects(ISyncStatusManager manager, ISyncPairObject obj, List<int> loopChildrenParentTypes, SelectedObjectCollection collection)
		{
			SearchLevels<string> searchLevels = obj.GetSearchLevels();
			SyncStatuses syncStatus = manager.GetSyncStatus(searchLevels);
			if (syncStatus == SyncStatuses.Unique)
			{
				collection.AddManual(searchLevels, obj.CombinedTypeIndex);
			}
			if (loopChildrenParentTypes.Contains(obj.Type.Index))
			{
				foreach (ISyncPairObject child in obj.GetChildren())
				{
					SelectAllObjects(manager, child, loopChildrenParentTypes, collection);
				}
			}
		}
	}
}
