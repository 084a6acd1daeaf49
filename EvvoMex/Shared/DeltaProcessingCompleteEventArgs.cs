/*
 * Carries the entries that failed during delta processing; Failed is true only when that list is
 * non-null and non-empty.
 */
namespace EvvoMex.Shared
{
    public class DeltaProcessingCompleteEventArgs
    {
        public DeltaProcessingCompleteEventArgs(FileEntry[] failedList)
        {
            this.FailedList = failedList;
        }

        public FileEntry[] FailedList { get; }

        public bool Failed { get => FailedList != null && FailedList.Length > 0;  }
    }
}
