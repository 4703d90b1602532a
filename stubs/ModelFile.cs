// Stand-in for the host: reading a database's schema into a model. The host reads a live server;
// the stand-in reads a model file, a JSON description of one database (format in README.md,
// section "Model files").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.Common.Interfaces.Model.Dependencies;
using Quest.Schema.Common.Interfaces.ObjectProperties;
using Quest.Schema.Common.Interfaces.Tree.Search;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Shared.MSSQL.Helper;
using Infos = Quest.Schema.MSSQL.Interfaces.ObjProperty.Infos;

namespace Quest.Schema.Common.Model
{
	public static class ModelFile
	{
		/// <summary>Type names a model file may use: the ObjTypes constants and the model's own.</summary>
		static readonly Dictionary<string, int> s_typeNames = typeof(ObjTypes).GetFields().Concat(typeof(ModelTypes).GetFields())
			.Where(f => f.IsLiteral && f.Name != nameof(ObjTypes.Databases) && f.Name != nameof(ObjTypes.Columns))
			.ToDictionary(f => f.Name, f => (int)f.GetValue(null));

		static readonly Dictionary<string, PropertyInfo> s_properties = typeof(Infos).GetFields()
			.Where(f => typeof(PropertyInfo).IsAssignableFrom(f.FieldType))
			.ToDictionary(f => f.Name, f => (PropertyInfo)f.GetValue(null));

