// Stand-in for the host: the module shell the host loads and runs (Quest.Schema.Common.OnionMechanism
// .Modules), the container the host hands over (Quest.Schema.Common.Interfaces.OnionMechanism), the
// layers of actions a run returns and their plain printing (Quest.Schema.Common.Interfaces.Actions
// .Layers), and the progress callback (Quest.Shared.Processing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Layers;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.OnionMechanism.Modules;
using Quest.Shared;
using Quest.Shared.Processing;

namespace Quest.Shared.Processing
{
	public interface ICanceling
	{
		bool IsAborted { get; }
	}

	public interface ICallBack : ICanceling
	{
		void SendPercentCallBack(int percent);
		void EndProcess();
	}

	/// <summary>The callback used when the host gives none: it reports nowhere and never aborts.</summary>
	public sealed class CallBack : ICallBack
	{
		public bool IsAborted => false;

		public void SendPercentCallBack(int percent)
		{
		}

		public void EndProcess()
		{
		}

		public static void InitCallBack(ref ICallBack callback)
		{
			callback = callback ?? new CallBack();
		}
	}
}

namespace Quest.Schema.Common.Interfaces.OnionMechanism
{
	public sealed class OnionInfo
	{
		public OnionInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public static class OnionInfos
	{
		public static readonly OnionInfo Divisor = new OnionInfo("Divisor");
		public static readonly OnionInfo PairModel = new OnionInfo("PairModel");
		public static readonly OnionInfo SelectedObjects = new OnionInfo("SelectedObjects");
	}

	/// <summary>What the host hands a module: values by kind.</summary>
	public sealed class OnionContainer
	{
		private readonly Dictionary<OnionInfo, object> m_values = new Dictionary<OnionInfo, object>();

		public void SetValue(OnionInfo info, object value)
		{
			m_values[info] = value;
		}

		/// <summary>The value of the kind, or null when the host gave none.</summary>
		public T GetHigherValue<T>(OnionInfo info) where T : class => m_values.TryGetValue(info, out object value) ? (T)value : null;
	}
}

namespace Quest.Schema.Common.Interfaces.Actions.Layers
{
	/// <summary>The actions one module made, in their final order.</summary>
	public sealed class ActionLayer
	{
		public ActionLayer(ModuleInfo module, IEnumerable<ModelAction> actions)
		{
			Module = module;
			Actions = actions.ToList();
		}

		public ModuleInfo Module { get; }
		public IReadOnlyList<ModelAction> Actions { get; }
	}

	public sealed class LayerList : List<ActionLayer>
	{
	}

	/// <summary>
	/// Writes each action as one plain line (kind, object path, properties set, text), its
	/// messages and its nested actions indented below it.
	/// </summary>
	public static class ActionPrinter
	{
		public static void Print(LayerList layers, TextWriter writer)
		{
			foreach (ModelAction action in layers.SelectMany(l => l.Actions))
			{
				Print(action, writer, string.Empty);
			}
		}

		private static void Print(ModelAction action, TextWriter writer, string indent)
		{
			writer.WriteLine(indent + action);
			foreach (var message in action.Messages)
			{
				writer.WriteLine(indent + "  ! " + message);
			}
			foreach (ModelAction subAction in action.SubActions)
			{
				Print(subAction, writer, indent + "  ");
			}
		}
	}
}

namespace Quest.Schema.Common.OnionMechanism.Modules
{
	public sealed class ModuleInfo
	{
		public ModuleInfo(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	public static class ModuleInfos
	{
		public static readonly ModuleInfo Synchronizer = new ModuleInfo("Synchronizer");
	}

	[Flags]
	public enum ModuleConfigurations
	{
		AutomaticOptimization = 1,
		AutomaticUnload = 2,
	}

	/// <summary>A module that records its work as actions in an action manager the shell makes for each run.</summary>
	public abstract class ModuleWithActionManager
	{
		protected ModuleWithActionManager(ProviderPlatforms platform, ModuleConfigurations configurations)
		{
			Platform = platform;
			Configurations = configurations;
		}

		public abstract ModuleInfo Info { get; }
		public ProviderPlatforms Platform { get; }
		public ModuleConfigurations Configurations { get; }

		/// <summary>The module's own options, set by the host before a run.</summary>
		public OptionsStorage Options { get; } = new OptionsStorage();

		/// <summary>The host's entry: one run over what the container holds.</summary>
		public LayerList Run(ICallBack callback, OnionContainer container) => RunProcess(callback, container, new ActionManager());

		protected abstract LayerList RunProcess(ICallBack callback, OnionContainer container, ActionManager manager);

		protected LayerList GenerateLayers(ActionManager manager) => new LayerList { new ActionLayer(Info, manager.NewActions) };
	}
}
