/*
 * Serves case records on top of WSBase: it describes the case fields, pages and filters case
 * lists, builds one case's detail row with formatted dates and checked XML field data, fills
 * lookup lists, and saves a case together with its repertorium rows and additional leading
 * persons. Most methods open their own ConnectionProvider through CreateConnectionProvider, set
 * CommandText, add named parameters and read the result through GetDataTable, ExecuteScalar or a
 * reader turned into a DataTable. The inherited user drives permission checks and client filtering
 * throughout. Saving runs in one transaction. The change check reads the stored row before the
 * write, and DMS events are dispatched only after the commit.
 */
namespace WSModule
{
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using System.Collections;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using WSModule.Extenders;

    /// <summary>
    /// Case-specific service. The data-access and permission helpers it calls unqualified, such as
    /// getPrawo, insert, GetListaBase, GetIdSprawyNieprzypisanej and the Delete overload, come from
    /// the base class.
    /// </summary>
    public class WSSprawy : WSBase
    {
        /// <summary>
        /// Optional DMS adapter. Insert tests it for null both before checking for changes and
        /// before dispatching case events, so a null adapter turns those alerts off.
        /// </summary>
        private ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter;

        /// <summary>
        /// The first four arguments go straight to WSBase; dmsAdapter is only stored here and may
        /// be null.
        /// </summary>
        public WSSprawy(string connectionString, BO.BOUser user, String prawo, WSDokumentyDms dokumentyDms, ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter):
            base(connectionString, user, prawo, dokumentyDms)
        {
            this.dmsAdapter = dmsAdapter;
        }

        //------------------------------------------------------------

        public bool czyEdycjaSprawy(BO.BOUser user, int idSprawy, DAL.ConnectionProvider cp)
        {
            //klient nie ma uprawnień do edycji
            if (user.JestKlientem)
                return false;

            // Both the case-admin and the plain case permission are passed, with the table name
            // "sprawy" and the case id, so getPrawo settles the effective level for this one case.
            int prawo = getPrawo(user, user.PrSprawyAdmin, user.PrSprawy, "sprawy", idSprawy, cp);

            if (prawo == (int)BO.BOUser.Prawo.Edycja)
                return true;
            else
                return false;
        }

        //------------------------------------------------------------

        public DataTable GetKonfiguracja()
        {
            // Builds an in-memory description of the case fields, one row per field. NAZWA holds
            // the field name, TYP the .NET type name, MAX_DLUGOSC the length limit, OBOWIAZKOWE
            // whether the field is required, MASKA an input mask (empty in every row) and WYSYLAJ
            // a send flag. Every string field carries a positive length and every non-string field
            // carries -1. Nothing is read from the database, so each call returns a fresh,
            // identical table.
            DataTable dt = new DataTable() { Columns = { 
                               { "NAZWA", typeof(string) }, 
                               { "TYP", typeof(string) }, 
                               { "MAX_DLUGOSC", typeof(int) }, 
                               { "OBOWIAZKOWE", typeof(bool) }, 
                               { "MASKA", typeof(string) },
                               { "WYSYLAJ", typeof(bool)}      
                             } 
            };
            

            // Each field follows the same pattern: NewRow, fill cells by position 0 to 5 in the
            // column order declared above, then Rows.Add. Reordering the columns would put these
            // positional values in the wrong columns.
            DataRow dr = dt.NewRow();

            dr[0] = "ID";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            // Fields marked required are ID_FIRMY, NAZWA and KATEGORIA, plus a second ID_FIRMY row
            // near the end of the table.
            dr[0] = "ID_FIRMY";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "NAZWA";
            dr[1] = "System.String";
            dr[2] = 100;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "OS_PROWADZACA";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "UWAGI";
            dr[1] = "System.String";
            dr[2] = 700;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "FORMA_ROZLICZENIA";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KWOTA";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();
            dr[0] = "WALUTA";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ROZLICZ_OSTAT";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "OSOBA_ZLECAJACA";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ZAKONCZONA";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ROZLICZAC";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "OPIS";
            dr[1] = "System.String";
            dr[2] = 250;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KATEGORIA";
            dr[1] = "System.String";
            dr[2] = 50;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KURS";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WARTOSC";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "VAT";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "DATA_PRZYJECIA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            //------
            dr = dt.NewRow();

            // NUMER_PORZADKOWY is one of three fields with WYSYLAJ set to false; OS_WPISUJACA and
            // DATA_POBRANIA are the other two.
            dr[0] = "NUMER_PORZADKOWY";
            dr[1] = "System.String";
            dr[2] = 12;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ID_FIRMY2";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "SEDZIA";
            dr[1] = "System.String";
            dr[2] = 250;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WARTOSC_UNIWERSALNA";
            dr[1] = "System.String";
            dr[2] = 250;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "PRZEDMIOT";
            dr[1] = "System.String";
            dr[2] = 1000;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            //------
            dr = dt.NewRow();

            dr[0] = "EWIDENCJA";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "UMOWA_ZASTEP";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ROZPRAWY";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ZALICZKA_KOMOR";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ZAKONCZENIE";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WSTRZYMANA";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            //===
            dr = dt.NewRow();

            dr[0] = "WARTOSC_SPORU";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WYSOKOSC_ZASTEPSTWA_WN";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WYSOKOSC_ZASTEPSTWA_ZASADZ";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "FAKTURA_SAD";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WPLATY";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WPE";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KOSZTY_ZAST_WN";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KOSZTY_ZAST_PRZYZ";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "FAKTURA_EGZ";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "NALEZNOSC";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);
            //=======

            dr = dt.NewRow();

            dr[0] = "DOKUMENETY";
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

            dr[0] = "NUMER_WEWNETRZNY";
            dr[1] = "System.String";
            dr[2] = 50;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);


            dr = dt.NewRow();

            dr[0] = "NOTATKI";
            dr[1] = "System.String";
            dr[2] = 700;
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

            dr[0] = "WEZWANIE_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "POZEW_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WPIS_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WYROK_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "NAKAZ_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KLAUZULA_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WNIOSEK_KLAUZULA_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ZARZUTY_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WNIOSEK_EGZEK_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);


            dr = dt.NewRow();