		public static DatabaseModel Read(string path)
		{
			using var document = JsonDocument.Parse(File.ReadAllText(path));
			var root = document.RootElement;
			var divisor = new TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>(
				new IntervalDivisor<Version>(Version.Parse(root.GetProperty("version").GetString())),
				new ArrayDivisor<ServerEngineEditions>(Enum.Parse<ServerEngineEditions>(root.GetProperty("edition").GetString())));
			var model = new DatabaseModel(divisor, root.TryGetProperty("server", out var server) ? server.GetString() : "server");
			if (root.TryGetProperty("federation", out var federation))
				model.Metadata.Set(Options.Snapshot.Header.FederationMemberConnect, new FederationMemberConnect(
					federation.GetProperty("name").GetString(), federation.GetProperty("distribution").GetString(), federation.GetProperty("value").GetString()));

			// Objects first, so that properties and dependencies may point at any of them.
			var read = new List<(ModelObject Obj, JsonElement Element)>();
			if (root.TryGetProperty("logins", out var logins))
				foreach (var login in logins.EnumerateArray())
					AddObject(model.Server, login, read);
			AddObject(model.Server, root.GetProperty("database"), read);

			// A server always has its system types: the sys owner holds one per type of the version.
			var database = (ModelObject)model.GetObject(3);
			var sys = (ModelObject)database.GetChildren(ModelTypes.Owner).FirstOrDefault(o => o.Name == "sys") ?? database.Add("sys", ModelTypes.Owner);
			foreach (var descriptor in SQLServerHelper.Types.Descriptors.All.Where(d => d.SinceMajor <= divisor.First.Value.Major).GroupBy(d => d.ScriptName).Select(g => g.First()))
				if (!sys.GetChildren(ObjTypes.Type).Any(t => t.Name == descriptor.ScriptName))
					sys.Add(descriptor.ScriptName, ObjTypes.Type | 128 | 256).Properties.SetProperty(Infos.NativeType, descriptor.Type);

			foreach (var (obj, element) in read)
			{
				if (!element.TryGetProperty("properties", out var properties))
					continue;
				foreach (var property in properties.EnumerateObject())
				{
					if (!s_properties.TryGetValue(property.Name, out var info))
						throw new InvalidDataException($"{obj}: unknown property {property.Name}");
					obj.Properties.SetProperty(info, ReadValue(model, obj, info, property.Value));
				}
			}

			// Every database has the PRIMARY filegroup, and every table a head: its clustered index,
			// else a heap on the default filegroup; an indexed view's head is its clustered index.
			if (!database.GetChildren(ObjTypes.Filegroup).Any())
				database.Add("PRIMARY", ObjTypes.Filegroup).Properties.SetProperty(Infos.IsDefault, true);
			foreach (var (table, _) in read.Where(r => r.Obj.TypeIndex.ContainsBitMask(ObjTypes.Table, ObjTypes.View) && !r.Obj.Properties.Contains(Infos.DataspaceIndex)).ToList())
			{
				var head = table.GetChildren(ObjTypes.Index).FirstOrDefault(i => i.TypeIndex.ContainsBitMask(ObjTypes.Heap) ||
					i.Properties.TryGetNotNullProperty(Infos.IsClustered, out var clustered) && clustered.Value);
				if (head == null && table.TypeIndex.ContainsBitMask(ObjTypes.View))
					continue;
				if (head == null)
				{
					head = table.Add(table.Name, ObjTypes.Heap);
					((ModelObject)head).Properties.SetProperty(Infos.Dataspace, Reference(model, (ModelObject)head, Infos.Dataspace,
						database.GetChildren(ObjTypes.Filegroup).First(f => f.Properties.TryGetNotNullProperty(Infos.IsDefault, out var isDefault) && isDefault.Value).Name));
				}
				table.Properties.SetProperty(Infos.DataspaceIndex, Reference(table, Infos.DataspaceIndex, (ModelObject)head));
			}

			// The index of a primary key or unique constraint names its key, as a server reports it.
			foreach (var (key, _) in read.Where(r => r.Obj.TypeIndex.ContainsBitMask(ObjTypes.Key)))
				if (key.Properties.TryGetNotNullProperty(Infos.ReferencedIndex, out var index))
					((ModelObject)key.FindObject(index.Value)).Properties.SetProperty(Infos.DependedKey, LinkTo(key));

			// A column given only its native type is of the system type of that name.
			foreach (var (obj, _) in read)
				if (obj.Properties.TryGetNotNullProperty(Infos.NativeType, out var nativeType) && !obj.Properties.Contains(Infos.Type))
					obj.Properties.SetProperty(Infos.Type, Reference(obj, Infos.Type, sys.Child(SQLServerHelper.Types.Descriptors.GetDescriptor(nativeType.Value).ScriptName, ObjTypes.Type)));

			if (root.TryGetProperty("depends", out var depends))
				foreach (var depend in depends.EnumerateArray())
					AddDepend(Resolve(model, depend.GetProperty("object").GetString(), true),
						Resolve(model, depend.GetProperty("on").GetString(), false), null);

			// Every schema (on SQL Server 2000 every database principal) has its owner node, the
			// sibling of its name that holds the objects it owns; one the file leaves out is added
			// last, so that paths in the file need not tell it apart.
			foreach (var owner in database.GetChildren(divisor.First.Value.Major <= 8 ? ObjTypes.DatabasePrincipal : ObjTypes.Schema).ToList())
				if (database.Child(owner.Name, ModelTypes.Owner) == null)
					database.Add(owner.Name, ModelTypes.Owner);
			return model;
		}

		static void AddObject(ModelObject parent, JsonElement element, List<(ModelObject, JsonElement)> read)
		{
			var obj = parent.Add(element.GetProperty("name").GetString(), ReadType(element.GetProperty("type").GetString()));
			read.Add((obj, element));
			if (element.TryGetProperty("children", out var children))
				foreach (var child in children.EnumerateArray())
					AddObject(obj, child, read);
		}

		/// <summary>Names of type constants and numbers, joined by '|': "Index|6", "Type|128|512".</summary>
		static int ReadType(string text) => text.Split('|').Select(p => p.Trim()).Aggregate(0, (type, part) => type |
			(s_typeNames.TryGetValue(part, out var value) ? value
			: part.StartsWith("0x") ? int.Parse(part.Substring(2), NumberStyles.HexNumber)
			: int.TryParse(part, out value) ? value
			: throw new InvalidDataException("Unknown type " + part)));

