/*
 * A procedure sync worker that reuses the function worker's parameter routine for child creation
 * and skips recompiling in the same cases as SyncWorkerFunction.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	using System.Collections.Generic;

	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.ObjectProperties;
	using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
	using Quest.Schema.MSSQL.Interfaces;
	using Quest.Schema.MSSQL.Sync.Workers.Depends;
	using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

	internal class SyncWorkerProcedure : SyncWorkerBodyObject
	{
		internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
		{
			// Parameters are built only in stub mode or when the object carries TypeFlags.Named.
			if (context.TestFlag(SyncContextFlags.StubMode) || syncObject.TypeIndex.ContainsBitMask(TypeFlags.Named))
			{
				// Passes this worker so the parameter actions are appended here, in the same order
				// a function's parameters get.
				SyncWorkerFunction.InitializeCreateChilds_Parameters(this, context, syncObject);
			}
		}

		public override IEnumerable<int> GenerateActionsRecompile(SyncContext context, IModelObject obj)
		{
			IPropertyValue<bool> value;

			// The base recompile runs only for objects matching 128 whose Schemabound property is
			// set and false.
			return
				!obj.TypeIndex.ContainsBitMask(128) ||
				 !obj.Properties.TryGetNotNullProperty(ObjProperty.Infos.Schemabound, out value) ||
				 value.Value ? SyncWorker.NoActions() : base.GenerateActionsRecompile(context, obj);
		}
	}
}
