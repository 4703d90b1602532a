/*
 * Decides how a function pair is synced and which child create actions follow a function's create.
 * GetSyncMethod narrows an Alter from the base to DropCreate when it finds certain differences.
 * InitializeCreateChilds adds columns, constraints and parameters. The static parameter routine is
 * also called by SyncWorkerProcedure, so both workers order parameters the same way.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Quest.Schema.Common.Interfaces;
	using Quest.Schema.Common.Interfaces.Actions;
	using Quest.Schema.Common.Interfaces.Model.Pair;
	using Quest.Schema.Common.Interfaces.ObjectProperties;
	using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
	using Quest.Schema.Common.Interfaces.Tree.Search;
	using Quest.Schema.MSSQL.ActionGen;
	using Quest.Schema.MSSQL.Interfaces;
	using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;

	internal class SyncWorkerFunction : SyncWorkerBodyObject
	{
		/// <summary>
		/// Appends create actions to the given worker, first for children matched by 16842757 and
		/// then for Parameter children whose type index lacks at least one bit of 5, taken in
		/// order-index order.
		/// </summary>
		public static void InitializeCreateChilds_Parameters(SyncWorker worker, SyncContext context, IModelObject syncObject)
		{
			foreach (IModelObject parameter in syncObject.GetChildren(
				16842757))
			{
				worker.AddChildActions(SyncManager.GenerateActionsCreate(context, parameter));
			}

			foreach (IModelObject parameter in syncObject.GetChildren(
				ObjTypeIndex.Parameter).Where(par => (par.TypeIndex & 5) != 5).OrderByOrderIndex())
			{
				worker.AddChildActions(SyncManager.GenerateActionsCreate(context, parameter));
			}
		}

		public override SyncMethods GetSyncMethod(SyncContext context, ISyncPairObject pairObj)
		{
			SyncMethods result;

			if ((result = base.GetSyncMethod(context, pairObj)) != SyncMethods.Alter)
			{
				return result;
			}
			// Compares the low five bits of both type indexes, and any difference there forces
			// DropCreate.
			if ((pairObj.Source.TypeIndex & 31) != (pairObj.Target.TypeIndex & 31))
			{
				return SyncMethods.DropCreate;
			}

			if (pairObj.Source.TypeIndex.ContainsBitMask(3))
			{
				if (SyncHelper.IsObjectDifferentByProperties(pairObj, ObjProperty.Infos.Inline))
				{
					return SyncMethods.DropCreate;
				}
			}

			// The invariant-culture comparer is case-sensitive, so renaming fn to Fn also drops
			// and recreates the function.
			if (!StringComparer.InvariantCulture.Equals(pairObj.Source.Name, pairObj.Target.Name))
			{
				return SyncMethods.DropCreate;
			}

			return SyncMethods.Alter;
		}

		internal override void InitializeCreateChilds(SyncContext context, IModelObject syncObject)
		{
			if (context.TestFlag(SyncContextFlags.StubMode) || syncObject.TypeIndex.ContainsBitMask(TypeFlags.Named))
			{
				if (syncObject.TypeIndex.ContainsBitMask(3))
				{
					// Inline table bodies are skipped unless TypeFlags.Named is set, since GetProperty
					// reads Inline without a null check.
					if (syncObject.TypeIndex.ContainsBitMask(TypeFlags.Named) ||
						!syncObject.Properties.GetProperty<bool>(ObjProperty.Infos.Inline).Value)
					{
						// The CreateChilds flag is set only while columns are generated. The
						// finally block restores the saved context even if generation throws, so
						// the constraint and parameter actions run without the flag.
						context.SaveContext();
						try
						{
							context.Flags |= SyncContextFlags.CreateChilds;
							foreach (IModelObject column in syncObject.GetChildren(
								ObjTypes.Column).OrderByOrderIndex())
							{
								AddChildActions(SyncManager.GenerateActionsCreate(context, column));
							}
						}
						finally
						{
							context.RestoreContext();
						}
						foreach (IModelObject constraint in syncObject.GetChildren(
							ObjTypes.Key, ObjTypes.Check))
						{
							AddChildActions(SyncManager.GenerateActionsCreate(context, constraint));
						}
					}
				}
				SyncWorkerFunction.InitializeCreateChilds_Parameters(this, context, syncObject);
			}
		}

		public override IEnumerable<int> GenerateActionsRecompile(SyncContext context, IModelObject obj)
		{
			IPropertyValue<bool> value;

			// Returns no actions unless the type index matches 128 and Schemabound is present, not
			// null and false; for example, a schemabound object skips recompiling.
			return
				!obj.TypeIndex.ContainsBitMask(128) ||
				 !obj.Properties.TryGetNotNullProperty(ObjProperty.Infos.Schemabound, out value) ||
				 value.Value ? SyncWorker.NoActions() : base.GenerateActionsRecompile(context, obj);
		}

		protected override string InitializeStubBody(SyncContext context, IModelObject obj)
		{
			return ActionGenerationHelper.BodyStub.Function(obj, "The stub has been generated instead of the encrypted object {0}");
		}
	}
}
