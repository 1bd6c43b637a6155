using System;
using System.Collections.Generic;
using System.Linq;
using SimianUploader.Helpers;
using Newtonsoft.Json.Linq;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Data type for a media attribute type, used for the metadata fields on the upload screen - has name, ID and type
    /// </summary>
    public class MediaAttributeType
    {
        /// <summary>
        /// Keys read from each object in the server's attribute array. Every value, including id
        /// and sort order, is kept as a string.
        /// </summary>
        private const string JSON_KEY_ID = "id";

        private const string JSON_KEY_MEDIA_TYPE = "media_type_id";

        private const string JSON_KEY_NAME = "attribute_name";

        private const string JSON_KEY_ATTRIBUTE_TYPE = "attribute_type";

        private const string JSON_KEY_SORT_ORDER = "sort_order";

        private const string JSON_KEY_STATUS = "status";

        /// <summary>
        /// ID of the attribute
        /// </summary>
        public String Id { get; set; }

        /// <summary>
        /// ID of the media type this attribute is in
        /// </summary>
        public String MediaTypeId { get; set; }

        /// <summary>
        /// Name of the attribute
        /// </summary>
        public String AttributeName { get; set; }

        /// <summary>
        /// Type of this attribute(text or listbox)
        /// </summary>
        public String AttributeType { get; set; }

        /// <summary>
        /// Sort order of the attribute
        /// </summary>
        public String SortOrder { get; set; }

        /// <summary>
        /// If not active it can't be used
        /// </summary>
        public String Status { get; set; }

        /// <summary>
        /// Set by neither constructor, so it stays null until assigned elsewhere.
        /// </summary>
        public String AttributeValue { get; set; }

        public MediaAttributeType()
        {

        }

        public MediaAttributeType(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);
            MediaTypeId = JsonHelper.GetStringValue(inputObject, JSON_KEY_MEDIA_TYPE);
            AttributeName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);
            AttributeType = JsonHelper.GetStringValue(inputObject, JSON_KEY_ATTRIBUTE_TYPE);
            SortOrder = JsonHelper.GetStringValue(inputObject, JSON_KEY_SORT_ORDER);
            Status = JsonHelper.GetStringValue(inputObject, JSON_KEY_STATUS);
        }

        /// <summary>
        /// Generates a list of these from the JSON the server returns: an array of all the media attribute types
        /// </summary>
        /// <param name="jsonArray"></param>
        /// <returns></returns>
        public static List<MediaAttributeType> getMediaAttributeTypeFromArray(JArray jsonArray)
        {
            List<MediaAttributeType> mediaAttributeTypes = new List<MediaAttributeType>();
            // Any exception ends the loop silently, and the objects parsed before it are still
            // returned, so the list can be partial. A null array yields an empty list, because
            // reading Count throws and the exception is caught.
            try
            {
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    mediaAttributeTypes.Add(new MediaAttributeType(JsonHelper.GetJsonObjectFromArray(jsonArray, i)));
                }
            }
            catch (Exception e)
            {

            }
            return mediaAttributeTypes;
        }
    }
}
