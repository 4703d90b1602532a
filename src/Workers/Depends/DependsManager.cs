/*
 * DependsManager maps an object's type index to its DependWorker and uses those workers to build
 * selections. One path selects every differing item under a tree node. The other expands a given
 * selection by recursively pulling in each differing dependency that the workers report. Both the
 * sync and the unbind queries go through GetDependWorker, which reads a single shared dictionary.
 */
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Viewer;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Shared.Memorizing;
using System.Collections.Generic;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	static class DependsManager
	{
		/// <summary>
		/// The table is built by LoadDependWorkers, passed to the ThreadSafeObjectHolder as a
		/// factory, and read through Value on each lookup.
		/// </summary>
		static readonly ThreadSafeObjectHolder<Dictionary<int, DependWorker>> ms_workers
			= new ThreadSafeObjectHolder<Dictionary<int, DependWorker>>(LoadDependWorkers);

		/// <summary>
		/// Items are kept only when their tree content status counts as different, and each is
		/// added with only its levels, so it carries no IncludeDepends marking.
		/// </summary>
		public static SelectedObjectCollection SelectAllObjects(
			ITreeView<string, PairModelTreeViewNodeContent, PairModelTreeViewNodeOverviewContent> treeView,
			TreeViewNode<string> rootNode)
		{
			var selected = new SelectedObjectCollection();
			foreach (var levels in treeView.GetItems(rootNode))
			{
				var content = treeView.GetContent(levels, rootNode);
				if (!SyncHelper.IsDifferent(content.Status)) continue;
				selected.Add(new SelectedObject(levels.Levels));
			}
			return selected;
		}
		/// <summary>
		/// A null input yields an empty collection rather than null.
		/// </summary>
		public static SelectedObjectCollection SelectDependedObjects(ISyncPairModel model, SelectedObjectCollection selectedObjects)
		{
			if (object.ReferenceEquals(selectedObjects, null))
				return new SelectedObjectCollection();

			// The walk adds each item itself, so it starts from an empty collection; an item
			// already in it would be found by Contains and its dependencies never walked.
			var objects = new SelectedObjectCollection();
			foreach(var item in selectedObjects)
				AddObjectWithDepends(objects, model, item);
			return objects;
		}

		/// <summary>
		/// The walk is depth-first and recursive, and the Contains check both removes duplicates
		/// and ends cycles: if A depends on B and B on A, the second visit to A returns at once.
		/// The item itself is always added, even when it is missing from the model or unchanged,
		/// but its dependencies are followed only when it differs outside non-schema changes.
		/// </summary>
		static void AddObjectWithDepends(SelectedObjectCollection selectedObjects, ISyncPairModel model, SelectedObject item)
		{
			if (selectedObjects.Contains(item.Levels))
				return;

			// add object
			selectedObjects.Add(item);

			// retrieve pair
			var obj = SyncHelper.FindObject(model, item.Levels);
			if (object.ReferenceEquals(obj, null))
				return;

			if (!SyncHelper.IsObjectDifferentExcludeNonSchema(obj))
				return;

			var worker = GetDependWorker(item.Levels);
			foreach (var depend in worker.GetDependsToSync(model, obj))
			{
				// retrieve pair
				var depObj = SyncHelper.FindObject(model, depend);
				// A dependency missing from the model is skipped; later dependencies of this
				// object are still added.
				if (object.ReferenceEquals(depObj, null))
					continue;
				if (!SyncHelper.IsObjectDifferentExcludeNonSchema(depObj))
					continue;

				// Each object pulled in this way is tagged IncludeDepends, which sets it apart
				// from the caller's own items.
				var dependItem = new SelectedObject(depend, SelectTypes.IncludeDepends);
				AddObjectWithDepends(selectedObjects, model, dependItem);
			}
		}
		/// <summary>
		/// Because this is an iterator, the worker lookup does not run until the result is first
		/// enumerated.
		/// </summary>
		public static IEnumerable<SearchLevels<string>> GetDependsToUnbind(ISyncPairModel model, ISyncPairObject syncObject)
		{
			var worker = GetDependWorker(syncObject.GetSearchLevels());
			foreach (var depend in worker.GetDependsToUnbind(model, syncObject))
				yield return depend;
		}

		public static DependWorker GetDependWorker(SearchLevels<string> searchLevels)
		{
			// Only the type bits of the last level's index select the worker, so indexes that
			// differ only outside ObjType.Masks.Type share one. A type with no entry gets
			// DependWorkerEmpty.Instance instead of failing.
			var ix = searchLevels.LastLevel.TypeIndex & ObjType.Masks.Type;
			DependWorker worker;
			if (ms_workers.Value.TryGetValue(ix, out worker))
				return worker;
			return DependWorkerEmpty.Instance;
		}
		static Dictionary<int, DependWorker> LoadDependWorkers()
		{
			// Default and Rule map to separate DependWorkerOwnedObject instances. The Permission
			// key comes from ObjTypeGroup.Infos rather than ObjTypes, and a repeated key would
			// make the initializer throw when the table is built.
			return new Dictionary<int, DependWorker>()
			{
				{ObjTypes.DatabasePrincipal, new DependWorkerDatabasePrincipal()},
				{ObjTypeGroup.Infos.Permission, new DependWorkerOwner()},
				{ObjTypes.Assembly, new DependWorkerAssembly()},
				{ObjTypes.Schema, new DependWorkerSchema()},
				{ObjTypes.Default, new DependWorkerOwnedObject()},
				{ObjTypes.Rule, new DependWorkerOwnedObject()},
				{ObjTypes.Type, new DependWorkerType()},
				{ObjTypes.Function, new DependWorkerFunction()},
				{ObjTypes.Procedure, new DependWorkerProcedure()},
				{ObjTypes.XmlCollection, new DependWorkerXmlCollection()},
				{ObjTypes.DDLTrigger, new DependWorkerDDLTrigger()},
				{ObjTypes.Table, new DependWorkerTable()},
				{ObjTypes.ForeignKey, new DependWorkerForeignKey()},
				{ObjTypes.Column, new DependWorkerColumn()},
				{ObjTypes.View, new DependWorkerView()},
				{ObjTypes.DMLTrigger, new DependWorkerDMLTrigger()},
				{ObjTypes.PartitionFunction, new DependWorkerPartitionFunction()},
				{ObjTypes.PartitionScheme, new DependWorkerPartitionScheme()},
				{ObjTypes.PartitionParameter, new DependWorkerPartitionParameter()},
				{ObjTypes.Synonym, new DependWorkerSynonym()},
				{ObjTypes.Aggregate, new DependWorkerAggregate()},
			};
		}

	}
}
