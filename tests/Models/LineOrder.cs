using System.Linq;

namespace Sync.Tests.Models
{
	static class LineOrder
	{
		/// <summary>True when a line starts with each text (after any indent), in the order given.</summary>
		public static bool InOrder(this string[] lines, params string[] starts)
		{
			int[] found = starts.Select(s => lines.IndexOf(s)).ToArray();
			return found.All(i => i >= 0) && found.Zip(found.Skip(1), (a, b) => a < b).All(x => x);
		}
	}
}
