/*
 * Checks that ObjectSyncStateCollection merges states added for the same object and returns None
 * for objects it lacks. It also checks that the collection filters objects by type and state.
 */
using System.Linq;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Sync.Workers.Sync.Context;
using Xunit;

namespace Sync.Tests.Rules
{
	public class ObjectSyncStateCollectionTests
	{
		/// <summary>
		/// Path builds a three-level path ending in the given name and type number.
		/// </summary>
		static SearchLevels<string> Path(string name, int type) =>
			new SearchLevels<string>(3, new SearchLevel<string>("db", 0x100000 | 3), new SearchLevel<string>("dbo", 0x2080000), new SearchLevel<string>(name, type));

		[Fact]
		public void StatesCombineAndAbsentObjectIsNone()
		{
			var states = new ObjectSyncStateCollection();
			// Two adds under the same name, one with type 0x600003 and one with 0x600000, are
			// expected to merge when looked up with 0x600003.
			states.Add(Path("T", 0x600003), ObjectSyncState.Dropped);
			states.Add(Path("T", 0x600000), ObjectSyncState.Created);

			Assert.Equal(ObjectSyncState.Dropped | ObjectSyncState.Created, states.GetState(Path("T", 0x600003)));
			// An unknown name gives None, and so does another type that was never added.
			Assert.Equal(ObjectSyncState.None, states.GetState(Path("U", 0x600003)));
			Assert.Equal(ObjectSyncState.None, states.GetState(Path("V", 0x810003)));
		}

		[Fact]
		public void GetObjectsReturnsOnlyTheGivenTypeInTheMatchingState()
		{
			var states = new ObjectSyncStateCollection();
			states.Add(Path("T", 0x600003), ObjectSyncState.Dropped);
			states.Add(Path("U", 0x600003), ObjectSyncState.Altered);
			states.Add(Path("V", 0x810003), ObjectSyncState.Dropped);

			// Asking for type 0x600000 with a Dropped filter returns T. It leaves out U, which is
			// Altered, and V, which has another type.
			var dropped = states.GetObjects(0x600000, s => (s & ObjectSyncState.Dropped) != 0).ToList();

			Assert.Equal(new[] { "T" }, dropped.Select(l => l.LastLevel.Index));
			// The overload that takes a predicate on the type gives the same result.
			Assert.Equal(new[] { "T" }, states.GetObjects(type => type == 0x600000, s => (s & ObjectSyncState.Dropped) != 0).Select(l => l.LastLevel.Index));
		}
	}
}
