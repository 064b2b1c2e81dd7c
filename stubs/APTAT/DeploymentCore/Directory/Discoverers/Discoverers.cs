// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore.Directory.Discoverers): finds targets in
// the directory data file, in workgroups and by address. It sends no network traffic; only this computer is online.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace APTAT.DeploymentCore.Directory.Discoverers
{
    public interface IDomainDiscoverer
    {
        event EventHandler<TargetsDiscovererEventArgs> Discovered;

        void BeginDiscover(object state);

        Task<TargetsDiscovererEventArgs> DiscoverAwaitable();
    }

    public interface IWorkgroupDiscoverer
    {
        event EventHandler<TargetsDiscovererEventArgs> Discovered;

        void BeginDiscover(object state);

        Task<string[]> EnumerateWorkgroups();
    }

    public interface IIpAddressDiscoverer
    {
        event EventHandler<TargetsDiscovererEventArgs> Discovered;

        void BeginDiscover(object state);
    }

    public class TargetsDiscovererEventArgs : EventArgs
    {
        public TargetsDiscovererEventArgs(DeploymentTarget[] targets, object state, Exception error)
        {
            Targets = targets;
            State = state;
            Error = error;
        }

        public DeploymentTarget[] Targets { get; }

        public object State { get; }

        public Exception Error { get; }
    }

    /// <summary>Runs a discovery on a worker thread and raises Discovered; any exception becomes the error.</summary>
    internal abstract class DiscovererBase
    {
        public event EventHandler<TargetsDiscovererEventArgs> Discovered;

        public void BeginDiscover(object state)
        {
            Task.Run(() =>
            {
                TargetsDiscovererEventArgs result = Run(state);
                Discovered?.Invoke(this, result);
            });
        }

        protected TargetsDiscovererEventArgs Run(object state)
        {
            try
            {
                return new TargetsDiscovererEventArgs(Discover(), state, null);
            }
            catch (DirectoryQueryException ex) when (ex.Error == DirectoryError.NotDomainMember)
            {
                // Callers read the first target even then: it is this computer.
                DomainTarget self = new DomainTarget { Name = Environment.MachineName, EntryType = DomainEntryType.Computer, IsLocalComputer = true, Uid = Guid.NewGuid() };
                return new TargetsDiscovererEventArgs(new DeploymentTarget[] { self }, state, ex);
            }
            catch (Exception ex)
            {
                return new TargetsDiscovererEventArgs(new DeploymentTarget[0], state, ex);
            }
        }

        protected abstract DeploymentTarget[] Discover();
    }

    internal class DomainDiscoverer : DiscovererBase, IDomainDiscoverer
    {
        private readonly string _file;
        private readonly string _ldapPath;
        private readonly bool _isRoot;
        private readonly string _domainController;

        public DomainDiscoverer(string file, string ldapPath, bool isRoot, string domainController)
        {
            _file = file;
            _ldapPath = ldapPath;
            _isRoot = isRoot;
            _domainController = domainController;
        }

        public Task<TargetsDiscovererEventArgs> DiscoverAwaitable()
        {
            return Task.Run(() => Run(null));
        }

        protected override DeploymentTarget[] Discover()
        {
            DirectoryData data = DirectoryData.Load(_file);
            bool current = string.IsNullOrEmpty(_domainController);
            if (data == null || string.IsNullOrEmpty(data.Domain))
            {
                if ((_isRoot || _ldapPath == null) && current)
                    throw new DirectoryQueryException(DirectoryError.NotDomainMember, "This computer is not a member of a domain.");
                throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "The domain " + (current ? "directory" : _domainController) + " cannot be reached.");
            }
            if (!current && !string.Equals(_domainController, data.Domain, StringComparison.OrdinalIgnoreCase)
                         && !string.Equals(_domainController, data.DomainController, StringComparison.OrdinalIgnoreCase))
                throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "The domain " + _domainController + " cannot be reached.");
            if (_isRoot || _ldapPath == null)
                return new DeploymentTarget[] { data.Root() };
            List<DomainTarget> children = data.Children(_ldapPath);
            if (children == null)
                throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "There is no directory entry " + _ldapPath + ".");
            return children.ToArray<DeploymentTarget>();
        }
    }

    internal class WorkgroupDiscoverer : DiscovererBase, IWorkgroupDiscoverer
    {
        private readonly string _file;
        private readonly string _workgroupName;

        public WorkgroupDiscoverer(string file, string workgroupName)
        {
            _file = file;
            _workgroupName = workgroupName;
        }

        public Task<string[]> EnumerateWorkgroups()
        {
            return Task.Run(() =>
            {
                DirectoryData data = DirectoryData.Load(_file) ?? new DirectoryData();
                return (data.Workgroups ?? new List<WorkgroupData>()).Select(w => w.Name)
                    .Concat(new[] { new NetworkObserver().GetCurrentWorkgroupName() })
                    .Where(n => !string.IsNullOrEmpty(n))
                    .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            });
        }

        protected override DeploymentTarget[] Discover()
        {
            return Computers(DirectoryData.Load(_file) ?? new DirectoryData(), _workgroupName);
        }

        /// <summary>The computers of a workgroup; the current workgroup always holds this computer.</summary>
        internal static DeploymentTarget[] Computers(DirectoryData data, string workgroupName)
        {
            string current = new NetworkObserver().GetCurrentWorkgroupName();
            string name = workgroupName ?? current;
            WorkgroupData group = (data.Workgroups ?? new List<WorkgroupData>())
                .FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
            bool isCurrent = string.Equals(name, current, StringComparison.OrdinalIgnoreCase);
            if (group == null && !isCurrent)
                throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "The workgroup " + name + " was not found.");
            List<string> names = group?.Computers ?? new List<string>();
            if (isCurrent && !names.Contains(Environment.MachineName, StringComparer.OrdinalIgnoreCase))
                names = names.Concat(new[] { Environment.MachineName }).ToList();
            return names.Select(data.WorkgroupComputer).ToArray();
        }
    }

    internal class IpAddressDiscoverer : DiscovererBase, IIpAddressDiscoverer
    {
        private const int MaxAddresses = 1024;
        private readonly EndpointAddressCollection _addresses;

        public IpAddressDiscoverer(EndpointAddressCollection addresses)
        {
            _addresses = addresses;
        }

        protected override DeploymentTarget[] Discover()
        {
            var targets = new List<DeploymentTarget>();
            foreach (BaseEndpointAddress address in _addresses)
            {
                var dns = address as DnsNameAddress;
                if (dns != null)
                {
                    targets.Add(ByName(dns.DnsName));
                    continue;
                }
                uint first, last;
                var single = address as SingleIPAddress;
                var range = address as IPRangeAddress;
                var subnet = address as SubnetAddress;
                if (single != null)
                {
                    IPAddress ip = IPAddress.Parse(single.IPAddress);
                    if (ip.AddressFamily != AddressFamily.InterNetwork)
                    {
                        targets.Add(ByAddress(ip));
                        continue;
                    }
                    first = last = NetworkObserver.ToUInt(ip);
                }
                else if (range != null)
                {
                    first = NetworkObserver.ToUInt(IPv4(range.StartAddress));
                    last = NetworkObserver.ToUInt(IPv4(range.EndAddress));
                    if (first > last)
                    {
                        uint swap = first;
                        first = last;
                        last = swap;
                    }
                }
                else if (subnet != null)
                    NetworkObserver.HostRange(NetworkObserver.ToUInt(IPv4(subnet.IPAddress)), NetworkObserver.ToUInt(IPv4(subnet.SubnetMask)), out first, out last);
                else
                    continue;
                if ((ulong)last - first + 1 + (ulong)targets.Count > MaxAddresses)
                    throw new ArgumentException("At most " + MaxAddresses + " addresses can be searched at once.");
                for (ulong value = first; value <= last; value++)
                    targets.Add(ByAddress(NetworkObserver.ToAddress((uint)value)));
            }
            return targets.ToArray();
        }

        private static IPAddress IPv4(string text)
        {
            IPAddress ip = IPAddress.Parse(text);
            if (ip.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("Ranges and subnets must be IPv4: " + text);
            return ip;
        }

        private static DeploymentTarget ByAddress(IPAddress ip)
        {
            bool local = NetworkObserver.IsLocal(ip);
            return new DeploymentTarget
            {
                Name = local ? Environment.MachineName : ip.ToString(),
                Uid = Guid.NewGuid(),
                IPAddress = ip.ToString(),
                IsLocalComputer = local,
                IsOnline = local
            };
        }

        /// <summary>Only this computer's names are resolved; any other name is kept without an address.</summary>
        private static DeploymentTarget ByName(string name)
        {
            if (new NetworkObserver().IsLoopbackAddress(name))
            {
                DeploymentTarget target = NetworkObserver.LocalTarget(name);
                if (string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase))
                    target.IPAddress = IPAddress.Loopback.ToString();
                return target;
            }
            return new DeploymentTarget { Name = name, DnsName = name, Uid = Guid.NewGuid() };
        }
    }
}
