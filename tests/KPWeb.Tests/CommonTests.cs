using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BO;
using DAL;
using WSModule;
using WSModule.ListGenerators.ListRowDeclaration;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Moduł wspólny (WSCommon): sesja, konfiguracja startowa, słowniki, drzewko instytucji.</summary>
    [Collection("Baza")]
    public class CommonTests
    {
        private readonly BazaTestowa baza;

        public CommonTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Runs on the SYSDBA connection, not as a logged-in user. Parameters are added before the
        /// command text is set.
        /// </summary>
        private object sql(string zapytanie, params (string nazwa, object wartosc)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                foreach (var p in parametry)
                    cp.AddParameter(p.nazwa, p.wartosc);
                cp.CommandText = zapytanie;
                return cp.ExecuteScalar();
            }
        }

        /// <summary>Stan po Common_Loguj razem z wpisem sesji WWW (ZalogujUzytkownika, krok za licencją).</summary>
        private StanSesji zaloguj(string login, params (string kolumna, object wartosc)[] kolumny)
        {
            var stan = Logowanie.Zaloguj(baza, login, kolumny);
            // This writes the sesje_www row that Wyloguj and OdswiezSesje work on. The plain
            // Logowanie.Zaloguj does not write it.
            new WSCommon(stan.ConnectionString, stan.User, "").ZalogujUzytkownika(login);
            return stan;
        }

        /// <summary>
        /// A table name missing from the DataSet gives null here, so the Cast throws.
        /// </summary>
        private static DataRow[] wiersze(DataSet ds, string tabela) => ds.Tables[tabela].Rows.Cast<DataRow>().ToArray();

        /// <summary>Regiony 801 → 802 → 803, sąd apelacyjny 801, w rejonie sąd 802 (dwa wydziały) i prokuratura 803.</summary>
        private void wstawInstytucje()
        {
            // Ids 801-803 lie inside the 800..900 filter used in DrzewkoInstytucji. "update or
            // insert" lets several tests seed the same rows in the shared database. Regions go in
            // first because institutions refer to them.
            sql("update or insert into regiony (id, id_nadrzedny, poziom, nazwa) values (801, null, 1, 'Apelacja T')");
            sql("update or insert into regiony (id, id_nadrzedny, poziom, nazwa) values (802, 801, 2, 'Okreg T')");
            sql("update or insert into regiony (id, id_nadrzedny, poziom, nazwa) values (803, 802, 3, 'Rejon T')");
            sql("update or insert into instytucja (id, id_regionu, nazwa, sad) values (801, 801, 'Sad Apelacyjny T', 1)");
            sql("update or insert into instytucja (id, id_regionu, nazwa, sad, miasto) values (802, 803, 'Sad Rejonowy T', 1, 'Tarnow')");
            sql("update or insert into instytucja (id, id_regionu, nazwa, sad) values (803, 803, 'Prokuratura T', 0)");
            sql("update or insert into wydzialy (id, id_instytucji, nazwa) values (802, 802, 'II Wydzial Karny')");
            // Wydzialy go in with the higher id first, so the order checked later does not come
            // from insertion.
            sql("update or insert into wydzialy (id, id_instytucji, nazwa) values (801, 802, 'I Wydzial Cywilny')");
        }

        [Fact]
        public void Konfiguracja_PrzedZalogowaniemMaskiANiezalogowany_PoZalogowaniuZalogowany()
        {
            // StanSesji(null) stands for a session with no login.
            var przed = Logowanie.Usluga(new StanSesji(null)).Common_GetKonfiguracja();
            Assert.Equal("Common.GetKonfiguracja", przed.TableName);
            Assert.Equal("yyyy-MM-dd", przed.Rows[0]["MASKA_DATY"]);
            Assert.False((bool)przed.Rows[0]["CZY_ZALOGOWANY"]);

            var po = Logowanie.Usluga(Logowanie.Zaloguj(baza, "CKFG")).Common_GetKonfiguracja();
            Assert.True((bool)po.Rows[0]["CZY_ZALOGOWANY"]);
        }

        [Fact]
        public void KonfiguracjeModulow_PrawaIUstawieniaZapisaneDlaLoginu_FirmyKlienta()
        {
            wstawInstytucje();
            // faktury_ustawienia is shared by the whole database, so the finally block puts it
            // back to 0.
            sql("update faktury_ustawienia set edyt_czas_tworca = 1");
            try
            {
                var stan = Logowanie.Zaloguj(baza, "CKON", ("PR_ADMIN", 1), ("PR_FIRMY", 2), ("PR_SPRAWY", 1), ("PR_DOKUMENTY_POBIERZ", 1),
                    ("FILTRY", 2), ("UWAGI_NA_GRIDACH", 1), ("OKNO_POCZATKOWE", 3), ("SZ_DOK_WPROWADZAJACY", "CKON"));
                var ws = Logowanie.Usluga(stan);
                var wynik = ws.Common_GetKonfiguracjeModulow();
                var u = wiersze(wynik, "Common.Ustawienia").Single();
                // PR_KOSZTY is 0 because it was not set. EDYT_CZAS_TWORCA is 1 from the update
                // above. OKNO comes from OKNO_POCZATKOWE. PR_FINANSE is 0 without PR_FAKTUROWANIE.
                Assert.Equal(new object[] { 1, 2, 1, 0, 1, 2, "CKON", true, true, true, 1, 3, 0 },
                    new[] { "PR_ADMIN", "PR_FIRMY", "PR_SPRAWY", "PR_KOSZTY", "PR_DOKUMENTY_POBIERZ", "FILTRY", "SZ_DOK_WPROWADZAJACY",
                        "UWAGI_NA_GRIDACH", "CZY_ZALOGOWANY", "CZY_BAZA_SADOW_DZIALA", "EDYT_CZAS_TWORCA", "OKNO", "PR_FINANSE" }.Select(k => u[k]));
                Assert.Equal(sql("select id from sprawy where nazwa = '!@nieprzypisany@!'"), u["ID_SPRAWY_NIEPRZYPISANEJ"]);
                // CKON has no pracownicy_firmy row, so it has no client firms.
                Assert.Empty(wiersze(wynik, "Common.FirmyKlienta"));
                Assert.Equal("CKON", ws.Common_GetDaneLicencyjne().Rows[0]["USER_NAME"]);

                //login klienta: jego firmy i PR_FINANSE = PR_FAKTUROWANIE
                int idFirmy = (int)sql("select id from firmy where nazwa = '!@nieprzypisany@!'");
                Logowanie.UtworzPracownika(baza, "CKONK");
                // The pracownicy_firmy row is what makes CKONK a client login.
                sql("update or insert into pracownicy_firmy (symbol, id_firmy) values ('CKONK', @id)", ("@id", idFirmy));
                var klient = Logowanie.Usluga(Logowanie.Zaloguj(baza, "CKONK", ("PR_FAKTUROWANIE", 1))).Common_GetKonfiguracjeModulow();
                Assert.Equal(idFirmy, wiersze(klient, "Common.FirmyKlienta").Single()["Id"]);
                Assert.Equal(1, wiersze(klient, "Common.Ustawienia").Single()["PR_FINANSE"]);
            }
            finally
            {
                sql("update faktury_ustawienia set edyt_czas_tworca = 0");
            }
        }

        [Fact]
        public void Slowniki_PracownicyWalutyWersjaData_ZwracajaZapisaneWiersze()
        {
            var stan = Logowanie.Zaloguj(baza, "CSLA", ("PR_KOSZTY", 2));
            Logowanie.UtworzPracownika(baza, "CSLB", ("AKTYWNY", 0));
            Logowanie.UtworzPracownika(baza, "CSLK");
            sql("update or insert into pracownicy_firmy (symbol, id_firmy) values ('CSLK', (select id from firmy where nazwa = '!@nieprzypisany@!'))");
            sql("update or insert into waluty (symbol, nazwa) values ('CHF', 'frank')");
            var ws = Logowanie.Usluga(stan);

            // ToDictionary throws on a duplicate ID, so each login must appear once.
            var pracownicy = ws.Common_GetPracownicy().Rows.Cast<DataRow>().ToDictionary(r => (string)r["ID"]);
            Assert.Equal("CSLA: Jan CSLA", pracownicy["CSLA"]["NAZWA"]);
            Assert.True((bool)pracownicy["CSLA"]["DOMYSLNA"]);
            Assert.False((bool)pracownicy["CSLB"]["AKTYWNY"]);
            Assert.False((bool)pracownicy["CSLB"]["DOMYSLNA"]);
            Assert.False(pracownicy.ContainsKey("CSLK"));   // login klienta nie jest pracownikiem

            // These are shared settings. The finally block restores 0 and '1.0' so other tests see
            // the usual values.
            sql("update ustawienia set ukryj_nieaktywnych_w_szukaju = 1, wersja = '2.7'");
            try
            {
                var szukaj = wiersze(ws.Koszty_GetSzukaj(), "Common.GetPracownicy").Select(r => (string)r["ID"]).ToList();
                Assert.Contains("CSLA", szukaj);
                Assert.DoesNotContain("CSLB", szukaj);
                Assert.Equal("2.7", ws.Common_GetWersja());
            }
            finally
            {
                sql("update ustawienia set ukryj_nieaktywnych_w_szukaju = 0, wersja = '1.0'");
            }

            var waluty = ws.Common_GetWaluty().Rows.Cast<DataRow>().ToDictionary(r => (string)r["ID"]);
            Assert.Equal("frank", waluty["CHF"]["OPIS"]);
            Assert.True((bool)waluty["PLN"]["DOMYSLNA"]);
            Assert.False((bool)waluty["CHF"]["DOMYSLNA"]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), ws.Common_GetData());
        }

        [Fact]
        public void SzukajTerminow_ZwracaGrupyZBazy()
        {
            sql("update or insert into grupa (nazwa) values ('CGrupa T')");
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "CGRU", ("PR_KALENDARZ", 2)));
            Assert.Contains("CGrupa T", wiersze(ws.Kalendarz_GetSzukaj(), "Common.GetGrupy").Select(r => (string)r["NAZWA"]));
        }

        [Fact]
        public void Wyloguj_UsuwaSesjeIWpisSesjiWWW()
        {
            // The 3-minute timeout and a real session container let Common_Wyloguj abandon the
            // ASP.NET session.
            var kontener = new HttpSessionStateContainer("sesja-cwyl", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                3, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            var kontekst = new HttpContext(new HttpRequest("DmsWS.asmx", "http://localhost/DmsWS.asmx", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(kontekst, kontener);
            HttpContext.Current = kontekst;
            try
            {
                var stan = zaloguj("CWYL");
                //jak Common_Loguj: sesja użytkownika w Sesje, User także w sesji ASP.NET
                stan.Sesje[stan.User.Login] = new SessionState(kontekst.Session) { ConnectionString = stan.ConnectionString, User = stan.User };
                var ws = Logowanie.Usluga(stan);
                Assert.Equal(1, sql("select count(*) from sesje_www where symbol = 'CWYL'"));

                Assert.Equal(1, ws.Common_Wyloguj());

                Assert.False(stan.Sesje.ContainsKey("CWYL"));
                Assert.True(kontener.IsAbandoned);
                Assert.False(ws.Common_CzyZalogowany());
                Assert.Equal(0, sql("select count(*) from sesje_www where symbol = 'CWYL'"));
            }
            finally
            {
                // HttpContext.Current is static, so it is cleared or it would leak into later
                // tests.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void OdswiezSesje_OdswiezaWpisZalogowanego_BezWpisuFalsz()
        {
            var stan = zaloguj("CODS");
            // Moving the row 10 minutes back makes a refresh visible against the 1-minute check
            // below.
            sql("update sesje_www set data_odswiezenia = dateadd(-10 minute to current_timestamp) where symbol = 'CODS'");
            var ws = Logowanie.Usluga(stan);

            Assert.True(ws.Common_OdswiezSesje());
            Assert.Equal(1, sql("select count(*) from sesje_www where symbol = 'CODS' and data_odswiezenia > dateadd(-1 minute to current_timestamp)"));

            // With no sesje_www row left, the refresh returns false.
            sql("delete from sesje_www where symbol = 'CODS'");
            Assert.False(ws.Common_OdswiezSesje());
        }

        /// <summary>Kroki Common_Loguj za komponentem licencji (który tu zawsze odmawia), wołane jak w Common_Loguj.</summary>
        [Fact]
        public void KrokiLogowaniaZaLicencja_StanPracownikaSesjeWWWIMiejscaLicencji()
        {
            Logowanie.UtworzPracownika(baza, "CLGA");
            Logowanie.UtworzPracownika(baza, "CLGB", ("AKTYWNY", 0), ("ZABLOKOWANY", 1), ("ZMIEN_HASLO", 1));
            Logowanie.UtworzPracownika(baza, "CLGK");
            sql("update or insert into pracownicy_firmy (symbol, id_firmy) values ('CLGK', (select id from firmy where nazwa = '!@nieprzypisany@!'))");
            // Seat counts read sesje_www, so rows left by other tests are removed first.
            sql("delete from sesje_www");
            var wscommon = new WSCommon();
            wscommon.SetUpConnectionString(baza.PolaczenieDla("CLGA", Logowanie.Haslo));

            Assert.Equal(1, wscommon.GetNrKpWeb());
            // The server is localhost, so the database clock should match the local clock within a
            // minute.
            Assert.True(Math.Abs((WSCommon.GetCurrentDbDate(baza.ConnectionString, null) - DateTime.Now).TotalMinutes) < 1);
            Assert.False(wscommon.GetAreAlertsEnabled());
            Assert.Equal(new[] { true, false, false }, new[] { wscommon.CzyUzytkownikAktywny("CLGA"), wscommon.CzyZablokowanyUzytkownik("CLGA"), wscommon.CzyUzytownikMusiZmienicHaslo("CLGA") });
            Assert.Equal(new[] { false, true, true }, new[] { wscommon.CzyUzytkownikAktywny("CLGB"), wscommon.CzyZablokowanyUzytkownik("CLGB"), wscommon.CzyUzytownikMusiZmienicHaslo("CLGB") });

            Func<string, bool> zalogowany = login =>
            {
                using (var cp = new ConnectionProvider(baza.ConnectionString, null))
                    return wscommon.CzyZalogownyUzytkownik(login, baza.ConnectionString, cp);
            };
            Assert.False(zalogowany("CLGA"));
            wscommon.ZalogujUzytkownika("CLGA");
            wscommon.ZalogujUzytkownika("CLGK");
            Assert.True(zalogowany("CLGA"));
            //jedno miejsce pracownika zajęte przez CLGA: sam CLGA może się zalogować ponownie, inny pracownik nie
            Assert.True(wscommon.CzyDobraLiczbaUzytkownikow(1, "CLGA"));
            Assert.False(wscommon.CzyDobraLiczbaUzytkownikow(1, "CLGB"));
            Assert.True(wscommon.CzyDobraLiczbaUzytkownikow(2, "CLGB"));
            //miejsca klientów liczą tylko loginy klientów
            Assert.False(wscommon.CzyDobraLiczbaKlientow(1, "CLGX"));
            Assert.True(wscommon.CzyDobraLiczbaKlientow(1, "CLGK"));

            //wpis nieodświeżany dłużej niż sesja (3 minuty) nie jest zalogowaniem i nie zajmuje miejsca
            sql("update sesje_www set data_odswiezenia = dateadd(-4 minute to current_timestamp) where symbol = 'CLGA'");
            Assert.False(zalogowany("CLGA"));
            Assert.True(wscommon.CzyDobraLiczbaUzytkownikow(1, "CLGB"));
        }

        [Fact]
        public void DrzewkoInstytucji_RegionyInstytucjeWydzialy()
        {
            wstawInstytucje();
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "CINS"));
            // Keeps only ids 801..899 so seeded base data does not count. Row order is kept as
            // returned.
            Func<DataSet, int[]> moje = ds => ds.Tables[0].Rows.Cast<DataRow>().Select(r => (int)r["ID"]).Where(id => id > 800 && id < 900).ToArray();

            var drzewko = ws.Czynnosci_GetDrzewkoInstytucji();
            var okreg = wiersze(drzewko, "Common.GetDrzewkoInstytucji").Single(r => (int)r["ID"] == 802);
            Assert.Equal(new object[] { "Okreg T", 2, 801 }, new[] { okreg["NAZWA"], okreg["POZIOM"], okreg["ID_PARENT"] });

            //region z podregionami; czynności: wszystkie instytucje, sprawy: tylko sądy
            Assert.Equal(new[] { 803, 801, 802 }, moje(ws.Czynnosci_GetInstytucjeWybranegoRegionu(1, 801)));
            Assert.Equal(new[] { 801, 802 }, moje(ws.Sprawy_GetSadyWybranegoRegionu(1, 801)));
            Assert.Equal(new[] { 803, 802 }, moje(ws.Czynnosci_GetInstytucjeWybranegoRegionu(3, 803)));
            Assert.Empty(moje(ws.Czynnosci_GetInstytucjeWybranegoRegionu(2, 801)));   // region 801 nie jest okręgiem

            var wydzialy = ws.Czynnosci_GetWydzialyWybranejInstytucji(802).Tables[0];
            Assert.Equal(new[] { "I Wydzial Cywilny", "II Wydzial Karny" }, wydzialy.Rows.Cast<DataRow>().Select(r => (string)r["NAZWA"]));
            Assert.Equal("Common.GetWydzialyWybranejInstytucji", wydzialy.TableName);

            // 803 is left out because its sad flag is 0.
            var sady = ws.Sprawy_GetDrzewkoSadow(true, 802);
            Assert.Equal(new[] { "Common.GetDrzewkoInstytucji", "Common.GetInstytucjeWybranegoRegionu", "Common.GetWydzialyWybranejInstytucji", "Sprawy.GetRepertoriumSadyZBazyProgramu" },
                sady.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal("Tarnow", wiersze(sady, "Common.GetInstytucjeWybranegoRegionu").Single(r => (int)r["ID"] == 802)["MIASTO"]);
            Assert.DoesNotContain(803, wiersze(sady, "Common.GetInstytucjeWybranegoRegionu").Select(r => (int)r["ID"]));
        }

        [Fact]
        public void DaneSzczegoloweCzynnosci_PracownicyFakIInstytucjeRegionuSadu()
        {
            wstawInstytucje();
            var stan = Logowanie.Zaloguj(baza, "CCZS", ("PR_CZYNNOSCI", 2), ("PR_CZYNNOSCI_ADMIN", 2), ("PR_FIRMY", 2), ("PR_SPRAWY", 2), ("PR_KOSZTY", 2));
            Logowanie.UtworzPracownika(baza, "CCZN", ("AKTYWNY", 0));
            // The id is taken from the generator first so the test knows it without reading it
            // back.
            int id = (int)sql("select gen_id(gen_czynnosci, 1) from rdb$database");
            // Selecting from sprawy gives a valid id_sprawy. Court 802 lies in rejon 803.
            sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, id_sad) " +
                "select @id, id, current_timestamp, 'Rozprawa', 'CCZS', 802 from sprawy where nazwa = '!@nieprzypisany@!'", ("@id", id));

            var dane = Logowanie.Usluga(stan).Czynnosci_GetDaneSzczegolowe(id);

            var fak = wiersze(dane, "Common.GetPracownicyFak").Select(r => (string)r["ID"]).ToList();
            Assert.Contains("CCZS", fak);
            Assert.DoesNotContain("CCZN", fak);   // tylko aktywni
            Assert.Contains("CCZN", wiersze(dane, "Common.GetPracownicy").Select(r => (string)r["ID"]));
            //instytucje regionu sądu czynności (rejon 803) i wydziały tego sądu
            Assert.Equal(new[] { 802, 803 }, wiersze(dane, "Common.GetInstytucjeWybranegoRegionu").Select(r => (int)r["ID"]).OrderBy(i => i));
            Assert.Equal(2, dane.Tables["Common.GetWydzialyWybranejInstytucji"].Rows.Count);
        }

        /// <summary>obliczStrone przez WSBase.PrzytnijListe (listy na IGeneratorListy, np. DMS z id tekstowym).</summary>
        [Fact]
        public void PrzytnijListe_StronaZWybranymId_StronaPozaListaNaOstatniej()
        {
            var lista = Enumerable.Range(1, 5).Select(i => (IListRow)new WierszListyKosztow { ID = i.ToString() }).ToList();
            var ws = new WSCommon();

            // Page size 2 gives pages [1,2], [3,4], [5]. Id "3" overrides the requested page 1 and
            // picks page 2. il is the full count of 5.
            var strona = ws.PrzytnijListe(lista, "3", 1, 2, out int il, out int str);   // "3": strona 2 z 3
            Assert.Equal(new object[] { 5, 2 }, new object[] { il, str });
            Assert.Equal(new[] { "3", "4" }, strona.Select(w => w.ID));

            // 5 rows at 2 per page make 3 pages, so page 9 falls back to page 3.
            strona = ws.PrzytnijListe(lista, "0", 9, 2, out il, out str);   // bez id, strona za końcem listy: ostatnia
            Assert.Equal(3, str);
            Assert.Equal(new[] { "5" }, strona.Select(w => w.ID));
        }

        [Fact]
        public void PlikKomunikatowBezPowtorzen_ILogKlientaWLogu()
        {
            var ws = Logowanie.Usluga(new StanSesji(null));
            Assert.Equal("OK", ws.TestujPlikZKomunikatami());

            var cel = new NLog.Targets.MemoryTarget { Layout = "${level} ${message}" };
            // The previous NLog configuration is restored in finally so other tests keep their
            // logging.
            var poprzednia = NLog.LogManager.Configuration;
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(cel, NLog.LogLevel.Error);
            try
            {
                ws.Common_ClientLog("TypeError", "null reference", "1009", "at Main()");
                // The layout puts the level first, so an error line starts with "Error".
                Assert.Contains(cel.Logs, l => l.StartsWith("Error FLEX BUG") && l.Contains("errorId: 1009") && l.Contains("at Main()"));
            }
            finally
            {
                NLog.LogManager.Configuration = poprzednia;
            }
        }
    }
}
