/*
 * Raised for DMS_FILE_ALREADY_LOCKED and passed to callers unchanged by
 * handleDmsSynchronizerException.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerFileAlreadyLockedException : DmsSynchronizerException
    {
        public DmsSynchronizerFileAlreadyLockedException() : base ("Dokument jest edytowany przez innego użytkownika.")
        {

        }
    }
}
