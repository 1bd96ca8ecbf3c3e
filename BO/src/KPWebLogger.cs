/*
 * Writes messages and exception details to NLog through one static logger for the class. Both
 * methods build the text first and swallow any exception, so a logging failure does not reach the
 * caller and leaves no entry.
 */
using NLog;
using System;
using System.Text;

namespace BO
{
    public class KPWebLogger
    {
        #region Właściwości prywatne

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        /// <summary>
        /// Rejestruje info do loga
        /// </summary>
        /// <param name="kod">Kod błędu</param>
        /// <param name="klient">Komunikat dla klienta</param>
        /// <param name="serwis">Komunikat dla serwisu</param>
        public static void ZapiszDoLogu(string kod, string klient, string serwis)
        {
            try
            {
                StringBuilder strb = new StringBuilder();
                strb.AppendLine("Kod błędu: " + kod);

                // A null klient throws here and the catch drops the whole entry; when both texts
                // are equal they are written once under a single label.
                if (klient.Equals(serwis))
                    strb.AppendLine("Komunikat: " + klient);
                else
                {
                    strb.AppendLine("Komunikat dla klienta: " + klient);
                    strb.AppendLine("Komunikat dla serwisu: " + serwis);
                }

                logger.Info(strb.ToString());
            }
            catch { }
        }

       /// <summary>
        /// Rejestruje błąd do loga
        /// </summary>
        public static void ZapiszDoLogu(Exception ex)
        {
            try
            {
                Exception original = ex;
                StringBuilder strb = new StringBuilder();
                // Walks the InnerException chain from outer to inner, writing the type, message
                // and stack trace of each with a blank line between them.
                while (ex != null)
                {
                    strb.Append("Exception type: ");
                    strb.AppendLine(ex.GetType().ToString());

                    strb.Append("Message: ");
                    strb.AppendLine(ex.Message);

                    strb.Append("StackTrace: ");
                    strb.AppendLine(ex.StackTrace);

                    strb.AppendLine();
                    ex = ex.InnerException;
                }

                // The text covers the whole chain, while only the outermost exception is passed to
                // NLog, at Error level.
                logger.ErrorException(strb.ToString(), original);
            }
            catch { }
        }
    }
}
