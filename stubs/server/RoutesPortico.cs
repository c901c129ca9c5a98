// The Portico platform's statements route (004_GarbeNix): POST keeps a session's xAPI statements, GET returns them; the
// bearer token names the session, and a request without one is refused.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ProgramServer
{
    public static class RoutesPortico
    {
        private const string Statements = "/v3/session/xapi/1.0.0/statements";

        // What each server was sent: the statements' JSON by session token.
        private static readonly ConditionalWeakTable<StandInServer, Dictionary<string, List<string>>> Sessions =
            new ConditionalWeakTable<StandInServer, Dictionary<string, List<string>>>();

        public static readonly Route Post = new Route("POST", Statements, PostStatements);
        public static readonly Route Get = new Route("GET", Statements, GetStatements);

        // Every statement the server was sent, of every session, as it came.
        public static string[] Received(StandInServer server)
        {
            lock (Sessions) return Kept(server).Values.SelectMany(statements => statements).ToArray();
        }

        private static Response PostStatements(Request request, Match match)
        {
            string token = Token(request);
            if (token == null) return Unauthorized();
            JsonArray statements = JsonNode.Parse(request.BodyText)?["statements"] as JsonArray;
            if (statements == null) return Response.Json("{\"message\":\"No statements\"}", 400);

            // Answers each statement with its id and no validation errors.
            JsonArray answer = new JsonArray();
            lock (Sessions)
            {
                if (!Kept(request.Server).TryGetValue(token, out List<string> kept)) Kept(request.Server)[token] = kept = new List<string>();
                foreach (JsonNode statement in statements)
                {
                    kept.Add(statement.ToJsonString());
                    answer.Add(new JsonObject { ["id"] = statement?["id"]?.DeepClone() });
                }
            }
            return Response.Json(answer.ToJsonString());
        }

        private static Response GetStatements(Request request, Match match)
        {
            string token = Token(request);
            if (token == null) return Unauthorized();
            lock (Sessions)
            {
                Kept(request.Server).TryGetValue(token, out List<string> kept);
                return Response.Json("{\"statements\":[" + string.Join(",", kept ?? new List<string>()) + "]}");
            }
        }

        private static Dictionary<string, List<string>> Kept(StandInServer server) => Sessions.GetOrCreateValue(server);

        private static string Token(Request request)
        {
            string authorization = request.Header("Authorization");
            if (authorization == null || !authorization.StartsWith("Bearer ")) return null;
            string token = authorization.Substring("Bearer ".Length).Trim();
            return token.Length > 0 ? token : null;
        }

        private static Response Unauthorized() => Response.Json("{\"message\":\"Unauthorized\"}", 401);
    }
}
