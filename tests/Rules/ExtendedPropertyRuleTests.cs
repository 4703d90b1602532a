/*
 * Checks extended properties in the properties models, including the options that exclude or
 * ignore them.
 */
using System.Linq;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	/// <summary>Extended properties, through the module on the properties model files.</summary>
	public class ExtendedPropertyRuleTests
	{
		/// <summary>
		/// Run syncs the properties model pair with any options passed in.
		/// </summary>
		static string[] Run(params string[] options) => Runs.Sync("properties-source.json", "properties-target.json", options);

		[Fact]
		public void PropertiesOfANewObjectsChildrenAndOfAnObjectDroppedAndCreatedAreCreated()
		{
			string[] lines = Run();

			// A property of a new table's column is created.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Orders].[Id].[MS_Description] {Body=Order number}") >= 0, string.Join("\n", lines));
			// Report turns from T-SQL to CLR, so it is dropped and created: its property, the same in both, is created again.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Report] ") < lines.IndexOf("Create [Shop].[dbo].[Report].[MS_Description] {Body=Monthly report}"));
		}

		[Fact]
		public void OnAnObjectInBoth_SourceOnlyCreated_TargetOnlyDropped()
		{
			string[] lines = Run();

			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Customers].[Audit] {Body=yes}") >= 0, string.Join("\n", lines));
			// A property present only in the target is dropped and never created.
			Assert.True(lines.IndexOf("Drop [Shop].[dbo].[Customers].[Old]") >= 0);
			Assert.Equal(-1, lines.IndexOf("Create [Shop].[dbo].[Customers].[Old]"));
		}

		[Fact]
		public void DatabasePropertiesComeFirst()
		{
			string[] lines = Run();

			int drop = lines.IndexOf("Drop [Shop].[Version]");
			// The database property's create is expected two lines after its drop.
			Assert.Equal("Create [Shop].[Version] {Body=2}", lines[drop + 2]);
			// The database property's drop comes before any table property is created.
			Assert.True(0 <= drop && drop < lines.IndexOf("Create [Shop].[dbo].[Orders].[MS_Description]"));
		}

		[Fact]
		public void PropertyOfASystemNamedObjectGetsACommentAndAMessageInstead()
		{
			string[] lines = Run();

			// A property on a system-named constraint gets a comment and not an action.
			int comment = lines.IndexOf("Comment \"Cannot synchronize extended property 'MS_Description' for [Shop].[dbo].[Orders].[CK__Orders__Id] by reason of object is system named\"");
			Assert.True(comment >= 0, string.Join("\n", lines));
			// The message follows on the next line, with its indent trimmed off.
			Assert.Equal("! [Shop].[dbo].[Orders].[CK__Orders__Id].[MS_Description] cannot be synchronized.", lines[comment + 1].Trim());
			// No action line for that property is printed, because its properties would start with
			// " {".
			Assert.DoesNotContain(lines, l => l.Contains("[CK__Orders__Id].[MS_Description] {"));
		}

		/// <summary>
		/// Each option is checked on its own, and each one must remove every property action.
		/// </summary>
		[Theory]
		[InlineData("Sync.ExcludeExtendedProperties=true")]
		[InlineData("Compare.IgnoreExtendedProperties=true")]
		public void ExcludedOrIgnoredPropertiesGiveNone(string option)
		{
			string[] lines = Run(option);

			// The table itself is still created.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[Orders] ") >= 0);
			Assert.DoesNotContain(lines, l => l.Contains("MS_Description") || l.Contains("[Version]") || l.Contains("[Audit]") || l.Contains("[Old]"));
		}
	}
}
