/*
 * Combinable option bits for a sync context; no zero member exists.
 */
using System;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.Context
{
	[Flags()]
	public enum SyncContextFlags
	{ 
		CreateChilds = 1,
		StubMode = 2
	}
}
