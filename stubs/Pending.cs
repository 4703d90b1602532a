// placeholders until the model stand-in lands; delete on merge
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Tree.Search;

namespace Quest.Schema.Common.Interfaces.ObjectProperties
{
	public abstract class PropertyInfo
	{
		public short Index { get; }
		public string Name { get; }
	}

	public sealed class PropertyInfo<T> : PropertyInfo
	{
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues
{
	public interface IPropertyValue
	{
		object Value { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.ObjectProperties.Collection
{
	public sealed class PropertyRecord
	{
		public PropertyInfo Info { get; }
		public IPropertyValue Value { get; }
	}

	public sealed class PropertyCollection
	{
		private readonly List<PropertyRecord> m_records = new List<PropertyRecord>();

		public int Count => m_records.Count;
		public IEnumerable<PropertyRecord> GetAllProperties() => m_records;
		public void SetProperty<T>(PropertyInfo<T> info, T value) => SetProperty((PropertyInfo)info, (object)value);
		public void SetProperty(PropertyInfo info, object value) => m_records.Add(null);
	}
}

namespace Quest.Schema.Common.Interfaces
{
	public interface IModelCommonObject
	{
		SearchLevels<string> GetSearchLevels();
	}

	public interface IPropertyHolder
	{
		int TypeIndex { get; }
		PropertyCollection Properties { get; }
	}
}

namespace Quest.Schema
{
	public interface IModelObject : Quest.Schema.Common.Interfaces.IModelCommonObject, Quest.Schema.Common.Interfaces.IPropertyHolder
	{
	}
}
