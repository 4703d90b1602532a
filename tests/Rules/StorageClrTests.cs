/*
 * Syncs model file pairs for sequences, CLR assemblies, partitioned indexes and full-text indexes,
 * and checks the order of the printed actions. InOrder takes lines in the order they must appear.
 * Each failure message carries the whole output joined by newlines.
 */
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class StorageClrTests
	{
		[Fact]
		public void SequenceOfAnotherTypeIsDroppedAndCreated_OthersAreAlteredAndRestartOnlyOutOfTheNewRange()
		{
			// The current value is ignored here, so a Restart on a sequence comes only from its
			// range, not from a changed current value.
			string[] lines = Runs.Sync("objects-source.json", "objects-target.json", "Compare.IgnoreSequenceCurrentValue=true");

			Assert.True(lines.InOrder("Drop [Shop].[dbo].[TicketNo]", "Create [Shop].[dbo].[TicketNo] {NativeType=bigint"), string.Join("\n", lines));
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[OrderNo] {Cache=True, CacheSize=50}") >= 0);
			// InvoiceNo's new MaxValue of 100 puts its current value outside the new range, so it
			// restarts at 10; OrderNo changes only in its cache and gets no Restart.
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[InvoiceNo] {MaxValue=100, Restart=True, CurrentValue=10}") >= 0);
		}

		[Fact]
		public void ChangedAssembliesAreDroppedInReverseOrderAndCreatedForwardAroundTheirAggregate()
		{
			string[] lines = Runs.Sync("clr-source.json", "clr-target.json");

			// The aggregate is dropped first and created last. Between them App is dropped before
			// Utils and created after it, and App's pdb file follows App's own Create.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[Concat]", "Drop [Shop].[App]", "Drop [Shop].[Utils]",
				"Create [Shop].[Utils] {Class=utils, version=2.0.0.0, Content=0x4D5A01}", "Create [Shop].[App] {Class=app, version=2.0.0.0, Content=0x4D5A02}",
				"Create [Shop].[App].[App.pdb]", "Create [Shop].[dbo].[Concat]"), string.Join("\n", lines));
		}

		[Fact]
		public void IndexesOnASchemeRebuiltForItsFunctionMoveToTheDefaultFilegroupFirst()
		{
			string[] lines = Runs.Sync("partitions-source.json", "partitions-target.json");

			// The clustered index is dropped onto PRIMARY before the scheme and the function are
			// dropped, and it is created on the new scheme after both exist again.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[Orders].[CIX_Orders] {Dataspace=(Shop, PRIMARY)}", "Drop [Shop].[ByYearScheme]", "Drop [Shop].[ByYear]",
				"Create [Shop].[ByYear]", "Create [Shop].[ByYearScheme]", "Create [Shop].[dbo].[Orders].[CIX_Orders] {IsClustered=True"), string.Join("\n", lines));
			// OrderYears' index must follow the same order around the one scheme rebuild.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[OrderYears].[CIX_OrderYears] {Dataspace=(Shop, PRIMARY)}", "Drop [Shop].[ByYearScheme]",
				"Create [Shop].[ByYearScheme]", "Create [Shop].[dbo].[OrderYears].[CIX_OrderYears] {IsClustered=True"), string.Join("\n", lines));
		}

		[Fact]
		public void FullTextIndexGoesBeforeTheTransactionWithItsKeyIndexAndStaysGone_StatisticIsRecreated()
		{
			string[] lines = Runs.Sync("fulltext-source.json", "fulltext-target.json");

			// The full-text index is dropped before the transaction starts; its key index UX_Docs
			// and the statistic are dropped and created inside it.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[Docs].[FT_Docs]", "Script \"BEGIN TRANSACTION\"", "Drop [Shop].[dbo].[Docs].[UX_Docs]",
				"Drop [Shop].[dbo].[Docs].[ST_Text]", "Create [Shop].[dbo].[Docs].[UX_Docs]", "Create [Shop].[dbo].[Docs].[ST_Text]"), string.Join("\n", lines));
			// -1 means no Create line exists, so the full-text index stays dropped.
			Assert.Equal(-1, lines.IndexOf("Create [Shop].[dbo].[Docs].[FT_Docs]"));
		}
	}
}
