/*
 * Exercises the document operations of KPWebServices against the shared test database and a real
 * folder on disk: inserting and updating rows, listing, details, copies, downloads, rights,
 * deletion and folder browsing. A static field builds an empty folder tree from the fileRoots
 * setting when the class is first used. Helper methods then insert firms, cases and rights with
 * direct SQL before each test calls the service as a logged-in user. Files are written straight
 * into that folder to stand for files saved through a share. Download tests read the path the
 * service leaves in an HTTP context's Items, and each test uses its own login and case names in
 * the shared database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>
    /// Dokumenty na dysku (WSDokumenty). fileRoots i mappedDiskDictionary daje App.config testów:
    /// alias "dok" i dysk "Z:" to folder względny, który test tworzy pusty w katalogu roboczym.
    /// </summary>
    [Collection("Baza")]
    public class DokumentyTests
    {
        /// <summary>
        /// Database fixture shared by the "Baza" collection; only its ConnectionString is used
        /// here.
        /// </summary>
        private readonly BazaTestowa baza;
        /// <summary>
        /// Static initialisation runs once, before the first test touches the class, so every test
        /// shares one folder tree that starts empty on each run.
        /// </summary>
        private static readonly string katalog = przygotujKatalog();

        public DokumentyTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        private static string przygotujKatalog()
        {
            // The setting is split on '=' and the part after the first one is taken: a value of
            // the form alias=folder yields the folder, resolved against the working directory. A
            // value without '=' throws here.
            var k = Path.GetFullPath(ConfigurationManager.AppSettings["fileRoots"].Split('=')[1]);
            // Recursive delete clears files left by an earlier run, which would otherwise trip the
            // existing-file checks on insert.
            if (Directory.Exists(k))
                Directory.Delete(k, true);
            // Creates umowy and umowy/2024 in one call; the folder-browsing test expects 2024 to
            // be the only child of umowy.
            Directory.CreateDirectory(Path.Combine(k, "umowy", "2024"));
            return k;
        }

        /// <summary>
        /// Each call opens its own ConnectionProvider, adds the named parameters and returns the
        /// first column of the first row, such as the id from an insert ... returning id. Results
        /// are boxed, so assertions against int literals need the column to come back as Int32.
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

        /// <summary>Stan po Common_Loguj, z wpisem sesji (Sesje[login]) jak go zostawia logowanie.</summary>
        private StanSesji zaloguj(string login, params (string kolumna, object wartosc)[] kolumny) => Logowanie.ZalogujZWpisemSesji(baza, login, kolumny);

        /// <summary>
        /// Admin with level 2 on firms, cases and documents; in these tests 2 acts as the edit
        /// right and 1 as read-only.
        /// </summary>
        private StanSesji admin(string login) => zaloguj(login, ("PR_ADMIN", 1), ("PR_FIRMY", 2), ("PR_SPRAWY", 2), ("PR_DOKUMENTY", 2));

        /// <summary>
        /// Inserts a firm and one case under it, both named after the argument, with ids from the
        /// Firebird generators, and returns both ids.
        /// </summary>
        private (int firma, int sprawa) sprawa(string nazwa)
        {
            int f = (int)sql("insert into firmy (id, nazwa, firma_obs) values (gen_id(gen_firmy, 1), @n, 1) returning id", ("@n", nazwa));
            int s = (int)sql("insert into sprawy (id, id_firmy, nazwa) values (gen_id(gen_sprawy, 1), @f, @n) returning id", ("@f", f), ("@n", nazwa));
            return (f, s);
        }

        /// <summary>
        /// Firebird UPDATE OR INSERT replaces the row with the same key, so granting a second right
        /// to the same document and login does not add a row.
        /// </summary>
        private void prawo(int idDokumentu, string login, int prawo) =>
            sql("update or insert into prawa_dokumenty_os (id_dokumentu, osoba, prawo) values (@d, @o, @p)", ("@d", idDokumentu), ("@o", login), ("@p", prawo));

        /// <summary>
        /// Grants level 2 on a case, which the details, reset and case-list tests need to see the
        /// case.
        /// </summary>
        private void prawoSprawy(int idSprawy, string login) =>
            sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@s, @o, 2)", ("@s", idSprawy), ("@o", login));

        /// <summary>
        /// Builds the form-field shape the service takes: one entry per field with three
        /// single-element arrays for name, value and type name. For example dane(("ID", "0")) gives
        /// [[["ID"], ["0"], ["System.String"]]].
        /// </summary>
        private static string[][][] dane(params (string pole, string wartosc)[] pola) =>
            pola.Select(p => new[] { new[] { p.pole }, new[] { p.wartosc }, new[] { "System.String" } }).ToArray();

        /// <summary>Dokumenty_Insert jak z formularza klienta: plik (TYP 0) w folderze podanym ścieżką web.</summary>
        private static DataTable wstaw(KPWebServices ws, int idSprawy, string nazwa, string lokalizacja = "/dok/umowy/", bool kopiuj = false, string id = "0", string uwagi = "") =>
            ws.Dokumenty_Insert(false, "", dane(("ID", id), ("ID_SPRAWY", idSprawy.ToString()), ("RODZAJ", "Umowa"), ("NAZWA", nazwa),
                ("LOKALIZACJA", lokalizacja), ("TYP", "0"), ("UWAGI", uwagi)),
                kopiuj, new List<int>(), new List<int>(), new List<int>(), new List<int>(), null, null, null);

        /// <summary>Nowy dokument przez usługę, potem plik zapisany w jego folderze (jak przez udział sieciowy).</summary>
        private int dokumentZPlikiem(KPWebServices ws, int idSprawy, string nazwa, string tresc)
        {
            // The generated id comes from the first row of the Dokumenty.Insert result.
            int id = (int)wstaw(ws, idSprawy, nazwa).Rows[0]["ID"];
            // The file is written only after the insert, because an existing file at the target
            // makes the insert fail with 50019.
            File.WriteAllText(Path.Combine(katalog, "umowy", nazwa), tresc);
            return id;
        }

        /// <summary>
        /// Usługa z kontekstem żądania HTTP, w którym Dokumenty_GetPlik zostawia ścieżkę pliku (WebService zapamiętuje
        /// kontekst przy pierwszym użyciu). W czasie wywołań HttpContext.Current jest pusty, bo z nim konfiguracja
        /// szukałaby Web.config żądania.
        /// </summary>
        private static KPWebServices uslugaZadania(StanSesji stan, out HttpContext kontekst)
        {
            // Request for the service URL with empty file name and query string; the response
            // writes into a throwaway StringWriter.
            kontekst = new HttpContext(new HttpRequest("", "http://localhost/DmsWS.asmx", ""), new HttpResponse(new StringWriter()));
            var ws = Logowanie.Usluga(stan);
            // The context is current only while ws.Context is read for the first time, so the
            // service captures it; Assert.Same confirms that.
            HttpContext.Current = kontekst;
            Assert.Same(kontekst, ws.Context);
            HttpContext.Current = null;
            return ws;
        }

        /// <summary>
        /// Copies the rows into an array so LINQ and indexing work on them.
        /// </summary>
        private static DataRow[] wiersze(DataTable t) => t.Rows.Cast<DataRow>().ToArray();

        [Fact]
        public void Insert_NowyWFolderzeAliasu_ZapisujeSciezkeDyskuMapowanego_UpdateNieZmieniaLokalizacji()
        {
            var stan = admin("DINS");
            var ws = Logowanie.Usluga(stan);
            var (_, s) = sprawa("D Insert");

            // The web path under alias "dok" must be stored with the mapped disk "Z:" in its
            // place.
            var wynik = wstaw(ws, s, "pozew.txt", "/dok/umowy/2024/");
            Assert.Equal("Dokumenty.Insert", wynik.TableName);
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            int id = (int)wynik.Rows[0]["ID"];
            Assert.Equal("Z:/umowy/2024/", sql("select lokalizacja from dokumenty where id = @id", ("@id", id)));
            Assert.Equal("DINS", sql("select os_wprowadzajaca from dokumenty where id = @id", ("@id", id)));
            Assert.Equal(1, sql("select www_udost from dokumenty where id = @id", ("@id", id)));
            // Serial number of the form nr/MM/rrrr: digits, two digits, four digits.
            Assert.Matches(@"^\d+/\d\d/\d{4}$", (string)sql("select numer_porzadkowy from dokumenty where id = @id", ("@id", id)));

            // Update of the same id with another location and new remarks: the remarks change but
            // the stored location stays.
            Assert.True((bool)wstaw(ws, s, "pozew.txt", "/dok/", id: id.ToString(), uwagi: "poprawione").Rows[0]["UDALO_SIE"]);
            Assert.Equal("poprawione", sql("select uwagi from dokumenty where id = @id", ("@id", id)));
            Assert.Equal("Z:/umowy/2024/", sql("select lokalizacja from dokumenty where id = @id", ("@id", id)));
        }

        [Fact]
        public void Insert_PozaFileRootsNaIstniejacyPlikZSzablonu_OdrzuconyBezWiersza_FolderSpozaAliasu50013()
        {
            var ws = Logowanie.Usluga(admin("DZLE"));
            var (_, s) = sprawa("D Zle");
            // A file already in the default folder makes the second insert below hit the
            // existing-file check.
            File.WriteAllText(Path.Combine(katalog, "umowy", "jest.txt"), "x");

            // Location outside every alias.
            Assert.Equal("50020", Assert.Throws<BOException>(() => wstaw(ws, s, "a.txt", "/inny/")).Kod);
            Assert.Equal("50019", Assert.Throws<BOException>(() => wstaw(ws, s, "jest.txt")).Kod);
            // dokument z szablonu robi serwer COM KPCom.KPDms, którego pod Mono nie ma
            var zSzablonu = dane(("ID", "0"), ("ID_SPRAWY", s.ToString()), ("RODZAJ", "Pismo"), ("NAZWA", "pozew"), ("LOKALIZACJA", "/dok/"), ("TYP", "-1"), ("SZABLON", "Pozew"));
            // TYP -1 with SZABLON asks for a document from a template.
            Assert.Equal("50048", Assert.Throws<BOException>(() => ws.Dokumenty_Insert(false, "", zSzablonu, false,
                new List<int>(), new List<int>(), new List<int>(), new List<int>(), null, null, null)).Kod);
            // None of the three rejected inserts may leave a row behind.
            Assert.Equal(0, sql("select count(*) from dokumenty where id_sprawy = @s", ("@s", s)));
            // Browsing a path with no alias fails with the code in the test name.
            Assert.Equal("50013", Assert.Throws<BOException>(() => ws.Dokumenty_GetPodrzedne("/inny/")).Kod);
        }

        [Fact]
        public void GetLista_DokumentZPlikiemWFolderze_FiltrPlikuIDrzewko()
        {
            var ws = Logowanie.Usluga(admin("DLIS"));
            var (f, s) = sprawa("D Lista");
            int id = dokumentZPlikiem(ws, s, "lista1.txt", "abc");
            wstaw(ws, s, "lista2.txt");

            // The expected order of the two rows follows the NAZWA sort argument.
            var ds = ws.Dokumenty_GetLista(0, new[] { f }, new int[0], 1, 10, "NAZWA", true, null, null, 0, 0, null, null, null, null, null, null, -1, true);
            var lista = wiersze(ds.Tables["GetLista"]);
            Assert.Equal(new[] { "lista1.txt", "lista2.txt" }, lista.Select(r => (string)r["NAZWA"]));
            Assert.Equal(id, lista[0]["ID"]);
            Assert.Equal("D Lista", lista[0]["NAZWA_SPRAWY"]);
            // The list reports the location as the fileRoots folder path, not as the alias or the
            // disk.
            Assert.Equal("dokumenty_testowe/umowy/", lista[0]["LOKALIZACJA"]);
            // Only lista1.txt has a file on disk, so only it can be copied.
            Assert.True((bool)lista[0]["MOZNA_KOPIOWAC"]);
            Assert.False((bool)lista[1]["MOZNA_KOPIOWAC"]);
            Assert.Contains(wiersze(ds.Tables["GetDrzewkoSprawy"]), r => (int)r["ID_SPRAWY"] == s);

            // The uppercase filter text still matches lista2.txt and excludes lista1.txt.
            ds = ws.Dokumenty_GetLista(0, new[] { f }, new int[0], 1, 10, "NAZWA", true, null, null, 0, 0, null, null, "LISTA2", null, null, null, -1, false);
            Assert.Equal(new[] { "lista2.txt" }, wiersze(ds.Tables["GetLista"]).Select(r => (string)r["NAZWA"]));

            // zakres numerów porządkowych (nr z nr/MM/rrrr) liczbowo
            int nr(string nazwa) => (int)sql("select sort_nr from dokumenty where id_sprawy = @s and nazwa = @n", ("@s", s), ("@n", nazwa));
            // Range from the sort number of lista1 to that of lista2 includes both ends, so both
            // rows come back.
            ds = ws.Dokumenty_GetLista(0, new[] { f }, new int[0], 1, 10, "NAZWA", true, null, null, nr("lista1.txt"), nr("lista2.txt"), null, null, null, null, null, null, -1, true);
            Assert.Equal(new[] { "lista1.txt", "lista2.txt" }, wiersze(ds.Tables["GetLista"]).Select(r => (string)r["NAZWA"]));
        }

        [Fact]
        public void GetDokumentyIWybor_DokumentySprawyZPrawemOdczytu_PrawoGrupyDokumentow()
        {
            var ws = Logowanie.Usluga(admin("DSPA"));
            var (_, s) = sprawa("D Sprawy");
            int b = dokumentZPlikiem(ws, s, "b.txt", "b");
            int a = (int)wstaw(ws, s, "a.txt").Rows[0]["ID"];
            // dokumenty wszystkich (PR_DOK_GRUPY 0), czynności tylko własne (PR_CZYN_GRUPY 2): zawęża tylko prawo dokumentów
            var czytelnik = Logowanie.Usluga(zaloguj("DCZYT", ("PR_DOKUMENTY", 1), ("PR_DOK_GRUPY", 0), ("PR_CZYN_GRUPY", 2)));
            // With no right on any document of the case, the service returns null rather than an
            // empty table.
            Assert.Null(czytelnik.Dokumenty_GetDokumenty(s));

            prawo(b, "DCZYT", 1);
            var dok = czytelnik.Dokumenty_GetDokumenty(s);
            Assert.Equal("Dokumenty.GetDokumentySprawy", dok.TableName);
            Assert.Equal(b, wiersze(dok).Single()["ID"]);
            // Details join the file name with the stored disk path.
            Assert.Equal("b.txt (Z:/umowy/)", dok.Rows[0]["SZCZEGOLY"]);
            Assert.True((bool)dok.Rows[0]["CZY_ZAUFANA_LOKALIZACJA"]);

            prawo(a, "DCZYT", 1);
            var wybor = czytelnik.Dokumenty_GetDokumentyWybor(s);
            Assert.Equal("Dokumenty.GetDokumentyWybor", wybor.TableName);
            // a.txt comes first although b.txt was inserted first and has the lower id.
            Assert.Equal(new[] { a, b }, wiersze(wybor).Select(r => (int)r["ID"]));
        }

        [Fact]
        public void GetDaneSzczegolowe_SciezkaWebZaufanaIPlikJest()
        {
            var ws = Logowanie.Usluga(admin("DSZC"));
            var (f, s) = sprawa("D Szczegoly");
            // Case right lets the details list the case and mark it as the default.
            prawoSprawy(s, "DSZC");
            int id = dokumentZPlikiem(ws, s, "szczegoly.txt", "abc");

            var ds = ws.Dokumenty_GetDaneSzczegolowe(id, false);
            var dok = ds.Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0];
            // Stored as Z:/umowy/, the location comes back translated to the web path.
            Assert.Equal("/dok/umowy/", dok["LOKALIZACJA"]);
            Assert.True((bool)dok["ZAUFANA_LOKALIZACJA"]);
            Assert.True((bool)dok["CZY_EDYTOWALNY"]);
            Assert.Equal(f, dok["ID_FIRMY"]);
            Assert.Equal(id, dok["ID"]);
            // JEST_PLIK is true because dokumentZPlikiem wrote the file.
            Assert.True((bool)ds.Tables["Dokumenty.Addons"].Rows[0]["JEST_PLIK"]);
            Assert.Contains(wiersze(ds.Tables["Dokumenty.GetSprawy"]), r => (int)r["ID"] == s && (bool)r["DOMYSLNA"]);
        }

        [Fact]
        public void Kopia_OtwartaJakoKopiaIZapisana_DrugiPlikTejSamejTresci()
        {
            var stan = admin("DKOP");
            var ws = Logowanie.Usluga(stan);
            var (_, s) = sprawa("D Kopia");
            int id = dokumentZPlikiem(ws, s, "wzor.txt", "tresc wzoru");
            prawo(id, "DKOP", 2);

            // Opening with the copy flag returns ID 0 and the caller's session id, so the next
            // save creates a new row.
            var dok = ws.Dokumenty_GetDaneSzczegolowe(id, true).Tables["Dokumenty.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal(0, dok["ID"]);
            Assert.Equal(stan.SessionID(), dok["SESSION_ID"]);

            // Saved without an extension; the assertions below show the new file and row named
            // kopia.txt with the source's content.
            var wynik = wstaw(ws, s, "kopia", "/dok/umowy/2024/", kopiuj: true);
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            int nowy = (int)wynik.Rows[0]["ID"];
            Assert.Equal("tresc wzoru", File.ReadAllText(Path.Combine(katalog, "umowy", "2024", "kopia.txt")));
            Assert.Equal("kopia.txt", sql("select nazwa from dokumenty where id = @id", ("@id", nowy)));
            Assert.Equal(1, sql("select czy_zapis from dokumenty_modyfikacje where id_dokumentu = @id and osoba = 'DKOP'", ("@id", nowy)));
            // No temporary file named after the session remains after the copy.
            Assert.False(File.Exists(BOKonfiguracja.TempDirectory() + stan.SessionID()));
        }

        [Fact]
        public void KopiaZapisanaNaIstniejacy_PoPobraniuZastepujePlik_PlikZmienionyPozaKPWebOdmowa()
        {
            var stan = admin("DNAD");
            // Needs the captured HTTP context because Dokumenty_GetPlik is called.
            var ws = uslugaZadania(stan, out _);
            var (_, s) = sprawa("D Nadpisz");
            int cel = dokumentZPlikiem(ws, s, "cel.txt", "stara");
            int zrodlo = dokumentZPlikiem(ws, s, "zrodlo.txt", "nowa");
            prawo(cel, "DNAD", 2);
            prawo(zrodlo, "DNAD", 2);
            // Downloading cel first is the step the test name says lets a later copy replace its
            // file.
            ws.Dokumenty_GetPlik(cel);

            // Open zrodlo as a copy, then save it under cel's id so cel's file takes zrodlo's
            // content.
            ws.Dokumenty_GetDaneSzczegolowe(zrodlo, true);
            Assert.True((bool)wstaw(ws, s, "cel.txt", "/dok/umowy/", kopiuj: true, id: cel.ToString()).Rows[0]["UDALO_SIE"]);
            var plik = Path.Combine(katalog, "umowy", "cel.txt");
            Assert.Equal("nowa", File.ReadAllText(plik));
            Assert.Equal(1, sql("select czy_zapis from dokumenty_modyfikacje where id_dokumentu = @id", ("@id", cel)));

            // Moving the write time an hour ahead makes the file look changed after the download.
            File.SetLastWriteTime(plik, DateTime.Now.AddHours(1));
            ws.Dokumenty_GetDaneSzczegolowe(cel, true);
            // The refusal returns a result row instead of throwing, with the message in KTO.
            var odmowa = wstaw(ws, s, "cel.txt", "/dok/umowy/", kopiuj: true, id: cel.ToString(), uwagi: "druga");
            Assert.False((bool)odmowa.Rows[0]["UDALO_SIE"]);
            Assert.Equal("Plik został zmieniony poza KPWeb.", odmowa.Rows[0]["KTO"]);
            // The refused save leaves remarks empty instead of setting them to "druga".
            Assert.Equal("", sql("select uwagi from dokumenty where id = @id", ("@id", cel)));
        }

        [Fact]
        public void GetDaneSzczegoloweReset_FormularzNowegoDokumentu_BezPrawaEdycji50040()
        {
            var ws = Logowanie.Usluga(admin("DRES"));
            var (f, s) = sprawa("D Reset");
            prawoSprawy(s, "DRES");

            // Form data for a new document of firm f with no case, task or other source.
            var ds = ws.Dokumenty_GetDaneSzczegoloweReset(0, f, 0, 0, 0, 0);
            var reset = ds.Tables["Dokumenty.GetReset"].Rows[0];
            Assert.Equal("Plik", reset["TYP_NAZWA"]);
            // A new document gets the same entry and receipt date.
            Assert.Equal(reset["DATA_WPROWADZENIA"], reset["DATA_WPLYWU"]);
            Assert.Contains(wiersze(ds.Tables["Kontakty.GetFirmy"]), r => (int)r["ID"] == f);
            Assert.Equal(s, ds.Tables["Dokumenty.GetSprawy"].Rows[0]["ID"]);
            Assert.Contains(wiersze(ds.Tables["Dokumenty.GetRodzaje"]), r => (string)r["NAZWA"] == "Umowa");

            // z zadania zapisanego bez czasu
            int z = (int)ws.Zadania_Insert(false, "", dane(("ID", "0"), ("ID_SPRAWY", s.ToString()), ("OPIS", "pozew"), ("KATEGORIA", "Inne"), ("OS_WYKONUJACA", "DRES"),
                ("OS_ZLECAJACA", "DRES"), ("DATA_WPROWADZENIA", "2024-04-01"), ("DATA_DO", "2024-04-10"), ("PRYWATNY", "0"), ("CZAS", "")),
                new List<int>(), new List<int>(), new List<int>(), new List<int>()).Tables[0].Rows[0]["ID"];
            // A task saved with an empty CZAS gives a CZAS of 0.0 in the reset data.
            Assert.Equal(0.0, ws.Dokumenty_GetDaneSzczegoloweReset(0, f, 0, 0, 0, z).Tables["Dokumenty.GetZadania"].Rows[0]["CZAS"]);

            // Read-only document right, so the new-document form is refused.
            var bezEdycji = Logowanie.Usluga(zaloguj("DRES1", ("PR_DOKUMENTY", 1)));
            Assert.Equal("50040", Assert.Throws<BOException>(() => bezEdycji.Dokumenty_GetDaneSzczegoloweReset(0, f, 0, 0, 0, 0)).Kod);
        }

        [Fact]
        public void GetPlik_SciezkaWHandoffIPobranieZapisane_BezPlikuNaSerwerze50028()
        {
            var stan = admin("DPOB");
            var (_, s) = sprawa("D Pobierz");
            // Separate service instances are enough for setup; only the download needs the
            // captured context.
            int id = dokumentZPlikiem(Logowanie.Usluga(stan), s, "pobierz.txt", "zawartosc pliku");
            int bezPliku = (int)wstaw(Logowanie.Usluga(stan), s, "brak.txt").Rows[0]["ID"];
            prawo(id, "DPOB", 2);
            prawo(bezPliku, "DPOB", 2);

            var ws = uslugaZadania(stan, out var kontekst);
            ws.Dokumenty_GetPlik(id);
            // The service puts the file path in Items["wyslijPlik"]; reading it proves the path
            // points at the document's file.
            Assert.Equal("zawartosc pliku", File.ReadAllText((string)kontekst.Items["wyslijPlik"]));
            // A download logs a modification row with czy_zapis 0.
            Assert.Equal(0, sql("select czy_zapis from dokumenty_modyfikacje where id_dokumentu = @id and osoba = 'DPOB'", ("@id", id)));
            // Row exists but no file was written for it.
            Assert.Equal("50028", Assert.Throws<BOException>(() => ws.Dokumenty_GetPlik(bezPliku)).Kod);

            // Same document level but no right on this document.
            var obcy = uslugaZadania(zaloguj("DPOB1", ("PR_DOKUMENTY", 2)), out var kontekstObcego);
            Assert.Equal("50039", Assert.Throws<BOException>(() => obcy.Dokumenty_GetPlik(id)).Kod);
            // A refused download leaves no path in the context.
            Assert.False(kontekstObcego.Items.Contains("wyslijPlik"));
        }

        [Fact]
        public void Prawa_AdminEdytuje_CzytelnikCzyta_BezPrawaGetPrawo0IOtwarcie50039()
        {
            var ws = Logowanie.Usluga(admin("DPRA"));
            var (_, s) = sprawa("D Prawa");
            int id = (int)wstaw(ws, s, "prawa.txt").Rows[0]["ID"];
            // The creator with admin rights gets level 2 on the new document.
            Assert.Equal(2, ws.Dokumenty_GetPrawo(id));

            var inny = Logowanie.Usluga(zaloguj("DPRA1", ("PR_DOKUMENTY", 2)));
            // Without a right on the document the level is 0 and opening the details fails.
            Assert.Equal(0, inny.Dokumenty_GetPrawo(id));
            Assert.Equal("50039", Assert.Throws<BOException>(() => inny.Dokumenty_GetDaneSzczegolowe(id, false)).Kod);
            prawo(id, "DPRA1", 1);
            Assert.Equal(1, inny.Dokumenty_GetPrawo(id));
        }

        [Fact]
        public void Delete_UsuwaWierszZPrawemEdycji_PlikZostaje_BezPrawaBladPrawa()
        {
            var ws = Logowanie.Usluga(admin("DDEL"));
            var (_, s) = sprawa("D Usun");
            int id = dokumentZPlikiem(ws, s, "usun.txt", "u");
            int cudzy = (int)wstaw(ws, s, "cudzy.txt").Rows[0]["ID"];
            var czytelnik = Logowanie.Usluga(zaloguj("DDEL1", ("PR_DOKUMENTY", 2)));
            prawo(cudzy, "DDEL1", 1);

            // Read-only right: the row stays and the result flags BLAD_PRAWA.
            var wynik = czytelnik.Dokumenty_Delete(new[] { cudzy });
            Assert.Equal(1, sql("select count(*) from dokumenty where id = @id", ("@id", cudzy)));
            Assert.Equal(1, wynik.Rows[0]["BLAD_PRAWA"]);

            ws.Dokumenty_Delete(new[] { id });
            Assert.Equal(0, sql("select count(*) from dokumenty where id = @id", ("@id", id)));
            // Deleting the row does not remove its file.
            Assert.True(File.Exists(Path.Combine(katalog, "umowy", "usun.txt")));
        }

        [Fact]
        public void GetSzukaj_SlownikiWyszukiwania()
        {
            var ws = Logowanie.Usluga(admin("DSZU"));
            var (_, s) = sprawa("D Szukaj");
            int id = (int)wstaw(ws, s, "szukaj.txt").Rows[0]["ID"];
            // Set through SQL because wstaw sends no internal number.
            sql("update dokumenty set numer_wewnetrzny = 'WEW/7' where id = @id", ("@id", id));

            var ds = ws.Dokumenty_GetSzukaj();
            Assert.Contains(wiersze(ds.Tables["Dokumenty.GetRodzaje"]), r => (string)r["NAZWA"] == "Pismo" && (int)r["POCZTA"] == 0);
            Assert.Contains(wiersze(ds.Tables["Dokumenty.GetNumeryPorzadkowe"]), r => (int)r["ID"] == id);
            Assert.Contains(wiersze(ds.Tables["Dokumenty.GetNumeryWewnetrzne"]), r => (string)r["NAZWA"] == "WEW/7");
            Assert.Contains(wiersze(ds.Tables["Common.GetPracownicy"]), r => (string)r["ID"] == "DSZU");
        }

        [Fact]
        public void GetSprawyIZmianaFirmy_SprawyFirmyZDomyslnaSprawaDokumentu()
        {
            var stan = admin("DZMF");
            var ws = Logowanie.Usluga(stan);
            var (f, s) = sprawa("D Zmiana");
            var (f2, s2) = sprawa("D Zmiana 2");
            // Second case under the first firm, so the firm has two cases.
            int s3 = (int)sql("insert into sprawy (id, id_firmy, nazwa) values (gen_id(gen_sprawy, 1), @f, 'D Zmiana 3') returning id", ("@f", f));
            foreach (var id in new[] { s, s2, s3 })
                prawoSprawy(id, "DZMF");
            int dok = (int)wstaw(ws, s, "zmiana.txt").Rows[0]["ID"];

            // Only the cases of firm f come back; ids are sorted because the order is not part of
            // the check.
            var sprawy = ws.Dokumenty_GetSprawy(dok, f);
            Assert.Equal(new[] { s, s3 }, wiersze(sprawy).Select(r => (int)r["ID"]).OrderBy(i => i));
            // The document's own case is marked as default.
            Assert.True((bool)wiersze(sprawy).Single(r => (int)r["ID"] == s)["DOMYSLNA"]);

            // Switching to firm f2 lists its only case, which is not the document's case and so
            // not the default.
            var zmiana = ws.Dokumenty_GetZmianaFirmy(dok, f2);
            Assert.Equal(s2, wiersze(zmiana.Tables[0]).Single()["ID"]);
            Assert.False((bool)zmiana.Tables[0].Rows[0]["DOMYSLNA"]);
            Assert.Equal("Dokumenty.GetRodzaje", zmiana.Tables[1].TableName);
        }

        [Fact]
        public void GetCzynnosciIKoszty_TerminyICzynnosciSprawyDoPodpieciaDokumentu()
        {
            var ws = Logowanie.Usluga(admin("DCZK"));
            var (_, s) = sprawa("D Czynnosci");
            prawoSprawy(s, "DCZK");
            // Activity and appointment inserted directly, with a read right on the appointment.
            int c = (int)sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, opis_wykonania) " +
                "values (gen_id(gen_czynnosci, 1), @s, current_timestamp, 'Inne', 'DCZK', 'rozmowa') returning id", ("@s", s));
            int t = (int)sql("insert into terminy (id, id_sprawy, os_wykonujaca, os_wprowadzajaca, data_wprowadzenia, data_od, data_do, opis) " +
                "values (gen_id(gen_terminy_id, 1), @s, 'DCZK', 'DCZK', current_timestamp, current_timestamp, current_timestamp, 'rozprawa') returning id", ("@s", s));
            sql("insert into prawa_terminy_os (id_terminu, osoba, prawo) values (@t, 'DCZK', 1)", ("@t", t));

            var ds = ws.Dokumenty_GetCzynnosciIKoszty(s);
            // Single: the case has exactly one appointment in the choice list.
            Assert.Equal(t, wiersze(ds.Tables["Kalendarz.GetTerminyWybor"]).Single()["ID"]);
            Assert.Equal("rozmowa", wiersze(ds.Tables["Czynnosci.GetCzynnosciWybor"]).Single(r => (int)r["ID"] == c)["OPIS_WYKONANIA"]);
        }

        [Fact]
        public void GetPodrzedneISzablony_FolderyPodAliasemISzablonyDokumentow()
        {
            var ws = Logowanie.Usluga(admin("DPOD"));
            // UPDATE OR INSERT keeps the template row single across runs.
            sql("update or insert into szablony_dok (nazwa, opis, lokalizacja) values ('Pozew', 'wzor pozwu', 'Z:/szablony/')");

            // The root lists the one alias as /dok/ with PLUSIK set because it has a subfolder.
            var korzen = ws.Dokumenty_GetPodrzedne("/");
            Assert.Equal("WSDokumenty.GetPodrzedne", korzen.TableName);
            Assert.Equal("/dok/", korzen.Rows.Cast<DataRow>().Single()["SCIEZKA"]);
            Assert.True((bool)korzen.Rows[0]["PLUSIK"]);
            // umowy has only the 2024 folder, which has no subfolders, so PLUSIK is false.
            var podrzedne = wiersze(ws.Dokumenty_GetPodrzedne("/dok/umowy/"));
            Assert.Equal("/dok/umowy/2024/", podrzedne.Single()["SCIEZKA"]);
            Assert.False((bool)podrzedne[0]["PLUSIK"]);

            var szablon = wiersze(ws.Dokumenty_GetSzablony()).Single(r => (string)r["NAZWA"] == "Pozew");
            Assert.Equal("wzor pozwu", szablon["OPIS"]);
        }

        [Fact]
        public void SciezkaWychodzacaZFolderuAliasuAlboSpozaAliasu_OdrzuconaPrzyZapisieIPrzegladaniuFolderow()
        {
            var ws = uslugaZadania(admin("DPOZ"), out _);
            var (_, s) = sprawa("D Poza");
            // ".." that leaves the alias folder is rejected when browsing and when saving.
            Assert.Equal("50013", Assert.Throws<BOException>(() => ws.Dokumenty_GetPodrzedne("/dok/../")).Kod);
            Assert.Equal("50020", Assert.Throws<BOException>(() => wstaw(ws, s, "poza.txt", "/dok/../")).Kod);
            Assert.Equal(0, sql("select count(*) from dokumenty where id_sprawy = @s", ("@s", s)));

            // kopia zapisywana na istniejący dokument w folderze nadrzędnym aliasu albo spoza aliasów: odmowa, plik nigdzie nie zapisany
            int cel = dokumentZPlikiem(ws, s, "poza_cel.txt", "stara");
            // Target and source each get a file; the target is downloaded so a copy over it is
            // allowed.
            int zrodlo = dokumentZPlikiem(ws, s, "poza_zrodlo.txt", "nowa");
            ws.Dokumenty_GetPlik(cel);
            foreach (var lokalizacja in new[] { "/dok/umowy/../../", "/inny/" })
            {
                // The source is opened as a copy again before each attempt.
                ws.Dokumenty_GetDaneSzczegolowe(zrodlo, true);
                Assert.Equal("50020", Assert.Throws<BOException>(() => wstaw(ws, s, "poza_cel.txt", lokalizacja, kopiuj: true, id: cel.ToString())).Kod);
            }
            // Neither the target name nor the message text may appear as a file in the working
            // directory.
            Assert.False(File.Exists("poza_cel.txt"));
            Assert.False(File.Exists("Plik w niezaufanej lokalizacji."));
            // The target file keeps its content.
            Assert.Equal("stara", File.ReadAllText(Path.Combine(katalog, "umowy", "poza_cel.txt")));
        }

        [Fact]
        public void GetPlik_KlientPobieraDokumentSwojejFirmy_CudzegoNie50012()
        {
            var ws = Logowanie.Usluga(admin("DKLW"));
            var (f, s) = sprawa("D Klient");
            var (_, obca) = sprawa("D Klient obcy");
            int swoj = dokumentZPlikiem(ws, s, "klienta.txt", "dla klienta");
            int cudzy = dokumentZPlikiem(ws, obca, "obcego.txt", "obcy");
            // Links login DKLI to firm f, making it a client user of that firm.
            sql("insert into pracownicy_firmy (symbol, id_firmy) values ('DKLI', @f)", ("@f", f));

            var klient = uslugaZadania(zaloguj("DKLI", ("PR_DOKUMENTY", 1)), out var kontekst);
            // The other firm's document is refused even though it exists and has a file.
            Assert.Equal("50012", Assert.Throws<BOException>(() => klient.Dokumenty_GetPlik(cudzy)).Kod);
            klient.Dokumenty_GetPlik(swoj);
            Assert.Equal("dla klienta", File.ReadAllText((string)kontekst.Items["wyslijPlik"]));
        }
    }
}
