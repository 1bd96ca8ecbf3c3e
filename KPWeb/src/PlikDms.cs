/*
 * HTTP handler that moves DMS document files in and out of a logged-in service session.
 * ProcessRequest builds a StanSesji from the request's ASP.NET session, reads the file for POST or
 * the version id for any other method, and hands the work to Przyjmij or Wyslij. Both go through
 * modul, which checks the login and gets the DMS module from WSObjectFactory, and then use the
 * session's DMS adapter for the bytes. A BOException becomes a 403 response holding its code and
 * client message.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.SessionState;
using BO;
using WSModule;

namespace KPWeb
{
    /// <summary>
    /// Przesyłanie plików dokumentów DMS (PlikDms.ashx, zalogowana sesja usługi, licencja DMS):
    /// GET ?id=wersja - plik wersji z jej nazwą;
    /// POST ?id=wersja - nowa treść wersji (edytowanej albo pierwszej, jeszcze pustej);
    /// POST ?idSprawy=..&amp;nazwa=..[&amp;rodzaj=..&amp;uwagi=..&amp;opisWersji=..&amp;numerWewnetrzny=..] - nowy dokument z plikiem
    /// (DokumentyDms_GetDaneSzczegolowePoPobraniu czeka na jego id).
    /// Plik: pole formularza "plik" (multipart) albo całe ciało żądania. Odpowiedź POST: id wersji.
    /// </summary>
    public class PlikDms : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// The handler keeps no instance fields, so one instance can serve many requests.
        /// </summary>
        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            var stan = new StanSesji(context.Session);
            var odpowiedz = context.Response;
            try
            {
                if (context.Request.HttpMethod == "POST")
                {
                    var plik = context.Request.Files["plik"];
                    byte[] tresc;
                    // A multipart field named plik wins; without it the whole raw request body is
                    // taken as the file.
                    using (var bufor = new MemoryStream())
                    {
                        (plik != null ? plik.InputStream : context.Request.InputStream).CopyTo(bufor);
                        tresc = bufor.ToArray();
                    }
                    // Copied because the request's QueryString collection is read-only and nazwa
                    // may need filling in.
                    var parametry = new NameValueCollection(context.Request.QueryString);
                    // A nazwa given in the query wins; only when it is empty is the uploaded
                    // file's name used, with any client-side path removed.
                    if (string.IsNullOrEmpty(parametry["nazwa"]) && plik != null)
                        parametry["nazwa"] = Path.GetFileName(plik.FileName);
                    int id = Przyjmij(stan, parametry, tresc);
                    odpowiedz.ContentType = "text/plain";
                    odpowiedz.Write(id.ToString());
                }
                else
                {
                    string nazwa;
                    // A missing id becomes 0; a non-numeric id throws FormatException, which is
                    // not a BOException and so does not become a 403 here.
                    var tresc = Wyslij(stan, int.Parse(context.Request.QueryString["id"] ?? "0"), out nazwa);
                    odpowiedz.ContentType = "application/octet-stream";
                    odpowiedz.AddHeader("Content-Disposition", "attachment; filename=\"" + nazwa.Trim() + "\"");
                    odpowiedz.BinaryWrite(tresc);
                }
            }
            catch (BOException ex)
            {
                // Clear drops anything already buffered, so the error text is the whole body.
                odpowiedz.Clear();
                odpowiedz.StatusCode = 403;
                odpowiedz.ContentType = "text/plain";
                odpowiedz.Write(ex.Kod + " " + ex.Klient);
            }
        }

        private static WSDokumentyDms modul(IStanSesji stan)
        {
            // Called only for the exception it throws when nobody is logged in; the returned value
            // is not needed.
            stan.CzyZalogowany();
            var wsDokumentyDms = new WSObjectFactory(stan).CreateWSDokumentyDms();
            // The factory returns null without a DMS licence or when DMS is down, and that becomes
            // BOException 50073 carrying the message the factory stored in KomunikatDms.
            if (wsDokumentyDms == null)
                throw new BOException("50073", stan.KomunikatDms);
            return wsDokumentyDms;
        }

        /// <summary>Zapisuje przesłany plik: w istniejącej wersji (id) albo jako nowy dokument; zwraca id wersji.</summary>
        public static int Przyjmij(IStanSesji stan, NameValueCollection parametry, byte[] tresc)
        {
            var wsDokumentyDms = modul(stan);
            int idWersji;
            // A positive id selects an existing version; 0, a negative or a non-numeric id falls
            // through to creating a new document.
            if (int.TryParse(parametry["id"], out idWersji) && idWersji > 0)
            {
                var dane = wsDokumentyDms.GetDaneSzczegolowe(idWersji, false).Tables[0].Rows[0];
                // The first row of the first details table must have CZY_EDYTOWALNY true,
                // otherwise BOException 50005 and nothing is written.
                if (!(bool)dane["CZY_EDYTOWALNY"])
                    throw new BOException("50005");
                stan.dmsAdapter.SetDocumentFile(idWersji, tresc);
                return idWersji;
            }

            // Creating a document needs a user who is not a client and whose PrDokumenty equals 2,
            // otherwise BOException 50068.
            if (stan.User.JestKlientem || stan.User.PrDokumenty != 2)
                throw new BOException("50068");
            if (string.IsNullOrEmpty(parametry["idSprawy"]))
                throw new BOException("50014");
            if (string.IsNullOrEmpty(parametry["nazwa"]))
                throw new BOException("50017");
            // The record is created first because SetDocumentFile and GetDocumentMainId both need
            // the version id it returns.
            idWersji = stan.dmsAdapter.CreateFile(int.Parse(parametry["idSprawy"]), parametry["uwagi"], "", parametry["rodzaj"], parametry["nazwa"], -700000,
                stan.User.Login, 0, parametry["numerWewnetrzny"], null, parametry["opisWersji"], false);
            stan.dmsAdapter.SetDocumentFile(idWersji, tresc);
            stan.dmsAdapter.DispatchDocumentCreateEvent(stan.dmsAdapter.GetDocumentMainId(idWersji));
            stan.DmsNoweIdDokumentu = idWersji;
            return idWersji;
        }

        /// <summary>Plik wersji i jego nazwa (prawo odczytu dokumentu sprawdza GetDaneSzczegolowe).</summary>
        public static byte[] Wyslij(IStanSesji stan, int idWersji, out string nazwa)
        {
            // The result is discarded, but this call runs before the adapter reads the file, so
            // any exception it throws stops the download.
            modul(stan).GetDaneSzczegolowe(idWersji, false);
            // The adapter fills nazwa through the ref argument.
            nazwa = null;
            return stan.dmsAdapter.GetDocumentFile(idWersji, ref nazwa);
        }
    }
}
