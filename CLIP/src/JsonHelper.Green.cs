/*
 * Reads a JSON label file that maps integer class ids to class names and image names to lists of
 * class ids. It can either check the file's structure or turn it into a list of class names for
 * each image. Images are taken from the "images" key, else "single_image", else "pair_image".
 * IsValid logs structural errors and returns false. GetLabelDictionary has no catch, so parse and
 * lookup errors escape to its caller.
 */
using CLIP.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ViDi2.Logging;
using ViDi2.Training.UI.ViewModels;

namespace CLIP
{
    internal static partial class JsonHelper
    {
        internal static class Green
        {
            public static bool IsValid(string filePath)
            {
                // The reader is opened before the try, so a missing or unreadable file throws
                // instead of returning false.
                using (StreamReader r = new StreamReader(filePath))
                {
                    string json = r.ReadToEnd();
                    try
                    {
                        JObject label = JObject.Parse(json);

                        JToken classes = label["classes"];
                        foreach (JToken classInfo in classes)
                        {
                            JProperty item = (JProperty)classInfo;
                            // This is parsed only to check it. A class key that is not an integer
                            // throws, a "classes" value that is not an object fails the JProperty
                            // cast, and a missing "classes" key fails the foreach; each of these
                            // rejects the file.
                            int.Parse(item.Name);
                            item.Value.ToString();
                        }

                        JToken images = label.ContainsKey("images") ? label["images"] : label.ContainsKey("single_image") ? label["single_image"] : label["pair_image"];
                        foreach (JToken imageInfo in images)
                        {
                            JProperty imageName = (JProperty)imageInfo;
                            // Each image entry must hold a "class" token that converts to a list
                            // of ints, but the ids are not checked against "classes".
                            imageName.Value.SelectToken("class").ToObject<List<int>>();
                        }
                        return true;
                    }
                    catch(Exception ex)
                    {
                        ViDiLogManager.GetLogger(typeof(DatabaseOverviewViewModelBase)).Error(ex);
                        return false;
                    }
                }
            }

            /// <summary>
            /// Example: classes {"0":"scratch","1":"dent"} and images {"a.png":{"class":[1,0]}}
            /// give {"a.png": ["dent","scratch"]}, keeping the order of the ids.
            /// </summary>
            public static Dictionary<string, IReadOnlyCollection<string>> GetLabelDictionary(string filePath)
            {
                Dictionary<string, IReadOnlyCollection<string>> dict = new Dictionary<string, IReadOnlyCollection<string>>();

                Dictionary<int, string> classDict = new Dictionary<int, string>();

                using (StreamReader r = new StreamReader(filePath))
                {
                    string json = r.ReadToEnd();
                    JObject label = JObject.Parse(json);

                    JToken classes = label["classes"];
                    foreach (JToken classInfo in classes)
                    {
                        JProperty item = (JProperty)classInfo;
                        if (int.TryParse(item.Name, out int classId) == false)
                        {
                            // A non-integer class key makes the whole result null rather than
                            // skipping that entry.
                            return null;
                        }
                        string name = item.Value.ToString();
                        // Keys such as "1" and "01" parse to the same id, and the first name read
                        // is kept.
                        if (classDict.ContainsKey(classId) == false)
                        {
                            classDict.Add(classId, name);
                        }
                    }

                    JToken images = label.ContainsKey("images") ? label["images"] : label.ContainsKey("single_image") ? label["single_image"] : label["pair_image"];
                    foreach (JToken imageInfo in images)
                    {
                        JProperty imageName = (JProperty)imageInfo;
                        string name = imageName.Name;
                        // An id that is missing from "classes" throws KeyNotFoundException, and so
                        // does an entry with no "class" token (as a null dereference). Neither is
                        // caught here.
                        IReadOnlyCollection<string> list = imageName.Value.SelectToken("class").ToObject<List<int>>().Select(x => classDict[x]).ToList();
                        if (list == null)
                        {
                            return null;
                        }
                        if (dict.ContainsKey(name) == false)
                        {
                            dict.Add(name, list);
                        }
                    }
                    return dict;
                }
            }
        }
    }
}
