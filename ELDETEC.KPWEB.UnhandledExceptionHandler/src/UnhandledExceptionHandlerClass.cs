/*
 * Rewrites the fault of a failing ASMX web method just before it is serialized, as a SOAP
 * extension. When the method threw, it builds a custom SOAP detail holding a client message, a
 * diagnostic text and a code. These come from a BOException when the thrown exception wraps one,
 * and are generic otherwise. The full diagnostic text, with nested exceptions and the stack trace,
 * goes only to KPWebLogger. It is then overwritten with the client message before the new fault
 * replaces the original.
 */
using System;
using System.Linq;
using System.Text;
using BO;
using System.Web.Services.Protocols;
using System.Xml;

namespace ELDETEC.KPWEB.UnhandledExceptionHandler
{
    public class UnhandledExceptionHandlerClass: SoapExtension 
    {
        public override void Initialize(object initializer)
        {
            // nie potrzwbujemy zadnej inicjalizacji
        }

        /// <summary>
        /// The returned value is handed back to Initialize, which ignores it, so any object works
        /// here.
        /// </summary>
        public override object GetInitializer(Type serviceType)
        {
            return 0;
        }

       
        /// <summary>
        /// Same as the type-based overload, for registration through an extension attribute.
        /// </summary>
        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return 0;
        }

        /// <summary>
        /// Runs once per message stage, but only BeforeSerialize acts: by then message.Exception
        /// holds the fault, and replacing it changes what is written to the response.
        /// </summary>
        public override void ProcessMessage(System.Web.Services.Protocols.SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.BeforeSerialize:                   

                    try  /// na wypadek błędu mechanizmu exceptionHandler'a
			        {
                        /// lapie dowolan powstałą exceptionę
                        if (message.Exception != null)
                        {
                            // przygotuj dokument XML
                            XmlDocument doc = new XmlDocument();

                            // The detail element takes SoapException's detail name and namespace
                            // so the framework serializes it as the fault's detail.
                            XmlNode detailNode = doc.CreateNode(XmlNodeType.Element,
                                SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

                            // The wrapper uses the detail namespace while its three children use
                            // the "KPWeb" namespace, so callers must look them up in that
                            // namespace.
                            XmlNode komunikatNode = doc.CreateNode(XmlNodeType.Element, "komunikat", SoapException.DetailElementName.Namespace);
                            XmlNode klientNode = doc.CreateNode(XmlNodeType.Element, "klient", "KPWeb");
                            XmlNode serwisNode = doc.CreateNode(XmlNodeType.Element, "serwis", "KPWeb");
                            XmlNode kodNode = doc.CreateNode(XmlNodeType.Element, "kod", "KPWeb");

                            // zdekoduj wyjatek
                            BOException boException = message.Exception.InnerException as BOException;
                            Exception uncoveredException;
                            StringBuilder serwisBuilder = new StringBuilder();

                            // Reached when nothing is wrapped or the wrapped exception is not a
                            // BOException; the client then gets fixed generic text and code.
                            if (boException == null)
                            {
                                klientNode.InnerText = "Błąd podczas przetwarzania danych.";
                                kodNode.InnerText = "Nieznany";

                                // The outer message is recorded only when something is wrapped,
                                // since otherwise the nested-exception walk below lists nothing.
                                if (message.Exception.InnerException != null)
                                {
                                    serwisBuilder.Append("Message zewnetrznego wyjątku:\r\n");
                                    serwisBuilder.Append(message.Exception.Message);
                                }

                                // Starting the walk from the outer exception makes the wrapped
                                // exception the first nested entry; in the BOException branch the
                                // walk starts below it instead.
                                uncoveredException = message.Exception;
                            }
                            else
                            {
                                klientNode.InnerText = boException.Klient;
                                kodNode.InnerText = boException.Kod;

                                serwisBuilder.Append("Message zewnetrznego wyjątku BOException:\r\n");
                                serwisBuilder.Append(boException.Serwis);

                                uncoveredException = boException;
                            }

                            serwisBuilder.Append("\r\n--------------------------\r\n");
                            serwisBuilder.Append("Informacje o zagnieżdzonych wyjątkach:\r\n");

                            // Follows the InnerException chain to its end. For example, a fault
                            // wrapping BOException wrapping a database exception produces one
                            // entry: the database exception's type and message.
                            while(uncoveredException.InnerException != null)
                            {
                                BOException innerBOException = uncoveredException.InnerException as BOException;
                                serwisBuilder.Append(uncoveredException.InnerException.GetType().ToString() + ":\r\n");
                                
                                if (innerBOException == null)
                                {
                                    serwisBuilder.Append(uncoveredException.InnerException.Message);
                                }
                                else
                                {
                                    // Nested BOExceptions contribute their own client and service
                                    // texts instead of Message.
                                    serwisBuilder.Append("klient: " + innerBOException.Klient + "\r\n");
                                    serwisBuilder.Append("serwis: " + innerBOException.Serwis + "\r\n");
                                }

                                uncoveredException = uncoveredException.InnerException;
                            }

                            serwisBuilder.Append("\r\n--------------------------\r\n");
                            
                            // Records the wrapped exception's stack, not the outer fault's.
                            if (message.Exception.InnerException != null)
                            {
                                serwisBuilder.Append("StackTrace zewnetrznego wyjątku:\r\n");
                                serwisBuilder.Append(message.Exception.InnerException.StackTrace);
                            }

                            serwisNode.InnerText = serwisBuilder.ToString();

                            // zbuduj dokument XML
                            komunikatNode.AppendChild(klientNode);
                            komunikatNode.AppendChild(serwisNode);
                            komunikatNode.AppendChild(kodNode);
                            detailNode.AppendChild(komunikatNode);

                            try
                            {
                                // The log gets the full diagnostic text, read before it is
                                // overwritten below.
                                BO.KPWebLogger.ZapiszDoLogu(kodNode.InnerText, klientNode.InnerText , serwisNode.InnerText);
                            }
                            catch
                            {
                            }

                            // wyjątki i stos tylko w logu, do klienta sam komunikat
                            serwisNode.InnerText = klientNode.InnerText;

                            // Ustaw nowe SoapException z XML'em szczegółu niestandardowego
                            message.Exception = new SoapException(klientNode.InnerText, SoapException.ClientFaultCode, null, detailNode);
                        }
				    }
			        catch(Exception finalException)
			        {
			            // If building the custom fault fails, a plain client fault carrying that
			            // failure's message is sent without the custom detail.
			            message.Exception = new SoapException(finalException.Message, SoapException.ClientFaultCode, finalException);
			        }

                    break;

                // The remaining stages need no handling.
                case SoapMessageStage.AfterSerialize:
                    break;

                case SoapMessageStage.BeforeDeserialize:
                    break;

                case SoapMessageStage.AfterDeserialize:
                    break;

                default:
                    break;
            }
        }
    }
}
