using System;
using CALVIVAN.Application.Models.ModelBase;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// A computer that can be targeted for deployment. These auto-properties raise no change
    /// notification when set.
    /// </summary>
    public class DeploymentItem : DomainObject
    {
        /// <summary>
        /// Computer name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Unique computer identifier
        /// </summary>
        public Guid TargetUid { get; set; }

        /// <summary>
        /// Ip address
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// Free text. Nothing here constrains its values.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Indicates whether this instance is online.
        /// </summary>
        public bool IsOnline { get; set; }

        /// <summary>
        /// Indicates whether this instance is local computer.
        /// </summary>
        public bool IsLocalComputer { get; set; }

        /// <summary>
        /// Lets list controls without a template show the computer name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
