// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore): facts about this machine's network.
// Automatic discovery sends no traffic: it reports this computer only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;

namespace APTAT.DeploymentCore
{
    public interface INetworkObserver
    {
        event EventHandler<DeploymentTargetResolvingEventArgs> DeploymentTargetResolving;

        void AutoResolveByNetworkSubnet(CancellationToken token);

        string GetCurrentWorkgroupName();

        IPHostEntry GetHostEntry();

        List<Tuple<IPAddress, IPAddress>> GetLocalAddressRange();

        bool IsLoopbackAddress(string name);
    }

    public class DeploymentTargetResolvingEventArgs : EventArgs
    {
        public DeploymentTargetResolvingEventArgs(DeploymentTarget target, double progress, Exception error)
        {
            Target = target;
            Progress = progress;
            Error = error;
        }

        /// <summary>Null for a progress-only event.</summary>
        public DeploymentTarget Target { get; }

        /// <summary>Fraction 0..1.</summary>
        public double Progress { get; }

        public Exception Error { get; }
    }

    public class NetworkObserver : INetworkObserver
    {
        public event EventHandler<DeploymentTargetResolvingEventArgs> DeploymentTargetResolving;

        public void AutoResolveByNetworkSubnet(CancellationToken token)
        {
            try
            {
                if (token.IsCancellationRequested)
                    return;
                DeploymentTargetResolving?.Invoke(this, new DeploymentTargetResolvingEventArgs(LocalTarget(Environment.MachineName), 0.5, null));
                if (!token.IsCancellationRequested)
                    DeploymentTargetResolving?.Invoke(this, new DeploymentTargetResolvingEventArgs(null, 1.0, null));
            }
            catch (Exception ex)
            {
                DeploymentTargetResolving?.Invoke(this, new DeploymentTargetResolvingEventArgs(null, 1.0, ex));
            }
        }

        public string GetCurrentWorkgroupName()
        {
            return string.IsNullOrEmpty(Environment.UserDomainName) ? "WORKGROUP" : Environment.UserDomainName;
        }

        public IPHostEntry GetHostEntry()
        {
            return HostEntry();
        }

        public List<Tuple<IPAddress, IPAddress>> GetLocalAddressRange()
        {
            var ranges = new List<Tuple<IPAddress, IPAddress>>();
            foreach (var unicast in UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses))
            {
                if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null)
                    continue;
                uint first, last;
                HostRange(ToUInt(unicast.Address), ToUInt(unicast.IPv4Mask), out first, out last);
                if (!ranges.Any(r => ToUInt(r.Item1) == first && ToUInt(r.Item2) == last))
                    ranges.Add(Tuple.Create(ToAddress(first), ToAddress(last)));
            }
            return ranges;
        }

        public bool IsLoopbackAddress(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;
            IPAddress address;
            if (IPAddress.TryParse(name, out address))
                return IPAddress.IsLoopback(address);
            return string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase)
                   || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(name, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                   || string.Equals(name, HostEntry().HostName, StringComparison.OrdinalIgnoreCase);
        }

        internal static IPHostEntry HostEntry()
        {
            try
            {
                return Dns.GetHostEntry(Dns.GetHostName());
            }
            catch (Exception)
            {
                return new IPHostEntry
                {
                    HostName = Environment.MachineName,
                    Aliases = new string[0],
                    AddressList = new[] { IPAddress.Loopback, IPAddress.IPv6Loopback }
                };
            }
        }

        /// <summary>True for loopback and for any address of this machine.</summary>
        internal static bool IsLocal(IPAddress address)
        {
            return IPAddress.IsLoopback(address)
                   || UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(u => u.Address.Equals(address))
                   || HostEntry().AddressList.Contains(address);
        }

        /// <summary>This computer as a target: online, local, with its first IPv4 address.</summary>
        internal static DeploymentTarget LocalTarget(string name)
        {
            IPAddress address = UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address)
                                    .Concat(HostEntry().AddressList)
                                    .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))
                                ?? IPAddress.Loopback;
            return new DeploymentTarget
            {
                Name = name,
                DnsName = HostEntry().HostName,
                Uid = Guid.NewGuid(),
                IPAddress = address.ToString(),
                IsLocalComputer = true,
                IsOnline = true
            };
        }

        /// <summary>Host addresses of the network (network..broadcast for /31 and /32).</summary>
        internal static void HostRange(uint address, uint mask, out uint first, out uint last)
        {
            first = address & mask;
            last = first | ~mask;
            if (last - first > 1)
            {
                first++;
                last--;
            }
        }

        internal static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        internal static IPAddress ToAddress(uint value)
        {
            return new IPAddress(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        private static IEnumerable<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
