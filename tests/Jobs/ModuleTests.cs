/*
 * Checks that a table only in the source is created and that a table only in the target is
 * dropped.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class ModuleTests
	{
		[Fact]
		public void TableOnlyInSourceIsCreatedWithItsColumns_TableOnlyInTargetIsDropped()
		{
			string[] lines = Runs.Sync("tables-source.json", "tables-target.json");

			int create = lines.IndexOf("Create [Shop].[dbo].[Orders] ");
			Assert.True(create >= 0, string.Join("\n", lines));
			// The new table's columns are printed right after it, indented as nested actions, with
			// Id before Total.
			Assert.StartsWith("  Create [Shop].[dbo].[Orders].[Id] ", lines[create + 1]);
			Assert.StartsWith("  Create [Shop].[dbo].[Orders].[Total] ", lines[create + 2]);
			Assert.True(lines.IndexOf("Drop [Shop].[dbo].[Archive]") >= 0);
		}
	}
}
