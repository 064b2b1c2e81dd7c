/*
 * Bundles an owner tag, a success callback and an extra argument that travel with asynchronous
 * discovery requests.
 */
using System;

namespace CALVIVAN.Application.Models
{
    public class OperationContext
    {
        public object UserState { get; set; }

        public Action Success { get; set; }

        public object Arg { get; set; }
    }

}
