using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;
using System;
using System.Collections.Generic;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Class for a target folder that a file will be uploaded to - has unique id, name
    /// </summary>
    class Folder
    {
        private const string JSON_KEY_ID = "id";

        private const string JSON_KEY_NAME = "name";

        private const string JSON_KEY_PARENT_ID = "parent";

        /// <summary>
        /// The folder's unique id
        /// </summary>
        public double Id { get; set; }

        /// <summary>
        /// The displayed "alias" of the folder for the user's reference
        /// </summary>
        public String FolderName { get; set; }
        public double ParentId { get; set; }
        public int DepthIndex { get; set; }
        
        public Folder() { }

        public Folder(JObject inputObject)
        {
            // Id and ParentId are parsed as doubles, and an unparseable value becomes NaN.
            if (Double.TryParse(JsonHelper.GetStringValue(inputObject, JSON_KEY_ID), out Double newId))
            {
                Id = newId;
            }
            else
            {
                // NaN never equals anything, so a folder without a parseable id can never be
                // matched as a parent.
                Id = Double.NaN;
            }
            
            FolderName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);

            if (Double.TryParse(JsonHelper.GetStringValue(inputObject, JSON_KEY_PARENT_ID), out Double newParentId))
            {
                ParentId = newParentId;
            }
            else
            {
                // A missing or unparseable parent makes this folder a root in the tree ordering
                // below.
                ParentId = Double.NaN;
            }
        }

        /// <summary>
        /// Builds the list of active folders from the server's JSON array, ordered as a tree with each folder's depth set
        /// </summary>
        /// <param name="jsonArray"></param>
        /// <returns></returns>
        public static List<Folder> getFoldersFromArray(JArray jsonArray)
        {
            List<Folder> folders = new List<Folder>();
            try
            {
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JObject jFolder = JsonHelper.GetJsonObjectFromArray(jsonArray, i);
                    if (JsonHelper.GetStringValue(jFolder, "status") != null &&
                        JsonHelper.GetStringValue(jFolder, "status").Equals("Active"))
                    {
                        folders.Add(new Folder(jFolder));
                    }
                }
            }
            catch (Exception e)
            {

            }

            try
            {
                // With zero or one folder the list is returned as is, and depths stay 0.
                if (folders != null && folders.Count > 1)
                {
                    List<Folder> newList = new List<Folder>();
                    int currentDepthIndex = 0;
                    for (int i = 0; i < folders.Count; i++)
                    {
                        // Roots keep their server order and get depth 0. i steps back after each
                        // removal so the next element isn't skipped.
                        if (Double.IsNaN(folders[i].ParentId))
                        {
                            folders[i].DepthIndex = 0;
                            newList.Add(folders[i]);
                            folders.RemoveAt(i);
                            i--;
                        }
                    }
                    int loopCount = 0;
                    while (folders.Count > 0)
                    {
                        // newList grows during this loop, so grandchildren are placed in the same
                        // pass. Each child goes right after its parent, which puts later-found
                        // siblings ahead of earlier ones.
                        for (int j = 0; j < newList.Count; j++)
                        {
                            for (int k = 0; k < folders.Count; k++)
                            {
                                if (newList[j].Id == folders[k].ParentId)
                                {
                                    folders[k].DepthIndex = newList[j].DepthIndex + 1;
                                    newList.Insert(j + 1, folders[k]);
                                    folders.RemoveAt(k);
                                    k--;
                                }
                            }
                        }
                        loopCount++;
                        // Caps the passes at 1000, so folders whose parent is not in the active
                        // list cannot loop forever.
                        if (loopCount > 1000)
                            break;
                    }

                    // Folders still unplaced are appended at the end with the default depth of 0.
                    if (folders.Count > 0)
                    {
                        for (int q = 0; q < folders.Count; ++q)
                        {
                            newList.Add(folders[q]);
                        }
                    }
                    return newList;
                }
            }
            catch (Exception e)
            {

            }

            // Reached with fewer than two folders, or when ordering throws.
            return folders;
        }

        override public String ToString()
        {
            string modPrefix = FolderName;
            // Four spaces per depth level, so depth 2 shows "        Clips".
            for (int i = 0; i < DepthIndex; ++i)
            {
                modPrefix = "    " + modPrefix;
            }

            return modPrefix;
        }
    }
}
