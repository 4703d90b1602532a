// Stand-in for the host: messages attached to actions (Quest.Schema.Common.Interfaces.Messaging),
// the common message and argument infos (Quest.Schema.Common.Interfaces) and the SQL Server ones
// (Quest.Schema.MSSQL.Interfaces, Quest.Schema.MSSQL.Interfaces.Messages). A message info's text
// names its arguments as {Name}; a message is complete when it gives exactly those arguments.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Quest.Schema.Common.Interfaces.Messaging;

namespace Quest.Schema.Common.Interfaces.Messaging
{
	public sealed class MsgArgumentInfo
	{
		public MsgArgumentInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public sealed class MessageInfo
	{
		public MessageInfo(string name, string text)
		{
			Name = name;
			Text = text;
			Arguments = Regex.Matches(text, @"\{(\w+)\}").Select(m => m.Groups[1].Value).Distinct().ToList();
		}

		public string Name { get; }
		public string Text { get; }
		/// <summary>The names of the arguments the text asks for.</summary>
		public IReadOnlyList<string> Arguments { get; }
	}

	public sealed class Message : IEnumerable<KeyValuePair<MsgArgumentInfo, object>>
	{
		private readonly List<KeyValuePair<MsgArgumentInfo, object>> m_arguments = new List<KeyValuePair<MsgArgumentInfo, object>>();

		public Message(MessageInfo info)
		{
			Info = info;
		}

		public MessageInfo Info { get; }

		public Message Add(MsgArgumentInfo argument, object value)
		{
			m_arguments.Add(new KeyValuePair<MsgArgumentInfo, object>(argument, value));
			return this;
		}

		/// <summary>True when every argument the text names is given once and no other is.</summary>
		public bool CheckArguments()
		{
			var given = m_arguments.Select(a => a.Key.Name).ToList();
			return given.Count == given.Distinct().Count() && given.OrderBy(n => n).SequenceEqual(Info.Arguments.OrderBy(n => n));
		}

		/// <summary>The text with each {Name} replaced by its argument.</summary>
		public override string ToString()
		{
			string text = Info.Text;
			foreach (var argument in m_arguments)
			{
				text = text.Replace("{" + argument.Key.Name + "}", System.Convert.ToString(argument.Value));
			}
			return text;
		}

		public IEnumerator<KeyValuePair<MsgArgumentInfo, object>> GetEnumerator() => m_arguments.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>The SQL Server messages under the name the table and schema workers use.</summary>
	public static class Messages
	{
		public sealed class Synchronizer : Quest.Schema.MSSQL.Interfaces.Messages.Synchronizer
		{
			private Synchronizer()
			{
			}
		}
	}
}

namespace Quest.Schema.Common.Interfaces
{
	public static class CommonMsgArguments
	{
		public static readonly MsgArgumentInfo Obj = new MsgArgumentInfo("Obj");
		public static readonly MsgArgumentInfo RequiredForObj = new MsgArgumentInfo("RequiredForObj");
		public static readonly MsgArgumentInfo UsedByObj = new MsgArgumentInfo("UsedByObj");
	}

