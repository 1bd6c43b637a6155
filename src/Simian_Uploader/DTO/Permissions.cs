using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;
using System;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Maps the server's per-table access flags to one of the four levels below.
    /// </summary>
    public class Permissions
    {
        public const int PERMISSION_ADMINISTRATOR = 0;
        public const int PERMISSION_PROJECTSONLY = 1;
        public const int PERMISSION_MEDIALIBONLY = 2;
        public const int PERMISSION_NOPERMISSION = 3;

        /// <summary>
        /// Basically just parses the JSON received by the server to give an authenticated user's permission level
        /// </summary>
        /// <returns></returns>
        public static int GetPermissionByServerResponse(JObject permissionResponse)
        {
            // Both flags start false, so a missing table entry or a missing access key counts as
            // no access.
            bool media = false;
            bool proj = false;
            if (JsonHelper.ContainsKey(permissionResponse, "api_permissions"))
            {
                JObject apiPermission = JsonHelper.GetJsonObject(permissionResponse, "api_permissions");
                if (JsonHelper.ContainsKey(apiPermission, "tables"))
                {
                    JArray tables = JsonHelper.GetJsonArray(apiPermission, "tables");
                    if (tables != null)
                    {
                        for (int i = 0; i < tables.Count; i++)
                        {
                            JObject curTable = JsonHelper.GetJsonObjectFromArray(tables, i);
                            if (JsonHelper.ContainsKey(curTable, "table") && JsonHelper.ContainsKey(curTable, "access"))
                            {
                                // Table names must match exactly and are case-sensitive. A later
                                // entry for the same table overwrites an earlier one.
                                if (JsonHelper.GetStringValue(curTable, "table").Equals("projects"))
                                    proj = JsonHelper.GetBoolValue(curTable, "access");
                                else if (JsonHelper.GetStringValue(curTable, "table").Equals("media"))
                                    media = JsonHelper.GetBoolValue(curTable, "access");
                            }
                        }
                    }
                }

                // Access to both tables gives administrator. Otherwise media alone gives media
                // library, projects alone gives projects, and neither gives no permission.
                if (media)
                {
                    if (proj)
                        return PERMISSION_ADMINISTRATOR;
                }
                if (media)
                    return PERMISSION_MEDIALIBONLY;
                if (proj)
                    return PERMISSION_PROJECTSONLY;
                return PERMISSION_NOPERMISSION;
            }
            // A response without an api_permissions key gets no permission.
            return PERMISSION_NOPERMISSION;
        }
    }
}
