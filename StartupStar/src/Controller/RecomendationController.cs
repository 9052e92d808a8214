/*
 * Fetches program recommendations from a configured server, reads them from the local cache
 * `_recommendations.json` when the fetch fails or returns nothing, writes the result back to that
 * cache, then reloads `DataViewModel`. Lookups find an entry by name and process name, ignoring
 * case and surrounding whitespace, and return a localized recommendation or a German or English
 * display name. Autostart entries not yet reported are posted to the server. They are recorded in
 * `_myPrograms.json` only after an OK answer. One static lock serializes the network blocks, the
 * lookups and the saving of reported programs.
 */
using Newtonsoft.Json;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.ViewModel;
using StartupStar.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace StartupStar.Controller
{
    class RecomendationController
    {
        /// <summary>
        /// Stays null until the first fetch finishes, so lookups made before then return an empty
        /// string.
        /// </summary>
        static List<ProgramsResult> _recommendations = null;
        /// <summary>
        /// Programs already reported to the server. The list is loaded lazily from
        /// `_myPrograms.json` on the first `UpdateProgramsOnServer` call.
        /// </summary>
        static List<MyProgram> _myPrograms = null;
        static object Lock = new object();

        /// <summary>App settings "StartupStar.RecommendationServer" (default: the server replacement on this machine) and "StartupStar.RecommendationToken".</summary>
        static readonly string serverURL = ConfigurationManager.AppSettings["StartupStar.RecommendationServer"] ?? "http://localhost:5081/";
        static readonly string getProgramURL = serverURL + "programs?access_token=" + ConfigurationManager.AppSettings["StartupStar.RecommendationToken"];
        /// <summary>
        /// The `{0}` placeholder is filled with the application version string in `SendProgram`.
        /// </summary>
        static string sendProgramURL = serverURL + "startupapps?version={0}";

        /// <summary>
        /// The static constructor starts the fetch on first use of the class. `GetProgramms` is
        /// async void, so the constructor returns before any data arrives.
        /// </summary>
        static RecomendationController()
        {
           GetProgramms();
        }
        /// <summary>
        /// The request runs on a thread-pool thread. `DataViewModel.Reload` runs only after the
        /// whole fetch-or-fallback step has finished, so views re-query lookups that already see
        /// the final list.
        /// </summary>
        private async static void GetProgramms()
        {
            await Task.Run(() =>
            {
                 // When offline, the request is skipped and the cache file decides the result.
                 if (AbCommons.Helper.InternetHelper.IsOnline)
                {
                    try
                    {
                        lock (Lock)
                        {
                            var getRequest = WebRequest.Create(getProgramURL);
                            getRequest.Method = "GET";
                            var getResponse = getRequest.GetResponse();
                            var getWebStream = new StreamReader(getResponse.GetResponseStream());
                            _recommendations = StartupStar.Helper.JSONHelper.ReadFromJsonString<List<ProgramsResult>>(getWebStream.ReadToEnd());
                            getResponse.Close();
                            getWebStream.Close();
                        }
                       
                    }
                    catch (Exception ex)
                    {
                        // A failed request leaves `_recommendations` unchanged. On the first run
                        // it stays null; on a refresh the previous list is kept, and the fallback
                        // below decides.
                        Console.WriteLine(ex);
                    }
                }

                // The cache is used only for a null or empty result. For example, a server answer
                // of `[]` has Count 0, so `_recommendations.json` is loaded instead.
                _recommendations = _recommendations != null && _recommendations.Count > 0 ? _recommendations : StartupStar.Helper.JSONHelper.ReadFromJsonFile<List<ProgramsResult>>("_recommendations.json");
                // Guarantees a non-null list, so the lookups iterate an empty list rather than
                // returning early.
                _recommendations = _recommendations != null ? _recommendations : new List<ProgramsResult>();  
                // Writes whatever was chosen back to the cache, including a list that came from
                // the cache or an empty fallback list.
                SaveRecomedations();

            });

            DataViewModel.Reload();
        }

        /// <summary>
        /// Posts only entries whose name and process name are not already in `_myPrograms`.
        /// </summary>
        public static async void UpdateProgramsOnServer(List<StartupLogic.IAutostartEntry> autostartEntries)
        {
            await Task.Run(() =>
            {
              _myPrograms = _myPrograms != null ? _myPrograms : StartupStar.Helper.JSONHelper.ReadFromJsonFile<List<MyProgram>>("_myPrograms.json");
              _myPrograms = _myPrograms != null ? _myPrograms : new List<MyProgram>();

              ProgramList pList = new ProgramList();

              autostartEntries.ForEach(autostartEntry =>
                {
                  MyProgram program = new MyProgram(autostartEntry);
                  // Duplicates are checked against both previously sent programs and this batch,
                  // using exact `object.Equals`. That comparison is case-sensitive, unlike the
                  // lookups below. Two entries "Foo"/"foo.exe" in one call add only the first.
                  if (!_myPrograms.Concat(pList.programs).Any(d => object.Equals(d.name, program.name) && object.Equals(d.processName, program.processName)))
                  {
                        pList.programs.Add(program);
                   }
                });

                // Nothing is posted or saved when every entry was already known; entries are
                // marked as sent only after a successful post, so a failed one is retried.
                if (pList.programs.Count > 0 && SendProgram(pList))
                {
                    // The sent programs are remembered and persisted, so later calls skip them.
                    _myPrograms.AddRange(pList.programs);
                    SaveSendingPrograms();
                }
            });
        }

        /// <summary>True when the server answered OK.</summary>
        private static bool SendProgram(ProgramList programList)
        {

            // Returns false when offline, on any exception, or on a non-OK status. The exception
            // or the response body is written to the console.
            if (AbCommons.Helper.InternetHelper.IsOnline)
            {
                lock (Lock)
                {
                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(String.Format(sendProgramURL, MinoDor.AbstractApplication.AppInformation.VersionString));

                        request.Accept = "application/json";
                        request.ContentType = "application/json";
                        request.Method = "POST";
                        using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                        {

                            // The whole batch is serialized as one JSON body.
                            string water = JSONHelper.WriteToJsonString(programList);

                            streamWriter.Write(water);
                            streamWriter.Flush();
                            // Closing the writer finishes the request body before `GetResponse`
                            // sends it.
                            streamWriter.Close();

                            // `HttpWebRequest` throws `WebException` for error statuses, which
                            // land in the catch. Only other success codes, such as 201 or 204,
                            // reach the else branch and count as failure.
                            using (var httpResponse = (HttpWebResponse)request.GetResponse())
                            if (httpResponse.StatusCode == HttpStatusCode.OK)
                            {
                                return true;
                            }
                            else
                            {
                                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                                {
                                    Console.WriteLine(streamReader.ReadToEnd());
                                }
                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Re-runs the fetch. If the new fetch fails, the previous list is kept.
        /// </summary>
        public static void UpdateProgramsRecomendations()
        {
            GetProgramms();
        }

        /// <summary>
        /// Both arguments must be non-null because they are lowercased and trimmed. For example, "
        /// Foo " and "FOO.EXE" match an entry "foo"/"foo.exe". The first match wins, and its value
        /// becomes the language key "Recommendation." plus that value.
        /// </summary>
        public static string GetRecommendation(string name, string prozessname)
        {
            lock (Lock)
            {
                if (_recommendations != null)
                {
                    foreach (ProgramsResult programsResult in _recommendations)
                    {
                        if (programsResult.name.ToLower().Trim().Equals(name.ToLower().Trim()) && programsResult.processName.ToLower().Trim().Equals(prozessname.ToLower().Trim()))
                        {
                            return Helper.LanguageHelper.GetString("Recommendation." + programsResult.recommendation);
                        }
                    }
                }
               
                    // Returned when the list is not loaded yet or no entry matches.
                    return "";
            }
        }

        /// <summary>
        /// Same matching as GetRecommendation; returns the German display name.
        /// </summary>
        public static string GetDisplayNameDe(string name, string prozessname)
        {

            lock (Lock)
            {
                // Empty until the first fetch has assigned a list.
                if (_recommendations == null)
                    return "";

                foreach (ProgramsResult programsResult in _recommendations)
                {
                    if (programsResult.name.ToLower().Trim().Equals(name.ToLower().Trim()) && programsResult.processName.ToLower().Trim().Equals(prozessname.ToLower().Trim()))
                    {
                        // The German name is returned as stored, without localization.
                        return programsResult.displayName.de;
                    }
                }

                return "";

            }
        }

        /// <summary>
        /// Same matching as GetRecommendation; returns the English display name.
        /// </summary>
        public static string GetDisplayNameEn(string name, string prozessname)
        {

            lock (Lock)
            {
                if (_recommendations == null)
                    return "";

                foreach (ProgramsResult programsResult in _recommendations)
                {
                    if (programsResult.name.ToLower().Trim().Equals(name.ToLower().Trim()) && programsResult.processName.ToLower().Trim().Equals(prozessname.ToLower().Trim()))
                    {
                        // The English name is returned as stored.
                        return programsResult.displayName.en;
                    }
                }

                return "";

            }
        }

        /// <summary>
        /// Writes the reported-programs list under the shared lock.
        /// </summary>
        public static void SaveSendingPrograms()
        {
            lock (Lock)
            {
                StartupStar.Helper.JSONHelper.WriteToJsonFile("_myPrograms.json", _myPrograms);
            }
        }

        /// <summary>
        /// Called only from inside the fetch task, after the list has been made non-null.
        /// </summary>
        private static void SaveRecomedations()
        {
            StartupStar.Helper.JSONHelper.WriteToJsonFile("_recommendations.json", _recommendations);
        }

    }
}
