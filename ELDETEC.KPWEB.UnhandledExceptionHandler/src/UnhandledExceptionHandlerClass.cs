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

        public override object GetInitializer(Type serviceType)
        {
            return 0;
        }

       
        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return 0;
        }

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

                            XmlNode detailNode = doc.CreateNode(XmlNodeType.Element,
                                SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);

                            XmlNode childNode1 = doc.CreateNode(XmlNodeType.Element, "komunikat", SoapException.DetailElementName.Namespace);
                            XmlNode childNode11 = doc.CreateNode(XmlNodeType.Element, "klient", "KPWeb");
                            XmlNode childNode12 = doc.CreateNode(XmlNodeType.Element, "serwis", "KPWeb");
                            XmlNode childNode13 = doc.CreateNode(XmlNodeType.Element, "kod", "KPWeb");

                            // zdekoduj wyjatek
                            BOException tempException = message.Exception.InnerException as BOException;
                            Exception uncoveredException;
                            StringBuilder serwisBuilder = new StringBuilder();

                            if (tempException == null)
                            {
                                childNode11.InnerText = "Błąd podczas przetwarzania danych.";
                                childNode13.InnerText = "Nieznany";

                                if (message.Exception.InnerException != null)
                                {
                                    serwisBuilder.Append("Message zewnetrznego wyjątku:\r\n");
                                    serwisBuilder.Append(message.Exception.Message);
                                }

                                uncoveredException = message.Exception;
                            }
                            else
                            {
                                childNode11.InnerText = tempException.Klient;
                                childNode13.InnerText = tempException.Kod;

                                serwisBuilder.Append("Message zewnetrznego wyjątku BOException:\r\n");
                                serwisBuilder.Append(tempException.Serwis);

                                uncoveredException = tempException;
                            }

                            serwisBuilder.Append("\r\n--------------------------\r\n");
                            serwisBuilder.Append("Informacje o zagnieżdzonych wyjątkach:\r\n");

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
                                    serwisBuilder.Append("klient: " + innerBOException.Klient + "\r\n");
                                    serwisBuilder.Append("serwis: " + innerBOException.Serwis + "\r\n");
                                }

                                uncoveredException = uncoveredException.InnerException;
                            }

                            serwisBuilder.Append("\r\n--------------------------\r\n");
                            
                            if (message.Exception.InnerException != null)
                            {
                                serwisBuilder.Append("StackTrace zewnetrznego wyjątku:\r\n");
                                serwisBuilder.Append(message.Exception.InnerException.StackTrace);
                            }

                            childNode12.InnerText = serwisBuilder.ToString();

                            // zbuduj dokument XML
                            childNode1.AppendChild(childNode11);
                            childNode1.AppendChild(childNode12);
                            childNode1.AppendChild(childNode13);
                            detailNode.AppendChild(childNode1);

                            try
                            {
                                BO.KPWebLogger.ZapiszDoLogu(childNode13.InnerText, childNode11.InnerText , childNode12.InnerText);
                            }
                            catch
                            {
                            }

                            // wyjątki i stos tylko w logu, do klienta sam komunikat
                            childNode12.InnerText = childNode11.InnerText;

                            // Ustaw nowe SoapException z XML'em szczegółu niestandardowego
                            message.Exception = new SoapException(childNode11.InnerText, SoapException.ClientFaultCode, null, detailNode);
                        }
				    }
			        catch(Exception finalException)
			        {
			            message.Exception = new SoapException(finalException.Message, SoapException.ClientFaultCode, finalException);
			        }

                    break;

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
