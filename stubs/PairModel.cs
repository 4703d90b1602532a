// Stand-in for the host: the compared pair of models (Quest.Schema.Common.Interfaces.Model.Pair,
// Quest.Schema.Common.Interfaces.Compare, Quest.Schema.MSSQL.Compare) and its tree view
// (Quest.Schema.Common.Interfaces.Viewer). Two models are paired object by object (same parent,
// name and base type); each pair and each property gets a compare status.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Model.Pair.Single;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.Common.Interfaces.Types;
using Quest.Schema.Common.Model;
using Quest.Schema.MSSQL.Compare;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Shared.Decorators.Values;

namespace Quest.Schema
{
	/// <summary>
	/// Four states under the names the code uses: S only in the source, T only in the target,
	/// E in both and equal, D in both and different. Objects and properties share them. Like
	/// IModelObject it sits in an enclosing namespace of the whole code: one file names it with
	/// no import of Quest.Schema.Common.Interfaces.Compare, where another one writes it out.
	/// </summary>
	public enum CompareStatuses
	{
		Equal = 0, Match = Equal, Same = Equal, ExistingBoth_In_SourceTarget = Equal,
		Source = 1, Add = Source, Added = Source, OnlyInSource = Source, SourceOnly = Source,
		NotDefined_In_Source = Source, Created = Source, NeedSkip = Source,
		Target = 2, Remove = Target, Removed = Target, Deleted = Target, Missed = Target,
		NotDefined_In_Target = Target, Unsame = Target, Dropped = Target, Missing = Target, Recreated = Target,
		NotEqual = 3, Mismatch = NotEqual, Different = NotEqual, DifferentValues = NotEqual,
		ExistingBoth_But_Different = NotEqual, Modified = NotEqual, Extra = NotEqual,
	}
}

namespace Quest.Schema.Common.Interfaces.Model.Pair
{
	public enum SyncStatuses
	{
		None = 0,
		/// <summary>The object is not the same on both sides (S, T or D).</summary>
		Unique = 1,
	}

	public interface ISyncStatusManager
	{
		SyncStatuses GetSyncStatus(SearchLevels<string> levels);
	}

	public static class CompareStatusesExtensions
	{
		/// <summary>Whether the object is on one side only; a pair in both is not, however it differs.</summary>
		public static bool IsDifferent(this CompareStatuses status) => status == CompareStatuses.Source || status == CompareStatuses.Target;
	}

	public interface IPairModelObject
	{
		IModelObject Source { get; }
		IModelObject Target { get; }
	}

	/// <summary>One compared property of a pair: its status and the source side's value.</summary>
	public sealed class PairModelPropertyRecord
	{
		public PairModelPropertyRecord(PropertyInfo info, CompareStatuses status, IPropertyValue sourceValue)
		{
			Info = info;
			Status = status;
			SourceValue = sourceValue;
		}

		public PropertyInfo Info { get; }
		public CompareStatuses Status { get; }
		/// <summary>Null when only the target has the property.</summary>
		public IPropertyValue SourceValue { get; }
		/// <summary>The stand-in has no user mappings of values.</summary>
		public bool HasMapping => false;
		public object MappingValue => null;
	}

	public interface ISyncPairObject : IPairModelObject, IModelCommonObject
	{
		bool HasSource { get; }
		bool HasTarget { get; }
		/// <summary>The type of the pair: the source's full type index, else the target's.</summary>
		TypeInfo Type { get; }
		/// <summary>The same as Type.Index.</summary>
		int TypeIndex { get; }
		int CombinedTypeIndex { get; }
		CompareStatuses Status { get; }
		void SetStatus(CompareStatuses status);
		IReadOnlyDictionary<PropertyInfo, PairModelPropertyRecord> Properties { get; }
		CollectionComparer<string> ParentComparer { get; }
		IEnumerable<ISyncPairObject> GetChildren(params int[] types);
		/// <summary>The pair the levels name (relative levels from this pair), or null.</summary>
		ISyncPairObject FindObject(SearchLevels levels);
		/// <summary>A user mapping of the property to a target value; the stand-in has none.</summary>
		bool TryGetPropertyMapping<T>(PropertyInfo<T> property, out IPropertyValue<T> value);
	}

	public interface IPairModel
	{
		IModel Source { get; }
		IModel Target { get; }
	}

