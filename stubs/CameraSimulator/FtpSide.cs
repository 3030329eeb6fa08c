// Part of the camera simulator (see CameraSimulator.cs): the minimal FTP server of the "gsauce"
// cameras on port 21: login as root with the camera's password, passive mode, and RETR and STOR
// of the files under /ram.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CameraSimulator
{
    public class FtpSide
    {
        private readonly Lab lab;
        private TcpListener listener;

        public FtpSide(Lab lab)
        {
            this.lab = lab;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, 21);
            listener.Start();
            Lab.AcceptOn(listener, Serve);
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                IPAddress local = ((IPEndPoint)client.Client.LocalEndPoint).Address;
                bool ownPort;
                CameraState camera = lab.Find(local, 80, out ownPort);
                if (camera == null || !camera.Ftp)
                {
                    writer.WriteLine("421 Service not available");
                    return;
                }
                writer.WriteLine("220 Camera FTP ready");
                string user = null, cwd = "/";
                bool loggedIn = false;
                TcpListener passive = null;
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                        if (verb == "USER")
                        {
                            user = arg;
                            writer.WriteLine("331 Password required");
                        }
                        else if (verb == "PASS")
                        {
                            loggedIn = user == "root" && arg == camera.Password;
                            writer.WriteLine(loggedIn ? "230 Logged in" : "530 Login incorrect");
                        }
                        else if (verb == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            return;
                        }
                        else if (!loggedIn)
                        {
                            writer.WriteLine("530 Not logged in");
                        }
                        else if (verb == "SYST")
                        {
                            writer.WriteLine("215 UNIX Type: L8");
                        }
                        else if (verb == "PWD")
                        {
                            writer.WriteLine("257 \"" + cwd + "\"");
                        }
                        else if (verb == "CWD")
                        {
                            string path = Resolve(cwd, arg);
                            bool ok = path == "/" || path == "/ram";
                            cwd = ok ? path : cwd;
                            writer.WriteLine(ok ? "250 OK" : "550 No such directory");
                        }
                        else if (verb == "TYPE" || verb == "OPTS" || verb == "NOOP")
                        {
                            writer.WriteLine("200 OK");
                        }
                        else if (verb == "PASV" || verb == "EPSV")
                        {
                            if (passive != null)
                            {
                                passive.Stop();
                            }
                            passive = new TcpListener(local, 0);
                            passive.Start();
                            int port = ((IPEndPoint)passive.LocalEndpoint).Port;
                            writer.WriteLine(verb == "EPSV" ? "229 Entering Extended Passive Mode (|||" + port + "|)" :
                                "227 Entering Passive Mode (" + string.Join(",", local.GetAddressBytes()) + "," + (port >> 8) + "," + (port & 255) + ")");
                        }
                        else if (verb == "SIZE" || verb == "RETR" || verb == "STOR")
                        {
                            string file = RamFile(camera, Resolve(cwd, arg));
                            if (file == null || (verb != "STOR" && !File.Exists(file)))
                            {
                                writer.WriteLine("550 No such file");
                            }
                            else if (verb == "SIZE")
                            {
                                writer.WriteLine("213 " + new FileInfo(file).Length);
                            }
                            else if (passive == null)
                            {
                                writer.WriteLine("425 Use PASV first");
                            }
                            else
                            {
                                writer.WriteLine("150 Opening data connection");
                                using (TcpClient data = passive.AcceptTcpClient())
                                using (NetworkStream dataStream = data.GetStream())
                                {
                                    if (verb == "RETR")
                                    {
                                        byte[] bytes = File.ReadAllBytes(file);
                                        dataStream.Write(bytes, 0, bytes.Length);
                                    }
                                    else
                                    {
                                        using (FileStream output = File.Create(file))
                                        {
                                            dataStream.CopyTo(output);
                                        }
                                    }
                                }
                                passive.Stop();
                                passive = null;
                                writer.WriteLine("226 Transfer complete");
                            }
                        }
                        else
                        {
                            writer.WriteLine("502 Command not implemented");
                        }
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
                finally
                {
                    if (passive != null)
                    {
                        passive.Stop();
                    }
                }
            }
        }

        private static string Resolve(string cwd, string path)
        {
            string full = path.StartsWith("/") ? path : cwd.TrimEnd('/') + "/" + path;
            return "/" + string.Join("/", full.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>The camera's file for a path under /ram, or null.</summary>
        private static string RamFile(CameraState camera, string path)
        {
            string name = path.StartsWith("/ram/") ? path.Substring(5) : null;
            if (string.IsNullOrEmpty(name) || name.Contains("/") || name == "..")
            {
                return null;
            }
            Directory.CreateDirectory(camera.RamFolder);
            return Path.Combine(camera.RamFolder, name);
        }
    }
}
