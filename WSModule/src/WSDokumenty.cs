/*
 * Serves the document part of the web service: it reads document lists and details under the
 * caller's rights, keeps a document's links to activities, terms, costs and tasks, saves documents
 * while copying an uploaded temporary file into place, and lists folders. Employees see documents
 * through the prawa_dokumenty rights join, plus an optional group or own-only filter from
 * PrDokGrupy. Clients (JestKlientem) get queries without that join, narrowed by www_udost when
 * UdostepnijSzczegolyFirmom is set. Paths move between three forms: the stored LOKALIZACJA, a
 * network form built from mapped-drive pairs, and a virtual \Key\rest form built from configured
 * safe directories. Download markers written by InfoOPobraniuWstaw are what Insert later compares
 * with the file's write time to detect changes made elsewhere.
 */
using DAL;

namespace WSModule
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;

    using BO;
    using NLog;
    using WSModule.Extenders;
    using WSModule.ListGenerators;
    using WSModule.InsertModifiers;

    /// <summary>
    /// The user, connectionString and date masks come from WSBase, not from this class. Public
    /// methods that query the database open their own provider with CreateConnectionProvider inside
    /// a using block. Methods that take a ConnectionProvider parameter run on the caller's
    /// connection and inside whatever transaction the caller has started.
    /// </summary>
    public class WSDokumenty : WSBase, IWSDokumenty
    {

        #region Private Fields

        /// <summary>
        /// A single static NLog logger shared by instance and static members; the static path
        /// helpers write their step-by-step Trace output through it.
        /// </summary>
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Passes the connection string, the acting user and the right name straight to WSBase,
        /// which the queries below then read through the inherited user and connectionString
        /// members.
        /// </summary>
        public WSDokumenty(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo) {
        }

        /// <summary>
        /// Leaves all setup to the parameterless WSBase constructor; methods that read user or open
        /// a provider depend on what that base sets.
        /// </summary>
        public WSDokumenty() : base() {
            
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Metoda pobiera dokumenty przypisane do danej sprawy
        /// </summary>
        /// <param name="id">identyfikator sprawy</param>
        /// <returns>lista dokuemntow posortowana poatrybucde id</returns>
        public DataTable GetDokumentySprawy(int id) {
            DataTable resultDataTable;
            using (var cp = CreateConnectionProvider()) {
                // A client sees every non-deleted document of the case with no rights-function
                // join; usuniety counts as not deleted when it is either NULL or 0.
                if (user.JestKlientem) {
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d where d.id_sprawy = @idSprawy and (d.usuniety is null or d.usuniety = 0)";
                    // For clients with UdostepnijSzczegolyFirmom set, only documents flagged
                    // www_udost = 1 stay in the result; the condition is appended to the WHERE
                    // clause built just above.
                    if (user.UdostepnijSzczegolyFirmom) {
                        cp.CommandText += " and d.www_udost = 1 ";
                    }
                } else {
                    // PrDokGrupy 1 keeps documents entered by anyone sharing a group with the
                    // login, 2 keeps only the login's own documents, and any other value adds no
                    // filter. The second if overwrites the first, so exactly one filter text or
                    // none is appended.
                    string addFilter = "";
                    if (user.PrDokGrupy == 1) { //wszyscy z mojej grupy

                        addFilter = " and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";

                    }
                    if (user.PrDokGrupy == 2) {// tylko ja
                        addFilter = " and (d.OS_WPROWADZAJACA = @login) ";
                    }
                    // prawa_dokumenty(1, @login) acts as the rights gate: a document with no
                    // matching row for this login is dropped by the inner join before the group
                    // filter applies.
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d " + "join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu and d.id_sprawy = @idSprawy and (d.usuniety is null or d.usuniety = 0) " + addFilter;
                    // @login is bound only in the employee branch, because only that query text
                    // refers to it.
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idSprawy", id);
                resultDataTable = cp.GetDataTable("Dokumenty.GetDokumentySprawy");
                // The two computed columns are added after the fill, so they start empty and are
                // filled row by row in the loop below.
                resultDataTable.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                resultDataTable.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(System.Boolean));
                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    // The date is turned into a display string with the configured mask. The cast
                    // requires DATA_WPROWADZENIA to be non-null; a DBNull value would make it
                    // throw.
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    // The flag is true when the stored location, once converted to its network
                    // form, falls under a safe directory. For example, a location whose network
                    // form starts with a safe directory's path gives a non-empty virtual path,
                    // hence true; otherwise the helper returns an empty string and the flag is
                    // false.
                    row["CZY_ZAUFANA_LOKALIZACJA"] = GetSciezkaWirtualnaPodfunkcja(ZamienNaSciezkeSieciowa(row["LOKALIZACJA"] as string)).Length != 0;
                    row.EndEdit();
                }
                // The raw date column can only be dropped after the loop, because every iteration
                // reads it. AcceptChanges then marks the edited rows as unchanged, so callers
                // receive a table with no pending row states.
                resultDataTable.Columns.Remove("DATA_WPROWADZENIA_DT");
                resultDataTable.AcceptChanges();
            }
            return resultDataTable;
        }

        /// <summary>
        /// Metoda pobiera dokumenty przypisane do danej czynnosci
        /// </summary>
        /// <param name="id">identyfikator czynnosci</param>
        /// <returns>lista dokuemntow posortowana poatrybucde id</returns>
        public DataTable GetDokumentyCzynnosci(int id) {
            DataTable resultDataTable;
            using (var cp = CreateConnectionProvider()) {
                // Client query: the document is reached through its link row in
                // dokumenty_terminy_czynnosci that points at the requested activity.
                if (user.JestKlientem) {
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d "
                        + "join dokumenty_terminy_czynnosci dtc on dtc.dokument_id = d.id "
                        + "join czynnosci c on c.id = @idCzynnosci and dtc.czynnosc_id = c.id ";
                    // Same www_udost narrowing as for case documents; here it is appended to the
                    // last join condition.
                    if (user.UdostepnijSzczegolyFirmom) {
                        cp.CommandText += " and d.www_udost = 1 ";
                    }
                } else {
                    // Same PrDokGrupy rule as GetDokumentySprawy: 1 keeps group members'
                    // documents, 2 keeps own documents, anything else adds no filter.
                    string addFilter = "";
                    if (user.PrDokGrupy == 1) { //wszyscy z mojej grupy
                        addFilter = " and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol= @login))) ";
                    }
                    if (user.PrDokGrupy == 2) {// tylko ja
                        addFilter = " and (d.OS_WPROWADZAJACA = @login) ";
                    }
                    // The rights join comes first; the link table and the activity join then keep
                    // only documents tied to @idCzynnosci.
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu "
                        + "join dokumenty_terminy_czynnosci dtc on dtc.dokument_id = d.id "
                        + "join czynnosci c on c.id = @idCzynnosci and dtc.czynnosc_id = c.id " + addFilter;
                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idCzynnosci", id);
                resultDataTable = cp.GetDataTable("Dokumenty.GetDokumentyCzynnosci");
                // Post-processing matches GetDokumentySprawy: a formatted date string, the
                // trusted-location flag, and then removal of the raw date column.
                resultDataTable.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                resultDataTable.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(System.Boolean));
                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["CZY_ZAUFANA_LOKALIZACJA"] = GetSciezkaWirtualnaPodfunkcja(ZamienNaSciezkeSieciowa(row["LOKALIZACJA"] as string)).Length != 0;
                    row.EndEdit();
                }
                resultDataTable.Columns.Remove("DATA_WPROWADZENIA_DT");
                resultDataTable.AcceptChanges();
            }
            return resultDataTable;
        }

        /// <summary>
        /// Metoda pobiera dokumenty przypisane do danego terminu
        /// </summary>
        /// <param name="id">identyfikator terminu</param>
        /// <returns>lista dokuemntow posortowana poatrybucde id</returns>
        public DataTable GetDokumentyTerminu(int id) {
            DataTable resultDataTable;
            using (var cp = CreateConnectionProvider()) {
                // Client query for a term: documents are matched through link rows whose termin_id
                // equals @idTerminu.
                if (user.JestKlientem) {
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d "
                        + "join dokumenty_terminy_czynnosci dtc on dtc.dokument_id = d.id "
                        + "join terminy t on t.id = @idTerminu and dtc.termin_id = t.id ";
                    if (user.UdostepnijSzczegolyFirmom) {
                        cp.CommandText += " and d.www_udost = 1 ";
                    }
                } else {
                    // Group or own-only filter chosen from PrDokGrupy, exactly as in the case and
                    // activity variants.
                    string addFilter = "";
                    if (user.PrDokGrupy == 1) { //wszyscy z mojej grupy
                        addFilter = " and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";
                    }
                    if (user.PrDokGrupy == 2) {// tylko ja
                        addFilter = " and (d.OS_WPROWADZAJACA = @login) ";
                    }
                    // The employee query differs from the activity variant only in joining terminy
                    // on termin_id instead of czynnosci.
                    cp.CommandText =
                        "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI "
                        + "from dokumenty d join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu "
                        + "join dokumenty_terminy_czynnosci dtc on dtc.dokument_id = d.id "
                        + "join terminy t on t.id = @idTerminu and dtc.termin_id = t.id " + addFilter;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idTerminu", id);
                resultDataTable = cp.GetDataTable("Dokumenty.GetDokumentyTerminu");
                // Same post-processing as the other two list methods, so all three return
                // identical column sets.
                resultDataTable.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                resultDataTable.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(System.Boolean));
                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["CZY_ZAUFANA_LOKALIZACJA"] = GetSciezkaWirtualnaPodfunkcja(ZamienNaSciezkeSieciowa(row["LOKALIZACJA"] as string)).Length != 0;
                    row.EndEdit();
                }
                resultDataTable.Columns.Remove("DATA_WPROWADZENIA_DT");
                resultDataTable.AcceptChanges();
            }
            return resultDataTable;
        }

        /// <summary>
        /// Metoda przenosi dokumenty przypisane do danego zadania do podanej czynosci 
        /// </summary>
        /// <param name="idZadania">identyfikator zadania</param>
        /// <param name="idCzynnosci">identyfikator czynności</param>
        public void PrzeniesDokumentyZadaniaDoCzynnosci(int idZadania, int idCzynnosci)
        {
            // The insert and the delete share one transaction, so links move atomically: after the
            // call, a task either still owns its documents or the activity owns them.
            using (var cp = this.CreateConnectionProvider())
            {
              cp.BeginTransaction();
              // Each DOKUMENTY_ZADANIA row of the task becomes a new link row tied to the
              // activity, with its id taken from the GEN_DOK_CZY_TER generator. A task with no
              // documents inserts nothing and the call still succeeds.
              cp.CommandText = "INSERT INTO DOKUMENTY_TERMINY_CZYNNOSCI (ID, DOKUMENT_ID, CZYNNOSC_ID) SELECT GEN_ID(GEN_DOK_CZY_TER,1), ID_DOKUMENTY, @idCzynnosci \r\n\t\t\t\t\tFROM DOKUMENTY_ZADANIA \r\n\t\t\t\t\tWHERE ID_ZADANIA=@idZadania";
              cp.ClearParameters();
              cp.AddParameter("@idCzynnosci", idCzynnosci);
              cp.AddParameter("@idZadania", idZadania);
              try
              {
                // A failure in the copy step rolls back, closes the connection and surfaces as
                // BOException 50038 wrapping the cause.
                cp.ExecuteNonQuery();
              }
              catch (Exception ex)
              {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw new BOException("50038", ex);
              }
              // The delete runs only after the copy has succeeded; reversing the two steps could
              // drop links before they exist on the activity. Both parameters are still bound, and
              // @idZadania is reused here.
              cp.CommandText = "delete from DOKUMENTY_ZADANIA where ID_ZADANIA=@idZadania";
              try
              {
                cp.ExecuteNonQuery();
              }
              catch (Exception ex)
              {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw new BOException("50038", ex);
              }
              // Commits only when both statements have succeeded; either catch block leaves the
              // method before reaching this line.
              cp.EndTransaction();
            }
        }

        /// <summary>
        /// Maps a stored or network path to the virtual \Key\rest form used on the web. It returns
        /// an empty string when the path is empty or lies under no safe directory; callers treat
        /// that empty result as an untrusted location.
        /// </summary>
        public static string GetSciezkaWirtualnaPodfunkcja(string sciezka)
        {
            logger.Trace("GetSciezkaWirtualnaPodfunkcja: " + sciezka);
            // An empty path short-circuits with no lookup of safe directories at all.
            if (sciezka.Length.Equals(0))
            {
                logger.Trace("Sciezka jest pusta");
                return "";
            }
            // The safe-directory list is rebuilt from configuration on every call, and each
            // candidate directory is re-checked by GetSprawdzSciezke.
            var bezpieczneKatalogi = GetBezpieczneKatalogi();
            string resultPath = "";
            foreach (var para in bezpieczneKatalogi)
            {
                // A trailing separator is added once (later iterations find it already there).
                // This lets a path that names a safe directory itself, without the final
                // separator, still match that directory's value.
                if (sciezka.Substring(sciezka.Length - 1) != BOKonfiguracja.PathSeparator()) {
                    sciezka = sciezka + BOKonfiguracja.PathSeparator();
                }
                logger.Trace(string.Format("Sprawdzanie sciezki: ({0},{1})", para.Key, para.Value));
                // The comparison ignores case, and the first safe directory in dictionary
                // enumeration order whose value prefixes the path wins.
                if (sciezka.ToLower().StartsWith(para.Value.ToLower()))
                {
                    // Example with separator \ and a safe pair Docs=D:\arch\: the path D:\arch\a\b
                    // becomes D:\arch\a\b\, and with the value's 8 characters removed the result
                    // is \Docs\a\b\.
                    resultPath = string.Format("{0}{1}{2}{3}", BOKonfiguracja.PathSeparator(), para.Key, BOKonfiguracja.PathSeparator(), sciezka.Remove(0, para.Value.Length));
                    logger.Trace("Utworzyl pelna sciezke: " + resultPath);
                    break;
                }
            }
            // Stays empty when no safe directory matched the path.
            return resultPath;
        }

        /// <summary>
        /// Metoda zwraca liste dokumentóœ spełniającycƒ wskazane filtry i przypisanych do spraw z „listaSpraw” lub firm z „listaFirm”, wynik jest stronicowany
        /// </summary>
        /// <param name="id">identyfikator klienta wywołującego metodę</param>
        /// <param name="listaFirm">opcjonalna lista firm do których przypisane dokumenty mają być wybrane</param>
        /// <param name="listaSpraw">obowiązkowa lista spraw do których przypisane dokumenty mają być wybrane</param>
        /// <param name="nrStrony">wymagany numer wyświetlonej strony</param>
        /// <param name="iloscNaStronie">wymagana ilość wyświetlonych wierszy</param>
        /// <param name="poleSortowania">nazwa atrybutu czynności po którym mają zostać posortowane wyniki</param>
        /// <param name="rosnaco">flaga określająca czy sortować rosnąco (domyślnie true),wartość false sortuje malejąco</param>
        /// <param name="rodzaj">rodzaj dokumentu wg słownika rodzaji dokumentów</param>
        /// <param name="uwagi">zawierające w atrybucie uwagi</param>
        /// <param name="numerPorzadkowyOd">minimalny numer porządkowy</param>
        /// <param name="numerPorzadkowyDo">maksymalny numer porządkowy</param>
        /// <param name="nrPorzadkowy">część atrybutu numer porządkowy</param>
        /// <param name="numerWewnetrzny">część atrybutu numer wewnętrzny</param>
        /// <param name="plik">nazwa dokumentu</param>
        /// <param name="poprzedniaGetLista">poprzednia sekwencja wywołań</param>
        /// <param name="dataWprowadzeniaOd">minimalna data utworzenia</param>
        /// <param name="dataWprowadzeniaDo">maksymanla data utworzenia</param>
        /// <param name="wprowadzajacy">symbol pracownika, który wprowadził dokument</param>
        /// <param name="sprawyZakonczone">wartość -1 wyszukuje w sprawach zakończonych, wartosc 0 wyszukuje w sprawach niezakończonych, wartość 1 nie uwzględnia w wyszukiwaniu</param>
        /// <returns>struktura danych składająca się z 3 list
        /// Lista 1, która zawiera atrybuty:
        /// LICZBAPOZYCJI - wartosc int - określa ile wierszy spełnia kryteria wyszukiwania
        /// STRONA - wartosc int - numer wyświetlonej strony
        /// ILOŚĆ NA STRONIE - wartosc int - ilość znajdujących się na stronie wierszy ( = „iloscNaStronie”)
        /// ILOŚĆ STRON (domyślnie 0, jeżeli wywołanie serwisu ma parametr „wyprost” ustawiony na 1) -  wartosc int - ilość stron wyników
        /// Lista 2 wiersz tej listy zawiera atrybuty takie jak w parametrach wejściowych funkcji. Wartości atrybutów określają stan po wykonaniu funkcji.
        /// ID - wartosc int - identyfikator klienta
        /// CONIXSORT - wartosc string - „znaczniki” użyte do sortowania listy
        /// NR_STRONY - wartosc int - numer wyświetlonej strony
        /// ILOSC_NA_STRONIE - wartosc int - ilość znajdujących się na stronie wierszy ( = „iloscNaStronie”)
        /// POLESORT - wartosc string - pole po którym wykonano sortowanie
        /// ROSNĄCO - wartosc int - flaga określająca czy wynik żabrał podany wartość w rodzaju dokumentu.
        /// RODZAJ - wartosc string - rodzaj dokumentu
        /// UWAGI - wartosc string - atrybuty tekstowe uwagi
        /// NUMERPORZADKOWYOD - wartosc int - minimalna 
        /// NUMERPORZADKOWYDO - wartosc int 
        /// NUMER_PORZADKOWY - wartosc string
        /// NUMERWEWNETRZNY - wartosc string
        /// DATA_WPROWADZENIA_OD - wartosc datetime 
        /// DATA_WPROWADZENIA_DO - wartosc datetime 
        /// PLIK - wartosc string 
        /// OSOBA_WPROWADZAJACA - wartosc string 
        /// MOJE_FIRMY - wartosc int 
        /// MOJE_SPRAWY - wartosc int 
        /// SPRAWY_ZAKONCZONE - wartosc int 
        /// Lista 3 (opcjonalna) zawiera wygenerowany filtr po którym wykonano wyszukiwanie
        /// </returns>
        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie, String poleSortowania, Boolean rosnaco, String rodzaj, String uwagi, int numerPorzadkowyOd, int numerPorzadkowyDo, String nrPorzadkowy, String numerWewnetrzny, String plik, PoprzedniaGetLista poprzedniaGetLista, String dataWprowadzeniaOd, String dataWprowadzeniaDo, String wprowadzajacy, int sprawyZakonczone, Boolean pierwszeWejscie) {
            // The generator holds every filter value; paging, sorting and the company and case
            // lists go to GetListaBase separately.
            var gdl = new GeneratorListyDokumentow(
                this.user,
                rodzaj,
                uwagi,
                numerPorzadkowyOd,
                numerPorzadkowyDo,
                nrPorzadkowy,
                numerWewnetrzny,
                plik,
                dataWprowadzeniaOd,
                dataWprowadzeniaDo,
                wprowadzajacy,
                sprawyZakonczone
                );
            // Only known column names become a sort expression; any other value of poleSortowania
            // leaves poleSort null when it reaches GetListaBase.
            String poleSort = null;
            switch (poleSortowania) {
                case "NAZWA_FIRMY": poleSort = "f.NAZWA"; break;
                case "NAZWA_SPRAWY": poleSort = "s.NAZWA"; break;
            }
            // For example, NUMER_PORZADKOWY becomes c.NUMER_PORZADKOWY, while TYP_NAZWA stays bare
            // because it is passed on unprefixed.
            if (new string[] { "ID", "RODZAJ", "NUMER_PORZADKOWY", "NUMER_WEWNETRZNY", "TYP_NAZWA", "NAZWA", "DATA_WPROWADZENIA", "UWAGI" }.Contains(poleSortowania)) {
                if (poleSortowania == "TYP_NAZWA") {
                    poleSort = poleSortowania;
                } else {
                    poleSort = "c." + poleSortowania;
                }
            }
            // The tree-refresh decision is taken from the caller's pierwszeWejscie before the next
            // step can force it to true, so a forced first entry does not by itself change
            // odswiezDrzewo.
            Boolean odswiezDrzewo = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, TableId.DOKUMENTY_TABLE_ID);
            // When the earlier list call's data has changed since then, the request is treated as
            // a first entry even though the caller said otherwise.
            if (pierwszeWejscie == false && wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, TableId.DOKUMENTY_TABLE_ID)) {
                pierwszeWejscie = true;
            }
            return this.GetListaBase(id, nrStrony, iloscNaStronie, poleSort, rosnaco, listaFirm, listaSpraw, gdl, poprzedniaGetLista, pierwszeWejscie, odswiezDrzewo);
        }

        /// <summary>
        /// Metoda zwraca szczegóły wskazanego dokumentu
        /// </summary>
        /// <param name="ID">identyfikator dokumentu</param>
        /// <returns>struktura danych z jedną tabelą wyników o polach o polach: ID, ID_SPRAWY, RODZAJ, NUMER_PORZADKOWY, NUMER_WEWNETRZNY, NAZWA, DATA_WPROWADZENIA, UWAGI, LOKALIZACJA, OS_WPROWADZAJACA, NR_DOKUMENTU, DATA_WIND, DATA_WPLYWU, 
        /// DATA_PLAT_WIND, KWOTA_WIND, UWAGI_WIND oraz z dwoma dodatkowymi polami ID_FIRMY oraz JEST_PLIK</returns>
        public DataSet GetDaneSzczegolowe(int ID) {
            // Set only when the rights check passes; both paths that leave it unset end in the
            // 50079 exception below.
            bool czyEdytowalny;
            var resultDataTable = new DataTable("Dokumenty.GetDaneSzczegolowe");

            using (var cp = this.CreateConnectionProvider())
            {
                // The view right is checked first; with a result of 0 or less the table keeps no
                // columns and no rows, so missing rights and a missing document both end in 50079.
                if (getPrawo(user, user.PrDokumenty, user.PrDokumenty, "dokumenty", ID, cp) > 0) {

                    // Editability is computed once per call and copied into every row read below.
                    czyEdytowalny = this.czyEdycjaDokumentu(this.user, ID, cp);
                    cp.AktulanyCzas(false);
                    // The inner join with rodzaje_dokumentow drops a document whose RODZAJ has no
                    // entry in that table, which also ends in 50079.
                    cp.CommandText = "select d.ID, d.ID_SPRAWY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, " +
                        "d.NAZWA, d.DATA_WPROWADZENIA, d.DATA_WPLYWU, d.UWAGI, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.NR_DOKUMENTU, " +
                        "d.UWAGI_WIND, rd.WINDYKACJA, d.LOKALIZACJA, d.DATA_WIND, d.DATA_PLAT_WIND, d.KWOTA_WIND " +
                        "from dokumenty d join rodzaje_dokumentow rd on d.id = @idDokumentu and d.rodzaj = rd.nazwa";
                    cp.AddParameter("@idDokumentu", ID);

                    // Columns are declared by hand because the reader is copied field by field;
                    // ID_CZYNNOSCI and ID_TERMINU are declared but never filled, so they stay
                    // null.
                    resultDataTable.Columns.Add("ID", typeof(int));
                    resultDataTable.Columns.Add("ID_SPRAWY", typeof(int));
                    resultDataTable.Columns.Add("ID_CZYNNOSCI", typeof(int));
                    resultDataTable.Columns.Add("ID_TERMINU", typeof(int));
                    resultDataTable.Columns.Add("RODZAJ", typeof(string));
                    resultDataTable.Columns.Add("CZY_RODZAJ_POCZTOWY", typeof(string));
                    resultDataTable.Columns.Add("NUMER_PORZADKOWY", typeof(string));
                    resultDataTable.Columns.Add("NUMER_WEWNETRZNY", typeof(string));
                    resultDataTable.Columns.Add("NAZWA", typeof(string));
                    resultDataTable.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                    resultDataTable.Columns.Add("UWAGI", typeof(string));
                    resultDataTable.Columns.Add("TYP", typeof(int));
                    resultDataTable.Columns.Add("TYP_NAZWA", typeof(string));
                    resultDataTable.Columns.Add("LOKALIZACJA", typeof(string));
                    resultDataTable.Columns.Add("LOKALIZACJA_TMP", typeof(string));
                    resultDataTable.Columns.Add("OS_WPROWADZAJACA", typeof(string));
                    resultDataTable.Columns.Add("NR_DOKUMENTU", typeof(string));
                    resultDataTable.Columns.Add("DATA_WIND", typeof(string));
                    resultDataTable.Columns.Add("DATA_WPLYWU", typeof(string));
                    resultDataTable.Columns.Add("DATA_PLAT_WIND", typeof(string));
                    resultDataTable.Columns.Add("KWOTA_WIND", typeof(string));
                    resultDataTable.Columns.Add("UWAGI_WIND", typeof(string));
                    resultDataTable.Columns.Add("ZAUFANA_LOKALIZACJA", typeof(bool));
                    resultDataTable.Columns.Add("CZY_EDYTOWALNY", typeof(bool));

                    // Declared without a type, so the column uses DataTable's default type of
                    // string.
                    resultDataTable.Columns.Add("DATA_POBRANIA");

                    var r = cp.ExecuteReader();
                    while (r.Read()) {
                        var row = resultDataTable.NewRow();
                        row.BeginEdit();
                        row["ID"] = r.GetInt32(r.GetOrdinal("ID"));
                        row["ID_SPRAWY"] = r.GetInt32(r.GetOrdinal("ID_SPRAWY"));
                        row["RODZAJ"] = r.GetString(r.GetOrdinal("RODZAJ"));
                        // Kinds whose WINDYKACJA is greater than zero are reported as postal, as
                        // the string "1"; all other kinds give "0".
                        row["CZY_RODZAJ_POCZTOWY"] = r.GetInt32(r.GetOrdinal("WINDYKACJA")) > 0 ? "1" : "0";
                        row["NUMER_PORZADKOWY"] = r.GetString(r.GetOrdinal("NUMER_PORZADKOWY"));
                        // NUMER_WEWNETRZNY may be NULL and becomes an empty string. The other
                        // plain GetString calls assume non-null columns and would throw on DBNull.
                        row["NUMER_WEWNETRZNY"] = (r.IsDBNull(r.GetOrdinal("NUMER_WEWNETRZNY")) ? "" : r.GetString(r.GetOrdinal("NUMER_WEWNETRZNY")));
                        row["NAZWA"] = r.GetString(r.GetOrdinal("NAZWA"));
                        row["DATA_WPROWADZENIA"] = r.GetDateTime(r.GetOrdinal("DATA_WPROWADZENIA")).ToString(this.maskaDaty);
                        row["UWAGI"] = r.GetString(r.GetOrdinal("UWAGI"));
                        row["TYP"] = r.GetInt32(r.GetOrdinal("TYP"));
                        row["TYP_NAZWA"] = r.GetString(r.GetOrdinal("TYP_NAZWA"));
                        // The web-facing form goes first through the mapped-drive table and then
                        // through the safe-directory names.
                        row["LOKALIZACJA"] = TlumaczSciezkeZBazowejNaWeb(r.GetString(r.GetOrdinal("LOKALIZACJA")));
                        // The network form is kept only temporarily, for the file-existence test
                        // below, and is removed before the result is returned.
                        row["LOKALIZACJA_TMP"] = (ZamienNaSciezkeSieciowa(r.GetString(r.GetOrdinal("LOKALIZACJA"))));
                        // The stored symbol is replaced by whatever podajPracownika returns for
                        // it.
                        row["OS_WPROWADZAJACA"] = this.podajPracownika(r.GetString(r.GetOrdinal("OS_WPROWADZAJACA")));
                        row["NR_DOKUMENTU"] = (r.GetString(r.GetOrdinal("NR_DOKUMENTU")));
                        row["DATA_WIND"] = (r.IsDBNull(r.GetOrdinal("DATA_WIND")) ? "" : r.GetDateTime(r.GetOrdinal("DATA_WIND")).ToString(this.maskaDaty));
                        row["DATA_WPLYWU"] = (r.IsDBNull(r.GetOrdinal("DATA_WPLYWU")) ? "" : r.GetDateTime(r.GetOrdinal("DATA_WPLYWU")).ToString(this.maskaDaty));
                        row["DATA_PLAT_WIND"] = (r.IsDBNull(r.GetOrdinal("DATA_PLAT_WIND")) ? "" : r.GetDateTime(r.GetOrdinal("DATA_PLAT_WIND")).ToString(this.maskaDaty));
                        // Zero is written as the fixed text "0,00"; any other amount uses
                        // double.ToString() with the current culture, so for example 12.5 may
                        // appear as "12,5" or "12.5".
                        row["KWOTA_WIND"] = (r.GetDouble(r.GetOrdinal("KWOTA_WIND")).Equals(0.0) ? "0,00" : r.GetDouble(r.GetOrdinal("KWOTA_WIND")).ToString());
                        row["UWAGI_WIND"] = (r.GetString(r.GetOrdinal("UWAGI_WIND")));
                        // Uses the same trusted-location test as the list methods, based on the
                        // network form of the raw location.
                        row["ZAUFANA_LOKALIZACJA"] = (GetSciezkaWirtualnaPodfunkcja(ZamienNaSciezkeSieciowa(r.GetString(r.GetOrdinal("LOKALIZACJA")))).Length != 0);
                        row["CZY_EDYTOWALNY"] = czyEdytowalny;
                        // Each row receives a fresh value from GetData, evaluated per row while
                        // the reader is still open.
                        row["DATA_POBRANIA"] = GetData(connectionString, true);

                        row.EndEdit();
                        resultDataTable.Rows.Add(row);
                    }
                    // The reader is closed before the provider is reused for IdFirmyDlaSprawy
                    // below.
                    r.Close();
                }

                // Covers three cases: no rights, an unknown ID, and a kind missing from
                // rodzaje_dokumentow.
                if (resultDataTable.Rows.Count == 0) {
                    throw new BOException("50079");
                }

                // The column is added after the reader loop and only row 0 is filled, since at
                // most one document matches a given ID.
                resultDataTable.Columns.Add("ID_FIRMY", typeof(int));
                var idSprawy = (int)resultDataTable.Rows[0]["ID_SPRAWY"];
                resultDataTable.Rows[0]["ID_FIRMY"] = cp.IdFirmyDlaSprawy(idSprawy);

                var addonsDataTable = new DataTable("Dokumenty.Addons");
                addonsDataTable.Columns.Add("JEST_PLIK", typeof(System.Boolean));

                // Plain concatenation with no separator added, so the test assumes LOKALIZACJA
                // ends with a separator.
                string sciezka = resultDataTable.Rows[0]["LOKALIZACJA_TMP"].ToString() + resultDataTable.Rows[0]["NAZWA"].ToString();
                logger.Trace(string.Format("Sprawdzenie czy plik istnieje: (typ[{0}], sciezka[{1}]) = ({2},{3})",
                    (int)resultDataTable.Rows[0]["TYP"], sciezka,
                    (int)resultDataTable.Rows[0]["TYP"] == 0, System.IO.File.Exists(sciezka)));
                // JEST_PLIK is true only for TYP 0 or 4 and only when the file actually exists at
                // the network path; every other type gives false even when a file is present.
                addonsDataTable.Rows.Add((((int)resultDataTable.Rows[0]["TYP"] == 0 || (int)resultDataTable.Rows[0]["TYP"] == 4) && System.IO.File.Exists(sciezka)));

                // The temporary network path is dropped so it never reaches the caller.
                resultDataTable.Columns.Remove("LOKALIZACJA_TMP");
                // The DataSet carries the detail table first and the single-row add-on table
                // second.
                var ds = new DataSet() {
                    Tables = {
                        resultDataTable,
                        addonsDataTable
                    }
                };
                ds.AcceptChanges();
                return ds;
            }
        }

        /// <summary>
        /// Metoda zwraca dane podstawowe o wybranym dokumencie
        /// </summary>
        /// <param name="idDokumentu"></param>
        /// <returns>struktura danych zawierająca atrybuty: ID - wartosc int - identyfikator;
        ///NAZWA - wartosc string - nazwa dokumentu;
        ///LOKALIZACJA - wartosc string - ścieżka;
        ///NAZWA_LOKALIZACJA - wartosc string - Nazwa + lokalizacja;
        ///RODZAJ - wartosc string - rodzaj;
        ///NUMER_PORZADKOWY - wartosc string - numer porządkowy;
        ///NUMER_WEWNĘTRZNY - wartosc string - Numer wewnętrzny ;
        ///TYP - wartosc int - (0-realny/1-dowiązanie)
        ///TYP_NAZWA - wartosc string - (nazwa typu);
        ///OS_WPROWADZAJACA - wartosc string - symbol osoby wprowadzającej dokument;
        ///DATA_WPROWADZENIA - wartosc datetime - data wprowadzenia;
        ///UWAGI - wartosc string - atrybuty tekstowe uwagi</returns>
        public DataTable GetSimpleData(int idDokumentu, string resultTableName) {
            // Reuses the detail query, so the same view-right check, the same 50079 for missing
            // documents and the same web-translated LOKALIZACJA apply here.
            var dataTable = this.GetDaneSzczegolowe(idDokumentu).Tables["Dokumenty.GetDaneSzczegolowe"];
            // Projects a subset of the detail columns; NAZWA_LOKALIZACJA is built as name, a space
            // and the location in parentheses, for example a.pdf (\Docs\x\).
            return (from p in dataTable.AsEnumerable() select new { ID = p.Field<int>("ID"), NAZWA = p.Field<string>("NAZWA"), LOKALIZACJA = p.Field<string>("LOKALIZACJA"), NAZWA_LOKALIZACJA = p.Field<string>("NAZWA") + " (" + p.Field<string>("LOKALIZACJA") + ")", RODZAJ = p.Field<string>("RODZAJ"), NUMER_PORZADKOWY = p.Field<string>("NUMER_PORZADKOWY"), NUMER_WEWNETRZNY = p.Field<string>("NUMER_WEWNETRZNY"), TYP = p.Field<int>("TYP"), TYP_NAZWA = p.Field<string>("TYP_NAZWA"), OS_WPROWADZAJACA = p.Field<string>("OS_WPROWADZAJACA"), DATA_WPROWADZENIA = p.Field<string>("DATA_WPROWADZENIA"), UWAGI = p.Field<string>("UWAGI") }).ToDataTable(resultTableName);
        }

        /// <summary>
        /// Metoda zwraca pola oraz informacje dotyczące "ograniczeń" dla pól w dokumentach 
        /// </summary>
        /// <returns>
        /// Stuktura danych z jedną tabelą wyników o polach: NAZWA - wartosc string - atrybut "name" węzła „b:KeyValueOfstringanyType”;
        /// TYP - wartosc string - atrybut "type" węzła „b:KeyValueOfstringanyType”;
        /// MAX_DLUGOSC - wartosc int - element „MaxStringLengthOfKey”;
        /// OBOWIAZKOWE - wartosc bool - element „MandatoryOfKey” przyjmuje wartość „1” jeżeli jest obowiążkowe, jeżeli nie to „0”
        /// </returns>
        public DataTable GetKonfiguracja() {
            // Column order matters, because the rows below fill cells by index: 0 NAZWA, 1 TYP, 2
            // MAX_DLUGOSC, 3 OBOWIAZKOWE, 4 MASKA, 5 WYSYLAJ.
            DataTable dt = new DataTable() {
                Columns = {
                    { "NAZWA", typeof(String) },
                    { "TYP", typeof(String) },
                    { "MAX_DLUGOSC", typeof(int) },
                    { "OBOWIAZKOWE", typeof(bool)},
                    { "MASKA", typeof(string) },
                    {"WYSYLAJ", typeof(bool) }
                }
            };
            // One reused row variable; each block takes a fresh NewRow and adds it, giving 29
            // field descriptors in a fixed order.
            DataRow dr = null;
            dr = dt.NewRow();
            dr[0] = "ID";
            dr[1] = "System.Int32";
            // Every descriptor in this table uses -1 for MAX_DLUGOSC, and every MASKA is an empty
            // string.
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            // Seven descriptors are marked mandatory: ID_SPRAWY, LOKALIZACJA, RODZAJ, NAZWA,
            // ID_FIRMY, SZABLON and CZY_PRZENIESC_DOKUMENTY.
            dr[0] = "ID_SPRAWY";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "ID_CZYNNOSCI";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "UWAGI";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "LOKALIZACJA";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "RODZAJ";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            // WYSYLAJ is false for six fields: NUMER_PORZADKOWY, OS_WPROWADZAJACA,
            // DATA_WPROWADZENIA, ID_BIBLIOTEKA, ID_FIRMY and SESSION_ID. All the others are marked
            // true.
            dr = dt.NewRow();
            dr[0] = "NUMER_PORZADKOWY";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "NAZWA";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "OS_WPROWADZAJACA";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "DATA_WPROWADZENIA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "ID_TERMINU";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "SORT_ROK";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "SORT_MIESIAC";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "SORT_NR";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "TYP";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "ID_BIBLIOTEKA";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "DATA_WIND";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "DATA_PLAT_WIND";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "KWOTA_WIND";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "UWAGI_WIND";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "NR_DOKUMENTU";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "PRZENIESIONY";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "NUMER_WEWNETRZNY";
            dr[1] = "System.String";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            // EntityState and EntityKey are described like the data fields, but with type names of
            // System.Data entity types.
            dr = dt.NewRow();
            dr[0] = "EntityState";
            dr[1] = "System.Data.EntityState";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "EntityKey";
            dr[1] = "System.Data.EntityKey";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "ID_FIRMY";
            // typeof(int).ToString() gives "System.Int32", the same text the earlier blocks write
            // literally.
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "SZABLON";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "CZY_PRZENIESC_DOKUMENTY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            dr = dt.NewRow();
            dr[0] = "SESSION_ID";
            dr[1] = typeof(string).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);
            // Rows are accepted before the table is named, so the returned table carries no
            // pending row states.
            dt.AcceptChanges();
            dt.TableName = "Dokumenty.GetKonfiguracja";
            return dt;
        }

        /// <summary>
        /// Metoda zwraca zawartość baz danych
        /// </summary>
        /// <returns>struktura danych zawierająca atrybuty: ID; 
        /// NAZWA - wartosc string; POCZTA - wartosc bool - (true jeżeli wysyłana pocztą);
        /// DOMYSLNA - wartosc bool - flaga oznaczajćdomyślną baze).
        /// Wiersze wynikowe danych będę uporządkowane wg atrybutu NAZWA.</returns>
        public DataTable GetRodzaje() {
            using (var cp = this.CreateConnectionProvider())
            {
                // Only active kinds are returned, sorted by name, and the kind name doubles as the
                // ID.
                cp.CommandText = "select nazwa as id, nazwa, domyslny as domyslna, windykacja from rodzaje_dokumentow where aktywny = 1 order by nazwa";
                var resultDataTable = cp.GetDataTable("Dokumenty.GetRodzaje");
                resultDataTable.Columns.Add("POCZTA", typeof(int));
                foreach (DataRow row in resultDataTable.Rows) {
                    // The "1"/"0" string is converted to the int column's type on assignment; a
                    // kind with WINDYKACJA greater than zero becomes 1.
                    row["POCZTA"] = (int)row["WINDYKACJA"] > 0 ? "1" : "0";
                }
                // The source flag is removed once POCZTA has been derived from it.
                resultDataTable.Columns.Remove("WINDYKACJA");
                return resultDataTable;
            }
        }

        /// <summary>
        /// Metoda zwraca dostepne numery porzadkowe wraz z ID dokumentu
        /// </summary>
        /// <returns>struktura danych zawierająca atrybuty: ID; NAZWA - wartosc string.
        ///Wiersze wynikowe danych będę uporządkowane wg atrybutu ID.</returns>
        public DataTable GetNumeryPorzadkowe() {
            using (var cp = this.CreateConnectionProvider())
            {
                // Returns one row per document that has a sequence number, so duplicate numbers
                // appear once per document.
                cp.CommandText = "select id as id, numer_porzadkowy as nazwa from dokumenty where numer_porzadkowy is not null order by id";
                return cp.GetDataTable("Dokumenty.GetNumeryPorzadkowe");
            }
            
        }

        /// <summary>
        /// Metoda zwraca dostepne numery wewnetrzne
        /// </summary>
        /// <returns>struktura danych zawierająca atrybuty: ID; NAZWA - wartosc string.
        ///Wiersze wynikowe danych będę uporządkowane wg atrybutu ID.</returns>
        public DataTable GetNumeryWewnetrzne() {
            using (var cp = this.CreateConnectionProvider())
            {
                // DISTINCT collapses repeated internal numbers, and the same value is used as both
                // ID and NAZWA.
                cp.CommandText = "select distinct numer_wewnetrzny as id, numer_wewnetrzny as nazwa from dokumenty where numer_wewnetrzny is not null order by nazwa";
                return cp.GetDataTable("Dokumenty.GetNumeryWewnetrzne");
            }
        }

        /// <summary>
        /// Metoda pobiera pobiera nazwę na podstawie typu dokumentu
        /// </summary>
        public string GetTypNazwa(int typ)
        {
            // Stays empty when GETDOKTYPNAZWA returns no row for the type.
            string result = "";
            using (var cp = this.CreateConnectionProvider())
            {
                cp.BeginTransaction();
                cp.CommandText = "SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(@TYP);";
                cp.ClearParameters();
                // The type is bound as its decimal string rather than as an integer.
                cp.AddParameter("@TYP", typ.ToString());
                DbDataReader rd = cp.ExecuteReader();
                // Only the first returned row is read; the transaction wraps this single read and
                // is ended right after it.
                if (rd.Read())
                {
                    result = rd.GetString(0);
                }
                rd.Close();
                cp.EndTransaction();
            }
            return result;
        }
        
        /// <summary>
        /// Metoda dołącza dokumenty przypisane do danego terminu do czynności
        /// </summary>
        /// <param name="idTerminu">identyfikator terminu</param>
        /// <param name="idCzynnosci">identyfikator czynności</param>
        /// <returns>Metoda zwraca liczbę przepisanych wierszy.</returns>
        public int DolaczDokumentyTerminuDoCzynnosci(int idTerminu, int idCzynnosci)
        {
            int result = 0;
            using (var cp = this.CreateConnectionProvider())
            {
                cp.BeginTransaction();
                // Every link row of the term is repointed to the activity, including rows that
                // already had an activity set.
                cp.CommandText = "UPDATE DOKUMENTY_TERMINY_CZYNNOSCI SET CZYNNOSC_ID=@idCzynnosci WHERE TERMIN_ID=@idTerminu";
                cp.ClearParameters();
                cp.AddParameter("@idCzynnosci", idCzynnosci);
                cp.AddParameter("@idTerminu", idTerminu);
                try
                {
                    // The affected-row count is returned, so a term with no linked documents
                    // yields 0. A failure rolls back and throws 50038.
                    result = cp.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    cp.RollBackTransaction();
                    cp.Connection.Close();
                    throw new BO.BOException("50038", ex);
                }
                cp.EndTransaction();
            }
            return result;
        }

        public bool czyEdycjaDokumentu(BOUser user, Int32 idDokumentu, ConnectionProvider cp)
        {
            // Clients can never edit, whatever their rights settings.
            if (user.JestKlientem)
            {
                return false;
            }

            // The admin right is passed along with the plain document right; how getPrawo combines
            // the two is decided there.
            int odczytPrawa = getPrawo(user, user.PrDokumentyAdmin, user.PrDokumenty, "dokumenty", idDokumentu, cp);

            // Only an exact Edycja result allows editing; any other right value returns false.
            if (odczytPrawa == (int)BOUser.Prawo.Edycja)
            {
                return true;
            }
           
            return false;
        }

        public String Copy(Int32 id, String idSession)
        {
            // The temporary copy is named only by the session id, so TempDirectory must end with a
            // separator for temp + idSession to form a valid path.
            string temp = BOKonfiguracja.TempDirectory();
            logger.Trace("Ścieżka do katalogu tymczasowego: " + temp);
            string dokument = null;
            // A missing temp directory fails at once with 50001 and the path in the message.
            if (!Directory.Exists(temp))
            {
                throw new BO.BOException("50001", "ścieżka nie istnieje: " + temp);
            }
            // Any earlier copy for the same session is deleted first; a failed delete becomes
            // 50002.
            if (File.Exists(temp + idSession))
            {
                try
                {
                    File.Delete(temp + idSession);
                }
                catch (Exception)
                {
                    throw new BO.BOException("50002");
                }
            }
            try
            {
                // The source path comes through GetSciezkaDokumentu, so the rights join applies
                // and an inaccessible document gives an empty path.
                string plik = this.GetSciezkaDokumentu(id);

                if (File.Exists(plik))
                {
                    // Copies from the network path into temp + idSession, which is the same path
                    // Insert later reads when kopiuj is set.
                    File.Copy(plik, temp + idSession);
                    dokument = plik;
                }
                else
                {
                    throw new BO.BOException("50003");
                }
            }
            catch (Exception)
            {
                // The catch covers the whole try block, so the 50003 thrown for a missing file is
                // itself replaced: every failure here reaches the caller as 50004.
                throw new BO.BOException("50004");
            }
            // Returns the source path the file was copied from, not the temporary path.
            return dokument;
        }

        /// <summary>
        /// Replaces all activity and term links of the document: existing rows are deleted, then
        /// one row is inserted per id. An empty list removes those links. It runs on the caller's
        /// provider and transaction.
        /// </summary>
        public void UpdateCzynnosciITerminyDokumentow(ConnectionProvider cp, int idDokumentu, System.Collections.Generic.List<int> idDolaczonychCzynnosci, System.Collections.Generic.List<int> idDolaczonychTerminow)
        {
            // Deleting first makes the call a full replace, so links left out of both lists are
            // removed.
            cp.CommandText = "delete from dokumenty_terminy_czynnosci where dokument_id = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idDokumentu);
            cp.ExecuteNonQuery();

            // Activity links fill czynnosc_id and leave termin_id unset; the term loop below does
            // the reverse, so each row carries one kind of link.
            foreach (var idCzynnosc in idDolaczonychCzynnosci) {
                cp.CommandText = "insert into dokumenty_terminy_czynnosci(id,dokument_id,czynnosc_id) values(GEN_ID(GEN_DOK_CZY_TER, 1),@dokument_id,@czynnosc_id)";
                cp.ClearParameters();
                cp.AddParameter("@dokument_id", idDokumentu);
                cp.AddParameter("@czynnosc_id", idCzynnosc);
                cp.ExecuteNonQuery();
            }

            // Ids are inserted exactly as given; a duplicate id in a list produces two link rows.
            foreach (var idTermin in idDolaczonychTerminow) {
                cp.CommandText = "insert into dokumenty_terminy_czynnosci(id,dokument_id,termin_id) values(GEN_ID(GEN_DOK_CZY_TER, 1),@dokument_id,@termin_id)";
                cp.ClearParameters();
                cp.AddParameter("@dokument_id", idDokumentu);
                cp.AddParameter("@termin_id", idTermin);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replace for cost links, with ids from GEN_DOKUMENTY_KOSZTY, run
        /// inside the caller's transaction.
        /// </summary>
        private void UpdateKosztuDokumentu(ConnectionProvider cp, int idDokumentu, List<int> idDolaczonychKosztow)
        {
            cp.CommandText = "delete from dokumenty_koszty where id_dokumenty = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idDokumentu);
            cp.ExecuteNonQuery();

            // An empty list leaves the document with no cost links.
            foreach (var idKosztu in idDolaczonychKosztow)
            {
                cp.CommandText = "insert into dokumenty_koszty(id,id_koszty,id_dokumenty) values(GEN_ID(GEN_DOKUMENTY_KOSZTY, 1),@id_kosztu,@id_dokumentu)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", idKosztu);
                cp.AddParameter("@id_dokumentu", idDokumentu);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same replace pattern for task links, with ids from GEN_DOKUMENTY_ZADANIA;
        /// PrzeniesDokumentyZadaniaDoCzynnosci reads these rows when a task's documents move.
        /// </summary>
        private void UpdateZadanDokumentu(ConnectionProvider cp, int idDokumentu, List<int> idDolaczonychZadan)
        {
            cp.CommandText = "delete from dokumenty_zadania where id_dokumenty = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idDokumentu);
            cp.ExecuteNonQuery();

            foreach (var idZadania in idDolaczonychZadan)
            {
                cp.CommandText = "insert into dokumenty_zadania(id,id_zadania,id_dokumenty) values(GEN_ID(GEN_DOKUMENTY_ZADANIA, 1),@id_zadania,@id_dokumentu)";
                cp.ClearParameters();
                cp.AddParameter("@id_zadania", idZadania);
                cp.AddParameter("@id_dokumentu", idDokumentu);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Metoda dodaje/aktualizuje/usuwa dokumenty
        /// </summary>
        /// <param name="wymusUpdate">parametr używany w przypadku, kiedy aktualizacja ma nastąpić bez sprawdzania warunków na wywołanie insert modify delete</param>
        /// <param name="data"></param>
        /// <param name="daneDokumentow">atrybut w postaci stringu + inne opcje daodatowe;
        /// "ID" - String; "ID_SPRAWY" - String; "ID_CZYNNOSCI" - String; "ID_TERMINU" - String; "RODZAJ" - String; "NUMER_PORZADKOWY" - String; "NUMER_WEWNETRZNY" - String; "NAZWA" - atrybut stringowy wymagany;
        ///"DATA_WPROWADZENIA" - String; "UWAGI" - String; "TYP" - String;"LOKALIZACJA"	- String; "OS_WPROWADZAJACA" - String; "NR_DOKUMENTU" - String; "DATA_WIND"	- String;
        ///"DATA_WPLYWU" - atrybut tekstowy wymagany; "DATA_PLAT_WIND" - String; "KWOTA_WIND" - String; "UWAGI_WIND	"- String; Będzie uporządkowane wg atrybutu ID.</param>
        /// <param name="kopiuj">flaga określająca czy dokument ma być skopiowany</param>
        /// <param name="idSesji"></param>
        /// <param name="rozszerzenieKopiowanegoDokuemntu"></param>
        /// <param name="idDolaczonychCzynnosci"></param>
        /// <param name="idDolaczonychTerminow"></param>
        /// <returns>struktura danych zawierając tabelę danych posiadającą następujące atrybuty:
        /// POWOD - wartosc int - powód określający co się stało z dokumentem (patrz słownik dokumenty);
        /// UDALO_SIE - wartosc bool - czy operacja zakończyła się sukcesem (true) czy niepowodzeniem (false);
        /// KTO - wartosc string - nazwa użytkownika w programie (wypełniane tylko w przypadku wystąpienia błedu );
        /// KIEDY- wartosc string - data ostatniej modyfikacji (wypełniane tylko w przypadku wystąpienia błedu)</returns>
        public DataTable Insert(bool wymusUpdate, DateTime data, Dictionary<string, string> daneDokumentow, bool kopiuj, String idSesji, String rozszerzenieKopiowanegoDokuemntu, List<int> idDolaczonychCzynnosci, List<int> idDolaczonychTerminow, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan)
        {
            //wymusUpdate - parametr używany w przypadku, kiedy aktualizacja ma nastąpić bez sprawdzania warunków na wywołanie insert modify delete

            using (var cp = this.CreateConnectionProvider())
            {
                // An ID other than "0" means an existing document; the caller needs edit rights on
                // it or 50005 is thrown before any transaction starts. The ID key must exist and
                // be numeric, otherwise the lookup or Int32.Parse throws.
                if (daneDokumentow["ID"] != "0" && !this.czyEdycjaDokumentu(this.user, Int32.Parse(daneDokumentow["ID"]), cp))
                {
                    throw new BO.BOException("50005");
                }

                // Captured before the base insert, which later code relies on: the conflict checks
                // are skipped for new documents, whatever the dictionary holds by then.
                bool czyNowy = daneDokumentow["ID"] == "0";
                string lokalizacja = "";
                string typ = daneDokumentow["TYP"];
                // The caller's raw location; it is combined with NAZWA and mapped to a server path
                // only in the file step.
                lokalizacja = daneDokumentow["LOKALIZACJA"];

                // Everything from here on, including the link updates and the modification
                // records, is committed or rolled back together at the end of the method.
                cp.BeginTransaction();
                // The modifier gets the same temp + idSesji path that Copy writes and that the
                // file step below reads.
                var modyfikator = new ModyfikatorDokumentu(
                    connectionString,
                    user,
                    BOKonfiguracja.TempDirectory() + idSesji,
                    rozszerzenieKopiowanegoDokuemntu
                    );
                // A new document gets WWW_UDOST = 1 by default when the user does not have
                // UdostepnijSzczegolyFirmom set; a value supplied by the caller is kept.
                if (daneDokumentow["ID"] == "0" && user.UdostepnijSzczegolyFirmom == false && !daneDokumentow.ContainsKey("WWW_UDOST")) {
                    daneDokumentow.Add("WWW_UDOST", "1");
                }
                // The base insert returns a table whose row 0 carries UDALO_SIE, KTO and KIEDY;
                // all later logic reads and writes only that row.
                DataTable resultDataTable = this.insert(cp, TableId.DOKUMENTY_TABLE_ID, "dokumenty", modyfikator, wymusUpdate, data, daneDokumentow);

                // ID is parsed after the insert call, so the links use whatever ID the dictionary
                // holds once the insert has run.
                if ((bool)resultDataTable.Rows[0]["UDALO_SIE"]) {
                    var idDokumentu = int.Parse(daneDokumentow["ID"]);
                    UpdateCzynnosciITerminyDokumentow(cp, idDokumentu, idDolaczonychCzynnosci, idDolaczonychTerminow);
                    UpdateKosztuDokumentu(cp, idDokumentu, idDolaczonychKosztow);
                    UpdateZadanDokumentu(cp, idDokumentu, idDolaczonychZadan);
                }

                if (!((bool)resultDataTable.Rows[0]["UDALO_SIE"]))
                {
                    // Unless the failure is flagged as a bad internal number, KTO is rewritten
                    // into a full sentence built from the previous KTO and KIEDY values.
                    if (!resultDataTable.Columns.Contains("ZLY_NUMER_WEWNETRZNY") || !(bool)resultDataTable.Rows[0]["ZLY_NUMER_WEWNETRZNY"])
                    {
                        resultDataTable.Rows[0]["KTO"] = "Dokumenta został zmodyfikowany wcześniej przez " + (string)resultDataTable.Rows[0]["KTO"] + " o godzinie " + (string)resultDataTable.Rows[0]["KIEDY"];
                    }
                }

                // POWOD stays null except where it is set to 0 below; TYP echoes the caller's TYP
                // string.
                resultDataTable.Columns.Add("POWOD", typeof(int));
                resultDataTable.Columns.Add("TYP", typeof(string));

                resultDataTable.Rows[0]["TYP"] = daneDokumentow["TYP"];

                // Only TYP "0" takes part in the file step; documents of other types never touch
                // files here.
                if (daneDokumentow["TYP"].Equals("0"))
                {
                    // Files are written only when the record insert succeeded and kopiuj asks for
                    // the uploaded copy to be placed.
                    if ((bool)resultDataTable.Rows[0]["UDALO_SIE"] & kopiuj)
                    {
                        string temp = BO.BOKonfiguracja.TempDirectory();
                        logger.Trace("Ścieżka do katalogu tymczasowego: " + temp);
                        if (!Directory.Exists(temp))
                        {
                            // A missing temp directory rolls the insert back with 50006.
                            cofnijInsert(cp, "50006");
                        }
                        if (File.Exists(temp + idSesji))
                        {
                            // The destination is the virtual location plus the name, mapped back
                            // to a physical path under a safe directory.
                            lokalizacja = GetSciezkaSerwera(lokalizacja + daneDokumentow["NAZWA"]);
                            // GetSciezkaSerwera signals an unmapped or escaping path with this
                            // exact text, so the comparison has to match it character for
                            // character.
                            if (lokalizacja == "Plik w niezaufanej lokalizacji.")
                            {
                                cofnijInsert(cp, "50020");
                            }
                            // File operations below use the network form of the server path.
                            lokalizacja = ZamienNaSciezkeSieciowa(lokalizacja);
                            bool czyZapisaj = true;
                            DbDataReader rdr=null;
                            // Conflict checks apply only to existing documents saved without
                            // wymusUpdate; new or forced saves go straight to writing.
                            if (!wymusUpdate && !czyNowy)
                            {
                                DateTime dataOstatniejZmiany = DateTime.MinValue;
                                // The first lookup searches for this login's own marker, a
                                // download record or an earlier save, for the document.
                                cp.CommandText = "select OSOBA, CZAS_MODYFIKACJI FROM DOKUMENTY_MODYFIKACJE WHERE OSOBA=@OSOBA and ID_DOKUMENTU=@ID_DOKUMENTU";
                                cp.ClearParameters();
                                cp.AddParameter("@OSOBA", this.user.Login);
                                cp.AddParameter("@ID_DOKUMENTU", daneDokumentow["ID"]);
                                try
                                {
                                    rdr = cp.ExecuteReader();
                                }
                                catch (Exception ex)
                                {
                                    cofnijInsert(cp, ex);
                                }
                                // A marker was found, so its time becomes the baseline for the
                                // ten-second test below.
                                if (rdr.Read() && rdr.HasRows)
                                {
                                    dataOstatniejZmiany = rdr.GetDateTime(1);
                                }
                                else
                                {
                                    // Without an own marker the save is refused in every case; the
                                    // code only decides what message to report.
                                    czyZapisaj = false;
                                    rdr.Close();
                                    cp.CommandText = "select OSOBA, CZAS_MODYFIKACJI FROM DOKUMENTY_MODYFIKACJE WHERE ID_DOKUMENTU=@ID_DOKUMENTU and CZY_ZAPIS = 1";
                                    cp.ClearParameters();
                                    cp.AddParameter("@ID_DOKUMENTU", daneDokumentow["ID"]);
                                    try
                                    {
                                        rdr = cp.ExecuteReader();
                                    }
                                    catch (Exception ex)
                                    {
                                        this.cofnijInsert(cp, ex);
                                    }
                                    if (rdr.Read() && rdr.HasRows)
                                    {
                                        dataOstatniejZmiany = rdr.GetDateTime(1);
                                        // When the file on disk is newer than the last saved
                                        // record, the change is reported as made outside the
                                        // application, with the file's write time.
                                        if (File.GetLastWriteTime(lokalizacja) > dataOstatniejZmiany)
                                        {
                                            resultDataTable.Rows[0]["KTO"] = "Plik został zmieniony poza KPWeb.";
                                            resultDataTable.Rows[0]["KIEDY"] = File.GetLastWriteTime(lokalizacja).ToString(this.maskaDatyICzasu);
                                            resultDataTable.Rows[0]["UDALO_SIE"] = false;
                                        }
                                        else
                                        {
                                            // Otherwise the conflict names the person and time of
                                            // the last saved record.
                                            resultDataTable.Rows[0]["KTO"] = rdr.GetString(0);
                                            resultDataTable.Rows[0]["KIEDY"] = rdr.GetDateTime(1).ToString(this.maskaDatyICzasu);
                                            resultDataTable.Rows[0]["UDALO_SIE"] = false;
                                        }
                                    }
                                    else
                                    {
                                        // No saved record exists at all, so the change is reported
                                        // as external with an empty time.
                                        resultDataTable.Rows[0]["KTO"] = "Plik został zmieniony poza KPWeb.";
                                        resultDataTable.Rows[0]["KIEDY"] = "";
                                        resultDataTable.Rows[0]["UDALO_SIE"] = false;
                                    }

                                    rdr.Close();
                                }
                                rdr.Close();

                                if (czyZapisaj)
                                {
                                    // Example: own marker at 12:00:00. A file last written at
                                    // 12:00:08 is 8 seconds later and still saves; one written at
                                    // 12:00:15 is 15 seconds later, exceeds the tolerance and is
                                    // refused.
                                    if ((File.GetLastWriteTime(lokalizacja).Subtract(dataOstatniejZmiany)) > TimeSpan.FromSeconds(10.0))
                                    {
                                        czyZapisaj = false;
                                        resultDataTable.Rows[0]["KTO"] = "Plik został zmieniony poza KPWeb.";
                                        resultDataTable.Rows[0]["KIEDY"] = File.GetLastWriteTime(lokalizacja).ToString(this.maskaDatyICzasu);
                                        resultDataTable.Rows[0]["UDALO_SIE"] = false;
                                    }
                                }
                            }
                            // Writing happens when the save is forced or passed the checks; new
                            // documents always reach this point with czyZapisaj still true.
                            if (wymusUpdate | czyZapisaj)
                            {
                                // A fresh id for the modification record is drawn from the
                                // generator through the one-row RDB$DATABASE table.
                                cp.CommandText = "select GEN_ID(GEN_DOKUMENTY_MODYFIKACJE, 1) as ID from RDB$DATABASE";
                                rdr = cp.ExecuteReader();
                                int idModyfikacji=0;
                                if (rdr.Read())
                                {
                                    idModyfikacji = rdr.GetInt32(0);
                                }
                                else
                                {
                                    resultDataTable.Rows[0]["UDALO_SIE"] = false;
                                    czyZapisaj = false;
                                }
                                rdr.Close();

                                
                                // All markers for the document are removed, other users' included.
                                // A user who downloaded earlier then has no own marker and is
                                // refused with this save named as the conflict.
                                cp.CommandText = "DELETE FROM DOKUMENTY_MODYFIKACJE WHERE ID_DOKUMENTU=@ID_DOKUMENTU";
                                cp.ClearParameters();
                                cp.AddParameter("@ID_DOKUMENTU", daneDokumentow["ID"]);
                                try
                                {
                                    cp.ExecuteNonQuery();                                    
                                }
                                catch (Exception ex)
                                {
                                    cofnijInsert(cp, ex);
                                }
                                // The new record is a save (CZY_ZAPIS = 1), stamped with the
                                // database's CURRENT_USER and CURRENT_TIMESTAMP rather than the
                                // application login.
                                cp.CommandText = "INSERT INTO DOKUMENTY_MODYFIKACJE (ID, ID_DOKUMENTU, CZY_ZAPIS, OSOBA, CZAS_MODYFIKACJI) VALUES (@ID, @ID_DOKUMENTU, 1, CURRENT_USER, CURRENT_TIMESTAMP)";
                                cp.ClearParameters();
                                cp.AddParameter("@ID", idModyfikacji);
                                cp.AddParameter("@ID_DOKUMENTU", daneDokumentow["ID"]);
                                try
                                {
                                    cp.ExecuteNonQuery();                                    
                                }
                                catch (Exception ex)
                                {
                                    this.cofnijInsert(cp, ex);
                                }

                                // The old file is deleted first, because File.Copy without an
                                // overwrite flag throws when the destination exists; a failed
                                // delete gives 50008.
                                if (File.Exists(lokalizacja))
                                {
                                    try
                                    {
                                        File.Delete(lokalizacja);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.cofnijInsert(cp, "50008", ex);
                                    }
                                }
                                try
                                {
                                    // After a successful copy the temporary upload is removed; a
                                    // failed copy gives 50009 and a failed temp delete gives
                                    // 50034.
                                    File.Copy(temp + idSesji, lokalizacja);
                                    try
                                    {
                                        File.Delete(temp + idSesji);
                                    }
                                    catch
                                    {
                                        this.cofnijInsert(cp, "50034");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    this.cofnijInsert(cp, "50009", ex);
                                }
                            }
                        }
                        else
                        {
                            // Reached when kopiuj was set but no upload exists at temp + idSesji.
                            this.cofnijInsert(cp, "50010");
                        }
                    }
                    else
                    {
                        // POWOD is set to 0 for a TYP "0" document that was not both saved
                        // successfully and copied.
                        resultDataTable.Rows[0]["POWOD"] = 0;
                    }
                }

                // UDALO_SIE at this point decides the outcome. When the file checks have turned it
                // false, the record insert and link updates made earlier in the transaction are
                // rolled back too. Both branches are skipped when the connection is already
                // closed.
                if (!((bool)resultDataTable.Rows[0]["UDALO_SIE"]))
                {
                    if (cp.Connection.State != System.Data.ConnectionState.Closed)
                    {
                        cp.RollBackTransaction();
                        cp.Connection.Close();                        
                    }                    
                }
                else
                {
                    if (cp.Connection.State != System.Data.ConnectionState.Closed)
                    {
                        cp.EndTransaction();
                        cp.Connection.Close();
                    }
                }
                return resultDataTable;
            }
        }

        /// <summary>
        /// Metoda zamienia wartosc parametru z lokalizacji zdefiniowanej w systemie plików do lokalizacji wystawionej na serwerze
        /// </summary>
        /// <param name="pelnaSciezka"></param>
        /// <returns>struktura danych zawierająca zmodyfikowana ścieżkę pliku</returns>
        public static String ZamienNaSciezkeSieciowa(String pelnaSciezka) {

            // Rewrites a path from a mapped drive to its network form. Among pairs whose key
            // prefixes the path (ignoring case), the pair with the longest value wins, and a tie
            // keeps the first one found.
            logger.Trace("ZamienNaSciezkeSieciowa: " + pelnaSciezka);
            var il_znakow = 0;
            var para = new KeyValuePair<string, string>(null, null);
            foreach (var item in BOKonfiguracja.SciezkiSiecioweMapowanychDyskow()) {
                // Example: pairs M:\ to \\S\A\ and M:\X\ to \\S\BB\. The path m:\x\f.doc matches
                // both keys, the second value is longer, so 5 key characters are cut and the
                // result is \\S\BB\f.doc.
                if (pelnaSciezka.ToLower().StartsWith(item.Key.ToLower()) && il_znakow < item.Value.Length) {
                    para = item;
                    il_znakow = item.Value.Length;
                }
            }

            // With no matching pair the path is returned unchanged.
            if (il_znakow > 0) {

                pelnaSciezka = pelnaSciezka.Substring(para.Key.Length).Insert(0, para.Value);

            }
            logger.Trace("Sciezka po zmianie: " + pelnaSciezka);
            return pelnaSciezka;
        }

        /// <summary>
        /// Metoda zamienia wartosc parametru z lokalizacji wystawionej na serwerze do lokalizacji zdefiniowanej w systemie plików
        /// </summary>
        /// <param name="pelnaSciezka"></param>
        /// <returns></returns>
        public static String ZamienNaSciezkeMapowanegoDysku(String pelnaSciezka) {
            // The reverse of the mapping above: it matches on the network value, with
            // case-sensitive StartsWith, and prefers the pair with the longest drive key.
            var il_znakow = 0;
            var para = new KeyValuePair<string, string>(null, null);
            foreach (var item in BOKonfiguracja.SciezkiSiecioweMapowanychDyskow()) {
                if (pelnaSciezka.StartsWith(item.Value) && il_znakow < item.Key.Length) {
                    para = item;
                    il_znakow = item.Key.Length;
                }
            }

            if (il_znakow > 0) {

                // The network prefix is cut and the drive key put in its place; a path with no
                // match is returned as is.
                pelnaSciezka = pelnaSciezka.Substring(para.Value.Length).Insert(0, para.Key);

            }
            return pelnaSciezka;
        }

        /// <summary>
        /// Metoda pobiera liste toczących się sprawy w podanej firmie lub sprawy z inboxu
        /// </summary>
        /// <param name="idDokumentu">identyfikator dokumentu</param>
        /// <param name="idFirmy">identyfikator firmy, może być równy wartości z BOKonfiguracja.IdNieprzypisanejFirmy</param>
        /// <returns>Zwraca w pierwszej tabeli spis spraw, zawierająca pola ID,DOMYSLNA,NAZWA</returns>
        public DataTable GetSprawy(int idDokumentu, int idFirmy) {

            using (var cp = this.CreateConnectionProvider())
            {
                // The unassigned company is handled separately: the single row comes from the
                // library entry linked to the document, not from a case.
                if (idFirmy.Equals(BOKonfiguracja.IdNieprzypisanejFirmy))
                {
                    // The library title is exposed as NAZWA, so the caller sees one entry for a
                    // document held in the library.
                    cp.CommandText = "select tytul as nazwa from biblio b join dokumenty d on b.id = d.id_biblioteka and d.id = @idDokumentu";
                    cp.AddParameter("@idDokumentu", idDokumentu);

                    var dataTable = cp.GetDataTable("Dokumenty.GetSprawy", "domyslna");

                    dataTable.Columns.Add("ID", typeof(int));
                    dataTable.Columns.Add("DOMYSLNA", typeof(System.Boolean));
                    // When the document has a library row, that row gets the unassigned case's id
                    // and is marked as the default.
                    if (dataTable.Rows.Count > 0) {
                        dataTable.Rows[0]["ID"] = GetIdSprawyNieprzypisanej();
                        dataTable.Rows[0]["DOMYSLNA"] = true;
                    }
                    return dataTable;
                }
                else
                {
                    Int32 idSprawyNieprzypisanej = GetIdSprawyNieprzypisanej();
                    // Looks up the document's own case, and only if that case belongs to the
                    // requested company.
                    cp.CommandText = "select s.id, s.nazwa, 1 as domyslna from dokumenty d join sprawy s on d.id_sprawy = s.id where d.id = @idDokumentu and s.id_firmy = @idFirmy";
                    cp.AddParameter("@idDokumentu", idDokumentu);
                    cp.AddParameter("@idFirmy", idFirmy);
                    var result = cp.GetDataTable("Dokumenty.GetSprawy");
                    // Clients get at most the document's own case, already marked as default
                    // through the constant 1 in the query.
                    if (user.JestKlientem)
                    {
                        return result;
                    }


                    Boolean czySprawaDokumentuDozwolona;
                    Int32 idSprawyDokumentu;

                    // Records whether the document's case lies in this company, and its id, for
                    // use in the open-case query.
                    if (result.Rows.Count > 0)
                    {
                        czySprawaDokumentuDozwolona = true;
                        idSprawyDokumentu = (int)result.Rows[0]["ID"];
                    }
                    else
                    {
                        czySprawaDokumentuDozwolona = false;
                        idSprawyDokumentu = 0;
                    }
                    DataTable dataTable = null;

                    // Lists open cases the login can access in the company, plus the document's
                    // own case even when it is finished, and excludes the unassigned case. For
                    // example, a document in finished case 7 still sees case 7 listed.
                    cp.CommandText = "select distinct s.id, s.nazwa " +
                                            "from sprawy s join prawa_sprawy(1, @login) p on (s.id = p.id_sprawy and (s.zakonczona = 0 or s.id = @idSprawy)) and s.id <> @idNieprzypisanej " +
                                            "where s.id_firmy = @idFirmy";
                    cp.AddParameter("@login", user.Login);
                    cp.AddParameter("@idSprawy", idSprawyDokumentu);
                    cp.AddParameter("@idNieprzypisanej", idSprawyNieprzypisanej);
                    cp.AddParameter("@idFirmy", idFirmy);
                    dataTable = cp.ExecuteReader().ToDataTable();
                    dataTable.Columns.Add("DOMYSLNA", typeof(System.Boolean));
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // The && short-circuits, so result.Rows[0] is read only when that row
                        // exists; exactly the document's own case is marked default.
                        dataTable.Rows[i]["DOMYSLNA"] = (czySprawaDokumentuDozwolona && ((int)dataTable.Rows[i]["ID"] == (int)(result.Rows[0]["ID"])));
                    }
                    // For a new document (id 0) the first listed case becomes the default.
                    if (idDokumentu.Equals(0) && dataTable.Rows.Count > 0)
                    {
                        dataTable.Rows[0]["DOMYSLNA"] = true;
                    }
                    return dataTable;
                }
            }
        }

        /// <summary>
        /// Metoda pobiera lokalizację wskazanego dokumentu
        /// </summary>
        /// <param name="idDokumentu">identyfikator dokumentu</param>
        /// <returns>Zwraca w pierwszej tabeli ścieżkę, zawierającą pole SCIEZKA</returns>
        public string GetSciezkaDokumentu(int idDokumentu) {
            using (var cp = this.CreateConnectionProvider())
            {
                // The rights join means an inaccessible or unknown document yields no row.
                cp.CommandText = "select d.LOKALIZACJA, d.NAZWA " +
                    "from dokumenty d join prawa_dokumenty(1, @login) pd on d.id = pd.id_dokumentu and d.id = @idDokumentu";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idDokumentu", idDokumentu);
                var r = cp.ExecuteReader();
                string sciezka = string.Empty;
                // With several rows the last one wins; with none the method returns an empty
                // string.
                while (r.Read())
                {
                    // Location and name are joined before the drive mapping, so the mapping sees
                    // the full path, and LOKALIZACJA must end with a separator.
                    sciezka = ZamienNaSciezkeSieciowa(r.GetString(r.GetOrdinal("LOKALIZACJA")) + r.GetString(r.GetOrdinal("NAZWA")));
                }
                return sciezka;
            }
        }

        /// <summary>
        /// Metoda pobiera spis szablonów
        /// </summary>
        /// <returns>Zwraca w pierwszej tabeli spis szablonów, zawierającą pola NAZWA,OPIS,LOKALIZACJA</returns>
        public DataTable GetSzablony() {
            using (var cp = this.CreateConnectionProvider())
            {
                // Returns every template sorted by name, with no rights filter.
                cp.CommandText = "select NAZWA, OPIS, LOKALIZACJA from szablony_dok order by NAZWA";
                return cp.GetDataTable("Dokumenty.GetSzablony");
            }
        }

        /// <summary>
        /// Metoda zwraca pełna ścieżkę wskazanego dokumentu opartą o pliki, do której można dostać sięna serwerze
        /// </summary>
        /// <param name="idDokumentu">identyfikator dokumentu</param>
        /// <returns>struktura danych zawierająca atrybut  PATH - wartosc string</returns>
        public string GetSciezka(int idDokumentu) {
            using (var cp = this.CreateConnectionProvider())
            {
                // Clients reach the document through its case and company, using the company
                // filter that AppendClientsCompanyFilter writes between the parentheses.
                if (user.JestKlientem) {
                    var zapytanie = new StringBuilder("select d.ID, d.LOKALIZACJA, d.NAZWA " +
                        "from dokumenty d join sprawy s on s.id = d.id_sprawy join firmy f on f.id = s.id_firmy and (");
                    Utils.AppendClientsCompanyFilter(cp, user, zapytanie);
                    cp.CommandText = zapytanie.Append(") where d.id = @idDokumentu and (d.usuniety is null or d.usuniety = 0)")
                        .Append(user.UdostepnijSzczegolyFirmom ? " and d.www_udost = 1" : "").ToString();
                } else {
                    // Employees go through the same rights join as GetSciezkaDokumentu.
                    cp.CommandText = "select d.ID, d.LOKALIZACJA, d.NAZWA " +
                        "from dokumenty d join prawa_dokumenty(1, @login) pd on d.id = pd.id_dokumentu and d.id = @idDokumentu";
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idDokumentu", idDokumentu);
                var r = cp.ExecuteReader();

                string sciezka = null;
                while (r.Read()) {
                    // Unlike GetSciezkaDokumentu, the location is mapped alone and a separator is
                    // put between it and the name.
                    sciezka = ZamienNaSciezkeSieciowa(r.GetString(r.GetOrdinal("LOKALIZACJA"))) + BOKonfiguracja.PathSeparator() + r.GetString(r.GetOrdinal("NAZWA"));
                }
                // No accessible row, or an empty result, raises 50012.
                if (string.IsNullOrEmpty(sciezka)) {
                    throw new BO.BOException("50012");
                }
                return sciezka;
            }
        }

        /// <summary>
        /// Turns a virtual \Key\rest path back into a physical path under the matching safe
        /// directory, or returns the untrusted-location text.
        /// </summary>
        public string GetSciezkaSerwera(String sciezka) {
            var bezpieczneKatalogi = GetBezpieczneKatalogi();
            string resultPath = "";
            foreach (var sciezkaBezpieczna in bezpieczneKatalogi) {
                // Only a path that starts with separator, key and separator matches; comparison is
                // case-sensitive and the first match stops the search.
                if (sciezka.StartsWith(string.Format("{0}{1}{2}", BOKonfiguracja.PathSeparator(), sciezkaBezpieczna.Key, BOKonfiguracja.PathSeparator()))) {
                    // Two extra characters are removed for the separators around the key. For
                    // example \Docs\a\f.doc with Docs=D:\arch\ becomes D:\arch\a\f.doc.
                    resultPath = string.Format("{0}{1}", sciezkaBezpieczna.Value, sciezka.Remove(0, sciezkaBezpieczna.Key.Length + 2));
                    // Resolving both paths makes a path such as \Docs\..\x, which climbs above the
                    // safe directory, fail the prefix test and be cleared.
                    if (!Path.GetFullPath(resultPath).StartsWith(Path.GetFullPath(sciezkaBezpieczna.Value)))
                        resultPath = "";
                    break;
                }
            }
            // Callers such as Insert compare against this exact text to detect failure.
            if (string.IsNullOrEmpty(resultPath)) {
                resultPath = "Plik w niezaufanej lokalizacji.";
            }
            return resultPath;
        }


        /// <summary>
        /// Rewrites a network path to virtual form from the raw KatalogiDokumentow entries without
        /// the safety checks; the first matching entry wins and an unmatched path is returned
        /// unchanged.
        /// </summary>
        public string TlumaczSciezkeZSieciowejNaWeb(String sciezka) {
            String sciezkaATrybute = "";
            foreach (var katalogTrybut in BOKonfiguracja.KatalogiDokumentow()) {
                if (!katalogTrybut.Equals("")) {
                    // Entries must have the form key=value; anything that does not split into
                    // exactly two parts is skipped.
                    var split = katalogTrybut.Split('=');
                    if (split.Length == 2) {
                        if (sciezka.ToLower().StartsWith(split[1].ToLower())) {
                            // The format places a separator before and after the key, then appends
                            // the remainder, giving for example \Docs\a\f.doc.
                            sciezkaATrybute = string.Format("{0}{1}{0}{2}", BOKonfiguracja.PathSeparator(), split[0], sciezka.Substring(split[1].Length));
                            return sciezkaATrybute;
                        }
                    }
                }
            }
            return sciezka;
        }

        /// <summary>
        /// Unlike ZamienNaSciezkeSieciowa, this takes the first matching drive pair rather than the
        /// one with the longest value.
        /// </summary>
        public string TlumaczSciezkeZBazowejNaSieciowa(String sciezka) {
            foreach (var item in BOKonfiguracja.SciezkiSiecioweMapowanychDyskow()) {
                if (sciezka.ToLower().StartsWith(item.Key.ToLower())) {

                    return string.Format("{0}{1}", item.Value, sciezka.Substring(item.Key.Length));
                }
            }
            return sciezka;
        }

        /// <summary>
        /// Chains drive mapping and virtual naming; GetDaneSzczegolowe uses it for the LOKALIZACJA
        /// it returns.
        /// </summary>
        public string TlumaczSciezkeZBazowejNaWeb(String sciezka) {
            return TlumaczSciezkeZSieciowejNaWeb(TlumaczSciezkeZBazowejNaSieciowa(sciezka));
        }

        /// <summary>
        /// Metoda pobiera wirtualną lokalizację dla podanego parametru
        /// </summary>
        /// <param name="sciezka"></param>
        /// <returns>struktura danych zawierająca wartosć atrubutu lokalizacji - wartosc string</returns>
        public string GetSciezkaWirtualna(String sciezka) {
            // Wraps the subfunction so that an untrusted or empty path comes back as the fixed
            // message instead of an empty string.
            string wynik = GetSciezkaWirtualnaPodfunkcja(sciezka);
            if (string.IsNullOrEmpty(wynik)) {
                wynik = "Plik w niezaufanej lokalizacji.";
            }
            return wynik;
        }

        /// <summary>
        /// Metoda informuje, że dany dokument jest pobierany przez uzytkownika
        /// </summary>
        /// <param name="uzytkownik"></param>
        /// <param name="idDokumentu"></param>
        /// <returns></returns>
        public Boolean InfoOPobraniuWstaw(String uzytkownik, int idDokumentu) {
            // Records that a user downloaded a document, as a marker with CZY_ZAPIS = 0 and the
            // database timestamp; Insert later uses that time as the baseline for the ten-second
            // change test.
            using (var cp = this.CreateConnectionProvider())
            {
                cp.BeginTransaction();
                // A new id is drawn first; no row, or an id of 0, ends the call with false after
                // committing and closing.
                cp.CommandText = "select GEN_ID(GEN_DOKUMENTY_MODYFIKACJE, 1) as ID from RDB$DATABASE";
                
                DbDataReader reader = cp.ExecuteReader();
                int idModyfikacji;
                if (reader.Read())
                {
                    idModyfikacji = reader.GetInt32(0);
                    reader.Close();
                }
                else
                {
                    cp.EndTransaction();
                    cp.Connection.Close();
                    return false;
                }
                if (idModyfikacji == 0)
                {
                    cp.EndTransaction();
                    cp.Connection.Close();
                    return false;
                }
                // Only this user's earlier download markers are removed, so a save record
                // (CZY_ZAPIS = 1) survives alongside the new marker.
                cp.CommandText = "DELETE FROM DOKUMENTY_MODYFIKACJE WHERE ID_DOKUMENTU=@ID_DOKUMENTU AND OSOBA=@OSOBA AND CZY_ZAPIS <> 1";
                cp.ClearParameters();
                cp.AddParameter("@OSOBA", uzytkownik);
                cp.AddParameter("@ID_DOKUMENTU", idDokumentu);
                int r = cp.ExecuteNonQuery();
                // Unlike Insert's save record, this marker stores the login passed in as OSOBA,
                // which is the value Insert's first lookup matches against.
                cp.CommandText = "INSERT INTO DOKUMENTY_MODYFIKACJE (ID, ID_DOKUMENTU, CZY_ZAPIS, OSOBA, CZAS_MODYFIKACJI) VALUES (@ID, @ID_DOKUMENTU, @CZY_ZAPIS, @OSOBA, CURRENT_TIMESTAMP);";
                cp.ClearParameters();
                cp.AddParameter("@ID", idModyfikacji);
                cp.AddParameter("@ID_DOKUMENTU", idDokumentu);
                cp.AddParameter("@CZY_ZAPIS", 0);
                cp.AddParameter("@OSOBA", uzytkownik);
                r = cp.ExecuteNonQuery();
                cp.EndTransaction();
                // The commit has already run; false only reports that the insert affected no rows.
                if (r == 0) {
                    return false;
                }
            }
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the key-to-directory map of safe directories from KatalogiDokumentow entries of
        /// the form key=value, keeping only directories that pass GetSprawdzSciezke.
        /// </summary>
        private static Dictionary<String, String> GetBezpieczneKatalogi() {
            var katalogi = BOKonfiguracja.KatalogiDokumentow();
            var bezpieczneSciezki = new Dictionary<string, string>();

            StringBuilder bezpieczneKatalogi = new StringBuilder();

            foreach (var katalogTrybut in katalogi) {
                if (!katalogTrybut.Equals("")) {
                    // An entry with no '=' or with more than one '=' does not split into two parts
                    // and is ignored.
                    var split = katalogTrybut.Split('=');
                    if (split.Length == 2) {
                        if (GetSprawdzSciezke(split[1])) {
                            // Dictionary.Add throws on a repeated key, so two accepted entries
                            // with the same key make every caller of this method fail.
                            bezpieczneSciezki.Add(split[0], split[1]);
                            bezpieczneKatalogi.Append(split[1]).Append(", ");
                        }
                    }
                }
            }


            logger.Trace("Bezpieczne katalogi: " + bezpieczneKatalogi.ToString());
            return bezpieczneSciezki;
        }

        /// <summary>
        /// Sprawdza czy ścieżka jest bezpieczna do wystawiania na zewnątrz
        /// </summary>
        /// <param name="sciezka">Ścieżka do sprawdzenia</param>
        /// <returns>True- ścieżka jest bezpiecżna. False- nie jest</returns>
        private static bool GetSprawdzSciezke(string sciezka) {
            String dyskSystemowy;
            List<String> niebezpieczneKatalogi = new List<string>();
            logger.Trace("Rozpoczęto sprawdzanie ścieżki: " + sciezka);
            if (sciezka.Contains("~1")) {
                logger.Trace("Ścieżka zawiera ~1");
                return false;
            }
            if (Path.DirectorySeparatorChar != '\\') //dalsze sprawdzenia opierają się na układzie katalogów Windows i literze dysku; tu niebezpieczny jest katalog główny
                return sciezka.TrimEnd('/').Length > 0;

            // The parent of the System folder is added to the forbidden prefixes.
            niebezpieczneKatalogi.Add(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System)).ToString());
            niebezpieczneKatalogi.Add(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            if (!string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory))) {
                // The desktop folder's grandparent, the directory that holds user profiles, is
                // forbidden as well; this step is skipped when the desktop path comes back empty.
                niebezpieczneKatalogi.Add(Directory.GetParent(Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).ToString()).ToString());
            }
            foreach (var item in niebezpieczneKatalogi) {
                // Forward slashes are normalised to the configured separator and case is ignored
                // before the prefix test.
                if (sciezka.Replace("/", BOKonfiguracja.PathSeparator()).ToLower().StartsWith(item.ToLower())) {
                    logger.Trace("Ścieżka zawiera się w niezaufanym katalogu: " + item);
                    return false;
                }
            }

            // The first two characters of the system root form the drive prefix, for example C:
            // from C:\.
            dyskSystemowy = Directory.GetDirectoryRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).ToString().Substring(0, 2);
            // Only the bare drive is rejected: C: (2 characters) and C:\ (3) fail, while C:\x (4)
            // passes this test.
            if (sciezka.ToLower().StartsWith(dyskSystemowy.ToLower()) && sciezka.Length < 4) {
                logger.Trace("Ścieżka wskazuje bezpośrednio dysk systemowy.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Funkcja zwraca listę bezpośrednich katalogów podrzędnych podanemu w parametrze. 
        /// </summary>
        /// <param name="sciezka">Ścieżka, z której mają zostać pokazane foldery</param>
        /// <returns>
        /// Lista folderów zapisane w tabeli
        /// </returns>
        public DataTable GetPodrzedne(String sciezka) {

            // PLUSIK tells the caller whether a folder has subfolders; SCIEZKA holds the folder's
            // virtual path.
            DataTable zwrot = new DataTable("WSDokumenty.GetPodrzedne");
            zwrot.Columns.Add("PLUSIK", typeof(System.Boolean));
            zwrot.Columns.Add("SCIEZKA", typeof(System.String));
            var bezpieczneKatalogi = GetBezpieczneKatalogi();
            // The root request lists every existing safe directory as \Key\, without revealing the
            // physical paths.
            if (sciezka.Equals(BOKonfiguracja.PathSeparator())) {
                foreach (var para in bezpieczneKatalogi.Where(p => Directory.Exists(p.Value))) {
                    if (Directory.Exists(para.Value)) {
                        try {
                            // Reading subfolders can be denied; such a directory is logged and
                            // left out instead of failing the whole call.
                            zwrot.Rows.Add(Directory.GetDirectories(para.Value).Count() > 0,
                            BOKonfiguracja.PathSeparator() + para.Key + BOKonfiguracja.PathSeparator());
                        } catch (UnauthorizedAccessException ex) {
                            logger.TraceException("GetDirecotries na katalogu wywołało wyjątek: " + para.Value, ex);
                        }
                    } else {
                        logger.Trace("Katalog nie istnieje: " + para.Value);
                    }
                }

            } else {
                String katalog = "";
                // The first safe directory whose \Key\ prefix starts the requested path is used to
                // resolve it.
                foreach (var para in bezpieczneKatalogi.Where(p => sciezka.StartsWith(BOKonfiguracja.PathSeparator() + p.Key + BOKonfiguracja.PathSeparator()))) {
                    katalog = string.Format("{0}{1}", para.Value, sciezka.Remove(0, para.Key.Length + 2 ));
                    // Paths that resolve outside the safe directory are cleared, which leads to
                    // 50013 below.
                    if (!Path.GetFullPath(katalog).StartsWith(Path.GetFullPath(para.Value)))
                        katalog = "";
                    break;
                }

                // An unknown key or an escaping path is rejected with 50013.
                if (katalog == string.Empty) {
                    throw new BOException("50013");
                }
                if (Directory.Exists(katalog)) {
                    foreach (var sciez in Directory.GetDirectories(katalog)) {
                        try {
                            // Each physical subfolder is reported in virtual form by swapping the
                            // physical prefix for the requested path and adding a trailing
                            // separator.
                            zwrot.Rows.Add(Directory.GetDirectories(sciez).Count() > 0,
                            sciez.Replace(katalog, sciezka) + BOKonfiguracja.PathSeparator()
                            );
                        } catch (UnauthorizedAccessException ex) {
                            logger.TraceException("GetDirecotries na katalogu wywołało wyjątek: " + katalog, ex);
                        }
                    }
                } else {
                    logger.Trace("Katalog nie istnieje: " + katalog);
                }
            }
            return zwrot;
        }

        /// <summary>
        /// Funkcja pobiera zapamiętane ustawienia szukaj z poprzedniego użycia.
        /// </summary>
        /// <returns>Zwraca ciąg zawierający XMLa z niezbędnymi ustawieniami wyszukiwania</returns>
        public string GetUstawienieSzukaja() {
            // A missing or empty stored setting returns null before any XML is parsed.
            string parametry = getUstawieniaSzukaja("dok");
            if (parametry == null) {
                return null;
            } else if (parametry.Equals(string.Empty)) {
                return null;
            } else {
                // Each SetField call maps a stored property name to a client field name and a
                // value type.
                var filtr = new XmlFilterReader(parametry);
                filtr.SetField("RodzajDok", "RODZAJ", "String");
                filtr.SetField("DokUwagi", "UWAGI", "String");
                filtr.SetField("NrDokOd", "NUMERPORZADKOWYOD", "Integer");
                filtr.SetField("NrDokDo", "NUMERPORZADKOWYDO", "Integer");
                filtr.SetField("NumerWewD", "NUMERWEWNETRZNY", "String");
                filtr.SetField("NrDok", "NUMER_PORZADKOWY", "String");
                filtr.SetField("DokDataWprowOd", "DATA_WPROWADZENIA_OD", "DateTime");
                filtr.SetField("DokDataWprowDo", "DATA_WPROWADZENIA_DO", "DateTime");
                filtr.SetField("Plik", "PLIK", "String");
                filtr.SetField("Wprowadzajacy", "OSOBA_WPROWADZACA", "String");
                filtr.SetField("Zakonczona", "SPRAWY_ZAKONCZONE", "Integer");

                int? sprawyZakonczone = null;

                // Zakonczona is read separately from the raw szukaj.spr row and added explicitly
                // to the filter.
                using (var cp = this.CreateConnectionProvider()) {
                    cp.CommandText = "select spr from szukaj where symbol = @login";
                    cp.AddParameter("@login", user.Login);

                    var r = cp.ExecuteReader();
                    if (r.Read() && !r.IsDBNull(r.GetOrdinal("spr"))) {
                        // The stored string's characters are turned back into bytes with the
                        // windows-1250 code page, and those bytes are decoded as UTF-8 before the
                        // XML is parsed.
                        var xml = XDocument.Load(new StringReader(Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes((string)r["spr"]))));
                        // Looks for the first property named Zakonczona under
                        // classes/class/properties.
                        var wartosc = xml.Element("classes").Element("class").Element("properties").Elements("property").FirstOrDefault(f => f.Attribute("name").Value == "Zakonczona");
                        int zakonczona;
                        // Only an integer value is added; a missing property or non-numeric text
                        // leaves the filter without it.
                        if (wartosc != null && int.TryParse(wartosc.Value, out zakonczona)) {
                            sprawyZakonczone = zakonczona;
                            filtr.AddValue("Zakonczona", "Integer", sprawyZakonczone.ToString());
                        }
                    }
                }

                return filtr.GetClientXml();
            }
        }

        /// <summary>
        /// Pobiera informacje o kosztach przypnietch do danego dokumentu
        /// </summary>
        /// <param name="idDokumentu"></param>
        /// <returns>Zwraca liste kosztów</returns>
        public DataTable GetKoszty(int idDokumentu) {

            using (var cp = this.CreateConnectionProvider())
            {
                // Clients see every cost linked to the document, with no rights-function join.
                if (user.JestKlientem) {
                    cp.CommandText = "select k.ID, OPIS, DATA as DATA_DT, KWOTA, WALUTA, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR" +
                        @"
									from koszty k 
										join dokumenty_koszty kd on k.id = kd.id_koszty where kd.id_dokumenty = @idDokumentu";
                } else {

                    // PrKosGrupy 1 keeps costs entered by the login's group members, 2 keeps only
                    // the login's own costs, and any other value adds no filter.
                    String addFilter = "";
                    if (user.PrKosGrupy == 1) { //wszyscy z mojej grupy

                        addFilter = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) "
                        ;
                    } else if (user.PrKosGrupy == 2) {// tylko ja

                        addFilter = " and (k.OSOBA_WPR = @login) ";

                    }


                    cp.CommandText = @"select k.ID, OPIS, DATA as DATA_DT, KWOTA, WALUTA, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR
									from koszty k 
										join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu
										join dokumenty_koszty kd on k.id = kd.id_koszty where kd.id_dokumenty = @idDokumentu " + addFilter;
                
                }

                // @login is bound in both branches, although only the employee query refers to it.
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idDokumentu", idDokumentu);

                var resultDataTable = cp.GetDataTable("Dokumenty.GetKoszty");

                resultDataTable.Columns.Add("DATA", typeof(string));
                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    // DATA must be non-null for the cast; it is formatted with the configured date
                    // mask before the raw column is dropped.
                    row["DATA"] = ((DateTime)row["DATA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                resultDataTable.Columns.Remove("DATA_DT");
                resultDataTable.AcceptChanges();

                return resultDataTable;
            }
            
        }

        /// <summary>
        /// Pobiera informacje o zadaniach przypnietch do danego dokumentu
        /// </summary>
        /// <param name="idDokumentu"></param>
        /// <returns>Zwraca liste zadań</returns>
        public DataTable GetZadania(int idDokumentu) {

            using (var cp = this.CreateConnectionProvider())
            {
                // Clients see every task linked to the document, with no rights join.
                if (user.JestKlientem) {
                    cp.CommandText = "select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET" +
                        @"
								   from zadania z 
										join dokumenty_zadania zd on z.id = zd.id_zadania where zd.id_dokumenty = @idDokumentu";
                } else {

                    String addFilter = "";
                    if (user.PrZadGrupy == 1) { //wszyscy z mojej grupy

                        // Under the group setting, a task stays when its executor, its orderer or
                        // the person who entered it shares a group with the login.
                        addFilter = @"
                             and (z.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_ZLECAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) "
                        ;
                    } else if (user.PrZadGrupy == 2) {// tylko ja

                        // Own-only mode keeps tasks where the login holds any of those three
                        // roles.
                        addFilter = " and (z.OS_WYKONUJACA = @login or z.OS_ZLECAJACA = @login or z.OS_WPROWADZAJACA = @login) ";

                    }


                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
										join prawa_zadania(1, @login) pr on z.id = pr.id_zadania
										join dokumenty_zadania zd on z.id = zd.id_zadania where zd.id_dokumenty = @idDokumentu " + addFilter;
                
                }

                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idDokumentu", idDokumentu);

                var resultDataTable = cp.GetDataTable("Dokumenty.GetZadania");

                resultDataTable.Columns.Add("DATA_DO", typeof(string));
                resultDataTable.Columns.Add("DATA_OD", typeof(string));
                resultDataTable.Columns.Add("DATA_WYKONANIA", typeof(string));
                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    // DATA_WYKONANIA and DATA_OD may be null and become empty strings, while
                    // DATA_DO is cast directly and must be present.
                    row["DATA_WYKONANIA"] = row.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_DO"] = ((DateTime)row["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_OD"] = row.IsNull("DATA_OD_DT") ? "" : ((DateTime)row["DATA_OD_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                // All three raw date columns are removed after the loop that reads them.
                resultDataTable.Columns.Remove("DATA_WYKONANIA_DT");
                resultDataTable.Columns.Remove("DATA_DO_DT");
                resultDataTable.Columns.Remove("DATA_OD_DT");
                resultDataTable.AcceptChanges();

                return resultDataTable;
            }
            
        }

        /// <summary>
        /// Metoda służy do pobrania dokumentów, które mogą zostać wybrane przy edycji.
        /// </summary>
        /// <param name="idSprawy">Za wynik podajemy dokumenty z tej sprawy.</param>
        /// <returns>Dokumenty należące do sprawy.</returns>
        public DataTable GetDokumentyWybor(int idSprawy) {
            
            using (var cp = this.CreateConnectionProvider())
            {
                // Clearing parameters first makes sure only the parameters bound below reach this
                // query.
                cp.ClearParameters();
                // Clients get every document of the case sorted by name, with no deletion or
                // www_udost condition.
                if (user.JestKlientem) {
                    cp.CommandText = "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI" +
                        @"
						from dokumenty d
						where d.id_sprawy = @idSprawy ORDER BY d.NAZWA";
                } else {

                    String addFilter = "";
                    if (user.PrDokGrupy == 1) { //wszyscy z mojej grupy

                        addFilter = " and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol= @login))) ";

                    }
                    if (user.PrDokGrupy == 2) {// tylko ja
                        addFilter = " and (d.OS_WPROWADZAJACA = @login) ";
                    }
                    // Employees get documents through the rights join and the PrDokGrupy filter,
                    // sorted by name.
                    cp.CommandText = "select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI" +
                        @"
						from dokumenty d
							join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu
						where d.id_sprawy = @idSprawy " + addFilter + " ORDER BY d.NAZWA ";

                    cp.AddParameter("@login", user.Login);

                }

                cp.AddParameter("@idSprawy", idSprawy);
                var resultDataTable = cp.GetDataTable("Dokumenty.GetDokumentyWybor");

                // Post-processing matches the other list methods, adding the formatted date and
                // the trusted-location flag.
                resultDataTable.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                resultDataTable.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(System.Boolean));

                for (int i = 0; i < resultDataTable.Rows.Count; i++) {
                    var row = resultDataTable.Rows[i];
                    row.BeginEdit();
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["CZY_ZAUFANA_LOKALIZACJA"] = GetSciezkaWirtualnaPodfunkcja(ZamienNaSciezkeSieciowa(row["LOKALIZACJA"] as string)).Length != 0;
                    row.EndEdit();
                }
                resultDataTable.Columns.Remove("DATA_WPROWADZENIA_DT");
                resultDataTable.AcceptChanges();
                return resultDataTable;
            }
        }

        #endregion Private Methods
    }
}
