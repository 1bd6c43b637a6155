/*
 * Builds the form-encoded request bodies for each server call, pairing fixed section, filter and
 * ordering names with the caller's token and IDs. Every body asks for JSON output. The server-side
 * filters are made by appending an ID straight onto an operator prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SimianUploader.Managers.NetworkManager
{
	/// <summary>
	/// Builds url-encoded form bodies. Each value is escaped, so a value containing "&amp;", "=",
	/// "+" or "%" reaches the server unchanged.
	/// </summary>
	class PostDataFactory
	{
        #region Constants
		public const string PARAMETER_USERNAME = "connect_un";
		public const string PARAMETER_PASSWORD = "connect_pw";
		public const string PARAMETER_OUTPUTFORMAT = "output_format";
		public const string VALUE_OUTPUTFORMAT = "json";
		private const string PARAMETER_SECTION = "section";
		private const string VALUE_MEDIA_TYPE = "media_type";
		public const string PARAMETER_AUTH_TOKEN = "auth_token";

		private const string VALUE_PROJECT_LIST = "project";

		private const string MEDIA_ATTRIBUTE_SECTION = "media_attribute_type";
		private const string PARAMETER_WHERE = "where";
		private const string VALUE_WHERE = "media_type_idEQ";
		private const string PARAMETER_ORDERBY = "order_by";
		private const string VALUE_ORDERBY = "sort_order";
		private const string VALUE_SECTION_PROJECT_CATEGORY = "project_category";
		private const string VALUE_SECTION_PROJECT_WHERE = "project_idEQ";
		private const string VALUE_TAGS = "media_tags";
		private const string VALUE_TAGS_WHERE = "category_idEQ";
		private const string VALUE_TAGS_ORDERBY = "tag";
        #endregion


		/// <summary>
		/// Prepends the separator, so repeated calls build a body that starts with "&amp;"; nothing
		/// shown calls it.
		/// </summary>
		private static string postDataBuilder(string key, string value)
        {
			return "&" + key + "=" + value;
		}

		/// <summary>
		/// Keys are written as given and only values are escaped; a null value is sent as an empty
		/// string. Pairs come out in the dictionary's enumeration order.
		/// </summary>
		private static string GetPostBodyAsString(Dictionary<string, string> postParameters)
		{
			// A null dictionary gives an empty body.
			if (postParameters == null)
			{
				return "";
			}

			StringBuilder sb = new StringBuilder();
			foreach (string key in postParameters.Keys)
			{
				sb.Append(key + "=" + Uri.EscapeDataString(postParameters[key] ?? "") + "&");
			}

			// Drops the final "&", so two pairs give "a=1&b=2" rather than "a=1&b=2&".
			sb.Length = sb.Length - 1;

			return sb.ToString();
		}

		internal static string SignInFactory(String username, String password)
		{
			return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_USERNAME,username},
											{PARAMETER_PASSWORD,password},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

		internal static string GetMediaLibraryCategoriesFactory(String token)
		{
			return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_SECTION,VALUE_MEDIA_TYPE},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

		internal static string GetProjectListFactory(String token)
		{
            return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_SECTION,VALUE_PROJECT_LIST},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

		internal static string GetMediaLibraryCreditsFactory(String token, String id)
		{
            // The filter value is the prefix followed by the ID, so id "7" sends
            // where=media_type_idEQ7 once escaped.
            return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_SECTION,MEDIA_ATTRIBUTE_SECTION},
											{PARAMETER_WHERE,VALUE_WHERE+id},
											{PARAMETER_ORDERBY,VALUE_ORDERBY},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

		internal static string GetProjectFoldersFactory(String token, String id)
		{
            return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_SECTION,VALUE_SECTION_PROJECT_CATEGORY},
											{PARAMETER_WHERE,VALUE_SECTION_PROJECT_WHERE+id},
											{PARAMETER_ORDERBY,VALUE_ORDERBY},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

		internal static string GetMediaLibraryTagsFactory(String token, String id)
		{
            return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_SECTION,VALUE_TAGS},
											{PARAMETER_WHERE,VALUE_TAGS_WHERE+id},
											{PARAMETER_ORDERBY,VALUE_TAGS_ORDERBY},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           }); 
		}

        #region Constants
		public const string PARAMETER_PROJECT_ID = "project_id";
		public const string PARAMETER_FOLDER_ID = "folder_id";
		public const string PARAMETER_DESCRIPTION = "description";
		public const string PARAMETER_MEDIA_TYPE_ID = "media_type_id";
		public const string PARAMETER_TAGS = "tags";
		/// <summary>
		/// The trailing underscore suggests a name that takes a suffix; nothing shown builds such a
		/// key.
		/// </summary>
		public const string PARAMETER_CREDITS = "credits_";
		private const string PARAMETER_PUT_PROJECT_FILE = "put_project_file";

		private const string PARAMETER_USER_ID = "user_id";
        #endregion


		#region upload_file_post_data

		/// <summary>
		/// The folder ID is a double converted with the current culture, so 12 becomes "12" and
		/// 12.5 may become "12,5" in some locales. FilePath is accepted but not put in the body.
		/// </summary>
		internal static string UploadFilePostDataFactory(String token, String FilePath, double folderID, String description, String tags)
		{
			var dictionary = new Dictionary<String, String>();
			dictionary.Add(PARAMETER_AUTH_TOKEN, token);
			dictionary.Add(PARAMETER_FOLDER_ID, ""+folderID);
			// Description and tags are left out entirely when null or empty, rather than sent
			// blank.
			if (!string.IsNullOrEmpty(description))
			{
				dictionary.Add(PARAMETER_DESCRIPTION, description);
			}
			if (!string.IsNullOrEmpty(tags))
			{
				dictionary.Add(PARAMETER_TAGS, tags);
			}
            dictionary.Add(PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT);
			return GetPostBodyAsString(dictionary);
		}
		#endregion upload_file_post_data

        internal static string GetPermissionsFactory(String token, String userId)
        {
            return GetPostBodyAsString(new Dictionary<String, String>()
			                           {
											{PARAMETER_USER_ID,userId},
											{PARAMETER_AUTH_TOKEN,token},
											{PARAMETER_OUTPUTFORMAT,VALUE_OUTPUTFORMAT}
			                           });
        }
    }
}
