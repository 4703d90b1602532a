/*
 * Builds a SyncContext over the tables model files and checks its own state directly, without a
 * full sync run. The tests cover column order after a move, reference overrides, what SaveContext
 * and RestoreContext bring back, how SyncManager picks a worker by object type, and the
 * error-check action. Each test builds its own context, so state set in one test never reaches
 * another.
 */
using System.Linq;
using Quest.Schema;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class SyncContextTests
	{
		/// <summary>
		/// A null options argument gives an empty OptionsStorage.
		/// </summary>
		static SyncContext Context(OptionsStorage options = null) =>
			new SyncContext(new SyncPairModel(ModelFiles.Read("tables-source.json"), ModelFiles.Read("tables-target.json")), new ActionManager(), null, options ?? new OptionsStorage());

		/// <summary>
		/// The Orders table is looked up in the source model, not in the target.
		/// </summary>
		static IModelObject Orders(SyncContext context) =>
			context.Model.Source.GetObject(new SearchLevels<string>(4, new SearchLevel<string>("dbo", 0x2080000), new SearchLevel<string>("Orders", ObjTypes.Table)));

		[Fact]
		public void MovedColumnGoesLastAndTheOthersCloseTheGap()
		{
			var context = Context();
			var columns = Orders(context).GetChildren(ObjTypes.Column).ToDictionary(c => c.Name);

			context.MoveColumnToEnd(columns["Id"]);

			// After Id is moved, Total and Note take 0 and 1 and Id takes 2, the last of the three
			// positions.
			Assert.Equal(0, context.GetColumnOrder(columns["Total"]));
			Assert.Equal(1, context.GetColumnOrder(columns["Note"]));
			Assert.Equal(2, context.GetColumnOrder(columns["Id"]));
		}

		[Fact]
		public void ReferenceOverrideWinsOverTheModelValue()
		{
			var context = Context();
			var id = Orders(context).GetChildren(ObjTypes.Column).First(c => c.Name == "Id");
			var nvarchar = new SearchLevels<string>(4, new SearchLevel<string>("sys", 0x2080000), new SearchLevel<string>("nvarchar", ObjTypes.Type));

			// Before any override, the column's Type reference resolves to the model's int type.
			Assert.Equal("int", ((SearchLevels<string>)id.ResolveLevels(context.GetReference(id, ObjProperty.Infos.Type))).LastLevel.Index);
			context.SetReference(id, ObjProperty.Infos.Type, nvarchar);
			// Assert.Same shows the override object comes back as it was given.
			Assert.Same(nvarchar, context.GetReference(id, ObjProperty.Infos.Type));
		}

		[Fact]
		public void RestoreContextBringsBackOnlyFlagsTransactionAndParent()
		{
			var context = Context();
			var orders = Orders(context);
			var parent = context.ActionParent;
			context.SaveContext();

			// Flags, AddTransaction and ActionParent are all changed, and a drop is marked; the
			// restore must undo only the first three.
			context.Flags = SyncContextFlags.StubMode;
			context.AddTransaction = false;
			context.ActionParent = (ActionOwner)context.ActionParent.CreateAction(ScriptActions.Infos.Create);
			context.MarkDropped(orders.GetSearchLevels());
			context.RestoreContext();

			Assert.Equal((SyncContextFlags)0, context.Flags);
			Assert.True(context.AddTransaction);
			Assert.Same(parent, context.ActionParent);
			// Dropped marks survive RestoreContext.
			Assert.True(context.IsDropped(orders.GetSearchLevels()));
		}

		[Fact]
		public void WorkerIsPickedByTheMaskedTypeIndex_UnknownTypesGetTheEmptyWorker()
		{
			// Extra low bits ORed onto the table type still select the table worker, so the type
			// is masked before the lookup.
			Assert.IsType<SyncWorkerTable>(SyncManager.GetSyncWorker(ObjTypes.Table | 3 | 0x20));
			Assert.IsType<SyncWorkerIndex>(SyncManager.GetSyncWorker(ObjTypes.Heap));
			// An unknown type gets the one shared empty worker, which Assert.Same checks.
			Assert.Same(SyncWorkerEmpty.Instance, SyncManager.GetSyncWorker(0x40000000));
		}

		[Fact]
		public void ErrorCheckFollowsTheTransactionAndErrorChecksOption()
		{
			var on = Context();
			var options = new OptionsStorage();
			options.SetValue("Sync.AddTransactionAndErrorChecks", "false");
			var off = Context(options);

			// With the option at its default, one check is returned and also queued in NewActions,
			// and its text holds a ROLLBACK.
			Assert.Single(SyncManager.GenerateActionsErrorCheck(on, true));
			Assert.Contains("ROLLBACK", on.ActionManager.NewActions.Single().ToString());
			// With Sync.AddTransactionAndErrorChecks set to false, nothing is returned or queued.
			Assert.Empty(SyncManager.GenerateActionsErrorCheck(off, true));
			Assert.Empty(off.ActionManager.NewActions);
		}
	}
}
