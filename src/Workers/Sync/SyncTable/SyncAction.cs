/*
 * Table sync action kinds, numbered from zero in declaration order.
 */
namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SyncTable
{
	enum SyncAction
	{
		PreparingDrop,
		AddData,
		MoveData,
		DropData,
		RenameData,
		AlterData,
		AddComputed,
		SetProperty,
		m
	}
}
