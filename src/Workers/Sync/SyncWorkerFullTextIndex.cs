/*
 * Sync worker for full-text indexes, adding nothing to its base worker.
 */
using Quest.Schema.Common.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    internal class SyncWorkerFullTextIndex : SyncWorker
    {
    }
}
