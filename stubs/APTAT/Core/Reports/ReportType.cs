// Stand-in for the maker's engine library (APTAT.Core.Reports): the report layouts the engine builds.
namespace APTAT.Core.Reports
{
	public enum ReportType
	{
		Executive,
		PerDevice,
		PerProgram,
		ExecutiveWithValkyrie,
		DetailedPerDeviceWithValkyrie,
		DetailedPerProgramWithValkyrie
	}
}
