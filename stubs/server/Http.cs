// The stand-in server's request and response: what a route handler reads and answers.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace ProgramServer
{
    public sealed class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = Array.Empty<byte>();
        public string DataDir;
        public StandInServer Server;

        public string BodyText => Encoding.UTF8.GetString(Body);

        public string Header(string name) => Headers.TryGetValue(name, out string value) ? value : null;
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = Array.Empty<byte>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static Response Bytes(byte[] body, string contentType, int status = 200) =>
            new Response { Status = status, ContentType = contentType, Body = body ?? Array.Empty<byte>() };

        public static Response Text(string text, int status = 200) =>
            Bytes(Encoding.UTF8.GetBytes(text ?? ""), "text/plain; charset=utf-8", status);

        public static Response Json(string json, int status = 200) =>
            Bytes(Encoding.UTF8.GetBytes(json ?? ""), "application/json; charset=utf-8", status);

        public static Response NotFound() => Text("Not Found", 404);

        public static Response Redirect(string location, int status = 307)
        {
            Response response = Text("", status);
            response.Headers["Location"] = location;
            return response;
        }
    }
}
