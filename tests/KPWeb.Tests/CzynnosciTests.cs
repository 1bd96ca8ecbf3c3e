/*
 * Integration tests that drive the activity (Czynnosci) methods of KPWebServices against the
 * shared test database. Each test logs in its own login with chosen rights through Logowanie and
 * seeds a client, a case and the login's right on that case with raw SQL through Sql and Sprawa.
 * It then inserts activities through Wstaw, which packs key/value pairs built by Czynnosc into the
 * jagged array form that Dane produces. Results are checked in the DataSet tables the service
 * returns, looked up by table name, and again by reading the database directly. The exact-list
 * assertions rely on logins and client names being unique to each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Zadania modułu Czynności (WSCzynnosci) przez metody KPWebServices, za sprawdzeniem licencji.</summary>
    [Collection("Baza")]
    public class CzynnosciTests
    {
        /// <summary>
        /// Fixture shared by the "Baza" test collection; its ConnectionString is used for direct
        /// SQL and it is handed to Logowanie for every login.
        /// </summary>
        private readonly BazaTestowa baza;

        public CzynnosciTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Runs one statement on a new ConnectionProvider that is disposed on return, binds each
        /// named parameter, and returns ExecuteScalar's object, so callers cast it themselves (int
        /// for gen_id and count, string or double for column reads).
        /// </summary>
        private object Sql(string sql, params (string nazwa, object wartosc)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = sql;
                foreach (var p in parametry)
                    cp.AddParameter(p.nazwa, p.wartosc);
                return cp.ExecuteScalar();
            }
        }

        /// <summary>Klient (nazwa unikalna) i jego nowa sprawa z prawem edycji dla loginu; zwraca (idFirmy, idSprawy).</summary>
        private (int firma, int sprawa) Sprawa(string login, string nazwa, int idFirmy = 0)
        {
            // An idFirmy of 0 creates a new client named login plus name, for example "ACZ1 A".
            // Passing an existing id adds a second case to the same client, as the tests that need
            // two cases of one client do.
            if (idFirmy == 0)
            {
                // The generator value is reserved before the insert so the same id can be used in
                // the follow-up inserts and returned.
                idFirmy = (int)Sql("select gen_id(GEN_FIRMY, 1) from rdb$database");
                Sql("insert into firmy (id, nazwa, firma_obs) values (@id, @nazwa, 1)", ("@id", idFirmy), ("@nazwa", login + " " + nazwa));
            }
            int idSprawy = (int)Sql("select gen_id(GEN_SPRAWY, 1) from rdb$database");
            Sql("insert into sprawy (id, id_firmy, nazwa) values (@id, @idFirmy, @nazwa)", ("@id", idSprawy), ("@idFirmy", idFirmy), ("@nazwa", nazwa));
            // Grants the login right 2 on the new case, which the class summary calls the edit
            // right; the service calls that follow run as that login.
            Sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@id, @login, 2)", ("@id", idSprawy), ("@login", login));
            return (idFirmy, idSprawy);
        }

        /// <summary>Dane formularza w postaci, jaką wysyła klient (klucz, wartość, typ).</summary>
        private static string[][][] Dane(IEnumerable<(string klucz, string wartosc)> pola)
        {
            // Turns each pair into { {key}, {value}, type }. Only DATA_WYKONANIA gets a type
            // entry, the name of System.DateTime; every other field gets null, so ("CZAS", "1.5")
            // becomes { {"CZAS"}, {"1.5"}, null }.
            return pola.Select(p => new[] { new[] { p.klucz }, new[] { p.wartosc }, p.klucz == "DATA_WYKONANIA" ? new[] { typeof(DateTime).ToString() } : null }).ToArray();
        }

        /// <summary>
        /// Full form of one activity: category Spotkanie at 10:30 on the given date, 1.5 hours, and
        /// a registered-mail number of "RR" plus the description. Tests rely on the positions:
        /// element 0 is ID, element 4 is KATEGORIA and the last is CZY_PRZENIESC_DOKUMENTY. ID "0"
        /// inserts a new row, and replacing it with a real id saves over that row.
        /// </summary>
        private static List<(string, string)> Czynnosc(int idSprawy, string osoba, DateTime data, string opis)
        {
            return new List<(string, string)>
            {
                ("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("DATA_WYKONANIA", data.ToString("yyyy-MM-dd")), ("DATA_WYKONANIA_CZAS", "10:30"),
                ("KATEGORIA", "Spotkanie"), ("OS_WYKONUJACA", osoba), ("CZAS", "1.5"), ("OPIS_WYKONANIA", opis), ("NUMER_POLECONEGO", "RR" + opis),
                ("PODMIOT", "0"), ("P_ID_ODBIORCY", null), ("POLA_DANE", null), ("DANE_ODBIORCY", null), ("CZY_PRZENIESC_DOKUMENTY", "0")
            };
        }

        /// <summary>
        /// A null link list becomes an empty list before Czynnosci_Insert is called. The list
        /// passed third from last is always empty here.
        /// </summary>
        private static DataSet Wstaw(KPWebServices ws, List<(string, string)> pola, List<int> koszty = null, List<int> zadania = null, List<int> dokumenty = null)
        {
            return ws.Czynnosci_Insert(false, "", Dane(pola), null, null, koszty ?? new List<int>(), zadania ?? new List<int>(), new List<int>(), dokumenty ?? new List<int>());
        }

        /// <summary>
        /// Convenience overload for the common case: it fails the test unless UDALO_SIE is true and
        /// returns the new ID from the "Czynnosci.Insert" table.
        /// </summary>
        private static int Wstaw(KPWebServices ws, int idSprawy, string osoba, DateTime data, string opis)
        {
            var wynik = Wstaw(ws, Czynnosc(idSprawy, osoba, data, opis)).Tables["Czynnosci.Insert"];
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            return (int)wynik.Rows[0]["ID"];
        }

        /// <summary>
        /// Reads the ID column in row order, so comparing it with an array checks the order of the
        /// rows as well as their content.
        /// </summary>
        private static int[] Id(DataTable t) => t.Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToArray();

        [Fact]
        public void Lista_FiltrujePoSprawieOsobieIDacie_SortujeStronicujeIBudujeDrzewko()
        {
            // The login has only the activities right, at level 2.
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ1", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ1", "A");
            var b = Sprawa("ACZ1", "B");
            // Three activities: a1 on 10 Jan and a2 on 20 Jan in case A, and b1 on 5 Feb in case
            // B. Only a2 is performed by someone other than the login (AINN).
            int a1 = Wstaw(ws, a.sprawa, "ACZ1", new DateTime(2024, 1, 10), "a1");
            int a2 = Wstaw(ws, a.sprawa, "AINN", new DateTime(2024, 1, 20), "a2");
            int b1 = Wstaw(ws, b.sprawa, "ACZ1", new DateTime(2024, 2, 5), "b1");

            // Local wrapper that varies only the case list, the performer, the date range, the
            // sort field and direction, and the paging. All other filters stay null, -1 or true.
            DataSet Lista(int[] sprawy, string osoba, string od, string @do, string sort, bool rosnaco, int strona, int naStronie) =>
                ws.Czynnosci_GetLista(0, new int[0], sprawy, strona, naStronie, sort, rosnaco, -1, -1, osoba, null, od, @do,
                    null, null, null, null, null, null, null, -1, true, -1);

            var wszystkie = Lista(new int[0], null, null, null, "DATA_WYKONANIA", true, 0, 50);
            // An empty case list means no case filter, so all three come back in ascending date
            // order.
            Assert.Equal(new[] { a1, a2, b1 }, Id(wszystkie.Tables["GetLista"]));
            // In this list the date comes back as a string that includes the 10:30 time sent in
            // DATA_WYKONANIA_CZAS.
            Assert.Equal("2024-01-10 10:30:00", wszystkie.Tables["GetLista"].Rows[0]["DATA_WYKONANIA"]);
            // The tree tables list each client and case that has a listed activity: two clients
            // and two cases here. The client ids are sorted because the tree's order is not
            // asserted.
            Assert.Equal(new[] { a.firma, b.firma }.OrderBy(x => x), wszystkie.Tables["GetDrzewkoFirmy"].Rows.Cast<DataRow>().Select(r => (int)r["ID_FIRMY"]).OrderBy(x => x));
            Assert.Equal(2, wszystkie.Tables["GetDrzewkoSprawy"].Rows.Count);

            Assert.Equal(new[] { a1, a2 }, Id(Lista(new[] { a.sprawa }, null, null, null, "DATA_WYKONANIA", true, 0, 50).Tables["GetLista"]));
            // Filtering on the performer ACZ1 drops a2, which AINN performed.
            Assert.Equal(new[] { a1, b1 }, Id(Lista(new int[0], "ACZ1", null, null, "DATA_WYKONANIA", true, 0, 50).Tables["GetLista"]));
            // The range 2024-01-15 to 2024-02-05 excludes a1 and keeps b1, which falls exactly on
            // the upper bound, so the bound is inclusive.
            Assert.Equal(new[] { a2, b1 }, Id(Lista(new int[0], null, "2024-01-15", "2024-02-05", "DATA_WYKONANIA", true, 0, 50).Tables["GetLista"]));
            Assert.Equal(new[] { b1, a2, a1 }, Id(Lista(new int[0], null, null, null, "DATA_WYKONANIA", false, 0, 50).Tables["GetLista"]));

            // Page 2 with a page size of 2, over three rows sorted ascending, leaves only b1.
            // ListaInfo still reports the total of 3 rows and the requested page.
            var strona2 = ws.Czynnosci_GetLista2(0, new int[0], new int[0], 2, 2, "DATA_WYKONANIA", true, -1, -1, null, null, null, null,
                null, null, null, null, null, null, null, -1, true, -1);
            Assert.Equal(new[] { b1 }, Id(strona2.Tables["GetLista"]));
            Assert.Equal(3, (int)strona2.Tables["ListaInfo"].Rows[0]["ILOSC"]);
            Assert.Equal(2, (int)strona2.Tables["ListaInfo"].Rows[0]["STRONA"]);
        }

        [Fact]
        public void CzynnosciSprawy_ZwracaTylkoCzynnosciTejSprawy()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ2", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ2", "A");
            // The second case reuses the first case's client, so the filter below must separate
            // activities by case rather than by client.
            var b = Sprawa("ACZ2", "B", a.firma);
            int a1 = Wstaw(ws, a.sprawa, "ACZ2", new DateTime(2024, 3, 1), "a1");
            Wstaw(ws, b.sprawa, "ACZ2", new DateTime(2024, 3, 2), "b1");

            var tabela = ws.Czynnosci_GetCzynnosci(a.sprawa);
            Assert.Equal("Czynnosci.GetCzynnosci", tabela.TableName);
            Assert.Equal(new[] { a1 }, Id(tabela));
            // Unlike GetLista, this table gives the date without its time part.
            Assert.Equal("2024-03-01", tabela.Rows[0]["DATA_WYKONANIA"]);
            // CZAS comes back as a double parsed from the "1.5" text of the form.
            Assert.Equal(1.5, (double)tabela.Rows[0]["CZAS"]);
            Assert.Equal(32768, (int)tabela.Rows[0]["KOLOR"]);
            Assert.Equal(BOColor.czarny, tabela.Rows[0]["KOLOR_CZCIONKI"]);
        }

        /// <summary>
        /// Inserts a cost through the costs service. It then gives the login right 2 on it with
        /// update or insert matching (id_kosztu, osoba), so a right row that already exists is
        /// updated rather than duplicated.
        /// </summary>
        private int Koszt(KPWebServices ws, int idSprawy, string login)
        {
            var dane = new[] { ("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("OPIS", "opłata"), ("RODZAJ", "Dojazd"), ("DATA", "2024-04-01"),
                ("OSOBA_WPR", login), ("KWOTA", "100"), ("VAT", "23"), ("WALUTA", "PLN") };
            int id = (int)ws.Koszty_Insert(false, "", Dane(dane), null, null, null, new List<int>(), new List<int>(), new List<int>(), new List<int>())
                .Tables[0].Rows[0]["ID"];
            Sql("update or insert into prawa_koszty_os (id_kosztu, osoba, prawo) values (@id, @login, 2) matching (id_kosztu, osoba)", ("@id", id), ("@login", login));
            return id;
        }

        /// <summary>
        /// Inserts a task due on 2024-04-10, both ordered and performed by the login; its id is
        /// read from the first row of the first table.
        /// </summary>
        private int Zadanie(KPWebServices ws, int idSprawy, string login)
        {
            var dane = new[] { ("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("OPIS", "pozew"), ("KATEGORIA", "Inne"), ("OS_WYKONUJACA", login),
                ("OS_ZLECAJACA", login), ("DATA_WPROWADZENIA", "2024-04-01"), ("DATA_DO", "2024-04-10"), ("PRYWATNY", "0"), ("CZAS", "1") };
            return (int)ws.Zadania_Insert(false, "", Dane(dane), new List<int>(), new List<int>(), new List<int>(), new List<int>()).Tables[0].Rows[0]["ID"];
        }

        [Fact]
        public void Insert_ZKosztemIZadaniem_ZapisujePowiazaniaIZwracaDaneCzynnosci()
        {
            // Linking a cost and a task needs the costs and tasks rights as well as the activities
            // right.
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ3", ("PR_CZYNNOSCI", 2), ("PR_ZADANIA", 2), ("PR_KOSZTY", 2)));
            var a = Sprawa("ACZ3", "A");
            int koszt = Koszt(ws, a.sprawa, "ACZ3");
            int zadanie = Zadanie(ws, a.sprawa, "ACZ3");

            // The cost and the task are passed as the activity's link lists.
            var wynik = Wstaw(ws, Czynnosc(a.sprawa, "ACZ3", new DateTime(2024, 4, 2), "z kosztem"), new List<int> { koszt }, new List<int> { zadanie });
            int id = (int)wynik.Tables["Czynnosci.Insert"].Rows[0]["ID"];
            // The insert result already carries the linked costs, the linked tasks and the detail
            // row, so no second call is needed.
            Assert.Equal(new[] { koszt }, Id(wynik.Tables["Koszty.GetKosztyCzynnosci"]));
            Assert.Equal(new[] { zadanie }, Id(wynik.Tables["Czynnosci.GetZadania"]));
            Assert.Equal("2024-04-10", wynik.Tables["Czynnosci.GetZadania"].Rows[0]["DATA_DO"]);
            var dane = wynik.Tables["Czynnosci.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal(a.firma, (int)dane["ID_FIRMY"]);
            Assert.Equal("10:30", dane["DATA_WYKONANIA_CZAS"]);
            Assert.True((bool)dane["CZY_EDYTOWALNY"]);
            // The billing time and billing person stored in the table match the CZAS and performer
            // sent in the form: 1.5 and ACZ3.
            Assert.Equal(1.5, (double)Sql("select czas_fak from czynnosci where id = @id", ("@id", id)));
            Assert.Equal("ACZ3", Sql("select osoba_fak from czynnosci where id = @id", ("@id", id)));
            // The sequence number must look like digits/two digits/four digits.
            Assert.Matches(@"^\d+/\d\d/\d{4}$", (string)dane["NUMER_PORZADKOWY"]);

            // zapis bez zadania odpina zadanie
            var zmiana = Czynnosc(a.sprawa, "ACZ3", new DateTime(2024, 4, 2), "bez zadania");
            // Putting the saved id in element 0 turns the next Wstaw into a save over the same
            // row.
            zmiana[0] = ("ID", id.ToString());
            // This save passes only the cost and no task list, and the returned task table is
            // empty.
            Assert.Empty(Wstaw(ws, zmiana, new List<int> { koszt }).Tables["Czynnosci.GetZadania"].Rows);
            Assert.Equal("bez zadania", Sql("select opis_wykonania from czynnosci where id = @id", ("@id", id)));
        }

        [Fact]
        public void Insert_BezOsobyWykonujacej_BOException20005IBrakWiersza()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ4", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ4", "A");
            // A null performer (OS_WYKONUJACA) must be rejected.
            var pola = Czynnosc(a.sprawa, null, new DateTime(2024, 5, 1), "bez osoby");

            var ex = Assert.Throws<BOException>(() => Wstaw(ws, pola));
            Assert.Equal("20005", ex.Kod);
            // After the exception the case has no activity rows, so nothing is written before the
            // check fails.
            Assert.Equal(0, (int)Sql("select count(*) from czynnosci where id_sprawy = @id", ("@id", a.sprawa)));
        }

        [Fact]
        public void NowaZTerminu_ZWykonanym_OznaczaTerminIWiazeCzynnosc()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ5", ("PR_CZYNNOSCI", 2), ("PR_KALENDARZ", 2)));
            var a = Sprawa("ACZ5", "A");
            // One-off calendar entry on 2024-06-03 from 09:00 to 11:00, with every recurrence
            // field zero or null.
            var termin = new[] { ("ID", "0"), ("ID_SPRAWY", a.sprawa.ToString()), ("OPIS", "rozprawa"), ("KATEGORIA", "Rozprawa"), ("OS_WYKONUJACA", "ACZ5"),
                ("DATA_WPROWADZENIA", "2024-06-01"), ("DATA_OD", "2024-06-03"), ("GODZINA_OD", "09:00"), ("DATA_DO", "2024-06-03"), ("GODZINA_DO", "11:00"),
                ("CALODZIENNY", "0"), ("ILOSC_DNI", "0"), ("ZAKRES_PRZYPOMNIENIA", "0"), ("PRYWATNY", "0"), ("JEST_CYKL", "0"), ("CYKL_ID", "0"),
                ("CYKL_OKRES", null), ("CYKL_DZIEN", null), ("CYKL_DZIEN_TYGODNIA", null), ("CYKL_MIESIAC_DZIEN", null), ("CYKL_MIESIAC", null),
                ("DATA_CYKL_OD", null), ("DATA_CYKL_DO", null) };
            // The new calendar entry's id is read from the first row of the first table
            // Kalendarz_Insert returns.
            int idTerminu = (int)ws.Kalendarz_Insert(false, "", Dane(termin), new string[0], false, new List<int>(), new List<int>(), new List<int>(), new List<int>())
                .Tables[0].Rows[0]["ID"];

            // Only the side effect on the calendar entry is checked here; the returned DataSet is
            // ignored.
            ws.Czynnosci_GetNowaCzynnoscNaPodstawieTerminu(idTerminu, true, false, true);
            // The cast with as yields null when the column holds DBNull, so the assertion fails
            // unless data_wykonania was filled in.
            Assert.NotNull(Sql("select data_wykonania from terminy where id = @id", ("@id", idTerminu)) as DateTime?);

            var pola = Czynnosc(a.sprawa, "ACZ5", new DateTime(2024, 6, 3), "rozprawa");
            // The last field, CZY_PRZENIESC_DOKUMENTY, is given the calendar entry's id, and
            // ID_TERMINU is appended to tie the activity to that entry.
            pola[pola.Count - 1] = ("CZY_PRZENIESC_DOKUMENTY", idTerminu.ToString());
            pola.Add(("ID_TERMINU", idTerminu.ToString()));
            int id = (int)Wstaw(ws, pola).Tables["Czynnosci.Insert"].Rows[0]["ID"];
            Assert.Equal(idTerminu, (int)Sql("select id_terminu from czynnosci where id = @id", ("@id", id)));
        }

        [Fact]
        public void NieObciazajIZatwierdz_ZmieniajaFlagiTylkoNiezafakturowanych()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ6", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ6", "A");
            int wolna = Wstaw(ws, a.sprawa, "ACZ6", new DateTime(2024, 7, 1), "wolna");
            int zafakturowana = Wstaw(ws, a.sprawa, "ACZ6", new DateTime(2024, 7, 2), "zafakturowana");
            // Giving the second activity an id_kpir marks it as invoiced, which is what the test
            // name calls zafakturowana.
            Sql("update czynnosci set id_kpir = 1 where id = @id", ("@id", zafakturowana));

            ws.Czynnosci_NieObciazaj(new[] { wolna, zafakturowana });
            ws.Czynnosci_Zatwierdz(new[] { wolna, zafakturowana });

            // Joins obciazyc and zatwierdzona into one "x/y" string so both flags are checked in
            // one query.
            string Flagi(int id) => (string)Sql("select obciazyc || '/' || zatwierdzona from czynnosci where id = @id", ("@id", id));
            // Only the activity that is not invoiced changes, to 0/1. The invoiced one keeps 1/0
            // through both calls.
            Assert.Equal("0/1", Flagi(wolna));
            Assert.Equal("1/0", Flagi(zafakturowana));
        }

        [Fact]
        public void Delete_UsuwaWlasna_CudzejNieIZglaszaBladPrawa()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ7", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ7", "A");
            int wlasna = Wstaw(ws, a.sprawa, "ACZ7", new DateTime(2024, 8, 1), "wlasna");
            // A second login with its own case; ACZ7 holds no right on that case.
            var obcy = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ8", ("PR_CZYNNOSCI", 2)));
            int cudza = Wstaw(obcy, Sprawa("ACZ8", "B").sprawa, "ACZ8", new DateTime(2024, 8, 1), "cudza");

            // Both ids go in one call. BLAD_PRAWA reports 1 for the refused one, the login's own
            // row is deleted and the other login's row stays.
            var wynik = ws.Czynnosci_Delete(new[] { wlasna, cudza });
            Assert.Equal(1, (int)wynik.Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(0, (int)Sql("select count(*) from czynnosci where id = @id", ("@id", wlasna)));
            Assert.Equal(1, (int)Sql("select count(*) from czynnosci where id = @id", ("@id", cudza)));
        }

        [Fact]
        public void Prawo_BlokadaPoIlosciDni_StarszaTylkoDoOdczytu()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZ9", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZ9", "A");
            // Dates are relative to today, so the 7-day limit set below splits these two at any
            // run date: 30 days old against 1 day old.
            int stara = Wstaw(ws, a.sprawa, "ACZ9", DateTime.Today.AddDays(-30), "stara");
            int nowa = Wstaw(ws, a.sprawa, "ACZ9", DateTime.Today.AddDays(-1), "nowa");
            int cudza = Wstaw(Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZA", ("PR_CZYNNOSCI", 2))), Sprawa("ACZA", "B").sprawa, "ACZA", DateTime.Today, "cudza");
            // With the day limit unset, even the 30-day-old activity keeps right 2.
            Assert.Equal(2, ws.Czynnosci_GetPrawo(stara));
            try
            {
                // The limit is a global setting in the shared database. The finally block puts it
                // back to null even when an assertion fails, so other tests do not run under it.
                Sql("update faktury_ustawienia set czynnosci_ilosc_dni = 7");
                // With a 7-day limit the 30-day-old activity drops to 1, which the test name reads
                // as read-only. The 1-day-old one keeps 2, and another login's activity gives 0.
                Assert.Equal(1, ws.Czynnosci_GetPrawo(stara));
                Assert.Equal(2, ws.Czynnosci_GetPrawo(nowa));
                Assert.Equal(0, ws.Czynnosci_GetPrawo(cudza));
            }
            finally
            {
                Sql("update faktury_ustawienia set czynnosci_ilosc_dni = null");
            }
        }

        [Fact]
        public void ListyWyboru_SprawyKlientaSzablonIOpisyKategoriiUczestnicy()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZB", ("PR_CZYNNOSCI", 2), ("PR_SPRAWY", 2)));
            var a = Sprawa("ACZB", "A");
            var b = Sprawa("ACZB", "B", a.firma);
            int id = Wstaw(ws, b.sprawa, "ACZB", new DateTime(2024, 9, 1), "b");
            // The fixed id with update or insert matching (id) lets this setup run again against
            // the same database without a duplicate-key error.
            Sql("update or insert into kategorie_spraw_pola (id, szablon) values (901, '<CaseFieldsTemplate/>') matching (id)");
            // Attaches the template to the Telefon category, which GetDaneKategorii returns below.
            Sql("update kategorie_czynnosci set id_pola = 901 where nazwa = 'Telefon'");
            // Two descriptions for Telefon in modules 2 and 4. Only the module 2 text is expected
            // back from the activity category call.
            Sql("update or insert into opisy_czynnosci (id, kategoria, modul, opis) values (901, 'Telefon', 2, 'rozmowa z klientem') matching (id)");
            Sql("update or insert into opisy_czynnosci (id, kategoria, modul, opis) values (902, 'Telefon', 4, 'oddzwonić') matching (id)");

            // For an activity and its client, the list holds every case of the client, and only
            // the activity's own case is flagged DOMYSLNA.
            var sprawy = ws.Czynnosci_GetSprawy(id, a.firma);
            Assert.Equal(new[] { a.sprawa, b.sprawa }.OrderBy(x => x), Id(sprawy).OrderBy(x => x));
            Assert.Equal(new[] { b.sprawa }, sprawy.Rows.Cast<DataRow>().Where(r => (bool)r["DOMYSLNA"]).Select(r => (int)r["ID"]));

            var kategoria = ws.Czynnosci_GetDaneKategorii("Telefon");
            Assert.Equal("<CaseFieldsTemplate/>", kategoria.Tables["Czynnosci.GetSzablon"].Rows[0]["SZABLON"]);
            Assert.Equal(new[] { "rozmowa z klientem" }, kategoria.Tables["Czynnosci.GetOpisy"].Rows.Cast<DataRow>().Select(r => (string)r["OPIS"]));

            Assert.Single(ws.Czynnosci_GetListaUczestnikow(b.sprawa).Tables);
        }

        [Fact]
        public void Wybor_CzynnosciSprawy_INiepodpieteDoDokumentu()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZC", ("PR_CZYNNOSCI", 2)));
            var a = Sprawa("ACZC", "A");
            // The document is inserted straight into the table with a reserved id, without going
            // through any document service.
            int idDokumentu = (int)Sql("select gen_id(GEN_DOKUMENTY, 1) from rdb$database");
            Sql("insert into dokumenty (id, id_sprawy, nazwa, lokalizacja) values (@id, @idSprawy, 'pismo.txt', '')", ("@id", idDokumentu), ("@idSprawy", a.sprawa));
            int wolna = Wstaw(ws, a.sprawa, "ACZC", new DateTime(2024, 10, 1), "wolna");
            // The second activity is linked to the document through the dokumenty list.
            int podpieta = (int)Wstaw(ws, Czynnosc(a.sprawa, "ACZC", new DateTime(2024, 10, 2), "podpieta"), dokumenty: new List<int> { idDokumentu })
                .Tables["Czynnosci.Insert"].Rows[0]["ID"];

            // The selection list returns every activity of the case, while the "not linked" list
            // for the document leaves out the one already linked to it.
            Assert.Equal(new[] { wolna, podpieta }, Id(ws.Czynnosci_GetCzynnosciWybor(a.sprawa)));
            Assert.Equal(new[] { wolna }, Id(ws.Czynnosci_GetCzynnosciNiepodpieteWybor(a.sprawa, idDokumentu)));
        }

        [Fact]
        public void KosztDoPolaCzynnosci_ZapisujeIdKosztuWPoluZSzablonu()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZD", ("PR_CZYNNOSCI", 2), ("PR_KOSZTY", 2)));
            var a = Sprawa("ACZD", "A");
            // The template has a single step of type date_cost, which lets a cost be written into
            // the activity's field data.
            Sql("update or insert into kategorie_spraw_pola (id, szablon) values (902, @szablon) matching (id)", ("@szablon",
                "<CaseFieldsTemplate><Step id=\"1\" type=\"date_cost\"><Name>Oplata</Name><Description>d</Description><DefVal></DefVal></Step></CaseFieldsTemplate>"));
            // Activities in category Inne take this template from now on.
            Sql("update kategorie_czynnosci set id_pola = 902 where nazwa = 'Inne'");
            var pola = Czynnosc(a.sprawa, "ACZD", new DateTime(2024, 11, 1), "z polem");
            // Element 4 of Czynnosc's list is KATEGORIA, so this switches the activity to the
            // category that carries the template.
            pola[4] = ("KATEGORIA", "Inne");
            int id = (int)Wstaw(ws, pola).Tables["Czynnosci.Insert"].Rows[0]["ID"];

            var dane = new[] { ("ID", "0"), ("ID_SPRAWY", a.sprawa.ToString()), ("OPIS", "opłata"), ("RODZAJ", "Dojazd"), ("DATA", "2024-11-01"),
                ("OSOBA_WPR", "ACZD"), ("KWOTA", "10"), ("VAT", "23"), ("WALUTA", "PLN") };
            // The cost is inserted with the activity id, as a string, and "0" in the two arguments
            // where the earlier Koszt helper passes null. The assertions below then find the cost
            // id written into the activity's field data.
            int koszt = (int)ws.Koszty_Insert(false, "", Dane(dane), null, id.ToString(), "0", new List<int>(), new List<int>(), new List<int>(), new List<int>())
                .Tables[0].Rows[0]["ID"];

            Assert.Contains("idmodule=\"" + koszt + "\"", (string)Sql("select pola_dane from czynnosci where id = @id", ("@id", id)));
            // The activity stores the template id it took from its category.
            Assert.Equal(902, (int)Sql("select id_pola from czynnosci where id = @id", ("@id", id)));
        }

        [Fact]
        public void DaneSzczegolowe_ZKosztemIZadaniem()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZE", ("PR_CZYNNOSCI", 2), ("PR_ZADANIA", 2), ("PR_KOSZTY", 2)));
            var a = Sprawa("ACZE", "A");
            int koszt = Koszt(ws, a.sprawa, "ACZE");
            int zadanie = Zadanie(ws, a.sprawa, "ACZE");
            int id = (int)Wstaw(ws, Czynnosc(a.sprawa, "ACZE", new DateTime(2024, 4, 2), "otwarta"), new List<int> { koszt }, new List<int> { zadanie })
                .Tables["Czynnosci.Insert"].Rows[0]["ID"];

            var dane = ws.Czynnosci_GetDaneSzczegolowe(id);
            Assert.Equal("otwarta", dane.Tables["Czynnosci.GetDaneSzczegolowe"].Rows[0]["OPIS_WYKONANIA"]);
            // -1 is expected while czynnosci_ilosc_dni is null, the value the day-limit test puts
            // back in its finally block.
            Assert.Equal(-1, (int)dane.Tables["Czynnosci.GetDaneSzczegolowe"].Rows[0]["CZYNNOSCI_ILOSC_DNI"]);
            Assert.Equal(new[] { koszt }, Id(dane.Tables["Koszty.GetKosztyCzynnosci"]));
            Assert.Equal(new[] { zadanie }, Id(dane.Tables["Czynnosci.GetZadania"]));
            // The details also carry the category list used to fill the form.
            Assert.Contains("Spotkanie", dane.Tables["Czynnosci.GetKategorie"].Rows.Cast<DataRow>().Select(r => (string)r["NAZWA"]));
        }

        [Fact]
        public void NowaCzynnosc_PustaZTerminuIZZadania_WypelniaFormularz()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZF", ("PR_CZYNNOSCI", 2), ("PR_KALENDARZ", 2), ("PR_ZADANIA", 2), ("PR_FIRMY", 2), ("PR_SPRAWY", 2)));
            var a = Sprawa("ACZF", "A");
            // The client right is added by hand because the client is created by SQL, not through
            // the clients service.
            Sql("insert into prawa_firmy_os (id_firmy, osoba, prawo) values (@id, 'ACZF', 2)", ("@id", a.firma));
            var termin = new[] { ("ID", "0"), ("ID_SPRAWY", a.sprawa.ToString()), ("OPIS", "rozprawa"), ("KATEGORIA", "Rozprawa"), ("OS_WYKONUJACA", "ACZF"),
                ("DATA_WPROWADZENIA", "2024-06-01"), ("DATA_OD", "2024-06-03"), ("GODZINA_OD", "09:00"), ("DATA_DO", "2024-06-03"), ("GODZINA_DO", "11:30"),
                ("CALODZIENNY", "0"), ("ILOSC_DNI", "0"), ("ZAKRES_PRZYPOMNIENIA", "0"), ("PRYWATNY", "0"), ("JEST_CYKL", "0"), ("CYKL_ID", "0"),
                ("CYKL_OKRES", null), ("CYKL_DZIEN", null), ("CYKL_DZIEN_TYGODNIA", null), ("CYKL_MIESIAC_DZIEN", null), ("CYKL_MIESIAC", null),
                ("DATA_CYKL_OD", null), ("DATA_CYKL_DO", null) };
            int idTerminu = (int)ws.Kalendarz_Insert(false, "", Dane(termin), new string[0], false, new List<int>(), new List<int>(), new List<int>(), new List<int>())
                .Tables[0].Rows[0]["ID"];
            int idZadania = Zadanie(ws, a.sprawa, "ACZF");

            // The form pre-filled from the calendar entry takes the case and the category from it.
            // CZAS is the length of 09:00 to 11:30, that is 2.50. The comma is replaced because
            // the decimal separator may follow the culture.
            var zTerminu = ws.Czynnosci_GetNowaCzynnoscNaPodstawieTerminu(idTerminu, false, true, true).Tables["Czynnosci.GetReset"].Rows[0];
            Assert.Equal(a.sprawa.ToString(), zTerminu["ID_SPRAWY"]);
            Assert.Equal("Rozprawa", zTerminu["KATEGORIA"]);
            Assert.Equal("2.50", ((string)zTerminu["CZAS"]).Replace(',', '.'));
            // The calendar entry's id comes back in CZY_PRZENIESC_DOKUMENTY, the same field the
            // insert test fills by hand.
            Assert.Equal(idTerminu.ToString(), zTerminu["CZY_PRZENIESC_DOKUMENTY"]);

            // Building the form from a task also changes the task itself, whose status is 2
            // afterwards.
            var zZadania = ws.Czynnosci_GetNowaCzynnoscNaPodstawieZadania(idZadania, true, true, false);
            Assert.Equal(idZadania.ToString(), zZadania.Tables["Czynnosci.GetReset"].Rows[0]["ID_ZADANIA"]);
            Assert.Equal(2, (int)Sql("select status from zadania where id = @id", ("@id", idZadania)));

            // An empty form given a client, a task and a calendar entry lists exactly that task,
            // that entry and the client's one case.
            var pusta = ws.Czynnosci_GetDaneSzczegoloweReset(a.firma, idZadania, idTerminu, 0, 0);
            Assert.Equal(new[] { idZadania }, Id(pusta.Tables["Czynnosci.GetZadania"]));
            Assert.Equal(new[] { idTerminu }, Id(pusta.Tables["Czynnosci.GetTerminy"]));
            Assert.Equal(new[] { a.sprawa }, Id(pusta.Tables["Czynnosci.GetSprawy"]));
            Assert.Single(pusta.Tables["Czynnosci.GetSzablon"].Rows);
        }

        [Fact]
        public void Szukaj_SlownikiZawierajaWartosciCzynnosci()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "ACZG", ("PR_CZYNNOSCI", 2)));
            var pola = Czynnosc(Sprawa("ACZG", "A").sprawa, "ACZG", new DateTime(2024, 12, 1), "list");
            // Extra fields beyond Czynnosc's defaults, whose values must appear in the search
            // dictionaries.
            pola.AddRange(new[] { ("NUMER_WEWNETRZNY", "W/ACZG"), ("NAZWA_OBIORCY", "Sąd ACZG"), ("WYSYLKA", "polecony") });
            Wstaw(ws, pola);

            var szukaj = ws.Czynnosci_GetSzukaj();
            IEnumerable<string> Nazwy(string tabela) => szukaj.Tables[tabela].Rows.Cast<DataRow>().Select(r => (string)r["NAZWA"]);
            Assert.Contains("W/ACZG", Nazwy("Czynnosci.GetNumeryWewnetrzne"));
            // The registered-mail number is "RR" plus the description "list", as built by
            // Czynnosc.
            Assert.Contains("RRlist", Nazwy("Czynnosci.GetNumeryPoleconych"));
            Assert.Contains("Sąd ACZG", Nazwy("Czynnosci.GetOdbiorcy"));
            Assert.Contains("polecony", Nazwy("Czynnosci.GetSposobyWysylki"));
            // Sequence numbers are generated rather than sent, so only a non-empty list is
            // checked.
            Assert.NotEmpty(Nazwy("Czynnosci.GetNumeryPorzadkowe"));
            Assert.Contains("Spotkanie", Nazwy("Czynnosci.GetKategorie"));
        }
    }
}
