using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimianUploader.Helpers
{
    /// <summary>
    /// Reads the server's and ffprobe's JSON. Every method takes a null object and then answers
    /// null, false or the default, since callers hand it whatever they were sent.
    /// </summary>
    class JsonHelper
    {
        /// <summary>
        /// Null when the text is not a JSON object.
        /// </summary>
        public static JObject CreateJObjectFromString(string json)
        {
            try
            {
                return JObject.Parse(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static JObject GetJsonObject(JObject jsonObject, string key)
        {
            return jsonObject == null ? null : jsonObject[key] as JObject;
        }

        public static JArray GetJsonArray(JObject jsonObject, string key)
        {
            return jsonObject == null ? null : jsonObject[key] as JArray;
        }

        public static JObject GetJsonObjectFromArray(JArray jsonArray, int index)
        {
            return jsonArray == null ? null : jsonArray[index] as JObject;
        }

        public static bool ContainsKey(JObject jsonObject, string key)
        {
            return jsonObject != null && jsonObject.ContainsKey(key);
        }

        public static string GetStringValue(JObject jsonObject, string key)
        {
            return GetStringValue(jsonObject, key, null);
        }

        /// <summary>
        /// Numbers and booleans come back as their invariant text; a missing key or a JSON null
        /// gives defaultValue.
        /// </summary>
        public static string GetStringValue(JObject jsonObject, string key, string defaultValue)
        {
            JToken token = jsonObject == null ? null : jsonObject[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return defaultValue;
            }
            JValue value = token as JValue;
            return value != null ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString();
        }

        /// <summary>
        /// Takes a number or a number written as text (ffprobe writes "bit_rate" as text); 0 when
        /// there is none.
        /// </summary>
        public static int GetIntValue(JObject jsonObject, string key)
        {
            int value;
            int.TryParse(GetStringValue(jsonObject, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        /// <summary>
        /// True for true, "true" or "1".
        /// </summary>
        public static bool GetBoolValue(JObject jsonObject, string key)
        {
            string value = GetStringValue(jsonObject, key);
            return value == "1" || "true".Equals(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
