namespace Quest.Schema.MSSQL.Sync.Workers.Depends
{
	using Quest.Schema.Common.Interfaces;
    using Quest.Schema.Common.Interfaces.Actions.Contents;

    using Quest.Schema.MSSQL.ActionGen;
	using Quest.Schema.MSSQL.Compare.Context;

	using Quest.Shared.Collection.Extension;

	/// <summary>
	/// Adds nothing yet; a shared base for owned sub-object workers.
	/// </summary>
	internal abstract class DependWorkerOwnedSubObject : DependWorker
	{
	}
}
