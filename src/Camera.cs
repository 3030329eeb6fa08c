/*
 * Models one device, identified by the bytes of its MAC address: equality, hashing and list
 * lookups all go by those bytes, not by name or IP. It keeps the login handle, the admin password
 * and the tree nodes that show it, and derives the group path and group membership from those
 * nodes. A thread-pool timer polls uptime over HTTP every 15 minutes and passes it to a subscribed
 * callback. An interrupting operation disposes that timer when it starts and restarts it when
 * done. Missing and configured status are announced through delegates that views register.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IQDeviceDll;
using Utils;
using log4net;
using System.Diagnostics;
using ObleNex.IQPhoenix.Utils;
using ObleNex.IQPhoenix.Controls;
using ObleNex.IQPhoenix.Exceptions;
using System.Threading;
using System.Net.NetworkInformation;

namespace ObleNex.IQPhoenix
{
    [DebuggerDisplay("{MacAddr}")]
    public class Camera : IEquatable<Camera>
    {
        /// <summary>
        /// Zero means no session; AttemptLogin fills it and Logout sets it back to zero.
        /// </summary>
        public ulong Handle;
        /// <summary>
        /// Supplies the MAC, IP, HTTP port, name and platform read throughout the class;
        /// CopyProperties replaces it wholesale.
        /// </summary>
        public DEVICE_INFO Info;
        string adminPassword;
        public bool Active;
        /// <summary>
        /// Filled on the first MacAddr read and never reset, so it keeps the MAC that Info held at
        /// that moment.
        /// </summary>
        string macAddr;

        public static string[] FamilyName = 
        { 
            "IQ3",
            "IQ5",
            "IQ6",
            "IQ7",
            "IQ8"
        };

        bool isLocal = false;
        bool isGrouped = false;
        bool isMissing = false;

        /// <summary>
        /// Shown as "--" until a poll succeeds while an uptime callback is subscribed.
        /// </summary>
        string uptime = "--";
        /// <summary>
        /// Null means uptime is not being polled; StartGettingUptime only creates a timer when this
        /// is null.
        /// </summary>
        System.Threading.Timer uptimeTimer;

        readonly CaseInsensitiveList groupPaths;

        bool fromConfig = false;

        /// <summary>
        /// Tree nodes that display this camera; only the group nodes among them count for
        /// GroupPathStr and BelongToGroup.
        /// </summary>
        List<CameraTreeNode> associatedNodes;

        public bool IsLocal
        {
            set { isLocal = value; }
            get { return isLocal; }
        }

        public bool IsMissing
        {
            set { isMissing = value; }
            get { return isMissing; }
        }

        public CaseInsensitiveList GroupPaths
        {
            get { return groupPaths; }
        }

        public Camera()
        {
            Handle = 0;         // not logged in
            groupPaths = new CaseInsensitiveList();
            associatedNodes = new List<CameraTreeNode>();
        }

        public void AddAssociatedNode(CameraTreeNode treenode)
        {
            associatedNodes.Add(treenode);
        }

        public void ClearAssociatedNodes()
        {
            associatedNodes.Clear();
        }

        public void RemoveAssociatedNode(CameraTreeNode treenode)
        {
            associatedNodes.Remove(treenode);
        }

        public IEnumerable<CameraTreeNode> AssociatedNodes
        {
            get { return associatedNodes; }
        }

        /// <summary>
        /// Joins the full paths of the group nodes with ", " and cuts at the last comma, which is
        /// always the trailing separator. For example, nodes at "Site\A" and "Site\B" give "Site\A,
        /// Site\B, ", which becomes "Site\A, Site\B". With no group nodes the result is empty.
        /// </summary>
        public string GroupPathStr
        {
            get
            {
                StringBuilder sb = new StringBuilder("");
                
                if (associatedNodes != null && associatedNodes.Count > 0)
                {
                    foreach (CameraTreeNode node in associatedNodes)
                    {
                        if (node is CameraTreeNodeGroup)
                        {
                            sb.Append( node.FullPath + ", ");
                        }
                    }
                }

                string allPath = sb.ToString();
                if (allPath.Length > 0)
                {
                    int commaIndex = allPath.LastIndexOf(",");
                    allPath = allPath.Substring(0, commaIndex);
                }
                
                return allPath;
            }
        }

        public String MacAddr
        {
            get
            {
                if (macAddr == null)
                {
                    macAddr = Util.GetMACString(Info.macAddr);
                }

                return macAddr;
            }
        }

        /// <summary>
        /// Multicast delegates: registering the same callback twice calls it twice, and each
        /// removal takes away one registration.
        /// </summary>
        CameraStatusChangeDelegate notifyMissingDelegate;
        CameraStatusChangeDelegate notifyConfiguredDelegate;
        UptimeRefreshedDelegate uptimeRefreshedDelegate;
        InterruptOpDelegate interruptOpStartDelegate;
        InterruptOpDelegate interruptOpDoneDelegate;

        public void AddNotifyMissingCallback(CameraStatusChangeDelegate callback)
        {
            notifyMissingDelegate += callback;
        }

        public void AddNotifyConfiguredCallback(CameraStatusChangeDelegate callback)
        {
            notifyConfiguredDelegate += callback;
        }

        public void AddUptimeRefreshedCallback(UptimeRefreshedDelegate callback)
        {
            uptimeRefreshedDelegate += callback;
        }

        public void RemoveUptimeRefresheCallback(UptimeRefreshedDelegate callback)
        {
            uptimeRefreshedDelegate -= callback;
        }

        public void AddInterruptOpStartCallbacl(InterruptOpDelegate callback)
        {
            interruptOpStartDelegate += callback;
        }

        public void RemoveInterruptOpStartCallbacl(InterruptOpDelegate callback)
        {
            interruptOpStartDelegate -= callback;
        }

        public void AddInterruptOpDoneCallbacl(InterruptOpDelegate callback)
        {
            interruptOpDoneDelegate += callback;
        }

        public void RemoveInterruptOpDoneCallbacl(InterruptOpDelegate callback)
        {
            interruptOpDoneDelegate -= callback;
        }

        /// <summary>
        /// Only raises the notification; IsMissing is not changed here.
        /// </summary>
        public void ImMissing()
        {
            if (notifyMissingDelegate != null)
            {
                notifyMissingDelegate(this);
            }
        }

        public bool IsGrouped
        {
            get { return isGrouped; }
            // The notification fires only on a change from false to true. Because it runs before
            // the field is assigned, a handler that reads IsGrouped still sees false.
            set
            {
                if (!isGrouped)
                {
                    if (value && notifyConfiguredDelegate != null)  // from false to true
                    {
                        notifyConfiguredDelegate(this);
                    }
                }

                isGrouped = value;
            }
        }

        /// <summary>
        /// Stops uptime polling first. Disposing the timer does not wait for a GetUptime call
        /// already running, so one last refresh can still arrive.
        /// </summary>
        public void InterrupOpStarted()
        {
            if (uptimeTimer != null)
            {
                uptimeTimer.Dispose();
                uptimeTimer = null;
            }

            if (interruptOpStartDelegate != null)
            {
                interruptOpStartDelegate();
            }
        }

        /// <summary>
        /// Restarts polling with an immediate first poll, unless a timer already exists.
        /// </summary>
        public void InterruptOpDone()
        {
            if (uptimeTimer == null)
            {
                StartGettingUptime();
            }

            if (interruptOpDoneDelegate != null)
            {
                interruptOpDoneDelegate();
            }
        }

        public string AdminPassword
        {
            get
            {
                return adminPassword;
            }
            set
            {
                adminPassword = value;
            }
        }

        public Boolean IsGsauce
        {
            get
            {
                return Util.GsauceProducts.Contains(Info.platform);
            }
        }

        /// <summary>
        /// Compares byte by byte over this camera's MAC length; name, IP and all other fields play
        /// no part. Equals(object) passes null for any non-Camera, which yields false.
        /// </summary>
        public bool Equals(Camera other)
        {
            if (other == null)
            {
                return false;
            }

            for (int i = 0; i < Info.macAddr.Length; ++i )
            {
                if (Info.macAddr[i] != other.Info.macAddr[i])
                {
                    return false;
                }
            }

            return true;
        }

        
        public override bool Equals(object obj)
        {
            Camera camObj = obj as Camera;
            return Equals(camObj);
        }

        /// <summary>
        /// Leaves the login handle, password, group paths, tree nodes, uptime, cached MAC string
        /// and all callbacks untouched.
        /// </summary>
        public void CopyProperties(Camera newCam)
        {
            Info = newCam.Info;
            fromConfig = newCam.fromConfig;
            isLocal = newCam.isLocal;
        }


        public String IpAddressStr
        {
            get
            {
                return Util.GetIPStringFromNetworkOrder(Info.ipAddr);
            }
        }

        public void StartGettingUptime()
        {
            if (uptimeTimer == null)
            {
                // A due time of 0 runs the first GetUptime at once on a thread-pool thread, then
                // every 900000 ms. Refresh callbacks therefore run off the thread that started the
                // timer.
                uptimeTimer = new System.Threading.Timer(GetUptime, null, 0, 15 * 60 * 1000);    // 15 minutes
            }
        }

        /// <summary>
        /// Sends one ping and blocks the caller until it returns. Any exception from sending counts
        /// as unreachable, and so does any reply status other than Success.
        /// </summary>
        internal bool CanBeReached()
        {
            bool result = false;

            Ping pingSender = new Ping();

            try
            {
                PingReply reply = pingSender.Send(Util.GetIPStringFromNetworkOrder(Info.ipAddr));

                result = reply.Status == IPStatus.Success;
            }
            catch (Exception)
            {
            }
            pingSender.Dispose();

            return result;
        }
        
        private void GetUptime(object state)
        {
            try
            {
                // A null result, which GetOid returns when the IP is 0, skips the update silently.
                string ret = GetOid("2.6");

                if (ret != null)
                {
                    // The value is stored only when a callback is subscribed; otherwise it is
                    // dropped and Uptime keeps its previous value.
                    if (uptimeRefreshedDelegate != null)
                    {
                        uptime = ret;
                        uptimeRefreshedDelegate(uptime);
                    }
                }
            }
            catch (Exception ex)
            {
                Program.logger.Info(this + ", Get uptime exception: " + ex.Message);
                // An unknown OID will not become known on a later poll, so polling stops until
                // StartGettingUptime is called again.
                // The timer is read once, since another thread may clear the field meanwhile.
                System.Threading.Timer timer = uptimeTimer;
                // Any other exception is only logged, and the timer polls again at its next tick.
                if (ex is UnknownOIDException && timer != null)
                {
                    timer.Dispose();
                    uptimeTimer = null;
                }
            }

        }

        public string Uptime
        {
            get {return uptime;}
            set {uptime = value;}
        }

        public string DisplayString
        {
            get
            {
                // For example, name "Lobby" gives "Lobby(" + MacAddr + ")", and an empty or null
                // name gives the MAC string alone.
                if (!string.IsNullOrEmpty(Info.name))   
                {
                    return Info.name + "(" + MacAddr + ")";
                }
                else                                    
                {
                    return MacAddr;
                }
            }
        }

        public bool FromConfig
        {
            get { return fromConfig; }
            set { fromConfig = value; }
        }

        /// <summary>
        /// This property indicates whether the camera belongs to a group in the entire tree.
        /// </summary>
        public bool BelongToGroup
        {
            get
            {
                foreach (CameraTreeNode node in associatedNodes)
                {
                    if (node is CameraTreeNodeGroup)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override string ToString()
        {
            return DisplayString;
        }

        /// <summary>
        /// Queries the camera at "ip:port" built from Info. When no admin password is set, a fixed
        /// default password string is sent instead.
        /// </summary>
        string GetOid(string oid)
        {
             if (Info.ipAddr == 0)
             {
                 return null;
             }

            string result = HttpClient.GetOid(Util.GetIPStringFromNetworkOrder(Info.ipAddr) + ":" + Info.httpPort, 
                string.IsNullOrEmpty(adminPassword) ? "system" : adminPassword, oid);

            return result;
        }

        /// <summary>
        /// Since we're using dictionaries and such.
        /// </summary>
        public override int GetHashCode()
        {
            // 4 bytes to an int, making each byte fit in 
            // bytes per int
            int hash = (((Info.macAddr[2]) << 24) |
                        ((Info.macAddr[3]) << 16) |
                        ((Info.macAddr[4]) << 8) |
                        (Info.macAddr[5]));

            // Packs MAC bytes 2 to 5 into one int, so bytes 0x12, 0x34, 0x56 and 0x78 give
            // 0x12345678. Bytes 0 and 1 are ignored. Cameras that are Equal have all bytes equal,
            // so they always get equal hashes.
            return hash;
        }

        /// <summary>
        /// Reuses an existing session. Otherwise it logs in with a fixed user name and the stored
        /// admin password, and a handle still at zero afterwards means the login failed.
        /// </summary>
        internal bool AttemptLogin()
        {
            if (Handle > 0)
            {
                return true;
            }
            
            if (Handle == 0)
            {
                IQDeviceApi.PerformLogin(Info.ipAddr, "su", adminPassword, out Handle);
            }

            if (Handle == 0)
            {
                Program.logger.Error(this +", Unable to log in!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing without a session. Resetting Handle makes the next AttemptLogin open a new
        /// session.
        /// </summary>
        internal void Logout()
        {
            if (Handle != 0)
            {
                IQDeviceApi.PerformLogout(Handle);
                Program.logger.Info(this + ", Logged out");
                Handle = 0;
            }
        }

        /// <summary>
        /// Compares case-insensitively on whichever of name and IP is given, and on both when both
        /// are. For example, ("Gate", null) checks the name only. With neither given the result is
        /// false.
        /// </summary>
        public bool Match(string name, string ip)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(ip))
            {
                return string.Compare(Info.name, name, true) == 0 && string.Compare(IpAddressStr, ip, true) == 0;
            }

            if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty(ip))
            {
                return string.Compare(Info.name, name, true) == 0;
            }

            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(ip))
            {
                return string.Compare(IpAddressStr, ip, true) == 0;
            }

            return false;
        }
    }
}
