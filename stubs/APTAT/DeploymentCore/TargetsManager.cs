// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore): hands out discoverers and resolvers.
// The directory (domain, organisational units, workgroups) comes from a JSON data file; see directory.example.json.
using APTAT.DeploymentCore.Directory.Discoverers;
using APTAT.DeploymentCore.Directory.Resolvers;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace APTAT.DeploymentCore
{
    public interface ITargetsManager
    {
        IDomainDiscoverer GetDomainDiscoverer(string ldapPath, bool isRoot, string domainControllerAddress, string admin, string password);

        IDomainTargetsResolver GetDomainTargetsResolver(DeploymentTargetsCollection targets, string admin, string password);

        IIpAddressDiscoverer GetIpAddressDiscoverer(EndpointAddressCollection addresses);

        IWorkgroupDiscoverer GetWorkgroupDiscoverer(string workgroupName);
    }

    public class TargetsManager : ITargetsManager
    {
        private readonly string _directoryDataFile;

        /// <param name="directoryDataFile">The directory data file; null, empty or missing means no domain.</param>
        public TargetsManager(string directoryDataFile)
        {
            _directoryDataFile = directoryDataFile;
        }

        /// <remarks>Credentials are not checked: the data file stands in for the domain controller.</remarks>
        public IDomainDiscoverer GetDomainDiscoverer(string ldapPath, bool isRoot, string domainControllerAddress, string admin, string password)
        {
            return new DomainDiscoverer(_directoryDataFile, ldapPath, isRoot, domainControllerAddress);
        }

        public IDomainTargetsResolver GetDomainTargetsResolver(DeploymentTargetsCollection targets, string admin, string password)
        {
            return new DomainTargetsResolver(_directoryDataFile, targets);
        }

        public IIpAddressDiscoverer GetIpAddressDiscoverer(EndpointAddressCollection addresses)
        {
            return new IpAddressDiscoverer(addresses);
        }

        public IWorkgroupDiscoverer GetWorkgroupDiscoverer(string workgroupName)
        {
            return new WorkgroupDiscoverer(_directoryDataFile, workgroupName);
        }
    }
}
