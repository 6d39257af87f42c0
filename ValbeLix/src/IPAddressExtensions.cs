/*
 * Checks an address against whitelist entries in the form a.b.c.d/n.
 */
using System.Collections.Generic;
using System.Net;

namespace ValbeLix
{
    static class IPAddressExtensions
    {
        /// <summary>
        /// True when the address lies in any of the subnets; entries that don't parse are skipped.
        /// </summary>
        public static bool CheckSubnetList(this IPAddress address, IEnumerable<string> subnets)
        {
            byte[] addressBytes = address.GetAddressBytes();
            foreach (string subnet in subnets)
            {
                string[] parts = subnet.Split('/');
                if (!IPAddress.TryParse(parts[0].Trim(), out IPAddress network) || !int.TryParse(parts[1].Trim(), out int prefix))
                {
                    continue;
                }
                byte[] networkBytes = network.GetAddressBytes();
                if (networkBytes.Length != addressBytes.Length)
                {
                    continue;
                }
                bool inSubnet = true;
                for (int i = 0; i < networkBytes.Length && inSubnet; i++)
                {
                    int bits = prefix - i * 8;
                    int mask = bits >= 8 ? 0xFF : bits <= 0 ? 0 : (0xFF << (8 - bits)) & 0xFF;
                    inSubnet = (networkBytes[i] & mask) == (addressBytes[i] & mask);
                }
                if (inSubnet)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
