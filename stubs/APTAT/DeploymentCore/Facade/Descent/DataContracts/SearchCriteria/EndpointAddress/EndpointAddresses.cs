// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore data contracts): addresses to search.
using System.Collections;
using System.Collections.Generic;

namespace APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress
{
    public class BaseEndpointAddress
    {
    }

    public class SingleIPAddress : BaseEndpointAddress
    {
        public string IPAddress { get; set; }
    }

    public class IPRangeAddress : BaseEndpointAddress
    {
        public string StartAddress { get; set; }

        public string EndAddress { get; set; }
    }

    public class SubnetAddress : BaseEndpointAddress
    {
        public string IPAddress { get; set; }

        public string SubnetMask { get; set; }
    }

    public class DnsNameAddress : BaseEndpointAddress
    {
        public string DnsName { get; set; }
    }

    public class EndpointAddressCollection : IEnumerable<BaseEndpointAddress>
    {
        private readonly List<BaseEndpointAddress> _addresses = new List<BaseEndpointAddress>();

        public void Add(BaseEndpointAddress address)
        {
            _addresses.Add(address);
        }

        public IEnumerator<BaseEndpointAddress> GetEnumerator()
        {
            return _addresses.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
