/*
 * Raised for DMS_UNKNOWN_FILE_OPERATION and passed on unchanged by handleDmsSynchronizerException.
 * Its message joins two Polish sentences into one constant string.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerUnknownFileOperationException : DmsSynchronizerException
    {
        public DmsSynchronizerUnknownFileOperationException()
            : base("Wystąpił nieoczekiwany błąd działania serwera DMS. " +
            
                "Wersja DMS może być niezgodna z tą wersją Kancelarii Prawnej Web")
        {
        }
    }
}
