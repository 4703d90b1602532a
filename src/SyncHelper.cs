/*
 * Helpers that decide whether a pair object from two compared database models differs, and that
 * locate objects along SearchLevels paths. Difference checks look at compare statuses on an
 * object's properties and children, recurse into child objects, and, for key objects, defer to the
 * index named by the ReferencedIndex property. Resolution helpers trim a path to the
 * database-level object it belongs to. When that path ends at a permission-group type, they
 * replace the last level with an owner whose type depends on the model's version and edition
 * divisor. Lookup wrappers turn a missing object into either null or an ObjectNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quest.Schema.Common;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Interfaces.Divisors;
using Quest.Shared.Collections;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.ObjectProperties.PropertyValues;

namespace Quest.Schema.MSSQL.Sync
{
	internal static partial class SyncHelper
	{
		/// <summary>
		/// Added, Missing and Mismatch count as a difference; Match and every other status return
		/// false.
		/// </summary>
		public static bool IsDifferent(CompareStatuses compareStatus)
		{
			switch (compareStatus)
			{
				case CompareStatuses.Added:
				case CompareStatuses.Missing:
				case CompareStatuses.Mismatch:
					return true;
			}
			return false;
		}

		public static bool IsObjectDifferentByProperties(this ISyncPairObject obj, params PropertyInfo[] properties)
		{
			// With no properties passed, any differing property counts; otherwise only the listed
			// ones are considered.
			if (properties.Length == 0)
			{
				foreach (var prop in obj.Properties)
				{
					if (!IsDifferent(prop.Value.Status))
						continue;

					return true;
				}
			}
			else
			{
				IList<PropertyInfo> check = properties;

				foreach (var prop in obj.Properties)
				{
					if (!IsDifferent(prop.Value.Status) || !check.Contains(prop.Key))
						continue;

					return true;
				}
			}

			// A key with no differing property gets its answer from the index in its
			// ReferencedIndex property, checked with the same property filter.
			if (obj.Type.Index.ContainsBitMask(ObjTypes.Key))
			{
				var referencedIndex = obj.FindObject(obj.Source.ResolveLevels(obj.Source.Properties.GetProperty(MSSQL.Interfaces.ObjProperty.Infos.ReferencedIndex).Value));
				return IsObjectDifferentByProperties(referencedIndex, properties);
			}

			return false;
		}

		/// <summary>
		/// Unlike IsObjectDifferentByProperties, this never follows a key's referenced index; an
		/// empty exclusion list makes any differing property count.
		/// </summary>
		public static bool IsObjectDifferentByPropertiesExclude(this ISyncPairObject obj, params PropertyInfo[] excludeProperties)
		{
			IList<PropertyInfo> check = excludeProperties;

			foreach (var prop in obj.Properties)
			{
				if (!IsDifferent(prop.Value.Status) || check.Contains(prop.Key))
					continue;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks run in a fixed order: status, then own properties, then children that fail
		/// ContainsBitMask(ObjTypes.ExtendedProperty, ObjectType.SchemaObjects), then a key's
		/// referenced index. Recursion applies the same order at every depth.
		/// </summary>
		public static bool IsObjectDifferentExcludeNonSchema(ISyncPairObject obj)
		{
			if (obj.Status == CompareStatuses.Match)
				return false;

			if (obj.Status == CompareStatuses.Missing || obj.Status == CompareStatuses.Added)
				return true;

			if (IsObjectDifferentByProperties(obj))
				return true;

			// A call with just the object binds to this overload, since C# prefers the non-params
			// form.
			foreach (ISyncPairObject ch in obj.GetChildren(0))
			{
				if (!ch.Type.Index.ContainsBitMask(ObjTypes.ExtendedProperty, ObjectType.SchemaObjects))
				{
					if (IsDifferent(ch.Status))
					{
						if (IsObjectDifferentExcludeNonSchema(ch))
							return true;
					}
				}
			}

			if (obj.Type.Index.ContainsBitMask(ObjTypes.Key))
			{
				var referencedIndex = obj.FindObject(obj.Source.ResolveLevels(obj.Source.Properties.GetProperty(MSSQL.Interfaces.ObjProperty.Infos.ReferencedIndex).Value));
				return IsObjectDifferentExcludeNonSchema(referencedIndex);
			}

			return false;
		}

		/// <summary>
		/// Own properties are not checked here; only children of the listed types are. With an
		/// empty types list, only the status and a key's referenced index decide.
		/// </summary>
		public static bool IsObjectDifferentByChildren(ISyncPairObject obj, params int[] types)
		{
			if (obj.Status == CompareStatuses.Match)
				return false;

			if (obj.Status == CompareStatuses.Missing || obj.Status == CompareStatuses.Added)
				return true;

			foreach (int type in types)
			{
				foreach (var ch in obj.GetChildren(type))
				{
					if (IsDifferent(ch.Status))
					{
						if (IsObjectDifferentExcludeNonSchema(ch))
							return true;
					}
				}
			}

			if (obj.Type.Index.ContainsBitMask(ObjTypes.Key))
			{
				var referencedIndex = obj.FindObject(obj.Source.ResolveLevels(obj.Source.Properties.GetProperty(MSSQL.Interfaces.ObjProperty.Infos.ReferencedIndex).Value));
				return IsObjectDifferentByChildren(referencedIndex, types);
			}

			return false;
		}

		/// <summary>
		/// Same walk as the overload above, but the exclusion list is passed down to every
		/// recursive call.
		/// </summary>
		public static bool IsObjectDifferentExcludeNonSchema(this ISyncPairObject obj, params PropertyInfo[] excludeProperties)
		{
			if (obj.Status == CompareStatuses.Match)
				return false;

			if (obj.Status == CompareStatuses.Missing || obj.Status == CompareStatuses.Added)
				return true;

			if (IsObjectDifferentByPropertiesExclude(obj, excludeProperties))
				return true;

			foreach (ISyncPairObject ch in obj.GetChildren(0))
			{
				if (IsDifferent(ch.Status))
				{
					if (!ch.Type.Index.ContainsBitMask(ObjTypes.ExtendedProperty, ObjectType.SchemaObjects))
					{
						if (IsObjectDifferentExcludeNonSchema(ch, excludeProperties))
							return true;
					}
				}
			}

			if (obj.Type.Index.ContainsBitMask(ObjTypes.Key))
			{
				var referencedIndex = obj.FindObject(obj.Source.ResolveLevels(obj.Source.Properties.GetProperty(MSSQL.Interfaces.ObjProperty.Infos.ReferencedIndex).Value));
				return IsObjectDifferentExcludeNonSchema(referencedIndex, excludeProperties);
			}

			return false;
		}

		public static bool IsPropertyExists(IModelObject obj, PropertyInfo property)
		{
			return obj.Properties.Contains(property);
		}

		/// <summary>
		/// Passes false as the second argument to the model's two-argument ResolveLevels.
		/// </summary>
		public static SearchLevels<string> ResolveLevels(this IModel model, SearchLevels levels)
		{
			return model.ResolveLevels(levels, false);
		}

		/// <summary>
		/// Chains link to levels, then to string levels, then to the trimming overload below.
		/// </summary>
		public static SearchLevels<string> ResolveDatabaseObject(this IModel model, int link)
		{
			var levels = model.ResolveLink(link);
			return model.ResolveDatabaseObject(levels);
		}

		public static SearchLevels<string> ResolveDatabaseObject(this IModel model, SearchLevels searchLevels)
		{
			var levels = model.ResolveLevels(searchLevels);
			return model.ResolveDatabaseObject(levels);
		}

		/// <summary>
		/// Works on a clone so the caller's path is not trimmed. The loop skips the last level: if
		/// any earlier level is a permission-group type, levels are removed until ObjectLevel is 5,
		/// e.g. ObjectLevel 7 loses two levels.
		/// </summary>
		public static SearchLevels<string> ResolveDatabaseObject(this IModel model, SearchLevels<string> objectLevels)
		{
			objectLevels = objectLevels.Clone();

			for (int i = 0; i < objectLevels.Count - 1; i++)
			{
				if (objectLevels[i].TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
				{
					while (objectLevels.ObjectLevel > 5)
						objectLevels.RemoveLastLevel();

					return objectLevels;
				}
			}

			// Paths starting deeper than tree level 4 cannot be cut back to a database object, so
			// they throw.
			if (objectLevels.BeginTreeLevel > 4)
				throw new Exception($"Cannot resolve database object: {objectLevels}");

			while (objectLevels.ObjectLevel > 4)
				objectLevels.RemoveLastLevel();

			// After trimming to ObjectLevel 4, a permission-group last level is replaced by its
			// owner.
			if (objectLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
			{
				objectLevels = model.ResolveOwner(objectLevels);
			}

			return objectLevels;
		}

		/// <summary>
		/// Same rules as the IModel overload, but the owner is looked up in the pair model's target
		/// side.
		/// </summary>
		public static SearchLevels<string> ResolveDatabaseObject(this ISyncPairModel model, SearchLevels<string> objectLevels)
		{
			objectLevels = objectLevels.Clone();

			for (int i = 0; i < objectLevels.Count - 1; i++)
			{
				if (objectLevels[i].TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
				{
					while (objectLevels.ObjectLevel > 5)
						objectLevels.RemoveLastLevel();

					return objectLevels;
				}
			}

			if (objectLevels.BeginTreeLevel > 4)
				throw new Exception($"Cannot resolve database object: {objectLevels}");

			while (objectLevels.ObjectLevel > 4)
				objectLevels.RemoveLastLevel();

			if (objectLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
			{
				objectLevels = model.ResolveOwner(objectLevels);
			}

			return objectLevels;
		}

		/// <summary>
		/// Trims the result of GetSearchLevels directly without cloning, and never swaps in an
		/// owner at the end.
		/// </summary>
		public static SearchLevels<string> ResolveDatabaseObject(this ISyncPairObject obj)
		{
			SearchLevels<string> objectLevels = obj.GetSearchLevels();

			for (int i = 0; i < objectLevels.Count - 1; i++)
			{
				if (objectLevels[i].TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
				{
					while (objectLevels.ObjectLevel > 5)
						objectLevels.RemoveLastLevel();

					return objectLevels;
				}
			}

			if (objectLevels.BeginTreeLevel > 4)
				throw new Exception($"Cannot resolve database object: {objectLevels}");

			while (objectLevels.ObjectLevel > 4)
				objectLevels.RemoveLastLevel();

			return objectLevels;
		}

		public static SearchLevels<string> GetObjectOwner(SearchLevels<string> objectLevels)
		{
			// Walks upward one parent at a time and returns the nearest ancestor path whose last
			// level is a permission-group type, or null once Count reaches 0.
			for (SearchLevels<string> parentLevels = objectLevels.GetParentLevels(); parentLevels.Count > 0; parentLevels = parentLevels.GetParentLevels())
			{
				if (parentLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
					return parentLevels;
			}

			return null;
		}

		public static SearchLevels<string> ResolveOwner(this IModel model, SearchLevels<string> ownerLevels)
		{
			// The divisor is cast through object, so a divisor of any other type makes the cast
			// throw.
			return ResolveOwner<IModelObject>((TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)(object)model.Divisor, ownerLevels, model.GetObject);
		}

		public static SearchLevels<string> ResolveOwner(this ISyncPairModel model, SearchLevels<string> ownerLevels)
		{
			// Uses FindObjectIfExists, so a missing owner yields the built path rather than an
			// exception.
			return ResolveOwner<ISyncPairObject>((TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>)(object)model.Target.Divisor, ownerLevels, model.FindObjectIfExists);
		}

		private static SearchLevels<string> ResolveOwner<T>(TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> divisor, SearchLevels<string> ownerLevels, FindObjectDelegate<T> method)
			where T : IModelCommonObject
		{
			// Precondition: the last level must be a permission-group type.
			if (!ownerLevels.LastLevel.TypeIndex.ContainsBitMask(ObjTypeGroup.Infos.Permission))
				throw new Exception("Invalid logical branch");

			// Chooses ObjTypes.Schema when the Divisors.Conditions.All.More9 condition holds for
			// the divisor, otherwise ObjTypes.DatabasePrincipal.
			int ownerTypeIndex = (Divisors.Conditions.All.More9.IsTrue(divisor) ? ObjTypes.Schema : ObjTypes.DatabasePrincipal);

			// Copies every level except the last, then re-adds the last level's Index with the
			// owner type. Only the type of the final level changes, e.g. [A, B(permission)]
			// becomes [A, B as Schema].
			SearchLevels<string> levels = new SearchLevels<string>(ownerLevels.Count, ownerLevels.BeginTreeLevel);
			for (int i = 0; i < ownerLevels.Count - 1; i++)
				levels.Add(ownerLevels[i]);

			levels.Add(ownerLevels.LastLevel.Index, ownerTypeIndex);

			T target = method(levels);
			// The found object's own path can differ from the built one; when nothing is found,
			// the built path is returned.
			return (object.ReferenceEquals(target, null) ? levels : target.GetSearchLevels());
		}

		public static IModelObject ResolveIndexObject(this IModelObject index)
		{
			if (index.TypeIndex.ContainsBitMask(ObjTypes.Index))
			{
				// Only an index that also passes ContainsBitMask(6, 9) is replaced, by the object
				// its DependedKey property names; all other objects come back unchanged.
				if (index.TypeIndex.ContainsBitMask(6, 9))
				{
					index = index.FindObject(index.Properties.GetProperty(MSSQL.Interfaces.ObjProperty.Infos.DependedKey).Value);
				}
			}

			return index;
		}

		public static IModelObject GetRefObjectIfExists(this IModelObject obj, PropertyInfo<SearchLevels> prop)
		{
			// A null object, or a property that is absent or null, gives null instead of a lookup.
			if (object.ReferenceEquals(obj, null))
				return null;

			IPropertyValue<SearchLevels> val;
			if (obj.Properties.TryGetNotNullProperty<SearchLevels>(prop, out val))
				return obj.FindObject(val.Value);

			return null;
		}

		public static IModelObject GetRefObjectIfExists(this IModelObject obj, SearchLevels levels)
		{
			if (object.ReferenceEquals(obj, null))
				return null;

			if (object.ReferenceEquals(levels, null))
				return null;

			return obj.FindObject(levels);
		}

		public static ISyncPairObject FindObject(this ISyncPairModel model, SearchLevels<string> levels)
		{
			ISyncPairObject target = model.FindObjectIfExists(levels);
			// Turns the null from FindObjectIfExists into an ObjectNotFoundException carrying the
			// path.
			if (object.ReferenceEquals(target, null))
				throw new ObjectNotFoundException(levels);

			return target;
		}

		public static ISyncPairObject FindObjectIfExists(this ISyncPairModel model, SearchLevels<string> levels)
		{
			// Every exception thrown by the lookup, whatever its cause, becomes null.
			try
			{
				return model.FindObject(levels);
			}
			catch
			{
				return null;
			}
		}


		/// <summary>
		/// Returns the stored path itself without resolving it to an object.
		/// </summary>
		public static SearchLevels GetRefFieldIfExists(this IModelObject obj, PropertyInfo<SearchLevels> prop)
		{
			if (object.ReferenceEquals(obj, null))
				return null;

			IPropertyValue<SearchLevels> val;
			if (obj.Properties.TryGetNotNullProperty(prop, out val))
				return val.Value;

			return null;
		}

		public static bool IsEncrypted(this IModelObject obj)
		{
			IPropertyValue<bool> val;
			// An absent or null Encrypted property counts as not encrypted.
			return (obj.Properties.TryGetNotNullProperty<bool>(MSSQL.Interfaces.ObjProperty.Infos.Encrypted, out val) && val.Value);
		}

		/// <summary>
		/// Lazy iterator: Depends.Above is read only when enumerated, and broken dependencies are
		/// left out.
		/// </summary>
		public static IEnumerable<Common.Interfaces.Model.Dependencies.Depend> GetDependsAboveSafe(this IModelObject obj)
		{
			foreach(var _depend in obj.Depends.Above)
			{
				if(!_depend.Type.IsBroken)
				{
					yield return _depend;
				}
			}
		}

		/// <summary>
		/// Same filtering as GetDependsAboveSafe, applied to Depends.Under.
		/// </summary>
		public static IEnumerable<Common.Interfaces.Model.Dependencies.Depend> GetDependsUnderSafe(this IModelObject obj)
		{
			foreach (var _depend in obj.Depends.Under)
			{
				if (!_depend.Type.IsBroken)
				{
					yield return _depend;
				}
			}
		}

		/// <summary>
		/// Shared shape of model.GetObject and FindObjectIfExists, so ResolveOwner&lt;T&gt; can use
		/// either; it treats a null result as not found.
		/// </summary>
		private delegate T FindObjectDelegate<out T>(SearchLevels<string> levels) where T : IModelCommonObject;
	}



}
