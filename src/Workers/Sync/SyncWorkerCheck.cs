/*
 * Inherits everything from SyncWorkerConstraint and declares no members of its own.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerCheck : SyncWorkerConstraint
	{
	}
}
