// Stand-in for the host: the model of one database (Quest.Schema.Common.Interfaces.Model and
// .Model.Dependencies, IModelObject). A model is a tree: 2 server, 3 database (and server objects
// such as logins), 4 owner or database-level object, 5 schema object, 6 its child. Objects are
// found by search levels (name and base type per level) or by link, a number unique in the model.
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.Collection;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.MSSQL.ActionGen;
using Quest.Schema.MSSQL.Interfaces;

namespace Quest.Schema
{
	/// <summary>
	/// One object of a model. It sits in an enclosing namespace of the whole code, because the
	/// files that use it share no imported namespace.
	/// </summary>
	public interface IModelObject : IModelCommonObject, IPropertyHolder, ISearchLevelsResolver
	{
		string Name { get; }
		int Link { get; }
		IModelObject Parent { get; }
		IModel Model { get; }
		Depends Depends { get; }
		CollectionComparer<string> Comparer { get; }

		/// <summary>Children whose type index contains any of the masks; no mask or 0 gives all.</summary>
		IEnumerable<IModelObject> GetChildren(params int[] types);

		/// <summary>The object named by the levels, resolved from this object; null when missing.</summary>
		IModelObject FindObject(SearchLevels levels);

		SearchLink GetSearchLink();
	}
}

namespace Quest.Schema.Common.Interfaces
{
	public interface IModelCommonObject
	{
		SearchLevels<string> GetSearchLevels();
		SearchLevels<string> GetStrongSearchLevels();
	}

	public interface IPropertyHolder
	{
		int TypeIndex { get; }
		PropertyCollection Properties { get; }
	}

	public interface ISearchLevelsResolver
	{
		/// <summary>
		/// The full path (from the database) of the object the levels name. Levels that begin at
		/// level 5 or deeper are taken relative to this object's own path.
		/// </summary>
		SearchLevels<string> ResolveLevels(SearchLevels levels);
	}

	public static class ModelObjectExtensions
	{
		/// <summary>Objects (columns, parameters) in the order of their OrderIndex property.</summary>
		public static IEnumerable<IModelObject> OrderByOrderIndex(this IEnumerable<IModelObject> objects) =>
			objects.OrderBy(o => o.Properties.GetProperty(Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos.OrderIndex)?.Value ?? 0);
	}

	/// <summary>How names of a model compare (SQL Server's default: case-insensitive).</summary>
	public sealed class CollectionComparer<T>
	{
		public CollectionComparer(IEqualityComparer<T> equalityComparer)
		{
			EqualityComparer = equalityComparer;
		}

