// Stand-in for the host: options (Quest.Schema.Common.Interfaces.Options) and the option keys the
// module reads: Quest.Schema.Common.Interfaces.CommonOptions.Model.Sync and
// Quest.Schema.MSSQL.Interfaces.Options.Model.Sync/Compare (plus the snapshot header key). A key
// holds its default, which is what a plain sync of everything that differs uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quest.Schema.Common.Interfaces.Options;

namespace Quest.Schema.Common.Interfaces.Options
{
	public abstract class OptionInfo
	{
		protected OptionInfo(string name)
		{
			Name = name;
		}

		/// <summary>The key's group and name, for example "Sync.IgnoreLosingData".</summary>
		public string Name { get; }

		internal abstract object Parse(string text);
	}

	public sealed class OptionInfo<T> : OptionInfo
	{
		public OptionInfo(string name, T defaultValue) : base(name)
		{
			DefaultValue = defaultValue;
		}

		public T DefaultValue { get; }

		internal override object Parse(string text) =>
			typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true) : Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>Option values; a key that was never set gives its default.</summary>
	public sealed class OptionsStorage
	{
		private static readonly Lazy<Dictionary<string, OptionInfo>> ms_keys = new Lazy<Dictionary<string, OptionInfo>>(() =>
			typeof(OptionInfo).Assembly.GetTypes()
				.SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
				.Where(f => typeof(OptionInfo).IsAssignableFrom(f.FieldType))
				.Select(f => (OptionInfo)f.GetValue(null))
				.ToDictionary(o => o.Name, StringComparer.OrdinalIgnoreCase));

		private readonly Dictionary<OptionInfo, object> m_values = new Dictionary<OptionInfo, object>();

		public T Get<T>(OptionInfo<T> option) => m_values.TryGetValue(option, out object value) ? (T)value : option.DefaultValue;

		public void Set<T>(OptionInfo<T> option, T value)
		{
			m_values[option] = value;
		}

		/// <summary>Sets the key of the given name from its text, as in "Sync.IgnoreLosingData=true".</summary>
		public void SetValue(string name, string text)
		{
			if (!ms_keys.Value.TryGetValue(name, out OptionInfo option))
			{
				throw new ArgumentException("Unknown option " + name);
			}
			m_values[option] = option.Parse(text);
		}

		public OptionsStorage Clone()
		{
			var clone = new OptionsStorage();
			clone.Apply(this);
			return clone;
		}

		/// <summary>The values set in the other storage override the ones here.</summary>
		public void Apply(OptionsStorage other)
		{
			if (other == null)
			{
				return;
			}
			foreach (var value in other.m_values)
			{
				m_values[value.Key] = value.Value;
			}
		}
	}

	/// <summary>
	/// What a column that turns NOT NULL gets for the NULLs it holds. The table rebuild and the
	/// column worker name the same three choices differently.
	/// </summary>
	public enum NullToNotNullValueStrategies
	{
		/// <summary>Alter in place; the alter fails if NULLs are there.</summary>
		DoNothingAndRaiseError,
		Corrective = DoNothingAndRaiseError,
		/// <summary>Rebuild with the column's default or constant when it has one.</summary>
		AssignDefaultConstantAndRaiseWarning,
		Default = AssignDefaultConstantAndRaiseWarning,
		/// <summary>Always rebuild and fill NULLs with a default.</summary>
		AlwaysAssignDefaultConstant,
		Drop = AlwaysAssignDefaultConstant,
	}
}

