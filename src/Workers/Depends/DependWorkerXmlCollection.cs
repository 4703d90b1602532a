/*
 * Adds no behavior; everything comes from the base DependWorker.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerXmlCollection : DependWorker
    {
    }
}
