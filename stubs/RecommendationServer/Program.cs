// Replacement of the maker's recommendation server, for this machine. GET /programs answers the
// known programs with their recommendations from programs.json; POST /startupapps takes
// { "programs": [ { "name", "processName" } ] }, counts the known ones and adds the new ones
// (without a recommendation) to programs.json.
// Start: RecommendationServer [prefix, default http://localhost:5081/] [path of programs.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RecommendationServer
{
    public static class Program
    {
        private static readonly object Lock = new object();

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5081/";
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "programs.json");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Recommendation server at " + prefix + " from " + data);
            while (true)
                Answer(listener.GetContext(), data);
        }

        public static void Answer(HttpListenerContext context, string dataFile)
        {
            var route = context.Request.Url.AbsolutePath.Trim('/');
            var response = context.Response;
            string body = null;
            lock (Lock)
            {
                var programs = JsonNode.Parse(File.ReadAllText(dataFile)).AsArray();
                if (route == "programs" && context.Request.HttpMethod == "GET")
                {
                    body = programs.ToJsonString();
                }
                else if (route == "startupapps" && context.Request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        foreach (var upload in JsonNode.Parse(reader.ReadToEnd())["programs"].AsArray())
                        {
                            string name = (string)upload["name"], processName = (string)upload["processName"];
                            var known = programs.FirstOrDefault(p => (string)p["name"] == name && (string)p["processName"] == processName);
                            if (known != null)
                                known["count"] = (long)known["count"] + 1;
                            else
                                programs.Add(new JsonObject
                                {
                                    ["name"] = name, ["processName"] = processName, ["recommendation"] = "", ["status"] = "new", ["count"] = 1,
                                    ["displayName"] = new JsonObject { ["de"] = name, ["en"] = name },
                                    ["description"] = new JsonObject { ["de"] = "", ["en"] = "" }
                                });
                        }
                    }
                    File.WriteAllText(dataFile, programs.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                    body = "{}";
                }
            }
            response.StatusCode = body == null ? 404 : 200;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }
    }
}
