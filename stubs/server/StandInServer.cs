// The stand-in server: an HttpListener on 127.0.0.1 that hands each request to the route table.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace ProgramServer
{
    public sealed class StandInServer
    {
        private readonly HttpListener _listener = new HttpListener();

        public int Port { get; private set; }
        public string DataDir { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public static StandInServer Start(int port, string dataDir)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            StandInServer server = new StandInServer { Port = port, DataDir = Path.GetFullPath(dataDir) };
            server._listener.Prefixes.Add(server.BaseUrl + "/");
            server._listener.Start();
            Task.Run(server.AcceptLoop);
            return server;
        }

        public void Stop()
        {
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest raw = context.Request;
            Request request = new Request
            {
                Method = raw.HttpMethod.ToUpperInvariant(),
                Path = raw.Url.AbsolutePath,
                Query = HttpUtility.ParseQueryString(raw.Url.Query),
                DataDir = DataDir,
                Server = this
            };
            foreach (string name in raw.Headers.AllKeys) request.Headers[name] = raw.Headers[name];
            Response response;
            try
            {
                using (MemoryStream body = new MemoryStream())
                {
                    raw.InputStream.CopyTo(body);
                    request.Body = body.ToArray();
                }
                response = Routes.Dispatch(request);
            }
            catch (Exception e)
            {
                response = Response.Text(e.ToString(), 500);
            }
            try
            {
                HttpListenerResponse output = context.Response;
                output.StatusCode = response.Status;
                output.ContentType = response.ContentType;
                foreach (var header in response.Headers) output.Headers[header.Key] = header.Value;
                output.ContentLength64 = response.Body.Length;
                if (request.Method != "HEAD") output.OutputStream.Write(response.Body, 0, response.Body.Length);
                output.Close();
            }
            catch (Exception)
            {
            }
        }

        public static string DefaultDataDir()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "Server.csproj"))) return Path.Combine(dir.FullName, "data");
                if (File.Exists(Path.Combine(dir.FullName, "stubs", "server", "Server.csproj")))
                    return Path.Combine(dir.FullName, "stubs", "server", "data");
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "data");
        }

        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("PROGRAM_SERVER_PORT"), out int envPort) ? envPort : 5080;
            string dataDir = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
                else if (args[i] == "--data") dataDir = args[++i];
            }
            StandInServer server = Start(port, dataDir ?? DefaultDataDir());
            Console.WriteLine("Stand-in server on " + server.BaseUrl + ", data " + server.DataDir);
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
            server.Stop();
        }
    }
}
