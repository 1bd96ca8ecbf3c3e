/*
 * Handles login checks, web session bookkeeping and small shared lookups. Loguj checks credentials
 * by opening a database connection as that user and returns the connection string, which
 * SetUpConnectionString can store in the inherited field. Most other methods run one query through
 * CreateConnectionProvider; a few take a connection string or provider passed in by the caller.
 * Web sessions live in sesje_www: ZalogujUzytkownika writes a row, OdswiezSesje bumps its refresh
 * time and WylogujUzytkownika deletes it. The session checks and counts treat a row as live only
 * if it was refreshed within the last three minutes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using BO;
using DAL;

namespace WSModule
{
    public class WSCommon : WSBase
    {
        /// <summary>
        /// Class-level NLog logger. A failed login is written at Info level with the login, and a
        /// failing court database check at Warn level.
        /// </summary>
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor without arguments. Loguj, CzyKlient, GetKonfiguracja and the methods that
        /// take an explicit connection string need nothing from the base state.
        /// </summary>
        public WSCommon()
        { }

        /// <summary>
        /// Passes the connection string, user and right name to WSBase. The query methods rely on
        /// that base state, such as CreateConnectionProvider and the user used by
        /// GetOknoPoczatkowe.
        /// </summary>
        public WSCommon(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        /// <summary>
        /// Checks credentials by opening a connection as that database user. Server and database
        /// come from the appSettings keys serwerBazy and bazaDanych, the login and password go
        /// straight into the connection string, and the charset is fixed to WIN1250. On success the
        /// full connection string is returned for later use. A DbException is logged with the login
        /// and becomes an empty string; other exception types are not caught and reach the caller.
        /// </summary>
        public string Loguj(string user, string password)
        {
            //Baza z ustawien aplikacji, uzytkownik bazy = login
            var builder = new DbConnectionStringBuilder();
            builder["data source"] = ConfigurationManager.AppSettings["serwerBazy"];
            builder["initial catalog"] = ConfigurationManager.AppSettings["bazaDanych"];
            builder["user id"] = user;
            builder["password"] = password;
            builder["charset"] = "WIN1250";
            try
            {
                // The provider is disposed right after Open, so this connection exists only to
                // test the credentials.
                using (var cp = new ConnectionProvider(builder.ConnectionString, null))
                {
                    cp.Connection.Open();
                }
            }
            catch (DbException ex)
            {
                logger.Info(ex, "Logowanie do bazy nieudane: " + user);
                return "";
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Replaces the inherited connectionString field, for example with a string returned by
        /// Loguj.
        /// </summary>
        public void SetUpConnectionString(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The cast expects a single non-null integer, so an empty settings table or a null
        /// nr_kp_web makes it throw.
        /// </summary>
        public int GetNrKpWeb()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select nr_kp_web from ustawienia";
                return (int)cp.ExecuteScalar();
            }
        }

        /// <summary>
        /// A login counts as a client when it has at least one row in pracownicy_firmy, the table
        /// that links logins to companies in StworzUzytkownika. It runs on the connection string
        /// passed in, not on the instance's.
        /// </summary>
        public bool CzyKlient(string connectionString, string user)
        {
            using (var cp = new ConnectionProvider(connectionString, null))
            {
                cp.CommandText = "select count(*) from pracownicy_firmy where symbol = @login";
                cp.AddParameter("@login", user);
                return (int)cp.ExecuteScalar() > 0;
            }
        }

        /// <summary>
        /// Delegates to KomponentLicencji.PobierzLicencje with the credentials, the client flag and
        /// the client-side date. No query runs here.
        /// </summary>
        public BOLicencja GetInfoDaneLicencyjne(string user, string password, bool czyKlient, DateTime clientDate)
        {
            return KomponentLicencji.PobierzLicencje(user, password, czyKlient, clientDate);
        }

        /// <summary>
        /// Reads the database's current time through the given provider when one is passed, so it
        /// shares that provider's connection. Otherwise it builds a provider from connectionString
        /// and disposes it afterwards.
        /// </summary>
        public static DateTime GetCurrentDbDate(string connectionString, DAL.ConnectionProvider cp)
        {
            if (cp != null)
                return cp.AktulanyCzas(true);
            using (cp = new ConnectionProvider(connectionString, null))
                return cp.AktulanyCzas(true);
        }

        public bool CzyUzytkownikAktywny(string user)
        {
            return czyPracownik(user, "aktywny = 1");
        }

        public bool CzyZablokowanyUzytkownik(string user)
        {
            return czyPracownik(user, "zablokowany = 1");
        }

        public bool CzyUzytownikMusiZmienicHaslo(string user)
        {
            return czyPracownik(user, "zmien_haslo = 1");
        }

        /// <summary>
        /// Counts pracownicy rows for the login that also satisfy warunek, a SQL fragment appended
        /// verbatim. The three public wrappers above each pass a fixed column = 1 test. A login
        /// with no pracownicy row yields false for all three.
        /// </summary>
        private bool czyPracownik(string user, string warunek)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select count(*) from pracownicy where symbol = @login and " + warunek;
                cp.AddParameter("@login", user);
                return (int)cp.ExecuteScalar() > 0;
            }
        }

        //Zalogowani webowo: wpis w SESJE_WWW odswiezony w czasie sesji (Session.Timeout = 3 minuty przy logowaniu)
        private const string zalogowaniWWW = "from sesje_www s where s.data_odswiezenia > dateadd(-3 minute to current_timestamp)";

        /// <summary>
        /// Looks for a live sesje_www row of the login on the caller's provider, which must not be
        /// null. Parameters are cleared first because that provider may still carry parameters from
        /// an earlier command.
        /// </summary>
        public bool CzyZalogownyUzytkownik(string user, string connectionString, DAL.ConnectionProvider cp)
        {
            cp.ClearParameters();
            cp.CommandText = "select count(*) " + zalogowaniWWW + " and s.symbol = @login";
            cp.AddParameter("@login", user);
            return (int)cp.ExecuteScalar() > 0;
        }

        /// <summary>
        /// True while the other live client sessions number fewer than the limit. With a limit of
        /// 5, four other clients online pass the check and five fail it. The login itself is left
        /// out of the count, so logging in again with the same user does not use up a slot.
        /// </summary>
        public bool CzyDobraLiczbaKlientow(int usersCountWWW, string user)
        {
            return liczbaZalogowanychWWW(user, true) < usersCountWWW;
        }

        /// <summary>
        /// Same limit check for live sessions whose login has no pracownicy_firmy row.
        /// </summary>
        public bool CzyDobraLiczbaUzytkownikow(int usersCountWeb, string user)
        {
            return liczbaZalogowanychWWW(user, false) < usersCountWeb;
        }

        //Inni zalogowani webowo klienci (loginy z firmami w PRACOWNICY_FIRMY) albo pracownicy
        private int liczbaZalogowanychWWW(string user, bool klienci)
        {
            // The klienci flag only toggles a leading not before the exists test. The same query
            // therefore counts either the logins that have a pracownicy_firmy row or those that
            // have none.
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select count(*) " + zalogowaniWWW + " and s.symbol <> @login and " + (klienci ? "" : "not ") +
                    "exists (select 1 from pracownicy_firmy pf where pf.symbol = s.symbol)";
                cp.AddParameter("@login", user);
                return (int)cp.ExecuteScalar();
            }
        }

        public BOUser StworzUzytkownika(string user, string password, BOLicencja licencja)
        {
            using (var cp = CreateConnectionProvider())
            {
                var firmyKlienta = new List<BOCompany>();
                cp.CommandText = "select f.id, f.nazwa from pracownicy_firmy pf join firmy f on f.id = pf.id_firmy where pf.symbol = @login order by f.nazwa";
                cp.AddParameter("@login", user);
                // The reader is disposed before the second query runs on the same provider.
                using (var dr = cp.ExecuteReader())
                    while (dr.Read())
                        firmyKlienta.Add(new BOCompany { Id = dr.GetInt32(0), Name = dr.GetString(1) });

                cp.CommandText = "select * from pracownicy where symbol = @login";
                using (var dr = cp.ExecuteReader())
                {
                    if (!dr.Read())
                        throw new BOException("80035");
                    // pr unboxes a column straight to int, so a null in any column read through it
                    // makes the cast throw. Nullable columns such as SZ_DOK_SPR_ZAKONCZONA use as
                    // int? instead and give null.
                    Func<string, int> pr = kolumna => (int)dr[kolumna];
                    // The display name is first name and surname joined by a space and trimmed. A
                    // null IMIE concatenates as an empty string, so only the surname remains. The
                    // last four flags become true for any non-zero value.
                    var bouser = new BOUser(user, password, (dr["IMIE"] + " " + dr["NAZWISKO"]).Trim(), pr("FILTRY"),
                        dr["SZ_DOK_SPR_ZAKONCZONA"] as int?, dr["SZ_DOK_WPROWADZAJACY"] as string, dr["SZ_DOK_DMS_STATUS"] as int?,
                        pr("PR_ADMIN"), pr("PR_FIRMY_ADMIN"), pr("PR_SPRAWY_ADMIN"), pr("PR_CZYNNOSCI_ADMIN"), pr("PR_KALENDARZ_ADMIN"),
                        pr("PR_ZADANIA_ADMIN"), pr("PR_KOSZTY_ADMIN"), pr("PR_DOKUMENTY_ADMIN"),
                        pr("PR_FIRMY"), pr("PR_CZYNNOSCI"), pr("PR_DOKUMENTY"), pr("PR_KALENDARZ"), pr("PR_ZADANIA"), pr("PR_KOSZTY"),
                        pr("PR_FAKTUROWANIE"), pr("PR_ANALITYKA"), pr("PR_BIBLIOTEKA"), pr("PR_PRACOWNICY"), pr("PR_SLOWNIKI"), pr("PR_PARAMETRY"),
                        pr("PR_SPRAWY"), pr("PR_CZYN_GRUPY"), pr("PR_DOK_GRUPY"), pr("PR_TER_GRUPY"), pr("PR_ZAD_GRUPY"), pr("PR_KOS_GRUPY"),
                        firmyKlienta, pr("PR_DOKUMENTY_POBIERZ"), pr("UDOSTEPNIJ_SZCZEGOLY_FIRMOM") != 0, pr("UWAGI_NA_GRIDACH") != 0,
                        pr("SYGNATURA_SAD_NA_GRIDACH") != 0, pr("SPR_INNI_PROWADZACY_NA_GRIDZIE") != 0);
                    bouser.Licencja = licencja;
                    return bouser;
                }
            }
        }

        /// <summary>
        /// Only the integer 1 counts as enabled. A null or non-integer value gives false.
        /// </summary>
        public bool GetAreAlertsEnabled()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select alerty from ustawienia";
                return cp.ExecuteScalar() as int? == 1;
            }
        }

        /// <summary>
        /// Update or insert matching on symbol keeps one session row per login. A repeated login
        /// resets both timestamps, so the session counts as live for the next three minutes.
        /// </summary>
        public void ZalogujUzytkownika(string user)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "update or insert into sesje_www (symbol, data_zalogowania, data_odswiezenia) " +
                    "values (@login, current_timestamp, current_timestamp) matching (symbol)";
                cp.AddParameter("@login", user);
                cp.ExecuteNonQuery();
            }
        }

        public void WylogujUzytkownika(string login, string connectionString)
        {
            using (var cp = new ConnectionProvider(connectionString, null))
            {
                cp.CommandText = "delete from sesje_www where symbol = @login";
                cp.AddParameter("@login", login);
                cp.ExecuteNonQuery();
            }
        }

        public bool OdswiezSesje(string login, string connectionString)
        {
            //false gdy wpisu nie ma (uzytkownik wylogowany)
            using (var cp = new ConnectionProvider(connectionString, null))
            {
                // This only updates and never inserts, so a session row deleted by
                // WylogujUzytkownika is not recreated by a refresh.
                cp.CommandText = "update sesje_www set data_odswiezenia = current_timestamp where symbol = @login";
                cp.AddParameter("@login", login);
                return cp.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// The currency symbol serves as both id and nazwa, and the currency name moves to opis.
        /// </summary>
        public DataTable GetWaluty()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select symbol as id, symbol as nazwa, nazwa as opis, domyslna from waluty order by symbol";
                return cp.GetDataTable("Common.GetWaluty", "domyslna");
            }
        }

        /// <summary>
        /// A null version reads as an empty string, and padding is trimmed off.
        /// </summary>
        public string GetWersja()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select wersja from ustawienia";
                return (cp.ExecuteScalar() as string ?? "").Trim();
            }
        }

        public DataTable GetPracownicy(BOUser user, bool ukryjNieaktywnych)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = zapytaniePracownikow + (ukryjNieaktywnych ? " and p.aktywny = 1" : "") + " order by p.symbol";
                cp.AddParameter("@login", user.Login);
                return cp.GetDataTable("Common.GetPracownicy", "aktywny", "domyslna");
            }
        }

        //Pracownicy kancelarii (bez loginow klientow), zalogowany domyslny
        private const string zapytaniePracownikow =
            "select p.symbol as id, trim(p.symbol) || ': ' || trim(coalesce(p.imie, '') || ' ' || coalesce(p.nazwisko, '')) as nazwa, p.aktywny, " +
            "case when p.symbol = @login then 1 else 0 end as domyslna from pracownicy p " +
            "where not exists (select 1 from pracownicy_firmy pf where pf.symbol = p.symbol)";

        /// <summary>
        /// Returns the date, time and date-time masks from BOKonfiguracja as a single-row table.
        /// </summary>
        public DataTable GetKonfiguracja()
        {
            //Przed zalogowaniem - bez bazy
            var result = new DataTable("Common.GetKonfiguracja");
            result.Columns.Add("MASKA_DATY", typeof(string));
            result.Columns.Add("MASKA_CZASU", typeof(string));
            result.Columns.Add("MASKA_DATY_I_CZASU", typeof(string));
            result.Rows.Add(BOKonfiguracja.MaskaDaty(), BOKonfiguracja.MaskaCzasu(), BOKonfiguracja.MaskaDatyICzasu());
            return result;
        }

        /// <summary>
        /// Any exception, not only a database one, is logged as a warning and reported as false. An
        /// empty instytucja table also gives false.
        /// </summary>
        public bool CzyBazaSadowDziala()
        {
            try
            {
                using (var cp = CreateConnectionProvider())
                {
                    cp.CommandText = "select count(*) from instytucja";
                    return (int)cp.ExecuteScalar() > 0;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Baza sadow nie dziala");
                return false;
            }
        }

        /// <summary>
        /// Uses the login of the instance user. A missing row or a null okno_poczatkowe gives 0.
        /// </summary>
        public int GetOknoPoczatkowe()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select okno_poczatkowe from pracownicy where symbol = @login";
                cp.AddParameter("@login", user.Login);
                return cp.ExecuteScalar() as int? ?? 0;
            }
        }

        public DataTable GetGrupy()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select nazwa as id, nazwa from grupa order by nazwa";
                return cp.GetDataTable("Common.GetGrupy");
            }
        }

        /// <summary>
        /// Wraps the region list in a DataSet, sorted by poziom and then by name, with id_nadrzedny
        /// exposed as id_parent.
        /// </summary>
        public DataSet GetDrzewkoInstytucji()
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select id, nazwa, poziom, id_nadrzedny as id_parent from regiony order by poziom, nazwa";
                return new DataSet { Tables = { cp.GetDataTable("Common.GetDrzewkoInstytucji") } };
            }
        }

        /// <summary>
        /// Only the first row of FAKTURY_USTAWIENIA is read, and an empty table leaves the default
        /// 0. GetInt32 throws if that column is null.
        /// </summary>
        public int GetEdycjaCzasTworca()
        {
            int edycjaCzasTworca = 0;

            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select EDYT_CZAS_TWORCA from FAKTURY_USTAWIENIA";
                using (DbDataReader dr = cp.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        edycjaCzasTworca = dr.GetInt32(dr.GetOrdinal("EDYT_CZAS_TWORCA"));
                    }
                }
            }

            return edycjaCzasTworca;
        }

        /// <summary>
        /// Both branches end in where 1 = 1, so the court filter and the ordering can be appended
        /// the same way. With a region id, the recursive query starts at the region whose id and
        /// poziom both match and follows id_nadrzedny down to every subregion. A region with two
        /// subregions therefore yields the institutions of all three.
        /// </summary>
        public DataTable GetInstytucjeWybranegoRegionu(bool b, int poziom, int id)
        {
            //b - tylko sady; id = 0 - wszystkie regiony, inaczej region (id, poziom) z podregionami
            using (var cp = CreateConnectionProvider())
            {
                if (id == 0)
                    cp.CommandText = "select i.id, i.nazwa, i.ulica, i.kod, i.miasto, i.id_regionu from instytucja i where 1 = 1";
                else
                {
                    cp.CommandText = "with recursive r as (select id from regiony where id = @id and poziom = @poziom " +
                        "union all select g.id from regiony g join r on g.id_nadrzedny = r.id) " +
                        "select i.id, i.nazwa, i.ulica, i.kod, i.miasto, i.id_regionu from instytucja i join r on r.id = i.id_regionu where 1 = 1";
                    cp.AddParameter("@id", id);
                    cp.AddParameter("@poziom", poziom);
                }
                if (b)
                    cp.CommandText += " and i.sad = 1";
                // The ordering goes last, after the optional court filter, so the statement stays
                // valid.
                cp.CommandText += " order by i.nazwa";
                return cp.GetDataTable("Common.GetInstytucjeWybranegoRegionu");
            }
        }

        /// <summary>
        /// Same query as GetPracownicy, but inactive employees are always hidden.
        /// </summary>
        public DataTable GetPracownicyFak(BOUser user)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = zapytaniePracownikow + " and p.aktywny = 1 order by p.symbol";
                cp.AddParameter("@login", user.Login);
                return cp.GetDataTable("Common.GetPracownicyFak", "aktywny", "domyslna");
            }
        }

        public DataTable GetWydzialyWybranejInstytucji(int idInstytucji)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select id, nazwa, id_instytucji from wydzialy where id_instytucji = @idInstytucji order by nazwa";
                cp.AddParameter("@idInstytucji", idInstytucji);
                return cp.GetDataTable("Common.GetWydzialyWybranejInstytucji");
            }
        }

        /// <summary>
        /// Returns 0 for both the id and the level when the institution or its region is not found.
        /// </summary>
        public int IdRegionuDlaInstytucji(int idInstytucji, out int poziomInstytucji)
        {
            poziomInstytucji = 0;
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select r.id, r.poziom from instytucja i join regiony r on r.id = i.id_regionu where i.id = @idInstytucji";
                cp.AddParameter("@idInstytucji", idInstytucji);
                using (var dr = cp.ExecuteReader())
                {
                    if (!dr.Read())
                        return 0;
                    poziomInstytucji = dr.GetInt32(1);
                    return dr.GetInt32(0);
                }
            }
        }

        /// <summary>
        /// Picks the page to show. A page number of 0 or a non-positive page size passes nrStrony
        /// through unchanged. When the row was found, its zero-based position decides: position 25
        /// with 10 per page gives 25 / 10 + 1 = 3. Otherwise the requested page is clamped to the
        /// page count: il 23 with 10 per page gives (23 + 9) / 10 = 3 pages, so page 5 becomes 3.
        /// An il of 0 still counts as one page.
        /// </summary>
        public static int obliczStrone(IComparable id, int nrStrony, int iloscNaStronie, int aktualnaPozycja, int il)
        {
            //Strona (od 1), na ktorej jest wiersz id (aktualnaPozycja, -1 gdy go nie ma), inaczej zadana strona w granicach listy
            if (nrStrony == 0 || iloscNaStronie <= 0)
                return nrStrony;
            if (aktualnaPozycja >= 0)
                return aktualnaPozycja / iloscNaStronie + 1;
            int iloscStron = Math.Max(1, (il + iloscNaStronie - 1) / iloscNaStronie);
            return Math.Min(Math.Max(nrStrony, 1), iloscStron);
        }

    }
}
