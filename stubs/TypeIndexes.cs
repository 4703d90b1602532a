// Stand-in for the host: the type index constants of the MSSQL model (Quest.Schema.MSSQL.Interfaces)
// and the bit test on them (Quest.Schema.Common.Interfaces.BitWorker). A type index holds the base
// type in bits 14-30 (mask 0x7FFFC000), the kind in bits 0-4, and the flags 64 CLR, 128 T-SQL,
// 256 system and 512 user-defined.
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.Types;

namespace Quest.Schema.Common.Interfaces
{
	public static class BitWorker
	{
		/// <summary>True when every bit of the mask is set in the value.</summary>
		public static bool ContainsBitMask(this int value, int mask) => (value & mask) == mask;

		/// <summary>True when any one of the masks is contained in the value.</summary>
		public static bool ContainsBitMask(this int value, params int[] masks) => masks.Any(m => (value & m) == m);
	}

	public static class CommonData
	{
		public static class TypeIndexes
		{
			public const int Column = Quest.Schema.MSSQL.Interfaces.ObjTypes.Column;
			public const int Computations = 0x880005;
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	/// <summary>Base types (and a few type+kind values) of the model's objects.</summary>
	public static class ObjTypes
	{
		public const int Aggregate = 0x4080000;
		public const int Assembly = 0xA0000;
		public const int AssemblyFile = 0xC0000;
		public const int Check = 0x840000;
		public const int Column = 0x880000;
		public const int DatabasePrincipal = 0x1040000;
		public const int DatabasePrincipalAlias = 0x1100000;
		public const int ServerPrincipal = 0x1080000;
		public const int DDLTrigger = 0x220000;
		public const int Default = 0x410000;
		public const int DefaultDRI = 0x3000000;
		public const int DMLTrigger = 0x240000;
		public const int ExtendedProperty = 0x1400000;
		public const int ForeignKey = 0xA00000;
		public const int FullTextIndex = 0x9000000;
		public const int Function = 0x420000;
		public const int Index = 0xC00000;
		public const int Key = 0x2100000;
		public const int PartitionFunction = 0x210000;
		public const int PartitionScheme = 0x180000;
		public const int PartitionParameter = 0x4010000;
		public const int Procedure = 0x440000;
		public const int Rule = 0x480000;
		public const int Schema = 0x280000;
		public const int Sequence = 0x18000000;
		public const int Statistic = 0x1020000;
		public const int Synonym = 0x500000;
		public const int Table = 0x600000;
		public const int Type = 0x300000;
		public const int View = 0x810000;
		public const int XmlCollection = 0x820000;
		public const int Filegroup = 0x140000;
		public const int User = 0x1040000;
		public const int Heap = 0xC00003;
		public const int DataOrderedIDXColumns = 0xC00005;
		public const int TempColumn = 0x880003;
		public const int PKProperty = 6;
		public const int UQProperty = 9;
		public const int PK = 0xC00006;
		public const int UQ = 0xC00009;
		public const int UserTableProperty = 3;
		public const int UserViewProperty = 3;
		/// <summary>Tree levels, not type indexes: the database and a table's columns.</summary>
		public const int Databases = 3;
		public const int Columns = 6;
	}

	/// <summary>Type infos, masks, groups and tree levels of the model.</summary>
	public abstract class ObjType
	{
		public const int SchemaObjects = 0x1200000;
		public const int Permission = 0x1800000;
		public const int ObjectGroup = 0xE00000;
		public const int Tables = 0x600000;
		public const int Relational = 0x800000;
		public const int Programmability = 0x400000;
		public const int WindowsUser = 0x1080005;
		/// <summary>Tree levels of an object's owner and of the object.</summary>
		public const int Schema = 4;
		public const int Object = 5;

		public static class Masks
		{
			public const int Type = 0x7FFFC000;
		}

		public static class NamedArrays
		{
			/// <summary>Key, check and default constraint: a table's own constraints (foreign keys are the FKeys step's).</summary>
			public static readonly int[] CONSTRAINT = { ObjTypes.Key, ObjTypes.Check, ObjTypes.DefaultDRI };
		}

		/// <summary>The type may be written in T-SQL or CLR (flags 128 / 64).</summary>
		public static class Lang
		{
			public static readonly ExtensionInfo ExtensionInfo = new ExtensionInfo("Lang");
		}

