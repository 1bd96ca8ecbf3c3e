/*
 * Serves calendar terms ("terminy"): it reads them for a case, a document or a selection list,
 * builds one term's detail view and the form's field configuration, and saves, moves, completes
 * and deletes them. Public methods open their own ConnectionProvider, while private helpers take
 * the caller's provider so their statements join the caller's transaction. Insert is the main
 * write path: it normalises the form dictionary, expands recurring terms into rows, then rewrites
 * rights, reminder people and links before committing. Staff reads go through the prawa_* rights
 * functions and group settings, while client users get plain joins. Cycle fields are stored one
 * higher than the client values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BO;
using DAL;
using WSModule.Extenders;
using WSModule.InsertModifiers;
using WSModule.ListGenerators;
using NLog;
using WSModule.Adapters;
using static WSModule.WSKalendarz;

namespace WSModule
{
    /// <summary>
    /// Builds on WSBase, which supplies connectionString, user, CreateConnectionProvider, insert,
    /// the date masks and the list helpers used throughout this class.
    /// </summary>
    public class WSKalendarz : WSBase
    {
        /// <summary>
        /// Optional sink for change and create events. When it is null, Insert and SzybkiInsert
        /// send no alerts, and the change checks that test it are skipped too.
        /// </summary>
        private DmsAdapter dmsAdapter;

        /// <summary>
        /// The first four arguments go straight to WSBase. The adapter is kept here only for event
        /// dispatch in Insert and SzybkiInsert.
        /// </summary>
        public WSKalendarz(string connectionString, BOUser user, String prawo, WSDokumentyDms dokumentyDms, DmsAdapter dmsAdapter)
            : base(connectionString, user, prawo, dokumentyDms)
        {
            this.dmsAdapter = dmsAdapter;
        }

        /// <summary>
        /// Returns true only for non-client users whose right on this term equals
        /// BOUser.Prawo.Edycja. getPrawo computes that right from the calendar admin right and the
        /// calendar right over the "terminy" table. Any other level gives false, because the test
        /// is an equality. The caller's provider is reused, so the check runs on the caller's
        /// connection.
        /// </summary>
        public bool czyEdycjaTerminu(BOUser user, int idTerminu, ConnectionProvider cp)
        {
            // Client accounts can never edit a term, whatever the rights tables hold.
            if (user.JestKlientem)
                return false;
            if( getPrawo(user, user.PrKalendarzAdmin, user.PrKalendarz, "terminy", idTerminu, cp) == (int)BOUser.Prawo.Edycja )
                return true;
            return false;
        }

        #region GetTerminy

        /// <summary>
        /// Lists the terms of the case with ID id as display rows. Dates become strings in
        /// maskaDatyICzasu, and each row gets a font colour and a recurring flag. Clients see every
        /// term of the case that has a matching category. Staff see only terms returned by
        /// prawa_terminy(1, login), optionally narrowed by their group setting.
        /// </summary>
        public DataTable GetTerminy(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                // Reference time for the overdue colour below. It is read once, so all rows of one
                // call are judged against the same instant.
                DateTime actualDate = cp.AktulanyCzas(false);

                cp.ClearParameters();
                if(user.JestKlientem)
                {
                    cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.DATA_WYKONANIA, t.OS_WYKONUJACA, kc.KOLOR, t.CYKL_ID " +
                        "from terminy t join kategorie_czynnosci kc on t.id_sprawy = @idSprawy and t.kategoria = kc.nazwa ";
                }
                else
                {
                    string filterOsobaWpr = "";
                    // PrTerGrupy 1 keeps terms whose performer or entering person belongs to any
                    // group the login belongs to. PrTerGrupy 2 keeps only terms where the login
                    // itself is the performer or the entering person. Any other value adds no
                    // filter. The same block appears in GetTerminyDokumentu and GetTerminyWybor.
                    if (user.PrTerGrupy == 1)
                        filterOsobaWpr = @"
                             and (t.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or t.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrTerGrupy == 2)
                        filterOsobaWpr = " and (t.OS_WYKONUJACA = @login or t.OS_WPROWADZAJACA = @login) ";

                    // The case condition sits in the join with the rights function, so a row
                    // survives only if it is both visible to the login and part of the case. In
                    // both branches the inner join to kategorie_czynnosci supplies KOLOR and drops
                    // any term whose category name has no match.
                    cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.DATA_WYKONANIA, t.OS_WYKONUJACA, kc.KOLOR, t.CYKL_ID " +
                        "from (terminy t join prawa_terminy(1, @login) pr on t.id = pr.id_terminu and t.id_sprawy = @idSprawy) join kategorie_czynnosci kc on t.kategoria = kc.nazwa "
                        + filterOsobaWpr;

                }
               	
                cp.AddParameter("@idSprawy", id);
                // @login feeds both the rights function and every group filter text above, so one
                // parameter serves all of them.
                cp.AddParameter("@login", user.Login);

                // The schema is built by hand instead of being taken from the reader. This lets
                // date columns be strings and adds the derived KOLOR_CZCIONKI and JEST_CYKL
                // columns.
                DataTable tabela = new DataTable("Kalendarz.GetTerminy");
                tabela.Columns.Add("ID", typeof(int));
                tabela.Columns.Add("OPIS", typeof(string));
                tabela.Columns.Add("DATA_OD", typeof(string));
                tabela.Columns.Add("DATA_DO", typeof(string));
                tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
                tabela.Columns.Add("OS_WYKONUJACA", typeof(string));
                tabela.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                tabela.Columns.Add("KOLOR", typeof(int));
                tabela.Columns.Add("JEST_CYKL", typeof(bool));

                DbDataReader reader = cp.ExecuteReader();

                while (reader.Read())
                {
                    DateTime data_od = reader.GetDateTime(reader.GetOrdinal("DATA_OD"));
                    DateTime data_do = reader.GetDateTime(reader.GetOrdinal("DATA_DO"));
                    // An empty string, not DBNull, marks a term that has not been performed yet.
                    string data_wyk = (reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA"))) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(maskaDatyICzasu);

                    DataRow drow = tabela.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    drow["OPIS"] = reader.GetString(reader.GetOrdinal("OPIS"));
                    drow["DATA_OD"] = data_od.ToString(maskaDatyICzasu);
                    drow["DATA_DO"] = data_do.ToString(maskaDatyICzasu);
                    drow["DATA_WYKONANIA"] = data_wyk;
                    drow["OS_WYKONUJACA"] = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA"));
                    // Colour rule: a performed term is szary. An unperformed term is czarny while
                    // DATA_OD is at or after actualDate, and czerwony once DATA_OD has passed.
                    // Example: with actualDate 12:00, a term starting at 11:30 with no
                    // DATA_WYKONANIA is czerwony. A start of exactly 12:00 is czarny, because
                    // Compare returns 0.
                    drow["KOLOR_CZCIONKI"] = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? (DateTime.Compare(data_od, actualDate) >= 0 ? BOColor.czarny : BOColor.czerwony) : BOColor.szary;
                    drow["KOLOR"] = reader.GetString(reader.GetOrdinal("KOLOR"));
                    // A non-null CYKL_ID means the term belongs to a recurring series.
                    drow["JEST_CYKL"] = !reader.IsDBNull(reader.GetOrdinal("CYKL_ID"));
                    drow.EndEdit();

                    tabela.Rows.Add(drow);
                }

                return tabela;
            }
        }

        #endregion

        #region GetTerminyDokumentu

        /// <summary>
        /// Same row shape as GetTerminy minus JEST_CYKL, but it selects the terms linked to
        /// document id through DOKUMENTY_TERMINY_CZYNNOSCI instead of by case. Staff still pass
        /// through prawa_terminy and the PrTerGrupy filter. No DISTINCT is applied, so a term
        /// linked to the same document twice appears twice.
        /// </summary>
        public DataTable GetTerminyDokumentu(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DateTime actualDate = cp.AktulanyCzas(false);

                cp.ClearParameters();

                if(user.JestKlientem)
                {
                    cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.OS_WYKONUJACA, t.DATA_WYKONANIA, kc.KOLOR " +
                        "from terminy t join kategorie_czynnosci kc on t.kategoria = kc.nazwa " +
                        "join dokumenty_terminy_czynnosci dtc on dtc.termin_id = t.id " +
                        "join dokumenty d on d.id = @idDokumentu and dtc.dokument_id = d.id ";
                }
                else
                {
                    string filterOsobaWpr = "";
                    if (user.PrTerGrupy == 1)
                        filterOsobaWpr = @"
                             and (t.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or t.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrTerGrupy == 2)
                        filterOsobaWpr = " and (t.OS_WYKONUJACA = @login or t.OS_WPROWADZAJACA = @login) ";

                    cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.OS_WYKONUJACA, t.DATA_WYKONANIA, kc.KOLOR " +
                        "from (terminy t join prawa_terminy(1, @login) pr on t.id = pr.id_terminu) join kategorie_czynnosci kc on t.kategoria = kc.nazwa "
                        + "join dokumenty_terminy_czynnosci dtc on dtc.termin_id = t.id "
                        + "join dokumenty d on d.id = @idDokumentu and dtc.dokument_id = d.id "
                        + filterOsobaWpr;
                }

                cp.AddParameter("@idDokumentu", id);
                cp.AddParameter("@login", user.Login);

                DataTable tabela = new DataTable("Kalendarz.GetTerminyDokumentu");
                tabela.Columns.Add("ID", typeof(int));
                tabela.Columns.Add("OPIS", typeof(string));
                tabela.Columns.Add("DATA_OD", typeof(string));
                tabela.Columns.Add("DATA_DO", typeof(string));
                tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
                tabela.Columns.Add("OS_WYKONUJACA", typeof(string));
                tabela.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                tabela.Columns.Add("KOLOR", typeof(int));

                DbDataReader reader = cp.ExecuteReader();
                while (reader.Read())
                {
                    DateTime data_od = reader.GetDateTime(reader.GetOrdinal("DATA_OD"));
                    DateTime data_do = reader.GetDateTime(reader.GetOrdinal("DATA_DO"));
                    // default(DateTime) is never formatted: the DATA_WYKONANIA cell checks DBNull
                    // again and writes an empty string in that case.
                    DateTime data_wyk_dt = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? default(DateTime) : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA"));

                    DataRow drow = tabela.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    drow["OPIS"] = reader.GetString(reader.GetOrdinal("OPIS"));
                    drow["DATA_OD"] = data_od.ToString(maskaDatyICzasu);
                    drow["DATA_DO"] = data_do.ToString(maskaDatyICzasu);
                    drow["DATA_WYKONANIA"] = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? "" : data_wyk_dt.ToString(maskaDatyICzasu);
                    drow["OS_WYKONUJACA"] = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA"));
                    // Same colour rule as in GetTerminy, against the same single reference time.
                    drow["KOLOR_CZCIONKI"] = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? (DateTime.Compare(data_od, actualDate) >= 0 ? BOColor.czarny : BOColor.czerwony) : BOColor.szary;
                    drow["KOLOR"] = reader.GetString(reader.GetOrdinal("KOLOR"));
                    drow.EndEdit();

                    tabela.Rows.Add(drow);
                }

                return tabela;
            }
        }

        #endregion

        /// <summary>
        /// Selection list of the case's terms that the login may see, sorted by DATA_OD. Columns
        /// and types come straight from the reader through ToDataTable, so dates stay DateTime
        /// values here, unlike in GetTerminy. There is no client branch: every user goes through
        /// prawa_terminy and the PrTerGrupy filter.
        /// </summary>
        public DataTable GetTerminyWybor(int idSprawy)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                string filterOsobaWpr = "";
                if (user.PrTerGrupy == 1)
                    filterOsobaWpr = @"
                             and (t.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or t.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                else if (user.PrTerGrupy == 2)
                    filterOsobaWpr = " and (t.OS_WYKONUJACA = @login or t.OS_WPROWADZAJACA = @login) ";

                // The optional filter starts with "and", so it extends the WHERE clause. ORDER BY
                // is appended after it for that reason.
                cp.CommandText = "select t.ID, t.DATA_DO, t.DATA_OD, t.OPIS, t.OS_WYKONUJACA, t.DATA_WYKONANIA " +
                    "from terminy t join prawa_terminy(1, @login) pr on t.id = pr.id_terminu where t.id_sprawy = @idSprawy " + filterOsobaWpr + " ORDER BY t.DATA_OD ";

                cp.ClearParameters();
                cp.AddParameter("@idSprawy", idSprawy);
                cp.AddParameter("@login", user.Login);

                return cp.ExecuteReader().ToDataTable();
            }
        }

        public DataTable GetTerminyNiepodpieteWybor(int idSprawy, int idDokumentu)
        {
            DataTable terminyW;

            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DateTime actualDate = cp.AktulanyCzas(false);

                cp.ClearParameters();
                // The subquery leaves out NULL termin_id values. In SQL, a NOT IN list that
                // contains a NULL makes the predicate unknown for every row, which would return no
                // terms at all.
                cp.CommandText = "select t.ID, t.OPIS, t.DATA_OD, t.DATA_DO, t.OS_WYKONUJACA, t.DATA_WYKONANIA " +
                    "from (terminy t join prawa_terminy(1, @login) pr on t.id = pr.id_terminu) " +
                    "join sprawy s on s.id = t.id_sprawy and s.id = @idSprawy " +
                    "where t.ID not in (select dtc.termin_id from dokumenty_terminy_czynnosci dtc where dtc.dokument_id = @idDokumentu and dtc.termin_id is not null)";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idDokumentu", idDokumentu);
                cp.AddParameter("@idSprawy", idSprawy);

                terminyW = new DataTable("Kalendarz.GetTerminyNiepodpieteWybor");
                terminyW.Columns.Add("ID", typeof(int));
                terminyW.Columns.Add("OPIS", typeof(string));
                terminyW.Columns.Add("DATA_OD", typeof(string));
                terminyW.Columns.Add("DATA_DO", typeof(string));
                terminyW.Columns.Add("DATA_WYKONANIA", typeof(string));
                terminyW.Columns.Add("OS_WYKONUJACA", typeof(string));

                DbDataReader reader = cp.ExecuteReader();
                while (reader.Read())
                {
                    DateTime data_od = reader.GetDateTime(reader.GetOrdinal("DATA_OD"));
                    DateTime data_do = reader.GetDateTime(reader.GetOrdinal("DATA_DO"));
                    DateTime data_wyk_dt = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? default(DateTime) : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA"));

                    DataRow drow = terminyW.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    drow["OPIS"] = reader.GetString(reader.GetOrdinal("OPIS"));
                    drow["DATA_OD"] = data_od.ToString(maskaDatyICzasu);
                    drow["DATA_DO"] = data_do.ToString(maskaDatyICzasu);
                    drow["OS_WYKONUJACA"] = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA"));
                    drow["DATA_WYKONANIA"] = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? "" : data_wyk_dt.ToString(maskaDatyICzasu);
                    drow.EndEdit();

                    terminyW.Rows.Add(drow);
                }
            }

            // The table is filled completely inside the using block, so it stays usable after the
            // provider is disposed.
            return terminyW;
        }

        #region GetLista

        /// <summary>
        /// Prepares the paged, filtered calendar list and hands it to GetListaBase together with a
        /// GeneratorListyKalendarza built from the filter values. Only the names handled below
        /// become a sort expression. Every other value leaves poleSortowaniaModified null.
        /// </summary>
        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, int pozycje,
            string wykonawca, string grupa, string wprowadzajacy, string data_od, string data_do, string data_wykonania_od, string data_wykonania_do, string kategoria, string opis,
            PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie, int widokTer)
        {
            GeneratorListyKalendarza genListyKalendarza = new GeneratorListyKalendarza(connectionString, user, pozycje,
                wykonawca, grupa, wprowadzajacy, data_od, data_do, data_wykonania_od, data_wykonania_do, kategoria, opis, widokTer);

            string poleSortowaniaModified = null;
            // Firm and case names sort by the NAZWA column of the joined tables, aliased f and s.
            switch (poleSortowania)
            {
                case "NAZWA_FIRMY":
                    poleSortowaniaModified = "f.NAZWA";
                    break;
                case "NAZWA_SPRAWY":
                    poleSortowaniaModified = "s.NAZWA";
                    break;
            }

            // The listed term columns get the alias prefix "c.". Example: "OPIS" becomes "c.OPIS",
            // "NAZWA_SPRAWY" became "s.NAZWA" above, and an unlisted name such as "KWOTA" stays
            // null.
            if (new string[] { "ID", "DATA_OD", "DATA_DO", "DATA_WYKONANIA", "OS_WYKONUJACA", "OPIS", "OPIS_WYKONANIA", "UWAGI" }.Contains(poleSortowania))
                poleSortowaniaModified = "c." + poleSortowania;

            // Computed from the caller's own pierwszeWejscie, before that flag may be forced to
            // true below, so the forcing does not affect the tree decision.
            bool odswiezDrzewo = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, DAL.TableId.TERMINY_TABLE_ID);

            // When this is not a first entry and wymusPierwszeWejscieJesliDaneSieZmienily returns
            // true for TERMINY_TABLE_ID, the call continues as a first entry when passed to
            // GetListaBase.
            if (!pierwszeWejscie && wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, DAL.TableId.TERMINY_TABLE_ID))
            {
                pierwszeWejscie = true;
            }

            return GetListaBase(id, nrStrony, iloscNaStronie, poleSortowaniaModified, rosnaco, listaFirm, listaSpraw, genListyKalendarza, poprzedniaGetLista, pierwszeWejscie, odswiezDrzewo);
        }
        #endregion

        /// <summary>
        /// Reports a term as private when it has no group right rows and no person right rows for
        /// anyone other than the database CURRENT_USER. This matches UpdatePrivate, which leaves
        /// exactly one person right, for CURRENT_USER, on a private term. Both counts run on the
        /// caller's provider.
        /// </summary>
        private bool IsPrivete(ConnectionProvider cp, int terminId)
        {
            cp.ClearParameters();
            cp.CommandText = @"select count(ID_TERMINU) as CNT from prawa_terminy_gr where ID_TERMINU = @idTerminu";
            cp.AddParameter("@idTerminu", terminId);

            int grupaCountInt = (int)cp.ExecuteScalar();

            cp.ClearParameters();
            // CURRENT_USER is evaluated by the database for the session. It is the same value that
            // UpdatePrivate writes as OSOBA.
            cp.CommandText = @"select count(ID_TERMINU) as CNT from prawa_terminy_os where ID_TERMINU = @idTerminu and OSOBA <> CURRENT_USER";
            cp.AddParameter("@idTerminu", terminId);

            int osCountInt = (int)cp.ExecuteScalar();

            return grupaCountInt == 0 && osCountInt == 0;
        }


        /// <summary>
        /// Rebuilds one term's rights from scratch. Both rights tables are emptied for the term and
        /// prywatny is set to "1" or "0". Then either a single right for the session user is
        /// inserted, or the rights of the term's case are copied. Insert calls this on its
        /// transaction right after each successful row write.
        /// </summary>
        private void UpdatePrivate(ConnectionProvider cp, bool privateValue, int terminId)
        {
            // Deleting first means repeated calls for the same term never pile up duplicate right
            // rows.
            cp.ClearParameters();
            cp.CommandText = @"delete from prawa_terminy_gr where ID_TERMINU = @idTerminu";
            cp.AddParameter("@idTerminu", terminId);

            cp.ExecuteNonQuery();

            cp.ClearParameters();
            cp.CommandText = @"delete from prawa_terminy_os where ID_TERMINU = @idTerminu";
            cp.AddParameter("@idTerminu", terminId);

            cp.ExecuteNonQuery();

            cp.ClearParameters();
            cp.CommandText = @"update TERMINY set prywatny = @prywatny where ID = @id";
            cp.AddParameter("@prywatny", privateValue ? "1" : "0");
            cp.AddParameter("@id", terminId);

            cp.ExecuteNonQuery();

            cp.ClearParameters();

            // Private branch: the only right row left is one for CURRENT_USER with PRAWO 2, which
            // is the state IsPrivete reports as private.
            if (privateValue)
            { 
                
                cp.CommandText = "insert into prawa_terminy_os (ID_TERMINU, OSOBA, PRAWO) values (@idTerminu, CURRENT_USER, 2)";
                cp.AddParameter("@idTerminu", terminId);

                cp.ExecuteNonQuery();
            } 
            else
            {
               
                // The case ID is needed to copy that case's group and person rights onto the term.
                cp.CommandText = @"select t.ID_SPRAWY from TERMINY t where t.ID = @idTerminu";
                cp.AddParameter("@idTerminu", terminId);

                cp.ExecuteNonQuery();
                int sprawaId = (int)cp.ExecuteScalar();

                cp.ClearParameters();


                // INSERT ... SELECT copies every group right of the case with its PRAWO value. A
                // case with no group rights adds nothing.
                cp.CommandText = @"insert into prawa_TERMINY_gr (ID_TERMINU, GRUPA, PRAWO) select @idTerminu, x.grupa, x.prawo from prawa_sprawy_gr x where x.id_sprawy=@idSprawy";
                cp.AddParameter("@idTerminu", terminId);
                cp.AddParameter("@idSprawy", sprawaId);

                cp.ExecuteNonQuery();

                cp.ClearParameters();
            
                // Person rights are copied except the session user's, who is added separately
                // below with PRAWO 2. This way that user never gets two rows from this method.
                cp.CommandText = @"insert into prawa_terminy_os (ID_TERMINU,OSOBA,PRAWO) select @idTerminu, x.osoba, x.prawo from prawa_sprawy_os x WHERE x.osoba<>CURRENT_USER and x.id_sprawy=@idSprawy";
                cp.AddParameter("@idTerminu", terminId);
                cp.AddParameter("@idSprawy", sprawaId);

                cp.ExecuteNonQuery();

                cp.ClearParameters();

                // RDB$DATABASE is the database's one-row system table, so this SELECT yields
                // exactly one row to insert.
                cp.CommandText = @"insert into prawa_terminy_os (ID_terminu,OSOBA,PRAWO) SELECT @idTerminu, CURRENT_USER, 2 FROM RDB$DATABASE";
                cp.AddParameter("@idTerminu", terminId);

                cp.ExecuteNonQuery();
            }

        }

        #region GetDaneSzczegolowe
        /// <summary>
        /// Builds the single-row detail view of term ID for the edit form. The stored row is read
        /// with date columns aliased with a _DT suffix. Derived string and flag columns are then
        /// added, and a Polish header text is composed. The edit right, company and privacy are
        /// gathered while the connection is open. Everything after the using block works on the
        /// in-memory table.
        /// </summary>
        public DataTable GetDaneSzczegolowe(int ID)
        {
            bool czyEdytowalny;
            DataTable tabela;
            int idFirmy = 0;
            bool prywatny;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                czyEdytowalny = czyEdycjaTerminu(user, ID, cp);
                cp.AktulanyCzas(false);
                // Dates and CYKL_DZIEN get suffixed aliases, so columns with the plain names can
                // be added below as formatted strings without a name clash.
                cp.CommandText = "select distinct id, id_sprawy, os_wykonujaca, os_wprowadzajaca, data_wykonania as data_wykonania_dt," +
                    " data_wprowadzenia as data_wprowadzenia_dt, kategoria, data_od as data_od_dt, data_do as data_do_dt, zakres_przypomnienia, opis," +
                    "uwagi, cykl_id, data_cykl_od as data_cykl_od_dt, data_cykl_do as data_cykl_do_dt, cykl_okres, cykl_dzien as cykl_dzien_int, cykl_dzien_tygodnia," +
                    "cykl_miesiac from terminy where id = @id";
                cp.AddParameter("@id", ID);
                tabela = cp.GetDataTable("Kalendarz.GetDaneSzczegolowe");

                // No row means no such term. A BOException is raised before any access to Rows[0].
                if (tabela.Rows.Count == 0)
                {
                    throw new BOException("40029");
                }

                int idSprawy = (int)tabela.Rows[0]["ID_SPRAWY"];
                idFirmy = cp.IdFirmyDlaSprawy(idSprawy);
                prywatny = IsPrivete(cp, ID);
            }

            tabela.Columns.Add("ID_FIRMY", typeof(int));
            tabela.Columns.Add("GODZINA_OD", typeof(string));
            tabela.Columns.Add("GODZINA_DO", typeof(string));
            tabela.Columns.Add("ILOSC_DNI", typeof(int));
            tabela.Columns.Add("CALODZIENNY", typeof(bool));
            tabela.Columns.Add("CZY_EDYTOWALNY", typeof(bool));
            tabela.Columns.Add("JEST_CYKL", typeof(int));
            tabela.Columns.Add("NAGLOWEK", typeof(string));
            tabela.Columns.Add("DATA_POBRANIA", typeof(string));
            tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
            tabela.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            tabela.Columns.Add("DATA_CYKL_OD", typeof(string));
            tabela.Columns.Add("DATA_CYKL_DO", typeof(string));
            tabela.Columns.Add("CYKL_DZIEN", typeof(string));
            tabela.Columns.Add("DATA_OD", typeof(string));
            tabela.Columns.Add("DATA_DO", typeof(string));
            tabela.Columns.Add("PRYWATNY", typeof(bool));


            tabela.Rows[0]["ID_FIRMY"] = idFirmy;
            tabela.Rows[0]["CZY_EDYTOWALNY"] = czyEdytowalny;
            tabela.Rows[0]["DATA_POBRANIA"] = GetData(connectionString, true);
            // A NULL CYKL_ID becomes 0, so later int casts on it, such as the header test, do not
            // fail.
            if (tabela.Rows[0]["CYKL_ID"].Equals(DBNull.Value))
                tabela.Rows[0]["CYKL_ID"] = 0;

            // The database stores the period type one higher than the client's 0-based value,
            // because Insert adds 1 when saving. Example: stored 2 becomes 1, which the header
            // shows as "Tydzień". NULL becomes 0.
            tabela.Rows[0]["CYKL_OKRES"] = tabela.Rows[0]["CYKL_OKRES"].Equals(DBNull.Value) ? 0 : (int)tabela.Rows[0]["CYKL_OKRES"] - 1;
            tabela.Rows[0]["CYKL_DZIEN"] = tabela.Rows[0]["CYKL_DZIEN_INT"].Equals(DBNull.Value) ? "" : ((int)tabela.Rows[0]["CYKL_DZIEN_INT"]).ToString();
            // Day of week and month are also shifted down by one, with -1 for "not set". Example:
            // stored day of week 1 becomes 0, shown as Poniedziałek; stored month 12 becomes 11,
            // Grudzień.
            tabela.Rows[0]["CYKL_DZIEN_TYGODNIA"] = tabela.Rows[0]["CYKL_DZIEN_TYGODNIA"].Equals(DBNull.Value) ? -1 : (int)tabela.Rows[0]["CYKL_DZIEN_TYGODNIA"] - 1;

            if (tabela.Rows[0]["CYKL_MIESIAC"].Equals(DBNull.Value))
                tabela.Rows[0]["CYKL_MIESIAC"] = -1;
            else
                tabela.Rows[0]["CYKL_MIESIAC"] = (int)tabela.Rows[0]["CYKL_MIESIAC"] - 1;

            // JEST_CYKL is 1 for any non-zero cycle ID, else 0. GetSimpleData reads it as an int.
            if (!(tabela.Rows[0]["CYKL_ID"].Equals(DBNull.Value) || (int)tabela.Rows[0]["CYKL_ID"] == 0))
                tabela.Rows[0]["JEST_CYKL"] = 1;
            else
                tabela.Rows[0]["JEST_CYKL"] = 0;

            tabela.Rows[0]["NAGLOWEK"] = "";

            // The entering person's stored symbol is replaced by whatever podajPracownika returns
            // for it.
            tabela.Rows[0]["OS_WPROWADZAJACA"] = podajPracownika((string)tabela.Rows[0]["OS_WPROWADZAJACA"]);

            DateTime dataOd = (DateTime)tabela.Rows[0]["DATA_OD_DT"];
            DateTime dataDo = (DateTime)tabela.Rows[0]["DATA_DO_DT"];

            // Start and end are split into a date in maskaDaty and an "HH:mm" time. This is the
            // shape Insert expects back in DATA_OD/GODZINA_OD and DATA_DO/GODZINA_DO.
            tabela.Rows[0]["DATA_OD"] = dataOd.ToString(maskaDaty);
            tabela.Rows[0]["GODZINA_OD"] = dataOd.ToString("HH:mm");

            tabela.Rows[0]["DATA_DO"] = dataDo.ToString(maskaDaty);
            tabela.Rows[0]["GODZINA_DO"] = dataDo.ToString("HH:mm");


            // ILOSC_DNI is the length in whole days. For an all-day term, Insert rebuilds DATA_DO
            // as DATA_OD plus this many days.
            tabela.Rows[0]["ILOSC_DNI"] = dataDo.Subtract(dataOd).Days;
            // A term counts as all-day when it spans at least one day, its length is a whole
            // multiple of 1440 minutes and it starts at 00:00. Example: 00:00 to 00:00 two days
            // later is 2880 minutes, so true. 00:00 to 12:00 the next day is 2160, so false. 09:00
            // to 09:00 the next day fails the midnight test.
            tabela.Rows[0]["CALODZIENNY"] = Math.Abs(dataDo.Subtract(dataOd).Days) >= 1 && dataDo.Subtract(dataOd).TotalMinutes % (60 * 24) == 0 && dataOd.Hour == 0 && dataOd.Minute == 0;



            // Each nullable date gets a plain-named string column: empty for NULL, otherwise
            // date-only in maskaDaty. So DATA_WYKONANIA here carries no time.
            foreach (string nazwaKolumny in new string[] { "DATA_WYKONANIA", "DATA_WPROWADZENIA", "DATA_CYKL_OD", "DATA_CYKL_DO" })
            {
                if (tabela.Rows[0][nazwaKolumny + "_DT"].Equals(DBNull.Value))
                    tabela.Rows[0][nazwaKolumny] = "";
                else
                    tabela.Rows[0][nazwaKolumny] = ((DateTime)tabela.Rows[0][nazwaKolumny + "_DT"]).ToString(maskaDaty);
            }

            tabela.Rows[0]["PRYWATNY"] = prywatny;

            if (tabela.Rows.Count > 0)
            {
                StringBuilder naglowek = new StringBuilder();

                // A recurring header lists the range, the period and the detail that fits that
                // period. It uses the 0-based values produced above.
                if ((int)tabela.Rows[0]["CYKL_ID"] > 0)
                {
                    naglowek.Append("Informacja o terminie cyklicznym:\nObowiązuje od ");
                    naglowek.Append(tabela.Rows[0]["DATA_CYKL_OD"]);
                    naglowek.Append(" do ");
                    naglowek.Append(tabela.Rows[0]["DATA_CYKL_DO"]);

                    switch ((int)tabela.Rows[0]["CYKL_OKRES"])
                    {
                        case 0:
                            naglowek.Append("     Okres: Dzień");
                            break;
                        case 1:
                            naglowek.Append("     Okres: Tydzień");
                            break;
                        case 2:
                            naglowek.Append("     Okres: Miesiąc");
                            break;
                        case 3:
                            naglowek.Append("     Okres: Rok");
                            break;
                    }
                    // Periods above 1 (month and year) show the day string. The week period shows
                    // a weekday name, and the year period also shows a month name.
                    if ((int)tabela.Rows[0]["CYKL_OKRES"] > 1)
                    {
                        naglowek.Append("     Dzień: ");
                        naglowek.Append(tabela.Rows[0]["CYKL_DZIEN"]);
                    }


                    if ((int)tabela.Rows[0]["CYKL_OKRES"] == 1)
                    {
                        naglowek.Append("     Dzień tygodnia: ");
                        switch ((int)tabela.Rows[0]["CYKL_DZIEN_TYGODNIA"])
                        {
                            case 0:
                                naglowek.Append("Poniedziałek");
                                break;
                            case 1:
                                naglowek.Append("Wtorek");
                                break;
                            case 2:
                                naglowek.Append("Środa");
                                break;
                            case 3:
                                naglowek.Append("Czwartek");
                                break;
                            case 4:
                                naglowek.Append("Piątek");
                                break;
                            case 5:
                                naglowek.Append("Sobota");
                                break;
                            case 6:
                                naglowek.Append("Niedziela");
                                break;
                        }
                    }

                    if ((int)tabela.Rows[0]["CYKL_OKRES"] == 3)
                    {
                        naglowek.Append("     Miesiąc: ");
                        switch ((int)tabela.Rows[0]["CYKL_MIESIAC"])
                        {
                            case 0:
                                naglowek.Append("Styczeń");
                                break;
                            case 1:
                                naglowek.Append("Luty");
                                break;
                            case 2:
                                naglowek.Append("Marzec");
                                break;
                            case 3:
                                naglowek.Append("Kwiecień");
                                break;
                            case 4:
                                naglowek.Append("Maj");
                                break;
                            case 5:
                                naglowek.Append("Czerwiec");
                                break;
                            case 6:
                                naglowek.Append("Lipiec");
                                break;
                            case 7:
                                naglowek.Append("Sierpień");
                                break;
                            case 8:
                                naglowek.Append("Wrzesień");
                                break;
                            case 9:
                                naglowek.Append("Październik");
                                break;
                            case 10:
                                naglowek.Append("Listopad");
                                break;
                            case 11:
                                naglowek.Append("Grudzień");
                                break;
                        }
                    }
                }
                else
                {
                    // The non-recurring header depends only on CALODZIENNY computed above.
                    if ((bool)tabela.Rows[0]["CALODZIENNY"])
                        naglowek.Append("Informacja o terminie całodziennym");
                    else
                        naglowek.Append("Informacja o terminie");
                }

                tabela.Rows[0]["NAGLOWEK"] = naglowek.ToString();
            }

            return tabela;

        }
        #endregion

        #region GetSprawy
        /// <summary>
        /// Lists the cases a term can be assigned to within firm idFirmy, with a DOMYSLNA flag on
        /// the one to preselect. Clients get only the term's own case. Staff get open cases from
        /// prawa_sprawy for the login, plus the term's current case. The unassigned case is
        /// excluded from that query and is added as a first row only for the unassigned firm.
        /// </summary>
        public DataTable GetSprawy(int idTerminu, int idFirmy)
        {
            //pobranie idSprawy terminu
            int idSprawyTerminu;
            bool idSprawyTerminuJest;
            DataTable tabela;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {

                // Finds the term's current case, but only if that case belongs to idFirmy. For a
                // term in another firm no row comes back, and nothing is preselected from it.
                cp.CommandText = @"select s.ID, s.NAZWA, 1 as DOMYSLNA 
                                   from terminy t join sprawy s on t.id_sprawy = s.id 
                                   where t.id = @idTerminu and s.id_firmy = @idFirmy";
                cp.ClearParameters();
                cp.AddParameter("@idFirmy", idFirmy);
                cp.AddParameter("@idTerminu", idTerminu);

                DataTable sprawaTerminu = cp.ExecuteReader().ToDataTable();


                // For clients the first query runs again, and its rows, each with DOMYSLNA 1, are
                // the whole answer.
                if (user.JestKlientem)
                {
                    return cp.ExecuteReader().ToDataTable();
                }

                if (sprawaTerminu.Rows.Count > 0)
                {
                    idSprawyTerminuJest = true;
                    idSprawyTerminu = (int)sprawaTerminu.Rows[0]["ID"];
                }
                else
                {
                    idSprawyTerminuJest = false;
                    idSprawyTerminu = 0;
                }

                // "or s.id = @idSprawy" matches every rights row, so the term's own case is listed
                // even when it is finished. DISTINCT collapses the repeats that this join
                // produces.
                cp.CommandText = "select distinct s.id, s.nazwa " +
                                    "from sprawy s join prawa_sprawy(1, @login) p on ((s.id = p.id_sprawy and s.zakonczona = 0) or s.id = @idSprawy) and s.id <> @idNieprzypisanej " +
                                    "where s.id_firmy = @idFirmy";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idSprawy", idSprawyTerminu);
                // The unassigned case is left out here, so it can only appear through the special
                // row below.
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                cp.AddParameter("@idFirmy", idFirmy);

                tabela = cp.ExecuteReader().ToDataTable();
                tabela.Columns.Add("DOMYSLNA", typeof(bool));

                // DOMYSLNA is true only on the row whose ID equals the term's case. With no case
                // found, every row is false.
                for (int i = 0; i < tabela.Rows.Count; i++)
                    tabela.Rows[i]["DOMYSLNA"] = idSprawyTerminuJest && ((int)tabela.Rows[i]["ID"] == idSprawyTerminu);
            }
            // For a new term (ID 0), the first listed case becomes the default when any case
            // exists.
            if(idTerminu.Equals(0) && tabela.Rows.Count > 0)
                tabela.Rows[0]["DOMYSLNA"] = true;
            // For the unassigned firm, a row named "Nieprzypisany" with the unassigned case ID is
            // inserted at position 0. It is marked default when the term already belongs to that
            // case.
            if (idFirmy == BOKonfiguracja.IdNieprzypisanejFirmy)
            {
                DataRow newRow = tabela.NewRow();
                newRow["ID"] = GetIdSprawyNieprzypisanej();
                newRow["NAZWA"] = "Nieprzypisany";
                newRow["DOMYSLNA"] = (idSprawyTerminu == GetIdSprawyNieprzypisanej());
                tabela.Rows.InsertAt(newRow, 0);
            }
            return tabela;
        }
        #endregion

        #region GetKonfiguracja
        /// <summary>
        /// Describes every field the term form exchanges: name, .NET type name as text (for example
        /// "System.Int32"), maximum length with -1 for none, a mandatory flag, a mask and WYSYLAJ.
        /// Rows after the WIRTUALNE POLA marker are form-side fields. The table has no key, so a
        /// name listed twice, such as PRYWATNY or ZAKRES_PRZYPOMNIENIA, yields two rows.
        /// </summary>
        public DataTable GetKonfiguracja()
        {
            DataTable konfig = new DataTable() { 
                Columns = 
                { 
                    { "NAZWA",          typeof(string) }, 
                    { "TYP",            typeof(string) }, 
                    { "MAX_DLUGOSC",    typeof(int) },
                    { "OBOWIAZKOWE",    typeof(bool) },
                    { "MASKA",          typeof(string) },
                    { "WYSYLAJ",        typeof(bool) }
                } 
            };
            // Cells are set by position: 0 NAZWA, 1 TYP, 2 MAX_DLUGOSC, 3 OBOWIAZKOWE, 4 MASKA, 5
            // WYSYLAJ, in the order the columns are declared above.
            DataRow dr = null;

            dr = konfig.NewRow();
            // ID is not mandatory in the form, but Insert still reads the key and treats "0" as a
            // new term.
            dr[0] = "ID";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);
            
            dr = konfig.NewRow();
            dr[0] = "ID_SPRAWY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "OPIS";
            dr[1] = typeof(string).ToString();
            dr[2] = 500;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "UWAGI";
            dr[1] = typeof(string).ToString();
            dr[2] = 250;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            // Person symbols are limited to 5 characters, the same length GetUstawienieSzukaja
            // cuts the login to when it looks up PRACOWNICY.
            dr[0] = "OS_WYKONUJACA";
            dr[1] = typeof(string).ToString();
            dr[2] = 5;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;     
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            // WYSYLAJ is false here. Insert fills OS_WPROWADZAJACA from the login for new terms.
            dr[0] = "OS_WPROWADZAJACA";
            dr[1] = typeof(string).ToString();
            dr[2] = 5;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_WPROWADZENIA";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_WYKONANIA";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_OD";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_DO";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);
            
            dr = konfig.NewRow();
            dr[0] = "KATEGORIA";
            dr[1] = typeof(string).ToString();
            dr[2] = 50;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "OPCJE";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "TYP_ZDARZENIA";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_PRZYPOMNIENIA";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "ZAKRES_PRZYPOMNIENIA";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "PRYWATNY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "OUTLOOK_ENTRY_ID";
            dr[1] = typeof(string).ToString();
            dr[2] = 200;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "LAST_MODIFICATION_TIME";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "LAST_SYNCHRONIZATION_TIME";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);     

			dr = konfig.NewRow();
            dr[0] = "NIEPRZYPISANY";
			dr[1] = typeof(int).ToString();
			dr[2] = -1;
			dr[3] = false;
			dr[4] = "";
			dr[5] = true;
			konfig.Rows.Add(dr);

			dr = konfig.NewRow();
            dr[0] = "DATA_CYKL_OD";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "DATA_CYKL_DO";
            dr[1] = typeof(DateTime).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_DZIEN";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_DZIEN_TYGODNIA";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_MIESIAC";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_OKRES";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_ID";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "ID_TERMINU_WIELOOSOBOWEGO";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "PRAWO";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            //////WIRTUALNE POLA

            dr = konfig.NewRow();
            // From here on, GODZINA_OD/GODZINA_DO, CALODZIENNY, ILOSC_DNI, JEST_CYKL and
            // CYKL_MIESIAC_DZIEN are inputs that Insert reads and then removes or converts before
            // writing the terminy row.
            dr[0] = "ID_FIRMY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = false;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "GODZINA_OD";
            dr[1] = typeof(string).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "GODZINA_DO";
            dr[1] = typeof(string).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CALODZIENNY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "ZAKRES_PRZYPOMNIENIA";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

			dr = konfig.NewRow();
            dr[0] = "ILOSC_DNI";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = true;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "JEST_CYKL";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_DZIEN_TYGODNIA";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_DZIEN";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_MIESIAC_DZIEN";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CYKL_MIESIAC";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;   
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "CZY_EDYTOWALNY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "ZAGRANICZNY";
            dr[1] = typeof(int).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = false;
            konfig.Rows.Add(dr);

            dr = konfig.NewRow();
            dr[0] = "PRYWATNY";
            dr[1] = typeof(bool).ToString();
            dr[2] = -1;
            dr[3] = false;
            dr[4] = "";
            dr[5] = true;
            konfig.Rows.Add(dr);

            // AcceptChanges marks the added rows Unchanged, so the table goes out without
            // pending-insert row states.
            konfig.AcceptChanges();

            konfig.TableName = "Kalendarz.GetKonfiguracja";

            return konfig;
        }

        #endregion

        /// <summary>
        /// Saves a term from the form dictionary daneKalendarza. It returns the table from the last
        /// insert call, with CYKL_ID and NAGLOWEK added. The dictionary is changed as it goes:
        /// helper keys are removed, cycle values are shifted to their stored form, and date keys
        /// are rewritten for each row. A recurring term becomes one row per occurrence, or an
        /// existing series is shifted. All of it runs in one transaction, committed only if every
        /// write reports UDALO_SIE.
        /// </summary>
        public DataTable Insert(bool wymusUpdate,
            DateTime data,
            Dictionary<string, string> daneKalendarza,
            string[] osobyDoPrzypomnienia,
            bool zmienWszystkie,
            List<int> idDolaczonychZadan,
            List<int> idDolaczonychCzynnosci,
            List<int> idDolaczonychKosztow,
            List<int> idDolaczonychDokumentow)
        {
            int zakresPrzypomnienia = 0;
            // Required keys are read with the indexer, so a missing JEST_CYKL,
            // ZAKRES_PRZYPOMNIENIA, ID or CYKL_ID throws KeyNotFoundException before anything is
            // written.
            bool cykliczny = daneKalendarza["JEST_CYKL"] == "1";
            bool przypom = !daneKalendarza["ZAKRES_PRZYPOMNIENIA"].Equals("0");

            int dzienTygodnia, dzien, dzienMiesiaca, miesiacRoku;
            bool nowy = daneKalendarza["ID"] == "0";

            // CYKL_ID "0" means no series exists yet. A recurring save then draws a new ID from
            // the CYKLE_AN generator.
            bool cyklNowy = daneKalendarza["CYKL_ID"].Equals("0");

            


            // Unparseable cycle numbers become -1. The period switch below rejects -1 for the
            // period that needs that value.
            if (!int.TryParse(daneKalendarza["CYKL_DZIEN_TYGODNIA"], out dzienTygodnia))
                dzienTygodnia = -1;
            if (!int.TryParse(daneKalendarza["CYKL_DZIEN"], out dzien))
                dzien = -1;
            if (!int.TryParse(daneKalendarza["CYKL_MIESIAC_DZIEN"], out dzienMiesiaca))
                dzienMiesiaca = -1;
            if (!int.TryParse(daneKalendarza["CYKL_MIESIAC"], out miesiacRoku))
            {
                miesiacRoku = -1;
            }
            else
            {
                // The client month is 0-based and the stored one 1-based. So January, sent as 0,
                // is saved as 1, and miesiacRoku is used directly as a DateTime month below.
                miesiacRoku += 1;
                daneKalendarza["CYKL_MIESIAC"] = miesiacRoku.ToString();
            }

            DateTime data_cykl_od;
            DateTime data_cykl_do;

            if (!DateTime.TryParse(daneKalendarza["DATA_CYKL_OD"], out data_cykl_od))
                data_cykl_od = DateTime.MinValue;
            if (!DateTime.TryParse(daneKalendarza["DATA_CYKL_DO"], out data_cykl_do))
                data_cykl_do = DateTime.MinValue;

            int typOkresu;
            // typOkresu stays 0-based here (0 day, 1 week, 2 month, 3 year), while the stored
            // CYKL_OKRES becomes 1 to 4. That is why the yearly check further down tests
            // CYKL_OKRES for "4".
            if (!int.TryParse(daneKalendarza["CYKL_OKRES"], out typOkresu))
                typOkresu = -1;
            else
                daneKalendarza["CYKL_OKRES"] = (typOkresu + 1).ToString();

            // int.Parse throws FormatException for a non-numeric ID. id_old is put back into ID
            // before the final write of the entered term.
            int id_old = int.Parse(daneKalendarza["ID"]);

            // Without a reminder no people are linked, so UpdateOsobyDoPrzypomnienia only deletes
            // the existing links.
            if (!przypom)                                           //jeżeli użytkownik nie chce przypomnień
                osobyDoPrzypomnienia = new string[0];  

            DataTable tabela = null;

            DateTime data_od = DateTime.MinValue;

            string data_od_s = daneKalendarza["DATA_OD"];

            // For a timed term the date text and GODZINA_OD are joined with a space before
            // parsing. An all-day term parses the date alone, which gives midnight.
            if (daneKalendarza["CALODZIENNY"] == "0")
                data_od_s += " " + daneKalendarza["GODZINA_OD"];

            daneKalendarza.Remove("GODZINA_OD");

            // A start that does not parse throws BOException carrying the combined text, before
            // any database work.
            if (!DateTime.TryParse(data_od_s, out data_od))
                throw new BOException("40009", data_od_s);

            DateTime data_przyp = DateTime.MinValue;

            // With no reminder, an empty DATA_PRZYPOMNIENIA is added. Dictionary.Add throws
            // ArgumentException if the caller already sent that key.
            if (!przypom)
                daneKalendarza.Add("DATA_PRZYPOMNIENIA", "");
            else if (int.TryParse(daneKalendarza["ZAKRES_PRZYPOMNIENIA"], out zakresPrzypomnienia))
            {
                // A range of 1 is treated as 0, so the reminder falls at the start itself.
                // Example: range 15 with start 10:00 gives 09:45, while range 1 gives 10:00.
                if (zakresPrzypomnienia == 1)
                    zakresPrzypomnienia = 0;
                data_przyp = data_od.AddMinutes(-zakresPrzypomnienia);
            }
            else
                throw new BOException("40010", daneKalendarza["ZAKRES_PRZYPOMNIENIA"]);

            DateTime data_do = DateTime.MinValue;

            bool calodzienny = daneKalendarza["CALODZIENNY"] == "1";

            // All-day: the end is the start (midnight) plus ILOSC_DNI days, so 1 gives the next
            // midnight. A timed term parses DATA_DO together with GODZINA_DO instead.
            if (calodzienny)
            {
                int iloscDni;
                if (int.TryParse(daneKalendarza["ILOSC_DNI"], out iloscDni))
                    data_do = data_od.AddDays(iloscDni);
                else
                    throw new BOException("40011",daneKalendarza["ILOSC_DNI"]);
            }
            else
            {
                string data_do_s = daneKalendarza["DATA_DO"] + " " + daneKalendarza["GODZINA_DO"];

                data_do = DateTime.MinValue;

                if (!DateTime.TryParse(data_do_s, out data_do))
                    throw new BOException("40018", data_do_s);
            }

            // Form-only keys are removed so that insert does not write them and daneTerminu does
            // not contain them. Removing a key that is absent has no effect.
            daneKalendarza.Remove("GODZINA_OD");
            daneKalendarza.Remove("GODZINA_DO");
            daneKalendarza.Remove("ILOSC_DNI");
            daneKalendarza.Remove("CALODZIENNY");
            daneKalendarza.Remove("JEST_CYKL");

            ModyfikatorKalendarza modyfikator = new ModyfikatorKalendarza();

            // Only new terms get the entering person. For an existing term the key is left out.
            // Add throws if the caller already sent it.
            if (nowy)
                daneKalendarza.Add("OS_WPROWADZAJACA", user.Login);

            // PRYWATNY must be present. Only the text "1" makes the term private.
            bool prywatny = daneKalendarza["PRYWATNY"].ToLower() == "1";

            bool poprawnie = true;
            bool overwriteOfDate = false;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                // Everything from here to the commit uses this one transaction, including the
                // private helpers that receive cp.
                cp.BeginTransaction();
                bool shouldCreateUpdateAlert = false;

                // daneTerminu copies the non-cycle entries at this point, before the dates are
                // reformatted. It feeds the modifier and the change comparison, whose SELECT uses
                // these keys as column names.
                Dictionary<string, string> daneTerminu = daneKalendarza
                    .Where(x => !x.Key.StartsWith("CYKL"))
                    .ToDictionary(x => x.Key, y => y.Value);

                // modyfikuj runs before the try, so an exception from it skips the catch below.
                // The using block still disposes the provider.
                modyfikator.modyfikuj(cp, daneTerminu, nowy);
                try
                {
                    if (!cykliczny)
                    {
                        // A single term keeps only CYKL_ID among the cycle keys. The others are
                        // dropped so insert does not write them.
                        daneKalendarza.Remove("CYKL_OKRES");
                        daneKalendarza.Remove("CYKL_DZIEN_TYGODNIA");
                        daneKalendarza.Remove("CYKL_DZIEN");
                        daneKalendarza.Remove("CYKL_MIESIAC_DZIEN");
                        daneKalendarza.Remove("CYKL_MIESIAC");

                        daneKalendarza["ID"] = id_old.ToString();
                        // Dates are written in the fixed "yyyy-MM-dd HH:mm" form, whatever the
                        // display masks are.
                        daneKalendarza["DATA_OD"] = data_od.ToString("yyyy-MM-dd HH:mm");
                        daneKalendarza["DATA_DO"] = data_do.ToString("yyyy-MM-dd HH:mm");
                        
                        if (przypom)
                            daneKalendarza["DATA_PRZYPOMNIENIA"] = data_przyp.ToString("yyyy-MM-dd HH:mm");
                        else
                            daneKalendarza["DATA_PRZYPOMNIENIA"] = null;

                        // The comparison with the stored row must happen before insert overwrites
                        // that row. It runs only for an existing term, with an adapter present and
                        // alerts enabled.
                        if (!nowy && id_old == int.Parse(daneKalendarza["ID"]) && dmsAdapter != null && user.AreAlertsEnabled && checkIfShouldCreateUpdateAlert(cp, daneTerminu))
                        {
                            shouldCreateUpdateAlert = true;
                        }

                        tabela = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", modyfikator, wymusUpdate, data, daneKalendarza);

                        // A failed write leaves poprawnie false, which later rolls the transaction
                        // back instead of committing it.
                        if (!(bool)tabela.Rows[0]["UDALO_SIE"])
                            poprawnie = false;
                        else
                        {
                            // Rights and reminder people are rewritten for the written row, using
                            // the ID that insert returned.
                            int id_terminu = (int)tabela.Rows[0]["ID"];
                            UpdatePrivate(cp, prywatny, id_terminu);
                            UpdateOsobyDoPrzypomnienia(cp, osobyDoPrzypomnienia, id_terminu);
                        }
                    }
                    else
                    {
                        if (cyklNowy)
                        {
                            // gen_id(CYKLE_AN,1) advances the generator and returns the new value,
                            // read through the one-row RDB$DATABASE. The reader is closed before
                            // cp runs its next command.
                            cp.CommandText = "select gen_id(CYKLE_AN,1) from RDB$DATABASE";
                            DbDataReader reader = cp.ExecuteReader();
                            if (reader.Read())
                                daneKalendarza["CYKL_ID"] = reader.GetInt32(0).ToString();
                            else
                                throw new BOException("40026");
                            reader.Close();
                        }

                        // A missing cycle start or end (MinValue from the failed parse) is passed
                        // to cofnijInsert with its own code.
                        if (data_cykl_od.Equals(DateTime.MinValue))
                        {
                            cofnijInsert(cp, "40019");
                        }

                        if (data_cykl_do.Equals(DateTime.MinValue))
                        {
                            cofnijInsert(cp, "40021");
                        }

                        DateTime dataS = DateTime.MinValue;
                        switch (typOkresu)
                        {
                            // A daily series starts on the cycle start date itself.
                            case 0:         //codziennie
                                dataS = data_cykl_od;
                                break;
                            case 1:         //co tydzień w dzień tygodnia
                                if (dzienTygodnia.Equals(-1))
                                {
                                    throw new BOException("40022", daneKalendarza["CYKL_DZIEN_TYGODNIA"]);
                                }
                                // The stored weekday becomes 1 to 7. The local value is remapped
                                // so Monday is 1 and Sunday 0, matching DayOfWeek. Example: client
                                // 0 (Monday) becomes 1, and client 6 (Sunday) becomes 0.
                                daneKalendarza["CYKL_DZIEN_TYGODNIA"] = (dzienTygodnia + 1).ToString();
                                dzienTygodnia = (dzienTygodnia + 1) % 7;    // poniedziałek = 0 ... niedziela = 6

                                // Pierwszy dzień, od którego możemy zacząć cykl, to pierwszy odpowiadający zadanemu dniowi tygodnia.
                                DayOfWeek day = data_cykl_od.DayOfWeek; // poniedziałek = 1 ... niedziela = 0
                                // Counts the days forward to the first matching weekday on or
                                // after the cycle start. Example: a Thursday start (4) with a
                                // Monday target (1) gives z = -3, plus 7 makes 4, so the first
                                // occurrence is the following Monday. A Thursday target gives 0.
                                int z = dzienTygodnia - (int)day;
                                if (z < 0) z = z + 7;

                                dataS = data_cykl_od.AddDays(z);
                                break;
                            case 2:         //co miesiąc, określony dnia
                                if (dzien.Equals(-1))
                                {
                                    throw new BOException("40023", daneKalendarza["CYKL_DZIEN"]);
                                }

                                // The first monthly occurrence falls in the start month if its day
                                // has not passed, else in the next month, with the day clamped to
                                // the month's length. Example: a start on the 10th of a 28-day
                                // February with day 30 gives the 28th and sets overwriteOfDate, so
                                // the loop below moves back to the 30th afterwards.
                                if (data_cykl_od.Day <= dzien)
                                {
                                    int d2 = Math.Min(DateTime.DaysInMonth(data_cykl_od.Year, data_cykl_od.Month), dzien);
                                    dataS = new DateTime(data_cykl_od.Year, data_cykl_od.Month, d2);
                                    overwriteOfDate = (d2 != dzien);
                                }
                                else
                                {
                                    // In the next-month case the clamped day is used, and
                                    // overwriteOfDate keeps its false value.
                                    int d2 = Math.Min(DateTime.DaysInMonth(data_cykl_od.AddMonths(1).Year, data_cykl_od.AddMonths(1).Month), dzien);
                                    dataS = new DateTime(data_cykl_od.AddMonths(1).Year, data_cykl_od.AddMonths(1).Month, d2);
                                }
                                break;
                            case 3:         //co rok, w określonym dniu i miesiącu
                                if (dzienMiesiaca.Equals(-1) || miesiacRoku.Equals(-1))
                                {
                                    throw new BOException("40024", daneKalendarza["CYKL_MIESIAC_DZIEN"] + " " + daneKalendarza["CYKL_MIESIAC"]);
                                }

                                // Yearly: d1 is the requested day clamped to the requested month
                                // of the start year. If the cycle start is at or after that date,
                                // the first occurrence moves to the next year. overwriteOfDate
                                // marks a 28-day February with a requested day above 28.
                                int d1 = Math.Min(DateTime.DaysInMonth(data_cykl_od.Year, miesiacRoku), dzienMiesiaca);

                                if (data_cykl_od >= new DateTime(data_cykl_od.Year, miesiacRoku, d1))
                                {
                                    d1 = Math.Min(DateTime.DaysInMonth(data_cykl_od.Year + 1, miesiacRoku), dzienMiesiaca);
                                    dataS = new DateTime(data_cykl_od.Year + 1, miesiacRoku, d1);
                                    overwriteOfDate = (DateTime.DaysInMonth(data_cykl_od.Year + 1, miesiacRoku) == 28 && dzienMiesiaca > 28);
                                }
                                else
                                {
                                    dataS = new DateTime(data_cykl_od.Year, miesiacRoku, d1);
                                    overwriteOfDate = (DateTime.DaysInMonth(data_cykl_od.Year, miesiacRoku) == 28 && dzienMiesiaca > 28);
                                }
                                break;
                            default:
                                // Any other period, including -1 from an unparseable value,
                                // throws.
                                throw new BOException("40024", daneKalendarza["CYKL_OKRES"]);
                        }

                        // Stored value 4 is the yearly period, whose day comes from
                        // CYKL_MIESIAC_DZIEN, so it is copied into CYKL_DZIEN. The helper key is
                        // then removed for every period.
                        if (daneKalendarza["CYKL_OKRES"].Equals("4"))
                        {
                            daneKalendarza["CYKL_DZIEN"] = daneKalendarza["CYKL_MIESIAC_DZIEN"];
                        }

                        daneKalendarza.Remove("CYKL_MIESIAC_DZIEN");

                        List<Dictionary<string, object>> zmieniane = new List<Dictionary<string, object>>();

                        TimeSpan roznicaRzeczywista = TimeSpan.MinValue;
                        TimeSpan czasTrwania = TimeSpan.MinValue;
                        TimeSpan stam = TimeSpan.MinValue;
                        int pozycja = 0;

                        // For an existing term, all members of its series are loaded. pozycja
                        // turns from the term ID into its index in zmieniane, and the shift for
                        // the series is taken from the edited term.
                        if (!nowy)
                        {
                            cp.CommandText = "select ID, DATA_WPROWADZENIA, DATA_WYKONANIA, DATA_OD, DATA_DO, DATA_PRZYPOMNIENIA, DATA_CYKL_OD, DATA_CYKL_DO from terminy where CYKL_ID = @CYKL_ID";
                            cp.ClearParameters();
                            cp.AddParameter("@CYKL_ID", daneKalendarza["CYKL_ID"]);
                            DbDataReader reader = cp.ExecuteReader();
                            pozycja = int.Parse(daneKalendarza["ID"]);
                            int m = 0;

                            while (reader.Read())
                            {
                                if (reader.GetInt32(0).Equals(pozycja))
                                {
                                    pozycja = m;
                                    // The shifts use only day-of-month numbers. Example: an edited
                                    // term moving from the 5th to the 8th gives roznicaRzeczywista
                                    // of 3 days. A form running from the 8th to the 9th gives
                                    // czasTrwania of 1 day.
                                    roznicaRzeczywista = new TimeSpan(data_od.Day - reader.GetDateTime(3).Day, 0, 0, 0);
                                    czasTrwania = new TimeSpan(data_do.Day - data_od.Day, 0, 0, 0);
                                    stam = data_do - data_od;
                                }

                                Dictionary<string, object> slownik = new Dictionary<string, object>();
                                slownik.Add("ID", reader.GetInt32(0));
                                slownik.Add("DATA_WPROWADZENIA", reader.GetDateTime(1));
                                if (reader.IsDBNull(2))
                                    slownik.Add("DATA_WYKONANIA", null);
                                else
                                    slownik.Add("DATA_WYKONANIA", reader.GetDateTime(2));
                                slownik.Add("DATA_OD", reader.GetDateTime(3));
                                slownik.Add("DATA_DO", reader.GetDateTime(4));
                                if (reader.IsDBNull(5))
                                    slownik.Add("DATA_PRZYPOMNIENIA", null);
                                else
                                    slownik.Add("DATA_PRZYPOMNIENIA", reader.GetDateTime(5));
                                slownik.Add("DATA_CYKL_OD", reader.GetDateTime(6));
                                slownik.Add("DATA_CYKL_DO", reader.GetDateTime(7));
                                zmieniane.Add(slownik);
                                m++;
                            }
                            reader.Close();
                        }



                        // New series: occurrences are generated from dataS with the entered time
                        // of day, duration ts and reminder lead roznicaPrzyp, stopping after
                        // data_cykl_do. The occurrence equal to data_od is skipped in the loop and
                        // written last with id_old, so the entered term is not inserted twice.
                        if (cyklNowy)
                        {
                            // aktualnaData combines the first occurrence's date with the entered
                            // clock time, so every occurrence starts at that time.
                            DateTime aktualnaData = new DateTime(dataS.Year, dataS.Month, dataS.Day, data_od.Hour, data_od.Minute, data_od.Second);
                            TimeSpan ts = data_do.Subtract(data_od);
                            TimeSpan roznicaPrzyp = data_od.Subtract(data_przyp);
                            int count = 0;
                            DateTime pomDate = DateTime.MinValue;

                            // Turning an existing single term into a series needs the entering
                            // person on the new rows. The key is removed again after the loop, so
                            // the final write of the existing term does not include it.
                            if (!nowy)
                                daneKalendarza.Add("OS_WPROWADZAJACA", user.Login);

                            while (true)
                            {
                                switch (typOkresu)
                                {
                                    case 0:     //codziennie
                                        // count is the occurrence index: count days, weeks, months
                                        // or years from the anchor aktualnaData.
                                        pomDate = aktualnaData.AddDays(count);
                                        break;
                                    case 1:     //codziennie w określony dzien                              
                                        pomDate = aktualnaData.AddDays(count * 7);
                                        break;
                                    case 2:     //co miesiąc

                                        // AddMonths clamps to a month's last day. Example: with
                                        // day 30 and a February first occurrence, the anchor moves
                                        // to the 30th of March and count is decremented, so the
                                        // count++ below makes the next pass yield that date.
                                        // Without this, later months would stay on the 28th.
                                        pomDate = aktualnaData.AddMonths(count);

                                        if (overwriteOfDate)
                                        {
                                            overwriteOfDate = false;
                                            aktualnaData = aktualnaData.AddMonths(1);
                                            aktualnaData = new DateTime(aktualnaData.Year, aktualnaData.Month, dzien, aktualnaData.Hour, aktualnaData.Minute, aktualnaData.Second);
                                            count--;
                                        }

                                        break;
                                    case 3:     //co rok
                                        // Same re-anchoring for a yearly series after a clamped
                                        // February: the anchor moves one year on, to day 29.
                                        pomDate = aktualnaData.AddYears(count);

                                        if (overwriteOfDate)
                                        {
                                            overwriteOfDate = false;
                                            aktualnaData = aktualnaData.AddYears(1);
                                            aktualnaData = new DateTime(aktualnaData.Year, aktualnaData.Month, 29, aktualnaData.Hour, aktualnaData.Minute, aktualnaData.Second);
                                            count--;
                                        }
                                        break;
                                }

                                // Only the occurrence's date part is compared, so an occurrence on
                                // the end day is still generated when data_cykl_do parsed as
                                // midnight of that day.
                                if (pomDate.Date > data_cykl_do)
                                    break;


                                // Equality includes the time, so only the occurrence at exactly
                                // the entered start is skipped.
                                if (pomDate.Equals(data_od))
                                {
                                    count++;
                                    continue;
                                }
                                else
                                {
                                    // ID "0" makes insert add a new row for each occurrence. End
                                    // and reminder keep the entered duration and lead. Example: an
                                    // entered 10:00–11:00 term with a 15-minute reminder gives
                                    // each occurrence 10:00–11:00 on its own day, reminded at
                                    // 09:45.
                                    daneKalendarza["ID"] = "0";
                                    daneKalendarza["DATA_OD"] = pomDate.ToString("yyyy-MM-dd HH:mm");
                                    daneKalendarza["DATA_DO"] = pomDate.Add(ts).ToString("yyyy-MM-dd HH:mm");

                                    if (przypom)
                                        daneKalendarza["DATA_PRZYPOMNIENIA"] = pomDate.Subtract(roznicaPrzyp).ToString("yyyy-MM-dd HH:mm");
                                    else
                                        daneKalendarza["DATA_PRZYPOMNIENIA"] = null;

                                    daneKalendarza["ZAKRES_PRZYPOMNIENIA"] = zakresPrzypomnienia.ToString();

                                    if (!nowy && id_old == int.Parse(daneKalendarza["ID"]) && dmsAdapter != null && checkIfShouldCreateUpdateAlert(cp, daneTerminu))
                                    {
                                        shouldCreateUpdateAlert = true;
                                    }

                                    tabela = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", modyfikator, wymusUpdate, data, daneKalendarza);

                                    if (!(bool)tabela.Rows[0]["UDALO_SIE"])
                                    { poprawnie = false; break; }
                                    else
                                    {
                                        int id_terminu = (int)tabela.Rows[0]["ID"];
                                        UpdatePrivate(cp, prywatny, id_terminu);
                                        UpdateOsobyDoPrzypomnienia(cp, osobyDoPrzypomnienia, id_terminu);
                                    }

                                    // After the first written occurrence, PRYWATNY is no longer
                                    // sent to insert. Privacy is still applied to every row by
                                    // UpdatePrivate from the local prywatny flag.
                                    daneKalendarza.Remove("PRYWATNY");

                                    count++;
                                }
                            }

                            if (!nowy && poprawnie)
                                daneKalendarza.Remove("OS_WPROWADZAJACA");

                            // The entered term is written last under id_old (0 for a new term, so
                            // a new row). This makes it the row whose ID is returned and linked to
                            // tasks, activities, costs and documents.
                            if (poprawnie)
                            {
                                daneKalendarza["ID"] = id_old.ToString();
                                daneKalendarza["DATA_OD"] = data_od.ToString("yyyy-MM-dd HH:mm");
                                daneKalendarza["DATA_DO"] = data_do.ToString("yyyy-MM-dd HH:mm");

                                if (przypom)
                                    daneKalendarza["DATA_PRZYPOMNIENIA"] = data_od.AddMinutes(-zakresPrzypomnienia).ToString("yyyy-MM-dd HH:mm");
                                else
                                    daneKalendarza["DATA_PRZYPOMNIENIA"] = null;

                                if (!nowy && id_old == int.Parse(daneKalendarza["ID"]) && dmsAdapter != null && user.AreAlertsEnabled && checkIfShouldCreateUpdateAlert(cp, daneTerminu))
                                {
                                    shouldCreateUpdateAlert = true;
                                }

                                tabela = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", modyfikator, wymusUpdate, data, daneKalendarza);

                                if (!(bool)tabela.Rows[0]["UDALO_SIE"])
                                    poprawnie = false;
                                else
                                {
                                    int id_terminu = (int)tabela.Rows[0]["ID"];
                                    UpdatePrivate(cp, prywatny, id_terminu);
                                    UpdateOsobyDoPrzypomnienia(cp, osobyDoPrzypomnienia, id_terminu);
                                }

                            }

                        }//Jeżeli zmieniany jest cały cykl terminów (w oknie "Wprowadzenie" zaznaczony checkBox1)
                        else if (zmienWszystkie)
                        {

                            // Shifting a whole series: the range keys are dropped so they are not
                            // written. Each member gets its stored start plus roznicaRzeczywista,
                            // an end czasTrwania later, and the entered hours and minutes with
                            // seconds set to 0. Example: members on the 5th and 12th, with the
                            // edited term moved 3 days to 14:00–15:00, become the 8th and 15th at
                            // 14:00–15:00.
                            daneKalendarza.Remove("DATA_CYKL_OD");
                            daneKalendarza.Remove("DATA_CYKL_DO");
                            foreach (Dictionary<string, object> slownik in zmieniane)
                            {
                                daneKalendarza["ID"] = ((int)slownik["ID"]).ToString();

                                DateTime nowaDataOd = ((DateTime)slownik["DATA_OD"]).Add(roznicaRzeczywista);
                                DateTime nowaDataDo = nowaDataOd.Add(czasTrwania);

                                nowaDataOd = new DateTime(nowaDataOd.Year, nowaDataOd.Month, nowaDataOd.Day, data_od.Hour, data_od.Minute, 0);
                                nowaDataDo = new DateTime(nowaDataDo.Year, nowaDataDo.Month, nowaDataDo.Day, data_do.Hour, data_do.Minute, 0);

                                daneKalendarza["DATA_OD"] = nowaDataOd.ToString("yyyy-MM-dd HH:mm");
                                daneKalendarza["DATA_DO"] = nowaDataDo.ToString("yyyy-MM-dd HH:mm");

                                if (przypom)
                                {
                                    daneKalendarza["DATA_PRZYPOMNIENIA"] = nowaDataOd.AddMinutes(-zakresPrzypomnienia).ToString("yyyy-MM-dd HH:mm");
                                    daneKalendarza["ZAKRES_PRZYPOMNIENIA"] = zakresPrzypomnienia.ToString();
                                }
                                else
                                {
                                    daneKalendarza["DATA_PRZYPOMNIENIA"] = null;
                                }

                                if (!nowy && id_old == int.Parse(daneKalendarza["ID"]) && dmsAdapter != null && user.AreAlertsEnabled && checkIfShouldCreateUpdateAlert(cp, daneTerminu))
                                {
                                    shouldCreateUpdateAlert = true;
                                }

                                tabela = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", modyfikator, wymusUpdate, data, daneKalendarza);

                                // The first failed member stops the loop, and the whole
                                // transaction is rolled back later.
                                if (!(bool)tabela.Rows[0]["UDALO_SIE"])
                                {
                                    poprawnie = false;
                                    break;
                                }
                                else
                                {
                                    int id_terminu = (int)tabela.Rows[0]["ID"];
                                    UpdatePrivate(cp, prywatny, id_terminu);
                                    UpdateOsobyDoPrzypomnienia(cp, osobyDoPrzypomnienia, id_terminu);
                                }
                            }
                        }
                        else
                        {
                            // Only the edited member, found through pozycja, is shifted the same
                            // way. The other members keep their dates.
                            daneKalendarza.Remove("DATA_CYKL_OD");
                            daneKalendarza.Remove("DATA_CYKL_DO");
                            daneKalendarza["ID"] = ((int)zmieniane[pozycja]["ID"]).ToString();
                            DateTime nowaDataOd = ((DateTime)zmieniane[pozycja]["DATA_OD"]).Add(roznicaRzeczywista);
                            DateTime nowaDataDo = nowaDataOd.Add(czasTrwania);

                            nowaDataOd = new DateTime(nowaDataOd.Year, nowaDataOd.Month, nowaDataOd.Day, data_od.Hour, data_od.Minute, 0);
                            nowaDataDo = new DateTime(nowaDataDo.Year, nowaDataDo.Month, nowaDataDo.Day, data_do.Hour, data_do.Minute, 0);

                            daneKalendarza["DATA_OD"] = nowaDataOd.ToString("yyyy-MM-dd HH:mm");
                            daneKalendarza["DATA_DO"] = nowaDataDo.ToString("yyyy-MM-dd HH:mm");
                            
                            if (przypom)
                            {
                                daneKalendarza["DATA_PRZYPOMNIENIA"] = nowaDataOd.AddMinutes(-zakresPrzypomnienia).ToString("yyyy-MM-dd HH:mm");
                                daneKalendarza["ZAKRES_PRZYPOMNIENIA"] = zakresPrzypomnienia.ToString();
                            }
                            else
                            {
                                // Without a reminder, both reminder keys are cleared here. The
                                // series branch above clears only DATA_PRZYPOMNIENIA.
                                daneKalendarza["ZAKRES_PRZYPOMNIENIA"] = null;
                                daneKalendarza["DATA_PRZYPOMNIENIA"] = null;
                            }
                            

                            if (!nowy && id_old == int.Parse(daneKalendarza["ID"]) && dmsAdapter != null && user.AreAlertsEnabled && checkIfShouldCreateUpdateAlert(cp, daneTerminu))
                            {
                                shouldCreateUpdateAlert = true;
                            }

                            tabela = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", modyfikator, wymusUpdate, data, daneKalendarza);

                            if (!(bool)tabela.Rows[0]["UDALO_SIE"])
                            {
                                poprawnie = false;
                            }
                            else
                            {
                                int id_terminu = (int)tabela.Rows[0]["ID"];
                                UpdatePrivate(cp, prywatny, id_terminu);
                                UpdateOsobyDoPrzypomnienia(cp, osobyDoPrzypomnienia, id_terminu);
                            }

                        }

                    }
                    
                    // tabela holds the result of the last insert call. CYKL_ID is added so the
                    // client learns the series ID, or 0 when there is none.
                    tabela.Columns.Add("CYKL_ID", typeof(int));
                    tabela.Rows[0]["CYKL_ID"] = daneKalendarza["CYKL_ID"] == null ? 0 : int.Parse(daneKalendarza["CYKL_ID"]);

                    // Links are rewritten only for the returned row, and everything is committed
                    // in one step. Events go out only after the commit, so a rolled-back save
                    // sends none. A new term also gets a create event for the returned ID.
                    if (poprawnie)
                    {
                        UpdateZadanTerminu(cp, (int)tabela.Rows[0]["ID"], idDolaczonychZadan);
                        UpdateCzynnosciTerminu(cp, (int)tabela.Rows[0]["ID"], idDolaczonychCzynnosci);
                        UpdateKosztowTerminu(cp, (int)tabela.Rows[0]["ID"], idDolaczonychKosztow);
                        UpdateDokumentowTerminu(cp, (int)tabela.Rows[0]["ID"], idDolaczonychDokumentow);

                        cp.EndTransaction();

                        if (dmsAdapter != null && user.AreAlertsEnabled)
                        {
                            if (shouldCreateUpdateAlert)
                                dmsAdapter.DispatchEventChangedEvent((int)tabela.Rows[0]["ID"]);

                            if (nowy)
                                dmsAdapter.DispatchEventCreateEvent((int)tabela.Rows[0]["ID"]);
                        }
                    }
                    else
                        cp.RollBackTransaction();
                }
                catch (Exception ex)
                {
                    // On any exception in the try block, an open connection is closed before the
                    // exception is rethrown to the caller.
                    if (cp.Connection.State != ConnectionState.Closed)
                        cp.Connection.Close();
                    throw ex;
                }
            }

            // The header is built for whatever was saved. A failed save falls through to the plain
            // header because of the poprawnie test.
            tabela.Columns.Add("NAGLOWEK", typeof(string));

            StringBuilder naglowek = new StringBuilder();
            int idCyklu = (int)tabela.Rows[0]["CYKL_ID"];

            // The single & evaluates both sides. Here it still means that both conditions must
            // hold.
            if (idCyklu > 0 & poprawnie == true)
            {
                naglowek.Append("Informacja o terminie cyklicznym:\nObowiązuje od ");
                naglowek.Append(data_cykl_od.ToString(BOKonfiguracja.MaskaDaty()));
                naglowek.Append(" do ");
                naglowek.Append(data_cykl_do.ToString(BOKonfiguracja.MaskaDaty()));


                if (idCyklu != 0)
                {
                    switch (typOkresu)
                    {
                        case 0:
                            naglowek.Append("     Okres: Dzień");
                            break;
                        case 1:
                            naglowek.Append("     Okres: Tydzień");
                            break;
                        case 2:
                            naglowek.Append("     Okres: Miesiąc");
                            break;
                        case 3:
                            naglowek.Append("     Okres: Rok");
                            break;
                    }
                }


                // For month and year, the day shown is dzien, parsed from the input's CYKL_DZIEN.
                if (typOkresu > 1)
                {
                    naglowek.Append("     Dzień: ");
                    naglowek.Append(dzien);
                }


                if (typOkresu == 1)
                {
                    naglowek.Append("     Dzień tygodnia: ");
                    // (dzienTygodnia + 6) % 7 reverses the DayOfWeek remapping done for the weekly
                    // case. Example: client Monday 0 became 1, and (1+6)%7 gives 0, Poniedziałek.
                    // Sunday 6 became 0, which gives 6, Niedziela.
                    switch ((dzienTygodnia + 6) % 7)
                    {
                        case 0:
                            naglowek.Append("Poniedziałek");
                            break;
                        case 1:
                            naglowek.Append("Wtorek");
                            break;
                        case 2:
                            naglowek.Append("Środa");
                            break;
                        case 3:
                            naglowek.Append("Czwartek");
                            break;
                        case 4:
                            naglowek.Append("Piątek");
                            break;
                        case 5:
                            naglowek.Append("Sobota");
                            break;
                        case 6:
                            naglowek.Append("Niedziela");
                            break;
                    }
                }

                if (typOkresu == 3)
                {
                    naglowek.Append("     Miesiąc: ");
                    // miesiacRoku was made 1-based earlier. Subtracting 1 returns to the 0-based
                    // month names.
                    switch (miesiacRoku - 1)
                    {
                        case 0:
                            naglowek.Append("Styczeń");
                            break;
                        case 1:
                            naglowek.Append("Luty");
                            break;
                        case 2:
                            naglowek.Append("Marzec");
                            break;
                        case 3:
                            naglowek.Append("Kwiecień");
                            break;
                        case 4:
                            naglowek.Append("Maj");
                            break;
                        case 5:
                            naglowek.Append("Czerwiec");
                            break;
                        case 6:
                            naglowek.Append("Lipiec");
                            break;
                        case 7:
                            naglowek.Append("Sierpień");
                            break;
                        case 8:
                            naglowek.Append("Wrzesień");
                            break;
                        case 9:
                            naglowek.Append("Październik");
                            break;
                        case 10:
                            naglowek.Append("Listopad");
                            break;
                        case 11:
                            naglowek.Append("Grudzień");
                            break;
                    }
                }
            }
            else
            {
                if (calodzienny)
                    naglowek.Append("Informacja o terminie całodziennym");
                else
                    naglowek.Append("Informacja o terminie");
            }

            tabela.Rows[0]["NAGLOWEK"] = naglowek.ToString();
            return tabela;
        }

        /// <summary>
        /// Tells whether any field in daneTerminu differs from the stored row with ID
        /// daneTerminu["ID"]. Each key is used verbatim as a column name in the SELECT, so every
        /// key must be a column of terminy. A NULL stored value counts as changed only when the new
        /// value is non-empty; otherwise compareNewValueWithDbValue decides. The first difference
        /// ends the scan.
        /// </summary>
        private bool checkIfShouldCreateUpdateAlert(ConnectionProvider cp, Dictionary<string, string> daneTerminu)
        {
            bool shouldCheck = false;
          

            string daneParams = string.Join(",", daneTerminu.Select(x => x.Key));

            string selectSql = "select " + daneParams + " from terminy where id = @id";
            cp.CommandText = selectSql;
            cp.AddParameter("@id", daneTerminu["ID"]);

            DbDataReader dbReader = cp.ExecuteReader();

            while (dbReader.Read())
            {
                foreach (var danaTerminu in daneTerminu)
                {
                    var dbValue = dbReader[danaTerminu.Key];
                    // A null new value is treated as empty, so null against a stored NULL counts
                    // as unchanged.
                    var newValue = danaTerminu.Value ?? "";
                    if (dbReader.IsDBNull(dbReader.GetOrdinal(danaTerminu.Key)))
                    {
                        // Pole puste w bazie: zmiana tylko wtedy, gdy w słowniku jest wartość
                        if (!string.IsNullOrEmpty(newValue))
                        {
                            shouldCheck = true;
                            break;
                        }
                    }
                    else
                    {
                        if (compareNewValueWithDbValue(newValue, dbValue))
                        {
                            shouldCheck = true;
                            break;
                        }
                    }
                }
            }
            // The reader is closed so the caller's next command on cp can run.
            dbReader.Close();
            return shouldCheck;
        }

        /// <summary>
        /// Replaces a term's reminder people. All existing links are deleted, then one row per
        /// symbol is inserted with an ID from GEN_TERMINY_PRZYPOMINACZ_OSOBY. An empty array leaves
        /// none, and a repeated symbol gives repeated rows. The insert has no column list, so it
        /// depends on the table's column order.
        /// </summary>
        private void UpdateOsobyDoPrzypomnienia(ConnectionProvider cp, string[] osobyDoPrzypomnienia, int idTerminu)
        {
            cp.ClearParameters();
            cp.CommandText = "delete from TERMINY_PRZYPOMINACZ_OSOBY where ID_TERMINY=@idTerminu";
            cp.AddParameter("@idTerminu", idTerminu);
            cp.ExecuteNonQuery();
            foreach (string symbol in osobyDoPrzypomnienia)
            {
                cp.ClearParameters();
                cp.CommandText = "insert into TERMINY_PRZYPOMINACZ_OSOBY values(GEN_ID(GEN_TERMINY_PRZYPOMINACZ_OSOBY,1),@idTerminu,@symbol)";
                cp.AddParameter("@idTerminu", idTerminu);
                cp.AddParameter("@symbol", symbol);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves a term to new start and end values. For a recurring term with
        /// aktualizacjaCykliczna, it moves every member of the series, and the series range, by the
        /// same offsets. Each row goes through insert with SzybkiModyfikatorKalendarza in one
        /// transaction, and the result gains KOLOR_CZCIONKI.
        /// </summary>
        public DataTable SzybkiInsert(int id, string dataOd, string dataDo, bool aktualizacjaCykliczna)
        {
            DataTable ret = null;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                #region deklaracje zabezpiecznie dla danywch w cyklu
                // DateTime.Parse throws FormatException on bad input. danaStaraDataOd and
                // danaStaraDataDo keep the requested values for the comparison at the end.
                DateTime nowaDataOd = DateTime.Parse(dataOd);
                DateTime nowaDataDo = DateTime.Parse(dataDo);
                DateTime data_cykl_od = DateTime.Now;
                DateTime data_cykl_do = DateTime.Now;
                DateTime danaStaraDataOd = DateTime.Parse(dataOd);
                DateTime danaStaraDataDo = DateTime.Parse(dataDo);
                int podstawowyTermin = id;
                DateTime staraDataOd = DateTime.Now;
                DateTime staraDataDo = DateTime.Now;
                #endregion

                int cykl_id = 0;
                List<int> listaIdTerminowDoEdycji = new List<int>();
                cp.BeginTransaction();
                cp.CommandText = "select cykl_id, data_od, data_do, data_cykl_od, data_cykl_do from terminy where id = @id";
                cp.AddParameter("@id", id);
                DbDataReader reader = cp.ExecuteReader();
                // The term must exist: the result of Read is not checked, and the column reads
                // that follow need a current row.
                reader.Read();

                if (!reader.IsDBNull(reader.GetOrdinal("cykl_id")))
                {
                    cykl_id = (int)reader["cykl_id"];
                    data_cykl_od = (DateTime)reader["data_cykl_od"];
                    data_cykl_do = (DateTime)reader["data_cykl_do"];
                }
                else
                {
                    // A term that is not part of a series is always moved alone, whatever the
                    // caller asked.
                    aktualizacjaCykliczna = false;
                }

                // Offsets are old minus new, so they are subtracted from every stored date.
                // Example: stored start 10:00 and requested 12:00 give przesuniecieOd of -2 h, so
                // a member starting at 09:00 moves to 11:00.
                TimeSpan przesuniecieOd = ((DateTime)reader["data_od"]).Subtract(nowaDataOd);
                TimeSpan przesuniecieDo = ((DateTime)reader["data_do"]).Subtract(nowaDataDo);

                if (aktualizacjaCykliczna)
                {
                    // The cycle range moves with its terms: the start by the start offset and the
                    // end by the end offset.
                    data_cykl_od = data_cykl_od.Subtract(przesuniecieOd);
                    data_cykl_do = data_cykl_do.Subtract(przesuniecieDo);

                    //pozyskanie danych do edycji dla ciągu cyklicznego 
                    cp.ClearParameters();
                    cp.CommandText = "select id from terminy where cykl_id = @idCyklu";
                    cp.AddParameter("@idCyklu", cykl_id);

                    reader = cp.ExecuteReader();

                    cp.ClearParameters();

                    while (reader.Read())
                    {
                        listaIdTerminowDoEdycji.Add((int)reader["id"]);
                    }
                }
                else
                {
                    listaIdTerminowDoEdycji.Add(id);
                }

                bool poprawnie = true;
                try
                {
                    for (int i = 0; i < listaIdTerminowDoEdycji.Count; i++)
                    {
                        id = listaIdTerminowDoEdycji[i];

                        cp.ClearParameters();
                        cp.CommandText = "select data_od, data_do from terminy where id = @id";
                        cp.AddParameter("@id", id);
                        reader = cp.ExecuteReader();
                        reader.Read();

                        nowaDataOd = ((DateTime)reader["data_od"]).Subtract(przesuniecieOd);
                        nowaDataDo = ((DateTime)reader["data_do"]).Subtract(przesuniecieDo);

                        if (podstawowyTermin == id)
                        {
                            staraDataOd = (DateTime)reader["data_od"];
                            staraDataDo = (DateTime)reader["data_do"];
                        }

                        // Enforces a minimum length of 30 minutes. Example: a member of
                        // 10:00–10:15 moved to 11:00–11:15 ends at 11:30 instead.
                        if (nowaDataDo.Subtract(new TimeSpan(0, 30, 0)) < nowaDataOd)
                            nowaDataDo = nowaDataOd.Add(new TimeSpan(0, 30, 0));

                        dataOd = nowaDataOd.ToString(BOKonfiguracja.MaskaDatyICzasu());
                        dataDo = nowaDataDo.ToString(BOKonfiguracja.MaskaDatyICzasu());

                        if (!reader.IsClosed) reader.Close();

                        cp.ClearParameters();

                        Dictionary<string, string> parametry = new Dictionary<string, string>();

                        parametry.Add("ID", id.ToString());

                        // A term running from midnight to midnight is written as all-day: its end
                        // becomes the start plus the day span plus one day. Example: 00:00 to
                        // 00:00 on the same day ends at the next midnight.
                        if (nowaDataOd.Hour == 0 && nowaDataOd.Minute == 0 && nowaDataDo.Hour == 0 && nowaDataDo.Minute == 0)
                        {
                            int iloscDni = nowaDataDo.Subtract(nowaDataOd).Days + 1;
                            nowaDataDo = nowaDataOd.Add(new TimeSpan(iloscDni, 0, 0, 0));
                            dataDo = nowaDataDo.ToString(BOKonfiguracja.MaskaDatyICzasu());
                        }


                        parametry.Add("DATA_OD", dataOd);
                        parametry.Add("DATA_DO", dataDo);

                        if (aktualizacjaCykliczna)
                        {
                            parametry.Add("DATA_CYKL_OD", data_cykl_od.ToString(BOKonfiguracja.MaskaDatyICzasu()));
                            parametry.Add("DATA_CYKL_DO", data_cykl_do.ToString(BOKonfiguracja.MaskaDatyICzasu()));
                        }

                        cp.CommandText = "select DATA_DO, DATA_PRZYPOMNIENIA from terminy where id = @id";
                        cp.ClearParameters();
                        cp.AddParameter("@id", id);

                        if (!reader.IsClosed) reader.Close();
                        reader = cp.ExecuteReader();
                        // The reminder keeps its offset from the old end, applied to the new
                        // start. Example: an old end of 11:00 with a reminder at 09:45 gives
                        // -1:15, so a new start of 14:00 yields 12:45. Terms without a reminder
                        // get no DATA_PRZYPOMNIENIA key.
                        if (reader.Read() && !reader.IsDBNull(reader.GetOrdinal("DATA_PRZYPOMNIENIA")))
                        {
                            DateTime dataPrzypomnienia = (DateTime)reader["DATA_PRZYPOMNIENIA"];
                            DateTime dataDoTerminu = (DateTime)reader["DATA_DO"];
                            parametry.Add("DATA_PRZYPOMNIENIA", DateTime.Parse(dataOd).Add(dataPrzypomnienia.Subtract(dataDoTerminu)).ToString(BOKonfiguracja.MaskaDatyICzasu()));
                        }

                        // Every row is written with wymusUpdate true and DateTime.Now. One failed
                        // row stops the loop and leads to rollback.
                        ret = insert(cp, DAL.TableId.TERMINY_TABLE_ID, "terminy", new SzybkiModyfikatorKalendarza(), true, DateTime.Now, parametry);

                        if (!(bool)ret.Rows[0]["UDALO_SIE"])
                        {
                            poprawnie = false;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    poprawnie = false;
                    throw;
                }


                ret.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                int reponse = (int)ret.Rows[0]["ID"];

                // After the loop, id holds the last processed term. The colour uses the database
                // CURRENT_TIMESTAMP with the same rule as GetTerminy: szary if performed, czarny
                // if the start has not passed, else czerwony.
                cp.CommandText = "select t.DATA_WYKONANIA, t.DATA_OD, CURRENT_TIMESTAMP as TERAZ from terminy t where t.id = @idTerminu";
                cp.ClearParameters();
                cp.AddParameter("@idTerminu", id);

                reader = cp.ExecuteReader();
                string s = null;
                while (reader.Read())
                {
                    s = !reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? BOColor.szary : reader.GetDateTime(reader.GetOrdinal("DATA_OD")).CompareTo(reader.GetDateTime(reader.GetOrdinal("TERAZ"))) >= 0 ? BOColor.czarny : BOColor.czerwony;
                }

                ret.Rows[0]["KOLOR_CZCIONKI"] = s;
                if (poprawnie == true)
                {
                    cp.EndTransaction();
                    // Only the term passed in triggers a change event, and only when its stored
                    // start or end differed from the requested values.
                    if(dmsAdapter != null && user.AreAlertsEnabled)
                    {
                        if (staraDataOd != danaStaraDataOd || staraDataDo != danaStaraDataDo)
                            dmsAdapter.DispatchEventChangedEvent(podstawowyTermin);
                    }
                }
                else
                    cp.RollBackTransaction();
            }
            return ret;
        }
        #region oznaczJakoWykonany
        /// <summary>
        /// Marks a term as performed at the database's current timestamp. It throws BOException
        /// when the update affects anything other than exactly one row, for example when the ID is
        /// unknown.
        /// </summary>
        public void oznaczJakoWykonany(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "UPDATE TERMINY SET DATA_WYKONANIA=current_timestamp WHERE ID=@ID";
                cp.ClearParameters();
                cp.AddParameter("@id", id);
                if (cp.ExecuteNonQuery() != 1)
                {
                    throw new BOException("40028");
                }
            }
        }
        #endregion

        #region GetUsatwienieSzukaja
        /// <summary>
        /// Returns the client XML of saved calendar search filters. A null from
        /// getUstawieniaSzukaja("kal") is passed through. An empty string means nothing is saved,
        /// so defaults are built from the employee's PRACOWNICY columns. In both cases
        /// XmlFilterReader maps stored property names to client field names and types.
        /// </summary>
        public string GetUstawienieSzukaja()
        {
            string xml = getUstawieniaSzukaja("kal");

            if (xml == null)
                return null;

            if (xml.Equals(String.Empty))
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    cp.CommandText = "select sz_terminy_wykonawca, sz_terminy_wyk from PRACOWNICY where symbol=@symbol";
                    // The login is trimmed and cut to at most 5 characters before it is matched
                    // against the symbol. Example: "abcdefg" becomes "abcde", while "abc" stays as
                    // it is.
                    cp.AddParameter("@symbol", user.Login.Trim().Substring(0,Math.Min(5,user.Login.Trim().Length)));
                    DbDataReader reader = cp.ExecuteReader();
                    bool jestPracownik = reader.Read();

                    // With no employee row, or a NULL column, the defaults are an empty performer
                    // and 0.
                    string wykonawca = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_terminy_wykonawca")) ? "" : (string)reader["sz_terminy_wykonawca"];
                    int wykonaneTer = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_terminy_wyk")) ? 0 : (int)reader["sz_terminy_wyk"];

                    XDocument doc = new XDocument();

                    // The default XML takes the shape classes/class/properties, with one property
                    // element per setting carrying name and type attributes and the value as text.
                    doc.Add(
                        new XElement("classes",
                            new XElement("class",
                                new XElement("properties",
                                    new XElement("property",
                                        new XAttribute("name", "OsobaWykTer"),
                                        new XAttribute("type", "String"),
                                        wykonawca),
                                     new XElement("property",
                                        new XAttribute("name", "WykonaneTer"),
                                        new XAttribute("type", "Integer"),
                                        wykonaneTer)))));
                    xml = doc.ToString();
                }
            }

            XmlFilterReader xmlFilterReader = new XmlFilterReader(xml);
            // Each SetField pairs a stored property name with a client field name and type. For
            // example, OsobaWykTer is reported as WYKONAWCA with type String.
            xmlFilterReader.SetField("WykonaneTer", "POZYCJE", "Integer");
            xmlFilterReader.SetField("OsobaWykTer", "WYKONAWCA", "String");
            xmlFilterReader.SetField("GrupaTer", "GRUPA", "String");
            xmlFilterReader.SetField("OsobaWprowTer", "WPROWADZAJACY", "String");
            xmlFilterReader.SetField("DataOdTer", "DATA_OD", "DateTime");
            xmlFilterReader.SetField("DataDoTer", "DATA_DO", "DateTime");
            xmlFilterReader.SetField("DataWykOdTer", "DATA_WYKONANIA_OD", "DateTime");
            xmlFilterReader.SetField("DataWykDoTer", "DATA_WYKONANIA_DO", "DateTime");
            xmlFilterReader.SetField("KategoriaTer", "KATEGORIA", "String");
            xmlFilterReader.SetField("OpisTer", "OPIS", "String");
            xmlFilterReader.SetField("WidokTer", "WIDOK_TER", "Integer");
            return xmlFilterReader.GetClientXml();
        }
        #endregion

        /// <summary>
        /// Hides the base Delete and adds a cyklicznie flag. When the flag is set, every term that
        /// shares a series with a given ID is added. The given IDs are then appended, duplicates
        /// removed, and base.Delete does the work. Example: IDs {5}, where 5 belongs to a series of
        /// 5, 6 and 7, give {5, 6, 7}.
        /// </summary>
        new public DataTable Delete(String nazwaTabeli, int[] id, BOUser user, czyIstnieje f,bool cyklicznie)
        {
            List<int> idTerminow = new List<int>();
            if (cyklicznie)
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    foreach (int idTerminu in id)
                    {
                        cp.ClearParameters();
                        // The inner SELECT must return one row for the given ID. Comparing against
                        // a NULL cycle ID matches no rows, so a term outside any series adds
                        // nothing here.
                        cp.CommandText = "select id, cykl_id from terminy where cykl_id = (select cykl_id from terminy where id = @id)";
                        cp.AddParameter("@id",idTerminu);
                        DbDataReader reader = cp.ExecuteReader();

                        while (reader.Read())
                        {
                            if (!reader.IsDBNull(reader.GetOrdinal("cykl_id")))
                                idTerminow.Add((int)reader["id"]);
                        }

                        if (!reader.IsClosed) reader.Close();
                    }
                }
            }
            idTerminow.AddRange(id);
            return base.Delete(nazwaTabeli, idTerminow.Distinct().ToArray(), user, f);
        }

        /// <summary>
        /// Lists every active employee, with selected 1 when linked as a reminder person of the
        /// term and 0 otherwise, ordered by symbol. The term condition sits in the join, not in
        /// WHERE, so unlinked employees still appear with NULL link columns. In WHERE, that
        /// condition would drop them.
        /// </summary>
        public DataTable GetPrzypominaczOsoby(int idTerminu)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = @"select p.symbol, p.imie, p.nazwisko, case when po.symbol is not null then 1 else 0 end selected
                    from TERMINY_PRZYPOMINACZ_OSOBY po
                    right join pracownicy p on p.symbol = po.symbol and po.id_terminy = @idTerminu
                    where p.AKTYWNY=1 order by p.SYMBOL";
               	
                cp.AddParameter("@idTerminu", idTerminu);

                return cp.ExecuteReader().ToDataTable("Kalendarz.PrzypominaczOsoby");
            }
        }

        #region UpdateZadanTerminu

        /// <summary>
        /// Replaces all task links of the term. Everything is deleted, then one row per ID is
        /// inserted with an ID from GEN_TERMINY_ZADANIA. An empty list clears the links, and a
        /// repeated ID gives repeated rows. Runs on Insert's transaction.
        /// </summary>
        private void UpdateZadanTerminu(ConnectionProvider cp, int idTerminu, List<int> idDolaczonychZadan)
        {
            cp.CommandText = "delete from terminy_zadania where id_terminy = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idTerminu);
            cp.ExecuteNonQuery();

            foreach (int idZadania in idDolaczonychZadan)
            {
                cp.CommandText = "insert into terminy_zadania(id,id_zadania,id_terminy) values(GEN_ID(GEN_TERMINY_ZADANIA, 1),@id_zadania,@id_terminu)";
                cp.ClearParameters();
                cp.AddParameter("@id_zadania", idZadania);
                cp.AddParameter("@id_terminu", idTerminu);
                cp.ExecuteNonQuery();
            }
        }
        #endregion

        /// <summary>
        /// Same delete-then-insert scheme for cost links, with IDs from GEN_TERMINY_KOSZTY.
        /// </summary>
        private void UpdateKosztowTerminu(ConnectionProvider cp, int idTerminu, List<int> idDolaczonychKosztow)
        {
            cp.CommandText = "delete from terminy_koszty where id_terminy = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idTerminu);
            cp.ExecuteNonQuery();

            foreach (int idKosztu in idDolaczonychKosztow)
            {
                cp.CommandText = "insert into terminy_koszty(id,id_koszty,id_terminy) values(GEN_ID(GEN_TERMINY_KOSZTY, 1),@id_kosztu,@id_terminu)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", idKosztu);
                cp.AddParameter("@id_terminu", idTerminu);
                cp.ExecuteNonQuery();
            }
        }

        #region UpdateCzynnosciTerminu
        /// <summary>
        /// Applies a difference instead of delete-then-insert. Links to documents no longer in the
        /// list are deleted one by one, only documents not yet linked are inserted, and links that
        /// stay are left untouched. Example: stored {1, 2} and new {2, 3} delete 1 and insert 3.
        /// </summary>
        private void UpdateDokumentowTerminu(ConnectionProvider cp, int id, List<int> idDolaczonychDokumentow)
        {
            List<int> idDokumentowTerminu = new List<int>();

            cp.CommandText = "select dokument_id from DOKUMENTY_TERMINY_CZYNNOSCI where termin_id = @id";
            cp.AddParameter("@id", id);
            DbDataReader reader = cp.ExecuteReader();

            while (reader.Read())
            {
                idDokumentowTerminu.Add((int)reader["dokument_id"]);
            }

            List<int> idDoUsuniecia = idDokumentowTerminu.Where(x => !idDolaczonychDokumentow.Contains(x)).ToList();

            foreach (var idDokumentu in idDoUsuniecia)
            {
                cp.CommandText = "delete from DOKUMENTY_TERMINY_CZYNNOSCI where termin_id = @id and dokument_id = @idDokumentu";
                cp.ClearParameters();
                cp.AddParameter("@id", id);
                cp.AddParameter("@idDokumentu", idDokumentu);
                cp.ExecuteNonQuery();
            }

            foreach (int idDokumentu in idDolaczonychDokumentow)
            {
                if (!idDokumentowTerminu.Contains(idDokumentu))
                {
                    cp.CommandText = "INSERT INTO DOKUMENTY_TERMINY_CZYNNOSCI (ID, DOKUMENT_ID, TERMIN_ID) values (GEN_ID(GEN_DOK_CZY_TER,1), @idDokumentu, @idTerminu)";
                    cp.ClearParameters();
                    cp.AddParameter("@idTerminu", id);
                    cp.AddParameter("@idDokumentu", idDokumentu);
                    cp.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Delete-then-insert for activity links, with IDs from GEN_CZYNNOSCI_TERMINY_ID.
        /// </summary>
        private void UpdateCzynnosciTerminu(ConnectionProvider cp, int idTerminu, List<int> idDolaczonychCzynnosci)
        {
            cp.CommandText = "delete from czynnosci_terminy where id_terminy = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idTerminu);
            cp.ExecuteNonQuery();

            foreach (int idCzynnosci in idDolaczonychCzynnosci)
            {
                cp.CommandText = "insert into czynnosci_terminy(id,id_czynnosci,id_terminy) values(GEN_ID(GEN_CZYNNOSCI_TERMINY_ID, 1), @id_czynnosci, @id_terminu)";
                cp.ClearParameters();
                cp.AddParameter("@id_terminu", idTerminu);
                cp.AddParameter("@id_czynnosci", idCzynnosci);
                cp.ExecuteNonQuery();
            }
        }
        #endregion

        #region GetZadania
        /// <summary>
        /// Returns the tasks linked to a term, with dates as date-only strings in MaskaDaty.
        /// Clients see every linked task. Staff are limited by prawa_zadania and by PrZadGrupy.
        /// Value 1 matches a performer, ordering person or entering person in the login's groups,
        /// and 2 matches the login itself.
        /// </summary>
        public DataTable GetZadania(int idTerminu)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DataTable zadania;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
									join terminy_zadania tz on z.id = tz.id_zadania where tz.id_terminy = @idTerminu";
                }
                else
                {
                    string filtrOsWpr = "";
                    if (user.PrZadGrupy == 1)
                        filtrOsWpr = @"
                             and (z.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_ZLECAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrZadGrupy == 2)
                        filtrOsWpr = " and (z.OS_WYKONUJACA = @login or z.OS_ZLECAJACA = @login or z.OS_WPROWADZAJACA = @login) ";

                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
									join prawa_zadania(1, @login) pr on z.id = pr.id_zadania
									join terminy_zadania tz on z.id = tz.id_zadania where tz.id_terminy = @idTerminu " + filtrOsWpr;
                }

                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idTerminu", idTerminu);
                zadania = cp.GetDataTable("Kalendarz.GetZadania");

                zadania.Columns.Add("DATA_DO", typeof(string));
                zadania.Columns.Add("DATA_OD", typeof(string));
                zadania.Columns.Add("DATA_WYKONANIA", typeof(string));

                // The _DT columns are converted and then removed. DATA_DO_DT is cast without a
                // NULL check, so every linked task needs a DATA_DO, while DATA_OD and
                // DATA_WYKONANIA may be empty.
                for (int i = 0; i < zadania.Rows.Count; i++)
                {
                    DataRow drow = zadania.Rows[i];
                    drow.BeginEdit();

                    drow["DATA_WYKONANIA"] = drow.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)drow["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    drow["DATA_DO"] = ((DateTime)drow["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    drow["DATA_OD"] = drow.IsNull("DATA_OD_DT") ? "" : ((DateTime)drow["DATA_OD_DT"]).ToString(BOKonfiguracja.MaskaDaty());

                    drow.EndEdit();
                }

                zadania.Columns.Remove("DATA_WYKONANIA_DT");
                zadania.Columns.Remove("DATA_DO_DT");
                zadania.Columns.Remove("DATA_OD_DT");
                // AcceptChanges leaves the rows Unchanged after the edits.
                zadania.AcceptChanges();

                return zadania;
            }
        }
        #endregion

        #region GetCzynnosci
        public DataTable GetCzynnosci(int idTerminu)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DataTable czynnosci;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"SELECT c.ID, OPIS_WYKONANIA, CZAS, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from czynnosci c
									join czynnosci_terminy ct on c.id = ct.id_czynnosci where ct.id_terminy = @idTerminu";
                }
                else
                {
                    string filtrOsWpr = "";
                    if (user.PrCzynGrupy == 1)
                        filtrOsWpr = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login)))";
                    else if (user.PrCzynGrupy == 2)
                        filtrOsWpr = " and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login)";

                    cp.CommandText = @"SELECT c.ID, OPIS_WYKONANIA, CZAS, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from czynnosci c
									join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci
									join czynnosci_terminy ct on c.id = ct.id_czynnosci where ct.id_terminy = @idTerminu " + filtrOsWpr;
                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idTerminu", idTerminu);

                czynnosci = cp.GetDataTable("Kalendarz.GetCzynnosci", new string[] { "JEST_CYKL" });
                czynnosci.Columns.Add("DATA_WYKONANIA", typeof(string));

                for (int i = 0; i < czynnosci.Rows.Count; i++)
                {
                    DataRow drow = czynnosci.Rows[i];
                    drow.BeginEdit();

                    drow["DATA_WYKONANIA"] = drow.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)drow["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());

                    drow.EndEdit();
                }

                czynnosci.Columns.Remove("DATA_WYKONANIA_DT");
                czynnosci.AcceptChanges();

                return czynnosci;
            }
        }
        #endregion

        #region GetKoszty
        /// <summary>
        /// Returns the costs linked to a term, in a hand-built schema. Clients see all linked
        /// costs, or only those with www_udost = 1 when UdostepnijSzczegolyFirmom is set. Staff go
        /// through prawa_koszty and PrKosGrupy on OSOBA_WPR. The join to rodzaje_kosztow also drops
        /// costs whose type name has no match.
        /// </summary>
        public DataTable GetKoszty(int idTerminu)
        {            
            DataTable koszty;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DbDataReader reader;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR 
							from koszty k 
								join terminy_koszty tk on k.id = tk.id_koszty
								join rodzaje_kosztow rk on tk.ID_TERMINY = @idTerminu and k.rodzaj = rk.nazwa ";
                    if (user.UdostepnijSzczegolyFirmom)
                    {
                        cp.CommandText += " and k.www_udost = 1 ";
                    }
                }
                else
                {
                    string filterOsoba = "";
                    if (user.PrKosGrupy == 1)
                        filterOsoba = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrKosGrupy == 2)
                        filterOsoba = " and (k.OSOBA_WPR = @login) ";

                    cp.CommandText = @"select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR 
						from koszty k join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu 
								join terminy_koszty tk on k.id = tk.id_koszty
								join rodzaje_kosztow rk on tk.ID_TERMINY = @idTerminu and k.rodzaj = rk.nazwa " + filterOsoba;

                    cp.AddParameter("@login", user.Login);
                }



                cp.AddParameter("@idTerminu", idTerminu);
                reader = cp.ExecuteReader();

                koszty = new DataTable("Kalendarz.GetKoszty");
                koszty.Columns.Add("ID", typeof(int));
                koszty.Columns.Add("OPIS", typeof(string));
                koszty.Columns.Add("DATA", typeof(string));
                koszty.Columns.Add("KWOTA", typeof(double));
                koszty.Columns.Add("WALUTA", typeof(string));
                koszty.Columns.Add("WARTOSC", typeof(double));
                koszty.Columns.Add("VAT", typeof(int));
                koszty.Columns.Add("KWOTA_PODATEK", typeof(double));
                koszty.Columns.Add("WARTOSC_BR", typeof(double));
                koszty.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                koszty.Columns.Add("KOLOR", typeof(int));


                while (reader.Read())
                {
                    DataRow drow = koszty.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    drow["OPIS"] = reader.GetString(reader.GetOrdinal("OPIS"));
                    drow["DATA"] = reader.GetDateTime(reader.GetOrdinal("DATA")).ToString(maskaDaty);
                    drow["KWOTA"] = reader.GetDouble(reader.GetOrdinal("KWOTA"));
                    drow["WALUTA"] = reader.GetString(reader.GetOrdinal("WALUTA"));
                    // Font colour is szary when the cost has an ID_KPIR, and czarny otherwise.
                    drow["KOLOR_CZCIONKI"] = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) ? BOColor.czarny : BOColor.szary;
                    drow["KOLOR"] = reader.GetInt32(reader.GetOrdinal("KOLOR"));
                    drow["WARTOSC"] = reader.GetDouble(reader.GetOrdinal("WARTOSC"));
                    drow["VAT"] = reader.GetInt32(reader.GetOrdinal("VAT"));
                    drow["KWOTA_PODATEK"] = reader.GetDouble(reader.GetOrdinal("KWOTA_PODATEK"));
                    drow["WARTOSC_BR"] = reader.GetDouble(reader.GetOrdinal("WARTOSC_BR"));
                    drow.EndEdit();

                    koszty.Rows.Add(drow);
                }
            }

            return koszty;
        }
        #endregion

        /// <summary>
        /// Cuts GetDaneSzczegolowe down to seven columns under a table name the caller chooses, so
        /// an unknown term raises the same exception. DATA_OD and DATA_DO are date-only strings
        /// there, since the time lives in the omitted GODZINA columns, and JEST_CYKL is 0 or 1.
        /// </summary>
        public DataTable GetSimpleData(int idTerminu, string resultTableName)
        {
            return GetDaneSzczegolowe(idTerminu).AsEnumerable().
                Select(p => new
                {
                    ID = p.Field<int>("ID"),
                    JEST_CYKL = p.Field<int>("JEST_CYKL"),
                    OPIS = p.Field<string>("OPIS"),
                    DATA_OD = p.Field<string>("DATA_OD"),
                    DATA_DO = p.Field<string>("DATA_DO"),
                    OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                    DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA")
                }).ToDataTable(resultTableName);
        }
    }
}
