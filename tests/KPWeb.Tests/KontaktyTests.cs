using System;
using System.Data;
using System.Linq;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Moduł Kontakty (WSKontakty) przez metody KPWebServices na prawdziwej bazie.</summary>
    [Collection("Baza")]
    public class KontaktyTests
    {
        /// <summary>
        /// The "Baza" collection shares one real database across tests, so each test uses its own
        /// "K-..." names and user symbols and filters results to its own rows.
        /// </summary>
        private readonly BazaTestowa baza;

        public KontaktyTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        private KPWebServices Admin()
        {
            return Logowanie.Usluga(Logowanie.Zaloguj(baza, "KADM", ("PR_ADMIN", 1), ("PR_FIRMY", 2)));
        }

        /// <summary>Pola w formacie klienta: [nazwa], [wartość] (null = puste), [typ].</summary>
        private static string[][][] Pola(params (string nazwa, string wartosc)[] pola)
        {
            // A null value leaves the whole value slot null, not an array holding null. The type
            // slot is always null. ("MIASTO", "Gdańsk") becomes [["MIASTO"], ["Gdańsk"], null].
            return pola.Select(p => new[] { new[] { p.nazwa }, p.wartosc == null ? null : new[] { p.wartosc }, null }).ToArray();
        }

        private static string[][][] Firma(string id, string nazwa, params (string, string)[] inne)
        {
            var podstawowe = new[] { ("ID", id), ("NAZWA", nazwa), ("NAZWA_PELNA", (string)null), ("KATEGORIA", "Klient"), ("FIRMA_OBS", "1"), ("AKTYWNY", "1") };
            // Defaults whose name also appears in inne are dropped and inne is appended, so passed
            // fields override defaults. For example, ("AKTYWNY", "0") yields ID, NAZWA,
            // NAZWA_PELNA, KATEGORIA, FIRMA_OBS, then AKTYWNY=0.
            return Pola(podstawowe.Where(p => !inne.Any(i => i.Item1 == p.Item1)).Concat(inne).ToArray());
        }

        /// <summary>Wstawia firmę z jedną osobą kontaktową (i odbiorcą GIODO) przez Kontakty_Insert; zwraca jej ID.</summary>
        private static int Wstaw(KPWebServices ws, string nazwa, string nazwisko, params (string, string)[] inne)
        {
            // An ID of "0" adds a new firm and contact. An empty second argument skips the
            // change-time check that rejects the write at 113.
            var wynik = ws.Kontakty_Insert(false, "", Firma("0", nazwa, inne),
                new[] { Pola(("ID", "0"), ("IMIE", "Jan"), ("NAZWISKO", nazwisko)) },
                new[] { Pola(("ID", "0"), ("NAZWA", "Biuro rachunkowe " + nazwa)) });
            Assert.True((bool)wynik.Tables["Kontakty.Insert"].Rows[0]["UDALO_SIE"]);
            return (int)wynik.Tables["Kontakty.Insert"].Rows[0]["ID"];
        }

        private object Wartosc(string sql, int id)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = sql;
                cp.AddParameter("@id", id);
                return cp.ExecuteScalar();
            }
        }

        private void Wykonaj(string sql)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = sql;
                cp.ExecuteNonQuery();
            }
        }

        [Fact]
        public void Insert_DodajeFirmeZOsobaIOdbiorca_AktualizacjaZmieniaDaneIZastepujeOsoby()
        {
            var ws = Admin();
            var wynik = ws.Kontakty_Insert(false, "", Firma("0", "K-Insert Sp. z o.o.", ("MIASTO", "Gdańsk")),
                new[] { Pola(("ID", "0"), ("IMIE", "Anna"), ("NAZWISKO", "Kowalska"), ("TELEFON", "501")) },
                new[] { Pola(("ID", "0"), ("NAZWA", "Biuro rachunkowe")) });

            var insert = wynik.Tables["Kontakty.Insert"].Rows[0];
            Assert.True((bool)insert["UDALO_SIE"]);
            int id = (int)insert["ID"];
            Assert.Equal(0, wynik.Tables["Sprawy.GetSprawy"].Rows.Count);
            Assert.Equal("Kowalska", wynik.Tables["Kontakty.GetKontaktyFirmy"].Rows.Cast<DataRow>().Single()["NAZWISKO"]);
            // NAZWA_PELNA was sent as null, so the stored full name being NAZWA shows the insert
            // fills it from the short name.
            Assert.Equal("K-Insert Sp. z o.o.", Wartosc("select nazwa_pelna from firmy where id = @id", id));
            // os_wpisujaca comes from the logged-in user KADM, not from the form.
            Assert.Equal("KADM", Wartosc("select os_wpisujaca from firmy where id = @id", id));
            Assert.Equal("Standardowy", Wartosc("select szablon_fak from firmy where id = @id", id));
            Assert.Equal(1, Wartosc("select count(*) from firmy_odbiorcy_giodo where id_firmy = @id", id));
            int idOsoby = (int)Wartosc("select id from kontakty_firmy where id_firmy = @id", id);

            // aktualizacja: nowe miasto, osoba zmieniona, druga dodana, odbiorca GIODO usunięty
            wynik = ws.Kontakty_Insert(false, "", Firma(id.ToString(), "K-Insert Sp. z o.o.", ("MIASTO", "Sopot")),
                new[]
                {
                    Pola(("ID", idOsoby.ToString()), ("IMIE", "Anna"), ("NAZWISKO", "Nowicka")),
                    Pola(("ID", "0"), ("IMIE", "Piotr"), ("NAZWISKO", "Zieliński"))
                },
                new string[0][][][]);

            // The same ID coming back means the firm was updated, not inserted again.
            Assert.True((bool)wynik.Tables["Kontakty.Insert"].Rows[0]["UDALO_SIE"]);
            Assert.Equal(id, wynik.Tables["Kontakty.Insert"].Rows[0]["ID"]);
            Assert.Equal(new[] { "Nowicka", "Zieliński" }, wynik.Tables["Kontakty.GetKontaktyFirmy"].Rows.Cast<DataRow>().Select(r => (string)r["NAZWISKO"]));
            Assert.Equal("Sopot", Wartosc("select miasto from firmy where id = @id", id));
            // The contact kept its row ID after the surname change, so existing contacts are
            // edited in place. The ID "0" entry is added, and an empty GIODO array removes the
            // stored recipient.
            Assert.Equal(idOsoby, Wartosc("select id from kontakty_firmy where id_firmy = @id and nazwisko = 'Nowicka'", id));
            Assert.Equal(0, Wartosc("select count(*) from firmy_odbiorcy_giodo where id_firmy = @id", id));

            // ID osoby z odstępem (jak z pola tekstowego) jest tylko wartością parametru, nie tekstem zapytania
            wynik = ws.Kontakty_Insert(false, "", Firma(id.ToString(), "K-Insert Sp. z o.o.", ("MIASTO", "Sopot")),
                new[] { Pola(("ID", " " + idOsoby), ("IMIE", "Anna"), ("NAZWISKO", "Nowak")) }, new string[0][][][]);
            Assert.True((bool)wynik.Tables["Kontakty.Insert"].Rows[0]["UDALO_SIE"]);
            // The padded ID still matched the existing contact instead of creating a new one.
            Assert.Equal(idOsoby, Wartosc("select id from kontakty_firmy where id_firmy = @id and nazwisko = 'Nowak'", id));

            // ktoś inny zmienia firmę po tym, jak ją pobraliśmy: zapis odrzucony z informacją kto
            string pobrano = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // KADN saves with an empty time string, so its change to Gdynia goes through unchecked
            // and becomes the latest change to the firm.
            Logowanie.Usluga(Logowanie.Zaloguj(baza, "KADN", ("PR_ADMIN", 1), ("PR_FIRMY", 2))).Kontakty_Insert(false, "",
                Firma(id.ToString(), "K-Insert Sp. z o.o.", ("MIASTO", "Gdynia")), new string[0][][][], new string[0][][][]);
            // pobrano is one minute before now, which is older than the KADN save above, so this
            // write must be refused and name KADN as the one who changed the firm.
            wynik = ws.Kontakty_Insert(false, pobrano, Firma(id.ToString(), "K-Insert Sp. z o.o.", ("MIASTO", "Rumia")), new string[0][][][], new string[0][][][]);
            Assert.False((bool)wynik.Tables["Kontakty.Insert"].Rows[0]["UDALO_SIE"]);
            Assert.Equal("KADN", wynik.Tables["Kontakty.Insert"].Rows[0]["KTO"]);
            Assert.Equal("Gdynia", Wartosc("select miasto from firmy where id = @id", id));
        }

        [Theory]
        [InlineData("NAZWA", "00000")]
        [InlineData("KATEGORIA", "00002")]
        [InlineData("FIRMA_OBS", "00003")]
        public void Insert_PustePoleWymagane_BOExceptionModyfikatoraIBrakZapisu(string pole, string kod)
        {
            var ws = Admin();
            var dane = Firma("0", "K-Pusta " + pole);
            // Only the value slot is cleared. The field is still sent, but empty.
            dane.Single(p => p[0][0] == pole)[1] = null;
            // The count is taken before the call, so the later comparison proves the rejected
            // insert left no firm behind even with other tests' rows present.
            object firm = Wartosc("select count(*) from firmy where id <> @id", 0);

            var ex = Assert.Throws<BOException>(() => ws.Kontakty_Insert(false, "", dane,
                new[] { Pola(("ID", "0"), ("NAZWISKO", "Pusty")) }, new string[0][][][]));

            Assert.Equal(kod, ex.Kod);
            Assert.Equal(firm, Wartosc("select count(*) from firmy where id <> @id", 0));
            // The contact sent with the invalid firm must not be stored either, so firm and
            // contacts are saved together or not at all.
            Assert.Equal(0, Wartosc("select count(*) from kontakty_firmy where nazwisko = 'Pusty' and id <> @id", 0));
        }

        [Fact]
        public void GetLista_FiltrujeSortujeIStronicuje()
        {
            // FILTRY 2: filtr listy zapisywany w SZUKAJ
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "KLIS", ("PR_ADMIN", 1), ("PR_FIRMY", 2), ("FILTRY", 2)));
            Wstaw(ws, "K-Lista Alfa", "Malinowski", ("MIASTO", "Warszawa"), ("NIP", "526-000-12-46"));
            int beta = Wstaw(ws, "K-Lista Beta", "Nowak", ("MIASTO", "Kraków"));

            // puste filtry klient wysyła jako ""
            DataSet Lista(int strona, int naStronie, bool rosnaco, string miasto = "", string osoba = "") =>
                ws.Kontakty_GetLista(0, strona, naStronie, "NAZWA_FIRMY", rosnaco, "k-lista", "", "", "", "", "", osoba, "",
                    miasto, "", "", "", "", "", "", false);

            // The lowercase "k-lista" matches both "K-Lista" names, just as "kraków" matches
            // Kraków below. The prefix also keeps other tests' firms out of the list.
            var malejaco = Lista(1, 10, false);
            Assert.Equal(new[] { "K-Lista Beta", "K-Lista Alfa" }, malejaco.Tables["GetLista"].Rows.Cast<DataRow>().Select(r => (string)r["NAZWA_FIRMY"]));
            // ILOSC is the total number of matches, not the rows on the current page.
            Assert.Equal(2, malejaco.Tables["ListaInfo"].Rows[0]["ILOSC"]);
            // Beta has no NIP, and the list returns "" for it rather than DBNull.
            Assert.Equal("", malejaco.Tables["GetLista"].Rows[0]["NIP"]);

            // With one row per page in ascending order, page 2 holds the second name, Beta.
            var strona2 = Lista(2, 1, true);
            Assert.Equal("K-Lista Beta", strona2.Tables["GetLista"].Rows.Cast<DataRow>().Single()["NAZWA_FIRMY"]);
            Assert.Equal(2, strona2.Tables["ListaInfo"].Rows[0]["STRONA"]);

            Assert.Equal(beta, Lista(1, 10, true, miasto: "kraków").Tables["GetLista"].Rows.Cast<DataRow>().Single()["ID"]);
            Assert.Equal(beta, Lista(1, 10, true, osoba: "Nowak").Tables["GetLista"].Rows.Cast<DataRow>().Single()["ID"]);
            // The last call filtered by the person "Nowak", and that filter is what is stored for
            // KLIS.
            Assert.Contains("<property name=\"Kontakt\" type=\"String\">Nowak</property>", (string)Wartosc("select kon from szukaj where symbol = 'KLIS' and 0 = @id", 0));
        }

        [Fact]
        public void GetDaneSzczegolowe_FormularzZOsobamiOdbiorcamiIWalidacja()
        {
            var ws = Admin();
            int id = Wstaw(ws, "K-Szczegoly", "Wiśniewski", ("NIP", "5260001246"), ("PESEL", "44051401458"), ("REGON", "123456789"),
                ("DATA_URODZENIA", "1944-05-14"));

            var dane = ws.Kontakty_GetDaneSzczegolowe(id);

            var firma = dane.Tables["Kontakty.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal("K-Szczegoly", firma["NAZWA"]);
            Assert.Equal(true, firma["CZY_EDYTOWALNY"]);
            // Dates are returned as text in the configured date mask, so the expected value uses
            // the same mask.
            Assert.Equal(new System.DateTime(1944, 5, 14).ToString(BOKonfiguracja.MaskaDaty()), firma["DATA_URODZENIA"]);
            Assert.Equal("Wiśniewski", dane.Tables["Kontakty.GetKontaktyFirmy"].Rows[0]["NAZWISKO"]);
            Assert.Equal("Biuro rachunkowe K-Szczegoly", dane.Tables["Kontakty.GetOdbiorcyGiodo"].Rows[0]["NAZWA"]);
            // The firm itself is left out of the list of other firms to pick.
            Assert.DoesNotContain(id, dane.Tables["Kontakty.GetFirmyBezDanegoId"].Rows.Cast<DataRow>().Select(r => r["ID"]));
            var walidacja = dane.Tables["Kontakty.Walidacja"].Rows[0];
            Assert.Equal(new object[] { true, true, false }, new[] { walidacja["NIP"], walidacja["PESEL"], walidacja["REGON"] });
        }

        [Fact]
        public void GetDaneFirmyKontaktyIPoczta_AdresKorespondencyjnyGdyWybrany()
        {
            var ws = Admin();
            int id = Wstaw(ws, "K-Poczta", "Lewandowski", ("ULICA", "Długa 1"), ("KOD", "00-001"), ("MIASTO", "Warszawa"),
                ("ADRES_KOR", "1"), ("ULICA_KOR", "Skrytka 5"), ("KOD_KOR", "80-001"), ("MIASTO_KOR", "Gdańsk"));

            var firmy = ws.Kontakty_GetDaneFirmy(id);
            Assert.Equal("Długa 1", firmy.Tables["Kontakty.GetDaneFirmy"].Rows[0]["ULICA"]);
            Assert.Equal("Lewandowski", firmy.Tables["Kontakty.GetKontaktyFirmy"].Rows[0]["NAZWISKO"]);
            Assert.Equal("Lewandowski", ws.Kontakty_Getkontakty_firmy(id).Rows[0]["NAZWISKO"]);
            var poczta = ws.Kontakty_GetDaneDoPoczty(id).Rows[0];
            // With ADRES_KOR set to "1", the mailing data comes from the _KOR fields, while the
            // main ULICA stays "Długa 1".
            Assert.Equal(new object[] { "Skrytka 5", "80-001", "Gdańsk" }, new[] { poczta["ULICA"], poczta["KOD"], poczta["MIASTO"] });
        }

        [Fact]
        public void GetDaneSzczegoloweReset_SlownikiNowegoKontaktu()
        {
            var dane = Admin().Kontakty_GetDaneSzczegoloweReset(0);

            Assert.Equal("Kancelaria", dane.Tables["Kontakty.GetKancelarie"].Rows[0]["NAZWA"]);
            Assert.Contains("Klient", dane.Tables["Kontakty.GetKategorie"].Rows.Cast<DataRow>().Select(r => r["NAZWA"]));
            // Unlike the direct call at 281, which starts with an empty DBNull row, the reset
            // form's list has no DBNull ID.
            Assert.DoesNotContain(System.DBNull.Value, dane.Tables["Kontakty.GetFirmyBezDanegoId"].Rows.Cast<DataRow>().Select(r => r["ID"]));
        }

        [Fact]
        public void Delete_UsuwaFirmeBezZaleznosci_FirmaZeSprawaZostajeZKomunikatem()
        {
            var ws = Admin();
            int wolna = Wstaw(ws, "K-Usun Wolna", "Kamiński");
            int zeSprawa = Wstaw(ws, "K-Usun Ze Sprawa", "Dąbrowski");
            Wykonaj("insert into sprawy (id, id_firmy, nazwa, kategoria, zakonczona, rozlicz_ostat) values (gen_id(gen_sprawy, 1), "
                + zeSprawa + ", 'Sprawa K', 'Ogólna', 0, 0)");

            // Both firms go in one call. The one blocked by a case does not stop the other from
            // being deleted.
            var wynik = ws.Kontakty_Delete(new[] { wolna, zeSprawa }).Rows[0];

            Assert.Equal(0, wynik["BLAD_PRAWA"]);
            Assert.Equal(1, wynik["BLAD_ZALEZNOSCI"]);
            Assert.Contains("Firma K-Usun Ze Sprawa posiada powiązane sprawy.", (string)wynik["KOMUNIKAT"]);
            Assert.Equal(0, Wartosc("select count(*) from firmy where id = @id", wolna));
            // The deleted firm's contacts are removed with it.
            Assert.Equal(0, Wartosc("select count(*) from kontakty_firmy where id_firmy = @id", wolna));
            Assert.Equal(1, Wartosc("select count(*) from firmy where id = @id", zeSprawa));

            // bez prawa edycji: nic nie usunięte, zgłoszony błąd prawa
            var czytelnik = Logowanie.Usluga(Logowanie.Zaloguj(baza, "KCZYT", ("PR_FIRMY", 1)));
            // PR_FIRMY at level 1 is not enough to delete.
            Assert.Equal(1, czytelnik.Kontakty_Delete(new[] { zeSprawa }).Rows[0]["BLAD_PRAWA"]);
            Assert.Equal(1, Wartosc("select count(*) from firmy where id = @id", zeSprawa));
        }

        [Fact]
        public void GetPrawo_ZeroBezPrawaDoFirmy_IFirmaSieNieOtwiera()
        {
            var admin = Admin();
            int id = Wstaw(admin, "K-Prawa", "Wójcik");
            Assert.Equal(2, admin.Kontakty_GetPrawo(id));

            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "KBEZ", ("PR_FIRMY", 2)));
            // PR_FIRMY 2 without admin rights gives 0 for a firm with no row in prawa_firmy_os.
            Assert.Equal(0, ws.Kontakty_GetPrawo(id));
            Assert.Equal("00010", Assert.Throws<BOException>(() => ws.Kontakty_GetDaneSzczegolowe(id)).Kod);

            // One per-firm row with prawo 1 raises GetPrawo to 1.
            Wykonaj("insert into prawa_firmy_os (id_firmy, osoba, prawo) values (" + id + ", 'KBEZ', 1)");
            Assert.Equal(1, ws.Kontakty_GetPrawo(id));
        }

        [Fact]
        public void GetSzukaj_SlownikiFormularzaWyszukiwania()
        {
            var ws = Admin();
            Wstaw(ws, "K-Szukaj", "Kozłowski", ("MIASTO", "Łódź"), ("KRAJ", "Polska"));

            var dane = ws.Kontakty_GetSzukaj();

            Assert.Contains("Łódź", dane.Tables["Kontakty.GetMiasta"].Rows.Cast<DataRow>().Select(r => r["NAZWA"]));
            Assert.Contains("Polska", dane.Tables["Kontakty.GetKraje"].Rows.Cast<DataRow>().Select(r => r["NAZWA"]));
            Assert.Contains("Kozłowski", dane.Tables["Kontakty.GetWszystkieKontaktyFirm"].Rows.Cast<DataRow>().Select(r => r["NAZWISKO"]));
            Assert.Contains("K-Szukaj", dane.Tables["Kontakty.GetFirmy"].Rows.Cast<DataRow>().Select(r => r["NAZWA"]));
        }

        [Fact]
        public void ListyWyboru_FirmyWedlugPrawSprawIAktywnosci()
        {
            var admin = Admin();
            int zeSprawa = Wstaw(admin, "K-Wybor Ze Sprawa", "Jankowski");
            int nieaktywna = Wstaw(admin, "K-Wybor Nieaktywna", "Mazur", ("AKTYWNY", "0"));
            Wykonaj("insert into sprawy (id, id_firmy, nazwa, kategoria, zakonczona, rozlicz_ostat) values (gen_id(gen_sprawy, 1), "
                + zeSprawa + ", 'Sprawa W', 'Ogólna', 0, 0)");
            // This firm with a special name already exists in the database and must never be
            // offered in GetFirmy.
            int nieprzypisana = (int)Wartosc("select id from firmy where nazwa = '!@nieprzypisany@!' and id <> @id", 0);

            var firmy = admin.Kontakty_GetFirmy().Rows.Cast<DataRow>().Select(r => (int)r["ID"]).ToList();
            Assert.Contains(zeSprawa, firmy);
            Assert.DoesNotContain(nieaktywna, firmy);
            Assert.DoesNotContain(nieprzypisana, firmy);
            // The result is narrowed to the two test firms because the shared database holds
            // others. The inactive firm has no case.
            Assert.Equal(new[] { zeSprawa }, admin.Kontakty_GetFirmyZeSprawami().Rows.Cast<DataRow>().Select(r => (int)r["ID"])
                .Where(i => i == zeSprawa || i == nieaktywna));

            var bezId = admin.Kontakty_GetFirmyBezDanegoId(zeSprawa).Rows.Cast<DataRow>().ToList();
            // The first row is the empty choice. Inactive firms are listed here, unlike in
            // GetFirmy.
            Assert.Equal(System.DBNull.Value, bezId[0]["ID"]);
            Assert.DoesNotContain(zeSprawa, bezId.Skip(1).Select(r => (int)r["ID"]));
            Assert.Contains(nieaktywna, bezId.Skip(1).Select(r => (int)r["ID"]));

            // pracownik bez praw administratora widzi tylko firmy, do których ma prawo
            var ws = Logowanie.Usluga(Logowanie.Zaloguj(baza, "KWYB", ("PR_FIRMY", 1)));
            Wykonaj("insert into prawa_firmy_os (id_firmy, osoba, prawo) values (" + zeSprawa + ", 'KWYB', 1)");
            // Only firms with a per-firm right row are listed for a non-admin user.
            Assert.Equal(new[] { zeSprawa }, ws.Kontakty_GetFirmy().Rows.Cast<DataRow>().Select(r => (int)r["ID"]));

            Assert.Equal("Kancelaria", admin.Kontakty_GetKancelarie().Rows[0]["NAZWA"]);
            Assert.Equal(new[] { "Klient", "Sąd" }, admin.Kontakty_GetKategorie().Rows.Cast<DataRow>().Select(r => (string)r["NAZWA"]));
            Assert.Equal(System.DBNull.Value, admin.Kontakty_GetDaneKategorii(0, "Klient").Tables["Kontakty.GetSzablon"].Rows[0]["SZABLON"]);
        }

        [Fact]
        public void ListyWyboruInnychModulow_FirmyZNiezakonczonymiSprawamiPlusBiblioteka()
        {
            var admin = Logowanie.Usluga(Logowanie.Zaloguj(baza, "KDOK", ("PR_ADMIN", 1), ("PR_FIRMY", 2), ("PR_DOKUMENTY", 2)));
            int otwarta = Wstaw(admin, "K-Dok Otwarta", "Pawlak");
            int zakonczona = Wstaw(admin, "K-Dok Zakonczona", "Michalski");
            Wykonaj("insert into sprawy (id, id_firmy, nazwa, kategoria, zakonczona, rozlicz_ostat) values (gen_id(gen_sprawy, 1), "
                + otwarta + ", 'Sprawa O', 'Ogólna', 0, 0)");
            Wykonaj("insert into sprawy (id, id_firmy, nazwa, kategoria, zakonczona, rozlicz_ostat) values (gen_id(gen_sprawy, 1), "
                + zakonczona + ", 'Sprawa Z', 'Ogólna', 1, 0)");

            // The firm passed as the second argument is the one marked DOMYSLNA.
            var lista = admin.Dokumenty_GetDaneSzczegoloweReset(0, otwarta, 0, 0, 0, 0).Tables["Kontakty.GetFirmy"].Rows.Cast<DataRow>().ToList();

            // Biblioteka comes before all firms.
            Assert.Equal("Biblioteka", lista[0]["NAZWA"]);
            Assert.Contains(otwarta, lista.Select(r => (int)r["ID"]));
            // Only firms with an unfinished case are offered.
            Assert.DoesNotContain(zakonczona, lista.Select(r => (int)r["ID"]));
            Assert.Equal(true, lista.Single(r => (int)r["ID"] == otwarta)["DOMYSLNA"]);
        }

        [Fact]
        public void GetKonfiguracja_PolaWymaganeFormularza()
        {
            var konfiguracja = Admin().Kontakty_GetKonfiguracja();

            Assert.Equal("Kontakty.GetKonfiguracja", konfiguracja.TableName);
            // These are the same three fields whose empty value gives the codes tested at 119.
            Assert.Equal(new[] { "NAZWA", "KATEGORIA", "FIRMA_OBS" },
                konfiguracja.Rows.Cast<DataRow>().Where(r => (bool)r["OBOWIAZKOWE"]).Select(r => (string)r["NAZWA"]));
            // TYP holds the .NET type name.
            Assert.Equal("System.DateTime", konfiguracja.Rows.Cast<DataRow>().Single(r => (string)r["NAZWA"] == "DATA_URODZENIA")["TYP"]);
        }

        [Theory]
        [InlineData("NIP", "526-000-12-46", true)]
        [InlineData("NIP", "5260001245", false)]
        [InlineData("REGON", "123456785", true)]
        [InlineData("REGON", "12345678512347", true)]
        [InlineData("REGON", "123456789", false)]
        [InlineData("PESEL", "44051401458", true)]
        [InlineData("PESEL", "44051401459", false)]
        [InlineData("PESEL", "4405140145", false)]
        public void IsNipRegonPesel_SprawdzaCyfreKontrolna(string rodzaj, string numer, bool poprawny)
        {
            var ws = Admin();
            // Any rodzaj other than NIP or REGON is checked as PESEL. REGON accepts both the 9-
            // and 14-digit forms.
            bool wynik = rodzaj == "NIP" ? ws.Kontakty_IsNip(numer) : rodzaj == "REGON" ? ws.Kontakty_IsRegon(numer) : ws.Kontakty_IsPesel(numer);
            Assert.Equal(poprawny, wynik);
        }
    }
}
