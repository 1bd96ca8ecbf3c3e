using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Terminy (Kalendarz_*) i zadania (Zadania_*) przez KPWebServices na prawdziwej bazie.</summary>
    [Collection("Baza")]
    public class KalendarzZadaniaTests
    {
        private readonly BazaTestowa baza;

        private static readonly (string, object)[] Prawa =
        {
            ("PR_KALENDARZ", 2), ("PR_ZADANIA", 2), ("PR_SPRAWY", 2), ("PR_FIRMY", 2), ("PR_CZYNNOSCI", 2), ("PR_KOSZTY", 2), ("PR_DOKUMENTY", 2)
        };

        private static readonly string[] PolaDat = { "DATA_OD", "DATA_DO", "DATA_WPROWADZENIA", "DATA_CYKL_OD", "DATA_CYKL_DO" };

        public KalendarzZadaniaTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        private object Sql(string zapytanie, params (string, object)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = zapytanie;
                foreach (var p in parametry)
                    cp.AddParameter(p.Item1, p.Item2);
                return cp.ExecuteScalar();
            }
        }

        /// <summary>Klient i sprawa, do której login ma prawo edycji (moduły klientów i spraw nie są tu badane).</summary>
        private int Sprawa(string login)
        {
            int idFirmy = (int)Sql("insert into firmy (id, nazwa, firma_obs) values (gen_id(gen_firmy, 1), @n, 1) returning id",
                ("@n", "Klient " + login + " " + Guid.NewGuid().ToString("N").Substring(0, 6)));
            int idSprawy = (int)Sql("insert into sprawy (id, id_firmy, nazwa, kategoria) values (gen_id(gen_sprawy, 1), @f, 'Sprawa', 'Ogólna') returning id",
                ("@f", idFirmy));
            Sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@s, @o, 2)", ("@s", idSprawy), ("@o", login));
            return idSprawy;
        }

        private static string[][][] Dane(Dictionary<string, string> pola)
        {
            return pola.Select(p => new[]
            {
                new[] { p.Key }, new[] { p.Value }, new[] { PolaDat.Contains(p.Key) ? typeof(DateTime).ToString() : typeof(string).ToString() }
            }).ToArray();
        }

        private static Dictionary<string, string> Termin(int id, int idSprawy, string login, string data, string od, string doGodz)
        {
            return new Dictionary<string, string>
            {
                ["ID"] = id.ToString(), ["ID_SPRAWY"] = idSprawy.ToString(), ["OPIS"] = "Rozprawa", ["UWAGI"] = null,
                ["OS_WYKONUJACA"] = login, ["DATA_WPROWADZENIA"] = "2030-01-02", ["KATEGORIA"] = "Rozprawa",
                ["DATA_OD"] = data, ["DATA_DO"] = data, ["GODZINA_OD"] = od, ["GODZINA_DO"] = doGodz,
                ["CALODZIENNY"] = "0", ["ILOSC_DNI"] = "0", ["ZAKRES_PRZYPOMNIENIA"] = "0", ["PRYWATNY"] = "0",
                ["JEST_CYKL"] = "0", ["CYKL_ID"] = "0", ["CYKL_OKRES"] = null, ["CYKL_DZIEN"] = null, ["CYKL_DZIEN_TYGODNIA"] = null,
                ["CYKL_MIESIAC"] = null, ["CYKL_MIESIAC_DZIEN"] = null, ["DATA_CYKL_OD"] = null, ["DATA_CYKL_DO"] = null
            };
        }

        private static DataTable Wstaw(KPWebServices ws, Dictionary<string, string> pola, bool zmienWszystkie = false, params string[] przypomnij)
        {
            var wynik = ws.Kalendarz_Insert(false, "", Dane(pola), przypomnij, zmienWszystkie,
                new List<int>(), new List<int>(), new List<int>(), new List<int>()).Tables[0];
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            return wynik;
        }

        private DataTable Terminy(string warunek, params (string, object)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = "select * from terminy where " + warunek + " order by data_od";
                foreach (var p in parametry)
                    cp.AddParameter(p.Item1, p.Item2);
                return cp.GetDataTable("t");
            }
        }

        private static Dictionary<string, string> Zadanie(int id, int idSprawy, string login)
        {
            return new Dictionary<string, string>
            {
                ["ID"] = id.ToString(), ["ID_SPRAWY"] = idSprawy.ToString(), ["OPIS"] = "Napisać pozew", ["UWAGI"] = null,
                ["OS_WYKONUJACA"] = login, ["OS_ZLECAJACA"] = login, ["DATA_WPROWADZENIA"] = "2030-01-02", ["DATA_OD"] = "2030-02-01",
                ["DATA_DO"] = "2030-02-10", ["KATEGORIA"] = "Inne", ["PRYWATNY"] = "0", ["STATUS"] = "0", ["PRIORYTET"] = "1", ["CZAS"] = "2.5"
            };
        }

        private int ZadanieWstaw(KPWebServices ws, int idSprawy, string login, string prywatny, List<int> czynnosci = null, List<int> koszty = null)
        {
            var pola = Zadanie(0, idSprawy, login);
            pola["PRYWATNY"] = prywatny;
            var wynik = ws.Zadania_Insert(false, "", Dane(pola), czynnosci ?? new List<int>(), koszty ?? new List<int>(), new List<int>(), new List<int>());
            Assert.Equal("Zadania.Insert", wynik.Tables[0].TableName);
            return (int)wynik.Tables[0].Rows[0]["ID"];
        }

        /// <summary>Czynność i koszt sprawy z prawem edycji loginu (moduły czynności i kosztów nie są tu badane).</summary>
        private (int czynnosc, int koszt) CzynnoscIKoszt(int idSprawy, string login)
        {
            int idCzynnosci = (int)Sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, czas, opis_wykonania) " +
                "values (gen_id(gen_czynnosci, 1), @s, '2020-02-03 10:00', 'Inne', @o, 1.5, 'Narada') returning id", ("@s", idSprawy), ("@o", login));
            Sql("update or insert into prawa_czynnosci_os (id_czynnosci, osoba, prawo) values (@c, @o, 2)", ("@c", idCzynnosci), ("@o", login));
            int idKosztu = (int)Sql("insert into koszty (id, id_sprawy, opis, rodzaj, data, osoba_wpr, kwota) " +
                "values (gen_id(gen_koszty, 1), @s, 'Opłata', 'Poczta', '2020-02-03', @o, 100) returning id", ("@s", idSprawy), ("@o", login));
            Sql("update or insert into prawa_koszty_os (id_kosztu, osoba, prawo) values (@k, @o, 2)", ("@k", idKosztu), ("@o", login));
            return (idCzynnosci, idKosztu);
        }

        [Fact]
        public void TerminCyklicznyCoTydzien_TworzyWystapieniaIZmieniaJednoICalyCykl()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TKAL", Prawa));
            int idSprawy = Sprawa("TKAL");
            var pola = Termin(0, idSprawy, "TKAL", "2030-03-04", "10:00", "11:30");
            pola["JEST_CYKL"] = "1";
            pola["CYKL_OKRES"] = "1";           // tydzień
            pola["CYKL_DZIEN_TYGODNIA"] = "0";  // poniedziałek
            pola["DATA_CYKL_OD"] = "2030-03-01";
            pola["DATA_CYKL_DO"] = "2030-03-25";
            pola["ZAKRES_PRZYPOMNIENIA"] = "90";
            var wynik = Wstaw(ws, pola);
            int cykl = (int)wynik.Rows[0]["CYKL_ID"];
            Assert.True(cykl > 0);
            Assert.Equal("Kalendarz.Insert", wynik.TableName);
            Assert.EndsWith("Okres: Tydzień     Dzień tygodnia: Poniedziałek", (string)wynik.Rows[0]["NAGLOWEK"]);

            var t = Terminy("cykl_id = @c", ("@c", cykl));
            Assert.Equal(new[] { 4, 11, 18, 25 }, t.Rows.Cast<DataRow>().Select(r => ((DateTime)r["DATA_OD"]).Day));
            Assert.All(t.Rows.Cast<DataRow>(), r =>
            {
                Assert.Equal(10, ((DateTime)r["DATA_OD"]).Hour);
                Assert.Equal(((DateTime)r["DATA_OD"]).AddMinutes(90), (DateTime)r["DATA_DO"]);
                Assert.Equal(((DateTime)r["DATA_OD"]).AddMinutes(-90), (DateTime)r["DATA_PRZYPOMNIENIA"]);
                Assert.Equal(90, r["ZAKRES_PRZYPOMNIENIA"]);
                Assert.Equal(2, r["CYKL_OKRES"]);
            });

            // jedno wystąpienie (11.03): nowy opis i godzina
            int idDrugiego = (int)t.Rows[1]["ID"];
            var zmiana = Termin(idDrugiego, idSprawy, "TKAL", "2030-03-11", "12:00", "13:00");
            zmiana["JEST_CYKL"] = "1"; zmiana["CYKL_ID"] = cykl.ToString(); zmiana["CYKL_OKRES"] = "1"; zmiana["CYKL_DZIEN_TYGODNIA"] = "0";
            zmiana["DATA_CYKL_OD"] = "2030-03-01"; zmiana["DATA_CYKL_DO"] = "2030-03-25"; zmiana["OPIS"] = "Jedno";
            Wstaw(ws, zmiana);
            t = Terminy("cykl_id = @c", ("@c", cykl));
            Assert.Equal(new[] { "Rozprawa", "Jedno", "Rozprawa", "Rozprawa" }, t.Rows.Cast<DataRow>().Select(r => (string)r["OPIS"]));
            Assert.Equal(new DateTime(2030, 3, 11, 12, 0, 0), t.Rows[1]["DATA_OD"]);
            Assert.Equal(new DateTime(2030, 3, 4, 10, 0, 0), t.Rows[0]["DATA_OD"]);

            // cały cykl
            zmiana["OPIS"] = "Wszystkie"; zmiana["GODZINA_OD"] = "08:00"; zmiana["GODZINA_DO"] = "09:00";
            Wstaw(ws, zmiana, true);
            t = Terminy("cykl_id = @c", ("@c", cykl));
            Assert.Equal(4, t.Rows.Count);
            Assert.All(t.Rows.Cast<DataRow>(), r =>
            {
                Assert.Equal("Wszystkie", r["OPIS"]);
                Assert.Equal(8, ((DateTime)r["DATA_OD"]).Hour);
            });
            Assert.Equal(new[] { 4, 11, 18, 25 }, t.Rows.Cast<DataRow>().Select(r => ((DateTime)r["DATA_OD"]).Day));
        }

        [Fact]
        public void UsuwanieTerminowIZadan_JedenTerminCalyCyklIZadanieTylkoZPrawem()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TUSU", Prawa));
            int idSprawy = Sprawa("TUSU");
            var pola = Termin(0, idSprawy, "TUSU", "2030-05-06", "09:00", "10:00");
            pola["JEST_CYKL"] = "1"; pola["CYKL_OKRES"] = "0"; pola["DATA_CYKL_OD"] = "2030-05-06"; pola["DATA_CYKL_DO"] = "2030-05-09";
            int cykl = (int)Wstaw(ws, pola).Rows[0]["CYKL_ID"];
            var id = Terminy("cykl_id = @c", ("@c", cykl)).Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToArray();
            Assert.Equal(4, id.Length);

            var wynik = ws.Kalendarz_Delete(new[] { id[1] }, false);
            Assert.Equal(0, wynik.Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(new[] { id[0], id[2], id[3] }, Terminy("cykl_id = @c", ("@c", cykl)).Rows.Cast<DataRow>().Select(r => (int)r["ID"]));

            ws.Kalendarz_Delete(new[] { id[2] }, true);
            Assert.Equal(0, Terminy("cykl_id = @c", ("@c", cykl)).Rows.Count);

            // zadanie: login bez prawa do rekordu dostaje BLAD_PRAWA, właściciel usuwa
            int idZadania = ZadanieWstaw(ws, idSprawy, "TUSU", "0");
            var obcy = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TUSUB", ("PR_ZADANIA", 2)));
            Assert.Equal(1, obcy.Zadania_Delete(new[] { idZadania }).Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(1, Sql("select count(*) from zadania where id = @id", ("@id", idZadania)));
            Assert.Equal(0, ws.Zadania_Delete(new[] { idZadania }).Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(0, Sql("select count(*) from zadania where id = @id", ("@id", idZadania)));
        }

        [Fact]
        public void SzybkiInsert_PrzesuwaTerminAlboCalyCykl()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TSZY", Prawa));
            var pola = Termin(0, Sprawa("TSZY"), "TSZY", "2030-06-03", "09:00", "10:00");
            pola["JEST_CYKL"] = "1"; pola["CYKL_OKRES"] = "0"; pola["DATA_CYKL_OD"] = "2030-06-03"; pola["DATA_CYKL_DO"] = "2030-06-05";
            int cykl = (int)Wstaw(ws, pola).Rows[0]["CYKL_ID"];
            var id = Terminy("cykl_id = @c", ("@c", cykl)).Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToArray();

            var wynik = ws.Kalendarz_SzybkiInsert(id[0], "2030-06-03 11:00", "2030-06-03 12:30", false);
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            var t = Terminy("cykl_id = @c", ("@c", cykl));
            Assert.Equal(new[] { 11, 9, 9 }, t.Rows.Cast<DataRow>().Select(r => ((DateTime)r["DATA_OD"]).Hour));
            Assert.Equal(new DateTime(2030, 6, 3, 12, 30, 0), t.Rows[0]["DATA_DO"]);

            ws.Kalendarz_SzybkiInsert(id[1], "2030-06-05 09:00", "2030-06-05 10:00", true);   // +1 dzień dla całego cyklu
            t = Terminy("cykl_id = @c", ("@c", cykl));
            Assert.Equal(new[] { new DateTime(2030, 6, 4, 11, 0, 0), new DateTime(2030, 6, 5, 9, 0, 0), new DateTime(2030, 6, 6, 9, 0, 0) },
                t.Rows.Cast<DataRow>().Select(r => (DateTime)r["DATA_OD"]));
            Assert.All(t.Rows.Cast<DataRow>(), r => Assert.Equal(new DateTime(2030, 6, 4), r["DATA_CYKL_OD"]));

            // termin zmieniany w tej chwili przez kogoś innego (blokada wiersza): nieudany zapis kończy się błędem
            using (var cudzy = new ConnectionProvider(baza.ConnectionString, null))
            {
                cudzy.BeginTransaction();
                cudzy.CommandText = "update terminy set opis = 'Cudza zmiana' where id = @id";
                cudzy.AddParameter("@id", id[2]);
                cudzy.ExecuteNonQuery();
                Assert.Throws<BOException>(() => ws.Kalendarz_SzybkiInsert(id[2], "2030-06-07 09:00", "2030-06-07 10:00", false));
            }

            // przy alertach DMS przesunięcie terminu wysyła alert zmiany
            var stan = Logowanie.Zaloguj(baza, "TSZD", Prawa);
            stan.Licencja = Logowanie.Licencja("TSZD", "DMS");
            stan.DmsDziala = true;
            stan.User.AreAlertsEnabled = true;
            var dms = Logowanie.Usluga(stan);
            int idTerminu = (int)Wstaw(dms, Termin(0, Sprawa("TSZD"), "TSZD", "2030-07-01", "09:00", "10:00")).Rows[0]["ID"];
            Assert.True((bool)dms.Kalendarz_SzybkiInsert(idTerminu, "2030-07-02 09:00", "2030-07-02 10:00", false).Rows[0]["UDALO_SIE"]);
            Assert.Equal(1, Sql("select count(*) from dms_powiadomienia where typ = 'EVENT_CHANGE' and id_obiektu = @id", ("@id", idTerminu)));
        }

        [Fact]
        public void Przypomnienie_ZapisujeWybraneOsobyIUsuwaJeBezPrzypomnienia()
        {
            Logowanie.UtworzPracownika(baza, "TPRZB");
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TPRZ", Prawa));
            var pola = Termin(0, Sprawa("TPRZ"), "TPRZ", "2030-07-01", "10:00", "11:00");
            pola["ZAKRES_PRZYPOMNIENIA"] = "30";
            int id = (int)Wstaw(ws, pola, false, "TPRZ", "TPRZB").Rows[0]["ID"];

            Assert.Equal(new DateTime(2030, 7, 1, 9, 30, 0), Terminy("id = @id", ("@id", id)).Rows[0]["DATA_PRZYPOMNIENIA"]);
            Assert.Equal(2, Sql("select count(*) from terminy_przypominacz_osoby where id_terminy = @id and symbol in ('TPRZ', 'TPRZB')", ("@id", id)));

            pola["ID"] = id.ToString(); pola["ZAKRES_PRZYPOMNIENIA"] = "0";
            Wstaw(ws, pola, false, "TPRZB");
            Assert.Equal(DBNull.Value, Terminy("id = @id", ("@id", id)).Rows[0]["DATA_PRZYPOMNIENIA"]);
            Assert.Equal(0, Sql("select count(*) from terminy_przypominacz_osoby where id_terminy = @id", ("@id", id)));
        }

        [Fact]
        public void TerminySprawyIWybory_ZwracajaTerminyDoKtorychLoginMaPrawo()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TWYB", Prawa));
            int idSprawy = Sprawa("TWYB");
            int idFirmy = (int)Sql("select id_firmy from sprawy where id = @s", ("@s", idSprawy));
            int id1 = (int)Wstaw(ws, Termin(0, idSprawy, "TWYB", "2030-08-01", "10:00", "11:00")).Rows[0]["ID"];
            int id2 = (int)Wstaw(ws, Termin(0, idSprawy, "TWYB", "2030-08-02", "10:00", "11:00")).Rows[0]["ID"];
            int idDok = (int)Sql("insert into dokumenty (id, id_sprawy, nazwa, lokalizacja) values (gen_id(gen_dokumenty, 1), @s, 'a.txt', '') returning id", ("@s", idSprawy));
            Sql("insert into dokumenty_terminy_czynnosci (id, dokument_id, termin_id) values (gen_id(gen_dok_czy_ter, 1), @d, @t)", ("@d", idDok), ("@t", id1));

            var terminy = ws.Kalendarz_GetTerminy(idSprawy);
            Assert.Equal("Kalendarz.GetTerminy", terminy.TableName);
            Assert.Equal(new[] { id1, id2 }, terminy.Rows.Cast<DataRow>().Select(r => (int)r["ID"]).OrderBy(x => x));
            Assert.Equal(255, terminy.Rows[0]["KOLOR"]);
            Assert.Equal(new[] { id1, id2 }, ws.Kalendarz_GetTerminyWybor(idSprawy).Rows.Cast<DataRow>().Select(r => (int)r["ID"]));
            Assert.Equal(new[] { id2 }, ws.Kalendarz_GetTerminyNiepodpieteWybor(idSprawy, idDok).Rows.Cast<DataRow>().Select(r => (int)r["ID"]));

            var sprawy = ws.Kalendarz_GetSprawy(id1, idFirmy);
            Assert.Equal(idSprawy, sprawy.Rows[0]["ID"]);
            Assert.True((bool)sprawy.Rows[0]["DOMYSLNA"]);
        }

        [Fact]
        public void OtwarcieBezPrawa_Odpowiada40014()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TPRA", Prawa));
            int idSprawy = Sprawa("TPRA");
            var pola = Termin(0, idSprawy, "TPRA", "2030-09-02", "10:00", "11:00");
            pola["PRYWATNY"] = "1";
            int idTerminu = (int)Wstaw(ws, pola).Rows[0]["ID"];
            int idZadania = ZadanieWstaw(ws, idSprawy, "TPRA", "1");

            var obcy = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TPRB", ("PR_KALENDARZ", 1), ("PR_ZADANIA", 1)));
            Assert.Equal("40014", Assert.Throws<BOException>(() => obcy.Kalendarz_GetDaneSzczegolowe(idTerminu)).Kod);
            Assert.Equal("40014", Assert.Throws<BOException>(() => obcy.Zadania_GetDaneSzczegolowe(idZadania)).Kod);
            Assert.Equal("40016", Assert.Throws<BOException>(() => obcy.Kalendarz_GetDaneSzczegoloweReset(0, 0, 0, 0, 0)).Kod);
        }

        [Fact]
        public void InsertZBlednymiPolami_OdpowiadaBledemModyfikatora()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TBLD", Prawa));
            int idSprawy = Sprawa("TBLD");
            var pola = Termin(0, idSprawy, "TBLD", "2030-10-01", "12:00", "11:00");
            var ex = Assert.Throws<BOException>(() => Wstaw(ws, pola));
            Assert.Equal("40027", ex.Kod);

            var zadanie = Zadanie(0, idSprawy, "TBLD");
            zadanie["OPIS"] = null;
            Assert.Equal("60002", Assert.Throws<BOException>(() => ws.Zadania_Insert(false, "", Dane(zadanie),
                new List<int>(), new List<int>(), new List<int>(), new List<int>())).Kod);
            Assert.Equal(0, Sql("select count(*) from terminy t join sprawy s on s.id = t.id_sprawy where s.id = @s", ("@s", idSprawy)));
            Assert.Equal(0, Sql("select count(*) from zadania where id_sprawy = @s", ("@s", idSprawy)));
        }

        [Fact]
        public void Zadanie_ZCzynnosciaIKosztem_PokazujeJeWSzczegolach()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TZAD", Prawa));
            int idSprawy = Sprawa("TZAD");
            var (idCzynnosci, idKosztu) = CzynnoscIKoszt(idSprawy, "TZAD");
            var wynik = ws.Zadania_Insert(false, "", Dane(Zadanie(0, idSprawy, "TZAD")), new List<int> { idCzynnosci }, new List<int> { idKosztu },
                new List<int>(), new List<int>());
            int id = (int)wynik.Tables["Zadania.Insert"].Rows[0]["ID"];
            Assert.Equal(idCzynnosci, wynik.Tables["Czynnosci.GetCzynnosci"].Rows[0]["ID"]);
            Assert.Equal(idKosztu, wynik.Tables["Koszty.GetKosztySprawy"].Rows[0]["ID"]);
            var z = ws.Zadania_GetDaneSzczegolowe(id);
            Assert.Equal("Napisać pozew", z.Tables["Zadania.GetDaneSzczegolowe"].Rows[0]["OPIS"]);
            Assert.Equal(idCzynnosci, z.Tables["Zadania.GetCzynnosci"].Rows[0]["ID"]);
            Assert.Equal(idKosztu, z.Tables["Zadania.GetKoszty"].Rows[0]["ID"]);
            Assert.Equal(123.0, z.Tables["Zadania.GetKoszty"].Rows[0]["WARTOSC_BR"]);
        }

        [Fact]
        public void ListaTerminow_FiltrujeZakresemDatIWykonawcaSortujeIStronicuje()
        {
            Logowanie.UtworzPracownika(baza, "TLISB");
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TLIS", Prawa));
            int idSprawy = Sprawa("TLIS");
            var id = new List<int>();
            foreach (var (data, kto) in new[] { ("2031-01-05", "TLIS"), ("2031-01-07", "TLIS"), ("2031-01-06", "TLIS"), ("2031-01-06", "TLISB"), ("2031-01-20", "TLIS") })
                id.Add((int)Wstaw(ws, Termin(0, idSprawy, kto, data, "10:00", "11:00")).Rows[0]["ID"]);

            DataSet Strona(int nr) => ws.Kalendarz_GetLista(0, new int[0], new int[0], nr, 2, "DATA_OD", false, 2, "TLIS", null, null,
                "2031-01-01", "2031-01-10", null, null, null, null, false, 0);
            var lista = Strona(1);
            Assert.Equal(new[] { id[1], id[2] }, lista.Tables["GetLista"].Rows.Cast<DataRow>().Select(r => (int)r["ID"]));
            Assert.Equal(3, lista.Tables["ListaInfo"].Rows[0]["ILOSC"]);
            Assert.Equal("2031-01-07 10:00", lista.Tables["GetLista"].Rows[0]["DATA_OD"]);
            Assert.Equal(new[] { id[0] }, Strona(2).Tables["GetLista"].Rows.Cast<DataRow>().Select(r => (int)r["ID"]));
        }

        [Fact]
        public void ListaZadan_FiltrujeStatusemOsobamiIDatamiSortujePriorytetem()
        {
            Logowanie.UtworzPracownika(baza, "TLZB");
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TLZA", Prawa));
            int idSprawy = Sprawa("TLZA");
            int id1 = ZadanieWstaw(ws, idSprawy, "TLZA", "0");
            int id2 = ZadanieWstaw(ws, idSprawy, "TLZA", "0");
            int id3 = ZadanieWstaw(ws, idSprawy, "TLZA", "0");
            Sql("update zadania set priorytet = 3, os_zlecajaca = 'TLZB', data_do = '2030-02-20' where id = @id", ("@id", id2));
            Sql("update zadania set status = 2 where id = @id", ("@id", id3));

            DataSet Lista(KPWebServices usluga, string zlecajacy, string wprowadzajacy, string terminOd, string terminDo, string rozpoczecieOd, int status, bool pierwsze) =>
                usluga.Zadania_GetLista(0, new int[0], new[] { idSprawy }, 1, 10, "PRIORYTET", false, 2, "TLZA", null, zlecajacy, wprowadzajacy,
                    terminOd, terminDo, rozpoczecieOd, rozpoczecieOd, null, null, null, null, status, -1, pierwsze);
            int[] Id(DataSet ds) => ds.Tables["GetLista"].Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToArray();

            var lista = Lista(ws, null, null, null, null, null, 0, false);
            Assert.Equal(new[] { id2, id1 }, Id(lista));
            Assert.Equal("Napisać pozew", lista.Tables["GetLista"].Rows[0]["OPIS"]);
            Assert.Contains(lista.Tables["GetDrzewkoSprawy"].Rows.Cast<DataRow>(), r => (int)r["ID_SPRAWY"] == idSprawy);
            // drugie wejście, zmieniony tylko status: nowa liczba i drzewko
            var wykonane = Lista(ws, null, null, null, null, null, 2, false);
            Assert.Equal(new[] { id3 }, Id(wykonane));
            Assert.Equal(1, wykonane.Tables["ListaInfo"].Rows[0]["ILOSC"]);
            Assert.Contains(wykonane.Tables["GetDrzewkoSprawy"].Rows.Cast<DataRow>(), r => (int)r["ID_SPRAWY"] == idSprawy);

            Assert.Equal(new[] { id2 }, Id(Lista(ws, "TLZB", null, null, null, null, 0, true)));
            Assert.Equal(new[] { id2, id1 }, Id(Lista(ws, null, "TLZA", null, null, null, 0, true)));
            Assert.Equal(new[] { id2 }, Id(Lista(ws, null, null, "2030-02-15", "2030-02-28", null, 0, true)));
            Assert.Equal(new[] { id2, id1 }, Id(Lista(ws, null, null, null, null, "2030-02-01", 0, true)));

            // administrator zadań widzi wszystkie, administrator kalendarza tylko zadania ze swoim prawem
            var adminZadan = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TLZC", ("PR_ZADANIA", 1), ("PR_ZADANIA_ADMIN", 1)));
            Assert.Equal(new[] { id2, id1 }, Id(Lista(adminZadan, null, null, null, null, null, 0, true)));
            // tylko do odczytu (wygasła licencja tymczasowa) traci też prawo administratora zadań
            var tylkoDoOdczytu = Logowanie.Zaloguj(baza, "TLZE", ("PR_ZADANIA", 1), ("PR_ZADANIA_ADMIN", 1)).User;
            tylkoDoOdczytu.MakeReadOnly();
            Assert.Equal(0, tylkoDoOdczytu.PrZadaniaAdmin);
            var adminKalendarza = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TLZD", ("PR_ZADANIA", 1), ("PR_KALENDARZ_ADMIN", 1)));
            Assert.Empty(Id(Lista(adminKalendarza, null, null, null, null, null, 0, true)));
        }

        [Fact]
        public void OtwarcieTerminu_PokazujeCyklDolaczoneRekordyIOsobyDoPrzypomnienia()
        {
            Logowanie.UtworzPracownika(baza, "TOTWB");
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TOTW", Prawa));
            int idSprawy = Sprawa("TOTW");
            var (idCzynnosci, idKosztu) = CzynnoscIKoszt(idSprawy, "TOTW");
            int idZadania = ZadanieWstaw(ws, idSprawy, "TOTW", "0");
            var pola = Termin(0, idSprawy, "TOTW", "2031-01-15", "10:00", "11:00");
            pola["ZAKRES_PRZYPOMNIENIA"] = "15";
            pola["JEST_CYKL"] = "1"; pola["CYKL_OKRES"] = "3"; pola["CYKL_MIESIAC"] = "0"; pola["CYKL_MIESIAC_DZIEN"] = "15";
            pola["DATA_CYKL_OD"] = "2030-12-01"; pola["DATA_CYKL_DO"] = "2032-02-01";
            var wynik = ws.Kalendarz_Insert(false, "", Dane(pola), new[] { "TOTWB" }, false, new List<int> { idZadania },
                new List<int> { idCzynnosci }, new List<int> { idKosztu }, new List<int>()).Tables[0];
            Assert.EndsWith("Miesiąc: Styczeń", (string)wynik.Rows[0]["NAGLOWEK"]);
            int id = (int)wynik.Rows[0]["ID"];
            Assert.Equal(new[] { new DateTime(2031, 1, 15, 10, 0, 0), new DateTime(2032, 1, 15, 10, 0, 0) },
                Terminy("cykl_id = @c", ("@c", wynik.Rows[0]["CYKL_ID"])).Rows.Cast<DataRow>().Select(r => (DateTime)r["DATA_OD"]));

            var t = ws.Kalendarz_GetDaneSzczegolowe(id);
            var termin = t.Tables["Kalendarz.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal("2031-01-15", termin["DATA_OD"]);
            Assert.Equal("11:00", termin["GODZINA_DO"]);
            Assert.Equal(true, termin["CZY_EDYTOWALNY"]);
            Assert.Equal(1, termin["JEST_CYKL"]);
            Assert.Equal(3, termin["CYKL_OKRES"]);
            Assert.Equal(0, termin["CYKL_MIESIAC"]);
            Assert.Equal("15", termin["CYKL_DZIEN"]);
            Assert.EndsWith("Okres: Rok     Dzień: 15     Miesiąc: Styczeń", (string)termin["NAGLOWEK"]);
            var osoby = t.Tables["Kalendarz.PrzypominaczOsoby"].Rows.Cast<DataRow>().ToDictionary(r => (string)r["SYMBOL"], r => r["SELECTED"]);
            Assert.Equal(1, osoby["TOTWB"]);
            Assert.Equal(0, osoby["TOTW"]);
            Assert.Equal(idZadania, t.Tables["Kalendarz.GetZadania"].Rows[0]["ID"]);
            Assert.Equal(idCzynnosci, t.Tables["Kalendarz.GetCzynnosci"].Rows[0]["ID"]);
            Assert.Equal(idKosztu, t.Tables["Kalendarz.GetKoszty"].Rows[0]["ID"]);
            Assert.Equal(idSprawy, t.Tables["Kalendarz.GetSprawy"].Rows.Cast<DataRow>().Single(r => (bool)r["DOMYSLNA"])["ID"]);

            // termin przez północ (00:00 do 05:00 następnego dnia) nie jest całodzienny
            int nocny = (int)Wstaw(ws, Termin(0, idSprawy, "TOTW", "2031-03-01", "00:00", "05:00")).Rows[0]["ID"];
            Sql("update terminy set data_do = '2031-03-02 05:00' where id = @id", ("@id", nocny));
            Assert.Equal(false, ws.Kalendarz_GetDaneSzczegolowe(nocny).Tables["Kalendarz.GetDaneSzczegolowe"].Rows[0]["CALODZIENNY"]);
        }

        [Fact]
        public void NowyTerminINoweZadanie_FormularzeZDolaczonymiRekordami()
        {
            var stan = Logowanie.Zaloguj(baza, "TNOW", Prawa);
            var ws = Logowanie.Usluga(stan);
            int idSprawy = Sprawa("TNOW");
            int idFirmy = (int)Sql("select id_firmy from sprawy where id = @s", ("@s", idSprawy));
            var (_, idKosztu) = CzynnoscIKoszt(idSprawy, "TNOW");
            int idZadania = ZadanieWstaw(ws, idSprawy, "TNOW", "0");
            int idTerminu = (int)Wstaw(ws, Termin(0, idSprawy, "TNOW", "2030-12-02", "10:00", "11:00")).Rows[0]["ID"];

            var k = ws.Kalendarz_GetDaneSzczegoloweReset(idFirmy, idZadania, 0, 0, idKosztu);
            Assert.Equal(stan.User.Nazwa, k.Tables["Kalendarz.GetReset"].Rows[0]["OS_WPROWADZAJACA"]);
            Assert.Equal(idSprawy, k.Tables["Kalendarz.GetSprawy"].Rows[0]["ID"]);
            Assert.Equal(2.5, k.Tables["Kalendarz.GetZadania"].Rows[0]["CZAS"]);
            Assert.Equal(idKosztu, k.Tables["Kalendarz.GetKoszty"].Rows[0]["ID"]);

            var z = ws.Zadania_GetDaneSzczegoloweReset(idFirmy, 0, idTerminu, 0, 0);
            Assert.Equal(idTerminu, z.Tables["Zadania.GetTerminy"].Rows[0]["ID"]);
            Assert.Equal("2030-12-02", z.Tables["Zadania.GetTerminy"].Rows[0]["DATA_OD"]);
        }

        [Fact]
        public void SlownikiIListyWyboru_KalendarzaIZadan()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TSLO", Prawa));
            int idSprawy = Sprawa("TSLO");
            int idFirmy = (int)Sql("select id_firmy from sprawy where id = @s", ("@s", idSprawy));
            int idZadania = ZadanieWstaw(ws, idSprawy, "TSLO", "0");

            var nazwy = new[] { "Common.GetPracownicy", "Czynnosci.GetKategorie", "Common.GetGrupy" };
            Assert.Equal(nazwy, ws.Kalendarz_GetSzukaj().Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(nazwy, ws.Zadania_GetSzukaj().Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal("Czynnosci.GetOpisy", ws.Kalendarz_GetOpisyCzynnosci("Rozprawa").TableName);
            var sprawy = ws.Zadania_GetSprawy(idZadania, idFirmy);
            Assert.True((bool)sprawy.Rows.Cast<DataRow>().Single(r => (int)r["ID"] == idSprawy)["DOMYSLNA"]);
            var wybor = ws.Zadania_GetZadaniaWybor(idSprawy);
            Assert.Equal(idZadania, wybor.Rows[0]["ID"]);
            Assert.Equal("2030-02-10", wybor.Rows[0]["DATA_DO"]);
        }

        [Fact]
        public void ListaTerminowIZadan_KategoriaPustaAlboSpozaSlownika_WierszZKoloremDomyslnym()
        {
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "TKOL", Prawa));
            int idSprawy = Sprawa("TKOL");
            int idTerminu = (int)Wstaw(ws, Termin(0, idSprawy, "TKOL", "2032-03-04", "10:00", "11:00")).Rows[0]["ID"];
            Sql("update terminy set kategoria = null where id = @id", ("@id", idTerminu));
            var terminy = ws.Kalendarz_GetLista(0, new int[0], new int[0], 1, 10, "DATA_OD", false, 2, "TKOL", null, null,
                "2032-03-01", "2032-03-10", null, null, null, null, false, 0).Tables["GetLista"];
            Assert.Equal(("", "0"), ((string)terminy.Rows[0]["KATEGORIA"], (string)terminy.Rows[0]["KOLOR"]));

            int idZadania = ZadanieWstaw(ws, idSprawy, "TKOL", "0");
            Sql("update zadania set kategoria = 'Bez koloru' where id = @id", ("@id", idZadania));
            var zadania = ws.Zadania_GetLista(0, new int[0], new[] { idSprawy }, 1, 10, "PRIORYTET", false, 2, "TKOL", null, null, null,
                null, null, null, null, null, null, null, null, 0, -1, true).Tables["GetLista"];
            Assert.Equal(("Bez koloru", "0"), ((string)zadania.Rows[0]["KATEGORIA"], (string)zadania.Rows[0]["KOLOR"]));
        }

        [Fact]
        public void ZmianaKategoriiZadania_ZAlertamiDms_PowiadomienieOZamknieciuZadania()
        {
            var stan = Logowanie.Zaloguj(baza, "TZAM", Prawa);
            stan.Licencja = Logowanie.Licencja("TZAM", "DMS");
            stan.DmsDziala = true;
            stan.User.AreAlertsEnabled = true;
            var ws = Logowanie.Usluga(stan);
            int idSprawy = Sprawa("TZAM");
            int id = ZadanieWstaw(ws, idSprawy, "TZAM", "0");
            var pola = Zadanie(id, idSprawy, "TZAM");
            pola["KATEGORIA"] = "Spotkanie";
            ws.Zadania_Insert(false, "", Dane(pola), new List<int>(), new List<int>(), new List<int>(), new List<int>());
            int Powiadomienia(string typ) => Convert.ToInt32(Sql("select count(*) from dms_powiadomienia where typ = @t and id_obiektu = @id and symbol = 'TZAM'", ("@t", typ), ("@id", id)));
            Assert.Equal((1, 0), (Powiadomienia("TASK_CLOSE"), Powiadomienia("DOCUMENT_CREATE")));
        }
    }
}
