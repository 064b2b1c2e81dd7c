/*
 * Configures the base license provider with the development flag from settings and its own pricing
 * term identifier string.
 */
using APTAT.Common;
using APTAT.Core;
using CALVIVAN.Application.Properties;

namespace CALVIVAN.Application.Providers
{
    internal class CamLicenseProviderCALVIVAN : CamLicenseProvider
    {
        public CamLicenseProviderCALVIVAN(IMachineKeyProvider machineKeyProvider) 
            : base(machineKeyProvider, Settings.Default.UseDevCam)
        {
            _pricingTermIdentifier = "misc.unknown.file.hunter.free";
        }
    }
}
