/*
 * Synchronizes synonyms with the base SyncWorker behavior alone.
 */
using Quest.Schema.Common.Interfaces;
using ISyncPairObject = Quest.Schema.Common.Interfaces.Model.Pair.ISyncPairObject;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    class SyncWorkerSynonym : SyncWorker
    {

    }
}
