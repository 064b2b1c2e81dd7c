// Stand-in for the maker's deployment/discovery library (APTAT.DeploymentCore.Directory): directory entry kinds and errors.
using System;

namespace APTAT.DeploymentCore.Directory
{
    public enum DomainEntryType
    {
        OrganizationalUnit,
        Computer,
        Workgroup
    }

    public enum DirectoryError
    {
        NotDomainMember,
        ConnectivityFailure
    }

    public class DirectoryQueryException : Exception
    {
        public DirectoryQueryException(DirectoryError error, string message)
            : base(message)
        {
            Error = error;
        }

        public DirectoryError Error { get; }
    }
}
