/*
 * An abstract depend worker with no members beyond those inherited from DependWorker.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	using Quest.Schema.Common.Interfaces;
    using Quest.Schema.Common.Interfaces.Actions.Contents;

    using Quest.Schema.MSSQL.ActionGen;


	internal abstract class DependWorkerOwnedSubObject : DependWorker
	{
	}
}
