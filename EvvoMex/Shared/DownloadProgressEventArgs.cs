/*
 * Holds a read-only snapshot of a download batch's progress, built once from counts and sizes. The
 * derived properties turn those numbers into fractions, a capped whole percentage and a status
 * line formatted with Helpers.FormatFileSize.
 */
using System;

namespace EvvoMex.Shared
{
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(int totalFiles, int totalFilesDownloaded, double totalBatchSize, double totalBatchDownloaded, string currentFileName, double currentFileSize, double currentFileDownloaded, int failedCount )
        {
            this.TotalFiles = totalFiles;
            this.TotalFilesDownloaded = totalFilesDownloaded;

            this.TotalBatchSize = totalBatchSize;
            this.TotalBatchDownloaded = totalBatchDownloaded;

            this.CurrentFileSize = currentFileSize;
            this.CurrentFileDownloaded = currentFileDownloaded;

            this.FailedCount = failedCount;

            this.CurrentFileName = currentFileName;
        }

        public int TotalFiles { get; }
        public int TotalFilesDownloaded { get; }
        public int FailedCount { get; }

        public double TotalBatchSize { get; }
        public double TotalBatchDownloaded { get; }

        public string CurrentFileName { get; }
        public double CurrentFileSize { get; }
        public double CurrentFileDownloaded { get; }

        /// <summary>
        /// A fraction, not a percent: 512 downloaded of 2048 gives 0.25; a zero size yields NaN or
        /// infinity from double division instead of an exception.
        /// </summary>
        public double CurrentFilePercentage
        {
            get => (this.CurrentFileDownloaded / this.CurrentFileSize);
        }

        public double TotalBatchPercentage
        {
            get => (this.TotalBatchDownloaded / this.TotalBatchSize);
        }

        public string StatusText
        {
            get
            {
                string failed = "";

                // The failure suffix, such as ' 2 failed.', is appended only when at least one
                // file failed.
                if (FailedCount > 0)
                    failed = $" {FailedCount} failed.";

                return $"Downloading: {CurrentFileName} {CurrentFilePercentage:0.#%}\nOverall progress {Helpers.FormatFileSize(TotalBatchDownloaded)} of {Helpers.FormatFileSize(TotalBatchSize)}. Completed {TotalFilesDownloaded} of {TotalFiles} files." + failed;
            }
        }

        public int ProgressPercentage
        {
            // Scales the batch fraction to 0–100 and truncates, so 0.456 becomes 45; overshoot
            // such as 1.2 is clamped to 100.
            get => Math.Min(100, (int)(TotalBatchPercentage * 100));
        }
    }
}
