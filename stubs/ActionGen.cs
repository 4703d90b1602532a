// Stand-in for the host: turning model objects into actions for a target server
// (Quest.Schema.MSSQL.ActionGen ObjectToActionGenerator and the T-SQL text helpers,
// Quest.Schema.MSSQL.ActionGen.Declarations, Quest.Schema.MSSQL.ActionGen.ExistsCondition,
// Quest.Schema.Common.Interfaces.ObjectToAction, Quest.Shared.Filtering), the converter that checks
// each action saved against the target server (Quest.Schema.MSSQL.ActionConverter), and how an
// action behaves when the script is applied (Quest.Schema.MSSQL.ActionConverter.ActionBehaviour).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Contents;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.ObjectToAction;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.ActionGen.ExistsCondition;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Shared.Filtering;
using Quest.Shared.MSSQL.Helper;
using MssqlDivisor = Quest.Schema.Common.Interfaces.TwoPartDivisor<Quest.Schema.Common.Interfaces.IntervalDivisor<System.Version>, Quest.Schema.Common.Interfaces.ArrayDivisor<Quest.Schema.MSSQL.Interfaces.ServerEngineEditions>>;

namespace Quest.Shared.Filtering
{
	/// <summary>A list of items (property indexes of objects whose type index is a TType) that are left out, or the only ones let in.</summary>
	public sealed class FilterList<TType, TItem>
	{
		private readonly HashSet<TItem> m_items = new HashSet<TItem>();
		private readonly bool m_exclude;

		public FilterList(bool exclude)
		{
			m_exclude = exclude;
		}

		public void Add(TItem item)
		{
			m_items.Add(item);
		}

		public bool Allows(TItem item) => m_items.Contains(item) != m_exclude;
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectToAction
{
	public sealed class ActionGenerationContext
	{
		public ActionGenerationContext(FilterList<int, short> propertyFilter)
		{
			PropertyFilter = propertyFilter;
		}

		/// <summary>Which properties of an object its generated action carries.</summary>
		public FilterList<int, short> PropertyFilter { get; }
	}
}

namespace Quest.Schema.MSSQL.ActionGen.ExistsCondition
{
	public sealed class ExistsConditionContextMSSQL
	{
		public static readonly ExistsConditionContextMSSQL Instance = new ExistsConditionContextMSSQL();

		private ExistsConditionContextMSSQL()
		{
		}
	}

	/// <summary>A T-SQL test whether an object of one kind exists on the target server.</summary>
	public sealed class ObjectExistsCondition
	{
		private readonly string m_catalog;
		private readonly string m_nameColumn;

		/// <param name="catalog">The catalog view to look in by name; null to look up the object's id.</param>
		public ObjectExistsCondition(string catalog, string nameColumn)
		{
			m_catalog = catalog;
			m_nameColumn = nameColumn;
		}

		public string GetNotExistsCondition(SearchLevels<string> levels, ExistsConditionContextMSSQL context) =>
			m_catalog == null
				? "OBJECT_ID(" + SQLServerHelper.GetQuotedName(SQLServerHelper.BrackedName.GetMultiName(levels.Select(l => l.Index))) + ") IS NULL"
				: "NOT EXISTS (SELECT * FROM " + m_catalog + " WHERE " + m_nameColumn + " = " + SQLServerHelper.GetQuotedName(levels.LastLevel.Index) + ")";
	}
}

namespace Quest.Schema.MSSQL.ActionGen
{
	public enum GenerationModes
	{
		/// <summary>One action for each object, its properties set on it.</summary>
		OneActionChunk,
	}

	/// <summary>Makes actions from model objects for the target server of the divisor.</summary>
	public sealed class ObjectToActionGenerator
	{
		private const int BaseTypeMask = 0x7FFFC000;
		private const int ClrFlag = 64;

