/*
 * Per-type dependency workers each override one or two hooks of DependWorker or
 * DependWorkerCalcObject. The owner worker yields owner and child search levels according to which
 * side of the pair is missing. The function and aggregate workers report whether parameters and
 * columns exist, and the assembly and partition function workers treat every change as
 * sync-critical.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.Viewer;


namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	class DependWorkerOwner : DependWorker
	{
		public override IEnumerable<SearchLevels<string>> GetDependsToSync(
			ISyncPairModel model, ISyncPairObject obj)
		{
			var searchLevels = obj.GetSearchLevels();

			// With Source null, the owner is resolved in the target model and each child's levels
			// follow it; when both sides are null both branches run, so an owner is yielded for
			// each model.
			if(object.ReferenceEquals(obj.Source, null))
			{
				yield return SyncHelper.ResolveOwner(model.Target, searchLevels);
				foreach(var child in obj.GetChildren())
					yield return child.GetSearchLevels();
			}
			if(object.ReferenceEquals(obj.Target, null))
				yield return SyncHelper.ResolveOwner(model.Source, searchLevels);
		}
	}
	class DependWorkerFunction : DependWorkerCalcObject
	{
		public override bool HasParameters(ISyncPairObject obj)
		{
			return true;
		}

		public override bool HasColumns(ISyncPairObject obj)
		{
			// Columns count only when bit mask 3 is set in the last level's type index, while
			// parameters are reported unconditionally.
			return obj.GetSearchLevels().LastLevel.TypeIndex.ContainsBitMask(3);
		}
	}
	class DependWorkerAggregate : DependWorkerCalcObject
	{
		public override bool HasColumns(ISyncPairObject obj)
		{
			// aggregate has no columns
			return false;
		}

		public override bool HasParameters(ISyncPairObject obj)
		{
			return true;
		}
	}

	class DependWorkerAssembly : DependWorker
	{
		protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
		{
			return true;
		}
	}
	class DependWorkerPartitionFunction : DependWorker
	{
		protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
		{
			return true;
		}
	}
}
