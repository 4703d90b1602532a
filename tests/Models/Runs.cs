using System;
using System.IO;
using System.Linq;
using Quest.Schema.Common.Interfaces.Actions.Layers;
using Quest.Schema.Common.Interfaces.Compare;
using Quest.Schema.Common.Interfaces.OnionMechanism;
using Quest.Schema.Common.Interfaces.Options;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;
using Quest.Schema.MSSQL.Sync;
using Quest.Shared.Processing;

namespace Sync.Tests.Models
{
	/// <summary>Runs the module as the host does, on two model files beside ModelFiles.</summary>
	static class Runs
	{
		/// <summary>The printed actions, one line each (nested ones indented); options as "Name=Value"
		/// (Compare.* ones are also what the models were compared with),
		/// selected objects as "select:PATH".</summary>
		public static string[] Sync(string source, string target, params string[] options) => Sync(null, source, target, options);

		public static string[] Sync(ICallBack callback, string source, string target, params string[] options)
		{
			DatabaseModel sourceModel = ModelFiles.Read(source), targetModel = ModelFiles.Read(target);
			var module = new SynchronizerModule();
			var compareOptions = new OptionsStorage();
			SelectedObjectCollection selection = null;
			foreach (string option in options)
			{
				if (option.StartsWith("select:"))
				{
					selection = selection ?? new SelectedObjectCollection();
					selection.Add(new SelectedObject(ModelFile.PathLevels(sourceModel, targetModel, option.Substring(7))));
					continue;
				}
				string[] nameValue = option.Split('=', 2);
				module.Options.SetValue(nameValue[0], nameValue[1]);
				if (nameValue[0].StartsWith("Compare."))
					compareOptions.SetValue(nameValue[0], nameValue[1]);
			}
			var container = new OnionContainer();
			container.SetValue(OnionInfos.Divisor, targetModel.Divisor);
			container.SetValue(OnionInfos.PairModel, new SyncPairModel(sourceModel, targetModel, compareOptions));
			container.SetValue(OnionInfos.SelectedObjects, selection);
			var writer = new StringWriter();
			ActionPrinter.Print(module.Run(callback, container), writer);
			return writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>The index of the first line that starts with the text (after any indent); -1 when none.</summary>
		public static int IndexOf(this string[] lines, string start) =>
			Array.FindIndex(lines, l => l.TrimStart().StartsWith(start));
	}
}
