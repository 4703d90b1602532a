/*
 * Checks that SyncObjectCollection's lookup by search levels keeps up with inserts and removals.
 * It covers the refusal of a duplicate in AddWithCheck and the exception on removing an object
 * that is not there.
 */
using System;
using System.Linq;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.MSSQL.Sync.SyncLegacy;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class SyncStepCollectionTests
	{
		[Fact]
		public void RemoveAndInsertKeepTheIndexInStepWithTheList()
		{
			var pairs = ModelFiles.Shop();
			// The dbo children come out as Orders, Customers and Archive, in that order.
			var tables = pairs.GetObject(3).GetChildren(0x2080000).Single(o => o.GetSearchLevels().LastLevel.Index == "dbo").GetChildren().Select(p => new SyncObject(p, SelectTypes.Select)).ToArray();
			var orders = tables[0];
			var customers = tables[1];
			var archive = tables[2];
			var steps = new SyncObjectCollection(pairs);
			steps.Add(orders);
			steps.Add(customers);

			steps.Insert(0, archive);
			// Inserting Archive at 0 shifts Customers from 1 to 2.
			Assert.Equal(2, steps.IndexOf(customers.GetSearchLevels()));
			Assert.Same(orders, steps[orders.GetSearchLevels()]);

			steps.Remove(archive);
			Assert.Equal(1, steps.IndexOf(customers.GetSearchLevels()));
			Assert.Equal(-1, steps.IndexOf(archive.GetSearchLevels()));
			Assert.False(steps.AddWithCheck(orders));
			Assert.Equal(new[] { "Orders", "Customers" }, steps.Objects.Select(p => p.GetSearchLevels().LastLevel.Index));
			// Archive was already removed, so a second Remove throws.
			Assert.Throws<ArgumentOutOfRangeException>(() => steps.Remove(archive));
		}
	}
}
