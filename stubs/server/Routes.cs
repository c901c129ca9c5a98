// The stand-in server's route table: (method, path regex) -> handler; a GET or HEAD no route takes
// answers the data folder's file of that path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ProgramServer
{
    public delegate Response RouteHandler(Request request, Match match);

    public sealed class Route
    {
        public readonly string Method;
        public readonly Regex Path;
        public readonly RouteHandler Handler;

        public Route(string method, string pathPattern, RouteHandler handler)
        {
            Method = method;
            Path = new Regex("^" + pathPattern + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            Handler = handler;
        }
    }

    public static class Routes
    {
        public static readonly List<Route> Table = new List<Route>
        {
            RoutesLessons.StartQuery, RoutesLessons.Usage, RoutesLessons.QueryTokenCheck, RoutesLessons.ElevenLabsStream, RoutesLessons.ElevenLabsTimestamps, RoutesLessons.XaiSpeech, RoutesLessons.ElevenLabsProxy, RoutesLessons.Lesson, RoutesLessons.LessonResource, RoutesLessons.Rate, RoutesLessons.Keymaps, RoutesLessons.CreateFile, RoutesLessons.GetFile, RoutesLessons.DeleteFile, RoutesLessons.Stored, RoutesLessons.CreateThread, RoutesLessons.AddMessage, RoutesLessons.ListMessages, RoutesLessons.CreateRun, RoutesLessons.GetRun,
            RoutesPortico.Post, RoutesPortico.Get,
            RoutesCreator.Layout,
            RoutesStart.Get, RoutesStart.Post, RoutesStart.Put, RoutesStart.Delete,
            RoutesAI.Responses, RoutesAI.ChatCompletions, RoutesAI.Speech, RoutesAI.Transcriptions, RoutesAI.GetPersona, RoutesAI.CreatePersona, RoutesAI.UpdatePersona,
        };

        public static Response Dispatch(Request request)
        {
            foreach (Route route in Table)
            {
                if (!string.Equals(route.Method, request.Method, StringComparison.OrdinalIgnoreCase)) continue;
                Match match = route.Path.Match(request.Path);
                if (match.Success) return route.Handler(request, match);
            }
            if (request.Method == "GET" || request.Method == "HEAD") return StaticFile(request);
            return Response.NotFound();
        }

        public static Response StaticFile(Request request)
        {
            string root = Path.GetFullPath(request.DataDir);
            string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(request.Path).TrimStart('/')));
            if (!file.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                return Response.NotFound();
            Response response = Response.Bytes(File.ReadAllBytes(file), ContentTypeOf(file));
            response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(file).ToString("R");
            return response;
        }

        public static string ContentTypeOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json";
                case ".txt": return "text/plain; charset=utf-8";
                case ".vtt": return "text/vtt";
                case ".html": return "text/html";
                case ".xml": return "application/xml";
                case ".csv": return "text/csv";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".wav": return "audio/wav";
                case ".mp3": return "audio/mpeg";
                case ".mp4": return "video/mp4";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}
