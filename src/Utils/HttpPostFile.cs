using System;
using System.IO;
using System.Net;
using System.Text;

namespace ObleNex.IQPhoenix.Utils
{
    /// <summary>
    /// Uploads a firmware (.sys) or application (.iqa) package to a camera as a file form post.
    /// The camera answers "Upload complete", "Nothing to do" when it already has the package, or
    /// an error text.
    /// </summary>
    internal class HttpPostFile
    {
        private const int UploadTimeoutMs = 5 * 60 * 1000;

        private string errMsg;

        public string ErrMsg
        {
            get { return errMsg; }
        }

        public HttpUploadStatus UploadFileHttpPost(string fileName, string url, string user, string password, byte[] fileBytes)
        {
            errMsg = null;
            string boundary = "----IQmanager" + DateTime.Now.Ticks.ToString("x");
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\n" +
                "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(fileName) + "\"\r\n" +
                "Content-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Proxy = null;
                request.KeepAlive = false;
                request.Timeout = UploadTimeoutMs;
                request.ReadWriteTimeout = UploadTimeoutMs;
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " +
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":" + password));
                request.ContentLength = head.Length + fileBytes.Length + tail.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(head, 0, head.Length);
                    body.Write(fileBytes, 0, fileBytes.Length);
                    body.Write(tail, 0, tail.Length);
                }

                string reply;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    reply = reader.ReadToEnd().Trim();
                }
                Program.logger.Info(url + ": upload reply: " + reply);

                if (reply.IndexOf("Upload complete", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return HttpUploadStatus.Complete;
                }
                if (reply.IndexOf("Nothing to do", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return HttpUploadStatus.NothingToDo;
                }
                errMsg = reply;
                return reply.StartsWith("Error", StringComparison.OrdinalIgnoreCase) ? HttpUploadStatus.Fail : HttpUploadStatus.Unknow;
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        errMsg = (int)response.StatusCode + " " + reader.ReadToEnd().Trim();
                    }
                    response.Close();
                }
                else
                {
                    errMsg = ex.Message;
                }
                Program.logger.Error(url + ": upload failed: " + errMsg);
                return HttpUploadStatus.Fail;
            }
        }
    }
}