		/// <summary>The type has system-defined objects (flag 256) besides user ones.</summary>
		public static class Define
		{
			public static readonly ExtensionInfo ExtensionInfo = new ExtensionInfo("Define");
		}

		public static class Infos
		{
			static readonly ExtensionInfo[] s_lang = { Lang.ExtensionInfo };
			static readonly ExtensionInfo[] s_define = { Define.ExtensionInfo };
			static readonly ExtensionInfo[] s_both = { Lang.ExtensionInfo, Define.ExtensionInfo };
			static readonly ObjTreeGroups[] s_holder = { ObjTreeGroups.PermissionHolders };

			public static readonly TypeInfo Column = new TypeInfo(ObjTypes.Column, null, s_holder);
			public static readonly TypeInfo Trigger = new TypeInfo(ObjTypes.DMLTrigger, s_lang);
			public static readonly TypeInfo ExtendedProperty = new TypeInfo(ObjTypes.ExtendedProperty);
			public static readonly TypeInfo DataIndex = new TypeInfo(ObjTypes.DataOrderedIDXColumns, null, null, new TypeGroup(ObjTypes.Index));

			/// <summary>Every type a model may hold, looked up by type index.</summary>
			public static readonly TypeInfoDictionary Dictionary = new TypeInfoDictionary(new[]
			{
				new TypeInfo(ObjTypes.Aggregate, null, s_holder), new TypeInfo(ObjTypes.Assembly, null, s_holder),
				new TypeInfo(ObjTypes.AssemblyFile), new TypeInfo(ObjTypes.Check), Column,
				new TypeInfo(ObjTypes.DatabasePrincipal, s_define, s_holder), new TypeInfo(ObjTypes.DatabasePrincipalAlias),
				new TypeInfo(ObjTypes.ServerPrincipal), new TypeInfo(ObjTypes.DDLTrigger, s_lang), new TypeInfo(ObjTypes.Default),
				new TypeInfo(ObjTypes.DefaultDRI), Trigger, ExtendedProperty, new TypeInfo(ObjTypes.ForeignKey),
				new TypeInfo(ObjTypes.FullTextIndex), new TypeInfo(ObjTypes.Function, s_lang, s_holder), new TypeInfo(ObjTypes.Index),
				new TypeInfo(ObjTypes.Key), new TypeInfo(ObjTypes.PartitionFunction), new TypeInfo(ObjTypes.PartitionScheme),
				new TypeInfo(ObjTypes.PartitionParameter), new TypeInfo(ObjTypes.Procedure, s_lang, s_holder),
				new TypeInfo(ObjTypes.Rule), new TypeInfo(ObjTypes.Schema, s_define, s_holder),
				new TypeInfo(ObjTypes.Sequence, null, s_holder), new TypeInfo(ObjTypes.Statistic),
				new TypeInfo(ObjTypes.Synonym, null, s_holder), new TypeInfo(ObjTypes.Table, null, s_holder),
				new TypeInfo(ObjTypes.Type, s_both, s_holder), new TypeInfo(ObjTypes.View, null, s_holder),
				new TypeInfo(ObjTypes.XmlCollection, s_define, s_holder), new TypeInfo(ObjTypes.Filegroup),
				new TypeInfo(ObjTypeIndex.Parameter), new TypeInfo(SchemaObjects), new TypeInfo(Permission),
				new TypeInfo(0x2800000), // role member
				new TypeInfo(0x2080000), // owner node
			});
		}
	}

	/// <summary>The same constants as ObjType, under the name part of the code uses.</summary>
	public abstract class ObjectType : ObjType
	{
	}

	public static class NodeTypes
	{
		public const int Column = ObjTypes.Column;
	}

	public static class ModelObject
	{
		public static class TypeIndexes
		{
			public const int BaseColumn = 0x880003;
			public const int ComputedColumn = 0x880005;
			public const int ComputedColumnBase = 0x880005;
			public const int TimestampColumn = 0x880011;
		}
	}

