using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using BO;
using DAL;
using NLog;
using WSModule.Adapters.DmsSynchronizerExceptions;
using WSModule.Enums;
using WSModule.Extenders;
using WSModule.InsertModifiers;
using WSModule.ListGenerators.ListRowDeclaration;

namespace WSModule
{
    /// <summary>
    /// Dokumenty wersjonowane przez serwer DMS (licencja DMS/DMSpro): lista, szczegóły, zapis i cykl życia wersji.
    /// Operacje na wersjach idą przez IDmsAdapter (klient DMS), dane dokumentu są w DOKUMENTY i DOKUMENTY_WERSJE.
    /// Identyfikatorem dokumentu w tym module jest id wersji (DOKUMENTY_WERSJE.ID); DOKUMENTY.ID to dokument główny.
    /// </summary>
    public class WSDokumentyDms : WSBase, IWSDokumenty
    {
        /// <summary>
        /// Used only by operacjaNaWersji, to log DMS refusals of file operations at debug level
        /// before they are turned into a user message.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes the connection string, user and right name for the base class, and the DMS adapter
        /// that every server-side operation in this class goes through.
        /// </summary>
        public WSDokumentyDms(string connectionString, BOUser user, string prawo, ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter)
            : base(connectionString, user, prawo)
        {
            // Stored once and never replaced. The same adapter instance is also handed to WSSprawy
            // when Insert attaches a document to a case field.
            this.dmsAdapter = dmsAdapter;
        }

        /// <summary>
        /// The adapter handles creating, copying, deleting, restoring and versioning documents on
        /// the DMS server, as well as full-text search and change counters.
        /// </summary>
        private readonly ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter;

        /// <summary>Kolumny DOKUMENTY, które formularz może zapisać.</summary>
        private static readonly string[] polaDokumentu = { "ID", "ID_SPRAWY", "NAZWA", "RODZAJ", "UWAGI", "NUMER_WEWNETRZNY", "TYP", "DATA_WPLYWU", "WWW_UDOST", "NR_DOKUMENTU" };

        /// <summary>
        /// Each access builds a new WSDokumenty with an empty right string. The link methods of
        /// IWSDokumenty and the activity/term links in Insert are all passed through to that
        /// module.
        /// </summary>
        private WSDokumenty wsDokumenty => new WSDokumenty(connectionString, user, "");

        /// <summary>
        /// Turns a DMS state number into the Polish label shown in the list, the details, the
        /// version history and operation results. A number that matches none of the listed states
        /// gives an empty string.
        /// </summary>
        public static string OpisStanu(int stan)
        {
            // Casting an int to the enum never throws, so unknown values fall through to the
            // default branch instead of failing.
            switch ((DmsDocumentStatus)stan)
            {
                case DmsDocumentStatus.BIEZACA: return "Bieżący";
                case DmsDocumentStatus.EDYTOWANY: return "Edytowany";
                case DmsDocumentStatus.FINALNY: return "Finalny";
                case DmsDocumentStatus.HISTORYCZNY: return "Historyczny";
                case DmsDocumentStatus.EDYTOWANY_POZA: return "Edytowany poza DMS";
                case DmsDocumentStatus.ANULOWANY: return "Anulowany";
                default: return "";
            }
        }

        #region Sesja DMS i wyszukiwanie pełnotekstowe

