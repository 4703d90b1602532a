/*
 * A depend worker that adds nothing to DependWorker; all of its behavior is inherited.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.Actions.Contents;

	using Quest.Schema.MSSQL.ActionGen;
	using Quest.Schema.MSSQL.Interfaces;

	internal class DependWorkerDDLTrigger : DependWorker
	{
	}
}