	public static class CommonMessages
	{
		public static class Synchronizer
		{
			public static readonly MessageInfo CannotSynchronize = new MessageInfo(nameof(CannotSynchronize), "{Obj} cannot be synchronized.");
			public static readonly MessageInfo CannotSynchronizeFromHigherVersion = new MessageInfo(nameof(CannotSynchronizeFromHigherVersion), "Objects cannot be synchronized from a later server version to an earlier one.");
			public static readonly MessageInfo ColumnDrop = new MessageInfo(nameof(ColumnDrop), "Column {Obj} is dropped; its data is lost.");
			public static readonly MessageInfo DropEncrypted = new MessageInfo(nameof(DropEncrypted), "{Obj} is encrypted; it is dropped and not created again.");
			public static readonly MessageInfo LosingData = new MessageInfo(nameof(LosingData), "Data in {Obj} may be lost.");
			public static readonly MessageInfo LosingDataNotAllowUpdate = new MessageInfo(nameof(LosingDataNotAllowUpdate), "Data of {Obj} cannot be moved to the new column and is lost.");
			public static readonly MessageInfo RequiredObjectAlreadyUsed = new MessageInfo(nameof(RequiredObjectAlreadyUsed), "{Obj}, required for {RequiredForObj}, is already used by another database principal.");
			public static readonly MessageInfo RequiredObjectAlreadyUsedWithUsedBy = new MessageInfo(nameof(RequiredObjectAlreadyUsedWithUsedBy), "{Obj}, required for {RequiredForObj}, is already used by {UsedByObj}.");
			public static readonly MessageInfo RequiredObjectNotExists = new MessageInfo(nameof(RequiredObjectNotExists), "{Obj}, required for {RequiredForObj}, does not exist.");
			public static readonly MessageInfo StubInsteadEncrypted = new MessageInfo(nameof(StubInsteadEncrypted), "{Obj} is encrypted; a stub is created in its place.");
			public static readonly MessageInfo TableDrop = new MessageInfo(nameof(TableDrop), "Table {Obj} is dropped; its data is lost.");
			public static readonly MessageInfo TableRecreate = new MessageInfo(nameof(TableRecreate), "Table {Obj} is created again.");
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	public static class MsgArguments
	{
		public static readonly MsgArgumentInfo Type = new MsgArgumentInfo("Type");
		public static readonly MsgArgumentInfo DataTypeOld = new MsgArgumentInfo("DataTypeOld");
		public static readonly MsgArgumentInfo DataTypeNew = new MsgArgumentInfo("DataTypeNew");
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Messages
{
	public class Synchronizer
	{
		protected Synchronizer()
		{
		}

		public static readonly MessageInfo BodyNameDoesNotMutch = new MessageInfo(nameof(BodyNameDoesNotMutch), "The name in the body of {Obj} does not match the object's name; it is replaced.");
		public static readonly MessageInfo CannotDropUserIfOwnRole = new MessageInfo(nameof(CannotDropUserIfOwnRole), "User {Obj} owns a role and cannot be dropped.");
		public static readonly MessageInfo CannotMoveDataToTableWithoutClusteredIndex = new MessageInfo(nameof(CannotMoveDataToTableWithoutClusteredIndex), "Data cannot be moved into {Obj}, which has no clustered index.");
		public static readonly MessageInfo ColumnCannotConvert = new MessageInfo(nameof(ColumnCannotConvert), "Column {Obj} cannot be converted from {DataTypeOld} to {DataTypeNew}.");
		public static readonly MessageInfo ColumnTruncate = new MessageInfo(nameof(ColumnTruncate), "Data of column {Obj} may be truncated.");
		public static readonly MessageInfo ErrorOccuredIfColumnDataContainsNullValues = new MessageInfo(nameof(ErrorOccuredIfColumnDataContainsNullValues), "An error occurs if column {Obj} ({Type}) holds NULL values.");
		public static readonly MessageInfo IgnoreDataspaces_UseDefaultForDataspace = new MessageInfo(nameof(IgnoreDataspaces_UseDefaultForDataspace), "Dataspaces are ignored; {Obj} goes to the default dataspace.");
		public static readonly MessageInfo IgnoreDataspaces_UseDefaultForFilestreamDataspace = new MessageInfo(nameof(IgnoreDataspaces_UseDefaultForFilestreamDataspace), "Dataspaces are ignored; the FILESTREAM data of {Obj} goes to the default dataspace.");
		public static readonly MessageInfo IgnoreDataspaces_UseDefaultForLOBDataspace = new MessageInfo(nameof(IgnoreDataspaces_UseDefaultForLOBDataspace), "Dataspaces are ignored; the LOB data of {Obj} goes to the default dataspace.");
		public static readonly MessageInfo NeedInsertColumnDefault = new MessageInfo(nameof(NeedInsertColumnDefault), "Column {Obj} ({Type}) needs a default for its existing rows.");
		public static readonly MessageInfo RandomPassword = new MessageInfo(nameof(RandomPassword), "{Obj} is created with a random password; change it.");
		public static readonly MessageInfo SchemaCreate = new MessageInfo(nameof(SchemaCreate), "Schema {Obj} is created.");
		public static readonly MessageInfo UsageTypeDefault = new MessageInfo(nameof(UsageTypeDefault), "Existing rows of column {Obj} get the default of type {Type}.");
	}
}
