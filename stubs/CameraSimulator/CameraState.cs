// Part of the camera simulator (see CameraSimulator.cs): one camera's state, kept in
// "<state>/<MAC>.cam" as "key=value" lines keyed by OID, which the IQDevice stand-in reads and
// writes too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CameraSimulator
{
    public class CameraState
    {
        /// <summary>The settings a configuration file carries.</summary>
        public static readonly string[] ConfigOids = { "2.4", "3.6.10", "2.11", "3.6.1", "3.6.2", "4.2", "7.1" };

        /// <summary>OIDs that a set may change; 2.12 restores the factory settings, 2.13 is the password.</summary>
        public static readonly string[] WritableOids = { "2.4", "2.11", "2.12", "2.13", "3.6.1", "3.6.2", "3.6.10", "4.2", "7.1" };

        /// <summary>OIDs that can be read.</summary>
        public static readonly string[] ReadableOids = { "2.4", "2.5", "2.6", "2.7", "2.8", "2.11", "2.21", "3.6.1", "3.6.2", "3.6.10", "4.2", "7.1" };

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string File { get; private set; }

        public string Mac { get { return Get("2.7"); } }
        public string Ip { get { return Get("3.6.10"); } }
        public int Port { get { int p; return int.TryParse(Get("7.1"), out p) ? p : 80; } }
        public string Password { get { return Get("password"); } }
        public bool Ftp { get { return Get("link") == "gsauce"; } }
        public string RamFolder { get { return Path.Combine(Path.GetDirectoryName(File), Mac, "ram"); } }

        public string Get(string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : "";
        }

        public void Set(string key, string value)
        {
            values[key] = value;
        }

        public static CameraState Load(string file)
        {
            CameraState camera = new CameraState { File = file };
            foreach (string line in System.IO.File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    camera.values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }
            return camera;
        }

        /// <summary>Written to a new file and renamed, so no reader sees half a state.</summary>
        public void Save()
        {
            string tmp = File + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
            System.IO.File.WriteAllLines(tmp, values.Select(v => v.Key + "=" + v.Value));
            if (System.IO.File.Exists(File))
            {
                System.IO.File.Replace(tmp, File, null);
            }
            else
            {
                System.IO.File.Move(tmp, File);
            }
        }

        public static CameraState Create(string folder, string mac)
        {
            return new CameraState { File = Path.Combine(folder, mac + ".cam") };
        }

        public void Reboot()
        {
            Set("boot", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
        }

        /// <summary>"hh:mm:ss" since the last start, or "N days and hh:mm:ss".</summary>
        public string Uptime()
        {
            long boot;
            long.TryParse(Get("boot"), out boot);
            TimeSpan up = TimeSpan.FromSeconds(Math.Max(0, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - boot));
            string time = string.Format("{0:00}:{1:00}:{2:00}", up.Hours, up.Minutes, up.Seconds);
            return up.Days > 0 ? up.Days + " days and " + time : time;
        }

        public string ReadOid(string oid)
        {
            return oid == "2.6" ? Uptime() : Get(oid);
        }

        /// <summary>
        /// The factory settings: the product name as the camera name, default values, no logging
        /// and no applications. Address, port and password stay so that the camera stays
        /// reachable.
        /// </summary>
        public void FactoryDefault()
        {
            Set("2.4", Get("2.8"));
            Set("2.11", "1");
            Set("apps", "");
            Set("log.dest", "");
            Set("log.level", "");
            Set("logging", "off");
        }

        public string ConfigurationText()
        {
            StringBuilder text = new StringBuilder();
            text.Append("# server name\n2.4=" + Get("2.4") + "\n# IP address\n3.6.10=" + Get("3.6.10") + "\n");
            foreach (string oid in ConfigOids.Skip(2))
            {
                text.Append(oid + "=" + Get(oid) + "\n");
            }
            return text.ToString();
        }

        /// <summary>Applies a configuration file; returns the keys that do not apply.</summary>
        public List<string> ApplyConfiguration(string text)
        {
            List<string> notApplied = new List<string>();
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int eq = line.IndexOf('=');
                if (line.StartsWith("#") || eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq);
                if (ConfigOids.Contains(key))
                {
                    Set(key, line.Substring(eq + 1));
                }
                else
                {
                    notApplied.Add(key);
                }
            }
            return notApplied;
        }
    }
}
