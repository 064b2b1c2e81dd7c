/*
 * Only Completed has a display description; ScanStageToOpacityConverter handles every member
 * except Child.
 */
using System.ComponentModel.DataAnnotations;

namespace CALVIVAN.Application.Models
{
	public enum ScanStatusEnum
	{
		Offline,
		InProgress,
		Child,
		Canceled,
		[Display(Description = "Scan completed")]
		Completed,
		Failed,
	}
}
