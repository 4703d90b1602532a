/*
 * Checks that a new table's property is created after the table, and that a changed property is
 * dropped and then created.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class ExtendedPropertyTests
	{
		[Fact]
		public void PropertyOfANewTableIsCreated_AChangedOneIsDroppedAndCreated_AfterTheTables()
		{
			string[] lines = Runs.Sync("properties-source.json", "properties-target.json");

			int table = lines.IndexOf("Create [Shop].[dbo].[Orders] ");
			int added = lines.IndexOf("Create [Shop].[dbo].[Orders].[MS_Description] {Body=Customer orders}");
			int dropped = lines.IndexOf("Drop [Shop].[dbo].[Customers].[MS_Description]");
			Assert.True(0 <= table && table < added && added < dropped, string.Join("\n", lines));
			// The changed property's create is expected exactly two lines after its drop.
			Assert.Equal("Create [Shop].[dbo].[Customers].[MS_Description] {Body=Buyers}", lines[dropped + 2]);
		}
	}
}
