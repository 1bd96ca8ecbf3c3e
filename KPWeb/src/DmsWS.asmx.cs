/*
 * Exposes an ASP.NET ASMX web service whose methods, grouped by name prefix into modules, return
 * DataTables and DataSets to a session-based client. Common_Loguj validates the credentials, the
 * license and the account, fills stanSesji with the connection string, license and user, and
 * registers the HTTP session in stanSesji.Sesje. Most other methods first call
 * stanSesji.CzyZalogowany() and then read that stored state. Module work goes through objects
 * created by wsObjFactory, while these methods assemble the results into tables the client finds
 * by name. Insert methods flatten the client's nested string arrays with tableToDictionary before
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using System.Web.SessionState;
using ELDETEC.KPWeb.WSModule;
using BO;
using DAL;
using WSModule;
using ELDETEC.KPWeb.WSModule.Adapters;
using WSModule.Factories;
using System.IO;
using System.Web.Configuration;
using WSModule.Enums;
using MyExtenders = WSModule.MyExtenders;
using System.Linq;

namespace KPWeb
{
    /// <summary>
    /// Every web method enables session state, so what Common_Loguj stores through stanSesji
    /// (connection string, license, user, and flags such as DmsDziala) is available to later calls
    /// from the same client. Methods guarded by stanSesji.CzyZalogowany() therefore work only after
    /// a successful login in the same session.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class KPWebServices : Base
    {

        /// <summary>
        /// Creates the per-module service objects (WSCzynnosci, WSKontakty, WSDokumentyDms and the
        /// rest), bound to the session state given to the constructor. A new module object is
        /// requested on each use rather than kept in a field. Callers test the results of
        /// CreateWSDokumentyDms and CreateIWSDokumenty for null in several places and then skip the
        /// document part.
        /// </summary>
        private WSObjectFactory wsObjFactory;

        /// <summary>
        /// Do testow manualnych. TYLKO!
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string TestujPlikZKomunikatami()
        {
            // Returns the text reported by BOException.SprawdzPlikZKomunikatami, or the literal OK
            // when that text is null or empty. It needs no login and touches no session state.
            string komunikat = BOException.SprawdzPlikZKomunikatami();
            if (!string.IsNullOrEmpty(komunikat))
            {
                return komunikat;
            }
            return "OK";
        }
        /// <summary>
        /// NLog logger named after this class. Login steps are written at Trace level (one also at
        /// Debug), warnings from session refresh at Warn, and client error reports at Error.
        /// </summary>
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Default constructor, used when the ASMX runtime creates the service. It marks DMS as
        /// working in the inherited session state before building the factory, so DMS paths start
        /// out enabled until Common_GetKonfiguracjeModulow clears the flag on a failure.
        /// </summary>
        public KPWebServices()
        {
            stanSesji.DmsDziala = true;
            wsObjFactory = new WSObjectFactory(this.stanSesji);
        }

        /// <summary>
        /// Injecting constructor. It passes the session state and DMS adapter to Base, installs the
        /// given DMS factory in KpFactories and binds wsObjFactory to the injected session, so
        /// every module object created later shares that state. Unlike the default constructor, it
        /// leaves DmsDziala untouched.
        /// </summary>
        public KPWebServices(IStanSesji stanSesji, IDmsAdapter dmsAdapter, IDmsFactory dmsFactory)
            : base(stanSesji, dmsAdapter)
        {
            // The DMS factory is stored in KpFactories rather than in a field of this object, so
            // code that reads KpFactories.DmsFactory picks up whatever this constructor installed.
            KpFactories.DmsFactory = dmsFactory;

            wsObjFactory = new WSObjectFactory(stanSesji);
        }

        /// <summary>
        /// Abandons the HTTP session registered for the login and drops its entry from
        /// stanSesji.Sesje; when the login has no entry, nothing happens. Common_Loguj calls it
        /// before most rejections, so a rejected login also ends any session already registered
        /// under that login.
        /// </summary>
        private void usunSesje(string user, IStanSesji stanSesji)
        {
            if (stanSesji.Sesje.ContainsKey(user))
            {
                stanSesji.Sesje[user].Abandon();
                stanSesji.Sesje.Remove(user);
            }
        }

        /// <summary>
        /// Metoda do logowania bledow FLEXa
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void Common_ClientLog(
            string name,
            string message,
            string errorId,
            string stackTrace)
        {
            // Writes a client-reported error as one Error-level message, with each field on its
            // own line separated by \n\r. It returns nothing and does not look at the login state.
            logger.Error(String.Format("FLEX BUG\n\rname: {0}\n\rmessage: {1}\n\rerrorId: {2}\n\rstackTrace: {3}\n\r",
                name, message, errorId, stackTrace)
                );
        }

        [WebMethod(EnableSession = true)]
        public int Common_Loguj(string user, string password, string wersja, string nrKpWeb, string clientDate)
        {
            // Any BOException raised inside, including every rejection code below, is logged and
            // rethrown unchanged. Every other exception clears stanSesji.Zalogowany and is wrapped
            // in BOException 80023 with the original as the inner exception. A rejection by
            // BOException does not reset Zalogowany itself.
            try
            {
                // The client sends its local date as a string, parsed with the invariant culture.
                // A malformed value throws FormatException, which reaches the generic catch and
                // becomes code 80023. The parsed value goes to GetInfoDaneLicencyjne and is
                // compared with the database date for RENTAL licenses.
                DateTime clientDateTime = DateTime.Parse(clientDate, System.Globalization.CultureInfo.InvariantCulture);

                // Set only for a RENTAL license whose DateTmp is already past. The login then
                // still succeeds, and the user is made read-only once the user object exists.
                bool ustawKterySkoroWygasalLicTemp = false;

                //Wielkosc liter bez znaczenia
                user = user.ToUpper();

                WSCommon wscommon = new WSCommon();

                // The login was upper-cased just above, so every key in stanSesji.Sesje and every
                // later lookup by login use the upper-case form. WSCommon.Loguj returns a
                // connection string; an empty result means the name or password was rejected and
                // ends in code 80035 at the bottom of the try block.
                logger.Trace("Rozpoczęcie logowania");
                logger.Debug("Rozpoczęcie logowania");

                //Logowanie i ustawienie uzytkownika - tworzenie obiektu uzytkownika
                String _conectionStringZWyniku = wscommon.Loguj(user, password);

                //Jesli wynik logowania jest ok
                if (_conectionStringZWyniku != "")
                {
                    logger.Trace("Wynik != \"\"");

                    //Pierw View jest tworzony a potem wykonywany jest ten kod. 
                    //Dlatego najpier ustawiamy tutaj connectioni string
                    wscommon.SetUpConnectionString(_conectionStringZWyniku);
                    // The number reported by the database must equal the nrKpWeb the client sent
                    // as text. Example: a client sending 7 against a database returning 12 is
                    // rejected with 80050, whose message carries both numbers, database value
                    // first.
                    int nrKpWebDb = wscommon.GetNrKpWeb();
                    logger.Trace("Nr kp web z bazy: " + nrKpWebDb);
                    //Sprawdzanie nrKpWeb
                    if (!nrKpWeb.Equals(nrKpWebDb.ToString()))
                    {
                        usunSesje(user, stanSesji);
                        throw new BOException("80050", nrKpWebDb + ", " + nrKpWeb);
                    }

                    //Pobieranie danych licencyjnych
                    logger.Trace("Pobieranie danych licencyjnych");
                    // The connection string is stored in the session before CzyKlient and all
                    // later checks, which read it back from stanSesji.
                    stanSesji.ConnectionString = _conectionStringZWyniku;

                    // czyKlient splits the rest of the flow. Client logins skip the active,
                    // blocked and password-change checks and are counted against UsersCountWWW;
                    // other logins are counted against UsersCountWeb.
                    bool czyKlient = wscommon.CzyKlient(stanSesji.ConnectionString, user);

                    try
                    {
                        // A COMException while reading the license data becomes BOException 80068.
                        // Other exceptions fall through to the outer handler and become 80023.
                        stanSesji.Licencja = wscommon.GetInfoDaneLicencyjne(user, password, czyKlient, clientDateTime);
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        throw new BOException("80068", ex);
                    }

                    //Sprawdzanie czasu licencji
                    if (stanSesji.Licencja.LicType.Equals("CZAS"))
                    {
                        logger.Trace("Licencja czasowa");
                        // For a CZAS license, the login fails with 80062 when DateTmp, parsed with
                        // the server's current culture, is earlier than DataLicencjiKp.
                        if (DateTime.Parse(stanSesji.Licencja.DateTmp) < stanSesji.Licencja.DataLicencjiKp)
                        {
                            logger.Trace("Usuwa sesje");
                            usunSesje(user, stanSesji);
                            throw new BOException("80062");
                        }
                    }

                    //Sprawdzanie licencji dem
                    if (stanSesji.Licencja.LicType.Equals("DEMO"))
                    {
                        logger.Trace("Licencja demo");
                        // For a DEMO license, DateTmp is compared with the database's current date
                        // rather than the client's clock, and an earlier DateTmp fails with 80063.
                        if (DateTime.Parse(stanSesji.Licencja.DateTmp) < WSCommon.GetCurrentDbDate(stanSesji.ConnectionString, null))
                        {
                            logger.Trace("Usuwa sesje");
                            usunSesje(user, stanSesji);
                            throw new BOException("80063");
                        }
                    }

                    if (stanSesji.Licencja.LicType.Equals("RENTAL"))
                    {
                        logger.Trace("Licencja rental");
                        // For RENTAL, the reference time is the later of the database date and the
                        // client date, so a client clock set back does not delay expiry. Example:
                        // the database says day 10, the client says day 12, and DateTmp is day 11.
                        // The reference is day 12, so the user logs in read-only instead of being
                        // refused.
                        DateTime serverDateTime = WSCommon.GetCurrentDbDate(stanSesji.ConnectionString, null);

                        if (serverDateTime < clientDateTime)
                            serverDateTime = clientDateTime;


                        if (DateTime.Parse(stanSesji.Licencja.DateTmp) < (serverDateTime))
                        {

                            ustawKterySkoroWygasalLicTemp = true;
                        }
                    }

                    // The WWW flag is required for every license type. Without it the login fails
                    // with 80045, even when the date checks passed.
                    if (!stanSesji.Licencja.WWW)
                    {
                        logger.Trace("Nie licencja www. Usuwa sesje");
                        usunSesje(user, stanSesji);
                        throw new BOException("80045");
                    }

                    //Sprawdzanie czy jest zarejestrowany klient w licencji
                    if (czyKlient && stanSesji.Licencja.UsersCountWWW == 0)
                    {
                        // A client login needs at least one web access in UsersCountWWW; zero
                        // rejects it with 80064.
                        logger.Trace("Nie licencja www. Usuwa sesje");
                        usunSesje(user, stanSesji);
                        throw new BOException("80064");
                    }

                    //Sprawdza czy uzytkownik jest aktywny
                    if (!czyKlient)
                    {
                        // These three account checks run only for non-client users, in this order:
                        // inactive (80066), blocked (80069), password change required (80070). The
                        // first failing check ends the login.
                        if (!wscommon.CzyUzytkownikAktywny(user))
                        {
                            logger.Trace("Użytkownik nie jest aktywny");
                            usunSesje(user, stanSesji);
                            throw new BOException("80066");
                        }
                    }

                    //Sprawdzenie czy uzytkownik jest zablokowany
                    if (!czyKlient)
                    {
                        if (wscommon.CzyZablokowanyUzytkownik(user))
                        {
                            logger.Trace("Użytkownik jest zablokowany");
                            usunSesje(user, stanSesji);
                            throw new BOException("80069");
                        }
                    }

                    //sprawdzenie czy uzytkownik musi zmienic haslo
                    if (!czyKlient)
                    {
                        if (wscommon.CzyUzytownikMusiZmienicHaslo(user))
                        {
                            logger.Trace("Użytkownik musi zmienić hasło.");
                            usunSesje(user, stanSesji);
                            throw new BOException("80070");
                        }
                    }

                    // Becomes true when this login replaces a session of the same login held in
                    // stanSesji.Sesje. In that case the database login record is left in place and
                    // ZalogujUzytkownika is skipped further down.
                    bool zalogowanyTenSam = false;

                    // This connection serves only the already-logged-in check and is disposed
                    // before the license counting below.
                    using (ConnectionProvider connection = new ConnectionProvider(stanSesji.ConnectionString, null))
                    {
                        //Sprawdzanie czy ktos inny juz nie jest zalogowany webowo
                        if (wscommon.CzyZalogownyUzytkownik(user, stanSesji.ConnectionString, connection))
                        {
                            //Jeżeli ktos inny uz jest zalogowany to wyloguj go.                            
                            logger.Trace("Ten użytkownik jest już zalogowany webowo.");

                            // A web login recorded in the database whose login is also present in
                            // Sesje is replaced: the old session is abandoned and removed. If
                            // Sesje has no entry for the login, the new attempt fails with 80036
                            // instead.
                            if (stanSesji.Sesje.ContainsKey(user))
                            {
                                logger.Trace("Usuwa sesje tego drugiego użytkownika.");
                                //Usuwam z sesji
                                stanSesji.Sesje[user].Abandon();
                                stanSesji.Sesje.Remove(user);

                                zalogowanyTenSam = true;
                            }
                            else
                            {
                                throw new BOException("80036"); //"Ten użytkownik jest już zalogowany przez przeglądarkę.
                            }
                        }
                    }


                    if (czyKlient)
                    {//Klient
                        logger.Trace("Jest klientem");
                        // The counting methods receive the license limit and the login. Exceeding
                        // the limit ends in 80065 for clients and 80037 for other users, each
                        // after removing the login's session.
                        if (!wscommon.CzyDobraLiczbaKlientow(stanSesji.Licencja.UsersCountWWW, user))
                        {
                            logger.Trace("Liczba klientow została przekroczona. Usuwa sesje. Liczba dostepow webowych: " + stanSesji.Licencja.UsersCountWWW);
                            usunSesje(user, stanSesji);
                            throw new BOException("80065"); //"Zalogować wielokrotnie może tyle klientów ile wynika z zakupionej licencji."
                        }
                    }
                    else
                    {//Użytkownik
                        logger.Trace("Nie jest klientem.");
                        if (!wscommon.CzyDobraLiczbaUzytkownikow(stanSesji.Licencja.UsersCountWeb, user))
                        {
                            logger.Trace("Liczba użytkowników została przekroczona. Usuwa sesje. Liczba dostepów webowych: " + stanSesji.Licencja.UsersCountWeb);
                            usunSesje(user, stanSesji);
                            throw new BOException("80037"); //"Zalogować wielokrotnie może tyle użytkowników ile wynika z zakupionej licencji."
                        }
                    }


                    // StworzUzytkownika builds the session user from the login, the password and
                    // the license loaded above. The alerts flag is then read separately and stored
                    // on that user.
                    logger.Trace("Wszystko ok, tworzy użytkownika.");
                    //Stworzenie ojbektu uzytkownika
                    stanSesji.User = wscommon.StworzUzytkownika(user, password, stanSesji.Licencja);
                    stanSesji.User.AreAlertsEnabled = wscommon.GetAreAlertsEnabled();

                    // The client status found by CzyKlient must agree with the one on the created
                    // user object; a client login whose user object is not a client fails with
                    // 80071. This runs before Zalogowany is set, so the session is not marked
                    // logged in.
                    if (czyKlient && !stanSesji.User.JestKlientem)
                        throw new BOException("80071");

                    if (ustawKterySkoroWygasalLicTemp)
                    {
                        // MakeReadOnly needs an existing user object, which is why the RENTAL
                        // result was only kept in a flag until now.
                        stanSesji.User.MakeReadOnly();
                    }

                    //Po stworzenu uzytkownika ustawia zalogowany na tuw ze jest zalogowny
                    stanSesji.Zalogowany = true;

                    // HttpSessionState.Timeout is measured in minutes, so the session ends after
                    // three idle minutes unless the client keeps calling session-enabled methods.
                    this.Session.Timeout = 3;

                    if ((stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMS) || (stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMSpro))
                    {
                        // A DMS adapter is built only for DMS and DMSpro keys, bound to the
                        // connection string and the freshly created user. Other key types keep
                        // whatever adapter the session already had.
                        stanSesji.dmsAdapter = new WSModule.Adapters.DmsAdapter(stanSesji.ConnectionString, stanSesji.User);
                    }

                    logger.Trace("Loguje uzytkownika.");
                    //Logowanie uzytkonika
                    if (!zalogowanyTenSam)
                    {
                        // The database login record is written only for a fresh login; a replaced
                        // session already has one.
                        wscommon.ZalogujUzytkownika(user);
                    }

                    //Czysczenie sesji przed zalogowaniem
                    if (stanSesji.Sesje.ContainsKey(user))
                    {
                        // Dictionary.Add throws on an existing key, so any entry still registered
                        // for the login is removed first.
                        logger.Trace("Usuwa użytownika z sesji.");
                        stanSesji.Sesje.Remove(user);
                    }
                    logger.Trace("Dodaje użytkownika do sesji.");
                    // The new SessionState wraps this request's HTTP session and receives the
                    // connection string, user and Baza, which later code reads through
                    // Sesje[login], for example the copied-document extension.
                    stanSesji.Sesje.Add(user, new SessionState(this.Session));
                    stanSesji.Sesje[user].ConnectionString = stanSesji.ConnectionString;
                    stanSesji.Sesje[user].User = stanSesji.User;
                    stanSesji.Sesje[user].Baza = stanSesji.Baza;

                    // DMS search state from an earlier session is cleared only when a DMS module
                    // object can be created.
                    WSDokumentyDms wsDokDms = this.wsObjFactory.CreateWSDokumentyDms();
                    if (wsDokDms != null)
                    {
                        wsDokDms.ClearDmsSearchTable();
                    }


                    logger.Trace("Wszystko ok, użytkownik zalogowany.");
                    // Success returns 1; every failure leaves by exception.
                    return 1;
                }

                logger.Trace("Wynik logowania jest pusty. Niepoprawne hasło lub nazwa uzytkownika.");
                // Reached only when Loguj returned an empty connection string.
                throw new BOException("80035");
            }
            catch (BOException ex)
            {
                logger.TraceException("Błąd bo podczas logowania", ex);
                throw ex;
            }
            catch (Exception ex)
            {
                stanSesji.Zalogowany = false;
                logger.TraceException("Błąd podczas logowania", ex);
                throw new BOException("80023", ex);
            }
        }

        /// <summary>
        /// Logs out only when the HTTP session holds a User entry. The database login record is
        /// cleared through WylogujUzytkownika, DMS state is closed when a DMS module exists, and
        /// the registered session is abandoned and removed from Sesje under the user's login. That
        /// login must be present in Sesje, as Common_Loguj left it.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public int Common_Wyloguj()
        {
            WSModule.WSCommon _wscommon = new WSModule.WSCommon();
            if (this.Session["User"] != null)
            {
                //Usuwanie pomocniczej tabeli dla dmsa
                _wscommon.WylogujUzytkownika(stanSesji.User.Login, stanSesji.ConnectionString);
                WSDokumentyDms wsDokumentyDms = this.wsObjFactory.CreateWSDokumentyDms();
                if (wsDokumentyDms != null)
                {
                    wsDokumentyDms.Wyloguj();
                }

                string login = stanSesji.User.Login;
                stanSesji.Sesje[login].Abandon();
                stanSesji.Sesje.Remove(login);
            }
            // Zalogowany is cleared and 1 returned whether or not a user was found.
            stanSesji.Zalogowany = false;
            return 1;
        }

        /// <summary>
        /// Sprawdza czy sesja Flex'a jest ustawiona i wywołuje wnętrze metody.
        /// </summary>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public bool Common_CzyZalogowany()
        {
            // Turns the login guard into a yes/no answer: a normal return means logged in, and any
            // exception means not logged in.
            try
            {
                stanSesji.CzyZalogowany();
                return true;
            }
            catch
            {
                return false;
            }
        }

        [WebMethod(EnableSession = true)]
        public DataTable Common_GetWaluty()
        {
            // Login guard. When the session is not logged in, the exception from CzyZalogowany
            // leaves this method before any data is read; Common_CzyZalogowany relies on the same
            // behaviour.
            stanSesji.CzyZalogowany();
            // A new WSCommon is created on each call with the session's connection string and
            // user; nothing is kept between calls.
            return new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetWaluty();
        }

        [WebMethod(EnableSession = true)]
        public string Common_GetWersja()
        {
            stanSesji.CzyZalogowany();
            return new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetWersja();
        }

        [WebMethod(Description = "Pobiera liste pracowników (zwanych także osobami wprowadzającymi).", EnableSession = true)]
        public DataTable Common_GetPracownicy()
        {
            stanSesji.CzyZalogowany();
            // False as the second argument gives the full staff list; the search forms instead
            // pass the result of GetUkryjNieaktywneWSzukaju.
            return new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetPracownicy(stanSesji.User, false);
        }

        [WebMethod(EnableSession = true)]
        public DataTable Common_GetDaneLicencyjne()
        {
            stanSesji.CzyZalogowany();
            // Returns the license table cached at login, not a fresh read from the license source.
            return stanSesji.Licencja.TabelaDanych;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Common_GetKonfiguracja()
        {
            // Works without a login. The configuration table is read, a CZY_ZALOGOWANY column is
            // added and its value is written to the first row, which must exist. The && evaluates
            // CzyZalogowany only when CzyZalogowanyWSesji already returned true, and AcceptChanges
            // marks the added value as unchanged before the table is returned.
            DataTable _konfiguracja = new WSModule.WSCommon().GetKonfiguracja();
            _konfiguracja.Columns.Add("CZY_ZALOGOWANY", typeof(bool));
            _konfiguracja.Rows[0]["CZY_ZALOGOWANY"] = stanSesji.CzyZalogowanyWSesji() && stanSesji.CzyZalogowany();
            _konfiguracja.AcceptChanges();
            return _konfiguracja;
        }

        [WebMethod(EnableSession = true)]
        public Boolean Common_OdswiezSesje()
        {
            WSCommon wscommon = new WSCommon();
            try
            {
                logger.Trace("Odświeżanie sesji");
                // Refreshes the session record through WSCommon, using the login and connection
                // string kept in stanSesji. Any failure is logged as a warning and rethrown to the
                // client.
                return wscommon.OdswiezSesje(this.stanSesji.User.Login, stanSesji.ConnectionString);
            }
            catch (Exception ex)
            {
                logger.WarnException("Błąd w czasie odświeżania sesji", ex);
                throw ex;
            }
        }

        [WebMethod(EnableSession = true)]
        public string Common_GetData()
        {
            stanSesji.CzyZalogowany();
            // Returns the value of WSCommon.GetData for the session connection; the Reset methods
            // use the same call to prefill entry dates.
            return new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetData(stanSesji.ConnectionString);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Common_GetKonfiguracjeModulow()
        {
            stanSesji.CzyZalogowany();

            // This WSCommon gets an empty third argument instead of the "1" used by the other
            // Common methods. It serves CzyBazaSadowDziala and GetOknoPoczatkowe below.
            var wsCommon = new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "");
            var results = new DataSet();

            // DMS and DMSpro licenses report the DMS module configuration and never the old
            // Dokumenty one. Any failure inside becomes a one-row BladDmsa table and clears
            // DmsDziala instead of failing the whole call.
            if (stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMS || stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMSpro)
            {
                var BladDmsa = new DataTable("BladDmsa");
                BladDmsa.Columns.Add("komunikat", typeof(String));
                // DmsDziala is set back to true on each call, so a DMS failure from an earlier
                // call does not persist once the module works again.
                stanSesji.DmsDziala = true;

                try
                {
                    // A null DMS object counts as a failure, and stanSesji.KomunikatDms is copied
                    // into the komunikat row. Otherwise a second DMS object is created to read the
                    // configuration table.
                    var wsDokDms = this.wsObjFactory.CreateWSDokumentyDms();

                    if (wsDokDms == null)
                    {
                        stanSesji.DmsDziala = false;

                        DataRow row = BladDmsa.NewRow();
                        row["komunikat"] = stanSesji.KomunikatDms;
                        BladDmsa.Rows.Add(row);
                        results.Tables.Add(BladDmsa); ;
                    }
                    else results.Tables.Add(wsObjFactory.CreateWSDokumentyDms().GetKonfiguracja());
                }
                catch (BOException ex)
                {
                    // A BOException contributes its Klient text and any other exception its
                    // Message. Either way the client receives BladDmsa in place of the DMS
                    // configuration table.
                    stanSesji.DmsDziala = false;

                    DataRow row = BladDmsa.NewRow();
                    row["komunikat"] = ex.Klient;
                    BladDmsa.Rows.Add(row);
                    results.Tables.Add(BladDmsa);
                }
                catch (Exception ex)
                {
                    stanSesji.DmsDziala = false;

                    DataRow row = BladDmsa.NewRow();
                    row["komunikat"] = ex.Message;
                    BladDmsa.Rows.Add(row);
                    results.Tables.Add(BladDmsa);
                }
            }
            else results.Tables.Add(wsObjFactory.CreateWSDokumenty().GetKonfiguracja());


            // The other module configurations follow the document one in a fixed order, then the
            // cached license table. DataSet table names must be unique, so each module's
            // configuration table has to carry a name of its own.
            results.Tables.Add(wsObjFactory.CreateWSKontakty().GetKonfiguracja());
            results.Tables.Add(wsObjFactory.CreateWSSprawy().GetKonfiguracja());
            results.Tables.Add(wsObjFactory.CreateWSCzynnosci().GetKonfiguracja());
            results.Tables.Add(wsObjFactory.CreateWSKoszty().GetKonfiguracja());
            results.Tables.Add(wsObjFactory.CreateWSKalendarz().GetKonfiguracja());
            results.Tables.Add(wsObjFactory.CreateWSZadania().GetKonfiguracja());
            results.Tables.Add(stanSesji.Licencja.TabelaDanych);

            ////////// PARAMETRY //////////
            var ustawienia = new DataTable("Common.Ustawienia");
            // Common.Ustawienia carries one row of user settings, rights and lookup ids. Columns
            // are declared first, then the single row is added and filled by column name, so a new
            // setting needs both a column here and an assignment below. FULL_TEXT_SEARCH_PHRASE is
            // added without a type and so becomes a string column.
            ustawienia.Columns.Add("FILTRY", typeof(int));
            ustawienia.Columns.Add("SZ_DOK_SPR_ZAKONCZONA", typeof(string));
            ustawienia.Columns.Add("SZ_DOK_WPROWADZAJACY", typeof(string));
            ustawienia.Columns.Add("SZ_DOK_DMS_STATUS", typeof(string));
            ustawienia.Columns.Add("CZY_ZALOGOWANY", typeof(bool));
            ustawienia.Columns.Add("CZY_BAZA_SADOW_DZIALA", typeof(bool));
            ustawienia.Columns.Add("UWAGI_NA_GRIDACH", typeof(bool));
            ustawienia.Columns.Add("SYGNATURA_SAD_NA_GRIDACH", typeof(bool));
            ustawienia.Columns.Add("PR_ADMIN", typeof(int));
            ustawienia.Columns.Add("PR_ANALITYKA", typeof(int));
            ustawienia.Columns.Add("PR_BIBLIOTEKA", typeof(int));
            ustawienia.Columns.Add("PR_CZYN_GRUPY", typeof(int));
            ustawienia.Columns.Add("PR_DOK_GRUPY", typeof(int));
            ustawienia.Columns.Add("PR_CZYNNOSCI", typeof(int));
            ustawienia.Columns.Add("PR_DOKUMENTY", typeof(int));
            ustawienia.Columns.Add("PR_FAKTUROWANIE", typeof(int));
            ustawienia.Columns.Add("PR_FINANSE", typeof(int));
            ustawienia.Columns.Add("PR_FIRMY", typeof(int));
            ustawienia.Columns.Add("PR_KALENDARZ", typeof(int));
            ustawienia.Columns.Add("PR_KOPIA_ZAPAS", typeof(int));
            ustawienia.Columns.Add("PR_KOSZTY", typeof(int));
            ustawienia.Columns.Add("PR_PARAMETRY", typeof(int));
            ustawienia.Columns.Add("PR_PRACOWNICY", typeof(int));
            ustawienia.Columns.Add("PR_SLOWNIKI", typeof(int));
            ustawienia.Columns.Add("PR_SPRAWY", typeof(int));
            ustawienia.Columns.Add("PR_ZADANIA", typeof(int));
            ustawienia.Columns.Add("ID_FIRMY_NIEPRZYPISANEJ", typeof(int));
            ustawienia.Columns.Add("ID_SPRAWY_NIEPRZYPISANEJ", typeof(int));
            ustawienia.Columns.Add("PR_DOKUMENTY_POBIERZ", typeof(int));
            ustawienia.Columns.Add("ZATWIERDZANIE_CZYNNOSCI", typeof(int));
            ustawienia.Columns.Add("EDYT_CZAS_TWORCA", typeof(int));
            ustawienia.Columns.Add("FULL_TEXT_SEARCH_PHRASE");
            //USTAWIENIA SZUKAJ
            ustawienia.Columns.Add("SZUKAJ_KONTAKTY", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_SPRAWY", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_CZYNNOSCI", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_DOKUMENTY", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_DMS", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_TERMINY", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_FINANSE", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_KOSZTY", typeof(string));
            ustawienia.Columns.Add("SZUKAJ_ZADANIA", typeof(string));
            ustawienia.Columns.Add("OKNO", typeof(int));

            DataRow ustawienieRow = ustawienia.NewRow();
            // The row is attached before it is filled, so every following assignment goes through
            // Rows[0].
            ustawienia.Rows.Add(ustawienieRow);

            ustawienia.Rows[0]["FILTRY"] = stanSesji.User.Filtry;
            // Nullable settings are written as text when they have a value and as null otherwise;
            // DataRow stores that null as DBNull.
            ustawienia.Rows[0]["SZ_DOK_SPR_ZAKONCZONA"] = stanSesji.User.SzDokSprZakonczona.HasValue ? stanSesji.User.SzDokSprZakonczona.Value.ToString() : null;
            ustawienia.Rows[0]["SZ_DOK_WPROWADZAJACY"] = stanSesji.User.SzDokWprowadzajacy;
            ustawienia.Rows[0]["SZ_DOK_DMS_STATUS"] = stanSesji.User.SzDokDmsStatus.HasValue ? stanSesji.User.SzDokDmsStatus.Value.ToString() : null;
            // CZY_ZALOGOWANY reuses the web method Common_CzyZalogowany, which calls the same
            // guard that opened this method.
            ustawienia.Rows[0]["CZY_ZALOGOWANY"] = Common_CzyZalogowany();
            ustawienia.Rows[0]["CZY_BAZA_SADOW_DZIALA"] = wsCommon.CzyBazaSadowDziala();
            ustawienia.Rows[0]["UWAGI_NA_GRIDACH"] = stanSesji.User.UwagiNaGridach;
            ustawienia.Rows[0]["SYGNATURA_SAD_NA_GRIDACH"] = stanSesji.User.SygnaturaSadNaGridach;

            // Each PR_ value copies one module right of the session user. The same rights decide
            // elsewhere in this class whether a Reset method may run; those methods require 2, or
            // at least 2 for Czynnosci.
            ustawienia.Rows[0]["PR_ADMIN"] = stanSesji.User.PrAdmin;
            ustawienia.Rows[0]["PR_ANALITYKA"] = stanSesji.User.PrAnalityka;
            ustawienia.Rows[0]["PR_BIBLIOTEKA"] = stanSesji.User.PrBiblioteka;
            ustawienia.Rows[0]["PR_CZYN_GRUPY"] = stanSesji.User.PrCzynGrupy;
            ustawienia.Rows[0]["PR_CZYNNOSCI"] = stanSesji.User.PrCzynnosci;
            ustawienia.Rows[0]["PR_DOKUMENTY"] = stanSesji.User.PrDokumenty;
            ustawienia.Rows[0]["PR_DOK_GRUPY"] = stanSesji.User.PrDokGrupy;
            ustawienia.Rows[0]["PR_FAKTUROWANIE"] = stanSesji.User.PrFakturowanie;
            // PR_FINANSE takes PrFakturowanie for client users and is 0 for everyone else.
            ustawienia.Rows[0]["PR_FINANSE"] = stanSesji.User.JestKlientem ? stanSesji.User.PrFakturowanie : 0;
            ustawienia.Rows[0]["PR_FIRMY"] = stanSesji.User.PrFirmy;
            ustawienia.Rows[0]["PR_KALENDARZ"] = stanSesji.User.PrKalendarz;
            ustawienia.Rows[0]["PR_KOSZTY"] = stanSesji.User.PrKoszty;
            ustawienia.Rows[0]["PR_PARAMETRY"] = stanSesji.User.PrParametry;
            ustawienia.Rows[0]["PR_PRACOWNICY"] = stanSesji.User.PrPracownicy;
            ustawienia.Rows[0]["PR_SLOWNIKI"] = stanSesji.User.PrSlowniki;
            ustawienia.Rows[0]["PR_SPRAWY"] = stanSesji.User.PrSprawy;
            ustawienia.Rows[0]["PR_ZADANIA"] = stanSesji.User.PrZadania;
            ustawienia.Rows[0]["PR_DOKUMENTY_POBIERZ"] = stanSesji.User.PrDokumentyPobierz;

            // Each of these four values comes from its own new WSCommon built with the session's
            // connection string and user.
            ustawienia.Rows[0]["ZATWIERDZANIE_CZYNNOSCI"] = new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetZatwierdzanieCzynnosci();
            ustawienia.Rows[0]["EDYT_CZAS_TWORCA"] = new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetEdycjaCzasTworca();

            ustawienia.Rows[0]["ID_FIRMY_NIEPRZYPISANEJ"] = new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetIdFirmyNieprzypisanej();
            ustawienia.Rows[0]["ID_SPRAWY_NIEPRZYPISANEJ"] = new WSModule.WSCommon(stanSesji.ConnectionString, stanSesji.User, "1").GetIdSprawyNieprzypisanej();

            // The current full-text phrase is kept on the session user, so the client can restore
            // it after reloading the configuration.
            ustawienia.Rows[0]["FULL_TEXT_SEARCH_PHRASE"] = stanSesji.User.FullTextSearchFilterCurrentPhrase;

            //USTAWIENIA SZUKAJ
            ustawienia.Rows[0]["SZUKAJ_KONTAKTY"] = wsObjFactory.CreateWSKontakty().GetUstawienieSzukaja();
            ustawienia.Rows[0]["SZUKAJ_SPRAWY"] = wsObjFactory.CreateWSSprawy().GetUstawienieSzukaja();
            ustawienia.Rows[0]["SZUKAJ_CZYNNOSCI"] = wsObjFactory.CreateWSCzynnosci().GetUstawienieSzukaja();
            // Only one document search setting is filled: SZUKAJ_DMS when a DMS module object
            // exists, otherwise SZUKAJ_DOKUMENTY when the old module exists. The column not filled
            // stays DBNull.
            var wsDokumentyOld = wsObjFactory.CreateWSDokumenty();
            var wsDokumentyDms = wsObjFactory.CreateWSDokumentyDms();
            if (wsDokumentyDms != null)
            {
                ustawienia.Rows[0]["SZUKAJ_DMS"] = wsDokumentyDms.GetUstawienieSzukaja();
            }
            else if (wsDokumentyOld != null)
            {
                ustawienia.Rows[0]["SZUKAJ_DOKUMENTY"] = wsDokumentyOld.GetUstawienieSzukaja();
            }
            // The remaining search settings come from their modules, including Finanse, whose
            // object comes from CreateFinanse rather than a WS-prefixed creator.
            ustawienia.Rows[0]["SZUKAJ_TERMINY"] = wsObjFactory.CreateWSKalendarz().GetUstawienieSzukaja();
            ustawienia.Rows[0]["SZUKAJ_FINANSE"] = wsObjFactory.CreateFinanse().GetUstawienieSzukaja();
            ustawienia.Rows[0]["SZUKAJ_KOSZTY"] = wsObjFactory.CreateWSKoszty().GetUstawienieSzukaja();
            ustawienia.Rows[0]["SZUKAJ_ZADANIA"] = wsObjFactory.CreateWSZadania().GetUstawienieSzukaja();
            ustawienia.Rows[0]["OKNO"] = wsCommon.GetOknoPoczatkowe();

            results.Tables.Add(ustawienia);

            // Common.FirmyKlienta lists the Id and Name of each company in
            // stanSesji.User.FirmyKlienta. An empty collection yields an empty table, not a
            // missing one.
            var firmyKlienta = new DataTable("Common.FirmyKlienta");
            firmyKlienta.Columns.Add("Id", typeof(int));
            firmyKlienta.Columns.Add("Nazwa", typeof(string));

            // Values are written by column position, so Id must stay first and Nama second in the
            // column list above.
            foreach (BOCompany company in stanSesji.User.FirmyKlienta)
            {
                DataRow row = firmyKlienta.NewRow();
                row.BeginEdit();
                row[0] = company.Id;
                row[1] = company.Name;
                row.EndEdit();
                firmyKlienta.Rows.Add(row);
            }
            results.Tables.Add(firmyKlienta);

            // AcceptChanges on the DataSet marks every row of every table as unchanged before the
            // set is returned.
            results.AcceptChanges();
            return results;
        }

        [WebMethod(Description = "Zwraca czynnosci sprawy.", EnableSession = true)]
        public DataTable Czynnosci_GetCzynnosci(int id)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSCzynnosci().GetCzynnosci(id);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetLista2(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int fakturowanie, int poczta, string os_wykonujaca, string grupa, string data_wykonania_od, string data_wykonania_do, string kategoria,
            string opis_wykonania, string nazwa_odbiorcy, string wysylka, string numer_wewnetrzny, string numer_porzadkowy, string numer_poleconego,
            int zatwierdzone, bool pierwszeWejscie, int obciazac)
        {
            // Czynnosci_GetLista2 and Czynnosci_GetLista forward the same arguments to
            // WSCzynnosci.GetLista. The id arrays become lists, and
            // stanSesji.CzynnosciPoprzedniaGetLista is the session list state passed along.
            // GetLista takes obciazac before pierwszeWejscie, the reverse of the web signature.
            this.stanSesji.CzyZalogowany();
            WSCzynnosci cz = this.wsObjFactory.CreateWSCzynnosci();
            List<int> listaSpraw = idSpraw.ToList();

            List<int> idFirmList = idFirm.ToList();

            return cz.GetLista(
                        id,
                        idFirmList,
                        listaSpraw,
                        nrStrony,
                        iloscNaStronie,
                        poleSortowania,
                        rosnaco,

                        fakturowanie,
                        poczta,
                        os_wykonujaca,
                        grupa,
                        data_wykonania_od,
                        data_wykonania_do,
                        kategoria,
                        opis_wykonania,
                        nazwa_odbiorcy,
                        wysylka,
                        numer_wewnetrzny,
                        numer_porzadkowy,
                        numer_poleconego,
                        zatwierdzone,
                        stanSesji.CzynnosciPoprzedniaGetLista,
                        obciazac,
                        pierwszeWejscie
                        );
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetLista(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int fakturowanie, int poczta, string os_wykonujaca, string grupa, string data_wykonania_od, string data_wykonania_do, string kategoria,
            string opis_wykonania, string nazwa_odbiorcy, string wysylka, string numer_wewnetrzny, string numer_porzadkowy, string numer_poleconego,
            int zatwierdzone, bool pierwszeWejscie, int obciazac)
        {
            // Same forwarding as Czynnosci_GetLista2, including the session list state and the
            // swapped order of obciazac and pierwszeWejscie.
            this.stanSesji.CzyZalogowany();
            WSCzynnosci cz = this.wsObjFactory.CreateWSCzynnosci();
            List<int> listaSpraw = idSpraw.ToList();

            List<int> idFirmList = idFirm.ToList();

            return cz.GetLista(id, idFirmList, listaSpraw, nrStrony, iloscNaStronie, poleSortowania, rosnaco, fakturowanie, poczta, os_wykonujaca, grupa,
                data_wykonania_od, data_wykonania_do, kategoria, opis_wykonania, nazwa_odbiorcy, wysylka, numer_wewnetrzny, numer_porzadkowy,
                numer_poleconego, zatwierdzone, stanSesji.CzynnosciPoprzedniaGetLista, obciazac, pierwszeWejscie);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetDaneSzczegolowe(int id)
        {
            // Loads everything the detail form of one record needs into a single DataSet: the
            // record with its blocking settings, categories and descriptions, company lists,
            // staff, linked costs, tasks, terms and documents, the court tree and cases.
            this.stanSesji.CzyZalogowany();

            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var wsKoszty = this.wsObjFactory.CreateWSKoszty();
            // CreateIWSDokumenty may yield null here; the documents part is then skipped further
            // down.
            var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // getPrawo returning 0 means no access to this record and raises 20010 before any
                // data is read. The check uses its own connection, which is disposed before the
                // reads below.
                if (wsCzynnosci.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrCzynnosciAdmin
                    , stanSesji.User.PrCzynnosci
                    , "czynnosci", id, connection).Equals(0))
                {
                    throw new BOException("20010"/*"Nie masz praw do dostępu tej czynności."*/);
                }
            }

            var data = new DataSet();

            DataTable czytanie = wsCzynnosci.GetDaneSzczegolowe(id);
            // Two columns are appended to the detail table and filled from GetBlokady; the table
            // must have at least one row because Rows[0] is written.
            czytanie.Columns.Add("CZYNNOSCI_ILOSC_DNI", typeof(System.Int32));
            czytanie.Columns.Add("CZYNNOSCI_BLOKUJ_PRZED_DATA", typeof(System.String));

            // -1 and DateTime.MinValue are the starting values handed to GetBlokady by ref. A date
            // still equal to MinValue afterwards is sent as null, and any other date is formatted
            // with BOKonfiguracja.MaskaDaty().
            int iloscDni = -1;
            DateTime czynnosciBlokujPrzedData = DateTime.MinValue;
            wsCommon.GetBlokady(ref iloscDni, ref czynnosciBlokujPrzedData);

            czytanie.Rows[0]["CZYNNOSCI_ILOSC_DNI"] = iloscDni;
            czytanie.Rows[0]["CZYNNOSCI_BLOKUJ_PRZED_DATA"] = czynnosciBlokujPrzedData == DateTime.MinValue ? null : czynnosciBlokujPrzedData.ToString(BOKonfiguracja.MaskaDaty());

            data.Tables.Add(czytanie);
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            string domyslna = "";

            // The default category is the last row whose DOMYSLNA is true, because the loop never
            // stops at the first match: for rows A (false), B (true), C (true) the result is C.
            // With no flagged row the first category is used, and an empty table leaves the name
            // empty.
            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }

            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();

            // Descriptions are looked up for the chosen default category; IdTabel.czy selects the
            // Czynnosci set, while Kalendarz and Zadania forms pass IdTabel.kal.
            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.czy));
            // The record's company is requested twice. With false as the third argument it becomes
            // the plain company table; with true it is renamed Kontakty.GetWszystkieFirmy, giving
            // it a name distinct from the first one in the DataSet.
            data.Tables.Add(wsKontakty.GetFirmy((int)czytanie.Rows[0]["ID_FIRMY"], true, false));

            DataTable wszystkieFirmy = wsKontakty.GetFirmy((int)czytanie.Rows[0]["ID_FIRMY"], true, true);
            wszystkieFirmy.TableName = "Kontakty.GetWszystkieFirmy";
            data.Tables.Add(wszystkieFirmy);

            // Staff and the staff list for billing are sent as separate tables, both filtered by
            // the session user.
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsCommon.GetPracownicyFak(stanSesji.User));
            data.Tables.Add(wsKoszty.GetKosztyCzynnosci(id));
            data.Tables.Add(wsCzynnosci.GetZadania(id));
            data.Tables.Add(wsCzynnosci.GetTerminy(id));
            // The document module may be absent (null), and an empty documents table is left out,
            // so the client receives a documents table only when there are documents.
            if (wsDokumenty != null)
            {
                DataTable dokumenty = wsDokumenty.GetDokumentyCzynnosci(id);
                if (dokumenty.Rows.Count > 0)
                    data.Tables.Add(dokumenty);
            }

            //drzewko sądów
            int idInstytucji = wsCzynnosci.GetIdSadu(id);
            // The court tree is added only when the record has an institution. The region and
            // level are looked up first and passed to GetInstytucjeWybranegoRegionu with false as
            // the first argument.
            if (idInstytucji != 0)
            {
                int poziomInstytucji;
                int idRegionu = wsCommon.IdRegionuDlaInstytucji(idInstytucji, out poziomInstytucji);
                DataTable drzewko = wsCommon.GetInstytucjeWybranegoRegionu(false, poziomInstytucji, idRegionu);

                data.Tables.Add(drzewko);
            }

            data.Tables.Add(wsCzynnosci.GetSprawy(id, (int)czytanie.Rows[0]["ID_FIRMY"]));
            // Departments are requested even when idInstytucji is 0, so this table is always
            // present.
            data.Tables.Add(wsCommon.GetWydzialyWybranejInstytucji(idInstytucji));
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetListaUczestnikow(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();

            DataSet result = new DataSet();
            WSSprawy wsSprawy = this.wsObjFactory.CreateWSSprawy();

            // Returns one table from GetTabelkiRepertorium with null as the second argument, while
            // other callers pass 0, 1 or 2.
            result.Tables.Add(wsSprawy.GetTabelkiRepertorium(idSprawy, null));


            return result;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetNowaCzynnoscNaPodstawieTerminu(int idTerminu, bool wykonany, bool czyNowaCzynnosc, bool czyPrzeniescDokumenty)
        {
            // Prepares a new Czynnosci record from a Kalendarz term. It can first mark the term as
            // done, and when czyNowaCzynnosc is set it returns company and case lists plus a
            // one-row Czynnosci.GetReset table prefilled from the term. With both flags false, an
            // empty DataSet is returned.
            this.stanSesji.CzyZalogowany();

            DataSet data = new DataSet();

            WSKalendarz wsKalendarz = this.wsObjFactory.CreateWSKalendarz();

            // The connection is opened for the edit check and stays open, in the using block, for
            // the rest of the preparation.
            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Marking as done needs the edit right on the term, checked by czyEdycjaTerminu;
                // without it the whole call fails with 40015 before any table is built.
                if (wykonany)
                {
                    if (wsKalendarz.czyEdycjaTerminu(stanSesji.User, idTerminu, connection))
                    {
                        wsKalendarz.oznaczJakoWykonany(idTerminu);
                    }
                    else
                    {
                        throw new BOException("40015" /*"Nie masz praw do dostępu tego Terminu."*/);
                    }
                }

                if (czyNowaCzynnosc)
                {
                    WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
                    DataTable terminy = wsKalendarz.GetDaneSzczegolowe(idTerminu);
                    // Column order matters: the row below is added by position through Rows.Add,
                    // so its sixteen values must follow these sixteen columns exactly.
                    DataTable czynnosci = new DataTable("Czynnosci.GetReset");
                    czynnosci.Columns.Add("NR_PORZADKOWY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OSOBA_WPROWADZAJACA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WPROWADZENIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("CZY_PRZENIESC_DOKUMENTY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_FIRMY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_SPRAWY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OS_WYKONUJACA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OSOBA_FAK", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WYKONANIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WYKONANIA_CZAS", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("CZAS", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("KATEGORIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OPIS_WYKONANIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_TERMINU", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("CZYNNOSCI_ILOSC_DNI", System.Type.GetType("System.Int32"));
                    czynnosci.Columns.Add("CZYNNOSCI_BLOKUJ_PRZED_DATA", System.Type.GetType("System.String"));

                    // Blocking values start at -1 and DateTime.MinValue and are filled by
                    // GetBlokady. As in the detail method, MinValue is sent as null.
                    int iloscDni = -1;
                    DateTime czynnosciBlokujPrzedData = DateTime.MinValue;
                    wscommon.GetBlokady(ref iloscDni, ref czynnosciBlokujPrzedData);

                    // Start and end are rebuilt by joining each date and hour string with a space
                    // and parsing the result with the current culture. The new record's time of
                    // day and its duration both come from them.
                    DateTime poczatek = DateTime.Parse(string.Format("{0} {1}", terminy.Rows[0]["DATA_OD"].ToString(), terminy.Rows[0]["GODZINA_OD"].ToString()));
                    DateTime koniec = DateTime.Parse(string.Format("{0} {1}", terminy.Rows[0]["DATA_DO"].ToString(), terminy.Rows[0]["GODZINA_DO"].ToString()));

                    // An empty DATA_OD falls back to the date returned by GetData for the session
                    // connection.
                    string dataWyk = (string)terminy.Rows[0]["DATA_OD"];
                    if (dataWyk.Equals(""))
                        dataWyk = wscommon.GetData(stanSesji.ConnectionString);
                    if (((string)terminy.Rows[0]["DATA_WYKONANIA"]).Equals(""))
                        wscommon.GetData(stanSesji.ConnectionString);
                    string czasWykonania = poczatek.ToString("HH:mm");
                    if (czasWykonania.Equals(""))
                        czasWykonania = DateTime.Now.ToString("HH:mm");

                    // The duration becomes decimal hours below: days times 24, plus hours, plus
                    // minutes over 60, with seconds dropped. It is formatted with two decimals in
                    // the current culture. Example: 1 day 2 h 30 min gives 24 + 2 + 0.5 = 26.50.
                    TimeSpan czas = koniec.Subtract(poczatek);

                    WSCzynnosci wsCz = this.wsObjFactory.CreateWSCzynnosci();

                    // A term on the unassigned company is treated as having none (0). The 0 is
                    // then replaced by the first company that has unfinished cases, if there is
                    // one.
                    int idFirmy = (int)terminy.Rows[0]["ID_FIRMY"];

                    //jezeli zdarzylnienapisac to wybiera nieprzypisana firme, ale chyba nie ma takiego scenariusza
                    if (wsCz.GetIdFirmyNieprzypisanej().Equals(idFirmy))
                        idFirmy = 0;

                    WSKontakty wsKont = this.wsObjFactory.CreateWSKontakty();

                    // The list is fetched with the possibly cleared id and sent as it is; the
                    // fallback above takes its first row's ID.
                    DataTable lista = wsKont.GetFirmyZeSprawamiNiezakonczonymi(idFirmy);
                    data.Tables.Add(lista);
                    if (idFirmy.Equals(0))
                        if (lista.Rows.Count > 0)
                            idFirmy = (int)lista.Rows[0]["ID"];

                    // The full company list is renamed Kontakty.GetWszystkieFirmy, as in the
                    // detail method, so the client finds it under the same name.
                    DataTable wszystkieFirmy = wsKont.GetFirmy(idFirmy, true, true);
                    wszystkieFirmy.TableName = "Kontakty.GetWszystkieFirmy";
                    data.Tables.Add(wszystkieFirmy);

                    DataTable sprawy = wsCz.GetSprawy(0, idFirmy);
                    data.Tables.Add(sprawy);


                    // An unassigned case is swapped for the first case of the chosen company. With
                    // no cases, the unassigned id stays.
                    int idSprawy = (int)terminy.Rows[0]["ID_SPRAWY"];

                    //Aby nie rzucało błędami u klienta
                    if (wsCz.GetIdSprawyNieprzypisanej().Equals(idSprawy) && sprawy.Rows.Count > 0)
                        idSprawy = (int)sprawy.Rows[0]["ID"];


                    // CZY_PRZENIESC_DOKUMENTY carries the term id as text when documents are to
                    // move, otherwise 0. Czynnosci_Insert later parses this field and treats any
                    // value above 0 as a request to move documents, taking the source from
                    // ID_TERMINU. Both person columns get the term's OS_WYKONUJACA, and the entry
                    // date comes from GetData.
                    czynnosci.Rows.Add("", stanSesji.User.Login, wscommon.GetData(stanSesji.ConnectionString),
                        czyPrzeniescDokumenty ? idTerminu.ToString() : "0",
                        idFirmy, idSprawy,
                        terminy.Rows[0]["OS_WYKONUJACA"], terminy.Rows[0]["OS_WYKONUJACA"], dataWyk,
                        czasWykonania, (czas.Days * 24 + czas.Hours + ((double)czas.Minutes / 60)).ToString("F2"),
                        terminy.Rows[0]["KATEGORIA"], terminy.Rows[0]["OPIS"], idTerminu.ToString(),
                        iloscDni,
                        czynnosciBlokujPrzedData == DateTime.MinValue ? null : czynnosciBlokujPrzedData.ToString(BOKonfiguracja.MaskaDaty())

                        );

                    data.Tables.Add(czynnosci);
                }
            }

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetNowaCzynnoscNaPodstawieZadania(int idZadania, bool wykonany, bool czyNowaCzynnosc, bool czyPrzeniescDokumenty)
        {
            // Prepares a new Czynnosci record from a Zadania task. It can first mark the task done
            // after the edit check (failure raises 40015), and when czyNowaCzynnosc is set it
            // returns company and case lists and a one-row Czynnosci.GetReset table.
            this.stanSesji.CzyZalogowany();

            DataSet data = new DataSet();

            WSZadania wsZadania = this.wsObjFactory.CreateWSZadania();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                if (wykonany)
                {
                    if (wsZadania.czyEdycjaZadania(stanSesji.User, idZadania, connection))
                    {
                        wsZadania.OznaczJakoWykonane(idZadania);
                    }
                    else
                    {
                        throw new BOException("40015" /*"Nie masz praw do dostępu tego Zadania."*/);
                    }
                }
                if (czyNowaCzynnosc)
                {
                    WSBase wscommon = this.wsObjFactory.CreateWSCommon();
                    WSCzynnosci wsCz = this.wsObjFactory.CreateWSCzynnosci();

                    // The date from GetData serves both as the entry date and as the fallback
                    // execution date when the task has none.
                    string wykonane = wscommon.GetData(stanSesji.ConnectionString);

                    DataTable zadania = wsZadania.GetDaneSzczegolowe(idZadania);

                    int iloscDni = -1;
                    DateTime czynnosciBlokujPrzedData = DateTime.MinValue;
                    wscommon.GetBlokady(ref iloscDni, ref czynnosciBlokujPrzedData);

                    // The cast to string requires DATA_WYKONANIA to hold a string; an empty one is
                    // replaced by the GetData value.
                    string dataWykonania = (string)zadania.Rows[0]["DATA_WYKONANIA"];
                    if (string.IsNullOrEmpty(dataWykonania))
                        dataWykonania = wykonane;

                    // The time is fixed to 00:00 whenever a date exists, rather than taken from
                    // the task.
                    string czasWykonania = dataWykonania == null ? null : "00:00";

                    // Company and case fallbacks work as in
                    // Czynnosci_GetNowaCzynnoscNaPodstawieTerminu: the unassigned company becomes
                    // 0 and then the first company with unfinished cases, and an unassigned case
                    // becomes the first case of that company.
                    int idFirmy = (int)zadania.Rows[0]["ID_FIRMY"];

                    //jezeli zdarzylnienapisac to wybiera nieprzypisana firme, ale chyba nie ma takiego scenariusza
                    if (wsCz.GetIdFirmyNieprzypisanej().Equals(idFirmy))
                        idFirmy = 0;

                    WSKontakty wsKont = this.wsObjFactory.CreateWSKontakty();

                    DataTable lista = wsKont.GetFirmyZeSprawamiNiezakonczonymi(idFirmy);
                    data.Tables.Add(lista);
                    if (idFirmy.Equals(0))
                        if (lista.Rows.Count > 0)
                            idFirmy = (int)lista.Rows[0]["ID"];


                    DataTable wszystkieFirmy = wsKont.GetFirmy(idFirmy, true, true);
                    wszystkieFirmy.TableName = "Kontakty.GetWszystkieFirmy";
                    data.Tables.Add(wszystkieFirmy);

                    DataTable sprawy = wsCz.GetSprawy(0, idFirmy);
                    data.Tables.Add(sprawy);

                    int idSprawy = (int)zadania.Rows[0]["ID_SPRAWY"];

                    //Aby nie rzucało błędami u klienta
                    if (wsCz.GetIdSprawyNieprzypisanej().Equals(idSprawy) && sprawy.Rows.Count > 0)
                        idSprawy = (int)sprawy.Rows[0]["ID"];


                    // This Czynnosci.GetReset has fourteen columns, without CZAS and
                    // CZYNNOSCI_ILOSC_DNI, and has ID_ZADANIA in place of ID_TERMINU; the
                    // positional row below follows this order.
                    DataTable czynnosci = new DataTable("Czynnosci.GetReset");
                    czynnosci.Columns.Add("NR_PORZADKOWY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OSOBA_WPROWADZAJACA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WPROWADZENIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("CZY_PRZENIESC_DOKUMENTY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_FIRMY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_SPRAWY", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OS_WYKONUJACA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OSOBA_FAK", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WYKONANIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("DATA_WYKONANIA_CZAS", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("KATEGORIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("OPIS_WYKONANIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("ID_ZADANIA", System.Type.GetType("System.String"));
                    czynnosci.Columns.Add("CZYNNOSCI_BLOKUJ_PRZED_DATA", System.Type.GetType("System.String"));

                    // The document-move flag is 1 or 0 here. Czynnosci_Insert reads it together
                    // with ID_ZADANIA to move the task's documents to the saved record.
                    czynnosci.Rows.Add("", stanSesji.User.Login, wykonane,
                        czyPrzeniescDokumenty ? "1" : "0",
                        idFirmy, idSprawy, zadania.Rows[0]["OS_WYKONUJACA"], zadania.Rows[0]["OS_WYKONUJACA"], dataWykonania, czasWykonania,
                        zadania.Rows[0]["KATEGORIA"], zadania.Rows[0]["OPIS"], idZadania.ToString(),
                        czynnosciBlokujPrzedData == DateTime.MinValue ? null : czynnosciBlokujPrzedData.ToString(BOKonfiguracja.MaskaDaty())
                        );

                    data.Tables.Add(czynnosci);
                }
            }

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetDaneSzczegoloweReset(int idFirmy, int idZadania, int idTerminu, int idDokumentu, int idKosztu)
        {
            this.stanSesji.CzyZalogowany();

            // Adding needs PrCzynnosci of at least 2; lower values are rejected with 20011 before
            // any data is loaded.
            if (stanSesji.User.PrCzynnosci < 2)
            {
                throw new BOException("20011" /*"Nie masz uprawnien do dodawania czynności."*/);
            }

            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();

            // Companies with unfinished cases (0 passed as id) are loaded first because they
            // decide the preselected company below.
            var lista = wsKontakty.GetFirmyZeSprawamiNiezakonczonymi(0);
            // Czynnosci.GetReset holds one row of defaults: the user's Nazwa as entry person,
            // entry and execution dates from GetData, the server's current time as HH:mm, the
            // blocking values and a null SZABLON. Values are added by position in this column
            // order.
            var czynnosci = new System.Data.DataTable("Czynnosci.GetReset");
            czynnosci.Columns.Add("NR_PORZADKOWY", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("OS_WPISUJACA", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("DATA_WPROWADZENIA", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("DATA_WYKONANIA", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("DATA_WYKONANIA_CZAS", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("CZYNNOSCI_ILOSC_DNI", System.Type.GetType("System.Int32"));
            czynnosci.Columns.Add("CZYNNOSCI_BLOKUJ_PRZED_DATA", System.Type.GetType("System.String"));
            czynnosci.Columns.Add("SZABLON", System.Type.GetType("System.String"));

            var czasWykonania = DateTime.Now.ToString("HH:mm");

            int iloscDni = -1;
            DateTime czynnosciBlokujPrzedData = DateTime.MinValue;
            wsCzynnosci.GetBlokady(ref iloscDni, ref czynnosciBlokujPrzedData);

            czynnosci.Rows.Add("", stanSesji.User.Nazwa, wsCommon.GetData(stanSesji.ConnectionString), wsCommon.GetData(stanSesji.ConnectionString), czasWykonania,
                iloscDni,
                czynnosciBlokujPrzedData == DateTime.MinValue ? null : czynnosciBlokujPrzedData.ToString(BOKonfiguracja.MaskaDaty()),
                null
            );


            // The requested company is kept only when it appears in the list. An id of 0, or one
            // not listed, is replaced by the first listed company; with an empty list, the id
            // stays as given. Example: idFirmy 5 with listed ids 3 and 8 becomes 3.
            bool nieZnalazlemFirmy = true;
            foreach (var row in lista.Rows)
            {
                int id = (int)((System.Data.DataRow)row)["ID"];
                if (id.Equals(idFirmy))
                {
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];


            var data = new DataSet();

            // Categories come from the Czynnosci module; the default category picked from them
            // drives both GetOpisy and GetSzablon.
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            string domyslna = "";

            // Same default rule as in Czynnosci_GetDaneSzczegolowe: the last flagged row wins,
            // otherwise the first row.
            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }

            var wszystkieFirmy = wsKontakty.GetFirmy(idFirmy, true, true);
            wszystkieFirmy.TableName = "Kontakty.GetWszystkieFirmy";
            data.Tables.Add(wszystkieFirmy);
            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();

            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.czy));
            data.Tables.Add(lista);


            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsCommon.GetPracownicyFak(stanSesji.User));

            // The chosen company's own data and its cases are loaded after the fallback, so they
            // always match the preselected company.
            data.Tables.Add(wsKontakty.GetFirmy(idFirmy));
            data.Tables.Add(wsCzynnosci.GetSprawy(0, idFirmy));
            data.Tables.Add(wsCzynnosci.GetSzablon(domyslna));

            // Each optional source record (task, term, cost, document) with an id above 0 adds one
            // table. Tasks and terms are projected to a fixed set of fields and turned into a
            // table by MyExtenders.ToDataTable under the given name; costs and documents use
            // GetSimpleData with the table name passed in.
            if (idZadania > 0)
            {
                var dane = wsObjFactory.CreateWSZadania().GetDaneSzczegolowe(idZadania).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS = p.Field<string>("OPIS"),
                        DATA_OD = p.Field<string>("DATA_OD"),
                        DATA_DO = p.Field<string>("DATA_DO"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        OS_ZLECAJACA = p.Field<string>("OS_ZLECAJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                        STATUS = p.Field<int>("STATUS"),
                        PRIORYTET = p.Field<int>("PRIORYTET"),
                        CZAS = p.Field<double>("CZAS")
                    }
                );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Czynnosci.GetZadania"));
            }

            if (idTerminu > 0)
            {
                var dane = wsObjFactory.CreateWSKalendarz().GetDaneSzczegolowe(idTerminu).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS = p.Field<string>("OPIS"),
                        DATA_OD = p.Field<string>("DATA_OD"),
                        DATA_DO = p.Field<string>("DATA_DO"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                    }
                );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Czynnosci.GetTerminy"));
            }

            if (idKosztu > 0)
            {
                data.Tables.Add(wsObjFactory.CreateWSKoszty().GetSimpleData(idKosztu, "Koszty.GetKosztyCzynnosci"));
            }

            if (idDokumentu > 0)
            {
                data.Tables.Add(wsObjFactory.CreateIWSDokumenty().GetSimpleData(idDokumentu, "Dokumenty.GetDokumentyCzynnosci"));
            }

            // The defaults table is added last, after every optional table.
            data.Tables.Add(czynnosci);

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            WSCzynnosci wsCz = this.wsObjFactory.CreateWSCzynnosci();
            WSKontakty wsKont = this.wsObjFactory.CreateWSKontakty();

            // The search-form lookups are gathered by the DataSet collection initializer, which
            // calls Tables.Add for each table; a table whose name is already in the DataSet makes
            // that Add throw.
            DataSet data = new DataSet
            {
                Tables = 
                {
                    wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju()),
                    wsCz.GetKategorie(),
                    wsCz.GetNumeryPorzadkowe(),
                    wsCz.GetNumeryWewnetrzne(),
                    wsCz.GetNumeryPoleconych(),
                    wsCz.GetSposobyWysylki(),
                    wsCz.GetOdbiorcy(),
                    wsKont.GetGrupy()
                }
            };
            // AcceptChanges marks all rows as unchanged before returning.
            data.AcceptChanges();
            return data;
        }

        /// <summary>
        /// Turns the client's field triples into a name-to-value dictionary. Each dane[i] holds the
        /// name in dane[i][0][0], the value in dane[i][1][0] and an optional .NET type name in
        /// dane[i][2][0]. Missing or empty values become null, values typed System.DateTime are
        /// rewritten from the BOKonfiguracja.MaskaDaty() mask to yyyy-MM-dd, and values typed
        /// System.Double get commas replaced by periods. The input array is changed in place, and a
        /// repeated field name throws from Dictionary.Add.
        /// </summary>
        private Dictionary<string, string> tableToDictionary(string[][][] dane)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            for (int i = 0; i < dane.Length; i++)
            {
                // A null or empty value is replaced by a fresh one-element array whose only
                // element is null, so the Add below stores null for this field and no type
                // conversion is tried.
                if (dane[i][1] == null || string.IsNullOrEmpty(dane[i][1][0]))
                {
                    dane[i][1] = new string[1];
                }
                else if (dane[i][2] != null && dane[i][2][0].Equals(typeof(DateTime).ToString()))
                {
                    // ParseExact with a null provider uses the current culture, and a value not
                    // matching the mask throws FormatException, which leaves the calling web
                    // method.
                    dane[i][1][0] = DateTime.ParseExact(dane[i][1][0], BOKonfiguracja.MaskaDaty(), null).ToString("yyyy-MM-dd");
                }
                else if (dane[i][2] != null && dane[i][2][0].Equals(typeof(double).ToString()))
                {
                    // Example: 12,50 becomes 12.50.
                    dane[i][1][0] = dane[i][1][0].Replace(",", ".");
                }
                dict.Add(dane[i][0][0], dane[i][1][0]);
            }
            return dict;
        }
        /// <summary>
        /// Saves a Czynnosci record. Before the save it reads the document-move flag; after it,
        /// documents may be moved, and when the save reports UDALO_SIE the record's costs, tasks,
        /// terms, documents and details are returned alongside the insert result.
        /// </summary>
        [WebMethod(Description = "Uaktualnia informacje o czynnosci. Jeżeli ID == 0 to dodaje nową sprawę (insert).", EnableSession = true)]
        public DataSet Czynnosci_Insert(bool wymusUpdate, string data, String[][][] dane, String polaSprawaId, String polaNumer, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan, List<int> idDolaczonychTerminow, List<int> idDolaczonychDokumentow)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            // An unparsable data string becomes DateTime.MaxValue, which is what
            // WSCzynnosci.Insert then receives. The other Insert methods convert the string the
            // same way.
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            Dictionary<string, string> dictionary = tableToDictionary(dane);

            // CZY_PRZENIESC_DOKUMENTY must be present and numeric, or the lookup or Int32.Parse
            // throws. A value above 0 lets ID_TERMINU and ID_ZADANIA act as document sources; the
            // preparation methods fill it with a term id or with 1.
            int czyPrzeniescDokumenty = Int32.Parse(dictionary["CZY_PRZENIESC_DOKUMENTY"]);
            int idTerminuZKtoregoSiePrzenosi = 0;
            int idZadaniaZKtoregoSiePrzenosi = 0;

            if (czyPrzeniescDokumenty > 0 && dictionary.ContainsKey("ID_TERMINU"))
            {
                idTerminuZKtoregoSiePrzenosi = Int32.Parse(dictionary["ID_TERMINU"]);
            }
            if (czyPrzeniescDokumenty > 0 && dictionary.ContainsKey("ID_ZADANIA"))
            {
                idZadaniaZKtoregoSiePrzenosi = Int32.Parse(dictionary["ID_ZADANIA"]);
            }

            // The flag is removed before Insert so it is not handed on as a field of the record;
            // ID_TERMINU and ID_ZADANIA stay in the dictionary.
            dictionary.Remove("CZY_PRZENIESC_DOKUMENTY");

            DataSet wynik = new DataSet();

            var wsKoszty = this.wsObjFactory.CreateWSKoszty();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            // CreateIWSDokumenty may give null, which skips both document moves and the documents
            // table.
            var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();

            DataTable insertTable = wsCzynnosci.Insert(wymusUpdate, date, dictionary, idDolaczonychKosztow, idDolaczonychZadan, idDolaczonychTerminow, idDolaczonychDokumentow);
            // Documents are moved right after the insert and before UDALO_SIE is tested, using the
            // ID in the first insert row. Term documents go through
            // DolaczDokumentyTerminuDoCzynnosci and task documents through
            // PrzeniesDokumentyZadaniaDoCzynnosci.
            if (wsDokumenty != null && czyPrzeniescDokumenty != 0 && idTerminuZKtoregoSiePrzenosi > 0)
            {
                wsDokumenty.DolaczDokumentyTerminuDoCzynnosci(idTerminuZKtoregoSiePrzenosi, (int)insertTable.Rows[0]["ID"]);
            }
            if (wsDokumenty != null && czyPrzeniescDokumenty != 0 && idZadaniaZKtoregoSiePrzenosi > 0)
            {
                wsDokumenty.PrzeniesDokumentyZadaniaDoCzynnosci(idZadaniaZKtoregoSiePrzenosi, (int)insertTable.Rows[0]["ID"]);
            }

            // The insert result is always the first table, whether or not the save succeeded.
            wynik.Tables.Add(insertTable);

            //jezeli wszystko sie udalo przy zapisie to zwroc aktualne informacje dla czynnosci
            if ((bool)insertTable.Rows[0]["UDALO_SIE"])
            {
                //koszty
                wynik.Tables.Add(wsKoszty.GetKosztyCzynnosci((int)insertTable.Rows[0]["ID"]));
                //zadania
                wynik.Tables.Add(wsCzynnosci.GetZadania((int)insertTable.Rows[0]["ID"]));
                //terminy
                wynik.Tables.Add(wsCzynnosci.GetTerminy((int)insertTable.Rows[0]["ID"]));

                if (wsDokumenty != null)
                {
                    var dokumenty = wsDokumenty.GetDokumentyCzynnosci((int)insertTable.Rows[0]["ID"]);
                    if (dokumenty.Rows.Count > 0)
                        wynik.Tables.Add(dokumenty);
                }
                // A field link is made only when both polaSprawaId and polaNumer are non-empty;
                // both are parsed as integers.
                if (!string.IsNullOrEmpty(polaSprawaId) && !string.IsNullOrEmpty(polaNumer))
                {
                    wsObjFactory.CreateWSSprawy().DoPolaDolaczModul(Int32.Parse(polaSprawaId), (int)insertTable.Rows[0]["ID"], Int32.Parse(polaNumer));
                }

                // The saved details are read back last, so the client gets the stored values.
                var czynnosciDane = wsCzynnosci.GetDaneSzczegolowe((int)insertTable.Rows[0]["ID"]);
                wynik.Tables.Add(czynnosciDane);
            }

            return wynik;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Czynnosci_GetSprawy(int idCzynnosci, int idFirmy)
        {
            return this.wsObjFactory.CreateWSCzynnosci().GetSprawy(idCzynnosci, idFirmy);
        }

        [WebMethod(Description = "Zwraca liste czynnosci do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Czynnosci_GetCzynnosciWybor(int idSprawy)
        { return this.wsObjFactory.CreateWSCzynnosci().GetCzynnosciWybor(idSprawy); }

        [WebMethod(Description = "Zwraca liste JESZCZE NIEPODPIĘTYCH czynnosci do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Czynnosci_GetCzynnosciNiepodpieteWybor(int idSprawy, int idDokumentu)
        { return this.wsObjFactory.CreateWSCzynnosci().GetCzynnosciNiepodpieteWybor(idSprawy, idDokumentu); }

        [WebMethod(EnableSession = true)]
        public DataTable Czynnosci_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            WSCzynnosci wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();

            // Deletion goes through the shared Delete with the table name CZYNNOSCI, the session
            // user and czyEdycjaCzynnosci as the edit-check callback; its result table goes to the
            // client unchanged.
            return wsCzynnosci.Delete(
                "CZYNNOSCI",
                id,
                stanSesji.User,
                wsCzynnosci.czyEdycjaCzynnosci
            );
        }

        [WebMethod(EnableSession = true)]
        public int Czynnosci_GetPrawo(int idCzynnosci)
        {
            this.stanSesji.CzyZalogowany();

            // Returns getPrawo's value for the record, computed from the user's admin and module
            // rights; the detail methods treat 0 as no access.
            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                return this.wsObjFactory.CreateWSCzynnosci().getPrawo(stanSesji.User, stanSesji.User.PrCzynnosciAdmin, stanSesji.User.PrCzynnosci, "czynnosci", idCzynnosci, connection);
            }
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetDrzewkoInstytucji()
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSCommon().GetDrzewkoInstytucji();
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetInstytucjeWybranegoRegionu(int poziom, int id)
        {
            this.stanSesji.CzyZalogowany();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            // The Czynnosci variant passes false as the first argument, while
            // Sprawy_GetSadyWybranegoRegionu passes true to the same call.
            var data = new DataSet
            {
                Tables =
                    { 
                        wsCommon.GetInstytucjeWybranegoRegionu(false, poziom, id)
                    }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetWydzialyWybranejInstytucji(int id)
        {
            this.stanSesji.CzyZalogowany();

            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var data = new DataSet
            {
                Tables =
                    { 
                        wsCommon.GetWydzialyWybranejInstytucji(id)
                    }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Czynnosci_GetDaneKategorii(string kategoria)
        {
            this.stanSesji.CzyZalogowany();

            WSCzynnosci wsCz = this.wsObjFactory.CreateWSCzynnosci();

            // Template and descriptions of the chosen category; IdTabel.czy selects the Czynnosci
            // descriptions, as in the detail methods.
            return new DataSet
            {
                Tables = 
                {
                    wsCz.GetSzablon(kategoria),
                    wsCz.GetOpisy(kategoria, (int)IdTabel.czy)
                }
            };
        }

        [WebMethod(EnableSession = true)]
        public void Czynnosci_NieObciazaj(int[] id)
        {
            this.stanSesji.CzyZalogowany();
            // NieObciazaj and Zatwierdz receive the whole id array and the session user; the work
            // per record happens inside WSCzynnosci.
            this.wsObjFactory.CreateWSCzynnosci().NieObciazaj(id, stanSesji.User);
        }
        [WebMethod(EnableSession = true)]
        public void Czynnosci_Zatwierdz(int[] id)
        {
            this.stanSesji.CzyZalogowany();
            this.wsObjFactory.CreateWSCzynnosci().Zatwierdz(id, stanSesji.User);
        }

        [WebMethod(Description = "Zwraca dokumenty sprawy.", EnableSession = true)]
        public DataTable Dokumenty_GetDokumenty(int id)
        {
            this.stanSesji.CzyZalogowany();
            DataTable dt = this.wsObjFactory.CreateIWSDokumenty().GetDokumentySprawy(id);
            // An empty result is sent as null rather than as an empty table.
            return dt.Rows.Count > 0 ? dt : null;
        }

        [WebMethod(Description = "Zwraca liste dokumentow.", EnableSession = true)]
        public DataSet Dokumenty_GetLista(
            int id,
            int[] idFirm,
            int[] idSpraw,
            int nrStrony,
            int iloscNaStronie,
            string poleSortowania,
            bool rosnaco,
            string rodzaj,
            string uwagi,
            int numerPorzadkowyOd,
            int numerPorzadkowyDo,
            string numerPorzadkowy,
            string numerWewnetrzny,
            string plik,
            string dataWprowadzeniaOd,
            string dataWprowadzeniaDo,
            string wprowadzajacy,
            int sprawyZakonczone,
            bool pierwszeWejscie)
        {
            this.stanSesji.CzyZalogowany();

            WSDokumenty wsDokumenty = this.wsObjFactory.CreateWSDokumenty();

            // The company filter is folded into case ids by IdSprawDlaFirm, so GetLista receives
            // an empty company list and the combined case list. Kalendarz, Zadania, Koszty and DMS
            // lists use the same pattern.
            var nrFirm = new List<int>();

            List<int> listaIdSpraw = wsDokumenty.IdSprawDlaFirm(idFirm, idSpraw);

            // stanSesji.DokumentyPoprzedniaGetLista is the session list state for documents; the
            // DMS list passes the same value.
            return wsDokumenty.GetLista(id,
                    nrFirm,
                    listaIdSpraw,
                    nrStrony,
                    iloscNaStronie,
                    poleSortowania,
                    rosnaco,
                    rodzaj,
                    uwagi,
                    numerPorzadkowyOd,
                    numerPorzadkowyDo,
                    numerPorzadkowy,
                    numerWewnetrzny,
                    plik,
                    stanSesji.DokumentyPoprzedniaGetLista,
                    dataWprowadzeniaOd,
                    dataWprowadzeniaDo,
                    wprowadzajacy,
                    sprawyZakonczone,
                    pierwszeWejscie
            );
        }
        [WebMethod(Description = "Zwraca dane szczegółowe wybranego dokumentu.", EnableSession = true)]
        public DataSet Dokumenty_GetDaneSzczegolowe(int id, Boolean kopiuj)
        {
            this.stanSesji.CzyZalogowany();

            var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access is checked with getPrawo before the details are read; 0 raises 50039.
                if (wsDokumenty.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrDokumentyAdmin
                    , stanSesji.User.PrDokumenty
                    , "dokumenty", id, connection).Equals(0))
                {
                    throw new BOException("50039" /*Nie masz uprawnien do dostępu tego dokumentu.*/);
                }
            }

            // The detail set is expected to contain a Dokumenty.GetDaneSzczegolowe table with at
            // least one row, since later steps read and write its first row.
            DataSet data = wsDokumenty.GetDaneSzczegolowe(id);

            //Kopiowanie
            if (kopiuj)
            {
                //Sprawdza czy plik jest na serwerze
                if ((int)data.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["TYP"] == 0 || (int)data.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["TYP"] == 4) //Plik
                {
                    // For TYP 0 or 4, the stored file is copied under the current session id, and
                    // its extension is kept on the login's Sesje entry. Dokumenty_Insert reads it
                    // back from there as RozszerzenieKopiowanegoDokuemntu when the copy is saved.
                    FileInfo fi = new FileInfo(wsDokumenty.Copy(id, this.stanSesji.SessionID()));
                    this.stanSesji.Sesje[this.stanSesji.User.Login].RozszerzenieKopiowanegoDokuemntu = fi.Extension;
                }
            }

            // A copy is presented as a new, editable record with ID 0 and CZY_EDYTOWALNY true, so
            // saving it through Dokumenty_Insert adds a new document.
            if (kopiuj)
            {
                data.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["ID"] = 0;
                data.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["CZY_EDYTOWALNY"] = true;
            }

            //przekazywanie ID sesji
            data.Tables["Dokumenty.GetDaneSzczegolowe"].Columns.Add("SESSION_ID", typeof(String));
            // The session id travels in a SESSION_ID column of the detail row; it is the same
            // value used for the file copy above.
            data.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["SESSION_ID"] = this.stanSesji.SessionID();

            // Tables[0] is taken to be the detail table, and its ID_FIRMY drives the company and
            // case lists.
            data.Tables.Add(wsKontakty.GetFirmyZeSprawamiNiezakonczonymiPlusNieprzypisana("Biblioteka", (int)data.Tables[0].Rows[0]["ID_FIRMY"]));

            data.Tables.Add(wsDokumenty.GetSprawy(id, (int)data.Tables[0].Rows[0]["ID_FIRMY"]));
            data.Tables.Add(wsDokumenty.GetRodzaje());
            data.Tables.Add(wsCzynnosci.GetCzynnosciDokumentu(id));
            data.Tables.Add(wsKalendarz.GetTerminyDokumentu(id));
            data.Tables.Add(wsDokumenty.GetZadania(id));
            data.Tables.Add(wsDokumenty.GetKoszty(id));
            // All added tables and the edited row are marked unchanged before returning.
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Dokumenty_GetDaneSzczegoloweReset(int typ, int idFirmy, int idCzynnosci, int idTerminu, int idKosztu, int idZadania)
        {
            this.stanSesji.CzyZalogowany();

            // Only PrDokumenty equal to 2 may add a document; any other value raises 50040.
            if (stanSesji.User.PrDokumenty != 2)
            {
                throw new BOException("50040" /*"Nie masz uprawnien do dodawania dokumentu."*/);
            }

            var wsSprawy = this.wsObjFactory.CreateWSSprawy();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();

            var dokumenty = new System.Data.DataTable("Dokumenty.GetReset");
            dokumenty.Columns.Add("OSOBA_WPROWADZAJACA", System.Type.GetType("System.String"));
            dokumenty.Columns.Add("DATA_WPROWADZENIA", System.Type.GetType("System.String"));
            dokumenty.Columns.Add("DATA_WPLYWU", System.Type.GetType("System.String"));
            dokumenty.Columns.Add("TYP_NAZWA", System.Type.GetType("System.String"));
            dokumenty.Columns.Add("SESSION_ID", System.Type.GetType("System.String"));
            String nazwaTypu;
            // typ -1 selects a fixed template label; any other type name comes from GetTypNazwa.
            if (typ == -1) //szablon
            {
                nazwaTypu = "Dokument tworzony na podstwie szablonu.";
            }
            else
            {
                nazwaTypu = wsDokumenty.GetTypNazwa(typ);
            }
            // One GetData value fills both the entry date and the arrival date.
            string data = wsCommon.GetData(stanSesji.ConnectionString);
            dokumenty.Rows.Add(stanSesji.User.Nazwa, data, data, nazwaTypu, this.stanSesji.SessionID());

            DataTable lista = wsKontakty.GetFirmyZeSprawamiNiezakonczonymiPlusNieprzypisana("Biblioteka", idFirmy);
            // The list is renamed Kontakty.GetFirmy, and the same list decides the preselected
            // company below by the usual first-row fallback.
            lista.TableName = "Kontakty.GetFirmy";

            bool nieZnalazlemFirmy = true;
            foreach (var row in lista.Rows)
            {
                int id = (int)((System.Data.DataRow)row)["ID"];
                if (id.Equals(idFirmy))
                {
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];

            DataTable sprawy = wsDokumenty.GetSprawy(0, idFirmy);

            var wynik = new DataSet();
            wynik.Tables.Add(lista);
            wynik.Tables.Add(sprawy);
            wynik.Tables.Add(wsDokumenty.GetRodzaje());

            //Przypisywanie czynnosci
            if (idCzynnosci > 0)
            {
                // Optional sources with an id above 0 each add a projected table:
                // Dokumenty.Czynnosc, Dokumenty.Termin, Dokumenty.Koszt or Dokumenty.GetZadania.
                var dane = wsObjFactory.CreateWSCzynnosci().GetDaneSzczegolowe(idCzynnosci).AsEnumerable().Select(
                        (p) => new
                        {
                            ID = p.Field<int>("ID"),
                            OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                            CZAS = p.Field<double>("CZAS"),
                            OPIS_WYKONANIA = p.Field<string>("OPIS_WYKONANIA")
                        }
                    );
                wynik.Tables.Add(MyExtenders.ToDataTable(dane, "Dokumenty.Czynnosc"));
            }
            //Przypisywanie terminu
            if (idTerminu > 0)
            {
                var terminy = wsObjFactory.CreateWSKalendarz().GetDaneSzczegolowe(idTerminu).AsEnumerable().Select(
                      (p) => new
                      {
                          ID = p.Field<int>("ID"),
                          OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                          DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                          DATA_OD = p.Field<string>("DATA_OD"),
                          DATA_DO = p.Field<string>("DATA_DO"),
                          OPIS = p.Field<string>("OPIS")
                      }
                  );
                wynik.Tables.Add(MyExtenders.ToDataTable(terminy, "Dokumenty.Termin"));
            }
            //Przypisywanie kosztu
            if (idKosztu > 0)
            {
                var koszty = wsObjFactory.CreateWSKoszty().GetDaneSzczegolowe(idKosztu).AsEnumerable().Select(
                       (p) => new
                       {
                           ID = p.Field<int>("ID"),
                           OPIS = p.Field<string>("OPIS"),
                           DATA = p.Field<string>("DATA"),
                           KWOTA = p.Field<double>("KWOTA"),
                           WALUTA = p.Field<string>("WALUTA")
                       }
                   );
                wynik.Tables.Add(MyExtenders.ToDataTable(koszty, "Dokumenty.Koszt"));
            }

            //Dodawanie z zadania
            if (idZadania > 0)
            {
                var dane = wsObjFactory.CreateWSZadania().GetDaneSzczegolowe(idZadania).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS = p.Field<string>("OPIS"),
                        DATA_OD = p.Field<string>("DATA_OD"),
                        DATA_DO = p.Field<string>("DATA_DO"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        OS_ZLECAJACA = p.Field<string>("OS_ZLECAJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                        STATUS = p.Field<int>("STATUS"),
                        PRIORYTET = p.Field<int>("PRIORYTET"),
                        CZAS = p.Field<double>("CZAS")
                    }
                );
                wynik.Tables.Add(MyExtenders.ToDataTable(dane, "Dokumenty.GetZadania"));
            }

            // The defaults table is added after the optional tables.
            wynik.Tables.Add(dokumenty);

            return wynik;
        }

        [WebMethod(Description = "Zwraca dane do wyszukiwania.", EnableSession = true)]
        public DataSet Dokumenty_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSDokumenty wsdok = this.wsObjFactory.CreateWSDokumenty();
            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            DataSet data = new DataSet()
            {
                Tables = {
                    wsdok.GetRodzaje(),
                    wsdok.GetNumeryPorzadkowe(),
                    wsdok.GetNumeryWewnetrzne(),
                    wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju())
                    }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Uaktualnia informacje o dokumencie. Jeżeli ID == 0 to wtedy dodaje nowy dokument (insert).", EnableSession = true)]
        public DataTable Dokumenty_Insert(bool wymusUpdate, string data, String[][][] dane,
            Boolean kopiuj,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychTerminow,
            List<int> idDolaczonychKosztow,
            List<int> idDolaczonychZadan,
            String polaSprawaId,
            String polaCzynnosciId,
            String polaNumer)
        {
            this.stanSesji.CzyZalogowany();
            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            Dictionary<string, string> dictionary = tableToDictionary(dane);
            // The copied file's extension is read from the login's Sesje entry, where
            // Dokumenty_GetDaneSzczegolowe with kopiuj stored it. The same session id that named
            // the copy is passed alongside.
            var insert = this.wsObjFactory.CreateWSDokumenty().Insert(wymusUpdate, date, dictionary, kopiuj, this.stanSesji.SessionID(),
                this.stanSesji.Sesje[this.stanSesji.User.Login].RozszerzenieKopiowanegoDokuemntu,
                idDolaczonychCzynnosci, idDolaczonychTerminow, idDolaczonychKosztow, idDolaczonychZadan);

            // A field link needs polaNumer. polaSprawaId takes precedence over polaCzynnosciId,
            // and only one of them is linked.
            if (!string.IsNullOrEmpty(polaNumer))
            {
                if (!string.IsNullOrEmpty(polaSprawaId))
                {
                    wsObjFactory.CreateWSSprawy().DoPolaDolaczModul(Int32.Parse(polaSprawaId), (int)insert.Rows[0]["ID"], Int32.Parse(polaNumer));
                }
                else if (!string.IsNullOrEmpty(polaCzynnosciId))
                {
                    wsObjFactory.CreateWSCzynnosci().DoPolaDolaczModul(Int32.Parse(polaCzynnosciId), (int)insert.Rows[0]["ID"], Int32.Parse(polaNumer));
                }
            }

            return insert;
        }
        [WebMethod(EnableSession = true)]
        public DataTable Dokumenty_GetSprawy(int idDokumentu, int idFirmy)
        { return this.wsObjFactory.CreateWSDokumenty().GetSprawy(idDokumentu, idFirmy); }

        [WebMethod(Description = "Zwraca dane do wyszukiwania.", EnableSession = true)]
        public DataSet Dokumenty_GetCzynnosciIKoszty(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();

            // Terms and Czynnosci for choosing links within a case are returned together, terms
            // first.
            WSKalendarz wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            WSCzynnosci wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            DataSet data = new DataSet
            {
                Tables = {
                    wsKalendarz.GetTerminyWybor(idSprawy),
                    wsCzynnosci.GetCzynnosciWybor(idSprawy)
                    }
            };
            data.AcceptChanges();
            return data;
        }
        [WebMethod(EnableSession = true)]
        public DataSet Dokumenty_GetZmianaFirmy(int idDokumentu, int idFirmy)
        {
            this.stanSesji.CzyZalogowany();

            var wsSprawy = this.wsObjFactory.CreateWSSprawy();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();
            var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();

            // Only the case list and the document kinds are returned after a company change.
            var sprawy = wsDokumenty.GetSprawy(idDokumentu, idFirmy);

            return new DataSet
            {
                Tables = 
                {
                    sprawy,
                    wsDokumenty.GetRodzaje()
                }
            };
        }
        /// <summary>
        /// Writes no file data itself. After the access check, a file existence check, recording
        /// the download and confirming the database row, it leaves the file path in Context.Items
        /// under wyslijPlik for later stages of the request.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void Dokumenty_GetPlik(int idDokumentu)
        {
            this.stanSesji.CzyZalogowany();

            WSDokumenty wsDoc = this.wsObjFactory.CreateWSDokumenty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                if (wsDoc.getPrawo(stanSesji.User, stanSesji.User.PrDokumentyAdmin, stanSesji.User.PrDokumenty, "dokumenty", idDokumentu, connection).Equals(0))
                {
                    throw new BOException("50039" /*Nie masz uprawnien do dostępu tego dokumentu.*/);
                }
            }

            string filepath = wsDoc.GetSciezka(idDokumentu);
            // The path comes from the database; a missing file raises 50028 before the download is
            // recorded.
            if (!System.IO.File.Exists(filepath))
            {
                throw new BOException("50028" /*"Brak pliku na serwerze."*/);
            }

            try
            {
                // Downloads by client users are not recorded; a failure while recording one for
                // other users is wrapped in 50029.
                if (!stanSesji.User.JestKlientem)
                    wsDoc.InfoOPobraniuWstaw(stanSesji.User.Login, idDokumentu);
            }
            catch (Exception ex)
            {
                throw new BOException("50029" /*"Błąd podczas wstawiania informacji o pobraniu. Prawdopodobnie w bazie znajduje się kilka dokumentów, które mają te same ścieżki. Skontaktuj się z administratorem."*/, ex);
            }

            // The database row is checked after recording the download; a missing row raises
            // 50030.
            DataSet daneDokumentu = wsDoc.GetDaneSzczegolowe(idDokumentu);
            if (daneDokumentu.Tables["Dokumenty.GetDaneSzczegolowe"].Rows.Count == 0)
            {
                throw new BOException("50030" /*"Brak dokumentu w bazie danych."*/);
            }
            Context.Items.Add("wyslijPlik", filepath);
        }

        [WebMethod(EnableSession = true)]
        public DataTable Dokumenty_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            WSDokumenty wsDok = this.wsObjFactory.CreateWSDokumenty();

            // Same shared Delete as the other modules, with the table name DOKUMENTY and
            // czyEdycjaDokumentu as the edit check.
            return wsDok.Delete(
                "DOKUMENTY",
                id,
                stanSesji.User,
                wsDok.czyEdycjaDokumentu
            );
        }

        [WebMethod(EnableSession = true)]
        public DataTable Dokumenty_GetPodrzedne(string sciezka)
        {
            return this.wsObjFactory.CreateWSDokumenty().GetPodrzedne(sciezka);
        }

        [WebMethod(EnableSession = true)]
        public DataTable Dokumenty_GetSzablony()
        { return this.wsObjFactory.CreateWSDokumenty().GetSzablony(); }

        [WebMethod(EnableSession = true)]
        public int Dokumenty_GetPrawo(int idDokumentu)
        {
            this.stanSesji.CzyZalogowany();
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                return wsDokumenty.getPrawo(stanSesji.User, stanSesji.User.PrDokumentyAdmin, stanSesji.User.PrDokumenty, "dokumenty", idDokumentu, connection);
            }
        }

        [WebMethod(Description = "Zwraca liste dokumentow dla sprawy.", EnableSession = true)]
        public DataTable Dokumenty_GetDokumentyWybor(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateIWSDokumenty().GetDokumentyWybor(idSprawy);
        }

        #region DOkumentyDms
        /// <summary>
        /// Overload that is not a web method; it passes false for czyIdDokumentuGlownego.
        /// </summary>
        public DataSet DokumentyDms_GetDaneSzczegolowe(int id)
        {
            return DokumentyDms_GetDaneSzczegolowe(id, false);
        }

        /// <summary>
        /// Builds the DMS detail set. The flag is handed to GetDaneSzczegolowe together with the
        /// id, and the later lookups use the ID found in the returned row.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegolowe(int id, bool czyIdDokumentuGlownego)
        {
            var wsDokumetyDms = this.wsObjFactory.CreateWSDokumentyDms();
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();

            DataSet results = wsDokumetyDms.GetDaneSzczegolowe(id, czyIdDokumentuGlownego);

            // From here id is the ID in the first detail row. idDokumentuGlownego from
            // GetIdDokumentuGlownego is used for cases, linked Czynnosci, terms, costs and tasks,
            // while versions use id.
            id = (int)results.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["ID"];
            int idDokumentuGlownego = wsDokumetyDms.GetIdDokumentuGlownego(id);
            results.Tables.Add(wsDokumenty.GetRodzaje());
            // Tables[0] must be the detail table, since its ID_FIRMY is read by position.
            results.Tables.Add(wsKontakty.GetFirmy((int)results.Tables[0].Rows[0]["ID_FIRMY"], true, false));
            results.Tables.Add(wsDokumenty.GetSprawy(idDokumentuGlownego, (int)results.Tables[0].Rows[0]["ID_FIRMY"]));

            //przekazywanie ID sesji
            results.Tables["DokumentyDms.GetDaneSzczegolowe"].Columns.Add("SESSION_ID", typeof(string));
            // SESSION_ID lets the client send the current session id back with later calls.
            results.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["SESSION_ID"] = this.stanSesji.SessionID();

            results.Tables.Add(wsObjFactory.CreateWSCzynnosci().GetCzynnosciDokumentu(idDokumentuGlownego));
            results.Tables.Add(wsObjFactory.CreateWSKalendarz().GetTerminyDokumentu(idDokumentuGlownego));
            results.Tables.Add(wsDokumenty.GetKoszty(idDokumentuGlownego));
            results.Tables.Add(wsDokumenty.GetZadania(idDokumentuGlownego));

            DataTable wersje = wsDokumetyDms.GetWersje(id);
            if (wersje.Columns.Count > 0) //To jakiś błąd, nie wiem dlaczego zdarza się, że tabela jest pusta
            {
                results.Tables.Add(wersje);
            }

            // Every added table and the SESSION_ID value are marked unchanged before returning.
            results.AcceptChanges();

            return results;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweKopiuj(int id)
        {
            //Zeby se nie inicjowal za kazdym callem
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();

            // Loads the source details and turns them into a new unsaved copy: numbers cleared, ID
            // 0, state EDYTOWANY with the text Edytowany, plus an idDokumentuZrodlowego column
            // holding the source id. DokumentyDms_Insert accepts that id through its parameter of
            // the same name.
            var data = DokumentyDms_GetDaneSzczegolowe(id);

            // SESSION_ID is written again with the same value DokumentyDms_GetDaneSzczegolowe
            // already set.
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["SESSION_ID"] = this.stanSesji.SessionID();

            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["NUMER_PORZADKOWY"] = "";
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["NUMER_WEWNETRZNY"] = "";
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["ID"] = 0;
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["STAN"] = (int)DmsDocumentStatus.EDYTOWANY;
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["STAN_OPIS"] = "Edytowany";

            //identyfikator dokumentu źródłowego
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Columns.Add("idDokumentuZrodlowego", typeof(int));
            data.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0]["idDokumentuZrodlowego"] = id;

            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweReset(int idFirmy)
        {
            this.stanSesji.CzyZalogowany();

            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsDokumentyDms = this.wsObjFactory.CreateWSDokumentyDms();

            // Only PrDokumenty equal to 2 may add DMS documents; others get 50068.
            if (stanSesji.User.PrDokumenty != 2)
            {
                throw new BOException("50068" /*"Nie masz uprawnień do dodawania dokumentu."*/);
            }

            DataSet data = new DataSet();

            DataTable dokumenty = new DataTable("DokumentyDms.GetReset");
            dokumenty.Columns.Add("OS_WPROWADZAJACA", typeof(string));
            dokumenty.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            // The defaults row holds the user's Nazwa and the GetData date, in column order.
            dokumenty.Rows.Add(stanSesji.User.Nazwa, wsDokumentyDms.GetData(stanSesji.ConnectionString));

            // Companies come from GetFirmy(0, true, false), and the requested company falls back
            // to the first row when it is 0 or not listed.
            DataTable lista = wsKontakty.GetFirmy(0, true, false);

            bool nieZnalazlemFirmy = true;
            foreach (var row in lista.Rows)
            {
                int id = (int)((System.Data.DataRow)row)["ID"];
                if (id.Equals(idFirmy))
                {
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];

            // DMS GetSprawy takes the company first and the case second, the reverse of the other
            // modules' GetSprawy(record, company).
            DataTable sprawy = wsDokumentyDms.GetSprawy(idFirmy, 0);

            data.Tables.Add(dokumenty);
            data.Tables.Add(lista);
            data.Tables.Add(sprawy);
            data.Tables.Add(wsDokumentyDms.GetKategorie());

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweResetTerminu(int idFirmy, int idTerminu)
        {
            // Builds on DokumentyDms_GetDaneSzczegoloweReset, including its right check, and adds
            // the term's table from GetTermin.
            var data = this.DokumentyDms_GetDaneSzczegoloweReset(idFirmy);

            data.Tables.Add(this.wsObjFactory.CreateWSDokumentyDms().GetTermin(idTerminu));

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweResetCzynnosci(int idFirmy, int idCzynnosci)
        {
            // Same base as the term variant, adding the Czynnosci record's table from GetCzynnosc.
            var data = this.DokumentyDms_GetDaneSzczegoloweReset(idFirmy);

            data.Tables.Add(this.wsObjFactory.CreateWSDokumentyDms().GetCzynnosc(idCzynnosci));

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweResetKosztu(int idFirmy, int idKosztu)
        {
            // Same base, adding the cost's table from GetKoszt.
            var data = this.DokumentyDms_GetDaneSzczegoloweReset(idFirmy);

            data.Tables.Add(this.wsObjFactory.CreateWSDokumentyDms().GetKoszt(idKosztu));

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegoloweResetZadania(int idFirmy, int idZadania)
        {
            var data = this.DokumentyDms_GetDaneSzczegoloweReset(idFirmy);

            // Unlike the task projections in the other Reset methods, this one has no CZAS field.
            var dane = this.wsObjFactory.CreateWSZadania().GetDaneSzczegolowe(idZadania).AsEnumerable().Select(
                (p) => new
                {
                    ID = p.Field<int>("ID"),
                    OPIS = p.Field<string>("OPIS"),
                    DATA_OD = p.Field<string>("DATA_OD"),
                    DATA_DO = p.Field<string>("DATA_DO"),
                    OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                    OS_ZLECAJACA = p.Field<string>("OS_ZLECAJACA"),
                    DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                    STATUS = p.Field<int>("STATUS"),
                    PRIORYTET = p.Field<int>("PRIORYTET"),
                }
            );
            data.Tables.Add(MyExtenders.ToDataTable(dane, "Dokumenty.GetZadania"));

            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetDaneSzczegolowePoPobraniu(int id)
        {
            // Waits for stanSesji.DmsNoweIdDokumentu to become nonzero, sleeping 100 ms per check.
            // The loop gives up once the counter passes 5000, which is 5001 sleeps or about 500
            // seconds.
            int time = 0;
            while (stanSesji.DmsNoweIdDokumentu == 0)
            {
                System.Threading.Thread.Sleep(100);
                time++;
                if (time > 5000) break;
            }

            // The value is taken and reset to 0, so the next call waits for a new id; if the wait
            // ran out, id 0 is what gets loaded.
            int idDokumentu = stanSesji.DmsNoweIdDokumentu;
            stanSesji.DmsNoweIdDokumentu = 0;

            return this.DokumentyDms_GetDaneSzczegolowe(idDokumentu);
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetSzukaj()
        {
            // The staff filter uses the documents module's GetUkryjNieaktywneWSzukaju rather than
            // WSCommon's.
            var wsDokumenty = this.wsObjFactory.CreateWSDokumenty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            return new DataSet
            {
                Tables = {
                    wsCommon.GetPracownicy(stanSesji.User, wsDokumenty.GetUkryjNieaktywneWSzukaju()),
                    wsDokumenty.GetRodzaje(),
                    wsDokumenty.GetNumeryPorzadkowe(),
                    wsDokumenty.GetNumeryWewnetrzne()
                }
            };
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_GetPlikDokumentu()
        {
            // Returns an empty table without columns.
            return new DataTable();
        }

        [WebMethod(EnableSession = true)]
        public DataSet DokumentyDms_GetLista(string id, int[] idFirm, int[] idSpraw, string idFolderu, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            string nrPorzadkowyOd,
            string nrPorzadkowyDo,
            string numerPorzadkowy,
            string kategoria,
            string nazwa,
            string uwagi,
            string opisWersji,
            string osobaWprowadzajaca,
            string nrWewnetrzny,
            string dataWprowadzeniaOd,
            string dataWprowadzeniaDo,
            int status,
            string dataModyfikacjiOd,
            string dataModyfikacjiDo,
            string osobaTworzaca,
            int sprawyZakonczone,
            bool pierwszeWejscie
            )
        {
            var wsDokumentyDms = this.wsObjFactory.CreateWSDokumentyDms();

            // The company filter is folded into case ids as in the other list methods. Separately,
            // whether idFirm contains -1 and whether it contains -2 are passed as the last two
            // arguments.
            var caseList = wsDokumentyDms.IdSprawDlaFirm(idFirm, idSpraw);

            return wsDokumentyDms.GetLista(id, new List<int>(), caseList, nrStrony, iloscNaStronie, poleSortowania, rosnaco,
                nrPorzadkowyOd, nrPorzadkowyDo, kategoria, nazwa, uwagi,
                opisWersji, osobaWprowadzajaca, numerPorzadkowy, nrWewnetrzny, dataWprowadzeniaOd, dataWprowadzeniaDo, pierwszeWejscie,
                stanSesji.DokumentyPoprzedniaGetLista,
                status, dataModyfikacjiOd, dataModyfikacjiDo, sprawyZakonczone, osobaTworzaca,
                idFirm.Contains(-1), idFirm.Contains(-2));
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_Insert(string dataPobrania, int idDokumentu, String[][][] dane, bool wymus, int idDokumentuZrodlowego, string idSzablonu,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychTerminow,
            List<int> idDolaczonychKosztow,
            List<int> idDolaczonychZadan,
            String polaSprawaId,
            String polaCzynnosciId,
            String polaNumer,
            int wersja,
            int licznikZmian,
            int stan
            )
        {
            // The fields go through the same tableToDictionary conversion as every other Insert.
            var dictionary = tableToDictionary(dane);

            // Field linking through polaSprawaId, polaCzynnosciId and polaNumer is handed to the
            // DMS module instead of being done here. The slot after the dictionary receives null,
            // and the int stan is cast to DmsDocumentStatus.
            return this.wsObjFactory.CreateWSDokumentyDms().Insert(idDokumentu, dataPobrania, wymus, dictionary, null, idDokumentuZrodlowego, idSzablonu,
                idDolaczonychCzynnosci, idDolaczonychTerminow, idDolaczonychKosztow, idDolaczonychZadan, polaSprawaId, polaCzynnosciId, polaNumer,
                wersja, licznikZmian, (DmsDocumentStatus)stan);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_GetSprawy(int idFirmy, int idSprawy)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().GetSprawy(idFirmy, idSprawy);
        }

        /// <summary>
        /// The version and lifecycle calls from here on forward directly to WSDokumentyDms;
        /// licznikZmian, where present, is passed through unchanged.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_NowaWersja(int idDokumentu, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().NowaWersja(idDokumentu, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_NowaWersjaZHistorycznej(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().NowaWersjaZHistorycznej(idDokumentu, nazwa, opisWersji, url, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_AnulujWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().AnulujWersje(idDokumentu, nazwa, opisWersji, url, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_ZapiszWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().ZapiszWersje(idDokumentu, nazwa, opisWersji, url, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_UtworzFinalna(int idDokumentu, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().UtworzFinalna(idDokumentu, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_AnulujFinalna(int idDokumentu, int licznikZmian)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().AnulujFinalna(idDokumentu, licznikZmian);
        }

        [WebMethod(EnableSession = true)]
        public string[] DokumentyDms_UsunDokument(int[] idDokumentow, bool absolute, bool isVersionId)
        {
            // absolute and isVersionId are forwarded as given; the module returns one string array
            // for the whole batch.
            return this.wsObjFactory.CreateWSDokumentyDms().UsunDokumenty(idDokumentow, absolute, isVersionId);
        }

        [WebMethod(EnableSession = true)]
        public DataTable DokumentyDms_ListaSzablonowDokumentow()
        {
            return this.wsObjFactory.CreateWSDokumentyDms().ListaSzablonowDokumentow();
        }

        [WebMethod(EnableSession = true)]
        public string[] DokumentyDms_PrzywrocDokumenty(int[] idDokumentow)
        {
            return this.wsObjFactory.CreateWSDokumentyDms().PrzywrocDokumenty(idDokumentow);
        }

        [WebMethod(EnableSession = true)]
        public void DokumentyDms_FullTextSearch(string queryText)
        {
            // The full-text search state is kept by the DMS module.
            // DokumentyDms_ClearFullTextSearch clears it, and Common_Loguj clears the DMS search
            // table at login.
            this.wsObjFactory.CreateWSDokumentyDms().FullTextSearch(queryText);
        }

        [WebMethod(EnableSession = true)]
        public void DokumentyDms_ClearFullTextSearch()
        {
            this.wsObjFactory.CreateWSDokumentyDms().ClearFullTextSearch();
        }

        #endregion


        #region Kalendarz

        [WebMethod(Description = "Zwraca terminy sprawy.", EnableSession = true)]
        public DataTable Kalendarz_GetTerminy(int id)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKalendarz().GetTerminy(id);
        }

        [WebMethod(Description = "Zwraca sprawy.", EnableSession = true)]
        public DataTable Kalendarz_GetSprawy(int idTerminu, int idFirmy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKalendarz().GetSprawy(idTerminu, idFirmy);
        }

        [WebMethod(Description = "Zwraca liste terminow do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Kalendarz_GetTerminyWybor(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKalendarz().GetTerminyWybor(idSprawy);
        }

        [WebMethod(Description = "Zwraca liste JESZCZE NIEPODPIĘTYCH terminow do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Kalendarz_GetTerminyNiepodpieteWybor(int idSprawy, int idDokumentu)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKalendarz().GetTerminyNiepodpieteWybor(idSprawy, idDokumentu);
        }

        [WebMethod(Description = "Zwraca liste terminów.", EnableSession = true)]
        public DataSet Kalendarz_GetLista(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int pozycje,
            string wykonawca,
            string grupa,
            string wprowadzajacy,
            string data_od,
            string data_do,
            string data_wykonania_od,
            string data_wykonania_do,
            string kategoria,
            string opis,
            bool pierwszeWejscie,
            int widokTer)
        {
            this.stanSesji.CzyZalogowany();

            WSKalendarz wsKal = this.wsObjFactory.CreateWSKalendarz();

            var nrFirm = new List<int>();

            // Company ids are folded into case ids, and GetLista receives an empty company list.
            List<int> listaIdSpraw = wsKal.IdSprawDlaFirm(idFirm, idSpraw);

            // stanSesji.KalendarzPoprzedniaGetLista is the session list state passed here;
            // Zadania_GetLista passes the same value.
            return wsKal.GetLista(id, nrFirm, listaIdSpraw, nrStrony, iloscNaStronie, poleSortowania, rosnaco,
                pozycje, wykonawca, grupa, wprowadzajacy, data_od, data_do, data_wykonania_od, data_wykonania_do,
                kategoria, opis, stanSesji.KalendarzPoprzedniaGetLista, pierwszeWejscie, widokTer);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Kalendarz_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSKalendarz wsKal = this.wsObjFactory.CreateWSKalendarz();
            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            WSCzynnosci wsCzyn = this.wsObjFactory.CreateWSCzynnosci();

            DataSet data = new DataSet
            {
                Tables = 
                {
                    wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju()),
                    wsCzyn.GetKategorie(),
                    wscommon.GetGrupy()
                }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranego terminu.", EnableSession = true)]
        public DataSet Kalendarz_GetDaneSzczegolowe(int id)
        {
            this.stanSesji.CzyZalogowany();

            var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access is checked first; 0 raises 40014.
                if (wsKalendarz.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrKalendarzAdmin
                    , stanSesji.User.PrKalendarz
                    , "terminy", id, connection).Equals(0))
                {
                    throw new BOException("40014");
                }
            }

            DataSet data = new DataSet();
            DataTable czytanie = wsKalendarz.GetDaneSzczegolowe(id);
            data.Tables.Add(czytanie);

            // Both ids are read from the first detail row, so the term must exist.
            int idFirmy = (int)czytanie.Rows[0]["ID_FIRMY"];
            int idSpraw = (int)czytanie.Rows[0]["ID_SPRAWY"];

            var lista = wsKontakty.GetFirmy(idFirmy, true, true);
            // Non-client users get an extra first row for the unassigned company, with id
            // BOKonfiguracja.IdNieprzypisanejFirmy and the name Nieprzypisany. Client users get
            // only the rows GetFirmy returns.
            if (!stanSesji.User.JestKlientem)
            {
                var nw = lista.NewRow();
                nw["ID"] = BOKonfiguracja.IdNieprzypisanejFirmy;
                nw["NAZWA"] = "Nieprzypisany";
                lista.Rows.InsertAt(nw, 0);
            }

            data.Tables.Add(lista);
            data.Tables.Add(wsKalendarz.GetSprawy(id, idFirmy));
            data.Tables.Add(wsKalendarz.GetPrzypominaczOsoby(id));
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsKalendarz.GetZadania(id));
            data.Tables.Add(wsKalendarz.GetCzynnosci(id));
            data.Tables.Add(wsKalendarz.GetKoszty(id));
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            string domyslna = "";

            // The same last-flagged-wins rule as in the Czynnosci detail method picks the default
            // category.
            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }

            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();
            // Descriptions use IdTabel.kal here, although the categories come from WSCzynnosci.
            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.kal));

            // The documents table is sent only when a document module exists and the term has
            // documents.
            if (wsDokumenty != null)
            {
                DataTable dokumenty = wsDokumenty.GetDokumentyTerminu(id);
                if (dokumenty.Rows.Count > 0)
                    data.Tables.Add(dokumenty);
            }

            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranego terminu. Reset.", EnableSession = true)]
        public DataSet Kalendarz_GetDaneSzczegoloweReset(int idFirmy, int idZadania, int idCzynnosci, int idDokumentu, int idKosztu)
        {
            this.stanSesji.CzyZalogowany();

            // Only PrKalendarz equal to 2 may add a term; others get 40016.
            if (stanSesji.User.PrKalendarz != 2)
            {
                throw new BOException("40016" /*"Nie masz uprawnien do dodawania terminu."*/);
            }

            var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();

            // The unassigned row is inserted before the fallback. For a non-client user with an
            // unknown or 0 company, the preselected company therefore becomes that unassigned
            // entry at index 0.
            DataTable lista = wsKontakty.GetFirmy(idFirmy, true, true);
            if (!stanSesji.User.JestKlientem)
            {
                var nw = lista.NewRow();
                nw["ID"] = BOKonfiguracja.IdNieprzypisanejFirmy;
                nw["NAZWA"] = "Nieprzypisany";
                lista.Rows.InsertAt(nw, 0);
            }


            // Kalendarz.GetReset holds one row with the user's Nazwa and the GetData date.
            var reset = new System.Data.DataTable("Kalendarz.GetReset");
            reset.Columns.Add("OS_WPROWADZAJACA", typeof(string));
            reset.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            reset.Rows.Add(stanSesji.User.Nazwa, wsCommon.GetData(stanSesji.ConnectionString));

            bool nieZnalazlemFirmy = true;
            foreach (var row in lista.Rows)
            {
                int id = (int)((System.Data.DataRow)row)["ID"];
                if (id.Equals(idFirmy))
                {
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];

            var data = new DataSet();
            data.Tables.Add(lista);
            data.Tables.Add(wsKalendarz.GetSprawy(0, idFirmy));
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsKalendarz.GetPrzypominaczOsoby(0));


            // Same category rule and IdTabel.kal descriptions as the term detail method.
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            string domyslna = "";
            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }

            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();

            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.kal));


            // Source records with an id above 0 add one table each: tasks and Czynnosci are
            // projected from their details, while documents and costs come from GetSimpleData
            // under the table name passed in.
            if (idZadania > 0)
            {
                var dane = wsObjFactory.CreateWSZadania().GetDaneSzczegolowe(idZadania).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS = p.Field<string>("OPIS"),
                        DATA_OD = p.Field<string>("DATA_OD"),
                        DATA_DO = p.Field<string>("DATA_DO"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        OS_ZLECAJACA = p.Field<string>("OS_ZLECAJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                        STATUS = p.Field<int>("STATUS"),
                        PRIORYTET = p.Field<int>("PRIORYTET"),
                        CZAS = p.Field<double>("CZAS")
                    }
                );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Kalendarz.GetZadania"));
            }
            if (idCzynnosci > 0)
            {
                var dane = wsCzynnosci.GetDaneSzczegolowe(idCzynnosci).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS_WYKONANIA = p.Field<string>("OPIS_WYKONANIA"),
                        CZAS = p.Field<double>("CZAS"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                    }
                );

                data.Tables.Add(MyExtenders.ToDataTable(dane, "Kalendarz.GetCzynnosci"));
            }

            if (idDokumentu > 0)
            {
                var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();
                data.Tables.Add(wsDokumenty.GetSimpleData(idDokumentu, "Dokumenty.GetDokumentyTerminu"));
            }

            if (idKosztu > 0)
            {
                var wsKoszty = this.wsObjFactory.CreateWSKoszty();
                data.Tables.Add(wsKoszty.GetSimpleData(idKosztu, "Kalendarz.GetKoszty"));
            }

            // The defaults table goes after all optional tables.
            data.Tables.Add(reset);
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Kalendarz_Delete(int[] id, Boolean cyklicznie)
        {
            this.stanSesji.CzyZalogowany();

            var kalendarz = this.wsObjFactory.CreateWSKalendarz();

            // cyklicznie is passed to the shared Delete as an extra argument after the edit check
            // czyEdycjaTerminu.
            return kalendarz.Delete("TERMINY", id, stanSesji.User, kalendarz.czyEdycjaTerminu, cyklicznie);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Kalendarz_Insert(bool wymusUpdate, string data, String[][][] dane, string[] osobyDoPrzypomnienia, Boolean zmienWszystkie,
            List<int> idDolaczonychZadan,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychKosztow,
            List<int> idDolaczonychDokumentow)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            // Fields are converted by tableToDictionary before Insert, as in the other modules.
            Dictionary<string, string> dictionary = tableToDictionary(dane);

            var results = new DataSet();



            // Reminder people, zmienWszystkie and the linked ids go to Insert; the single result
            // table is wrapped in a DataSet.
            var insertResult = this.wsObjFactory.CreateWSKalendarz().Insert(wymusUpdate, date, dictionary, osobyDoPrzypomnienia, zmienWszystkie,
                idDolaczonychZadan, idDolaczonychCzynnosci, idDolaczonychKosztow, idDolaczonychDokumentow);

            results.Tables.Add(insertResult);
            return results;
        }
        [WebMethod(EnableSession = true)]
        public DataTable Kalendarz_SzybkiInsert(int id, string dataOd, string dataDo, bool aktualizacjaCykliczna)
        {
            // Forwards the id, both date strings and aktualizacjaCykliczna to
            // WSKalendarz.SzybkiInsert.
            return this.wsObjFactory.CreateWSKalendarz().SzybkiInsert(id, dataOd, dataDo, aktualizacjaCykliczna);
        }
        [WebMethod(EnableSession = true)]
        public DataTable Kalendarz_GetOpisyCzynnosci(string kategoria)
        {
            // Descriptions of a category from the Czynnosci set (IdTabel.czy).
            return this.wsObjFactory.CreateWSCzynnosci().GetOpisy(kategoria, (int)IdTabel.czy);
        }

        [WebMethod(Description = "Zwraca liste zadan.", EnableSession = true)]
        public DataSet Zadania_GetLista(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int pozycje,
            string wykonawca,
            string grupa,
            string zlecajacy,
            string wprowadzajacy,
            string termin_od,
            string termin_do,
            string rozpoczecie_od,
            string rozpoczecie_do,
            string wykonanie_od,
            string wykonanie_do,
            string kategoria,
            string opis,
            int status,
            int priorytet,
            bool pierwszeWejscie
            )
        {
            this.stanSesji.CzyZalogowany();

            WSZadania wsZadania = this.wsObjFactory.CreateWSZadania();

            var nrFirm = new List<int>();

            // Company ids are folded into case ids, and GetLista receives an empty company list.
            List<int> listaIdSpraw = wsZadania.IdSprawDlaFirm(idFirm, idSpraw);


            // The session list state passed is stanSesji.KalendarzPoprzedniaGetLista, the same
            // value Kalendarz_GetLista uses.
            return wsZadania.GetLista(id, nrFirm, listaIdSpraw, nrStrony, iloscNaStronie, poleSortowania, rosnaco, pozycje, wykonawca, grupa, zlecajacy,
                wprowadzajacy, termin_od, termin_do, rozpoczecie_od, rozpoczecie_do, wykonanie_od,
                wykonanie_do, kategoria, opis, status, priorytet, stanSesji.KalendarzPoprzedniaGetLista, pierwszeWejscie);
        }



        [WebMethod(Description = "Zwraca dane szczegółowe wybranego terminu.", EnableSession = true)]
        public DataSet Zadania_GetDaneSzczegolowe(int id)
        {
            this.stanSesji.CzyZalogowany();

            var wsZadania = this.wsObjFactory.CreateWSZadania();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access to the task is checked first; 0 raises 40014.
                if (wsZadania.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrZadaniaAdmin
                    , stanSesji.User.PrZadania
                    , "zadania", id, connection).Equals(0))
                {
                    throw new BOException("40014" /*"Nie masz praw do dostępu tego zadania."*/);
                }
            }

            DataSet data = new DataSet();

            DataTable czytanie = wsZadania.GetDaneSzczegolowe(id);
            data.Tables.Add(czytanie);

            // The company id comes from the first detail row and drives the company and case
            // lists.
            int idFirmy = (int)czytanie.Rows[0]["ID_FIRMY"];

            DataTable lista = wsKontakty.GetFirmy(idFirmy, true, true);
            // Non-client users get the unassigned company as the first row, as in
            // Kalendarz_GetDaneSzczegolowe.
            if (!stanSesji.User.JestKlientem)
            {
                var nw = lista.NewRow();
                nw["ID"] = BOKonfiguracja.IdNieprzypisanejFirmy;
                nw["NAZWA"] = "Nieprzypisany";
                lista.Rows.InsertAt(nw, 0);
            }


            data.Tables.Add(lista);
            data.Tables.Add(wsZadania.GetSprawy(id, idFirmy));
            // DMS and DMSpro licenses get the task's DMS documents; others get the old document
            // links.
            if (stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMS
                || stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMSpro)
            {
                data.Tables.Add(wsZadania.GetDokumentyDms(id));
            }
            else
            {
                data.Tables.Add(wsZadania.GetDokumenty(id));
            }
            data.Tables.Add(wsZadania.GetTerminy(id));
            data.Tables.Add(wsZadania.GetCzynnosci(id));
            data.Tables.Add(wsZadania.GetKoszty(id));
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            // Default category by the last-flagged-wins rule, with IdTabel.kal descriptions.
            string domyslna = "";
            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }

            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();

            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.kal));

            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranego terminu. Reset.", EnableSession = true)]
        public DataSet Zadania_GetDaneSzczegoloweReset(int idFirmy, int idCzynnosci, int idTerminu, int idKosztu, int idDokumentu)
        {
            this.stanSesji.CzyZalogowany();

            // Only PrZadania equal to 2 may add; others get 40016.
            if (stanSesji.User.PrZadania != 2)
            {
                throw new BOException("40016" /*"Nie masz uprawnien do dodawania terminu."*/);
            }

            var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
            var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();

            // The unassigned row is inserted at index 0 before the company fallback, so for
            // non-client users it becomes the default when the requested company is 0 or unknown.
            var lista = wsKontakty.GetFirmy(idFirmy, true, true);
            if (!stanSesji.User.JestKlientem)
            {
                var nw = lista.NewRow();
                nw["ID"] = BOKonfiguracja.IdNieprzypisanejFirmy;
                nw["NAZWA"] = "Nieprzypisany";
                lista.Rows.InsertAt(nw, 0);
            }

            // The defaults table keeps the name Kalendarz.GetReset here too.
            var reset = new System.Data.DataTable("Kalendarz.GetReset");
            reset.Columns.Add("OS_WPROWADZAJACA", typeof(string));
            reset.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            reset.Rows.Add(stanSesji.User.Nazwa, wsCommon.GetData(stanSesji.ConnectionString));

            bool nieZnalazlemFirmy = true;
            foreach (var row in lista.Rows)
            {
                int id = (int)((System.Data.DataRow)row)["ID"];
                if (id.Equals(idFirmy))
                {
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];

            var data = new DataSet();
            data.Tables.Add(lista);
            data.Tables.Add(wsKalendarz.GetSprawy(0, idFirmy));
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsKalendarz.GetPrzypominaczOsoby(0));

            // Same category rule as the other forms.
            DataTable kategorie = wsCzynnosci.GetKategorie();
            data.Tables.Add(kategorie);

            string domyslna = "";

            foreach (DataRow d in kategorie.Rows)
            {
                if ((bool)d["DOMYSLNA"])
                    domyslna = d["NAZWA"].ToString();
            }
            if (domyslna == "" && kategorie.Rows.Count > 0)
                domyslna = kategorie.Rows[0]["NAZWA"].ToString();

            data.Tables.Add(wsCzynnosci.GetOpisy(domyslna, (int)IdTabel.kal));

            // The defaults table comes before the optional source tables, which are all built by
            // GetSimpleData under Zadania.* names.
            data.Tables.Add(reset);

            if (idCzynnosci > 0)
            {
                data.Tables.Add(wsCzynnosci.GetSimpleData(idCzynnosci, "Zadania.GetCzynnosci"));
            }
            if (idTerminu > 0)
            {
                data.Tables.Add(wsKalendarz.GetSimpleData(idTerminu, "Zadania.GetTerminy"));
            }
            if (idKosztu > 0)
            {
                var wsKoszty = this.wsObjFactory.CreateWSKoszty();
                data.Tables.Add(wsKoszty.GetSimpleData(idKosztu, "Zadania.GetKoszty"));
            }
            if (idDokumentu > 0)
            {
                var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();
                data.Tables.Add(wsDokumenty.GetSimpleData(idDokumentu, "Zadania.GetDokumenty"));
            }
            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Uaktualnia informacje o zadaniu. Jeżeli ID == 0 to wtedy dodaje nową sprawę (insert).", EnableSession = true)]
        public DataSet Zadania_Insert(bool wymusUpdate, string data, String[][][] dane,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychKosztow,
            List<int> idDolaczonychTerminow,
            List<int> idDolaczonychDokumentow)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            Dictionary<string, string> dictionary = tableToDictionary(dane);
            var results = new DataSet();
            DataTable inserts = this.wsObjFactory.CreateWSZadania().Insert(wymusUpdate, date, dictionary, idDolaczonychCzynnosci, idDolaczonychKosztow, idDolaczonychTerminow, idDolaczonychDokumentow);


            results.Tables.Add(inserts);

            // After a successful save, the case-level lists are reloaded for the ID_SPRAWY
            // submitted in the fields, not for the task itself. The field must hold a number
            // because Int32.Parse reads it.
            if ((bool)inserts.Rows[0]["UDALO_SIE"])
            {
                var wsCzynnosci = this.wsObjFactory.CreateWSCzynnosci();
                var wsKalendarz = this.wsObjFactory.CreateWSKalendarz();
                var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();
                var wsKoszty = this.wsObjFactory.CreateWSKoszty();
                var wsSprawy = this.wsObjFactory.CreateWSSprawy();
                int idSprawy = Int32.Parse(dictionary["ID_SPRAWY"]);

                results.Tables.Add(wsCzynnosci.GetCzynnosci(idSprawy));
                results.Tables.Add(wsKalendarz.GetTerminy(idSprawy));

                // The documents table is left out when no document module exists or the case has
                // no documents.
                if (wsDokumenty != null)
                {
                    var doki = wsDokumenty.GetDokumentySprawy(idSprawy);
                    if (doki.Rows.Count > 0)
                        results.Tables.Add(doki);
                }
                results.Tables.Add(wsKoszty.GetKosztySprawy(idSprawy));
                // The three repertorium tables are requested with 2, 0 and 1 in that order.
                results.Tables.Add(wsSprawy.GetTabelkiRepertorium(idSprawy, 2));//partnerzy
                results.Tables.Add(wsSprawy.GetTabelkiRepertorium(idSprawy, 0));//poz.strona
                results.Tables.Add(wsSprawy.GetTabelkiRepertorium(idSprawy, 1));//przeciwn.
            }
            return results;
        }
        [WebMethod(EnableSession = true)]
        public DataTable Zadania_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            var wsZadania = this.wsObjFactory.CreateWSZadania();

            // Shared Delete with the table name ZADANIA and czyEdycjaZadania as the edit check.
            return wsZadania.Delete("ZADANIA", id, stanSesji.User, wsZadania.czyEdycjaZadania);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Zadania_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSCommon cm = this.wsObjFactory.CreateWSCommon();
            WSCzynnosci cz = this.wsObjFactory.CreateWSCzynnosci();
            DataSet data = new DataSet
            {
                Tables = 
                {
                    cm.GetPracownicy(stanSesji.User, cm.GetUkryjNieaktywneWSzukaju()),
                    cz.GetKategorie(),
                    cm.GetGrupy()
                }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Zwraca sprawy.", EnableSession = true)]
        public DataTable Zadania_GetSprawy(int idZadania, int idFirmy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSZadania().GetSprawy(idZadania, idFirmy);
        }

        [WebMethod(Description = "Zwraca liste terminow do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Zadania_GetZadaniaWybor(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSZadania().GetZadaniaWybor(idSprawy);
        }

        #endregion


        #region Kontakty

        [WebMethod(Description = "Zwraca liste kontkatow zgodnie z filtrem.<br>Jesli id > 0 wowczas zwraca liste na ktorej powinien znajdowac sie podany id. Jesli nie istnieje wowczas zwraca pierwsza strone.<br>Jesli nrStrony jest >= 0 wowczas zwraca strone kontaktow ze wskazanej strony.", EnableSession = true)]
        public DataSet Kontakty_GetLista(int id, int nrStrony, int iloscNaStronie, String poleSortowania, bool rosnaco,
            String firma,
            String kategoria,
            String osobaProwadzaca,
            String kancelaria,
            String nip,
            String aktywny,
            String osoba,
            String kod,
            String miasto,
            String ulica,
            String kraj,
            String spolkaMatka,
            String telefon,
            String forma_rozliczenia,
            String wartoscUniwersalna,
            bool pierwszeWejscie)
        {
            this.stanSesji.CzyZalogowany();

            // The filters go to WSKontakty.GetLista with stanSesji.KontaktyPoprzedniaGetLista as
            // the session list state.
            return this.wsObjFactory.CreateWSKontakty().GetLista(id, nrStrony, iloscNaStronie, poleSortowania, rosnaco,
                firma, kategoria, osobaProwadzaca, kancelaria, nip, aktywny, osoba, kod, miasto, ulica, kraj, spolkaMatka, telefon, wartoscUniwersalna,
                stanSesji.KontaktyPoprzedniaGetLista, pierwszeWejscie);
        }



        [WebMethod(Description = "Zwraca dane szczegółowe wybranej firmy", EnableSession = true)]
        public DataSet Kontakty_GetDaneSzczegolowe(int id)
        {
            this.stanSesji.CzyZalogowany();

            var kontakty = this.wsObjFactory.CreateWSKontakty();
            var wscommon = this.wsObjFactory.CreateWSCommon();
            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access to the company is checked first; 0 raises 00010.
                if (kontakty.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrFirmyAdmin
                    , stanSesji.User.PrFirmy
                    , "firmy", id, connection).Equals(0))
                {
                    throw new BOException("00010" /*"Nie masz praw do dostępu tej firmy."*/);
                }
            }

            DataSet data = new DataSet();

            DataTable czytanie = kontakty.GetDaneSzczegolowe(id);

            // Kontakty.Walidacja holds one row of three flags. Each flag is true only when the
            // stored NIP, PESEL or REGON is a string (DBNull gives false) and the matching
            // WSKontakty validator accepts it.
            DataTable walidacja = new DataTable("Kontakty.Walidacja");
            walidacja.Columns.Add("NIP", typeof(bool));
            walidacja.Columns.Add("PESEL", typeof(bool));
            walidacja.Columns.Add("REGON", typeof(bool));
            walidacja.Rows.Add(
                czytanie.Rows[0]["NIP"] is string ? kontakty.IsNip((string)czytanie.Rows[0]["NIP"]) : false,
                czytanie.Rows[0]["PESEL"] is string ? kontakty.IsPesel((string)czytanie.Rows[0]["PESEL"]) : false,
                czytanie.Rows[0]["REGON"] is string ? kontakty.IsRegon((string)czytanie.Rows[0]["REGON"]) : false
            );

            // The details are read a second time for the returned set; the first read only feeds
            // the validation row.
            data.Tables.Add(kontakty.GetDaneSzczegolowe(id));
            data.Tables.Add(kontakty.GetFirmyBezDanegoId(id));
            data.Tables.Add(kontakty.GetKancelarie());
            data.Tables.Add(kontakty.GetKategorie());
            data.Tables.Add(kontakty.GetKontaktyFirmy(id));
            data.Tables.Add(wscommon.GetPracownicy(stanSesji.User, false));
            // The company's cases come from WSSprawy, while its contact people come from
            // WSKontakty.
            data.Tables.Add(wssprawy.GetSprawy(id));
            data.Tables.Add(kontakty.GetOdbiorcyGiodo(id));
            data.Tables.Add(walidacja);

            return data;
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranej firmy", EnableSession = true)]
        public DataSet Kontakty_GetDaneSzczegoloweReset(int id)
        {
            this.stanSesji.CzyZalogowany();

            // Only PrFirmy equal to 2 may add; others get 00011. Only lookup tables are returned
            // here, with no defaults row.
            if (stanSesji.User.PrFirmy != 2)
            {
                throw new BOException("00011" /*"Nie masz uprawnien do dodawania firmy/osoby."*/);
            }

            var kontakty = this.wsObjFactory.CreateWSKontakty();
            var wscommon = this.wsObjFactory.CreateWSCommon();

            return new DataSet
            {
                Tables = 
                {
                    kontakty.GetFirmyBezDanegoId(id),
                    kontakty.GetKancelarie(),
                    kontakty.GetKategorie(),
                    wscommon.GetPracownicy(stanSesji.User, false)
                }
            };

        }

        [WebMethod(EnableSession = true)]
        public DataSet Kontakty_GetDaneFirmy(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kontakty = this.wsObjFactory.CreateWSKontakty();
            return kontakty.GetDaneFirmy(id);
        }

        [WebMethod(Description = "Zwraca osoby kontaktowe wybranej firmy", EnableSession = true)]
        public DataTable Kontakty_Getkontakty_firmy(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetKontaktyFirmy(id);
        }

        [WebMethod(Description = "Pobiera niepuste (jedno z dwóch) IMIE i NAZWISKO kontaktów dla wszystkich firm (posortowane po naziwsko, imie).", EnableSession = true)]
        public DataTable Kontakty_GetWszystkieKontaktyFirm()
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetWszystkieKontaktyFirm();
        }

        [WebMethod(Description = "Pobiera z tabeli FIRMY nazwy i symbole wszystkich firm. Niekiedy wykorzystywane w pobieraniu SPÓŁKI MATKI. Id firmy dla której wypelniamy formatke szczegółowe.<br>Jeśli id != 0 wówczas pierwszy wiersz jest pusty.", EnableSession = true)]
        public DataTable Kontakty_GetFirmyBezDanegoId(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetFirmyBezDanegoId(id);
        }

        [WebMethod(Description = "Pobiera z tabeli FIRMY nazwy i symbole wszystkich firm niezależnie od identyfikatora.", EnableSession = true)]
        public DataTable Kontakty_GetFirmy()
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            // Passing 0 asks GetFirmy for every company.
            return kont.GetFirmy(0);
        }

        [WebMethod(Description = "Pobiera z tabeli FIRMY nazwy i symbole firm posiadajace sprawy.", EnableSession = true)]
        public DataTable Kontakty_GetFirmyZeSprawami()
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            // Passing 0 asks for every company that has cases.
            return kont.GetFirmyZeSprawami(0);
        }

        [WebMethod(Description = "Zwraca postortowane kategorie.", EnableSession = true)]
        public DataTable Kontakty_GetKategorie()
        {
            this.stanSesji.CzyZalogowany();

            var kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetKategorie();
        }

        [WebMethod(Description = "Zwraca posortowane według nazw kancelarie.", EnableSession = true)]
        public DataTable Kontakty_GetKancelarie()
        {
            this.stanSesji.CzyZalogowany();

            var kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetKancelarie();
        }

        [WebMethod(Description = "Zwraca wszystkie miasta dla wszystkich kontaktów. Miasta nie powtarzają się oraz są posortowane.", EnableSession = true)]
        public DataTable Kontakty_GetMiasta()
        {
            this.stanSesji.CzyZalogowany();

            var kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetMiasta();
        }

        [WebMethod(Description = "Zwraca wszystkie kraje dla wszystkich kontaktów. Kraje nie powtarzają się oraz są posortowane.", EnableSession = true)]
        public DataTable Kontakty_GetKraje()
        {
            this.stanSesji.CzyZalogowany();

            var kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetKraje();
        }

        [WebMethod(Description = "Uaktualnia informacje o firmie i jej osobach kontaktowych. Jeżeli ID == 0 to wtedy dodaje nową firmę (insert).", EnableSession = true)]
        public DataSet Kontakty_Insert(bool wymusUpdate, string data, String[][][] dane, String[][][][] kontakty, String[][][][] odbiorcyGiodo)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            // The company fields are converted by tableToDictionary; contact people and GIODO
            // recipients use the hand-written loops below.
            Dictionary<string, string> dictionary = tableToDictionary(dane);

            System.Collections.ArrayList ar_kontakty = new System.Collections.ArrayList();

            // Each kontakty[i] is one person, given as field pairs: kontakty[i][k][0][0] is the
            // field name and kontakty[i][k][1][0] the value, with a missing or empty value stored
            // as null. Each person becomes a dictionary in ar_kontakty, and a repeated field name
            // within one person throws from Dictionary.Add.
            for (int i = 0; i < kontakty.Length; i++)
            {
                Dictionary<string, string> osoba = new Dictionary<string, string>();
                for (int k = 0; k < kontakty[i].Length; k++)
                {
                    if (kontakty[i][k][1] == null || string.IsNullOrEmpty(kontakty[i][k][1][0]))
                    {
                        osoba.Add(kontakty[i][k][0][0], null);
                    }
                    else
                    {
                        osoba.Add(kontakty[i][k][0][0], kontakty[i][k][1][0]);
                    }
                }
                ar_kontakty.Add(osoba);
            }

            //GIODO
            System.Collections.ArrayList ar_giodo = new System.Collections.ArrayList();

            // odbiorcyGiodo uses the same layout and the same rules and fills ar_giodo.
            for (int i = 0; i < odbiorcyGiodo.Length; i++)
            {
                Dictionary<string, string> osoba = new Dictionary<string, string>();
                for (int k = 0; k < odbiorcyGiodo[i].Length; k++)
                {
                    if (odbiorcyGiodo[i][k][1] == null || string.IsNullOrEmpty(odbiorcyGiodo[i][k][1][0]))
                    {
                        osoba.Add(odbiorcyGiodo[i][k][0][0], null);
                    }
                    else
                    {
                        osoba.Add(odbiorcyGiodo[i][k][0][0], odbiorcyGiodo[i][k][1][0]);
                    }
                }
                ar_giodo.Add(osoba);
            }

            DataSet results = new DataSet();
            var kontaktyTable = this.wsObjFactory.CreateWSKontakty().Insert(
                wymusUpdate, date, dictionary, ar_kontakty, ar_giodo);

            results.Tables.Add(kontaktyTable);

            // Cases are reloaded only on success, but the contact list is reloaded every time from
            // the first result row's ID, so that row must carry an ID even when the save failed.
            if ((bool)kontaktyTable.Rows[0]["UDALO_SIE"])
            {
                var wssprawy = this.wsObjFactory.CreateWSSprawy();
                results.Tables.Add(wssprawy.GetSprawy((int)kontaktyTable.Rows[0]["ID"]));
            }

            results.Tables.Add(this.wsObjFactory.CreateWSKontakty().GetKontaktyFirmy((int)kontaktyTable.Rows[0]["ID"]));

            return results;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Kontakty_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            var kont = this.wsObjFactory.CreateWSKontakty();

            // Shared Delete with the table name FIRMY and czyEdycjaFirmy as the edit check.
            return kont.Delete("FIRMY", id, stanSesji.User, kont.czyEdycjaFirmy);
        }
        [WebMethod(EnableSession = true)]
        public int Kontakty_GetPrawo(int idKontaktu)
        {
            this.stanSesji.CzyZalogowany();

            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Returns getPrawo's value for the company from the admin and module rights; 0
                // means no access.
                return wsKontakty.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrFirmyAdmin
                    , stanSesji.User.PrFirmy
                    , "firmy", idKontaktu, connection);
            }
        }

        [WebMethod(Description = "Zwraca konfiguracje (NAZWA, TYP, MAX_DLUGOSC, OBOWIAZKOWE, MASKA, WYSYLAJ).", EnableSession = true)]
        public DataTable Kontakty_GetKonfiguracja()
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetKonfiguracja();
        }

        [WebMethod(EnableSession = true)]
        public bool Kontakty_IsNip(string nip)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.IsNip(nip);
        }

        [WebMethod(Description = "Sprawdza poprawność reginu.", EnableSession = true)]
        public bool Kontakty_IsRegon(string regon)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.IsRegon(regon);
        }

        [WebMethod(Description = "Sprawdza poprawność peselu.", EnableSession = true)]
        public bool Kontakty_IsPesel(string pesel)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.IsPesel(pesel);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Kontakty_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();
            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            // The company list for the search form comes from GetFirmy(0, false, true), unlike the
            // forms, which pass true as the second argument.
            DataSet data = new DataSet
            {
                Tables = 
                    {   
                        kont.GetKategorie(),
                        kont.GetKancelarie(),
                        kont.GetWszystkieKontaktyFirm(),
                        kont.GetKraje(),
                        kont.GetMiasta(),
                        kont.GetFirmy(0, false, true),
                        wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju())
                    }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Kontakty_GetDaneDoPoczty(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();

            return kont.GetDaneDoPoczty(id);
        }

        [WebMethod(Description = "Zwraca szblon podaanej sprawy.", EnableSession = true)]
        public DataSet Kontakty_GetDaneKategorii(int id, string kategoria)
        {
            this.stanSesji.CzyZalogowany();
            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();
            return new DataSet
            {
                Tables = 
                {
                    kont.GetSzablon(kategoria)
                }
            };
        }

        #endregion

        [WebMethod(Description = "Zwraca koszty sprawy.", EnableSession = true)]
        public DataTable Koszty_GetKoszty(int id)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKoszty().GetKosztySprawy(id);
        }

        [WebMethod(Description = "Zwraca liste kosztow.", EnableSession = true)]
        public DataSet Koszty_GetLista(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int zafakturowane,
            int obciazenie,
            string rodzaj,
            string wprowadzajacy,
            string data_od,
            string data_do,
            string opis,
            bool pierwszeWejscie)
        {
            this.stanSesji.CzyZalogowany();

            WSKoszty kz = this.wsObjFactory.CreateWSKoszty();

            var nrFirm = new List<int>();

            // Company ids are folded into case ids, and the session list state is
            // stanSesji.KosztyPoprzedniaGetLista.
            List<int> listaIdSpraw = kz.IdSprawDlaFirm(idFirm, idSpraw);

            return kz.GetLista(id, nrFirm, listaIdSpraw, nrStrony, iloscNaStronie, poleSortowania, rosnaco,
                zafakturowane, obciazenie, rodzaj, wprowadzajacy, data_od, data_do, opis, stanSesji.KosztyPoprzedniaGetLista, pierwszeWejscie);
        }

        [WebMethod(EnableSession = true)]
        public DataSet Koszty_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            WSKoszty kz = this.wsObjFactory.CreateWSKoszty();
            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            DataSet data = new DataSet
            {
                Tables = 
                {
                    kz.GetRodzaje(),
                    wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju())
                }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Koszty_GetSprawy(int idKosztu, int idFirmy)
        {
            return this.wsObjFactory.CreateWSKoszty().GetSprawy(idKosztu, idFirmy);
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranego kosztu.", EnableSession = true)]
        public DataSet Koszty_GetDaneSzczegolowe(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSKontakty kont = this.wsObjFactory.CreateWSKontakty();
            WSCommon wscommon = this.wsObjFactory.CreateWSCommon();
            WSKoszty kosz = this.wsObjFactory.CreateWSKoszty();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access to the cost is checked first; 0 raises 60012.
                if (kosz.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrKosztyAdmin
                    , stanSesji.User.PrKoszty
                    , "koszty", id, connection).Equals(0))
                {
                    throw new BOException("60012" /*"Nie masz uprawnien do dostępu tego kosztu."*/);
                }
            }

            DataTable czytanie = kosz.GetDaneSzczegolowe(id);
            int idFirmy = (int)czytanie.Rows[0]["ID_FIRMY"];
            int idSprawy = (int)czytanie.Rows[0]["ID_SPRAWY"];

            DataSet data = new DataSet();

            data.Tables.Add(czytanie);
            data.Tables.Add(kont.GetFirmy(idFirmy, true, true));
            // Koszty GetSprawy takes the cost, its company and its current case.
            data.Tables.Add(kosz.GetSprawy(id, idFirmy, idSprawy));
            data.Tables.Add(kosz.GetCzynnosci(id));
            data.Tables.Add(kosz.GetTerminy(id));
            // DMS and DMSpro licenses get the cost's DMS documents; others get the old document
            // links.
            if (stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMS
                || stanSesji.Licencja.TypKlucza == BOLicencja.TKluczProgramType.DMSpro)
            {
                data.Tables.Add(kosz.GetDokumentyDms(id));
            }
            else
            {
                data.Tables.Add(kosz.GetDokumenty(id));
            }
            data.Tables.Add(kosz.GetZadania(id));
            data.Tables.Add(kosz.GetOpisy());
            data.Tables.Add(kosz.GetRodzaje());
            data.Tables.Add(wscommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(kosz.GetVaty());
            data.Tables.Add(wscommon.GetWaluty());

            data.AcceptChanges();
            return data;
        }


        [WebMethod(Description = "Zwraca dane szczegółowe wybranego kosztu. Reset.", EnableSession = true)]
        public DataSet Koszty_GetDaneSzczegoloweReset(int idFirmy, int idSprawy, int idCzynnosci, int idZadania, int idTerminu, int idDokumentu)
        {
            this.stanSesji.CzyZalogowany();

            // Only PrKoszty equal to 2 may add; others get 60013.
            if (stanSesji.User.PrKoszty != 2)
            {
                throw new BOException("60013" /*"Nie masz uprawnien do dodawania kosztow."*/);
            }

            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsCommon = this.wsObjFactory.CreateWSCommon();
            var wsKoszty = this.wsObjFactory.CreateWSKoszty();

            // The full company list gets a DOMYSLNA column, and only the row matching idFirmy is
            // set to true while the others stay DBNull. When idFirmy is 0 or not listed, the id
            // falls back to the first row, but no row is flagged.
            DataTable lista = wsKontakty.GetFirmy(0, true, true);
            bool nieZnalazlemFirmy = true;

            lista.Columns.Add("DOMYSLNA", typeof(System.Boolean));
            foreach (var row in lista.Rows)
            {
                var rowd = ((System.Data.DataRow)row);
                int id = (int)rowd["ID"];
                if (id.Equals(idFirmy))
                {
                    rowd["DOMYSLNA"] = true;
                    nieZnalazlemFirmy = false;
                    break;
                }
            }

            if (idFirmy.Equals(0) | nieZnalazlemFirmy)
                if (lista.Rows.Count > 0)
                    idFirmy = (int)lista.Rows[0]["ID"];

            // Koszty.GetReset has a single DATA value from GetData.
            var dataTab = new System.Data.DataTable("Koszty.GetReset");
            dataTab.Columns.Add("DATA", typeof(string));
            dataTab.Rows.Add(wsCommon.GetData(stanSesji.ConnectionString));

            var data = new DataSet();
            data.Tables.Add(lista);
            // Cases are loaded for the preselected company with 0 for both the cost and the case.
            data.Tables.Add(wsKoszty.GetSprawy(0, idFirmy, 0));
            data.Tables.Add(wsKoszty.GetOpisy());
            data.Tables.Add(wsKoszty.GetRodzaje());
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsKoszty.GetVaty());
            data.Tables.Add(wsCommon.GetWaluty());
            data.Tables.Add(dataTab);

            // Optional sources with an id above 0 add projected Czynnosci, task and term tables,
            // and a document table from GetSimpleData, each under a Koszty.* name.
            if (idCzynnosci > 0)
            {
                var dane = wsObjFactory.CreateWSCzynnosci().GetDaneSzczegolowe(idCzynnosci).AsEnumerable().Select(
                        (p) => new
                        {
                            ID = p.Field<int>("ID"),
                            OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                            DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                            OPIS_WYKONANIA = p.Field<string>("OPIS_WYKONANIA"),
                            CZAS = p.Field<double>("CZAS")
                        }
                    );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Koszty.GetCzynnosci"));
            }

            if (idZadania > 0)
            {
                var dane = wsObjFactory.CreateWSZadania().GetDaneSzczegolowe(idZadania).AsEnumerable().Select(
                    (p) => new
                    {
                        ID = p.Field<int>("ID"),
                        OPIS = p.Field<string>("OPIS"),
                        DATA_OD = p.Field<string>("DATA_OD"),
                        DATA_DO = p.Field<string>("DATA_DO"),
                        OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                        OS_ZLECAJACA = p.Field<string>("OS_ZLECAJACA"),
                        DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA"),
                        STATUS = p.Field<int>("STATUS"),
                        PRIORYTET = p.Field<int>("PRIORYTET"),
                        CZAS = p.Field<double>("CZAS")
                    }
                );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Koszty.GetZadania"));
            }

            if (idTerminu > 0)
            {
                var dane = wsObjFactory.CreateWSKalendarz().GetDaneSzczegolowe(idTerminu).AsEnumerable().Select(
                      (p) => new
                      {
                          ID = p.Field<int>("ID"),
                          OPIS = p.Field<string>("OPIS"),
                          DATA_OD = p.Field<string>("DATA_OD"),
                          DATA_DO = p.Field<string>("DATA_DO"),
                          OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                          DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA")
                      }
                  );
                data.Tables.Add(MyExtenders.ToDataTable(dane, "Koszty.GetTerminy"));
            }

            if (idDokumentu > 0)
            {
                data.Tables.Add(wsObjFactory.CreateIWSDokumenty().GetSimpleData(idDokumentu, "Koszty.GetDokumenty"));
            }

            return data;
        }

        [WebMethod(Description = "Uaktualnia informacje o koszcie. Jeżeli ID == 0 to wtedy dodaje nowy koszt (insert).", EnableSession = true)]
        public DataSet Koszty_Insert(bool wymusUpdate, string data, String[][][] dane, String polaSprawaId, String polaCzynnosciId, String polaNumer,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychTerminow,
            List<int> idDolaczonychZadan,
            List<int> idDolaczonychDokumentow)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            Dictionary<string, string> dictionary = tableToDictionary(dane);

            DataSet results = new DataSet();

            // The insert result is always returned. Field linking follows Dokumenty_Insert:
            // polaNumer is required, and polaSprawaId takes precedence over polaCzynnosciId.
            var insertTable = this.wsObjFactory.CreateWSKoszty().Insert(wymusUpdate, date, dictionary, idDolaczonychCzynnosci, idDolaczonychTerminow, idDolaczonychZadan, idDolaczonychDokumentow);
            results.Tables.Add(insertTable);

            if (!string.IsNullOrEmpty(polaNumer))
            {
                if (!string.IsNullOrEmpty(polaSprawaId))
                {
                    wsObjFactory.CreateWSSprawy().DoPolaDolaczModul(Int32.Parse(polaSprawaId), (int)insertTable.Rows[0]["ID"], Int32.Parse(polaNumer));
                }
                else if (!string.IsNullOrEmpty(polaCzynnosciId))
                {
                    wsObjFactory.CreateWSCzynnosci().DoPolaDolaczModul(Int32.Parse(polaCzynnosciId), (int)insertTable.Rows[0]["ID"], Int32.Parse(polaNumer));
                }
            }

            return results;
        }

        [WebMethod(EnableSession = true)]
        public DataTable Koszty_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            var wsKoszty = this.wsObjFactory.CreateWSKoszty();

            // Shared Delete with the table name KOSZTY and czyEdycjaKosztu as the edit check.
            return wsKoszty.Delete("KOSZTY", id, stanSesji.User, wsKoszty.czyEdycjaKosztu);
        }
        [WebMethod(EnableSession = true)]
        public int Koszty_GetPrawo(int idKosztu)
        {
            this.stanSesji.CzyZalogowany();

            var wsKoszty = this.wsObjFactory.CreateWSKoszty();
            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                return wsKoszty.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrKosztyAdmin
                    , stanSesji.User.PrKoszty
                    , "koszty", idKosztu, connection);
            }
        }

        [WebMethod(EnableSession = true)]
        public void Koszty_NieObciazaj(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            WSKoszty kos = this.wsObjFactory.CreateWSKoszty();

            // NieObciazaj gets the ids and the session user; the work per record is in WSKoszty.
            kos.NieObciazaj(id, stanSesji.User);
        }

        [WebMethod(Description = "Zwraca liste terminow do wyboru w dokumentach dla danej sprawy.", EnableSession = true)]
        public DataTable Koszty_GetKosztyWybor(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();
            return this.wsObjFactory.CreateWSKoszty().GetKosztyWybor(idSprawy);
        }
        #region Sprawy

        [WebMethod(EnableSession = true)]
        public DataTable Sprawy_GetKonfiguracja()
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy spr = this.wsObjFactory.CreateWSSprawy();

            return spr.GetKonfiguracja();
        }

        [WebMethod(Description = "Zwraca liste spraw (GRID w module Sprawy).", EnableSession = true)]
        public DataSet Sprawy_GetLista(int id, int[] idFirm, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            int zakonczone,
            int przyjete,
            string typ,
            string nazwa,
            string numer_wewnetrzny,
            string numer_porzadkowy,
            string kategoria,
            string osoba_zlecajaca,
            string osoba_prowadzaca,
            string etap,
            string data_przyjecia_od,
            string data_przyjecia_do,
            string data_zakonczenia_od,
            string data_zakonczenia_do,
            string forma_rozliczenia,
            string sygnatura,
            string sad,
            string wartosc_uniwersalna,
            string strona,
            bool pierwszeWejscie)

        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            List<int> lsID = new List<int>();
            // idFirm becomes the company list and an empty case list is passed;
            // stanSesji.SprawyPoprzedniaGetLista is the session list state.
            return sp.GetLista(id, idFirm.ToList(), lsID, nrStrony, iloscNaStronie, poleSortowania, rosnaco,
                zakonczone,
                przyjete,
                typ,
                nazwa,
                numer_wewnetrzny,
                numer_porzadkowy,
                kategoria,
                osoba_zlecajaca,
                osoba_prowadzaca,
                etap,
                data_przyjecia_od,
                data_przyjecia_do,
                data_zakonczenia_od,
                data_zakonczenia_do,
                sygnatura,
                sad,
                wartosc_uniwersalna,
                strona,
                stanSesji.SprawyPoprzedniaGetLista,
                pierwszeWejscie);
        }
        [WebMethod(Description = "Zwraca dane szczegółowe wybranej sprawy.", EnableSession = true)]
        public DataSet Sprawy_GetDaneSzczegolowe(int id)
        {
            this.stanSesji.CzyZalogowany();

            var sp = this.wsObjFactory.CreateWSSprawy();
            var kontakty = this.wsObjFactory.CreateWSKontakty();
            var wscommon = this.wsObjFactory.CreateWSCommon();
            var wscz = this.wsObjFactory.CreateWSCzynnosci();
            var wske = this.wsObjFactory.CreateWSKalendarz();
            var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();
            var wskos = this.wsObjFactory.CreateWSKoszty();
            var wszad = this.wsObjFactory.CreateWSZadania();

            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                // Access to the case is checked first; 0 raises 10001.
                if (sp.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrSprawyAdmin
                    , stanSesji.User.PrSprawy
                    , "sprawy", id, connection).Equals(0))
                {
                    throw new BOException("10001"/*Nie masz praw do dostępu tej sprawy*/);
                }
            }

            // The details are read before the lists because the company list needs their ID_FIRMY.
            DataTable czytanie = sp.GetDaneSzczegolowe(id);

            DataSet data = new DataSet();

            data.Tables.Add(kontakty.GetFirmy((int)czytanie.Rows[0]["ID_FIRMY"], true, true));
            data.Tables.Add(sp.GetKategorie());
            data.Tables.Add(wscommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wscz.GetCzynnosci(id));
            data.Tables.Add(wske.GetTerminy(id));
            data.Tables.Add(wszad.GetZadania(id));

            // Documents are added only when a document module exists and the case has documents.
            if (wsDokumenty != null)
            {
                DataTable dokumenty = wsDokumenty.GetDokumentySprawy(id);
                if (dokumenty.Rows.Count > 0)
                    data.Tables.Add(dokumenty);
            }

            data.Tables.Add(wskos.GetKosztySprawy(id));
            data.Tables.Add(czytanie);
            data.Tables.Add(sp.GetEtapy(id));
            // Two repertorium tables are sent here, for 1 and 0; the Insert methods reload three,
            // including 2.
            data.Tables.Add(sp.GetTabelkiRepertorium(id, 1));
            data.Tables.Add(sp.GetTabelkiRepertorium(id, 0));//poz.strona
            data.Tables.Add(sp.GetProwadzaceOsoby(id));
            data.AcceptChanges();
            return data;
        }

        [WebMethod(Description = "Zwraca dane szczegółowe wybranej sprawy. Reset.", EnableSession = true)]
        public DataSet Sprawy_GetDaneSzczegoloweReset()
        {
            this.stanSesji.CzyZalogowany();

            // Only PrSprawy equal to 2 may add; others get 10002.
            if (stanSesji.User.PrSprawy != 2)
            {
                throw new BOException("10002" /*"Nie masz uprawnien do dodawania sprawy."*/);
            }

            var wsKontakty = this.wsObjFactory.CreateWSKontakty();
            var wsSprawy = this.wsObjFactory.CreateWSSprawy();
            var wsCommon = this.wsObjFactory.CreateWSCommon();

            var reset = new System.Data.DataTable("Sprawy.GetReset");
            reset.Columns.Add("OS_WPISUJACA", typeof(string));
            reset.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            reset.Rows.Add(stanSesji.User.Nazwa, wsCommon.GetData(stanSesji.ConnectionString));

            DataSet data = new DataSet();

            data.Tables.Add(wsKontakty.GetFirmy(0, true, true));
            var kategorie = wsSprawy.GetKategorie();
            data.Tables.Add(kategorie);
            // Only the first category whose DOMYSLNA is true adds its template and stages; unlike
            // the other modules, the loop stops at the first flagged row. With no flagged
            // category, neither table is sent.
            foreach (var row in kategorie.Rows)
            {
                var rowd = ((System.Data.DataRow)row);
                if ((bool)rowd["DOMYSLNA"])
                {
                    // rowd["ID"] as string gives null when the column holds a non-string value,
                    // and that null is what GetSzablon and GetEtapy then receive.
                    data.Tables.Add(wsSprawy.GetSzablon(rowd["ID"] as string));
                    data.Tables.Add(wsSprawy.GetEtapy(0, rowd["ID"] as string));
                    break;
                }
            }
            data.Tables.Add(wsCommon.GetPracownicy(stanSesji.User, false));
            data.Tables.Add(wsSprawy.GetProwadzaceOsoby(0));
            data.Tables.Add(reset);
            data.AcceptChanges();
            return data;
        }
        [WebMethod(Description = "Zwraca sprawy podanej firmy.", EnableSession = true)]
        public DataTable Sprawy_GetStrony()
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            return wssprawy.GetStrony();
        }

        [WebMethod(Description = "Zwraca szblon podaanej sprawy.", EnableSession = true)]
        public DataSet Sprawy_GetDaneKategorii(int id, string kategoria)
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();
            // Template and stages of a category; the stages are also requested for the given case
            // id.
            return new DataSet
            {
                Tables = 
                {
                    wssprawy.GetSzablon(kategoria),
                    wssprawy.GetEtapy(id, kategoria),
                }
            };
        }
        [WebMethod(Description = "Zwraca sprawy podanej firmy.", EnableSession = true)]
        public DataTable Sprawy_GetSady()
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            return wssprawy.GetSady();
        }
        [WebMethod(Description = "Zwraca sprawy podanej firmy.", EnableSession = true)]
        public DataTable Sprawy_GetSygnatury()
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            return wssprawy.GetSygnatury();
        }

        [WebMethod(Description = "Zwraca sprawy podanej firmy.", EnableSession = true)]
        public DataTable Sprawy_GetSprawy(int id)
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetSprawy(id);
        }

        [WebMethod(Description = "Zwraca sprawy wszystkich firm.", EnableSession = true)]
        public DataTable Sprawy_GetWszystkieSprawy()
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetWszystkieSprawy();
        }

        [WebMethod(Description = "Zwraca kategorie spraw.", EnableSession = true)]
        public DataTable Sprawy_GetKategorie()
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetKategorie();
        }

        [WebMethod(Description = "Zwraca etapy spraw w zaleznosci od podanej kategorii.", EnableSession = true)]
        public DataTable Sprawy_GetEtapy(int id, string kategoria)
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetEtapy(id, kategoria);
        }

        [WebMethod(Description = "Zwraca zbior wszystkich numerow wewnetrznych.", EnableSession = true)]
        public DataTable Sprawy_GetNumeryWewnetrzne()
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetNumeryWewnetrzne();
        }


        [WebMethod(Description = "Zwraca zbior wszystkich numerow porzadkowych.", EnableSession = true)]
        public DataTable Sprawy_GetNumeryPorzadkowe()
        {
            this.stanSesji.CzyZalogowany();

            WSSprawy sp = this.wsObjFactory.CreateWSSprawy();

            return sp.GetNumeryPorzadkowe();
        }

        [WebMethod(EnableSession = true)]
        public DataTable Sprawy_Delete(int[] id)
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            // Shared Delete with the table name SPRAWY and czyEdycjaSprawy as the edit check.
            return wssprawy.Delete("SPRAWY", id, stanSesji.User, wssprawy.czyEdycjaSprawy);
        }
        [WebMethod(EnableSession = true)]
        public int Sprawy_GetPrawo(int idSprawy)
        {
            this.stanSesji.CzyZalogowany();

            var wsSprawy = this.wsObjFactory.CreateWSSprawy();
            using (var connection = new ConnectionProvider(stanSesji.ConnectionString, stanSesji.User))
            {
                return wsSprawy.getPrawo(
                    stanSesji.User
                    , stanSesji.User.PrSprawyAdmin
                    , stanSesji.User.PrSprawy
                    , "sprawy", idSprawy, connection);
            }
        }


        [WebMethod(Description = "Uaktualnia informacje o sprawie. Jeżeli ID == 0 to wtedy dodaje nową sprawę (insert).", EnableSession = true)]
        public DataSet Sprawy_Insert(bool wymusUpdate, string data, String[][][] dane, String[][][] repertorium, string[] osobyProwadzace)
        {
            this.stanSesji.CzyZalogowany();

            DateTime date;
            if (!DateTime.TryParse(data, out date))
                date = DateTime.MaxValue;

            // The case fields are converted by tableToDictionary; repertorium rows use the loop
            // below.
            Dictionary<string, string> dictionary = tableToDictionary(dane);

            System.Collections.ArrayList ar_repertorium = new System.Collections.ArrayList();

            // Unlike kontakty, repertorium entries are one level shallower: repertorium[i][k][0]
            // is the field name and repertorium[i][k][1] the value. Only a null value is stored as
            // null, so an empty string is kept as it is.
            for (int i = 0; i < repertorium.Length; i++)
            {
                Dictionary<string, string> osoba = new Dictionary<string, string>();
                for (int k = 0; k < repertorium[i].Length; k++)
                {
                    if (repertorium[i][k][1] == null)
                    {
                        osoba.Add(repertorium[i][k][0], null);
                    }
                    else
                    {
                        osoba.Add(repertorium[i][k][0], repertorium[i][k][1]);
                    }
                }
                ar_repertorium.Add(osoba);
            }

            var result = new DataSet();
            var spr = this.wsObjFactory.CreateWSSprawy();
            // osobyProwadzace goes straight to Insert along with the repertorium dictionaries.
            DataTable insert = spr.Insert(wymusUpdate, date, dictionary, ar_repertorium, osobyProwadzace);
            result.Tables.Add(insert);

            // On success the case-level lists are reloaded for the returned ID, including the
            // three repertorium tables for 2, 0 and 1.
            if ((bool)insert.Rows[0]["UDALO_SIE"])
            {
                var wscz = this.wsObjFactory.CreateWSCzynnosci();
                var wske = this.wsObjFactory.CreateWSKalendarz();
                var wsDokumenty = this.wsObjFactory.CreateIWSDokumenty();
                var wskos = this.wsObjFactory.CreateWSKoszty();
                var wssp = this.wsObjFactory.CreateWSSprawy();


                result.Tables.Add(wscz.GetCzynnosci((int)insert.Rows[0]["ID"]));
                result.Tables.Add(wske.GetTerminy((int)insert.Rows[0]["ID"]));

                if (wsDokumenty != null)
                {
                    DataTable dokumenty = wsDokumenty.GetDokumentySprawy((int)insert.Rows[0]["ID"]);
                    if (dokumenty.Rows.Count > 0)
                        result.Tables.Add(dokumenty);
                }

                result.Tables.Add(wskos.GetKosztySprawy((int)insert.Rows[0]["ID"]));
                int idSprawy = (int)insert.Rows[0]["ID"];
                result.Tables.Add(wssp.GetTabelkiRepertorium(idSprawy, 2));//partnerzy
                result.Tables.Add(wssp.GetTabelkiRepertorium(idSprawy, 0));//poz.strona
                result.Tables.Add(wssp.GetTabelkiRepertorium(idSprawy, 1));//przeciwn.
            }
            return result;
        }


        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            var kontakty = this.wsObjFactory.CreateWSKontakty();
            var wscommon = this.wsObjFactory.CreateWSCommon();
            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            // The search-form lookups are gathered by the collection initializer, so each table
            // name must be distinct within the DataSet.
            DataSet data = new DataSet
            {
                Tables = 
                {
                    wscommon.GetPracownicy(stanSesji.User, wscommon.GetUkryjNieaktywneWSzukaju()),
                    wssprawy.GetNumeryPorzadkowe(),
                    wssprawy.GetNumeryWewnetrzne(),
                    wssprawy.GetKategorie(),
                    wssprawy.GetWszystkieSprawy(),
                    wssprawy.GetWszystkieEtapy(),
                    wssprawy.GetSady(),
                    wssprawy.GetStrony(),
                    wssprawy.GetSygnatury(),

                }
            };
            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetDrzewkoSadow(bool proszePrzyslacZBazySadow, int idInstytucji)
        {
            this.stanSesji.CzyZalogowany();

            var wscommon = this.wsObjFactory.CreateWSCommon();
            var wssprawy = this.wsObjFactory.CreateWSSprawy();

            // With proszePrzyslacZBazySadow the DataSet starts from GetDrzewkoInstytucji;
            // otherwise it starts empty. The region list, the departments and the program's own
            // court repertorium are added in both cases.
            DataSet data = new DataSet();
            //Baza sadow jest zainstalowana
            if (proszePrzyslacZBazySadow)
            {
                data = wscommon.GetDrzewkoInstytucji();
            }
            else
            {
                data = new DataSet();
            }

            //Drzewko sadow
            DataTable drzewko = wscommon.GetInstytucjeWybranegoRegionu(true, 0, 0);
            // The region list is requested with true, 0, 0, the same first argument
            // Sprawy_GetSadyWybranegoRegionu uses.
            data.Tables.Add(drzewko);

            //Wydzialy wybranej instytucji
            DataTable wydziały = wscommon.GetWydzialyWybranejInstytucji(idInstytucji);
            // Departments of idInstytucji are added even when it is 0.
            data.Tables.Add(wydziały);

            //Drzewo spraw w programie
            DataTable repertoriumSadyZBazyProgramu = wssprawy.GetRepertoriumSadyZBazyProgramu();
            data.Tables.Add(repertoriumSadyZBazyProgramu);

            data.AcceptChanges();
            return data;
        }

        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetSadyWybranegoRegionu(int poziom, int id)
        {
            this.stanSesji.CzyZalogowany();
            var wscommon = this.wsObjFactory.CreateWSCommon();
            var data = new DataSet
            {
                Tables =
                    { 
                        wscommon.GetInstytucjeWybranegoRegionu(true, poziom, id)
                    }
            };
            data.AcceptChanges();
            return data;
        }
        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetWydzialyWybranegoSadu(int id)
        {
            this.stanSesji.CzyZalogowany();

            var wscommon = this.wsObjFactory.CreateWSCommon();
            var data = new DataSet
            {
                Tables =
                    { 
                        wscommon.GetWydzialyWybranejInstytucji(id)
                    }
            };
            data.AcceptChanges();
            return data;
        }
        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetRepertoriumFirmy(int biezacaSprawa)
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();
            var data = new DataSet
            {
                Tables =
                    { 
                        wssprawy.GetRepertoriumFirmy(biezacaSprawa)
                    }
            };
            data.AcceptChanges();
            return data;
        }
        [WebMethod(EnableSession = true)]
        public DataSet Sprawy_GetKategorieUczestnikow()
        {
            this.stanSesji.CzyZalogowany();

            var wssprawy = this.wsObjFactory.CreateWSSprawy();
            var results = new DataSet
            {
                Tables =
                    { 
                        wssprawy.GetKategorieUczestnikow()
                    }
            };
            results.AcceptChanges();
            return results;
        }

        #endregion

        [WebMethod(EnableSession = true)]
        public DataSet Finanse_GetLista(int id, int[] idFirm, int[] idSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco,
            bool pierwszeWejscie,
            string dataOd,
            string dataDo,
            string dataPlatnosciOd,
            string dataPlatnosciDo,
            int rozliczone,
            string kwotaOd,
            string kwotaDo,
            int sprzedawca
            )
        {
            this.stanSesji.CzyZalogowany();

            var finanse = this.wsObjFactory.CreateFinanse();

            // The filters and stanSesji.FinansePoprzedniaGetLista are forwarded to the Finanse
            // module created by CreateFinanse.
            return finanse.GetLista(id, nrStrony, iloscNaStronie, poleSortowania, rosnaco, pierwszeWejscie,
                dataOd, dataDo, dataPlatnosciOd, dataPlatnosciDo, rozliczone, kwotaOd, kwotaDo, sprzedawca
                , stanSesji.FinansePoprzedniaGetLista
                );
        }

        [WebMethod(EnableSession = true)]
        public DataSet Finanse_GetSzukaj()
        {
            this.stanSesji.CzyZalogowany();

            var wsFinanse = this.wsObjFactory.CreateFinanse();

            // One table of sellers for the search form, marked unchanged before returning.
            DataSet data = new DataSet
            {
                Tables = 
                {
                    wsFinanse.GetSprzedawcy()
                }
            };
            data.AcceptChanges();
            return data;
        }
    }
}
