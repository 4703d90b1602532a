/*
 * A depend worker with no members of its own, reached through the single static Instance because
 * the constructor is private.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    using Quest.Schema.Common.Interfaces;
    using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
    using Quest.Shared;

    internal class DependWorkerEmpty : DependWorker
    {
        private DependWorkerEmpty() { }
        public static readonly DependWorker Instance = new DependWorkerEmpty();
    }
}
