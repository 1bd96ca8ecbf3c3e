/*
 * HTTP module that, after each handler runs, looks for a file path in Context.Items and, when one
 * is there, replaces the response with that file as an attachment and ends the request.
 */
using System;
using System.IO;
using System.Web;

namespace KPWeb
{
    /// <summary>
    /// Wysyła klientowi plik, którego ścieżkę metoda usługi zostawiła w Context.Items["wyslijPlik"] (Dokumenty_GetPlik).
    /// </summary>
    public class WysylaniePliku : IHttpModule
    {
        public void Init(HttpApplication aplikacja)
        {
            aplikacja.PostRequestHandlerExecute += (s, e) =>
            {
                var kontekst = ((HttpApplication)s).Context;
                var plik = kontekst.Items["wyslijPlik"] as string;
                if (plik == null)
                    return;
                // Clear discards whatever the service method wrote, so the file is the only body.
                kontekst.Response.Clear();
                kontekst.Response.ContentType = "application/octet-stream";
                kontekst.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(plik) + "\"");
                kontekst.Response.WriteFile(plik);
                // Flush sends the file before CompleteRequest skips the rest of the request
                // pipeline.
                kontekst.Response.Flush();
                ((HttpApplication)s).CompleteRequest();
            };
        }

        public void Dispose()
        {
        }
    }
}
