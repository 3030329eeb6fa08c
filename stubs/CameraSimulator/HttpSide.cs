// Part of the camera simulator (see CameraSimulator.cs): the cameras' HTTP side on one port.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace CameraSimulator
{
    public class HttpSide
    {
        private readonly Lab lab;
        private readonly HttpListener listener;

        public HttpSide(Lab lab, HttpListener listener)
        {
            this.lab = lab;
            this.listener = listener;
        }

        public void Start()
        {
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(delegate { Serve(context); });
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            string reply;
            byte[] body = null;
            try
            {
                bool ownPort;
                CameraState camera = lab.Find(request.LocalEndPoint.Address, request.LocalEndPoint.Port, out ownPort);
                string path = request.Url.AbsolutePath;
                bool config = path == "/PSIA/System/configurationData";
                if (camera == null || !(ownPort || config || (path == "/oid" && request.HttpMethod == "POST")))
                {
                    status = 404;
                    reply = "Not found";
                }
                else if (config && request.HttpMethod == "GET")
                {
                    reply = camera.ConfigurationText();
                }
                else if (!Authorized(request, camera))
                {
                    status = 401;
                    reply = "Unauthorized";
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                }
                else if (path == "/oid" && request.HttpMethod == "GET")
                {
                    reply = ReadOids(camera, request.Url.Query.TrimStart('?'), out status);
                }
                else if (path == "/oid" && request.HttpMethod == "POST")
                {
                    reply = SetOids(camera, ReadBody(request), out status);
                }
                else if (config && request.HttpMethod == "PUT")
                {
                    string text = ReadBody(request);
                    List<string> notApplied = lab.Update(camera.Mac, c => c.ApplyConfiguration(text));
                    reply = notApplied.Count == 0 ? "OK" : "Some settings were not applied: " + string.Join(", ", notApplied);
                }
                else if ((path == "/reload.cgi" || path == "/accessset.html") && request.HttpMethod == "POST")
                {
                    reply = Upload(camera, request, out status);
                }
                else if (path == "/snapshot.jpg")
                {
                    body = Snapshot(camera);
                    reply = null;
                    context.Response.ContentType = "image/jpeg";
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
                context.Response.StatusCode = status;
                if (body == null)
                {
                    context.Response.ContentType = "text/plain";
                    body = Encoding.UTF8.GetBytes(reply);
                }
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away.
            }
        }

        private static bool Authorized(HttpListenerRequest request, CameraState camera)
        {
            string header = request.Headers["Authorization"] ?? "";
            if (!header.StartsWith("Basic "))
            {
                return false;
            }
            string credentials = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6)));
            return credentials == "root:" + camera.Password;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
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

        /// <summary>All items are checked before any is set, so a refused query changes nothing.</summary>
        private string SetOids(CameraState camera, string query, out int status)
        {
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
            lab.Update(camera.Mac, c =>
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
            return "OK";
        }

        private string Upload(CameraState camera, HttpListenerRequest request, out int status)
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
        private static bool ReadFilePart(HttpListenerRequest request, out string fileName, out byte[] content)
        {
            fileName = null;
            content = null;
            Match boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                return false;
            }
            MemoryStream all = new MemoryStream();
            request.InputStream.CopyTo(all);
            byte[] data = all.ToArray();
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
}
