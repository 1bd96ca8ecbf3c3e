/*
 * Runs the stored procedures of the test schema directly over a ConnectionProvider, without the
 * web service. The rights procedures PRAWA_<module> are checked for seven modules by one theory.
 * It inserts three records, gives them person and group rights, and compares the IDs returned for
 * each minimum level and login. The other facts cover the unbilled-hours and budget alarms, change
 * logging with its last-modification time, and document type names. Every fact opens its own
 * connection, and values are passed as named parameters on that connection.
 */
using System.Collections.Generic;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Procedury schematu db/kpbaza.sql na bazie utworzonej przez BazaTestowa.</summary>
    [Collection("Baza")]
    public class SchematTests
    {
        private readonly BazaTestowa baza;

        public SchematTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>
        /// Sorts the read IDs so assertions do not depend on the order the procedure returns rows
        /// in.
        /// </summary>
        private List<int> lista(ConnectionProvider cp, string sql)
        {
            cp.CommandText = sql;
            var wynik = new List<int>();
            using (var dr = cp.ExecuteReader())
                while (dr.Read())
                    wynik.Add(dr.GetInt32(0));
            wynik.Sort();
            return wynik;
        }

        /// <summary>
        /// Returns the first column of the first row; the alarm assertions compare it with doubles,
        /// so the procedures must return a floating-point type.
        /// </summary>
        private object skalar(ConnectionProvider cp, string sql)
        {
            cp.CommandText = sql;
            return cp.ExecuteScalar();
        }

        private static readonly Dictionary<string, string> wstawRekord = new Dictionary<string, string>
        {
            ["FIRMY"] = "insert into firmy (id, nazwa, firma_obs) values (@id, 'F' || @id, 1)",
            ["SPRAWY"] = "insert into sprawy (id, id_firmy, nazwa) values (@id, @idFirmy, 'S' || @id)",
            ["CZYNNOSCI"] = "insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca) values (@id, @idSprawy, current_timestamp, 'Inne', 'JAN')",
            ["TERMINY"] = "insert into terminy (id, id_sprawy, os_wykonujaca, os_wprowadzajaca, data_wprowadzenia, data_od, data_do) values (@id, @idSprawy, 'JAN', 'JAN', current_timestamp, current_timestamp, current_timestamp)",
            ["ZADANIA"] = "insert into zadania (id, id_sprawy, opis, kategoria, os_wykonujaca, os_zlecajaca, os_wprowadzajaca, data_wprowadzenia, data_do) values (@id, @idSprawy, 'z', 'Inne', 'JAN', 'JAN', 'JAN', current_timestamp, current_timestamp)",
            ["DOKUMENTY"] = "insert into dokumenty (id, id_sprawy, nazwa, lokalizacja, os_wprowadzajaca, data_wprowadzenia) values (@id, @idSprawy, 'd.txt', 'x', 'JAN', current_timestamp)",
            ["KOSZTY"] = "insert into koszty (id, id_sprawy, opis, rodzaj, data, osoba_wpr) values (@id, @idSprawy, 'k', 'Inny', current_date, 'JAN')",
        };

        /// <summary>
        /// Each row gives the module and its table, the ID column of its PRAWA_&lt;module&gt;_OS
        /// and _GR tables, and the PRACOWNICY column that makes a worker administrator of that
        /// module alone.
        /// </summary>
        [Theory]
        [InlineData("FIRMY", "ID_FIRMY", "PR_FIRMY_ADMIN")]
        [InlineData("SPRAWY", "ID_SPRAWY", "PR_SPRAWY_ADMIN")]
        [InlineData("CZYNNOSCI", "ID_CZYNNOSCI", "PR_CZYNNOSCI_ADMIN")]
        [InlineData("TERMINY", "ID_TERMINU", "PR_KALENDARZ_ADMIN")]
        [InlineData("ZADANIA", "ID_ZADANIA", "PR_ZADANIA_ADMIN")]
        [InlineData("DOKUMENTY", "ID_DOKUMENTU", "PR_DOKUMENTY_ADMIN")]
        [InlineData("KOSZTY", "ID_KOSZTU", "PR_KOSZTY_ADMIN")]
        public void Prawa_ZwracajaIdNadaneOsobieIGrupie_AdministratorowiWszystkie(string modul, string kolumna, string kolumnaAdmina)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                // Takes the firm and case of the row named '!@nieprzypisany@!' so that child
                // records have valid parents. The test relies on that row existing, since Read is
                // not checked.
                cp.CommandText = "select id_firmy, id from sprawy where nazwa = '!@nieprzypisany@!'";
                using (var dr = cp.ExecuteReader())
                {
                    dr.Read();
                    cp.AddParameter("@idFirmy", dr.GetInt32(0));
                    cp.AddParameter("@idSprawy", dr.GetInt32(1));
                }
                // IDs 9001 to 9003 are the three records the rights below refer to. Each module
                // has its own table, so the theory cases do not collide.
                for (int id = 9001; id <= 9003; id++)
                {
                    cp.AddParameter("@id", id);
                    cp.CommandText = wstawRekord[modul];
                    cp.ExecuteNonQuery();
                }
                // All seven theory cases run this, so it uses update or insert to add ADA to
                // PRAWNICY only once.
                cp.CommandText = "update or insert into grupy_osoby (grupa, symbol) values ('PRAWNICY', 'ADA') matching (grupa, symbol)";
                cp.ExecuteNonQuery();
                // Rights matrix: JAN has level 1 on 9001 and level 2 on 9002; PRAWNICY has level 1
                // on 9002 and level 2 on 9003.
                cp.CommandText = $"insert into prawa_{modul}_os ({kolumna}, osoba, prawo) values (9001, 'JAN', 1)";
                cp.ExecuteNonQuery();
                cp.CommandText = $"insert into prawa_{modul}_os ({kolumna}, osoba, prawo) values (9002, 'JAN', 2)";
                cp.ExecuteNonQuery();
                cp.CommandText = $"insert into prawa_{modul}_gr ({kolumna}, grupa, prawo) values (9002, 'PRAWNICY', 1)";
                cp.ExecuteNonQuery();
                cp.CommandText = $"insert into prawa_{modul}_gr ({kolumna}, grupa, prawo) values (9003, 'PRAWNICY', 2)";
                cp.ExecuteNonQuery();

                // The first argument works as a minimum level. Asking for 1 as 'jan' gives 9001
                // and 9002; asking for 2 leaves only 9002. The lowercase login must match the
                // stored 'JAN'.
                Assert.Equal(new List<int> { 9001, 9002 }, lista(cp, $"select {kolumna} from prawa_{modul}(1, 'jan')"));
                Assert.Equal(new List<int> { 9002 }, lista(cp, $"select {kolumna} from prawa_{modul}(2, 'JAN')"));
                // ADA has no personal rows, so her results come only through the group: 9002 and
                // 9003 at level 1, and 9003 at level 2.
                Assert.Equal(new List<int> { 9002, 9003 }, lista(cp, $"select {kolumna} from prawa_{modul}(1, 'ada')"));
                Assert.Equal(new List<int> { 9003 }, lista(cp, $"select {kolumna} from prawa_{modul}(2, 'ADA')"));
                Assert.Empty(lista(cp, $"select {kolumna} from prawa_{modul}(1, 'NIKT')"));

                // administrator: PR_ADMIN albo PR_*_ADMIN tego modułu
                cp.CommandText = $"update or insert into pracownicy (symbol, {kolumnaAdmina}) values ('SZEF_{modul}', 1)";
                cp.ExecuteNonQuery();
                cp.CommandText = "update or insert into pracownicy (symbol, pr_admin) values ('SZEF', 1)";
                cp.ExecuteNonQuery();
                // Reads every ID in the module table, including rows from other tests, so the
                // administrator's result must cover all of them.
                var wszystkie = lista(cp, $"select id from {modul}");
                Assert.Equal(wszystkie, lista(cp, $"select {kolumna} from prawa_{modul}(2, 'szef_{modul}')"));
                Assert.Equal(wszystkie, lista(cp, $"select {kolumna} from prawa_{modul}(2, 'SZEF')"));
            }
        }

        [Fact]
        public void Alarmy_LimitMinusNiezafakturowane_ZeroBezLimitu()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                // Builds a fresh firm and case, so the sums below come only from the rows inserted
                // here.
                cp.CommandText = "insert into firmy (id, nazwa, nazwa_pelna, kategoria, firma_obs, adres_kor, aktywny) values (gen_id(gen_firmy, 1), 'ALARM', 'ALARM', 'Klient', 1, 0, 1) returning id";
                int idFirmy = (int)cp.ExecuteScalar();
                cp.AddParameter("@idFirmy", idFirmy);
                cp.CommandText = "insert into sprawy (id, id_firmy, nazwa, kategoria, zakonczona, rozlicz_ostat, numer_porzadkowy) values (gen_id(gen_sprawy, 1), @idFirmy, 'ALARM', 'Ogólna', 0, 0, '') returning id";
                int idSprawy = (int)cp.ExecuteScalar();
                cp.AddParameter("@idSprawy", idSprawy);
                // Two meetings: 3 hours with obciazyc 1 and 2 hours with obciazyc 0. Then one cost
                // of net 40 with VAT 23 and fakturowac 1.
                cp.CommandText = "insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, czas, czas_fak, obciazyc) values (gen_id(gen_czynnosci, 1), @idSprawy, current_timestamp, 'Spotkanie', 'JAN', 3, 3, 1)";
                cp.ExecuteNonQuery();
                cp.CommandText = "insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, czas, czas_fak, obciazyc) values (gen_id(gen_czynnosci, 1), @idSprawy, current_timestamp, 'Spotkanie', 'JAN', 2, 2, 0)";
                cp.ExecuteNonQuery();
                cp.CommandText = "insert into koszty (id, id_sprawy, opis, rodzaj, data, osoba_wpr, kwota, vat, fakturowac) values (gen_id(gen_koszty, 1), @idSprawy, 'k', 'Dojazd', current_date, 'JAN', 40, 23, 1)";
                cp.ExecuteNonQuery();

                // 7 = limit 10 minus the 3 billable hours, so the 2-hour activity is not counted.
                // A limit of 0 gives 0 instead of -3.
                Assert.Equal(7.0, skalar(cp, "select il_godzin_niezafakt from alarm_firmy(@idFirmy, 10)"));
                Assert.Equal(7.0, skalar(cp, "select il_godzin_niezafakt from alarm_sprawy(@idSprawy, 10)"));
                Assert.Equal(0.0, skalar(cp, "select il_godzin_niezafakt from alarm_sprawy(@idSprawy, 0)"));
                // Budget 100 minus 40 gives 60, and budget 30 gives -10. Both use the net 40, not
                // 40 plus 23% VAT.
                Assert.Equal(60.0, skalar(cp, "select kwota_niezafakt from alarm_budzet_firmy(@idFirmy, 100)"));
                Assert.Equal(-10.0, skalar(cp, "select kwota_niezafakt from alarm_budzet_sprawy(@idSprawy, 30)"));
            }
        }

        [Fact]
        public void GetCzasNajnowszejZmiany_ZapisujeZmianeRekorduITyp()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = "insert into firmy (id, nazwa, nazwa_pelna, kategoria, firma_obs, adres_kor, aktywny) values (gen_id(gen_firmy, 1), 'ZMIANA', 'ZMIANA', 'Klient', 1, 0, 1) returning id";
                // The new firm's ID is kept as @id for the update and the queries that follow.
                cp.AddParameter("@id", (int)cp.ExecuteScalar());
                cp.CommandText = "update firmy set nazwa = 'ZMIANA2' where id = @id";
                cp.ExecuteNonQuery();
                // An insert and then an update must leave change rows of type 0 and 1. The
                // modifier is the login of the test connection, and an unknown ID such as -1
                // yields no rows.
                Assert.Equal(new List<int> { 0, 1 }, lista(cp, "select typ from get_czas_najnowszej_zmiany(0, @id)"));
                Assert.Equal("SYSDBA", skalar(cp, "select first 1 kto_modyfikowal from get_czas_najnowszej_zmiany(0, @id)"));
                Assert.Empty(lista(cp, "select typ from get_czas_najnowszej_zmiany(0, -1)"));
                // After these writes DataOstatniejModyfikacji for KONTAKTY_TABLE_ID must return a
                // real time, not DateTime.MinValue.
                Assert.NotEqual(System.DateTime.MinValue, cp.DataOstatniejModyfikacji(TableId.KONTAKTY_TABLE_ID));
            }
        }

        [Fact]
        public void GetDokTypNazwa_NazwaTypuDokumentu()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                // Type numbers checked against names: 0 gives "Plik", 2 gives "Link", -1 gives
                // "Szablon".
                Assert.Equal("Plik", skalar(cp, "select typ_nazwa from getdoktypnazwa(0)"));
                Assert.Equal("Link", skalar(cp, "select typ_nazwa from getdoktypnazwa(2)"));
                Assert.Equal("Szablon", skalar(cp, "select typ_nazwa from getdoktypnazwa(-1)"));
            }
        }
    }
}