		public IEqualityComparer<T> EqualityComparer { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.Model
{
	public interface IModel
	{
		Divisor Divisor { get; }

		/// <summary>Facts read along with the schema, kept under option keys (the snapshot header).</summary>
		OptionsStorage Metadata { get; }

		/// <summary>The object at a tree level on the way to the database: 2 server, 3 database.</summary>
		IModelObject GetObject(byte level);

		/// <summary>The object the levels name (name and base type per level), or null.</summary>
		IModelObject GetObject(SearchLevels levels);

		IModelObject GetObjectByLink(int link);
		SearchLevels<string> ResolveLink(int link);

		/// <summary>
		/// The full path of the object the levels name. When it is missing, the levels made full
		/// are returned, or, with throwIfMissing, an exception is thrown.
		/// </summary>
		SearchLevels<string> ResolveLevels(SearchLevels levels, bool throwIfMissing);

		/// <summary>The properties each type may carry.</summary>
		IPropertyDeclaration PropertyDeclaration { get; }

		/// <summary>True when the model holds objects of the type.</summary>
		bool ContainsTreeMainType(TypeInfo type);
		bool TryGetTreeMainType(int typeIndex, out ITreeMainType type);
	}

}

namespace Quest.Schema.Common.Interfaces.ObjectProperties
{
	public interface IPropertyDeclaration
	{
		bool TryGetPropertyDeclarationCollection(int typeIndex, out IPropertyDeclarationCollection properties);
	}

	public interface IPropertyDeclarationCollection
	{
		bool Contains(PropertyInfo property);
	}
}

namespace Quest.Schema.Common.Interfaces.Model.Dependencies
{
	/// <summary>Points at one object of a model: its link and its type index.</summary>
	public sealed class DirectLink
	{
		public DirectLink(int linkId, int typeIndex)
		{
			LinkId = linkId;
			TypeIndex = typeIndex;
		}

		public int LinkId { get; }
		public int TypeIndex { get; }
		public int StrongTypeIndex => TypeIndex & SearchLevels.BaseTypeMask;

		public override bool Equals(object obj) => obj is DirectLink l && l.LinkId == LinkId;
		public override int GetHashCode() => LinkId;
		public static bool operator ==(DirectLink a, DirectLink b) => Equals(a, b);
		public static bool operator !=(DirectLink a, DirectLink b) => !Equals(a, b);
	}

	public sealed class DependType
	{
		public DependType(bool fromProperty, short propertyIndex, bool isBroken, bool isCascadeDelete)
		{
			FromProperty = fromProperty;
			PropertyIndex = propertyIndex;
			IsBroken = isBroken;
			IsCascadeDelete = isCascadeDelete;
		}

		/// <summary>The dependency comes from a property that references the other object.</summary>
		public bool FromProperty { get; }
		public short PropertyIndex { get; }
		/// <summary>The other object is not in the model.</summary>
		public bool IsBroken { get; }
		/// <summary>The dependent object goes when the object it depends on is dropped (it lies inside it).</summary>
		public bool IsCascadeDelete { get; }
	}

	/// <summary>One dependency, seen from one of its two ends; Link is the other end.</summary>
	public sealed class Depend
	{
		public Depend(DirectLink link, DependType type)
		{
			Link = link;
			Type = type;
		}

		public DirectLink Link { get; }
		public DependType Type { get; }
	}

	public sealed class Depends
	{
		internal readonly List<Depend> m_above = new List<Depend>();
		internal readonly List<Depend> m_under = new List<Depend>();

		/// <summary>The objects this object depends on.</summary>
		public IEnumerable<Depend> Above => m_above;
		/// <summary>The objects that depend on this object.</summary>
		public IEnumerable<Depend> Under => m_under;
	}
}

namespace Quest.Schema.Common.Model
{
	/// <summary>A model read from its source (the stand-in reads model files).</summary>
	public sealed class DatabaseModel : IModel, IPropertyDeclaration
	{
		internal static readonly CollectionComparer<string> NameComparer = new CollectionComparer<string>(StringComparer.OrdinalIgnoreCase);

		private readonly List<ModelObject> m_objects = new List<ModelObject>();

		public DatabaseModel(Divisor divisor, string serverName)
		{
			Divisor = divisor;
			Server = new ModelObject(this, null, serverName, ModelTypes.Server);
		}

		public Divisor Divisor { get; }
		public OptionsStorage Metadata { get; } = new OptionsStorage();
		public ModelObject Server { get; }
		public IPropertyDeclaration PropertyDeclaration => this;

		internal int Register(ModelObject obj)
		{
			m_objects.Add(obj);
			return m_objects.Count;
		}

		public IModelObject GetObject(byte level)
		{
			IModelObject obj = Server;
			for (int l = 2; l < level && obj != null; l++)
				obj = obj.GetChildren(ModelTypes.Database).FirstOrDefault();
			return obj;
		}

		public IModelObject GetObject(SearchLevels levels) => Find(null, levels);

		public IModelObject GetObjectByLink(int link) => TryGetObjectByLink(link, out var obj) ? obj : throw new KeyNotFoundException("No object with link " + link);

		public bool TryGetObjectByLink(int link, out IModelObject obj)
		{
			obj = link >= 1 && link <= m_objects.Count ? m_objects[link - 1] : null;
			return obj != null;
		}

		public SearchLevels<string> ResolveLink(int link) => GetObjectByLink(link).GetSearchLevels();

		public SearchLevels<string> ResolveLevels(SearchLevels levels, bool throwIfMissing) => Resolve(null, levels, throwIfMissing);

		/// <summary>Whether the model's server can have objects of the type.</summary>
		public bool ContainsTreeMainType(TypeInfo type) =>
			new ObjectToActionGenerator((TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)Divisor, GenerationModes.OneActionChunk).IsSupportType(ScriptActions.Infos.Create, type.Index);

		public bool TryGetTreeMainType(int typeIndex, out ITreeMainType type)
		{
			type = null;
			if (!ObjType.Infos.Dictionary.TryGetValue(typeIndex, out var info) || !ContainsTreeMainType(info))
				return false;
			type = info;
			return true;
		}

		/// <summary>The stand-in keeps no catalog of the properties each server version declares
		/// for a type: it has none, so every property counts as valid.</summary>
		public bool TryGetPropertyDeclarationCollection(int typeIndex, out IPropertyDeclarationCollection properties)
		{
			properties = null;
			return false;
		}

		/// <summary>
		/// Levels that begin at 2 start at the server, at 3 at the server's children (the database
		/// among them), at 4 at the database's children; deeper ones start at the ancestor of
		/// 'from' one level above their beginning. A model holds one server and one database, so
		/// those two levels match whatever their names, and paths of the other model of a pair
		/// are found as well.
		/// </summary>
		internal IModelObject Find(ModelObject from, SearchLevels levels)
		{
			if (levels == null)
				return null;
			var path = (SearchLevels<string>)levels;
			IModelObject current = StartOf(from, path.BeginTreeLevel);
			for (int i = 0; i < path.Count && current != null; i++)
			{
				int level = path.BeginTreeLevel + i;
				if (level == 2)
					current = Server;
				else if (level == 3 && (path[i].TypeIndex & ObjType.Masks.Type) == ModelTypes.Database)
					current = GetObject(3);
				else
					current = ((ModelObject)current).Child(path[i].Index, path[i].TypeIndex);
			}
			return current;
		}

		private IModelObject StartOf(ModelObject from, byte beginLevel)
		{
			if (beginLevel <= 3)
				return Server;
			if (beginLevel == 4)
				return GetObject(3);
			IModelObject ancestor = from;
			while (ancestor != null && ancestor.GetSearchLevels().ObjectLevel > beginLevel - 1)
				ancestor = ancestor.Parent;
			return ancestor != null && ancestor.GetSearchLevels().ObjectLevel == beginLevel - 1 ? ancestor : null;
		}

		internal SearchLevels<string> Resolve(ModelObject from, SearchLevels levels, bool throwIfMissing)
		{
			var found = Find(from, levels);
			if (found != null)
				return found.GetSearchLevels();
			if (throwIfMissing)
				throw new KeyNotFoundException("Object not found: " + levels.FullName);
			var path = (SearchLevels<string>)levels;
			var start = StartOf(from, path.BeginTreeLevel);
			if (start == null || path.BeginTreeLevel <= 3)
				return path.Clone();
			var full = start.GetSearchLevels().Clone();
			foreach (var level in path)
				full.Add(level);
			return full;
		}
	}

	/// <summary>Type indexes of the objects above the database's children, which no constant names.</summary>
	public static class ModelTypes
	{
		public const int Server = 0x40800000;
		public const int Database = 0x40400000;
		public const int Owner = 0x2080000;
		public const int RoleMember = 0x2800000;
		public const int Parameter = ObjTypeIndex.Parameter;
		public const int PermissionHolder = ObjType.SchemaObjects;
		public const int Permission = ObjType.Permission;
		/// <summary>Database-level securables a user may be mapped to.</summary>
		public const int Certificate = 0x4100000;
		public const int AsymmetricKey = 0x4200000;
	}

	public sealed class ModelObject : IModelObject
	{
		private readonly List<ModelObject> m_children = new List<ModelObject>();
		private readonly SearchLevels<string> m_levels;

		internal ModelObject(DatabaseModel model, ModelObject parent, string name, int typeIndex)
		{
			Model = model;
			Parent = parent;
			Name = name;
			TypeIndex = typeIndex;
			Link = model.Register(this);
			if (parent == null)
				m_levels = new SearchLevels<string>(2, new SearchLevel<string>(name, typeIndex));
			else if (parent.Parent == null)
				m_levels = new SearchLevels<string>(3, new SearchLevel<string>(name, typeIndex));
			else
			{
				m_levels = parent.m_levels.Clone();
				m_levels.Add(name, typeIndex);
			}
			parent?.m_children.Add(this);
		}

		public DatabaseModel Model { get; }
		IModel IModelObject.Model => Model;
		public string Name { get; }
		public int TypeIndex { get; }
		public int Link { get; }
		public ModelObject Parent { get; }
		IModelObject IModelObject.Parent => Parent;
		public PropertyCollection Properties { get; } = new PropertyCollection();
		public Depends Depends { get; } = new Depends();
		public CollectionComparer<string> Comparer => DatabaseModel.NameComparer;

		public ModelObject Add(string name, int typeIndex) => new ModelObject(Model, this, name, typeIndex);

		public IEnumerable<IModelObject> GetChildren(params int[] types) =>
			types.Length == 0 ? m_children : m_children.Where(c => c.TypeIndex.ContainsBitMask(types));

		/// <summary>The child of that name and base type.</summary>
		internal ModelObject Child(string name, int typeIndex) => m_children.FirstOrDefault(c =>
			(c.TypeIndex & ObjType.Masks.Type) == (typeIndex & ObjType.Masks.Type) && DatabaseModel.NameComparer.EqualityComparer.Equals(c.Name, name));

		public IModelObject FindObject(SearchLevels levels) => Model.Find(this, levels);

		public SearchLevels<string> ResolveLevels(SearchLevels levels) => Model.Resolve(this, levels, false);

		/// <summary>Levels from the database down (from the server for the server and its children).</summary>
		public SearchLevels<string> GetSearchLevels() => m_levels.Clone();

		public SearchLevels<string> GetStrongSearchLevels() => m_levels.ToStrongTyped();

		public SearchLink GetSearchLink() => new SearchLink(new DirectLink(Link, TypeIndex), m_levels);

		public override string ToString() => m_levels.FullName;
	}
}