        /// <summary>Usuwa trafienia wyszukiwania pełnotekstowego użytkownika.</summary>
        public void ClearDmsSearchTable()
        {
            // Removes only this login's rows, so other users' full-text hits stay in place. The
            // list filter reads the same table with the same login.
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "delete from dms_wyszukiwanie where symbol = @login";
                cp.AddParameter("@login", user.Login);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>Wylogowanie z serwera DMS (token sesji użytkownika).</summary>
        public void Wyloguj()
        {
            // A negative session id means there is no open DMS session, so LogOut is skipped.
            // Setting it to -1 afterwards makes a second call do nothing.
            if (user.DmsSessionId < 0)
                return;
            dmsAdapter.LogOut();
            user.DmsSessionId = -1;
        }

        /// <summary>Wyszukiwanie pełnotekstowe na serwerze DMS; lista pokazuje odtąd tylko trafienia.</summary>
        public void FullTextSearch(string queryText)
        {
            // A null phrase is sent to the server as an empty string, but it is stored on the user
            // as it came in, so it may be null.
            dmsAdapter.FullTextSearch(queryText ?? "");
            // Both values feed the list: the flag adds the dms_wyszukiwanie condition in
            // GenerujListeZFiltrami, and both are part of GetFiltr's string, so turning the search
            // on or changing the phrase gives a different filter key.
            user.IsFullTextSearchFilterEnabled = true;
            user.FullTextSearchFilterCurrentPhrase = queryText;
        }

        /// <summary>
        /// Clears the flags first and then this login's hit rows, so the next list query neither
        /// filters by hits nor finds stale ones.
        /// </summary>
        public void ClearFullTextSearch()
        {
            user.IsFullTextSearchFilterEnabled = false;
            user.FullTextSearchFilterCurrentPhrase = null;
            ClearDmsSearchTable();
        }

        #endregion

        #region Lista

        /// <summary>
        /// Lista bieżących wersji dokumentów (filtry, stronicowanie, sortowanie, drzewko firm i spraw);
        /// przy włączonym wyszukiwaniu pełnotekstowym tylko dokumenty znalezione przez serwer DMS.
        /// </summary>
        public DataSet GetLista(string id, List<int> listaFirm, List<int> caseList, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, string nrPorzadkowyOd, string nrPorzadkowyDo, string kategoria, string nazwa, string uwagi, string opisWersji, string osobaWprowadzajaca, string numerPorzadkowy, string nrWewnetrzny, string dataWprowadzeniaOd, string dataWprowadzeniaDo, bool pierwszeWejscie, WSBase.PoprzedniaGetLista poprzedniaGetLista, int status, string dataModyfikacjiOd, string dataModyfikacjiDo, int sprawyZakonczone, string osobaTworzaca, bool bezFirmy, bool bezSprawy)
        {
            // All filter values go into the generator's public fields, and the base class's
            // GetListaBase does the paging and sorting around it. A null id or sort field is
            // passed on as an empty string.
            var generator = new GeneratorListyDokumentowDms(this)
            {
                NrPorzadkowyOd = nrPorzadkowyOd, NrPorzadkowyDo = nrPorzadkowyDo, Kategoria = kategoria, Nazwa = nazwa, Uwagi = uwagi,
                OpisWersji = opisWersji, OsobaWprowadzajaca = osobaWprowadzajaca, NumerPorzadkowy = numerPorzadkowy, NrWewnetrzny = nrWewnetrzny,
                DataWprowadzeniaOd = dataWprowadzeniaOd, DataWprowadzeniaDo = dataWprowadzeniaDo, Status = status,
                DataModyfikacjiOd = dataModyfikacjiOd, DataModyfikacjiDo = dataModyfikacjiDo, SprawyZakonczone = sprawyZakonczone,
                OsobaTworzaca = osobaTworzaca, BezFirmy = bezFirmy, BezSprawy = bezSprawy
            };
            return GetListaBase(generator, id ?? "", caseList, nrStrony, iloscNaStronie, poleSortowania ?? "", rosnaco, poprzedniaGetLista, pierwszeWejscie);
        }

        /// <summary>
        /// List generator for DMS documents. The base class asks it for a change stamp, a filter
        /// key and the rows, and it reads the current user through the owning WSDokumentyDms.
        /// </summary>
        private class GeneratorListyDokumentowDms : IGeneratorListy
        {
            private readonly WSDokumentyDms ws;

            public GeneratorListyDokumentowDms(WSDokumentyDms ws)
            {
                this.ws = ws;
            }

            /// <summary>
            /// Filter values as typed by the user. Date and number texts are parsed only when the
            /// query is built, and Status or SprawyZakonczone below zero means "no filter".
            /// </summary>
            public string NrPorzadkowyOd, NrPorzadkowyDo, Kategoria, Nazwa, Uwagi, OpisWersji, OsobaWprowadzajaca, NumerPorzadkowy, NrWewnetrzny,
                DataWprowadzeniaOd, DataWprowadzeniaDo, DataModyfikacjiOd, DataModyfikacjiDo, OsobaTworzaca;
            public int Status, SprawyZakonczone;
            public bool BezFirmy, BezSprawy;

            /// <summary>
            /// Returns the last modification time of the DOKUMENTY table, formatted with the
            /// round-trip "o" format so it compares exactly as text.
            /// </summary>
            public string WymusAktualizacje()
            {
                using (var cp = ws.CreateConnectionProvider())
                    return cp.DataOstatniejModyfikacji(TableId.DOKUMENTY_TABLE_ID).ToString("o");
            }

            public string GetFiltr()
            {
                // Joins every filter, plus the full-text flag and phrase, with "|". string.Join
                // writes null items as empty and booleans as True/False, so with only Status = -1
                // set, that position holds "-1" and the others are empty. Any change to any filter
                // changes the string.
                return string.Join("|", new object[] { NrPorzadkowyOd, NrPorzadkowyDo, Kategoria, Nazwa, Uwagi, OpisWersji, OsobaWprowadzajaca, NumerPorzadkowy,
                    NrWewnetrzny, DataWprowadzeniaOd, DataWprowadzeniaDo, Status, DataModyfikacjiOd, DataModyfikacjiDo, SprawyZakonczone, OsobaTworzaca,
                    BezFirmy, BezSprawy, ws.user.IsFullTextSearchFilterEnabled, ws.user.FullTextSearchFilterCurrentPhrase });
            }

            /// <summary>
            /// The first visit uses the same filtered query as later visits, so saved filter fields
            /// apply straight away.
            /// </summary>
            public List<IListRow> GenerujListePrzyPierwszymWejsciu()
            {
                return GenerujListeZFiltrami();
            }

            public List<IListRow> GenerujListeZFiltrami()
            {
                // The user object decides which access branch and which group and full-text
                // conditions are added.
                var user = ws.user;
                var lista = new KPList<WierszListyDokumentowDms>();
                using (var cp = ws.CreateConnectionProvider())
                {
                    // Joins each document to its version row with head = 1, so one row per
                    // document shows its current version, and documents without such a row drop
                    // out. The placeholder name '!@nieprzypisany@!' for a company or case is shown
                    // as 'Biblioteka'.
                    var sql = new StringBuilder(
                        "select dw.ID, c.ID as MAIN_DOCUMENT_ID, f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else f.NAZWA end as NAZWA_FIRMY, " +
                        "s.ID as ID_SPRAWY, case when s.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else s.NAZWA end as NAZWA_SPRAWY, " +
                        "c.NUMER_PORZADKOWY, dw.NAZWA, dw.LINK, c.TYP, (select TYP_NAZWA from GETDOKTYPNAZWA(c.TYP)) as TYP_NAZWA, dw.WERSJA, " +
                        "s.OS_PROWADZACA, dw.STAN, c.RODZAJ, c.UWAGI, dw.OPIS, c.USUNIETY, dw.OS_TWORZACA " +
                        "from dokumenty c join dokumenty_wersje dw on dw.id_dokumentu = c.id and dw.head = 1 ");
                    // Three access branches. A client sees only companies added by
                    // Utils.AppendClientsCompanyFilter inside the parenthesis opened here.
                    // Administrators of the system or of documents see every document. Everyone
                    // else sees only documents returned by prawa_dokumenty for their login.
                    if (user.JestKlientem)
                    {
                        sql.Append("join sprawy s on s.id = c.id_sprawy join firmy f on f.id = s.id_firmy and (");
                        Utils.AppendClientsCompanyFilter(cp, user, sql);
                        // Closes the parenthesis opened on the company join. When
                        // UdostepnijSzczegolyFirmom is set, a client also sees only documents with
                        // www_udost = 1.
                        sql.Append(user.UdostepnijSzczegolyFirmom ? ") and c.www_udost = 1 " : ") ");
                    }
                    else if (user.PrAdmin > 0 || user.PrDokumentyAdmin > 0)
                    {
                        sql.Append("join sprawy s on s.id = c.id_sprawy join firmy f on f.id = s.id_firmy ");
                    }
                    else
                    {
                        sql.Append("join prawa_dokumenty(1, @prawaLogin) p on p.id_dokumentu = c.id join sprawy s on s.id = c.id_sprawy join firmy f on f.id = s.id_firmy ");
                        cp.AddParameter("@prawaLogin", user.Login);
                    }
                    // A condition that is always true, so every optional filter below can start
                    // with " and" whatever comes before it.
                    sql.Append("where 1 = 1 ");

                    // PrDokGrupy 1 limits the list to documents entered by any member of any group
                    // the user belongs to. PrDokGrupy 2 limits it to documents the user entered.
                    // The two values exclude each other, so @grupyLogin is added once at most.
                    if (user.PrDokGrupy == 1)
                    {
                        sql.Append(" and (c.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@grupyLogin))) ");
                        cp.AddParameter("@grupyLogin", user.Login);
                    }
                    if (user.PrDokGrupy == 2)
                    {
                        sql.Append(" and (c.OS_WPROWADZAJACA = @grupyLogin) ");
                        cp.AddParameter("@grupyLogin", user.Login);
                    }
                    // Keeps only documents whose id this login has in dms_wyszukiwanie;
                    // FullTextSearch turns the flag on.
                    if (user.IsFullTextSearchFilterEnabled)
                    {
                        sql.Append(" and c.id in (select id_dokumentu from dms_wyszukiwanie where symbol = @ftsLogin) ");
                        cp.AddParameter("@ftsLogin", user.Login);
                    }
                    // Any negative value skips this condition. Otherwise the number is compared
                    // with s.zakonczona as it is, so 0 and 1 select ongoing or closed cases.
                    if (SprawyZakonczone >= 0)
                    {
                        sql.Append(" and s.zakonczona = @sprawyZakonczone ");
                        cp.AddParameter("@sprawyZakonczone", SprawyZakonczone);
                    }
                    // Status -1 shows every state. Any other value must match the stan of the
                    // current version exactly.
                    if (Status >= 0)
                    {
                        sql.Append(" and dw.stan = @status ");
                        cp.AddParameter("@status", Status);
                    }
                    // BezFirmy and BezSprawy narrow the list to the placeholder company or case,
                    // which the select shows as 'Biblioteka'.
                    if (BezFirmy)
                        sql.Append(" and f.nazwa = '!@nieprzypisany@!' ");
                    if (BezSprawy)
                        sql.Append(" and s.nazwa = '!@nieprzypisany@!' ");

                    sql.GlueWhereEqual(cp, Kategoria, "rodzaj");
                    sql.GlueWhereContains(cp, Uwagi, "uwagi");
                    sql.GlueWhereContains(cp, NrWewnetrzny, "numer_wewnetrzny");
                    sql.GlueWhereContains(cp, NumerPorzadkowy, "numer_porzadkowy");
                    sql.GlueWhereEqual(cp, OsobaWprowadzajaca, "os_wprowadzajaca");
                    if (!string.IsNullOrEmpty(Nazwa))
                    {
                        // Case-insensitive substring match: both sides are upper-cased and wrapped
                        // in '%' with the || operator. For example, "umowa" becomes "UMOWA" and
                        // matches a version named "Umowa najmu".
                        sql.Append(" and upper(dw.nazwa) like ('%' || @nazwa || '%')");
                        cp.AddParameter("@nazwa", Nazwa.ToUpper());
                    }
                    if (!string.IsNullOrEmpty(OpisWersji))
                    {
                        // Same substring rule, applied to the current version's description rather
                        // than to the document's remarks.
                        sql.Append(" and upper(dw.opis) like ('%' || @opisWersji || '%')");
                        cp.AddParameter("@opisWersji", OpisWersji.ToUpper());
                    }
                    if (!string.IsNullOrEmpty(OsobaTworzaca))
                    {
                        // Exact match after upper-casing both sides, so "jkowal" matches a creator
                        // stored as "JKOWAL", but "jko" does not.
                        sql.Append(" and upper(dw.os_tworzaca) = @osobaTworzaca");
                        cp.AddParameter("@osobaTworzaca", OsobaTworzaca.ToUpper());
                    }
                    // The ordinal range is compared with c.sort_nr. Text that is not a number, and
                    // 0 or less, adds no condition: "abc" and "0" are ignored, while "15" adds
                    // sort_nr >= 15.
                    if (int.TryParse(NrPorzadkowyOd, out int nrOd) && nrOd > 0)
                    {
                        sql.Append(" and c.sort_nr >= @nrOd");
                        cp.AddParameter("@nrOd", nrOd);
                    }
                    if (int.TryParse(NrPorzadkowyDo, out int nrDo) && nrDo > 0)
                    {
                        sql.Append(" and c.sort_nr <= @nrDo");
                        cp.AddParameter("@nrDo", nrDo);
                    }
                    if (!string.IsNullOrEmpty(DataWprowadzeniaOd))
                    {
                        sql.Append(" and c.DATA_WPROWADZENIA >= @data_wprowadzenia_od");
                        // DateTime.Parse uses the current culture and throws FormatException on
                        // text it cannot read. An unparsable date therefore fails the whole list
                        // rather than being ignored.
                        cp.AddParameter("@data_wprowadzenia_od", DateTime.Parse(DataWprowadzeniaOd));
                    }
                    if (!string.IsNullOrEmpty(DataWprowadzeniaDo))
                    {
                        sql.Append(" and c.DATA_WPROWADZENIA < @data_wprowadzenia_do");
                        // The upper bound is the start of the next day and is exclusive, so a
                        // document entered late on the chosen day is still included. Filtering
                        // "to" day D gives DATA_WPROWADZENIA < D + 1 day at 00:00.
                        cp.AddParameter("@data_wprowadzenia_do", DateTime.Parse(DataWprowadzeniaDo).AddDays(1));
                    }
                    if (!string.IsNullOrEmpty(DataModyfikacjiOd))
                    {
                        sql.Append(" and dw.DATA_MODYFIKACJI >= @data_modyfikacji_od");
                        cp.AddParameter("@data_modyfikacji_od", DateTime.Parse(DataModyfikacjiOd));
                    }
                    if (!string.IsNullOrEmpty(DataModyfikacjiDo))
                    {
                        sql.Append(" and dw.DATA_MODYFIKACJI < @data_modyfikacji_do");
                        // Same exclusive next-day bound, applied to the current version's
                        // modification time.
                        cp.AddParameter("@data_modyfikacji_do", DateTime.Parse(DataModyfikacjiDo).AddDays(1));
                    }
                    // FiltrujPoDrzewku wymaga listy uporządkowanej według spraw
                    sql.Append(" order by s.id, dw.id");
                    // The command text is set only after every parameter has been added, because
                    // the SQL is built up piece by piece alongside them.
                    cp.CommandText = sql.ToString();

                    using (var r = cp.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // These int casts unbox the values directly, so a DBNull in STAN,
                            // USUNIETY or any other column cast with (int) or (string) here throws
                            // InvalidCastException.
                            int stan = (int)r["STAN"];
                            bool usuniety = (int)r["USUNIETY"] == 1;
                            // Editing inside or outside the DMS both count as edited, and an
                            // edited document cannot be deleted (CAN_DELETE).
                            bool edytowany = stan == (int)DmsDocumentStatus.EDYTOWANY || stan == (int)DmsDocumentStatus.EDYTOWANY_POZA;
                            // DMS_EDYTOWANY and DMS_POZA tell the two edit states apart, while
                            // EDYTOWANY covers both. MOZNA_KOPIOWAC and DELETED are always
                            // opposites of USUNIETY, and ID is the version id as text.
                            lista.Add(new WierszListyDokumentowDms
                            {
                                ID = r["ID"].ToString(),
                                MAIN_DOCUMENT_ID = (int)r["MAIN_DOCUMENT_ID"],
                                ID_FIRMY = (int)r["ID_FIRMY"],
                                NAZWA_FIRMY = (string)r["NAZWA_FIRMY"],
                                ID_SPRAWY = (int)r["ID_SPRAWY"],
                                NAZWA_SPRAWY = (string)r["NAZWA_SPRAWY"],
                                NUMER_PORZADKOWY = r["NUMER_PORZADKOWY"] as string,
                                NAZWA = r["NAZWA"] as string,
                                LINK = r["LINK"] as string,
                                TYP = (int)r["TYP"],
                                TYP_NAZWA = r["TYP_NAZWA"] as string,
                                WERSJA = r["WERSJA"].ToString(),
                                OSOBA_PROWADZACA = r["OS_PROWADZACA"] as string,
                                EDYTOWANY = edytowany,
                                STATUS = OpisStanu(stan),
                                RODZAJ = r["RODZAJ"] as string,
                                OPIS = r["UWAGI"] as string,
                                OPIS_WERSJI = r["OPIS"] as string,
                                WERSJA_FINALNA = stan == (int)DmsDocumentStatus.FINALNY,
                                DMS_EDYTOWANY = stan == (int)DmsDocumentStatus.EDYTOWANY,
                                DMS_POZA = stan == (int)DmsDocumentStatus.EDYTOWANY_POZA,
                                MOZNA_KOPIOWAC = !usuniety,
                                DELETED = usuniety,
                                OS_TWORZACA = r["OS_TWORZACA"] as string,
                                CAN_DELETE = !edytowany
                            });
                        }
                    }
                }
                // Rows come back in case order, then version id order, as the ORDER BY above
                // requires.
                return lista;
            }

            /// <summary>
            /// Adds no columns. It only names the table so that the list result is labelled
            /// DokumentyDms.GetLista.
            /// </summary>
            public DataTable DodajDodatkoweKolumny(DataTable query)
            {
                query.TableName = "DokumentyDms.GetLista";
                return query;
            }
        }

