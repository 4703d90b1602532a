/*
 * Checks that a changed sequence is altered, a changed synonym is dropped and created, and a
 * change of owner alone gives an alter.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class SequenceSynonymJobTests
	{
		[Fact]
		public void ChangedSequenceIsAlteredAndChangedSynonymIsDroppedAndCreated()
		{
			string[] lines = Runs.Sync("objects-source.json", "objects-target.json");

			// The sequence alter must carry cache, restart and current value settings.
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[OrderNo] {Cache=True, CacheSize=50, Restart=True, CurrentValue=1000}") >= 0, string.Join("\n", lines));
			int drop = lines.IndexOf("Drop [Shop].[dbo].[Clients]");
			Assert.True(drop >= 0 && drop < lines.IndexOf("Create [Shop].[dbo].[Clients] {Body=[Crm].[dbo].[Customers]}"));
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[Staff] {AuthorizationPrincipal=(Shop, Ann)}") >= 0);
			// A synonym whose owner alone changed is only altered and never dropped.
			Assert.Equal(-1, lines.IndexOf("Drop [Shop].[dbo].[Staff]"));
		}
	}
}
