using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;

namespace SimianUploader.DTO
{
    /// <summary>
    /// The signed-in user. Kept as JSON in isolated storage when "Remember me" is checked.
    /// </summary>
    public class UserObject
    {
        private const string JSON_KEY_USER_ID = "user_id";
        private const string JSON_KEY_AUTH_TOKEN = "auth_token";

        public string UserId { get; set; }
        public string ApiToken { get; set; }
        /// <summary>
        /// Set by the login page: the name typed in and the server address signed in to.
        /// </summary>
        public string UserName { get; set; }
        public string SimianUrl { get; set; }

        public UserObject() { }

        public UserObject(JObject root)
        {
            UserId = JsonHelper.GetStringValue(root, JSON_KEY_USER_ID);
            ApiToken = JsonHelper.GetStringValue(root, JSON_KEY_AUTH_TOKEN);
        }
    }
}
