/*
 * Validates and normalizes the text a user types as a scan target, and turns it into an
 * endpoint-address wrapper. IpAddressWrapper normalizes Text on every set. ValidateSyntax then
 * classifies the text as a subnet, a range, a single IPv4 address or a DNS name by setting the
 * wrapper's flags and FormattedText. ValidateSize reads those flags, so it must run after
 * ValidateSyntax, and GetEndpointAddress picks the wrapper type from the same flags. Addresses are
 * compared as 32-bit integers with the first octet most significant; the remaining static helpers
 * check ports, host:port pairs and URLs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using APTAT.DeploymentCore.Facade.Descent.DataContracts.SearchCriteria.EndpointAddress;

namespace CALVIVAN.Application.Models
{
    /// <summary>
    /// Two-stage check of typed targets: ValidateSyntax checks the syntax, sets the kind flags and
    /// builds the display text; ValidateSize limits the size.
    /// </summary>
    public class IpAddressValidator
    {
        private const int MaxTargetsNetworkBits = 10;
        /// <summary>
        /// 1 &lt;&lt; 10 = 1024, the largest number of addresses a range may cover.
        /// </summary>
        private const int MaxTargetsCount = 1 << MaxTargetsNetworkBits;
        /// <summary>
        /// Requires four dot-separated decimal octets from 0 to 255; IPAddress.TryParse alone would
        /// also accept shorter forms such as a single number, so both checks must pass.
        /// </summary>
        private static readonly Regex IpV4Pattern = new Regex(
            @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$"
        );
        public bool ValidateSyntax(IpAddressWrapper o, out string s)
        {
            // The message is set before any check, so callers read s only when the result is
            // false.
            s = "Please enter valid IPv4 address subnet or range";

            // Each flag is recomputed from the current Text, so flags left by an earlier value are
            // overwritten. A mask is tested before a range, and text that fits neither falls
            // through to the single-address and DNS checks.
            o.IsMask = IsValidMask(o.Text);
            o.IsRange = IsValidRange(o.Text);
            o.IsDnsName = false;
            IPAddress ipAddress;
            if (o.IsMask)
            {
                int maskLength;
                IPAddress ip, mask;
                o.SplitMask(out ip, out mask, out maskLength);
                o.FormattedText = ip + "/" + mask;
                return true;
            }
            if (o.IsRange)
            {
                IPAddress ip1, ip2;
                o.SplitRange(out ip1, out ip2);
                var low = IpAddressWrapper.GetUInt32FromIP(ip1);
                var high = IpAddressWrapper.GetUInt32FromIP(ip2);
                if (low <= high)
                {
                    o.FormattedText = ip1 + "-" + ip2;
                    return true;
                }
                return false;
                
            }
            if (IsValidIp(o.Text, out ipAddress))
            {
                o.FormattedText = ipAddress.ToString();
                return true;
            }

            // Anything else is accepted only as a DNS name, and the flag records the outcome.
            return o.IsDnsName = IsValidDnsName(o.Text);
        }

        public bool ValidateSize(IpAddressWrapper o, out string s)
        {
            // Relies on the IsMask and IsRange flags left by ValidateSyntax; single addresses and
            // DNS names always pass.
            s = "Network Address range is too large";
            if (o.IsMask)
            {
                 int maskLength;
                IPAddress ip, mask;
                o.SplitMask(out ip, out mask, out maskLength);
                // At most MaxTargetsNetworkBits host bits pass, as many addresses as a range may
                // hold: a /22 holds 1024 addresses and passes, a /21 is refused.
                return 32 - maskLength <= MaxTargetsNetworkBits;
            }
            if (o.IsRange)
            {
                IPAddress ip1, ip2;
                o.SplitRange(out ip1, out ip2);
                var low = IpAddressWrapper.GetUInt32FromIP(ip1);
                var high = IpAddressWrapper.GetUInt32FromIP(ip2);
                return high - low < MaxTargetsCount;
            }
            return true;
        }

        public static bool IsValidIp(string addr, out IPAddress value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(addr))
            {
                return false;
            }

            // The regex fixes the dotted-quad form, TryParse produces the IPAddress, and
            // IsInValidRangeIp refuses a leading 0 octet.
            if (IpV4Pattern.IsMatch(addr) && IPAddress.TryParse(addr, out value) && IsInValidRangeIp(value))
            {
                return true;
            }
            return false;
        }

        public static string RemoveZeros(string addr)
        {
            if(string.IsNullOrEmpty(addr))
                return addr;
            var newAddresses = new List<string>();
            foreach (var address in addr.Split('-'))
            {
                var newUris = new List<string>();
                foreach (var uri in address.Split('/'))
                {
                    var newBytes = new List<string>();
                    foreach (var octet in uri.Split('.'))
                    {
                        try
                        {
                            newBytes.Add(Convert.ToInt32(octet).ToString());
                        }
                        catch(Exception)
                        {
                            return addr;
                        }                        
                    }
                    newUris.Add( string.Join(".", newBytes));
                }
                newAddresses.Add(string.Join( "/", newUris));
            }
            return string.Join("-", newAddresses);
        }

        /// <summary>
        /// Accepts address/prefix with a prefix from 0 to 32, or address/dotted mask whose one bits
        /// run unbroken from the top.
        /// </summary>
        public static bool IsValidMask (string addr)
        {
            if (string.IsNullOrWhiteSpace(addr))
                return false;
            var uris = addr.Split('/');
            if (uris.Length != 2)
                return false;
            IPAddress address;
            if (!IsValidIp(uris[0], out address))            
                return false;
            // A number that fits in a byte is taken as a prefix length, and /33 to /255 are
            // refused. Larger or non-numeric text goes on to the dotted-mask check.
            if (byte.TryParse(uris[1], out byte number))
                return number <= 32;
            if (!IsValidIp(uris[1], out address))            
                return false;
            var maskValue = IpAddressWrapper.GetUInt32FromIP(address);
            while ((maskValue & 1) == 0)
                maskValue = maskValue >> 1 | 0x80000000;            
            return maskValue== uint.MaxValue;
        }

        public static bool IsValidRange(string addr)
        {
            if (string.IsNullOrWhiteSpace(addr))
                return false;
            var uris = addr.Split('-');
            // Needs exactly one '-'; ValidateSyntax checks the order of the bounds later.
            if (uris.Length == 2)
            {
                return IsValidIp(uris[0], out IPAddress address)
                       && IsValidIp(uris[1], out address);
            }
            return false;
        }

        public static bool IsInValidRangeIp(IPAddress addr)
        {            
            // Refuses any address whose first octet is 0, such as 0.1.2.3.
            if (addr.GetAddressBytes()[0] == 0) return false;
            return true;
        }        

        private static Regex s_dnsNameLetterPattern = new Regex(@"[A-Za-z_]+");
        /// <summary>
        /// Allows up to 255 characters of dot-separated labels, each 1 to 63 letters, digits or
        /// underscores. A hyphen may follow only a word character and may not end a label.
        /// </summary>
        private static Regex s_dnsNamePattern = new Regex(@"^(?=.{1,255}$)[0-9A-Za-z_](?:(?:[0-9A-Za-z_]|\b-){0,61}[0-9A-Za-z_])?(?:\.[0-9A-Za-z_](?:(?:[0-9A-Za-z_]|\b-){0,61}[0-9A-Za-z_])?)*$");
        public static bool IsValidDnsName(string addr)
        {
            return !string.IsNullOrWhiteSpace(addr)
                &&  addr.Length < 256
                &&  s_dnsNameLetterPattern.IsMatch(addr)
                &&  s_dnsNamePattern.IsMatch(addr)
                ;
        }

        /// <summary>
        /// Accepts an IPv4 address, optionally followed by :port, where the port is any value from
        /// 0 to 65535 that ushort can parse.
        /// </summary>
        public static bool IsValidIpWithPort(string endpoint)
        {
            if (string.IsNullOrWhiteSpace(endpoint))
                return false;
            // A second ':' makes three parts and is refused, which also rules out IPv6 text.
            var uris = endpoint.Split(':');
            if (uris.Length > 2 || uris.Length<1)
                return false;
            if (!IsValidIp(uris[0], out IPAddress address))            
                return false;
            if(uris.Length > 1)
            {
                ushort value;
                if (!ushort.TryParse(uris[1], out value))
                    return false;
            }
            return true;
        }
        
        public static bool IsValidDnsNameWithPort(string endpoint)
        {            
            if (string.IsNullOrWhiteSpace(endpoint))
                return false;
            var uris = endpoint.Split(':');
            if (uris.Length > 2 || uris.Length < 1)
                return false;

            if (!IsValidDnsName(uris[0]))            
                return false;

            if (uris.Length > 1)
            {
                ushort value;
                if (!ushort.TryParse(uris[1], out value))
                    return false;
            }
            return true;            
        }

        public static bool IsValidPort(int port)
        {
            return port > 0 && port <= 65535;
        } 
        
        /// <summary>
        /// Accepts an absolute URI when all of these hold: the scheme equals one of the shemas
        /// entries (if a list is given), the host is a DNS name or an IPv4 address, and the port is
        /// from 1 to 65535. Malformed text is caught and returns false.
        /// </summary>
        public static bool IsValidWebAddress(string endpoint, IEnumerable<string> shemas = null)
        {
            if (string.IsNullOrWhiteSpace(endpoint))
                return false;
            UriBuilder uriBuilder;
            try
            {
                uriBuilder = new UriBuilder(new Uri(endpoint));
                Uri uri = uriBuilder.Uri;
            }
            catch
            {
                return false;
            }

            var scheme = uriBuilder.Scheme;
            var host = uriBuilder.Host;
            // UriBuilder carries the scheme's default port when none is written, for example 80
            // for http.
            var port = uriBuilder.Port;

            if(shemas != null)
            {
                bool contains = false;
                foreach(var s in shemas)
                {
                    // Plain == is case-sensitive, and Uri reports the scheme in lower case, so
                    // entries must be lower case to match.
                    if(scheme == s)
                    {
                        contains = true;
                        break;
                    }
                }
                if (!contains) return false;
            }

            var isValidDnsName = IsValidDnsName(host);
            // Host holds no port here, so this amounts to the IPv4 check alone.
            var isValidIpWithPort = IsValidIpWithPort(host);
            var isValidPort = IsValidPort(port);
        

            return (isValidDnsName || isValidIpWithPort) && isValidPort;
        }
    }

    /// <summary>
    /// Holds one typed target. Text is the normalized input, FormattedText the canonical form set
    /// by ValidateSyntax, and the three flags its kind; sorting and ToString use FormattedText.
    /// </summary>
    public class IpAddressWrapper : DomainObject, IComparable<IpAddressWrapper>, IComparable
    {
        public static readonly IpAddressValidator Validator = new IpAddressValidator();

        public bool IsMask { get; set; }
        public bool IsRange { get; set; }
        public bool IsDnsName { get; set; }
        
        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                _text = value.Replace(" ", "");
                _text = IpAddressValidator.RemoveZeros(_text);
                RaisePropertyChanged(nameof(Text));
                // FormattedText is announced too, because its getter falls back to Text until a
                // formatted value is set.
                RaisePropertyChanged(nameof(FormattedText));
            }
        }
        
        private string _formattedText;
        public string FormattedText
        {
            get => _formattedText ?? _text;
            set
            {
                _formattedText = value;                
                RaisePropertyChanged(nameof(FormattedText));
            }
        }

        public void SplitMask(out IPAddress network, out IPAddress mask, out int maskLength)
        {
            // Expects text with one '/' whose parts already passed IsValidMask; Parse throws
            // otherwise. In both notations, maskLength returns the prefix length.
            var split = Text.Split('/');

            network = IPAddress.Parse(split[0]);
            var length = split[1];
            if (byte.TryParse(length, out byte lengthAsByte))
            {
                // Shifted as a ulong, so a prefix of 0 (len 32) gives an all-zero mask.
                var len = 32 - lengthAsByte;
                // For /22, len is 10, and 0xFFFFFFFF >> 10 << 10 = 0xFFFFFC00, which is
                // 255.255.252.0.
                var maskbits = (ulong)uint.MaxValue >> len << len;
                mask = GetIPFromUInt32((uint)maskbits);
                maskLength = lengthAsByte;
            }
            else
            {
                mask = IPAddress.Parse(split[1]);
                maskLength = 32;
                var res = GetUInt32FromIP(mask);
                while ((res & 1) == 0U && maskLength > 0)
                {
                    res >>= 1;
                    maskLength--;
                }
            }

        }

        public void SplitRange(out IPAddress result1, out IPAddress result2)
        {
            // Expects exactly the two-part text that IsValidRange accepted; Parse throws
            // otherwise.
            var split = Text.Split('-');

            result1 = IPAddress.Parse(split[0]);
            result2 = IPAddress.Parse(split[1]);
        }

        public static IPAddress GetIPFromUInt32(uint value)
        {
            // Reverses GetUInt32FromIP. On a little-endian host, 0xFFFFFC00 is byte-swapped into
            // the upper half of a long and shifted down to 0x00FCFFFF. IPAddress reads that value
            // low byte first, giving 255.255.252.0.
            return new IPAddress((uint)(IPAddress.HostToNetworkOrder((long)value) >> 32));
        }

        public static uint GetUInt32FromIP(IPAddress ip)
        {
            byte[] addr = ip.GetAddressBytes();
            uint address = BitConverter.ToUInt32(addr, 0);
            return (uint)(IPAddress.NetworkToHostOrder((long)address) >> 32);
        }

        /// <summary>
        /// The kind flags decide the wrapper in the same order ValidateSyntax sets them; a plain address
        /// uses the formatted text.
        /// </summary>
        public EndpointAddressWrapper GetEndpointAddress()
        {
            if (IsMask)
            {
                int maskLength;
                IPAddress ip, mask;
                SplitMask(out ip, out mask, out maskLength);
                return new SubnetAddressWrapper(new SubnetAddress
                {
                    IPAddress = ip.ToString(),
                    SubnetMask = mask.ToString()
                });
            }
            if (IsRange)
            {
                IPAddress ip1, ip2;
                SplitRange(out ip1, out ip2);
                return new IPRangeAddressWrapper(new IPRangeAddress
                {
                    StartAddress = ip1.ToString(),
                    EndAddress = ip2.ToString()
                });
            }
            if (IsDnsName)
            {
                // The DNS name keeps Text as typed, with only spaces removed.
                return new DnsNameAddressWrapper(new DnsNameAddress
                {
                    DnsName = Text
                });
            }
            return new SingleIPAddressWrapper
            {
                IPAddress = FormattedText
            };
        }

        public void ClearValidationError()
        {
            // Re-announces Text without changing it, so bindings on Text read it again.
            RaisePropertyChanged(nameof(Text));
        }

        public int CompareTo(IpAddressWrapper other)
        {
            return other != null ? FormattedText.CompareTo(other.FormattedText) : 1;
        }

        int IComparable.CompareTo(object obj)
        {
            // Any object that is not a wrapper becomes null, so this one sorts after it.
            return CompareTo(obj as IpAddressWrapper);
        }

        public override string ToString()
        {
            return FormattedText;
        }
    }
}
