/*
 * Treats every change to a partition parameter as critical, whatever the model or object.
 */
using Quest.Schema.Common.Interfaces.Model.Pair;

namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerPartitionParameter : DependWorker
    {
        protected override bool IsSyncCriticalChange(ISyncPairModel model, ISyncPairObject obj)
        {
            return true;
        }
    }
}
