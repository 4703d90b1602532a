/*
 * Conversion kinds, from not allowed through implicit with truncation.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SqlTypeConvert
{
	public enum ConvertType
	{
		NotAllowed,
		Explicit,
		Implicit,
		ImplicitTruncate
	}
}
