/*
 * Checks index syncing on the keys models: a source-only index is created, and a changed fill
 * factor is handled in place.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class KeysTests
	{
		[Fact]
		public void IndexOnlyInTheSourceIsCreated_ChangedFillFactorIsRebuiltWithZeroAs100()
		{
			string[] lines = Runs.Sync("keys-source.json", "keys-target.json");

			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Items].[IX_New] {IsClustered=False, IndexedColumns=([Shop].[dbo].[Items].[Price]), IncludedColumns=([Shop].[dbo].[Items].[Name])") >= 0, string.Join("\n", lines));
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[Items].[IX_Fill] {AlterIndexType=AlterIndexRebuild, FillFactor=100}") >= 0);
			// The fill factor change must give a rebuild alter with FillFactor=100 and no drop of
			// the index.
			Assert.True(lines.IndexOf("Drop [Shop].[dbo].[Items].[IX_Fill]") < 0);
		}
	}
}
