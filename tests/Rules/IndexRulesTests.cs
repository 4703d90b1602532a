/*
 * Checks whether index changes lead to an alter or to a drop and create. It also checks the order
 * of XML index drops and where foreign keys are recreated.
 */
using Quest.Schema.MSSQL.Sync;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class IndexRulesTests
	{
		/// <summary>
		/// Each row pairs an index path under dbo/Items with the method that TableRulesTests.Method
		/// is expected to return for the keys models.
		/// </summary>
		[Theory]
		[InlineData("IX_Fill", SyncMethods.Alter)]
		[InlineData("IX_Locks", SyncMethods.Alter)]
		[InlineData("IX_Off", SyncMethods.Alter)]
		[InlineData("UQ_Name:Key", SyncMethods.Alter)]
		[InlineData("IX_Cols", SyncMethods.DropCreate)]
		[InlineData("IX_Unique", SyncMethods.DropCreate)]
		public void IndexIsAlteredWhenOnlyRebuildSetOrDisableOptionsDiffer_KeyFollowsItsIndex(string index, SyncMethods expected)
		{
			Assert.Equal(expected, TableRulesTests.Method("keys", "dbo/Items/" + index));
		}

		[Fact]
		public void SecondaryXmlIndexIsDroppedBeforeItsPrimary()
		{
			string[] lines = Runs.Sync("keys-source.json", "keys-target.json");

			// InRange up to one before the primary's drop position means the secondary's drop must
			// be found and must come strictly earlier.
			Assert.InRange(lines.IndexOf("Drop [Shop].[dbo].[Docs].[SX_Doc]"), 0, lines.IndexOf("Drop [Shop].[dbo].[Docs].[PX_Doc]") - 1);
		}

		[Fact]
		public void ForeignKeyIsRecreatedFromTheSourceWhenItsTableIsSynced_ElseRestoredFromTheTarget()
		{
			string[] all = Runs.Sync("keys-source.json", "keys-target.json");
			// Only Customers is selected, and dependents are not included.
			string[] customersOnly = Runs.Sync("keys-source.json", "keys-target.json", "select:dbo/Customers", "Sync.IncludeDependentObjects=false");

			foreach (string[] lines in new[] { all, customersOnly })
				Assert.True(lines.IndexOf("Drop [Shop].[dbo].[Orders].[FK_Orders_Customers]") >= 0, string.Join("\n", lines));
			// In the full run, the key is created disabled.
			Assert.EndsWith("IsDisabled=True}", all[all.IndexOf("Create [Shop].[dbo].[Orders].[FK_Orders_Customers] ")]);
			// Customers.Id and Orders.CustomerId are altered in place: the key is still dropped once and
			// created once, under its own table, after both column alters.
			Assert.Single(all, l => l.TrimStart().StartsWith("Drop [Shop].[dbo].[Orders].[FK_Orders_Customers]"));
			Assert.Single(all, l => l.TrimStart().StartsWith("Create [Shop].[dbo].[Orders].[FK_Orders_Customers] "));
			// Both column alters must be found before the key's create.
			int create = all.IndexOf("Create [Shop].[dbo].[Orders].[FK_Orders_Customers] ");
			// The key's create comes right after the alter of its own table, Orders.
			Assert.Equal("Alter [Shop].[dbo].[Orders]", all[create - 1]);
			Assert.InRange(all.IndexOf("Alter [Shop].[dbo].[Customers].[Id] "), 0, create);
			Assert.InRange(all.IndexOf("Alter [Shop].[dbo].[Orders].[CustomerId] "), 0, create);
			// When only Customers is selected, the key is created with Customers.Id as its
			// referenced column.
			Assert.EndsWith("RefColumns=([Shop].[dbo].[Customers].[Id])}", customersOnly[customersOnly.IndexOf("Create [Shop].[dbo].[Orders].[FK_Orders_Customers] ")]);
		}
	}
}
