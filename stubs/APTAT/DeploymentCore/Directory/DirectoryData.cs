// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore.Directory): the directory is read from a
// JSON data file instead of a domain controller. LDAP paths look like "LDAP://CN=PC-01,OU=Sales,DC=corp,DC=example".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets;

namespace APTAT.DeploymentCore.Directory
{
    internal class DirectoryData
    {
        public string Domain { get; set; }

        public string DomainController { get; set; }

        public List<OrganizationalUnitData> OrganizationalUnits { get; set; } = new List<OrganizationalUnitData>();

        public List<string> Computers { get; set; } = new List<string>();

        public List<WorkgroupData> Workgroups { get; set; } = new List<WorkgroupData>();

        /// <summary>The data in the file, or null when no file is named or it does not exist.</summary>
        public static DirectoryData Load(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
                return null;
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true
            };
            try
            {
                return JsonSerializer.Deserialize<DirectoryData>(File.ReadAllText(file), options) ?? new DirectoryData();
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                throw new DirectoryQueryException(DirectoryError.ConnectivityFailure, "The directory data file cannot be read: " + ex.Message);
            }
        }

        public string DistinguishedName
        {
            get { return string.Join(",", Domain.Split('.').Select(p => "DC=" + p)); }
        }

        public DomainTarget Root()
        {
            return new DomainTarget
            {
                Name = DistinguishedName,
                DnsName = Domain,
                DomainName = Domain,
                LdapPath = "LDAP://" + DistinguishedName,
                EntryType = DomainEntryType.Workgroup, // shown by the program as the tree root
                Uid = Guid.NewGuid()
            };
        }

        /// <summary>Direct children of the container at ldapPath; null when there is no such container.</summary>
        public List<DomainTarget> Children(string ldapPath)
        {
            return Children(ldapPath, "LDAP://" + DistinguishedName, OrganizationalUnits, Computers);
        }

        /// <summary>Every computer below the container at ldapPath; null when there is no such container.</summary>
        public List<DomainTarget> ComputersBelow(string ldapPath)
        {
            List<DomainTarget> children = Children(ldapPath);
            if (children == null)
                return null;
            return children.SelectMany(c => c.EntryType == DomainEntryType.Computer ? new List<DomainTarget> { c } : ComputersBelow(c.LdapPath)).ToList();
        }

        public DeploymentTarget WorkgroupComputer(string name)
        {
            if (string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return NetworkObserver.LocalTarget(name);
            return new DeploymentTarget { Name = name, Uid = Guid.NewGuid() };
        }

        private List<DomainTarget> Children(string ldapPath, string containerPath, List<OrganizationalUnitData> units, List<string> computers)
        {
            string dn = containerPath.Substring("LDAP://".Length);
            if (string.Equals(ldapPath, containerPath, StringComparison.OrdinalIgnoreCase))
            {
                var result = (units ?? new List<OrganizationalUnitData>()).Select(u => new DomainTarget
                {
                    Name = u.Name,
                    DomainName = Domain,
                    LdapPath = "LDAP://OU=" + u.Name + "," + dn,
                    EntryType = DomainEntryType.OrganizationalUnit,
                    Uid = Guid.NewGuid()
                }).ToList();
                result.AddRange((computers ?? new List<string>()).Select(c => Computer(c, dn)));
                return result;
            }
            return (units ?? new List<OrganizationalUnitData>())
                .Select(u => Children(ldapPath, "LDAP://OU=" + u.Name + "," + dn, u.OrganizationalUnits, u.Computers))
                .FirstOrDefault(c => c != null);
        }

        private DomainTarget Computer(string name, string parentDn)
        {
            DeploymentTarget local = string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                ? NetworkObserver.LocalTarget(name)
                : null;
            return new DomainTarget
            {
                Name = name,
                DnsName = name + "." + Domain,
                DomainName = Domain,
                LdapPath = "LDAP://CN=" + name + "," + parentDn,
                EntryType = DomainEntryType.Computer,
                Uid = Guid.NewGuid(),
                IPAddress = local?.IPAddress,
                IsLocalComputer = local != null,
                IsOnline = local != null
            };
        }
    }

    internal class OrganizationalUnitData
    {
        public string Name { get; set; }

        public List<OrganizationalUnitData> OrganizationalUnits { get; set; } = new List<OrganizationalUnitData>();

        public List<string> Computers { get; set; } = new List<string>();
    }

    internal class WorkgroupData
    {
        public string Name { get; set; }

        public List<string> Computers { get; set; } = new List<string>();
    }
}
