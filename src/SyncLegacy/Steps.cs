/*
 * Numbered steps of the legacy sync, listed from zero in declaration order.
 */
namespace Quest.Schema.MSSQL.Sync.SyncLegacy
{
	internal enum Steps
	{
		Users = 0,
		Roles = 1,
		FKeys = 2,
		Triggers = 3,
		Procedures = 4,
		Functions = 5,
		Tables = 6,
		TablesRecreate = 7,
		Types = 8,
		Views = 9,
		Rules = 10,
		Defaults = 11,
		Statistics = 12,
		XMLCollections = 13,
		DDLTriggers = 14,
		Assemblies = 15,
		Schemas = 16,
		PartitionFunctions = 17,
		PartitionSchemes = 18,
		Owners = 19,
		AuthorizationObjects = 20,
		Synonyms = 21,
		Sequences = 22,
		Aggregates = 23,
		DBGrants = 24,
		DBExtendedProperties = 25,

		/// <summary>
		/// Follows the last step, so it equals the step count, 26.
		/// </summary>
		All_Count,
	}
}
