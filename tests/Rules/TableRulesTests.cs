/*
 * Checks which sync method SyncManager picks for one pair and what a full sync writes for tables.
 * Method reads the NAME-source and NAME-target files, stores each option, finds the pair at a
 * slash-separated path and asks GetSyncMethod for it. The other tests sync the computed and
 * notnull file pairs and inspect the output lines, using their indentation to tell actions nested
 * under a column from the next action in the list.
 */
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class TableRulesTests
	{
		/// <summary>The sync method of the pair at path, between the two model files NAME-source/-target.json.</summary>
		internal static SyncMethods Method(string name, string path, params string[] options)
		{
			DatabaseModel source = ModelFiles.Read(name + "-source.json"), target = ModelFiles.Read(name + "-target.json");
			var storage = new OptionsStorage();
			foreach (string option in options)
				storage.SetValue(option.Split('=')[0], option.Split('=')[1]);
			var pairs = new SyncPairModel(source, target);
			var context = new SyncContext(pairs, new ActionManager(), null, storage);
			return SyncManager.GetSyncMethod(context, pairs.FindObject(ModelFile.PathLevels(source, target, path)));
		}

		[Theory]
		[InlineData("tables-alter", null, SyncMethods.Alter)]
		[InlineData("tables-rebuild", null, SyncMethods.DropCreate)]
		[InlineData("tables-rebuild", "Compare.IgnoreColumnOrder=true", SyncMethods.Alter)]
		public void ColumnThatCannotConvertIsRebuiltAtTheEnd_SoTheTableIsRebuiltUnlessColumnOrderIsIgnored(string name, string option, SyncMethods expected)
		{
			// A null option gives an empty array, so the default options are used.
			Assert.Equal(expected, Method(name, "dbo/Orders", option == null ? new string[0] : new[] { option }));
		}

		[Theory]
		[InlineData("Amount", "Corrective", SyncMethods.DropCreate)]
		[InlineData("Note", "Corrective", SyncMethods.Alter)]
		[InlineData("Note", "AssignDefaultConstantAndRaiseWarning", SyncMethods.DropCreate)]
		[InlineData("Note", "Drop", SyncMethods.DropCreate)]
		public void ColumnTurningNotNullIsAlteredOrRebuiltByTheStrategy(string column, string strategy, SyncMethods expected)
		{
			// In tables-rebuild, Corrective still rebuilds the table for Amount but only alters it
			// for Note. The other two strategies rebuild it for Note as well.
			Assert.Equal(expected, Method("tables-rebuild", "dbo/Orders/" + column, "Sync.NullToNotNullValueStrategy=" + strategy));
		}

		[Fact]
		public void ColumnChangedOnlyInItsDefaultKeepsItsData_SoTheComputedColumnOnItStays()
		{
			string[] lines = Runs.Sync("computed-source.json", "computed-target.json");

			// The default DF_A is created while column C is never dropped.
			Assert.True(lines.IndexOf("Create [Shop].[dbo].[T].[DF_A] ") >= 0, string.Join("\n", lines));
			Assert.Equal(-1, lines.IndexOf("Drop [Shop].[dbo].[T].[C]"));
		}

		[Fact]
		public void ComputedColumnMadePlainTakesItsDataFromItsExpressionOverTheRenamedColumns()
		{
			string[] lines = Runs.Sync("computed-source.json", "computed-target.json");
			// Renamed reads a column's new name from its rename line: "Alter [Shop].[dbo].[R].[A]
			// {Name=X}" splits to "X}", and trimming '}' gives X.
			string Renamed(string column) => lines[lines.IndexOf("Alter [Shop].[dbo].[R].[" + column + "] {Name=")].Split("{Name=")[1].TrimEnd('}');

			// The UPDATE fills C from its old expression, written over the new names of A and B.
			Assert.Contains(lines, l => l.StartsWith("Script \"UPDATE [dbo].[R] SET") && l.Contains($"[C] = (([{Renamed("A")}]+[{Renamed("B")}]))"));
		}

		[Fact]
		public void NewNotNullColumnGetsATemporaryDefaultOfItsTypeUnlessItHasADefaultOrItsTypeHasNone()
		{
			string[] lines = Runs.Sync("tables-notnull-source.json", "tables-notnull-target.json");

			int qty = lines.IndexOf("Create [Shop].[dbo].[Stock].[Qty] ");
			// The line after Qty's Create, indented one level deeper, is a temporary default with
			// body 0, named tmp_ and 32 word characters.
			Assert.Matches(@"^    Create \[Shop\]\.\[dbo\]\.\[Stock\]\.\[(tmp_\w{32})\] \{Body=0\}$", lines[qty + 1]);
			// 38 is "[tmp_" (5) plus 32 characters plus "]" (1), so the substring is the bracketed
			// name.
			string temporary = lines[qty + 1].Substring(lines[qty + 1].IndexOf("[tmp_"), 38);
			// The temporary default is dropped after it is created.
			Assert.True(lines.IndexOf("Drop [Shop].[dbo].[Stock]." + temporary) > qty + 1, string.Join("\n", lines));
			// Price has its own default DF_Price with body ((1)), so no temporary one is made.
			Assert.StartsWith("    Create [Shop].[dbo].[Stock].[DF_Price] {Body=((1))}", lines[lines.IndexOf("Create [Shop].[dbo].[Stock].[Price] ") + 1]);
			// Doc's next line is Memo at the same depth, so Doc gets no default; the warning
			// checked next says NULL values in Doc cause an error.
			Assert.StartsWith("  Create [Shop].[dbo].[Stock].[Memo] ", lines[lines.IndexOf("Create [Shop].[dbo].[Stock].[Doc] ") + 1]);
			Assert.Contains("  ! An error occurs if column [Shop].[dbo].[Stock].[Doc] ([Shop].[sys].[xml]) holds NULL values.", lines);
		}
	}
}
