/*
 * Creates a new counter for each CounterOrder value, and a fresh instance is returned on every
 * call. Any value without a case throws ArgumentOutOfRangeException instead of falling back to a
 * default counter.
 */
using System;

namespace CALVIVAN.Application.Models
{
	public class ScanCounterFactory : IScanCounterFactory
	{
		public IScanCounter CreateCounterByCounterOrder(CounterOrder counterOrder)
		{
			switch (counterOrder)
			{
				case CounterOrder.Clean:
					return new CleanCounter();
				case CounterOrder.Computer:
					return new ComputersCounter();				
				case CounterOrder.InProgress:
					return new InProgressCounter();
				case CounterOrder.Malware:
					return new MalwareCounter();
				case CounterOrder.NotAnalyzed:
					return new NotAnalyzedCounter();
				case CounterOrder.Unknown:
					return new UnknownCounter();
				default:
					throw new ArgumentOutOfRangeException("counterOrder");
			}
		}
	}
}
