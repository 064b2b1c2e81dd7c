// Stand-in for the maker's engine library (APTAT.Core.CMC.Request): the statistics requests the program fills in.
namespace APTAT.Core.CMC.Request
{
	public interface IApplicationClosedRequest : IRequest
	{
	}

	public interface IApplicationLaunchedRequest : IRequest
	{
	}

	public interface IAutoDiscoveryFinishedRequest : IRequest
	{
		int CountOfPotentiallyScanableDiscoveredComputers { get; set; }
		DiscoveryStatus DiscoveryStatus { get; set; }
	}

	public interface IEmailActionRequest : IRequest
	{
		EmailAction EmailAction { get; set; }
	}

	public interface IReportGeneratedRequest : IRequest
	{
		ReportKind ReportKind { get; set; }
	}

	public interface IReportPrintedOrSavedRequest : IRequest
	{
		ReportAction ReportAction { get; set; }
		ReportKind ReportKind { get; set; }
	}

	public interface IScanFinishedRequest : IRequest
	{
		int CountOfFailedScans { get; set; }
		int CountOfMaliciousFiles { get; set; }
		int CountOfSuccessScans { get; set; }
		int CountOfUnknownFiles { get; set; }
		ScanStatus ScanStatus { get; set; }
	}

	public interface IScanStartedRequest : IRequest
	{
		int CountOfScannedComputers { get; set; }
		ETargetsDiscovererTypeRequest ScanTarget { get; set; }
		ScanTriggerType ScanTriggerType { get; set; }
		ScanType ScanType { get; set; }
		int TotalCountOfDiscoveredComputers { get; set; }
	}

	public interface IScanUpdatedRequest : IRequest
	{
		int CountOfNewMaliciousFilesAfterTheScanWasFinished { get; set; }
		int CountOfNewUnknownFilesAfterTheScanWasFinished { get; set; }
	}
}
