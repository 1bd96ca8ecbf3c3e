/*
 * Integration tests for the versioned DMS documents service, called through KPWebServices and, for
 * file transfer, through PlikDms, with logins that hold a DMS licence. Helpers seed clients, cases
 * and rights with SQL, create documents through DokumentyDms_Insert, and read each version's head,
 * stan and licznik_zmian straight from dokumenty_wersje. The service mostly hands back version
 * ids; tests reach the parent document row through dokumenty_wersje.id_dokumentu. Calls that take
 * a change counter are given the counter the previous step left, so the steps within a test must
 * run in the order written.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Text;
using BO;
using DAL;
using WSModule.Factories;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>
    /// Moduł DokumentyDms przez KPWebServices z licencją DMS i zastępnikiem klienta DMS (stubs/KPDMSClient),
    /// który pracuje na tej samej bazie testowej. Dokumenty wersjonowane: id w module to id wersji.
    /// </summary>
    [Collection("Baza")]
    public class DokumentyDmsTests
    {
        /// <summary>
        /// Fixture of the "Baza" collection, used for the connection string and for every login.
        /// </summary>
        private readonly BazaTestowa baza;

        public DokumentyDmsTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        /// <summary>Pracownik z prawem dodawania dokumentów, zalogowany z licencją DMS (DmsAdapter tworzy fabryka).</summary>
        private StanSesji zaloguj(string login, params (string, object)[] prawa)
        {
            // Adds PR_DOKUMENTY at level 2 unless the caller passes its own PR_DOKUMENTY, which is
            // how tests log in read-only users. Licence and DMS flag are then set on the returned
            // state, so service objects must be built from this state.
            var stan = Logowanie.Zaloguj(baza, login, prawa.Any(p => p.Item1 == "PR_DOKUMENTY") ? prawa : new[] { ("PR_DOKUMENTY", (object)2) }.Concat(prawa).ToArray());
            stan.Licencja = Logowanie.Licencja(login, "DMS");
            stan.DmsDziala = true;
            return stan;
        }

        /// <summary>
        /// Runs one statement on its own ConnectionProvider and returns the scalar only when it is
        /// an int. Null, strings and statements with no result all come back as 0.
        /// </summary>
        private int sql(string polecenie, params (string, object)[] parametry)
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = polecenie;
                foreach (var p in parametry)
                    cp.AddParameter(p.Item1, p.Item2);
                var wynik = cp.ExecuteScalar();
                // Because of this, string columns cannot be read through this helper, and a
                // missing row reads as 0.
                return wynik is int i ? i : 0;
            }
        }

        /// <summary>Klient i sprawa, do której login ma prawo; zwraca id sprawy.</summary>
        private int sprawa(string nazwa, params string[] loginy)
        {
            // The client is created with category Klient and the case with category Ogólna.
            int idFirmy = sql("select gen_id(gen_firmy, 1) from rdb$database");
            sql("insert into firmy (id, nazwa, kategoria, firma_obs) values (@id, @n, 'Klient', 1)", ("@id", idFirmy), ("@n", nazwa));
            int idSprawy = sql("select gen_id(gen_sprawy, 1) from rdb$database");
            sql("insert into sprawy (id, id_firmy, nazwa, kategoria) values (@id, @f, @n, 'Ogólna')", ("@id", idSprawy), ("@f", idFirmy), ("@n", nazwa));
            // Every login passed gets right 2 on the case. With no logins, as in the reset-form
            // test, no personal right on the case is granted.
            foreach (var login in loginy)
                sql("insert into prawa_sprawy_os (id_sprawy, osoba, prawo) values (@id, @l, 2)", ("@id", idSprawy), ("@l", login));
            return idSprawy;
        }

        private static string[][][] pola(params (string nazwa, string wartosc)[] p)
        {
            // Unlike the activity tests, every field is typed as System.String.
            return p.Select(x => new[] { new[] { x.nazwa }, new[] { x.wartosc }, new[] { "System.String" } }).ToArray();
        }

        /// <summary>Nowy dokument przez DokumentyDms_Insert; zwraca id pierwszej wersji.</summary>
        private int nowyDokument(KPWebServices ws, int idSprawy, string nazwa, string rodzaj = "Pismo")
        {
            // A new document has ID "0", and its first version is described as "pierwsza". The
            // last three arguments are zero here; other tests vary them.
            var wynik = ws.DokumentyDms_Insert("", 0, pola(("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("NAZWA", nazwa), ("RODZAJ", rodzaj),
                ("UWAGI", "uwagi " + nazwa), ("OPIS_WERSJI", "pierwsza")), false, 0, "", new List<int>(), new List<int>(), new List<int>(), new List<int>(),
                null, null, null, 0, 0, 0);
            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            return (int)wynik.Rows[0]["ID"];
        }

        /// <summary>
        /// Three separate reads of one version row; with the sql helper, a version that does not
        /// exist reads as (0, 0, 0).
        /// </summary>
        private (int head, int stan, int licznik) wersja(int id)
        {
            return (sql("select head from dokumenty_wersje where id = @id", ("@id", id)), sql("select stan from dokumenty_wersje where id = @id", ("@id", id)),
                sql("select licznik_zmian from dokumenty_wersje where id = @id", ("@id", id)));
        }

        private static byte[] tekst(string s) => Encoding.UTF8.GetBytes(s);

        [Fact]
        public void Insert_NowyDokumentTworzySerwerDms_PlikZapisanyWracaZNazwa()
        {
            var stan = zaloguj("MDA");
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDA insert", "MDA");

            int idWersji = nowyDokument(ws, idSprawy, "umowa.txt", "Umowa");

            // The first DMS call gives the session a positive DMS session id.
            Assert.True(stan.User.DmsSessionId > 0);
            int idDok = sql("select id_dokumentu from dokumenty_wersje where id = @id", ("@id", idWersji));
            Assert.Equal(idSprawy, sql("select id_sprawy from dokumenty where id = @id and nazwa = 'umowa.txt' and rodzaj = 'Umowa' and uwagi = 'uwagi umowa.txt' and os_wprowadzajaca = 'MDA'", ("@id", idDok)));
            // A fresh first version is head, stan 0 and change counter 0.
            Assert.Equal((1, 0, 0), wersja(idWersji));
            Assert.Equal(2, sql("select prawo from prawa_dokumenty_os where id_dokumentu = @id and osoba = 'MDA'", ("@id", idDok)));
            // Creating the document also writes one DOCUMENT_CREATE notification for its creator.
            Assert.Equal(1, sql("select count(*) from dms_powiadomienia where typ = 'DOCUMENT_CREATE' and id_obiektu = @id and symbol = 'MDA'", ("@id", idDok)));

            // pierwsza treść pustej wersji przez punkt przesyłania plików, potem odczyt
            Assert.Equal(idWersji, PlikDms.Przyjmij(stan, new NameValueCollection { { "id", idWersji.ToString() } }, tekst("Treść umowy")));
            // Download returns the bytes and the stored file name, which is compared after Trim.
            var plik = PlikDms.Wyslij(stan, idWersji, out string nazwa);
            Assert.Equal("Treść umowy", Encoding.UTF8.GetString(plik));
            Assert.Equal("umowa.txt", nazwa.Trim());
            // zapisana treść wersji bieżącej się nie zmienia
            Assert.Throws<WSModule.Adapters.DmsSynchronizerExceptions.DmsSynchronizerFileOperationFailedException>(
                () => PlikDms.Przyjmij(stan, new NameValueCollection { { "id", idWersji.ToString() } }, tekst("inna")));
        }

        [Fact]
        public void NowaWersja_Zapisz_GlowaPrzechodziPoprzedniaHistoryczna()
        {
            var stan = zaloguj("MDB");
            var ws = Logowanie.Usluga(stan);
            int v1 = nowyDokument(ws, sprawa("Sprawa MDB", "MDB"), "pismo.txt");
            // The first version needs content before a new version can copy it.
            PlikDms.Przyjmij(stan, new NameValueCollection { { "id", v1.ToString() } }, tekst("wersja 1"));

            // A new version made with counter 0 gets its own id and becomes the head with (1, 1,
            // 1), while v1 loses head. Its content is a copy of v1's.
            var nowa = ws.DokumentyDms_NowaWersja(v1, 0);
            Assert.True((bool)nowa.Rows[0]["UDALO_SIE"]);
            int v2 = (int)nowa.Rows[0]["ID"];
            Assert.NotEqual(v1, v2);
            Assert.Equal((1, 1, 1), wersja(v2));
            Assert.Equal(0, wersja(v1).head);
            Assert.Equal("wersja 1", Encoding.UTF8.GetString(PlikDms.Wyslij(stan, v2, out _)));

            PlikDms.Przyjmij(stan, new NameValueCollection { { "id", v2.ToString() } }, tekst("wersja 2"));
            // Saving with counter 1, the value v2 has at this point, leaves v2 at (1, 0, 2) and
            // moves v1 to head 0 with stan 4. Each version keeps its own content.
            var zapis = ws.DokumentyDms_ZapiszWersje(v2, "pismo2.txt", "poprawki", null, 1);
            Assert.True((bool)zapis.Rows[0]["UDALO_SIE"]);
            Assert.Equal(v2, (int)zapis.Rows[0]["ID"]);
            Assert.Equal("Bieżący", zapis.Rows[0]["STAN_OPIS"]);
            Assert.Equal((1, 0, 2), wersja(v2));
            Assert.Equal((0, 4), (wersja(v1).head, wersja(v1).stan));
            Assert.Equal(1, sql("select count(*) from dokumenty_wersje where id = @id and nazwa = 'pismo2.txt' and opis = 'poprawki'", ("@id", v2)));
            Assert.Equal("wersja 1", Encoding.UTF8.GetString(PlikDms.Wyslij(stan, v1, out _)));
            Assert.Equal("wersja 2", Encoding.UTF8.GetString(PlikDms.Wyslij(stan, v2, out _)));

            // nieaktualny licznik zmian: odmowa bez zmiany stanu
            var stary = ws.DokumentyDms_NowaWersja(v2, 1);
            Assert.False((bool)stary.Rows[0]["UDALO_SIE"]);
            // The refused request leaves the document with two version rows.
            Assert.Equal(2, sql("select count(*) from dokumenty_wersje where id_dokumentu = (select id_dokumentu from dokumenty_wersje where id = @id)", ("@id", v2)));

            // nowa wersja z historycznej staje się bieżącą po zapisie, a dotychczasowa bieżąca historyczną
            var zHistorycznej = ws.DokumentyDms_NowaWersjaZHistorycznej(v1, "pismo.txt", "powrót", null, 0);
            // Here the new version is built from v1, a version that is no longer the head, and
            // takes its content from it.
            int v3 = (int)zHistorycznej.Rows[0]["ID"];
            Assert.Equal((1, 1), (wersja(v3).head, wersja(v3).stan));
            Assert.Equal("wersja 1", Encoding.UTF8.GetString(PlikDms.Wyslij(stan, v3, out _)));
            ws.DokumentyDms_ZapiszWersje(v3, "pismo.txt", "powrót", null, 1);
            // Saving the restored version moves v2 to head 0 with stan 4, as v1 moved earlier.
            Assert.Equal((0, 4), (wersja(v2).head, wersja(v2).stan));
        }

        [Fact]
        public void AnulujWersje_PrzywracaPoprzedniaJakoBiezaca()
        {
            var stan = zaloguj("MDC");
            var ws = Logowanie.Usluga(stan);
            int v1 = nowyDokument(ws, sprawa("Sprawa MDC", "MDC"), "anulowana.txt");
            // v2 is created from v1 at counter 0, which leaves v2's counter at 1.
            int v2 = (int)ws.DokumentyDms_NowaWersja(v1, 0).Rows[0]["ID"];

            // Cancelling v2 with counter 1 returns v1's id. v1 becomes head again with stan 0, and
            // v2 ends at head 0 with stan 16.
            var wynik = ws.DokumentyDms_AnulujWersje(v2, "anulowana.txt", "", null, 1);

            Assert.True((bool)wynik.Rows[0]["UDALO_SIE"]);
            Assert.Equal(v1, (int)wynik.Rows[0]["ID"]);
            Assert.Equal((1, 0), (wersja(v1).head, wersja(v1).stan));
            Assert.Equal((0, 16), (wersja(v2).head, wersja(v2).stan));
        }

        [Fact]
        public void Finalna_UtworzIAnuluj_WFinalnejNieMaNowejWersji()
        {
            var stan = zaloguj("MDD");
            var ws = Logowanie.Usluga(stan);
            int v1 = nowyDokument(ws, sprawa("Sprawa MDD", "MDD"), "finalna.txt");

            // Making the version final at counter 0 sets stan 2.
            Assert.True((bool)ws.DokumentyDms_UtworzFinalna(v1, 0).Rows[0]["UDALO_SIE"]);
            Assert.Equal(2, wersja(v1).stan);

            // Counter 1 is the one left by the step before, so the refusal comes from the
            // document's state rather than from a stale counter.
            var odmowa = ws.DokumentyDms_NowaWersja(v1, 1);
            Assert.False((bool)odmowa.Rows[0]["UDALO_SIE"]);
            Assert.Equal("Operacja niedostępna w obecnym stanie dokumentu.", odmowa.Rows[0]["KOMUNIKAT"]);

            // Cancelling the final state returns stan 0 together with the new counter 2.
            var anuluj = ws.DokumentyDms_AnulujFinalna(v1, 1);
            Assert.True((bool)anuluj.Rows[0]["UDALO_SIE"]);
            Assert.Equal((0, 2), ((int)anuluj.Rows[0]["STAN"], (int)anuluj.Rows[0]["LICZNIK_ZMIAN"]));
            Assert.Equal(0, wersja(v1).stan);
        }

        [Fact]
        public void Usun_DoKoszaIPrzywroc_CudzegoUsunieciaNiePrzywraca_CalkowiteKasuje()
        {
            var stanA = zaloguj("MDE");
            var stanB = zaloguj("MDF");
            var wsA = Logowanie.Usluga(stanA);
            var wsB = Logowanie.Usluga(stanB);
            int idSprawy = sprawa("Sprawa MDE", "MDE", "MDF");
            int v1 = nowyDokument(wsA, idSprawy, "kosz.txt");
            int idDok = sql("select id_dokumentu from dokumenty_wersje where id = @id", ("@id", v1));
            // MDF also needs a personal right on the document itself, not only on the case.
            sql("update or insert into prawa_dokumenty_os (id_dokumentu, osoba, prawo) values (@id, 'MDF', 2)", ("@id", idDok));

            // B usuwa do kosza (przez id dokumentu głównego); A nie może przywrócić cudzego usunięcia
            Assert.Empty(wsB.DokumentyDms_UsunDokument(new[] { idDok }, false, false));
            // The deletion sets the flag and records MDF as the person who deleted the document.
            Assert.Equal(1, sql("select count(*) from dokumenty where id = @id and usuniety = 1 and os_usuwajaca = 'MDF'", ("@id", idDok)));
            // The restore call takes version ids, and it answers with one message for each refused
            // document.
            var odmowa = wsA.DokumentyDms_PrzywrocDokumenty(new[] { v1 });
            Assert.Equal("Nie można przywrócić pliku 'kosz.txt', który został usunięty przez innego użytkownika: MDF.", Assert.Single(odmowa));
            Assert.Equal(1, sql("select usuniety from dokumenty where id = @id", ("@id", idDok)));

            Assert.Empty(wsB.DokumentyDms_PrzywrocDokumenty(new[] { v1 }));
            Assert.Equal(0, sql("select usuniety from dokumenty where id = @id", ("@id", idDok)));

            // całkowite usunięcie tylko z kosza
            Assert.Single(wsA.DokumentyDms_UsunDokument(new[] { v1 }, true, true));
            Assert.Empty(wsA.DokumentyDms_UsunDokument(new[] { v1 }, false, true));
            Assert.Empty(wsA.DokumentyDms_UsunDokument(new[] { v1 }, true, true));
            Assert.Equal(0, sql("select count(*) from dokumenty where id = @id", ("@id", idDok)));
            Assert.Equal(0, sql("select count(*) from dokumenty_wersje where id = @id", ("@id", v1)));
        }

        private DataTable lista(KPWebServices ws, int idSprawy, string pole, bool rosnaco, string kategoria = "")
        {
            // Lists one case: page 1 of 50 rows sorted on the given field, with every other filter
            // empty or -1 and only the category filter optional.
            var wynik = ws.DokumentyDms_GetLista("0", new int[0], new[] { idSprawy }, null, 1, 50, pole, rosnaco, "", "", "", kategoria, "", "", "", "", "", "", "",
                -1, "", "", "", -1, true);
            return wynik.Tables["DokumentyDms.GetLista"];
        }

        [Fact]
        public void GetLista_FiltrISortowanie_PelnotekstoweZawezaIWylaczeniePrzywraca()
        {
            var stan = zaloguj("MDG");
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDG", "MDG");
            int vRaport = nowyDokument(ws, idSprawy, "raport roczny.txt");
            nowyDokument(ws, idSprawy, "zalacznik.txt", "Umowa");
            int vTresc = nowyDokument(ws, idSprawy, "aneks.txt", "Umowa");
            // Only this document gets content, so the second full-text search can match on content
            // alone.
            PlikDms.Przyjmij(stan, new NameValueCollection { { "id", vTresc.ToString() } }, tekst("w treści jest słowo Tajnehaslo"));

            var wszystkie = lista(ws, idSprawy, "NAZWA", false);
            // Descending by name; the listed status is the version's state text.
            Assert.Equal(new[] { "zalacznik.txt", "raport roczny.txt", "aneks.txt" }, wszystkie.AsEnumerable().Select(r => r.Field<string>("NAZWA")));
            var pierwszy = wszystkie.AsEnumerable().Single(r => r.Field<string>("NAZWA") == "raport roczny.txt");
            Assert.Equal((vRaport.ToString(), "Bieżący", "Sprawa MDG"), (pierwszy.Field<string>("ID"), pierwszy.Field<string>("STATUS"), pierwszy.Field<string>("NAZWA_SPRAWY")));
            // The category filter keeps the two Umowa documents, sorted ascending.
            Assert.Equal(new[] { "aneks.txt", "zalacznik.txt" }, lista(ws, idSprawy, "NAZWA", true, "Umowa").AsEnumerable().Select(r => r.Field<string>("NAZWA")));

            // The full-text search is stored for the user and narrows later list calls. It matches
            // names and content whatever the letter case: ROCZNY finds "raport roczny.txt" and
            // tajnehaslo finds the content containing "Tajnehaslo".
            ws.DokumentyDms_FullTextSearch("ROCZNY");
            Assert.Equal(new[] { "raport roczny.txt" }, lista(ws, idSprawy, "NAZWA", true).AsEnumerable().Select(r => r.Field<string>("NAZWA")));
            ws.DokumentyDms_FullTextSearch("tajnehaslo");
            Assert.Equal(new[] { "aneks.txt" }, lista(ws, idSprawy, "NAZWA", true).AsEnumerable().Select(r => r.Field<string>("NAZWA")));

            // Clearing removes the user's stored search rows, and the list shows all three
            // documents again.
            ws.DokumentyDms_ClearFullTextSearch();
            Assert.Equal(3, lista(ws, idSprawy, "NAZWA", true).Rows.Count);
            Assert.Equal(0, sql("select count(*) from dms_wyszukiwanie where symbol = 'MDG'"));

            // wylogowanie z DMS (Common_Wyloguj) kończy token sesji
            new WSObjectFactory(stan).CreateWSDokumentyDms().Wyloguj();
            Assert.Equal(-1, stan.User.DmsSessionId);
            // After logout, the reset session id makes the next DMS call fail on an invalid token.
            Assert.Throws<WSModule.Adapters.DmsSynchronizerExceptions.DmsSynchronizerInvalidTokenException>(() => ws.DokumentyDms_FullTextSearch("raport"));
        }

        [Fact]
        public void GetDaneSzczegolowe_PoPobraniuNowegoPliku_WersjeOperacjeIKopia()
        {
            // PR_FIRMY_ADMIN is granted in addition to the default document right.
            var stan = zaloguj("MDH", ("PR_FIRMY_ADMIN", 1));
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDH", "MDH");

            // Uploading without an id but with a case, a name and a type creates a new document,
            // and the new version's id is returned.
            int idWersji = PlikDms.Przyjmij(stan, new NameValueCollection { { "idSprawy", idSprawy.ToString() }, { "nazwa", "notatka.txt" }, { "rodzaj", "Pismo" } },
                tekst("notatka"));
            // The call with 0 loads the document created by the last upload and then resets the
            // session's new-document id to 0.
            var ds = ws.DokumentyDms_GetDaneSzczegolowePoPobraniu(0);

            Assert.Equal(0, stan.DmsNoweIdDokumentu);
            var dane = ds.Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal((idWersji, "notatka.txt", "Bieżący", true), ((int)dane["ID"], (string)dane["NAZWA"], (string)dane["STAN_OPIS"], (bool)dane["CZY_EDYTOWALNY"]));
            // The expected operations are those of a current version whose owner may edit it.
            Assert.Equal("DMS_CREATE_NEW_VERSION,DMS_CREATE_NEW_VERSION_CHECKOUT,DMS_CREATE_FINAL_VERSION,DMS_DELETE", dane["OPERACJE"]);
            Assert.Equal(idSprawy, (int)ds.Tables["Dokumenty.GetSprawy"].Select("DOMYSLNA = true")[0]["ID"]);
            Assert.Single(ds.Tables["DokumentyDms.GetWersje"].Rows);
            int idDok = (int)dane["ID_DOKUMENTU"];
            // Called with the document id and true, the details come back for the version.
            Assert.Equal(idWersji, (int)ws.DokumentyDms_GetDaneSzczegolowe(idDok, true).Tables[0].Rows[0]["ID"]);

            // The copy form is a new record, ID 0 and stan 1, that remembers its source version.
            var kopia = ws.DokumentyDms_GetDaneSzczegoloweKopiuj(idWersji).Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0];
            Assert.Equal((0, 1, idWersji), ((int)kopia["ID"], (int)kopia["STAN"], (int)kopia["idDokumentuZrodlowego"]));
            // Passing the source version id makes the new document start with the source's
            // content, and no upload is needed.
            var wynik = ws.DokumentyDms_Insert("", 0, pola(("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("NAZWA", "kopia.txt"), ("RODZAJ", "Pismo")), false,
                idWersji, "", null, null, null, null, null, null, null, 0, 0, 1);
            Assert.Equal("notatka", Encoding.UTF8.GetString(PlikDms.Wyslij(stan, (int)wynik.Rows[0]["ID"], out _)));

            // bez prawa do dokumentu
            var obcy = Logowanie.Usluga(zaloguj("MDI"));
            Assert.Equal("50079", Assert.Throws<BOException>(() => obcy.DokumentyDms_GetDaneSzczegolowe(idWersji, false)).Kod);
        }

        [Fact]
        public void Klient_UdostepnionyDokumentNaLiscieCzytaIPobiera_PrzeslanyBezUdostepnieniaNiewidoczny()
        {
            var stan = zaloguj("MDP");
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDP", "MDP");
            // WWW_UDOST set to 1 shares the document with the client.
            var wynik = ws.DokumentyDms_Insert("", 0, pola(("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("NAZWA", "wspolny.txt"), ("RODZAJ", "Pismo"), ("WWW_UDOST", "1")),
                false, 0, "", null, null, null, null, null, null, null, 0, 0, 0);
            int udostepniony = (int)wynik.Rows[0]["ID"];
            PlikDms.Przyjmij(stan, new NameValueCollection { { "id", udostepniony.ToString() } }, tekst("dla klienta"));
            // przesłany jako nowy dokument nie jest udostępniony (www_udost false)
            PlikDms.Przyjmij(stan, new NameValueCollection { { "idSprawy", idSprawy.ToString() }, { "nazwa", "wewnetrzny.txt" } }, tekst("tylko kancelaria"));

            // Registers MDR as a person of the case's client, so that login acts for the client.
            sql("insert into pracownicy_firmy (symbol, id_firmy) values ('MDR', (select id_firmy from sprawy where id = @s))", ("@s", idSprawy));
            // PR_DOKUMENTY 1 replaces the default level 2, and UDOSTEPNIJ_SZCZEGOLY_FIRMOM is
            // added.
            var stanKlienta = zaloguj("MDR", ("PR_DOKUMENTY", 1), ("UDOSTEPNIJ_SZCZEGOLY_FIRMOM", 1));
            var klient = Logowanie.Usluga(stanKlienta);
            // The client sees only the shared document; the uploaded one stays hidden.
            Assert.Equal(new[] { udostepniony.ToString() }, lista(klient, idSprawy, "NAZWA", true).AsEnumerable().Select(r => r.Field<string>("ID")));
            var dane = klient.DokumentyDms_GetDaneSzczegolowe(udostepniony, false).Tables["DokumentyDms.GetDaneSzczegolowe"].Rows[0];
            // The shared document is readable by the client but not editable.
            Assert.Equal(("wspolny.txt", false), ((string)dane["NAZWA"], (bool)dane["CZY_EDYTOWALNY"]));
            Assert.Equal("dla klienta", Encoding.UTF8.GetString(PlikDms.Wyslij(stanKlienta, udostepniony, out _)));
        }

        [Fact]
        public void Insert_ZmianaIstniejacego_PolaIPowiazania_NieaktualnyLicznikIBrakPrawaOdrzucone()
        {
            var stan = zaloguj("MDJ");
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDJ", "MDJ");
            int v1 = nowyDokument(ws, idSprawy, "zmiana.txt");
            int idDok = sql("select id_dokumentu from dokumenty_wersje where id = @id", ("@id", v1));
            int idKosztu = sql("select gen_id(gen_koszty, 1) from rdb$database");
            // The cost is inserted straight into the table, so linking it needs no costs service.
            sql("insert into koszty (id, id_sprawy, opis, rodzaj, data, osoba_wpr, kwota) values (@id, @s, 'opłata', 'Inny', current_date, 'MDJ', 100)", ("@id", idKosztu), ("@s", idSprawy));

            var zmiana = ws.DokumentyDms_Insert("", v1, pola(("ID", v1.ToString()), ("ID_SPRAWY", idSprawy.ToString()), ("NAZWA", "inna.txt"), ("RODZAJ", "Umowa"),
                ("UWAGI", "nowe uwagi"), ("OPIS_WERSJI", "opis wersji")), false, 0, "", null, null, new List<int> { idKosztu }, null, null, null, null, 1, 0, 0);

            Assert.True((bool)zmiana.Rows[0]["UDALO_SIE"]);
            Assert.Equal((v1, idDok), ((int)zmiana.Rows[0]["ID"], (int)zmiana.Rows[0]["ID_DOKUMENTU"]));
            // The save changes the type and the notes, but the stored name stays zmiana.txt even
            // though inna.txt was sent.
            Assert.Equal(1, sql("select count(*) from dokumenty where id = @id and nazwa = 'zmiana.txt' and rodzaj = 'Umowa' and uwagi = 'nowe uwagi'", ("@id", idDok)));
            Assert.Equal(1, sql("select count(*) from dokumenty_wersje where id = @id and opis = 'opis wersji' and licznik_zmian = 1", ("@id", v1)));
            // The cost given in the link list is joined to the parent document, not to the
            // version.
            Assert.Equal(idKosztu, sql("select id_koszty from dokumenty_koszty where id_dokumenty = @id", ("@id", idDok)));

            // The same trailing arguments repeated after the counter reached 1 are refused as
            // stale, and the notes keep their saved value.
            var nieaktualny = ws.DokumentyDms_Insert("", v1, pola(("ID", v1.ToString()), ("UWAGI", "stare")), false, 0, "", null, null, null, null, null, null, null, 1, 0, 0);
            Assert.False((bool)nieaktualny.Rows[0]["UDALO_SIE"]);
            Assert.Equal(1, sql("select count(*) from dokumenty where id = @id and uwagi = 'nowe uwagi'", ("@id", idDok)));

            // MDK has no right on this case.
            var bezPrawa = Logowanie.Usluga(zaloguj("MDK"));
            Assert.Equal("50005", Assert.Throws<BOException>(() => bezPrawa.DokumentyDms_Insert("", v1, pola(("ID", v1.ToString()), ("UWAGI", "x")), true, 0, "",
                null, null, null, null, null, null, null, 1, 1, 0)).Kod);
            // Read-only document right: creating a document is refused.
            var tylkoOdczyt = Logowanie.Usluga(zaloguj("MDL", ("PR_DOKUMENTY", 1)));
            Assert.Equal("50068", Assert.Throws<BOException>(() => nowyDokument(tylkoOdczyt, idSprawy, "nie.txt")).Kod);
        }

        [Fact]
        public void GetDaneSzczegoloweReset_FormularzNowegoZKosztemICzynnoscia_TylkoZPrawemDodawania()
        {
            // PR_ADMIN is added because the case below grants no personal rights.
            var stan = zaloguj("MDM", ("PR_ADMIN", 1));
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDM");
            int idFirmy = sql("select id_firmy from sprawy where id = @id", ("@id", idSprawy));
            int idKosztu = sql("select gen_id(gen_koszty, 1) from rdb$database");
            sql("insert into koszty (id, id_sprawy, opis, rodzaj, data, osoba_wpr, kwota) values (@id, @s, 'dojazd', 'Dojazd', '2024-03-01', 'MDM', 50)", ("@id", idKosztu), ("@s", idSprawy));
            int idCzynnosci = sql("select gen_id(gen_czynnosci, 1) from rdb$database");
            sql("insert into czynnosci (id, id_sprawy, data_wykonania, kategoria, os_wykonujaca, opis_wykonania) values (@id, @s, '2024-03-02 10:00', 'Telefon', 'MDM', 'rozmowa')",
                ("@id", idCzynnosci), ("@s", idSprawy));

            // The form for a new document built from a cost fills in the current user and
            // preselects the cost's case. It also returns the document types and the cost with its
            // date as text.
            var ds = ws.DokumentyDms_GetDaneSzczegoloweResetKosztu(idFirmy, idKosztu);
            Assert.Equal(stan.User.Nazwa, ds.Tables["DokumentyDms.GetReset"].Rows[0]["OS_WPROWADZAJACA"]);
            Assert.Equal(idSprawy, (int)ds.Tables["DokumentyDms.GetSprawy"].Select("DOMYSLNA = true")[0]["ID"]);
            Assert.Contains("Pismo", ds.Tables["DokumentyDms.GetKategorie"].AsEnumerable().Select(r => r.Field<string>("ID")));
            Assert.Equal(("dojazd", "2024-03-01"), ((string)ds.Tables["Dokumenty.GetKoszty"].Rows[0]["OPIS"], (string)ds.Tables["Dokumenty.GetKoszty"].Rows[0]["DATA"]));
            // The form built from an activity returns that activity in its own table.
            var czynnosc = ws.DokumentyDms_GetDaneSzczegoloweResetCzynnosci(idFirmy, idCzynnosci).Tables["Czynnosci.GetCzynnosciDokumentu"].Rows[0];
            Assert.Equal((idCzynnosci, "rozmowa"), ((int)czynnosc["ID"], (string)czynnosc["OPIS_WYKONANIA"]));

            // Without the right to add documents, the empty form itself is refused.
            var odczyt = Logowanie.Usluga(zaloguj("MDN", ("PR_DOKUMENTY", 1)));
            Assert.Equal("50068", Assert.Throws<BOException>(() => odczyt.DokumentyDms_GetDaneSzczegoloweReset(idFirmy)).Kod);
        }

        [Fact]
        public void GetSzukaj_GetSprawy_Szablony_SlownikiIListyWyboru_NieudanyZSzablonuNieZostaje()
        {
            var ws = Logowanie.Usluga(zaloguj("MDO"));
            int idSprawy = sprawa("Sprawa MDO", "MDO");
            int idFirmy = sql("select id_firmy from sprawy where id = @id", ("@id", idSprawy));
            // Template row inserted straight into the table; the listing call below must find it.
            sql("update or insert into szablony_dok (nazwa, opis, lokalizacja) values ('Pełnomocnictwo', 'wzór', '/szablony/')");

            var szukaj = ws.DokumentyDms_GetSzukaj();
            Assert.Contains("MDO", szukaj.Tables["Common.GetPracownicy"].AsEnumerable().Select(r => r.Field<string>("ID").Trim()));
            Assert.Contains("Umowa", szukaj.Tables["Dokumenty.GetRodzaje"].AsEnumerable().Select(r => r.Field<string>("ID")));

            var sprawy = ws.DokumentyDms_GetSprawy(idFirmy, idSprawy);
            Assert.Equal((idSprawy, "Sprawa MDO", true), ((int)sprawy.Rows[0]["ID"], (string)sprawy.Rows[0]["NAZWA"], (bool)sprawy.Rows[0]["DOMYSLNA"]));
            // The client row with that fixed name yields a case named Biblioteka.
            var biblioteka = ws.DokumentyDms_GetSprawy(sql("select id from firmy where nazwa = '!@nieprzypisany@!'"), 0);
            Assert.Equal("Biblioteka", biblioteka.Rows[0]["NAZWA"]);

            var konfiguracja = ws.Common_GetKonfiguracjeModulow().Tables["DokumentyDms.GetKonfiguracja"];
            // The module configuration must mark exactly one OPIS_WERSJI entry to be sent.
            Assert.Equal(1, konfiguracja.Select("NAZWA = 'OPIS_WERSJI' and WYSYLAJ = true").Length);

            var szablon = ws.DokumentyDms_ListaSzablonowDokumentow().Select("ID = 'Pełnomocnictwo'");
            Assert.Equal("wzór", Assert.Single(szablon)["OPIS"]);

            // plik z szablonu robi serwer COM KPCom.KPDms, którego pod Mono nie ma: nieudany zapis nie zostawia dokumentu
            Assert.Equal("50048", Assert.Throws<BOException>(() => ws.DokumentyDms_Insert("", 0, pola(("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()),
                ("NAZWA", "pelnomocnictwo.txt"), ("RODZAJ", "Pismo")), false, 0, "Pełnomocnictwo", null, null, null, null, null, null, null, 0, 0, 0)).Kod);
            // The failed insert from a template leaves no document row in the case.
            Assert.Equal(0, sql("select count(*) from dokumenty where id_sprawy = @s", ("@s", idSprawy)));
        }

        [Fact]
        public void GetLista_SortowanieWedlugPolaLiczbowego()
        {
            var stan = zaloguj("MDS");
            var ws = Logowanie.Usluga(stan);
            int idSprawy = sprawa("Sprawa MDS", "MDS");
            // Names are inserted in non-alphabetical order (b, c, a), so a sort by name could not
            // give the result below by chance.
            int[] wersje = { nowyDokument(ws, idSprawy, "b.txt"), nowyDokument(ws, idSprawy, "c.txt"), nowyDokument(ws, idSprawy, "a.txt") };

            // Sorting descending on the numeric main-document id returns the reverse of insertion
            // order.
            Assert.Equal(wersje.Reverse().Select(v => v.ToString()), lista(ws, idSprawy, "MAIN_DOCUMENT_ID", false).AsEnumerable().Select(r => r.Field<string>("ID")));
        }

        [Fact]
        public void ZmianaWersji_DokumentZLinkiem_OgraniczenieEdycjiTylkoPrzyZmianieLinku()
        {
            var ws = Logowanie.Usluga(zaloguj("MDL"));
            int idWersji = nowyDokument(ws, sprawa("Sprawa MDL", "MDL"), "odnosnik.txt");
            // The document is switched to type 2 by hand before versions are updated directly.
            sql("update dokumenty set typ = 2 where id = (select id_dokumentu from dokumenty_wersje where id = @id)", ("@id", idWersji));
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                // The DMS access class is used directly on one provider, without the web service.
                var dms = new WSModule.Adapters.DmsAccess(cp);
                // For this document type the update is refused while the version has no link. It
                // goes through once a link is stored.
                Assert.False(dms.UpdateDocumentVersion(idWersji, "odnosnik.txt", "opis", null));
                sql("update dokumenty_wersje set link = 'http://example.org/a' where id = @id", ("@id", idWersji));
                Assert.True(dms.UpdateDocumentVersion(idWersji, "odnosnik.txt", "opis", null));
            }
        }

        [Fact]
        public void GetWersje_BezPrawaDoDokumentu50079()
        {
            var stan = zaloguj("MDWE");
            int v1 = nowyDokument(Logowanie.Usluga(stan), sprawa("Sprawa MDWE", "MDWE"), "wersje.txt");
            // The owner gets the document's single version.
            Assert.Single(new WSObjectFactory(stan).CreateWSDokumentyDms().GetWersje(v1).Rows);

            // Another login with no right on the document or its case.
            var obcy = new WSObjectFactory(zaloguj("MDWO")).CreateWSDokumentyDms();
            Assert.Equal("50079", Assert.Throws<BOException>(() => obcy.GetWersje(v1)).Kod);
        }

        [Fact]
        public void Przywroc_UsuwajacyBezPrawaEdycji_Odmowa()
        {
            var ws = Logowanie.Usluga(zaloguj("MDPR"));
            int v1 = nowyDokument(ws, sprawa("Sprawa MDPR", "MDPR"), "przywroc.txt");
            int idDok = sql("select id_dokumentu from dokumenty_wersje where id = @id", ("@id", v1));
            // Deleting to the bin by version id, then lowering the user's own right to 1.
            Assert.Empty(ws.DokumentyDms_UsunDokument(new[] { v1 }, false, true));
            sql("update prawa_dokumenty_os set prawo = 1 where id_dokumentu = @id and osoba = 'MDPR'", ("@id", idDok));

            // With only right 1, the person who deleted the document still cannot restore it, and
            // it stays in the bin.
            Assert.Equal("Nie masz uprawnień do przywrócenia dokumentu 'przywroc.txt'.", Assert.Single(ws.DokumentyDms_PrzywrocDokumenty(new[] { v1 })));
            Assert.Equal(1, sql("select usuniety from dokumenty where id = @id", ("@id", idDok)));
        }

        [Fact]
        public void Insert_NowyNieudanyZapisWBazie_DokumentNieZostaje()
        {
            var ws = Logowanie.Usluga(zaloguj("MDZB"));
            int idSprawy = sprawa("Sprawa MDZB", "MDZB");
            // koszt, którego już nie ma (usunięty w międzyczasie)
            int idKosztu = sql("select gen_id(gen_koszty, 1) from rdb$database");

            // Linking a cost id that has no row makes the insert throw. The assertion below then
            // finds no document row for the case.
            Assert.ThrowsAny<Exception>(() => ws.DokumentyDms_Insert("", 0, pola(("ID", "0"), ("ID_SPRAWY", idSprawy.ToString()), ("NAZWA", "bez kosztu.txt"), ("RODZAJ", "Pismo")),
                false, 0, "", null, null, new List<int> { idKosztu }, null, null, null, null, 0, 0, 0));
            Assert.Equal(0, sql("select count(*) from dokumenty where id_sprawy = @s", ("@s", idSprawy)));
        }
    }
}
