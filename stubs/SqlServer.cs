// Stand-in for the host: SQL Server helpers. Name quoting and the system type descriptors
// (Quest.Shared.MSSQL.Helper, Quest.Shared.MSSQL.Types), the system types of a target server
// (Quest.Schema.MSSQL.Interfaces.SystemTypes), the divisor conditions that test a server's version
// and edition (Quest.Schema.MSSQL.Interfaces.Divisors), and the check that a sync can go from the
// source server to the target one (Quest.Schema.MSSQL.Interfaces).
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Shared.MSSQL.Types;
using MssqlDivisor = Quest.Schema.Common.Interfaces.TwoPartDivisor<Quest.Schema.Common.Interfaces.IntervalDivisor<System.Version>, Quest.Schema.Common.Interfaces.ArrayDivisor<Quest.Schema.MSSQL.Interfaces.ServerEngineEditions>>;

namespace Quest.Shared.MSSQL.Types
{
	/// <summary>What a system type takes in its declaration, and the first major version that has it.</summary>
	public class SystemTypeDescriptor
	{
		public SystemTypeDescriptor(NativeTypes type, string scriptName, int sinceMajor, bool hasLength = false, bool hasPrecision = false, bool hasScale = false, bool hasCollation = false)
		{
			Type = type;
			ScriptName = scriptName;
			SinceMajor = sinceMajor;
			HasLength = hasLength;
			HasPrecision = hasPrecision;
			HasScale = hasScale;
			HasCollation = hasCollation;
		}

		public NativeTypes Type { get; }
		public string ScriptName { get; }
		public int SinceMajor { get; }
		public bool HasLength { get; }
		public bool HasPrecision { get; }
		public bool HasScale { get; }
		public bool HasCollation { get; }
	}

	public sealed class SystemTypeDescriptor<TContent> : SystemTypeDescriptor
	{
		public SystemTypeDescriptor(SystemTypeDescriptor type, TContent content)
			: base(type.Type, type.ScriptName, type.SinceMajor, type.HasLength, type.HasPrecision, type.HasScale, type.HasCollation)
		{
			Content = content;
		}

		public TContent Content { get; }
	}

	/// <summary>The system types one server has.</summary>
	public sealed class SystemTypeHelper<TDescriptor> where TDescriptor : SystemTypeDescriptor
	{
		private readonly Dictionary<NativeTypes, TDescriptor> m_descriptors;

		public SystemTypeHelper(IEnumerable<TDescriptor> descriptors)
		{
			m_descriptors = descriptors.ToDictionary(d => d.Type);
		}

		public TDescriptor GetDescriptor(NativeTypes type) =>
			m_descriptors.TryGetValue(type, out TDescriptor descriptor) ? descriptor : throw new NotSupportedException("The server has no type " + type);
	}
}

namespace Quest.Shared.MSSQL.Helper
{
	public static class SQLServerHelper
	{
		/// <summary>The name as a Unicode string literal: N'it''s'.</summary>
		public static string GetQuotedName(string name) => "N'" + name.Replace("'", "''") + "'";

		public static class BrackedName
		{
			/// <summary>The name as a delimited identifier: [a]]b] for a]b.</summary>
			public static string GetName(string name) => "[" + name.Replace("]", "]]") + "]";

			public static string GetMultiName(params string[] names) => GetMultiName((IEnumerable<string>)names);

			public static string GetMultiName(IEnumerable<string> names) => string.Join(".", names.Select(GetName));
		}

		public static class Types
		{
			public static class Descriptors
			{
				private static readonly Dictionary<NativeTypes, SystemTypeDescriptor> ms_all = new[]
				{
					new SystemTypeDescriptor(NativeTypes.binary, "binary", 8, hasLength: true),
					new SystemTypeDescriptor(NativeTypes.varbinary, "varbinary", 8, hasLength: true),
					new SystemTypeDescriptor(NativeTypes.VarbinaryMax, "varbinary", 9, hasLength: true),
					new SystemTypeDescriptor(NativeTypes.char_, "char", 8, hasLength: true, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.varchar, "varchar", 8, hasLength: true, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.nchar, "nchar", 8, hasLength: true, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.nvarchar, "nvarchar", 8, hasLength: true, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.text, "text", 8, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.ntext, "ntext", 8, hasCollation: true),
					new SystemTypeDescriptor(NativeTypes.image, "image", 8),
					new SystemTypeDescriptor(NativeTypes.datetime, "datetime", 8),
					new SystemTypeDescriptor(NativeTypes.smalldatetime, "smalldatetime", 8),
					new SystemTypeDescriptor(NativeTypes.decimal_, "decimal", 8, hasPrecision: true, hasScale: true),
					new SystemTypeDescriptor(NativeTypes.numeric, "numeric", 8, hasPrecision: true, hasScale: true),
					new SystemTypeDescriptor(NativeTypes.float_, "float", 8, hasPrecision: true),
					new SystemTypeDescriptor(NativeTypes.real, "real", 8),
					new SystemTypeDescriptor(NativeTypes.bigint, "bigint", 8),
					new SystemTypeDescriptor(NativeTypes.int_, "int", 8),
					new SystemTypeDescriptor(NativeTypes.smallint, "smallint", 8),
					new SystemTypeDescriptor(NativeTypes.tinyint, "tinyint", 8),
					new SystemTypeDescriptor(NativeTypes.money, "money", 8),
					new SystemTypeDescriptor(NativeTypes.smallmoney, "smallmoney", 8),
					new SystemTypeDescriptor(NativeTypes.bit, "bit", 8),
					new SystemTypeDescriptor(NativeTypes.timestamp, "timestamp", 8),
					new SystemTypeDescriptor(NativeTypes.uniqueidentifier, "uniqueidentifier", 8),
					new SystemTypeDescriptor(NativeTypes.sql_variant, "sql_variant", 8),
					new SystemTypeDescriptor(NativeTypes.xml, "xml", 9),
					new SystemTypeDescriptor(NativeTypes.date, "date", 10),
					new SystemTypeDescriptor(NativeTypes.time, "time", 10, hasScale: true),
					new SystemTypeDescriptor(NativeTypes.datetime2, "datetime2", 10, hasScale: true),
					new SystemTypeDescriptor(NativeTypes.datetimeoffset, "datetimeoffset", 10, hasScale: true),
				}.ToDictionary(d => d.Type);

