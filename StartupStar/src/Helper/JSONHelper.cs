/*
 * Converts objects to and from JSON with one shared set of serializer options, either as strings
 * or as files in the application's local app-data folder. The file methods take a shared lock and
 * swallow every exception: a failed write does nothing and a failed read returns a default value.
 * The string methods let exceptions reach the caller.
 */
namespace StartupStar.Helper
{
    using AbCommons.Helper;
    using System;
    using System.IO;
    using System.Text.Encodings.Web;
    using System.Text.Json;

    internal class JSONHelper
    {
        /// <summary>
        /// Built once in the static constructor. IncludeFields makes public fields count as well as
        /// properties, and the models here mostly use fields. WriteIndented gives multi-line
        /// output.
        /// </summary>
        private static JsonSerializerOptions serializerOptions;
        /// <summary>
        /// A single lock covers both reads and writes, so two threads of this process never read or
        /// write these files at the same time.
        /// </summary>
        private static object locker;

        static JSONHelper()
        {
            serializerOptions = new JsonSerializerOptions();
            locker = new object();
            serializerOptions.Encoder = JavaScriptEncoder.Default;
            serializerOptions.WriteIndented = true;
            serializerOptions.IncludeFields = true;
        }

        public static void WriteToJsonFile<T>(string file, T objectToWrite, bool append = false) where T : new()
        {
            try
            {
                lock (locker)
                {
                    var path = ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", "StartupStar");
                    var jsonString = JsonSerializer.Serialize(objectToWrite, serializerOptions);

                    // WriteAllText replaces any existing content. An error here is caught below
                    // and never reaches the caller.
                    File.WriteAllText(path + "\\" + file, jsonString);
                }
            }
            catch
            {
            }
        }

        public static string WriteToJsonString<T>(T objectToWrite) where T : new()
        {
            return JsonSerializer.Serialize(objectToWrite, serializerOptions);
        }

        public static T ReadFromJsonFile<T>(string file) where T : new()
        {
            try
            {
                lock (locker)
                {
                    // A missing file, an unreadable path or invalid JSON all end in the catch and
                    // return default(T), which is null for class types.
                    return JsonSerializer.Deserialize<T>(File.ReadAllText(ApplicationPathHelper.GetApplicationLocalAppDataPath("Obrotia", "StartupStar")
                            + "/" + file), serializerOptions);
                }
            }
            catch (Exception)
            {
                return default;
            }
        }

        public static T ReadFromJsonString<T>(string s) where T : new()
        {
            return JsonSerializer.Deserialize<T>(s, serializerOptions);
        }
    }
}
