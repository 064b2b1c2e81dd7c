/*
 * Builds a counter for a given CounterOrder position.
 */
namespace CALVIVAN.Application.Models
{
	public interface IScanCounterFactory
	{
		IScanCounter CreateCounterByCounterOrder(CounterOrder counterOrder);
	}
}
