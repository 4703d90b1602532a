/*
 * Checks type conversion lookups in ConvertMap for a given server version.
 */
using System;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.MSSQL.Interfaces;
using Quest.Schema.MSSQL.Sync.Workers.Sync.SqlTypeConvert;
using Quest.Shared.MSSQL.Types;
using Xunit;

namespace Sync.Tests.Rules
{
	public class ConvertMapTests
	{
		/// <summary>
		/// Server builds a version and edition divisor from a major version, with the minor version
		/// set to 0 and the edition set to Enterprise.
		/// </summary>
		static TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>> Server(int major) =>
			new TwoPartDivisor<IntervalDivisor<Version>, ArrayDivisor<ServerEngineEditions>>(
				new IntervalDivisor<Version>(new Version(major, 0)), new ArrayDivisor<ServerEngineEditions>(ServerEngineEditions.Enterprise));

		[Fact]
		public void CharToMoneyIsExplicitOnVersion8AndImplicitLater_UnlistedPairIsNotAllowed()
		{
			// char to money is Explicit for a server at version 8 and Implicit at version 10.
			Assert.Equal(ConvertType.Explicit, ConvertMap.GetConvertType(Server(8), NativeTypes.char_, NativeTypes.money));
			Assert.Equal(ConvertType.Implicit, ConvertMap.GetConvertType(Server(10), NativeTypes.char_, NativeTypes.money));
			// The pair from ClrType to int_ gives NotAllowed.
			Assert.Equal(ConvertType.NotAllowed, ConvertMap.GetConvertType(Server(10), NativeTypes.ClrType, NativeTypes.int_));
		}
	}
}
