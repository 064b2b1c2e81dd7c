/*
 * Per-category count changes, plus a count of new unknown files.
 */
namespace CALVIVAN.Application.Models
{
	public interface IScanCounterDiff
	{
		int CleanDiff { get; set; }

		int MalwareDiff { get; set; }

		int UnknownDiff { get; set; }

		int NotAnalyzedDiff { get; set; }

		int InProgressDiff { get; set; }

		int NewUnknownFilesCount { get; set; }
	}
}