		// Object kinds by base type: the first major version that has them, and whether Azure has them.
		private static readonly Dictionary<int, (int SinceMajor, bool OnAzure)> ms_kinds = new Dictionary<int, (int, bool)>
		{
			{ ObjTypes.Schema, (9, true) },
			{ ObjTypes.Synonym, (9, true) },
			{ ObjTypes.XmlCollection, (9, true) },
			{ ObjTypes.DDLTrigger, (9, true) },
			{ ObjTypes.Sequence, (11, true) },
			{ ObjTypes.PartitionFunction, (9, false) },
			{ ObjTypes.PartitionScheme, (9, false) },
			{ ObjTypes.Assembly, (9, false) },
			{ ObjTypes.AssemblyFile, (9, false) },
			{ ObjTypes.Aggregate, (9, false) },
			{ ObjTypes.FullTextIndex, (8, false) },
		};

		private readonly MssqlDivisor m_divisor;

		/// <param name="mode">How actions are cut; there is one way, one action for each object.</param>
		public ObjectToActionGenerator(MssqlDivisor divisor, GenerationModes mode)
		{
			m_divisor = divisor;
		}

		/// <summary>The path an action on the object keeps: its own copy, so later changes to the caller's path don't reach it.</summary>
		public SearchLevels<string> NormalizeObjectName(ActionInfo info, SearchLevels<string> levels) => levels.Clone();

		/// <summary>Whether the target server can have objects of the type, so they can be created or altered; anything can be dropped.</summary>
		public bool IsSupportType(ActionInfo info, int typeIndex)
		{
			if (info == ScriptActions.Infos.Drop)
			{
				return true;
			}
			bool azure = m_divisor.Second.Values.Contains(ServerEngineEditions.SqlAzure);
			if (azure && (typeIndex & ClrFlag) != 0)
			{
				return false;
			}
			return !ms_kinds.TryGetValue(typeIndex & BaseTypeMask, out var kind) ||
				(m_divisor.First.Value.Major >= kind.SinceMajor && (kind.OnAzure || !azure));
		}

		/// <summary>
		/// Saves into the owner one action of the given kind on the object; a create carries the
		/// object's properties that the context lets in.
		/// </summary>
		public void GenerateAction(ActionInfo info, IModelObject obj, ActionOwner owner, ActionGenerationContext context)
		{
			var edit = (DDLPropActionEdit)owner.CreateAction(info);
			edit.SetObject(NormalizeObjectName(info, obj.GetSearchLevels()));
			if (info != ScriptActions.Infos.Drop)
			{
				foreach (PropertyRecord property in obj.Properties.GetAllProperties())
				{
					if (property.Value != null && property.Value.Value != null && context.PropertyFilter.Allows(property.Info.Index))
					{
						edit.Properties.SetProperty(property.Info, property.Value);
					}
				}
			}
			owner.SaveAction(edit);
		}

		public ObjectExistsCondition GetExistsCondition(int typeIndex)
		{
			switch (typeIndex & BaseTypeMask)
			{
				case ObjTypes.ServerPrincipal:
					if (Divisors.Conditions.All.Only8.IsTrue(m_divisor))
						return new ObjectExistsCondition("master.dbo.syslogins", "loginname");
					if (Divisors.Conditions.AllAzure.More10.IsTrue(m_divisor))
						return new ObjectExistsCondition("sys.sql_logins", "name");
					return new ObjectExistsCondition("sys.server_principals", "name");
				case Quest.Schema.Common.Model.ModelTypes.Certificate:
					return new ObjectExistsCondition("sys.certificates", "name");
				case Quest.Schema.Common.Model.ModelTypes.AsymmetricKey:
					return new ObjectExistsCondition("sys.asymmetric_keys", "name");
				default:
					return new ObjectExistsCondition(null, null);
			}
		}
	}
}

namespace Quest.Schema.MSSQL.ActionGen
{
	using Quest.Shared.MSSQL.Types;
	using Infos = Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos;

	/// <summary>Pieces of T-SQL text made from model objects.</summary>
	public static class ActionGenerationHelper
	{
		public static class Column
		{
			/// <summary>The value expression of a default: a default constraint's body, or what follows AS in CREATE DEFAULT.</summary>
			public static string GetDefaultValue(IModelObject def)
			{
				string body = def.Properties.GetProperty(Infos.Body).Value;
				TSqlFragment script = new TSql160Parser(true).Parse(new StringReader(body), out IList<ParseError> errors);
				var create = (script as TSqlScript)?.Batches.SelectMany(b => b.Statements).OfType<CreateDefaultStatement>().FirstOrDefault();
				return create == null ? body : body.Substring(create.Expression.StartOffset, create.Expression.FragmentLength);
			}

