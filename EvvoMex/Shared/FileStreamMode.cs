/*
 * Three file stream modes: Create, Open and Append.
 */
namespace EvvoMex.Shared
{
    public enum FileStreamMode
    {
        Create,
        Open,
        Append
    }
}
