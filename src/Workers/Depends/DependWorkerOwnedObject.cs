/*
 * Adds the owner to a pair object's sync dependencies: after the base list, it yields the parent's
 * search levels when the object has no target side and the parent exists only in the source.
 */
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Model.Pair;
using Quest.Shared.Collections;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerOwnedObject : DependWorker
    {
        private static IEnumerable<SearchLevels<string>> GetDependsToSyncOwner(ISyncPairModel model, ISyncPairObject obj)
        {
            // An object missing from the target needs its owner synced too when that owner is also
            // missing from the target.
            if (obj.Target == null)
            {
                SearchLevels<string> _parentLevels = obj.GetSearchLevels().GetParentLevels();
                ISyncPairObject _parent = SyncHelper.FindObject(model, _parentLevels);
                if (_parent != null && _parent.Status == CompareStatuses.OnlyInSource)
                    yield return _parentLevels;
            }
        }

        public override IEnumerable<SearchLevels<string>> GetDependsToSync(ISyncPairModel model, ISyncPairObject obj)
        {
            return Quest.Shared.Collections.Enumerable.Combine(base.GetDependsToSync(model, obj),
                GetDependsToSyncOwner(model, obj));
        }
    }
}
