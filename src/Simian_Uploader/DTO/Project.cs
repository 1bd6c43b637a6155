using Newtonsoft.Json.Linq;
using SimianUploader.Helpers;
using System;
using System.Collections.Generic;

namespace Simian_Uploader.DTO
{
    class Project
    {
        private const string JSON_KEY_ID = "id";
        private const string JSON_KEY_NAME = "project_name";
        public String Id { get; set; }
        public String ProjectName { get; set; }


        public Project() { }

        public Project(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);

            ProjectName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);
        }

        /// <summary>
        /// Keeps only entries whose status is exactly "Active". An exception stops the loop and
        /// returns what was gathered so far, and a null array returns an empty list.
        /// </summary>
        public static List<Project> getProjectsFromArray(JArray jsonArray)
        {
            List<Project> projects = new List<Project>();
            try
            {
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    JObject jProject = JsonHelper.GetJsonObjectFromArray(jsonArray, i);
                    if (JsonHelper.GetStringValue(jProject, "status") != null &&
                        JsonHelper.GetStringValue(jProject, "status").Equals("Active"))
                    {
                        projects.Add(new Project(jProject));
                    }
                }
            }
            catch (Exception e)
            {

            }
            return projects;
        }

        /// <summary>
        /// A list control shows this project name as the item's text.
        /// </summary>
        public override string ToString()
        {
            return ProjectName;
        }
    }
}
