/*
 * Keeps a local copy of a published document set in step with a CDN: it loads saved settings,
 * fetches the latest file list, builds a delta against the saved entry, applies folder renames,
 * deletes and downloads, then saves settings and rewrites a local index page. The expected call
 * order is the constructor with an existing directory, Initialize to set paths and load settings,
 * AcquirePubID to set the publisher record that the list fetch reads, and then GetDelta and
 * ProcessDelta. The settings object is the shared state: ProcessDelta and DownloadEntries change
 * its entry, revision and download flags, SaveSettings writes it to settings.json, and
 * GenerateHtml renders the page from it. Save and download progress go out through events, which
 * SuspendEvents silences.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EvvoMex.Shared.V2
{
    public class SyncManager
    {
        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        public Settings Settings { get { return settings; } }

        private Settings settings;
        /// <summary>
        /// Environment variables override both endpoints, read once when the instance is built;
        /// CdnUrl is the base address for the file list and the documents.
        /// </summary>
        private string CdnUrl = Environment.GetEnvironmentVariable("FOM_CDN_URL") ?? "https://cdn.example/pub/";
        /// <summary>
        /// Base address for the publisher lookup in AcquirePubID.
        /// </summary>
        private string AdminUrl = Environment.GetEnvironmentVariable("FOM_ADMIN_URL") ?? "https://admin.example/";

        private string basePath;        
        private string settingsPath;
        private string documentsFolderPath;
        private string session_id = Guid.NewGuid().ToString();

        /// <summary>
        /// Set only by AcquirePubID; its id selects which FileData json GetNewEntrySetting
        /// requests, so that call must come first.
        /// </summary>
        private AppSyncManager currentAppID;
        /// <summary>
        /// Subfolder of basePath that holds the documents; also the first segment of every link on
        /// the index page.
        /// </summary>
        private string documentsFolderName = "FOM";
        private string settingsFolder = "system";

        /// <summary>
        /// Created on first use in GetDataFromClient and reused for every later request to the CDN.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// Page template for GenerateHtml, which replaces {{content}} with the folder list and
        /// {{versioninfo}} with the revision; the script toggles a nested list when its liOpen item
        /// or language button is clicked.
        /// </summary>
        string html = "<!DOCTYPE html>\r\n<html>\r\n    <head>\r\n        <meta charset=\"utf-8\">\r\n        <meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">\r\n        <title>BRARIVEL - FOM</title>\r\n        <meta name=\"description\" content=\"\">\r\n        <meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\r\n        <style>\r\n            html {\r\n                position: relative;\r\n                min-height: 100%;\r\n            }\r\n            body {\r\n                font-family:sans-serif;\r\n                margin:0 0 20px 0;\r\n                padding:0;\r\n                background: url(\"deps/brarivel_logo_rgb.png\") no-repeat  fixed center 320px;\r\n\r\n            }\r\n            footer {\r\n                position: absolute;\r\n                right: 0;\r\n                bottom: 0;\r\n                height: 20px;\r\n                overflow:hidden;\r\n                float:right;\r\n                background-color:white;\r\n                text-align: right;\r\n                font-size: x-small;\r\n                padding: 0 4px 0 4px;\r\n            }\r\n            h1{\r\n                font-size:36pt;\r\n                background-color:transparent;\r\n                margin:10px 0 0 0;\r\n            }\r\n            h2{\r\n                font-size:20pt;\r\n                background-color:transparent;\r\n                margin-left: 20px;\r\n                color: rgba(4, 113, 180, 0.9); \r\n                padding:0;\r\n            }\r\n            ul {\r\n                list-style: none;\r\n                padding: 0;\r\n                padding-left:20px;\r\n            }\r\n            li {\r\n                background-color: rgba(240, 240, 240, 0.8);             \r\n                padding: 4px 0 4px 16px;                \r\n            }\r\n            .alt{\r\n                /*background-color:#dbdbdb;*/\r\n                background-color: rgba(200, 200, 200, 0.8);\r\n            }\r\n            .logo {\r\n                width: 80px;\r\n            }\r\n            .folder {\r\n                color: #CCC;\r\n                font-weight: bold;\r\n                /*background-color: #0471B4;*/\r\n                background-color: rgba(4, 113, 180, 0.9);\r\n\r\n                display:block;\r\n                width: 100%;\r\n                \r\n                padding: 4px 0 4px 16px;\r\n                margin-left:-16px;\r\n            }\r\n# root {\r\n                margin-right: 20px;\r\n            }\r\n            .nfo {\r\n                float:right;\r\n                margin-right: 4px;\r\n            }\r\n# header {\r\n                width: 100%;\r\n                margin:0;\r\n                background:white;\r\n                color: #0471B4;\r\n                text-align: center;\r\n            }\r\n            .topImage {\r\n                \r\n                max-height:200px;\r\n            }\r\n            .headerImage{\r\n                background:white;\r\n                margin: auto; \r\n                width:auto;\r\n                text-align: center;\r\n            }\r\n            .new, .newf{\r\n                position: relative;\r\n            }\r\n            .new::before {\r\n                content: '';\r\n                position: absolute;\r\n                top: 0;\r\n                left: 0;\r\n                border-color: transparent;\r\n                border-style: solid;\r\n            }\r\n\r\n            .newf::before {\r\n                content: '';\r\n                position: absolute;\r\n                top: 4px;\r\n                left: 0;\r\n                border-color: transparent;\r\n                border-style: solid;\r\n            }\r\n\r\n            .new::before,\r\n            .newf::before  {\r\n                \r\n                border-width: 0.6em;\r\n                border-left-color: #d22;\r\n                border-top-color: #d22;\r\n            }\r\n            .summary .folder{\r\n                background-color: #d22;\r\n            }\r\n            .rowtable {\r\n                width:100%;\r\n            }\r\n            .datecol {\r\n                width: 86px;\r\n                text-align: right;\r\n            }\r\n            .lang {\r\n                  background-color: rgba(4, 113, 180, 0.9);\r\n                  color: white;\r\n                  padding: 5px;\r\n                  text-align: center;\r\n                  text-decoration: none;\r\n                  display: inline-block;\r\n                  border-radius: 5px;\r\n                  font-weight: bold;\r\n                  text-transform: uppercase;\r\n                  font-weight: bold;\r\n                  margin: 2px;\r\n            }\r\n            .tdLang{\r\n                  width:20px;\r\n            }\r\n            .lang:hover, .lang:active {\r\n              background-color: rgba(4, 150, 180, 0.9);\r\n            }\r\n        </style>\r\n    </head>\r\n    <body>\r\n        <div class=\"headerImage\">\r\n              <img class=\"topImage\" src=\"deps/header.jpg\" />\r\n        </div>\r\n        <table id=\"header\">\r\n            <tr>\r\n                <td>\r\n                    <h1>Field Operations Manual</h1>\r\n                </td>\r\n            </tr>\r\n        </table>\r\n        \r\n{{content}}\r\n<footer>\r\n{{versioninfo}}\r\n</footer>\r\n<script src=\"deps/jquery-1.12.4.min.js\"></script>\r\n<script>\r\n    $(\"#root\").on(\"click\",\".liOpen\",function(e){\r\n            $(this).find(\">ul\").slideToggle();\r\n            e.stopPropagation();\r\n    });\r\n    $(\"#root\").on(\"click\",\".buttonLang\",function(e){\r\n            $(this).closest(\"li\").find(\">ul\").slideToggle();\r\n            e.stopPropagation();\r\n    });\r\n    $(\"#root\").on(\"click\",\"li\",function(e){\r\n            e.stopPropagation();\r\n    });\r\n</script>\r\n\r\n    </body>\r\n</html>\r\n";

        /// <summary>
        /// Set when a non-retry delta deletes or downloads files.
        /// </summary>
        private bool showSyncFlags;

        /// <summary>
        /// Only checks that the directory exists and stores it; paths and settings are set up later
        /// by Initialize.
        /// </summary>
        public SyncManager(string basePath)
        {
            //Check path
            if (basePath == null || !LocalStorage.DirectoryExists(basePath))
                throw new ArgumentException("Invalid base path");

            this.basePath = basePath;
        }

        /// <summary>
        /// Settings go to basePath/system/settings.json and documents to basePath/FOM. The system
        /// folder is created before the read. When nothing is saved, a fresh Settings is used, and
        /// GenerateHtml then writes no page because it has no entry.
        /// </summary>
        public async Task Initialize()
        {
            //Setup paths            
            this.settingsPath = LocalStorage.CombinePath(basePath, settingsFolder, "settings.json");
            this.documentsFolderPath = LocalStorage.CombinePath(basePath, documentsFolderName);
            LocalStorage.SetDocumentFolderPath(this.basePath, this.documentsFolderPath);
            //Make sure the system shit is in place
            LocalStorage.EnsureDirectoryExists(new DirectoryInfo(LocalStorage.CombinePath(basePath, settingsFolder)));
            
            //Load settings
            settings = await LocalStorage.GetDataFromPath<Settings>(settingsPath, "Settings");

            if (settings != null)
            {
                //Add any new shit added as a new version.
                settings.AddEntryProperties();
            }
            else
            {
                //Initialize this to a new settings. 
                settings = new Settings();                
            }

            GenerateHtml();
        }


        /// <summary>
        /// Needs a loaded entry, since it reads settings.Entry.Files without a null check. ToList
        /// takes the set of downloaded files before any delete runs. The cleared entry stays in
        /// memory only until SaveSettings is called.
        /// </summary>
        public void ResetSettings()
        {
            //Delete all DownloadedFiles
            foreach (var file in settings.Entry.Files.Where(o => o.Downloaded).ToList())
            {
                LocalStorage.DeleteFile(file);
            }

            settings.Entry = null;
        }

        /// <summary>
        /// Overwrites the whole settings file with indented JSON. SettingsSaved is raised only when
        /// the write completes. Any exception is swallowed, so callers cannot tell that a save
        /// failed.
        /// </summary>
        public async Task SaveSettings()
        {
            try {
                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                var content = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);

                using (var fs = await LocalStorage.GetFileStreamAsync(settingsPath, FileStreamMode.Create)) {
                    await Helpers.WriteStringToStream(fs, content);
                }

                sw.Stop();

                OnSettingsSaved();
            } catch (Exception ex) {
            }
        }

        public event EventHandler SettingsSaved;
        private void OnSettingsSaved()
        {
            // With events suspended, a save still happens but nobody is told.
            if (SuspendEvents) return;
            SettingsSaved?.Invoke(this, EventArgs.Empty);
        }


        public bool SuspendEvents { get; set; }

        /// <summary>
        /// A failure to fetch the list reaches the caller, after the two attempts made in
        /// GetNewEntrySetting. A failure while building the delta returns null, so callers must
        /// check for null.
        /// </summary>
        public async Task<EntryDelta> GetDelta(CancellationToken cancellationToken)
        {
            var newEntry = default(SyncModels);
            try {
                newEntry = await GetNewEntrySetting();
            } catch (Exception ex) {
                throw ex;
            }

            try {
                // The saved entry is null on a first run, and the delta is built against that.
                var delta = await EntryDelta.CreateNew(settings.Entry, newEntry);
                return delta;
            } catch (Exception ex) {
            }

            return null;
        }

        /// <summary>
        /// Applies a delta in order: folder renames first, then deletes, then the settings refresh
        /// and downloads. Returns the documents that failed to download; an empty list can also
        /// mean the renames failed or processDownload was false. Any other error is thrown once
        /// settings are saved.
        /// </summary>
        public async Task<List<DocumentFile>> ProcessDelta(EntryDelta delta, bool retry, CancellationToken token, bool processDownload = true)
        {
            // Stays empty on an early return or when processDownload is false. The finally block
            // still runs in those cases, so settings are saved and the page is rewritten.
            var result = new List<DocumentFile>();
            try {
                var deltaResult = false;

                //Rename all working folders
                var deltaSuccess = true;
                // Each changed folder is matched to the new model by MetaFolderID; a folder with
                // no match is left where it is.
                foreach (var folder in delta.ChangeFolders) {
                    var newFolder = delta.NewModel.Folders.FirstOrDefault(o => o.MetaFolderID == folder.MetaFolderID);
                    if (newFolder != null) {
                        deltaResult = await LocalStorage.RenameFolder(folder.Path, newFolder.Path);
                        // Once false, the flag stays false, but the loop keeps renaming the
                        // remaining folders.
                        if (deltaSuccess && !deltaResult)
                            deltaSuccess = false;
                    }
                }
                //if rename is not successfull, return blank and end process.
                //Will return 0 downloads forcing a retry.
                if (!deltaSuccess)
                    return result;

                //Process all the removals;
                foreach (var del in delta.DeleteList)
                    LocalStorage.DeleteFile(del);

                //If it is not a retry, refresh settings. A retry refreshes them only if its first
                //attempt did not, as when a rename failed; otherwise it continues without touching.
                if (!retry || (delta.NewModel != null && settings.Entry != delta.NewModel))
                    settings.RefreshByNewEntry(delta.NewModel);

                // With processDownload false, the refreshed entry is only in memory until the save
                // in finally, and nothing is downloaded.
                if (processDownload) {
                    // Saves the refreshed entry before the download starts, so it is on disk even
                    // if the download is interrupted.
                    await SaveSettings();

                    // Gets back only the failed documents; files downloaded successfully are
                    // flagged on their document objects.
                    result = await DownloadEntries(delta.DownloadList, token);
                }

                // Runs after the downloads, so the list of paths to keep comes from the refreshed
                // entry.
                await DoFolderCleanup();

            } catch (Exception ex) {
                throw;
            } finally {
                var isCancelled = token.IsCancellationRequested;

                //Only add to the revision to underchange flags if it is not a retry try.
                if (!retry) {
                    // The revision rises by one per non-retry delta that deletes or downloads
                    // anything, whatever the outcome. For example, revision 4 with two listed
                    // downloads becomes 5 even if both fail or the renames fail.
                    if (delta.DeleteList.Any() || delta.DownloadList.Any()) {
                        showSyncFlags = true;
                        settings.Revision = settings.Revision + 1;
                    }
                }

                // Runs on success, on an early return and on an exception alike, so the revision
                // and download flags are always saved and the page matches the entry.
                await SaveSettings();

                GenerateHtml();
            }

            return result;
        }

        /// <summary>
        /// Passes the destination path of every file in the entry, downloaded or not, as the list
        /// FolderCleanup works from.
        /// </summary>
        private async Task DoFolderCleanup()
        {
            await LocalStorage.FolderCleanup(settings.Entry.Files.Select(e => LocalStorage.GetDestFilePath(e)).ToList());
        }

        /// <summary>
        /// Downloads the documents one at a time and reports progress after each chunk. Documents
        /// that throw are collected and returned, and are not retried here. A cancellation stops
        /// the whole batch; the document in progress is deleted and is neither flagged nor counted
        /// as failed.
        /// </summary>
        public async Task<List<DocumentFile>> DownloadEntries(List<DocumentFile> documents, CancellationToken token)
        {
            // A document with no declared size counts as 0, so the batch total can be lower than
            // the bytes actually read.
            var batchSize = documents.Sum(o => o.FileSize.GetValueOrDefault());
            var filesDownloaded = 0;
            var batchBytesDownloaded = 0d;

            var failedList = new List<DocumentFile>();

            foreach (var doc in documents)
            {
                // Checked before each document, so a cancellation between files stops without
                // opening another stream.
                if (token.IsCancellationRequested) break;

                var totalRead = 0d;

                try
                {
                    var sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    // The internal name is a path relative to CdnUrl.
                    using (var stream = await GetDataFromClient(doc.InternalFileName()))
                    {
                        // 81920 bytes, the same default buffer size that Stream.CopyTo uses.
                        var buffer = new byte[81920];
                        var downloadAborted = false;
                        using (var outStream = await LocalStorage.GetFileStreamAsync(doc))
                        {
                            int bytesRead;
                            // The last read returns 0. It writes nothing but still sends one more
                            // progress report, and then the loop ends.
                            do
                            {
                                if (token.IsCancellationRequested)
                                {
                                    downloadAborted = true;
                                    break;
                                }

                                bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                                await outStream.WriteAsync(buffer, 0, bytesRead);
                                totalRead += bytesRead;
                                batchBytesDownloaded += bytesRead;

                                OnFileDownloadProgress(
                                    documents.Count,
                                    filesDownloaded,
                                    batchSize,
                                    batchBytesDownloaded,
                                    doc.VisualFileName(),
                                    doc.FileSize.GetValueOrDefault(),
                                    totalRead,
                                    failedList.Count);
                            } while (bytesRead > 0);
                        }

                        // An aborted file is incomplete, so it is removed, and the break leaves
                        // the foreach and ends the whole batch.
                        if (downloadAborted)
                        {
                            //Delete File. As it is partially downloaded
                            LocalStorage.DeleteFile(doc);

                            break;
                        }

                        sw.Stop();

                        filesDownloaded++;
                        // Changes only the in-memory document; ProcessDelta's later SaveSettings
                        // writes it to disk.
                        doc.Downloaded = true;

                        OnFileDownloadProgress(
                            documents.Count,
                            filesDownloaded,
                            Interlocked.Read(ref batchSize),
                            batchBytesDownloaded,
                            doc.VisualFileName(),
                            doc.FileSize.GetValueOrDefault(),
                            totalRead,
                            failedList.Count);
                    }
                }
                catch (Exception ex)
                {
                    // Takes the failed file out of both totals so that batch progress describes
                    // only the files that remain. For example, in a 300-byte batch, a 100-byte
                    // file that fails after 40 bytes lowers the downloaded count by 40 and the
                    // batch size to 200.
                    failedList.Add(doc);
                    batchBytesDownloaded -= totalRead;
                    batchSize -= doc.FileSize.GetValueOrDefault();

                    OnFileDownloadProgress(
                        documents.Count,
                        filesDownloaded,
                        Interlocked.Read(ref batchSize),
                        batchBytesDownloaded,
                        doc.VisualFileName(),
                        doc.FileSize.GetValueOrDefault(),
                        totalRead,
                        failedList.Count);
                }
            }

            return failedList;
        }

        public event DownloadProgressDelegate FileDownloadProgress;

        /// <summary>
        /// Public, so other code can also raise progress; it is silent while SuspendEvents is set.
        /// </summary>
        public void OnFileDownloadProgress(int totalFiles, int totalFilesDownloaded, double totalBatchSize, double totalBatchDownloaded, string currentFileName, double currentFileSize, double currentFileDownloaded, int failedCount)
        {
            if (SuspendEvents) return;
            FileDownloadProgress?.Invoke(this, new DownloadProgressEventArgs(totalFiles, totalFilesDownloaded, totalBatchSize, totalBatchDownloaded, currentFileName, currentFileSize, currentFileDownloaded, failedCount));
        }

        public string GetUrlServer()
        {
            return CdnUrl;
        }

        /// <summary>
        /// File names are resolved against CdnUrl. The caller owns and disposes the returned
        /// stream.
        /// </summary>
        private async Task<Stream> GetDataFromClient(string fileName)
        {
            if (httpClient == null)
            {
                httpClient = new HttpClient();
                httpClient.BaseAddress = new Uri(GetUrlServer());
            }

            return await httpClient.GetStreamAsync(fileName);
        }

        /// <summary>
        /// Reads currentAppID.id, so AcquirePubID must have succeeded. For example, id 7 requests
        /// FileData7.json.
        /// </summary>
        private async Task<SyncModels> GetNewEntrySetting()
        {
            var fileName = "FileData" + currentAppID.id + ".json";

            // Two attempts. The errors from both are discarded, and the caller gets a single
            // message meant for the user instead.
            for (int i = 0; i < 2; i++)
            {
                //Loop twice if there are flukeish errors downloading FileData.json
                try
                {
                    return SyncModels.GetNewFromStream(await GetDataFromClient( fileName));
                }
                catch (Exception ex)
                {
                    //Could not get latest version of FileData.json
                }
            }

            //If it can't reach the FileData.json file from the server.
            throw new Exception("An error ocurred while getting the document list. Please make sure you have an active internet connection and try again.");

        }

        /// <summary>
        /// Up to three attempts, each with a new client and a 5-second timeout, sending GET
        /// api/publisher/1 to AdminUrl. Returns true on the first response that deserializes. After
        /// three failures it returns false, and currentAppID keeps its earlier value.
        /// </summary>
        public async Task<bool> AcquirePubID()
        {
            //Try up to 3 times to reach the server.
            for (int i = 0; i < 3; i++)
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);
                    client.BaseAddress = new Uri(AdminUrl);

                    try
                    {
                        currentAppID = JsonConvert.DeserializeObject<AppSyncManager>(await client.GetStringAsync("api/publisher/1"));

                        return true;
                    }
                    catch (Exception ex)
                    {
                        //Couldn't find server. 
                    }
                }
            }

            return false;
        }

        public async Task<FOMFolder> GenerateFolderHierarchy()
        {
            // With no saved entry, the list is fetched and stored in settings.Entry in memory
            // only; if the fetch fails, the result is null.
            if (settings.Entry == null)
            {
                try
                {
                    settings.Entry = await GetNewEntrySetting();
                }
                catch (Exception ex)
                {
                    return null;
                }
            }

            // Start with root node.
            var rootNode = settings.Entry.Folders.FirstOrDefault(f => f.MetaFolderRef == null);

            // The root is the first folder with no parent reference.
            return CreateAddChildFolders(rootNode);
        }

        /// <summary>
        /// Builds the tree recursively from parent references, with documents sorted by
        /// PrincipalTitle and subfolders by Title. It relies on those references forming a tree,
        /// since the recursion depth follows the folder nesting.
        /// </summary>
        private FOMFolder CreateAddChildFolders(MetaFolder parentFolder)
        {
            // Create self as a folder.
            var newFolder = new FOMFolder()
            {
                Name = parentFolder.Title,
            };

            // Add the child documents to this folder.
            newFolder.Documents = settings.Entry.Documents
                .Where(d => d.FolderRef == parentFolder.MetaFolderID).OrderBy(d => d.PrincipalTitle)
                .ToList();

            // Add child folders to this folder.
            foreach (var cFolder in settings.Entry.Folders.Where(f => f.MetaFolderRef == parentFolder.MetaFolderID).OrderBy(f => f.Title))
            {
                // Recursively call itself to create the children.
                var childFolder = CreateAddChildFolders(cFolder);

                newFolder.SubFolders.Add(childFolder);
            }

            return newFolder;
        }

        public string DocumentsFolderPath
        {
            get { return documentsFolderPath; }
        }

        public bool IsFirstRun
        {
            // ResetSettings clears the entry but leaves Revision as it is, so after a reset this
            // stays false once any revision has been recorded.
            get { return settings.Revision == 0 && settings.Entry == null; }
        }

        /// <summary>
        /// Writes the index page: the template with the saved list's folder tree, each document
        /// linking to its local files. Nothing is written while no list is saved, and a failed
        /// write is swallowed like a failed SaveSettings.
        /// </summary>
        private void GenerateHtml()
        {
            // With no list saved, any existing page is left untouched.
            if (settings?.Entry == null)
                return;

            try
            {
                var content = new StringBuilder("<ul id=\"root\">\r\n");
                // Uses the same tree builder as GenerateFolderHierarchy, so the page lists folders
                // and documents in the same order as the app.
                AppendFolderHtml(content, CreateAddChildFolders(settings.Entry.Folders.FirstOrDefault(f => f.MetaFolderRef == null)));
                content.Append("</ul>");

                // Written with File directly, beside the documents folder; the footer shows the
                // current revision number.
                File.WriteAllText(GetHtmlPath(), html.Replace("{{content}}", content.ToString()).Replace("{{versioninfo}}", "Revision " + settings.Revision));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A folder is an open list item with its subfolders, then its documents; each document is
        /// a row with its title and a link per language file, every other row with class alt.
        /// </summary>
        private void AppendFolderHtml(StringBuilder content, FOMFolder folder)
        {
            // Folder names and titles are HTML-encoded, so characters such as < in a title cannot
            // break the markup.
            content.Append("<li class=\"liOpen\"><span class=\"folder\">").Append(WebUtility.HtmlEncode(folder.Name)).Append("</span>\r\n<ul>\r\n");

            foreach (var subFolder in folder.SubFolders)
                AppendFolderHtml(content, subFolder);

            // Counted per folder, so within each folder the first document is plain, the second
            // gets alt, and so on.
            var row = 0;
            foreach (var document in folder.Documents)
            {
                content.Append(row++ % 2 == 1 ? "<li class=\"alt\">" : "<li>")
                    .Append("<table class=\"rowtable\"><tr><td>").Append(WebUtility.HtmlEncode(document.PrincipalTitle)).Append("</td>");

                foreach (var file in document.Files)
                {
                    // Relative to the page, which sits beside the documents folder.
                    var href = documentsFolderName + "/" + string.Join("/", LocalStorage.GetFolderAndDocPath(file).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString));
                    content.Append("<td class=\"tdLang\"><a class=\"lang\" href=\"").Append(href).Append("\">").Append(WebUtility.HtmlEncode(file.LanguageShort)).Append("</a></td>");
                }

                content.Append("</tr></table></li>\r\n");
            }

            content.Append("</ul>\r\n</li>\r\n");
        }

        /// <summary>
        /// Beside the documents folder, not in it, where FolderCleanup would delete it.
        /// </summary>
        private string GetHtmlPath()
        {
            return LocalStorage.CombinePath(basePath, "index.html");
        }
    }

}
