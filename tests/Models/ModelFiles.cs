using System.IO;
using System.Runtime.CompilerServices;
using Quest.Schema.Common.Model;
using Quest.Schema.Common.Model.Pair;

namespace Sync.Tests.Models
{
	/// <summary>The model files beside this source file, read and paired by the host stand-in.</summary>
	static class ModelFiles
	{
		public static DatabaseModel Read(string name) => ModelFile.Read(Path.Combine(Folder(), name));

		public static SyncPairModel Shop() => new SyncPairModel(Read("shop-source.json"), Read("shop-target.json"));

		static string Folder([CallerFilePath] string here = "") => Path.GetDirectoryName(here);
	}
}
