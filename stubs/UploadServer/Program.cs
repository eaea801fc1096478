// Stand-in for the image host that the program uploads to (UploadUrl) and whose links it hands out
// (ScreenshotUrl). It keeps the uploaded images in memory for as long as it runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;

namespace UploadServer {
    class Program {
        private static readonly ConcurrentDictionary<string, byte[]> images = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// Listens on the prefix given as the argument, e.g. http://127.0.0.1:8085/
        /// </summary>
        static void Main(string[] args) {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);
            while (true) {
                HttpListenerContext context = listener.GetContext();
                try {
                    Answer(context);
                } catch (Exception e) {
                    Console.Error.WriteLine(e.Message);
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context) {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            if (request.HttpMethod == "POST" && path == "upload.php") {
                using (MemoryStream stream = new MemoryStream()) {
                    request.InputStream.CopyTo(stream);
                    string name = Guid.NewGuid().ToString("N") + ".png";
                    images[name] = stream.ToArray();
                    body = Encoding.UTF8.GetBytes("{\"state\":1,\"link\":\"" + name + "\"}");
                    response.ContentType = "application/json";
                }
            } else if (request.HttpMethod == "GET" && images.TryGetValue(path, out body)) {
                response.ContentType = "image/png";
            } else {
                response.StatusCode = 404;
                return;
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
