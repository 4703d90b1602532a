// Stand-in for the host: the SQL Server action kinds and their edits (Quest.Schema.MSSQL.Interfaces
// ScriptActions, Quest.Schema.MSSQL.Actions.ActionEdits, Quest.Schema.MSSQL.Interfaces.Enums) and the
// session options an action can set (Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption).
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Actions.ActionEdits;
using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Options;
using Quest.Schema.MSSQL.Interfaces.Enums;

namespace Quest.Schema.MSSQL.Interfaces
{
	public static class ScriptActions
	{
		/// <summary>
		/// The action kinds. An error check follows the kinds with index -5, -4, -3, -2, 1, 2 or 6
		/// (the DDL that can fail), not comments, prints, scripts or session options.
		/// </summary>
		public static class Infos
		{
			public static readonly ActionInfo Create = new ActionInfo(1, "Create", true, (m, a) => new DDLPropActionEdit(m, a));
			public static readonly ActionInfo Drop = new ActionInfo(2, "Drop", false, (m, a) => new DDLPropActionEdit(m, a));
			public static readonly ActionInfo Comment = new ActionInfo(3, "Comment", false, (m, a) => new CommentActionEdit(m, a));
			public static readonly ActionInfo Script = new ActionInfo(4, "Script", false, (m, a) => new TextActionEdit(m, a));
			public static readonly ActionInfo Print = new ActionInfo(5, "Print", false, (m, a) => new TextActionEdit(m, a));
			public static readonly ActionInfo Alter = new ActionInfo(6, "Alter", true, (m, a) => new DDLPropActionEdit(m, a));
			public static readonly ActionInfo SetSessionOption = new ActionInfo(7, "SetSessionOption", false, (m, a) => new SetSessionOptionActionEdit(m, a));
			public static readonly ActionInfo Bind = new ActionInfo(-2, "Bind", false, (m, a) => new BindActionEdit(m, a));
			public static readonly ActionInfo Recompile = new ActionInfo(-3, "Recompile", false, (m, a) => new DDLActionEdit<DDLActionContent>(m, a));
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Enums
{
	public enum BindTypes
	{
		Bind,
		Unbind,
		UnBind = Unbind,
	}
}

namespace Quest.Schema.MSSQL.Actions.ActionEdits
{
	/// <summary>Binds (or unbinds) a default, rule or type to a column or type; Obj is the bound object.</summary>
	public sealed class BindActionContent : DDLActionContent
	{
		public SearchLevels<string> BindObject { get; set; }
		public BindTypes BindType { get; set; }
		public bool FutureOnly { get; set; }

		public override string ToString() =>
			base.ToString() + " " + BindType + " " + BindObject?.FullName + (FutureOnly ? " FutureOnly" : string.Empty);
	}

	public sealed class BindActionEdit : ActionEdit<BindActionContent>
	{
		public BindActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}

		public SearchLevels<string> Object
		{
			get => Content.Obj;
			set => Content.Obj = value;
		}

		public SearchLevels<string> BindObject
		{
			get => Content.BindObject;
			set => Content.BindObject = value;
		}

		public BindTypes BindType
		{
			get => Content.BindType;
			set => Content.BindType = value;
		}

		public bool FutureOnly
		{
			get => Content.FutureOnly;
			set => Content.FutureOnly = value;
		}
	}

	public sealed class SetSessionOptionActionContent : ActionContent
	{
		public List<SessionOptionInfo> Options { get; } = new List<SessionOptionInfo>();
		public object Value { get; set; }

		public override string ToString() => string.Join(", ", Options.Select(o => o.Name)) + " = " + Value;
	}

	public sealed class SetSessionOptionActionEdit : ActionEdit<SetSessionOptionActionContent>
	{
		public SetSessionOptionActionEdit(ActionManager manager, ModelAction action) : base(manager, action)
		{
		}

		public void AddOption<T>(SessionOptionInfo<T> option)
		{
			Content.Options.Add(option);
		}

		public void SetValue<T>(T value)
		{
			Content.Value = value;
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Options
{
	public abstract class SessionOptionInfo
	{
		protected SessionOptionInfo(string name)
		{
			Name = name;
		}

		/// <summary>The option's name in a SET statement.</summary>
		public string Name { get; }
	}

	/// <summary>A session option whose value is a T.</summary>
	public sealed class SessionOptionInfo<T> : SessionOptionInfo
	{
		public SessionOptionInfo(string name) : base(name)
		{
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Values
{
	public enum TransactionIsolationLevels
	{
		Serializable,
	}

	/// <summary>A value that holds for one object, such as IDENTITY_INSERT on a table.</summary>
	public sealed class ValueWithObject<T>
	{
		public ValueWithObject(SearchLevels<string> obj, T value)
		{
			Object = obj;
			Value = value;
		}

		public SearchLevels<string> Object { get; }
		public T Value { get; }

		public override string ToString() => Object.FullName + " " + Value;
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption
{
	using Quest.Schema.MSSQL.Interfaces.Actions.SetSessionOption.Values;

	public static class SessionOptions
	{
		public static class Infos
		{
			public static readonly SessionOptionInfo<bool> NumericRoundabort = new SessionOptionInfo<bool>("NUMERIC_ROUNDABORT");
			public static readonly SessionOptionInfo<bool> ImplicitTransactions = new SessionOptionInfo<bool>("IMPLICIT_TRANSACTIONS");
			public static readonly SessionOptionInfo<bool> AnsiPadding = new SessionOptionInfo<bool>("ANSI_PADDING");
			public static readonly SessionOptionInfo<bool> AnsiNulls = new SessionOptionInfo<bool>("ANSI_NULLS");
			public static readonly SessionOptionInfo<bool> QuotedIdentifier = new SessionOptionInfo<bool>("QUOTED_IDENTIFIER");
			public static readonly SessionOptionInfo<bool> AnsiWarnings = new SessionOptionInfo<bool>("ANSI_WARNINGS");
			public static readonly SessionOptionInfo<bool> ConcatNullYieldsNull = new SessionOptionInfo<bool>("CONCAT_NULL_YIELDS_NULL");
			public static readonly SessionOptionInfo<bool> Arithabort = new SessionOptionInfo<bool>("ARITHABORT");
			public static readonly SessionOptionInfo<bool> XactAbort = new SessionOptionInfo<bool>("XACT_ABORT");
			public static readonly SessionOptionInfo<bool> NoExec = new SessionOptionInfo<bool>("NOEXEC");
			public static readonly SessionOptionInfo<TransactionIsolationLevels> TransactionIsolationLevel = new SessionOptionInfo<TransactionIsolationLevels>("TRANSACTION ISOLATION LEVEL");
			public static readonly SessionOptionInfo<ValueWithObject<bool>> IdentityInsert = new SessionOptionInfo<ValueWithObject<bool>>("IDENTITY_INSERT");
		}
	}
}
