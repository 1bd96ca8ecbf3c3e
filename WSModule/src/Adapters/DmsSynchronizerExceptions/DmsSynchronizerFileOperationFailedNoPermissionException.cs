/*
 * When it reaches handleDmsSynchronizerException it is rethrown unchanged, though the
 * no-permission result code itself is mapped to DmsDeadLockException instead.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerFileOperationFailedNoPermissionException : DmsSynchronizerException
    {
        public DmsSynchronizerFileOperationFailedNoPermissionException()
            : base("Nie posiadasz odpowiednich praw do wykonania tej operacji.")
        {
        }
    }
}
