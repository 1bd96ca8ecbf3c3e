/*
 * Raised for DMS_INVALID_TOKEN and rethrown unchanged, so callers can catch it by type.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerInvalidTokenException : DmsSynchronizerException
    {
        public DmsSynchronizerInvalidTokenException() : base("Sesja dms wygasła.")
        {

        }
    }
}
