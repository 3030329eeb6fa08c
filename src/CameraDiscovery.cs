/*
 * Finds cameras and reads their network settings in two ways. Local discovery goes through the
 * IQDeviceApi search handle, and remote discovery sends HTTP OID queries to each address in a
 * range. DiscoverLocalCameras and RediscoverLocalCamera share one search handle, so both hold
 * rediscoveryLock while they use it. DiscoverGlobalCameras scans on a background delegate call and
 * hands the results to a callback; CancelGlobalSearch sets a shared flag that ends the scan early.
 * DiscoverCameraHttp builds a Camera from its MAC reply, fills the rest through
 * GetMultipleProperties, and decides whether it is local by comparing its address against the
 * host's own subnets, which the static constructor collects once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using IQDeviceDll;
using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Properties;
using System.Runtime.InteropServices;
using Utils;
using log4net;

namespace ObleNex.IQPhoenix
{
    /// <summary>
    ///     The CameraDiscovery class uses the device dll functions
    ///     plus http queries  to discover cameras
    ///     and find out their network config.
    /// </summary>
    public class CameraDiscovery
    {
        internal const string IpRegExPattern = @"^([01]?\d\d?|2[0-4]\d|25[0-5])\." +
                                                   @"([01]?\d\d?|2[0-4]\d|25[0-5])\." +
                                                   @"([01]?\d\d?|2[0-4]\d|25[0-5])\." +
                                                   @"([01]?\d\d?|2[0-4]\d|25[0-5])$";

        /// <summary>
        /// Device search handle; zero means InitDiscovery has not yet produced one, and later
        /// searches reinitialise the same handle.
        /// </summary>
        private static UInt64 handleSearch;
        private static object rediscoveryLock = new object();

        /// <summary>
        /// Written by CancelGlobalSearch and reset by DiscoverGlobalCameras; DiscoverGlobalAsynch
        /// reads it before each address to stop scanning.
        /// </summary>
        private static bool globalSearchCancelled;

        private static bool discoverLocalPerformed = false;

        /// <summary>
        /// Filled once by the static constructor with the host's non-loopback addresses that carry
        /// an IPv4 mask; IsLocal reads it.
        /// </summary>
        private static readonly List<UnicastIPAddressInformation> UnicastIPInfoCol;

        public static ulong HandleSearch
        {
            get { return handleSearch; }
        }


        internal static bool isValidIp(string ipStr)
        {
            IPAddress ipAddr;
            // IPAddress.TryParse also accepts forms other than four dotted octets, such as IPv6
            // text, so this is looser than IpRegExPattern.
            return IPAddress.TryParse(ipStr, out ipAddr);
        }



        /// <summary>
        ///     returns True after the first successful local camera discovery.
        ///     It can be use to decided if the discovery toolbar button
        ///     should be enabled.
        /// </summary>
        public static bool DiscoverLocalPerformed
        {
            get { return discoverLocalPerformed; }
        }

        /// <summary>
        ///     Indentifies all camera in the local network that are in the same
        ///     range.
        /// </summary>
        /// <returns>List of discovered camera structs</returns>
        public static List<Camera> DiscoverLocalCameras()
        {
            UInt32 numCamerasFound;
            List<Camera> discCamL = new List<Camera>();

            // The device handle is created once and then reinitialised for later searches. It is
            // shared with RediscoverLocalCamera, so the search holds rediscoveryLock as it does.
            lock (rediscoveryLock)
            {
                if (handleSearch == 0)
                    IQDeviceApi.InitDiscovery(out handleSearch);
                else
                    IQDeviceApi.ReinitDiscovery(handleSearch);

                // DiscoverCameras reports a count, and each camera is then read by its index from
                // 0 to count minus one on the same handle.
                IQDeviceApi.DiscoverCameras(handleSearch, out numCamerasFound);

                for (UInt32 index = 0; index < numCamerasFound; index++)
                {
                    var camInfo = new DEVICE_INFO();

                    IQDeviceApi.GetCameraProperties(handleSearch, index, ref camInfo);
                    var cam = new Camera { Info = camInfo, IsLocal = true, FromConfig = false };
                    discCamL.Add(cam);
                }
            }

            // string.Compare sorts by culture, and a camera with a null name comes before any
            // named one.
            discCamL.Sort(CamComparisonByName);
            discoverLocalPerformed = true;
            return discCamL;
        }

        public static void DiscoverGlobalCameras(
            string startIp,
            string endIp,
            int httpPort,
            string password,
            Dictionary<string,Camera> knowCamerasInRange, 
            ProcessCamerasDelegate clientCallback)
        {
            // The flag is cleared before the background scan starts, so a cancel left over from an
            // earlier search does not stop this one.
            globalSearchCancelled = false;
            DiscoverGlobalDelegate d = DiscoverGlobalAsynch;
            // BeginInvoke returns at once and the caller is not blocked; results arrive only
            // through clientCallback, which runs on the scanning thread.
            d.BeginInvoke(startIp, endIp, httpPort, password, knowCamerasInRange, clientCallback, null, null);
        }

        private static void DiscoverGlobalAsynch(
            string startIp,
            string endIp,
            int httpPort,
            string password,
            Dictionary<string, Camera> knowCamerasInRange,
            ProcessCamerasDelegate clientCallback)
        {
            uint startIpHostInt = Util.IPStrToHostOrderUInt(startIp);
            uint endIpHostInt = Util.IPStrToHostOrderUInt(endIp);
            List<Camera> discoveredCameraCol = new List<Camera>();
            // The cancel flag is checked only between probes, so a cancel takes effect after the
            // current HTTP query; cameras found so far are still passed to the callback.
            for (uint ip = startIpHostInt; ip <= endIpHostInt && !globalSearchCancelled; ip++)
            {
                Camera camera = DiscoverCameraHttp(Util.GetIPStringFromHostOrder(ip) + ":" + httpPort, password);
                
                if (camera == null) // Try to see if we ping a camera with a different HTTP port as known camera
                {
                    Camera knowCamera = GetKnowCameraForIpHostOrder(knowCamerasInRange, ip);
                    // The second probe is made only when a known camera sits at this address on a
                    // port other than the one being scanned, so a camera on a non-default port is
                    // still found.
                    if( knowCamera != null && knowCamera.Info.httpPort != httpPort)  // try to discover something at that address on port of known camera
                    {
                        camera = DiscoverCameraHttp(knowCamera.IpAddressStr + ":" + knowCamera.Info.httpPort, password);
                    }
                }
                if (camera != null)
                {
                    discoveredCameraCol.Add(camera);
                }
            }
            Program.logger.Info("Asynch global discovery done. " + discoveredCameraCol.Count + " cameras discovered.");
            clientCallback(discoveredCameraCol);
        }

        private static Camera GetKnowCameraForIpHostOrder(Dictionary<string, Camera> knowCamerasInRange, uint ipHostOrder)
        {
            // The scan is linear and returns the first camera whose stored IP matches; dictionary
            // keys are not used.
            foreach (var pair in knowCamerasInRange)
            {
                if (Util.IPStrToHostOrderUInt(pair.Value.IpAddressStr) == ipHostOrder)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public static void CancelGlobalSearch()
        {
            globalSearchCancelled = true;
        }

        static CameraDiscovery()
        {
            // initialize the IP info col so we can determine if a camera is local or not
            UnicastIPInfoCol = new List<UnicastIPAddressInformation>();
            var NICs = NetworkInterface.GetAllNetworkInterfaces();
            UnicastIPAddressInformationCollection UnicastIPInfo;
            foreach (NetworkInterface Interface in NICs)
            {
                // Loopback is skipped so that 127.x addresses never make a camera count as local.
                if (Interface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;

                UnicastIPInfo = Interface.GetIPProperties().UnicastAddresses;
                Program.logger.Info(string.Format("NIC {0}, type: {1}", Interface.Name, Interface.NetworkInterfaceType));
                foreach (UnicastIPAddressInformation UniCast in UnicastIPInfo)
                {
                    // Only addresses that have an IPv4 mask are kept, because IsLocal needs the
                    // mask to compare subnets.
                    if (UniCast.Address != null && UniCast.IPv4Mask != null)
                    {
                        UnicastIPInfoCol.Add(UniCast);
                        Program.logger.Info(string.Format("\tIP Address: {0}, subnet Mask: {1}", UniCast.Address, UniCast.IPv4Mask));

                    }
                }
            }
        }

        private static bool IsLocal(uint ipInt)
        {
            foreach (var uniCast in UnicastIPInfoCol)
            {
                uint deviceUint = Util.AddressBytesToUInt32(uniCast.Address.GetAddressBytes());
                uint maskUint = Util.AddressBytesToUInt32(uniCast.IPv4Mask.GetAddressBytes());
                if (maskUint != 0 && (deviceUint & maskUint) == (ipInt & maskUint))
                {
                    Program.logger.Info(string.Format("{0} is in the {1} network", Util.GetIPStringFromNetworkOrder(ipInt), uniCast.Address));
                    return true;
                }
            }
            return false;
        }

        public static Camera DiscoverCameraHttp(string ipAndPort, string password)
        {
            Camera camera = null;
            string macStr = null;
            try
            {
                // OID 2.7 is asked for first, and the camera is built only if the reply starts
                // with the expected MAC prefix; a null reply or any other prefix gives null.
                macStr = HttpClient.GetOid(ipAndPort, password, "2.7");
                if (macStr != null && macStr.ToLowerInvariant().StartsWith("00-50-1a"))
                {
                    Program.logger.Info("Found camera " + macStr);
                    // Groups may be separated by '-' or ':'; each group is parsed as hex, so "1a"
                    // becomes 26, and the array has as many bytes as there are groups.
                    string[] bytes = macStr.Split(new[] { '-', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    var macAddrBytes = new byte[bytes.Length];
                    for (int i = 0; i < macAddrBytes.Length; i++)
                    {
                        macAddrBytes[i] = byte.Parse(bytes[i], System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    camera = new Camera();
                    camera.Info.macAddr = macAddrBytes;
                    camera.AdminPassword = password;
                    camera.IsLocal = false;
                    // This fills the IP address, name, HTTP port and other fields, so IpAddressStr
                    // and Info.ipAddr are only meaningful after this call.
                    GetMultipleProperties(ipAndPort, camera);
                    
                    // Temporary work around for a bug in the camera. link local address are local even though the look global.
                    if (camera.IpAddressStr.StartsWith("169.254"))
                    {
                        camera.IsLocal = true;
                    }
                    else
                    {
                        camera.IsLocal = IsLocal(camera.Info.ipAddr);
                    }
                    Program.logger.Info(camera + " is local " + camera.IsLocal);
                }
            }
            catch (Exception e)
            {
                Program.logger.Error(macStr + "DiscoveryCameraHttp exception: " + e.Message + Environment.NewLine + e.StackTrace);
                // Any failure, including a hex parse error or a DNS lookup error in
                // GetMultipleProperties, is logged and gives null, so a range scan keeps going.
                camera = null;
            }
            return camera;
        }

        private static void GetMultipleProperties(string hostAndPort, Camera camera)
        {
            // Several OIDs are asked for in one request, joined with '&'; the reply is parsed as
            // key=value lines.
            string propStrings = HttpClient.GetOid(hostAndPort, camera.AdminPassword, "2.4&2.8&2.21&2.5&3.6.1&3.6.2&7.1");
            if (propStrings != null)
            {
                // Only the text before the first ':' is used as the host; the port part is dropped
                // because the camera's own reported port, key 7.1, sets httpPort.
                var ipAndPort = hostAndPort.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                string hostIp = ipAndPort[0];
                if (!isValidIp(ipAndPort[0]))
                {
                    // Host can be something like 10.8.2.102/fc/sublca but the response ip only contains the IP.
                    var hostEntry = Dns.GetHostEntry(ipAndPort[0]);
                    if (hostEntry.AddressList.Count() > 0)
                    {
                        // The first resolved address is used; if DNS returns none, hostIp stays
                        // the original host text and is converted as it is.
                        hostIp = hostEntry.AddressList[0].ToString();
                    }
                }
                camera.Info.ipAddr = Util.IPStrToNetwordOrderUint(hostIp);
                camera.IsMissing = false;
                camera.FromConfig = false;
                // The reply is split on CRLF. A line like "2.4=Lobby" sets the name. A line with
                // an empty value, or with a second '=', does not split into exactly two parts and
                // is ignored.
                var lines = propStrings.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var line in lines)
                {
                    var keyAndValue = line.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyAndValue.Length == 2)
                    {
                        switch (keyAndValue[0])
                        {
                            case "2.4":
                                camera.Info.name = keyAndValue[1];
                                break;
                            case "2.8":
                                camera.Info.product = keyAndValue[1];
                                break;
                            case "2.21":
                                // The platform value is read as hex, so "1A" becomes 26; a non-hex
                                // value throws out of this method.
                                camera.Info.platform = UInt32.Parse(keyAndValue[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                                break;
                            case "2.5":
                                camera.Info.firmwareVersion = keyAndValue[1];
                                break;
                            case "3.6.1":
                                camera.Info.subnet = Util.IPStrToNetwordOrderUint(keyAndValue[1]);
                                break;
                            case "3.6.2":
                                camera.Info.gateway = Util.IPStrToNetwordOrderUint(keyAndValue[1]);
                                break;
                            case "7.1":
                                camera.Info.httpPort = int.Parse(keyAndValue[1]);
                                break;
                        }
                    }
                }
            }
        }

        public static void GetCameraPropertiesHttp(Camera camera)
        {
            // The camera's stored address and port are used, so it must already have been
            // discovered; parse errors are not caught here.
            GetMultipleProperties(camera.IpAddressStr + ":" + camera.Info.httpPort, camera);
        }

        /// <summary>
        ///     Comparison function used in list sorting.
        /// </summary>
        public static int CamComparisonByName(Camera x, Camera y)
        {
            return string.Compare(x.Info.name, y.Info.name);
        }

        /// <summary>
        ///     Tries to rediscover a camera that was deep in idle state on the local segment.
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        private static bool RediscoverLocalCamera(Camera camera)
        {
            Program.logger.Info("Camera discovery. Rediscovering " + camera);
            bool discovered = false;

            // The lock is held through all retries, including the sleeps, so DiscoverLocalCameras
            // waits until rediscovery ends; an early return still releases it.
            lock(rediscoveryLock)
            {
                ERROR_CODE errorCode = ERROR_CODE.FAILURE;
                if (handleSearch == 0)
                    errorCode = IQDeviceApi.InitDiscovery(out handleSearch);
                else
                    errorCode = IQDeviceApi.ReinitDiscovery(handleSearch);
                if (errorCode != ERROR_CODE.SUCCESS)
                    return false;
                Program.logger.Info("****trying in-range discovery" + camera.DisplayString);
                var numAttempts = 0;
                // At most three range searches are made, and after each miss, including the last,
                // there is a 10-second sleep, so a camera that is not found takes about 30
                // seconds.
                while (numAttempts < 3 && !discovered)
                {
                    // The last MAC byte is passed as both the start and the end of the range, so
                    // each search asks about a single value.
                    byte ipLowByte = camera.Info.macAddr[camera.Info.macAddr.Length - 1];
                    UInt32 devicesFound;
                    IQDeviceApi.FindDevicesInRange(handleSearch, ipLowByte, ipLowByte, out devicesFound);
                    for (int i = 0; i < devicesFound; i++)
                    {
                        var camInfo = new DEVICE_INFO();

                        IQDeviceApi.GetCameraProperties(handleSearch, (uint)i, ref camInfo);
                        Program.logger.Info(string.Format("In-range query device {0}: {1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}-{6:X2} ",
                            i, camInfo.macAddr[0], camInfo.macAddr[1], camInfo.macAddr[2], camInfo.macAddr[3], camInfo.macAddr[4], camInfo.macAddr[5]));
                        // The match is made by MAC address; on success the whole DEVICE_INFO is
                        // replaced with the fresh one from the device API.
                        if (Util.CompareByteArrays(camera.Info.macAddr, camInfo.macAddr))
                        {
                            discovered = true;
                            Program.logger.Info("****Found " + camera.DisplayString + " via in-range discovery.");
                            camera.Info = camInfo;
                            camera.FromConfig = false;
                            break;
                        }
                    }
                    if (!discovered)
                    {
                        Program.logger.Info("****Did not find " + camera.DisplayString + " via in-range discovery. Trying again");
                        System.Threading.Thread.Sleep(10000);
                    }
                    numAttempts++;
                }
            }
            return discovered;
        }

        private static bool RediscoverGlobalCamera(Camera camera)
        {
            Program.logger.Info("Camera discovery. Rediscovering " + camera);

            string sysUpTime;
            bool discovered = false;
            var firstDiscoveryTime = DateTime.Now;
            do
            {
                try
                {
                    sysUpTime = HttpClient.GetOid(
                        string.Format("{0}:{1}", camera.IpAddressStr, camera.Info.httpPort),
                        string.IsNullOrEmpty(camera.AdminPassword) ? "system" : camera.AdminPassword,
                        "2.21");
                    // A non-null reply to OID 2.21 counts as the camera responding; a null reply
                    // waits 2 seconds before retrying.
                    discovered = sysUpTime != null;
                    if (!discovered)
                        System.Threading.Thread.Sleep(2000);
                }
                catch (Exception)
                {
                    // An exception counts as not found and retries at once without the 2-second
                    // pause, until the timeout.
                    discovered = false;
                }
                if (discovered)
                    break;
            } while ((int)(DateTime.Now - firstDiscoveryTime).TotalSeconds < Settings.Default.RediscoverTimeoutSec);
            if (discovered)
            {
                // After the camera answers there is a wait of WaitSecAfterFoundCam seconds before
                // its properties are read again over HTTP.
                System.Threading.Thread.Sleep(Settings.Default.WaitSecAfterFoundCam * 1000);
                GetCameraPropertiesHttp(camera);
            }
            Program.logger.Info("Found camera via HTTP: " + discovered + ". Time taken: " + (DateTime.Now - firstDiscoveryTime).TotalSeconds + " seconds.");
            return discovered;
        }

        internal static bool RediscoverCamera(Camera camera)
        {
            // IsLocal chooses the method: a local camera is searched through the device API by
            // MAC, and any other is polled over HTTP at its stored address.
            return camera.IsLocal ? RediscoverLocalCamera(camera) : RediscoverGlobalCamera(camera);
        }
    }
}
