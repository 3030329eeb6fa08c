using System;

namespace IQDeviceDll
{
    /// <summary>
    /// P/Invoke declarations for the native IQDevice.dll, all with the Cdecl calling convention.
    /// Discovery calls take a device-group handle from InitDiscovery; per-device calls take a
    /// connection handle from PerformLogin.
    /// </summary>
    class IQDeviceApi
    {
        /// <summary>
        /// Creates the discovery group handle needed by discovery and network setup calls; it is
        /// released with EndDiscovery.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE InitDiscovery(out UInt64 outHandleDeviceGroup);

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE ReinitDiscovery(UInt64 hDeviceGroup);

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE EndDiscovery(UInt64 handleDeviceGroup);

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE DiscoverCameras(UInt64 handleDeviceGroup, out uint outNumDevicesFound);

        /// <summary>
        /// startMac and endMac are single bytes, so the range covers at most 256 values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE FindDevicesInRange(UInt64 handleDeviceGroup, byte startMac, byte endMac, out uint outNumDevicesFound);

        /// <summary>
        /// deviceIndex is expected to be below the count returned by DiscoverCameras or
        /// FindDevicesInRange.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetCameraProperties(UInt64 handleDeviceGroup, uint deviceIndex, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref DEVICE_INFO outDeviceInfo);

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE SetNetworkConfiguration(
            UInt64 handleDeviceGroup, //  This specifies the discovery group that was previously created with InitDiscovery.
            byte[] macAddr, // MAC address of the device. What we set it to should match macAddr - else you get EC_INVALID_MAC_ADDR.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string userName, //  The BFSD login user name of the device to set the network configuration.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string password, // The BFSD login password of the device to set the network configuration.
            uint ipAddr, // The new IP address to set. Must be a valid IP address.else you get EC_INVALID_IP_ADDR.
            uint subnetMask, // The new subnet mask to set for the device.
            uint gatewayAddr, // The new gateway address to set for the device. If gateway doesn't apply, use INADDR_NONE.
            bool reboot                       // Reboot the device after configuration updated?
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE EnableDHCP(
            UInt64 handleDeviceGroup,
            byte[] macAddr,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string userName,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string password,
            bool dhcpEnabled,
            bool reboot);

        /// <summary>
        /// Addresses the device by MAC within a discovery group, without user name or password.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE SetCrypto(UInt64 handleDeviceGroup, byte[] macAddr, byte options, uint inspectTime);

        /// <summary>
        /// Returns an update handle used by BeginSoftwareUpdate, GetSoftwareUpdateStatus and
        /// AbortSoftwareUpdate; it is released with CloseSoftwareUpdate.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE OpenSoftwareUpdate(
            uint serverIpAddr, // IP address of the server that holds the update packages.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string postTarget, // This is the update target - for example - "/UpdateFirmware". This is the POST that is generated by the device during a software update.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string fullyQualifiedFileName, // Fully qualified path to the name of the update file that is to be loaded.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string userName, // The BFSD login user name of the device requiring updating.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string password, // The BFSD login password of the device requiring updating.
            out UInt64 outHandleUpdate // Handle to be used in conjunction with other software update APIs (such as BeginSoftwareUpdate). 
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE CloseSoftwareUpdate(
            UInt64 handleUpdate // The software update handle that was previously created via OpenSoftwareUpdate.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE BeginSoftwareUpdate(
            UInt64 handleUpdate // The software update handle that was previously created via OpenSoftwareUpdate.
            );

        /// <summary>
        /// Returns a status code rather than ERROR_CODE; per the parameter note, only the lower 16
        /// bits of the return value give the status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern UPDATE_STATUS_CODE GetSoftwareUpdateStatus(
            UInt64 handleUpdate, // The software update handle that was previously created via OpenSoftwareUpdate.
            out uint outPercentComplete // Fills this parameter with the percent complete range [0, 100] of the current software upload if the lower 16-bits of the return value is one of UPDATE_IN_PROGRESS_BFSD or UPDATE_IN_PROGRESS_BOOT or UPDATE_COMPLETED_REBOOTING, else zero.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE AbortSoftwareUpdate(
            UInt64 handleUpdate // The software update handle that was previously created via OpenSoftwareUpdate.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE IsSoftwareUpdateAbortable(
            UInt64 handleUpdate, // The software update handle that was previously created via OpenSoftwareUpdate.
            out bool outUpdateAbortable // Describes whether the software update is abortable.
            );

