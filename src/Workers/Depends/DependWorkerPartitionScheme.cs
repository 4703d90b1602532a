
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    // object partition scheme
    internal class DependWorkerPartitionScheme : DependWorker
    {
    }
}
