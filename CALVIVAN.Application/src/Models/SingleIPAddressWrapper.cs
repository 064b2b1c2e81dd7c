/*
 * Exposes the IPAddress of a wrapped single IP address for binding, and raises a change
 * notification only when the new value differs from the stored one.
 */
using System.Windows.Controls;
using System.Windows;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace CALVIVAN.Application.Models
{
    public class SingleIPAddressWrapper : EndpointAddressWrapper<SingleIPAddress>
    {    
        public SingleIPAddressWrapper(SingleIPAddress singleIpAddress)
        {
            _address = singleIpAddress;
        }

        /// <summary>
        /// The parameterless form wraps a newly created address, so reads and writes go to that
        /// fresh object.
        /// </summary>
        public SingleIPAddressWrapper()
        {
            _address = new SingleIPAddress();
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
    }
}
