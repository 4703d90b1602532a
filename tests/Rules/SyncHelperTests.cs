/*
 * Checks SyncHelper on the Shop model pair and the shop-source model: which differences count, how
 * a path is cut back to its database object, and how a missing pair is reported. Path builds
 * absolute search levels that start at the ShopDev database level and add one level per (name,
 * type) tuple. Dbo is the schema level that most paths start from.
 */
using System;
using Quest.Schema;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class SyncHelperTests
	{
		static SearchLevels<string> Path(params (string Name, int Type)[] levels)
		{
			var path = new SearchLevels<string>(3, new SearchLevel<string>("ShopDev", 0x40400003));
			foreach (var level in levels)
				path.Add(level.Name, level.Type);
			return path;
		}

		static readonly (string, int) Dbo = ("dbo", 0x2080000);

		[Fact]
		public void PairDifferingOnlyInAChildCounts_ExtendedPropertiesAndPermissionsDoNot()
		{
			var pairs = ModelFiles.Shop();
			var orders = pairs.FindObject(Path(Dbo, ("Orders", ObjTypes.Table)));
			var customers = pairs.FindObject(Path(Dbo, ("Customers", ObjTypes.Table)));

			// Orders' own properties match; it differs only through a child.
			Assert.False(orders.IsObjectDifferentByProperties());
			Assert.True(orders.IsObjectDifferentExcludeNonSchema());
			// The exclusions reach the children: a column that differs only in Length is left out.
			Assert.False(orders.IsObjectDifferentExcludeNonSchema(ObjProperty.Infos.Length));

			// An extended property only in the source and a grant holder only in the target.
			Assert.Equal(CompareStatuses.NotEqual, customers.Status);
			// Customers is NotEqual, but its only differences are an extended property and a
			// permission holder, which this check leaves out.
			Assert.False(SyncHelper.IsObjectDifferentExcludeNonSchema(customers));
		}

		[Fact]
		public void ResolveDatabaseObjectCutsToTheDatabaseObject_OneLevelDeeperUnderAnOwner()
		{
			var model = ModelFiles.Read("shop-source.json");
			var column = model.GetObject(Path(Dbo, ("Orders", ObjTypes.Table), ("Id", ObjTypes.Column)));
			var member = model.GetObject(Path(("Sales", ObjTypes.DatabasePrincipal), ("Ann", 0x2800000)));

			// A column path is cut back to its table.
			Assert.Equal("[ShopDev].[dbo].[Orders]", SyncHelper.ResolveDatabaseObject(model, column.Link).FullName);
			// A member under the Sales principal is cut back to the principal itself.
			Assert.Equal("[ShopDev].[Sales]", SyncHelper.ResolveDatabaseObject(model, member.Link).FullName);
			// Levels that begin below the database level have nothing to cut back to.
			var relative = new SearchLevels<string>(5, new SearchLevel<string>("Orders", ObjTypes.Table), new SearchLevel<string>("Id", ObjTypes.Column));
			// These levels start at the table, with no database level to cut back to, so the call
			// throws.
			Assert.Throws<Exception>(() => SyncHelper.ResolveDatabaseObject(model, relative));
		}

		[Fact]
		public void FindObjectThrowsWhenThePairIsMissing()
		{
			var pairs = ModelFiles.Shop();

			// Archive exists only in the target, so its pair is still found, with status Target.
			Assert.Equal(CompareStatuses.Target, SyncHelper.FindObject(pairs, Path(Dbo, ("Archive", ObjTypes.Table))).Status);
			Assert.Null(SyncHelper.FindObjectIfExists(pairs, Path(Dbo, ("Invoices", ObjTypes.Table))));
			// Invoices has no pair at all: FindObjectIfExists gives null where FindObject throws.
			Assert.Throws<ObjectNotFoundException>(() => SyncHelper.FindObject(pairs, Path(Dbo, ("Invoices", ObjTypes.Table))));
		}
	}
}
