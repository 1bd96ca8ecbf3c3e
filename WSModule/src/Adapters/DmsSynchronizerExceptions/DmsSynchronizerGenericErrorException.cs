/*
 * Raised for DMS_GENERIC_ERROR and mapped to BOException "50077", or in InvokeFileOperation to
 * DmsUserFriendlyException.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerGenericErrorException : DmsSynchronizerException
    {
        public DmsSynchronizerGenericErrorException()
            : base("Wystąpił nieoczekiwany błąd działania serwera DMS.")
        {
        }
    }
}
