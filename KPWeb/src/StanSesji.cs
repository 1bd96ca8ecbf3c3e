/*
 * Implements IStanSesji by keeping every value under a string key through the private indexer, in
 * the ASP.NET session when there is one and in a private dictionary otherwise. Typed properties
 * cast the stored object back and fall back to false, 0 or null when the key is absent or holds
 * another type. The module list states are created on first read and reused afterwards. Sesje is a
 * static dictionary, so every instance in the process shares it.
 */
using System;
using System.Collections.Generic;
using System.Web.SessionState;
using BO;
using ELDETEC.KPWeb.WSModule.Adapters;
using WSModule;

namespace KPWeb
{
    /// <summary>
    /// Stan sesji trzymany w sesji ASP.NET, a bez kontekstu HTTP (testy) w pamięci obiektu.
    /// </summary>
    public class StanSesji : IStanSesji
    {
        /// <summary>
        /// Static, so one dictionary serves the whole application domain and every StanSesji
        /// instance.
        /// </summary>
        private static readonly Dictionary<string, SessionState> sesje = new Dictionary<string, SessionState>();
        private readonly HttpSessionState sesja;
        /// <summary>
        /// Used only when sesja is null; it lives as long as this object, so a new StanSesji
        /// without a session starts empty.
        /// </summary>
        private readonly Dictionary<string, object> pamiec = new Dictionary<string, object>();
        private readonly string idSesji;

        public StanSesji(HttpSessionState sesja)
        {
            this.sesja = sesja;
            // Without a session a random 32-hex-digit id is generated, so each such instance
            // reports a different SessionID.
            idSesji = sesja != null ? sesja.SessionID : Guid.NewGuid().ToString("N");
        }

        private object this[string klucz]
        {
            get
            {
                // Which store is used is fixed by the constructor's argument; a missing key reads
                // as null in both.
                if (sesja != null)
                    return sesja[klucz];
                return pamiec.TryGetValue(klucz, out var wartosc) ? wartosc : null;
            }
            set
            {
                if (sesja != null)
                    sesja[klucz] = value;
                else
                    pamiec[klucz] = value;
            }
        }

        private WSBase.PoprzedniaGetLista lista(string klucz)
        {
            // Stores a new list state on first use and reads it back, so later calls in the same
            // session get the same object.
            if (this[klucz] == null)
                this[klucz] = new WSBase.PoprzedniaGetLista();
            return (WSBase.PoprzedniaGetLista)this[klucz];
        }

        public bool CzyZalogowany()
        {
            // Both the flag and a User are required; a session flagged as logged in but without a
            // User still throws 80001.
            if (!Zalogowany || User == null)
                throw new BOException("80001");
            return true;
        }

        public bool CzyZalogowanyWSesji() => Zalogowany;

        public string SessionID() => idSesji;

        /// <summary>
        /// as bool? gives null for a missing key, so an unset flag reads as false; DmsDziala and
        /// DmsNoweIdDokumentu fall back the same way to false and 0.
        /// </summary>
        public bool Zalogowany { get => this["Zalogowany"] as bool? ?? false; set => this["Zalogowany"] = value; }
        public string ConnectionString { get => this["ConnectionString"] as string; set => this["ConnectionString"] = value; }
        public BOUser User { get => this["User"] as BOUser; set => this["User"] = value; }
        public BOLicencja Licencja { get => this["Licencja"] as BOLicencja; set => this["Licencja"] = value; }
        public string Baza { get => this["Baza"] as string; set => this["Baza"] = value; }
        public Dictionary<string, SessionState> Sesje => sesje;
        public IDmsAdapter dmsAdapter { get => this["dmsAdapter"] as IDmsAdapter; set => this["dmsAdapter"] = value; }
        public bool DmsDziala { get => this["DmsDziala"] as bool? ?? false; set => this["DmsDziala"] = value; }
        public string KomunikatDms { get => this["KomunikatDms"] as string; set => this["KomunikatDms"] = value; }
        public int DmsNoweIdDokumentu { get => this["DmsNoweIdDokumentu"] as int? ?? 0; set => this["DmsNoweIdDokumentu"] = value; }
        public WSBase.PoprzedniaGetLista KontaktyPoprzedniaGetLista => lista("KontaktyPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista SprawyPoprzedniaGetLista => lista("SprawyPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista CzynnosciPoprzedniaGetLista => lista("CzynnosciPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista DokumentyPoprzedniaGetLista => lista("DokumentyPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista KalendarzPoprzedniaGetLista => lista("KalendarzPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista KosztyPoprzedniaGetLista => lista("KosztyPoprzedniaGetLista");
        public WSBase.PoprzedniaGetLista FinansePoprzedniaGetLista => lista("FinansePoprzedniaGetLista");
    }
}