			/// <summary>The column's system type as declared, such as nvarchar(100), decimal(10, 2) or varbinary(max).</summary>
			public static string GetBaseTypeName(IModelObject column)
			{
				IPropertyValue<NativeTypes> native;
				if (!column.Properties.TryGetNotNullProperty(Infos.NativeType, out native) || native.Value == NativeTypes.ClrType)
				{
					return GetRealTypeName(column);
				}
				if (native.Value == NativeTypes.VarbinaryMax)
				{
					return "varbinary(max)";
				}
				SystemTypeDescriptor type = SQLServerHelper.Types.Descriptors.GetDescriptor(native.Value);
				var facets = new List<string>();
				IPropertyValue<short> length;
				IPropertyValue<byte> precision, scale;
				if (type.HasLength && column.Properties.TryGetNotNullProperty(Infos.Length, out length))
				{
					facets.Add(length.Value == -1 ? "max" : length.Value.ToString());
				}
				if (type.HasPrecision && column.Properties.TryGetNotNullProperty(Infos.Precision, out precision))
				{
					facets.Add(precision.Value.ToString());
				}
				if (type.HasScale && column.Properties.TryGetNotNullProperty(Infos.Scale, out scale))
				{
					facets.Add(scale.Value.ToString());
				}
				return facets.Count == 0 ? type.ScriptName : type.ScriptName + "(" + string.Join(", ", facets) + ")";
			}

			/// <summary>The column's type by name: a user-defined type by its schema and name, a system type as in GetBaseTypeName.</summary>
			public static string GetRealTypeName(IModelObject column)
			{
				IPropertyValue<SearchLevels> type;
				if (column.Properties.TryGetNotNullProperty(Infos.Type, out type))
				{
					SearchLevels<string> levels = column.ResolveLevels(type.Value);
					if (levels.LastLevelTypeIndex.ContainsBitMask(512) || !column.Properties.TryGetNotNullProperty(Infos.NativeType, out IPropertyValue<NativeTypes> native))
					{
						return SQLServerHelper.BrackedName.GetMultiName(levels.GetParentLevels().LastLevel.Index, levels.LastLevel.Index);
					}
				}
				return GetBaseTypeName(column);
			}
		}

		public static class BodyStub
		{
			/// <summary>
			/// The body after AS of a function that does nothing: a scalar function returns NULL, an
			/// inline one returns its columns as typed NULLs, another table function returns an
			/// empty table. It starts with a comment: the format filled with the function's name.
			/// </summary>
			public static string Function(IPropertyHolder function, string commentFormat)
			{
				var obj = (IModelObject)function;
				string comment = "-- " + string.Format(commentFormat, obj.GetSearchLevels().FullName) + Environment.NewLine;
				if (!function.TypeIndex.ContainsBitMask(3))
				{
					return comment + "BEGIN" + Environment.NewLine + "\tRETURN NULL" + Environment.NewLine + "END";
				}
				IPropertyValue<bool> inline;
				if (function.Properties.TryGetNotNullProperty(Infos.Inline, out inline) && inline.Value)
				{
					return comment + "RETURN (SELECT " + string.Join(", ", obj.GetChildren(ObjTypes.Column).OrderByOrderIndex()
						.Select(c => "CAST(NULL AS " + Column.GetBaseTypeName(c) + ") AS " + SQLServerHelper.BrackedName.GetName(c.Name))) + ")";
				}
				return comment + "BEGIN" + Environment.NewLine + "\tRETURN" + Environment.NewLine + "END";
			}
		}
	}
}

namespace Quest.Schema.MSSQL.ActionGen.Declarations
{
	using Quest.Schema.MSSQL.Interfaces;
	using Infos = Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos;

