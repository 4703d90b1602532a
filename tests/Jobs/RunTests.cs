/*
 * Covers whole runs through Runs.Sync and one direct call to ProcessObjects. The tests check
 * object selection, the refusal for a later source version, the frame of the script and
 * cancellation. Several of them reduce the printout to lines that are not indented and compare
 * positions or slices of those lines.
 */
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Shared.Processing;
using Sync.Tests.Models;
using Xunit;
using LegacySync = Quest.Schema.MSSQL.Sync.SyncLegacy.Sync;

namespace Sync.Tests.Jobs
{
	/// <summary>The run as a whole: selection, version refusal, the object preview, the script's frame.</summary>
	public class RunTests
	{
		[Fact]
		public void SelectedObjectsAreSyncedEachInItsStep_OthersAndMissingPathsAreLeft()
		{
			// Each "select:" option adds a path to the selection. Options without that prefix
			// would be set as module options instead.
			string[] lines = Runs.Sync("run-source.json", "run-target.json",
				"select:dbo/Orders", "select:Ann:PermissionHolder", "select:MS_Description", "select:dbo/Missing");

			int orders = lines.IndexOf("Alter [Shop].[dbo].[Orders]");
			Assert.True(orders >= 0, string.Join("\n", lines));
			Assert.StartsWith("  Create [Shop].[dbo].[Orders].[Note] ", lines[orders + 1]);
			// The holder selection prints an object named [Shop].[Ann].[CREATE TABLE].
			Assert.Contains(lines, l => l.Contains(" [Shop].[Ann].[CREATE TABLE]"));
			Assert.Contains(lines, l => l.Contains(" [Shop].[MS_Description]"));
			// Objects that were not selected, such as Lines and Bob, must not appear anywhere in
			// the printout.
			Assert.DoesNotContain(lines, l => l.Contains("[Lines]") || l.Contains("[Bob]"));
		}

		[Fact]
		public void LaterSourceVersionGivesOnlyTheRefusal()
		{
			// With old-target.json the whole printout is two lines: a comment and its indented
			// message.
			Assert.Equal(new[]
			{
				"Comment \"Object synchronization from SQL Server of a later version to SQL Server of a previous version is not supported.\"",
				"  ! Objects cannot be synchronized from a later server version to an earlier one.",
			}, Runs.Sync("run-source.json", "old-target.json"));
		}

		[Fact]
		public void ProcessObjectsListsTheSelectedAndThePulledInDependents_WithoutActions()
		{
			DatabaseModel source = ModelFiles.Read("run-source.json"), target = ModelFiles.Read("run-target.json");
			var manager = new ActionManager();
			var selection = new SelectedObjectCollection { new SelectedObject(ModelFile.PathLevels(source, target, "dbo/Orders")) };

			// ProcessObjects is called with null as its second argument, and its result is mapped
			// from each object's full name to its SelectType.
			var listed = new LegacySync(manager, new SyncPairModel(source, target), new OptionsStorage()).ProcessObjects(selection, null)
				.ToDictionary(s => s.Levels.FullName, s => s.SelectType);

			// Only two objects are listed: Orders with None, and OrderIds with Select.
			Assert.Equal(2, listed.Count);
			Assert.Equal(SelectTypes.None, listed["[Shop].[dbo].[Orders]"]);
			Assert.Equal(SelectTypes.Select, listed["[Shop].[dbo].[OrderIds]"]);
			// Listing the objects must not queue any actions in the manager.
			Assert.Empty(manager.NewActions);
		}

		[Fact]
		public void ScriptIsHeaderFederationSessionOptionsThenChecksAroundTheTransaction()
		{
			const string check = "Script \"IF @@ERROR <> 0 BEGIN IF @@TRANCOUNT > 0 ROLLBACK SET NOEXEC ON END\"";
			// Only top-level lines are kept, each cut at " {" so that property lists drop out.
			string[] top = Runs.Sync("run-source.json", "run-target.json").Where(l => !l.StartsWith(" ")).Select(l => l.Split(" {")[0]).ToArray();

			// The first line carries a creation time, so only its prefix is checked.
			Assert.Contains("Script created at ", top[0]);
			Assert.Equal(new[]
			{
				"Script \"USE FEDERATION [Shops] ([id] = 0) WITH RESET, FILTERING = OFF\"",
				"SetSessionOption NUMERIC_ROUNDABORT, IMPLICIT_TRANSACTIONS = False",
				"SetSessionOption ANSI_PADDING, ANSI_NULLS, QUOTED_IDENTIFIER, ANSI_WARNINGS, CONCAT_NULL_YIELDS_NULL, ARITHABORT, XACT_ABORT = True",
				"Create [Shop].[Bob]",
				"Script \"IF @@ERROR <> 0 SET NOEXEC ON\"",
				"SetSessionOption TRANSACTION ISOLATION LEVEL = Serializable",
				"Script \"BEGIN TRANSACTION\"",
			}, top[1..8]);
			// The lines after BEGIN TRANSACTION and before the last two are expected to be object
			// lines and error checks in turn. For example, the lines at positions 0, 2, 4 and 6
			// are objects, and those at 1, 3, 5 and 7 are checks.
			string[] committed = top[8..^2];
			Assert.Equal(8, committed.Length);
			// Substring after the first space removes the verb, which leaves the object path.
			Assert.Equal(new[] { "[Shop].[dbo].[Orders]", "[Shop].[dbo].[Lines]", "[Shop].[Ann].[CREATE TABLE]", "[Shop].[MS_Description]" },
				committed.Where((l, i) => i % 2 == 0).Select(l => l.Substring(l.IndexOf(' ') + 1)));
			Assert.All(committed.Where((l, i) => i % 2 == 1), l => Assert.Equal(check, l));
			Assert.Equal(new[] { "Script \"IF @@TRANCOUNT>0 COMMIT TRANSACTION\"", "SetSessionOption NOEXEC = False" }, top[^2..]);
		}

		[Fact]
		public void NothingDifferingGivesNoTransaction()
		{
			// The same file is used on both sides, so nothing differs and no transaction lines are
			// printed.
			string[] lines = Runs.Sync("run-target.json", "run-target.json");

			Assert.DoesNotContain(lines, l => l.Contains("BEGIN TRANSACTION") || l.Contains("COMMIT"));
			// The NOEXEC reset is still printed as the last line.
			Assert.Equal("SetSessionOption NOEXEC = False", lines[^1]);
		}

		[Fact]
		public void CancelStopsBeforeTheNextPhase()
		{
			var callback = new Cancelled();

			// The callback reports that the run is aborted, so nothing is printed, no percent is
			// sent and EndProcess is never called.
			Assert.Empty(Runs.Sync(callback, "run-source.json", "run-target.json"));
			Assert.Equal(0, callback.Percents);
			Assert.False(callback.Ended);
		}

		/// <summary>The user has pressed Cancel.</summary>
		sealed class Cancelled : ICallBack
		{
			/// <summary>
			/// These fields count percent callbacks and record whether EndProcess was called.
			/// </summary>
			public int Percents;
			public bool Ended;

			public bool IsAborted => true;
			public void SendPercentCallBack(int percent) => Percents++;
			public void EndProcess() => Ended = true;
		}
	}
}
