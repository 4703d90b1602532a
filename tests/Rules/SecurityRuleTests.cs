/*
 * Runs full syncs between the security-source and security-target model files and checks the
 * printed action lines for grants, owner changes and the order of principals. Run passes each
 * option as a "key=value" string, and Grants keeps only the permission lines so whole sets of them
 * can be compared as ordered arrays. The other tests compare IndexOf positions, including against
 * the "BEGIN TRANSACTION" script line, which splits actions placed before the transaction from
 * those inside it.
 */
using System;
using System.Linq;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	/// <summary>Grants, owners and principals, through the module on the security model files.</summary>
	public class SecurityRuleTests
	{
		static string[] Run(params string[] options) => Runs.Sync("security-source.json", "security-target.json", options);

		/// <summary>
		/// A line counts as a grant when its path ends in one of the four permission segments used
		/// by the model files; Create and Drop lines on objects themselves are left out.
		/// </summary>
		static string[] Grants(string[] lines) =>
			lines.Where(l => l.Contains("].[SELECT]") || l.Contains("].[UPDATE]") || l.Contains("].[INSERT]") || l.Contains("].[EXECUTE]")).ToArray();

		[Fact]
		public void GrantsOfAHolderInBoth_SourceOnlyCreated_DifferentDroppedAndCreated_TargetOnlyDropped()
		{
			// The order matters: for clerks the changed UPDATE grant is dropped and then created
			// again, and the grant only in the target is dropped last.
			Assert.Equal(new[]
			{
				"Create [Shop].[dbo].[Orders].[app].[SELECT] {Body=GRANT}",
				"Create [Shop].[dbo].[Orders].[clerks].[SELECT] {Body=GRANT}",
				"Drop [Shop].[dbo].[Orders].[clerks].[UPDATE]",
				"Create [Shop].[dbo].[Orders].[clerks].[UPDATE] {Body=GRANT}",
				"Drop [Shop].[dbo].[Orders].[clerks].[INSERT]",
			}, Grants(Run()));
		}

		[Fact]
		public void ExcludePermissionsGivesNoGrant()
		{
			Assert.Empty(Grants(Run("Sync.ExcludePermissions=true")));
		}

		[Fact]
		public void IgnorePermissionsGivesOnlyTheTargetsGrantsAgain_OnTheObjectsDroppedAndCreated()
		{
			// With permissions ignored, no grant differences are synced, so the only grant line
			// left is the one put back on an object that is dropped and created anyway.
			string[] lines = Run("Compare.IgnorePermissions=true");

			Assert.Equal(new[] { "Create [Shop].[dbo].[Report].[clerks].[EXECUTE] {Body=GRANT}" }, Grants(lines));
			// The trailing space matches Report's own line and not its children's lines, whose
			// paths go on with ".[". The grant must come after the object it belongs to.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Report] ") < lines.IndexOf("Create [Shop].[dbo].[Report].[clerks]"));
		}

		[Fact]
		public void AnOwnerOnlyDifferenceGivesAnAlterOfTheOwnerAndNothingElse()
		{
			string[] lines = Run();

			// Every line naming Items is checked, so nothing but the owner Alter may touch that
			// table.
			Assert.Equal(new[] { "Alter [Shop].[dbo].[Items] {AuthorizationPrincipal=(Shop, clerks)}" }, lines.Where(l => l.Contains("[Items]")).ToArray());
		}

		[Fact]
		public void UserOfAnotherKindIsDroppedBeforeItIsCreatedAgain_BothBeforeTheTransaction()
		{
			string[] lines = Run();

			int drop = lines.IndexOf("Drop [Shop].[carl]");
			// The 0 <= check fails the test when the Drop is missing, because IndexOf gives -1 and
			// -1 would be less than any Create position.
			Assert.True(0 <= drop && drop < lines.IndexOf("Create [Shop].[carl]"), string.Join("\n", lines));
			Assert.True(lines.IndexOf("Create [Shop].[carl]") < lines.IndexOf("Script \"BEGIN TRANSACTION\""));
		}

		[Fact]
		public void ObjectsOfADroppedUserGoToDboFirst_TheSchemaIsDroppedAfterTheObjects()
		{
			string[] lines = Run();

			// The owner change to dbo must be the very first action inside the transaction.
			Assert.Equal("Alter [Shop].[gone] {AuthorizationPrincipal=(dbo)}", lines[lines.IndexOf("Script \"BEGIN TRANSACTION\"") + 1]);
			int drop = lines.IndexOf("Drop [Shop].[gone]");
			// The schema drop falls between the Report create and the app grant create.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Report] ") < drop && drop < lines.IndexOf("Create [Shop].[dbo].[Orders].[app]"));
		}

		[Fact]
		public void RoleIsCreatedAfterTheRoleThatOwnsIt()
		{
			string[] lines = Run();

			Assert.True(0 <= lines.IndexOf("Create [Shop].[B]") && lines.IndexOf("Create [Shop].[B]") < lines.IndexOf("Create [Shop].[A] {AuthorizationPrincipal=(Shop, B)}"));
			// A role in both gets its new owner when its members change too.
			Assert.Contains("Create [Shop].[editors].[ann]", lines);
			Assert.Contains("Alter [Shop].[editors] {AuthorizationPrincipal=(Shop, clerks)}", lines);
			// Roles that own each other are created without owners and get them back once both exist.
			int d = lines.IndexOf("Create [Shop].[D]");
			// d must lie before both owner Alters; a missing Create gives -1, which the first
			// check rejects.
			Assert.True(0 <= d && d < lines.IndexOf("Alter [Shop].[C] {AuthorizationPrincipal=(Shop, D)}") && d < lines.IndexOf("Alter [Shop].[D] {AuthorizationPrincipal=(Shop, C)}"), string.Join("\n", lines));
		}

		[Fact]
		public void OwnerOfSqlServer2000BecomesASchemaOnALaterServer()
		{
			string[] lines = Runs.Sync("owners-source.json", "owners-target.json");

			// Array.IndexOf needs the exact line text, so a Create line carrying properties would
			// not match.
			int schema = Array.IndexOf(lines, "Create [joe]");
			Assert.True(schema >= 0, string.Join("\n", lines));
			// The line after the Create is an indented note, so it is trimmed before the compare.
			Assert.Equal("! Schema [joe] is created.", lines[schema + 1].Trim());
			Assert.True(schema < lines.IndexOf("Create [Shop].[joe].[Notes]"));
		}
	}
}
