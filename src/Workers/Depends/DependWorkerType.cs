/*
 * Treats every schema change as critical, so changed dependencies and dependents are also synced.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerType : DependWorkerOwnedObject
    {
        protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
        {
            return true;
        }
    }
}
