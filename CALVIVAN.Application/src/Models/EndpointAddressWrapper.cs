/*
 * Wraps endpoint-address data contracts in objects that raise change notifications.
 * DomainObject<T> adds a typed BaseEntity, and EndpointAddressWrapper keeps it in the _address
 * field. The generic EndpointAddressWrapper<T> reads that same field back as the concrete contract
 * type. Each concrete wrapper's constructor stores its contract in _address, and its properties
 * then edit that contract directly.
 */
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace CALVIVAN.Application.Models
{
    public class DomainObject<T> : DomainObject
    {
        public virtual T BaseEntity { get; set; }
    }

    public abstract class EndpointAddressWrapper: DomainObject<BaseEndpointAddress>
    {
        protected BaseEndpointAddress _address;

        /// <summary>
        /// Overrides the base auto-property so the entity lives in _address, the field that
        /// EndpointAddress casts.
        /// </summary>
        public override BaseEndpointAddress BaseEntity
        {
            get { return _address; }
            set { _address = value; }
        }
    }
    public abstract class EndpointAddressWrapper<T> : EndpointAddressWrapper
        where T: BaseEndpointAddress
    {
        public T EndpointAddress
        {
            // Throws InvalidCastException if the base BaseEntity setter stored an address of
            // another contract type.
            get { return (T) _address; }
        }
    }

    public class DnsNameAddressWrapper : EndpointAddressWrapper<DnsNameAddress>
    {
        public DnsNameAddressWrapper(DnsNameAddress dnsNameAddress)
        {
            _address = dnsNameAddress;
        }

        public string DnsName
        {
            get { return EndpointAddress.DnsName; }
            set
            {
                // An equal value returns early, so bindings get no notification when nothing
                // changed.
                if (EndpointAddress.DnsName == value)
                    return;
                EndpointAddress.DnsName = value;
                RaisePropertyChanged(nameof(DnsName));
            }
        }
    }
    public class IPRangeAddressWrapper : EndpointAddressWrapper<IPRangeAddress>
    {
        public IPRangeAddressWrapper(IPRangeAddress ipRangeAddress)
        {
            _address = ipRangeAddress;
        }

        public string StartAddress
        {
            get { return EndpointAddress.StartAddress; }
            set
            {
                if (EndpointAddress.StartAddress == value)
                    return;
                EndpointAddress.StartAddress = value;
                RaisePropertyChanged(nameof(StartAddress));
            }
        }
        public string EndAddress
        {
            get { return EndpointAddress.EndAddress; }
            set
            {
                if (EndpointAddress.EndAddress == value)
                    return;
                EndpointAddress.EndAddress = value;
                RaisePropertyChanged(nameof(EndAddress));
            }
        }
    }    
}
