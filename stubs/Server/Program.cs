// Stand-in for the document server: serves the files of a folder over HTTP on 127.0.0.1, the
// admin API's publisher answer (api/publisher/1) and the CDN's list and documents (pub/).
// Usage: dotnet run --project stubs/Server -- FOLDER PORT
using System;
using System.IO;
using System.Net;

string root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine("stubs", "Server", "content"));
int port = args.Length > 1 ? int.Parse(args[1]) : 8080;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"serving {root} on http://127.0.0.1:{port}/");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerResponse response = context.Response;
    string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));

    try
    {
        if (!path.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(path))
        {
            response.StatusCode = 404;
        }
        else
        {
            byte[] body = File.ReadAllBytes(path);
            // The list and the admin API's answers (which have no extension) are JSON.
            response.ContentType = Path.GetExtension(path) is ".json" or "" ? "application/json" : "application/octet-stream";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {response.StatusCode}");
    }
    catch (Exception e)
    {
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} failed: {e.Message}");
    }
    finally
    {
        response.Close();
    }
}
