#region Usings

using APTAT.DeploymentCore;
using System;
using System.Collections.Generic;
using System.Net;
using CALVIVAN.Application.Models;

#endregion

namespace CALVIVAN.Application.Services
{
    /// <summary>
    /// Interface of the service used for discovering devices that can be used for deployment from low level libraries.
    /// </summary>
    public interface ITargetsDiscoveryService
    {
        /// <summary>
        /// Occurs when get directory items operation completed succesfully.
        /// </summary>
        event EventHandler<GetDirectoryItemsEventArgs> GetDirectoryItemsCompleted;

        /// <summary>
        /// Occurs when get directory root operation completed succesfully.
        /// </summary>
        event EventHandler<GetDirectoryItemsEventArgs> GetDirectoryRootCompleted;

        /// <summary>
        /// Occurs when directory items were resolved successfully.
        /// </summary>
        event EventHandler<DirectoryItemsResolvedEventArgs> DirectoryItemsResolved;

        /// <summary>
        /// Occurs when get workgroup completed completed succesfully.
        /// </summary>
        event EventHandler<GetDirectoryItemsEventArgs> GetWorkgroupCompleted;

        /// <summary>
        /// Occurs when get by ip addresses completed completed succesfully.
        /// </summary>
        event EventHandler<GetByIpAddressEventArgs> GetByIpAddressesCompleted;

        /// <summary>
        /// Raised during automatic discovery as deployment targets are found, separately from the
        /// completion events of the explicit lookups above.
        /// </summary>
        event EventHandler<DeploymentTargetResolvingEventArgs> DeploymentTargetsAutoResolving;

        /// <summary>
        /// Gets the by ip addresses.
        /// </summary>
        /// <param name="ipAddresses">The ip addresses.</param>
        /// <param name="localAction">The action that will be executed upon completion. If this action is null, the even will be raised.</param>
        /// <param name="userState">State of the user.</param>
        void GetByIpAddresses(IEnumerable<IpAddressWrapper> ipAddresses, Action<Boolean> localAction, object userState);

        /// <summary>
        /// Gets the workgroup.
        /// </summary>
        /// <param name="workgroupName">Name of the workgroup.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="userState">State of the user.</param>
        void GetWorkgroup(string workgroupName, DirectoryItem parent, object userState);

        /// <summary>
        /// Gets the workgroups.
        /// </summary>
        /// <param name="userState">State of the user.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<GetDirectoryItemsEventArgs> GetWorkgroups(object userState);

        /// <summary>
        /// Gets the directory items.
        /// </summary>
        /// <param name="domainController">The domain controller.</param>
        /// <param name="admin">The admin.</param>
        /// <param name="password">The password.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="userState">State of the user.</param>
        void GetDirectoryItems(string domainController, string admin, string password, DirectoryItem parent, object userState);

        /// <summary>
        /// Gets the directory root.
        /// </summary>
        /// <param name="domainController">The domain controller.</param>
        /// <param name="admin">The admin.</param>
        /// <param name="password">The password.</param>
        /// <param name="userState">State of the user.</param>
        void GetDirectoryRoot(string domainController, string admin, string password, object userState);

        /// <summary>
        /// Resolves the directory items.
        /// </summary>
        /// <param name="directoryItems">The directory items.</param>
        /// <param name="admin">The admin.</param>
        /// <param name="password">The password.</param>
        /// <param name="userState">State of the user.</param>
        void ResolveDirectoryItems(DeploymentItem[] directoryItems, string admin, string password, object userState);

        /// <summary>
        /// Gets the name of the current domain.
        /// </summary>
        System.Threading.Tasks.Task<GetDomainNameResponse> GetCurrentDomainName();

        /// <summary>
        /// Determines whether [is local address] [the specified name].
        /// </summary>
        /// <param name="name">The address to check.</param>
        /// <returns></returns>
        bool IsLocalAddress(string name);

        /// <summary>
        /// Gets the target ranges.
        /// </summary>
        /// <returns></returns>
        System.Threading.Tasks.Task<List<Tuple<IPAddress, IPAddress>>> GetTargetRanges();

        /// <summary>
        /// Starts the targets auto discovery.
        /// </summary>
        void StartTargetsAutoDiscovery();

        /// <summary>
        /// Stops the discovery begun by StartTargetsAutoDiscovery; DeploymentTargetsAutoResolving
        /// is the channel through which that discovery reports targets.
        /// </summary>
        void StopTargetsAutoDiscovery();

        /// <summary>
        /// Gets the name of the current workgroup.
        /// </summary>
        string GetCurrentWorkgroupName();

        /// <summary>
        /// Gets the user logged in on this machine, next to the current domain and workgroup
        /// getters, which also describe the local environment.
        /// </summary>
        string GetLoggedInUser();
    }
}
