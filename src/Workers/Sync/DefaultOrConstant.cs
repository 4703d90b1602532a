namespace Quest.Schema.MSSQL.Sync.Workers.Sync
{
	/// <summary>
	/// Where the value for existing rows of a NOT NULL column comes from.
	/// </summary>
	internal enum DefaultOrConstant
	{
		Constant,
		Default,
		Insert
	}
}
