// The labs API's file routes that the creator space calls (001_BrabeMex): POST /files/create keeps an uploaded file
// (multipart form: path, name, data) in the data folder, where a GET of /path/name serves it; GET /layouts/{id}
// answers 307 with the blob address of the layout file SpawnableLayouts/{id}.vxrl, as the API does. Both need a bearer token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ProgramServer
{
    public static class RoutesCreator
    {
        public const string LayoutsFolder = "SpawnableLayouts";

        public static readonly Route CreateFile = new Route("POST", "/files/create", PostFile);
        public static readonly Route Layout = new Route("GET", "/layouts/([^/]+)", GetLayout);

        private static Response PostFile(Request request, Match match)
        {
            if (!HasBearer(request)) return Unauthorized();
            Dictionary<string, byte[]> form = ReadMultipart(request);
            if (form == null || !form.TryGetValue("data", out byte[] data) || !form.TryGetValue("name", out byte[] nameBytes))
                return Response.Json("{\"message\":\"A file needs name and data\"}", 400);
            string name = Encoding.UTF8.GetString(nameBytes);
            string folder = form.TryGetValue("path", out byte[] pathBytes) ? Encoding.UTF8.GetString(pathBytes) : "";
            string file = InDataDir(request, Path.Combine(folder, name));
            if (file == null) return Response.Json("{\"message\":\"Bad path\"}", 400);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
            return Response.Json(new JsonObject { ["name"] = name, ["path"] = folder, ["size"] = data.Length }.ToJsonString(), 201);
        }

        private static Response GetLayout(Request request, Match match)
        {
            if (!HasBearer(request)) return Unauthorized();
            string id = Uri.UnescapeDataString(match.Groups[1].Value);
            string relative = LayoutsFolder + "/" + id + ".vxrl";
            string file = InDataDir(request, relative);
            if (file == null || !File.Exists(file)) return Response.Json("{\"message\":\"Layout not found\"}", 404);
            return Response.Redirect(request.Server.BaseUrl.TrimEnd('/') + "/" + LayoutsFolder + "/" + Uri.EscapeDataString(id) + ".vxrl");
        }

        private static bool HasBearer(Request request)
        {
            string auth = request.Header("Authorization");
            return auth != null && auth.StartsWith("Bearer ", StringComparison.Ordinal) && auth.Length > 7;
        }

        private static Response Unauthorized() => Response.Json("{\"message\":\"Unauthorized\"}", 401);

        // A path inside the data folder, or null for one that leaves it.
        private static string InDataDir(Request request, string relative)
        {
            string root = Path.GetFullPath(request.DataDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, relative.Replace('\\', '/').TrimStart('/')));
            return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
        }

        // The fields of a multipart/form-data body, by name.
        private static Dictionary<string, byte[]> ReadMultipart(Request request)
        {
            string contentType = request.Header("Content-Type") ?? "";
            Match boundaryMatch = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?");
            if (!boundaryMatch.Success) return null;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundaryMatch.Groups[1].Value);
            byte[] body = request.Body;
            var fields = new Dictionary<string, byte[]>();
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length;
                if (partStart + 2 <= body.Length && body[partStart] == '-' && body[partStart + 1] == '-') break;
                partStart += 2;
                int next = IndexOf(body, delimiter, partStart);
                if (next < 0) break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                if (headerEnd < 0 || headerEnd > next) break;
                string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                Match name = Regex.Match(headers, "name=\"([^\"]*)\"");
                int dataStart = headerEnd + 4;
                int dataEnd = next - 2;
                if (name.Success && dataEnd >= dataStart)
                {
                    var data = new byte[dataEnd - dataStart];
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    fields[name.Groups[1].Value] = data;
                }
                start = next;
            }
            return fields;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (int i = from; i <= haystack.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}