	/// <summary>How property values of one object are carried over onto an action on another.</summary>
	public static class MoveProperty
	{
		public static class PublicStrategies
		{
			/// <summary>The index's data compression; when it has none, NONE if asked for, else null.</summary>
			public static string PartitionCompression(IModelObject index, bool noneWhenMissing)
			{
				IPropertyValue<string> compression;
				return index.Properties.TryGetNotNullProperty(Infos.PartitionCompression, out compression)
					? compression.Value
					: (noneWhenMissing ? "NONE" : null);
			}

			/// <summary>The index's key columns, each column's path made full from the index.</summary>
			public static List<IndexColumn> ResolveIndexedColumns(IModelObject index) =>
				index.Properties.GetProperty(Infos.IndexedColumns).Value
					.Select(c => new IndexColumn { Column = index.ResolveLevels(c.Column), SortDirection = c.SortDirection })
					.ToList();
		}
	}
}

namespace Quest.Schema.MSSQL.ActionConverter.ActionBehaviour
{
	public enum ActionBehaviours
	{
		None,
		/// <summary>The action cannot run inside a user transaction.</summary>
		NullOnApplying,
	}

	public delegate ActionBehaviours ActionBehaviourStrategy(ModelAction action);

	/// <summary>A set that finds the object it holds for a key.</summary>
	public interface ISet<TKey, TObject>
	{
		bool TryGetObject(TKey key, out TObject obj);
	}

	/// <summary>One set for each of some keys.</summary>
	public sealed class SetSelector<TKey, TSet>
	{
		private readonly Dictionary<TKey, TSet> m_sets = new Dictionary<TKey, TSet>();

		public void Add(TKey key, TSet set)
		{
			m_sets.Add(key, set);
		}

		public bool TryGetSet(TKey key, out TSet set) => m_sets.TryGetValue(key, out set);
	}

	/// <summary>The strategies for actions on objects, by the base type of the action's object.</summary>
	public sealed class ObjectTypeStrategies : ISet<ModelAction, ActionBehaviourStrategy>
	{
		private readonly Dictionary<int, ActionBehaviourStrategy> m_strategies = new Dictionary<int, ActionBehaviourStrategy>();

		public void Add(int baseType, ActionBehaviourStrategy strategy)
		{
			m_strategies.Add(baseType, strategy);
		}

		public bool TryGetObject(ModelAction action, out ActionBehaviourStrategy strategy)
		{
			strategy = null;
			return action.Content is DDLActionContent content && content.Obj != null &&
				m_strategies.TryGetValue(content.Obj.LastLevelStrongTypeIndex, out strategy);
		}
	}

	public static class Selectors
	{
		/// <summary>
		/// How the actions behave on the divisor's server: full-text indexes can't be created,
		/// altered or dropped inside a user transaction.
		/// </summary>
		public static SetSelector<ActionInfo, ISet<ModelAction, ActionBehaviourStrategy>> GetSelector(MssqlDivisor divisor)
		{
			var selector = new SetSelector<ActionInfo, ISet<ModelAction, ActionBehaviourStrategy>>();
			foreach (ActionInfo info in new[] { ScriptActions.Infos.Create, ScriptActions.Infos.Alter, ScriptActions.Infos.Drop })
			{
				var strategies = new ObjectTypeStrategies();
				strategies.Add(ObjTypes.FullTextIndex, action => ActionBehaviours.NullOnApplying);
				selector.Add(info, strategies);
			}
			return selector;
		}
	}
}

namespace Quest.Schema.MSSQL.ActionConverter
{
	using Quest.Schema.MSSQL.ActionGen;

	/// <summary>Checks each action as it is saved against the target server.</summary>
	public sealed class ActionVirtualConverter
	{
		private readonly ObjectToActionGenerator m_generator;

		public ActionVirtualConverter(MssqlDivisor divisor)
		{
			m_generator = new ObjectToActionGenerator(divisor, GenerationModes.OneActionChunk);
		}

		/// <summary>An action on an object the target server can't have is not saved.</summary>
		public SavingActionStatuses Convert(IActionEdit edit) =>
			edit.Action.Content is DDLActionContent content && content.Obj != null && !m_generator.IsSupportType(edit.Info, content.Obj.LastLevelTypeIndex)
				? SavingActionStatuses.Skip
				: SavingActionStatuses.Save;
	}
}
