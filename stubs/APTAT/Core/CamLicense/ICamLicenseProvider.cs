// Stand-in for the maker's engine library (APTAT.Core.CamLicense): obtaining a free licence from the licence server.
using System.Net;

namespace APTAT.Core.CamLicense
{
	public interface ICamLicenseProvider
	{
		/// <summary>A licence id, or null when the licence server refuses one.</summary>
		string TryGetFreeLicense(NetworkCredential proxyCredentials);
	}
}
