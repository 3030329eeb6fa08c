using System.Net;
using System.Collections.Generic;
using ObleNex.IQPhoenix;

namespace Utils
{
    /// <summary>
    /// Implements a set of static utility functions.
    /// </summary>
    public static class Util
    {
        private static List<uint> gsauceProducts;

        /// <summary>
        /// Each setting entry is parsed as hex, so "1A" gives 26. A non-hex entry throws on the
        /// first use of Util, wrapped in TypeInitializationException.
        /// </summary>
        static Util()
        {
            System.Collections.Specialized.StringCollection gsauceProductsStrings = ObleNex.IQPhoenix.Properties.Settings.Default.GsauceProducts;
            gsauceProducts = new List<uint>();
            foreach (string deviceType in gsauceProductsStrings)
            {
                uint deviceTypeId = System.Convert.ToUInt32(deviceType, 16);
                gsauceProducts.Add(deviceTypeId);
            }

        }


        public static List<uint> GsauceProducts
        {
            get { return gsauceProducts; }
        }




        /// <summary>
        /// Converts a binary MAC address (eg from 16 power device type packet) to a string
        /// </summary>
        /// <param name="MACAddr">6-byte big-endian MAC address</param>
        public static string GetMACString(byte[] MACAddr)
        {
            // Needs at least 6 bytes. Example: 00 1A 2B 3C 4D 5E gives "00:1A:2B:3C:4D:5E".
            string MACStr = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                                    MACAddr[0], MACAddr[1], MACAddr[2], MACAddr[3], MACAddr[4], MACAddr[5]);
            return MACStr;
        }

        /// <summary>
        /// Converts a 32-bit IP address to the standard display string
        /// </summary>
        /// <param name="IPAddr">IP Address in Network Order</param>
        public static string GetIPStringFromNetworkOrder(uint IPAddr)
        {
            string IPStr = string.Format("{0:D}.{1:D}.{2:D}.{3:D}",
                                          (IPAddr & 0x000000FF), (IPAddr & 0x0000FF00) >> 8,
                                          (IPAddr & 0x00FF0000) >> 16, (IPAddr & 0xFF000000) >> 24);
            return IPStr;
        }

        /// <summary>
        /// Converts a 32-bit IP address to the standard display string
        /// </summary>
        /// <param name="IPAddr">IP Address in Host Order</param>
        public static string GetIPStringFromHostOrder(uint IPAddr)
        {
            string IPStr = string.Format("{0:D}.{1:D}.{2:D}.{3:D}",
                                          (IPAddr & 0xFF000000) >> 24, (IPAddr & 0x00FF0000) >> 16,
                                          (IPAddr & 0x0000FF00) >> 8, (IPAddr & 0x000000FF));
            return IPStr;
        }

        /// <summary>
        /// Takes a 4-byte big-endian address and converts is to a little endian
        /// address stored as a uint
        /// </summary>
        /// <param name="Address">4-byte big endian address</param>
        /// <returns>Hex little endian representation of the supplied address</returns>
        public static uint AddressBytesToUInt32(byte[] Address)
        {
            uint result = 0;

            for (int i = 0; i < 4; i++)
            {
                // Address[0] goes to the lowest byte, the layout GetIPStringFromNetworkOrder
                // reads. Example: 192,168,0,1 gives 0x0100A8C0.
                result |= ((uint)Address[i]) << (i * 8);
            }

            return result;
        }


        public static uint IPStrToHostOrderUInt(string ipStr)
        {
            string[] ipByteArray = ipStr.Split('.');
            uint intIP = 0;

            foreach (string ipStrByte in ipByteArray)
            {

                intIP = (intIP << 8) ^ uint.Parse(ipStrByte);
               
            }

            return intIP;
        }

        public static uint IPStrToNetwordOrderUint(string ipStr)
        {
            //convert client address string to a network byte order integer value
            IPAddress ip = IPAddress.Parse(ipStr);

            //convert the network byte order address string to an array of bytes
            byte[] ipByteArray = ip.GetAddressBytes();

            //convert the network byte order byte array to host byte order
            uint ipUint = 0;
            // The first address byte goes lowest, the same layout AddressBytesToUInt32 produces.
            ipUint = ((uint)ipByteArray[3]) << 24;
            ipUint += ((uint)ipByteArray[2]) << 16;
            ipUint += ((uint)ipByteArray[1]) << 8;
            ipUint += ((uint)ipByteArray[0]);

            return ipUint;
        }

        /// <summary>
        /// Do a deep comparison on 2 byte arrays
        /// </summary>
        /// <param name="data1"></param>
        /// <param name="data2"></param>
        /// <returns></returns>
        public static bool CompareByteArrays(byte[] data1, byte[] data2)
        {
            // Make sure they're both the same
            if (data1 == null && data2 == null) return true;
            if (data1 == null || data2 == null) return false;

            if (data1.Length != data2.Length) return false;

            for (int i = 0; i < data1.Length; i++)
                if (data1[i] != data2[i]) return false;
            return true;
        }

    }
}
