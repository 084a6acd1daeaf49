/*
 * Same shape as the shared version but lists DocumentFile items; Failed is true only for a
 * non-null, non-empty list.
 */
namespace EvvoMex.Shared.V2
{
    public class DeltaProcessingCompleteEventArgs
    {
        public DeltaProcessingCompleteEventArgs(DocumentFile[] failedList)
        {
            this.FailedList = failedList;
        }

        public DocumentFile[] FailedList { get; }

        public bool Failed { get => FailedList != null && FailedList.Length > 0;  }
    }
}
