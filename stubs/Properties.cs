// Stand-in for the host: object properties (Quest.Schema.Common.Interfaces.ObjectProperties and its
// PropertyValues and Collection namespaces, Quest.Shared.Dictionary, Quest.Shared.Decorators.Values)
// and the MSSQL property catalog ObjProperty.Infos (Quest.Schema.MSSQL.Interfaces.ObjProperty). A
// property is a typed info with a short index; an object holds its values in a property collection.
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Shared.Decorators.Values;
using Quest.Shared.Dictionary;
using Quest.Shared.MSSQL.Types;

namespace Quest.Shared.Dictionary
{
	public class NamedIndex<T>
	{
		public NamedIndex(T index, string name)
		{
			Index = index;
			Name = name;
		}

		public T Index { get; }
		public string Name { get; }

		public override string ToString() => Name;
	}
}

namespace Quest.Shared.Decorators.Values
{
	public interface IValue
	{
		object Value { get; }
	}

	public interface IValue<out T> : IValue
	{
		new T Value { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectProperties
{
	/// <summary>A property: its index, its name, the type of its values and its default value.</summary>
	public abstract class PropertyInfo : NamedIndex<short>
	{
		protected PropertyInfo(short index, string name, PropertyContextStates state) : base(index, name)
		{
			State = state;
		}

		public PropertyContextStates State { get; }

		public abstract Type ValueType { get; }
		public abstract object DefaultValue { get; }

		/// <summary>Wraps a value of this property's type.</summary>
		public abstract IPropertyValue CreateValue(object value);
	}

	public sealed class PropertyInfo<T> : PropertyInfo
	{
		private readonly T m_default;

		public PropertyInfo(short index, string name, T defaultValue = default, PropertyContextStates state = PropertyContextStates.Normal) : base(index, name, state)
		{
			m_default = defaultValue;
		}

		public override Type ValueType => typeof(T);
		public override object DefaultValue => m_default;

		public override IPropertyValue CreateValue(object value) => new PropertyValue<T>((T)value);
	}

	public sealed class PropertyValue<T> : IPropertyValue<T>
	{
		public PropertyValue(T value)
		{
			Value = value;
		}

		public T Value { get; }
		dynamic IPropertyValue.Value => Value;
		object IValue.Value => Value;

		public override string ToString() => Value is System.Collections.IEnumerable list && !(Value is string)
			? "(" + string.Join(", ", list.Cast<object>()) + ")"
			: Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues
{
	public interface IPropertyValue : IValue
	{
		new dynamic Value { get; }
	}

	public interface IPropertyValue<out T> : IPropertyValue, IValue<T>
	{
		new T Value { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectProperties.Collection
{
	public enum PropertyContextStates
	{
		Normal = 0,
		/// <summary>Read from the server but never written by a script.</summary>
		ReadOnly,
	}

	public sealed class PropertyRecord
	{
		public PropertyRecord(PropertyInfo info, IPropertyValue value)
		{
			Info = info;
			Value = value;
		}

		public PropertyInfo Info { get; }
		public IPropertyValue Value { get; }
		public PropertyContextStates State => Info.State;
	}

	/// <summary>The property values of one object (or one action), in the order they were set.</summary>
	public sealed class PropertyCollection
	{
		private readonly Dictionary<PropertyInfo, IPropertyValue> m_values = new Dictionary<PropertyInfo, IPropertyValue>();
		private readonly List<PropertyInfo> m_order = new List<PropertyInfo>();

		public int Count => m_values.Count;

		public bool Contains(PropertyInfo info) => m_values.ContainsKey(info);

		/// <summary>The value, or null when the property is not set.</summary>
		public IPropertyValue GetProperty(PropertyInfo info) => m_values.TryGetValue(info, out var value) ? value : null;

		/// <summary>The value; a server reports every property of a value type, so one that is not
		/// set reads as its default.</summary>
		public IPropertyValue<T> GetProperty<T>(PropertyInfo<T> info) => (IPropertyValue<T>)GetProperty((PropertyInfo)info) ??
			(typeof(T).IsValueType ? new PropertyValue<T>((T)info.DefaultValue) : null);

		public bool TryGetNotNullProperty(PropertyInfo info, out IPropertyValue value)
		{
			value = GetProperty(info);
			return !ReferenceEquals(value, null) && !ReferenceEquals(value.Value, null);
		}

		public bool TryGetNotNullProperty<T>(PropertyInfo<T> info, out IPropertyValue<T> value)
		{
			value = (IPropertyValue<T>)GetProperty((PropertyInfo)info);
			return !ReferenceEquals(value, null) && !ReferenceEquals(value.Value, null);
		}

		/// <summary>True when the property is not set or holds its default value.</summary>
		public bool IsPropertyDefault(PropertyInfo info)
		{
			var value = GetProperty(info);
			return ReferenceEquals(value, null) || Equals(((IValue)value).Value, info.DefaultValue);
		}

		public IEnumerable<PropertyRecord> GetAllProperties() => m_order.Select(i => new PropertyRecord(i, m_values[i]));

		public void SetProperty<T>(PropertyInfo<T> info, T value) => SetProperty((PropertyInfo)info, (object)value);

		/// <summary>Sets a value given as an IPropertyValue or as a plain value of the property's type.</summary>
		public void SetProperty(PropertyInfo info, object value)
		{
			if (!m_values.ContainsKey(info))
				m_order.Add(info);
			m_values[info] = value as IPropertyValue ?? info.CreateValue(value);
		}

		public void RemoveProperty(PropertyInfo info)
		{
			if (m_values.Remove(info))
				m_order.Remove(info);
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	public enum AsymmetricKeyAlgorithms
	{
		RSA_512 = 1,
		RSA_1024,
		RSA_2048,
	}

	public enum AlterIndexTypes
	{
		AlterIndexRebuild = 1,
		AlterIndexDisable,
		AlterIndexSet,
	}

	public enum SortDirectionTypes
	{
		Ascending = 0, ASC = Ascending,
		Descending = 1, DESC = Descending,
	}

	public static class FindStrategies
	{
		public static class Index
		{
			/// <summary>The key (primary key or unique constraint) an index was made for.</summary>
			public static IModelObject ReferencedKey(IModelObject index) =>
				index.FindObject(index.Properties.GetProperty(ObjProperty.Infos.DependedKey).Value);
		}
	}

	/// <summary>One key column of an index: the column's path and its sort direction.</summary>
	public sealed class IndexColumn
	{
		public SearchLevels Column { get; set; }
		public SortDirectionTypes SortDirection { get; set; }

		public override string ToString() => Column + (SortDirection == SortDirectionTypes.DESC ? " DESC" : "");
	}
}

namespace Quest.Schema.MSSQL.Interfaces.ObjProperty
{
	/// <summary>
	/// Every property of the MSSQL model. References to other objects are SearchLevels; the
	/// indexes that the code tests as numbers (13, 17, 52, 39, 59, 61-64, 109, 110) are fixed.
	/// </summary>
	public abstract class Infos
	{
		protected Infos()
		{
		}

		public static class Indices
		{
			public const short AuthorizationPrincipal = 13;
			public const short Encrypted = 17;
			public const short IsReplicated = 39;
			public const short Schemabound = 52;
			public const short FilestreamDataspace = 59;
			public const short FileTableDirectory = 61;
			public const short FileTablePrimaryKeyConstraintName = 62;
			public const short FileTableStreamidUniqueConstraintName = 63;
			public const short FileTableFullpathUniqueConstraintName = 64;
			public const short LOBDataspace = 109;
			public const short PartitionCompression = 110;

			public const short Name = 1;
			public const short Type = 2;
			public const short NativeType = 3;
			public const short Length = 4;
			public const short Precision = 5;
			public const short Scale = 6;
			public const short Collation = 7;
			public const short IsNullable = 8;
			public const short Default = 9;
			public const short Rule = 10;
			public const short OrderIndex = 11;
			public const short Body = 12;
			public const short BodyPart = 14;
			public const short IsPersisted = 15;
			public const short IsRowGUID = 16;
			public const short Seed = 18;
			public const short Increment = 19;
			public const short XmlCollection = 20;
			public const short IsXMLDocument = 21;
			public const short AnsiNulls = 22;
			public const short QuotedIdentifier = 23;
			public const short Inline = 24;
			public const short ExecutePrincipal = 25;
			public const short ParentObject = 26;
			public const short Dataspace = 27;
			public const short DataspaceIndex = 28;
			public const short PartitionColumn = 29;
			public const short Partitions = 30;
			public const short Function = 31;
			public const short FileGroups = 32;
			public const short IsDefault = 33;
			public const short IndexedColumns = 34;
			public const short IncludedColumns = 35;
			public const short IsClustered = 36;
			public const short IsUnique = 37;
			public const short IgnoreDupKey = 38;
			public const short FillFactor = 40;
			public const short IsPadded = 41;
			public const short AllowRowLocks = 42;
			public const short AllowPageLocks = 43;
			public const short NoStatsRecompute = 44;
			public const short SortInTempDb = 45;
			public const short MaxDOP = 46;
			public const short IsDisabled = 47;
			public const short AlterIndexType = 48;
			public const short ReferencedIndex = 49;
			public const short DependedKey = 50;
			public const short PrimaryXmlIndex = 51;
			public const short Columns = 53;
			public const short RefTable = 54;
			public const short RefColumns = 55;
			public const short ReferencedColumn = 56;
			public const short IsSystemNamed = 57;
			public const short IsFileTableConstraint = 58;
			public const short FileTableCollateFilename = 60;
			public const short Login = 65;
			public const short DefaultSchema = 66;
			public const short LanguageName = 67;
			public const short Password = 68;
			public const short PasswordPolicyEnforced = 69;
			public const short Certificate = 70;
			public const short AsymmetricKey = 72;
			public const short Subject = 73;
			public const short Algoritm = 74;
			public const short ReferencedPrincipal = 75;
			public const short ReferencedLogin = 76;
			public const short Assembly = 77;
			public const short Class = 78;
			public const short Content = 79;
			public const short CurrentValue = 80;
			public const short SequenceCurrentValue = 81;
			public const short MinValue = 82;
			public const short MaxValue = 83;
			public const short Cache = 84;
			public const short CacheSize = 85;
			public const short Restart = 86;
		}

		public static readonly PropertyInfo<string> Name = new PropertyInfo<string>(Indices.Name, nameof(Name));
		public static readonly PropertyInfo<SearchLevels> Type = new PropertyInfo<SearchLevels>(Indices.Type, nameof(Type));
		public static readonly PropertyInfo<NativeTypes> NativeType = new PropertyInfo<NativeTypes>(Indices.NativeType, nameof(NativeType));
		public static readonly PropertyInfo<short> Length = new PropertyInfo<short>(Indices.Length, nameof(Length));
		public static readonly PropertyInfo<byte> Precision = new PropertyInfo<byte>(Indices.Precision, nameof(Precision));
		public static readonly PropertyInfo<byte> Scale = new PropertyInfo<byte>(Indices.Scale, nameof(Scale));
		public static readonly PropertyInfo<string> Collation = new PropertyInfo<string>(Indices.Collation, nameof(Collation));
		public static readonly PropertyInfo<bool> IsNullable = new PropertyInfo<bool>(Indices.IsNullable, nameof(IsNullable), true);
		public static readonly PropertyInfo<SearchLevels> Default = new PropertyInfo<SearchLevels>(Indices.Default, nameof(Default));
		public static readonly PropertyInfo<SearchLevels> Rule = new PropertyInfo<SearchLevels>(Indices.Rule, nameof(Rule));
		public static readonly PropertyInfo<int> OrderIndex = new PropertyInfo<int>(Indices.OrderIndex, nameof(OrderIndex));
		public static readonly PropertyInfo<string> Body = new PropertyInfo<string>(Indices.Body, nameof(Body));
		public static readonly PropertyInfo<string> BodyPart = new PropertyInfo<string>(Indices.BodyPart, nameof(BodyPart));
		public static readonly PropertyInfo<bool> IsPersisted = new PropertyInfo<bool>(Indices.IsPersisted, nameof(IsPersisted));
		public static readonly PropertyInfo<bool> IsRowGUID = new PropertyInfo<bool>(Indices.IsRowGUID, nameof(IsRowGUID));
		public static readonly PropertyInfo<bool> IsReplicated = new PropertyInfo<bool>(Indices.IsReplicated, nameof(IsReplicated));
		public static readonly PropertyInfo<object> Seed = new PropertyInfo<object>(Indices.Seed, nameof(Seed));
		public static readonly PropertyInfo<object> Increment = new PropertyInfo<object>(Indices.Increment, nameof(Increment));
		public static readonly PropertyInfo<SearchLevels> XmlCollection = new PropertyInfo<SearchLevels>(Indices.XmlCollection, nameof(XmlCollection));
		public static readonly PropertyInfo<bool> IsXMLDocument = new PropertyInfo<bool>(Indices.IsXMLDocument, nameof(IsXMLDocument));
		public static readonly PropertyInfo<bool> AnsiNulls = new PropertyInfo<bool>(Indices.AnsiNulls, nameof(AnsiNulls), true);
		public static readonly PropertyInfo<bool> QuotedIdentifier = new PropertyInfo<bool>(Indices.QuotedIdentifier, nameof(QuotedIdentifier), true);
		public static readonly PropertyInfo<bool> Encrypted = new PropertyInfo<bool>(Indices.Encrypted, nameof(Encrypted));
		public static readonly PropertyInfo<bool> Schemabound = new PropertyInfo<bool>(Indices.Schemabound, nameof(Schemabound));
		public static readonly PropertyInfo<bool> Inline = new PropertyInfo<bool>(Indices.Inline, nameof(Inline));
		public static readonly PropertyInfo<SearchLevels> AuthorizationPrincipal = new PropertyInfo<SearchLevels>(Indices.AuthorizationPrincipal, nameof(AuthorizationPrincipal));
		public static readonly PropertyInfo<SearchLevels> ExecutePrincipal = new PropertyInfo<SearchLevels>(Indices.ExecutePrincipal, nameof(ExecutePrincipal));
		public static readonly PropertyInfo<SearchLevels> ParentObject = new PropertyInfo<SearchLevels>(Indices.ParentObject, nameof(ParentObject));
		public static readonly PropertyInfo<SearchLevels> Dataspace = new PropertyInfo<SearchLevels>(Indices.Dataspace, nameof(Dataspace));
		public static readonly PropertyInfo<SearchLevels> LOBDataspace = new PropertyInfo<SearchLevels>(Indices.LOBDataspace, nameof(LOBDataspace));
		public static readonly PropertyInfo<SearchLevels> FilestreamDataspace = new PropertyInfo<SearchLevels>(Indices.FilestreamDataspace, nameof(FilestreamDataspace));
		public static readonly PropertyInfo<SearchLevels> DataspaceIndex = new PropertyInfo<SearchLevels>(Indices.DataspaceIndex, nameof(DataspaceIndex));
		public static readonly PropertyInfo<SearchLevels> PartitionColumn = new PropertyInfo<SearchLevels>(Indices.PartitionColumn, nameof(PartitionColumn));
		public static readonly PropertyInfo<string> PartitionCompression = new PropertyInfo<string>(Indices.PartitionCompression, nameof(PartitionCompression));
		public static readonly PropertyInfo<int> Partitions = new PropertyInfo<int>(Indices.Partitions, nameof(Partitions), default, PropertyContextStates.ReadOnly);
		public static readonly PropertyInfo<SearchLevels> Function = new PropertyInfo<SearchLevels>(Indices.Function, nameof(Function));
		public static readonly PropertyInfo<List<SearchLevels>> FileGroups = new PropertyInfo<List<SearchLevels>>(Indices.FileGroups, nameof(FileGroups));
		public static readonly PropertyInfo<bool> IsDefault = new PropertyInfo<bool>(Indices.IsDefault, nameof(IsDefault));
		public static readonly PropertyInfo<List<IndexColumn>> IndexedColumns = new PropertyInfo<List<IndexColumn>>(Indices.IndexedColumns, nameof(IndexedColumns));
		public static readonly PropertyInfo<List<SearchLevels>> IncludedColumns = new PropertyInfo<List<SearchLevels>>(Indices.IncludedColumns, nameof(IncludedColumns));
		public static readonly PropertyInfo<bool> IsClustered = new PropertyInfo<bool>(Indices.IsClustered, nameof(IsClustered));
		public static readonly PropertyInfo<bool> IsUnique = new PropertyInfo<bool>(Indices.IsUnique, nameof(IsUnique));
		public static readonly PropertyInfo<bool> IgnoreDupKey = new PropertyInfo<bool>(Indices.IgnoreDupKey, nameof(IgnoreDupKey));
		public static readonly PropertyInfo<byte> FillFactor = new PropertyInfo<byte>(Indices.FillFactor, nameof(FillFactor));
		public static readonly PropertyInfo<bool> IsPadded = new PropertyInfo<bool>(Indices.IsPadded, nameof(IsPadded));
		public static readonly PropertyInfo<bool> AllowRowLocks = new PropertyInfo<bool>(Indices.AllowRowLocks, nameof(AllowRowLocks), true);
		public static readonly PropertyInfo<bool> AllowPageLocks = new PropertyInfo<bool>(Indices.AllowPageLocks, nameof(AllowPageLocks), true);
		public static readonly PropertyInfo<bool> NoStatsRecompute = new PropertyInfo<bool>(Indices.NoStatsRecompute, nameof(NoStatsRecompute));
		public static readonly PropertyInfo<bool> SortInTempDb = new PropertyInfo<bool>(Indices.SortInTempDb, nameof(SortInTempDb));
		public static readonly PropertyInfo<short> MaxDOP = new PropertyInfo<short>(Indices.MaxDOP, nameof(MaxDOP));
		public static readonly PropertyInfo<bool> IsDisabled = new PropertyInfo<bool>(Indices.IsDisabled, nameof(IsDisabled));
		public static readonly PropertyInfo<AlterIndexTypes> AlterIndexType = new PropertyInfo<AlterIndexTypes>(Indices.AlterIndexType, nameof(AlterIndexType));
		public static readonly PropertyInfo<SearchLevels> ReferencedIndex = new PropertyInfo<SearchLevels>(Indices.ReferencedIndex, nameof(ReferencedIndex));
		public static readonly PropertyInfo<SearchLevels> DependedKey = new PropertyInfo<SearchLevels>(Indices.DependedKey, nameof(DependedKey), default, PropertyContextStates.ReadOnly);
		public static readonly PropertyInfo<SearchLevels> PrimaryXmlIndex = new PropertyInfo<SearchLevels>(Indices.PrimaryXmlIndex, nameof(PrimaryXmlIndex));
		public static readonly PropertyInfo<List<SearchLevels>> Columns = new PropertyInfo<List<SearchLevels>>(Indices.Columns, nameof(Columns));
		public static readonly PropertyInfo<SearchLevels> RefTable = new PropertyInfo<SearchLevels>(Indices.RefTable, nameof(RefTable));
		public static readonly PropertyInfo<List<SearchLevels>> RefColumns = new PropertyInfo<List<SearchLevels>>(Indices.RefColumns, nameof(RefColumns));
		public static readonly PropertyInfo<SearchLevels> ReferencedColumn = new PropertyInfo<SearchLevels>(Indices.ReferencedColumn, nameof(ReferencedColumn));
		public static readonly PropertyInfo<bool> IsSystemNamed = new PropertyInfo<bool>(Indices.IsSystemNamed, nameof(IsSystemNamed), default, PropertyContextStates.ReadOnly);
		public static readonly PropertyInfo<bool> IsFileTableConstraint = new PropertyInfo<bool>(Indices.IsFileTableConstraint, nameof(IsFileTableConstraint), default, PropertyContextStates.ReadOnly);
		public static readonly PropertyInfo<string> FileTableDirectory = new PropertyInfo<string>(Indices.FileTableDirectory, nameof(FileTableDirectory));
		public static readonly PropertyInfo<string> FileTableCollateFilename = new PropertyInfo<string>(Indices.FileTableCollateFilename, nameof(FileTableCollateFilename));
		public static readonly PropertyInfo<string> FileTablePrimaryKeyConstraintName = new PropertyInfo<string>(Indices.FileTablePrimaryKeyConstraintName, nameof(FileTablePrimaryKeyConstraintName));
		public static readonly PropertyInfo<string> FileTableStreamidUniqueConstraintName = new PropertyInfo<string>(Indices.FileTableStreamidUniqueConstraintName, nameof(FileTableStreamidUniqueConstraintName));
		public static readonly PropertyInfo<string> FileTableFullpathUniqueConstraintName = new PropertyInfo<string>(Indices.FileTableFullpathUniqueConstraintName, nameof(FileTableFullpathUniqueConstraintName));
		public static readonly PropertyInfo<SearchLevels> Login = new PropertyInfo<SearchLevels>(Indices.Login, nameof(Login));
		public static readonly PropertyInfo<string> DefaultSchema = new PropertyInfo<string>(Indices.DefaultSchema, nameof(DefaultSchema));
		public static readonly PropertyInfo<string> LanguageName = new PropertyInfo<string>(Indices.LanguageName, nameof(LanguageName));
		public static readonly PropertyInfo<string> Password = new PropertyInfo<string>(Indices.Password, nameof(Password));
		public static readonly PropertyInfo<bool> PasswordPolicyEnforced = new PropertyInfo<bool>(Indices.PasswordPolicyEnforced, nameof(PasswordPolicyEnforced));
		public static readonly PropertyInfo<SearchLevels> Certificate = new PropertyInfo<SearchLevels>(Indices.Certificate, nameof(Certificate));
		public static readonly PropertyInfo<SearchLevels> AsymmetricKey = new PropertyInfo<SearchLevels>(Indices.AsymmetricKey, nameof(AsymmetricKey));
		public static readonly PropertyInfo<string> Subject = new PropertyInfo<string>(Indices.Subject, nameof(Subject));
		public static readonly PropertyInfo<AsymmetricKeyAlgorithms> Algoritm = new PropertyInfo<AsymmetricKeyAlgorithms>(Indices.Algoritm, nameof(Algoritm));
		public static readonly PropertyInfo<SearchLevels> ReferencedPrincipal = new PropertyInfo<SearchLevels>(Indices.ReferencedPrincipal, nameof(ReferencedPrincipal));
		public static readonly PropertyInfo<SearchLevels> ReferencedLogin = new PropertyInfo<SearchLevels>(Indices.ReferencedLogin, nameof(ReferencedLogin));
		public static readonly PropertyInfo<SearchLevels> Assembly = new PropertyInfo<SearchLevels>(Indices.Assembly, nameof(Assembly));
		public static readonly PropertyInfo<string> Class = new PropertyInfo<string>(Indices.Class, nameof(Class));
		public static readonly PropertyInfo<string> Content = new PropertyInfo<string>(Indices.Content, nameof(Content));
		public static readonly PropertyInfo<object> CurrentValue = new PropertyInfo<object>(Indices.CurrentValue, nameof(CurrentValue), default, PropertyContextStates.ReadOnly);
		public static readonly PropertyInfo<object> SequenceCurrentValue = new PropertyInfo<object>(Indices.SequenceCurrentValue, nameof(SequenceCurrentValue));
		public static readonly PropertyInfo<object> MinValue = new PropertyInfo<object>(Indices.MinValue, nameof(MinValue));
		public static readonly PropertyInfo<object> MaxValue = new PropertyInfo<object>(Indices.MaxValue, nameof(MaxValue));
		public static readonly PropertyInfo<bool> Cache = new PropertyInfo<bool>(Indices.Cache, nameof(Cache));
		public static readonly PropertyInfo<int> CacheSize = new PropertyInfo<int>(Indices.CacheSize, nameof(CacheSize));
		public static readonly PropertyInfo<bool> Restart = new PropertyInfo<bool>(Indices.Restart, nameof(Restart));

	}
}

namespace Quest.Schema.MSSQL
{
	/// <summary>
	/// The property catalog under the name the code writes it with (ObjProperty.Infos.X and the
	/// case labels ObjProperty.idi_X): it sits in an enclosing namespace, so every file sees it.
	/// </summary>
	public static class ObjProperty
	{
		public const short idi_AllowRowLocks = Interfaces.ObjProperty.Infos.Indices.AllowRowLocks;
		public const short idi_AllowPageLocks = Interfaces.ObjProperty.Infos.Indices.AllowPageLocks;
		public const short idi_IgnoreDupKey = Interfaces.ObjProperty.Infos.Indices.IgnoreDupKey;
		public const short idi_PartitionCompression = Interfaces.ObjProperty.Infos.Indices.PartitionCompression;
		public const short idi_Dataspace = Interfaces.ObjProperty.Infos.Indices.Dataspace;
		public const short idi_IndexedColumns = Interfaces.ObjProperty.Infos.Indices.IndexedColumns;
		public const short idi_PartitionColumn = Interfaces.ObjProperty.Infos.Indices.PartitionColumn;
		public const short idi_FillFactor = Interfaces.ObjProperty.Infos.Indices.FillFactor;

		public abstract class Infos : Interfaces.ObjProperty.Infos
		{
		}
	}
}
