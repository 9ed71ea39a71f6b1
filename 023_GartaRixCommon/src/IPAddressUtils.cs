using System;
using System.Net;

namespace GartaRix.Common
{
    public class IPAddressUtils
    {
        public IPAddressUtils()
        {
        }

        /// <summary>
        /// Validate an IP address and it's ip/nnn formatted network
        /// </summary>
        /// <param name="address"></param>
        /// <param name="allowed"></param>
        /// <returns></returns>
        public static bool IsValidAddress(string address, string allowed)
        {
            IPAddress parsedAddress;
            if (!IPAddress.TryParse(address, out parsedAddress))
                return false;
            // With no "/" the whole address must match, as a /32.
            int bits = 32;
            if (allowed.Contains("/"))
            {
                string[] parts = allowed.Split('/');
                bits = int.Parse(parts[1]);
                allowed = parts[0];
            }
            IPAddress parsedAllow;
            if (IPAddress.TryParse(allowed, out parsedAllow))
            {
                // The mask keeps the low bits because the address bytes are packed with byte 0
                // lowest; for /24 the mask is 0x00FFFFFF, keeping the first three octets.
                uint mask = (uint)(0xFFFFFFFFUL >> (32 - bits)); // 64-bit shift, so /0 gives an empty mask
                //check if the addresses are from the same subnet after applying the /nn mask 
                byte[] testAddressBytes = parsedAddress.GetAddressBytes();
                byte[] allowedAddressBytes = parsedAllow.GetAddressBytes();
                // Packing is reversed against network order so that the low-bit mask lines up with
                // the leading octets.
                UInt32 testAddressInt = (UInt32)((testAddressBytes[3] << 24) | (testAddressBytes[2] << 16) | (testAddressBytes[1] << 8) | testAddressBytes[0]) & mask;
                UInt32 allowedAddressInt = (UInt32)((allowedAddressBytes[3] << 24) | (allowedAddressBytes[2] << 16) | (allowedAddressBytes[1] << 8) | allowedAddressBytes[0]) & mask;
                return testAddressInt == allowedAddressInt;
            }
            // An unparsable allowed value always rejects.
            return false;
        }

        /// <summary>
        /// Get the broadcast addres based on the passed IP address/CIDR. ex "192.168.1.12/16"
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static IPAddress ParseBroadcastAddress(string address)
        {
            if (address.Contains("/"))
            {
                string[] parts = address.Split('/');
                return ParseBroadcastAddress(parts[0], int.Parse(parts[1]));
            }
            else
            {
                return IPAddress.Parse(address);
            }
        }

        /// <summary>
        /// Get the broadcast address based on an IP address/bits
        /// </summary>
        /// <param name="address"></param>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static IPAddress ParseBroadcastAddress(string address, int bits)
        {
            // Host bits are set by OR with ~mask; for /16 the inverse of 0x0000FFFF fills octets
            // three and four with 255.
            uint mask = (uint)(0xFFFFFFFFUL >> (32 - bits)); // 64-bit shift, so /0 gives an empty mask
            byte[] testAddressBytes = IPAddress.Parse(address).GetAddressBytes();
            UInt32 testAddressInt = (UInt32)((testAddressBytes[3] << 24) | (testAddressBytes[2] << 16) | (testAddressBytes[1] << 8) | testAddressBytes[0]);
            // The IPAddress(long) constructor reads the value with byte 0 lowest, matching the
            // packing above.
            return new IPAddress(testAddressInt | ~mask);
        }

    }
}