	public interface ISyncPairModel : IPairModel, ISinglePairModel
	{
		/// <summary>The pair at a tree level on the way to the database: 2 server, 3 database.</summary>
		ISyncPairObject GetObject(byte level);
		/// <summary>The pair the levels name, or null.</summary>
		ISyncPairObject FindObject(SearchLevels<string> levels);
		ISyncStatusManager SyncStatusManager { get; }
		CompareContext CompareContext { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.Model.Pair.Single
{
	public interface ISinglePairModel
	{
	}
}

namespace Quest.Schema.MSSQL.Compare
{
	/// <summary>The settings a compare ran with: how names compare, and the compare options.</summary>
	public class CompareContext
	{
		public CompareContext(IEqualityComparer<string> nameComparer, OptionsStorage options)
		{
			NameComparer = nameComparer;
			Options = options;
		}

		public IEqualityComparer<string> NameComparer { get; }
		/// <summary>The options the user compared with; the module applies them over its own.</summary>
		public OptionsStorage Options { get; }
	}
}

namespace Quest.Schema.Common.Interfaces.Compare
{
	/// <summary>The status written out under this namespace (Quest.Schema.CompareStatuses is the enum).</summary>
	public static class CompareStatuses
	{
		public const Quest.Schema.CompareStatuses SourceOnly = Quest.Schema.CompareStatuses.SourceOnly;
	}

	public enum SelectTypes
	{
		None = 0,
		Select,
		Selectable,
		IncludeDepends,
	}

	public sealed class SelectedObject
	{
		public SelectedObject(SearchLevels<string> levels, SelectTypes selectType = SelectTypes.Select)
		{
			Levels = levels;
			SelectType = selectType;
		}

		public SearchLevels<string> Levels { get; }
		public SelectTypes SelectType { get; }
	}

	/// <summary>The objects a user selected (and those added for them), each path once.</summary>
	public sealed class SelectedObjectCollection : IEnumerable<SelectedObject>
	{
		private readonly List<SelectedObject> m_items = new List<SelectedObject>();
		private readonly HashSet<SearchLevels<string>> m_levels = new HashSet<SearchLevels<string>>();

		public void Add(SelectedObject item)
		{
			if (m_levels.Add(item.Levels))
				m_items.Add(item);
		}

		/// <summary>A selection made by hand; the type index is already in the levels.</summary>
		public void AddManual(SearchLevels<string> levels, int typeIndex) => Add(new SelectedObject(levels));

		public bool Contains(SearchLevels<string> levels) => m_levels.Contains(levels);

		public IEnumerator<SelectedObject> GetEnumerator() => m_items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class PropertyCompareStrategies<TContext> where TContext : CompareContext
	{
		/// <summary>Equal when both levels name the same object (base types, names by the context).</summary>
		public static Quest.Schema.CompareStatuses CompareLevels(IPropertyValue<SearchLevels<string>> a, IPropertyValue<SearchLevels<string>> b, TContext context) =>
			PairValues.SamePath(a.Value, b.Value, context.NameComparer) ? Quest.Schema.CompareStatuses.Equal : Quest.Schema.CompareStatuses.NotEqual;
	}

	/// <summary>How two property values of the two sides of a pair compare.</summary>
	internal static class PairValues
	{
		public static bool Same(object a, object b, IEqualityComparer<string> names)
		{
			if (a is SearchLevels la && b is SearchLevels lb)
				return SamePath(la, lb, names);
			if (a is IndexColumn ca && b is IndexColumn cb)
				return ca.SortDirection == cb.SortDirection && SamePath(ca.Column, cb.Column, names);
			if (a is IList xa && b is IList xb)
				return xa.Count == xb.Count && Enumerable.Range(0, xa.Count).All(i => Same(xa[i], xb[i], names));
			return Equals(a, b);
		}

		/// <summary>Paths are compared without the database level, so both models' objects match.</summary>
		public static bool SamePath(SearchLevels a, SearchLevels b, IEqualityComparer<string> names)
		{
			var pa = WithoutDatabase((SearchLevels<string>)a);
			var pb = WithoutDatabase((SearchLevels<string>)b);
			return pa.Count == pb.Count && pa.Zip(pb).All(p =>
				p.First.StrongTypeIndex == p.Second.StrongTypeIndex && names.Equals(p.First.Index, p.Second.Index));
		}

		private static List<SearchLevel<string>> WithoutDatabase(SearchLevels<string> levels) =>
			levels.Where((l, i) => !(levels.BeginTreeLevel + i == 3 && l.StrongTypeIndex == ModelTypes.Database)).ToList();
	}
}

namespace Quest.Schema.Common.Model.Pair
{
	/// <summary>Two models paired object by object, with the statuses computed by comparing them.</summary>
	public sealed class SyncPairModel : ISyncPairModel, ISyncStatusManager
	{
		private readonly SyncPairObject m_root;

		/// <param name="compareOptions">The options of the compare; they travel with the pair model to the module.</param>
		public SyncPairModel(DatabaseModel source, DatabaseModel target, OptionsStorage compareOptions = null)
		{
			Source = source;
			Target = target;
			CompareContext = new CompareContext(DatabaseModel.NameComparer.EqualityComparer, compareOptions ?? new OptionsStorage());
			m_root = Pair(null, source.Server, target.Server);
		}

		public IModel Source { get; }
		public IModel Target { get; }
		public CompareContext CompareContext { get; }
		public ISyncStatusManager SyncStatusManager => this;

		private SyncPairObject Pair(SyncPairObject parent, IModelObject source, IModelObject target)
		{
			var pair = new SyncPairObject(this, parent, source, target);
			var targets = target?.GetChildren().ToList() ?? new List<IModelObject>();
			foreach (var sourceChild in source?.GetChildren() ?? Enumerable.Empty<IModelObject>())
			{
				var targetChild = targets.FirstOrDefault(t => Matches(sourceChild, t.Name, t.TypeIndex));
				targets.Remove(targetChild);
				pair.Children.Add(Pair(pair, sourceChild, targetChild));
			}
			foreach (var targetChild in targets)
				pair.Children.Add(Pair(pair, null, targetChild));
			foreach (var child in pair.Children)
				child.CompareWithIndex();
			pair.Compare();
			return pair;
		}

		/// <summary>Same base type and name; the one database of each model always matches.</summary>
		private bool Matches(IModelCommonObject obj, string name, int typeIndex)
		{
			var level = obj.GetSearchLevels().LastLevel;
			return level.StrongTypeIndex == (typeIndex & ObjType.Masks.Type) &&
				(level.StrongTypeIndex == ModelTypes.Database || CompareContext.NameComparer.Equals(level.Index, name));
		}

		public ISyncPairObject GetObject(byte level)
		{
			var pair = m_root;
			for (int l = 2; l < level && pair != null; l++)
				pair = pair.Children.FirstOrDefault(c => c.Type.Index.ContainsBitMask(ModelTypes.Database));
			return pair;
		}

		public ISyncPairObject FindObject(SearchLevels<string> levels) => Find(null, levels);

		/// <summary>The same rules as a model's lookup (DatabaseModel.Find), on pairs.</summary>
		internal SyncPairObject Find(SyncPairObject from, SearchLevels levels)
		{
			var path = (SearchLevels<string>)levels;
			var current = path.BeginTreeLevel <= 3 ? m_root : path.BeginTreeLevel == 4 ? (SyncPairObject)GetObject(3) : from;
			while (current != null && path.BeginTreeLevel > 4 && current.Level > path.BeginTreeLevel - 1)
				current = current.Parent;
			if (current == null || (path.BeginTreeLevel > 4 && current.Level != path.BeginTreeLevel - 1))
				return null;
			for (int i = 0; i < path.Count && current != null; i++)
			{
				if (path.BeginTreeLevel + i == 2)
					continue;
				current = current.Children.FirstOrDefault(c => Matches(c, path[i].Index, path[i].TypeIndex));
			}
			return current;
		}

		public SyncStatuses GetSyncStatus(SearchLevels<string> levels)
		{
			var pair = FindObject(levels);
			return pair != null && pair.Status != CompareStatuses.Equal ? SyncStatuses.Unique : SyncStatuses.None;
		}
	}

	public sealed class SyncPairObject : ISyncPairObject
	{
		private readonly SyncPairModel m_model;
		private readonly Dictionary<PropertyInfo, PairModelPropertyRecord> m_properties = new Dictionary<PropertyInfo, PairModelPropertyRecord>();

		internal SyncPairObject(SyncPairModel model, SyncPairObject parent, IModelObject source, IModelObject target)
		{
			m_model = model;
			Parent = parent;
			Source = source;
			Target = target;
			int index = (source ?? target).TypeIndex;
			Type = ObjType.Infos.Dictionary.TryGetValue(index, out var info) ? info.WithIndex(index) : new TypeInfo(index);
		}

		internal SyncPairObject Parent { get; }
		internal List<SyncPairObject> Children { get; } = new List<SyncPairObject>();
		internal int Level => (Source ?? Target).GetSearchLevels().ObjectLevel;

		public IModelObject Source { get; }
		public IModelObject Target { get; }
		public bool HasSource => Source != null;
		public bool HasTarget => Target != null;
		public TypeInfo Type { get; }
		public int TypeIndex => Type.Index;
		public int CombinedTypeIndex => (Source?.TypeIndex ?? 0) | (Target?.TypeIndex ?? 0);
		public CompareStatuses Status { get; private set; }
		public IReadOnlyDictionary<PropertyInfo, PairModelPropertyRecord> Properties => m_properties;
		public CollectionComparer<string> ParentComparer => (Source ?? Target).Comparer;

		public void SetStatus(CompareStatuses status) => Status = status;

		/// <summary>
		/// One side only: that side's status for the pair and its properties. Both sides: each
		/// property set on either side is compared; the pair differs when a property or a child
		/// (permissions and extended properties included) is not equal. A sequence's current value
		/// counts as equal when the compare ignores it.
		/// </summary>
		internal void Compare()
		{
			var names = m_model.CompareContext.NameComparer;
			bool ignoreCurrentValue = m_model.CompareContext.Options.Get(Options.Model.Compare.IgnoreSequenceCurrentValue);
			var infos = new List<PropertyInfo>();
			foreach (var side in new[] { Source, Target }.Where(s => s != null))
				infos.AddRange(side.Properties.GetAllProperties().Select(r => r.Info).Where(i => !infos.Contains(i)));
			foreach (var info in infos)
			{
				var source = Source?.Properties.GetProperty(info);
				var target = Target?.Properties.GetProperty(info);
				object sourceValue = ((IValue)source)?.Value;
				object targetValue = ((IValue)target)?.Value;
				bool ignored = ignoreCurrentValue && info == Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos.CurrentValue;
				CompareStatuses status = ignored || sourceValue == null && targetValue == null ? CompareStatuses.Equal
					: targetValue == null ? CompareStatuses.Source
					: sourceValue == null ? CompareStatuses.Target
					: PairValues.Same(sourceValue, targetValue, names) ? CompareStatuses.Equal : CompareStatuses.NotEqual;
				m_properties.Add(info, new PairModelPropertyRecord(info, status, source));
			}
			Status = Target == null ? CompareStatuses.Source
				: Source == null ? CompareStatuses.Target
				: m_properties.Values.Any(r => r.Status != CompareStatuses.Equal) || Children.Any(c => c.Status != CompareStatuses.Equal) ? CompareStatuses.NotEqual
				: CompareStatuses.Equal;
		}

		/// <summary>A key is also the index it was made for (its ReferencedIndex): it differs when that index differs.</summary>
		internal void CompareWithIndex()
		{
			if (Status == CompareStatuses.Equal &&
				Source.Properties.TryGetNotNullProperty(Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos.ReferencedIndex, out var index) &&
				FindObject(index.Value)?.Status != CompareStatuses.Equal)
				Status = CompareStatuses.NotEqual;
		}

		public IEnumerable<ISyncPairObject> GetChildren(params int[] types) =>
			types.Length == 0 ? Children : Children.Where(c => c.Type.Index.ContainsBitMask(types));

		public ISyncPairObject FindObject(SearchLevels levels) => m_model.Find(this, levels);

		public bool TryGetPropertyMapping<T>(PropertyInfo<T> property, out IPropertyValue<T> value)
		{
			value = null;
			return false;
		}

		/// <summary>The source's levels (the target's when there is no source), a new copy each call.</summary>
		public SearchLevels<string> GetSearchLevels() => (Source ?? Target).GetSearchLevels();

		public SearchLevels<string> GetStrongSearchLevels() => (Source ?? Target).GetStrongSearchLevels();

		public override string ToString() => GetSearchLevels().FullName + " " + Status;
	}
}

namespace Quest.Schema.Common.Interfaces.Viewer
{
	/// <summary>A node of a tree view: the path of the object it shows.</summary>
	public sealed class TreeViewNode<TIndex>
	{
		public SearchLevels<TIndex> Levels { get; }
	}

	public interface ITreeView<TIndex, TContent, TOverviewContent>
	{
		/// <summary>Every node below the root.</summary>
		IEnumerable<TreeViewNode<TIndex>> GetItems(TreeViewNode<TIndex> root);
		TContent GetContent(TreeViewNode<TIndex> node, TreeViewNode<TIndex> root);
	}

	public sealed class PairModelTreeViewNodeContent
	{
		public CompareStatuses Status { get; }
	}

	/// <summary>What a view shows for a whole branch; the module reads nothing from it.</summary>
	public sealed class PairModelTreeViewNodeOverviewContent
	{
	}
}
