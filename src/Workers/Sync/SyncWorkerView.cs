/*
 * Builds view actions for synchronization. The create and alter stubs each get a body that selects
 * one typed NULL per column in order-index order, and each is saved through SyncManager. A
 * recompile happens only for views whose Schemabound property is present and false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Quest.Shared.MSSQL.Helper;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Quest.Schema.MSSQL.ActionGen;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	internal class SyncWorkerView : SyncWorkerBodyObject
	{
		public override IEnumerable<int> GenerateActionsAlterStub(SyncContext context, IModelObject obj) {
			var editor = CreateDDLActionEditor(context, obj.GetSearchLevels(), ScriptActions.Infos.Alter);
			editor.Properties.SetProperty<string>(ObjProperty.Infos.Body, getStubBody("ALTER", context, obj));

			return SyncManager.SaveInContainer(context, editor);
		}

		public override IEnumerable<int> GenerateActionsCreateStub(SyncContext context, IModelObject obj) {
			var editor = CreateDDLActionEditor(context, obj.GetSearchLevels(), ScriptActions.Infos.Create);
			editor.Properties.SetProperty<string>(ObjProperty.Infos.Body, getStubBody("CREATE", context, obj));

			return SyncManager.SaveInContainer(context, editor);
		}

		/// <summary>
		/// Example with CREATE and columns Id, Name: "CREATE VIEW " plus the parent and view names
		/// through GetBrackedName joined by '.', then "AS" on its own line, then "SELECT CAST(NULL
		/// AS t1) AS n1, CAST(NULL AS t2) AS n2", using each column's base type name.
		/// </summary>
		static string getStubBody(string actionName, SyncContext context, IModelObject obj) {
			StringBuilder bodyBuilder = new StringBuilder();
			bodyBuilder.AppendFormat("{0} VIEW ", actionName);
			bodyBuilder.Append(context.GetBrackedName(obj.Parent.Name));
			bodyBuilder.Append('.');
			bodyBuilder.Append(context.GetBrackedName(obj.Name));
			bodyBuilder.AppendLine();
			bodyBuilder.AppendLine("AS");
			bodyBuilder.Append("SELECT ");
			int i = 0;
			// The separator is written only before the second and later columns, so with no
			// columns the body ends at "SELECT ".
			foreach (var column in obj.GetChildren(NodeTypes.Column).OrderByOrderIndex()) {
				if (i > 0)
					bodyBuilder.Append(", ");

				bodyBuilder.AppendFormat(
					"CAST(NULL AS {0}) AS {1}", 
					ActionGenerationHelper.Column.GetBaseTypeName(column),
					SQLServerHelper.BrackedName.GetName(column.Name)
				);

				++i;
			}

			return bodyBuilder.ToString();
		}

		public override IEnumerable<int> GenerateActionsRecompile(SyncContext context, IModelObject obj) {
			IPropertyValue<bool> schemabound;
			// A missing or null Schemabound counts like true: only an explicit false reaches the
			// base recompile, and every other case yields no actions.
			if (obj.Properties.TryGetNotNullProperty<bool>(ObjProperty.Infos.Schemabound, out schemabound) && !schemabound.Value)
				return base.GenerateActionsRecompile(context, obj);
			else
				return SyncWorker.NoActions();
		}
	}
}
