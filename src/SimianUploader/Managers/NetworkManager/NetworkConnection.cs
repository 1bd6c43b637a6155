/*
 * Builds HttpWebRequests for the server and completes the asynchronous request and response steps
 * for them. Every request is created with the shared ServerManager.cookieContainer, so cookies
 * from earlier responses go out again. getWebRequestStreamCallback writes a form body once the
 * request stream is ready. getResponseCallback then reads the whole reply as text and captures the
 * "ci_session" cookie, while getResponseStream hands back a stream for the caller to read. Both
 * reading methods decompress gzip bodies when the header says so and fall back to the raw stream
 * if setting that up fails.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using System.IO.Compression;

namespace SimianUploader.Managers.NetworkManager
{
    class NetworkConnection
    {

        /**
         * Method to get the webrequest object of the url for POST or GET.
         * @param - url the url for the server.
         */
        public static HttpWebRequest getWebRequestForPost(String url, bool isGet)
        {
            // The cast holds for http and https URLs, which WebRequest maps to HttpWebRequest.
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            httpWebRequest.ProtocolVersion = Version.Parse("1.1");
            httpWebRequest.UserAgent = "Simian RTVE-WIN";
            httpWebRequest.CookieContainer = ServerManager.cookieContainer;
            if(!isGet)
            {
                httpWebRequest.Method = "POST";
                // GET requests get no content type because they carry no body.
                httpWebRequest.ContentType = ServerConstants.HEADER_VALUE_CONTENT_TYPE;
            }
            else
            {
                httpWebRequest.Method = "GET";
            }

            return httpWebRequest;
        }

        /**
         * Method to get the post data to the web request.
         * @param - asynchronousResult the result of async operation,
         * @param - postData the data to be sent.
         */
        public static HttpWebRequest getWebRequestStreamCallback(IAsyncResult asynchronousResult, string postData)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                webRequest.UserAgent = "Simian RTVE-WIN";
                // End the stream request operation
				Stream postStream = webRequest.EndGetRequestStream(asynchronousResult);

                // Create the post data
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);

                // Add the post data to the web request
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Close();

                return webRequest;
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getWebRequestStreamCallback: " + e.Message);
                // The exception is logged and then passed on, so the caller's async chain sees the
                // failure.
                throw e;
            }
        }

        /// <summary>
        /// Returns the decoded body text, or on any failure a readable error sentence rather than
        /// throwing. Callers therefore get a string even when the connection failed.
        /// </summary>
        public static string getResponseCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                webRequest.UserAgent = "Simian RTVE-WIN";
                webRequest.CookieContainer = ServerManager.cookieContainer;

                // End the get response operation
                HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);

                foreach (Cookie myCookie in response.Cookies)
                {
                    // Only the session cookie is kept separately, and the last one with that name
                    // in the response wins.
                    if (myCookie.Name == "ci_session")
                    {
                        ServerManager.sessionCookie = myCookie;
                    }
                }

                StreamReader streamRead=null;

                try
                {
                    if (isGzipped(response))
                    {
                        GZipStream gZipStream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress);
                        if (gZipStream.CanTimeout)
                        {
                            // The timeout is in milliseconds, so reads wait up to 40 seconds.
                            gZipStream.ReadTimeout = 40000;
                        }
                        streamRead = new StreamReader(gZipStream);
                    }
                    else
                    {
                        Stream responseStream = response.GetResponseStream();
                        streamRead = new StreamReader(responseStream);
                    }

                }
                catch (Exception err)
                {
                    Stream responseStream = response.GetResponseStream();
                    streamRead = new StreamReader(responseStream);
                }
                
                // A read that fails partway is a connection error, not a body to read again.
                // Closing the reader closes the response and frees its connection.
                if (streamRead != null)
                {
                    using (streamRead)
                    {
                        return streamRead.ReadToEnd();
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getResponseCallback: " + e.Message);
                return "Cannot connect to the Simian server. (Message: " + e.Message + ")";
            }
        }

        /// <summary>
        /// The return type varies: a StreamReader for gzip bodies, a raw Stream otherwise, or the
        /// exception message as a string on failure. Callers must check the type before using the
        /// result.
        /// </summary>
        public static Object getResponseStream(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                // End the get response operation
                HttpWebResponse response = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);

                try
                {
                    if (isGzipped(response))
                    {
                        GZipStream gZipStream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress);
                        if (gZipStream.CanTimeout)
                        {
                            gZipStream.ReadTimeout = 40000;
                        }
                        return new StreamReader(gZipStream);
                    }
                    return response.GetResponseStream();

                }
                catch (Exception gzipError)
                {
                    return response.GetResponseStream();
                }

                
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getResponseStream: " + e.Message);
                return e.Message;
            }
        }

        /// <summary>
        /// Matches the header name and value exactly and case-sensitively, so a value such as
        /// "gzip, deflate" does not count as gzip.
        /// </summary>
        private static Boolean isGzipped(HttpWebResponse response)
        {
            if (response != null && response.Headers != null && response.Headers.AllKeys != null &&
                response.Headers.AllKeys.Length > 0)
            {
                for (int i = 0; i < response.Headers.AllKeys.Length; i++)
                {
                    if (response.Headers.AllKeys[i].Equals(ServerConstants.HEADER_CONTENT_ENCODING) &&
                        response.Headers[ServerConstants.HEADER_CONTENT_ENCODING].Equals(ServerConstants.HEADER_VALUE_GZIP))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

    }
}
