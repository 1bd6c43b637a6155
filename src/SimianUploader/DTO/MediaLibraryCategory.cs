using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;

namespace SimianUploader.DTO
{
    /// <summary>
    /// A media type of the media library, the category a file is uploaded into.
    /// </summary>
    public class MediaLibraryCategory
    {
        private const string JSON_KEY_ID = "id";
        private const string JSON_KEY_NAME = "name";

        public String Id { get; set; }
        public String Name { get; set; }

        public MediaLibraryCategory(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);
            Name = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);
        }

        /// <summary>
        /// Keeps only entries whose status is exactly "Active"; a null array gives an empty list.
        /// </summary>
        public static List<MediaLibraryCategory> getMediaLibraryFromArray(JArray jsonArray)
        {
            List<MediaLibraryCategory> categories = new List<MediaLibraryCategory>();
            if (jsonArray == null)
            {
                return categories;
            }
            for (int i = 0; i < jsonArray.Count; i++)
            {
                JObject jCategory = JsonHelper.GetJsonObjectFromArray(jsonArray, i);
                if ("Active".Equals(JsonHelper.GetStringValue(jCategory, "status")))
                {
                    categories.Add(new MediaLibraryCategory(jCategory));
                }
            }
            return categories;
        }
    }
}
