/*
 * Changes the network settings of a set of cameras in bulk. Each camera either gets a static
 * address counted up from a starting IP or is switched to DHCP, optionally with a new HTTP port.
 * AssignIpAddress works out how many addresses the subnet leaves, may ask the user to confirm,
 * then runs DoBulkAssign on a background thread. DoBulkAssign starts one AssignStaticIp or
 * AssignIpDhcp call per camera asynchronously, each paired with an AsynchResultWrapper whose
 * callback sets that camera's AutoResetEvent. Each per-camera call uses the device library for
 * local gsauce cameras that have no address, and HTTP OID writes otherwise. After the events are
 * waited out, AllAssignDone rediscovers all cameras and shows the results.
 */
using System;
using System.Collections.Generic;
using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Controls;
using System.Threading;
using Utils;
using ObleNex.IQPhoenix.CamOps;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace ObleNex.IQPhoenix.CamOps
{
    /// <summary>
    /// Holds the request settings captured at construction; the fields are written only in the
    /// constructor and then read by the worker threads.
    /// </summary>
    public class AssignIPAddress : BulkOperation
    {
        #region Private Fields

        private bool dhcp;
        private string newIpStr;
        private string subnetStr;
        private string gatewayStr;
        /// <summary>
        /// Requested HTTP port; zero or negative means leave the port as it is, since every use
        /// checks newPort &gt; 0.
        /// </summary>
        private int newPort;
        #endregion

        #region Constructor

        public AssignIPAddress(List<Camera> cameras, ICameraView cameraView, bool dhcp, 
            string newIpStr, string subnetStr, string gatewayStr, string newPortStr) 
            :base("Assign IP", cameras, cameraView)
        {
            this.dhcp = dhcp;
            this.newIpStr = newIpStr;
            this.subnetStr = subnetStr;
            this.gatewayStr = gatewayStr;

            if (string.IsNullOrEmpty(newIpStr) || !CameraDiscovery.isValidIp(newIpStr))
            {
                this.newIpStr = "0.0.0.0";
            }

            if (string.IsNullOrEmpty(gatewayStr) || !CameraDiscovery.isValidIp(gatewayStr))
            {
                this.gatewayStr = "0.0.0.0";
            }

            if (string.IsNullOrEmpty(subnetStr) || !CameraDiscovery.isValidIp(subnetStr))
            {
                this.subnetStr = "255.0.0.0";
            }

            newPort = -1;
            if (!string.IsNullOrEmpty(newPortStr))
            {
                // Int32.TryParse sets newPort to 0 when the text is not a number, which every
                // later check treats as no port change, the same as the -1 kept when no text is
                // given.
                Int32.TryParse(newPortStr, out newPort);
            }
        }

        #endregion Constructor

        #region AssignStaticIP

        /// <summary>
        /// Assign static IP to the camera
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="newIP">new IP in network order, or Big-Indian</param>
        /// <param name="subnet"></param>
        /// <param name="gateway"></param>
        /// <param name="resultWrapper"></param>
        /// <returns></returns>
        private bool AssignStaticIp(Camera camera, uint newIP, uint subnet, uint gateway, 
            AsynchResultWrapper resultWrapper)
        {
            Program.logger.Info(camera + ": assigning static IP " + global::Utils.Util.GetIPStringFromNetworkOrder(newIP));

            // Both values are network order. An unchanged address with no port to change returns
            // success without reporting a result.
            if (camera.Info.ipAddr == newIP && !((newPort > 0) && (newPort != camera.Info.httpPort)))
            {
                Program.logger.Info(camera + " already has the designated IP");
                return true;
            }

            // Every normal path from here ends with ReportResult; the early return above skips
            // both this call and the report.
            camera.InterrupOpStarted();

            bool result = false;
            string message = null;
            // The device-library path is only for local gsauce cameras whose cached address is 0;
            // it reaches the camera by MAC through the discovery search handle, so it needs no
            // reachable IP.
            if (camera.IsLocal && camera.IsGsauce && (camera.Info.ipAddr == 0))
            {
                Program.logger.Info(camera + ", " + camera.IpAddressStr + ": assigning static IP via gsauce.");

                IQDeviceDll.ERROR_CODE rc = IQDeviceDll.IQDeviceApi.SetNetworkConfiguration(CameraDiscovery.HandleSearch,
                    camera.Info.macAddr, "root", camera.AdminPassword,
                    newIP, subnet, gateway, true);
                result = (rc == IQDeviceDll.ERROR_CODE.SUCCESS);

                if (result)
                {
                    // The library call carries no port, so a requested port is applied afterwards
                    // over HTTP by ReDiscoverLocalAndSetPort.
                    result = ReDiscoverLocalAndSetPort(camera);
                }
                else
                {
                    message = rc.ToString();
                }
            }
            else
            {
                Program.logger.Info(camera + ", " + camera.IpAddressStr + ". Assigning static IP via HTTP.");

                string query = string.Format("OidTN3.6.10={0}&OidTN3.6.1={1}&OidTN3.6.2={2}&OidTN4.2=disabled&OidTR2.11=0",
                    global::Utils.Util.GetIPStringFromNetworkOrder(newIP),
                    global::Utils.Util.GetIPStringFromNetworkOrder(subnet),
                    global::Utils.Util.GetIPStringFromNetworkOrder(gateway));

                if ((newPort > 0) && (newPort != camera.Info.httpPort))
                {
                    // The port OID goes into the same request, ahead of the address OIDs.
                    query = "OidTN7.1=" + newPort +"&" + query;
                }

                // Sent to the camera's current address and port, since the new settings are not in
                // effect yet.
                result = HttpClient.SetMultipleOIDs(camera.IpAddressStr + ":" + camera.Info.httpPort,
                    camera.AdminPassword, query, out message);

                if (result)
                {
                    // Waits 40 seconds for the camera to come back on its new settings before any
                    // rediscovery.
                    Thread.Sleep(40000);
                    // For remote cameras the cached Info is moved to the new address, subnet,
                    // gateway and port first, so RediscoverCamera looks for it there; local
                    // cameras keep result true and are left to RediscoverAllCameras in
                    // AllAssignDone.
                    if (!camera.IsLocal)
                    {
                        camera.Info.ipAddr = newIP;
                        camera.Info.subnet = subnet;
                        camera.Info.gateway = gateway;
                        if ((newPort > 0) && (newPort != camera.Info.httpPort))
                        {
                            camera.Info.httpPort = newPort;
                        }
                        result = CameraDiscovery.RediscoverCamera(camera);
                    }
                }
            }

            Program.logger.Info(camera + " assign static Ip " + (result? "succeeded." : "failed."));

            ReportResult(result, camera, message);

            return result;
        }

        #endregion AssignStaticIP

        #region AssignIpDHCP

        /// <summary>
        /// Switches one camera to DHCP, by device library for local gsauce cameras with cached
        /// address 0 and by HTTP otherwise; a requested port change goes along in either case.
        /// </summary>
        private bool AssignIpDhcp(Camera camera)
        {
            bool result = false;

            camera.InterrupOpStarted();

            string message = null;

            if (camera.IsGsauce && camera.IsLocal && (camera.Info.ipAddr == 0))
            {
                Program.logger.Info(camera + ", " + camera.IpAddressStr + ". Enabling DHCP via gsauce.");

                IQDeviceDll.ERROR_CODE rc = IQDeviceDll.IQDeviceApi.EnableDHCP(CameraDiscovery.HandleSearch, camera.Info.macAddr,
                    "root", camera.AdminPassword, true, true);

                result = (rc == IQDeviceDll.ERROR_CODE.SUCCESS);
                Program.logger.Info("DHCP Assign Ip result for " + camera.DisplayString + ": " + rc);

                if (result)
                {
                    result = ReDiscoverLocalAndSetPort(camera);
                }
                else
                {
                    message = rc.ToString();
                }
            }
            else
            {
                Program.logger.Info(camera + ", " + camera.IpAddressStr + ". Enabling DHCP via http.");

                string query = "OidTN4.2=enabled&OidTR2.11=0";
                if ((newPort > 0) && (newPort != camera.Info.httpPort))
                {
                    query = "OidTN7.1=" + newPort + "&" + query;
                }
                result = HttpClient.SetMultipleOIDs(camera.IpAddressStr + ":" + camera.Info.httpPort,
                    camera.AdminPassword, query, out message);

                // Sleeps 40 seconds even when the HTTP write failed, and does no rediscovery here;
                // the cached address stays as it was because the DHCP address is not known yet.
                Thread.Sleep(40000);
            }

            Program.logger.Info(camera + " assign Ip DHCP " + (result ? "succeeded." : "failed."));

            ReportResult(result, camera, message);

            return result;
        }

        /// <summary>
        /// Waits 30 seconds and rediscovers a camera after a device-library change. If a port
        /// change is requested, it writes the port over HTTP to the address the camera was found
        /// at, trying up to three times. Returns false if the camera is not found or all three port
        /// writes fail.
        /// </summary>
        private bool ReDiscoverLocalAndSetPort(Camera camera)
        {
            Thread.Sleep(30000);
            bool result = CameraDiscovery.RediscoverCamera(camera);
            Program.logger.Info((result ? "Found " : "Didn't find") + camera.DisplayString +
                " after assign IP. Current IP: " + global::Utils.Util.GetIPStringFromNetworkOrder(camera.Info.ipAddr));

            if (result && (newPort > 0) && (newPort != camera.Info.httpPort))
            {
                Program.logger.Info(camera.DisplayString + ": setting port to " + newPort);
                string message;
                bool portSet = false;
                string ipStr = global::Utils.Util.GetIPStringFromNetworkOrder(camera.Info.ipAddr);
                string query = "OidTN7.1=" + newPort + "&OidTR2.11=0";
                // The loop stops at the first success; e.g. fail then succeed means two attempts
                // followed by one 30 second wait.
                for (int i = 0; i < 3 && !portSet;i++)
                {
                    // Uses the port from the rediscovered Info, which is still the old port.
                    portSet = HttpClient.SetMultipleOIDs(ipStr + ":" + camera.Info.httpPort,
                        camera.AdminPassword, query, out message);
                    Program.logger.Info((portSet ? "Succeeded" : "Failed")  + " setting port for " + camera.DisplayString);
                    if(portSet)
                    {
                        Thread.Sleep(30000);
                    }
                    else
                    {
                        Program.logger.Error("Set port error: " + message);
                    }
                }
                result = portSet;
            }

            return result;
        }

        #endregion AssignIPDHCP

        /// <summary>
        /// Signature of DoBulkAssign, so that it can run through BeginInvoke on a thread-pool
        /// thread and finish in AllAssignDone.
        /// </summary>
        private delegate void BulkAssignIPDelegate(uint startingIp, uint maxIp, uint subnet, uint gateway);

        /// <summary>
        /// Addresses are in host order here so they can be incremented; each one is turned into
        /// network order only when it is handed to AssignStaticIp. maxIp is the last address that
        /// may be given out.
        /// </summary>
        private void DoBulkAssign(uint startingIp, uint maxIp, uint subnet, uint gateway)
        {
            // One event per camera, at the camera's index in cameras; each must end up set, either
            // by the wrapper callback or directly below, for WaitForAll.
            AutoResetEvent[] events = new AutoResetEvent[cameras.Count];
            for (int i = 0; i < events.Length; i++)
            {
                events[i] = new AutoResetEvent(false);
            }

            // This runs on the background thread, so the local search finishes before any
            // per-camera call starts.
            if (!CameraDiscovery.DiscoverLocalPerformed)
            {
                CameraDiscovery.DiscoverLocalCameras();
            }

            uint ip = startingIp;
            if (!dhcp)
            {
                foreach (Camera camera in cameras)
                {
                    AssignStaticIpDelegate d = new AssignStaticIpDelegate(AssignStaticIp);
                    AsynchResultWrapper o = new AsynchResultWrapper(events[cameras.IndexOf(camera)], camera);

                    string ipStr = global::Utils.Util.GetIPStringFromHostOrder(ip);
                    // Skips addresses that answer a ping, except the camera's own current address;
                    // e.g. starting at .10 with .10 and .11 answering, the camera gets .12. This
                    // can move ip past maxIp.
                    while (IsIpTaken(ipStr, camera))
                    {
                        ip++;
                        ipStr = global::Utils.Util.GetIPStringFromHostOrder(ip);
                    }

                    if (ip <= maxIp)
                    {
                        ipStr = global::Utils.Util.GetIPStringFromHostOrder(ip);
                        d.BeginInvoke(camera, global::Utils.Util.IPStrToNetwordOrderUint(ipStr),
                            subnet, gateway, o,
                            new AsyncCallback(o.AssignIpResult), d);
                        // Staggers the static assignments by one second each; the DHCP calls below
                        // start without delay.
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // No address is left, so the camera gets no call and its event is set
                        // here.
                        events[cameras.IndexOf(camera)].Set();
                    }
                    ip++;

                    // Once the range is used up, the events of all later cameras are set and the
                    // loop ends, leaving those cameras unchanged. E.g. maxIp .254, start .253,
                    // three cameras: the first two get .253 and .254, and the third camera's event
                    // is set.
                    if (ip > maxIp)
                    {
                        for (int i = cameras.IndexOf(camera) + 1; i < events.Length; i++)
                        {
                            events[i].Set();
                        }
                        break;
                    }
                }
            }
            else
            {
                // DHCP needs no address range, so every camera is started at once.
                foreach (Camera camera in cameras)
                {
                    AssignIpDhcpDelegate d = new AssignIpDhcpDelegate(AssignIpDhcp);
                    AsynchResultWrapper o = new AsynchResultWrapper(events[cameras.IndexOf(camera)], camera);
                    d.BeginInvoke(camera, new AsyncCallback(o.AssignIpResult), d);
                }
            }

            WaitForAll(events);
        }

        /// <summary>
        /// Counts an address as taken only when a 100 ms ping gets a reply; timeouts and ping
        /// exceptions both count as free. The match with the camera's own address is a
        /// case-insensitive string comparison.
        /// </summary>
        internal static bool IsIpTaken(string ipStr, Camera camera)
        {
            if (String.Compare(ipStr, camera.IpAddressStr, true) == 0)
            {
                //it's itself
                return false;
            }

            Ping pingSender = new Ping();
            PingReply reply=null;
            try
            {
                reply = pingSender.Send(ipStr, 100);
            }
            catch (Exception)
            { 
                //don't care, not taken
            }
            pingSender.Dispose();
            
            return ((reply != null) && (reply.Status == IPStatus.Success));
        }

        /// <summary>
        /// Callback for BulkAssignIP. Called when all assign ip delegates are done.
        /// </summary>
        /// <param name="ar"></param>
        private void AllAssignDone(IAsyncResult ar)
        {
            BulkAssignIPDelegate d = (BulkAssignIPDelegate)ar.AsyncState;
            // EndInvoke completes the background call and rethrows any exception DoBulkAssign
            // raised, in which case the rediscovery and result display below are not reached.
            d.EndInvoke(ar);

            Program.logger.Info("All IP assignment done.");

            RediscoverAllCameras();
            ShowOpResult();
        }

        /// <summary>
        /// Called on a thread that can show a message box; it only starts the work and returns
        /// before any camera is changed.
        /// </summary>
        public void AssignIpAddress()
        {
            //Calculate number of IPs available
            uint startingIp = 0;
            uint subnet = global::Utils.Util.IPStrToHostOrderUInt(subnetStr);
            startingIp = UInt32.MaxValue - subnet - 1;
            uint gateway = global::Utils.Util.IPStrToHostOrderUInt(newIpStr) & subnet | startingIp;


            DialogResult result = DialogResult.Yes;
            if (!dhcp)
            {
                // Counts from the starting IP up to that limit inclusive: 254 - 10 + 1 = 245 for
                // the example above.
                uint availIp = gateway - global::Utils.Util.IPStrToHostOrderUInt(newIpStr) + 1;
                if (cameras.Count > availIp)
                {
                    result = MessageBox.Show("You have selected " + cameras.Count + " to assign IP," +
                        Environment.NewLine + "but there are only " + availIp +
                        " IP adresses availabe based on the given starting IP and subnet." + Environment.NewLine +
                        "Do you want to proceed to assign IP to the first " + availIp + " cameras?",
                        "Confirm IP assignment", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
            }

            // Choosing No cancels the whole run; Yes with too few addresses lets DoBulkAssign stop
            // once the range is used up.
            if (result == DialogResult.Yes)
            {
                BulkAssignIPDelegate d = new BulkAssignIPDelegate(DoBulkAssign);

                cameraView.ShowStatusText("Assigning IP address...");
                cameraView.ShowProgress(100);
                // The starting IP and limit go in host order for counting, while the real subnet
                // and gateway go in network order as AssignStaticIp expects.
                d.BeginInvoke(global::Utils.Util.IPStrToHostOrderUInt(newIpStr), gateway,
                            global::Utils.Util.IPStrToNetwordOrderUint(subnetStr),
                            global::Utils.Util.IPStrToNetwordOrderUint(gatewayStr),
                            new AsyncCallback(AllAssignDone), d);
            }
        }
    }
}
