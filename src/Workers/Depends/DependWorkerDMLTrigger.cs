
/*
 * Adds no members; all dependency behaviour comes from DependWorkerOwnedSubObject.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
    internal class DependWorkerDMLTrigger : DependWorkerOwnedSubObject
    {
    }
}
