/*
 * Rules use the body-object sync worker as it is and add nothing of their own.
 */
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
    internal class SyncWorkerRule : SyncWorkerBodyObject
    {
    }
}
