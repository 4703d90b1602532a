/*
 * Checks that syncing the rules model pair rebuilds a changed rule bound to a column in four
 * steps: unbind, drop, create, bind again.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class BindJobTests
	{
		[Fact]
		public void ChangedRuleBoundToAColumnIsUnboundDroppedCreatedAndBoundAgain()
		{
			string[] lines = Runs.Sync("rules-source.json", "rules-target.json");

			int unbind = lines.IndexOf("Bind [Shop].[dbo].[Orders].[Qty] Unbind [Shop].[dbo].[Positive]");
			int drop = lines.IndexOf("Drop [Shop].[dbo].[Positive]");
			int create = lines.IndexOf("Create [Shop].[dbo].[Positive] {Body=CREATE RULE [dbo].[Positive] AS @v > 0}");
			int bind = lines.IndexOf("Bind [Shop].[dbo].[Orders].[Qty] Bind [Shop].[dbo].[Positive]");
			// The chain begins at unbind >= 0, so all four lines must be present; on failure the
			// whole printout is the message.
			Assert.True(unbind >= 0 && unbind < drop && drop < create && create < bind, string.Join("\n", lines));
		}
	}
}
