/*
 * Success is positive, NoData is zero, and failures are negative.
 */
namespace CALVIVAN.Application.Services
{
	public enum BuildReportResultCode
	{
		Success = 1,
		NoData = 0,
		ReportNotFound = -1,
		CannotOpenFile = -2
    }
}