            dr[0] = "KOMORNIK_DATA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "INSTACJA1";
            dr[1] = "System.String";
            dr[2] = 2000;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "INSTACJA2";
            dr[1] = "System.String";
            dr[2] = 2000;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "EGZEKUCJA";
            dr[1] = "System.String";
            dr[2] = 2000;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "DATA_WPROWADZENIA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "OS_WPISUJACA";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "IL_GODZIN_NIEZAFAKT";
            dr[1] = "System.Single";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "LIMIT_GODZ_W_RYCZALCIE";
            dr[1] = "System.Single";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WALUTA_STAWEK";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WALUTA_RYCZALTU";
            dr[1] = "System.String";
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "KWOTA_DO_GODZ";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "DATA_ROZLICZ_NADG";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "OKRES_ROZLICZ_NADG";
            dr[1] = "System.String";
            dr[2] = 14;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "STAWKA_RYCZALTU";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "LIMIT_RYCZALTU";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "PREMIA_ZA_SUKCES";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "SWW";
            dr[1] = "System.String";
            dr[2] = 20;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "PROCENT_PREMIA_ZA_SUKCES";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WPIS_KWOTA";
            dr[1] = "System.Double";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            // WNIOSEK_UZASADNIENIE and UZASADNIENIE are described as dates, which matches
            // GetDaneSzczegolowe returning them as formatted date strings.
            dr[0] = "WNIOSEK_UZASADNIENIE";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "UZASADNIENIE";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WNIESIENIE_APELACJI";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WYROK_APELACYJNY";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WNIESIENIE_KASACJI";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "WYROK_KASACYJNY";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "INSTACJA3";
            dr[1] = "System.String";
            dr[2] = 2000;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "DATA_ZAKONCZENIA";
            dr[1] = "System.DateTime";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);



            dr = dt.NewRow();

            dr[0] = "NAZWA_Dms";
            dr[1] = "System.String";
            dr[2] = 100;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);


            dr = dt.NewRow();

            dr[0] = "ETAP";
            dr[1] = "System.String";
            dr[2] = 50;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);


            dr = dt.NewRow();

            dr[0] = "PRAWO";
            dr[1] = "System.Int32";
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "ID_FIRMY";
            // typeof(int).ToString() yields "System.Int32", the same text the other integer rows
            // write as a literal.
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            dt.Rows.Add(dr);

            dr = dt.NewRow();

            dr[0] = "DATA_POBRANIA";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            dt.Rows.Add(dr);

            // AcceptChanges marks every added row Unchanged, so a consumer inspecting row state or
            // calling GetChanges sees no pending inserts.
            dt.AcceptChanges();
            // The table name serves as the result identifier and follows the "Sprawy.<method>"
            // pattern used by the other lists here.
            dt.TableName = "Sprawy.GetKonfiguracja";

            return dt;
        }

        /// <summary>
        /// Translates the caller's sort field into an SQL column expression and hands it, with the
        /// filter generator, to GetListaBase. Only the names handled below produce a value; any
        /// other name leaves sortowanie null. For example, "NAZWA_FIRMY" becomes "f.nazwa",
        /// "KATEGORIA" becomes "c.KATEGORIA", and "ETAP" gives null.
        /// </summary>
        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie,
                                string poleSortowania, bool rosnaco, int zakonczone, int przyjete, string typ,
                                string nazwa, string numer_wewnetrzny, string numer_porzadkowy, string kategoria,
                                string osoba_zlecajaca, string osoba_prowadzaca, string etap, string data_przyjecia_od,
                                string data_przyjecia_do, string data_zakonczenia_od, string data_zakonczenia_do,
                                string sygnatura, string sad, string wartosc_uniwersalna, string strona, PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie)
        {
            // All filter arguments, together with the current user, are packed into a
            // GeneratorListySpraw that GetListaBase receives; this method does not inspect the
            // filters itself.
            ListGenerators.GeneratorListySpraw generatorListySpraw =
               new ListGenerators.GeneratorListySpraw(user, zakonczone, przyjete, typ, nazwa, numer_wewnetrzny, numer_porzadkowy, kategoria,
                            osoba_zlecajaca, osoba_prowadzaca, etap, data_przyjecia_od, data_przyjecia_do, data_zakonczenia_od, data_zakonczenia_do,
                            sygnatura, sad, wartosc_uniwersalna, strona);

            string sortowanie = null;
            switch (poleSortowania)
            {
                case "NAZWA_FIRMY":     sortowanie = "f.nazwa"; break;
                case "NAZWA_SPRAWY":    sortowanie = "c.nazwa"; break;
            }
            // These five names map to the column of the same name on alias c, e.g. "OS_PROWADZACA"
            // becomes "c.OS_PROWADZACA".
            if (new string[] { "NUMER_PORZADKOWY", "NUMER_WEWNETRZNY", "KATEGORIA", "OS_PROWADZACA", "WARTOSC_UNIWERSALNA" }.Contains(poleSortowania))
            {
                sortowanie = "c." + poleSortowania;
            }

            // The tree-refresh decision is taken from the caller's original pierwszeWejscie before
            // that flag may be forced below, so forcing a first entry does not by itself change
            // odswiezacDrzewo.
            var odswiezacDrzewo = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, DAL.TableId.SPRAWY_TABLE_ID);
            // When this is not a first entry but the base check on poprzedniaGetLista for the
            // SPRAWY table returns true, the call is handled as a first entry.
            if (!pierwszeWejscie && wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, DAL.TableId.SPRAWY_TABLE_ID))
            {
                pierwszeWejscie = true;
            }
        
            return GetListaBase(id, nrStrony, iloscNaStronie, sortowanie, rosnaco, listaFirm, listaSpraw, generatorListySpraw, poprzedniaGetLista, pierwszeWejscie, odswiezacDrzewo);
        }

        /// <summary>
        /// Returns a single-row table with every detail of one case. Date columns are turned into
        /// text and OS_WPISUJACA is resolved through podajPracownika. The computed columns
        /// TYP_KATEGORII, POLA_DANE, SZABLON, EDYC_OS_WPR_SPR, DATA_POBRANIA and CZY_EDYTOWALNY are
        /// added. The unassigned case and a missing id each raise BOException with their own code.
        /// </summary>
        public DataTable GetDaneSzczegolowe(int ID)
        {
            bool czyMoznaEdytowac;
            DataTable result;
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                // The edit flag is computed first, on the same provider, and only stored in the
                // result at the very end.
                czyMoznaEdytowac = czyEdycjaSprawy(user, ID, cp);
                cp.AktulanyCzas(false);

                //sprawdzenie, czy nie chodzi o sprawe nieprzypisana
                int nieprzypisana = GetIdSprawyNieprzypisanej();

                // The placeholder case returned by GetIdSprawyNieprzypisanej is refused with code
                // 10003 before any query on sprawy runs.
                if (nieprzypisana.Equals(ID)) throw new BO.BOException("10003");
                
                // Every date is selected under an alias with a _dt or _DT suffix so the plain name
                // can later be reused for a text column. DataTable column lookup ignores case when
                // names are unique, so the loop below finds both spellings.
                cp.CommandText =
                    @"select distinct ID, ZAKONCZONA, FORMA_ROZLICZENIA, ID_FIRMY, NAZWA, KATEGORIA, ETAP, OS_PROWADZACA, NUMER_PORZADKOWY, NUMER_WEWNETRZNY, OSOBA_ZLECAJACA," +
                    "DATA_PRZYJECIA as DATA_PRZYJECIA_DT, OS_WPISUJACA, sprawy.DATA_WPROWADZENIA as DATA_WPROWADZENIA_dt," +
                    "DATA_ZAKONCZENIA as DATA_ZAKONCZENIA_dt, UWAGI, WARTOSC_SPORU, DOKUMENETY, WEZWANIE_DATA as WEZWANIE_DATA_dt," +
                    "EWIDENCJA, UMOWA_ZASTEP, POZEW_DATA as POZEW_DATA_dt, WPIS_DATA as WPIS_DATA_dt, WPIS_KWOTA," +
                    "NAKAZ_DATA as NAKAZ_DATA_dt,sprawy.ZARZUTY_DATA as ZARZUTY_DATA_dt, ROZPRAWY, WYROK_DATA as WYROK_DATA_dt," +
                    "sprawy.WNIOSEK_UZASADNIENIE as WNIOSEK_UZASADNIENIE_dt, UZASADNIENIE as UZASADNIENIE_dt," +
                    "WNIESIENIE_APELACJI as WNIESIENIE_APELACJI_dt, WYROK_APELACYJNY as WYROK_APELACYJNY_dt," +
                    "WNIESIENIE_KASACJI as WNIESIENIE_KASACJI_dt, WYROK_KASACYJNY as WYROK_KASACYJNY_dt," +
                    "WNIOSEK_KLAUZULA_DATA as WNIOSEK_KLAUZULA_DATA_dt, KLAUZULA_DATA as KLAUZULA_DATA_dt," +
                    "WYSOKOSC_ZASTEPSTWA_WN, WYSOKOSC_ZASTEPSTWA_ZASADZ, FAKTURA_SAD, WPLATY, sprawy.WNIOSEK_EGZEK_DATA as WNIOSEK_EGZEK_DATA_dt," +
                    "WPE,KOMORNIK_DATA as KOMORNIK_DATA_dt, ZALICZKA_KOMOR, KOSZTY_ZAST_WN, KOSZTY_ZAST_PRZYZ, FAKTURA_EGZ, NALEZNOSC," +
                    "ZAKONCZENIE, WSTRZYMANA, INSTACJA1, INSTACJA2, INSTACJA3, EGZEKUCJA, WARTOSC_UNIWERSALNA from sprawy where id = @id";
                cp.AddParameter("@id", ID);

                result = cp.GetDataTable("Sprawy.GetDaneSzczegolowe");

                // An id with no row raises code 10020; from here on Rows[0] is assumed to exist.
                if (result.Rows.Count == 0) throw new BO.BOException("10020");

                //operacje na formacie daty
                var kolumnyDat = new String[] {
                    "DATA_WPROWADZENIA",
                    "DATA_ZAKONCZENIA",
                    "DATA_PRZYJECIA",
                    "WEZWANIE_DATA",
                    "POZEW_DATA",
                    "WPIS_DATA",
                    "NAKAZ_DATA",
                    "ZARZUTY_DATA",
                    "WYROK_DATA",
                    "WNIOSEK_UZASADNIENIE",
                    "UZASADNIENIE",
                    "WNIESIENIE_APELACJI", 
                    "WYROK_APELACYJNY", 
                    "WNIESIENIE_KASACJI", 
                    "WYROK_KASACYJNY", 
                    "WNIOSEK_KLAUZULA_DATA",
                    "KLAUZULA_DATA",
                    "WNIOSEK_EGZEK_DATA",
                    "KOMORNIK_DATA"
                };

                // For each date column, a string column is added under the plain name and filled
                // with the DateTime formatted by maskaDaty, or "" for DBNull; the _DT column is
                // then dropped. The result therefore exposes dates only as text in the shared mask
                // format.
                foreach (String kolumna in kolumnyDat)
                {
                    result.Columns.Add(kolumna, typeof(String));
                    result.Rows[0][kolumna] = result.Rows[0][kolumna + "_DT"] == DBNull.Value ? "" :
                                                    ((DateTime)result.Rows[0][kolumna + "_DT"]).ToString(maskaDaty);
                    result.Columns.Remove(kolumna + "_DT");

                }
            
                //OS_WPISUJACA
                if (result.Rows[0]["OS_WPISUJACA"] != DBNull.Value)
                {
                    // A non-null OS_WPISUJACA symbol is replaced by whatever podajPracownika
                    // returns for it.
                    result.Rows[0]["OS_WPISUJACA"] = podajPracownika((string)result.Rows[0]["OS_WPISUJACA"]);
                }

                // TYP_KATEGORII takes TYP from the first kategorie_spraw row whose name equals the
                // case category. The column is created without a type, so the scalar is stored as
                // text.
                result.Columns.Add("TYP_KATEGORII");
                String kategoria = (String)result.Rows[0]["KATEGORIA"];
                cp.CommandText = "select first 1 TYP from kategorie_spraw where nazwa = @kategoria";
                cp.AddParameter("@kategoria", kategoria);
                result.Rows[0]["TYP_KATEGORII"] = cp.ExecuteScalar();
                
                //POLA_DANE
                result.Columns.Add("POLA_DANE");

                //szablon
                result.Columns.Add("SZABLON");
                // EDYC_OS_WPR_SPR is created here but filled only after this provider has been
                // disposed.
                result.Columns.Add("EDYC_OS_WPR_SPR", typeof(bool));
                
                System.Data.Common.DbDataReader reader = null;
                // A second read of the same case decides where the field data and its template
                // come from: the case's own ID_POLA or, when that is null, the ID_POLA of its
                // category.
                cp.CommandText = "select s.ID_POLA, s.POLA_DANE, s.kategoria from sprawy s where s.ID = @id";
                cp.AddParameter("@id", ID);                
                reader = cp.ExecuteReader();

                int idPola = -1;
                if (reader.Read())
                {
                    // Without its own ID_POLA the case has no stored field values, so POLA_DANE is
                    // left empty and the template id is taken from the category, looked up by
                    // trimmed name. idPola stays -1 if the category row or its ID_POLA is missing.
                    if (reader.IsDBNull(reader.GetOrdinal("ID_POLA")))
                    {
                        result.Rows[0]["POLA_DANE"] = null;
                        String _kategoria = reader.GetString(reader.GetOrdinal("kategoria")).Trim();
                        // The case reader is closed before the same provider runs the category
                        // query.
                        reader.Close();
                        cp.CommandText = "select k.ID_POLA from kategorie_spraw k where k.nazwa = @nazwaKat";
                        cp.AddParameter("@nazwaKat", _kategoria);
                        reader = cp.ExecuteReader();
                        if(reader.Read())
                        {
                            idPola = reader.IsDBNull(reader.GetOrdinal("ID_POLA")) ? -1 : reader.GetInt32(reader.GetOrdinal("ID_POLA"));
                        }
                    }
                    else
                    {
                        // The stored text is turned back into windows-1250 bytes and decoded as
                        // UTF-8, which restores UTF-8 content that was read as single-byte
                        // characters. For example, the two characters "Ä…" give the bytes C4 85,
                        // which decode to "ą".
                        string pd = reader.IsDBNull(reader.GetOrdinal("POLA_DANE")) ? null : Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes(reader.GetString(reader.GetOrdinal("POLA_DANE"))));
                        if (!String.IsNullOrEmpty(pd))
                        {
                            // Each child element of the root is checked for a link to another
                            // record through its idmodule attribute.
                            var xdoc = XDocument.Load(new StringReader(pd));

                            // A separate provider runs the count queries because cp's reader is
                            // still open and its ID_POLA is read only after this block.
                            using (var cp2 = CreateConnectionProvider())
                            {
                                foreach (var el in xdoc.Elements().Elements())
                                {
                                    if (el.Attribute("idmodule") != null && !String.IsNullOrEmpty(el.Attribute("idmodule").Value))
                                    {
                                        // A non-numeric idmodule makes int.Parse throw, which
                                        // fails the whole call.
                                        var id = int.Parse(el.Attribute("idmodule").Value);
                                        // The type attribute picks the table that holds the linked
                                        // record. Only date_activity, date_document and date_cost
                                        // are checked; any other type skips the element through
                                        // continue.
                                        switch (el.Attribute("type").Value)
                                        {
                                            case "date_activity":
                                                cp2.CommandText = "select count(*) from czynnosci where id = @id and id_sprawy = @idSprawy";
                                                break;
                                            case "date_document":
                                                cp2.CommandText = "select count(*) from dokumenty where id = @id and id_sprawy = @idSprawy";
                                                break;
                                            case "date_cost":
                                                cp2.CommandText = "select count(*) from koszty where id = @id and id_sprawy = @idSprawy";
                                                break;
                                            default:
                                                continue;
                                        }

                                        // Parameters are cleared for every element because the
                                        // same provider runs one count query per linked field.
                                        cp2.ClearParameters();
                                        cp2.AddParameter("@id", id);
                                        cp2.AddParameter("@idSprawy", ID);

                                        // When no row with that id belongs to this case, the link
                                        // no longer holds, so the element text and its idmodule
                                        // are both cleared. This changes only the returned XML;
                                        // the stored POLA_DANE is not rewritten.
                                        if ((int)cp2.ExecuteScalar() == 0)
                                        {
                                            el.Value = "";
                                            el.Attribute("idmodule").Value = "";
                                        }
                                    }
                                }
                            }

                            // XDocument.ToString() omits any XML declaration, so the returned
                            // POLA_DANE never carries one.
                            pd = xdoc.ToString();
                        }
                        
                        result.Rows[0]["POLA_DANE"] = pd;
                        // ID_POLA is read here while the first reader is still open; the other
                        // branch has already closed it.
                        idPola = reader.GetInt32(reader.GetOrdinal("ID_POLA"));                        
                    }

                    if (!reader.IsClosed) reader.Close();
                    // SZABLON is loaded by idPola and decoded the same way as POLA_DANE. When
                    // idPola is -1, SZABLON is set to null.
                    if (idPola != -1)
                    {
                        cp.CommandText = "select p.SZABLON from kategorie_spraw_pola p where p.ID = @idPola";
                        cp.AddParameter("@idPola", idPola);
                        reader = cp.ExecuteReader();
                        if (reader.Read())
                        {
                            result.Rows[0]["SZABLON"] = reader.IsDBNull(reader.GetOrdinal("SZABLON")) ? null : Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes(reader.GetString(reader.GetOrdinal("SZABLON"))));
                        }
                    }
                    else
                    {
                        result.Rows[0]["SZABLON"] = null;
                    }
                }
                // Closes the last reader opened above: the template reader, or the first reader
                // when the case row was not found again.
                if (!reader.IsClosed) reader.Close();
            }

            // Only general or case administrators get EDYC_OS_WPR_SPR from faktury_ustawienia, set
            // to true when the scalar equals 1; everyone else gets false. This query runs on a new
            // provider after the first one has been disposed.
            if (user.PrAdmin > 0 || user.PrSprawyAdmin > 0)
            {
                using (var cp = CreateConnectionProvider())
                {
                    cp.CommandText = "select f.EDYC_OS_WPR_SPR from faktury_ustawienia f";
                    result.Rows[0]["EDYC_OS_WPR_SPR"] = ((int)cp.ExecuteScalar() == 1);
                }
            }
            else
            {
                result.Rows[0]["EDYC_OS_WPR_SPR"] = false;
            }

            result.Columns.Add("DATA_POBRANIA");
            result.Columns.Add("CZY_EDYTOWALNY", typeof(bool));

            // DATA_POBRANIA records the time from GetData at which the data was fetched, and
            // CZY_EDYTOWALNY carries the flag computed at the start.
            result.Rows[0]["DATA_POBRANIA"] = GetData(connectionString, true);
            result.Rows[0]["CZY_EDYTOWALNY"] = czyMoznaEdytowac;
            return result;
        }

        /// <summary>
        /// Lists every active employee with selected = 1 when the employee is linked to this case
        /// in SPRAWY_INNI_PROWADZACY, and 0 otherwise, ordered by symbol.
        /// </summary>
        public DataTable GetProwadzaceOsoby(int idSprawy)
        {
            using (var cp = CreateConnectionProvider())
            {
                // The case-id condition sits in the join's ON clause, not in WHERE, so employees
                // without a link keep their row with a null sp.symbol instead of being filtered
                // out.
                cp.CommandText =
                    @"select p.symbol, p.imie, p.nazwisko, case when sp.symbol is not null then 1 else 0 end selected
                    from SPRAWY_INNI_PROWADZACY sp
                    right join pracownicy p on p.symbol = sp.symbol and sp.id_sprawy = @idSprawy
                    where p.AKTYWNY=1 order by p.SYMBOL";
                cp.AddParameter("@idSprawy", idSprawy);
                return cp.ExecuteReader().ToDataTable("Sprawy.OsobyProwadzace");
            }
        }

        /// <summary>
        /// Always returns exactly one row. SZABLON holds the category's field template decoded as
        /// in GetDaneSzczegolowe, "" when the stored template is null, and DBNull when no category
        /// matches.
        /// </summary>
        public DataTable GetSzablon(String nazwaKategorii)
        {
            DataTable result = new DataTable("Sprawy.GetSzablon");
            result.Columns.Add("SZABLON");
            // The single row is added before the query so that the method returns one row even
            // when nothing matches.
            result.Rows.Add(result.NewRow());
            
            using (var cp = CreateConnectionProvider())
            {
                System.Data.Common.DbDataReader reader = null;
                cp.CommandText = "select p.SZABLON " +
                                 "from kategorie_spraw k join kategorie_spraw_pola p " +
                                 "on k.NAZWA = @nazwa and k.ID_POLA = p.ID";
                cp.AddParameter("@nazwa", nazwaKategorii);
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    result.Rows[0]["SZABLON"] = reader.IsDBNull(reader.GetOrdinal("SZABLON")) ? "" : Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes(reader.GetString(reader.GetOrdinal("SZABLON"))));
                }
                if (!reader.IsClosed) reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Lists the cases of one company, except the unassigned case, with the category colour and
        /// a computed KOLOR_CZCIONKI. The inner join drops any case whose category has no
        /// kategorie_spraw row.
        /// </summary>
        public DataTable GetSprawy(int id)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText =
                @"select s.id, s.nazwa, s.kategoria, s.os_prowadzaca, ks.kolor, s.rozlicz_ostat, s.zakonczona from sprawy s join kategorie_spraw ks on s.kategoria = ks.nazwa where s.id_firmy = @idFirmy and s.id <> @nieprzypisany ";
                // When UdostepnijSzczegolyFirmom is set, clients see only cases with WWW_UDOST =
                // 1.
                if (user.JestKlientem && user.UdostepnijSzczegolyFirmom)
                    cp.CommandText += " and s.WWW_UDOST = 1";
                
                cp.AddParameter("@idFirmy", id);
                cp.AddParameter("@nieprzypisany", GetIdSprawyNieprzypisanej());
                
                DataTable dane = cp.GetDataTable("Sprawy.GetSprawy");
                dane.Columns.Add("KOLOR_CZCIONKI");

                foreach (DataRow d in dane.Rows)
                {
                    // Open cases (ZAKONCZONA 0) are black. Closed cases are grey when
                    // ROZLICZ_OSTAT is 1 and red otherwise; for example, ZAKONCZONA 1 with
                    // ROZLICZ_OSTAT 0 gives red. Both columns are cast to int, so a null in either
                    // throws.
                    d["KOLOR_CZCIONKI"] = (int)d["ZAKONCZONA"] == 0 ? BO.BOColor.czarny : (int)d["ROZLICZ_OSTAT"] == 1 ? BO.BOColor.szary : BO.BOColor.czerwony;
                }

                return dane;
            }
        }

        /// <summary>
        /// Uses the same company filter as GetSprawy but returns only id and name, sorted by name,
        /// without the client visibility check.
        /// </summary>
        public DataTable GetNazwySprawy(int id)
        {
            using (var cp = CreateConnectionProvider())
            {
                cp.CommandText = @"select s.id, s.nazwa from sprawy s join kategorie_spraw ks on s.kategoria = ks.nazwa where s.id_firmy = @idFirmy and s.id <> @nieprzypisany order by nazwa";
                cp.AddParameter("@idFirmy", id);
                cp.AddParameter("@nieprzypisany", GetIdSprawyNieprzypisanej());
                return cp.GetDataTable("Sprawy.GetNazwySprawy");                
            }
        }

        /// <summary>
        /// Returns the id and name of cases for the user. A client gets the cases of its own
        /// companies; everyone else gets every case except the one whose name equals the inherited
        /// nieprzypisany value.
        /// </summary>
        public DataTable GetWszystkieSprawy()
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    StringBuilder query = new StringBuilder();
                    query.Append("select s.ID, s.NAZWA from sprawy s where (");
                    // One parameter is added per client company; with two companies the condition
                    // reads "(s.id_firmy = @idFirmy0 or s.id_firmy = @idFirmy1)".
                    for (int i = 0; i < user.FirmyKlienta.Count; i++)
                    {
                        cp.AddParameter("@idFirmy" + i, user.FirmyKlienta[i].Id);
                        query.Append("s.id_firmy = @idFirmy").Append(i);
                        if (i < user.FirmyKlienta.Count - 1)
                            query.Append(" or ");
                    }
                    query.Append(")");
                    
                    if (user.UdostepnijSzczegolyFirmom)
                        query.Append(" and s.www_udost = 1 ");

                    cp.CommandText = query.ToString();

                    return cp.ExecuteReader().ToDataTable();
                }
                else
                {
                    // Unlike the other lists, this branch excludes by name rather than by id, and
                    // it is the only branch that sorts.
                    cp.CommandText = "select ID, NAZWA from sprawy where nazwa <> @nieprzypisany order by nazwa";
                    cp.AddParameter("@nieprzypisany", nieprzypisany);

                    return cp.ExecuteReader().ToDataTable();
                }
            }
        }

        public DataTable GetKategorie()
        {
            using (var cp = CreateConnectionProvider())
            {
                // Only active categories are returned. NAZWA is also returned as ID, so the name
                // serves as the key for the caller.
                cp.CommandText = "select NAZWA as ID, NAZWA, DOMYSLNA, TYP from kategorie_spraw where aktywny = 1 order by nazwa";

                return cp.ExecuteReader().ToDataTable(2);
            }
        }

        /// <summary>
        /// Builds the list from rep_firmy rows with ZNACZNIK = 0, using the name as ID. No DISTINCT
        /// is applied, so a name stored in several repertoria appears once per row.
        /// </summary>
        public DataTable GetStrony()
        {
            DataTable result = new DataTable("Sprawy.GetStrony");
            result.Columns.Add("ID");
            result.Columns.Add("NAZWA");
            result.Columns.Add("KATEGORIA");
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                System.Data.Common.DbDataReader reader = null;

                cp.CommandText = "select NAZWA_FIRMY as ID, NAZWA_FIRMY, KATEGORIA from rep_firmy where ZNACZNIK = 0 order by NAZWA_FIRMY";

                reader = cp.ExecuteReader();

                while (reader.Read())
                {
                    DataRow row = result.NewRow();
                    // Each text is trimmed of surrounding spaces, and a null becomes an empty
                    // string.
                    row["ID"] = reader.IsDBNull(reader.GetOrdinal("ID")) ? "" : reader.GetString(reader.GetOrdinal("ID")).Trim();
                    row["NAZWA"] = reader.IsDBNull(reader.GetOrdinal("NAZWA_FIRMY")) ? "" : reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")).Trim();
                    row["KATEGORIA"] = reader.IsDBNull(reader.GetOrdinal("KATEGORIA")) ? "" : reader.GetString(reader.GetOrdinal("KATEGORIA")).Trim();

                    result.Rows.Add(row);
                }

                if (!reader.IsClosed) reader.Close();

            }
            return result;
        }

        /// <summary>
        /// Draws on the rep_firmy rows with znacznik = 1, the counterpart of GetStrony's ZNACZNIK =
        /// 0, and uses names as IDs.
        /// </summary>
        public DataTable GetSady()
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select NAZWA_FIRMY as ID, NAZWA_FIRMY as NAZWA from rep_firmy where znacznik = 1 and nazwa_firmy is not null order by nazwa_firmy";

                return cp.ExecuteReader().ToDataTable();
            }
        }

        /// <summary>
        /// Applies the same trimming and null-to-"" handling as GetStrony, over
        /// kategorie_spraw_firmy.
        /// </summary>
        public DataTable GetKategorieUczestnikow()
        {
            DataTable result = new DataTable("Sprawy.GetKategorieUczestnikow");
            result.Columns.Add("ID");
            result.Columns.Add("NAZWA");
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                System.Data.Common.DbDataReader reader = null;

                cp.CommandText = "select NAZWA as ID, NAZWA from kategorie_spraw_firmy order by NAZWA";

                reader = cp.ExecuteReader();

                while (reader.Read())
                {
                    DataRow row = result.NewRow();
                    row["ID"] = reader.IsDBNull(reader.GetOrdinal("ID")) ? "" : reader.GetString(reader.GetOrdinal("ID")).Trim();
                    row["NAZWA"] = reader.IsDBNull(reader.GetOrdinal("NAZWA")) ? "" : reader.GetString(reader.GetOrdinal("NAZWA")).Trim();

                    result.Rows.Add(row);
                }

                if (!reader.IsClosed) reader.Close();

            }

            return result;
        }

        /// <summary>
        /// Signatures are returned as stored in rep_firmy without DISTINCT, so a repeated signature
        /// appears more than once.
        /// </summary>
        public DataTable GetSygnatury()
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select SYGNATURA as ID, SYGNATURA as NAZWA from rep_firmy where sygnatura is not null order by sygnatura";

                return cp.ExecuteReader().ToDataTable();
            }
        }

        /// <summary>
        /// Returns every stage of the given category, with DOMYSLNA = 1 on the case's current
        /// stage. The current stage is read through prawa_sprawy(1, login). If that join yields no
        /// row, for example for the unassigned case, etap stays "" and no stage is marked.
        /// </summary>
        public DataTable GetEtapy(int id, String kategoria)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                String etap = "";
                cp.CommandText =
                @"select etap " +
                 "from sprawy s join prawa_sprawy(1, @login) p on s.id = p.id_sprawy and s.id <> @idNieprzypisanej " +
                 "where s.id = @id";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@id", id);
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    etap = reader.IsDBNull(0) ? "" : reader.GetString(0);
                }
                if (!reader.IsClosed) reader.Close();
                
                // The current stage only drives DOMYSLNA; which stages are listed depends on
                // kategoria alone.
                cp.CommandText = "select NAZWA as ID, NAZWA, case when NAZWA = @etap then 1 else 0 end as DOMYSLNA from etapy_spraw where kategoria = @kategoria order by nazwa";
                cp.AddParameter("@etap", etap);
                cp.AddParameter("@kategoria", kategoria);

                return cp.ExecuteReader().ToDataTable(2);
            }
        }

        /// <summary>
        /// Looks up the case's category through the same access join, then delegates to the
        /// two-argument overload, so the case row is read twice over two connections. When nothing
        /// is found, the stages of an empty category name are requested.
        /// </summary>
        public DataTable GetEtapy(int id)
        {
            String kategoria = "";
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText =
                @"select kategoria " +
                 "from sprawy s join prawa_sprawy(1, @login) p on s.id = p.id_sprawy and s.id <> @idNieprzypisanej " +
                 "where s.id = @id";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@id", id);
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    kategoria = reader.IsDBNull(0) ? "" : reader.GetString(0);
                }
                if (!reader.IsClosed) reader.Close();
            }

            return GetEtapy(id, kategoria);
            
        }

        public DataTable GetWszystkieEtapy()
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select NAZWA as ID, NAZWA from etapy_spraw order by nazwa";

                return cp.ExecuteReader().ToDataTable();
            }
        }

        /// <summary>
        /// Lists the distinct internal numbers of the cases visible to the user. Each number is
        /// used as both ID and NAZWA, and a null number is shown with a fixed label.
        /// </summary>
        public DataTable GetNumeryWewnetrzne()
        {
            DataTable result = new DataTable("Sprawy.GetNumeryWewnetrzne");
            string numer = null;

            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                // For clients, warunekFirmKlienta runs while the command text is built; it also
                // adds its @idFirmyN parameters to cp, so it must use this same provider before
                // the reader executes.
                if (user.JestKlientem)
                    cp.CommandText = "select distinct numer_wewnetrzny " +
                                     "from sprawy s where s.id <> @idNieprzypisanej" + warunekFirmKlienta(cp);
                else
                {
                    // Non-clients see only the cases joined through prawa_sprawy(1, login).
                    cp.CommandText = "select distinct numer_wewnetrzny " +
                                     "from sprawy s join prawa_sprawy(1, @login) p on s.id = p.id_sprawy and s.id <> @idNieprzypisanej";
                    cp.AddParameter("@login", user.Login);
                }
                
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();

                result.Columns.Add("ID", typeof(string));
                result.Columns.Add("NAZWA", typeof(string));

                while (reader.Read())
                {
                    // DISTINCT returns null at most once, so at most one "bez numeru wewnętrznego"
                    // row appears.
                    numer = reader.IsDBNull(0) ? "bez numeru wewnętrznego" : reader.GetString(0);

                    result.Rows.Add(numer, numer);
                }
                if (!reader.IsClosed) reader.Close();
            }

            return result;
        }

        /// <summary>
        /// Works like GetNumeryWewnetrzne but for numer_porzadkowy. The unassigned id comes from
        /// BO.BOKonfiguracja.IdNieprzypisanejSprawy, and null numbers get the same label text.
        /// </summary>
        public DataTable GetNumeryPorzadkowe()
        {
            DataTable result = new DataTable("Sprawy.GetNumeryPorzadkowe");
            string numer = null;

            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                    cp.CommandText = "select distinct numer_porzadkowy " +
                                     "from sprawy s where s.id <> @idNieprzypisanejSprawy" + warunekFirmKlienta(cp);
                else
                {
                    cp.CommandText = "select distinct numer_porzadkowy " +
                                     "from sprawy s join prawa_sprawy(1, @login) p on s.id = p.id_sprawy where s.id <> @idNieprzypisanejSprawy";
                    cp.AddParameter("@login", user.Login);
                }
                
                cp.AddParameter("@idNieprzypisanejSprawy", BO.BOKonfiguracja.IdNieprzypisanejSprawy);

                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                result.Columns.Add("ID", typeof(string));
                result.Columns.Add("NAZWA", typeof(string));

                while (reader.Read())
                {
                    numer = reader.IsDBNull(0) ? "bez numeru wewnętrznego" : reader.GetString(0);
                    result.Rows.Add(numer, numer);
                }

                if (!reader.IsClosed) reader.Close();
            }

            return result;
        }

        private string warunekFirmKlienta(DAL.ConnectionProvider cp)
        {
            var warunki = new List<string>();
            for (int i = 0; i < user.FirmyKlienta.Count; i++)
            {
                cp.AddParameter("@idFirmy" + i, user.FirmyKlienta[i].Id);
                warunki.Add("s.id_firmy = @idFirmy" + i);
            }
            string warunek = warunki.Count > 0 ? " and (" + string.Join(" or ", warunki) + ")" : " and 1 = 0";
            if (user.UdostepnijSzczegolyFirmom)
                warunek += " and s.www_udost = 1";
            return warunek;
        }

        //Wstawianie
        public DataTable Insert(bool wymusUpdate, DateTime data, Dictionary<String, String> daneSprawy,
                                ArrayList repertorium, String[] osobyProwadzace)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                // Every write below, including the repertorium rows and the leading persons, runs
                // inside this transaction.
                cp.BeginTransaction();

                // The "ID" key must be present; if it is missing, the lookup throws after the
                // transaction has begun but before anything is written.
                bool creatingNewCase = daneSprawy["ID"] == "0";

                var modyfikatorSprawy = new InsertModifiers.ModyfikatorSprawy();
                
                // WWW_UDOST
                if (creatingNewCase && !user.UdostepnijSzczegolyFirmom && !daneSprawy.ContainsKey("WWW_UDOST") )
                {
                    // A new case gets WWW_UDOST = 1 when UdostepnijSzczegolyFirmom is off and the
                    // caller sent no value. This writes into the caller's dictionary.
                    daneSprawy.Add("WWW_UDOST", "1"/*1=TRUE*/);
                }

                bool anyInterestingFieldChanged = false; // Should create case changed alert
                // The change check must run before insert because it compares the posted values
                // with the row still stored in sprawy. It is skipped for new cases, when there is
                // no adapter, and when alerts are off.
                if (!creatingNewCase && dmsAdapter != null && user.AreAlertsEnabled && checkIfShouldCreateUpdateAlert(cp, daneSprawy))
                {
                    anyInterestingFieldChanged = true;
                }

                // The inherited insert writes the case. Its row 0 carries UDALO_SIE and the case
                // ID, which is the new id for a new case.
                var dt = insert(cp, DAL.TableId.SPRAWY_TABLE_ID, "sprawy", modyfikatorSprawy, wymusUpdate, data, daneSprawy);

                if ((bool)dt.Rows[0]["UDALO_SIE"])
                {
                    int responseCaseId = (int)dt.Rows[0]["ID"];

                    object idSprawy = dt.Rows[0]["ID"];
                    if (creatingNewCase)
                    {
                        // A new case gets one STAWKI_SPRAW row per kategorie row, copying each
                        // category's rate with the current date.
                        cp.CommandText = "insert into STAWKI_SPRAW (SPRAWA, KATEGORIA, STAWKA, DATA) select @idSprawy, nazwa, stawka, CURRENT_DATE from kategorie";

                        cp.ClearParameters();
                        cp.AddParameter("@idSprawy", idSprawy);
                        cp.ExecuteNonQuery();
                    }                    

                    //Repertorium
                    var idRepertorium = dt.Rows[0]["ID"];
                    // Repertorium rows hang off the case id through id_repertorium, and the
                    // modifier is built with that id for the inserts further down.
                    var modyfikatorRepertorium = new InsertModifiers.ModyfikatorInsertaRekorduRepertorium((int)dt.Rows[0]["ID"]);

                    cp.ClearParameters();

                    // Stworzenie listy ID rekordow
                    var tabids = new List<int>();
                    // tabids starts as every rep_firmy id currently stored for this case. The ids
                    // the caller posts are removed from it below, which leaves the rows the caller
                    // dropped.
                    cp.CommandText = "select id from rep_firmy where id_repertorium = @idRepertorium";
                    cp.AddParameter("@idRepertorium", idRepertorium);
                    System.Data.Common.DbDataReader rd = cp.ExecuteReader();

                    while (rd.Read())
                    {
                        tabids.Add(rd.GetInt32(0));
                    }

                    if (!rd.IsClosed) rd.Close();

                    // Usuwanie niepotrzebnych wierszy
                    cp.ClearParameters();
                    // somethingToDelete records whether the delete needs to run at all.
                    var queryBuilder = new StringBuilder();
                    queryBuilder.Append("delete from rep_firmy where ");
                    bool somethingToDelete = false;
                    // Builds "delete from rep_firmy where ID<>@ID5 and ...
                    // ID_REPERTORIUM=@ID_REPERTORIUM", with one exclusion per posted row whose ID
                    // is non-zero; rows with ID "0" are new and are only inserted later. For
                    // example, stored ids 5, 6 and 7 with posted ids 5 and 0 leave tabids as {6,
                    // 7}. The delete then keeps 5 and removes 6 and 7.
                    foreach (Dictionary<String, String> d in repertorium)
                    {
                        if (!d["ID"].Equals("0"))
                        {
                            if (!somethingToDelete)
                            {
                                somethingToDelete = true;
                            }

                            queryBuilder.Append("ID<>");
                            queryBuilder.Append("@ID");
                            queryBuilder.Append(d["ID"]);
                            queryBuilder.Append(" and ");

                            // The parameter name embeds the posted id itself, e.g. "@ID5", so each
                            // exclusion gets its own name.
                            cp.AddParameter("@ID" + d["ID"], d["ID"]);

                            if (tabids.Contains(int.Parse(d["ID"])))
                            {
                                tabids.Remove(int.Parse(d["ID"]));
                            }
                        }
                    }
                    // When stored rows are left over, the delete must run even if no posted id was
                    // non-zero. The WHERE then holds only the ID_REPERTORIUM condition and removes
                    // every stored row of the case.
                    if (tabids.Count > 0)
                    {
                        somethingToDelete = true;
                    }
                    if (somethingToDelete)
                    {
                        cp.AddParameter("@ID_REPERTORIUM", idRepertorium);
                        queryBuilder.Append("ID_REPERTORIUM=@ID_REPERTORIUM");
                        cp.CommandText = queryBuilder.ToString();

                        try
                        {
                            cp.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            // A failing delete is rethrown as BOException code 10017, with the
                            // database error as the inner exception.
                            throw new BO.BOException("10017", ex);
                        }
                    }

                    //-----------------
                    
                    foreach (Dictionary<String, String> d in repertorium)
                    {
                        // Every posted repertorium dictionary, new or existing, goes through
                        // insert with no table id and no date, and is tied to the case by
                        // modyfikatorRepertorium.
                        insert(cp, null, "rep_firmy", modyfikatorRepertorium, wymusUpdate, null, d);                                                                                                             
                    }

                    // The additional leading persons are replaced last, still inside the
                    // transaction.
                    UpdateOsobProwadzacych(cp, osobyProwadzace, responseCaseId);
                    
                    cp.EndTransaction();

                    // Events are sent only after EndTransaction. The change event uses the posted
                    // ID, and the insert event uses the id returned by insert.
                    if (dmsAdapter != null && user.AreAlertsEnabled)
                    {
                        if (anyInterestingFieldChanged)
                        {
                            dmsAdapter.DispatchCaseChangedEvent(int.Parse(daneSprawy["ID"]));
                        }
                        if (creatingNewCase)
                        {
                            dmsAdapter.DispatchCaseInsertEvent(responseCaseId);
                        }
                    }
                }
                else
                {
                    // When insert reports failure, nothing is committed and no event is sent; dt
                    // is still returned so the caller can read the outcome.
                    cp.RollBackTransaction();
                }
                return dt;
            }
        }
        
        // Check if we should alert that something interesting was changed
        private bool checkIfShouldCreateUpdateAlert(DAL.ConnectionProvider cp, Dictionary<String, String> daneSprawy)
        {
            bool anyInterestingFieldChanged = false;
            // Keys are limited to letters, digits and underscores because they are spliced into
            // the SQL text as column names; other keys are ignored by the comparison.
            var sprawdzanePola = daneSprawy.Where(x => Regex.IsMatch(x.Key, @"^[A-Za-z0-9_]+$")).ToList();
            string fieldsToSelect = string.Join(",", sprawdzanePola.Select(x => x.Key));
            string updateCaseQuery = "select " + fieldsToSelect + " from sprawy where id = @id"; // prepare select query for all POSTed data

            cp.CommandText = updateCaseQuery;
            cp.AddParameter("@id", daneSprawy["ID"]);
            var reader = cp.ExecuteReader();
        
            // iterate over selected row in DB and over JSON object POSTed (this methods is called before update so the case record is still there unchanged)
            while (reader.Read())
            {
                foreach (KeyValuePair<String, String> row in sprawdzanePola)
                {
                    var dbValue = reader[row.Key];
                    // A posted null is treated as "".
                    var newValue = row.Value ?? "";

                    // A stored null counts as unchanged only when the posted value is empty; any
                    // other posted value marks a change.
                    if (reader.IsDBNull(reader.GetOrdinal(row.Key)))
                    {
                        if (string.IsNullOrEmpty(newValue))
                            continue;
                        anyInterestingFieldChanged = true;
                        // break leaves only the field loop; the outer loop then reads the next
                        // row, if there is one.
                        break; // we don't need to check anymore - something changed
                    }
                
                    // Non-null stored values go to the inherited compareNewValueWithDbValue, and a
                    // true result is taken as a difference.
                    if (compareNewValueWithDbValue(newValue, dbValue))
                    {
                        anyInterestingFieldChanged = true;
                        break; // we don't need to check anymore - something changed
                    }
                }
            }
            reader.Close();
            return anyInterestingFieldChanged;
        }

        /// <summary>
        /// Replaces all links of the case in SPRAWY_INNI_PROWADZACY. Existing links are deleted,
        /// then one row per symbol is inserted with an id drawn from GEN_SPRAWY_INNI_PROWADZACY. An
        /// empty array simply removes every link. It uses the caller's provider and so joins the
        /// caller's transaction.
        /// </summary>
        private void UpdateOsobProwadzacych(DAL.ConnectionProvider cp, string[] osobyProwadzace, int idSprawy)
        {
            cp.ClearParameters();
            // Because old links are removed first, any symbol left out of osobyProwadzace ends up
            // unlinked.
            cp.CommandText = "delete from SPRAWY_INNI_PROWADZACY where ID_SPRAWY=@idSprawy";
            cp.AddParameter("@idSprawy", idSprawy);
            cp.ExecuteNonQuery();

            foreach (var symbol in osobyProwadzace)
            {
                cp.ClearParameters();
                cp.CommandText = "insert into SPRAWY_INNI_PROWADZACY values(GEN_ID(GEN_SPRAWY_INNI_PROWADZACY,1),@idSprawy,@symbol)";
                cp.AddParameter("@idSprawy", idSprawy);
                cp.AddParameter("@symbol", symbol);
                cp.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Returns the rep_firmy rows of a case, optionally only those with the given znacznik. The
        /// table name carries the znacznik value, e.g. "Sprawy.GetTabelkiRepertorium1", and has no
        /// suffix when znacznik is null.
        /// </summary>
        public DataTable GetTabelkiRepertorium(int idSprawy, int? znacznik)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText =
                    "select rep.id, rep.id_firmy, rep.id_sad, rep.id_sad_wydzial, rep.nazwa_firmy, rep.adres_firmy, rep.dane_firmy, rep.sedzia, rep.przedmiot, " +
                    "rep.sygnatura, rep.aktualny, rep.dowod, rep.pesel, rep.konto, rep.kategoria from REP_FIRMY rep where rep.id_repertorium = @idSprawy " +
                    (znacznik.HasValue ? " and rep.znacznik = @znacznik" : "") +
                    " order by rep.nazwa_firmy";

                cp.AddParameter("@idSprawy", idSprawy);
                if (znacznik.HasValue)
                {
                    cp.AddParameter("@znacznik", znacznik);
                }
                return cp.GetDataTable("Sprawy.GetTabelkiRepertorium"+znacznik);
            }
        }

        /// <summary>
        /// Lists firms whose client category has sad = 1, exposing NAZWA as "label" together with
        /// the full name and a two-line address.
        /// </summary>
        public DataTable GetRepertoriumSadyZBazyProgramu()
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText =
                   "select f.NAZWA, f.NAZWA_PELNA, f.ID, f.ULICA, f.KOD, f.MIASTO, f.ADRES_KOR, f.ULICA_KOR, f.KOD_KOR, f.MIASTO_KOR from firmy f join kategorie_klientow k on f.kategoria = k.nazwa where k.sad = 1 order by f.nazwa";

                DataTable result = new DataTable("Sprawy.GetRepertoriumSadyZBazyProgramu");
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();

                result.Columns.Add("ID", typeof(string));
                result.Columns.Add("label", typeof(string));
                result.Columns.Add("NAZWA_PELNA", typeof(string));
                result.Columns.Add("ADRES_FIRMY", typeof(string));

                while (reader.Read())
                {
                    string ADRES_FIRMA = "";
                    // When ADRES_KOR is 1, the correspondence street, postcode and town are used;
                    // otherwise the main ones are. Both give "street\npostcode town".
                    if ((int)reader["ADRES_KOR"] == 1)
                    {
                        ADRES_FIRMA = String.Format("{0}\n{1} {2}",
                            reader["ULICA_KOR"],
                            reader["KOD_KOR"],
                            reader["MIASTO_KOR"]);
                    }
                    else
                    {

                        ADRES_FIRMA = String.Format("{0}\n{1} {2}",
                            reader["ULICA"],
                            reader["KOD"],
                            reader["MIASTO"]);
                    }
                    // The id is converted to text to fit the string ID column.
                    result.Rows.Add(reader["ID"].ToString(), reader["NAZWA"], reader["NAZWA_PELNA"], ADRES_FIRMA);
                }

                return result;
            }
        }

        /// <summary>
        /// Lists every firm in a client category with sad = 0, except the unassigned firm, with a
        /// formatted address and one bank account. The account is the first KONTA_FIRMY row ordered
        /// by DOMYSLNE descending, so a default account comes first.
        /// </summary>
        public DataTable GetRepertoriumFirmy(int biezacaSprawa)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText =
                    @"select f.ID, f.NAZWA, NAZWA_PELNA, f.ULICA, f.KOD, f.MIASTO, PESEL, DOWOD, (select first 1 KONTO from KONTA_FIRMY kf where kf.ID_FIRMY = f.ID order by kf.DOMYSLNE desc) as KONTO, (select first 1 SWIFT from KONTA_FIRMY kf where kf.ID_FIRMY = f.ID order by kf.DOMYSLNE desc) as SWIFT from FIRMY f join KATEGORIE_KLIENTOW kt on f.kategoria = kt.nazwa and kt.sad = 0  where f.id <> @nieprzypisany order by f.nazwa";

                cp.AddParameter("@biezacaSprawa", biezacaSprawa);
                cp.AddParameter("@nieprzypisany", GetIdFirmyNieprzypisanej());
                DataTable result = new DataTable("Sprawy.GetRepertoriumFirmy");
                result.Columns.Add("ID", typeof(string));
                result.Columns.Add("NAZWA", typeof(string));
                result.Columns.Add("NAZWA_PELNA", typeof(string));
                result.Columns.Add("ADRES_FIRMY", typeof(string));
                result.Columns.Add("PESEL", typeof(string));
                result.Columns.Add("DOWOD", typeof(string));
                result.Columns.Add("KONTO", typeof(string));

                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                while (reader.Read())
                {
                    string ADRES_FIRMA = "";
                    string KONTO = "";
                    ADRES_FIRMA = String.Format("{0}\n{1} {2}",
                            reader["ULICA"],
                            reader["KOD"],
                            reader["MIASTO"]);

                    // KONTO stays "" when there is no account. With a SWIFT code it reads "account
                    // (swift)".
                    if (!reader.IsDBNull(reader.GetOrdinal("KONTO")))
                    {
                        if (reader.IsDBNull(reader.GetOrdinal("SWIFT")))
                            KONTO = (string)reader["KONTO"];
                        else
                            KONTO = String.Format("{0} ({1})", 
                            (string)reader["KONTO"],
                            (string)reader["SWIFT"]);
                    }
                    result.Rows.Add(reader["ID"].ToString(), reader["NAZWA"], reader["NAZWA_PELNA"], ADRES_FIRMA, reader["PESEL"], reader["DOWOD"], KONTO);
                }

                return result;
            }
        }

        //Modyfikuje pola, tak aby zadanie wypisywania modulu pracownikow mialo miejsce
        public void DoPolaDolaczModul(int idSprawy, int id, int numerPola)
        {
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                DoPolaDolaczModul(cp, idSprawy, id, numerPola);
            }
        }

        /// <summary>
        /// If the case has no field values yet, they are first created from its category template
        /// and stored with id_pola; without a template nothing is written. numerPola is a
        /// zero-based index into the root's child nodes. The overload works on the caller's
        /// provider and neither begins nor ends a transaction.
        /// </summary>
        public void DoPolaDolaczModul(DAL.ConnectionProvider cp, int idSprawy, int id, int numerPola)
        {
            cp.CommandText = "select pola_dane from sprawy where id = @id";

            cp.ClearParameters();
            cp.AddParameter("@id", idSprawy);
            // "as String" turns DBNull into null, so a case without field data takes the template
            // path.
            var polaDane = cp.ExecuteScalar() as String;

            if (String.IsNullOrEmpty(polaDane))
            {
                cp.CommandText =
                    "select ksp.szablon, ksp.id " +
                    "from sprawy s " +
                    "join kategorie_spraw ks on s.kategoria = ks.nazwa " +
                    "join kategorie_spraw_pola ksp on ksp.id = ks.id_pola " +
                    "where s.id = @id";

                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                string szablon = null;
                int idPola = 0;
                if (reader.Read())
                {
                    szablon = (string)reader["szablon"];
                    idPola = (int)reader["id"];
                }

                if (!String.IsNullOrEmpty(szablon))
                {
                    // Each Step of the CaseFieldsTemplate becomes a Val element with id, name,
                    // desc and type as attributes and DefVal as its text. A Step missing any of
                    // these elements or attributes throws.
                    var szablonElements = XDocument.Parse(szablon).Element("CaseFieldsTemplate").Elements("Step").Select(s => new
                    {
                        id = s.Attribute("id").Value,
                        name = s.Element("Name").Value,
                        desc = s.Element("Description").Value,
                        defVal = s.Element("DefVal").Value,
                        type = s.Attribute("type").Value
                    });

                    var xpd = new XDocument(new XElement("CaseFieldsValues"));
                    foreach (var e in szablonElements)
                    {
                        xpd.Element("CaseFieldsValues").Add(new XElement("Val",
                            new XAttribute("id", e.id),
                            new XAttribute("name", e.name),
                            new XAttribute("desc", e.desc),
                            new XAttribute("type", e.type),
                            e.defVal));
                    }

                    // XDocument.ToString() leaves out the declaration, so a UTF-8 declaration is
                    // prepended before the data is stored.
                    polaDane = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + xpd.ToString();

                    // id_pola is saved together with the new data so that GetDaneSzczegolowe later
                    // finds the template through the case's own ID_POLA.
                    cp.CommandText = "update sprawy set id_pola = @idPola, pola_dane = @polaDane where id = @idSprawy ";
                    cp.ClearParameters();

                    cp.AddParameter("@idPola", idPola);
                    cp.AddParameter("@polaDane", polaDane);
                    cp.AddParameter("@idSprawy", idSprawy);
                    cp.ExecuteNonQuery();
                    cp.ClearParameters();
                }
            }

            // polaDane is still empty here only when no template was found, and the method then
            // ends without a write.
            if (!String.IsNullOrEmpty(polaDane))
            {
                XmlDocument doc = new XmlDocument();

                doc.LoadXml(polaDane);

                // LoadXml drops insignificant whitespace by default, so ChildNodes holds the Val
                // elements, plus any comments, and numerPola indexes them directly.
                XmlNode aktualneDane = doc["CaseFieldsValues"].ChildNodes[numerPola];
                if (aktualneDane.Attributes["idmodule"] == null)
                {
                    aktualneDane.Attributes.Append(doc.CreateAttribute("idmodule"));
                }
                aktualneDane.Attributes["idmodule"].Value = id.ToString();
                // The text becomes the whole-day part of the current UTC time as an OLE Automation
                // date, counted in days; a time at noon gives x.5, and the int cast keeps x.
                // GetDaneSzczegolowe later checks these idmodule links when reading.
                aktualneDane.InnerText = ((int)DateTime.Now.ToUniversalTime().ToOADate()).ToString();

                cp.CommandText = "update sprawy set pola_dane = @polaDane where id = @id";
                cp.ClearParameters();
                cp.AddParameter("@id", idSprawy);
                cp.AddParameter("@polaDane", doc.InnerXml);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the saved case search filter in client form. A null stored setting is returned
        /// as null. An empty one is replaced by defaults built from the employee's
        /// sz_spr_zakonczona and sz_spr_prowadzacy columns.
        /// </summary>
        public String GetUstawienieSzukaja()
        {
            string userSettings = getUstawieniaSzukaja("spr");

            if (userSettings == null)
            {
                return null;
            }

            if (userSettings.Equals(String.Empty))
            {
                using (DAL.ConnectionProvider cp = CreateConnectionProvider())
                {
                    cp.CommandText =
                            "select sz_spr_zakonczona, sz_spr_prowadzacy " +
                            "from PRACOWNICY where symbol=@symbol";

                    // The employee symbol is the trimmed login cut to at most five characters; for
                    // example, the login "ABCDEFGH" looks up "ABCDE".
                    cp.AddParameter("@symbol", user.Login.Trim().Substring(0, Math.Min(5, user.Login.Trim().Length)));

                    int zakonczona = -1;
                    String prowadzacy = "";

                    System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                    bool jestPracownik = reader.Read();
                    // Without an employee row, or when a column is null, the defaults are -1 for
                    // Zakonczona and "" for OsobaWykSp.
                    zakonczona = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_spr_zakonczona")) ? -1 : (int)reader["sz_spr_zakonczona"];
                    prowadzacy = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_spr_prowadzacy")) ? "" : ((string)reader["sz_spr_prowadzacy"]).Trim();

                    // The defaults are written as classes/class/properties, with one typed
                    // property element per value, and this text is what XmlFilterReader receives
                    // below.
                    XDocument doc = new XDocument();
                    doc.Add(new XElement("classes",
                        new XElement("class", new XElement("properties",
                          new XElement("property", new XAttribute("name", "Zakonczona"), new XAttribute("type", "Integer"), zakonczona),
                          new XElement("property", new XAttribute("name", "OsobaWykSp"), new XAttribute("type", "String"), prowadzacy)
                        )))
                    );

                    userSettings = doc.ToString();
                }
            }

            // Each SetField call passes a stored property name, a client field name and a type.
            // The client names are the same ones GetLista takes as filters, e.g. OsobaWykSp with
            // OSOBA_PROWADZACA.
            XmlFilterReader filter = new XmlFilterReader(userSettings);

            filter.SetField("Zakonczona", "ZAKONCZONE", "Integer");
            filter.SetField("Przyjete", "PRZYJETE", "Integer");
            filter.SetField("SprRodzajSad", "TYP", "Integer");
            filter.SetField("Sprawa", "NAZWA", "String");
            filter.SetField("NumerWew", "NUMER_WEWNETRZNY", "String");
            filter.SetField("NumerPorz", "NUMER_PORZADKOWY", "String");
            filter.SetField("KategoriaSpr", "KATEGORIA", "String");
            filter.SetField("OsobaZlecSp", "OSOBA_ZLECAJACA", "String");
            filter.SetField("OsobaWykSp", "OSOBA_PROWADZACA", "String");
            filter.SetField("Etap", "ETAP", "String");
            filter.SetField("Sygn", "SYGNATURA", "String");
            filter.SetField("Sad", "SAD", "String");
            filter.SetField("Pozwany", "STRONA", "String");
            filter.SetField("DataPrzyOd", "DATA_PRZYJECIA_OD", "DateTime");
            filter.SetField("DataPrzyDo", "DATA_PRZYJECIA_DO", "DateTime");
            filter.SetField("DataZakOd", "DATA_ZAKONCZENIA_OD", "DateTime");
            filter.SetField("DataZakDo", "DATA_ZAKONCZENIA_DO", "DateTime");

            return filter.GetClientXml();
        }

        /// <summary>
        /// Reads id_firmy for each distinct id into clientCases, skipping any id whose lookup
        /// throws, for example when no case row exists and the null scalar cannot be cast to int.
        /// The deletion itself, and the list of ids left undeleted, are handled by the inherited
        /// overload with the same arguments.
        /// </summary>
        public DataTable Delete(String nazwaTabeli, Int32[] ids, BO.BOUser user, czyIstnieje f)
        {
            List<int> undeletedIds;
            Dictionary<int, int> clientCases = new Dictionary<int,int>();
            using (DAL.ConnectionProvider cp = CreateConnectionProvider())
            {
                // Distinct makes each id be looked up once, so clientCases.Add never meets a
                // duplicate key.
                foreach (int rowId in ids.Distinct())
                {
                    cp.CommandText = "select id_firmy from sprawy where id = @id";
                    cp.AddParameter("@id", rowId);
                    try
                    {
                        int clientId = (int)cp.ExecuteScalar();
                        clientCases.Add(rowId, clientId);
                    }
                    catch { }
                }
            }
            // The out list of undeleted ids is filled by the overload but is not passed back to
            // this method's caller.
            return Delete(nazwaTabeli, ids, user, f, out undeletedIds);
        }
    }
}
