/*
 * Raised for DMS_FILE_OPERATION_FAILED, with the same message text as the generic-error exception,
 * and passed on unchanged.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerFileOperationFailedException : DmsSynchronizerException
    {
        public DmsSynchronizerFileOperationFailedException()
            : base("Wystąpił nieoczekiwany błąd działania serwera DMS.")
        {
        }
    }
}
