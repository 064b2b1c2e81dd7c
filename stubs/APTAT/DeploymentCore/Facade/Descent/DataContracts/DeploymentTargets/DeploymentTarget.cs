// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore data contracts): a discovered computer.
using System;
using System.Collections;
using System.Collections.Generic;
using APTAT.DeploymentCore.Directory;

namespace APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets
{
    public class DeploymentTarget : IComputer
    {
        private bool _isSelected;

        public string Name { get; set; }

        public string DnsName { get; set; }

        public Guid Uid { get; set; }

        public bool IsLocalComputer { get; set; }

        public string IPAddress { get; set; }

        public bool IsOnline { get; set; }

        /// <summary>Set from the discovery results view; runs <see cref="SelectAction"/>.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SelectAction?.Invoke(this);
            }
        }

        public Action<DeploymentTarget> SelectAction { get; set; }

        public System.Net.IPAddress GetIPAddress()
        {
            System.Net.IPAddress address;
            return System.Net.IPAddress.TryParse(IPAddress, out address) ? address : null;
        }
    }

    /// <summary>A domain, organisational unit or computer of a directory.</summary>
    public class DomainTarget : DeploymentTarget
    {
        public string DomainName { get; set; }

        public string LdapPath { get; set; }

        public DomainEntryType EntryType { get; set; }
    }

    public class WorkgroupTarget : DeploymentTarget
    {
        public bool IsGroup { get; set; }

        public string SmbName { get; set; }
    }

    public class DeploymentTargetsCollection : IEnumerable<DeploymentTarget>
    {
        private readonly List<DeploymentTarget> _targets;

        public DeploymentTargetsCollection(int capacity)
        {
            _targets = new List<DeploymentTarget>(capacity);
        }

        public void Add(DeploymentTarget target)
        {
            _targets.Add(target);
        }

        public IEnumerator<DeploymentTarget> GetEnumerator()
        {
            return _targets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
