/*
 * Checks column and heap changes on the tables-alter models, where temporary columns with tmp_
 * names appear.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class TablesTests
	{
		[Fact]
		public void TableInBothGetsItsNewColumnWithATemporaryDefaultBeforeItsChangedColumnIsAltered()
		{
			string[] lines = Runs.Sync("tables-alter-source.json", "tables-alter-target.json");

			int add = lines.IndexOf("Create [Shop].[dbo].[Orders].[Qty] ");
			int alter = lines.IndexOf("Alter [Shop].[dbo].[Orders].[Note] ");
			// add > 0 leaves room for the table's alter line two lines above it.
			Assert.True(add > 0 && alter > add, string.Join("\n", lines));
			Assert.StartsWith("Alter [Shop].[dbo].[Orders]", lines[add - 2]);
			// The nested line under the new column must match tmp_ followed by 32 word characters,
			// with Body=0.
			Assert.Matches(@"^    Create \[Shop\]\.\[dbo\]\.\[Orders\]\.\[tmp_\w{32}\] \{Body=0\}$", lines[add + 1]);
			// The changed column is altered to a nullable nvarchar of length 100.
			Assert.EndsWith("{Type=(Shop, sys, nvarchar), Length=100, IsNullable=True}", lines[alter]);
		}

		[Fact]
		public void HeapMovedToAnotherFilegroupIsClusteredOnItsTemporaryColumn()
		{
			string[] lines = Runs.Sync("tables-alter-source.json", "tables-alter-target.json");

			int column = lines.IndexOf("Create [Shop].[dbo].[Dock].[tmp_");
			Assert.True(column > 0, string.Join("\n", lines));
			// After trimming, the second space-separated token of the line is the temporary
			// column's path.
			string columnPath = lines[column].Trim().Split(' ')[1];
			// Two lines after the temporary column, the index is expected on the COLD dataspace
			// with that column as its indexed column.
			Assert.Contains("Dataspace=(Shop, COLD), IndexedColumns=(" + columnPath + ")", lines[column + 2]);
		}
	}
}
