// Stand-in for the host: the divisor, which tells the server version and engine edition a model
// was read from (Quest.Schema.Common.Interfaces, Quest.Schema.MSSQL.Interfaces).
using System.Collections.Generic;
using System.Linq;

namespace Quest.Schema.Common.Interfaces
{
	public abstract class Divisor
	{
	}

	/// <summary>A divisor of one value, the server version for MSSQL.</summary>
	public class IntervalDivisor<T> : Divisor
	{
		public IntervalDivisor(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}

	/// <summary>A divisor of a set of values, the engine editions for MSSQL.</summary>
	public class ArrayDivisor<T> : Divisor
	{
		public ArrayDivisor(params T[] values)
		{
			Values = values.ToList();
		}

		public IReadOnlyList<T> Values { get; }
	}

	public class TwoPartDivisor<TFirst, TSecond> : Divisor
	{
		public TwoPartDivisor(TFirst first, TSecond second)
		{
			First = first;
			Second = second;
		}

		public TFirst First { get; }
		public TSecond Second { get; }
	}
}

namespace Quest.Schema.MSSQL.Interfaces
{
	public enum ServerEngineEditions
	{
		Personal = 1,
		Standard = 2,
		Enterprise = 3,
		Express = 4,
		SqlAzure = 5,
	}
}