        /// <summary>
        /// The connection handle returned here is the input to every per-device call below and is
        /// released with PerformLogout.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE PerformLogin(
            uint uiIpAddr,                    // IP address of the device that you wish to login to.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string devicePassword,                // The device password of the device to log into.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string privilegePassword,                // The secret password of the device to log into. This is optional. If you don't know the privilege password or the device doesn't support one (older cameras) - then pass in NULL.
            out UInt64 handleConnection     // Handle to the device. Use this handle with other HOST APIs.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE PerformLogout(
            UInt64 handleConnection    	// The previously obtained device handle created via PerformLogin.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE PerformLoobackTest(
            UInt64 handleConnection                            // The previously obtained device handle created via PerformLogin.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE PerformHotPixelCalibration(
            UInt64 handleConnection    // The previously obtained device handle created via PerformLogin.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE PerformReboot(
            UInt64 handleConnection    // The previously obtained device handle created via PerformLogin.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetDeviceProperties(
            UInt64 handleConnection,    // The previously obtained device handle created via PerformLogin.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            ref DEVICE_PROPERTIES outDeviceProperties // Describes the current configuration of a device. Might also be helpful call GetConfigData and store the resulting data structure.
            );

        /// <summary>
        /// The StringBuilder must be allocated with enough capacity before the call, because the
        /// native side writes into its buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetSoftwareUpdateFileName(
            UInt64 handleConnection, // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outFileName, //Populates this buffer with either NULL if the device is not capable of updating since update isn't possible or fills it with the u-update filename of the device, ex: "spica_210_170341_8f5e9616.u-pkg"
            out uint maxLenFileName  //Contains the length in bytes of the 'outFileName' buffer.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetBootloaderUpdateFileName(
            UInt64 handleConnection, // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outFileName, //Populates this buffer with either NULL if the device is not capable of updating since update isn't possible or fills it with the b-update filename of the device, ex: "spica-boot_210_170341_8f5e9616.b-pkg"
            out uint maxLenFileName  //Contains the length in bytes of the 'outFileName' buffer.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetCompanyName(
            UInt64 handleConnection, // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outCompanyName, //The company name string.
            out uint maxLenCompanyName //The length of the 'outCompanyName' string.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetProductName(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outProductName, //The product name string.
            ref uint inOutMaxLenProductName    //The length of the 'outProductName' string.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetBootVersion(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outVersionString, // The BOOT version string.
            ref uint inOutMaxLenVersionString    // The length of the 'outVersionString' string.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetFirmwareVersion(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outVersionString, // The BFSD version string.
            ref uint inOutMaxLenVersionString    // The length of the 'outVersionString' string.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetImagerType(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            System.Text.StringBuilder outImagerTypeString, // The imager type.
            ref uint inOutMaxLenImagerTypeString    // The length of the 'outImagerTypeString' string.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetTotalPhysicalRam(
            UInt64 handleConnection,    // The device handle obtained from PerformLogin.
            out uint outTotalRam // How much ram (in bytes) the camera has on board.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetImagerCalibration(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            out uint outImagerCalibrationStatus    // Details the imager calibration state (such as no calibration required, calibration required or calibration in progress).
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE SetDeviceRTC(
            UInt64 handleConnection,                // The device handle obtained from PerformLogin.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
            ref DEVICE_TIME deviceTime // Populate this structure with the desired time to set in the device's RTC.
            );