		static object ReadValue(DatabaseModel model, ModelObject obj, PropertyInfo info, JsonElement value)
		{
			var type = info.ValueType;
			if (value.ValueKind == JsonValueKind.Null)
				return null;
			if (type == typeof(SearchLevels))
				return Reference(model, obj, info, value.GetString());
			if (type == typeof(List<SearchLevels>))
				return value.EnumerateArray().Select(v => (SearchLevels)Reference(model, obj, info, v.GetString())).ToList();
			if (type == typeof(List<IndexColumn>))
				return value.EnumerateArray().Select(v => v.GetString()).Select(v => new IndexColumn
				{
					Column = Reference(model, obj, info, v.EndsWith(" DESC") ? v.Substring(0, v.Length - 5) : v),
					SortDirection = v.EndsWith(" DESC") ? SortDirectionTypes.DESC : SortDirectionTypes.ASC,
				}).ToList();
			if (type.IsEnum)
				return Enum.Parse(type, value.GetString());
			if (type == typeof(object))
				return value.ValueKind == JsonValueKind.String ? value.GetString()
					: value.TryGetInt64(out long whole) ? whole : (object)value.GetDecimal();
			return value.Deserialize(type);
		}

		/// <summary>A reference: the other object's path from the database, with its link; the
		/// reference is also a dependency of obj on that object.</summary>
		static SearchLink Reference(DatabaseModel model, ModelObject obj, PropertyInfo info, string path) =>
			Reference(obj, info, Resolve(model, path, true));

		static SearchLink Reference(ModelObject obj, PropertyInfo info, ModelObject target)
		{
			AddDepend(obj, target, info);
			return LinkTo(target);
		}

		static SearchLink LinkTo(ModelObject target)
		{
			var levels = target.GetSearchLevels();
			var relative = levels.Count > 1 ? new SearchLevels<string>(4, levels.Skip(1).ToArray()) : levels;
			return new SearchLink(new DirectLink(target.Link, target.TypeIndex), relative);
		}

		/// <summary>The levels of the object at path in the first model that has it; a path in
		/// neither gives levels that name no object.</summary>
		public static SearchLevels<string> PathLevels(DatabaseModel source, DatabaseModel target, string path) =>
			(Resolve(source, path, false) ?? Resolve(target, path, false))?.GetSearchLevels()
			?? new SearchLevels<string>(4, new SearchLevel<string>(path, 0));

		/// <summary>
		/// Paths are names joined by '/' from the database ("dbo/Orders/Id"), or from the server
		/// with a leading '/' ("/Login1"). A name may carry its type ("dbo:Schema") where names
		/// are shared by objects of several types.
		/// </summary>
		static ModelObject Resolve(DatabaseModel model, string path, bool required)
		{
			var current = path.StartsWith("/") ? model.Server : (ModelObject)model.GetObject(3);
			var matches = new List<ModelObject> { current };
			foreach (var segment in path.TrimStart('/').Split('/'))
			{
				var parts = segment.Split(':');
				matches = current.GetChildren().Cast<ModelObject>().Where(c => DatabaseModel.NameComparer.EqualityComparer.Equals(c.Name, parts[0]) &&
					(parts.Length == 1 || (c.TypeIndex & ObjType.Masks.Type) == (ReadType(parts[1]) & ObjType.Masks.Type))).ToList();
				if (matches.Count > 1)
					throw new InvalidDataException($"Path {path}: several objects are named {parts[0]}; give the type as {parts[0]}:Type");
				current = matches.FirstOrDefault();
				if (current == null)
					break;
			}
			if (current == null && required)
				throw new InvalidDataException("No object at path " + path);
			return current;
		}

		/// <summary>obj depends on on (null: on is missing, the dependency is broken).</summary>
		static void AddDepend(ModelObject obj, ModelObject on, PropertyInfo property)
		{
			bool inside = false;
			for (var parent = obj.Parent; parent != null && !inside; parent = parent.Parent)
				inside = parent == on;
			var type = new DependType(property != null, property?.Index ?? 0, on == null, inside);
			obj.Depends.m_above.Add(new Depend(on == null ? new DirectLink(0, 0) : new DirectLink(on.Link, on.TypeIndex), type));
			on?.Depends.m_under.Add(new Depend(new DirectLink(obj.Link, obj.TypeIndex), type));
		}
	}
}
