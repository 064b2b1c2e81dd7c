// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore.Directory): where scan targets came from.
namespace APTAT.DeploymentCore.Directory
{
    /// <summary>Source of targets. The wizards' names are aliases of the engine's names.</summary>
    public enum ETargetsDiscovererType
    {
        ActiveDirectory,
        Workgroup,
        IPAddresses,
        LocalMachine,
        XMLFile,
        CSVFile,
        PreviousScan,
        AutoDiscoveryAptAgentEnabled,
        Domain = ActiveDirectory,
        Network = Workgroup,
        LocalScan = LocalMachine,
        PrivateIp = IPAddresses
    }

    public interface IDevicesSourceDescription
    {
        ETargetsDiscovererType Type { get; }
    }

    public class DevicesSourceDescription : IDevicesSourceDescription
    {
        public ETargetsDiscovererType Type { get; set; }

        public string Description { get; set; }

        public static string GetNetworkDescription(string[] names)
        {
            return names == null ? string.Empty : string.Join(", ", names);
        }
    }
}
