using System;

namespace CALVIVAN.Application.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Case-insensitive search; an empty or null keyword matches everything, a null source matches
        /// only that.
        /// </summary>
        public static bool ContainsString(this string source, string keyword)
        {
            return string.IsNullOrEmpty(keyword) ||
                   (source != null && source.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Returns the validation message ("" when the port is valid) and sets error.
        /// </summary>
        public static string ValidateTCP(this string port, out bool error)
        {
            return ValidatePort(port, "TCP", out error);
        }

        public static string ValidateUDP(this string port, out bool error)
        {
            return ValidatePort(port, "UDP", out error);
        }

        private static string ValidatePort(string port, string protocol, out bool error)
        {
            int value;
            error = !int.TryParse(port, out value) || value < 1 || value > 65535;
            return error ? protocol + " port must be a number from 1 to 65535" : string.Empty;
        }
    }
}
