/*
 * Wraps the deployment core's domain, workgroup and IP-address discovery for a WPF front end. Each
 * request asks the targets manager for a discoverer or resolver, subscribes a private handler and
 * starts it. The handler turns the returned targets into DirectoryItem or DeploymentItem models
 * and raises the matching completion event through the application dispatcher. The caller's
 * userState travels as the discoverer's state object, sometimes wrapped in a context or tuple with
 * the parent item, workgroup name or callback, so the handler can hand it back. Before conversion,
 * targets are flagged as the local computer by comparing them with the network observer's host
 * entry. Subnet auto-discovery runs as a background task governed by one shared cancellation token
 * source.
 */
using APTAT.DeploymentCore;
using APTAT.DeploymentCore.Directory;
using APTAT.DeploymentCore.Directory.Discoverers;
using APTAT.DeploymentCore.Directory.Resolvers;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Every completion event is queued with BeginInvoke on System.Windows.Application.Current's
    /// dispatcher, so subscribers run later on the UI thread rather than inside the discoverer's
    /// callback.
    /// </summary>
    public class TargetsDiscoveryService : ITargetsDiscoveryService
    {
        private readonly ITargetsManager _manager;
        private readonly INetworkObserver _networkHelper;
        /// <summary>
        /// Shared by StartTargetsAutoDiscovery and StopTargetsAutoDiscovery; it stays null until
        /// the first start and is replaced on every later start.
        /// </summary>
        private CancellationTokenSource _autoDiscoveryCancellation;

        public TargetsDiscoveryService(
            ITargetsManager manager,
            INetworkObserver networkHelper)
        {
            _manager = manager;
            _networkHelper = networkHelper;
            // Re-raises each target found by the subnet scan on the UI thread, with this service
            // as sender; the subscription is made once and lasts as long as the service.
            _networkHelper.DeploymentTargetResolving += (sender, e) => System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => DeploymentTargetsAutoResolving?.Invoke(this, e)));
        }

        public event EventHandler<DirectoryItemsResolvedEventArgs> DirectoryItemsResolved;
        public event EventHandler<GetDirectoryItemsEventArgs> GetDirectoryItemsCompleted;
        public event EventHandler<GetDirectoryItemsEventArgs> GetDirectoryRootCompleted;
        public event EventHandler<GetDirectoryItemsEventArgs> GetWorkgroupCompleted;
        public event EventHandler<GetByIpAddressEventArgs> GetByIpAddressesCompleted;
        public event EventHandler<DeploymentTargetResolvingEventArgs> DeploymentTargetsAutoResolving;

        /// <summary>
        /// Converts the items to core targets, obtains a resolver bound to the given credentials
        /// and starts it; the handler is attached before BeginResolve so a fast completion still
        /// reaches OnTargetsResolved, which raises DirectoryItemsResolved.
        /// </summary>
        public void ResolveDirectoryItems(DeploymentItem[] directoryItems, string admin, string password, object userState)
        {
            DeploymentTargetsCollection targets = ToDeploymentTargetsCollection(directoryItems);
            IDomainTargetsResolver resolver = _manager.GetDomainTargetsResolver(targets, admin, password);
            resolver.TargetsResolved += OnTargetsResolved;
            resolver.BeginResolve(userState);
        }

        private void OnTargetsResolved(object sender, TargetsResolverEventArgs e)
        {
            if (e.Error == null)
            {
                DirectoryItemsResolvedEventArgs args = new DirectoryItemsResolvedEventArgs(e.Targets, e.State, null);
                // SetLocalHostItem mutates the same Targets array that args already holds, so the
                // IsLocalComputer flags it sets are visible to subscribers even though args is
                // built first.
                SetLocalHostItem(e.Targets);
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => DirectoryItemsResolved?.Invoke(this, args)));
            }
            else
            {
                // On failure no targets are passed on; subscribers receive only the original state
                // and the error.
                DirectoryItemsResolvedEventArgs args = new DirectoryItemsResolvedEventArgs(null, e.State, e.Error);
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => DirectoryItemsResolved?.Invoke(this, args)));
            }
        }

        /// <summary>
        /// Discovers the domain root through the given controller with the given credentials;
        /// OnRootDiscovered reports the result through GetDirectoryRootCompleted.
        /// </summary>
        public void GetDirectoryRoot(string domainController, string admin, string password, object userState)
        {
            IDomainDiscoverer discoverer = _manager.GetDomainDiscoverer(ldapPath: null, isRoot: true, domainControllerAddress: domainController,
                                                                        admin: admin, password: password);
            discoverer.Discovered += OnRootDiscovered;
            discoverer.BeginDiscover(userState);
        }

        /// <summary>
        /// Root discovery with no controller or credentials, awaited directly instead of using an
        /// event. The result has a name on success, a null name and null exception when the machine
        /// is not a domain member, and the error otherwise. Callers tell "no domain" from failure
        /// by checking Exception.
        /// </summary>
        public async Task<GetDomainNameResponse> GetCurrentDomainName()
        {
            IDomainDiscoverer discoverer = _manager.GetDomainDiscoverer(ldapPath: null, isRoot: true, domainControllerAddress: null,
                                                                         admin: null, password: null);
            TargetsDiscovererEventArgs result = await discoverer.DiscoverAwaitable();
            if (result.Error == null)
            {
                // The first target is taken as the domain root, so a successful discovery is
                // expected to return at least one DomainTarget.
                DomainTarget domainRoot = (DomainTarget)result.Targets[0];

                return new GetDomainNameResponse(domainRoot.DomainName, null);
            }

            // NotDomainMember is treated as a normal outcome rather than an error.
            if ((result.Error is DirectoryQueryException) &&
                (((DirectoryQueryException)result.Error).Error == DirectoryError.NotDomainMember))
            {
                DomainTarget target = (DomainTarget)result.Targets[0];
                
                return new GetDomainNameResponse(null, null);
            }

            return new GetDomainNameResponse(null, result.Error);
        }

        public void StartTargetsAutoDiscovery()
        {
            // Cancels and disposes the previous token source before replacing it, so a second start
            // ends the old scan and does not leak it.
            _autoDiscoveryCancellation?.Cancel();
            _autoDiscoveryCancellation?.Dispose();
            _autoDiscoveryCancellation = new CancellationTokenSource();
            // The subnet scan runs off the calling thread with this start's token; found targets
            // come back through DeploymentTargetResolving, which the constructor forwards to the UI
            // thread.
            var token = _autoDiscoveryCancellation.Token;
            Task.Factory.StartNew(() => _networkHelper.AutoResolveByNetworkSubnet(token));
        }

        public string GetCurrentWorkgroupName()
        {
            return _networkHelper.GetCurrentWorkgroupName();
        }

        public void StopTargetsAutoDiscovery()
        {
            // Does nothing if Stop is called before any Start, because the token source is only
            // created in Start.
            if (_autoDiscoveryCancellation?.Token.CanBeCanceled == true)
            {
                // Only cancels; the source is kept so that the next start can cancel and dispose
                // it.
                _autoDiscoveryCancellation.Cancel();
            }
        }

        /// <summary>
        /// Runs the network observer's address-range lookup on a task-pool thread so awaiting it
        /// does not block the caller; each tuple is a pair of IPAddress values as that lookup
        /// produces them.
        /// </summary>
        public async Task<List<Tuple<System.Net.IPAddress, System.Net.IPAddress>>> GetTargetRanges()
        {
            return await Task.Factory.StartNew(() => _networkHelper.GetLocalAddressRange());
        }

        /// <summary>
        /// For example, a domain name "LAB" and user name "admin" give "LAB\admin"; an empty domain
        /// name gives just "admin".
        /// </summary>
        public string GetLoggedInUser()
        {
            if (!string.IsNullOrEmpty(System.Environment.UserDomainName))
                return System.Environment.UserDomainName + "\\" + System.Environment.UserName;

            return System.Environment.UserName;
        }

        /// <summary>
        /// Wraps the single root target into a one-element array with no parent item.
        /// FromDomainEntryType throws for entry types other than Workgroup, OrganizationalUnit and
        /// Computer, and that throw happens here on the discoverer's callback thread.
        /// </summary>
        private void OnRootDiscovered(object sender, TargetsDiscovererEventArgs e)
        {
            if (e.Error == null)
            {
                DomainTarget root = (DomainTarget)e.Targets[0];
                DirectoryItem rootItem = new DirectoryItem
                {
                    DnsName = root.DnsName,
                    Name = root.Name,
                    LdapPath = root.LdapPath,
                    TargetUid = root.Uid,
                    Type = FromDomainEntryType(root.EntryType)
                };
                DirectoryItem[] result = new[] { rootItem };

                GetDirectoryItemsEventArgs args = new GetDirectoryItemsEventArgs(null, result, e.State, null);
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => GetDirectoryRootCompleted?.Invoke(this, args)));
            }
            else
            {
                GetDirectoryItemsEventArgs args = new GetDirectoryItemsEventArgs(null, null, e.State, e.Error);
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => GetDirectoryRootCompleted?.Invoke(this, args)));
            }
        }

        /// <summary>
        /// The context pairs the parent node with the caller's state so OnDiscovered can report
        /// which node the children belong to. The parent must be non-null because its LdapPath is
        /// read, and isRoot is false so its children are listed.
        /// </summary>
        public void GetDirectoryItems(string domainController, string admin, string password, DirectoryItem parent, object userState)
        {

            GetDirectoryItemsContext context = new GetDirectoryItemsContext
            {
                Parent = parent,
                UserState = userState
            };
            IDomainDiscoverer discoverer = _manager.GetDomainDiscoverer(parent.LdapPath, false, domainController, admin, password);

            discoverer.Discovered += OnDiscovered;
            discoverer.BeginDiscover(context);
        }

        private void SetLocalHostItem(DeploymentTarget[] targets)
        {
            System.Net.IPHostEntry entry = _networkHelper.GetHostEntry();
            foreach (var deploymentTarget in targets)
            {
                System.Net.IPAddress targetIp = deploymentTarget.GetIPAddress();
                if (targetIp != null)
                    deploymentTarget.IsLocalComputer = System.Net.IPAddress.IsLoopback(targetIp) || entry.AddressList.Contains(targetIp);
                else
                    deploymentTarget.IsLocalComputer = this.IsLocalAddress(deploymentTarget.DnsName ?? deploymentTarget.Name);
            }
        }

        private void OnDiscovered(object sender, TargetsDiscovererEventArgs e)
        {
            GetDirectoryItemsContext context = (GetDirectoryItemsContext)e.State;
            if (e.Error == null)
            {
                DeploymentTarget[] result = e.Targets;

                // Every target is cast to DomainTarget; only computer entries get the local-host
                // check, and organizational units keep their existing flag.
                DeploymentTarget[] computers = result.Where(t => (((DomainTarget)t).EntryType == DomainEntryType.Computer)).ToArray();

                if (computers.Any())
                {
                    // The Any check avoids a host-entry lookup when the level holds no computers.
                    SetLocalHostItem(computers);
                }

                // Items keep the order of the discovered targets, and IsLocalComputer is copied
                // after SetLocalHostItem has run.
                DirectoryItem[] items = new DirectoryItem[result.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    DomainTarget target = (DomainTarget)result[i];
                    items[i] = new DirectoryItem
                    {
                        DnsName = target.DnsName,
                        Name = target.Name,
                        LdapPath = target.LdapPath,
                        TargetUid = target.Uid,
                        IsLocalComputer = target.IsLocalComputer,
                        Type = FromDomainEntryType(target.EntryType)
                    };
                }
                var args = new GetDirectoryItemsEventArgs(context.Parent, items, context.UserState, null);
                Action action = () => GetDirectoryItemsCompleted?.Invoke(this, args);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                var args = new GetDirectoryItemsEventArgs(context.Parent, null, context.UserState, e.Error);
                Action action = () => GetDirectoryItemsCompleted?.Invoke(this, args);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// The tuple carries the workgroup name, parent and caller state, and OnWorkgroupDiscovered
        /// reads them back as Item1, Item2 and Item3.
        /// </summary>
        public void GetWorkgroup(string workgroupName, DirectoryItem parent, object userState)
        {
            IWorkgroupDiscoverer discoverer = _manager.GetWorkgroupDiscoverer(workgroupName);
            discoverer.Discovered += OnWorkgroupDiscovered;
            discoverer.BeginDiscover(Tuple.Create(workgroupName, parent, userState));
        }

        /// <summary>
        /// Enumerates workgroup names and returns each as a Root item whose LdapPath is also the
        /// name, with an empty child collection that GetWorkgroup can fill later. Any exception
        /// from enumeration or conversion is returned in the args instead of being thrown, so
        /// awaiting this does not throw for those failures.
        /// </summary>
        public async Task<GetDirectoryItemsEventArgs> GetWorkgroups(object userState)
        {
            IWorkgroupDiscoverer discoverer = _manager.GetWorkgroupDiscoverer(null);

            try
            {
                string[] workgroups = await discoverer.EnumerateWorkgroups();

                DirectoryItem[] directoryItems = new DirectoryItem[workgroups.Length];
                for (int i = 0; i < workgroups.Length; i++)
                {
                    directoryItems[i] = new DirectoryItem
                    {
                        IsWorkgroup = true,
                        Name = workgroups[i],
                        Type = DirectoryItemType.Root,
                        IsSelected = false,
                        LdapPath = workgroups[i],
                        Items = new ObservableCollection<DirectoryItem>()
                    };
                }

                DirectoryItem[] items = directoryItems.ToArray();
                return new GetDirectoryItemsEventArgs(null, items, userState, null);
            }
            catch (Exception ex)
            {
                return new GetDirectoryItemsEventArgs(null, null, userState, ex);
            }
        }

        /// <summary>
        /// Produces two shapes. With a parent, the computers are returned as a flat list under that
        /// parent. Without one, a single load-on-demand workgroup item named after the workgroup is
        /// returned, holding the computers as its children.
        /// </summary>
        private void OnWorkgroupDiscovered(object sender, TargetsDiscovererEventArgs e)
        {
            var state = e.State as Tuple<string, DirectoryItem, object>;
            if (e.Error == null)
            {
                DeploymentTarget[] result = e.Targets;
                SetLocalHostItem(e.Targets);
                var list = new ObservableCollection<DirectoryItem>();

                for (int i = 0; i < result.Length; i++)
                {
                    DeploymentTarget target = result[i];
                    // A computer with no address shows "Unknown"; Status is "Ready" or "Offline"
                    // from IsOnline, and LdapPath holds the workgroup name so later lookups can
                    // find the group again.
                    list.Add(new DirectoryItem
                    {
                        Name = target.Name,
                        Type = DirectoryItemType.Computer,
                        TargetUid = target.Uid,
                        IsWorkgroup = true,
                        IPAddress = target.IPAddress ?? "Unknown",
                        Status = target.IsOnline ? "Ready" : "Offline",
                        IsOnline = target.IsOnline,
                        IsLocalComputer = target.IsLocalComputer,
                        LdapPath = state.Item1
                    });
                }

                var args = new GetDirectoryItemsEventArgs(
                    parent: state.Item2,
                    items: state.Item2 != null ? list.ToArray() : new[] { new DirectoryItem()
                        {
                            Items = list,
                            Name = state.Item1,
                            IsWorkgroup = true,
                            IsLoadOnDemand = true,
                            LdapPath = state.Item1
                        }
                    },
                    userState: state.Item3,
                    error: null
                );
                Action action = () => GetWorkgroupCompleted?.Invoke(this, args);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                // The error result always has a null parent, even when the request named one.
                var args = new GetDirectoryItemsEventArgs(null, null, state.Item3, e.Error);
                Action action = () => GetWorkgroupCompleted?.Invoke(this, args);
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Each wrapper becomes one endpoint address for a single discoverer. localAction is
        /// optional; when given, it is told whether every discovered target is the local computer.
        /// </summary>
        public void GetByIpAddresses(IEnumerable<IpAddressWrapper> ipAddresses, Action<bool> localAction, object userState)
        {
            EndpointAddressCollection addressCollection = new EndpointAddressCollection();
            foreach (var ip in ipAddresses)
            {
                addressCollection.Add(ip.GetEndpointAddress().BaseEntity);
            }

            IIpAddressDiscoverer discoverer = _manager.GetIpAddressDiscoverer(addressCollection);
            discoverer.Discovered += OnComputersByIpAddressesDiscovered;
            discoverer.BeginDiscover(Tuple.Create(localAction, userState));
        }


        private void OnComputersByIpAddressesDiscovered(object sender, TargetsDiscovererEventArgs e)
        {
            var state = e.State as Tuple<Action<bool>, object>;
            if (e.Error == null)
            {
                DeploymentTarget[] result = e.Targets;
                SetLocalHostItem(result);
                DeploymentItem[] items = new DeploymentItem[result.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    DeploymentTarget target = result[i];

                    items[i] = new DeploymentItem
                    {
                        Name = target.Name,
                        TargetUid = target.Uid,
                        IPAddress = target.IPAddress == null ? "Unknown" : target.IPAddress,
                        Status = target.IsOnline ? "Ready" : "Offline",
                        IsOnline = target.IsOnline,
                        IsLocalComputer = target.IsLocalComputer
                    };
                }

                // For example, two targets with one local give false. All returns true for an
                // empty result. The callback is queued before the completion event, so at the same
                // dispatcher priority it runs first.
                if (state.Item1 != null)
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => state.Item1((result.All(a => a.IsLocalComputer)))));

                // Unlike the other handlers, the event field is checked inside the queued action,
                // so a subscriber removed before the dispatcher runs it is not called.
                GetByIpAddressEventArgs args = new GetByIpAddressEventArgs(items, state.Item2, null);
                Action action = () =>
                {
                    if (GetByIpAddressesCompleted != null)
                    {
                        GetByIpAddressesCompleted(this, args);
                    }
                };
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                GetByIpAddressEventArgs args = new GetByIpAddressEventArgs(null, state.Item2, e.Error);
                Action action = () =>
                {
                    if (GetByIpAddressesCompleted != null)
                    {
                        GetByIpAddressesCompleted(this, args);
                    }
                };
                System.Windows.Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Turns UI items back into core targets. A DirectoryItem becomes a DomainTarget or a
        /// WorkgroupTarget depending on IsWorkgroup; any other item becomes a plain
        /// DeploymentTarget carrying only name, uid and local flag. The collection's capacity is
        /// set to the input length.
        /// </summary>
        private DeploymentTargetsCollection ToDeploymentTargetsCollection(DeploymentItem[] deploymentItems)
        {
            DeploymentTargetsCollection collection = new DeploymentTargetsCollection(deploymentItems.Length);
            foreach (var deploymentItem in deploymentItems)
            {
                if (deploymentItem is DirectoryItem)
                {
                    DirectoryItem item = (DirectoryItem)deploymentItem;
                    if (item.IsWorkgroup == false)
                    {
                        collection.Add(new DomainTarget
                        {
                            LdapPath = item.LdapPath,
                            EntryType = FromDirectoryItemType(item.Type),
                            DnsName = item.DnsName,
                            Name = deploymentItem.Name,
                            IsLocalComputer = deploymentItem.IsLocalComputer,
                            Uid = deploymentItem.TargetUid
                        });
                    }
                    else
                    {
                        collection.Add(new WorkgroupTarget
                        {
                            IsGroup = FromDirectoryItemType(item.Type) == DomainEntryType.Workgroup,
                            SmbName = deploymentItem.Name,
                            Name = deploymentItem.Name,
                            Uid = deploymentItem.TargetUid,
                            IsLocalComputer = deploymentItem.IsLocalComputer
                        });
                    }
                }
                else
                {
                    collection.Add(new DeploymentTarget
                    {
                        Name = deploymentItem.Name,
                        Uid = deploymentItem.TargetUid,
                        IsLocalComputer = deploymentItem.IsLocalComputer
                    });
                }
            }

            return collection;
        }

        /// <summary>
        /// Inverse of FromDirectoryItemType: Workgroup maps to Root, and the other two names match.
        /// Any other value throws ArgumentException with the message "type".
        /// </summary>
        private DirectoryItemType FromDomainEntryType(DomainEntryType type)
        {
            switch (type)
            {
                case DomainEntryType.Workgroup:
                    return DirectoryItemType.Root;
                case DomainEntryType.OrganizationalUnit:
                    return DirectoryItemType.OrgUnit;
                case DomainEntryType.Computer:
                    return DirectoryItemType.Computer;
                default:
                    throw new ArgumentException(nameof(type));
            }
        }

        private DomainEntryType FromDirectoryItemType(DirectoryItemType type)
        {
            switch (type)
            {
                case DirectoryItemType.Root:
                    return DomainEntryType.Workgroup;
                case DirectoryItemType.OrgUnit:
                    return DomainEntryType.OrganizationalUnit;
                case DirectoryItemType.Computer:
                    return DomainEntryType.Computer;
                default:
                    throw new ArgumentException(nameof(type));
            }
        }

        /// <summary>
        /// Ranges and masks never count as local, and DNS names go to the string overload.
        /// Otherwise the text is parsed as an address and must appear in the host's address list;
        /// there is no separate loopback test here.
        /// </summary>
        private bool IsLocalAddress(IpAddressWrapper ip)
        {
            if (ip.IsRange || ip.IsMask)
                return false;

            if (ip.IsDnsName)
            {
                return IsLocalAddress(ip.FormattedText);
            }

            System.Net.IPHostEntry hostInfo = _networkHelper.GetHostEntry();

            var targetAddress = System.Net.IPAddress.Parse(ip.FormattedText);

            return hostInfo.AddressList.Contains(targetAddress);
        }

        /// <summary>
        /// Blank names are not local, and names the observer reports as loopback are. Any other
        /// name is resolved through DNS and is local only when its host name equals the local host
        /// name in an exact, case-sensitive string comparison. A failed lookup that throws
        /// SocketException returns false.
        /// </summary>
        public bool IsLocalAddress(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return false;

            System.Net.IPHostEntry hostInfo = _networkHelper.GetHostEntry();

            if (_networkHelper.IsLoopbackAddress(name))
                return true;

            NetworkObserver _networkObserver = new NetworkObserver();

            System.Net.IPHostEntry targetHostInfo;

            try
            {
                targetHostInfo = System.Net.Dns.GetHostEntry(name);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }

            return targetHostInfo.HostName == hostInfo.HostName;
        }
    }

    /// <summary>
    /// State object passed through GetDirectoryItems to OnDiscovered.
    /// </summary>
    public class GetDirectoryItemsContext
    {
        public DirectoryItem Parent { get; set; }

        public object UserState { get; set; }
    }
    /// <summary>
    /// Awaitable result of GetCurrentDomainName. Name is null both when the machine is not a domain
    /// member and when discovery fails; the base's Exception tells the two apart.
    /// </summary>
    public class GetDomainNameResponse : DomainEventArgs
    {
        public GetDomainNameResponse(string name, Exception exception)
        {
            Name = name;
            Exception = exception;
        }

        public string Name { get; }
    }
}
