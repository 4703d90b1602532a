/*
 * Legacy per-tree-node steps; All_Count equals their number, five.
 */
namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	internal enum StepsForTreeNode
	{
		DependsDrop = 0,
		BindRules = 1,
		BindDefaults = 2,
		UnbindRules = 3,
		UnbindDefaults = 4,

		All_Count
	}
}
