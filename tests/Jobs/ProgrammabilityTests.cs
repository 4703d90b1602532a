/*
 * Runs the programs model pair and checks the order of view, function, index and trigger actions.
 * Positions come from Runs.IndexOf, which matches a line's start after its indent and gives -1
 * when there is no match.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class ProgrammabilityTests
	{
		[Fact]
		public void ChangedViewGetsItsStubThenItsBody_NewFunctionComesBeforeTheViewThatUsesIt()
		{
			string[] lines = Runs.Sync("programs-source.json", "programs-target.json");

			// The stub alter has the bracketed name straight after ALTER VIEW, while the body
			// alter carries the source text, so the two prefixes find different lines.
			int stub = lines.IndexOf("Alter [Shop].[dbo].[BigOrders] {Body=ALTER VIEW [dbo].[BigOrders]");
			int body = lines.IndexOf("Alter [Shop].[dbo].[BigOrders] {Body=ALTER VIEW dbo.BigOrders AS SELECT Id, Total FROM dbo.Orders WHERE Total > 100,");
			int function = lines.IndexOf("Create [Shop].[dbo].[OrdersOver] {Body=CREATE FUNCTION dbo.OrdersOver(@min int)");
			int view = lines.IndexOf("Alter [Shop].[dbo].[HugeOrders] {Body=ALTER VIEW dbo.HugeOrders WITH SCHEMABINDING");
			int index = lines.IndexOf("Create [Shop].[dbo].[HugeOrders].[IX_HugeOrders] {IsClustered=True");
			Assert.True(stub >= 0 && stub < body, string.Join("\n", lines));
			// The new function must come before the view that uses it, and the view's clustered
			// index must come after the view.
			Assert.True(function >= 0 && function < view && view < index, string.Join("\n", lines));
		}

		[Fact]
		public void DmlTriggersAreDroppedAndCreatedAgain_DdlTriggersAreCreatedDroppedAndAltered()
		{
			string[] lines = Runs.Sync("programs-source.json", "programs-target.json");

			int drop = lines.IndexOf("Drop [Shop].[dbo].[Orders].[OrdersAudit]");
			int create = lines.IndexOf("Create [Shop].[dbo].[Orders].[OrdersAudit] {Body=CREATE TRIGGER dbo.OrdersAudit ON dbo.Orders AFTER INSERT AS");
			int rebuilt = lines.IndexOf("Create [Shop].[dbo].[Items] ");
			int rebuiltTrigger = lines.IndexOf("Create [Shop].[dbo].[Items].[ItemsCheck] ");
			// The chain starts at drop >= 0, so every later position must also be found: the
			// trigger drop comes before the Items table is created, and both triggers are created
			// after that table.
			Assert.True(drop >= 0 && drop < rebuilt && rebuilt < create && rebuilt < rebuiltTrigger, string.Join("\n", lines));
			// Database-level triggers have no schema in their paths: one is dropped, one is
			// created and one is altered.
			Assert.True(lines.IndexOf("Drop [Shop].[LogLogins]") >= 0);
			Assert.True(lines.IndexOf("Create [Shop].[LogDrops] {Body=CREATE TRIGGER LogDrops ON DATABASE") >= 0);
			Assert.True(lines.IndexOf("Alter [Shop].[LogChanges] {Body=ALTER TRIGGER LogChanges ON DATABASE") >= 0);
		}
	}
}
