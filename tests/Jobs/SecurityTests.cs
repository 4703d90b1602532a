/*
 * Checks where each security action falls relative to the transaction for a new user whose login
 * is missing.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Jobs
{
	public class SecurityTests
	{
		[Fact]
		public void NewUserIsCheckedAndCreatedBeforeTheTransaction_ItsGrantInIt_ItsRoleMembershipAfterIt()
		{
			string[] lines = Runs.Sync("security-source.json", "security-target.json");

			int check = lines.IndexOf("Script \"IF NOT EXISTS (SELECT * FROM sys.server_principals WHERE name = N'app')");
			int user = lines.IndexOf("Create [Shop].[app] {Login=(app), DefaultSchema=dbo}");
			int role = lines.IndexOf("Create [Shop].[readers]");
			int begin = lines.IndexOf("Script \"BEGIN TRANSACTION\"");
			int grant = lines.IndexOf("Create [Shop].[dbo].[Orders].[app].[SELECT] {Body=GRANT}");
			int commit = lines.IndexOf("Script \"IF @@TRANCOUNT>0 COMMIT TRANSACTION\"");
			int member = lines.IndexOf("Create [Shop].[readers].[app]");
			// From the check through to the membership, each position must be greater than the one
			// before it. The login check, the user and the role come before BEGIN TRANSACTION, the
			// grant falls inside the transaction and the role membership follows the commit.
			Assert.True(0 <= check && check < user && user < role && role < begin && begin < grant && grant < commit && commit < member,
				string.Join("\n", lines));
			// The login is missing and may not be created: the check raises an error and the user tells why.
			Assert.Contains("RAISERROR (N'[app], required for [Shop].[app], does not exist.', 16, 1)", lines[check]);
			// The message is printed on the line right after the user's create, with its indent
			// trimmed off.
			Assert.Equal("! [app], required for [Shop].[app], does not exist.", lines[user + 1].Trim());
		}
	}
}