				public static IEnumerable<SystemTypeDescriptor> All => ms_all.Values;

				public static SystemTypeDescriptor GetDescriptor(NativeTypes type) => ms_all[type];
			}
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces.SystemTypes
{
	using Quest.Shared.MSSQL.Helper;

	/// <summary>How a system type is referred to from a model: its path under the sys schema.</summary>
	public sealed class SystemTypeContent
	{
		public SystemTypeContent(string scriptName)
		{
			SearchLevelsString = new SearchLevels<string>(4, new SearchLevel<string>("sys", 34078720), new SearchLevel<string>(scriptName, 3145984));
		}

		public SearchLevels<string> SearchLevelsString { get; }
	}

	public static class SystemTypes
	{
		/// <summary>The system types of the divisor's server version.</summary>
		public static SystemTypeHelper<SystemTypeDescriptor<SystemTypeContent>> GetHelper(MssqlDivisor divisor) =>
			new SystemTypeHelper<SystemTypeDescriptor<SystemTypeContent>>(SQLServerHelper.Types.Descriptors.All
				.Where(d => d.SinceMajor <= divisor.First.Value.Major)
				.Select(d => new SystemTypeDescriptor<SystemTypeContent>(d, new SystemTypeContent(d.ScriptName))));
	}
}

namespace Quest.Schema.MSSQL.Interfaces.Divisors
{
	/// <summary>A test on a server's major version (8 = SQL Server 2000 ... 11 = 2012) and edition.</summary>
	public sealed class DivisorCondition
	{
		private readonly int m_minMajor;
		private readonly int m_maxMajor;
		private readonly bool? m_azure;

		/// <param name="azure">true: only Azure; false: all but Azure; null: any edition.</param>
		public DivisorCondition(int minMajor, int maxMajor, bool? azure)
		{
			m_minMajor = minMajor;
			m_maxMajor = maxMajor;
			m_azure = azure;
		}

		public bool IsTrue(MssqlDivisor divisor)
		{
			int major = divisor.First.Value.Major;
			bool azure = divisor.Second.Values.Contains(ServerEngineEditions.SqlAzure);
			return major >= m_minMajor && major <= m_maxMajor && (m_azure == null || m_azure == azure);
		}

		/// <summary>True when the condition holds for every divisor.</summary>
		public bool IsTrue(MssqlDivisor[] divisors) => divisors.All(IsTrue);
	}

	public static class Divisors
	{
		public static class Conditions
		{
			public static class All
			{
				public static readonly DivisorCondition Only8 = new DivisorCondition(0, 8, null);
				public static readonly DivisorCondition More9 = new DivisorCondition(9, int.MaxValue, null);
				public static readonly DivisorCondition More10 = new DivisorCondition(10, int.MaxValue, null);
				public static readonly DivisorCondition More11 = new DivisorCondition(11, int.MaxValue, null);
				public static readonly DivisorCondition Only9To10 = new DivisorCondition(9, 10, null);
			}

			public static class AllAzure
			{
				public static readonly DivisorCondition More10 = new DivisorCondition(10, int.MaxValue, true);
				public static readonly DivisorCondition More11 = new DivisorCondition(11, int.MaxValue, true);
			}

			public static class ExceptAzure
			{
				public static readonly DivisorCondition More9 = new DivisorCondition(9, int.MaxValue, false);
				public static readonly DivisorCondition More10 = new DivisorCondition(10, int.MaxValue, false);
			}
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	public static class SupportedSyncChecker
	{
		/// <summary>False when the source server is of a later major version than the target.</summary>
		public static bool Check(MssqlDivisor source, MssqlDivisor target) => source.First.Value.Major <= target.First.Value.Major;
	}
}
