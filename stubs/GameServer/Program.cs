// Stands in for the game's server and CDN: a plain HTTP server on 127.0.0.1 that answers
// from files, so the client runs without the real ones.
//
//   dotnet run --project stubs/GameServer [-- PORT]    (else env CA_SERVER_PORT, else 18080)
//   The client reaches it with CA_SERVER_URL=http://127.0.0.1:PORT/
//
// Requests (any method, any body):
//   /cdn/PATH   -> the raw bytes of cdn/PATH
//   /PATH       -> the JSON of data/PATH.json, in the form CAWebResult reads:
//                    {"ErrCode":0,"Result":{...}}
//                  (e.g. POST /auth/login -> data/auth/login.json)
//   /PATH       -> data/PATH.gz.json GZip-compressed, where that stands instead (the game's file
//                  endpoints, such as file/template, send compressed JSON)
//   a missing file -> HTTP 404.
// Each request is logged on standard output: method, path, status and a short body.
//
// A data file that must answer by the request holds cases instead of a reply:
//   {
//     "cases": [ { "when": { "email": "a@b.c", "password": "right" }, "reply": {"ErrCode":0,"Result":{...}} },
//                ... ],
//     "default": {"ErrCode":101,"Message":"...","Result":{}}
//   }
// The first case whose "when" fields all equal the request's fields is answered with its "reply";
// none -> "default" (none given -> 404). The request's fields are those of the body, read as
// a JSON object or as a form (a=1&b=2), plus the query string's.
//
// In a data file, {SERVER} stands for this server's own address (http://127.0.0.1:PORT/), and in a
// case's reply the string "{=NAME}" for the value of the request's field NAME (e.g. the cell a
// building is placed on: "TargetPositionX":"{=x}").
// {NOW} stands for the moment of the request, as the server writes a date (UTC, 2040-01-01 00:00:00),
// and {NOW+LENGTH} for that much later, LENGTH a number and d, h, m or s: a work started for an hour
// ends at "{NOW+1h}", so the client's timer reads 59m 59s.
//
// The folder holding data/ and cdn/ is this project's (env CA_SERVER_ROOT to use another).

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

static class GameServer
{
    static string root;
    static string self;

    static void Main(string[] args)
    {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CA_SERVER_PORT");
        if (string.IsNullOrEmpty(port)) port = "18080";
        root = Environment.GetEnvironmentVariable("CA_SERVER_ROOT");
        if (string.IsNullOrEmpty(root))
            root = typeof(GameServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "GameServerRoot").Value;
        root = Path.GetFullPath(root);

        string url = "http://127.0.0.1:" + port + "/";
        self = url;
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = root });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.Run(Answer);
        app.Start();
        Console.WriteLine("Game server stand-in listening on " + url + " (CDN: " + url + "cdn/, files: " + root + ")");
        app.WaitForShutdown();
    }

    static async Task Answer(HttpContext ctx)
    {
        string path = Uri.UnescapeDataString(ctx.Request.Path.Value ?? "/").TrimStart('/');
        string body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        int status = 404;
        byte[] reply = null;
        string type = "application/json";

        if (path.StartsWith("cdn/"))
        {
            string file = Inside(Path.Combine(root, path));
            if (file != null && File.Exists(file))
            {
                reply = await File.ReadAllBytesAsync(file);
                type = "application/octet-stream";
            }
        }
        else
        {
            string file = Inside(Path.Combine(root, "data", path + ".json"));
            if (file != null && File.Exists(file))
            {
                string text = await File.ReadAllTextAsync(file);
                JsonNode data = JsonNode.Parse(text);
                if (data is JsonObject o && o["cases"] is JsonArray cases)
                {
                    JsonObject fields = Fields(body, ctx.Request.QueryString.Value);
                    JsonNode chosen = cases.FirstOrDefault(c => Matches(c["when"] as JsonObject, fields))?["reply"] ?? o["default"];
                    text = chosen == null ? null : System.Text.RegularExpressions.Regex.Replace(chosen.ToJsonString(), "\"\\{=(\\w+)\\}\"",
                        m => fields[m.Groups[1].Value]?.ToJsonString() ?? "null");
                }
                if (text != null) reply = System.Text.Encoding.UTF8.GetBytes(Dates(text.Replace("{SERVER}", self)));
            }
            string gz = Inside(Path.Combine(root, "data", path + ".gz.json"));
            if (reply == null && gz != null && File.Exists(gz))
            {
                using var packed = new MemoryStream();
                using (var zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionLevel.Optimal))
                    zip.Write(await File.ReadAllBytesAsync(gz));
                reply = packed.ToArray();
                type = "application/octet-stream";
            }
        }

        if (reply != null) status = 200;
        Console.WriteLine(ctx.Request.Method + " /" + path + " -> " + status + (body.Length > 0 && body.Length < 400 ? " " + body : ""));
        ctx.Response.StatusCode = status;
        if (reply == null) return;
        ctx.Response.ContentType = type;
        await ctx.Response.Body.WriteAsync(reply);
    }

    // The path, if it stays under the root folder.
    static string Inside(string path)
    {
        string full = Path.GetFullPath(path);
        return full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
    }

    // The request's fields: the body as a JSON object or a form, and the query string.
    static JsonObject Fields(string body, string query)
    {
        var fields = new JsonObject();
        JsonNode json = null;
        try { json = JsonNode.Parse(body); } catch (System.Text.Json.JsonException) { }
        if (json is JsonObject o)
        {
            foreach (var kv in o) fields[kv.Key] = kv.Value?.DeepClone();
        }
        else
        {
            foreach (var kv in QueryHelpers.ParseQuery(body)) fields[kv.Key] = kv.Value.ToString();
        }
        foreach (var kv in QueryHelpers.ParseQuery(query)) fields[kv.Key] = kv.Value.ToString();
        return fields;
    }

    // {NOW} and {NOW+LENGTH} (d, h, m, s) as dates from the moment of the request.
    static string Dates(string text)
    {
        DateTime now = DateTime.UtcNow;
        return System.Text.RegularExpressions.Regex.Replace(text, @"\{NOW(?:\+(\d+)([dhms]))?\}", m =>
        {
            int n = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : 0;
            TimeSpan length = m.Groups[2].Value switch { "d" => TimeSpan.FromDays(n), "h" => TimeSpan.FromHours(n), "m" => TimeSpan.FromMinutes(n), _ => TimeSpan.FromSeconds(n) };
            return (now + length).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        });
    }

    static bool Matches(JsonObject when, JsonObject fields)
    {
        if (when == null) return true;
        foreach (var kv in when)
        {
            if (!fields.TryGetPropertyValue(kv.Key, out JsonNode got)) return false;
            if (JsonNode.DeepEquals(kv.Value, got)) continue;
            // a form or query field is a string: "5" equals 5
            if (kv.Value is JsonValue && got is JsonValue && Text(kv.Value) == Text(got)) continue;
            return false;
        }
        return true;
    }

    static string Text(JsonNode n)
    {
        return n.GetValueKind() == System.Text.Json.JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    }
}
