/*
 * Serves task records to the web-service layer: lists, one task's details, its linked documents,
 * deadlines, activities and costs, a fixed field-configuration table and saved search settings,
 * plus saving a task and marking it done. Most reads open their own connection with
 * CreateConnectionProvider and branch on user.JestKlientem. Client users get plain joins by case
 * or task id. Other users are joined through a prawa_* rights procedure called with their login,
 * and may be narrowed further by a group filter: mode 1 keeps rows whose people share a group with
 * the login, mode 2 keeps rows where the login itself is one of those people. Insert runs as one
 * transaction: optional change detection, the shared base insert, a rewrite of the task's rights
 * and a replacement of four link tables. It commits before it sends any DMS event. Dates are read
 * as DateTime and returned as strings in configured masks.
 */
using BO;
using DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using WSModule.Adapters;
using WSModule.Extenders;
using WSModule.ListGenerators;
using WSModule.InsertModifiers;

namespace WSModule
{
    /// <summary>
    /// Builds on WSBase and uses its user, connectionString, mask fields, rights lookup, insert and
    /// GetListaBase members. Each public method works on its own connection, except the private
    /// helpers, which take the caller's cp so their statements join the caller's transaction.
    /// </summary>
    public class WSZadania : WSBase
    {
        /// <summary>
        /// May be null. Every event dispatch below checks for null first, so a null adapter means
        /// no DMS events are sent, and in Insert it also turns off change detection.
        /// </summary>
        private readonly DmsAdapter _dmsAdapter;

        /// <summary>
        /// The first four arguments go unchanged to WSBase; only the adapter is kept here.
        /// </summary>
        public WSZadania( string connectionString, BO.BOUser user, string prawo, WSDokumentyDms dokumentyDms,
                         DmsAdapter dmsAdapter)
            : base( connectionString, user, prawo, dokumentyDms )
        {
            _dmsAdapter = dmsAdapter;
        }

        /// <summary>
        /// Client users can never edit. For anyone else the result is true only when getPrawo,
        /// given the admin and plain task-rights values, the "zadania" table and this id, returns
        /// exactly the Edycja level; any other level gives false. It runs on the caller's
        /// connection, so it must be called while cp is open.
        /// </summary>
        public bool czyEdycjaZadania( BO.BOUser user, int idZadania, DAL.ConnectionProvider cp )
        {
            if (user.JestKlientem)
                return false;

            if (getPrawo(user, user.PrZadaniaAdmin, user.PrZadania, "zadania", idZadania, cp) == (int)BOUser.Prawo.Edycja)
                return true;
            else
                return false;
        }

        public DataTable GetZadania( int id )
        {
            DataTable res;
            using (var cp = CreateConnectionProvider())
            {
                // Clears parameters left over on the provider so that only the ones added below
                // are sent with this command.
                cp.ClearParameters();
                System.Data.Common.DbDataReader dr;

                if (user.JestKlientem)
                {
                    // Client branch: the case filter sits in the join condition, no rights
                    // procedure is used and @login is never bound. The inner join with
                    // kategorie_czynnosci drops any task whose category has no matching name
                    // there.
                    cp.CommandText = "select z.ID, z.OPIS, z.DATA_OD, z.DATA_DO, z.CZAS, z.DATA_WYKONANIA, z.OS_WYKONUJACA, z.OS_ZLECAJACA, z.STATUS, z.PRIORYTET, kc.KOLOR " +
                                           "from zadania z join kategorie_czynnosci kc on z.id_sprawy = @idSprawy and z.kategoria = kc.nazwa ";
                }
                else
                {
                    // An empty filter is kept when PrZadGrupy is neither 1 nor 2, so only the
                    // rights join limits the rows.
                    string filtrGrupy = "";

                    if (user.PrZadGrupy == 1)
                    {
                        // Mode 1: a task matches when the executing, ordering or entering person
                        // belongs to any group the login belongs to. All three subqueries reuse
                        // the single @login parameter.
                        filtrGrupy = @"
                             and (z.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_ZLECAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }

                    else if (user.PrZadGrupy == 2)
                    {
                        // Mode 2: only tasks where the login itself is the executing, ordering or
                        // entering person.
                        filtrGrupy = @" and (z.OS_WYKONUJACA = @login or z.OS_ZLECAJACA = @login or z.OS_WPROWADZAJACA = @login) ";
                    }

                    // prawa_zadania(1, @login) yields the task ids visible to the login, and the
                    // inner join keeps only those. The group filter starts with "and", so it is
                    // appended to the last join condition.
                    cp.CommandText = "select z.ID, z.OPIS, z.DATA_OD, z.DATA_DO, z.CZAS, z.DATA_WYKONANIA, z.OS_WYKONUJACA, z.OS_ZLECAJACA, z.STATUS, z.PRIORYTET, kc.KOLOR " +
                                                "from (zadania z join prawa_zadania(1, @login) pr on z.id = pr.id_zadania and z.id_sprawy = @idSprawy) join kategorie_czynnosci kc on z.kategoria = kc.nazwa " +
                                                filtrGrupy;
                   
                   // @login is bound only in this branch, because only this SQL text refers to it.
                   cp.AddParameter( "@login", user.Login );
                }

                cp.AddParameter( "@idSprawy", id );

                res = new DataTable( "Zadania.GetZadania" );

                res.Columns.Add("ID", typeof(int));
                res.Columns.Add("OPIS", typeof(string));
                // The three date columns are strings so the configured mask is applied here, on
                // the server, and an empty string can stand for a missing date.
                res.Columns.Add("DATA_OD", typeof(string));
                res.Columns.Add("DATA_DO", typeof(string));
                res.Columns.Add("DATA_WYKONANIA", typeof(string));
                res.Columns.Add("CZAS", typeof(double));
                res.Columns.Add("OS_WYKONUJACA", typeof(string));
                res.Columns.Add("OS_ZLECAJACA", typeof(string));
                res.Columns.Add("KOLOR", typeof(int));
                res.Columns.Add("STATUS", typeof(int));
                res.Columns.Add("PRIORYTET", typeof(int));

                dr = cp.ExecuteReader();
                while (dr.Read())
                {
                    // DATA_OD and DATA_WYKONANIA may be null and become empty strings below.
                    // DATA_DO is read without a null check, so every task of the case must have it
                    // set or GetDateTime throws.
                    DateTime? dataOd = (dr.IsDBNull(dr.GetOrdinal("DATA_OD"))) ? null : (DateTime?)dr.GetDateTime(dr.GetOrdinal("DATA_OD"));
                    DateTime dataDo = dr.GetDateTime(dr.GetOrdinal("DATA_DO"));
                    DateTime? dataWykonania = (dr.IsDBNull(dr.GetOrdinal("DATA_WYKONANIA"))) ? null : (DateTime?)dr.GetDateTime(dr.GetOrdinal("DATA_WYKONANIA"));
                    DataRow row = res.NewRow();
                    row.BeginEdit();
                    row["ID"] = dr.GetInt32(dr.GetOrdinal("ID"));
                    row["OPIS"] = dr.GetString(dr.GetOrdinal("OPIS"));
                    // maskaDatyICzasu is the base class's date-and-time mask, so these three
                    // columns carry a time part, unlike GetDaneSzczegolowe, which uses the
                    // date-only mask.
                    row["DATA_OD"] = dataOd.HasValue ? dataOd.Value.ToString(maskaDatyICzasu) : "";
                    row["DATA_DO"] = dataDo.ToString(maskaDatyICzasu);
                    row["DATA_WYKONANIA"] = dataWykonania.HasValue ? dataWykonania.Value.ToString(maskaDatyICzasu) : "";
                    // A null CZAS is returned as 0 instead of DBNull.
                    row["CZAS"] = dr.IsDBNull(dr.GetOrdinal("CZAS")) ? 0 : dr.GetDouble(dr.GetOrdinal("CZAS"));
                    row["OS_WYKONUJACA"] = dr.GetString(dr.GetOrdinal("OS_WYKONUJACA"));
                    row["OS_ZLECAJACA"] = dr.GetString(dr.GetOrdinal("OS_ZLECAJACA"));
                    row["KOLOR"] = dr.GetString(dr.GetOrdinal("KOLOR"));
                    row["STATUS"] = dr.GetInt32(dr.GetOrdinal("STATUS"));
                    row["PRIORYTET"] = dr.GetInt32(dr.GetOrdinal("PRIORYTET"));
                    row.EndEdit();

                    res.Rows.Add( row );
                }
            }
            // Marks every added row as unchanged, so the returned table carries no pending row
            // states.
            res.AcceptChanges();
            return res;
        }

        /// <summary>
        /// Translates the client's sort name into a qualified SQL column, packs all filter values
        /// into a GeneratorListyZadan and leaves paging, sorting and the firm and case trees to
        /// GetListaBase.
        /// </summary>
        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie,
           string poleSortowania, bool rosnaco, int pozycje, string wykonawca, string grupa, string zlecajacy,
           string wprowadzajacy, string termin_od, string termin_do, string rozpoczecie_od, string rozpoczecie_do,
           string wykonanie_od, string wykonanie_do, string kategoria, string opis, int status, int priorytet,
           WSBase.PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie)
        {
            // Every filter value goes into the generator's constructor; the generator, not this
            // method, turns them into the list query.
            var generatorListyZadan = new GeneratorListyZadan( connectionString, user, pozycje, wykonawca, grupa, wprowadzajacy, zlecajacy,
                                                  termin_od, termin_do, rozpoczecie_od, rozpoczecie_do, wykonanie_od, wykonanie_do,
                                                  kategoria, opis, status, priorytet );

            // Stays null for any sort name not handled below, for example "KATEGORIA", and
            // GetListaBase then receives null as the sort column.
            String poleDoSortowania = null;

            switch ( poleSortowania )
            {
                // Firm and case names are sorted through the f and s aliases, which this file
                // never defines; they have to exist in the generator's query.
                case "NAZWA_FIRMY":
                    poleDoSortowania = "f.NAZWA";
                    break;

                case "NAZWA_SPRAWY":
                    poleDoSortowania = "s.NAZWA";
                    break;
            }

            // Only these fixed task column names are prefixed with the c alias and placed in the
            // SQL, e.g. "DATA_DO" becomes "c.DATA_DO". Any other string from the client never
            // reaches the ORDER BY text.
            if (new[] {"ID", "DATA_OD", "DATA_DO", "DATA_WYKONANIA", "OS_WYKONUJACA", "OS_WPROWADZAJACA", "OS_ZLECAJACA", "OPIS", "OPIS_WYKONANIA", "UWAGI", "STATUS", "PRIORYTET"}
                .Contains(poleSortowania))
            {
                poleDoSortowania = "c." + poleSortowania;
            }

            // Evaluated before pierwszeWejscie can be forced to true below, so the tree-refresh
            // decision uses the flag exactly as the client sent it.
            bool refreshEntitiesTree = this.CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, TableId.ZADANIA_TABLE_ID);


