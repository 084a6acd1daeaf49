using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace BRIRIREX.Tests
{
    /// <summary>The document server's stand-in, run as its own process over a copy of the sample content.</summary>
    public sealed class Server : IDisposable
    {
        readonly Process process;

        public string Folder { get; } = Directory.CreateTempSubdirectory("server").FullName;
        public string Url { get; }
        /// <summary>
        /// This is the copied list, so a test can change it without touching the sample content.
        /// </summary>
        public string ListFile => Path.Combine(Folder, "pub", "FileData7.json");

        public Server()
        {
            // Each file is copied with its relative path kept, so the server sees the same layout
            // under a temp folder.
            foreach (string file in Directory.GetFiles(Device.Content, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, Path.GetRelativePath(Device.Content, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            int port = Device.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            process = Process.Start(new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Device.Program("Server"), Folder, port.ToString() },
                RedirectStandardOutput = true,
            });
            // The program prints its serving line only after its listener has started, so reading
            // that line waits until requests can be answered.
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // The program loops forever, so it is killed and then awaited before its folder is
            // deleted.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>Serves a folder, but one file a byte at a time, slowly enough to cancel its download.</summary>
    public sealed class TrickleServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public string Url { get; } = $"http://127.0.0.1:{Device.FreePort()}/";

        public TrickleServer(string folder, string slowFile)
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // The accept loop runs in the background, and each request gets its own task so that a
            // slow download does not hold up the others.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            // A missing file throws here, and the request is then aborted in the
                            // catch.
                            byte[] body = File.ReadAllBytes(Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/')));
                            // The length is set first so the client knows the full size while the
                            // bytes still trickle in.
                            context.Response.ContentLength64 = body.Length;
                            bool slow = context.Request.Url.AbsolutePath.EndsWith(slowFile);
                            // For the slow file each pass writes one byte, flushes and waits 300
                            // ms, so a 10-byte file takes about 3 s. For other files the step is
                            // the whole length, so one write sends it all, and an empty body
                            // writes nothing.
                            for (int i = 0; i < body.Length; i += slow ? 1 : body.Length)
                            {
                                await context.Response.OutputStream.WriteAsync(body, i, slow ? 1 : body.Length);
                                await context.Response.OutputStream.FlushAsync();
                                if (slow)
                                    await Task.Delay(300);
                            }
                            context.Response.Close();
                        }
                        catch (Exception)
                        {
                            // This is also reached when writing to a client that has gone away
                            // mid-transfer throws.
                            context.Response.Abort();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Closing the listener ends the accept loop's pending wait, and with it the loop.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
