/*
 * Reads and writes koszty rows and their links to czynnosci, terminy, zadania, dokumenty and
 * sprawy, and returns the results as DataTables or a DataSet with dates already formatted as text.
 * Read methods mostly follow one pattern. Client users (JestKlientem) see plain joins, optionally
 * narrowed to rows with www_udost = 1. Other users are narrowed by a prawa_* table function joined
 * on their login, plus an optional group or own-rows filter picked by a Pr*Grupy setting. Insert
 * saves the koszty row, rewrites its four link tables and runs budget checks inside one
 * transaction on a single ConnectionProvider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using System.Text;

using DAL;
using BO;
using WSModule.ListGenerators;
using WSModule.Extenders;
using WSModule.InsertModifiers;
using WSModule.Enums;
using System.Xml.Linq;

namespace WSModule
{
    /// <summary>
    /// Inherits user, connectionString, maskaDaty, CreateConnectionProvider and the insert, rights
    /// and list helpers from WSBase. Every public read method opens its own ConnectionProvider. The
    /// private Update* helpers and czyEdycjaKosztu reuse the one passed in by the caller.
    /// </summary>
    public class WSKoszty : WSBase
    {
        /// <summary>
        /// Passes the connection string, the current user and the right name straight to WSBase;
        /// this class adds no state of its own.
        /// </summary>
        public WSKoszty(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        public bool czyEdycjaKosztu(BOUser user, int idKosztu, ConnectionProvider cp)
        {
            if (user.JestKlientem)
                return false;
            // Counting rows where id_kpir is null makes a missing id and an entry that already has
            // an id_kpir both give 0, so both are refused before the rights lookup runs.
            cp.CommandText = "select count(*) from koszty where id = @idKosztu and id_kpir is null";
            cp.AddParameter("@idKosztu", idKosztu);
            if ((int)cp.ExecuteScalar() == 0)
                return false;
            // getPrawo gets both the admin-level and the plain koszty right of the user, together
            // with the table name and the row id.
            int prawo = getPrawo(user, user.PrKosztyAdmin, user.PrKoszty, "koszty", idKosztu, cp);
            if (prawo == (int)BOUser.Prawo.Edycja)
                return true;
            return false;
        }
        
        /// <summary>
        /// Lists the entries of one sprawa by reading a DbDataReader into a hand-built table. VAT
        /// is text here, e.g. 23 becomes "23%". GetKosztyCzynnosci and GetKosztyWybor keep it as an
        /// int.
        /// </summary>
        public DataTable GetKosztySprawy(int id)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    // The sprawa condition is part of the join to rodzaje_kosztow, so an entry
                    // whose rodzaj has no matching nazwa there is not listed.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                      "from koszty k join rodzaje_kosztow rk on k.id_sprawy = @idSprawy and k.rodzaj = rk.nazwa";
                    // With UdostepnijSzczegolyFirmom set, clients see only entries flagged
                    // www_udost = 1. Insert sets that flag by default only when this setting is
                    // off.
                    if (user.UdostepnijSzczegolyFirmom)
                        cp.CommandText += " and k.www_udost = 1 ";
                }
                else
                {
                    // whereString starts with "and" because the query has no WHERE clause. The
                    // fragment extends the ON condition of the last inner join, which filters the
                    // same rows a WHERE would.
                    string whereString = "";
                    // PrKosGrupy 1 keeps entries whose OSOBA_WPR shares at least one grupy_osoby
                    // group with the login. 2 keeps only entries the login entered itself. Any
                    // other value adds no filter beyond prawa_koszty.
                    if (user.PrKosGrupy == 1)
                    {
                        whereString = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }
                    else if (user.PrKosGrupy == 2)
                        whereString = " and (k.OSOBA_WPR = @login) ";
                    // Joining prawa_koszty(1, @login) on the entry id drops every entry that the
                    // function does not return for this login.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                      "from (koszty k join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu and k.id_sprawy = @idSprawy) join rodzaje_kosztow rk on k.rodzaj = rk.nazwa " + whereString;
                    // @login is added only in this branch, since the client query does not use it.
                    // @idSprawy is added for both after the if.
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idSprawy", id);

                DbDataReader rows = cp.ExecuteReader();

                // Columns are declared here rather than taken from the reader, so DATA can be text
                // and KOLOR_CZCIONKI can be derived.
                result = new DataTable("Koszty.GetKosztySprawy");
                result.Columns.Add("ID", typeof(int));
                result.Columns.Add("OPIS", typeof(string));
                result.Columns.Add("DATA", typeof(string));
                result.Columns.Add("KWOTA", typeof(double));
                result.Columns.Add("WALUTA", typeof(string));
                result.Columns.Add("WARTOSC", typeof(double));
                result.Columns.Add("VAT", typeof(string));
                result.Columns.Add("KWOTA_PODATEK", typeof(double));
                result.Columns.Add("WARTOSC_BR", typeof(double));
                result.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                result.Columns.Add("KOLOR", typeof(int));

                while (rows.Read())
                {
                    DataRow row = result.NewRow();
                    row.BeginEdit();
                    row["ID"] = rows.GetInt32(rows.GetOrdinal("ID"));
                    // Typed getters such as GetString and GetDateTime assume the column is not
                    // null. Only ID_KPIR is tested with IsDBNull.
                    row["OPIS"] = rows.GetString(rows.GetOrdinal("OPIS"));
                    // maskaDaty comes from WSBase; the date leaves this method as a formatted
                    // string, not a DateTime.
                    row["DATA"] = rows.GetDateTime(rows.GetOrdinal("DATA")).ToString(maskaDaty);
                    row["KWOTA"] = rows.GetDouble(rows.GetOrdinal("KWOTA"));
                    row["WALUTA"] = rows.GetString(rows.GetOrdinal("WALUTA"));
                    // Black text marks entries with no ID_KPIR and grey those that have one. This
                    // is the same split czyEdycjaKosztu uses to allow editing.
                    row["KOLOR_CZCIONKI"] = (rows.IsDBNull(rows.GetOrdinal("ID_KPIR"))) ? BOColor.czarny : BOColor.szary;
                    row["KOLOR"] = rows.GetInt32(rows.GetOrdinal("KOLOR"));
                    row["WARTOSC"] = rows.GetDouble(rows.GetOrdinal("WARTOSC"));
                    row["VAT"] = rows.GetInt32(rows.GetOrdinal("VAT")) + "%";
                    row["KWOTA_PODATEK"] = rows.GetDouble(rows.GetOrdinal("KWOTA_PODATEK"));
                    row["WARTOSC_BR"] = rows.GetDouble(rows.GetOrdinal("WARTOSC_BR"));

                    row.EndEdit();

                    result.Rows.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the entries linked to one czynnosc through czynnosci_koszty, using the same access
        /// rules and row layout as GetKosztySprawy. VAT stays an int.
        /// </summary>
        public System.Data.DataTable GetKosztyCzynnosci(int id)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    // The czynnosc id is tested in the rodzaje_kosztow join condition, after the
                    // czynnosci_koszty join has matched entries to their links.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                    @"from koszty k 
								join czynnosci_koszty ck on k.id = ck.id_koszty 
								join rodzaje_kosztow rk on ck.ID_CZYNNOSCI = @idCzynnosci and k.rodzaj = rk.nazwa ";
                    if (user.UdostepnijSzczegolyFirmom)
                        cp.CommandText += " and k.www_udost = 1 ";
                }
                else
                {
                    string whereString = "";
                    // Same group and own-entry filters as GetKosztySprawy. The fragment again
                    // extends the last ON clause because the query has no WHERE.
                    if (user.PrKosGrupy == 1)
                        whereString = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrKosGrupy == 2)
                        whereString = " and (k.OSOBA_WPR = @login) ";
                    // The czynnosc filter sits in the czynnosci_koszty join here. The parentheses
                    // group the rights join and the link join before rodzaje_kosztow is joined.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                    @"from (koszty k join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu 
							join czynnosci_koszty ck on k.id = ck.id_koszty and ck.ID_CZYNNOSCI = @idCzynnosci) 
							join rodzaje_kosztow rk on k.rodzaj = rk.nazwa " + whereString;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idCzynnosci", id);

                DbDataReader rows = cp.ExecuteReader();

                result = new DataTable("Koszty.GetKosztyCzynnosci");
                result.Columns.Add("ID", typeof(int));
                result.Columns.Add("OPIS", typeof(string));
                result.Columns.Add("DATA", typeof(string));
                result.Columns.Add("KWOTA", typeof(double));
                result.Columns.Add("WALUTA", typeof(string));
                result.Columns.Add("WARTOSC", typeof(double));
                result.Columns.Add("VAT", typeof(int));
                result.Columns.Add("KWOTA_PODATEK", typeof(double));
                result.Columns.Add("WARTOSC_BR", typeof(double));
                result.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                result.Columns.Add("KOLOR", typeof(int));

                while (rows.Read())
                {
                    DataRow row = result.NewRow();
                    row.BeginEdit();
                    row["ID"] = rows.GetInt32(rows.GetOrdinal("ID"));
                    row["OPIS"] = rows.GetString(rows.GetOrdinal("OPIS"));
                    row["DATA"] = rows.GetDateTime(rows.GetOrdinal("DATA")).ToString(maskaDaty);
                    row["KWOTA"] = rows.GetDouble(rows.GetOrdinal("KWOTA"));
                    row["WALUTA"] = rows.GetString(rows.GetOrdinal("WALUTA"));
                    row["KOLOR_CZCIONKI"] = (rows.IsDBNull(rows.GetOrdinal("ID_KPIR"))) ? BOColor.czarny : BOColor.szary;
                    row["KOLOR"] = rows.GetInt32(rows.GetOrdinal("KOLOR"));
                    row["WARTOSC"] = rows.GetDouble(rows.GetOrdinal("WARTOSC"));
                    row["VAT"] = rows.GetInt32(rows.GetOrdinal("VAT"));
                    row["KWOTA_PODATEK"] = rows.GetDouble(rows.GetOrdinal("KWOTA_PODATEK"));
                    row["WARTOSC_BR"] = rows.GetDouble(rows.GetOrdinal("WARTOSC_BR"));
                    row.EndEdit();

                    result.Rows.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the active rodzaje with nazwa used as both id and display name, sorted by name.
        /// domyslny is aliased to domyslna, and that column name is passed to GetDataTable.
        /// </summary>
        public System.Data.DataTable GetRodzaje()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct nazwa as id, nazwa, domyslny as domyslna from rodzaje_kosztow where aktywny = 1 order by nazwa";
                return cp.GetDataTable("Koszty.GetRodzaje", "domyslna");
            }
        }

        /// <summary>
        /// Returns VAT choices as id = wartosc and nazwa = vat, highest wartosc first.
        /// </summary>
        public DataTable GetVaty()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = @"select distinct wartosc as id, vat as nazwa from vat order by wartosc desc";
                DataTable result = cp.GetDataTable("Koszty.GetVaty");
                // DOMYSLNA is added after loading and is true only on rows whose ID is 23. The
                // (int) cast needs wartosc to come back as an int.
                result.Columns.Add("DOMYSLNA", typeof(bool));
                foreach (DataRow row in result.Rows)
                    row["DOMYSLNA"] = ((int)row["ID"]).Equals(23);
                return result;
            }
        }

        /// <summary>
        /// Returns the opisy_kosztow entries. The ctrl column is replaced by a text column so that
        /// null shows as an empty string.
        /// </summary>
        public DataTable GetOpisy()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct id, kwota, waluta, vat, sww, ctrl as ctrl_int, opis from opisy_kosztow";
                DataTable result = cp.GetDataTable("Koszty.GetOpisy", "domyslna");
                result.Columns.Add("CTRL", typeof(string));
                foreach (DataRow row in result.Rows)
                    row["CTRL"] = (row["CTRL_INT"] == DBNull.Value) ? "" : ((int)row["CTRL_INT"]).ToString();
                // The integer source column is removed so callers only see the text CTRL.
                result.Columns.Remove("CTRL_INT");
                return result;
            }            
        }

        /// <summary>
        /// Builds one page of the entry list through GetListaBase and GeneratorListyKosztow.
        /// Afterwards it swaps each row's numeric VAT for the name from the vat table.
        /// </summary>
        public DataSet GetLista(
            int id,
            List<int> listaFirm,
            List<int> listaSpraw,
            int nrStrony,
            int iloscNaStronie,
            string poleSortowania,
            bool rosnaco,
            int zafakturowane,
            int obciazenie,
            string rodzaj,
            string wprowadzajacy,
            string data_od,
            string data_do,
            string opis,
            PoprzedniaGetLista poprzedniaGetLista,
            bool pierwszeWejscie)
        {
            // Client users always get obciazenie = 1, whatever the caller passed.
            if (user.JestKlientem)
                obciazenie = 1;

            IListGenerator generator = new GeneratorListyKosztow(user, zafakturowane, obciazenie, rodzaj, wprowadzajacy, data_od, data_do, opis);

            // Only known column names become a sort expression. NAZWA_FIRMY and NAZWA_SPRAWY map
            // to the f and s aliases, and the listed own columns get a "c." prefix. Any other
            // value leaves poleS null for GetListaBase.
            string poleS = null;
            switch (poleSortowania)
            {
                case "NAZWA_FIRMY":
                    poleS = "f.nazwa";
                    break;
                case "NAZWA_SPRAWY":
                    poleS = "s.nazwa";
                    break;
            }

            if (new string[] { "ID", "DATA", "OPIS", "OSOBA_WPR", "KWOTA", "WALUTA", "WARTOSC", "VAT", "WARTOSC_BR" }.Contains(poleSortowania))
                poleS = "c." + poleSortowania;

            #region  sprawdzenie czy dane sie zmienily TableId
            // The tree-refresh flag is worked out from the caller's pierwszeWejscie before the
            // next step can force it to true. Swapping the two steps would change that flag.
            bool czyOdswiezycDrzewoGlowne = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, TableId.KOSZTY_TABLE_ID);
            // When the koszty data changed since poprzedniaGetLista, the call is treated as a
            // first entry, so GetListaBase rebuilds the list instead of reusing earlier state.
            if(!pierwszeWejscie)
            if (wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, TableId.KOSZTY_TABLE_ID))
                pierwszeWejscie = true;
            #endregion
            DataSet ds = GetListaBase(id, nrStrony, iloscNaStronie, poleS, rosnaco, listaFirm, listaSpraw, generator, poprzedniaGetLista, pierwszeWejscie, czyOdswiezycDrzewoGlowne);

            // Maps each VAT wartosc to its trimmed vat name. If two distinct rows share one
            // wartosc, Add throws on the second.
            Dictionary<int, string> vatDictionary = new Dictionary<int, string>();
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = @"select distinct wartosc as id, vat as nazwa from vat order by wartosc";
                DbDataReader dr = cp.ExecuteReader();
                while (dr.Read())
                    vatDictionary.Add((int)dr["id"], ((string)dr["nazwa"]).Trim());

                if (!dr.IsClosed)
                    dr.Close();
            }
            // The GetLista table's VAT holds the number as text. For example "23" is parsed to 23
            // and replaced by vatDictionary[23]. A value missing from the vat table throws
            // KeyNotFoundException.
            foreach (DataRow row in ds.Tables["GetLista"].Rows)
                row["VAT"] = vatDictionary[int.Parse((string)row["VAT"])];
            return ds;
        }

        /// <summary>
        /// Returns the single detail row of one entry, extended with edit permission, firm id,
        /// fetch time and formatted date. Throws BOException "60015" when the id does not exist.
        /// </summary>
        public DataTable GetDaneSzczegolowe(int ID)
        {
            bool czyEdytowalny = false;

            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                // The edit check runs first on the same provider, before the detail query replaces
                // its command text.
                czyEdytowalny = czyEdycjaKosztu(user, ID, cp);
                cp.AktulanyCzas(false);
                cp.CommandText = "select distinct id, id_sprawy, id_kpir, opis, rodzaj, data as data_dt, osoba_wpr, kwota, vat, waluta, kurs, fakturowac, sww, uwagi, wartosc, kwota_podatek, wartosc_br, rk.kolor from koszty join rodzaje_kosztow rk on rodzaj = rk.nazwa where id = @id";
                cp.AddParameter("@id", ID);
                result = cp.GetDataTable("Koszty.GetDaneSzczegolowe");
                if (result.Rows.Count == 0)
                    throw new BOException("60015");

                // The CZYNNOSC_* columns are added to the layout here but no value is written to
                // them in this method.
                result.Columns.Add("CZY_EDYTOWALNY", typeof(bool));
                result.Columns.Add("DATA_POBRANIA", typeof(string));
                result.Columns.Add("ID_FIRMY", typeof(int));
                result.Columns.Add("CZYNNOSC_OS_WYKONUJACA", typeof(string));
                result.Columns.Add("CZYNNOSC_DATA_WYKONANIA", typeof(string));
                result.Columns.Add("CZYNNOSC_OS_WPISUJACA_CZYNNOSCI", typeof(string));
                result.Columns.Add("CZYNNOSC_OPIS_WYKONANIA", typeof(string));
                result.Columns.Add("DATA", typeof(string));

                // Only row 0 is filled in, since the query selects one id. The firm comes from the
                // row's sprawa through IdFirmyDlaSprawy.
                int idSprawy = (int)result.Rows[0]["ID_SPRAWY"];

                result.Rows[0]["ID_FIRMY"] = cp.IdFirmyDlaSprawy(idSprawy);

                result.Rows[0]["CZY_EDYTOWALNY"] = czyEdytowalny;
                // DATA_POBRANIA stores the text GetData returns for this connection string,
                // alongside the entry data.
                result.Rows[0]["DATA_POBRANIA"] = result.Rows[0]["DATA_POBRANIA"] =  GetData(this.connectionString, true);

                // A missing ID_KPIR becomes -1, so callers get an int in every case. GetSimpleData
                // relies on -1 to choose black text.
                if (result.Rows[0]["ID_KPIR"].Equals(DBNull.Value))
                    result.Rows[0]["ID_KPIR"] = -1;

                // DATA_DT is read as a DateTime, turned into text with maskaDaty and then dropped.
                // Callers see only the text DATA.
                result.Rows[0]["DATA"] = ((DateTime)result.Rows[0]["DATA_DT"]).ToString(maskaDaty);
                result.Columns.Remove("DATA_DT");
            }
            return result;
        }

        /// <summary>
        /// Turns the detail row into the same column layout the list methods produce. This lets a
        /// single entry be returned in list form under the name resultTableName. It runs the full
        /// GetDaneSzczegolowe, including its rights check and the exception when the id is missing.
        /// </summary>
        public DataTable GetSimpleData(int idKosztu, string resultTableName)
        {
            return GetDaneSzczegolowe(idKosztu).AsEnumerable().Select(p => new
            {
                ID = p.Field<int>("ID"),
                OPIS = p.Field<string>("OPIS"),
                DATA = p.Field<string>("DATA"),
                KWOTA = p.Field<double>("KWOTA"),
                WALUTA = p.Field<string>("WALUTA"),
                WARTOSC = p.Field<double>("WARTOSC"),
                VAT = p.Field<int>("VAT"),
                KWOTA_PODATEK = p.Field<double>("KWOTA_PODATEK"),
                WARTOSC_BR = p.Field<double>("WARTOSC_BR"),
                KOLOR_CZCIONKI = p.Field<int>("ID_KPIR") != -1 ? BOColor.szary : BOColor.czarny,
                KOLOR = p.Field<int>("KOLOR")
            }).ToDataTable(resultTableName);
        }

        /// <summary>
        /// Passes idSprawy 0, so only sprawy that are still open and allowed by the rights join are
        /// offered.
        /// </summary>
        public DataTable GetSprawy(int idKosztu, int idFirmy)
        {
            return GetSprawy(idKosztu, idFirmy, 0);
        }

        /// <summary>
        /// Returns the sprawy of one firm that an entry can be assigned to, with DOMYSLNA marking
        /// the one it is in now. For clients it returns only that current sprawa, at most one row,
        /// with domyslna = 1.
        /// </summary>
        public DataTable GetSprawy(int idKosztu, int idFirmy, int idSprawy)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                // Finds the sprawa the entry belongs to, but only if that sprawa belongs to
                // idFirmy. For idKosztu 0 this finds nothing.
                cp.CommandText = "select s.id, s.nazwa, 1 as domyslna from koszty k join sprawy s on k.id_sprawy = s.id where k.id = @idKosztu and s.id_firmy = @idFirmy";
                cp.AddParameter("@idKosztu", idKosztu);
                cp.AddParameter("@idFirmy", idFirmy);
                if (user.JestKlientem)
                {
                    return cp.GetDataTable("Koszty.GetSprawy", "domyslna");
                }
                DbDataReader rows = cp.ExecuteReader();

                bool czyJestSprawaDomyslna = false;
                int domyslnaSprawaID = 0;

                // Only the first row is read; one entry has one id_sprawy, so at most one default
                // exists.
                if (rows.Read())
                {
                    czyJestSprawaDomyslna = true;
                    domyslnaSprawaID = (int)rows["id"];
                }
                
                // The reader is closed and the parameters cleared before the same provider runs
                // the second query with a new parameter set.
                if (!rows.IsClosed)
                    rows.Close();

                cp.ClearParameters();
                // A sprawa qualifies if prawa_sprawy lists it and it is not finished, or if it is
                // the idSprawy passed in, even when finished. DISTINCT removes the repeats the OR
                // creates for idSprawy, which matches every rights row. The unassigned sprawa is
                // always left out.
                cp.CommandText =
                        "select distinct s.id, s.nazwa " +
                        "from sprawy s join prawa_sprawy(1, @login) p on ((s.id = p.id_sprawy and s.zakonczona = 0) or s.id = @idSprawy) and s.id <> @idNieprzypisanej " +
                        "where s.id_firmy = @idFirmy";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idSprawy", idSprawy);
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                cp.AddParameter("@idFirmy", idFirmy);
                result = cp.ExecuteReader().ToDataTable();
                result.Columns.Add("DOMYSLNA", typeof(bool));

                // A row is default only if the first query found a sprawa and this row's ID equals
                // it.
                for (int i = 0; i < result.Rows.Count; i++)
                    result.Rows[i]["DOMYSLNA"] = czyJestSprawaDomyslna && (int)result.Rows[i]["ID"] == domyslnaSprawaID;

                // For a new entry (idKosztu 0) no current sprawa exists. Whatever comes first is
                // marked default, unless no sprawa qualified.
                if (idKosztu.Equals(0) && result.Rows.Count > 0)
                    result.Rows[0]["DOMYSLNA"] = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the czynnosci linked to one entry through czynnosci_koszty. Clients see all
        /// links. Others see only what prawa_czynnosci allows, further filtered by PrCzynGrupy.
        /// </summary>
        public DataTable GetCzynnosci(int idKosztu)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = @"select c.ID, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, OPIS_WYKONANIA, CZAS 
								from czynnosci c 
                                    join czynnosci_koszty ck on c.id = ck.id_czynnosci where ck.id_koszty = @idKosztu";
                }
                else
                {
                    string whereString = "";
                    // Filter 1 keeps czynnosci whose performer or writer shares a group with the
                    // login. Filter 2 keeps those the login performed or wrote. Either is appended
                    // after the WHERE clause of the query.
                    if (user.PrCzynGrupy == 1)
                    {
                        whereString = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }
                    else if (user.PrCzynGrupy == 2)
                        whereString = " and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login)";
                    cp.CommandText = @"select c.ID, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, OPIS_WYKONANIA, CZAS 
								from czynnosci c 
									join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci
                                    join czynnosci_koszty ck on c.id = ck.id_czynnosci where ck.id_koszty = @idKosztu " + whereString;
                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idKosztu", idKosztu);
                
                result = cp.GetDataTable("Koszty.GetCzynnosci");

                result.Columns.Add("DATA_WYKONANIA", typeof(string));
                // DATA_WYKONANIA_DT is cast without a null check, so every linked czynnosc is
                // expected to have a date. The format comes from BOKonfiguracja.MaskaDaty(), not
                // maskaDaty.
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    row["DATA_WYKONANIA"] = ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                result.Columns.Remove("DATA_WYKONANIA_DT");
                // AcceptChanges clears the Modified state set by filling the new column, so the
                // returned rows look unchanged.
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Returns the terminy linked to one entry through terminy_koszty. Access rules are those
        /// of GetCzynnosci, applied to OS_WYKONUJACA and OS_WPROWADZAJACA.
        /// </summary>
        public DataTable GetTerminy(int idKosztu)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = @"select t.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT 
								   from terminy t 
										join terminy_koszty tk on t.id = tk.id_terminy where tk.id_koszty = @idKosztu";
                }
                else
                {
                    string whereString = "";
                    if (user.PrTerGrupy == 1)
                    {
                        whereString = @"
                             and (t.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or t.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }
                    else if (user.PrTerGrupy == 2)
                        whereString = " and (t.OS_WYKONUJACA = @login or t.OS_WPROWADZAJACA = @login) ";
                    cp.CommandText = @"select t.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT 
								   from terminy t 
										join prawa_terminy(1, @login) pr on t.id = pr.id_terminu
										join terminy_koszty tk on t.id = tk.id_terminy where tk.id_koszty = @idKosztu " + whereString;
                }
                // @login is added for both branches here. The client query does not refer to it.
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idKosztu", idKosztu);           
                result = cp.GetDataTable("Koszty.GetTerminy");

                result.Columns.Add("DATA_DO", typeof(string));
                result.Columns.Add("DATA_WYKONANIA", typeof(string));
                // DATA_WYKONANIA may be null and then becomes "". DATA_DO is cast directly, so it
                // must be present. DATA_OD_DT is not converted and stays in the result as a
                // DateTime column.
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    row["DATA_WYKONANIA"] = row.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_DO"] = ((DateTime)row["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                result.Columns.Remove("DATA_WYKONANIA_DT");
                result.Columns.Remove("DATA_DO_DT");
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Returns the zadania linked to one entry through zadania_koszty. Group and own-row
        /// filters cover the performer, the ordering person and the entering person.
        /// </summary>
        public DataTable GetZadania(int idKosztu)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
										join zadania_koszty zk on z.id = zk.id_zadania where zk.id_koszty = @idKosztu";
                }
                else
                {
                    string whereString = "";
                    if (user.PrZadGrupy == 1)
                    {
                        whereString = @"
                             and (z.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_ZLECAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }
                    else if (user.PrZadGrupy == 2)
                        whereString = " and (z.OS_WYKONUJACA = @login or z.OS_ZLECAJACA = @login or z.OS_WPROWADZAJACA = @login) ";
                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
										join prawa_zadania(1, @login) pr on z.id = pr.id_zadania
										join zadania_koszty zk on z.id = zk.id_zadania where zk.id_koszty = @idKosztu " + whereString;
                }
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idKosztu", idKosztu);

                result = cp.GetDataTable("Koszty.GetZadania");

                result.Columns.Add("DATA_DO", typeof(string));
                result.Columns.Add("DATA_OD", typeof(string));
                result.Columns.Add("DATA_WYKONANIA", typeof(string));
                // DATA_OD and DATA_WYKONANIA turn null into "". DATA_DO is cast directly and must
                // be present. All three source columns are removed after the loop.
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    row["DATA_WYKONANIA"] = row.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_DO"] = ((DateTime)row["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_OD"] = row.IsNull("DATA_OD_DT") ? "" : ((DateTime)row["DATA_OD_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                result.Columns.Remove("DATA_WYKONANIA_DT");
                result.Columns.Remove("DATA_DO_DT");
                result.Columns.Remove("DATA_OD_DT");
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Returns the documents linked to one entry through dokumenty_koszty, with a
        /// name-plus-location label and a flag showing whether the location resolves to a virtual
        /// path.
        /// </summary>
        public DataTable GetDokumenty(int idKosztu)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    // SZCZEGOLY is built in SQL with ||, e.g. NAZWA "umowa" and LOKALIZACJA "x"
                    // give "umowa (x)". TYP_NAZWA comes from the GETDOKTYPNAZWA procedure per row.
                    cp.CommandText = @"select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI 
								   from dokumenty d 
										join dokumenty_koszty dk on d.id = dk.id_dokumenty where dk.id_koszty = @idKosztu";
                }
                else
                {
                    string whereString = "";
                    // The two ifs test values that cannot both hold, so at most one filter
                    // applies. Value 1 is group-based and 2 is own documents, both on
                    // OS_WPROWADZAJACA.
                    if (user.PrDokGrupy == 1)
                        whereString = " and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";
                    if (user.PrDokGrupy == 2)
                        whereString = " and (d.OS_WPROWADZAJACA = @login) ";
                    cp.CommandText = @"select d.ID, d.NAZWA, d.LOKALIZACJA, d.NAZWA || ' (' || d.LOKALIZACJA || ')' as SZCZEGOLY, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, d.OS_WPROWADZAJACA, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, d.UWAGI 
								   from dokumenty d 
										join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu
										join dokumenty_koszty dk on d.id = dk.id_dokumenty where dk.id_koszty = @idKosztu " + whereString;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idKosztu", idKosztu);

                result = cp.GetDataTable("Koszty.GetDokumenty");

                result.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                result.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(bool));
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    // LOKALIZACJA goes through WSDokumenty.ZamienNaSciezkeSieciowa and then
                    // GetSciezkaWirtualnaPodfunkcja. The flag is true when the resulting path is
                    // non-empty. A DBNull location reaches the first call as null through "as
                    // string".
                    row["CZY_ZAUFANA_LOKALIZACJA"] = WSDokumenty.GetSciezkaWirtualnaPodfunkcja(WSDokumenty.ZamienNaSciezkeSieciowa(row["LOKALIZACJA"] as string)).Length != 0;
                    row.EndEdit();
                }
                result.Columns.Remove("DATA_WPROWADZENIA_DT");
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Returns the document-store view of the linked documents. Only the version with head = 1
        /// is joined, and its numeric STAN is replaced by a text status and an editing flag.
        /// </summary>
        public DataTable GetDokumentyDms(int idKosztu)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = @"select d.ID, dw.ID ID_WERSJI, d.NAZWA, dw.LINK, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA,
								 dw.WERSJA, dw.os_tworzaca as TWORCA_WERSJI, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, dw.STAN, d.UWAGI, dw.opis as OPIS_WERSJI
                                   from dokumenty d 
										join dokumenty_wersje dw on d.id = dw.id_dokumentu and dw.head = 1
										join dokumenty_koszty dk on d.id = dk.id_dokumenty where dk.id_koszty = @idKosztu";
                }
                else
                {
                    // Group and own filters also match the version's creator (dw.OS_TWORZACA), not
                    // only the person who entered the document.
                    string whereString = "";
                    if (user.PrDokGrupy == 1)
                        whereString = @" and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))
                                        or dw.OS_TWORZACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";
                    if (user.PrDokGrupy == 2)
                        whereString = " and (d.OS_WPROWADZAJACA = @login or dw.OS_TWORZACA = @login) ";

                    cp.CommandText = @"select d.ID, dw.ID ID_WERSJI, d.NAZWA, dw.LINK, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA,
								 dw.WERSJA, dw.os_tworzaca as TWORCA_WERSJI, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, dw.STAN, d.UWAGI, dw.opis as OPIS_WERSJI 
								   from dokumenty d 
										join dokumenty_wersje dw on d.id = dw.id_dokumentu and dw.head = 1
										join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu
										join dokumenty_koszty dk on d.id = dk.id_dokumenty where dk.id_koszty = @idKosztu " + whereString;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idKosztu", idKosztu);

                result = cp.GetDataTable("Koszty.GetDokumenty");

                result.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                result.Columns.Add("STATUS", typeof(string));
                result.Columns.Add("EDYTOWANY", typeof(bool));
                result.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(bool));
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    row["DATA_WPROWADZENIA"] = ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    // Every document in this view is flagged as a trusted location; no path check
                    // is made.
                    row["CZY_ZAUFANA_LOKALIZACJA"] = true;
                    string status = "";
                    int state = (int)row["STAN"];
                    // Each DmsDocumentStatus value maps to its label. A STAN value outside the six
                    // cases leaves STATUS as "".
                    switch (state)
                    {
                        case (int)DmsDocumentStatus.BIEZACA:
                            status = "Bieżący";
                            break;
                        case (int)DmsDocumentStatus.EDYTOWANY:
                            status = "Edytowany";
                            break;
                        case (int)DmsDocumentStatus.FINALNY:
                            status = "Finalny";
                            break;
                        case (int)DmsDocumentStatus.HISTORYCZNY:
                            status = "Historyczny";
                            break;
                        case (int)DmsDocumentStatus.EDYTOWANY_POZA:
                            status = "Edytowany na zewnątrz";
                            break;
                        case (int)DmsDocumentStatus.ANULOWANY:
                            status = "Anulowany";
                            break;
                    }
                    row["STATUS"] = status;
                    // EDYTOWANY is true for both the in-app and the external editing states, so
                    // callers can treat either as checked out.
                    row["EDYTOWANY"] = state == (int)DmsDocumentStatus.EDYTOWANY || state == (int)DmsDocumentStatus.EDYTOWANY_POZA;
                    row.EndEdit();
                }
                result.Columns.Remove("STAN");
                result.Columns.Remove("DATA_WPROWADZENIA_DT");
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Builds a fixed description of the entry's fields without touching the database. Each row
        /// gives the field name, its .NET type name, a max length of -1, whether it is required, an
        /// empty mask, and whether it is sent (WYSYLAJ).
        /// </summary>
        public DataTable GetKonfiguracja()
        {
            // The collection initializer fixes the column order. Rows below are filled by index 0
            // to 5, so reordering these columns would mix up the values.
            DataTable result = new DataTable
            {
                Columns = {
                        { "NAZWA",      typeof(string) },
                        { "TYP",        typeof(string) },
                        { "MAX_DLUGOSC",typeof(int) },
                        { "OBOWIAZKOWE",typeof(bool) },
                        { "MASKA",      typeof(string) },
                        { "WYSYLAJ",    typeof(bool)   }
			}
            };

            DataRow newRow = null;
            newRow = result.NewRow();
            // Of the 22 fields, only DATA, OPIS, ID_SPRAWY, RODZAJ and ID_FIRMY are marked
            // required.
            newRow[0] = "ID";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "DATA";
            newRow[1] = "System.DateTime";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "UWAGI";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "KWOTA";
            newRow[1] = "System.Double";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "WALUTA";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OPIS";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_SPRAWY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_KPIR";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "KURS";
            newRow[1] = "System.Double";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_KOREKTY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OSOBA_WPR";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "RODZAJ";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "VAT";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "SWW";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            // WARTOSC_BR and the fields from ID_FIRMY onward are described with WYSYLAJ false. The
            // earlier fields all have WYSYLAJ true.
            newRow[0] = "WARTOSC_BR";
            newRow[1] = "System.Double";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "FAKTUROWAC";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_FIRMY";
            // typeof(int).ToString() yields "System.Int32", the same text the rows above write as
            // a literal.
            newRow[1] = typeof(int).ToString();
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OS_WYKONUJACA";
            newRow[1] = typeof(string).ToString();
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "DATA_WYKONANIA";
            newRow[1] = typeof(DateTime).ToString();
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OS_WPISUJACA_CZYNNOSCI";
            newRow[1] = typeof(string).ToString();
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OPIS_WYKONANIA";
            newRow[1] = typeof(string).ToString();
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "CZY_EDYTOWALNY";
            newRow[1] = typeof(int).ToString();
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            // AcceptChanges runs before the name is set, so the rows are returned in the Unchanged
            // state under the name Koszty.GetKonfiguracja.
            result.AcceptChanges();
            result.TableName = "Koszty.GetKonfiguracja";
            return result;
        }

        /// <summary>
        /// Saves an entry and replaces its czynnosci, terminy, zadania and dokumenty links in one
        /// transaction. The dictionary holds field values as strings keyed by column name; ID "0"
        /// means a new entry. The returned table comes from the base insert. On success it gains a
        /// KOMUNIKAT column that holds a budget warning or stays empty.
        /// </summary>
        public DataTable Insert(
            bool wymusUpdate,
            DateTime data,
            Dictionary<string, string> daneKosztu,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychTerminow,
            List<int> idDolaczonychZadan,
            List<int> idDolaczonychDokumentow
        )
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.BeginTransaction();

                ModyfikatorKosztow mod = new ModyfikatorKosztow();
                bool czyDodawanie = (daneKosztu["ID"] == "0");
                string idSprawy = daneKosztu["ID_SPRAWY"];

                // On a new entry, if the user lacks UdostepnijSzczegolyFirmom and the caller did
                // not set WWW_UDOST, the entry is saved with WWW_UDOST "1". This also adds the key
                // to the caller's dictionary.
                if (czyDodawanie && !user.UdostepnijSzczegolyFirmom && !daneKosztu.ContainsKey("WWW_UDOST"))
                {   //domyslne udostepnianie wraz ze sprawa
                    daneKosztu.Add("WWW_UDOST", "1");
                }

                // The base insert gets the shared provider, so its work belongs to the transaction
                // opened above. wymusUpdate and data are passed straight through to it.
                result = insert(cp, TableId.KOSZTY_TABLE_ID, "koszty", mod, wymusUpdate, data, daneKosztu);

                if ((bool)result.Rows[0]["UDALO_SIE"])
                {
                    // The id is read from daneKosztu after insert returns. Whatever insert leaves
                    // under "ID" is the key used for all four link tables.
                    int id = int.Parse(daneKosztu["ID"]);
                    UpdateCzynnosciKosztu(cp, id, idDolaczonychCzynnosci);
                    UpdateTerminyKosztu(cp, id, idDolaczonychTerminow);
                    UpdateZadaniaKosztu(cp, id, idDolaczonychZadan);
                    UpdateDokumentyKosztu(cp, id, idDolaczonychDokumentow);

                    // KOMUNIKAT is the last column, which is why the warnings below write to
                    // Columns.Count - 1.
                    result.Columns.Add("KOMUNIKAT", typeof(string));

                    cp.ClearParameters();
                    cp.CommandText = "select (select kwota_niezafakt from ALARM_BUDZET_SPRAWY(s.id, s.limit_budzet)) as kwota_niezafakt from sprawy s where s.id=@id";
                    cp.AddParameter("@id", idSprawy);
                    // A negative kwota_niezafakt from ALARM_BUDZET_SPRAWY means the sprawa's limit
                    // is exceeded. The firm limit is checked only when the sprawa check passes, so
                    // at most one warning is set. The result must be a non-null double for the
                    // cast.
                    if ((double)cp.ExecuteScalar() < 0)
                        result.Rows[0][result.Columns.Count - 1] = "Uwaga! Przekroczono limit kosztów niezafakturowanych dla sprawy.";
                    else
                    {
                        cp.ClearParameters();
                        cp.CommandText = "select (select kwota_niezafakt from ALARM_BUDZET_FIRMY(f.id, f.limit_budzet)) as kwota_niezafakt from sprawy s, firmy f where f.id=s.id_firmy and s.id=@id";
                        cp.AddParameter("@id", idSprawy);
                        if ((double)cp.ExecuteScalar() < 0)
                            result.Rows[0][result.Columns.Count - 1] = "Uwaga! Przekroczono limit kosztów niezafakturowanych dla firmy.";
                    }

                    // The commit happens only after the links and checks ran without error. A base
                    // insert that reports failure rolls back instead.
                    cp.EndTransaction();
                }
                else
                {
                    cp.RollBackTransaction();
                }
            }
            return result;

        }

        /// <summary>
        /// Replaces all terminy links of the entry. Old rows are deleted first, then one row is
        /// inserted per id with a key from GEN_TERMINY_KOSZTY. An empty list leaves the entry with
        /// no links, and a repeated id gives two rows.
        /// </summary>
        private void UpdateTerminyKosztu(ConnectionProvider cp, int id, List<int> idDolaczonychTerminow)
        {
            cp.CommandText = "delete from terminy_koszty where id_koszty = @id";
            // Parameters are cleared before each statement because the provider is shared with
            // Insert and with the other Update* helpers.
            cp.ClearParameters();
            cp.AddParameter("@id", id);
            cp.ExecuteNonQuery();

            foreach (int i in idDolaczonychTerminow)
            {
                cp.CommandText = "insert into terminy_koszty(id,id_koszty,id_terminy) values(GEN_ID(GEN_TERMINY_KOSZTY, 1),@id_kosztu,@id_terminu)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", id);
                cp.AddParameter("@id_terminu", i);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replacement for czynnosci links, keyed from
        /// GEN_CZYNNOSCI_KOSZTY.
        /// </summary>
        private void UpdateCzynnosciKosztu(ConnectionProvider cp, int idKosztu, List<int> idDolaczonychCzynnosci)
        {
            cp.CommandText = "delete from czynnosci_koszty where id_koszty = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idKosztu);
            cp.ExecuteNonQuery();

            foreach (int i in idDolaczonychCzynnosci)
            {
                cp.CommandText = "insert into czynnosci_koszty(id,id_koszty,id_czynnosci) values(GEN_ID(GEN_CZYNNOSCI_KOSZTY, 1),@id_kosztu,@id_czynnosci)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", idKosztu);
                cp.AddParameter("@id_czynnosci", i);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replacement for zadania links, keyed from GEN_ZADANIA_KOSZTY.
        /// </summary>
        private void UpdateZadaniaKosztu(ConnectionProvider cp, int id, List<int> idDolaczonychZadan)
        {
            cp.CommandText = "delete from zadania_koszty where id_koszty = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", id);
            cp.ExecuteNonQuery();

            foreach (int i in idDolaczonychZadan)
            {
                cp.CommandText = "insert into zadania_koszty(id,id_koszty,id_zadania) values(GEN_ID(GEN_ZADANIA_KOSZTY, 1),@id_kosztu,@id_zadania)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", id);
                cp.AddParameter("@id_zadania", i);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replacement for dokumenty links, keyed from
        /// GEN_DOKUMENTY_KOSZTY.
        /// </summary>
        private void UpdateDokumentyKosztu(ConnectionProvider cp, int id, List<int> idDolaczonychDokumentow)
        {
            cp.CommandText = "delete from dokumenty_koszty where id_koszty = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", id);
            cp.ExecuteNonQuery();

            foreach (int i in idDolaczonychDokumentow)
            {
                cp.CommandText = "insert into dokumenty_koszty(id,id_koszty,id_dokumenty) values(GEN_ID(GEN_DOKUMENTY_KOSZTY, 1),@id_kosztu,@id_dokumentu)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", id);
                cp.AddParameter("@id_dokumentu", i);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the user's saved search filter for entries as client XML. null passes straight
        /// through. An empty string means nothing was saved, so a default is built from the user's
        /// PRACOWNICY settings. Either way the XML is mapped through XmlFilterReader.
        /// </summary>
        public string GetUstawienieSzukaja()
        {
            string ustawienie = getUstawieniaSzukaja("kos");

            if (ustawienie == null)
                return null;
            if(ustawienie.Equals(String.Empty))
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    cp.CommandText = @"select sz_koszty_od, sz_koszty_do, sz_koszty_wprowadzajacy, sz_koszty_zafakt from PRACOWNICY where symbol=@symbol";
                    // The symbol is the trimmed login cut to at most five characters. For example
                    // "abcdefg" gives "abcde" and "abc" stays "abc".
                    cp.AddParameter("@symbol", user.Login.Trim().Substring(0, Math.Min(5, user.Login.Trim().Length)));
                    DbDataReader reader = cp.ExecuteReader();
                    bool jestPracownik = reader.Read();

                    // With no matching employee, or a null column, the defaults are an empty
                    // person, -1 for the invoiced filter, and 0 for both period codes.
                    string zPoleOsobaKoszt = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_koszty_wprowadzajacy")) ? "" : (string)reader["sz_koszty_wprowadzajacy"];
                    int zPoleKosztFakt = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_koszty_zafakt")) ? -1 : (int)reader["sz_koszty_zafakt"];
                    int okres_od = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_koszty_od")) ? 0 : (int)reader["sz_koszty_od"];
                    int okres_do = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_koszty_do")) ? 0 : (int)reader["sz_koszty_do"];

                    double zPoleFinDataKoszOdData = 0;
                    // Period codes map to dates relative to now. 1 is now, 2 is 7 days back, 3 is
                    // 30 days back, 4 is the first of this month, 5 is the first of January this
                    // year, and 6 is 365 days back. Any other code leaves 0.
                    switch (okres_od)
                    {
                        // Dates are stored as OLE Automation doubles, the numeric form the
                        // DateTime properties of the filter XML carry here.
                        case 1: zPoleFinDataKoszOdData = DateTime.Now.ToOADate(); break;
                        case 2: zPoleFinDataKoszOdData = DateTime.Now.AddDays(-7).ToOADate(); break;
                        case 3: zPoleFinDataKoszOdData = DateTime.Now.AddDays(-30).ToOADate(); break;
                        case 4: zPoleFinDataKoszOdData = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToOADate(); break;
                        case 5: zPoleFinDataKoszOdData = new DateTime(DateTime.Now.Year, 1, 1).ToOADate(); break;
                        case 6: zPoleFinDataKoszOdData = DateTime.Now.AddDays(-365).ToOADate(); break;
                    }

                    double zPoleFinDataKoszDoData = 0;
                    switch (okres_do)
                    {
                        case 1: zPoleFinDataKoszDoData = DateTime.Now.ToOADate(); break;
                        case 2: zPoleFinDataKoszDoData = DateTime.Now.AddDays(-7).ToOADate(); break;
                        case 3: zPoleFinDataKoszDoData = DateTime.Now.AddDays(-30).ToOADate(); break;
                        case 4: zPoleFinDataKoszDoData = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToOADate(); break;
                        case 5: zPoleFinDataKoszDoData = new DateTime(DateTime.Now.Year, 1, 1).ToOADate(); break;
                        case 6: zPoleFinDataKoszDoData = DateTime.Now.AddDays(-365).ToOADate(); break;
                    }
                    var xml = new XDocument();
                    xml.Add(
                        new XElement("classes",
                            new XElement("class",
                                new XElement("properties",
                        new XElement("property", new XAttribute("name", "OsobaKoszt"), new XAttribute("type", "String"), zPoleOsobaKoszt),
                        new XElement("property", new XAttribute("name", "KosztFakt"), new XAttribute("type", "Integer"), zPoleKosztFakt),
                        zPoleFinDataKoszOdData == 0 ? null : new XElement("property", new XAttribute("name", "FinDataKosztOd"), new XAttribute("type", "DateTime"), zPoleFinDataKoszOdData),
                        zPoleFinDataKoszDoData == 0 ? null : new XElement("property", new XAttribute("name", "FinDataKosztDo"), new XAttribute("type", "DateTime"), zPoleFinDataKoszDoData)
                        ))));
                    ustawienie = xml.ToString();
                }
                
            }
            // Each SetField call maps a property name in the stored XML to a field name and type,
            // e.g. FinDataKosztOd to DATA_OD as DateTime. GetClientXml then produces the returned
            // text.
            XmlFilterReader kosztFiltr = new XmlFilterReader(ustawienie);
            kosztFiltr.SetField("FinDataKosztOd", "DATA_OD", "DateTime");
            kosztFiltr.SetField("FinDataKosztDo", "DATA_DO", "DateTime");
            kosztFiltr.SetField("KosztFakt", "ZAFAKTUROWANE", "Integer");
            kosztFiltr.SetField("KosztObc", "OBCIAZENIE", "Integer");
            kosztFiltr.SetField("RodzajKosz", "RODZAJ", "String");
            kosztFiltr.SetField("OsobaKoszt", "WPROWADZAJACY", "String");
            kosztFiltr.SetField("OpisKoszt", "OPIS", "String");

            return kosztFiltr.GetClientXml();
        }

        /// <summary>
        /// Sets FAKTUROWAC to 0 on each listed entry the user may change. Nothing happens unless
        /// PrKoszty is above 0. The user parameter hides the inherited user field inside this
        /// method.
        /// </summary>
        public void NieObciazaj(int[] ids, BOUser user)
        {
            if (user.PrKoszty > 0)
            {
                foreach (int id in ids)
                {
                    bool czyEdytowalnaPozycja = false;
                    using (ConnectionProvider cp = CreateConnectionProvider())
                    {
                        // The rights check for each id opens its own provider. A right value above
                        // 1 allows the update.
                        czyEdytowalnaPozycja = getPrawo(user, user.PrKosztyAdmin, user.PrKoszty, "koszty", id, cp) > 1;
                    }

                    if (czyEdytowalnaPozycja)
                    {
                        using (ConnectionProvider cp = CreateConnectionProvider())
                        {
                            // The id_kpir is null condition leaves entries that already have an
                            // id_kpir unchanged, even when the rights check passed.
                            cp.CommandText = "update koszty set FAKTUROWAC = 0 where id_kpir is null and id = @id";
                            cp.AddParameter("@id", id);
                            cp.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the entries of one sprawa for picking, with the same rules and layout as
        /// GetKosztySprawy except that VAT stays an int.
        /// </summary>
        public DataTable GetKosztyWybor(int idSprawy)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    // The sprawa condition sits in the rodzaje_kosztow join, so entries without a
                    // matching rodzaj are not offered.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                    @"from koszty k 
								join rodzaje_kosztow rk on k.rodzaj = rk.nazwa  and k.id_sprawy = @idSprawy";
                    if (user.UdostepnijSzczegolyFirmom)
                        cp.CommandText += " and k.www_udost = 1 ";
                }
                else
                {
                    string whereString = "";
                    if (user.PrKosGrupy == 1)
                        whereString = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrKosGrupy == 2)
                        whereString = " and (k.OSOBA_WPR = @login) ";
                    // The rights join comes first and the sprawa and group conditions extend the
                    // rodzaje_kosztow join. With inner joins this filters like a WHERE clause.
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                    @"from koszty k join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu 
							join rodzaje_kosztow rk on k.rodzaj = rk.nazwa and k.id_sprawy = @idSprawy " + whereString;
                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idSprawy", idSprawy);

                DbDataReader rows = cp.ExecuteReader();

                result = new DataTable("Koszty.GetKosztyWybor");
                result.Columns.Add("ID", typeof(int));
                result.Columns.Add("OPIS", typeof(string));
                result.Columns.Add("DATA", typeof(string));
                result.Columns.Add("KWOTA", typeof(double));
                result.Columns.Add("WALUTA", typeof(string));
                result.Columns.Add("WARTOSC", typeof(double));
                result.Columns.Add("VAT", typeof(int));
                result.Columns.Add("KWOTA_PODATEK", typeof(double));
                result.Columns.Add("WARTOSC_BR", typeof(double));
                result.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                result.Columns.Add("KOLOR", typeof(int));

                while (rows.Read())
                {
                    DataRow row = result.NewRow();
                    row.BeginEdit();
                    row["ID"] = rows.GetInt32(rows.GetOrdinal("ID"));
                    row["OPIS"] = rows.GetString(rows.GetOrdinal("OPIS"));
                    row["DATA"] = rows.GetDateTime(rows.GetOrdinal("DATA")).ToString(maskaDaty);
                    row["KWOTA"] = rows.GetDouble(rows.GetOrdinal("KWOTA"));
                    row["WALUTA"] = rows.GetString(rows.GetOrdinal("WALUTA"));
                    // Grey text marks entries with an ID_KPIR, which czyEdycjaKosztu treats as no
                    // longer editable.
                    row["KOLOR_CZCIONKI"] = (rows.IsDBNull(rows.GetOrdinal("ID_KPIR"))) ? BOColor.czarny : BOColor.szary;
                    row["KOLOR"] = rows.GetInt32(rows.GetOrdinal("KOLOR"));
                    row["WARTOSC"] = rows.GetDouble(rows.GetOrdinal("WARTOSC"));
                    row["VAT"] = rows.GetInt32(rows.GetOrdinal("VAT"));
                    row["KWOTA_PODATEK"] = rows.GetDouble(rows.GetOrdinal("KWOTA_PODATEK"));
                    row["WARTOSC_BR"] = rows.GetDouble(rows.GetOrdinal("WARTOSC_BR"));
                    row.EndEdit();

                    result.Rows.Add(row);
                }
            }
            return result;
        }
    }
}
