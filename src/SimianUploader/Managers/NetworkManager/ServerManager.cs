/*
 * Sends requests to the server and keeps the session cookies. Each Launch method draws a random
 * request id, hands it back through an out parameter, and passes it to a WebRequestHandler along
 * with the URL, the form data and a worker type. That handler later raises the given callback on
 * the control's UI thread, so callers match replies to requests by id. The update, tagging, quota
 * and tag calls run synchronously and read the JSON reply themselves. The static cookie container
 * is shared by the cookie-aware clients here and can be saved to, and restored from, the app
 * settings as Base64 text.
 */
using Newtonsoft.Json.Linq;
using Simian_Uploader.Properties;
using Simian_Uploader.Utils;
using SimianUploader.Constants;
using SimianUploader.Managers.DataManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;
using System.Windows.Forms;
using WebClient = System.Net.WebClient;
using UserControl = System.Windows.Controls.UserControl;

namespace SimianUploader.Managers.NetworkManager
{
    internal class ServerManager
    {
        /// <summary>
        /// Process-wide cookie jar. LoadCookies replaces it wholesale, so code that holds a
        /// reference to the old instance keeps the old cookies.
        /// </summary>
        public static CookieContainer cookieContainer = new CookieContainer();
        /// <summary>
        /// One shared generator supplies every request id. Ids are random rather than sequential,
        /// so two requests can in principle get the same id.
        /// </summary>
        public static Random RequestIdGenerator = new Random();

        public static Cookie sessionCookie;

        /// <summary>
        /// Each call builds a fresh handler, so no request state is shared between requests. The
        /// caller's callback is attached before sending, so no reply can arrive unheard.
        /// </summary>
        private static void LaunchRequest(string url, string postData, UserControl currentUserControl, ResponseReceivedEventHandler ResponseReceived, int workertype, int requestId)
        {
            // This sets TLS 1.2 for the whole process, not just for this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            var webRequestHandler = new WebRequestHandler(url, postData, currentUserControl, workertype, requestId);
            webRequestHandler.ResponseReceived += ResponseReceived;
            webRequestHandler.sendPostData();
        }

        public static void LaunchSignInRequest(string username, string password, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            // The id is assigned before the request starts, so the caller holds it before any
            // reply can come back.
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_AUTHENTICATION,
                PostDataFactory.SignInFactory(username, password), currentUserControl, ResponseReceived, BackgroundWorkerType.SIGN_IN, RequestID);
        }

