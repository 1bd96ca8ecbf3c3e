/*
 * Per-session values that a service reads and writes between calls, from login state and
 * connection string to DMS status and the last list request of each module. StanSesji implements
 * it over the ASP.NET session, and WSObjectFactory and PlikDms read it to build modules and check
 * the login.
 */
using System.Collections.Generic;
using BO;
using ELDETEC.KPWeb.WSModule.Adapters;
using WSModule;

namespace KPWeb
{
    /// <summary>Stan jednej sesji użytkownika usługi KPWeb.</summary>
    public interface IStanSesji
    {
        /// <summary>Rzuca BOException (80001), gdy nikt nie jest zalogowany.</summary>
        bool CzyZalogowany();
        /// <summary>
        /// In StanSesji this returns the Zalogowany flag alone, without throwing and without
        /// checking User.
        /// </summary>
        bool CzyZalogowanyWSesji();
        string SessionID();
        bool Zalogowany { get; set; }
        string ConnectionString { get; set; }
        BOUser User { get; set; }
        BOLicencja Licencja { get; set; }
        string Baza { get; set; }
        /// <summary>Zalogowani użytkownicy całej aplikacji (login → sesja).</summary>
        Dictionary<string, SessionState> Sesje { get; }
        IDmsAdapter dmsAdapter { get; set; }
        bool DmsDziala { get; set; }
        string KomunikatDms { get; set; }
        /// <summary>
        /// Id of the version created by the last new-document upload in PlikDms, which sets it
        /// after the file is stored.
        /// </summary>
        int DmsNoweIdDokumentu { get; set; }
        WSBase.PoprzedniaGetLista KontaktyPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista SprawyPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista CzynnosciPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista DokumentyPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista KalendarzPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista KosztyPoprzedniaGetLista { get; }
        WSBase.PoprzedniaGetLista FinansePoprzedniaGetLista { get; }
    }
}
