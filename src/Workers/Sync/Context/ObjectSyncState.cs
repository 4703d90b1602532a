/*
 * Single-bit flags stored in a byte, combinable with bitwise OR.
 */
using System;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.Context
{
	[Flags()]
	public enum ObjectSyncState : byte
	{
		None = 0,
		Created = 1,
		Dropped = 2,
		Altered = 4,
		Recompiled = 8,
		Renamed = 16,
		ParentRenamed = 32,
		Recreated = 64,
		Parent = 128
	}
}
