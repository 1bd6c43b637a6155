/*
 * Turns raw JSON response text into typed objects, chosen by the worker type on a
 * ResponseReceivedEventArgs. Each case except GET_PERMISSION first passes the args through
 * IsRequestFailed. That check parses the string once, flags a connection or server error, and on
 * success puts the parsed "root" object back into responseObject. The case then casts that object
 * to JObject and builds its DTO, so the check must run exactly once before the cast.
 */
using System;
using SimianUploader.DTO;
using SimianUploader.Helpers;
using Newtonsoft.Json.Linq;
using Simian_Uploader.DTO;

namespace SimianUploader.Managers.NetworkManager
{
	class DTOFactory
	{
		#region Constants

		private const string JSON_KEY_STATUS = "status";
		private const string JSON_KEY_LOGIN_FAILED_MESSAGE = "message";
		private const string JSON_KEY_ROOT = "root";

		private const string JSON_KEY_MEDIA_TYPE = "media_type";
		private const string JSON_KEY_ATTRIBUTE_MEDIA_TYPE = "media_attribute_type";
		private const string JSON_KEY_PROJECTS = "project";
		private const string JSON_KEY_PROJECT_CATEGORY = "project_category";
		#endregion
		/// <summary>
		/// Returns the same args object with responseObject replaced by a DTO, or by an error
		/// message when isError is set; the default case returns a fresh args object instead.
		/// </summary>
		public static ResponseReceivedEventArgs createObjectFromString(ResponseReceivedEventArgs e)
		{
			switch (e.workerType)
			{
				case BackgroundWorkerType.SIGN_IN:
					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = new UserObject((JObject)e.responseObject);
					return e;

				case BackgroundWorkerType.GET_MEDIA_LIBRARY:
					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = MediaLibraryCategory.getMediaLibraryFromArray(JsonHelper.GetJsonArray((JObject)e.responseObject, JSON_KEY_MEDIA_TYPE));

					return e;
				case BackgroundWorkerType.GET_MEDIA_LIBRARY_CREDITS:
					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = MediaAttributeType.getMediaAttributeTypeFromArray(JsonHelper.GetJsonArray((JObject)e.responseObject, JSON_KEY_ATTRIBUTE_MEDIA_TYPE));

					return e;
				case BackgroundWorkerType.GET_PROJECT_LIST:
					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = Project.getProjectsFromArray(JsonHelper.GetJsonArray((JObject)e.responseObject, JSON_KEY_PROJECTS));

					return e;
				case BackgroundWorkerType.GET_PROJECT_FOLDERS_LIST:

					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = Folder.getFoldersFromArray(JsonHelper.GetJsonArray((JObject)e.responseObject, JSON_KEY_PROJECT_CATEGORY));

					return e;
				case BackgroundWorkerType.GET_MEDIA_TAGS:
					if (IsRequestFailed(e))
					{
						return e;
					}

					e.responseObject = Folder.getFoldersFromArray(JsonHelper.GetJsonArray((JObject)e.responseObject, JSON_KEY_PROJECT_CATEGORY));

					return e;
				case BackgroundWorkerType.GET_PERMISSION:
					// Skips the failure check and reads the raw string directly, so a missing root
					// gives the factory a null.
					e.responseObject = Permissions.GetPermissionByServerResponse(getRootElement(e.responseObject));
					return e;

				default:
					// The new object keeps none of the caller's fields, including workerType.
					e = new ResponseReceivedEventArgs();
					e.isError = true;
					e.responseObject = "No handler for this call.";
					return e;
			}
		}

		/// <summary>
		/// A response counts as failed when it has both a status and a message key, whatever the
		/// status value; in that case the message text becomes responseObject.
		/// </summary>
		private static bool IsRequestFailed(ResponseReceivedEventArgs e)
		{
			JObject rootElement = getRootElement(e.responseObject);
			// Null means the body was not a string or had no root, which is treated as a
			// connection error.
			if (rootElement == null)
			{
				e.isError = true;
				e.isConnectionError = true;
				return true;
			}
			if (JsonHelper.ContainsKey(rootElement, JSON_KEY_STATUS) &&
				JsonHelper.ContainsKey(rootElement, JSON_KEY_LOGIN_FAILED_MESSAGE))
			{
				e.isError = true;
				e.responseObject =
					JsonHelper.GetStringValue(rootElement, JSON_KEY_LOGIN_FAILED_MESSAGE);
				return true;
			}

			e.isError = false;
			e.responseObject = rootElement;
			return false;
		}

		/// <summary>
		/// Only string input is parsed, so passing an already parsed JObject returns null.
		/// </summary>
		public static JObject getRootElement(Object inputJson)
		{
			if (inputJson is string)
			{
				JObject jsonObject = JsonHelper.CreateJObjectFromString((string)inputJson);
				return JsonHelper.GetJsonObject(jsonObject, JSON_KEY_ROOT);
			}
			return null;
		}
	}
}
