/*
 * Integration tests that drive the cost (Koszty_*) and finance (Finanse_*) operations of
 * KPWebServices against a shared test database. They check the results both through the service
 * and with direct SQL. Each test logs in a user with chosen rights through Logowanie, creates its
 * own client and matters with klientZeSprawami, adds costs through wstaw and reads them back
 * through lista or other service calls. The sql helper works around the service: it seeds rows the
 * service does not create (invoices, rights, client staff links) and reads stored columns to
 * verify amounts. Each test uses its own login and client name.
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
    /// <summary>Koszty_* i Finanse_* przez KPWebServices na bazie z db/kpbaza.sql.</summary>
    [Collection("Baza")]
    public class KosztyFinanseTests
    {
        /// <summary>
        /// Database fixture shared through the "Baza" collection; it supplies the connection string
        /// and is passed to Logowanie.Zaloguj.
        /// </summary>
        private readonly BazaTestowa baza;

        public KosztyFinanseTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Runs one statement on a new connection and returns the first column of the first row.
        /// The "returning id" inserts hand back the new id this way, and single-column selects read
        /// stored values this way. The provider is disposed after each call. Parameters are name
        /// and value tuples, so a test can pass DBNull.Value for a SQL null.
        /// </summary>
        private object sql(string polecenie, params (string nazwa, object wartosc)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                foreach (var p in parametry)
                    cp.AddParameter(p.nazwa, p.wartosc);
                cp.CommandText = polecenie;
                return cp.ExecuteScalar();
            }
        }

        /// <summary>Klient i jego sprawy; zwraca (idFirmy, id spraw). Id spraw z dala od id klientów,
        /// żeby rejestr zmian spraw nie dotykał id, które SchematTests sprawdza dla klienta.</summary>
        private (int firma, int[] sprawy) klientZeSprawami(string nazwa, int ileSpraw)
        {
            // The client's id comes from generator GEN_FIRMY inside the insert and is returned by
            // it, so no id is chosen in C#.
            int firma = (int)sql("insert into firmy (id, nazwa, firma_obs) values (gen_id(GEN_FIRMY, 1), @n, 1) returning id", ("@n", nazwa));
            // Creates one matter per index 1..ileSpraw, named after the client with the suffix "
            // S1", " S2" and so on. An ileSpraw of 0 yields an empty array, which the finance test
            // uses.
            var sprawy = Enumerable.Range(1, ileSpraw).Select(i => (int)sql(
                "insert into sprawy (id, id_firmy, nazwa) values (gen_id(GEN_SPRAWY, 1) + 100000, @f, @n) returning id", ("@f", firma), ("@n", nazwa + " S" + i))).ToArray();
            return (firma, sprawy);
        }

        /// <summary>
        /// Builds one field in the layout the service's insert methods take: names, values and .NET
        /// type names as three parallel one-element arrays. The type defaults to System.String.
        /// </summary>
        private static string[][] pole(string nazwa, string wartosc, string typ = "System.String")
        {
            return new[] { new[] { nazwa }, new[] { wartosc }, new[] { typ } };
        }

        /// <summary>
        /// Adds or changes one cost through Koszty_Insert and returns its first result table. The
        /// tests pass id 0 for a new cost and an existing ID to change it. When odczyt is null the
        /// first argument is true. Otherwise odczyt is sent as the time the caller last read the
        /// row, which the conflict test shows lets the service refuse a change made by someone else
        /// in between.
        /// </summary>
        private static DataTable wstaw(KPWebServices ws, int id, int idSprawy, string opis, string data, string kwota, string vat, string waluta = "PLN", string kurs = "1", string odczyt = null)
        {
            var dane = new[]
            {
                pole("ID", id.ToString(), "System.Int32"), pole("ID_SPRAWY", idSprawy.ToString(), "System.Int32"), pole("OPIS", opis),
                pole("RODZAJ", "Poczta"), pole("DATA", data, "System.DateTime"), pole("OSOBA_WPR", "FADM"),
                pole("KWOTA", kwota, "System.Double"), pole("VAT", vat, "System.Int32"), pole("WALUTA", waluta), pole("KURS", kurs, "System.Double")
            };
            // Tables[0] is the "Koszty.Insert" table, whose first row holds UDALO_SIE, ID,
            // KOMUNIKAT and, on refusal, KTO and CO.
            return ws.Koszty_Insert(odczyt == null, odczyt, dane, null, null, null, new List<int>(), new List<int>(), new List<int>(), new List<int>()).Tables[0];
        }

        /// <summary>
        /// Lists the costs of the given matters with every other filter left open (0, empty arrays,
        /// -1 and empty strings). Dates are passed as strings, and pierwsze goes in as the last
        /// argument.
        /// </summary>
        private static DataSet lista(KPWebServices ws, int[] idSpraw, string sort, bool rosnaco, int strona, int naStronie, string od = "", string doDnia = "", bool pierwsze = false)
        {
            return ws.Koszty_GetLista(0, new int[0], idSpraw, strona, naStronie, sort, rosnaco, -1, -1, "", "", od, doDnia, "", pierwsze);
        }

        /// <summary>
        /// Logs in with rights on costs, cost administration, matters and clients. The rights test
        /// shows that such a login gets Koszty_GetPrawo 2 on a cost without any rights row.
        /// </summary>
        private StanSesji admin(string login)
        {
            return Logowanie.Zaloguj(baza, login, ("PR_KOSZTY", 2), ("PR_KOSZTY_ADMIN", 1), ("PR_SPRAWY", 2), ("PR_FIRMY", 2));
        }

        /// <summary>
        /// Worked example: 100 EUR at rate 4 is 400 net, and 23% VAT adds 92, giving 492 gross. The
        /// matter's limit is set to 300, which is below 400, so the insert succeeds but returns the
        /// over-limit warning in KOMUNIKAT. Saving the same cost again at 8% recomputes the stored
        /// tax to 32 and the gross amount to 432.
        /// </summary>
        [Fact]
        public void Insert_KwotaZVatem_NettoVatBruttoWLiscieIBazie()
        {
            var ws = Logowanie.Usluga(admin("FADM"));
            var (_, sprawy) = klientZeSprawami("F-Insert", 1);
            sql("update sprawy set limit_budzet = 300 where id = @id", ("@id", sprawy[0]));

            var wynik = wstaw(ws, 0, sprawy[0], "Opłata w euro", "2024-03-05", "100", "23", "EUR", "4");
            Assert.Equal("Koszty.Insert", wynik.TableName);
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            Assert.Equal("Uwaga! Przekroczono limit kosztów niezafakturowanych dla sprawy.", wynik.Rows[0]["KOMUNIKAT"]);
            int id = (int)wynik.Rows[0]["ID"];

            // Single fails the test if the new cost is missing or listed twice.
            var wiersz = lista(ws, sprawy, "DATA", true, 1, 10, pierwsze: true).Tables["GetLista"].Rows.Cast<DataRow>().Single(r => (int)r["ID"] == id);
            Assert.Equal(400.0, (double)wiersz["WARTOSC"]);
            Assert.Equal("23%", wiersz["VAT"]);
            Assert.Equal(492.0, (double)wiersz["WARTOSC_BR"]);

            // poprawka: stawka 8%, ta sama kwota
            Assert.True((bool)wstaw(ws, id, sprawy[0], "Opłata w euro", "2024-03-05", "100", "8", "EUR", "4").Rows[0]["UDALO_SIE"]);
            Assert.Equal(32.0, (double)sql("select kwota_podatek from koszty where id = @id", ("@id", id)));
            Assert.Equal(432.0, (double)sql("select wartosc_br from koszty where id = @id", ("@id", id)));
        }

        /// <summary>
        /// Numbers written with a decimal comma must be read as decimals. The cost amount "2,25"
        /// and rate "1,5" are stored as 2.25 and 1.5, and the activity time "2,25" is stored as
        /// 2.25. The finance amount filter "122,5" is accepted, and the 123 invoice is still
        /// listed.
        /// </summary>
        [Fact]
        public void LiczbyZPrzecinkiemDziesietnym_CzasKwotaIFiltrKwotyFinansow()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FPRZ", ("PR_KOSZTY", 2), ("PR_KOSZTY_ADMIN", 1), ("PR_CZYNNOSCI", 2), ("PR_CZYNNOSCI_ADMIN", 1)));
            var (firma, sprawy) = klientZeSprawami("F-Przecinek", 1);

            int koszt = (int)wstaw(ws, 0, sprawy[0], "Opłata", "2024-06-01", "2,25", "23", kurs: "1,5").Rows[0]["ID"];
            Assert.Equal(2.25, (double)sql("select kwota from koszty where id = @id", ("@id", koszt)));
            Assert.Equal(1.5, (double)sql("select kurs from koszty where id = @id", ("@id", koszt)));

            // Activity fields, including null values for the recipient fields; only the stored
            // CZAS is checked afterwards.
            var czynnosc = new[]
            {
                pole("ID", "0", "System.Int32"), pole("ID_SPRAWY", sprawy[0].ToString(), "System.Int32"), pole("DATA_WYKONANIA", "2024-06-01", "System.DateTime"),
                pole("DATA_WYKONANIA_CZAS", "10:00"), pole("KATEGORIA", "Spotkanie"), pole("OS_WYKONUJACA", "FPRZ"), pole("CZAS", "2,25", "System.Double"),
                pole("OPIS_WYKONANIA", "narada"), pole("PODMIOT", "0"), pole("P_ID_ODBIORCY", null), pole("POLA_DANE", null),
                pole("DANE_ODBIORCY", null), pole("CZY_PRZENIESC_DOKUMENTY", "0")
            };
            int idCzynnosci = (int)ws.Czynnosci_Insert(false, "", czynnosc, null, null, new List<int>(), new List<int>(), new List<int>(), new List<int>())
                .Tables["Czynnosci.Insert"].Rows[0]["ID"];
            Assert.Equal(2.25, (double)sql("select czas from czynnosci where id = @id", ("@id", idCzynnosci)));

            // The invoice id is computed in the insert as max(id)+1, which is 1 on an empty table.
            sql("insert into kpir (id, id_klienta, sprzedawca, nr_doksuffix, wyznacznik, data, data_platnosci, data_sprzedazy, kwota_netto, kwota_podatek, kwota, wystawiono) " +
                "values ((select coalesce(max(id), 0) + 1 from kpir), @f, 1, 'FV 7/2024', 'faktura', '2024-06-01', '2024-06-01', '2024-06-01', 100, 23, 123, 1)", ("@f", firma));
            // Links a new login to the client through pracownicy_firmy. It is logged in with no
            // extra rights and still reads the client's finance list.
            sql("insert into pracownicy_firmy (symbol, id_firmy) values ('FPRZK', @f)", ("@f", firma));
            var finanse = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FPRZK"));
            var faktury = finanse.Finanse_GetLista(0, new int[0], new int[0], 1, 10, "DATA", true, true, "", "", "", "", -1, "122,5", "", -1).Tables["GetLista"];
            Assert.Contains(faktury.Rows.Cast<DataRow>(), r => (string)r["NR_DOKUMENTU"] == "FV 7/2024");
        }

        /// <summary>
        /// Worked example data: matter 0 has k1=10 (Jan 10), k2=30 (Feb 10) and k3=20 (Mar 10);
        /// matter 1 has k4=40 (Feb 15).
        /// </summary>
        [Fact]
        public void GetLista_FiltrSprawyIDat_SortowanieIStrony()
        {
            var ws = Logowanie.Usluga(admin("FLIS"));
            var (_, sprawy) = klientZeSprawami("F-Lista", 2);
            wstaw(ws, 0, sprawy[0], "k1", "2024-01-10", "10", "23");
            wstaw(ws, 0, sprawy[0], "k2", "2024-02-10", "30", "23");
            wstaw(ws, 0, sprawy[0], "k3", "2024-03-10", "20", "23");
            wstaw(ws, 0, sprawy[1], "k4", "2024-02-15", "40", "23");

            // The query covers matter 0 between Feb 1 and Mar 10, by amount descending, page 1 of
            // 2 rows. k1 falls outside the dates, and k2 (30) comes before k3 (20). k3 on Mar 10
            // shows the end date is inclusive. ILOSC counts the 2 filtered rows.
            var ds = lista(ws, new[] { sprawy[0] }, "KWOTA", false, 1, 2, "2024-02-01", "2024-03-10", true);
            var wiersze = ds.Tables["GetLista"].Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "k2", "k3" }, wiersze.Select(r => (string)r["OPIS"]));
            Assert.Equal(2, (int)ds.Tables["ListaInfo"].Rows[0]["ILOSC"]);

            // Both matters by amount ascending give 10, 20, 30 and 40. Page 2 at 3 per page holds
            // only the fourth row, k4, while ILOSC still reports all 4.
            ds = lista(ws, sprawy, "KWOTA", true, 2, 3);
            Assert.Equal(new[] { "k4" }, ds.Tables["GetLista"].Rows.Cast<DataRow>().Select(r => (string)r["OPIS"]));
            Assert.Equal(4, (int)ds.Tables["ListaInfo"].Rows[0]["ILOSC"]);

            // strona zaznaczonego kosztu bez sortowania, gdy filtr nic nie zostawia
            int id = (int)wstaw(ws, 0, sprawy[1], "k5", "2024-02-16", "5", "23").Rows[0]["ID"];
            Assert.Empty(ws.Koszty_GetLista(id, new int[0], sprawy, 1, 10, "", true, -1, -1, "", "", "2100-01-01", "", "", false).Tables["GetLista"].Rows);
        }

        /// <summary>
        /// ILOSC must follow inserts and deletes between calls made with pierwsze false: it is 1,
        /// then 2 after adding k2, then 1 after deleting k1.
        /// </summary>
        [Fact]
        public void GetLista_PoZmianieKosztow_IloscOdswiezona()
        {
            var ws = Logowanie.Usluga(admin("FODS"));
            var (_, sprawy) = klientZeSprawami("F-Odswiez", 1);
            int id = (int)wstaw(ws, 0, sprawy[0], "k1", "2024-01-10", "10", "23").Rows[0]["ID"];
            Assert.Equal(1, (int)lista(ws, sprawy, "DATA", true, 1, 1, pierwsze: true).Tables["ListaInfo"].Rows[0]["ILOSC"]);
            Assert.Equal(1, (int)lista(ws, sprawy, "DATA", true, 1, 1).Tables["ListaInfo"].Rows[0]["ILOSC"]);

            wstaw(ws, 0, sprawy[0], "k2", "2024-01-11", "10", "23");
            Assert.Equal(2, (int)lista(ws, sprawy, "DATA", true, 1, 1).Tables["ListaInfo"].Rows[0]["ILOSC"]);
            ws.Koszty_Delete(new[] { id });
            Assert.Equal(1, (int)lista(ws, sprawy, "DATA", true, 1, 1).Tables["ListaInfo"].Rows[0]["ILOSC"]);
        }

        /// <summary>
        /// A login with PR_KOSZTY 1 gets a prawa_koszty_os row for id1 and id3. Koszty_GetKoszty
        /// for matter 0 must return only id1, because the second cost has no rights row and id3
        /// belongs to matter 1. Worked example: 50 at 8% gives tax 4 and gross 54, and VAT is shown
        /// as the text "8%".
        /// </summary>
        [Fact]
        public void GetKoszty_KosztySprawyDoKtorychLoginMaPrawo()
        {
            var wsAdmin = Logowanie.Usluga(admin("FSPR"));
            var (_, sprawy) = klientZeSprawami("F-Sprawa", 2);
            int id1 = (int)wstaw(wsAdmin, 0, sprawy[0], "widoczny", "2024-01-10", "50", "8").Rows[0]["ID"];
            wstaw(wsAdmin, 0, sprawy[0], "bez prawa", "2024-01-11", "10", "23");
            int id3 = (int)wstaw(wsAdmin, 0, sprawy[1], "inna sprawa", "2024-01-12", "10", "23").Rows[0]["ID"];
            foreach (int id in new[] { id1, id3 })
                sql("insert into prawa_koszty_os (id_kosztu, osoba, prawo) values (@id, 'FSPRO', 1)", ("@id", id));

            var koszty = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FSPRO", ("PR_KOSZTY", 1))).Koszty_GetKoszty(sprawy[0]);
            Assert.Equal("Koszty.GetKosztySprawy", koszty.TableName);
            var wiersz = koszty.Rows.Cast<DataRow>().Single();
            Assert.Equal(id1, (int)wiersz["ID"]);
            Assert.Equal("8%", wiersz["VAT"]);
            Assert.Equal(4.0, (double)wiersz["KWOTA_PODATEK"]);
            Assert.Equal(54.0, (double)wiersz["WARTOSC_BR"]);
        }

        /// <summary>
        /// Matter 2 is closed, and the login gets a level-2 rights row on all three matters.
        /// Koszty_GetSprawy lists only the open matters 0 and 1, with DOMYSLNA set on matter 1,
        /// which holds the cost. Koszty_GetKosztyWybor returns the cost for matter 1 and nothing
        /// for matter 0.
        /// </summary>
        [Fact]
        public void PickListy_SprawyKlientaIKosztySprawy()
        {
            var ws = Logowanie.Usluga(admin("FWYB"));
            var (firma, sprawy) = klientZeSprawami("F-Wybor", 3);
            sql("update sprawy set zakonczona = 1 where id = @id", ("@id", sprawy[2]));
            foreach (int s in sprawy)
                sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@id, 'FWYB', 2)", ("@id", s));
            int id = (int)wstaw(ws, 0, sprawy[1], "k", "2024-01-10", "10", "23").Rows[0]["ID"];

            var doWyboru = ws.Koszty_GetSprawy(id, firma).Rows.Cast<DataRow>().OrderBy(r => (int)r["ID"]).ToList();
            Assert.Equal(new[] { sprawy[0], sprawy[1] }, doWyboru.Select(r => (int)r["ID"]));
            Assert.Equal(new[] { false, true }, doWyboru.Select(r => (bool)r["DOMYSLNA"]));

            var wybor = ws.Koszty_GetKosztyWybor(sprawy[1]);
            Assert.Equal("Koszty.GetKosztyWybor", wybor.TableName);
            Assert.Equal(id, (int)wybor.Rows.Cast<DataRow>().Single()["ID"]);
            Assert.Empty(ws.Koszty_GetKosztyWybor(sprawy[0]).Rows);
        }

        /// <summary>
        /// B saves the cost and keeps DATA_POBRANIA from the result, then A changes the cost. B's
        /// later save with that old read time is refused. The result names who changed the row
        /// (KTO) and how (CO), and the stored description stays A's.
        /// </summary>
        [Fact]
        public void Insert_ZmianaInnegoPoOdczycie_Odrzucona()
        {
            var wsB = Logowanie.Usluga(admin("FKONB"));
            var wsA = Logowanie.Usluga(admin("FKONA"));
            var (_, sprawy) = klientZeSprawami("F-Konflikt", 1);
            var odczyt = wstaw(wsB, 0, sprawy[0], "pierwotny", "2024-01-10", "10", "23").Rows[0];
            int id = (int)odczyt["ID"];
            wstaw(wsA, id, sprawy[0], "zmiana A", "2024-01-10", "20", "23");

            var wynik = wstaw(wsB, id, sprawy[0], "zmiana B", "2024-01-10", "10", "23", odczyt: (string)odczyt["DATA_POBRANIA"]).Rows[0];

            Assert.False((bool)wynik["UDALO_SIE"]);
            Assert.Equal("FKONA", wynik["KTO"]);
            Assert.Equal("Update", wynik["CO"]);
            Assert.Equal("zmiana A", sql("select opis from koszty where id = @id", ("@id", id)));
        }

        /// <summary>
        /// A client staff login with PR_KOSZTY 1 sees in the list only its own client's costs that
        /// are still charged. The cost marked by Koszty_NieObciazaj and the other client's cost are
        /// left out. Koszty_GetPrawo gives this login 1 for the charged cost, while
        /// Koszty_GetKoszty for its matter returns both of its costs.
        /// </summary>
        [Fact]
        public void Klient_WidziObciazaneKosztySwoichFirm()
        {
            var ws = Logowanie.Usluga(admin("FKADM"));
            var (firma, sprawy) = klientZeSprawami("F-Klienta", 1);
            var (_, obce) = klientZeSprawami("F-Obca", 1);
            int obciazany = (int)wstaw(ws, 0, sprawy[0], "obciazany", "2024-01-10", "10", "23").Rows[0]["ID"];
            int nieobciazany = (int)wstaw(ws, 0, sprawy[0], "nieobciazany", "2024-01-10", "10", "23").Rows[0]["ID"];
            wstaw(ws, 0, obce[0], "obcy", "2024-01-10", "10", "23");
            ws.Koszty_NieObciazaj(new[] { nieobciazany });
            sql("insert into pracownicy_firmy (symbol, id_firmy) values ('FKK', @f)", ("@f", firma));
            var klient = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FKK", ("PR_KOSZTY", 1)));

            var wiersze = klient.Koszty_GetLista(0, new int[0], new int[0], 1, 10, "DATA", true, -1, -1, "", "", "", "", "", true).Tables["GetLista"].Rows;
            Assert.Equal(obciazany, (int)wiersze.Cast<DataRow>().Single()["ID"]);
            Assert.Equal(1, klient.Koszty_GetPrawo(obciazany));
            Assert.Equal(2, klient.Koszty_GetKoszty(sprawy[0]).Rows.Count);
        }

        /// <summary>
        /// Koszty_NieObciazaj clears fakturowac only on the cost with no id_kpir; the invoiced one
        /// keeps 1. The list is then called with 1 in the position that lista leaves at -1, and it
        /// returns only that invoiced cost.
        /// </summary>
        [Fact]
        public void NieObciazaj_ZmieniaFlageTylkoNiezafakturowanym()
        {
            var ws = Logowanie.Usluga(admin("FNIE"));
            var (_, sprawy) = klientZeSprawami("F-Obciazenie", 1);
            int wolny = (int)wstaw(ws, 0, sprawy[0], "wolny", "2024-01-10", "10", "23").Rows[0]["ID"];
            int zafakturowany = (int)wstaw(ws, 0, sprawy[0], "zafakturowany", "2024-01-10", "10", "23").Rows[0]["ID"];
            // Linking the cost to kpir id 1 is what makes it count as invoiced here.
            sql("update koszty set id_kpir = 1 where id = @id", ("@id", zafakturowany));

            ws.Koszty_NieObciazaj(new[] { wolny, zafakturowany });

            Assert.Equal(0, (int)sql("select fakturowac from koszty where id = @id", ("@id", wolny)));
            Assert.Equal(1, (int)sql("select fakturowac from koszty where id = @id", ("@id", zafakturowany)));
            var obciazane = ws.Koszty_GetLista(0, new int[0], sprawy, 1, 10, "DATA", true, -1, 1, "", "", "", "", "", true).Tables["GetLista"];
            Assert.Equal(zafakturowany, (int)obciazane.Rows.Cast<DataRow>().Single()["ID"]);
        }

        /// <summary>
        /// Deleting a mixed pair removes the uninvoiced cost and keeps the invoiced one. The result
        /// reports the refusal with BLAD_PRAWA 1 instead of throwing.
        /// </summary>
        [Fact]
        public void Delete_ZafakturowanyOdmowa_NiezafakturowanyUsuniety()
        {
            var ws = Logowanie.Usluga(admin("FDEL"));
            var (_, sprawy) = klientZeSprawami("F-Usun", 1);
            int wolny = (int)wstaw(ws, 0, sprawy[0], "wolny", "2024-01-10", "10", "23").Rows[0]["ID"];
            int zafakturowany = (int)wstaw(ws, 0, sprawy[0], "zafakturowany", "2024-01-10", "10", "23").Rows[0]["ID"];
            sql("update koszty set id_kpir = 1 where id = @id", ("@id", zafakturowany));

            var wynik = ws.Koszty_Delete(new[] { wolny, zafakturowany });

            Assert.Equal(1, (int)wynik.Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(0, (int)sql("select count(*) from koszty where id = @id", ("@id", wolny)));
            Assert.Equal(1, (int)sql("select count(*) from koszty where id = @id", ("@id", zafakturowany)));
        }

        /// <summary>
        /// Without a rights row, a PR_KOSZTY 1 login gets Koszty_GetPrawo 0. The detail call then
        /// fails with BOException code 60012, and the blank form with all-zero arguments fails with
        /// 60013. One level-1 prawa_koszty_os row raises GetPrawo to 1, and the admin login gets 2
        /// without such a row.
        /// </summary>
        [Fact]
        public void Prawa_BezPrawa60012_OdczytZWiersza_AdminEdycja()
        {
            var wsAdmin = Logowanie.Usluga(admin("FPRA"));
            var (_, sprawy) = klientZeSprawami("F-Prawa", 1);
            int id = (int)wstaw(wsAdmin, 0, sprawy[0], "k", "2024-01-10", "10", "23").Rows[0]["ID"];
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FBRAK", ("PR_KOSZTY", 1)));

            Assert.Equal(0, ws.Koszty_GetPrawo(id));
            Assert.Equal("60012", Assert.Throws<BOException>(() => ws.Koszty_GetDaneSzczegolowe(id)).Kod);
            Assert.Equal("60013", Assert.Throws<BOException>(() => ws.Koszty_GetDaneSzczegoloweReset(0, 0, 0, 0, 0, 0)).Kod);

            sql("insert into prawa_koszty_os (id_kosztu, osoba, prawo) values (@id, 'FBRAK', 1)", ("@id", id));
            Assert.Equal(1, ws.Koszty_GetPrawo(id));
            Assert.Equal(2, wsAdmin.Koszty_GetPrawo(id));
        }

        /// <summary>
        /// Worked example: 200 at 23% gives tax 46 and gross 246. The detail row returns the date
        /// as the text "2024-04-02", ID_KPIR -1 for an uninvoiced cost, and CZY_EDYTOWALNY true.
        /// The same DataSet carries the VAT list with 23 as the default and the kinds list
        /// containing "Poczta".
        /// </summary>
        [Fact]
        public void GetDaneSzczegolowe_KwotySprawaISlowniki()
        {
            var ws = Logowanie.Usluga(admin("FSZC"));
            var (firma, sprawy) = klientZeSprawami("F-Szczegoly", 1);
            int id = (int)wstaw(ws, 0, sprawy[0], "szczegóły", "2024-04-02", "200", "23").Rows[0]["ID"];

            var ds = ws.Koszty_GetDaneSzczegolowe(id);
            var koszt = ds.Tables["Koszty.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal(firma, (int)koszt["ID_FIRMY"]);
            Assert.Equal("2024-04-02", koszt["DATA"]);
            Assert.Equal(-1, (int)koszt["ID_KPIR"]);
            Assert.True((bool)koszt["CZY_EDYTOWALNY"]);
            Assert.Equal(new[] { 200.0, 46.0, 246.0 }, new[] { "WARTOSC", "KWOTA_PODATEK", "WARTOSC_BR" }.Select(k => (double)koszt[k]));
            Assert.True((bool)ds.Tables["Koszty.GetVaty"].Select("ID = 23")[0]["DOMYSLNA"]);
            Assert.Contains(ds.Tables["Koszty.GetRodzaje"].Rows.Cast<DataRow>(), r => (string)r["NAZWA"] == "Poczta");
        }

        /// <summary>
        /// With level 2 on the client's only matter, the blank form for that client marks that
        /// matter DOMYSLNA. The reset rows and the description table's columns must not be empty.
        /// </summary>
        [Fact]
        public void GetDaneSzczegoloweReset_FormularzDlaKlienta()
        {
            var ws = Logowanie.Usluga(admin("FRES"));
            var (firma, sprawy) = klientZeSprawami("F-Reset", 1);
            sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@id, 'FRES', 2)", ("@id", sprawy[0]));

            var ds = ws.Koszty_GetDaneSzczegoloweReset(firma, 0, 0, 0, 0, 0);
            Assert.Equal(sprawy[0], (int)ds.Tables["Koszty.GetSprawy"].Rows.Cast<DataRow>().Single(r => (bool)r["DOMYSLNA"])["ID"]);
            Assert.NotEmpty(ds.Tables["Koszty.GetReset"].Rows);
            Assert.NotEmpty(ds.Tables["Koszty.GetOpisy"].Columns);
        }

        /// <summary>
        /// The search form returns exactly two tables, one of them the four cost kinds from
        /// db/kpbaza.sql.
        /// </summary>
        [Fact]
        public void GetSzukaj_RodzajeIPracownicy()
        {
            var ds = Logowanie.Usluga(admin("FSZU")).Koszty_GetSzukaj();
            Assert.Equal(4, ds.Tables["Koszty.GetRodzaje"].Rows.Count);
            Assert.Equal(2, ds.Tables.Count);
        }

        /// <summary>
        /// Seeds six kpir rows: three for seller 2 in May for this client, plus one in July, one
        /// from seller 1 and one for another client. The filter must drop each of those last three.
        /// The list is filtered to May 1–31 and seller 2 (last argument) and sorted by date
        /// ascending, giving FV 1, PAR 2, WZ 6 and an ILOSC of 3.
        /// </summary>
        [Fact]
        public void Finanse_ListaDokumentowKlienta_FiltrSprzedawcyIDaty()
        {
            var (firma, _) = klientZeSprawami("F-Finanse", 0);
            var (obca, _) = klientZeSprawami("F-Finanse obca", 0);
            // Ensures seller 2 exists whether or not the table already has it, so it appears in
            // the seller list checked at the end.
            sql("update or insert into kancelarie (id, nazwa) values (2, 'F-Kancelaria 2')");
            string wstawKpir = "insert into kpir (id, id_klienta, sprzedawca, nr_doksuffix, wyznacznik, data, data_platnosci, data_sprzedazy, kwota_netto, kwota_podatek, kwota, kwota_uregulowana, wystawiono) " +
                               "values ((select coalesce(max(id), 0) + 1 from kpir), @f, @s, @nr, @w, @d, @d, @d, 100, 23, 123, @u, 1)";
            sql(wstawKpir, ("@f", firma), ("@s", 2), ("@nr", "FV 1/2024"), ("@w", "faktura"), ("@d", new DateTime(2024, 5, 10)), ("@u", 123.0));
            sql(wstawKpir, ("@f", firma), ("@s", 2), ("@nr", "PAR 2/2024"), ("@w", "paragon"), ("@d", new DateTime(2024, 5, 20)), ("@u", 50.0));
            sql(wstawKpir, ("@f", firma), ("@s", 2), ("@nr", "WZ 6/2024"), ("@w", "wezwanie"), ("@d", new DateTime(2024, 5, 25)), ("@u", DBNull.Value));
            // Marking the wezwanie as final changes its type label and sets OSTATECZNE to "tak".
            sql("update kpir set ostateczne = 1 where nr_doksuffix = 'WZ 6/2024'");
            sql(wstawKpir, ("@f", firma), ("@s", 2), ("@nr", "FV 3/2024"), ("@w", "faktura"), ("@d", new DateTime(2024, 7, 1)), ("@u", DBNull.Value));
            sql(wstawKpir, ("@f", firma), ("@s", 1), ("@nr", "FV 4/2024"), ("@w", "faktura"), ("@d", new DateTime(2024, 5, 15)), ("@u", DBNull.Value));
            sql(wstawKpir, ("@f", obca), ("@s", 2), ("@nr", "FV 5/2024"), ("@w", "faktura"), ("@d", new DateTime(2024, 5, 15)), ("@u", DBNull.Value));
            sql("insert into pracownicy_firmy (symbol, id_firmy) values ('FKL', @f)", ("@f", firma));
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "FKL"));

            var ds = ws.Finanse_GetLista(0, new int[0], new int[0], 1, 10, "DATA", true, true, "2024-05-01", "2024-05-31", "", "", -1, "", "", 2);
            var wiersze = ds.Tables["GetLista"].Rows.Cast<DataRow>().ToList();
            Assert.Equal(new[] { "FV 1/2024", "PAR 2/2024", "WZ 6/2024" }, wiersze.Select(r => (string)r["NR_DOKUMENTU"]));
            // Type codes map to display names. Paid amounts are formatted with two decimals and a
            // decimal comma, and a null paid amount becomes an empty string.
            Assert.Equal(new[] { "Faktura VAT", "Paragon", "Wezwanie ostateczne do zapłaty" }, wiersze.Select(r => (string)r["WYZNACZNIK"]));
            Assert.Equal(new[] { "", "", "tak" }, wiersze.Select(r => (string)r["OSTATECZNE"]));
            Assert.Equal(new[] { "123,00", "50,00", "" }, wiersze.Select(r => (string)r["KWOTA_UREGULOWANA"]));
            Assert.Equal("F-Finanse", wiersze[0]["KLIENT"]);
            Assert.Equal(3, (int)ds.Tables["ListaInfo"].Rows[0]["ILOSC"]);

            var sprzedawcy = ws.Finanse_GetSzukaj().Tables[0];
            // The seller list ordered by id must be exactly "Kancelaria" followed by the added
            // seller 2.
            Assert.Equal(new[] { "Kancelaria", "F-Kancelaria 2" }, sprzedawcy.Rows.Cast<DataRow>().OrderBy(r => (int)r["ID"]).Select(r => (string)r["NAZWA"]));
        }
    }
}
