// Replacement of the maker's update server, for this machine. GET /update/{appId} answers the
// newest version of that app from updates.json ({ appId, version, type, uri }), or 404;
// GET /files/{name} serves a file from the files folder beside updates.json.
// Start: UpdateServer [prefix, default http://localhost:5080/] [path of updates.json]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

namespace UpdateServer
{
    public class Update
    {
        public int AppId { get; set; }
        public double Version { get; set; }
        public string Type { get; set; }
        public string Uri { get; set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates.json");
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Update server at " + prefix + " from " + data);
            while (true)
                Answer(listener.GetContext(), data);
        }

        public static void Answer(HttpListenerContext context, string dataFile)
        {
            var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var response = context.Response;
            byte[] body = null;
            if (segments.Length == 2 && segments[0] == "update" && int.TryParse(segments[1], out var appId))
            {
                var updates = JsonSerializer.Deserialize<List<Update>>(File.ReadAllText(dataFile), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                var newest = updates.Where(u => u.AppId == appId).OrderByDescending(u => u.Version).FirstOrDefault();
                if (newest != null)
                {
                    body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(newest));
                    response.ContentType = "application/json";
                }
            }
            else if (segments.Length == 2 && segments[0] == "files")
            {
                var file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files", Path.GetFileName(segments[1]));
                if (File.Exists(file))
                    body = File.ReadAllBytes(file);
            }
            response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
