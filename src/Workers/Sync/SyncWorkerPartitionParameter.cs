/*
 * Rewrites a partition parameter's native type into a search-level type reference before it is
 * written to a DDL editor. Every other property passes to the base implementation unchanged.
 */
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.ObjProperty;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Shared.MSSQL.Helper;
using Quest.Shared.MSSQL.Types;
using Quest.Schema.Common.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerPartitionParameter : SyncWorker
	{
		internal override void SetProperty(SyncContext context, DDLPropActionEdit editor, IModelObject obj, PropertyInfo property, object value)
		{
			if (property == Infos.NativeType)
			{
				// The descriptor supplies the type's script name, which becomes the second level
				// of the reference beneath the sys level.
				var descriptor = SQLServerHelper.Types.Descriptors.GetDescriptor((NativeTypes)value);
				var type = new SearchLevels<string>(4, new[]
				                                             	{
				                                             		new SearchLevel<string>("sys", 34078720),
				                                             		new SearchLevel<string>(descriptor.ScriptName, 3145984)
				                                             	});
				// The reference is written as Infos.Type, so the NativeType property itself never
				// reaches the editor.
				base.SetProperty(context, editor, obj, Infos.Type, type);
			}
			else
				base.SetProperty(context, editor, obj, property, value);
		}

	}
}
