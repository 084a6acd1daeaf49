/*
 * Maps sync records to files under a documents folder and performs the file I/O for them.
 * SetDocumentFolderPath stores the roots that destination paths are combined with, so it must run
 * first. Destination paths are built from a record's folder and file name after illegal characters
 * are replaced, then checked by EnsureInsideDocumentsFolder before the record-based writes,
 * deletes and folder moves. FolderCleanup walks the documents tree, removes files not matched by
 * an allowed list, then removes empty folders.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Linq;

namespace EvvoMex.Shared
{
    public static class LocalStorage
	{
        static string documentsFolderPath;
        static string basePath;

        /// <summary>
        /// Returns default(T) when no file exists at path; otherwise reads the whole file and
        /// deserializes its JSON into T.
        /// </summary>
        public static async Task<T> GetDataFromPath<T>(string path, string nameFile)
        {
            T retVal = default(T);

            if (FileExists(path))
            {
                string content;

                using (Stream strm = await GetFileStreamAsync(path, FileStreamMode.Open))
                    content = Helpers.ReadStreamToString(strm);

                retVal = JsonConvert.DeserializeObject<T>(content);
            }

            return retVal;
        }

        /// <summary>
        /// Relative path: the folder path with path-illegal characters replaced, joined with the
        /// visual file name with file-name-illegal characters replaced, e.g. 'Root/Guides' plus
        /// 'Intro.en.pdf'.
        /// </summary>
        public static string GetFolderAndDocPath(DocumentFile entry)
        {
            string fileName = LocalStorage.ReplaceIllegalPathCharacters(entry.VisualFileName(), true);

            return Path.Combine(LocalStorage.ReplaceIllegalPathCharacters(entry.FolderPath, false), fileName);
        }

        public static string GetDestFilePath(DocumentFile entry)
        {
            return Path.Combine(documentsFolderPath, GetFolderAndDocPath(entry));
        }

        public static async Task<Stream> GetFileStreamAsync (DocumentFile f)
        {
            // The check throws UnauthorizedAccessException, before any directory is created, when
            // the resolved path leaves the documents folder.
            string destPath = EnsureInsideDocumentsFolder(GetDestFilePath(f));
            FileInfo info = new FileInfo(destPath);

            EnsureDirectoryExists(info.Directory);

            return await GetFileStreamAsync(destPath, FileStreamMode.Create);
        }

        public static void DeleteFile(DocumentFile f)
        {
            string destPath = GetDestFilePath(f);

            // Any exception, including one from the outside-folder check, is swallowed, so
            // failures are not reported to the caller.
            try
            {
                File.Delete(EnsureInsideDocumentsFolder(destPath));
            }
            catch (Exception ex)
            {
                ;
            }
        }

        /// <summary>
        /// Returns 0 when the size can't be read, e.g. when the file was never downloaded.
        /// </summary>
        public static async Task<long> GetFileSize(DocumentFile f)
        {
            long fileSize = 0;

            try
            {
                FileInfo info = new FileInfo(GetDestFilePath(f));

                fileSize = info.Length;
            }
            catch (Exception ex)
            {
            }

            return await Task.FromResult(fileSize);
        }

        /// <summary>
        /// Both arguments are relative to the documents folder. Moves only the files directly
        /// inside oldPath into newPath, replacing same-named files there; subfolders and the old
        /// folder itself stay. Returns true when there is nothing to move, false when any step
        /// throws.
        /// </summary>
        public static async Task<bool> RenameFolder(string oldPath, string newPath)
        {
            try
            {
                oldPath = EnsureInsideDocumentsFolder(Path.Combine(documentsFolderPath, oldPath));
                newPath = EnsureInsideDocumentsFolder(Path.Combine(documentsFolderPath, newPath));

                DirectoryInfo oldInfo = new DirectoryInfo(oldPath);
                DirectoryInfo newInfo = new DirectoryInfo(newPath);

                if (!oldInfo.Exists)
                    return true;

                EnsureDirectoryExists(newInfo);

                foreach (FileInfo info in await oldInfo.GetFilesAsync())
                {
                    string filePath = Path.Combine(newPath, Path.GetFileName(info.FullName));

                    // FileInfo.MoveTo throws when the target exists, so a same-named file is
                    // deleted first.
                    if (File.Exists(filePath))
                        File.Delete(filePath);

                    info.MoveTo(filePath);
                }

                return true;
            }
            catch (Exception ex)
            {

            }

            return false;
        }

        public static string DocumentsFolderPath { get => documentsFolderPath; }
        public static string BasePath { get => basePath; }

        static LocalStorage()
        {
            DirectorySeparatorChar = Path.DirectorySeparatorChar;
        }

        public static char DirectorySeparatorChar { get; internal set; }

        public static async Task<Stream> GetFileStreamAsync(FileEntry f)
        {
            string destPath = EnsureInsideDocumentsFolder(GetDestFilePath(f));
            FileInfo info = new FileInfo(destPath);

            EnsureDirectoryExists(info.Directory);

            return await GetFileStreamAsync(destPath, FileStreamMode.Create);
        }

        public static async Task<Stream> GetFileStreamAsync(string path, FileStreamMode mode)
        {
            try
            {
                return await GetFileStreamAsyncInternal(path, mode);
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Create mode replaces rather than truncates: an existing file is deleted and a new empty
        /// one created; other modes map through GetFileMode, where Open is also the fallback for
        /// unknown values.
        /// </summary>
        private static async Task<Stream> GetFileStreamAsyncInternal(string path, FileStreamMode mode)
        {
            FileInfo info = new FileInfo(path);
   
            // create new file
            if (info.Exists && mode == FileStreamMode.Create)
                await info.DeleteAsync();

            if (mode == FileStreamMode.Create)
                return File.Create(path); // create an empty file
            else
                return new FileStream(path, GetFileMode(mode));
        }

        private static FileMode GetFileMode(FileStreamMode mode)
        {
            switch (mode)
            {
                case FileStreamMode.Create:
                    return FileMode.Create;
                case FileStreamMode.Append:
                    return FileMode.Append;
                case FileStreamMode.Open:
                default:
                    return FileMode.Open;
            }
        }

        /// <summary>
        /// Must be called before any member that builds a destination path, since those combine
        /// with documentsFolderPath.
        /// </summary>
        public static void SetDocumentFolderPath(string basPath, string documentPath)
        {
            basePath = basPath;
            documentsFolderPath = documentPath;
        }

        /// <summary>
        /// Creates missing ancestors first by recursing up through Parent until one exists, then
        /// creates each level on the way back down.
        /// </summary>
        public static void EnsureDirectoryExists(DirectoryInfo di)
        {
            if (di.Exists) return;

            EnsureDirectoryExists(di.Parent);

            di.Create();
        }

        public static string GetDestFilePath(FileEntry entry)
        {
            string fileName = ReplaceIllegalPathCharacters(entry.FileName, true);

            if (string.IsNullOrEmpty(entry.BasePath))
                return Path.Combine(documentsFolderPath, fileName);
            else
                return Path.Combine(documentsFolderPath, ReplaceIllegalPathCharacters(entry.BasePath, false), fileName);
        }

        /// <summary>
        /// Replaces each platform-invalid character with '_'; ':' is replaced on every platform
        /// even where it is not in the invalid set. File names also lose separators while paths
        /// keep them, e.g. 'Q1: Report' becomes 'Q1_ Report'.
        /// </summary>
        public static string ReplaceIllegalPathCharacters(string str, bool isFileName)
        {
            StringBuilder name = new StringBuilder(str);

            foreach (char c in isFileName ? Path.GetInvalidFileNameChars() : Path.GetInvalidPathChars())
                name.Replace(c, '_');

            name.Replace(':', '_');

            return name.ToString();
        }

        internal static void DeleteFile(FileEntry f)
        {
            string destPath = GetDestFilePath(f);

            try
            {
                File.Delete(EnsureInsideDocumentsFolder(destPath));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Resolves the documents root (or the current directory when unset) and path to full form,
        /// then requires path to lie under root or equal it, compared ordinally and so
        /// case-sensitively; the trailing separator stops '/docs-old' matching '/docs'. Example:
        /// root '/data/docs/', path '/data/docs/../x' resolves to '/data/x' and throws. Returns the
        /// input unchanged, not the resolved form.
        /// </summary>
        private static string EnsureInsideDocumentsFolder(string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(documentsFolderPath) ? "." : documentsFolderPath);

            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(path);

            if (!full.StartsWith(root, StringComparison.Ordinal) && full + Path.DirectorySeparatorChar != root)
                throw new UnauthorizedAccessException("Path is outside the documents folder: " + path);

            return path;
        }

        internal static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

		internal static bool DirectoryExists(string directoryPath)
		{
			return Directory.Exists(directoryPath);
		}

        public static string CombinePath(params string [] args)
        {
            return Path.Combine(args);
        }

        public static async Task FolderCleanup(List<string> allowedFiles)
        {
            DirectoryInfo folder = new DirectoryInfo(documentsFolderPath);

            // A documents folder that is not there yet holds nothing to clean.
            if (!folder.Exists)
                return;

            await FolderCleanup(allowedFiles, folder);
        }

        /// <summary>
        /// Deletes each file whose full path contains none of the allowed strings, ignoring case,
        /// so an allowed 'Guides' keeps every file under a Guides folder. Then recurses into
        /// subfolders and deletes this folder if it had no subfolders and now has no files, the
        /// documents root included. Individual delete failures are ignored.
        /// </summary>
        public static async Task FolderCleanup(List<string> allowedFiles, DirectoryInfo baseFolder )
        {
            FileInfo[] files = await baseFolder.GetFilesAsync();

            foreach (var file in files)
            {
                if (allowedFiles.Any(f => file.GetPath().IndexOf(f, StringComparison.CurrentCultureIgnoreCase) >= 0) == false )
                {
					try
					{
                        await file.DeleteAsync();
					}
					catch (Exception ex)
					{
					}

				}
            }

            // Read before recursing, so a folder whose subfolders are all removed in this pass is
            // itself kept until a later run.
            DirectoryInfo[] subFolders = await baseFolder.GetFoldersAsync();

            foreach (DirectoryInfo subFolder in subFolders)
            {
                await FolderCleanup(allowedFiles, subFolder);
            }

            // Re-listed because the deletions above changed the contents.
            files = await baseFolder.GetFilesAsync();

            if (subFolders.Count() == 0 && files.Count() == 0)
            {
                try
                {
					await baseFolder.DeleteAsync();
				}
                catch (Exception ex)
                {
                }

			}
        }
    }
}
