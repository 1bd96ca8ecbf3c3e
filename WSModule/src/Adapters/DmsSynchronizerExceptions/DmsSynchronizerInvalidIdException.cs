/*
 * Raised for DMS_INVALID_ID and passed to callers unchanged by the error handler.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerInvalidIdException : DmsSynchronizerException
    {
        public DmsSynchronizerInvalidIdException()
            : base("Dokument nie istnieje w DMS.")
        {
        }
    }
}
