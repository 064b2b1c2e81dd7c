/*
 * Defines event arguments that carry a caller's user state and an optional exception, together
 * with subclasses that add item arrays for address lookups, directory listings and resolved
 * deployment targets. The subclasses use the empty base constructor and then assign UserState
 * through its protected setter. Their error parameter defaults to null, so a successful result
 * needs only its items and the state. Exception stays publicly settable, so handlers can also set
 * or clear it later.
 */
using System;
using CALVIVAN.Application.Models;

namespace CALVIVAN.Application.Services
{
    public class DomainEventArgs : EventArgs
    {
        public DomainEventArgs(object userState, Exception error)
        {
            UserState = userState; Exception = error;
        }
        /// <summary>
        /// Leaves UserState and Exception null.
        /// </summary>
        public DomainEventArgs()
        {

        }
        public object UserState { get; protected set; }
        public Exception Exception { get; set; }
    }

    public class GetByIpAddressEventArgs : DomainEventArgs
    {
        public DeploymentItem[] Items { get; private set; }

        public GetByIpAddressEventArgs(DeploymentItem[] items, object userState, Exception error = null)
        {
            Items = items;
            UserState = userState;
            Exception = error;
        }
    }

    public class GetDirectoryItemsEventArgs : DomainEventArgs
    {
        public DirectoryItem Parent { get; private set; }
        public DirectoryItem[] Items { get; private set; }

        /// <summary>
        /// Parent carries the directory item whose children are listed in Items.
        /// </summary>
        public GetDirectoryItemsEventArgs(DirectoryItem parent, DirectoryItem[] items, object userState, Exception error = null)
        {
            Parent = parent;
            Items = items;
            UserState = userState;
            Exception = error;
        }
    }

    public class DirectoryItemsResolvedEventArgs : DomainEventArgs
    {
        public APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets.DeploymentTarget[] Items { get; private set; }

        public DirectoryItemsResolvedEventArgs(APTAT.DeploymentCore.Facade.Descent.DataContracts.DeploymentTargets.DeploymentTarget[] items, object userState, Exception error = null)
        {
            Items = items;
            UserState = userState;
            Exception = error;
        }
    }
}
