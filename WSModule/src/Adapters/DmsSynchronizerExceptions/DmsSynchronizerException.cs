/*
 * Base type for DMS call failures. The parameterless and inner-exception constructors use a fixed
 * Polish message, subclasses pass their own text, and unrecognised native result codes throw it
 * directly.
 */
using System;

namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsSynchronizerException : Exception
    {
        public DmsSynchronizerException() : base ("Wywołanie metody z biblioteki DmsSynchronizer zakończyło się błędem.")
        {

        }

        public DmsSynchronizerException(string message) : base(message)
        {

        }

        public DmsSynchronizerException(Exception innerException) : base("Wywołanie metody z biblioteki DmsSynchronizer zakończyło się błędem.", innerException)
        {

        }
    }
}