        /// <summary>
        /// Gives the buffer size needed to allocate the byte array passed to GetConfigData.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetConfigDataLength(
            UInt64 handleConnection,            // The device handle obtained from PerformLogin.
            out uint outConfigDataLength        // The length of the config data. This function must be called before GetConfigData.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetConfigData(
            UInt64 handleConnection,                    // The device handle obtained from PerformLogin.
            byte[] outConfigData,                        // The BFSD outputs it's content of it's configuration structures (configuration structures apply to the entire BFSD environment including imaging and networking as well as communications configuration settings) to this data in a text-delimited format. Call GetCongfigDataLength prior to this call.
            ref uint inOutConfigDataLength                // Specify the length of the 'outConfigData' buffer. Upon return, this parameter will specify how many bytes were copied to 'outConfigData'. Call GetCongfigDataLength prior to this call.
            );

        /// <summary>
        /// Takes the same text-delimited format that GetConfigData produces.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE SetConfigData(
            UInt64 handleConnection,    // The device handle obtained from PerformLogin.
            byte[] configData,            // The configuration data (formatted as data output from the HOST API 'GetConfigData') to load into the device.
            ref uint inOutConfigDataLength    // Specifies how many bytes to read out of 'outConfigData'. Upon return, this parameter will specify how many bytes were read from 'outConfigData' and updated on the device.
            );

        /// <summary>
        /// A null fileName makes the native side use its default log file name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE EnableLogging(
            LOGGING_TYPE loggingType,     //Specifies the type of output that the calling application would like.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string fileName             //Specify a fully qualified path to send logging to. Pass in NULL to use default file name "HostAPIlog.txt".
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE OutputToLog(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string logEntry     // The message to output.
            );

        /// <summary>
        /// outNetworkAddress must have capacity for a dotted address before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE inet_ntoa_iq(
            uint networkAddress,            // Network address of a device
            System.Text.StringBuilder outNetworkAddress   // Receives the address in human readable format.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE ClearArpCacheIpAddressRange(
            uint uiLowIpAddr,    //The lowest IP address to remove from the ARP table.
            uint uiHighIpAddr //The highest IP address to remove from the ARP table.
            );

        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE SendCommand(
            UInt64 handleConnection, // The device handle obtained from PerformLogin.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string command     //The command to send to the AIP port. The command will be null terminated for the sender.
            );

        /// <summary>
        /// outResponse is filled up to inOutMaxLenResponse; on return that value gives the bytes
        /// actually copied.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("IQDevice.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern ERROR_CODE GetResponse(
            UInt64 handleConnection,        // The device handle obtained from PerformLogin.
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            string expected,       // Pertains to HOST_API_PERFORM_ASYNC_AWAIT, use this to look for a particular response from the BFSD. Pass NULL if you don't want the API to check the socket data for a response.
            System.Text.StringBuilder outResponse, //The response that the device gave out over the AIP port. Will be null terminated. Specify NULL if you don't want the response.
            ref uint inOutMaxLenResponse, //Size of the buffer passed into 'outResponse'. You must check this value after return to determine how many bytes were copied into the buffer.
            int timeout
            );

        /// <summary>
        /// Succeeds only if the native call returns SUCCESS and the device reply does not contain
        /// "%Error".
        /// </summary>
        internal static bool GetResponse(UInt64 handle, int bufferSize, string searchStr, int timeout)
        {
            // Capacity and the length passed to the native call both come from bufferSize, keeping
            // the buffer and the declared length in step.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(bufferSize);
            uint bs = (uint)bufferSize;
            ERROR_CODE result = GetResponse(handle, searchStr, buffer, ref bs, timeout);
            // The reply is logged even when the call fails, so partial or error output is kept.
            ObleNex.IQPhoenix.Program.logger.Info("Got response: " + buffer);
            // A device error text counts as failure even when the transport call reports SUCCESS.
            if (buffer.ToString().Contains("%Error"))
            {
                return false;
            }
            return result == ERROR_CODE.SUCCESS;
        }

        /// <summary>
        /// Unlike the overload above, the return value reflects only the native result; a "%Error"
        /// reply is reported through containsErr, so a call can return true with containsErr set.
        /// </summary>
        internal static bool GetResponse(UInt64 handle, int bufferSize, string searchStr, int timeout, out bool containsErr)
        {
            containsErr = false;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(bufferSize);
            uint bs = (uint)bufferSize;
            ERROR_CODE result = GetResponse(handle, searchStr, buffer, ref bs, timeout);
            string response = buffer.ToString();
            ObleNex.IQPhoenix.Program.logger.Info("Got response: " + response);
            if (response.Contains("%Error"))
            {
                containsErr = true;
            }
            return result == ERROR_CODE.SUCCESS;
        }
    }
}
