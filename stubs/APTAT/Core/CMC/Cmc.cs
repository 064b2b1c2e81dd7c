// Stand-in for the maker's engine library (APTAT.Core.CMC): the statistics request enums. Statistics are not sent
// anywhere in this build.
namespace APTAT.Core.CMC
{
	public interface IRequest
	{
	}

	public enum DiscoveryStatus { OK, Failed, Cancelled }

	public enum EmailAction { Added, Changed }

	public enum ETargetsDiscovererTypeRequest { FromXml, FromCsv, ActiveDirectory, PreviousScans, IpAddresses }

	public enum ReportAction { Save, Print }

	public enum ReportKind { Executive, PerDevice, PerProgram }

	public enum ScanStatus { Success, Failed, Cancelled }

	public enum ScanTriggerType { Manual, Scheduled }

	public enum ScanType { QuickScan, FullScan, CustomScan }
}