	/// <summary>Base types as switch labels. Default, Rule, Constraint and Database are masks.</summary>
	public static class ObjTypeIndex
	{
		public const int Table = ObjTypes.Table;
		public const int View = ObjTypes.View;
		public const int Function = ObjTypes.Function;
		public const int Procedure = ObjTypes.Procedure;
		public const int Sequence = ObjTypes.Sequence;
		public const int Aggregate = ObjTypes.Aggregate;
		public const int Assembly = ObjTypes.Assembly;
		public const int Synonym = ObjTypes.Synonym;
		public const int SimpleType = ObjTypes.Type;
		public const int Trigger = ObjTypes.DMLTrigger;
		public const int DDLTrigger = ObjTypes.DDLTrigger;
		public const int Column = ObjTypes.Column;
		public const int UserDefined = 512;
		public const int ForeignKey = ObjTypes.ForeignKey;
		public const int Constraint = 0x800000;
		public const int Default = 0x400000;
		public const int Rule = 0x400000;
		public const int Database = 0x1000000;
		public const int Principal = 0x1040000;
		public const int Parameter = 0x1010000;
		public const int PermissionColumn = 0x900000;
	}

	public static class ObjTypeIndexes
	{
		public const int NamedSchema = ObjTypes.Schema;
	}

	public static class ObjTypeGroup
	{
		public static class Infos
		{
			/// <summary>The owner node: the sibling, of the same name, of a schema (of a user on SQL
			/// Server 2000) that holds the objects it owns.</summary>
			public const int Permission = 0x2080000;
		}
	}

	public static class TypeFlags
	{
		/// <summary>Written with EXTERNAL NAME, that is CLR.</summary>
		public const int Named = 64;
	}

	public static class DBVersionBits
	{
		public const int SQL2008 = 32;
	}

	public static class Scheme
	{
		public const int Schema = 5;
	}

	public static class NamespaceLevels
	{
		public const int Server = 2;
	}
}

namespace Quest.Schema.Common.Interfaces.Types
{
	public enum ObjTreeGroups
	{
		PermissionHolders = 1,
	}

	/// <summary>A type a model's tree holds, with the groups it belongs to.</summary>
	public interface ITreeMainType
	{
		ISet<ObjTreeGroups> TreeGroups { get; }
	}

	public sealed class ExtensionInfo
	{
		public ExtensionInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public sealed class ExtensionInfoCollection
	{
		private readonly HashSet<ExtensionInfo> m_items;

		public ExtensionInfoCollection(IEnumerable<ExtensionInfo> items)
		{
			m_items = new HashSet<ExtensionInfo>(items ?? Enumerable.Empty<ExtensionInfo>());
		}

		public bool ExtensionExists(ExtensionInfo info) => m_items.Contains(info);
	}

	/// <summary>A group of types, named by the mask its members share.</summary>
	public sealed class TypeGroup
	{
		public TypeGroup(int indexes)
		{
			Indexes = indexes;
		}

		public int Indexes { get; }
	}

	/// <summary>Describes one type index: the extensions and tree groups of its base type.</summary>
	public sealed class TypeInfo : ITreeMainType
	{
		public TypeInfo(int index, IEnumerable<ExtensionInfo> extensions = null, IEnumerable<ObjTreeGroups> treeGroups = null, TypeGroup group = null)
			: this(index, new ExtensionInfoCollection(extensions), new HashSet<ObjTreeGroups>(treeGroups ?? Enumerable.Empty<ObjTreeGroups>()), group)
		{
		}

		private TypeInfo(int index, ExtensionInfoCollection extensions, ISet<ObjTreeGroups> treeGroups, TypeGroup group)
		{
			Index = index;
			ExtensionInfos = extensions;
			TreeGroups = treeGroups;
			Group = group;
		}

		public int Index { get; }
		public ExtensionInfoCollection ExtensionInfos { get; }
		public ISet<ObjTreeGroups> TreeGroups { get; }
		public TypeGroup Group { get; }

		/// <summary>The same description for a full type index, kind bits and flags included.</summary>
		public TypeInfo WithIndex(int index) => index == Index ? this : new TypeInfo(index, ExtensionInfos, TreeGroups, Group);

		public static implicit operator int(TypeInfo info) => info.Index;
	}

	/// <summary>Type infos by index; a full index falls back to its base type.</summary>
	public sealed class TypeInfoDictionary
	{
		private readonly Dictionary<int, TypeInfo> m_infos;

		public TypeInfoDictionary(IEnumerable<TypeInfo> infos)
		{
			m_infos = infos.ToDictionary(i => i.Index);
		}

		public bool TryGetValue(int index, out TypeInfo info) =>
			m_infos.TryGetValue(index, out info) || m_infos.TryGetValue(index & Quest.Schema.MSSQL.Interfaces.ObjType.Masks.Type, out info);
	}
}
