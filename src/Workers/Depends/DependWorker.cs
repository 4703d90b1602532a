/*
 * Lists the search levels of objects that must be synced together with a compared object pair, by
 * walking its dependency links and then recursing into its children. With a source side, it
 * follows dependencies above the source and, for critical changes, dependents under the target;
 * with no source, it takes every dependent under the target. Subclasses tune the result through
 * the two protected hooks.
 */
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Model.Pair;
using Quest.Shared.Collections;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal abstract class DependWorker
    {
        public virtual IEnumerable<SearchLevels<string>> GetDependsToSync(ISyncPairModel model, ISyncPairObject obj)
        {
            if (obj.Source != null)
            {
                foreach (Depend depend in SyncHelper.GetDependsAboveSafe(obj.Source))
                {
                    if (IsSyncIgnoreDepend(depend, true))
                        continue;

                    SearchLevels<string> _levels = SyncHelper.ResolveDatabaseObject(model.Source, depend.Link.LinkId);
                    ISyncPairObject _object = SyncHelper.FindObject(model, _levels);
                    if (_object == null)
                        continue;

                    // A dependency above is needed when it is missing from the target, or when it
                    // differs in schema and the subclass counts that change as critical.
                    if (_object.Status == CompareStatuses.OnlyInSource)
                        yield return _levels;
                    else if (_object.Status == CompareStatuses.Different &&
                        SyncHelper.IsObjectDifferentExcludeNonSchema(_object) && IsSyncCriticalChange(model, _object))
                        yield return _levels;
                }

                // Only a critical schema change to this object pulls in the objects under it in
                // the target; those found only in the source are left out.
                if (obj.Target != null && SyncHelper.IsObjectDifferentExcludeNonSchema(obj) && IsSyncCriticalChange(model, obj))
                {
                    foreach (Depend depend in SyncHelper.GetDependsUnderSafe(obj.Target))
                    {
                        if (IsSyncIgnoreDepend(depend, false))
                            continue;

                        SearchLevels<string> _levels = SyncHelper.ResolveDatabaseObject(model.Target, depend.Link.LinkId);
                        ISyncPairObject _object = SyncHelper.FindObject(model, _levels);
                        if (_object == null)
                            continue;

                        if (_object.Status != CompareStatuses.OnlyInSource)
                            yield return _levels;
                    }
                }
            }
            else
            {
                foreach (Depend depend in SyncHelper.GetDependsUnderSafe(obj.Target))
                {
                    // When only the target side exists, cascade-delete dependents are skipped and
                    // the rest are yielded without a lookup in the model.
                    if (IsSyncIgnoreDepend(depend, false) || depend.Type.IsCascadeDelete)
                        continue;

                    yield return SyncHelper.ResolveDatabaseObject(model.Target, depend.Link.LinkId);
                }
            }

            // Each direct child is handled by the worker DependsManager picks for its search
            // levels, so child results follow this object's own.
            foreach (ISyncPairObject _child in obj.GetChildren(0))
            {
                DependWorker _dependWorker = DependsManager.GetDependWorker(_child.GetSearchLevels());
                foreach (SearchLevels<string> _childDepend in _dependWorker.GetDependsToSync(model, _child))
                    yield return _childDepend;
            }
        }

        public virtual IEnumerable<SearchLevels<string>> GetDependsToUnbind(ISyncPairModel model, ISyncPairObject obj)
        {
            yield break;
        }

        protected virtual bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
        {
            // By default no change is critical, so changed dependencies are not pulled in.
            return false;
        }

        protected virtual bool IsSyncIgnoreDepend(Depend depend, bool above)
        {
            int _linkTypes = 256;

            if (BitWorker.ContainsBitMask(depend.Link.TypeIndex, _linkTypes))
                return true;

            return false;
        }
    }
}
