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
		/// The worker table is built once, lazily, by LoadDependWorkers and then shared by all
		/// callers.
		/// </summary>
		static readonly ThreadSafeObjectHolder<Dictionary<int, DependWorker>> ms_workers
			= new ThreadSafeObjectHolder<Dictionary<int, DependWorker>>(LoadDependWorkers);

		public static SelectedObjectCollection SelectAllObjects(
			ITreeView<string, PairModelTreeViewNodeContent, PairModelTreeViewNodeOverviewContent> treeView,
			TreeViewNode<string> rootNode)
		{
			var selected = new SelectedObjectCollection();
			foreach (var levels in treeView.GetItems(rootNode))
			{
				var content = treeView.GetContent(levels, rootNode);
				// Only nodes whose status counts as different are selected; equal objects are
				// skipped.
				if (!SyncHelper.IsDifferent(content.Status)) continue;
				selected.Add(new SelectedObject(levels.Levels));
			}
			return selected;
		}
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

		static void AddObjectWithDepends(SelectedObjectCollection selectedObjects, ISyncPairModel model, SelectedObject item)
		{
			// This check stops recursion on cycles and duplicate dependencies, since every object
			// is added before its dependencies are visited.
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

				// Objects reached through dependencies are marked IncludeDepends, unlike the ones
				// the user picked.
				var dependItem = new SelectedObject(depend, SelectTypes.IncludeDepends);
				AddObjectWithDepends(selectedObjects, model, dependItem);
			}
		}
		public static IEnumerable<SearchLevels<string>> GetDependsToUnbind(ISyncPairModel model, ISyncPairObject syncObject)
		{
			var worker = GetDependWorker(syncObject.GetSearchLevels());
			foreach (var depend in worker.GetDependsToUnbind(model, syncObject))
				yield return depend;
		}

		public static DependWorker GetDependWorker(SearchLevels<string> searchLevels)
		{
			// Masking keeps only the type bits of the index, so all variants of a type map to one
			// worker.
			var ix = searchLevels.LastLevel.TypeIndex & 2147467264;
			var worker = default(DependWorker);
			if (ms_workers.Value.TryGetValue(ix, out worker))
				return worker;
			// Kinds with no registered worker fall back to the shared empty worker instead of
			// failing.
			return DependWorkerEmpty.Instance;
		}
		static Dictionary<int, DependWorker> LoadDependWorkers()
		{
			return new Dictionary<int, DependWorker>()
			{
				{17039360, new DependWorkerDatabasePrincipal()},
				{34078720, new DependWorkerOwner()},
				{655360, new DependWorkerAssembly()},
				{2621440, new DependWorkerSchema()},
				{4259840, new DependWorkerOwnedObject()},
				{4718592, new DependWorkerOwnedObject()},
				{3145728, new DependWorkerType()},
				{4325376, new DependWorkerFunction()},
				{4456448, new DependWorkerProcedure()},
				{8519680, new DependWorkerXmlCollection()},
				{2228224, new DependWorkerDDLTrigger()},
				{6291456, new DependWorkerTable()},
				{10485760, new DependWorkerForeignKey()},
				{8912896, new DependWorkerColumn()},
				{8454144, new DependWorkerView()},
				{2359296, new DependWorkerDMLTrigger()},
				{2162688, new DependWorkerPartitionFunction()},
				{1572864, new DependWorkerPartitionScheme()},
				{67174400, new DependWorkerPartitionParameter()},
				{5242880, new DependWorkerSynonym()},
				{67633152, new DependWorkerAggregate()},
			};
		}

	}
}