namespace Quest.Schema.Common.Interfaces
{
	public static class CommonOptions
	{
		public static class Model
		{
			public static class Sync
			{
				/// <summary>The selection also takes what its objects depend on, not only their children and bindings.</summary>
				public static readonly OptionInfo<bool> IncludeDependentObjects = new OptionInfo<bool>("Sync.IncludeDependentObjects", true);
				public static readonly OptionInfo<bool> PrintScriptHeader = new OptionInfo<bool>("Sync.PrintScriptHeader", true);
				public static readonly OptionInfo<string> ScriptHeaderProductName = new OptionInfo<string>("Sync.ScriptHeaderProductName", string.Empty);
			}
		}
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	public static class Options
	{
		public static class Model
		{
			public static class Sync
			{
				public static readonly OptionInfo<bool> AddSetSessionOptions = new OptionInfo<bool>("Sync.AddSetSessionOptions", true);
				public static readonly OptionInfo<bool> AddTransactionAndErrorChecks = new OptionInfo<bool>("Sync.AddTransactionAndErrorChecks", true);
				public static readonly OptionInfo<bool> AllowCreateSecurityObjects = new OptionInfo<bool>("Sync.AllowCreateSecurityObjects", false);
				public static readonly OptionInfo<bool> AllowStubEncryptedObjects = new OptionInfo<bool>("Sync.AllowStubEncryptedObjects", false);
				public static readonly OptionInfo<bool> ExcludeExtendedProperties = new OptionInfo<bool>("Sync.ExcludeExtendedProperties", false);
				public static readonly OptionInfo<bool> ExcludePermissions = new OptionInfo<bool>("Sync.ExcludePermissions", false);
				public static readonly OptionInfo<bool> IgnoreLosingData = new OptionInfo<bool>("Sync.IgnoreLosingData", false);
				public static readonly OptionInfo<NullToNotNullValueStrategies> NullToNotNullValueStrategy = new OptionInfo<NullToNotNullValueStrategies>("Sync.NullToNotNullValueStrategy", NullToNotNullValueStrategies.DoNothingAndRaiseError);
			}

			public static class Compare
			{
				public static readonly OptionInfo<bool> IgnoreCollation = new OptionInfo<bool>("Compare.IgnoreCollation", false);
				public static readonly OptionInfo<bool> IgnoreColumnOrder = new OptionInfo<bool>("Compare.IgnoreColumnOrder", false);
				public static readonly OptionInfo<bool> IgnoreDataspaces = new OptionInfo<bool>("Compare.IgnoreDataspaces", false);
				public static readonly OptionInfo<bool> IgnoreExtendedProperties = new OptionInfo<bool>("Compare.IgnoreExtendedProperties", false);
				public static readonly OptionInfo<bool> IgnorePartitions = new OptionInfo<bool>("Compare.IgnorePartitions", false);
				public static readonly OptionInfo<bool> IgnorePermissions = new OptionInfo<bool>("Compare.IgnorePermissions", false);
				public static readonly OptionInfo<bool> IgnoreSequenceCurrentValue = new OptionInfo<bool>("Compare.IgnoreSequenceCurrentValue", false);
				public static readonly OptionInfo<bool> IgnoreSystemConstraintNames = new OptionInfo<bool>("Compare.IgnoreSystemConstraintNames", false);
			}
		}

		public static class Snapshot
		{
			public static class Header
			{
				/// <summary>Model metadata: the federation member the target database was read from, if any.</summary>
				public static readonly OptionInfo<FederationMemberConnect> FederationMemberConnect = new OptionInfo<FederationMemberConnect>("Header.FederationMemberConnect", null);
			}
		}
	}

	/// <summary>The federation member a database belongs to: USE FEDERATION must come before the script.</summary>
	public sealed class FederationMemberConnect
	{
		public FederationMemberConnect(string federationName, string distributionName, string value)
		{
			FederationName = federationName;
			DistributionName = distributionName;
			Value = value;
		}

		public string FederationName { get; }
		public string DistributionName { get; }
		public string Value { get; }

		public string GetUseFederation() =>
			"USE FEDERATION " + Quest.Shared.MSSQL.Helper.SQLServerHelper.BrackedName.GetName(FederationName) +
			" (" + Quest.Shared.MSSQL.Helper.SQLServerHelper.BrackedName.GetName(DistributionName) + " = " + Value + ") WITH RESET, FILTERING = OFF";
	}
}
