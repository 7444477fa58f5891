/*
 * Reads game-recall screenshots stored under the app's persistent data folder in a gamerecall
 * directory, with one folder per play whose path contains the play's Guid. File names are parsed
 * for a millisecond time, an image id and a caption, and an image file can be loaded as a Sprite.
 * Every member is static, and paths are split on '/' only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.telbeno.common.utils;
using Newtonsoft.Json;
using UnityEngine;

namespace com.telbeno.cabinet.gamerecall
{
    public class GameRecall : MonoBehaviour
    {
        static string directory = Application.persistentDataPath + "/gamerecall/";  
        
        /// <summary>
        /// Matches by substring of the Guid text and returns the first match in enumeration order,
        /// or null when no folder matches.
        /// </summary>
        public static string GetFolderById(Guid id)
        {
            var folders = new List<String>(GetFolderList());
            folders = folders.FindAll(d=> d.Contains(id.ToString()));
            
            if(folders.Count == 0)
                return null;

            return folders[0];
        }
        
        /// <summary>
        /// Returns the full paths of the directory's subfolders; the directory must exist.
        /// </summary>
        public static List<String> GetFolderList()
        {
            return new List<String>(Directory.EnumerateDirectories(directory));
        }

        /// <summary>
        /// Needs an id that has a folder, since a null folder from GetFolderById makes
        /// Directory.EnumerateFiles throw ArgumentNullException.
        /// </summary>
        public static List<string> GetScreenshotsById(Guid id)
        {
            var folder = GetFolderById(id);
            return new List<String>(Directory.EnumerateFiles(folder));
        }
        
        /// <summary>
        /// The file name's text before the first '-' or '.' is read as milliseconds. For example,
        /// ".../123-x.A.B.png" and ".../123.0.Spin.jpg" (as GameRecallProcedure names them) give 123. A value that does not parse becomes 0, which is the
        /// epoch.
        /// </summary>
        public static DateTime GetTimeFromPath(string path)
        {
            var splitted = path.Split('/');
            var withoutPath = splitted[splitted.Length - 1];
            var withoutPng = withoutPath.Split('-');
            var millisStr = withoutPng[0].Split('.')[0];
            var parsed = long.TryParse(millisStr, out var millis);
            return MillisToDateTime(millis);
        }

        /// <summary>
        /// Takes the text after the last '-', removes ".png" and keeps the part before the first
        /// '.'; "123-x.A.B.png" gives "x", and "123.0.Spin.jpg" gives "123".
        /// </summary>
        public static string GetImageId(string path)
        {
            var splitted = path.Split('/');
            var withoutPath = splitted[splitted.Length - 1];
            var withoutPng = withoutPath.Split('-');
            var crop = withoutPng[withoutPng.Length - 1].Replace(".png", "");
            var splittedPoint = crop.Split('.');
            return splittedPoint[0];
        }
        
        /// <summary>
        /// Parsed like GetImageId but joins the second and third dot parts: "123-x.A.B.png" gives
        /// "A. B" and "123.0.Spin.jpg" gives "0. Spin"; fewer than three parts throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string GetCaptionFromPath(string path)
        {
            var splitted = path.Split('/');
            var withoutPath = splitted[splitted.Length - 1];
            var withoutPng = withoutPath.Split('-');
            var crop = withoutPng[withoutPng.Length - 1].Replace(".png", "");
            var splittedPoint = crop.Split('.');
            return splittedPoint[1] + ". " + splittedPoint[2];
        }
        
        /// <summary>
        /// Counts milliseconds from the Unix epoch in UTC and converts the result to local time, so
        /// 1000 is one second after the epoch.
        /// </summary>
        public static DateTime MillisToDateTime(long millis)
        {
#pragma warning disable 0618
            DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0
                                                    , System.DateTimeKind.Utc);
#pragma warning restore 0618
            dateTime = dateTime.AddMilliseconds( millis ).ToLocalTime();
            return dateTime;
        }

        public static Sprite LoadSprite(String path)
        {
            // Returns null for an empty path or a missing file; the 1x1 texture is resized by
            // LoadImage to the image's size, and the sprite's pivot is its center.
            if (string.IsNullOrEmpty(path))
                return null;        
            if(File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
                Texture2D texture2D = new Texture2D(1, 1);
                texture2D.LoadImage(data);        
                return Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
            }     
            return null;
        }




    }
    
  

}
