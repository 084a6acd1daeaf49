/*
 * Static helpers for human-readable byte sizes, whole-stream string reading and writing, access to
 * the current sync manager and its settings, and Task-returning wrappers over synchronous
 * file-system calls.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace EvvoMex.Shared
{
	public static class Helpers
	{
        public static string FormatFileSize(double size)
        {
            string[] sizes = { "bytes", "KB", "MB", "GB", "TB" };

            int order = 0;

            // Divides by 1024 while strictly above it: 1536 gives '1.50KB', but exactly 1024 stays
            // '1024.00bytes'; no space separates number and unit.
            while (size > 1024 && order < sizes.Length)
            {
                order++;
                size /= 1024;
            }

            // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
            // show a single decimal place, and no space.
            return String.Format("{0:0.00}{1}", size, sizes[order]);
        }

        public static string ReadStreamToString(Stream strm)
        {
            // Disposing the reader also disposes the passed stream, so callers cannot reuse it
            // afterwards.
            using (StreamReader reader = new StreamReader(strm))
            {
                return reader.ReadToEnd();
            }
        }

        public static async Task WriteStringToStream(Stream strm, string str)
        {
            // Disposing the writer after writing flushes it and also closes the passed stream.
            using (StreamWriter writer = new StreamWriter(strm))
            {
                await writer.WriteAsync(str);
            }
        }

        public static EvvoMex.Shared.V2.SyncManager GetManager()
        {
            return BRIRIREX.Mobile.Standard.V2.SyncManagerFactory.Current;
        }

        public static EvvoMex.Shared.V2.Settings GetSettings()
        {
            EvvoMex.Shared.V2.SyncManager manager = GetManager();

            // Null when no manager is current.
            return manager?.Settings;
        }

        /// <summary>
        /// These wrappers do the work synchronously and return an already completed task.
        /// </summary>
        public static Task<FileInfo[]> GetFilesAsync(this DirectoryInfo d)
        {
            return Task.FromResult(d.GetFiles());
        }

        public static Task<DirectoryInfo[]> GetFoldersAsync(this DirectoryInfo d)
        {
            return Task.FromResult(d.GetDirectories());
        }

        public static string GetPath(this FileInfo d)
        {
            return d.FullName;
        }

        public static string GetPath(this DirectoryInfo d)
        {
            return d.FullName;
        }

        public static Task DeleteAsync(this FileInfo d)
        {
            d.Delete();

            return Task.Delay(0);
        }

        public static Task DeleteAsync(this DirectoryInfo d)
        {
            // Recursive delete: the folder's contents are removed with it.
            d.Delete(true);

            return Task.Delay(0);
        }
    }
}
