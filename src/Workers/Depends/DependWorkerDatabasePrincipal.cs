/*
 * Lists the objects that must be synchronized along with a database principal: the base worker's
 * dependencies plus a set taken from the principal itself. When the principal has no source side,
 * it may yield one permission path beside it. Otherwise, for some type indexes, it yields the
 * paths of child objects that exist only in the source.
 */
using System;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces;
using System.Collections.Generic;
using Quest.Shared.Collections;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Divisors;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerDatabasePrincipal : DependWorker
    {
        public override IEnumerable<SearchLevels<string>> GetDependsToSync(ISyncPairModel model, ISyncPairObject obj)
        {
            return Enumerable.Combine(
                base.GetDependsToSync(model, obj),
                GetDependsToSyncFromObject(model, obj));
        }

        /// <summary>
        /// Runs lazily as an iterator, so no check here runs until the caller enumerates the
        /// result; the source-missing branch ends with yield break, so the child scan runs only
        /// when a source exists.
        /// </summary>
        private static IEnumerable<SearchLevels<string>> GetDependsToSyncFromObject(ISyncPairModel model, ISyncPairObject obj)
        {
            var levels = obj.GetSearchLevels();
            if (object.ReferenceEquals(obj.Source, null))
            {
                // The target divisor is cast through object, so it must really be this two-part
                // divisor type or the cast throws.
                if (!BitWorker.ContainsBitMask(levels.LastLevel.TypeIndex, 17) &&
                    Divisors.Conditions.All.Only8.IsTrue(
                        (TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)(object)model.Target.Divisor))
                {
                    var parentLevels = levels.GetParentLevels();
                    // The sibling path is built from the parent levels plus the last level's index
                    // under the owner node type.
                    parentLevels.Add(levels.LastLevel.Index, ObjTypeGroup.Infos.Permission);
                    yield return parentLevels;
                }
                yield break;
            }

            if (BitWorker.ContainsBitMask(levels.LastLevel.TypeIndex, 6))
            {
                using (var en = obj.GetChildren(41943040).GetEnumerator())
                {
                    while (en.MoveNext())
                    {
                        var child = en.Current;
                        if (child.Status == Quest.Schema.Common.Interfaces.Compare.CompareStatuses.SourceOnly)
                        {
                            yield return child.GetSearchLevels();
                        }
                    }
                }
            }
        }
    }
}
