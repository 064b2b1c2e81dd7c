// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore.Directory.Resolvers): expands selected
// domains, organisational units and workgroups into their computers, read from the directory data file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using APTAT.DeploymentCore.Directory.Discoverers;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;

namespace APTAT.DeploymentCore.Directory.Resolvers
{
    public interface IDomainTargetsResolver
    {
        event EventHandler<TargetsResolverEventArgs> TargetsResolved;

        void BeginResolve(object state);
    }

    public class TargetsResolverEventArgs : TargetsDiscovererEventArgs
    {
        public TargetsResolverEventArgs(DeploymentTarget[] targets, object state, Exception error)
            : base(targets, state, error)
        {
        }
    }

    internal class DomainTargetsResolver : IDomainTargetsResolver
    {
        private readonly string _file;
        private readonly DeploymentTargetsCollection _targets;

        public DomainTargetsResolver(string file, DeploymentTargetsCollection targets)
        {
            _file = file;
            _targets = targets;
        }

        public event EventHandler<TargetsResolverEventArgs> TargetsResolved;

        public void BeginResolve(object state)
        {
            Task.Run(() =>
            {
                TargetsResolverEventArgs result;
                try
                {
                    result = new TargetsResolverEventArgs(Resolve(), state, null);
                }
                catch (Exception ex)
                {
                    result = new TargetsResolverEventArgs(null, state, ex);
                }
                TargetsResolved?.Invoke(this, result);
            });
        }

        private DeploymentTarget[] Resolve()
        {
            DirectoryData data = DirectoryData.Load(_file) ?? new DirectoryData();
            var result = new List<DeploymentTarget>();
            var observer = new NetworkObserver();
            foreach (DeploymentTarget target in _targets)
            {
                var domain = target as DomainTarget;
                var workgroup = target as WorkgroupTarget;
                if (domain != null && domain.EntryType != DomainEntryType.Computer)
                {
                    List<DomainTarget> computers = string.IsNullOrEmpty(data.Domain) ? null : data.ComputersBelow(domain.LdapPath);
                    if (computers == null)
                        throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "There is no directory entry " + domain.LdapPath + ".");
                    result.AddRange(computers);
                }
                else if (workgroup != null && workgroup.IsGroup)
                    result.AddRange(WorkgroupDiscoverer.Computers(data, workgroup.SmbName));
                else
                {
                    // This computer under any of its names or addresses ("localhost" from the local-scan wizard).
                    if (target.IsLocalComputer || observer.IsLoopbackAddress(target.Name) || observer.IsLoopbackAddress(target.IPAddress))
                    {
                        DeploymentTarget local = NetworkObserver.LocalTarget(target.Name);
                        target.IPAddress = local.IPAddress;
                        target.IsLocalComputer = target.IsOnline = true;
                    }
                    result.Add(target);
                }
            }
            return result.GroupBy(t => t.Name ?? t.Uid.ToString(), StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToArray();
        }
    }
}
