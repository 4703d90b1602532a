/*
 * Checks how dependents are handled around changed functions, types, XML schema collections and
 * views. It also checks what DependsManager adds to a selection.
 */
using System.Linq;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL.Sync.Workers.Depends;
using Sync.Tests.Models;
using Xunit;

namespace Sync.Tests.Rules
{
	public class DependentsTests
	{
		[Fact]
		public void WithDependentObjectsTheColumnsOfAChangedFunctionAreDetachedAndPutBack_WithoutOnlyTheFunctionChanges()
		{
			string[] on = Runs.Sync("depends-source.json", "depends-target.json");
			// The second run turns off the inclusion of dependent objects.
			string[] off = Runs.Sync("depends-source.json", "depends-target.json", "Sync.IncludeDependentObjects=false");

			// With dependents on, the computed column and the check are dropped before the
			// function is altered and are then created again in the same order.
			Assert.True(on.InOrder("Drop [Shop].[dbo].[Orders].[Gross]", "Drop [Shop].[dbo].[Orders].[CK_Net]", "Alter [Shop].[dbo].[Tax]",
				"Create [Shop].[dbo].[Orders].[Gross]", "Create [Shop].[dbo].[Orders].[CK_Net]"), string.Join("\n", on));
			Assert.True(off.IndexOf("Alter [Shop].[dbo].[Tax]") >= 0);
			// With dependents off, the function is still altered, but the Orders table is never
			// altered.
			Assert.Equal(-1, off.IndexOf("Alter [Shop].[dbo].[Orders]"));
		}

		[Fact]
		public void ColumnsOfAChangedTypeOrXmlCollectionLoseTheirDependentsFirstAndGetThemBackAfter()
		{
			string[] lines = Runs.Sync("types-source.json", "types-target.json");

			// The column's dependents are dropped first. The column is then moved to varchar so
			// that the type can be dropped and created, and finally it is moved back before its
			// dependents are created again.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[Orders].[CodeLen]", "Drop [Shop].[dbo].[Orders].[IX_Code]", "Drop [Shop].[dbo].[Orders].[CK_Code]",
				"Drop [Shop].[dbo].[Orders].[DF_Code]", "Alter [Shop].[dbo].[Orders].[Code] {Type=(Shop, sys, varchar)",
				"Drop [Shop].[dbo].[Code]", "Create [Shop].[dbo].[Code]", "Alter [Shop].[dbo].[Orders].[Code] {Type=(Shop, dbo, Code)",
				"Create [Shop].[dbo].[Orders].[CodeLen] {IsNullable=True, NativeType=int_, Body=(len([Code]))", "Create [Shop].[dbo].[Orders].[CK_Code]",
				"Create [Shop].[dbo].[Orders].[DF_Code]", "Create [Shop].[dbo].[Orders].[IX_Code]"), string.Join("\n", lines));
			// The XML indexes are dropped with the secondary index first, then the column is
			// altered to plain xml and the collection is rebuilt. After that, the column gets the
			// collection back and the indexes are created, with the primary index first.
			Assert.True(lines.InOrder("Drop [Shop].[dbo].[Orders].[XML_DocPath]", "Drop [Shop].[dbo].[Orders].[XML_Doc]",
				"Alter [Shop].[dbo].[Orders].[Doc] {Type=(Shop, sys, xml), IsNullable=True}", "Drop [Shop].[dbo].[OrderSchema]", "Create [Shop].[dbo].[OrderSchema]",
				"Alter [Shop].[dbo].[Orders].[Doc] {Type=(Shop, sys, xml), XmlCollection=(Shop, dbo, OrderSchema)",
				"Create [Shop].[dbo].[Orders].[XML_Doc]", "Create [Shop].[dbo].[Orders].[XML_DocPath]"));
		}

		[Fact]
		public void TypeChangedOnlyInItsDefaultIsReboundAndCollectionChangedOnlyInItsOwnerIsAltered()
		{
			string[] lines = Runs.Sync("types-source.json", "types-target.json");

			// A type whose default alone changed is unbound from One and bound to Zero, and it is
			// never dropped.
			Assert.True(lines.InOrder("Bind [Shop].[dbo].[Amount] Unbind [Shop].[dbo].[One] FutureOnly", "Bind [Shop].[dbo].[Amount] Bind [Shop].[dbo].[Zero] FutureOnly"));
			Assert.Equal(-1, lines.IndexOf("Drop [Shop].[dbo].[Amount]"));
			// A schema collection whose owner alone changed is altered and not dropped, and the
			// type Memo is handled the same way.
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[NoteSchema] {AuthorizationPrincipal=(Shop, Ann)}") >= 0);
			Assert.Equal(-1, lines.IndexOf("Drop [Shop].[dbo].[NoteSchema]"));
			Assert.True(lines.IndexOf("Alter [Shop].[dbo].[Memo] {AuthorizationPrincipal=(Shop, Ann)}") >= 0);
			Assert.Equal(-1, lines.IndexOf("Drop [Shop].[dbo].[Memo]"));
		}

		[Fact]
		public void SelectedViewBringsInTheNewFunctionItReadsFrom()
		{
			DatabaseModel source = ModelFiles.Read("programs-source.json"), target = ModelFiles.Read("programs-target.json");
			var selection = new SelectedObjectCollection { new SelectedObject(ModelFile.PathLevels(source, target, "dbo/HugeOrders")) };

			// SelectDependedObjects returns the selection plus the objects it pulls in, mapped
			// here from full name to SelectType.
			var selected = DependsManager.SelectDependedObjects(new SyncPairModel(source, target), selection).ToDictionary(s => s.Levels.FullName, s => s.SelectType);

			// The new function that the view reads from is marked IncludeDepends.
			Assert.Equal(SelectTypes.IncludeDepends, selected["[Shop].[dbo].[OrdersOver]"]);
			Assert.True(selected.ContainsKey("[Shop].[dbo].[HugeOrders]"));
		}
	}
}
