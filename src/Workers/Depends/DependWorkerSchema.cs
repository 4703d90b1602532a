/*
 * Adds one extra dependency for schema objects on top of the inherited ones. The extra path is the
 * object's parent levels plus an entry built from the last level's index and the User object type.
 */
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree;
using System;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Shared.Collections;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	class DependWorkerSchema : DependWorker
	{
        public override IEnumerable<SearchLevels<string>> GetDependsToSync(ISyncPairModel model, ISyncPairObject obj)
		{
            return Enumerable.Combine(base.GetDependsToSync(model, obj), GetDependsToSyncFromObject(model, obj));
		}

        private static IEnumerable<SearchLevels<string>> GetDependsToSyncFromObject(ISyncPairModel model, ISyncPairObject obj)
		{
		    var levels = obj.GetSearchLevels();
            var ownerLevels = levels.GetParentLevels();
            // This iterator yields only this one path, and Enumerable.Combine places it after the
            // base dependencies.
            ownerLevels.Add(levels.LastLevel.Index, ObjTypes.User);
            yield return ownerLevels;
		}
	}
}
