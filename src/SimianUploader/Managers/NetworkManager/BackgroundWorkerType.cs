namespace SimianUploader.Managers.NetworkManager
{
    /// <summary>
    /// Tells DTOFactory how to parse an answer; ServerManager sends these numbers.
    /// </summary>
    class BackgroundWorkerType
    {
        public const int SIGN_IN = 0;
        public const int GET_MEDIA_LIBRARY = 1;
        public const int GET_MEDIA_LIBRARY_CREDITS = 2;
        public const int GET_PROJECT_LIST = 3;
        public const int GET_PROJECT_FOLDERS_LIST = 4;
        public const int GET_MEDIA_TAGS = 5;
        public const int GET_PERMISSION = 6;
    }
}
