/*
 * Carries a DealLockType and a head version id, which is -1 unless given, with a fixed Polish
 * message about another user editing the file. DmsSynchronizerAccess raises it with State for the
 * no-permission result code.
 */
using System;
using WSModule.Enums;

namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsDeadLockException : Exception
    {
        public DealLockType Type { get; set; }
        public int HeadVersionId { get; set; }

        public DmsDeadLockException(DealLockType type)
            : base("Plik jest w trakcie edycji przez innego użytkownika.")
        {
            Type = type;
            HeadVersionId = -1;
        }

        public DmsDeadLockException(int headVersionId, DealLockType type)
            : base("Plik jest w trakcie edycji przez innego użytkownika.")
        {
            Type = type;
            HeadVersionId = headVersionId;
        }
    }
}
