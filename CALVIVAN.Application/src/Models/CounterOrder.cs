/*
 * Fixed counter positions 0 to 5; UiFinalVerdict reuses every position except Computer.
 */
namespace CALVIVAN.Application.Models
{
	public enum CounterOrder
	{
		Computer = 0,
		Clean = 1,
		Malware = 2,
		Unknown = 3,
		NotAnalyzed = 4,
		InProgress = 5
	}
}
