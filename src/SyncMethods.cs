/*
 * Ways to synchronize an object: drop, create, both, or alter.
 */
namespace Quest.Schema.MSSQL.Sync
{
	public enum SyncMethods { Drop, Create, DropCreate, Alter }
}