        #endregion

        #region Szczegóły

        /// <summary>Id wersji bieżącej dokumentu głównego albo 50079, gdy go nie ma.</summary>
        private int wersjaBiezaca(ConnectionProvider cp, int idDokumentuGlownego)
        {
            // The connection provider may come from a caller that has already used it, so its old
            // parameters are dropped first. A main document with no head = 1 version gives error
            // 50079.
            cp.ClearParameters();
            cp.CommandText = "select id from dokumenty_wersje where head = 1 and id_dokumentu = @id";
            cp.AddParameter("@id", idDokumentuGlownego);
            var id = cp.ExecuteScalar();
            if (id == null)
                throw new BOException("50079");
            return (int)id;
        }

        /// <summary>
        /// Szczegóły wersji dokumentu (id wersji, albo dokumentu głównego przy czyIdDokumentuGlownego):
        /// dane dokumentu i wersji, stan, prawo edycji i operacje, które serwer DMS dopuszcza dla tej wersji.
        /// </summary>
        public DataSet GetDaneSzczegolowe(int id, bool czyIdDokumentuGlownego)
        {
            // The table is replaced by the GetDataTable result below; its name is kept the same.
            var tabela = new DataTable("DokumentyDms.GetDaneSzczegolowe");
            using (var cp = CreateConnectionProvider())
            {
                // When a main document id is given, it is first turned into the id of its current
                // version, so everything below works on version ids.
                if (czyIdDokumentuGlownego)
                    id = wersjaBiezaca(cp, id);

                // The right is checked on the version id. A result of 0 is reported with the same
                // error 50079 as a missing document.
                int prawo = getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumentyDms", id, cp);
                if (prawo == 0)
                    throw new BOException("50079");

                // Clears the parameters left behind by wersjaBiezaca and getPrawo before this
                // query adds its own @id.
                cp.ClearParameters();
                cp.CommandText = "select dw.ID, dw.ID_DOKUMENTU, d.ID_SPRAWY, s.ID_FIRMY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, dw.NAZWA, " +
                    "d.DATA_WPROWADZENIA, d.DATA_WPLYWU, d.UWAGI, d.TYP, (select TYP_NAZWA from GETDOKTYPNAZWA(d.TYP)) as TYP_NAZWA, d.OS_WPROWADZAJACA, " +
                    "dw.OPIS as OPIS_WERSJI, dw.LINK, dw.WERSJA, dw.STAN, dw.HEAD, dw.LICZNIK_ZMIAN, dw.OS_TWORZACA, dw.DATA_MODYFIKACJI, " +
                    "d.USUNIETY, d.OS_USUWAJACA, d.WWW_UDOST " +
                    "from dokumenty_wersje dw join dokumenty d on d.id = dw.id_dokumentu join sprawy s on s.id = d.id_sprawy where dw.id = @id";
                cp.AddParameter("@id", id);
                tabela = cp.GetDataTable("DokumentyDms.GetDaneSzczegolowe", "HEAD", "USUNIETY", "WWW_UDOST");
                // The query filters on the version's primary key, so any result has one row, and
                // the code below reads only row 0.
                if (tabela.Rows.Count == 0)
                    throw new BOException("50079");

                // Each date column is swapped for a string column: read the value, drop the
                // column, add it again as a string (it moves to the end of the table) and write
                // the formatted text. DATA_WPLYWU gets the date mask, the other two the
                // date-and-time mask, and NULL becomes "".
                foreach (var kolumna in new[] { "DATA_WPROWADZENIA", "DATA_WPLYWU", "DATA_MODYFIKACJI" })
                {
                    var daty = tabela.Rows[0][kolumna];
                    tabela.Columns.Remove(kolumna);
                    tabela.Columns.Add(kolumna, typeof(string));
                    tabela.Rows[0][kolumna] = daty is DateTime data ? data.ToString(kolumna == "DATA_WPLYWU" ? maskaDaty : maskaDatyICzasu) : "";
                }
                tabela.Columns.Add("STAN_OPIS", typeof(string));
                tabela.Columns.Add("CZY_EDYTOWALNY", typeof(bool));
                tabela.Columns.Add("DATA_POBRANIA", typeof(string));
                tabela.Columns.Add("OPERACJE", typeof(string));
                var wiersz = tabela.Rows[0];
                wiersz["STAN_OPIS"] = OpisStanu((int)wiersz["STAN"]);
                // Only a non-client with the Edycja right may edit; any weaker right leaves the
                // form read-only.
                wiersz["CZY_EDYTOWALNY"] = prawo == (int)BOUser.Prawo.Edycja && !user.JestKlientem;
                // The read time is sent to the client, which passes it back to Insert as
                // dataPobrania. An empty or unparsable value there becomes DateTime.MaxValue.
                wiersz["DATA_POBRANIA"] = GetData(connectionString, true);
            }
            // Asked for after the connection is closed. The operations the DMS server allows for
            // this version are joined with commas, for example "a,b".
            tabela.Rows[0]["OPERACJE"] = string.Join(",", dmsAdapter.GetDocumentOperations(id));
            // Marks the added and changed values as unchanged, so the DataSet carries no pending
            // edits.
            tabela.AcceptChanges();
            var ds = new DataSet();
            ds.Tables.Add(tabela);
            return ds;
        }

