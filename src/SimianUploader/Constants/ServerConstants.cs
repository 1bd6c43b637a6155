using System;

namespace SimianUploader.Constants
{
    /// <summary>
    /// Addresses of the user's media server. BASE_HTTP_USER_URL and BASE_SIMIAN_URL are set at
    /// sign-in (or from the remembered user at start), and every path below is appended to
    /// BASE_SIMIAN_URL.
    /// </summary>
    class ServerConstants
    {
        public const string BASE_HTTPS_PREFIX = "https://";
        public static string BASE_HTTP_USER_URL = "";
        public static string BASE_SIMIAN_URL = BASE_HTTPS_PREFIX;

        public const string URL_SERVICE_AUTHENTICATION = "/api/login";
        // Categories, credits, projects, folders and tags all come from this one endpoint; the
        // "section" field of the post data chooses which.
        public const string URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES = "/api/get_list";
        public const string URL_SERVICE_GET_USER_PERMISSIONS = "/api/get_permissions";
        public const string URL_SERVICE_GET_TAGGING_OPTION = "/api/get_tagging_option";
        public const string URL_SERVICE_GET_QUOTA = "/api/get_quota";
        public const string URL_SERVICE_UPLOAD_PROJECT_FILES = "/api/upload_project_file";
        public const string URL_SERVICE_UPLOAD_TO_MEDIA_LIBRARY = "/api/upload_media";

        public const string HEADER_VALUE_CONTENT_TYPE = "application/x-www-form-urlencoded";
        public const string HEADER_CONTENT_ENCODING = "Content-Encoding";
        public const string HEADER_VALUE_GZIP = "gzip";

        // No other host is known, so help and updates are served by the user's own server.
        public static String SIMIAN_HELP_URL
        {
            get { return BASE_SIMIAN_URL + "/help"; }
        }

        public static String UPDATE_DOWNLOAD_URL
        {
            get { return BASE_SIMIAN_URL + "/uploader/download"; }
        }

        public static String UPDATE_VERSIONFILE_URL
        {
            get { return BASE_SIMIAN_URL + "/uploader/version.json"; }
        }
    }
}
