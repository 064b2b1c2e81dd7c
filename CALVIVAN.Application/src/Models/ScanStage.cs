/*
 * Stages of a per-machine scan, each with display text taken from its Display attribute. The 18
 * members have implicit values 0 to 17 by position, so inserting a member shifts the value of
 * every member after it.
 */
using System.ComponentModel.DataAnnotations;

namespace CALVIVAN.Application.Models
{
	public enum ScanStage
	{
		/// <summary>
		/// Unknown is 0, so a default ScanStage is Unknown.
		/// </summary>
		[Display(Description = "Unknown")]
		Unknown,
		[Display(Description = "Pending")]
		Pending,
		[Display(Description = "Connecting")]
		Connecting,
		[Display(Description = "Copying scanner")]
		CopyingScanner,
		[Display(Description = "Configuring scanner")]
		ConfiguringScanner,
		[Display(Description = "Starting scanner")]
		StartingScanner,
		[Display(Description = "Scan in progress")]
		ScanInProgress,
		[Display(Description = "Scan completed")]
		ScanCompleted,
		[Display(Description = "Scan failed")]
		ScanFailed,
		[Display(Description = "Obtaining scan results")]
		ScanResultsObtaning,
		[Display(Description = "Scan results obtained")]
		ScanResultsObtaned,
		[Display(Description = "Processing scan results")]
		ScanResultsProcessing,
		[Display(Description = "Descent scan operation completed for machine")]
		DescentOperationCompleted,
		[Display(Description = "Operation failed")]
		OperationFailed,
		[Display(Description = "Operation cancelled")]
		OperationCanceled,
		[Display(Description = "Operation completed")]
		OperationCompleted,
		[Display(Description = "Remote operation completed")]
		RemoteOperationCompleted,
		[Display(Description = "Operation cancelling")]
		OperationCancelling,
	}
}
