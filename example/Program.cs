// The start: does the host's part and no more. It loads two model files, pairs them, fills the
// container, runs the synchronizer module and prints every action in the final order.
using System;
using System.Collections.Generic;
using Quest.Schema.Common.Interfaces.Actions;
using Quest.Schema.Common.Interfaces.Actions.Layers;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL.Sync;
using Quest.Schema.MSSQL.Sync.SyncLegacy;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: SOURCE.json TARGET.json [--select PATH ...] [--option NAME=VALUE ...] [--objects]");
			return 2;
		}
		var source = ModelFile.Read(args[0]);
		var target = ModelFile.Read(args[1]);
		var module = new SynchronizerModule();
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
				default:
					Console.Error.WriteLine("unknown argument " + args[i]);
					return 2;
			}
		}

		var pairModel = new SyncPairModel(source, target, compareOptions);
		if (objectsOnly)
		{
			// Sync.ProcessObjects: the objects a sync would touch, without actions.
			selection = selection ?? new SelectedObjectCollection { new SelectedObject(pairModel.GetObject(3).GetSearchLevels()) };
			var sync = new Sync(new ActionManager(), pairModel, module.Options);
			foreach (SelectedObject selected in sync.ProcessObjects(selection, null))
				Console.WriteLine(selected.Levels.FullName + " " + selected.SelectType);
			return 0;
		}

		var container = new OnionContainer();
		container.SetValue(OnionInfos.Divisor, target.Divisor);
		container.SetValue(OnionInfos.PairModel, pairModel);
		container.SetValue(OnionInfos.SelectedObjects, selection);
		ActionPrinter.Print(module.Run(null, container), Console.Out);
		return 0;
	}
}
