// Stand-in for the host: Quest.Shared.MSSQL.Types.NativeTypes, the SQL Server system types. The
// code spells them three ways (ConvertMap lower case, the column workers upper and Pascal case), so
// each spelling is an alias of one value.
namespace Quest.Shared.MSSQL.Types
{
	public enum NativeTypes
	{
		binary = 1, BINARY = binary,
		varbinary, VARBINARY = varbinary, Varbinary = varbinary,
		char_, CHAR = char_,
		varchar, VARCHAR = varchar, Varchar = varchar,
		nchar, NCHAR = nchar,
		nvarchar, NVARCHAR = nvarchar, Nvarchar = nvarchar,
		datetime,
		smalldatetime,
		decimal_,
		numeric,
		float_,
		real,
		bigint,
		int_,
		smallint,
		tinyint,
		money,
		smallmoney,
		bit,
		timestamp, TIMESTAMP = timestamp, Timestamp = timestamp,
		uniqueidentifier, UNIQUEIDENTIFIER = uniqueidentifier,
		image, IMAGE = image, Image = image,
		ntext, NTEXT = ntext, Ntext = ntext,
		text, TEXT = text, Text = text,
		sql_variant, SQL_VARIANT = sql_variant,
		xml, Xml = xml,
		nodetype,
		date,
		time,
		datetimeoffset,
		datetime2,
		/// <summary>varbinary(max), kept apart from varbinary where lengths are downgraded.</summary>
		VarbinaryMax,
		/// <summary>A CLR user-defined type.</summary>
		ClrType,
	}
}
