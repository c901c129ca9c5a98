// The labs API's layout route that the creator space calls (001_BrabeMex): GET /api/v1/layouts/{id} answers 307 with the
// blob address of the layout file SpawnableLayouts/{id}.vxrl, as the API does, and needs a bearer token. The layouts are
// uploaded through the API's /files/create (RoutesLessons.CreateFile).
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ProgramServer
{
    public static class RoutesCreator
    {
        public const string LayoutsFolder = "SpawnableLayouts";

        public static readonly Route Layout = new Route("GET", "(?:/api/v1)?/layouts/([^/]+)", GetLayout);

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
    }
}
