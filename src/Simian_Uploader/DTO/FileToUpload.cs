using System;
using System.Windows;
using Simian_Uploader.Utils;
using Simian_Uploader.DTO;
using System.Collections.Generic;

namespace Simian_Uploader.DTO
{
    /// <summary>
    /// Class for a file the user has chosen to upload, either an image or video
    /// </summary>
    public class FileToUpload
    {
        //path to file
        public string FilePath { get; set; }

        //size of file in bytes
        public double FileSize { get; set; }

        //flag for if it's a video or not
        public bool IsVideo { get; set; }
        //flag for if it's an audio-only asset, e.g. an MP3: will be treated as a video when being uploaded
        public bool IsAudioOnly { get; set; }

        //the videodetail object for this file
        public VideoDetail VideoDetail { get; set; }

        //the relative file path from the root folder that was selected (e.g. "Marketing/FY24/Offer One/video.mp4")
        public string RelativePath { get; set; }

        //flag for whether this is an entry from the right-hand panel that was created automatically by selecting a folder rather than individual files
        //Triggers slightly different behaviors: the item should be removed from the panel if the user wants to remove all files in a folder
        public bool IsFolderEntry { get; set; }

        /*
         * Contains the filepath
         */
        public static Boolean ContainsFilePath(List<FileToUpload> filelist, string filePath)
        {
            // Matches an entry with the same path only, so a file whose path is part of a listed
            // one is still added. An empty list returns false.
            for (int i = 0; i < filelist.Count; i++)
                if (filelist[i].FilePath.Equals(filePath)) return true;

            return false;
        }

        /// <summary>
        /// Get the name of file
        /// </summary>
        /// <returns>Filename</returns>
        public string GetFileName()
        {
            try
            {
                // Splits on backslashes only, so a path written with forward slashes comes back
                // whole.
                String[] split = FilePath.Split(new Char[] { '\\' });
                return split[split.Length - 1];
            }
            catch (Exception e)
            {
                // Fallback when splitting fails, such as when FilePath is null.
                return "Noname.mp4";
            }
        }

        /// <summary>
        /// Get the name of the file without its extension
        /// </summary>
        /// <returns></returns>
        public string GetFileNameWithoutExtension()
        {
            string returnName = GetFileName();
            try
            {
                // Cuts at the last dot, so "clip.final.mp4" gives "clip.final". A name with no dot
                // comes back unchanged.
                if (!returnName.Contains("."))
                    return returnName;
                else
                    return returnName.Substring(0, returnName.LastIndexOf('.'));
            }
            catch (Exception e)
            {
                return returnName;
            }
        }
    }
}
