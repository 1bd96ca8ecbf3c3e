/*
 * Raised for DMS_NET_ERROR; handleDmsSynchronizerException wraps it as the inner exception of
 * BOException "50075".
 */
namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerNetErrorException : DmsSynchronizerException
    {
        public DmsSynchronizerNetErrorException()
            : base("Błąd połączenia z serwerem DMS.")
        {
        }
    }
}
