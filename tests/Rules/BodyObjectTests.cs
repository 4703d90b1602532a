/*
 * Runs the programs model pair once and checks how objects with bodies are altered, recreated,
 * ordered, stubbed and renamed. Most tests read the shared printout, and one runs again with the
 * stub option turned on.
 */
using System.Linq;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	/// <summary>Views, functions, procedures and encrypted objects, run through the module on the programs model files.</summary>
	public class BodyObjectTests
	{
		/// <summary>
		/// The run is made once for the class, and every test reads the same lines without changing
		/// them.
		/// </summary>
		static readonly string[] s_lines = Runs.Sync("programs-source.json", "programs-target.json");

		/// <summary>
		/// Has is true when some line starts with the text after its indent.
		/// </summary>
		static bool Has(string[] lines, string start) => lines.IndexOf(start) >= 0;

		[Fact]
		public void ChangedBodyIsAlteredFromItsCreateText_CommentsAndCreateOrAlterIncluded()
		{
			// The alter keeps the leading block comment from the source text and adds the
			// AnsiNulls and QuotedIdentifier settings.
			Assert.Contains("Alter [Shop].[dbo].[ListOrders] {Body=/* CREATE PROCEDURE dbo.ListOrders AS SELECT Id FROM dbo.Orders */ ALTER PROCEDURE dbo.ListOrders AS SELECT Id, Total FROM dbo.Orders ORDER BY Id, AnsiNulls=True, QuotedIdentifier=True}", s_lines);
		}

		/// <summary>
		/// Each row gives the target name and then the source name. In the last row the two differ
		/// only in case, so the drop uses ORDERCOUNT and the create uses OrderCount.
		/// </summary>
		[Theory]
		[InlineData("Latest", "Latest")]        // kind: scalar to table-valued
		[InlineData("Top10", "Top10")]          // inline flag
		[InlineData("Hash", "Hash")]            // CLR
		[InlineData("ORDERCOUNT", "OrderCount")] // name case
		public void FunctionIsDroppedAndCreatedWhenItsKindInlineFlagClrOrNameCaseChanges(string target, string source)
		{
			int drop = s_lines.IndexOf($"Drop [Shop].[dbo].[{target}]");
			int create = s_lines.IndexOf($"Create [Shop].[dbo].[{source}] ");
			// drop >= 0 together with drop < create also requires that the create is present.
			Assert.True(drop >= 0 && drop < create, string.Join("\n", s_lines));
			// A function changed in these ways must never get an alter.
			Assert.False(Has(s_lines, $"Alter [Shop].[dbo].[{source}]"));
		}

		[Fact]
		public void ProcedureFollowsTheProcedureItRuns_AViewCycleIsBrokenAtTheFirstViewLeft()
		{
			int one = s_lines.IndexOf("Create [Shop].[dbo].[ReportOne] ");
			// The procedure that is run must be created before the procedure that runs it.
			Assert.True(one >= 0 && one < s_lines.IndexOf("Create [Shop].[dbo].[ReportAll] "), string.Join("\n", s_lines));
			int pong = s_lines.IndexOf("Alter [Shop].[dbo].[Pong] {Body=ALTER VIEW dbo.Pong");
			int ping = s_lines.IndexOf("Alter [Shop].[dbo].[Ping] {Body=ALTER VIEW dbo.Ping");
			// In the cycle of views, Pong must be altered before Ping.
			Assert.True(pong >= 0 && pong < ping, string.Join("\n", s_lines));
		}

		[Fact]
		public void EncryptedObjectGetsAStubOnlyWithTheOption()
		{
			string[] with = Runs.Sync("programs-source.json", "programs-target.json", "Sync.AllowStubEncryptedObjects=true");

			// Without the option, neither encrypted object shows up in the printout.
			Assert.DoesNotContain(s_lines, l => l.Contains("Secret]") || l.Contains("Hidden]"));
			int stub = with.IndexOf("Alter [Shop].[dbo].[Secret] {AnsiNulls=True, QuotedIdentifier=True, BodyPart=RAISERROR (N'The stub has been generated instead of the encrypted object [Shop].[dbo].[Secret]', 16, 1)}");
			Assert.True(stub >= 0, string.Join("\n", with));
			// Each encrypted object's message sits on the line right after its action, indented
			// two spaces.
			Assert.Equal("  ! [Shop].[dbo].[Secret] is encrypted; a stub is created in its place.", with[stub + 1]);
			int drop = with.IndexOf("Drop [Shop].[dbo].[OldSecret]");
			Assert.Equal("  ! [Shop].[dbo].[OldSecret] is encrypted; it is dropped and not created again.", with[drop + 1]);
			// For Hidden, the create line must come before the alter line.
			Assert.True(with.IndexOf("Create [Shop].[dbo].[Hidden] {Body=CREATE VIEW [dbo].[Hidden]") < with.IndexOf("Alter [Shop].[dbo].[Hidden] {Body=ALTER VIEW [dbo].[Hidden]"));
		}

		[Fact]
		public void WrongNameInTheBodyIsReplacedWithTheObjectsName_OnceWithAMessage()
		{
			int alter = s_lines.IndexOf("Alter [Shop].[dbo].[Renamed] {Body=ALTER VIEW [dbo].[Renamed] AS SELECT Id FROM dbo.Orders,");
			Assert.True(alter >= 0, string.Join("\n", s_lines));
			// The body keeps the rest of its source text, but its name is replaced, and one
			// message follows on the next line.
			Assert.Equal("  ! The name in the body of [Shop].[dbo].[Renamed] does not match the object's name; it is replaced.", s_lines[alter + 1]);
		}

		[Fact]
		public void ViewDifferingOnlyInItsChildrenRecreatesThemAndIsRecompiled()
		{
			int statistic = s_lines.IndexOf("Create [Shop].[dbo].[OrderIds].[ST_Id] ");
			// The statistic is created before the view is recompiled, and the view itself is never
			// altered.
			Assert.True(statistic >= 0 && statistic < s_lines.IndexOf("Recompile [Shop].[dbo].[OrderIds]"), string.Join("\n", s_lines));
			Assert.False(Has(s_lines, "Alter [Shop].[dbo].[OrderIds]"));
			// A changed clustered index takes the indexed view's statistics with it: they are created again, not dropped.
			Assert.True(s_lines.InOrder("Drop [Shop].[dbo].[OrderTotals].[CIX_OrderTotals]", "Create [Shop].[dbo].[OrderTotals].[CIX_OrderTotals]",
				"Create [Shop].[dbo].[OrderTotals].[ST_Total]"), string.Join("\n", s_lines));
			// The indexed view's statistic is never dropped.
			Assert.False(Has(s_lines, "Drop [Shop].[dbo].[OrderTotals].[ST_Total]"));
		}
	}
}
