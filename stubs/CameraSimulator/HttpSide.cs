// Part of the camera simulator (see CameraSimulator.cs): the cameras' HTTP side on one port.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CameraSimulator
{
    public class HttpSide
    {
        private readonly Lab lab;
        private readonly TcpListener listener;

        public HttpSide(Lab lab, TcpListener listener)
        {
            this.lab = lab;
            this.listener = listener;
        }

        public void Start()
        {
            Lab.AcceptOn(listener, Serve);
        }

        /// <summary>
        /// One request per connection, answered with "Connection: close"; a change that reboots
        /// the camera is made once the connection is closed.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Request request;
                try
                {
                    request = Request.Read(stream, (IPEndPoint)client.Client.LocalEndPoint);
                }
                catch (Exception)
                {
                    return;
                }
                if (request == null)
                {
                    return;
                }
                int status = 200;
                string reply;
                byte[] body = null;
                string contentType = "text/plain";
                string extraHeader = "";
                Action afterReply = null;
                try
                {
                    bool ownPort;
                    CameraState camera = lab.Find(request.Local.Address, request.Local.Port, out ownPort);
                    string path = request.Path;
                    bool config = path == "/PSIA/System/configurationData";
                    if (camera == null || !(ownPort || config || (path == "/oid" && request.Method == "POST")))
                    {
                        status = 404;
                        reply = "Not found";
                    }
                    else if (config && request.Method == "GET")
                    {
                        reply = camera.ConfigurationText();
                    }
                    else if (!Authorized(request, camera))
                    {
                        status = 401;
                        reply = "Unauthorized";
                        extraHeader = "WWW-Authenticate: Basic realm=\"camera\"\r\n";
                    }
                    else if (path == "/oid" && request.Method == "GET")
                    {
                        reply = ReadOids(camera, request.Query, out status);
                    }
                    else if (path == "/oid" && request.Method == "POST")
                    {
                        reply = SetOids(camera, request.Text, out status, out afterReply);
                    }
                    else if (config && request.Method == "PUT")
                    {
                        string text = request.Text;
                        List<string> notApplied = lab.Update(camera.Mac, c => c.ApplyConfiguration(text));
                        reply = notApplied.Count == 0 ? "OK" : "Some settings were not applied: " + string.Join(", ", notApplied);
                    }
                    else if ((path == "/reload.cgi" || path == "/accessset.html") && request.Method == "POST")
                    {
                        reply = Upload(camera, request, out status);
                    }
                    else if (path == "/snapshot.jpg")
                    {
                        body = Snapshot(camera);
                        reply = null;
                        contentType = "image/jpeg";
                    }
                    else
                    {
                        status = 404;
                        reply = "Not found";
                    }
                }
                catch (Exception ex)
                {
                    status = 500;
                    reply = "Error: " + ex.Message;
                }

                try
                {
                    body = body ?? Encoding.UTF8.GetBytes(reply);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " " + (status == 200 ? "OK" : "Error") + "\r\n" +
                        "Content-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\n" + extraHeader +
                        "Connection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                    stream.Flush();
                }
                catch (Exception)
                {
                    // The client went away.
                }
                client.Close();
                if (afterReply != null)
                {
                    afterReply();
                }
            }
        }

        private static bool Authorized(Request request, CameraState camera)
        {
            string header = request.Header("Authorization");
            if (!header.StartsWith("Basic "))
            {
                return false;
            }
            string credentials = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6)));
            return credentials == "root:" + camera.Password;
        }

        private static string ReadOids(CameraState camera, string query, out int status)
        {
            string[] oids = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            string unknown = oids.FirstOrDefault(o => !CameraState.ReadableOids.Contains(o));
            if (oids.Length == 0 || unknown != null)
            {
                status = 404;
                return "Unknown OID " + unknown;
            }
            status = 200;
            if (oids.Length == 1)
            {
                return camera.ReadOid(oids[0]);
            }
            return string.Concat(oids.Select(o => o + "=" + camera.ReadOid(o) + "\r\n"));
        }

        /// <summary>
        /// All items are checked before any is set, so a refused query changes nothing. A query
        /// that reboots the camera takes effect once the camera has answered.
        /// </summary>
        private string SetOids(CameraState camera, string query, out int status, out Action afterReply)
        {
            afterReply = null;
            List<Match> items = new List<Match>();
            foreach (string item in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Match m = Regex.Match(item, @"^Oid(T[A-Z])([0-9.]+)=(.*)$");
                if (!m.Success || !CameraState.WritableOids.Contains(m.Groups[2].Value))
                {
                    status = 400;
                    return "Error: cannot set " + item;
                }
                items.Add(m);
            }
            status = 200;
            Action apply = () => lab.Update(camera.Mac, c =>
            {
                foreach (Match m in items)
                {
                    string oid = m.Groups[2].Value, value = Uri.UnescapeDataString(m.Groups[3].Value.Replace('+', ' '));
                    if (oid == "2.12")
                    {
                        if (value == "1")
                        {
                            c.FactoryDefault();
                        }
                    }
                    else if (oid == "2.13")
                    {
                        c.Set("password", value);
                    }
                    else if (oid == "4.2" && value == "enabled")
                    {
                        c.Set("4.2", value);
                        c.Set("3.6.10", lab.LeaseAddress(c.Mac));
                    }
                    else
                    {
                        c.Set(oid, value);
                    }
                }
                if (items.Any(m => m.Groups[1].Value.EndsWith("R")))
                {
                    c.Reboot();
                }
                return true;
            });
            if (items.Any(m => m.Groups[1].Value.EndsWith("R")))
            {
                afterReply = apply;
            }
            else
            {
                apply();
            }
            return "OK";
        }

        private string Upload(CameraState camera, Request request, out int status)
        {
            string fileName;
            byte[] content;
            if (!ReadFilePart(request, out fileName, out content))
            {
                status = 400;
                return "Error: no file in the request";
            }
            status = 200;
            if (content.Length == 0)
            {
                return "Error: the package is empty";
            }
            string extension = Path.GetExtension(fileName).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(fileName);
            if (extension == ".sys")
            {
                if (camera.Get("2.5") == name)
                {
                    return "Nothing to do";
                }
                lab.Update(camera.Mac, c => { c.Set("2.5", name); c.Reboot(); return true; });
                return "Upload complete";
            }
            if (extension == ".iqa")
            {
                List<string> apps = camera.Get("apps").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (apps.Contains(name))
                {
                    return "Nothing to do";
                }
                apps.Add(name);
                lab.Update(camera.Mac, c => { c.Set("apps", string.Join(",", apps)); c.Reboot(); return true; });
                return "Upload complete";
            }
            return "Error: unknown package type " + extension;
        }

        /// <summary>Takes the first file part of a multipart/form-data body.</summary>
        private static bool ReadFilePart(Request request, out string fileName, out byte[] content)
        {
            fileName = null;
            content = null;
            Match boundary = Regex.Match(request.Header("Content-Type"), "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                return false;
            }
            byte[] data = request.Body;
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(data);
            string marker = "--" + boundary.Groups[1].Value;
            int start = text.IndexOf(marker, StringComparison.Ordinal);
            int headerEnd = start < 0 ? -1 : text.IndexOf("\r\n\r\n", start, StringComparison.Ordinal);
            if (headerEnd < 0)
            {
                return false;
            }
            Match name = Regex.Match(text.Substring(start, headerEnd - start), "filename=\"([^\"]*)\"");
            int end = text.IndexOf("\r\n" + marker, headerEnd, StringComparison.Ordinal);
            if (!name.Success || end < 0)
            {
                return false;
            }
            fileName = name.Groups[1].Value;
            content = new byte[end - headerEnd - 4];
            Array.Copy(data, headerEnd + 4, content, 0, content.Length);
            return true;
        }

        /// <summary>A plainly drawn picture: the camera's name and the time on its own colour.</summary>
        private static byte[] Snapshot(CameraState camera)
        {
            int hue = camera.Mac.GetHashCode() & 0x7f;
            using (Bitmap picture = new Bitmap(320, 240))
            using (Graphics g = Graphics.FromImage(picture))
            using (Font font = new Font(FontFamily.GenericSansSerif, 16))
            using (MemoryStream jpeg = new MemoryStream())
            {
                g.Clear(Color.FromArgb(60 + hue, 90, 190 - hue));
                g.DrawString(camera.Get("2.4"), font, Brushes.White, 10, 90);
                g.DrawString(DateTime.Now.ToString("HH:mm:ss"), font, Brushes.White, 10, 130);
                picture.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }
    }

    /// <summary>An HTTP request as read from the connection.</summary>
    public class Request
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Method { get; private set; }
        public string Path { get; private set; }
        public string Query { get; private set; }
        public byte[] Body { get; private set; }
        public IPEndPoint Local { get; private set; }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public string Header(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : "";
        }

        public static Request Read(Stream stream, IPEndPoint local)
        {
            Request request = new Request { Local = local };
            string line = ReadLine(stream);
            string[] parts = line == null ? new string[0] : line.Split(' ');
            if (parts.Length < 2)
            {
                return null;
            }
            request.Method = parts[0];
            int q = parts[1].IndexOf('?');
            request.Path = q < 0 ? parts[1] : parts[1].Substring(0, q);
            request.Query = q < 0 ? "" : parts[1].Substring(q + 1);
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    request.headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            if (request.Header("Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                byte[] proceed = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                stream.Write(proceed, 0, proceed.Length);
            }
            int length;
            int.TryParse(request.Header("Content-Length"), out length);
            request.Body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = stream.Read(request.Body, read, length - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }
    }
}
