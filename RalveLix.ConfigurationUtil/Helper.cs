/*
 * Parses numbers, booleans and dotted IPv4 text leniently, turning blank or malformed input into
 * 0, false or an empty result instead of throwing. The IP helpers split on dots and read each part
 * through ParseInt. ValidateIPAddress combines a four-group digit pattern with IPAddressToIntArray
 * to bound every part at 255. System.Linq supplies the Contains(char) and All calls used here.
 */
using System.Linq;

namespace RalveLix.ConfigurationUtil
{
    public static class Helper
    {
        public static int ParseInt(string str)
        {
            // Empty input and text that fails to parse both yield 0, since TryParse leaves 0 on
            // failure.
            if (string.IsNullOrWhiteSpace(str))
            {
                return 0;
            }

            var returnValue = 0;
            int.TryParse(str, out returnValue);
            return returnValue;
        }

        /// <summary>
        /// Same lenient rule as ParseInt: blank text or text bool.TryParse rejects yields false,
        /// and "True" or "false" parse in any letter case.
        /// </summary>
        public static bool ParseBool(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return false;
            }

            var returnValue = false;
            bool.TryParse(str, out returnValue);
            return returnValue;
        }

        public static int[] IPAddressToIntArray(string str)
        {
            var returnValue = new System.Collections.Generic.List<int>();
            // Input without a dot gives an empty array; a non-numeric part becomes 0, so
            // "192.168.1.x" yields {192, 168, 1, 0}.
            if (!string.IsNullOrWhiteSpace(str) && str.Contains('.'))
            {
                var parts = str.Split('.');
                foreach (var part in parts)
                {
                    returnValue.Add(ParseInt(part));
                }
            }

            return returnValue.ToArray();
        }

        public static string GetIPAddressWithoutPart4(string str)
        {
            if (!string.IsNullOrWhiteSpace(str) && str.Contains('.'))
            {
                return str.Substring(0, str.LastIndexOf('.') + 1);
            }
            return str;
        }

        public static int GetIPAddressPartByIndex(string str, int index)
        {
            if (string.IsNullOrWhiteSpace(str) || !str.Contains('.'))
            {
                return 0;
            }

            try
            {
                // Index is 1-based; an index outside the parts or a non-numeric part returns 0.
                return System.Convert.ToInt32(str.Split('.')[index - 1]);
            }
            catch (System.Exception)
            {
                return 0;
            }
        }

        public static bool ValidateIPAddress(string ipStr)
        {
            const string pattern = @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";
            var regex = new System.Text.RegularExpressions.Regex(pattern);
            var result = regex.Match(ipStr);
            return result.Success && IPAddressToIntArray(ipStr).All(x => x <= 255);
        }

    }
}
