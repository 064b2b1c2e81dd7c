/*
 * Values equal CounterOrder's, so each verdict casts to its counter position; for example, Malware
 * is 2.
 */
namespace CALVIVAN.Application.Models
{
	public enum UiFinalVerdict
	{
		Clean = CounterOrder.Clean,
		Malware = CounterOrder.Malware,
		Unknown = CounterOrder.Unknown,
        NotAnalyzed = CounterOrder.NotAnalyzed,
		InProgress = CounterOrder.InProgress
    }
}
