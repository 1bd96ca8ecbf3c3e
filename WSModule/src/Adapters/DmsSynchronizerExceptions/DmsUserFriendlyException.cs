/*
 * Holds text meant for display: the message is also stored in UserMessage, and AdditionalInfo
 * stays null unless the two-argument constructor sets it. DmsSynchronizerAccess builds it for
 * file-exists errors and for generic errors in InvokeFileOperation.
 */
using System;

namespace WSModule.Adapters.DmsSynchronizerExceptions
{
    public class DmsUserFriendlyException : Exception
    {
        public string UserMessage { get; set; }
        public string AdditionalInfo { get; set; }

        public DmsUserFriendlyException(string userMessage)
            : base(userMessage)
        {
            UserMessage = userMessage;
        }

        public DmsUserFriendlyException(string userMessage, string additionalInfo)
            : this(userMessage)
        {
            AdditionalInfo = additionalInfo;
        }
    }
}
