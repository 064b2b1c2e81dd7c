/*
 * Exposes proxy credentials as a NetworkCredential.
 */
using System.Net;

namespace CALVIVAN.Application.Models
{
    public interface IProxySettingsViewModel
    {
        NetworkCredential GetProxyCredentials();
    }
}
