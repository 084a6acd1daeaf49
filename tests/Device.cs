using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EvvoMex.Shared;
using Newtonsoft.Json;
using Xunit;

namespace BRIRIREX.Tests
{
    /// <summary>
    /// One stand-in phone: a storage folder, and the device program run on it as its own process
    /// with a script of inputs.
    /// </summary>
    public sealed class Device : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Content = Path.Combine(Root, "stubs", "Server", "content");

        public string Storage { get; } = Directory.CreateTempSubdirectory("device").FullName;
        public string AppRoot => Path.Combine(Storage, "BRARIVEL");
        public string SettingsFile => Path.Combine(AppRoot, "system", "settings.json");
        public string AdminUrl { get; set; } = $"http://127.0.0.1:{FreePort()}/";
        public string CdnUrl { get; set; } = $"http://127.0.0.1:{FreePort()}/pub/";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BRIRIREX.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>The built program of a project under stubs/, in this build's configuration.</summary>
        public static string Program(string project)
        {
            string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            return Path.Combine(Root, "stubs", project, "bin", config, "net10.0", project + ".dll");
        }

        /// <summary>A port that nothing listens on now.</summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A document list read as the app reads it, with its paths on this device.</summary>
        public SyncModels LoadList(string listFile)
        {
            LocalStorage.SetDocumentFolderPath(AppRoot, Path.Combine(AppRoot, "FOM"));
            using (var stream = File.OpenRead(listFile))
                return SyncModels.GetNewFromStream(stream);
        }

        /// <summary>
        /// Saves the sample list as the app's settings, with the files of every document on disk
        /// but those named, and the given language order (language ids).
        /// </summary>
        public Device WithSavedList(int[] languageOrder, params string[] notDownloaded)
        {
            SyncModels model = LoadList(Path.Combine(Content, "pub", "FileData7.json"));

            foreach (DocumentFile file in model.Files.Where(f => !notDownloaded.Contains(f.MetaDocumentObj.Title)))
            {
                string path = LocalStorage.GetDestFilePath(file);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, new byte[file.FileSize.Value]);
            }

            var settings = new EvvoMex.Shared.V2.Settings { Entry = model, Revision = 1 };
            settings.MyLanguagesOrden.AddRange(languageOrder.Select(id => model.Languages.Single(l => l.MetaLanguageID == id)));
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(settings));
            return this;
        }

        /// <summary>The inputs that enter the app and decline the start's sync on this machine, which has no WiFi.</summary>
        public const string EnterWithoutSync = "tap Enter\nwait No WiFi\nanswer Maybe Later\n";

        /// <summary>Runs the device on a script and returns all it printed; it must end by itself.</summary>
        public string Run(string script)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Program("Device"), "--storage", Storage },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                Environment = { ["FOM_ADMIN_URL"] = AdminUrl, ["FOM_CDN_URL"] = CdnUrl },
            };

            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(script);
                process.StandardInput.Close();

                bool ended = process.WaitForExit(180000);
                if (!ended)
                    process.Kill(true);
                string text = output.Result + errors.Result;
                Assert.True(ended, "the device did not end:\n" + text);
                Assert.DoesNotContain("!! ", text);
                return text;
            }
        }

        /// <summary>What the device printed from the last input line given up to the next input.</summary>
        public static string After(string output, string input)
        {
            int start = output.LastIndexOf("> " + input + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, $"no input {input} in:\n{output}");
            int end = output.IndexOf("\n> ", start + 2, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>Asserts that the texts appear in this order.</summary>
        public static void InOrder(string output, params string[] texts)
        {
            int at = 0;
            foreach (string text in texts)
            {
                int found = output.IndexOf(text, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"no \"{text}\" after position {at} in:\n{output}");
                at = found + text.Length;
            }
        }

        public void Dispose() => Directory.Delete(Storage, true);
    }
}
