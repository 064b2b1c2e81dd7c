/*
 * Exposes the IP address and subnet mask of a wrapped subnet address for binding. Each setter
 * writes through to the wrapped object and raises a change notification only when the value
 * actually differs.
 */
using System.Windows;
using System.Windows.Controls;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace CALVIVAN.Application.Models
{
    public class SubnetAddressWrapper : EndpointAddressWrapper<SubnetAddress>
    {
        /// <summary>
        /// This is the only constructor, so an existing subnet address must be given when the
        /// wrapper is created.
        /// </summary>
        public SubnetAddressWrapper(SubnetAddress subnetAddress)
        {
            _address = subnetAddress;
        }

        public string IPAddress
        {
            get { return EndpointAddress.IPAddress; }
            set
            {
                if (EndpointAddress.IPAddress == value) return;
                EndpointAddress.IPAddress = value;
                RaisePropertyChanged("IPAddress");
            }
        }

        public string SubnetMask
        {
            get { return EndpointAddress.SubnetMask; }
            set
            {
                if (EndpointAddress.SubnetMask == value) return;
                EndpointAddress.SubnetMask = value;
                RaisePropertyChanged("SubnetMask");
            }
        }        
    }
}