        /// <summary>
        /// Answered by the DMS adapter rather than by a database query here.
        /// </summary>
        public int GetIdDokumentuGlownego(int id)
        {
            return dmsAdapter.GetDocumentMainId(id);
        }

        /// <summary>Wersje dokumentu, do którego należy wersja id, od najnowszej.</summary>
        public DataTable GetWersje(int id)
        {
            using (var cp = CreateConnectionProvider())
            {
                // The right is checked on the version that was passed in, and 0 gives 50079 as in
                // GetDaneSzczegolowe.
                if (getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumentyDms", id, cp) == 0)
                    throw new BOException("50079");
                cp.ClearParameters();
                // The subquery finds the main document of the given version, so every version of
                // that document is listed, highest WERSJA first.
                cp.CommandText = "select w.ID, w.WERSJA, w.NAZWA, w.OPIS, w.LINK, w.STAN, w.HEAD, w.OS_TWORZACA, w.LICZNIK_ZMIAN, w.DATA_MODYFIKACJI as DATA_MODYFIKACJI_DT " +
                    "from dokumenty_wersje w where w.id_dokumentu = (select id_dokumentu from dokumenty_wersje where id = @id) order by w.wersja desc";
                cp.AddParameter("@id", id);
                var tabela = cp.GetDataTable("DokumentyDms.GetWersje", "HEAD");
                tabela.Columns.Add("STAN_OPIS", typeof(string));
                tabela.Columns.Add("DATA_MODYFIKACJI", typeof(string));
                foreach (DataRow wiersz in tabela.Rows)
                {
                    wiersz["STAN_OPIS"] = OpisStanu((int)wiersz["STAN"]);
                    // The date is read from the temporary DATA_MODYFIKACJI_DT column and stored as
                    // text under the visible name; the temporary column is dropped after the loop.
                    wiersz["DATA_MODYFIKACJI"] = wiersz["DATA_MODYFIKACJI_DT"] is DateTime data ? data.ToString(maskaDatyICzasu) : "";
                }
                tabela.Columns.Remove("DATA_MODYFIKACJI_DT");
                tabela.AcceptChanges();
                return tabela;
            }
        }

        /// <summary>Rodzaje dokumentów do formularza nowego dokumentu.</summary>
        public DataTable GetKategorie()
        {
            using (var cp = CreateConnectionProvider())
            {
                // Only active document kinds are listed, and the name serves as both ID and label;
                // the domyslny flag is returned as domyslna.
                cp.CommandText = "select nazwa as id, nazwa, domyslny as domyslna from rodzaje_dokumentow where aktywny = 1 order by nazwa";
                return cp.GetDataTable("DokumentyDms.GetKategorie", "domyslna");
            }
        }

        /// <summary>Sprawy firmy do wyboru (toczące się i wybrana); dla firmy nieprzypisanej - biblioteka.</summary>
        public DataTable GetSprawy(int idFirmy, int idSprawy)
        {
            using (var cp = CreateConnectionProvider())
            {
                // Fetched before the branch because both the library row and the permission query
                // need it.
                int idSprawyNieprzypisanej = GetIdSprawyNieprzypisanej();
                // The unassigned company has no real cases, so a single row is built without a
                // query: the unassigned case id, named "Biblioteka", marked as the default.
                if (idFirmy.Equals(GetIdFirmyNieprzypisanej()))
                {
                    var biblioteka = new DataTable("DokumentyDms.GetSprawy");
                    biblioteka.Columns.Add("ID", typeof(int));
                    biblioteka.Columns.Add("NAZWA", typeof(string));
                    biblioteka.Columns.Add("DOMYSLNA", typeof(bool));
                    biblioteka.Rows.Add(idSprawyNieprzypisanej, "Biblioteka", true);
                    return biblioteka;
                }
                // Clients, system administrators and case administrators get every case of the
                // company that is either still open or is the case already selected, so a closed
                // case that is already chosen stays in the list.
                if (user.JestKlientem || user.PrAdmin > 0 || user.PrSprawyAdmin > 0)
                    cp.CommandText = "select s.id, s.nazwa from sprawy s where s.id_firmy = @idFirmy and (s.zakonczona = 0 or s.id = @idSprawy) order by s.nazwa";
                else
                {
                    // Other users get only cases granted by prawa_sprawy for their login, still
                    // open or already selected, and never the unassigned case. DISTINCT removes
                    // repeats when the function returns a case more than once.
                    cp.CommandText = "select distinct s.id, s.nazwa " +
                                     "from sprawy s join prawa_sprawy(1, @login) p on (s.id = p.id_sprawy and (s.zakonczona = 0 or s.id = @idSprawy)) and s.id <> @idNieprzypisanej " +
                                     "where s.id_firmy = @idFirmy order by s.nazwa";
                    cp.AddParameter("@login", user.Login);
                    cp.AddParameter("@idNieprzypisanej", idSprawyNieprzypisanej);
                }
                cp.AddParameter("@idFirmy", idFirmy);
                cp.AddParameter("@idSprawy", idSprawy);
                var tabela = cp.GetDataTable("DokumentyDms.GetSprawy");
                tabela.Columns.Add("DOMYSLNA", typeof(bool));
                foreach (DataRow wiersz in tabela.Rows)
                    wiersz["DOMYSLNA"] = (int)wiersz["ID"] == idSprawy;
                // With no selected case (0), the first case by name becomes the default. For
                // example, cases "A" and "B" with idSprawy 0 give A = true and B = false.
                if (idSprawy == 0 && tabela.Rows.Count > 0)
                    tabela.Rows[0]["DOMYSLNA"] = true;
                tabela.AcceptChanges();
                return tabela;
            }
        }

        /// <summary>Termin, do którego nowy dokument będzie dołączony (jak Kalendarz.GetTerminyDokumentu).</summary>
        public DataTable GetTermin(int idTerminu)
        {
            using (var cp = CreateConnectionProvider())
            {
                // The time comes from the database server, not the web server, so overdue terms
                // are judged by one clock.
                DateTime teraz = cp.AktulanyCzas(false);
                cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.OS_WYKONUJACA, t.DATA_WYKONANIA, kc.KOLOR " +
                    "from terminy t join kategorie_czynnosci kc on t.kategoria = kc.nazwa where t.id = @idTerminu";
                // Users without client status and without administrator or calendar administrator
                // rights see the term only if prawa_terminy grants it; otherwise the table stays
                // empty.
                if (!user.JestKlientem && user.PrAdmin <= 0 && user.PrKalendarzAdmin <= 0)
                {
                    cp.CommandText += " and t.id in (select id_terminu from prawa_terminy(1, @login))";
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idTerminu", idTerminu);
                // Named and shaped like the calendar's own result, so the client can treat this
                // row like any other term of the document.
                var tabela = new DataTable("Kalendarz.GetTerminyDokumentu");
                tabela.Columns.Add("ID", typeof(int));
                tabela.Columns.Add("OPIS", typeof(string));
                tabela.Columns.Add("DATA_OD", typeof(string));
                tabela.Columns.Add("DATA_DO", typeof(string));
                tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
                tabela.Columns.Add("OS_WYKONUJACA", typeof(string));
                tabela.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                tabela.Columns.Add("KOLOR", typeof(int));
                using (var r = cp.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var dataOd = (DateTime)r["DATA_OD"];
                        bool wykonany = !(r["DATA_WYKONANIA"] is DBNull);
                        // Font colour: grey once the term is done; black when its start is now or
                        // later; red when it started in the past and is not done. A term starting
                        // yesterday that is not done therefore shows red.
                        tabela.Rows.Add((int)r["ID"], r["OPIS"] as string, dataOd.ToString(maskaDatyICzasu), ((DateTime)r["DATA_DO"]).ToString(maskaDatyICzasu),
                            wykonany ? ((DateTime)r["DATA_WYKONANIA"]).ToString(maskaDatyICzasu) : "", r["OS_WYKONUJACA"] as string,
                            wykonany ? BOColor.szary : (DateTime.Compare(dataOd, teraz) >= 0 ? BOColor.czarny : BOColor.czerwony), r["KOLOR"]);
                    }
                }
                tabela.AcceptChanges();
                return tabela;
            }
        }

        /// <summary>Czynność, do której nowy dokument będzie dołączony (jak Czynnosci.GetCzynnosciDokumentu).</summary>
        public DataTable GetCzynnosc(int idCzynnosci)
        {
            using (var cp = CreateConnectionProvider())
            {
                // DATA_WYKONANIA is read into a temporary column and cast to DateTime below, so an
                // activity with no completion date throws during the conversion.
                cp.CommandText = "select c.ID, c.OPIS_WYKONANIA, c.CZAS, c.OS_WYKONUJACA, c.DATA_WYKONANIA as DATA_WYKONANIA_DT, c.ID_KPIR, c.OBCIAZYC, kc.KOLOR " +
                    "from czynnosci c join kategorie_czynnosci kc on c.kategoria = kc.nazwa where c.id = @idCzynnosci";
                // Same access rule as the term lookup, this time using activity administrator
                // rights and prawa_czynnosci.
                if (!user.JestKlientem && user.PrAdmin <= 0 && user.PrCzynnosciAdmin <= 0)
                {
                    cp.CommandText += " and c.id in (select id_czynnosci from prawa_czynnosci(1, @login))";
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idCzynnosci", idCzynnosci);
                var tabela = cp.GetDataTable("Czynnosci.GetCzynnosciDokumentu");
                tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
                tabela.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                foreach (DataRow wiersz in tabela.Rows)
                {
                    wiersz["DATA_WYKONANIA"] = ((DateTime)wiersz["DATA_WYKONANIA_DT"]).ToString(maskaDaty);
                    // Black only when ID_KPIR is null and OBCIAZYC equals 1; any other combination
                    // is grey. The two helper columns are then removed from the result.
                    wiersz["KOLOR_CZCIONKI"] = wiersz.IsNull("ID_KPIR") && (int)wiersz["OBCIAZYC"] == 1 ? BOColor.czarny : BOColor.szary;
                }
                tabela.Columns.Remove("DATA_WYKONANIA_DT");
                tabela.Columns.Remove("ID_KPIR");
                tabela.Columns.Remove("OBCIAZYC");
                tabela.AcceptChanges();
                return tabela;
            }
        }

        /// <summary>Koszt, do którego nowy dokument będzie dołączony (jak Dokumenty.GetKoszty).</summary>
        public DataTable GetKoszt(int idKosztu)
        {
            using (var cp = CreateConnectionProvider())
            {
                // The date is read as DATA_DT and returned as text in the DATA column formatted
                // with the date mask; the access rule follows the term and activity lookups, using
                // cost administrator rights and prawa_koszty.
                cp.CommandText = "select k.ID, OPIS, DATA as DATA_DT, KWOTA, WALUTA, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR from koszty k where k.id = @idKosztu";
                if (!user.JestKlientem && user.PrAdmin <= 0 && user.PrKosztyAdmin <= 0)
                {
                    cp.CommandText += " and k.id in (select id_kosztu from prawa_koszty(1, @login))";
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idKosztu", idKosztu);
                var tabela = cp.GetDataTable("Dokumenty.GetKoszty");
                tabela.Columns.Add("DATA", typeof(string));
                foreach (DataRow wiersz in tabela.Rows)
                    wiersz["DATA"] = ((DateTime)wiersz["DATA_DT"]).ToString(maskaDaty);
                tabela.Columns.Remove("DATA_DT");
                tabela.AcceptChanges();
                return tabela;
            }
        }

        /// <summary>Szablony dokumentów do wyboru przy tworzeniu dokumentu.</summary>
        public DataTable ListaSzablonowDokumentow()
        {
            using (var cp = CreateConnectionProvider())
            {
                // The template name serves as both ID and label; Insert's idSzablonu receives this
                // value.
                cp.CommandText = "select NAZWA as ID, NAZWA, OPIS, LOKALIZACJA from szablony_dok order by NAZWA";
                return cp.GetDataTable("DokumentyDms.ListaSzablonowDokumentow");
            }
        }

        #endregion

        #region Konfiguracja

        /// <summary>Pola formularza dokumentu DMS: typ, długość, obowiązkowość i czy klient je wysyła.</summary>
        public DataTable GetKonfiguracja()
        {
            // A fixed description of the form fields that does not read the database. MAX_DLUGOSC
            // is -1 on every non-text field and on several read-only text fields.
            var dt = new DataTable("DokumentyDms.GetKonfiguracja")
            {
                Columns = {
                    { "NAZWA", typeof(string) },
                    { "TYP", typeof(string) },
                    { "MAX_DLUGOSC", typeof(int) },
                    { "OBOWIAZKOWE", typeof(bool) },
                    { "MASKA", typeof(string) },
                    { "WYSYLAJ", typeof(bool) }
                }
            };
            // Rows with WYSYLAJ false (ID_FIRMY, NUMER_PORZADKOWY, OS_WPROWADZAJACA,
            // DATA_WPROWADZENIA, WERSJA, STAN, SESSION_ID) are shown but not sent back.
            // OPIS_WERSJI and LINK are sent but are not DOKUMENTY columns, so Insert reads them
            // separately.
            dt.Rows.Add("ID", "System.Int32", -1, false, "", true);
            // Required fields are ID_SPRAWY, ID_FIRMY, NAZWA and RODZAJ; for new documents, Insert
            // itself enforces only ID_SPRAWY and NAZWA.
            dt.Rows.Add("ID_SPRAWY", "System.Int32", -1, true, "", true);
            dt.Rows.Add("ID_FIRMY", "System.Int32", -1, true, "", false);
            dt.Rows.Add("NAZWA", "System.String", 255, true, "", true);
            dt.Rows.Add("RODZAJ", "System.String", 50, true, "", true);
            dt.Rows.Add("UWAGI", "System.String", 2000, false, "", true);
            dt.Rows.Add("NUMER_WEWNETRZNY", "System.String", 50, false, "", true);
            dt.Rows.Add("NR_DOKUMENTU", "System.String", 50, false, "", true);
            dt.Rows.Add("TYP", "System.Int32", -1, false, "", true);
            dt.Rows.Add("DATA_WPLYWU", "System.DateTime", -1, false, "", true);
            dt.Rows.Add("WWW_UDOST", "System.Int32", -1, false, "", true);
            dt.Rows.Add("OPIS_WERSJI", "System.String", 1000, false, "", true);
            dt.Rows.Add("LINK", "System.String", 1000, false, "", true);
            dt.Rows.Add("NUMER_PORZADKOWY", "System.String", -1, false, "", false);
            dt.Rows.Add("OS_WPROWADZAJACA", "System.String", -1, false, "", false);
            dt.Rows.Add("DATA_WPROWADZENIA", "System.DateTime", -1, false, "", false);
            dt.Rows.Add("WERSJA", "System.Int32", -1, false, "", false);
            dt.Rows.Add("STAN", "System.Int32", -1, false, "", false);
            dt.Rows.Add("SESSION_ID", "System.String", -1, false, "", false);
            dt.AcceptChanges();
            return dt;
        }

        /// <summary>Zapamiętane ustawienia wyszukiwania dokumentów (kolumna DOK tabeli SZUKAJ) dla listy DMS.</summary>
        public string GetUstawienieSzukaja()
        {
            // Returns null when nothing is saved. Otherwise each stored field name is mapped to
            // the matching list filter name with its type, for example RodzajDok to KATEGORIA, and
            // the result is returned as XML for the client.
            string parametry = getUstawieniaSzukaja("dok");
            if (string.IsNullOrEmpty(parametry))
                return null;
            var filtr = new XmlFilterReader(parametry);
            filtr.SetField("RodzajDok", "KATEGORIA", "String");
            filtr.SetField("DokUwagi", "UWAGI", "String");
            filtr.SetField("NrDokOd", "NRPORZADKOWYOD", "Integer");
            filtr.SetField("NrDokDo", "NRPORZADKOWYDO", "Integer");
            filtr.SetField("NumerWewD", "NRWEWNETRZNY", "String");
            filtr.SetField("NrDok", "NUMERPORZADKOWY", "String");
            filtr.SetField("DokDataWprowOd", "DATAWPROWADZENIAOD", "DateTime");
            filtr.SetField("DokDataWprowDo", "DATAWPROWADZENIADO", "DateTime");
            filtr.SetField("Plik", "NAZWA", "String");
            filtr.SetField("Wprowadzajacy", "OSOBAWPROWADZAJACA", "String");
            filtr.SetField("Zakonczona", "SPRAWYZAKONCZONE", "Integer");
            return filtr.GetClientXml();
        }

        #endregion

        #region Zapis dokumentu

        /// <summary>
        /// Unlike the dictionary indexer, a missing key gives null instead of KeyNotFoundException.
        /// Insert uses the indexer only for ID_SPRAWY and NAZWA, after checking they are not empty.
        /// </summary>
        private static string wartosc(Dictionary<string, string> dane, string klucz)
        {
            return dane.TryGetValue(klucz, out var w) ? w : null;
        }

        /// <summary>Plik dokumentu z szablonu KP tworzy serwer COM KPCom.KPDms (jak w ModyfikatorDokumentu).</summary>
        private byte[] plikZSzablonu(string idSzablonu, int idDokumentu)
        {
            try
            {
                // The COM server is looked up by ProgID without throwing. If it is not registered,
                // the type is null and CreateInstance throws, and the catch below turns that into
                // 50048.
                Type comMainType = Type.GetTypeFromProgID("KPCom.KPDms", false);
                object comMain = Activator.CreateInstance(comMainType);
                var csb = new DbConnectionStringBuilder { ConnectionString = connectionString };
                // Arguments in order: login, password, a "data source:initial catalog" string (for
                // example "host:base"), template id and document id as text. The connection string
                // must have both keys, or the indexer throws inside the try.
                object[] pars = { user.Login, user.Haslo, (string)csb["data source"] + ":" + (string)csb["initial catalog"], idSzablonu, idDokumentu.ToString() };
                var byRefModifier = new ParameterModifier(5);
                // Only the fifth argument, the document id, is passed by reference to the COM
                // property.
                byRefModifier[4] = true;
                // The SzablonKP property returns a file path, and its bytes become the new
                // document's content.
                var sciezka = (string)comMainType.InvokeMember("SzablonKP", BindingFlags.GetProperty, null, comMain, pars, new[] { byRefModifier }, null, null);
                return File.ReadAllBytes(sciezka);
            }
            catch (Exception ex)
            {
                // Every failure, from COM activation to reading the file, comes out as one error
                // code with the original as inner exception; Insert catches this BOException to
                // remove the new document.
                throw new BOException("50048", ex);
            }
        }

        /// <summary>Licznik zmian wersji w bazie; różny od licznikZmian klienta znaczy, że ktoś zmienił wersję.</summary>
        private bool czyLicznikAktualny(ConnectionProvider cp, int idWersji, int licznikZmian)
        {
            // Clears any earlier parameters because the caller's connection provider is reused. A
            // missing version gives 50079 rather than false.
            cp.ClearParameters();
            cp.CommandText = "select licznik_zmian from dokumenty_wersje where id = @id";
            cp.AddParameter("@id", idWersji);
            var licznik = cp.ExecuteScalar();
            if (licznik == null)
                throw new BOException("50079");
            // Optimistic check: a client that read counter 7 while the database now holds 8 gets
            // false, and the caller refuses the change.
            return (int)licznik == licznikZmian;
        }

        /// <summary>
        /// Zapisuje dokument. Nowy (idDokumentu 0) tworzy serwer DMS (dokument i pierwsza wersja), po czym zapisywane są
        /// pozostałe pola i powiązania; istniejący (id wersji) - pola dokumentu, opis i link wersji oraz powiązania.
        /// </summary>
        public DataTable Insert(int idDokumentu, string dataPobrania, bool wymus, Dictionary<string, string> dane, object plik, int idDokumentuZrodlowego, string idSzablonu, List<int> idDolaczonychCzynnosci, List<int> idDolaczonychTerminow, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan, string polaSprawaId, string polaCzynnosciId, string polaNumer, int wersja, int licznikZmian, Enums.DmsDocumentStatus stan)
        {
            DateTime data;
            // An empty or unparsable read time becomes DateTime.MaxValue before it is passed to
            // the insert helper.
            if (!DateTime.TryParse(dataPobrania, out data))
                data = DateTime.MaxValue;

            // Only the allowed DOKUMENTY columns are kept. The version fields OPIS_WERSJI and LINK
            // are read from dane separately.
            var pola = dane.Where(p => polaDokumentu.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            bool czyNowy = idDokumentu == 0;
            // For an existing document the incoming id is already a version id. For a new one it
            // is replaced by the id CreateFile returns.
            int idWersji = idDokumentu;

            if (czyNowy)
            {
                // Creating requires a non-client whose document right equals exactly 2; otherwise
                // 50068. A missing case gives 50014 and a missing name 50017, and all three checks
                // run before the DMS server is contacted.
                if (user.JestKlientem || user.PrDokumenty != 2)
                    throw new BOException("50068");
                if (string.IsNullOrEmpty(wartosc(dane, "ID_SPRAWY")))
                    throw new BOException("50014");
                if (string.IsNullOrEmpty(wartosc(dane, "NAZWA")))
                    throw new BOException("50017");

                DateTime dataWplywu;
                // The receipt date is sent as whole days counted from the fixed base date in the
                // code, so a date one day after it gives 1. A missing or unparsable date sends the
                // value -700000.
                int dniWplywu = DateTime.TryParse(wartosc(dane, "DATA_WPLYWU"), out dataWplywu) ? (int)(dataWplywu.Date - new DateTime(1899, 12, 30)).TotalDays : -700000;
                int typ;
                // A missing or non-numeric TYP leaves typ at 0, because TryParse sets the out
                // value to 0 on failure.
                int.TryParse(wartosc(dane, "TYP"), out typ);
                // The DMS server creates the main document and its first version and returns the
                // version id. A non-numeric ID_SPRAWY throws FormatException here, before anything
                // exists on the server.
                idWersji = dmsAdapter.CreateFile(int.Parse(dane["ID_SPRAWY"]), wartosc(dane, "UWAGI"), "", wartosc(dane, "RODZAJ"), dane["NAZWA"], dniWplywu,
                    user.Login, typ, wartosc(dane, "NUMER_WEWNETRZNY"), wartosc(dane, "LINK"), wartosc(dane, "OPIS_WERSJI"), wartosc(dane, "WWW_UDOST") == "1");

                byte[] tresc = null;
                // A template takes priority over copying a source document; at most one of them
                // supplies the file content.
                if (!string.IsNullOrEmpty(idSzablonu))
                {
                    try
                    {
                        // The COM server receives the main document id, not the version id.
                        tresc = plikZSzablonu(idSzablonu, dmsAdapter.GetDocumentMainId(idWersji));
                    }
                    catch (BOException)
                    {
                        // bez pliku z szablonu dokument nie zostaje: do kosza i z kosza
                        dmsAdapter.DeleteDocument(idWersji, user.Login, false);
                        // Deleting first without and then with absolute matches the in-code
                        // comment: the document is moved to the trash and then removed from it.
                        // The original exception is then rethrown.
                        dmsAdapter.DeleteDocument(idWersji, user.Login, true);
                        throw;
                    }
                }
                else if (idDokumentuZrodlowego > 0)
                {
                    try
                    {
                        // The file of the source document is read through the adapter and written
                        // to the new version below.
                        tresc = dmsAdapter.GetDocumentFile(idDokumentuZrodlowego);
                    }
                    catch (DmsSynchronizerFileOperationFailedException)
                    {
                        // dokument źródłowy bez pliku (np. link) - kopiowane są tylko dane
                    }
                }
                // When there is neither a template nor a readable source file, the new document
                // keeps whatever content CreateFile gave it.
                if (tresc != null)
                    dmsAdapter.SetDocumentFile(idWersji, tresc);
            }
            else
            {
                using (var cp = CreateConnectionProvider())
                {
                    // Existing documents require the Edycja right on this version and must not
                    // belong to a client; otherwise 50005. This check uses its own connection,
                    // closed before the transaction starts.
                    if (getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumentyDms", idWersji, cp) != (int)BOUser.Prawo.Edycja || user.JestKlientem)
                        throw new BOException("50005");
                }
            }

            // Both paths resolve the main document id, which becomes the DOKUMENTY key and
            // overwrites any ID the client sent.
            int idDokumentuGlownego = dmsAdapter.GetDocumentMainId(idWersji);
            pola["ID"] = idDokumentuGlownego.ToString();
            DataTable wynik;
            try
            {
                using (var cp = CreateConnectionProvider())
                {
                    // The counter check, the row write and the link tables share one transaction,
                    // and the version update below is given the same connection provider.
                    cp.BeginTransaction();
                    // Only existing documents are checked, and wymus skips the check. On a
                    // mismatch the transaction is rolled back and a failure row is returned
                    // without touching the DMS server or raising its counter.
                    if (!czyNowy && !wymus && !czyLicznikAktualny(cp, idWersji, licznikZmian))
                    {
                        cp.RollBackTransaction();
                        wynik = wynikOperacji("DokumentyDms.Insert", idWersji, false, "Dokument został zmieniony przez innego użytkownika.");
                        wynik.Columns.Add("ID_DOKUMENTU", typeof(int));
                        wynik.Rows[0]["ID_DOKUMENTU"] = idDokumentuGlownego;
                        return wynik;
                    }
                    // Forcing is on for new documents and when wymus is set, and the read time
                    // parsed above goes along with the fields.
                    wynik = insert(cp, TableId.DOKUMENTY_TABLE_ID, "dokumenty", new ModyfikatorInsertaDms(), wymus || czyNowy, data, pola);
                    if ((bool)wynik.Rows[0]["UDALO_SIE"])
                    {
                        // For existing documents the version description and link are updated only
                        // when the client sent those keys; a key sent with a null value still
                        // triggers the update, with null. The file name is read back first and
                        // passed as it is.
                        if (!czyNowy && (dane.ContainsKey("OPIS_WERSJI") || dane.ContainsKey("LINK")))
                            dmsAdapter.UpdateDocumentVersion(cp, idWersji, new Adapters.DmsAccess(cp).GetDocumentFileName(idWersji), wartosc(dane, "OPIS_WERSJI"), wartosc(dane, "LINK"));
                        // Null lists are passed as empty lists.
                        wsDokumenty.UpdateCzynnosciITerminyDokumentow(cp, idDokumentuGlownego, idDolaczonychCzynnosci ?? new List<int>(), idDolaczonychTerminow ?? new List<int>());
                        // Costs and tasks are rewritten, so the lists sent here replace the stored
                        // links entirely.
                        zapiszPowiazania(cp, "dokumenty_koszty", "id_koszty", "GEN_DOKUMENTY_KOSZTY", idDokumentuGlownego, idDolaczonychKosztow);
                        zapiszPowiazania(cp, "dokumenty_zadania", "id_zadania", "GEN_DOKUMENTY_ZADANIA", idDokumentuGlownego, idDolaczonychZadan);
                        cp.EndTransaction();
                    }
                    else
                    {
                        // On refusal nothing is kept. Unless the result has a ZLY_NUMER_WEWNETRZNY
                        // column, KTO is rewritten into a sentence naming who changed the document
                        // and when, from KTO and KIEDY.
                        cp.RollBackTransaction();
                        if (!wynik.Columns.Contains("ZLY_NUMER_WEWNETRZNY"))
                            wynik.Rows[0]["KTO"] = "Dokument został zmodyfikowany wcześniej przez " + (string)wynik.Rows[0]["KTO"] + " o godzinie " + (string)wynik.Rows[0]["KIEDY"];
                    }
                }
            }
            catch
            {
                // Any exception from the database step removes a newly created document from the
                // DMS server (trash, then permanent), so no server-side document is left without
                // its row. Existing documents are left as they are, and the exception is rethrown.
                if (czyNowy)
                {
                    // bez zapisu w bazie dokument nie zostaje na serwerze DMS: do kosza i z kosza
                    dmsAdapter.DeleteDocument(idWersji, user.Login, false);
                    dmsAdapter.DeleteDocument(idWersji, user.Login, true);
                }
                throw;
            }

            // These follow-up steps run only after a successful commit. A new document fires the
            // create event with its main id, and an existing one has its version's change counter
            // raised.
            if ((bool)wynik.Rows[0]["UDALO_SIE"])
            {
                if (czyNowy)
                    dmsAdapter.DispatchDocumentCreateEvent(idDokumentuGlownego);
                else
                    dmsAdapter.IncreaseChangeCount(idWersji);

                // With a field number given, the document is attached to that field of a case, or
                // else of an activity; the case wins when both ids are present. Non-numeric ids
                // throw FormatException after the commit.
                if (!string.IsNullOrEmpty(polaNumer))
                {
                    if (!string.IsNullOrEmpty(polaSprawaId))
                        new WSSprawy(connectionString, user, "", this, dmsAdapter).DoPolaDolaczModul(int.Parse(polaSprawaId), idDokumentuGlownego, int.Parse(polaNumer));
                    else if (!string.IsNullOrEmpty(polaCzynnosciId))
                        new WSCzynnosci(connectionString, user, "").DoPolaDolaczModul(int.Parse(polaCzynnosciId), idDokumentuGlownego, int.Parse(polaNumer));
                }
            }

            // The result carries both ids, whether or not the save succeeded: ID is the version id
            // and ID_DOKUMENTU the main document id.
            wynik.Columns.Add("ID_DOKUMENTU", typeof(int));
            wynik.Rows[0]["ID"] = idWersji;
            wynik.Rows[0]["ID_DOKUMENTU"] = idDokumentuGlownego;
            wynik.AcceptChanges();
            return wynik;
        }

        /// <summary>
        /// Replaces a document's links in one link table. The table, column and generator names are
        /// put straight into the SQL, so callers pass fixed literals and only the ids travel as
        /// parameters.
        /// </summary>
        private void zapiszPowiazania(ConnectionProvider cp, string tabela, string kolumna, string generator, int idDokumentu, List<int> idPowiazanych)
        {
            cp.ClearParameters();
            // Deletes first, so a null or empty list leaves the document with no links in this
            // table.
            cp.CommandText = "delete from " + tabela + " where id_dokumenty = @id";
            cp.AddParameter("@id", idDokumentu);
            cp.ExecuteNonQuery();
            foreach (var id in idPowiazanych ?? new List<int>())
            {
                cp.ClearParameters();
                // Each row gets a new key from GEN_ID on the named generator, raised by 1 per
                // insert.
                cp.CommandText = "insert into " + tabela + "(id, " + kolumna + ", id_dokumenty) values(GEN_ID(" + generator + ", 1), @id_powiazany, @id_dokumentu)";
                cp.AddParameter("@id_powiazany", id);
                cp.AddParameter("@id_dokumentu", idDokumentu);
                cp.ExecuteNonQuery();
            }
        }

        #endregion

        #region Wersje

        /// <summary>
        /// Builds the single-row result of a version operation. It opens its own connection to read
        /// the version's current state and counter, so the client gets the values as they are after
        /// the operation.
        /// </summary>
        private DataTable wynikOperacji(string nazwa, int idWersji, bool udaloSie, string komunikat)
        {
            var tabela = new DataTable(nazwa);
            tabela.Columns.Add("ID", typeof(int));
            tabela.Columns.Add("UDALO_SIE", typeof(bool));
            tabela.Columns.Add("KOMUNIKAT", typeof(string));
            tabela.Columns.Add("STAN", typeof(int));
            tabela.Columns.Add("STAN_OPIS", typeof(string));
            tabela.Columns.Add("LICZNIK_ZMIAN", typeof(int));
            var wiersz = tabela.NewRow();
            wiersz["ID"] = idWersji;
            wiersz["UDALO_SIE"] = udaloSie;
            wiersz["KOMUNIKAT"] = komunikat;
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = "select stan, licznik_zmian from dokumenty_wersje where id = @id";
                cp.AddParameter("@id", idWersji);
                using (var r = cp.ExecuteReader())
                {
                    // If the version no longer exists, STAN, STAN_OPIS and LICZNIK_ZMIAN stay
                    // DBNull while ID, UDALO_SIE and KOMUNIKAT are still filled.
                    if (r.Read())
                    {
                        wiersz["STAN"] = (int)r["STAN"];
                        wiersz["STAN_OPIS"] = OpisStanu((int)r["STAN"]);
                        wiersz["LICZNIK_ZMIAN"] = (int)r["LICZNIK_ZMIAN"];
                    }
                }
            }
            tabela.Rows.Add(wiersz);
            tabela.AcceptChanges();
            return tabela;
        }

        /// <summary>
        /// Wspólny przebieg operacji na wersji: prawo edycji, licznik zmian, operacja serwera DMS (zwraca id wersji
        /// bieżącej po operacji), zwiększenie licznika. Odmowy serwera DMS wracają jako UDALO_SIE = false z komunikatem.
        /// </summary>
        private DataTable operacjaNaWersji(string nazwa, int idWersji, int licznikZmian, Func<int> operacja)
        {
            // The right and the counter are checked on a short-lived connection that is closed
            // before the DMS call, so no transaction stays open during the server operation.
            using (var cp = CreateConnectionProvider())
            {
                // Clients, and anyone without the Edycja right on this version, get 50005 before
                // the counter is read.
                if (user.JestKlientem || getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumentyDms", idWersji, cp) != (int)BOUser.Prawo.Edycja)
                    throw new BOException("50005");
                // A stale counter returns a failure row and the operation never runs.
                if (!czyLicznikAktualny(cp, idWersji, licznikZmian))
                    return wynikOperacji(nazwa, idWersji, false, "Dokument został zmieniony przez innego użytkownika.");
            }
            int idWyniku;
            try
            {
                // The lambda returns the id of the version that is current after the operation; it
                // may differ from idWersji, for example after a new version is created.
                idWyniku = operacja();
            }
            catch (DmsDeadLockException ex)
            {
                return wynikOperacji(nazwa, idWersji, false, ex.Message);
            }
            catch (DmsUserFriendlyException ex)
            {
                return wynikOperacji(nazwa, idWersji, false, ex.UserMessage);
            }
            catch (DmsSynchronizerFileOperationFailedException ex)
            {
                logger.Debug(ex, "DMS odmówił operacji " + nazwa + " na wersji " + idWersji);
                return wynikOperacji(nazwa, idWersji, false, "Operacja niedostępna w obecnym stanie dokumentu.");
            }
            catch (DmsSynchronizerException ex)
            {
                throw new BOException("50072", ex);
            }
            // The counter is raised on the returned version, and the result row reports that
            // version with its fresh state.
            dmsAdapter.IncreaseChangeCount(idWyniku);
            return wynikOperacji(nazwa, idWyniku, true, null);
        }

        /// <summary>Nowa wersja (edytowana) z bieżącej; z historycznej - nowa wersja bieżąca na jej podstawie.</summary>
        public DataTable NowaWersja(int idDokumentu, int licznikZmian)
        {
            // Creates a new version from the given one; the id returned by the adapter becomes the
            // result's ID.
            return operacjaNaWersji("DokumentyDms.NowaWersja", idDokumentu, licznikZmian, () => dmsAdapter.CreateNewVersion(idDokumentu, user.Login));
        }

        public DataTable NowaWersjaZHistorycznej(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            return operacjaNaWersji("DokumentyDms.NowaWersjaZHistorycznej", idDokumentu, licznikZmian, () =>
            {
                // The new version is created first and then given the name, description and link
                // passed in, so it does not keep the values of the version it came from.
                int nowa = dmsAdapter.CreateNewVersion(idDokumentu, user.Login);
                dmsAdapter.UpdateDocumentVersion(nowa, nazwa, opisWersji, url);
                return nowa;
            });
        }

        /// <summary>Zapisuje nazwę, opis i link edytowanej wersji i kończy edycję: wersja staje się bieżącą, poprzednie historycznymi.</summary>
        public DataTable ZapiszWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            return operacjaNaWersji("DokumentyDms.ZapiszWersje", idDokumentu, licznikZmian, () =>
            {
                // The edits are written before saving, so the version becomes current with the new
                // name, description and link; SaveVersion returns the id reported in the result.
                dmsAdapter.UpdateDocumentVersion(idDokumentu, nazwa, opisWersji, url);
                return dmsAdapter.SaveVersion(idDokumentu, user.Login);
            });
        }

        /// <summary>Anuluje edytowaną wersję; bieżącą zostaje poprzednia.</summary>
        public DataTable AnulujWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            // The id returned by CancelVersion is reported in the result.
            return operacjaNaWersji("DokumentyDms.AnulujWersje", idDokumentu, licznikZmian, () => dmsAdapter.CancelVersion(idDokumentu, user.Login));
        }

        public DataTable UtworzFinalna(int idDokumentu, int licznikZmian)
        {
            return operacjaNaWersji("DokumentyDms.UtworzFinalna", idDokumentu, licznikZmian, () =>
            {
                // Making a version final keeps the same version, so the same id is returned, and
                // its new state is read back by wynikOperacji.
                dmsAdapter.CreateFinalVersion(idDokumentu, user.Login);
                return idDokumentu;
            });
        }

        public DataTable AnulujFinalna(int idDokumentu, int licznikZmian)
        {
            return operacjaNaWersji("DokumentyDms.AnulujFinalna", idDokumentu, licznikZmian, () =>
            {
                // Also keeps the id; only the version's state changes, and wynikOperacji reads it
                // back.
                dmsAdapter.CancelFinalVersion(idDokumentu, user.Login);
                return idDokumentu;
            });
        }

        /// <summary>
        /// Usuwa dokumenty do kosza albo całkowicie (absolute); id to id wersji albo, bez isVersionId, dokumentów głównych.
        /// Zwraca komunikaty dla użytkownika o dokumentach, których nie usunięto.
        /// </summary>
        public string[] UsunDokumenty(int[] idDokumentow, bool absolute, bool isVersionId)
        {
            var komunikaty = new List<string>();
            // A null array gives an empty result. Each document is handled on its own, so one
            // failure does not stop the others.
            foreach (int id in idDokumentow ?? new int[0])
            {
                // Without isVersionId, each id is a main document id and is first resolved to its
                // head version.
                int idWersji = isVersionId ? id : dmsAdapter.GetHeadVersionIdByMainDocumentId(id);
                // A missing right adds a message with the file name and skips the document without
                // calling the DMS server.
                if (!mozeEdytowac(idWersji, "Nie masz uprawnień do usunięcia dokumentu '{0}'.", komunikaty))
                    continue;
                string komunikat;
                try
                {
                    // A non-empty string from the adapter is treated as a message for the user;
                    // empty means the document was deleted.
                    komunikat = dmsAdapter.DeleteDocument(idWersji, user.Login, absolute);
                }
                catch (DmsSynchronizerFileOperationFailedException)
                {
                    // The refusal message uses the version's file name, read through a DmsAccess
                    // built from the connection string and user.
                    komunikat = string.Format("Dokumentu '{0}' nie można usunąć w obecnym stanie.", new Adapters.DmsAccess(connectionString, user).GetDocumentFileName(idWersji));
                }
                catch (DmsDeadLockException ex)
                {
                    komunikat = ex.Message;
                }
                if (!string.IsNullOrEmpty(komunikat))
                    komunikaty.Add(komunikat);
            }
            return komunikaty.ToArray();
        }

        /// <summary>Czy użytkownik (nie klient) ma prawo edycji dokumentu (id wersji); bez niego dopisuje komunikat z nazwą pliku.</summary>
        private bool mozeEdytowac(int idWersji, string komunikat, List<string> komunikaty)
        {
            using (var cp = CreateConnectionProvider())
            {
                // Each document opens its own connection. Clients never pass, and non-clients need
                // exactly the Edycja right.
                if (!user.JestKlientem && getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumentyDms", idWersji, cp) == (int)BOUser.Prawo.Edycja)
                    return true;
                // The message pattern's {0} is filled with the version's file name.
                komunikaty.Add(string.Format(komunikat, new Adapters.DmsAccess(cp).GetDocumentFileName(idWersji)));
                return false;
            }
        }

        /// <summary>Przywraca dokumenty (id wersji) z kosza; komunikaty o dokumentach, których nie przywrócono.</summary>
        public string[] PrzywrocDokumenty(int[] idDokumentow)
        {
            var komunikaty = new List<string>();
            // Unlike UsunDokumenty, ids here are always version ids. The flow is the same: right
            // check, adapter call, and a message only when there is something to report.
            foreach (int idWersji in idDokumentow ?? new int[0])
            {
                if (!mozeEdytowac(idWersji, "Nie masz uprawnień do przywrócenia dokumentu '{0}'.", komunikaty))
                    continue;
                string komunikat;
                try
                {
                    komunikat = dmsAdapter.RestoreDocument(idWersji, user.Login);
                }
                catch (DmsSynchronizerFileOperationFailedException)
                {
                    // A DMS refusal to restore becomes a message with the file name; other
                    // exceptions propagate.
                    komunikat = string.Format("Dokumentu '{0}' nie można przywrócić.", new Adapters.DmsAccess(connectionString, user).GetDocumentFileName(idWersji));
                }
                if (!string.IsNullOrEmpty(komunikat))
                    komunikaty.Add(komunikat);
            }
            return komunikaty.ToArray();
        }

        #endregion

        #region IWSDokumenty (powiązania dokumentów z innymi modułami - te same tabele co bez DMS)

        public int DolaczDokumentyTerminuDoCzynnosci(int idTerminu, int idCzynnosci)
        {
            // This and the following link methods pass straight to the non-DMS module, which uses
            // the same link tables; each call goes through a new WSDokumenty.
            return wsDokumenty.DolaczDokumentyTerminuDoCzynnosci(idTerminu, idCzynnosci);
        }

        public DataTable GetDokumentyCzynnosci(int id)
        {
            return wsDokumenty.GetDokumentyCzynnosci(id);
        }

        public DataTable GetDokumentySprawy(int id)
        {
            return wsDokumenty.GetDokumentySprawy(id);
        }

        public DataTable GetDokumentyTerminu(int id)
        {
            return wsDokumenty.GetDokumentyTerminu(id);
        }

        public void PrzeniesDokumentyZadaniaDoCzynnosci(int idZadania, int idCzynnosci)
        {
            wsDokumenty.PrzeniesDokumentyZadaniaDoCzynnosci(idZadania, idCzynnosci);
        }

        /// <summary>Podstawowe dane dokumentu (id wersji) do dołączenia w innym module; ID to dokument główny.</summary>
        public DataTable GetSimpleData(int idDokumentu, string resultTableName)
        {
            // Reuses GetDaneSzczegolowe with a version id, so the same right check, error 50079
            // and DMS operations call apply. DATA_WPROWADZENIA is already a formatted string
            // there, which is why it is read as a string.
            var dane = GetDaneSzczegolowe(idDokumentu, false).Tables[0];
            return (from p in dane.AsEnumerable()
                    select new
                    {
                        // ID is the main document id, not the version id. LOKALIZACJA is empty,
                        // and NAZWA_LOKALIZACJA repeats the name.
                        ID = p.Field<int>("ID_DOKUMENTU"), NAZWA = p.Field<string>("NAZWA"), LOKALIZACJA = "", NAZWA_LOKALIZACJA = p.Field<string>("NAZWA"),
                        RODZAJ = p.Field<string>("RODZAJ"), NUMER_PORZADKOWY = p.Field<string>("NUMER_PORZADKOWY"), NUMER_WEWNETRZNY = p.Field<string>("NUMER_WEWNETRZNY"),
                        TYP = p.Field<int>("TYP"), TYP_NAZWA = p.Field<string>("TYP_NAZWA"), OS_WPROWADZAJACA = p.Field<string>("OS_WPROWADZAJACA"),
                        DATA_WPROWADZENIA = p.Field<string>("DATA_WPROWADZENIA"), UWAGI = p.Field<string>("UWAGI")
                    }).ToDataTable(resultTableName);
        }

        public DataTable GetDokumentyWybor(int idSprawy)
        {
            // Passed to the non-DMS module unchanged.
            return wsDokumenty.GetDokumentyWybor(idSprawy);
        }

        #endregion
    }
}
