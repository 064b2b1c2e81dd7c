// Stand-in for the maker's engine library (APTAT.Core.Extensions): small helpers of the engine.
using System;

namespace APTAT.Core.Extensions
{
	internal static class HashExtensions
	{
		/// <summary>Lower-case hex text of a hash.</summary>
		internal static string ToHex(this byte[] hash)
		{
			return Convert.ToHexString(hash).ToLowerInvariant();
		}
	}
}
