// Stand-in for the GarveVel website's API, on this machine only (http://127.0.0.1:PORT/, 5080 when
// no port is given). It accepts ratings (POST /api/rating) and refuses every licence request: each
// other POST under /api/ gets the same refusal, whatever it asks for.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GarveVel.Stubs.Website
{
    public static class Program
    {
        public const string Refusal = "The stand-in website accepts no licence key.";

        private static readonly string RefusalJson =
            "{\"activated\":false,\"valid\":false,\"deactivated\":false,\"error\":\"" + Refusal + "\"}";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            Start(port);
            Console.WriteLine($"Website stand-in listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering on the port; closing the listener stops it.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() => Serve(listener));
            return listener;
        }

        private static async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "POST" || !path.StartsWith("/api/", StringComparison.Ordinal))
            {
                Reply(context, 404, "{}");
            }
            else if (path == "/api/rating")
            {
                Console.WriteLine("rating received: " + body);
                Reply(context, 200, "{}");
            }
            else
            {
                Reply(context, 200, RefusalJson);
            }
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
