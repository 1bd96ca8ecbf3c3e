/*
 * Checks, through KPWebServices on the shared "Baza" test database, that records saved by a
 * logged-in worker are at once visible and editable to that worker, and that an administrator sees
 * a case's dependants without any rights rows. The helpers run raw SQL on the test connection,
 * build form fields in the nested-array shape the service expects, and read the new ID from a save
 * result. The single test is a chain: the firm's ID feeds the case, and the case's ID feeds the
 * document, cost and activity. Later assertions therefore depend on every earlier save succeeding.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>
    /// Prawa do rekordów z db/kpbaza.sql: wpisujący nowej firmy, sprawy, dokumentu i kosztu ma do niego prawo edycji
    /// (wyzwalacze *_PRAWA), a administrator bez wierszy praw widzi wszystkie rekordy (procedury PRAWA_*).
    /// </summary>
    [Collection("Baza")]
    public class PrawaTests
    {
        private readonly BazaTestowa baza;

        public PrawaTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Opens its own connection for each call and returns the first column of the first row, or
        /// whatever ExecuteScalar gives for statements with no result set.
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

        /// <summary>Pola formularza jak je śle klient: [nazwa], [wartość], [typ].</summary>
        private static string[][][] dane(params (string pole, string wartosc, string typ)[] pola) =>
            pola.Select(p => new[] { new[] { p.pole }, new[] { p.wartosc }, new[] { p.typ ?? "System.String" } }).ToArray();

        /// <summary>
        /// Asserts UDALO_SIE first, so a refused save fails the test here instead of giving a
        /// misleading ID.
        /// </summary>
        private static int id(DataTable wynik)
        {
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            return (int)wynik.Rows[0]["ID"];
        }

        private static IEnumerable<object> kolumna(DataTable tabela, string nazwa) => tabela.Rows.Cast<DataRow>().Select(r => r[nazwa]);

        [Fact]
        public void NowyRekord_WidziGoWpisujacy_AdministratorBezPrawWidziZakladkiSprawy()
        {
            // The worker gets level 2 for firms, cases, documents and costs, plus a session entry.
            // No PRAWA_* rows are written by hand, so everything it sees below comes from its own
            // saves.
            var ws = Logowanie.Usluga(Logowanie.ZalogujZWpisemSesji(baza, "PNIE", ("PR_FIRMY", 2), ("PR_SPRAWY", 2), ("PR_DOKUMENTY", 2), ("PR_KOSZTY", 2)));

            int firma = id(ws.Kontakty_Insert(false, "", dane(("ID", "0", null), ("NAZWA", "P-Prawa firma", null), ("NAZWA_PELNA", "P-Prawa firma", null), ("KATEGORIA", "Klient", null),
                ("FIRMA_OBS", "1", null), ("AKTYWNY", "1", null)), new string[0][][][], new string[0][][][]).Tables[0]);
            // The filter text is lowercase "p-prawa", so the list must match the name "P-Prawa
            // firma" regardless of case.
            Assert.Contains(firma, kolumna(ws.Kontakty_GetLista(0, 1, 10, "NAZWA_FIRMY", true, "p-prawa", "", "", "", "", "", "", "", "", "", "", "", "", "", "", false).Tables["GetLista"], "ID"));
            Assert.Equal("P-Prawa firma", ws.Kontakty_GetDaneSzczegolowe(firma).Tables["Kontakty.GetDaneSzczegolowe"].Rows[0]["NAZWA"]);

            // Uses update or insert so a rerun on the same database does not fail. The stage
            // 'Analiza' of category 'Ogólna' is the one the administrator must see at the end.
            sql("update or insert into etapy_spraw (kategoria, nazwa) values ('Ogólna', 'Analiza')");
            int sprawa = id(ws.Sprawy_Insert(false, "", dane(("ID", "0", null), ("ID_FIRMY", firma.ToString(), null), ("NAZWA", "P-Prawa sprawa", null),
                ("KATEGORIA", "Ogólna", null), ("OS_PROWADZACA", "PNIE", null), ("OSOBA_ZLECAJACA", "PNIE", null),
                ("NUMER_WEWNETRZNY", "P-1", null), ("DATA_PRZYJECIA", "2024-01-10", "System.DateTime"), ("ZAKONCZONA", "0", null), ("DATA_ZAKONCZENIA", null, "System.DateTime"), ("POLA_DANE", null, null)), new string[0][][], new string[0]).Tables[0]);
            Assert.Equal(new object[] { "P-Prawa sprawa" }, kolumna(ws.Sprawy_GetLista(0, new[] { firma }, 0, 10, "", true, -1, -1, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, true).Tables["GetLista"], "NAZWA_SPRAWY"));
            Assert.Equal("P-Prawa sprawa", ws.Sprawy_GetDaneSzczegolowe(sprawa).Tables["Sprawy.GetDaneSzczegolowe"].Rows[0]["NAZWA"]);

            var dokument = dane(("ID", "0", null), ("ID_SPRAWY", sprawa.ToString(), null), ("RODZAJ", "Umowa", null), ("NAZWA", "prawa.txt", null),
                ("LOKALIZACJA", "/dok/", null), ("TYP", "0", null), ("UWAGI", "", null));
            DataTable zapiszDokument() => ws.Dokumenty_Insert(false, "", dokument, false, new List<int>(), new List<int>(), new List<int>(), new List<int>(), null, null, null);
            int idDokumentu = id(zapiszDokument());
            Assert.Contains(idDokumentu, kolumna(ws.Dokumenty_GetLista(0, new[] { firma }, new int[0], 1, 10, "NAZWA", true, null, null, 0, 0, null, null, null, null, null, null, -1, true).Tables["GetLista"], "ID"));
            Assert.Equal("prawa.txt", ws.Dokumenty_GetDaneSzczegolowe(idDokumentu, false).Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0]["NAZWA"]);
            // dokument[0] is the "ID" field, [1] its value array, and [0] the value. Setting it to
            // the new ID makes the second save an update of the same record, which needs edit
            // rights.
            dokument[0][1][0] = idDokumentu.ToString();
            id(zapiszDokument());

            int koszt = id(ws.Koszty_Insert(false, "", dane(("ID", "0", "System.Int32"), ("ID_SPRAWY", sprawa.ToString(), "System.Int32"), ("OPIS", "P-Prawa koszt", null),
                ("RODZAJ", "Poczta", null), ("DATA", "2024-01-10", "System.DateTime"), ("OSOBA_WPR", "PNIE", null), ("KWOTA", "10", "System.Double"),
                ("VAT", "23", "System.Int32"), ("WALUTA", "PLN", null), ("KURS", "1", "System.Double")), null, null, null, new List<int>(), new List<int>(), new List<int>(), new List<int>()).Tables[0]);
            Assert.Equal(new object[] { koszt }, kolumna(ws.Koszty_GetLista(0, new int[0], new[] { sprawa }, 1, 10, "DATA", true, -1, -1, "", "", "", "", "", true).Tables["GetLista"], "ID"));
            Assert.Equal("P-Prawa koszt", ws.Koszty_GetDaneSzczegolowe(koszt).Tables["Koszty.GetDaneSzczegolowe"].Rows[0]["OPIS"]);

            // administrator bez wierszy PRAWA_*: zakładki sprawy i jej etapy
            int czynnosc = (int)sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca) values (gen_id(gen_czynnosci, 1), @s, current_timestamp, 'Telefon', 'PNIE') returning id",
                ("@s", sprawa));
            // PADM logs in with PR_ADMIN but no session entry and no rights rows for this case.
            // The single-element expectations also show that the second document save did not add
            // a row.
            var admin = Logowanie.Usluga(Logowanie.Zaloguj(baza, "PADM", ("PR_ADMIN", 1), ("PR_SPRAWY", 2), ("PR_CZYNNOSCI", 2), ("PR_DOKUMENTY", 2), ("PR_KOSZTY", 2)));
            Assert.Equal(new object[] { koszt }, kolumna(admin.Koszty_GetKoszty(sprawa), "ID"));
            Assert.Equal(new object[] { idDokumentu }, kolumna(admin.Dokumenty_GetDokumenty(sprawa), "ID"));
            Assert.Equal(new object[] { czynnosc }, kolumna(admin.Czynnosci_GetCzynnosci(sprawa), "ID"));
            Assert.Contains("Analiza", kolumna(admin.Sprawy_GetDaneSzczegolowe(sprawa).Tables["Sprawy.GetEtapy"], "NAZWA"));
        }
    }
}