        public static void LaunchMediaLibraryCategoriesRequest(string token, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetMediaLibraryCategoriesFactory(token), currentUserControl, ResponseReceived, BackgroundWorkerType.GET_MEDIA_LIBRARY, RequestID);
        }

        public static void LaunchMediaLibraryCreditListRequest(string token, string CategoryId, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            // Shares the categories endpoint. Only the post data and the worker type set it apart.
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetMediaLibraryCreditsFactory(token, CategoryId), currentUserControl, ResponseReceived, BackgroundWorkerType.GET_MEDIA_LIBRARY_CREDITS, RequestID);
        }

        public static void LaunchProjectListRequest(string token, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            // The project list also goes to the categories endpoint. It is told apart only by its
            // post data and worker type.
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetProjectListFactory(token), currentUserControl, ResponseReceived, BackgroundWorkerType.GET_PROJECT_LIST, RequestID);
        }

        public static void LaunchProjectFolderListRequest(string token, string ProjectId, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetProjectFoldersFactory(token, ProjectId), currentUserControl, ResponseReceived, BackgroundWorkerType.GET_PROJECT_FOLDERS_LIST, RequestID);
        }


        public static void GetUserPermissionsRequest(string token, string UserID, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            // The worker type must match what the parser expects for permissions.
            LaunchRequest(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_USER_PERMISSIONS,
                PostDataFactory.GetPermissionsFactory(token, UserID), currentUserControl, ResponseReceived, BackgroundWorkerType.GET_PERMISSION, RequestID);

        }

        /// <summary>
        /// Compares the remote version against the version built in here. It returns false on a
        /// missing field or a network failure. Parse or format errors are not caught and propagate
        /// to the caller.
        /// </summary>
        public static bool CheckForRtveUpdates()
        {
            try
            {
                WebClient cli = new WebClient();
                string result = cli.DownloadString(ServerConstants.UPDATE_VERSIONFILE_URL);

                JObject versionfile = JObject.Parse(result);
                // If the JSON lacks "version_win", the cast yields null and the method returns
                // false.
                string version = (string)versionfile["version_win"];

                if (version != null)
                {
                    var new_version = new Version(version);
                    // Version compares part by part as numbers, not as text: "2.10.0" is newer
                    // than "2.3.0", so the result is true.
                    var this_version = new Version("2.3.0");

                    if (new_version > this_version )
                        return true;
                    return false;
                }
                return false;
            }
            catch (WebException) { return false; }
        }

        /// <summary>
        /// Posts the token with the shared cookies and returns true only when root.managed_tags is
        /// the exact string "true". Any other value, or a WebException, gives false.
        /// </summary>
        public static bool CheckTaggingOption(string token)
        {
            try
            {
                System.Net.WebClient cli = new CookieWebClient(cookieContainer);
                string postdata = "auth_token=" + token +
                                  "&output_format=json";

                cli.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                cli.Headers.Add("user-agent", "Simian RTVE-WIN");

                var resultString = cli.UploadString(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_TAGGING_OPTION, postdata);

                JObject result = JObject.Parse(resultString);

                string managed_tags = (string)result["root"]["managed_tags"];
                if (managed_tags == "true")
                    return true;
                else
                    return false;
            }

            catch (WebException) { return false; }
        }

        /// <summary>
        /// Fetches the storage totals and stores them on the DataManager singleton. It returns true
        /// once both values are stored. A missing or non-numeric field throws from the double cast
        /// and is not caught here.
        /// </summary>
        public static bool getQuota(string token)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                System.Net.WebClient cli = new CookieWebClient(cookieContainer);
                string postdata = "auth_token=" + token +
                                  "&output_format=json";

                cli.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                cli.Headers.Add("user-agent", "Simian RTVE-WIN");

                var resultString = cli.UploadString(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_QUOTA, postdata);


                JObject result = JObject.Parse(resultString);

                var StorageQuota = (double)result["root"]["total"];
                var StorageUsed = (double)result["root"]["used"];

                // The total is scaled by 1024³ and the used amount by 1024. For example, a total
                // of 2 becomes 2147483648 and a used value of 500 becomes 512000.
                DataManager.DataManager.Instance.storageQuota = StorageQuota * 1024 * 1024 * 1024;
                DataManager.DataManager.Instance.storageUsed = StorageUsed * 1024;

                return true;
            }

            catch (WebException) { return false; }
        }

        /// <summary>
        /// Lists the tag names for one category, in the order the server returns them (the query
        /// asks for order_by=tag). On a network failure it shows a message box and returns an empty
        /// list, so callers never receive null from that path.
        /// </summary>
        public static List<string> GetTagsForCategory(string token, string categoryID)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // A plain WebClient is used here, so the shared cookie container is not sent with
                // this request.
                System.Net.WebClient cli = new System.Net.WebClient();
                // The category id and token are joined into the form body as they are, without URL
                // encoding.
                string postdata = "section=media_tags&where=category_idEQ" + categoryID + "&order_by=tag&auth_token=" + token +
                                  "&output_format=json";

                cli.Headers[System.Net.HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                cli.Headers.Add("user-agent", "Simian RTVE-WIN");

                var resultString = cli.UploadString(ServerConstants.BASE_SIMIAN_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES, postdata);

                JObject result = JObject.Parse(resultString);
                // Each element of root.media_tags gives its "tag" value. An element with no tag
                // yields a null entry in the list.
                IEnumerable<string> tags = result["root"]["media_tags"].Select(p => (string)p["tag"]);

                List<string> get_list = new List<string>();
                foreach (string tag in tags)
                {
                    get_list.Add(tag);
                }
                return get_list;
            }
            catch (WebException)
            {
                System.Windows.Forms.MessageBox.Show("There was a problem retrieving the list of tags.");
                return new List<string>();
            }
        }

        /// <summary>
        /// Restores the cookie jar from the Base64 session setting. On any failure, including an
        /// empty or malformed setting or a blocked type, the current container is kept and the
        /// failure is only logged.
        /// </summary>
        public static void LoadCookies()
        {
            // Get and convert byte[] to cookiecontainer
            try
            {
                var bytes = Convert.FromBase64String(Settings.Default.Session);
                using (var stream = new MemoryStream(bytes))
                {
                    var formatter = new BinaryFormatter();
                    // The binder limits which types may be read back while deserializing.
                    formatter.Binder = new CookieSerializationBinder();
                    cookieContainer = (CookieContainer)formatter.Deserialize(stream);
                }
                LoggingUtils.WriteLogToFile("Loaded cookies");
            }
            catch
            {
                LoggingUtils.WriteLogToFile("Invalid cookie string");
            }
        }

        /// <summary>
        /// Stores the serialized jar in Settings.Default.Session. Nothing here calls Save on the
        /// settings, so whether the value is written to disk depends on the caller.
        /// </summary>
        public static void SaveCookies()
        {
            string cookieString = getCookieString(cookieContainer);
            if (!String.IsNullOrEmpty(cookieString))
            {
                Settings.Default.Session = cookieString;
                LoggingUtils.WriteLogToFile("Saved cookies");
            }
            else
            {
                LoggingUtils.WriteLogToFile("No cookie container to save");
            }

        }


        /// <summary>
        /// Serializes the shared static container with BinaryFormatter and returns the bytes as
        /// Base64, the same format LoadCookies reads.
        /// </summary>
        private static string getCookieString(CookieContainer cc)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();

                // Serialize the object into the stream
                formatter.Serialize(ms, cookieContainer);

                // The whole stream is copied out after rewinding it to the start. ms.Length covers
                // everything that Serialize wrote.
                byte[] bytes = new byte[ms.Length];
                ms.Position = 0;
                ms.Read(bytes, 0, bytes.Length);

                return Convert.ToBase64String(bytes);
            }
        }

        // Only lets the types that make up a stored cookie container be read back.
        private class CookieSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Called for each type named in the stream. It resolves the name, then permits only
            /// System.Net types from the CookieContainer's own assembly, a few collection types
            /// (including SortedList's nested types), object and string arrays, Uri and Version.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                bool allowed = type != null &&
                    ((type.Namespace == "System.Net" && type.Assembly == typeof(CookieContainer).Assembly)
                    || type == typeof(System.Collections.Hashtable)
                    || type == typeof(System.Collections.ArrayList)
                    || type == typeof(System.Collections.SortedList)
                    || type.DeclaringType == typeof(System.Collections.SortedList)
                    || type == typeof(object[]) || type == typeof(string[])
                    || type == typeof(Uri) || type == typeof(Version));
                // Throwing here stops deserialization, and LoadCookies catches the exception and
                // keeps the existing jar.
                if (!allowed)
                    throw new SerializationException("Unexpected type in cookie data: " + typeName);
                return type;
            }
        }

        public static void debugCookies(CookieCollection cc)
        {
            foreach (Cookie cookie in cc)
            {

            }
        }

        /// <summary>
        /// Writes every cookie to the console, grouped by domain and scheme. It reads the
        /// container's private m_domainTable field through reflection. If that field is absent, the
        /// resulting exception is caught and printed.
        /// </summary>
        public static void PrintCookies(CookieContainer cookieJar)
        {
            try
            {
                var table = (System.Collections.Hashtable)cookieJar.GetType().InvokeMember("m_domainTable",System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance,null,cookieJar,new object[] { });

                foreach (var key in table.Keys)
                {
                    // Each domain key is queried as both http and https, because GetCookies
                    // filters by URI, and Secure cookies only match the https form.
                    if (cookieJar.GetCookies(new Uri(string.Format("http://{0}/",key))).Count > 0)
                    {
                        // This header prints the container's total cookie count, not the count for
                        // this domain.
                        Console.WriteLine(cookieJar.Count + " HTTP COOKIES FOUND:");
                        Console.WriteLine("----------------------------------");
                        foreach (Cookie cookie in cookieJar.GetCookies(new Uri(string.Format("http://{0}/",key))))
                        {
                            Console.WriteLine("Name = {0} ; Domain = {1}", cookie.Name, cookie.Domain);
                        }
                    }

                    if (cookieJar.GetCookies(new Uri(string.Format("https://{0}/", key))).Count > 0)
                    {
                        Console.WriteLine(cookieJar.Count + " HTTPS COOKIES FOUND:");
                        Console.WriteLine("----------------------------------");
                        foreach (Cookie cookie in cookieJar.GetCookies(new Uri(string.Format("https://{0}/", key))))
                        {
                            Console.WriteLine("Name = {0} ; Domain = {1}", cookie.Name, cookie.Domain);
                        }
                    }
                }  
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
    }
}
