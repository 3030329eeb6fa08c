using System;
using System.IO;
using System.Net;
using System.Text;
using ObleNex.IQPhoenix.Exceptions;

namespace ObleNex.IQPhoenix.Utils
{
    /// <summary>
    /// The program's HTTP link to a camera: plain HTTP/1.1 with Basic authentication as "root".
    /// OIDs are read with GET /oid?{oid}[&amp;{oid}...]; one OID answers its value, several answer
    /// "oid=value" lines separated by CR LF, and an OID the camera does not know answers 404.
    /// OIDs are written with a form POST to /oid whose body is the set query, each item
    /// "Oid" + type + oid + "=" + value, joined by '&amp;'. A configuration file is read with a
    /// GET and written with a PUT of its URL.
    /// </summary>
    internal static class HttpClient
    {
        private const string User = "root";

        /// <summary>
        /// Short enough that a range scan, one probe per address, stays usable.
        /// </summary>
        private const int QueryTimeoutMs = 1500;

        private const int TransferTimeoutMs = 30000;

        /// <summary>
        /// Returns the camera's answer, or null when nothing answers at that address or the camera
        /// refuses the request. Throws UnknownOIDException when the camera does not know an OID.
        /// </summary>
        internal static string GetOid(string hostAndPort, string password, string oids)
        {
            HttpWebRequest request = CreateRequest("http://" + hostAndPort + "/oid?" + oids, password, QueryTimeoutMs);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadText(response).TrimEnd('\r', '\n');
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    string reply = ReadText(response);
                    response.Close();
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new UnknownOIDException(hostAndPort + ": " + reply);
                    }
                    Program.logger.Error(hostAndPort + ": get OID " + oids + " refused: " + (int)response.StatusCode + " " + reply);
                }
                else
                {
                    request.Abort();
                    Program.logger.Info(hostAndPort + ": no answer to get OID " + oids + ": " + ex.Message);
                }
                return null;
            }
        }

        internal static bool SetOID(string host, string password, string oid, string type, string value, out string output)
        {
            return SetMultipleOIDs(host, password, "Oid" + type + oid + "=" + Uri.EscapeDataString(value), out output);
        }

        internal static bool SetMultipleOIDs(string host, string password, string query, out string message)
        {
            HttpWebRequest request = CreateRequest("http://" + host + "/oid", password, QueryTimeoutMs * 4);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            return Send(request, Encoding.ASCII.GetBytes(query), out message);
        }

        /// <summary>
        /// Saves the configuration file served at url to fileName.
        /// </summary>
        internal static bool GetConfiguration(string url, string fileName, out string message)
        {
            message = null;
            HttpWebRequest request = CreateRequest(url, null, TransferTimeoutMs);
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream body = response.GetResponseStream())
                using (FileStream file = File.Create(fileName))
                {
                    body.CopyTo(file);
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Program.logger.Error(url + ": get configuration failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a configuration file. A reply other than "OK" is handed back in errmsg, also on
        /// success, where it is a warning.
        /// </summary>
        internal static bool SetConfiguration(string url, string password, byte[] fileBytes, out string errmsg)
        {
            HttpWebRequest request = CreateRequest(url, password, TransferTimeoutMs);
            request.Method = "PUT";
            request.ContentType = "text/plain";
            return Send(request, fileBytes, out errmsg);
        }

        /// <summary>
        /// A request to a camera, logged in as root when a password is given.
        /// </summary>
        internal static HttpWebRequest CreateRequest(string url, string password, int timeoutMs)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.KeepAlive = false;
            if (password != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(User + ":" + password));
            }
            return request;
        }

        /// <summary>
        /// Writes the body and reads the reply text. True when the camera answers 200, with its
        /// reply unless that is a plain "OK"; false with the status and reply, or the error.
        /// </summary>
        private static bool Send(HttpWebRequest request, byte[] body, out string message)
        {
            try
            {
                request.ContentLength = body.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    message = ReadText(response).Trim();
                }
                if (message == "OK")
                {
                    message = null;
                }
                return true;
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    message = (int)response.StatusCode + " " + ReadText(response).Trim();
                    response.Close();
                }
                else
                {
                    message = ex.Message;
                }
                Program.logger.Error(request.RequestUri + ": " + message);
                return false;
            }
        }

        private static string ReadText(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
