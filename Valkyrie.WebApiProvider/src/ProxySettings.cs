/*
 * Process-wide proxy, read by every request that the provider and the upload helper create.
 */
using System.Net;

using Valkyrie.WebApiProvider.Contracts;

namespace Valkyrie.WebApiProvider
{
    public static class ProxySettings
    {
        public static IWebProxy Proxy { get; set; }
    }
}
