/*
 * Compares an old and a new sync model to decide which document files must be downloaded or
 * deleted and which folders changed path, and turns the result into prompt text. CreateNew builds
 * the delta in stages: folder path changes, a per-file check of each new-model file, removal of
 * files dropped from the new model, then sorting and size totalling. FromFailedList builds a retry
 * delta straight from a file list. GetMessage and GetIndexFailedMessage only read the lists and
 * the IndexDownloaded flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoMex.Shared.V2
{
    public class EntryDelta
    {
        ///<Summary>Files that need to be downloaded</Summary>
        public List<DocumentFile> DownloadList { get; set; } = new List<DocumentFile>();

        ///<Summary>Files that need to be DELETED</Summary>
        public List<DocumentFile> DeleteList { get; set; } = new List<DocumentFile>();

        /// <summary>
        /// Holds the old-model folder object for each folder whose Path differs in the new model,
        /// matched by MetaFolderID.
        /// </summary>
        public List<MetaFolder> ChangeFolders { get; set; } = new List<MetaFolder>();

        /// <summary>
        /// Instances come only from CreateNew or FromFailedList.
        /// </summary>
        private EntryDelta() { }

        public bool IndexDownloaded { get; set; }

        public SyncModels NewModel { get; set; }

        /// <summary>
        /// Total FileSize of DownloadList, set by the two factory methods.
        /// </summary>
        public double DownloadSize { get; private set; }

        public string DownloadSizeFormatted
        {
            get
            {
                return Helpers.FormatFileSize(DownloadSize);
            }
        }

        /// <summary>
        /// oldModel may be null. In that case the folder and deletion passes are skipped, and every
        /// new-model file goes into DownloadList.
        /// </summary>
        public static async System.Threading.Tasks.Task<EntryDelta> CreateNew(SyncModels oldModel, SyncModels newModel)
        {
            var result = new EntryDelta();
            result.NewModel = newModel;

            int newId = 0;
            int hashChanged = 0;
            int moved = 0;
            int missing = 0;
            int fileSizeChanges = 0;

            if (oldModel != null)
            {
                foreach (var f in newModel.Folders)
                {
                    // Each lookup is a linear scan, so cost grows with old count times new count.
                    var oldFolder = oldModel.Folders.FirstOrDefault(o => (o.MetaFolderID == f.MetaFolderID));
                    if (oldFolder != null && (oldFolder.Path != f.Path))
                    {
                        result.ChangeFolders.Add(oldFolder);
                    }
                }
            }

            foreach (var f in newModel.Files)
            {
                // The branches are checked in order and the first match wins. A file with a
                // changed revision is never checked for a local copy or size.
                var oldDoc = oldModel?.Files.FirstOrDefault(o => o.DocumentFileID == f.DocumentFileID);
                if (oldDoc == null)
                {
                    // New file is missing
                    result.DownloadList.Add(f);
                    newId++;
                }
                else if (f.Revision != oldDoc.Revision)
                {
                    // new revision
                    result.DownloadList.Add(f);
                    // The old entry is queued for deletion so the previous revision's local copy
                    // is removed.
                    result.DeleteList.Add(oldDoc);
                    hashChanged++;
                }
                else if (!FileExists(oldDoc))
                {
                    // old file is missing!
                    result.DownloadList.Add(f);
                    missing++;
                }
                else
                {
                    // Check if file size differ
                    long newFileSize = await LocalStorage.GetFileSize(f);
                    // Example: the model says 2048 bytes but local storage reports 1024, so the
                    // file is both downloaded and deleted.
                    if (f.FileSize != newFileSize)
                    {
                        result.DownloadList.Add(f);
                        result.DeleteList.Add(f);
                        fileSizeChanges++;
                    }
                }
            }

            if (oldModel != null)
            {
                // Old-model files whose ID is absent from the new model are only deleted, never
                // downloaded.
                foreach (var f in oldModel.Files)
                {
                    var doc = newModel.Files.FirstOrDefault(o => o.DocumentFileID == f.DocumentFileID);
                    if (doc == null)
                    {
                        result.DeleteList.Add(f);
                    }
                }
            }

            // Orders downloads by FolderOrder, then by document title. For example, FolderOrder 1
            // comes before 2, and "A" before "B" within the same folder.
            result.DownloadList.Sort((a, b) =>
            {
                var r = a.FolderOrder.CompareTo(b.FolderOrder);
                if (r != 0)
                    return r;
                return a.MetaDocumentObj.Title.CompareTo(b.MetaDocumentObj.Title);
            });
            // The long total is converted to double for DownloadSizeFormatted.
            result.DownloadSize = Convert.ToDouble(result.DownloadList.Sum(o => o.FileSize));
            Console.WriteLine("Download list: " + result.DownloadList.Count + ", NewId: " + newId + ", HashChanged: " + hashChanged + ", Moved: " + moved + ", Missing: " + missing + ", Deleted: " + result.DeleteList.Count + ", " +
                "Folders Change: " +
                result.ChangeFolders.Count +
                ", SizeCahnged: "
                + fileSizeChanges + ".");
            return result;
        }

        private static bool FileExists(DocumentFile doc)
        {
            string filename = LocalStorage.GetDestFilePath(doc);
            return LocalStorage.FileExists(filename);
        }

        /// <summary>
        /// The given list becomes DownloadList itself, not a copy. DeleteList and ChangeFolders
        /// stay empty and NewModel stays null.
        /// </summary>
        internal static EntryDelta FromFailedList(List<DocumentFile> failedList, bool indexDowloaded)
        {
            var delta = new EntryDelta()
            {
                DownloadList = failedList,
                DownloadSize = Convert.ToDouble(failedList.Sum(o => o.FileSize)),
                IndexDownloaded = indexDowloaded
            };
            return delta;
        }

        /// <summary>
        /// Returns an empty string when both lists are empty. Example with 3 downloads and 2
        /// deletions: "This will download 3 files with a total of X. 2 files will be removed Would
        /// you like to continue?"
        /// </summary>
        public string GetMessage()
        {
            string message = "";

            if (DownloadList.Count > 0)
            {
                message += string.Format("This will download {0} files with a total of {1}.",
                    DownloadList.Count, DownloadSizeFormatted);
            }
            if (DeleteList.Count > 0)
            {
                // A separating space is added only when the download sentence precedes.
                message += (string.IsNullOrEmpty(message) ? "" : " ") + string.Format("{0} files will be removed", DeleteList.Count);
            }
            if (!string.IsNullOrEmpty(message))
            {
                message += " Would you like to continue?";
            }
            return message;
        }

        public string GetIndexFailedMessage()
        {
            string message = "";
            // The message is empty whenever the index was downloaded.
            if (!IndexDownloaded)
            {
                message = "The search index could not be downloaded. Search functionality will not work correctly without it. Please sync again to fix this issue.";
            }
            return message;
        }
    }
}
