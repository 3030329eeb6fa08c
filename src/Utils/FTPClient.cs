/*
 * Moves whole files to and from FTP servers using FtpWebRequest with user name and password
 * credentials. Both methods log the error and return false on any exception instead of throwing,
 * and close their streams in finally blocks.
 */
using System;
using System.Net;
using System.IO;

namespace ObleNex.IQPhoenix.Utils
{
    using logger = log4net;

    public class FTPClient
    {
        #region FTP upload.

        /// <summary>
        /// Uploads a file to the FTP server
        /// </summary>
        /// <param name="uploadUrl">ftp url for uploading</param>
        /// <param name="fileBytes">file to be uploaded</param>
        /// <param name="username">user name</param>
        /// <param name="password">password</param>
        /// <returns>whether or not the update was successful</returns>
        internal static Boolean Upload(string uploadUrl, byte [] fileBytes, string username, string password)
        {
            Stream requestStream = null;
            FtpWebResponse response = null;

            try
            {   
                Program.logger.Info("FTP upload url: " + uploadUrl);

                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(uploadUrl);
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(username, password);
                // A null proxy makes the request connect directly, bypassing any default proxy.
                ftpRequest.Proxy = null;

                requestStream = ftpRequest.GetRequestStream();

                //Copy the file in chunks to stream
                int offSet = 0;
                // Writes in 2048-byte pieces; 5000 bytes go out as 2048, 2048 and 904. An empty
                // array still runs the loop once, with a zero-byte write.
                int dataLeftToWrite = fileBytes.Length;
                int chunkSizeInBytes = 2048;
                do
                {
                    int bytesToWrite = dataLeftToWrite > chunkSizeInBytes ? chunkSizeInBytes : dataLeftToWrite;
                    requestStream.Write(fileBytes, offSet, bytesToWrite);
                    offSet += bytesToWrite;
                    dataLeftToWrite -= bytesToWrite;
                } while (dataLeftToWrite > 0);

                // The request stream must be closed before GetResponse so the upload is completed;
                // the finally block closes it again, which has no further effect.
                requestStream.Close();

                // Errors reported by the server surface as exceptions from GetResponse, so
                // reaching the log below means success, and the status code is only logged.
                response = (FtpWebResponse)ftpRequest.GetResponse();

                Program.logger.Info(uploadUrl +": FTP Upload complete. Status code: " + response.StatusCode);
                return true;
            }
            catch (Exception ex)
            {
                Program.logger.Error(uploadUrl +": FTP Upload Exception:" + ex.GetType() + ", " + ex.Message, ex);
                return false;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }

                if (requestStream != null)
                {
                    requestStream.Close();
                }
            }
        }

        #endregion FTP upload.

        #region FTP Download.
        /// <summary>
        /// Downloads a file over FTP
        /// </summary>
        /// <param name="downloadUrl">FTP download url</param>
        /// <param name="localPath">where the file will be saved locally after downloading</param>
        /// <param name="username">user name</param>
        /// <param name="password">password</param>
        /// <returns>whether or not the download was successful</returns>
        internal static Boolean Download(string downloadUrl, string localPath, string username, string password)
        {
            Stream ftpStream = null;
            FileStream localFileStream = null;
            bool result = false;

            try
            {
                // No Method is set, so FtpWebRequest uses its default, which is a file download.
                FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(downloadUrl);
                ftpRequest.Credentials  = new NetworkCredential(username, password);

                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = response.GetResponseStream();
                // File.Create overwrites an existing file; a failure after this point leaves the
                // partly written file at localPath.
                localFileStream = File.Create(localPath);
                byte[] buffer = new byte[1024];
                // Copies 1024 bytes at a time until Read returns 0 at the end of the stream.
                while (true)
                {
                    int bytesRead = ftpStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    localFileStream.Write(buffer, 0, bytesRead);
                }
                result = true;
                Program.logger.Info(downloadUrl + ": Download complete.");
            }
            catch (Exception ex)
            {
                Program.logger.Error(downloadUrl +": FTP download exception: " + ex.GetType() + ", " + ex.Message, ex);
            }
            finally
            {
                if (ftpStream != null)
                {
                    ftpStream.Close();
                }

                if (localFileStream != null)
                {
                    localFileStream.Close();
                }
            }

            return result;
        }
        #endregion
    }
}
