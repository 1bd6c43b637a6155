namespace SimianUploader.Constants
{
    class PermissionConstants
    {
        /// <summary>
        /// The values Permissions.GetPermissionByServerResponse returns.
        /// </summary>
        public enum PermissionCode
        {
            /// <summary>
            /// Numbered by table access: 0 both tables, 1 projects only, 2 media only, 3 neither.
            /// </summary>
            Full = 0,
            ProjectsOnly = 1,
            MediaLibraryOnly = 2,
            PermissionDenied = 3
        }
    }
}
