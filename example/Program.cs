// The start: does the host's part and no more. It loads two model files, pairs them, fills the
// container, runs the synchronizer module and prints every action in the final order.
using System;
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Layers;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.Model.Pair;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL.Sync;
using Quest.Schema.MSSQL.Sync.SyncLegacy;
using Quest.Shared.Processing;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: SOURCE.json TARGET.json [--select PATH ...] [--option NAME=VALUE ...] [--objects] [--cancel-at PERCENT]");
			return 2;
		}
		var source = ModelFile.Read(args[0]);
		var target = ModelFile.Read(args[1]);
		var module = new SynchronizerModule();
		var callback = new ConsoleCallBack();
		// Compare options are also what the two models were compared with.
		var compareOptions = new OptionsStorage();
		SelectedObjectCollection selection = null;
		bool objectsOnly = false;
		for (int i = 2; i < args.Length; i++)
		{
			switch (args[i])
			{
				case "--select":
					selection = selection ?? new SelectedObjectCollection();
					selection.Add(new SelectedObject(ModelFile.PathLevels(source, target, args[++i])));
					break;
				case "--option":
					string[] option = args[++i].Split('=', 2);
					module.Options.SetValue(option[0], option[1]);
					if (option[0].StartsWith("Compare."))
						compareOptions.SetValue(option[0], option[1]);
					break;
				case "--objects":
					objectsOnly = true;
					break;
				case "--cancel-at":
					callback.CancelAt = int.Parse(args[++i]);
					break;
				default:
					Console.Error.WriteLine("unknown argument " + args[i]);
					return 2;
			}
		}

		var pairModel = new SyncPairModel(source, target, compareOptions);
		if (objectsOnly)
		{
			// Sync.ProcessObjects: the objects a sync would touch, without actions. With no
			// selection, every differing object under the database and its owner nodes, as the
			// module selects them.
			if (selection == null)
			{
				selection = new SelectedObjectCollection();
				var root = pairModel.GetObject(3);
				var owners = root.GetChildren().Where(o => o.Type.Index == ModelTypes.Owner);
				foreach (var obj in root.GetChildren().Concat(owners.SelectMany(o => o.GetChildren())).Prepend(root))
					if (pairModel.GetSyncStatus(obj.GetSearchLevels()) == SyncStatuses.Unique)
						selection.AddManual(obj.GetSearchLevels(), obj.CombinedTypeIndex);
			}
			var sync = new Sync(new ActionManager(), pairModel, module.Options);
			foreach (SelectedObject selected in sync.ProcessObjects(selection, callback) ?? new SelectedObjectCollection())
				Console.WriteLine(selected.Levels.FullName + " " + selected.SelectType);
		}
		else
		{
			var container = new OnionContainer();
			container.SetValue(OnionInfos.Divisor, target.Divisor);
			container.SetValue(OnionInfos.PairModel, pairModel);
			container.SetValue(OnionInfos.SelectedObjects, selection);
			LayerList layers = module.Run(callback, container);
			// The host shows nothing of a cancelled run: its actions are half made.
			if (!callback.IsAborted)
				ActionPrinter.Print(layers, Console.Out);
		}
		if (callback.IsAborted)
			Console.Error.WriteLine("cancelled");
		return 0;
	}

	/// <summary>Progress on the error stream; the user's Cancel comes as --cancel-at PERCENT
	/// (0: before the run starts).</summary>
	sealed class ConsoleCallBack : ICallBack
	{
		int m_percent;

		public int CancelAt { get; set; } = 101;

		public bool IsAborted => m_percent >= CancelAt;

		public void SendPercentCallBack(int percent)
		{
			m_percent = percent;
			Console.Error.WriteLine(percent + "%");
		}

		public void EndProcess() => Console.Error.WriteLine("done");
	}
}
