// Stand-in for the maker's engine library (APTAT.Core): machine key and licence provider. The licence server is
// not rebuilt: no free licence is ever handed out.
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using APTAT.Common;
using APTAT.Core.CamLicense;
using APTAT.Core.Extensions;

namespace APTAT.Core
{
	public interface IMachineKeyProvider
	{
		string GetMachineKey();
	}

	/// <summary>
	/// A stable key of this machine and user: SHA-256 (hex) of the machine and user names.
	/// </summary>
	public class MachineKeyProvider : IMachineKeyProvider
	{
		public string GetMachineKey()
		{
			return SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName)).ToHex();
		}
	}

	public class CamLicenseProvider : ICamLicenseProvider
	{
		protected string _pricingTermIdentifier;
		private readonly IMachineKeyProvider _machineKeyProvider;
		private readonly bool _useDevCam;

		public CamLicenseProvider(IMachineKeyProvider machineKeyProvider, bool useDevCam)
		{
			_machineKeyProvider = machineKeyProvider;
			_useDevCam = useDevCam;
		}

		public string TryGetFreeLicense(NetworkCredential proxyCredentials)
		{
			LogHelper.Trace(TraceEventType.Information,
				$"Free licence '{_pricingTermIdentifier}' for machine {_machineKeyProvider?.GetMachineKey()} (dev server: {_useDevCam}) refused: the licence server is not available in this build.");
			return null;
		}
	}
}
