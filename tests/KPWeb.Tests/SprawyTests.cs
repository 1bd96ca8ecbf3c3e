/*
 * Exercises the case module through KPWebServices against the shared test database. Each test
 * builds its own firms with names starting "S-", logs workers in through Logowanie, and saves
 * cases through Sprawy_Insert. It then checks the service's DataSets against direct SQL reads. The
 * helpers turn named values into the client's nested field arrays. Zapisz fills every required
 * case field, so a test names only what it changes. Lista maps named filters onto the long
 * positional parameter list of Sprawy_GetLista. Tests share one database, so assertions use
 * Contains or restrict to the test's own firms wherever other tests' rows could appear.
 */
using System;
using System.Data;
using System.Linq;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>
    /// Moduł Sprawy przez KPWebServices na bazie: sprawy wstawiane Sprawy_Insert, lista (GeneratorListySpraw),
    /// szczegóły, formularz nowej sprawy, usuwanie, prawa, słowniki.
    /// </summary>
    [Collection("Baza")]
    public class SprawyTests
    {
        /// <summary>
        /// Login of the default administrator. Zapisz also puts it in OS_PROWADZACA and
        /// OSOBA_ZLECAJACA, so several expected values contain it.
        /// </summary>
        private const string Adm = "SADM";
        private readonly BazaTestowa baza;

        public SprawyTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        // ---------- pomocnicze ----------

        private object Sql(string polecenie, params (string nazwa, object wartosc)[] parametry)
        {
            // A new connection per call, so each statement stands alone. The result is the first
            // column of the first row.
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = polecenie;
                foreach (var p in parametry)
                    cp.AddParameter(p.nazwa, p.wartosc);
                return cp.ExecuteScalar();
            }
        }

        /// <summary>Pierwsza kolumna zapytania o rekord @id jako tekst.</summary>
        private string Pole(string zapytanie, int id) => Sql(zapytanie, ("@id", id))?.ToString().Trim();

        /// <summary>
        /// The ID is computed inside the insert as the current maximum plus 1, with 1 on an empty
        /// table, and returned.
        /// </summary>
        private int Szablon(string szablon)
        {
            return (int)Sql("insert into kategorie_spraw_pola (id, szablon) values ((select coalesce(max(id), 0) + 1 from kategorie_spraw_pola), @s) returning id", ("@s", szablon));
        }

        /// <summary>
        /// Every firm gets the same street, postcode and city. Later tests expect ADRES_FIRMY as
        /// "Prosta 1\n00-001 Warszawa".
        /// </summary>
        private int Firma(string nazwa, string kategoria = "Klient")
        {
            return (int)Sql("insert into firmy (id, nazwa, nazwa_pelna, kategoria, firma_obs, ulica, kod, miasto) values (gen_id(gen_firmy, 1), @n, @n, @k, 1, 'Prosta 1', '00-001', 'Warszawa') returning id",
                ("@n", nazwa), ("@k", kategoria));
        }

        /// <summary>Prawo do sprawy nadane jak w programie KP (PRAWA_SPRAWY_OS).</summary>
        private void Prawo(int idSprawy, string login, int prawo)
        {
            // Update or insert lets a test set the level of an existing login and case pair
            // without failing on a duplicate.
            Sql("update or insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@s, @o, @p)", ("@s", idSprawy), ("@o", login), ("@p", prawo));
        }

        /// <summary>Administrator z prawem dodawania spraw, uwagami, sądem/sygnaturą i innymi prowadzącymi na liście, zapisem filtrów.</summary>
        private KPWebServices Admin(string login = Adm)
        {
            // Other logins, such as SADN, get the same columns. Each call recreates the database
            // user and worker row through UtworzPracownika.
            return Logowanie.Usluga(Logowanie.Zaloguj(baza, login, ("PR_ADMIN", 1), ("PR_SPRAWY", 2), ("PR_FIRMY", 2), ("UWAGI_NA_GRIDACH", 1),
                ("SYGNATURA_SAD_NA_GRIDACH", 1), ("SPR_INNI_PROWADZACY_NA_GRIDZIE", 1), ("FILTRY", 2)));
        }

        /// <summary>Pola formularza jak je śle klient: [nazwa], [wartość], [typ]; daty w masce yyyy-MM-dd.</summary>
        private static string[][][] Dane(params (string pole, string wartosc)[] pola)
        {
            // The type comes from the name prefix. For example, DATA_PRZYJECIA gets
            // "System.DateTime", and NAZWA or ID gets "System.String".
            return pola.Select(p => new[] { new[] { p.pole }, new[] { p.wartosc },
                new[] { p.pole.StartsWith("DATA_") ? typeof(DateTime).ToString() : typeof(string).ToString() } }).ToArray();
        }

        /// <summary>Wiersz repertorium: ZNACZNIK 0 strona, 1 sąd (z sygnaturą), 2 partner.</summary>
        private static string[][] Uczestnik(string nazwa, int znacznik, string sygnatura = null, int id = 0)
        {
            // Name and value pairs for one participant. ID 0 adds a new repertorium row; passing
            // an existing row's ID, as the update test does, keeps and changes that row.
            return new[]
            {
                new[] { "ID", id.ToString() }, new[] { "ID_FIRMY", "0" }, new[] { "ID_SAD", "0" }, new[] { "ID_SAD_WYDZIAL", "0" },
                new[] { "NAZWA_FIRMY", nazwa }, new[] { "ZNACZNIK", znacznik.ToString() }, new[] { "SYGNATURA", sygnatura }, new[] { "AKTUALNY", "1" }
            };
        }

        /// <summary>
        /// data is passed on as the service's second argument. The concurrency test puts the time
        /// the case was read there, and the other calls pass an empty string.
        /// </summary>
        private static DataSet Zapisz(KPWebServices ws, int id, int idFirmy, string nazwa, string[][][] repertorium, string[] prowadzacy,
            string kategoria = "Ogólna", string przyjecie = null, int zakonczona = 0, string data = "", params (string, string)[] inne)
        {
            // DATA_ZAKONCZENIA equals the intake date only when zakonczona is 1; otherwise it is
            // null.
            var pola = new[] { ("ID", id.ToString()), ("ID_FIRMY", idFirmy.ToString()), ("NAZWA", nazwa), ("KATEGORIA", kategoria),
                ("OS_PROWADZACA", Adm), ("OSOBA_ZLECAJACA", Adm), ("NUMER_WEWNETRZNY", "W-" + nazwa), ("DATA_PRZYJECIA", przyjecie),
                ("ZAKONCZONA", zakonczona.ToString()), ("DATA_ZAKONCZENIA", zakonczona == 1 ? przyjecie : null), ("POLA_DANE", null) };
            // Fields named in inne replace the defaults. For example, ("OS_PROWADZACA", null)
            // removes the default Adm and appends a null value, and ("ETAP", "Pozew") is simply
            // added.
            return ws.Sprawy_Insert(false, data, Dane(pola.Where(p => !inne.Any(i => i.Item1 == p.Item1)).Concat(inne).ToArray()), repertorium, prowadzacy);
        }

        private static int NowaSprawa(KPWebServices ws, int idFirmy, string nazwa, string kategoria = "Ogólna", string przyjecie = "2024-01-10",
            int zakonczona = 0, string[][][] repertorium = null, params string[] prowadzacy)
        {
            // Unlike Zapisz, the intake date defaults to "2024-01-10", and an empty repertorium
            // replaces null.
            var wiersz = Zapisz(ws, 0, idFirmy, nazwa, repertorium ?? new string[0][][], prowadzacy, kategoria, przyjecie, zakonczona).Tables["Sprawy.Insert"].Rows[0];
            Assert.True((bool)wiersz["UDALO_SIE"]);
            return (int)wiersz["ID"];
        }

        private static DataSet Lista(KPWebServices ws, int[] firmy, int zakonczone = -1, string kategoria = null, string przyjecieOd = null,
            string przyjecieDo = null, string sortowanie = "", bool rosnaco = true, int nrStrony = 0, int ileNaStronie = 50, string sad = null,
            string strona = null, string prowadzacy = null, bool pierwszeWejscie = true)
        {
            // Filters not named here are passed as null. Closed cases default to -1, as does the
            // parameter after them.
            return ws.Sprawy_GetLista(0, firmy, nrStrony, ileNaStronie, sortowanie, rosnaco, zakonczone, -1, null, null, null, null, kategoria, null,
                prowadzacy, null, przyjecieOd, przyjecieDo, null, null, null, null, sad, null, strona, pierwszeWejscie);
        }

        private static string[] Kolumna(DataTable tabela, string kolumna)
        {
            // Values are turned into strings, so a DBNull becomes an empty string and numeric IDs
            // compare as text.
            return tabela.Rows.Cast<DataRow>().Select(r => r[kolumna].ToString()).ToArray();
        }

        /// <summary>
        /// Case names in the order the list returned them, which sorting tests rely on.
        /// </summary>
        private static string[] Nazwy(DataSet lista) => Kolumna(lista.Tables["GetLista"], "NAZWA_SPRAWY");

        // ---------- zadania ----------

        [Fact]
        public void Insert_ZapisujeSpraweZRepertoriumIProwadzacymi_UpdateZmieniaJe()
        {
            var ws = Admin();
            int f = Firma("S-Insert");
            // A party (ZNACZNIK 0) and a court with a case number (ZNACZNIK 1). The result splits
            // them into GetTabelkiRepertorium0 and GetTabelkiRepertorium1.
            var wynik = Zapisz(ws, 0, f, "Pozew", new[] { Uczestnik("S-Nowak", 0), Uczestnik("S-Sąd Okręgowy", 1, "I C 7/24") }, new[] { "SPRO" });

            var w = wynik.Tables["Sprawy.Insert"].Rows[0];
            Assert.True((bool)w["UDALO_SIE"]);
            int id = (int)w["ID"];
            Assert.Equal(new[] { "S-Nowak" }, Kolumna(wynik.Tables["Sprawy.GetTabelkiRepertorium0"], "NAZWA_FIRMY"));
            Assert.Equal(new[] { "I C 7/24" }, Kolumna(wynik.Tables["Sprawy.GetTabelkiRepertorium1"], "SYGNATURA"));
            // wpisujący = zalogowany; prowadzący = wpisujący, więc data przyjęcia = dziś
            Assert.Equal(Adm, Pole("select os_wpisujaca from sprawy where id = @id", id));
            Assert.Equal(DateTime.Today, (DateTime)Sql("select data_przyjecia from sprawy where id = @id", ("@id", id)));
            Assert.Equal("SPRO", Pole("select symbol from sprawy_inni_prowadzacy where id_sprawy = @id", id));

            // update: nowa nazwa, zostaje tylko sąd (jego ID), inny prowadzący
            int idSadu = (int)Sql("select id from rep_firmy where id_repertorium = @id and znacznik = 1", ("@id", id));
            var zmiana = Zapisz(ws, id, f, "Pozew o zapłatę", new[] { Uczestnik("S-Sąd Okręgowy", 1, "I C 8/24", idSadu) }, new[] { Adm });
            Assert.True((bool)zmiana.Tables["Sprawy.Insert"].Rows[0]["UDALO_SIE"]);
            Assert.Equal("Pozew o zapłatę", Pole("select nazwa from sprawy where id = @id", id));
            // Only the court was sent with the update, so the party row is gone and one row
            // remains. The number changed from 7/24 to 8/24 on the same row.
            Assert.Equal(1, Sql("select count(*) from rep_firmy where id_repertorium = @id", ("@id", id)));
            Assert.Equal("I C 8/24", Pole("select sygnatura from rep_firmy where id = @id", idSadu));
            // The list of other leaders is replaced, not merged: SPRO gives way to Adm.
            Assert.Equal(Adm, Pole("select symbol from sprawy_inni_prowadzacy where id_sprawy = @id", id));

            // bez prowadzącego i daty przyjęcia (oba nieobowiązkowe) sprawa się zapisuje, bez daty przyjęcia
            var bez = Zapisz(ws, 0, f, "Bez prowadzącego", new string[0][][], new string[0], inne: new[] { ("OS_PROWADZACA", (string)null) });
            Assert.True((bool)bez.Tables["Sprawy.Insert"].Rows[0]["UDALO_SIE"]);
            // Unlike the first save, no leader was given, so no intake date is filled in and the
            // column stays NULL.
            Assert.Equal(DBNull.Value, Sql("select data_przyjecia from sprawy where id = @id", ("@id", bez.Tables["Sprawy.Insert"].Rows[0]["ID"])));
        }

        [Fact]
        public void Insert_Odmowy_DuplikatNazwyIZmianaInnegoUzytkownikaPoPobraniu()
        {
            var ws = Admin();
            int f = Firma("S-Odmowy");
            int id = NowaSprawa(ws, f, "Jedna");
            // A second case with the same name in the same firm throws BOException with Kod
            // "10019"; a missing ID_FIRMY throws "10009".
            var ex = Assert.Throws<BOException>(() => NowaSprawa(ws, f, "Jedna"));
            Assert.Equal("10019", ex.Kod);
            ex = Assert.Throws<BOException>(() => Zapisz(ws, 0, f, "Bez klienta", new string[0][][], new string[0], inne: new[] { ("ID_FIRMY", (string)null) }));
            Assert.Equal("10009", ex.Kod);

            // ktoś inny zmienia sprawę po tym, jak ją pobraliśmy: zapis odrzucony z informacją kto
            string pobrano = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            Assert.True((bool)Zapisz(Admin("SADN"), id, f, "Jedna (SADN)", new string[0][][], new string[0]).Tables["Sprawy.Insert"].Rows[0]["UDALO_SIE"]);
            // A stale save does not throw. It returns UDALO_SIE false and names the last modifier
            // in KTO, and the stored name stays SADN's.
            var w = Zapisz(ws, id, f, "Jedna (SADM)", new string[0][][], new string[0], data: pobrano).Tables["Sprawy.Insert"].Rows[0];
            Assert.False((bool)w["UDALO_SIE"]);
            Assert.Equal("SADN", w["KTO"]);
            Assert.Equal("Jedna (SADN)", Pole("select nazwa from sprawy where id = @id", id));
        }

        [Fact]
        public void GetLista_FiltrujeSortujeStronicujeIOdswiezaPoZmianie()
        {
            var ws = Admin();
            int a = Firma("S-Alfa"), b = Firma("S-Beta");
            // Firm a has A1 (Ogólna, 2024-01-10, open, with party, court and SPRO), A2 (Sądowa,
            // 2024-02-15, closed) and A3 (Ogólna, 2024-03-20, open). Firm b has B1 (Sądowa,
            // 2024-02-01, open).
            NowaSprawa(ws, a, "A1 umowa", "Ogólna", "2024-01-10", 0, new[] { Uczestnik("S-Kowalski", 0), Uczestnik("S-Sąd Rejonowy", 1, "I C 1/24") }, "SPRO");
            NowaSprawa(ws, a, "A2 spór", "Sądowa", "2024-02-15", 1);
            NowaSprawa(ws, a, "A3 opinia", "Ogólna", "2024-03-20", 0);
            NowaSprawa(ws, b, "B1 windykacja", "Sądowa", "2024-02-01", 0);

            Assert.Equal(new[] { "A1 umowa", "A2 spór", "A3 opinia" }, Nazwy(Lista(ws, new[] { a }, sortowanie: "NAZWA_SPRAWY")));
            Assert.Equal(new[] { "A3 opinia", "A2 spór", "A1 umowa" }, Nazwy(Lista(ws, new[] { a }, sortowanie: "NAZWA_SPRAWY", rosnaco: false)));
            // zakonczone 0 leaves the open A1 and A3, and 1 leaves the closed A2.
            Assert.Equal(new[] { "A1 umowa", "A3 opinia" }, Nazwy(Lista(ws, new[] { a }, zakonczone: 0, sortowanie: "NAZWA_SPRAWY")));
            Assert.Equal(new[] { "A2 spór" }, Nazwy(Lista(ws, new[] { a }, zakonczone: 1)));
            Assert.Equal(new[] { "A2 spór", "B1 windykacja" }, Nazwy(Lista(ws, new[] { a, b }, kategoria: "Sądowa", sortowanie: "NAZWA_SPRAWY")));
            // Both ends of the date range are inclusive, giving B1 (02-01) and A2 (02-15).
            // Descending by internal number puts "W-B1 windykacja" before "W-A2 spór".
            Assert.Equal(new[] { "B1 windykacja", "A2 spór" },
                Nazwy(Lista(ws, new[] { a, b }, przyjecieOd: "2024-02-01", przyjecieDo: "2024-02-15", sortowanie: "NUMER_WEWNETRZNY", rosnaco: false)));

            // strona, sąd i inny prowadzący; wiersz z sądem, sygnaturą, kolorem i prowadzącymi
            var a1 = Lista(ws, new[] { a, b }, sad: "S-Sąd Rejonowy", strona: "s-kowalski", prowadzacy: "spro").Tables["GetLista"];
            Assert.Equal(new[] { "A1 umowa" }, Kolumna(a1, "NAZWA_SPRAWY"));
            // OS_PROWADZACA lists the main leader and then the other leaders, joined as "SADM,
            // SPRO".
            Assert.Equal(new[] { "S-Sąd Rejonowy", "I C 1/24", Adm + ", SPRO", "S-Alfa" }, new[] { "SAD", "SYGNATURA", "OS_PROWADZACA", "NAZWA_FIRMY" }.Select(k => a1.Rows[0][k].ToString()));
            var a2 = Lista(ws, new[] { a }, zakonczone: 1).Tables["GetLista"].Rows[0];
            Assert.Equal(new object[] { "czerwony", "16711680" }, new[] { a2["KOLOR_CZCIONKI"], a2["KOLOR"] });

            // drzewko: firmy ze sprawami pasującymi do filtra (bez zawężenia do wybranych firm), strony po 2, zapisany filtr
            var drzewko = Kolumna(Lista(ws, new[] { a }, kategoria: "Sądowa").Tables["GetDrzewkoFirmy"], "NAZWA");
            Assert.Contains("S-Alfa", drzewko);
            Assert.Contains("S-Beta", drzewko);
            string filtr = (string)Sql("select spr from szukaj where symbol = @s", ("@s", Adm));   // zapis jak w WSBase: UTF-8 czytany jako windows-1250
            // The filter text must record KategoriaSpr as "Sądowa" once the bytes are read back as
            // UTF-8.
            Assert.Contains("<property name=\"KategoriaSpr\" type=\"String\">Sądowa</property>", System.Text.Encoding.UTF8.GetString(System.Text.Encoding.GetEncoding("windows-1250").GetBytes(filtr)));
            // Three of firm a's cases sorted by name with two per page: A1 and A2 fill page 1, so
            // page 2 holds only A3. ILOSC counts all matches, not the page.
            var strona2 = Lista(ws, new[] { a }, sortowanie: "NAZWA_SPRAWY", nrStrony: 2, ileNaStronie: 2);
            Assert.Equal(new[] { "A3 opinia" }, Nazwy(strona2));
            Assert.Equal(3, strona2.Tables["ListaInfo"].Rows[0]["ILOSC"]);

            // ten sam filtr po dodaniu sprawy: pamięć listy w sesji odświeżona
            NowaSprawa(ws, a, "A4 nowa");
            // pierwszeWejscie false reuses the list held in the session. After A4 is added, page 2
            // must show A3 and A4, and ILOSC must be 4.
            var poDodaniu = Lista(ws, new[] { a }, sortowanie: "NAZWA_SPRAWY", nrStrony: 2, ileNaStronie: 2, pierwszeWejscie: false);
            Assert.Equal(new[] { "A3 opinia", "A4 nowa" }, Nazwy(poDodaniu));
            Assert.Equal(4, poDodaniu.Tables["ListaInfo"].Rows[0]["ILOSC"]);
        }

        [Fact]
        public void Klient_WidziTylkoSprawySwoichFirm()
        {
            var ws = Admin();
            int k1 = Firma("S-Klient1"), k2 = Firma("S-Klient2"), obca = Firma("S-Obca");
            int s1 = NowaSprawa(ws, k1, "K1 sprawa"), s2 = NowaSprawa(ws, k2, "K2 sprawa");
            NowaSprawa(ws, obca, "Obca sprawa");
            // SKLI is linked to k1 and k2 through pracownicy_firmy and has only PR_SPRAWY 1, with
            // no rights rows for these cases.
            Sql("insert into pracownicy_firmy (symbol, id_firmy) values ('SKLI', @f)", ("@f", k1));
            Sql("insert into pracownicy_firmy (symbol, id_firmy) values ('SKLI', @f)", ("@f", k2));
            var klient = Logowanie.Usluga(Logowanie.Zaloguj(baza, "SKLI", ("PR_SPRAWY", 1)));

            // An empty firm array still returns the cases of both linked firms, and asking for the
            // foreign firm returns none.
            Assert.Equal(new[] { "K1 sprawa", "K2 sprawa" }, Nazwy(Lista(klient, new int[0], sortowanie: "NAZWA_SPRAWY")));
            Assert.Empty(Nazwy(Lista(klient, new[] { obca })));
            // The order of these lists is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "K1 sprawa", "K2 sprawa" }, Kolumna(klient.Sprawy_GetWszystkieSprawy(), "NAZWA").OrderBy(n => n));
            Assert.Equal(new[] { "W-K1 sprawa", "W-K2 sprawa" }, Kolumna(klient.Sprawy_GetNumeryWewnetrzne(), "NAZWA").OrderBy(n => n));
            Assert.Equal("K1 sprawa", klient.Sprawy_GetDaneSzczegolowe(s1).Tables["Sprawy.GetDaneSzczegolowe"].Rows[0]["NAZWA"]);
            // klient niczego nie usuwa
            Assert.Equal(1, klient.Sprawy_Delete(new[] { s2 }).Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(1, Sql("select count(*) from sprawy where id = @id", ("@id", s2)));
        }

        [Fact]
        public void Prawa_BezPrawaNicNieWidzi_ZPrawemOdczytuTylkoSwojeSprawy()
        {
            var ws = Admin();
            int f = Firma("S-Prawa");
            int s1 = NowaSprawa(ws, f, "P1"), s2 = NowaSprawa(ws, f, "P2");
            // The administrator who saved s1 gets level 2 on it.
            Assert.Equal(2, ws.Sprawy_GetPrawo(s1));

            // SNIC logs in without any PRACOWNICY rights columns: the list is empty, the level is
            // 0, and opening s1 throws Kod "10001".
            var nic = Logowanie.Usluga(Logowanie.Zaloguj(baza, "SNIC"));
            Assert.Empty(Nazwy(Lista(nic, new[] { f })));
            Assert.Equal(0, nic.Sprawy_GetPrawo(s1));
            Assert.Equal("10001", Assert.Throws<BOException>(() => nic.Sprawy_GetDaneSzczegolowe(s1)).Kod);

            // The right is written before SCZY logs in. It covers s1 at level 1 and nothing for
            // s2.
            Prawo(s1, "SCZY", 1);
            var czyta = Logowanie.Usluga(Logowanie.Zaloguj(baza, "SCZY", ("PR_SPRAWY", 1)));
            Assert.Equal(new[] { "P1" }, Nazwy(Lista(czyta, new[] { f })));
            Assert.Equal(new[] { 1, 0 }, new[] { czyta.Sprawy_GetPrawo(s1), czyta.Sprawy_GetPrawo(s2) });
            // With read-only rights, the empty new-case form is refused with Kod "10002", and s1
            // opens as not editable.
            Assert.Equal("10002", Assert.Throws<BOException>(() => czyta.Sprawy_GetDaneSzczegoloweReset()).Kod);
            Assert.False((bool)czyta.Sprawy_GetDaneSzczegolowe(s1).Tables["Sprawy.GetDaneSzczegolowe"].Rows[0]["CZY_EDYTOWALNY"]);
            Assert.Equal(1, czyta.Sprawy_Delete(new[] { s1 }).Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(1, Sql("select count(*) from sprawy where id = @id", ("@id", s1)));
        }

        [Fact]
        public void GetDaneSzczegolowe_SprawaZEtapemStronamiIProwadzacymi()
        {
            var ws = Admin();
            int f = Firma("S-Szczegoly");
            // Two stages for Sądowa. Update or insert keeps reruns from failing; the case is saved
            // with the second one.
            Sql("update or insert into etapy_spraw (kategoria, nazwa) values (@k, 'Wezwanie')", ("@k", "Sądowa"));
            Sql("update or insert into etapy_spraw (kategoria, nazwa) values (@k, 'Pozew')", ("@k", "Sądowa"));
            var id = (int)Zapisz(ws, 0, f, "Szczegóły", new[] { Uczestnik("S-Dłużnik", 0), Uczestnik("S-Sąd", 1, "V GC 3/24") }, new[] { Adm }, "Sądowa",
                "2024-05-06", 0, "", ("ETAP", "Pozew"), ("UWAGI", "pilne")).Tables["Sprawy.Insert"].Rows[0]["ID"];
            Prawo(id, Adm, 2);
            int czynnosc = (int)Sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca) values (gen_id(gen_czynnosci, 1), @s, current_timestamp, 'Telefon', @o) returning id",
                ("@s", id), ("@o", Adm));
            // The activity is given a rights row for Adm at level 2. It is the one expected later
            // in Czynnosci.GetCzynnosci.
            Sql("update or insert into prawa_czynnosci_os (id_czynnosci, osoba, prawo) values (@c, @o, 2)", ("@c", czynnosc), ("@o", Adm));
            // This global setting is changed here and set back in finally, so later tests see 0
            // even when an assertion fails.
            Sql("update faktury_ustawienia set edyc_os_wpr_spr = 1");
            try
            {
                var d = ws.Sprawy_GetDaneSzczegolowe(id);
                var s = d.Tables["Sprawy.GetDaneSzczegolowe"].Rows[0];
                // OS_WPISUJACA is the symbol, a colon, then first name and surname;
                // UtworzPracownika sets the surname to the login. TYP_KATEGORII is "1" for Sądowa,
                // and the date comes back as "2024-05-06" text.
                Assert.Equal(new[] { "Szczegóły", "Pozew", "2024-05-06", "pilne", Adm + ": Jan " + Adm, "1", "True", "True" },
                    new[] { "NAZWA", "ETAP", "DATA_PRZYJECIA", "UWAGI", "OS_WPISUJACA", "TYP_KATEGORII", "CZY_EDYTOWALNY", "EDYC_OS_WPR_SPR" }.Select(k => s[k].ToString()));
                var etapy = d.Tables["Sprawy.GetEtapy"];
                // DOMYSLNA marks the case's current stage among all stages of its category.
                Assert.Equal(new[] { "Pozew" }, etapy.Rows.Cast<DataRow>().Where(r => (bool)r["DOMYSLNA"]).Select(r => (string)r["NAZWA"]));
                Assert.Equal(new[] { "S-Dłużnik" }, Kolumna(d.Tables["Sprawy.GetTabelkiRepertorium0"], "NAZWA_FIRMY"));
                Assert.Equal(new[] { "V GC 3/24" }, Kolumna(d.Tables["Sprawy.GetTabelkiRepertorium1"], "SYGNATURA"));
                // SYMBOL is trimmed before comparing. SELECTED is converted with Convert.ToInt32,
                // so any numeric type is accepted.
                Assert.Equal(new[] { Adm }, d.Tables["Sprawy.OsobyProwadzace"].Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["SELECTED"]) == 1).Select(r => ((string)r["SYMBOL"]).Trim()));
                Assert.Contains("Sprawy.GetKategorie", d.Tables.Cast<DataTable>().Select(t => t.TableName));
                Assert.Contains("S-Szczegoly", Kolumna(d.Tables["Kontakty.GetFirmy"], "NAZWA"));
                Assert.NotEmpty(d.Tables["Common.GetPracownicy"].Rows);
                Assert.Equal(new[] { czynnosc.ToString() }, Kolumna(d.Tables["Czynnosci.GetCzynnosci"], "ID"));
            }
            finally
            {
                Sql("update faktury_ustawienia set edyc_os_wpr_spr = 0");
            }

            // pola dodatkowe kategorii z szablonem: odnośnik do nieistniejącej czynności wyczyszczony
            Sql("insert into kategorie_spraw (nazwa, id_pola) values ('S-KatPola', @p)", ("@p", Szablon("<CaseFieldsTemplate/>")));
            // The value points at activity 999999, which is not created anywhere in this test,
            // under a category whose template comes from Szablon.
            var zPolami = (int)Zapisz(ws, 0, f, "Z polami", new string[0][][], new string[0], "S-KatPola", null, 0, "",
                ("POLA_DANE", "<CaseFieldsValues><Val id=\"1\" type=\"date_activity\" idmodule=\"999999\">45000</Val></CaseFieldsValues>")).Tables["Sprawy.Insert"].Rows[0]["ID"];
            var pola = ws.Sprawy_GetDaneSzczegolowe(zPolami).Tables["Sprawy.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal("<CaseFieldsTemplate/>", pola["SZABLON"]);
            // Read back, the reference and its value are empty while the template is returned
            // unchanged.
            Assert.Contains("<Val id=\"1\" type=\"date_activity\" idmodule=\"\"></Val>", (string)pola["POLA_DANE"]);

            // Opening the '!@nieprzypisany@!' case throws Kod "10003", and a missing ID such as
            // 999999 throws "10020".
            Assert.Equal("10003", Assert.Throws<BOException>(() => ws.Sprawy_GetDaneSzczegolowe((int)Sql("select id from sprawy where nazwa = '!@nieprzypisany@!'"))).Kod);
            Assert.Equal("10020", Assert.Throws<BOException>(() => ws.Sprawy_GetDaneSzczegolowe(999999)).Kod);
        }

        [Fact]
        public void GetDaneSzczegoloweReset_FormularzDomyslnejKategorii()
        {
            var ws = Admin();
            // Adds a stage to the default category so that the new-case form lists it.
            Sql("update or insert into etapy_spraw (kategoria, nazwa) values (@k, 'Analiza')", ("@k", "Ogólna"));
            var d = ws.Sprawy_GetDaneSzczegoloweReset();
            Assert.Equal(new[] { "Ogólna" }, d.Tables["Sprawy.GetKategorie"].Rows.Cast<DataRow>().Where(r => (bool)r["DOMYSLNA"]).Select(r => (string)r["NAZWA"]));
            Assert.Contains("Analiza", Kolumna(d.Tables["Sprawy.GetEtapy"], "NAZWA"));
            Assert.Single(d.Tables["Sprawy.GetSzablon"].Rows);
            Assert.Contains(Adm, Kolumna(d.Tables["Sprawy.OsobyProwadzace"], "SYMBOL").Select(x => x.Trim()));
            var reset = d.Tables["Sprawy.GetReset"].Rows[0];
            // Unlike the details view, the form gives only first name and surname, with no symbol,
            // and today's date as yyyy-MM-dd text.
            Assert.Equal("Jan " + Adm, reset["OS_WPISUJACA"]);
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), reset["DATA_WPROWADZENIA"]);
        }

        [Fact]
        public void Delete_BezZaleznosciUsuwa_ZCzynnosciaZglaszaIZostawia()
        {
            var ws = Admin();
            int f = Firma("S-Usuwanie");
            // This case has a party and a leader but no activity. It must be deleted together with
            // its repertorium rows.
            int wolna = NowaSprawa(ws, f, "Do usunięcia", repertorium: new[] { Uczestnik("S-Strona usuwanej", 0) }, prowadzacy: Adm);
            int zajeta = NowaSprawa(ws, f, "Z czynnością");
            Sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca) values (gen_id(gen_czynnosci, 1), @s, current_timestamp, 'Spotkanie', @o)",
                ("@s", zajeta), ("@o", Adm));

            // One summary row covers both IDs: no rights error, one dependency error, and a
            // message naming the case and its firm.
            var w = ws.Sprawy_Delete(new[] { wolna, zajeta }).Rows[0];
            Assert.Equal(new object[] { 0, 1 }, new[] { w["BLAD_PRAWA"], w["BLAD_ZALEZNOSCI"] });
            Assert.Contains("Sprawa Z czynnością (S-Usuwanie) posiada powiązane czynności.", (string)w["KOMUNIKAT"]);
            Assert.Equal(0, Sql("select count(*) from sprawy where id = @id", ("@id", wolna)));
            Assert.Equal(0, Sql("select count(*) from rep_firmy where id_repertorium = @id", ("@id", wolna)));
            Assert.Equal(1, Sql("select count(*) from sprawy where id = @id", ("@id", zajeta)));
        }

        [Fact]
        public void GetSzukaj_I_GetKonfiguracja()
        {
            var ws = Admin();
            int f = Firma("S-Szukaj");
            int id = NowaSprawa(ws, f, "Szukana", repertorium: new[] { Uczestnik("S-Pozwany", 0), Uczestnik("S-Sąd Szukaj", 1, "X C 9/24") });
            // Adds an explicit level 1 row for the administrator on this case.
            Prawo(id, Adm, 1);
            var d = ws.Sprawy_GetSzukaj();
            Assert.Contains("W-Szukana", Kolumna(d.Tables["Sprawy.GetNumeryWewnetrzne"], "NAZWA"));
            Assert.Contains(Pole("select numer_porzadkowy from sprawy where id = @id", id), Kolumna(d.Tables["Sprawy.GetNumeryPorzadkowe"], "NAZWA"));
            Assert.Contains("Szukana", Kolumna(d.Tables["Sprawy.GetWszystkieSprawy"], "NAZWA"));
            Assert.Contains("S-Pozwany", Kolumna(d.Tables["Sprawy.GetStrony"], "NAZWA"));
            Assert.Contains("S-Sąd Szukaj", Kolumna(d.Tables["Sprawy.GetSady"], "NAZWA"));
            Assert.Contains("X C 9/24", Kolumna(d.Tables["Sprawy.GetSygnatury"], "NAZWA"));
            Assert.Contains("Sądowa", Kolumna(d.Tables["Sprawy.GetKategorie"], "NAZWA"));
            // The search lists must not include the '!@nieprzypisany@!' case.
            Assert.DoesNotContain("!@nieprzypisany@!", Kolumna(d.Tables["Sprawy.GetWszystkieSprawy"], "NAZWA"));

            // Returns a single DataTable with one row per field. NAZWA must have MAX_DLUGOSC 100
            // and be required.
            var k = ws.Sprawy_GetKonfiguracja();
            Assert.Equal("Sprawy.GetKonfiguracja", k.TableName);
            var nazwa = k.Rows.Cast<DataRow>().Single(r => (string)r["NAZWA"] == "NAZWA");
            Assert.Equal(new object[] { 100, true }, new[] { nazwa["MAX_DLUGOSC"], nazwa["OBOWIAZKOWE"] });
        }

        [Fact]
        public void Slowniki_KategoriaZSzablonemEtapySadySprawyFirmyNumery()
        {
            var ws = Admin();
            int f = Firma("S-Slowniki");
            Sql("insert into kategorie_spraw (nazwa, id_pola) values ('S-Kat', @p)", ("@p", Szablon("<CaseFieldsTemplate/>")));
            Sql("insert into etapy_spraw (kategoria, nazwa) values ('S-Kat', 'Etap 1')");
            Sql("insert into etapy_spraw (kategoria, nazwa) values ('S-Kat', 'Etap 2')");
            // The case is saved at stage "Etap 2" of a category that has a template and two
            // stages.
            int otwarta = (int)Zapisz(ws, 0, f, "Otwarta", new[] { Uczestnik("S-Strona słownik", 0), Uczestnik("S-Sąd słownik", 1, "S 1/24") }, new string[0],
                "S-Kat", "2024-01-10", 0, "", ("ETAP", "Etap 2")).Tables["Sprawy.Insert"].Rows[0]["ID"];
            int zamknieta = NowaSprawa(ws, f, "Zamknięta", zakonczona: 1);

            // For an existing case, DOMYSLNA marks its saved stage. With ID 0, Sprawy_GetEtapy
            // lists every stage of the category.
            var kat = ws.Sprawy_GetDaneKategorii(otwarta, "S-Kat");
            Assert.Equal("<CaseFieldsTemplate/>", kat.Tables["Sprawy.GetSzablon"].Rows[0]["SZABLON"]);
            Assert.Equal(new[] { "Etap 2" }, kat.Tables["Sprawy.GetEtapy"].Rows.Cast<DataRow>().Where(r => (bool)r["DOMYSLNA"]).Select(r => (string)r["NAZWA"]));
            Assert.Equal(new[] { "Etap 1", "Etap 2" }, Kolumna(ws.Sprawy_GetEtapy(0, "S-Kat"), "NAZWA"));
            Assert.Contains("S-Kat", Kolumna(ws.Sprawy_GetKategorie(), "NAZWA"));
            Assert.Contains("S-Strona słownik", Kolumna(ws.Sprawy_GetStrony(), "NAZWA"));
            Assert.Contains("S-Sąd słownik", Kolumna(ws.Sprawy_GetSady(), "NAZWA"));
            Assert.Contains("S 1/24", Kolumna(ws.Sprawy_GetSygnatury(), "NAZWA"));
            var sprawyFirmy = ws.Sprawy_GetSprawy(f);
            // Names are trimmed and joined with the font colour: the open case gives "czarny", the
            // closed one "czerwony".
            Assert.Equal(new[] { "Otwarta:czarny", "Zamknięta:czerwony" }, sprawyFirmy.Rows.Cast<DataRow>().Select(r => ((string)r["NAZWA"]).Trim() + ":" + r["KOLOR_CZCIONKI"]).OrderBy(x => x));
            Assert.Contains("Zamknięta", Kolumna(ws.Sprawy_GetWszystkieSprawy(), "NAZWA"));
            Assert.Equal(new[] { "W-Otwarta" }, Kolumna(ws.Sprawy_GetNumeryWewnetrzne(), "NAZWA").Where(n => n.Contains("Otwarta")));
            Assert.Contains(Pole("select numer_porzadkowy from sprawy where id = @id", otwarta), Kolumna(ws.Sprawy_GetNumeryPorzadkowe(), "NAZWA"));
            // numery tylko spraw, do których login ma prawo (PRAWA_SPRAWY); administrator - wszystkich
            var bezPrawa = Logowanie.Usluga(Logowanie.Zaloguj(baza, "SNUM", ("PR_SPRAWY", 1)));
            Assert.DoesNotContain(Pole("select numer_porzadkowy from sprawy where id = @id", zamknieta), Kolumna(bezPrawa.Sprawy_GetNumeryPorzadkowe(), "NAZWA"));
        }

        [Fact]
        public void GetDrzewkoSadow_ZBazySadowIZBazyProgramu()
        {
            var ws = Admin();
            // Category "Sąd" makes this firm a court, and the ordinary client firm must not be
            // listed.
            int sad = Firma("S-Sąd Apelacyjny", "Sąd");
            Firma("S-Zwykły klient");
            // Region 9101, institution 9102 in it, and court department 9103 in that institution.
            Sql("insert into regiony (id, poziom, nazwa) values (9101, 1, 'S-Apelacja')");
            Sql("insert into instytucja (id, id_regionu, nazwa, sad) values (9102, 9101, 'S-SA baza', 1)");
            Sql("insert into wydzialy (id, id_instytucji, nazwa) values (9103, 9102, 'S-I Wydzial')");

            // Passing false returns three tables. Passing true adds Common.GetDrzewkoInstytucji,
            // the region tree checked below.
            Assert.Equal(new[] { "Sprawy.GetRepertoriumSadyZBazyProgramu", "Common.GetInstytucjeWybranegoRegionu", "Common.GetWydzialyWybranejInstytucji" }.OrderBy(n => n),
                ws.Sprawy_GetDrzewkoSadow(false, 9102).Tables.Cast<DataTable>().Select(t => t.TableName).OrderBy(n => n));
            var d = ws.Sprawy_GetDrzewkoSadow(true, 9102);
            Assert.Contains("S-Apelacja", Kolumna(d.Tables["Common.GetDrzewkoInstytucji"], "NAZWA"));
            Assert.Contains("S-SA baza", Kolumna(d.Tables["Common.GetInstytucjeWybranegoRegionu"], "NAZWA"));
            Assert.Equal(new[] { "S-I Wydzial" }, Kolumna(d.Tables["Common.GetWydzialyWybranejInstytucji"], "NAZWA"));
            var sady = d.Tables["Sprawy.GetRepertoriumSadyZBazyProgramu"];
            var w = sady.Rows.Cast<DataRow>().Single(r => (string)r["label"] == "S-Sąd Apelacyjny");
            // ID comes back as text, and ADRES_FIRMY is the street, a newline, then postcode and
            // city.
            Assert.Equal(new object[] { sad.ToString(), "Prosta 1\n00-001 Warszawa" }, new[] { w["ID"], w["ADRES_FIRMY"] });
            Assert.DoesNotContain("S-Zwykły klient", Kolumna(sady, "label"));
        }

        [Fact]
        public void GetRepertoriumFirmy_I_GetKategorieUczestnikow()
        {
            var ws = Admin();
            int f = Firma("S-Z kontem");
            Firma("S-Sąd bez konta", "Sąd");
            // KONTO is expected as the account followed by the SWIFT code in brackets.
            Sql("insert into konta_firmy (id_firmy, konto, swift) values (@f, '11 2222', 'BPKOPLPW')", ("@f", f));
            Sql("insert into kategorie_spraw_firmy (nazwa) values (@n)", ("@n", "Powód"));

            var rep = ws.Sprawy_GetRepertoriumFirmy(0).Tables["Sprawy.GetRepertoriumFirmy"];
            var w = rep.Rows.Cast<DataRow>().Single(r => (string)r["NAZWA"] == "S-Z kontem");
            Assert.Equal(new object[] { f.ToString(), "11 2222 (BPKOPLPW)", "Prosta 1\n00-001 Warszawa" }, new[] { w["ID"], w["KONTO"], w["ADRES_FIRMY"] });
            // The court firm is excluded from this list, as is the '!@nieprzypisany@!' entry.
            Assert.DoesNotContain("S-Sąd bez konta", Kolumna(rep, "NAZWA"));
            Assert.DoesNotContain("!@nieprzypisany@!", Kolumna(rep, "NAZWA"));
            Assert.Contains("Powód", Kolumna(ws.Sprawy_GetKategorieUczestnikow().Tables["Sprawy.GetKategorieUczestnikow"], "NAZWA"));
        }
    }
}
