namespace SimianUploader.Constants
{
    /// <summary>
    /// The id of the latest request of each kind. Each screen passes its field as the out
    /// argument of a ServerManager launcher and handles only the answer that carries that id.
    /// </summary>
    class HttpRequestIdConstants
    {
        public static int LoginFinishedId;
        public static int GetPermissionsFinishedId;
        public static int MediaLibraryCategoriesFinishedId;
        public static int MediaLibraryCreditsFinishedId;
        public static int ProjectListFinishedId;
        public static int ProjectFoldersFinishedId;
    }
}