            // When a later call finds, through the base check, that task data changed since the
            // previous listing, it is treated as a first entry.
            if ((!pierwszeWejscie) && (wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, TableId.ZADANIA_TABLE_ID)))
            {
                pierwszeWejscie = true;
            }



            return GetListaBase(id, nrStrony, iloscNaStronie, poleDoSortowania, rosnaco, listaFirm, listaSpraw,
                                         generatorListyZadan, poprzedniaGetLista, pierwszeWejscie, refreshEntitiesTree);
        }

        /// <summary>
        /// Returns true when the task has no group-rights rows and no person-rights rows other than
        /// those of CURRENT_USER. A task with no rights rows at all is also reported as private.
        /// CURRENT_USER is the database session user, not user.Login.
        /// </summary>
        bool IsPrivete(ConnectionProvider cp, int zadanieId)
        {
            cp.ClearParameters();
            cp.CommandText = "select count(ID_ZADANIA) as CNT from prawa_zadania_gr where ID_ZADANIA = @idZadania";
            cp.AddParameter( "@idZadania", zadanieId );
            var recordsWithGr = (int)cp.ExecuteScalar();

            cp.ClearParameters();
            // Rows belonging to the current database user are left out, so the single row
            // UpdatePrivate writes for a private task still counts as private.
            cp.CommandText = "select count(ID_ZADANIA) as CNT from prawa_zadania_os where ID_ZADANIA = @idZadania and OSOBA <> CURRENT_USER";
            cp.AddParameter( "@idZadania", zadanieId );
            var recordsWithOs = (int)cp.ExecuteScalar();

            //czy z prawami jest tylko jeden rekord, przynalezacy do aktualnego uzytkownika
            if ( recordsWithGr == 0 && recordsWithOs == 0 ) 
                return true;
            else
                return false;
        }

        /// <summary>
        /// Rebuilds all rights of one task from scratch on the caller's connection, so within
        /// Insert it is part of the same transaction. It deletes group and person rights, stores
        /// the flag, then either grants only CURRENT_USER or copies the parent case's rights and
        /// adds CURRENT_USER.
        /// </summary>
        void UpdatePrivate(ConnectionProvider cp, bool privateValue, int zadanieId)
        {
            // kasowanie praw
            cp.ClearParameters();
            // Both rights tables are emptied first, so running this again on the same task gives
            // the same rows instead of piling up copies.
            cp.CommandText = "delete from prawa_ZADANIA_gr where ID_ZADANIA = @zadanieId";
            cp.AddParameter( "@zadanieId", zadanieId );
            cp.ExecuteNonQuery();

            cp.ClearParameters();
            cp.CommandText = "delete from prawa_ZADANIA_os where ID_ZADANIA = @zadanieId";
            cp.AddParameter( "@zadanieId", zadanieId );
            cp.ExecuteNonQuery();
           
            // wstawianie flagi prywatny do zadania 
            cp.ClearParameters();
            cp.CommandText = "update ZADANIA set prywatny = @prywatny where ID = @id";
            // The flag is sent as the string "1" or "0".
            cp.AddParameter( "@prywatny", privateValue ? "1" : "0" );
            cp.AddParameter( "@id", zadanieId );
            cp.ExecuteNonQuery();

            // kopiowanie praw w wypadku zmiany prywatny z 1 na 0
            cp.ClearParameters();

            if (privateValue)
            {
                // Private: one person-rights row for CURRENT_USER with PRAWO 2, which is exactly
                // the state IsPrivete reports as private.
                cp.CommandText = "insert into prawa_ZADANIA_os (ID_ZADANIA, OSOBA, PRAWO) values (@zadanieId, CURRENT_USER, 2)";
                cp.AddParameter("@zadanieId", zadanieId);
                cp.ExecuteNonQuery();
            }

            else
            {
                // Public: the task's case is looked up so its rights can be copied. ExecuteScalar
                // returns ID_SPRAWY of the single matching row.
                cp.CommandText = "select t.ID_SPRAWY from ZADANIA t where t.ID = @zadanieId";
                cp.AddParameter( "@zadanieId", zadanieId );
                cp.ExecuteNonQuery();
                int idSprawy = (Int32)cp.ExecuteScalar();

                cp.ClearParameters();
                // Every group right of the case is copied to the task with the same PRAWO value.
                cp.CommandText = "insert into prawa_ZADANIA_gr (ID_ZADANIA, GRUPA, PRAWO) select @zadanieId, x.grupa, x.prawo from prawa_sprawy_gr x where x.id_sprawy=@idSprawy";
                cp.AddParameter( "@zadanieId", zadanieId );
                cp.AddParameter( "@idSprawy", idSprawy );
                cp.ExecuteNonQuery();

                cp.ClearParameters();
                // Person rights of the case are copied except CURRENT_USER's, so the next insert,
                // which adds CURRENT_USER with PRAWO 2, does not create a second row for that
                // user.
                cp.CommandText = "insert into prawa_ZADANIA_os (ID_ZADANIA,OSOBA,PRAWO) select @zadanieId, x.osoba, x.prawo from prawa_sprawy_os x WHERE x.osoba<>CURRENT_USER and x.id_sprawy=@idSprawy";
                cp.AddParameter( "@zadanieId", zadanieId );
                cp.AddParameter( "@idSprawy", idSprawy );
                cp.ExecuteNonQuery();

                cp.ClearParameters();
                // RDB$DATABASE is Firebird's one-row system table, so this INSERT ... SELECT adds
                // exactly one row.
                cp.CommandText = "insert into prawa_ZADANIA_os (ID_ZADANIA,OSOBA,PRAWO) SELECT @zadanieId, CURRENT_USER, 2 FROM RDB$DATABASE";
                cp.AddParameter( "@zadanieId", zadanieId );
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads a single task row and then adds columns computed in memory: firm id, editability,
        /// the entering person's login and name, formatted dates and the privacy flag. If no task
        /// has this id, it throws a BOException carrying a message code.
        /// </summary>
        public DataTable GetDaneSzczegolowe( int ID )
        {
            bool czyEdytowalny;
            int idFirmy = 0;
            bool priv;
            DataTable res;

            using (var cp = CreateConnectionProvider())
            {
                // The edit check runs first, on the same connection, before the main query sets up
                // its parameters.
                czyEdytowalny = czyEdycjaZadania(user, ID, cp);

                cp.AktulanyCzas(false);
                // The dates are aliased with a _DT suffix so that string columns with the plain
                // names can be added later; here the _DT columns stay in the result.
                cp.CommandText = "select distinct id, id_sprawy, os_wykonujaca, os_wprowadzajaca, os_zlecajaca, data_wykonania as data_wykonania_dt," +
                                      " data_wprowadzenia as data_wprowadzenia_dt, kategoria, data_od as data_od_dt, data_do as data_do_dt, opis, status, priorytet, nieprzypisany, " +
                                      "uwagi, czas from zadania where id = @id";
                cp.AddParameter( "@id", ID );
                cp.AddParameter( "@id_firmy", idFirmy );
                res = cp.GetDataTable( "Zadania.GetDaneSzczegolowe" );

                if (res.Rows.Count == 0)
                    throw new BOException("40029");

                // The task's case id is used to find its firm, while the connection is still open.
                int sprawaId = (int)res.Rows[0]["ID_SPRAWY"];
                idFirmy = cp.IdFirmyDlaSprawy(sprawaId);
                // Privacy is read from the rights tables in this same connection scope.
                priv = IsPrivete(cp, ID);
            }

            // From here on only row 0 of the in-memory table is changed; the connection is already
            // disposed.
            res.Columns.Add( "ID_FIRMY", typeof( int ) );
            res.Columns.Add( "CZY_EDYTOWALNY", typeof( bool ) );
            res.Columns.Add( "OS_WPROWADZAJACA_LOGIN", typeof( string ) );
            res.Columns.Add( "DATA_POBRANIA", typeof( string ) );
            res.Columns.Add( "DATA_WYKONANIA", typeof( string ) );
            res.Columns.Add( "DATA_WPROWADZENIA", typeof( string ) );
            res.Columns.Add( "DATA_OD", typeof( string ) );
            res.Columns.Add( "DATA_DO", typeof( string ) );
            res.Columns.Add( "PRYWATNY", typeof( bool ) );
            res.Rows[0]["ID_FIRMY"] = idFirmy;
            res.Rows[0]["CZY_EDYTOWALNY"] = czyEdytowalny;
            res.Rows[0]["DATA_POBRANIA"] = GetData( connectionString, true );
            // The raw login is copied before OS_WPROWADZAJACA is overwritten with
            // podajPracownika's result, so the caller receives both; swapping these two lines
            // would lose the login.
            res.Rows[0]["OS_WPROWADZAJACA_LOGIN"] = res.Rows[0]["OS_WPROWADZAJACA"];
            res.Rows[0]["OS_WPROWADZAJACA"] = podajPracownika((string)res.Rows[0]["OS_WPROWADZAJACA"]);
            // DATA_DO_DT is cast without a null check, so the task must have a DATA_DO.
            var dataDo = (DateTime)res.Rows[0]["DATA_DO_DT"];
            res.Rows[0]["DATA_OD"] = res.Rows[0]["DATA_OD_DT"] == DBNull.Value ? "" :
            ( (DateTime)res.Rows[0]["DATA_OD_DT"] ).ToString( maskaDaty );
            res.Rows[0]["DATA_DO"] = dataDo.ToString( maskaDaty );

            // Handles both nullable dates the same way through the _DT suffix: DBNull becomes "",
            // any other value is formatted with maskaDaty.
            foreach ( string nazwaKolumny in new[] { "DATA_WYKONANIA", "DATA_WPROWADZENIA" } )
            {
                if ( res.Rows[0][nazwaKolumny + "_DT"].Equals( DBNull.Value ) )
                {
                    res.Rows[0][nazwaKolumny] = "";
                } else 
                {
                res.Rows[0][nazwaKolumny] = ((DateTime)res.Rows[0][nazwaKolumny + "_DT"]).ToString(maskaDaty);
                }
            }

            res.Rows[0]["PRYWATNY"] = priv;

            return res;
        }

        /// <summary>
        /// Lists the cases of a firm that a task can be moved to, with DOMYSLNA marking the task's
        /// current case. For the unassigned firm it also puts an extra "Nieprzypisany" row at the
        /// top.
        /// </summary>
        public DataTable GetSprawy(int idZadania, int idFirmy)
        {
            bool sprawaDomyslneIstnieje;
            int idSprawyDomyslnej;
            DataTable sprawy;

            using (var cp = CreateConnectionProvider())
            {
                // Finds the task's own case, but only when that case belongs to idFirmy; at most
                // one row is expected.
                cp.CommandText = @"select s.ID, s.NAZWA, 1 as DOMYSLNA 
                                   from zadania t join sprawy s on t.id_sprawy = s.id 
                                   where t.id = @idZadania and s.id_firmy = @idFirmy";
                cp.ClearParameters();
                cp.AddParameter("@idFirmy", idFirmy);
                cp.AddParameter("@idZadania", idZadania);
                var dt = cp.ExecuteReader().ToDataTable();
                // Client users get only the result of this first query, run again, so they see at
                // most the task's current case.
                if (user.JestKlientem)
                {
                    return cp.ExecuteReader().ToDataTable();
                }

                // A row means the task's current case belongs to this firm, and its id becomes the
                // default.
                if (dt.Rows.Count > 0)
                {
                    sprawaDomyslneIstnieje = true;
                    idSprawyDomyslnej = (int)dt.Rows[0]["ID"];
                }
                else
                {
                    sprawaDomyslneIstnieje = false;
                    idSprawyDomyslnej = 0;
                }

                // Keeps the unfinished cases the login has rights to, plus the current case even
                // if it is finished, because s.id = @idSprawy matches any rights row. The
                // unassigned case is always left out, and distinct removes rows repeated by the
                // rights join.
                cp.CommandText = @"select distinct s.id, s.nazwa " +
                                 "from sprawy s join prawa_sprawy(1, @login) p on ((s.id = p.id_sprawy and s.zakonczona = 0) or s.id = @idSprawy) " +
                                        "and s.id <> @idNieprzypisanej " +
                                 "where s.id_firmy = @idFirmy";

                cp.AddParameter("@login", user.Login);
                // When no default case exists, 0 is bound here.
                cp.AddParameter("@idSprawy", idSprawyDomyslnej);
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                cp.AddParameter("@idFirmy", idFirmy);

                sprawy = cp.ExecuteReader().ToDataTable();

                sprawy.Columns.Add("DOMYSLNA", typeof(bool));

                for (var i = 0; i < sprawy.Rows.Count; i++)
                {
                    // Example: for a task in case 12, the row with ID 12 gets true and all others
                    // false. Without a default case every row gets false.
                    sprawy.Rows[i]["DOMYSLNA"] = sprawaDomyslneIstnieje && ((int)sprawy.Rows[i]["ID"] == idSprawyDomyslnej);
                }

            }

            // A new task (id 0) has no current case, so the first row returned is marked as
            // default instead.
            if (idZadania.Equals(0) && sprawy.Rows.Count > 0)
            {
                sprawy.Rows[0]["DOMYSLNA"] = true;
            }

            // The query above left out the unassigned case, so for the unassigned firm it is added
            // back by hand as row 0. It is marked default only when the task's current case is
            // that one.
            if (idFirmy == BOKonfiguracja.IdNieprzypisanejFirmy)
            {
                DataRow nieprzypisanaSprawa = sprawy.NewRow();
                nieprzypisanaSprawa["ID"] = GetIdSprawyNieprzypisanej();
                nieprzypisanaSprawa["NAZWA"] = "Nieprzypisany";
                nieprzypisanaSprawa["DOMYSLNA"] = (idSprawyDomyslnej == GetIdSprawyNieprzypisanej());

                sprawy.Rows.InsertAt(nieprzypisanaSprawa, 0);
            }

            return sprawy;
        }

        public DataTable GetZadaniaWybor( int idSprawy )
        {
            using ( var cp = CreateConnectionProvider() )
            {
                string filtrGrupy = "";

                if (user.PrZadGrupy == 1)
                {
                    filtrGrupy = @"
                             and (z.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_ZLECAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or z.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                }

                else if (user.PrZadGrupy == 2)
                {
                    filtrGrupy = @" and (z.OS_WYKONUJACA = @login or z.OS_ZLECAJACA = @login or z.OS_WPROWADZAJACA = @login) ";
                }

                // The group filter starts with "and" and follows the WHERE condition; ORDER BY
                // comes after it.
                cp.CommandText =
                    "select z.ID, z.CZAS, z.OPIS, z.DATA_DO as DATA_DO_DT, z.DATA_OD as DATA_OD_DT, z.DATA_WYKONANIA as DATA_WYKONANIA_DT, z.OS_ZLECAJACA, z.OS_WYKONUJACA " +
                        "from zadania z join prawa_zadania(1, @login) pr on z.id = pr.id_zadania where z.id_sprawy = @idSprawy " + filtrGrupy + " ORDER BY z.DATA_OD ";
                cp.ClearParameters();
                cp.AddParameter( "@idSprawy", idSprawy );
                cp.AddParameter( "@login", user.Login );
                var dt = cp.GetDataTable( "Zadania.GetZadaniaWybor" );
                dt.Columns.Add( "DATA_DO", typeof( string ) );
                dt.Columns.Add( "DATA_OD", typeof( string ) );
                dt.Columns.Add( "DATA_WYKONANIA", typeof( string ) );

                for ( int i = 0; i < dt.Rows.Count; i++ )
                {
                    DataRow dr = dt.Rows[i];
                    dr.BeginEdit();
                    // DATA_DO_DT is cast without a null check, while a null DATA_OD or
                    // DATA_WYKONANIA becomes "".
                    dr["DATA_DO"] = ( (DateTime)dr["DATA_DO_DT"] ).ToString( BO.BOKonfiguracja.MaskaDaty() );
                    dr["DATA_OD"] = dr.IsNull( "DATA_OD_DT" ) ? "" : ( (DateTime)dr["DATA_OD_DT"] ).ToString( BO.BOKonfiguracja.MaskaDaty() );
                    dr["DATA_WYKONANIA"] = dr.IsNull( "DATA_WYKONANIA_DT" ) ? "" : ( (DateTime)dr["DATA_WYKONANIA_DT"] ).ToString( BO.BOKonfiguracja.MaskaDaty() );
                    dr.EndEdit();
                }
                // The raw DateTime columns are removed, so callers see only the string columns
                // under the plain names.
                dt.Columns.Remove( "DATA_DO_DT" );
                dt.Columns.Remove( "DATA_OD_DT" );
                dt.Columns.Remove( "DATA_WYKONANIA_DT" );
                dt.AcceptChanges();
                return dt;
            }
        }

        /// <summary>
        /// Builds a fixed metadata table describing task fields, without any database access. For
        /// each field it gives the name, the .NET type name, the maximum length (-1 for non-text
        /// fields), whether it is required, a mask (empty everywhere) and whether it is sent
        /// (WYSYLAJ).
        /// </summary>
        public DataTable GetKonfiguracja()
        {
            DataTable dt = new DataTable
            {
                Columns = {
                    { "NAZWA", typeof(String) },
                    { "TYP", typeof(String) },
                    { "MAX_DLUGOSC", typeof(Int32) },
                    { "OBOWIAZKOWE", typeof(Boolean) },
                    { "MASKA", typeof(String) },
                    { "WYSYLAJ", typeof(Boolean) }
                }
            };

            // Each row is filled by position, and d[0] to d[5] follow the column order declared
            // above: NAZWA, TYP, MAX_DLUGOSC, OBOWIAZKOWE, MASKA, WYSYLAJ.
            DataRow d = null;

            d = dt.NewRow();
            d[0] = "ID";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "ID_SPRAWY";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "OPIS";
            d[1] = "System.String";
            d[2] = 500;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "UWAGI";
            d[1] = "System.String";
            d[2] = 250;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "OS_WYKONUJACA";
            d[1] = "System.String";
            // The person columns allow 5 characters; GetUstawienieSzukaja likewise cuts the login
            // to 5 characters when it looks up PRACOWNICY.symbol.
            d[2] = 5;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "OS_WPROWADZAJACA";
            d[1] = "System.String";
            d[2] = 5;
            d[3] = false;
            d[4] = "";
            // OS_WPROWADZAJACA is not sent; Insert fills it from user.Login when a task is added.
            d[5] = false;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "OS_ZLECAJACA";
            d[1] = "System.String";
            d[2] = 5;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "DATA_WPROWADZENIA";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "DATA_WYKONANIA";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "DATA_OD";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "DATA_DO";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "KATEGORIA";
            d[1] = "System.String";
            d[2] = 50;
            d[3] = true;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "DATA_PRZYPOMNIENIA";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "PRYWATNY";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "NIEPRZYPISANY";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "STATUS";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);


            d = dt.NewRow();
            d[0] = "LAST_MODIFICATION_TIME";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "LAST_SYNCHRONIZATION_TIME";
            d[1] = "System.DateTime";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);


            d = dt.NewRow();
            d[0] = "PRIORYTET";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "PRAWO";
            d[1] = "System.Int32";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "ID_FIRMY";
            // typeof(int).ToString() gives "System.Int32", the same format as the literal type
            // names used in the other rows.
            d[1] = typeof(int).ToString();
            d[2] = -1;
            d[3] = true;
            d[4] = "";
            // ID_FIRMY and CZY_EDYTOWALNY are not sent; GetDaneSzczegolowe computes both of them.
            d[5] = false;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "CZY_EDYTOWALNY";
            d[1] = typeof(int).ToString();
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = false;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "PRYWATNY";
            d[1] = typeof(bool).ToString();
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

            d = dt.NewRow();
            d[0] = "CZAS";
            d[1] = "System.Double";
            d[2] = -1;
            d[3] = false;
            d[4] = "";
            d[5] = true;
            dt.Rows.Add(d);

             dt.AcceptChanges();
            // The table name follows the same "Zadania.<method>" pattern as the other results.
            dt.TableName = "Zadania.GetKonfiguracja";
            return dt;
        }


        /// <summary>
        /// Adds or updates one task from string field values and replaces its links to activities,
        /// costs, deadlines and documents. It returns the table produced by the base insert, whose
        /// row 0 holds UDALO_SIE and ID.
        /// </summary>
        public DataTable Insert(bool wymusUpdate, DateTime data, Dictionary<string, string> dane, 
            List<int> idDolaczonychCzynnosci, List<int> idDolaczonychKosztow, List<int> idDolaczonychTerminow, List<int> idDolaczonychDokumentow)
        {
            // An ID of "0" means a new task. If the dictionary has no ID key, its indexer throws
            // KeyNotFoundException.
            bool dodawanie = ( dane["ID"] == "0" );
            DataTable dt = null;
            var zadajemyAlert = ModificationResult.NotModified;
            var modyfikator = new ModyfikatorZadan();

            if ( dodawanie )
            {
                // Dictionary.Add throws if the key already exists, so a caller adding a task must
                // not send OS_WPROWADZAJACA itself.
                dane.Add( "OS_WPROWADZAJACA", user.Login );
            }

            // PRYWATNY must be present. Only "1" makes the task private; "0", "" or any other
            // value makes it public.
            bool priv = dane["PRYWATNY"].ToLower() == "1";

            bool sukces = true;

            using ( var cp = CreateConnectionProvider() )
            {
                // Every statement up to EndTransaction, including the rights and link rewrites,
                // belongs to this one transaction.
                cp.BeginTransaction();

                try
                {
                    // Wszystkie operacje na bazie danych (w szczególności wstawianie częściowych danych do bazy) muszą mieć miejsce przed wywołaniem metody Dispatch*
                    // Mechanizm wysyłania alertów pobiera dane z bazy i je przetwarza, co wymaga komplentutch danych do interpretacji.

                    if (_dmsAdapter != null && user.AreAlertsEnabled)
                    {
                        // ToDictionary makes a separate copy, so modyfikuj can change values for
                        // the comparison without changing the dane that the insert below writes.
                        Dictionary<string, string> changeLog = dane.ToDictionary(x => x.Key, y => y.Value);
                        modyfikator.modyfikuj( cp, changeLog, dodawanie );
                        // The comparison runs before the insert, so the database still holds the
                        // old values it is compared against.
                        zadajemyAlert = checkIfShouldCreateUpdateAlert( cp, changeLog );
                    }
                    // The same modifier instance is also passed to the base insert, together with
                    // the force-update flag and the date.
                    dt = insert( cp, TableId.ZADANIA_TABLE_ID, "zadania", modyfikator, wymusUpdate, data, dane ); 

                    // If the base insert reports failure, the rights and links are left alone and
                    // the transaction is rolled back below. dt is still returned, with UDALO_SIE
                    // false.
                    if ( !((bool)dt.Rows[ 0 ][ "UDALO_SIE" ]) && sukces )
                        sukces = false;
                    else
                    {
                        // For a new task this is the id the base insert just assigned.
                        int idZadania = (int)dt.Rows[ 0 ][ "ID" ];

                        // Rights are rebuilt on every save, so for a public task they are copied
                        // again from the case each time it is saved.
                        UpdatePrivate( cp, priv, idZadania );

                        //Aktualizacja czynnosci
                        this.UpdateCzynnosciZadania( cp, idZadania, idDolaczonychCzynnosci );

                        //Aktualizacja kosztow
                        this.UpdateKosztowZadania( cp, idZadania, idDolaczonychKosztow );

                        //Aktualizacja terminow
                        this.UpdateTerminowZadania( cp, idZadania, idDolaczonychTerminow );

                        //Aktualizacja dokumentow
                        this.UpdateDokumentowZadania( cp, idZadania, idDolaczonychDokumentow );
                    }

                    if ( sukces )
                    {
                        cp.EndTransaction();

                        // it is supposed to be done after commiting to database these results so messaging system can retrieve
                        // all information prepared from client
                        if (_dmsAdapter != null && user.AreAlertsEnabled)
                        {
                            // The goto cases chain the events. CategoryModifiedToClosed sends the
                            // closed event and ModifiedButCategory sends the changed event; both
                            // then fall into NotModified, which sends the create event only for a
                            // new task. Example: saving an existing task with nothing changed
                            // sends no event at all.
                            switch(zadajemyAlert)
                            {
                                case ModificationResult.CategoryModifiedToClosed:
                                    _dmsAdapter.DispatchTaskCategoryChangedToClosedEvent((int) dt.Rows[0]["ID"]);
                                    goto case ModificationResult.NotModified;
                                case ModificationResult.ModifiedButCategory:
                                    _dmsAdapter.DispatchTaskChangedEvent((int) dt.Rows[0]["ID"]);
                                    goto case ModificationResult.NotModified;
                                case ModificationResult.NotModified:
                                    if(dodawanie)
                                        _dmsAdapter.DispatchTaskCreateEvent((int) dt.Rows[0]["ID"]);
                                    break;
                                default:
                                    // The three enum values are all handled above; any other value
                                    // throws.
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }
                    else
                        cp.RollBackTransaction();

                }
                catch ( Exception ex )
                {
                    // On any exception the connection is closed if it is still open, and the
                    // exception is then thrown again to the caller.
                    if ( cp.Connection.State != System.Data.ConnectionState.Closed )
                        cp.Connection.Close();

                    throw ex;
                }
            }

            return dt;
        }

        /// <summary>
        /// The three outcomes of the change check in Insert. NotModified is also Insert's starting
        /// value when alerts are turned off.
        /// </summary>
        private enum ModificationResult
        {
            NotModified,
            CategoryModifiedToClosed,
            ModifiedButCategory
        }

        /// <summary>
        /// Reads the task's current values for every key in dane and compares each with its new
        /// value through compareNewValueWithDbValue. A true comparison on KATEGORIA returns
        /// CategoryModifiedToClosed at once, a true comparison on any other key gives
        /// ModifiedButCategory, and otherwise the result is NotModified.
        /// </summary>
        private ModificationResult checkIfShouldCreateUpdateAlert(ConnectionProvider cp, Dictionary<string, string> dane)
        {
            var modifiedSomethingElse = false;
            // ModifiedButCategory is the only value this variable ever holds; it is returned
            // whenever another field was found changed.
            var modificationResult = ModificationResult.ModifiedButCategory;

            // The keys are inserted into the SQL text, so each one must look like a plain
            // identifier. Example: "DATA_DO" passes, while "A B" fails because of the space and
            // throws ArgumentException.
            if (dane.Keys.Any(x => !Regex.IsMatch(x, @"^[A-Za-z_][A-Za-z0-9_$]*$")))
                throw new ArgumentException("Invalid column name.");

            // Example: keys ID and OPIS give "select ID,OPIS from zadania where id = @id". ID is
            // always among the keys, because Insert reads it from the same dictionary.
            var columnsToLoad = string.Join(",", dane.Select(x => x.Key));
            var cmdText = "select " + columnsToLoad + " from zadania where id = @id";

            cp.CommandText = cmdText;

            cp.AddParameter("@id", dane["ID"]);

            // If no row matches the id, the loop body never runs and the result is NotModified.
            var reader = cp.ExecuteReader();

            while (reader.Read())
            {
                foreach (var changeLogEntry in dane)
                {
                    var databaseColumnValue = reader[changeLogEntry.Key];
                    var newValue = changeLogEntry.Value ?? "";

                    // A null database value cannot be compared. A non-empty new value counts as a
                    // change; an empty or null new value moves on to the next key.
                    if(reader.IsDBNull(reader.GetOrdinal(changeLogEntry.Key)).Equals(true))
                    {
                        // cannot compare, if value was empty then no modification happened
                        if (!string.IsNullOrEmpty(newValue))
                        {
                            modifiedSomethingElse = true;
                            break;
                        }
                        continue;
                    }

                    //chcemy bardzo silny alert ze jestesmy zamkneci w generowanych zadaniach
                    if (changeLogEntry.Key == "KATEGORIA")
                    {
                        if (compareNewValueWithDbValue(newValue, databaseColumnValue))
                        {
                            reader.Close();
                            return ModificationResult.CategoryModifiedToClosed;
                        }
                    }

                    // break leaves the foreach at the first change found, so keys after it,
                    // KATEGORIA included, are not checked.
                    if(compareNewValueWithDbValue(newValue, databaseColumnValue))
                    {
                        modifiedSomethingElse = true;
                        break;
                    }
                }

            }

            // The reader is closed on every return path before Insert reuses the same connection
            // for the insert.
            reader.Close();

            if (modifiedSomethingElse == false)
            {
                return ModificationResult.NotModified;
            }

            return modificationResult;
        }

        /// <summary>
        /// Replaces the task's activity links: all rows are deleted, then one row is inserted per
        /// list entry, with its id taken from generator GEN_CZYNNOSCI_KOSZTY. A repeated id in the
        /// list is inserted again.
        /// </summary>
        void UpdateCzynnosciZadania( ConnectionProvider cp, int idZadania, List<int> idDolaczonychCzynnosci )
        {
            cp.CommandText = "delete from czynnosci_zadania where id_zadania = @id";
            cp.ClearParameters();
            cp.AddParameter( "@id", idZadania );
            cp.ExecuteNonQuery();

            foreach ( int idDolaczonejCzynnosci in idDolaczonychCzynnosci )
            {
                cp.CommandText = "insert into czynnosci_zadania(id,id_zadania,id_czynnosci) values(GEN_ID(GEN_CZYNNOSCI_KOSZTY, 1),@id_zadania,@id_czynnosci)";
                cp.ClearParameters();
                cp.AddParameter( "@id_zadania", idZadania );
                cp.AddParameter( "@id_czynnosci", idDolaczonejCzynnosci );
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert pattern for cost links, with row ids from GEN_ZADANIA_KOSZTY.
        /// </summary>
        void UpdateKosztowZadania( ConnectionProvider cp, int idZadania, List<int> idDolaczonychKosztow )
        {
            cp.CommandText = "delete from zadania_koszty where id_zadania = @id";
            cp.ClearParameters();
            cp.AddParameter( "@id", idZadania );
            cp.ExecuteNonQuery();            

            foreach( int idDolaczonegoKosztu in idDolaczonychKosztow )
            {
                cp.CommandText = "insert into zadania_koszty(id,id_zadania,id_koszty) values(GEN_ID(GEN_ZADANIA_KOSZTY, 1),@id_zadania,@id_koszty)";
                cp.ClearParameters();
                cp.AddParameter( "@id_zadania", idZadania );
                cp.AddParameter( "@id_koszty", idDolaczonegoKosztu );
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert pattern for deadline links, with row ids from
        /// GEN_TERMINY_ZADANIA.
        /// </summary>
        void UpdateTerminowZadania( ConnectionProvider cp, int idZadania, List<int> idDolaczonychTerminow )
        {
            cp.CommandText = "delete from terminy_zadania where id_zadania = @id";
            cp.ClearParameters();
            cp.AddParameter( "@id", idZadania );
            cp.ExecuteNonQuery();            

            foreach( int idDolaczonegoTerminu in idDolaczonychTerminow )
            {
                cp.CommandText = "insert into terminy_zadania(id,id_zadania,id_terminy) values(GEN_ID(GEN_TERMINY_ZADANIA, 1),@id_zadania,@id_terminy)";
                cp.ClearParameters();
                cp.AddParameter( "@id_zadania", idZadania );
                cp.AddParameter( "@id_terminy", idDolaczonegoTerminu );
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert pattern for document links, with row ids from
        /// GEN_DOKUMENTY_ZADANIA.
        /// </summary>
        void UpdateDokumentowZadania( ConnectionProvider cp, int idZadania, List<int> idDolaczonychDokumentow )
        {
            cp.CommandText = "delete from dokumenty_zadania where id_zadania = @id";
            cp.ClearParameters();
            cp.AddParameter( "@id", idZadania );
            cp.ExecuteNonQuery();            

            foreach( int idDolaczonegoDokumentu in idDolaczonychDokumentow )
            {
                cp.CommandText = "insert into dokumenty_zadania(id,id_zadania,id_dokumenty) values(GEN_ID(GEN_DOKUMENTY_ZADANIA, 1),@id_zadania,@id_dokumenty)";
                cp.ClearParameters();
                cp.AddParameter( "@id_zadania", idZadania );
                cp.AddParameter( "@id_dokumenty", idDolaczonegoDokumentu );
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the user's saved task search settings as client XML. null from
        /// getUstawieniaSzukaja("zad") returns null. An empty string is replaced by a default
        /// document built from the user's PRACOWNICY row. Any other value is passed on as it is.
        /// </summary>
        public string GetUstawienieSzukaja()
        {
            var ustawienie = getUstawieniaSzukaja( "zad" );
            if ( ustawienie == null )
                return null;

            if ( ustawienie.Equals( String.Empty ) )
            {
                using ( var cp = CreateConnectionProvider() )
                {
                    cp.CommandText = "select sz_zadania_wykonawca, sz_zadania_wykonane from PRACOWNICY where symbol=@symbol";
                    // The login is trimmed and cut to at most 5 characters, e.g. " ABCDEFG "
                    // becomes "ABCDE", while a shorter login is kept whole.
                    cp.AddParameter( "@symbol", user.Login.Trim().Substring(0, Math.Min(5, user.Login.Trim().Length)) );

                    var dr = cp.ExecuteReader();
                    // With no matching employee, or a null column, the defaults are "" for the
                    // performer and 0 for the done-tasks value.
                    var jestPracownik = dr.Read();
                    var wykonawcaZad = !jestPracownik || dr.IsDBNull( dr.GetOrdinal( "sz_zadania_wykonawca" ) ) ? "" : (string)dr["sz_zadania_wykonawca"];
                    var wykonaneZad = !jestPracownik || dr.IsDBNull( dr.GetOrdinal( "sz_zadania_wykonane" ) ) ? 0 : (int)dr["sz_zadania_wykonane"];

                    // The default document has the same classes/class/properties/property shape as
                    // a stored setting, but with only the two properties WykonawcaZad and
                    // WykonaneZad.
                    var docs = new XDocument();
                    docs.Add(new XElement("classes",
                                new XElement("class",
                                    new XElement("properties",
                                        new XElement("property", 
                                            new XAttribute("name", "WykonawcaZad"), 
                                            new XAttribute("type", "String"), 
                                            wykonawcaZad),
                                        new XElement("property", 
                                            new XAttribute("name", "WykonaneZad"), 
                                            new XAttribute("type", "Integer"), 
                                            wykonaneZad)
                                    )
                                )
                             )
                    );

                    ustawienie = docs.ToString();
                }
            }

            // Each SetField maps a stored property name to a client field name and type. Example:
            // WykonaneZad becomes POZYCJE as Integer, and WykonawcaZad becomes WYKONAWCA as
            // String, which are the two values the default above supplies.
            var fieldsReader = new XmlFilterReader( ustawienie );
            fieldsReader.SetField( "DataRozOdZad", "ROZPOCZECIE_OD", "DateTime" );
            fieldsReader.SetField( "DataRozDoZad", "ROZPOCZECIE_DO", "DateTime" );
            fieldsReader.SetField( "DataWykOdZad", "WYKONANIE_OD", "DateTime" );
            fieldsReader.SetField( "DataWykDoZad", "WYKONANIE_DO", "DateTime" );
            fieldsReader.SetField( "DataZakOdZad", "TERMIN_OD", "DateTime" );
            fieldsReader.SetField( "DataZakDoZad", "TERMIN_DO", "DateTime" );
            fieldsReader.SetField( "GrupaZad", "GRUPA", "String" );
            fieldsReader.SetField( "KategoriaZad", "KATEGORIA", "String" );
            fieldsReader.SetField( "OpisZad", "OPIS", "String" );
            fieldsReader.SetField( "PriorytetZad", "PRIORYTET", "Integer" );
            fieldsReader.SetField( "StatusZad", "STATUS", "Integer" );
            fieldsReader.SetField( "WprowadzajacyZad", "WPROWADZAJACY", "String" );
            fieldsReader.SetField( "WykonaneZad", "POZYCJE", "Integer" );
            fieldsReader.SetField( "WykonawcaZad", "WYKONAWCA", "String" );
            fieldsReader.SetField( "ZlecajacyZad", "ZLECAJACY", "String" );

            return fieldsReader.GetClientXml();
        }

        /// <summary>
        /// Lists the documents linked to a task, leaving out deleted ones (usuniety null or 0).
        /// SZCZEGOLY is built in SQL as NAZWA followed by LOKALIZACJA in brackets, e.g. "A (B)".
        /// </summary>
        public DataTable GetDokumenty(int idZadania)
        {
            using (var cp = CreateConnectionProvider())
            {
                DataTable dokumenty;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"select d.ID, d.NAZWA, d.LOKALIZACJA, NAZWA || ' (' || LOKALIZACJA || ')' as SZCZEGOLY, RODZAJ, NUMER_PORZADKOWY, NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, OS_WPROWADZAJACA, DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, UWAGI 
								   from dokumenty d 
										join dokumenty_zadania dz on d.id = dz.id_dokumenty where dz.id_zadania = @idZadania and (d.usuniety is null or d.usuniety = 0)";
                }
                else
                {
                    string filtrGrupy = "";
                    // These are two separate ifs rather than else-if, but PrDokGrupy cannot be 1
                    // and 2 at once, so at most one filter applies. Mode 1 checks the entering
                    // person's groups; mode 2 checks the entering person alone.
                    if (user.PrDokGrupy == 1)
                    {
                        filtrGrupy = @" and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";
                    }
                    if (user.PrDokGrupy == 2)
                    {
                        filtrGrupy = @" and (d.OS_WPROWADZAJACA = @login) ";
                    }

                    cp.CommandText = @"select d.ID, d.NAZWA, d.LOKALIZACJA, NAZWA || ' (' || LOKALIZACJA || ')' as SZCZEGOLY, RODZAJ, NUMER_PORZADKOWY, NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA, OS_WPROWADZAJACA, DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, UWAGI
								   from dokumenty d 
										join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu
										join dokumenty_zadania dz on d.id = dz.id_dokumenty where dz.id_zadania = @idZadania and (d.usuniety is null or d.usuniety = 0) " + filtrGrupy;

                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idZadania", idZadania);
                dokumenty = cp.GetDataTable("Zadania.GetDokumenty");
                dokumenty.Columns.Add("DATA_WPROWADZENIA", typeof(string));
                dokumenty.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof (bool));

                for (var i = 0; i < dokumenty.Rows.Count; i++)
                {
                    DataRow dr = dokumenty.Rows[i];
                    dr.BeginEdit();
                    // DATA_WPROWADZENIA_DT is cast without a null check, so every listed document
                    // must have an entry date.
                    dr["DATA_WPROWADZENIA"] = ((DateTime)dr["DATA_WPROWADZENIA_DT"]).ToString(BO.BOKonfiguracja.MaskaDaty());
                    // True when the virtual path that WSDokumenty derives from the network form of
                    // LOKALIZACJA is non-empty.
                    dr["CZY_ZAUFANA_LOKALIZACJA"] = (WSDokumenty.GetSciezkaWirtualnaPodfunkcja(WSDokumenty.ZamienNaSciezkeSieciowa(dr["LOKALIZACJA"] as string)).Length != 0);
                    dr.EndEdit();
                }

                dokumenty.Columns.Remove("DATA_WPROWADZENIA_DT");
                dokumenty.AcceptChanges();
                return dokumenty;
            }
        }
        
        /// <summary>
        /// Like GetDokumenty, but each document is joined to its head version (dw.head = 1), so
        /// every row carries that version's data. Its state is turned into a text STATUS and an
        /// EDYTOWANY flag. The table name is the same as GetDokumenty's.
        /// </summary>
        public DataTable GetDokumentyDms( int idZadania )
        {
            using ( var cp = CreateConnectionProvider() )
            {
                DataTable dokumenty;

                if ( user.JestKlientem )
                {
                    cp.CommandText = @"select d.ID, dw.ID ID_WERSJI, d.NAZWA, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA,
								 dw.WERSJA, dw.os_tworzaca as TWORCA_WERSJI, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, dw.STAN, d.UWAGI, dw.opis as OPIS_WERSJI
                                   from dokumenty d 
										join dokumenty_wersje dw on d.id = dw.id_dokumentu and dw.head = 1
										join dokumenty_zadania dz on d.id = dz.id_dokumenty where dz.id_zadania = @idZadania and (d.usuniety is null or d.usuniety = 0)";
                }
                else
                {
                    string filtrGrupy = "";
                    if ( user.PrDokGrupy == 1 )
                    {
                        // For DMS documents the group filter also accepts rows whose head version
                        // was created by the login or by someone in its groups.
                        filtrGrupy = @" and (d.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))
                                        or dw.OS_TWORZACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@login))) ";
                    }
                    if ( user.PrDokGrupy == 2 )
                    {
                        filtrGrupy = @" and (d.OS_WPROWADZAJACA = @login or dw.OS_TWORZACA = @login) ";
                    }

                    cp.CommandText = @"select d.ID, dw.ID ID_WERSJI, d.NAZWA, d.RODZAJ, d.NUMER_PORZADKOWY, d.NUMER_WEWNETRZNY, d.TYP, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(d.TYP)) AS TYP_NAZWA,
								 dw.WERSJA, dw.os_tworzaca as TWORCA_WERSJI, d.DATA_WPROWADZENIA as DATA_WPROWADZENIA_DT, dw.STAN, d.UWAGI, dw.opis as OPIS_WERSJI
                                   from dokumenty d 
										join prawa_dokumenty(1, @login) pr on d.id = pr.id_dokumentu
                                        join dokumenty_wersje dw on d.id = dw.id_dokumentu and dw.head = 1
                                        join dokumenty_zadania dz on d.id = dz.id_dokumenty where dz.id_zadania = @idZadania and (d.usuniety is null or d.usuniety = 0) " + filtrGrupy;

                    cp.AddParameter( "@login", user.Login );
                }

                cp.AddParameter( "@idZadania", idZadania );
                dokumenty = cp.GetDataTable( "Zadania.GetDokumenty" );
                dokumenty.Columns.Add( "DATA_WPROWADZENIA", typeof( string ) );
                dokumenty.Columns.Add( "STATUS", typeof( string ) );
                dokumenty.Columns.Add( "EDYTOWANY", typeof( bool ) );
                dokumenty.Columns.Add("CZY_ZAUFANA_LOKALIZACJA", typeof(bool));

                for ( var i = 0 ; i < dokumenty.Rows.Count ; ++i )
                {
                    DataRow dr = dokumenty.Rows[ i ];
                    dr.BeginEdit();
                    dr[ "DATA_WPROWADZENIA" ] = ( (DateTime) dr[ "DATA_WPROWADZENIA_DT" ] ).ToString( BO.BOKonfiguracja.MaskaDaty() );
                    // Always true here; no location check is made for DMS documents.
                    dr["CZY_ZAUFANA_LOKALIZACJA"] = true;
                    String s = "";
                    int stan = (int)dr[ "STAN" ];
                    // A STAN value not listed below leaves STATUS as an empty string.
                    switch ( stan )
                    {
                        case (int)WSModule.Enums.DmsDocumentStatus.BIEZACA:
                            s = "Bieżący";
                            break;

                        case (int)WSModule.Enums.DmsDocumentStatus.EDYTOWANY:
                            s = "Edytowany";
                            break;

                        case (int)WSModule.Enums.DmsDocumentStatus.FINALNY:
                            s = "Finalny";
                            break;

                        case (int)WSModule.Enums.DmsDocumentStatus.HISTORYCZNY:
                            s = "Historyczny";
                            break;

                        case (int)WSModule.Enums.DmsDocumentStatus.EDYTOWANY_POZA:
                            s = "Edytowany na zewnątrz";
                            break;

                        case (int)WSModule.Enums.DmsDocumentStatus.ANULOWANY:
                            s = "Anulowany";
                            break;
                    }

                    dr[ "STATUS" ] = s;
                    // Both editing states, inside and outside the system, count as edited.
                    dr[ "EDYTOWANY" ] = ( stan == (int)WSModule.Enums.DmsDocumentStatus.EDYTOWANY || stan == (int)WSModule.Enums.DmsDocumentStatus.EDYTOWANY_POZA );

                    dr.EndEdit();
                }

                // STAN is removed only after STATUS and EDYTOWANY have been derived from it.
                dokumenty.Columns.Remove( "STAN" );
                dokumenty.Columns.Remove( "DATA_WPROWADZENIA_DT" );
                dokumenty.AcceptChanges();
                return dokumenty;
            }
        }

        /// <summary>
        /// Lists the deadlines linked to a task. JEST_CYKL is 1 when CYKL_ID is set. DATA_OD and
        /// DATA_DO use the date-and-time mask without seconds, while DATA_WYKONANIA is date-only
        /// and "" when null.
        /// </summary>
        public DataTable GetTerminy(int idZadania)
        {
            using (var cp = CreateConnectionProvider())
            {
                DataTable terminy;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"SELECT t.ID, case when CYKL_ID is null then 0 else 1 end as JEST_CYKL, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from terminy t
										join terminy_zadania tz on t.id = tz.id_terminy where tz.id_zadania = @idZadania";
                }
                else
                {
                    string filtrGrupy = "";

                    // Mode 1 checks the groups of the executing and entering persons; mode 2
                    // checks those two persons directly.
                    if (user.PrTerGrupy == 1)
                    {
                        filtrGrupy = @"
                             and (t.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or t.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }

                    else if (user.PrTerGrupy == 2)
                    {
                        filtrGrupy = @" and (t.OS_WYKONUJACA = @login or t.OS_WPROWADZAJACA = @login) ";
                    }

                    cp.CommandText = @"SELECT t.ID, case when CYKL_ID is null then 0 else 1 end as JEST_CYKL, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from terminy t
										join prawa_terminy(1, @login) pr on t.id = pr.id_terminu
										join terminy_zadania tz on t.id = tz.id_terminy where tz.id_zadania = @idZadania " + filtrGrupy;

                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idZadania", idZadania);

                terminy = cp.GetDataTable("Zadania.GetTerminy", "JEST_CYKL");
                terminy.Columns.Add("DATA_WYKONANIA", typeof(string));
                terminy.Columns.Add("DATA_OD", typeof(string));
                terminy.Columns.Add("DATA_DO", typeof(string));
                for (var i = 0; i < terminy.Rows.Count; i++)
                {
                    DataRow dr = terminy.Rows[i];
                    dr.BeginEdit();
                    dr["DATA_WYKONANIA"] = dr.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)dr["DATA_WYKONANIA_DT"]).ToString(BO.BOKonfiguracja.MaskaDaty());
                    // DATA_OD_DT and DATA_DO_DT are cast without null checks, so both must be set
                    // for every linked deadline.
                    dr["DATA_OD"] = ((DateTime)dr["DATA_OD_DT"]).ToString(BO.BOKonfiguracja.MaskaDatyICzasuBezSek());
                    dr["DATA_DO"] = ((DateTime)dr["DATA_DO_DT"]).ToString(BO.BOKonfiguracja.MaskaDatyICzasuBezSek());
                    dr.EndEdit();
                }
                terminy.Columns.Remove("DATA_WYKONANIA_DT");
                terminy.Columns.Remove("DATA_OD_DT");
                terminy.Columns.Remove("DATA_DO_DT");
                terminy.AcceptChanges();
                return terminy;
            }
        }

        /// <summary>
        /// Lists the activities linked to a task, with the completion date as a date-only string,
        /// "" when null.
        /// </summary>
        public DataTable GetCzynnosci(int idZadania)
        {
            using (var cp = CreateConnectionProvider())
            {
                DataTable czynnosci;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"SELECT c.ID, OPIS_WYKONANIA, CZAS, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from czynnosci c
										join czynnosci_zadania cz on c.id = cz.id_czynnosci where cz.id_zadania = @idZadania";
                }
                else
                {
                    string filtrGrupy = "";

                    // Activities are filtered by OS_WYKONUJACA and OS_WPISUJACA instead of the
                    // three person columns used for tasks.
                    if (user.PrCzynGrupy == 1)
                    {
                        filtrGrupy = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login)))";
                    }

                    else if (user.PrCzynGrupy == 2)
                    {
                        filtrGrupy = @" and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login)";
                    }

                    cp.CommandText = @"SELECT c.ID, OPIS_WYKONANIA, CZAS, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT
								   from czynnosci c
										join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci
										join czynnosci_zadania cz on c.id = cz.id_czynnosci where cz.id_zadania = @idZadania " + filtrGrupy;

                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter("@idZadania", idZadania);

                czynnosci = cp.GetDataTable("Zadania.GetCzynnosci", "JEST_CYKL");

                czynnosci.Columns.Add("DATA_WYKONANIA", typeof(string));

                for (var i = 0; i < czynnosci.Rows.Count; i++)
                {
                    DataRow dr = czynnosci.Rows[i];
                    dr.BeginEdit();
                    dr["DATA_WYKONANIA"] = dr.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)dr["DATA_WYKONANIA_DT"]).ToString(BO.BOKonfiguracja.MaskaDaty());
                    dr.EndEdit();
                }
                czynnosci.Columns.Remove("DATA_WYKONANIA_DT");
                czynnosci.AcceptChanges();
                return czynnosci;
            }
        }

        /// <summary>
        /// Lists the costs linked to a task, with the colour of their cost kind taken from
        /// rodzaje_kosztow by matching name. The table is built by hand, with the date as a string
        /// and a font colour added.
        /// </summary>
        public DataTable GetKoszty( int idZadania )
        {
            DataTable res;
            using ( var cp = CreateConnectionProvider() )
            {
                System.Data.Common.DbDataReader dr;

                if (user.JestKlientem)
                {
                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                "from koszty k " +
                                     "join zadania_koszty zk on k.id = zk.id_koszty " +
                                     "join rodzaje_kosztow rk on zk.ID_ZADANIA = @idZadania and k.rodzaj = rk.nazwa ";

                    // When UdostepnijSzczegolyFirmom is set, a client sees only costs with
                    // www_udost = 1; the condition is appended to the last join.
                    if (user.UdostepnijSzczegolyFirmom)
                    {
                        cp.CommandText = cp.CommandText + " and k.www_udost = 1 ";
                    }
                }
                else
                {
                    string filtrGrupy = "";
                    // Mode 1 checks the groups of OSOBA_WPR; mode 2 checks OSOBA_WPR alone.
                    if (user.PrKosGrupy == 1)
                    {
                        filtrGrupy = @"
                             and (k.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    }

                    else if (user.PrKosGrupy == 2)
                    {
                        filtrGrupy = @" and (k.OSOBA_WPR = @login) ";
                    }

                    cp.CommandText = "select k.ID, k.OPIS, k.DATA, k.KWOTA, k.WALUTA, k.ID_KPIR, rk.KOLOR, k.ID_KPIR, rk.KOLOR, k.WARTOSC, k.VAT, k.KWOTA_PODATEK, k.WARTOSC_BR " +
                                      "from koszty k join prawa_koszty(1, @login) pr on k.id = pr.id_kosztu " +
                                            "join zadania_koszty zk on k.id = zk.id_koszty " +
                                            "join rodzaje_kosztow rk on zk.ID_ZADANIA = @idZadania and k.rodzaj = rk.nazwa " + filtrGrupy;

                    cp.AddParameter("@login", user.Login);
                }

                cp.AddParameter( "@idZadania", idZadania );
                dr = cp.ExecuteReader();

                res = new DataTable( "Zadania.GetKoszty" );
                res.Columns.Add( "ID", typeof( Int32 ) );
                res.Columns.Add( "OPIS", typeof( string ) );
                res.Columns.Add( "DATA", typeof( string ) );
                res.Columns.Add( "KWOTA", typeof( Double ) );
                res.Columns.Add( "WALUTA", typeof( string ) );
                res.Columns.Add( "WARTOSC", typeof( Double ) );
                res.Columns.Add( "VAT", typeof( Int32 ) );
                res.Columns.Add( "KWOTA_PODATEK", typeof( Double ) );
                res.Columns.Add( "WARTOSC_BR", typeof( Double ) );
                res.Columns.Add( "KOLOR_CZCIONKI", typeof( string ) );
                res.Columns.Add( "KOLOR", typeof( Int32 ) );

                while (dr.Read())
                {
                    DataRow row = res.NewRow();
                    row.BeginEdit();
                    row["ID"] = dr.GetInt32(dr.GetOrdinal("ID"));
                    row["OPIS"] = dr.GetString(dr.GetOrdinal("OPIS"));
                    // DATA and the numeric columns are read without null checks, so a null value
                    // in any of them makes the getter throw.
                    row["DATA"] = dr.GetDateTime(dr.GetOrdinal("DATA")).ToString(maskaDaty);
                    row["KWOTA"] = dr.GetDouble(dr.GetOrdinal("KWOTA"));
                    row["WALUTA"] = dr.GetString(dr.GetOrdinal("WALUTA"));
                    // BOColor.czarny is used when ID_KPIR is null; any linked ID_KPIR gives
                    // BOColor.szary.
                    row["KOLOR_CZCIONKI"] = dr.IsDBNull(dr.GetOrdinal("ID_KPIR")) ? BOColor.czarny : BOColor.szary;
                    row["KOLOR"] = dr.GetInt32(dr.GetOrdinal("KOLOR"));
                    row["WARTOSC"] = dr.GetDouble(dr.GetOrdinal("WARTOSC"));
                    row["VAT"] = dr.GetInt32(dr.GetOrdinal("VAT"));
                    row["KWOTA_PODATEK"] = dr.GetDouble(dr.GetOrdinal("KWOTA_PODATEK"));
                    row["WARTOSC_BR"] = dr.GetDouble(dr.GetOrdinal("WARTOSC_BR"));
                    row.EndEdit();

                    res.Rows.Add( row );
                }
            }
            return res;
        }

        /// <summary>
        /// Sets STATUS to 2 and DATA_WYKONANIA to the current time, but only for a task whose
        /// status is not already 2. The close event is sent only when exactly one row changed, so
        /// repeating the call, or passing an unknown id, sends nothing.
        /// </summary>
        public void OznaczJakoWykonane( int idZadania )
        {
            using ( var cp = CreateConnectionProvider() )
            {
                cp.CommandText = @"UPDATE ZADANIA 
						SET 
							DATA_WYKONANIA=current_timestamp,
							STATUS = 2 -- wykonane 
						WHERE ID=@ID AND STATUS <> 2";
                
                cp.ClearParameters();
                cp.AddParameter( "@id", idZadania );
                var wynik = cp.ExecuteNonQuery();

                if (wynik == 1)
                {
                    // Unlike Insert, only the adapter's presence is checked here, not
                    // user.AreAlertsEnabled.
                    if (_dmsAdapter != null)
                    {
                        _dmsAdapter.DispatchTaskCloseEvent(idZadania);
                    }
                }
            }
        }
    }
}
