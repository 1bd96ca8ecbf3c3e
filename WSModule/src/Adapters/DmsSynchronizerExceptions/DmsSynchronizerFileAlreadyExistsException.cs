/*
 * Raised for DMS_FILE_ALREADY_EXISTS; handleDmsSynchronizerException turns its message into a
 * DmsUserFriendlyException.
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerFileAlreadyExistsException : DmsSynchronizerException
    {
        public DmsSynchronizerFileAlreadyExistsException()
            : base("Utworzenie pliku nie powiodło się. Plik już istnieje.")
        {
        }
    }
}
