/*
 * Serves czynnosci rows to the web client and saves them. The read methods build DataTables whose
 * dates are turned into strings with the date mask. In most of them the employee branch joins the
 * prawa_czynnosci, prawa_terminy or prawa_zadania procedure for the login and may narrow further
 * by the user's group setting, while the client branch leaves that join out. Insert runs the
 * generic insert in a transaction and then rewrites the record's links to costs, zadania, terminy
 * and documents before committing. Per-record field values are kept as XML in pola_dane, created
 * from the category template on first use. The inherited user, connectionString and maskaDaty are
 * read throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BO;
using DAL;
using WSModule.Extenders;
using WSModule.InsertModifiers;
using WSModule.ListGenerators;

namespace WSModule
{
    public class WSCzynnosci : WSBase
    {
        public WSCzynnosci(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        /// <summary>
        /// Opens its own provider for the overload below. Call the overload directly to run inside
        /// a caller's provider or transaction.
        /// </summary>
        public void DoPolaDolaczModul(int idCzynnosci, int id, int numerPola)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DoPolaDolaczModul(cp, idCzynnosci, id, numerPola);
            }
        }

        //Modyfikuje pola czynnosci, tak aby zadanie wypisywania modulu mialo miejsce
        public void DoPolaDolaczModul(ConnectionProvider cp, int idCzynnosci, int id, int numerPola)
        {
            cp.CommandText = "select pola_dane from czynnosci where id = @id";

            // Parameters are cleared before @id is added because a caller's provider may still
            // hold old ones. The @id set here also serves the template query below, which filters
            // on c.id = @id.
            cp.ClearParameters();
            cp.AddParameter("@id", idCzynnosci);
            // as String gives null for a null column, which the emptiness test treats like an
            // empty value.
            var polaDane = cp.ExecuteScalar() as String;

            // With no stored values, the record's category leads through
            // kategorie_czynnosci.id_pola to a template in kategorie_spraw_pola. If no template is
            // found, polaDane stays empty and the method ends without writing anything.
            if (String.IsNullOrEmpty(polaDane))
            {
                cp.CommandText =
                    "select ksp.szablon, ksp.id " +
                    "from czynnosci c " +
                    "join kategorie_czynnosci kc on c.kategoria = kc.nazwa " +
                    "join kategorie_spraw_pola ksp on ksp.id = kc.id_pola " +
                    "where c.id = @id";

                // This reader is closed before the update runs on the same provider. A null
                // szablon column would make the string cast throw.
                DbDataReader reader = cp.ExecuteReader();
                string szablon = null;
                int idPola = 0;
                if (reader.Read())
                {
                    szablon = (string)reader["szablon"];
                    idPola = (int)reader["id"];
                }
                reader.Close();

                if (!String.IsNullOrEmpty(szablon))
                {
                    // Each Step of the CaseFieldsTemplate becomes one entry. Every Step needs id
                    // and type attributes and Name, Description and DefVal elements, or .Value on
                    // the missing node throws.
                    var szablonElements = XDocument.Parse(szablon).Element("CaseFieldsTemplate").Elements("Step").Select(s => new
                    {
                        id = s.Attribute("id").Value,
                        name = s.Element("Name").Value,
                        desc = s.Element("Description").Value,
                        defVal = s.Element("DefVal").Value,
                        type = s.Attribute("type").Value
                    });

                    // Builds one Val element per Step in template order, with the Step's
                    // attributes and its default value as text. The position of a Val therefore
                    // matches the position of its Step.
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

                    // XDocument.ToString leaves out the XML declaration, so it is prefixed by hand
                    // before the value is stored.
                    polaDane = @"<?xml version=""1.0"" encoding=""UTF-8""?>" + xpd.ToString();

                    // Stores the new values together with the template id they were built from.
                    // GetDaneSzczegolowe later loads the template through this id_pola.
                    cp.CommandText = "update czynnosci set id_pola = @idPola, pola_dane = @polaDane where id = @idCzynnosci";
                    cp.ClearParameters();

                    cp.AddParameter("@idPola", idPola);
                    cp.AddParameter("@polaDane", polaDane);
                    cp.AddParameter("@idCzynnosci", idCzynnosci);
                    cp.ExecuteNonQuery();
                    cp.ClearParameters();
                }
            }

            // At this point polaDane holds either the stored values or the ones just built from
            // the template.
            if (!String.IsNullOrEmpty(polaDane))
            {
                XmlDocument doc = new XmlDocument();

                doc.LoadXml(polaDane);

                // numerPola is a zero-based index into the Val nodes. An index past the end gives
                // null, and the next line then throws.
                XmlNode aktualneDane = doc["CaseFieldsValues"].ChildNodes[numerPola];
                if (aktualneDane.Attributes["idmodule"] == null)
                {
                    // The attribute is created on first use and overwritten on later calls, so one
                    // field holds one module id at a time.
                    aktualneDane.Attributes.Append(doc.CreateAttribute("idmodule"));
                }
                aktualneDane.Attributes["idmodule"].Value = id.ToString();
                // The field text becomes the current UTC date as a whole-day OLE Automation
                // number, truncated by the int cast. It replaces the default value.
                aktualneDane.InnerText = ((int)DateTime.Now.ToUniversalTime().ToOADate()).ToString();

                // Writes the whole document back, so the other fields keep their values.
                cp.CommandText = "update czynnosci set pola_dane = @polaDane where id = @id";
                cp.ClearParameters();
                cp.AddParameter("@id", idCzynnosci);
                cp.AddParameter("@polaDane", doc.InnerXml);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the czynnosci of one case; id is the case id. Clients get every row of the case,
        /// employees only rows returned by prawa_czynnosci for their login, narrowed further by
        /// PrCzynGrupy.
        /// </summary>
        public DataTable GetCzynnosci(int id)
        {
            DataTable tabela;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = "select c.ID, c.NUMER_PORZADKOWY, c.DATA_WYKONANIA, c.KATEGORIA, c.OS_WYKONUJACA, c.CZAS, c.CZAS_FAK, c.OPIS_WYKONANIA, c.ID_KPIR, c.OBCIAZYC, kc.KOLOR " +
                        "from czynnosci c join kategorie_czynnosci kc on c.id_sprawy = @idSprawy and c.kategoria = kc.nazwa ";
                    // The fragment lands after the join condition, so it joins the inner join's on
                    // clause. It filters rows just as a where clause would.
                    if (user.UdostepnijSzczegolyFirmom)
                        cp.CommandText += " and c.www_udost = 1 ";
                }
                else
                {
                    string filtrOsWpr = "";
                    // PrCzynGrupy 1 keeps rows whose performer or writer shares a grupy_osoby
                    // group with the login. 2 keeps rows the login performed or wrote itself. Any
                    // other value adds no filter.
                    if (user.PrCzynGrupy == 1)
                        filtrOsWpr = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrCzynGrupy == 2)
                        filtrOsWpr = " and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login) ";

                    cp.CommandText = "select c.ID, c.NUMER_PORZADKOWY, c.DATA_WYKONANIA, c.KATEGORIA, c.OS_WYKONUJACA, c.CZAS, c.CZAS_FAK, c.OPIS_WYKONANIA, c.ID_KPIR, c.OBCIAZYC, kc.KOLOR " +
                        "from (czynnosci c join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci and c.id_sprawy = @idSprawy) join kategorie_czynnosci kc on c.kategoria = kc.nazwa "
                        + filtrOsWpr;
                    // @login is added only on this branch because the client query text does not
                    // refer to it.
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idSprawy", id);

                // The table is built by hand so dates arrive as strings in maskaDaty and the raw
                // ID_KPIR and OBCIAZYC columns collapse into KOLOR_CZCIONKI.
                tabela = new DataTable("Czynnosci.GetCzynnosci");
                tabela.Columns.Add("ID", typeof(int));
                tabela.Columns.Add("NUMER_PORZADKOWY", typeof(string));
                tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
                tabela.Columns.Add("KATEGORIA", typeof(string));
                tabela.Columns.Add("OS_WYKONUJACA", typeof(string));
                tabela.Columns.Add("CZAS", typeof(double));
                tabela.Columns.Add("CZAS_FAK", typeof(double));
                tabela.Columns.Add("OPIS_WYKONANIA", typeof(string));
                tabela.Columns.Add("KOLOR_CZCIONKI", typeof(string));
                tabela.Columns.Add("KOLOR", typeof(int));

                DbDataReader reader = cp.ExecuteReader();
                while (reader.Read())
                {
                    DataRow drow = tabela.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    // NUMER_PORZADKOWY and OPIS_WYKONANIA may be null and become empty strings.
                    // DATA_WYKONANIA, KATEGORIA, OS_WYKONUJACA, CZAS, CZAS_FAK and KOLOR are read
                    // without null checks and must be set.
                    drow["NUMER_PORZADKOWY"] = reader.IsDBNull(reader.GetOrdinal("NUMER_PORZADKOWY")) ? "" : reader.GetString(reader.GetOrdinal("NUMER_PORZADKOWY"));
                    drow["DATA_WYKONANIA"] = reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(maskaDaty);
                    drow["KATEGORIA"] = reader.GetString(reader.GetOrdinal("KATEGORIA"));
                    drow["OS_WYKONUJACA"] = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA"));
                    drow["CZAS"] = reader.GetDouble(reader.GetOrdinal("CZAS"));
                    drow["CZAS_FAK"] = reader.GetDouble(reader.GetOrdinal("CZAS_FAK"));
                    drow["OPIS_WYKONANIA"] = reader.IsDBNull(reader.GetOrdinal("OPIS_WYKONANIA")) ? "" : reader.GetString(reader.GetOrdinal("OPIS_WYKONANIA"));
                    // The font is black only when the row has no ID_KPIR and OBCIAZYC is 1. A row
                    // with ID_KPIR set, or with OBCIAZYC 0, is grey. Because && stops early,
                    // OBCIAZYC is read only when ID_KPIR is null.
                    drow["KOLOR_CZCIONKI"] = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) && reader.GetInt32(reader.GetOrdinal("OBCIAZYC")) == 1 ? BOColor.czarny : BOColor.szary;
                    drow["KOLOR"] = reader.GetInt32(reader.GetOrdinal("KOLOR"));
                    drow.EndEdit();

                    tabela.Rows.Add(drow);
                }
            }
            // Marks every row unchanged so the caller sees no pending edits.
            tabela.AcceptChanges();
            return tabela;
        }

        /// <summary>
        /// Lists czynnosci linked to a document through dokumenty_terminy_czynnosci, with the same
        /// client and employee split as GetCzynnosci. GetDataTable loads the raw columns; the
        /// string date and font colour are then derived and the helper columns dropped.
        /// </summary>
        public DataTable GetCzynnosciDokumentu(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    // The date is aliased as DATA_WYKONANIA_DT so the string column added below
                    // can take the plain name.
                    cp.CommandText = "select c.ID, c.OPIS_WYKONANIA, c.CZAS, c.OS_WYKONUJACA, c.DATA_WYKONANIA as DATA_WYKONANIA_DT, c.ID_KPIR, c.OBCIAZYC, kc.KOLOR " +
                        "from czynnosci c join kategorie_czynnosci kc on c.kategoria = kc.nazwa " +
                        "join dokumenty_terminy_czynnosci dtc on dtc.czynnosc_id = c.id and dtc.dokument_id = @idDokumentu ";
                }
                else
                {
                    string filtrOsWpr = "";
                    if (user.PrCzynGrupy == 1)
                        filtrOsWpr = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                    else if (user.PrCzynGrupy == 2)
                        filtrOsWpr = " and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login) ";

                    cp.CommandText = "select c.ID, c.OPIS_WYKONANIA, c.CZAS, c.OS_WYKONUJACA, c.DATA_WYKONANIA as DATA_WYKONANIA_DT, c.ID_KPIR, c.OBCIAZYC, kc.KOLOR " +
                        "from (czynnosci c join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci) join kategorie_czynnosci kc on c.kategoria = kc.nazwa " +
                        "join dokumenty_terminy_czynnosci dtc on dtc.czynnosc_id = c.id and dtc.dokument_id = @idDokumentu "
                        + filtrOsWpr;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idDokumentu", id);

                DataTable czynnosci = cp.GetDataTable("Czynnosci.GetCzynnosciDokumentu");
                czynnosci.Columns.Add("DATA_WYKONANIA", typeof(string));
                czynnosci.Columns.Add("KOLOR_CZCIONKI", typeof(string));

                for (int i = 0; i < czynnosci.Rows.Count; i++)
                {
                    DataRow drow = czynnosci.Rows[i];
                    drow.BeginEdit();
                    drow["DATA_WYKONANIA"] = ((DateTime)drow["DATA_WYKONANIA_DT"]).ToString(maskaDaty);
                    // Same colour rule as GetCzynnosci: black only when ID_KPIR is null and
                    // OBCIAZYC is 1.
                    drow["KOLOR_CZCIONKI"] = drow.IsNull("ID_KPIR") && (int)drow["OBCIAZYC"] == 1 ? BOColor.czarny : BOColor.szary;
                    drow.EndEdit();
                }

                // The raw columns are removed only after the loop, because the derived values are
                // read from them.
                czynnosci.Columns.Remove("DATA_WYKONANIA_DT");
                czynnosci.Columns.Remove("ID_KPIR");
                czynnosci.Columns.Remove("OBCIAZYC");
                czynnosci.AcceptChanges();

                return czynnosci;
            }
        }

        /// <summary>
        /// Lists czynnosci of one case that the login may see and that are not yet linked to the
        /// given document. This method has no client branch and applies no PrCzynGrupy filter.
        /// </summary>
        public DataTable GetCzynnosciNiepodpieteWybor(int idSprawy, int idDokumentu)
        {
            DataTable czynnosciW;

            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.ClearParameters();
                // The is not null test in the subquery matters: one null in a not in list makes
                // the test unknown for every row, and the query would return nothing.
                cp.CommandText = "select c.ID, c.OPIS_WYKONANIA, c.CZAS, c.OS_WYKONUJACA, c.DATA_WYKONANIA " +
                    "from (czynnosci c join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci) " +
                    "join sprawy s on s.id = c.id_sprawy and s.id = @idSprawy " +
                    "where c.ID not in (select dtc.czynnosc_id from dokumenty_terminy_czynnosci dtc where dtc.dokument_id = @idDokumentu and dtc.czynnosc_id is not null)";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idDokumentu", idDokumentu);
                cp.AddParameter("@idSprawy", idSprawy);

                czynnosciW = new DataTable("Czynnosci.GetCzynnosciNiepodpieteWybor");
                czynnosciW.Columns.Add("ID", typeof(int));
                czynnosciW.Columns.Add("OPIS_WYKONANIA", typeof(string));
                czynnosciW.Columns.Add("CZAS", typeof(double));
                czynnosciW.Columns.Add("OS_WYKONUJACA", typeof(string));
                czynnosciW.Columns.Add("DATA_WYKONANIA", typeof(string));

                DbDataReader reader = cp.ExecuteReader();
                while (reader.Read())
                {
                    DataRow drow = czynnosciW.NewRow();
                    drow.BeginEdit();
                    drow["ID"] = reader.GetInt32(reader.GetOrdinal("ID"));
                    drow["OPIS_WYKONANIA"] = reader.IsDBNull(reader.GetOrdinal("OPIS_WYKONANIA")) ? "" : reader.GetString(reader.GetOrdinal("OPIS_WYKONANIA"));
                    drow["CZAS"] = reader.GetDouble(reader.GetOrdinal("CZAS"));
                    drow["OS_WYKONUJACA"] = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA"));
                    drow["DATA_WYKONANIA"] = reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(maskaDaty);
                    drow.EndEdit();

                    czynnosciW.Rows.Add(drow);
                }
            }

            return czynnosciW;
        }

        /// <summary>
        /// Returns every czynnosci row of a case that the login may see, narrowed by the same
        /// PrCzynGrupy rule and sorted by date. The reader goes straight into ToDataTable.
        /// </summary>
        public DataTable GetCzynnosciWybor(int idSprawy)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                string filtrOsWpr = "";
                if (user.PrCzynGrupy == 1)
                    filtrOsWpr = @"
                             and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))
                                or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol = @login))) ";
                else if (user.PrCzynGrupy == 2)
                    filtrOsWpr = " and (c.OS_WYKONUJACA = @login or c.OS_WPISUJACA = @login) ";

                cp.CommandText = "select c.ID, c.DATA_WYKONANIA, c.OPIS_WYKONANIA, c.OS_WYKONUJACA, c.CZAS " +
                    "from czynnosci c join prawa_czynnosci(1, @login) pr on c.id = pr.id_czynnosci where c.id_sprawy = @idSprawy " + filtrOsWpr + " ORDER BY c.DATA_WYKONANIA ";

                cp.ClearParameters();
                cp.AddParameter("@idSprawy", idSprawy);
                cp.AddParameter("@login", user.Login);

                return cp.ExecuteReader().ToDataTable();
            }
        }

        /// <summary>
        /// Loads one czynnosci row with derived columns: the owning company, stored field values
        /// and their template, editability, a fetch timestamp, formatted dates, the writer's
        /// display name and the recipient kind. BOException is raised when the id does not exist.
        /// </summary>
        public DataTable GetDaneSzczegolowe(int idCzynnosci)
        {
            bool czyEdytowalny;
            DataTable tabela;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                // Editability is computed first, on the same provider, but written into the row
                // only after the provider is disposed.
                czyEdytowalny = czyEdycjaCzynnosci(user, idCzynnosci, cp);
                cp.AktulanyCzas(false);
                // Raw date and time columns get _DT and _T aliases. String columns with the plain
                // names are added later, and the raw ones are dropped at the end.
                cp.CommandText = "select distinct id, id_sprawy, numer_porzadkowy, numer_wewnetrzny, numer_poleconego, data_wykonania as data_wykonania_dt, " +
                    "data_wykonania_czas as data_wykonania_czas_t, data_wprowadzenia as data_wprowadzenia_dt, kategoria, os_wykonujaca, os_wpisujaca, osoba_fak, " +
                    "czas, czas_fak, opis_wykonania, uwagi, id_kpir, zatwierdzona, pocztowa, obciazyc, www_udost, nazwa_obiorcy, wysylka, id_sad, id_odbiorcy, " +
                    "dane_odbiorcy from czynnosci where id = @id";
                cp.ClearParameters();
                cp.AddParameter("@id", idCzynnosci);
                tabela = cp.GetDataTable("Czynnosci.GetDaneSzczegolowe");

                if (tabela.Rows.Count == 0)
                    throw new BOException("20015");

                tabela.Columns.Add("ID_FIRMY", typeof(int));
                // The company comes from the record's case, through IdFirmyDlaSprawy on the same
                // provider.
                tabela.Rows[0]["ID_FIRMY"] = cp.IdFirmyDlaSprawy((int)tabela.Rows[0]["ID_SPRAWY"]);

                //POLA_DANE i szablon pol kategorii
                tabela.Columns.Add("POLA_DANE", typeof(string));
                tabela.Columns.Add("SZABLON", typeof(string));

                // The @id parameter from the first query is still set and is reused here.
                cp.CommandText = "select c.ID_POLA, c.POLA_DANE, c.kategoria from czynnosci c where c.ID = @id";
                DbDataReader reader = cp.ExecuteReader();
                int idPola = -1;
                if (reader.Read())
                {
                    // Without its own ID_POLA the record has no stored values yet, so only the
                    // category's template id is looked up and POLA_DANE stays null.
                    // DoPolaDolaczModul fills both columns together.
                    if (reader.IsDBNull(reader.GetOrdinal("ID_POLA")))
                    {
                        string kategoria = reader.GetString(reader.GetOrdinal("kategoria")).Trim();
                        // The category name is read and trimmed, and the reader closed, before the
                        // next command runs on the same provider.
                        reader.Close();
                        cp.CommandText = "select k.ID_POLA from kategorie_czynnosci k where k.nazwa = @nazwaKat";
                        cp.AddParameter("@nazwaKat", kategoria);
                        reader = cp.ExecuteReader();
                        if (reader.Read())
                            idPola = reader.IsDBNull(reader.GetOrdinal("ID_POLA")) ? -1 : reader.GetInt32(reader.GetOrdinal("ID_POLA"));
                    }
                    else
                    {
                        // The string is turned back into windows-1250 bytes, and those bytes are
                        // decoded as UTF-8. Text whose UTF-8 bytes were read as windows-1250
                        // characters therefore comes back as the original.
                        tabela.Rows[0]["POLA_DANE"] = reader.IsDBNull(reader.GetOrdinal("POLA_DANE")) ? null : Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes(reader.GetString(reader.GetOrdinal("POLA_DANE"))));
                        idPola = reader.GetInt32(reader.GetOrdinal("ID_POLA"));
                    }
                }
                // Closes whichever reader is still open: the first one when the category branch
                // did not run, otherwise the second.
                if (!reader.IsClosed) reader.Close();

                // -1 means no template id was found, and SZABLON then stays null. Only @idPola
                // matters to this query; the older parameters stay set.
                if (idPola != -1)
                {
                    cp.CommandText = "select p.SZABLON from kategorie_spraw_pola p where p.ID = @idPola";
                    cp.AddParameter("@idPola", idPola);
                    reader = cp.ExecuteReader();
                    if (reader.Read())
                        tabela.Rows[0]["SZABLON"] = reader.IsDBNull(reader.GetOrdinal("SZABLON")) ? null : Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes(reader.GetString(reader.GetOrdinal("SZABLON"))));
                    if (!reader.IsClosed) reader.Close();
                }
            }

            tabela.Columns.Add("CZY_EDYTOWALNY", typeof(bool));
            tabela.Columns.Add("DATA_POBRANIA", typeof(string));
            tabela.Columns.Add("DATA_WYKONANIA", typeof(string));
            tabela.Columns.Add("DATA_WYKONANIA_CZAS", typeof(string));
            tabela.Columns.Add("DATA_WPROWADZENIA", typeof(string));
            tabela.Columns.Add("OS_WPISUJACA_LOGIN", typeof(string));
            tabela.Columns.Add("PODMIOT", typeof(int));
            tabela.Columns.Add("P_ID_ODBIORCY", typeof(int));

            DataRow row = tabela.Rows[0];
            row["CZY_EDYTOWALNY"] = czyEdytowalny;
            // DATA_POBRANIA is filled by GetData with the inherited connectionString, after the
            // provider above has been disposed.
            row["DATA_POBRANIA"] = GetData(connectionString, true);
            row["DATA_WYKONANIA"] = ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(maskaDaty);
            // The time is formatted as hours and minutes, so 9 hours 5 minutes gives 09:05. A null
            // time gives an empty string.
            row["DATA_WYKONANIA_CZAS"] = row.IsNull("DATA_WYKONANIA_CZAS_T") ? "" : ((TimeSpan)row["DATA_WYKONANIA_CZAS_T"]).ToString(@"hh\:mm");
            row["DATA_WPROWADZENIA"] = row.IsNull("DATA_WPROWADZENIA_DT") ? "" : ((DateTime)row["DATA_WPROWADZENIA_DT"]).ToString(maskaDaty);
            // The raw login is saved in OS_WPISUJACA_LOGIN before OS_WPISUJACA is replaced with
            // the name from podajPracownika.
            row["OS_WPISUJACA_LOGIN"] = row["OS_WPISUJACA"];
            if (!row.IsNull("OS_WPISUJACA"))
                row["OS_WPISUJACA"] = podajPracownika((string)row["OS_WPISUJACA"]);

            //odbiorca: 2 - sad, 1 - kontakt, 0 - brak (odwrotnie niz ModyfikatorCzynnosci)
            if (!row.IsNull("ID_SAD"))
            {
                // A court id takes precedence: with both ID_SAD and ID_ODBIORCY set, PODMIOT is 2
                // and P_ID_ODBIORCY holds the court id.
                row["PODMIOT"] = 2;
                row["P_ID_ODBIORCY"] = row["ID_SAD"];
            }
            else if (!row.IsNull("ID_ODBIORCY"))
            {
                row["PODMIOT"] = 1;
                row["P_ID_ODBIORCY"] = row["ID_ODBIORCY"];
            }
            else
                row["PODMIOT"] = 0;

            // The raw columns are dropped last, after every derived value has been read from them.
            tabela.Columns.Remove("DATA_WYKONANIA_DT");
            tabela.Columns.Remove("DATA_WYKONANIA_CZAS_T");
            tabela.Columns.Remove("DATA_WPROWADZENIA_DT");
            tabela.AcceptChanges();

            return tabela;
        }

        public int GetIdSadu(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select id_sad from czynnosci where id = @id";
                cp.AddParameter("@id", id);
                object idSadu = cp.ExecuteScalar();
                // Returns 0 when the record has no court or the query returns no value.
                return idSadu == null || idSadu == DBNull.Value ? 0 : (int)idSadu;
            }
        }

        public DataTable GetKategorie()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select NAZWA as ID, NAZWA, DOMYSLNA, KOLOR, POCZTA from kategorie_czynnosci order by nazwa";

                return cp.ExecuteReader().ToDataTable(2);
            }
        }

        /// <summary>
        /// Describes, one row per field, the values a czynnosci record exchanges with the client.
        /// Each row gives the name, the .NET type name, a maximum length (-1 where none is given),
        /// whether the field is required, an input mask (empty in every row here) and the WYSYLAJ
        /// flag. Rows after the WIRTUALNE POLA marker name values that are not selected from the
        /// czynnosci table, such as PODMIOT and P_ID_ODBIORCY, which GetDaneSzczegolowe derives.
        /// </summary>
        public DataTable GetKonfiguracja()
        {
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
            newRow[0] = "ID";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            // ID_SPRAWY is required and sent, while ID above is optional so that a record can be
            // described before it has an id.
            newRow[0] = "ID_SPRAWY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            // NUMER_PORZADKOWY allows 20 characters and has WYSYLAJ false. DATA_WPROWADZENIA,
            // OS_WPISUJACA, ID_KPIR, ZATWIERDZONA, ID_FIRMY and CZY_EDYTOWALNY are also marked
            // false.
            newRow[0] = "NUMER_PORZADKOWY";
            newRow[1] = "System.String";
            newRow[2] = 20;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "NUMER_WEWNETRZNY";
            newRow[1] = "System.String";
            newRow[2] = 50;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "NUMER_POLECONEGO";
            newRow[1] = "System.String";
            newRow[2] = 50;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "DATA_WYKONANIA";
            newRow[1] = "System.DateTime";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            // A string of at most 5 characters, which fits the hh:mm text that GetDaneSzczegolowe
            // produces.
            newRow[0] = "DATA_WYKONANIA_CZAS";
            newRow[1] = "System.String";
            newRow[2] = 5;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "DATA_WPROWADZENIA";
            newRow[1] = "System.DateTime";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "KATEGORIA";
            newRow[1] = "System.String";
            newRow[2] = 50;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            // The person columns OS_WYKONUJACA, OS_WPISUJACA and OSOBA_FAK allow 5 characters.
            // GetUstawienieSzukaja likewise cuts a login to 5 characters.
            newRow[0] = "OS_WYKONUJACA";
            newRow[1] = "System.String";
            newRow[2] = 5;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OS_WPISUJACA";
            newRow[1] = "System.String";
            newRow[2] = 5;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OSOBA_FAK";
            newRow[1] = "System.String";
            newRow[2] = 5;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "CZAS";
            newRow[1] = "System.Double";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "CZAS_FAK";
            newRow[1] = "System.Double";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OPIS_WYKONANIA";
            newRow[1] = "System.String";
            newRow[2] = 2000;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "UWAGI";
            newRow[1] = "System.String";
            newRow[2] = 700;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_KPIR";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ZATWIERDZONA";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "POCZTOWA";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "OBCIAZYC";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "WWW_UDOST";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "NAZWA_OBIORCY";
            newRow[1] = "System.String";
            newRow[2] = 250;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "WYSYLKA";
            newRow[1] = "System.String";
            newRow[2] = 50;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "DANE_ODBIORCY";
            newRow[1] = "System.String";
            newRow[2] = 1000;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "POLA_DANE";
            newRow[1] = "System.String";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_TERMINU";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_ZADANIA";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            //////WIRTUALNE POLA

            newRow = result.NewRow();
            // PODMIOT and CZY_PRZENIESC_DOKUMENTY are marked required even though neither is a
            // column read from czynnosci.
            newRow[0] = "PODMIOT";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "P_ID_ODBIORCY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "CZY_PRZENIESC_DOKUMENTY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = true;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "ID_FIRMY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = true;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            newRow = result.NewRow();
            newRow[0] = "CZY_EDYTOWALNY";
            newRow[1] = "System.Int32";
            newRow[2] = -1;
            newRow[3] = false;
            newRow[4] = "";
            newRow[5] = false;
            result.Rows.Add(newRow);

            result.AcceptChanges();
            result.TableName = "Czynnosci.GetKonfiguracja";
            return result;
        }

        /// <summary>
        /// Builds the filtered, sorted and paged list through GetListaBase. GeneratorListyCzynnosci
        /// carries every filter value and the approval setting from GetZatwierdzanieCzynnosci.
        /// </summary>
        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, int fakturowanie, int poczta, string os_wykonujaca, string grupa, string data_wykonania_od, string data_wykonania_do, string kategoria, string opis_wykonania, string nazwa_odbiorcy, string wysylka, string numer_wewnetrzny, string numer_porzadkowy, string numer_poleconego, int zatwierdzone, WSBase.PoprzedniaGetLista poprzedniaGetLista, int obciazac, bool pierwszeWejscie)
        {
            GeneratorListyCzynnosci generatorListyCzynnosci = new GeneratorListyCzynnosci(user, fakturowanie, poczta, os_wykonujaca, grupa,
                data_wykonania_od, data_wykonania_do, kategoria, opis_wykonania, nazwa_odbiorcy, wysylka, numer_wewnetrzny, numer_porzadkowy,
                numer_poleconego, zatwierdzone, obciazac, GetZatwierdzanieCzynnosci());

            string poleSortowaniaModified = null;
            // Client sort names are turned into SQL column references. The two name columns point
            // at the f and s aliases, the listed czynnosci columns get the c. prefix, and any
            // other value leaves the sort field null. Only these fixed strings reach the SQL text.
            switch (poleSortowania)
            {
                case "NAZWA_FIRMY":
                    poleSortowaniaModified = "f.NAZWA";
                    break;
                case "NAZWA_SPRAWY":
                    poleSortowaniaModified = "s.NAZWA";
                    break;
            }

            if (new string[] { "ID", "NUMER_PORZADKOWY", "DATA_WYKONANIA", "KATEGORIA", "OS_WYKONUJACA", "CZAS", "CZAS_FAK", "OPIS_WYKONANIA", "UWAGI" }.Contains(poleSortowania))
                poleSortowaniaModified = "c." + poleSortowania;

            // The tree refresh is decided from the caller's pierwszeWejscie before that flag may
            // be forced to true below, so forcing a first entry does not change this decision.
            bool odswiezDrzewo = CzyOdswiezycDrzewo(pierwszeWejscie, poprzedniaGetLista, DAL.TableId.CZYNNOSCI_TABLE_ID);

            // When wymusPierwszeWejscieJesliDaneSieZmienily reports true for the previous list,
            // the request is handled as a first entry.
            if (!pierwszeWejscie && wymusPierwszeWejscieJesliDaneSieZmienily(poprzedniaGetLista, DAL.TableId.CZYNNOSCI_TABLE_ID))
            {
                pierwszeWejscie = true;
            }

            return GetListaBase(id, nrStrony, iloscNaStronie, poleSortowaniaModified, rosnaco, listaFirm, listaSpraw, generatorListyCzynnosci, poprzedniaGetLista, pierwszeWejscie, odswiezDrzewo);
        }

        /// <summary>
        /// Distinct non-null values, each used as both id and nazwa. The next three methods and
        /// GetSposobyWysylki build the same kind of list from other columns.
        /// </summary>
        public DataTable GetNumeryPoleconych()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct numer_poleconego as id, numer_poleconego as nazwa from czynnosci where numer_poleconego is not null order by nazwa";
                return cp.GetDataTable("Czynnosci.GetNumeryPoleconych");
            }
        }

        public DataTable GetNumeryPorzadkowe()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct numer_porzadkowy as id, numer_porzadkowy as nazwa from czynnosci where numer_porzadkowy is not null order by nazwa";
                return cp.GetDataTable("Czynnosci.GetNumeryPorzadkowe");
            }
        }

        public DataTable GetNumeryWewnetrzne()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct numer_wewnetrzny as id, numer_wewnetrzny as nazwa from czynnosci where numer_wewnetrzny is not null order by nazwa";
                return cp.GetDataTable("Czynnosci.GetNumeryWewnetrzne");
            }
        }

        public DataTable GetOdbiorcy()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct nazwa_obiorcy as id, nazwa_obiorcy as nazwa from czynnosci where nazwa_obiorcy is not null order by nazwa";
                return cp.GetDataTable("Czynnosci.GetOdbiorcy");
            }
        }

        public DataTable GetOpisy(string kategoria, int modul)
        {
            //modul - modul, dla ktorego sa opisy (WSModule.Enums.IdTabel: 2 czynnosci, 4 terminy i zadania)
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select ID, OPIS from opisy_czynnosci where kategoria = @kategoria and modul = @modul order by opis";
                cp.AddParameter("@kategoria", kategoria);
                cp.AddParameter("@modul", modul);
                return cp.GetDataTable("Czynnosci.GetOpisy");
            }
        }

        /// <summary>
        /// Reuses GetDaneSzczegolowe, so the same existence check, rights lookup and date
        /// formatting apply, and keeps five columns under the given table name. A null CZAS would
        /// make Field&lt;double&gt; throw.
        /// </summary>
        public DataTable GetSimpleData(int idCzynnosci, string resultTableName)
        {
            return GetDaneSzczegolowe(idCzynnosci).AsEnumerable().
                Select(p => new
                {
                    ID = p.Field<int>("ID"),
                    OPIS_WYKONANIA = p.Field<string>("OPIS_WYKONANIA"),
                    CZAS = p.Field<double>("CZAS"),
                    OS_WYKONUJACA = p.Field<string>("OS_WYKONUJACA"),
                    DATA_WYKONANIA = p.Field<string>("DATA_WYKONANIA")
                }).ToDataTable(resultTableName);
        }

        public DataTable GetSposobyWysylki()
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select distinct wysylka as id, wysylka as nazwa from czynnosci where wysylka is not null order by nazwa";
                return cp.GetDataTable("Czynnosci.GetSposobyWysylki");
            }
        }

        /// <summary>
        /// Offers the cases a czynnosci row may belong to within one company. The first query finds
        /// the record's own case, provided it belongs to idFirmy. Clients get just that row or
        /// nothing. Employees get every open case of the company that their rights allow, plus the
        /// record's own case even when closed, minus the unassigned case.
        /// </summary>
        public DataTable GetSprawy(int id, int idFirmy)
        {
            //pobranie idSprawy czynnosci
            int idSprawyCzynnosci;
            bool idSprawyCzynnosciJest;
            DataTable tabela;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = @"select s.ID, s.NAZWA, 1 as DOMYSLNA 
                                   from czynnosci c join sprawy s on c.id_sprawy = s.id 
                                   where c.id = @idCzynnosci and s.id_firmy = @idFirmy";
                cp.ClearParameters();
                cp.AddParameter("@idFirmy", idFirmy);
                cp.AddParameter("@idCzynnosci", id);

                // This result is kept only to learn the record's current case id.
                DataTable sprawaCzynnosci = cp.ExecuteReader().ToDataTable();

                if (user.JestKlientem)
                {
                    // The same command runs again for clients, returning the record's case with
                    // DOMYSLNA 1 or an empty table.
                    return cp.ExecuteReader().ToDataTable();
                }

                if (sprawaCzynnosci.Rows.Count > 0)
                {
                    idSprawyCzynnosciJest = true;
                    idSprawyCzynnosci = (int)sprawaCzynnosci.Rows[0]["ID"];
                }
                else
                {
                    idSprawyCzynnosciJest = false;
                    idSprawyCzynnosci = 0;
                }

                // The or s.id = @idSprawy branch keeps the record's current case in the list even
                // when it is closed or falls outside prawa_sprawy.
                cp.CommandText = "select distinct s.id, s.nazwa " +
                                    "from sprawy s join prawa_sprawy(1, @login) p on ((s.id = p.id_sprawy and s.zakonczona = 0) or s.id = @idSprawy) and s.id <> @idNieprzypisanej " +
                                    "where s.id_firmy = @idFirmy";
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idSprawy", idSprawyCzynnosci);
                cp.AddParameter("@idNieprzypisanej", GetIdSprawyNieprzypisanej());
                cp.AddParameter("@idFirmy", idFirmy);

                tabela = cp.ExecuteReader().ToDataTable();
                tabela.Columns.Add("DOMYSLNA", typeof(bool));

                // DOMYSLNA marks the record's current case. For a record in case 12, only the row
                // with ID 12 is true.
                for (int i = 0; i < tabela.Rows.Count; i++)
                    tabela.Rows[i]["DOMYSLNA"] = idSprawyCzynnosciJest && ((int)tabela.Rows[i]["ID"] == idSprawyCzynnosci);
            }
            // For id 0 the first listed case is marked as the default as well.
            if (id.Equals(0) && tabela.Rows.Count > 0)
                tabela.Rows[0]["DOMYSLNA"] = true;
            return tabela;
        }

        /// <summary>
        /// Always returns one row. SZABLON is DBNull when no template is linked to the category, an
        /// empty string when the template column is null, and otherwise the re-decoded text, as in
        /// GetDaneSzczegolowe.
        /// </summary>
        public DataTable GetSzablon(string kategoria)
        {
            DataTable result = new DataTable("Czynnosci.GetSzablon");
            result.Columns.Add("SZABLON");
            // The row is added up front so the table has exactly one row whether or not the lookup
            // finds anything.
            result.Rows.Add(result.NewRow());

            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DbDataReader reader = null;
                cp.CommandText = "select p.SZABLON " +
                                 "from kategorie_czynnosci k join kategorie_spraw_pola p " +
                                 "on k.NAZWA = @nazwa and k.ID_POLA = p.ID";
                cp.AddParameter("@nazwa", kategoria);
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
        /// Lists the terminy rows linked to a czynnosci row through czynnosci_terminy. Clients see
        /// all linked rows. Employees see only rows in prawa_terminy for their login, narrowed by
        /// PrTerGrupy: 1 for a shared group, 2 for the login itself, over the performer and the
        /// entering person.
        /// </summary>
        public DataTable GetTerminy(int id)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (user.JestKlientem)
                {
                    cp.CommandText = @"select t.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, OS_WYKONUJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT 
								   from terminy t 
										join czynnosci_terminy ct on t.id = ct.id_terminy where ct.id_czynnosci = @idCzynnosci";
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
										join czynnosci_terminy ct on t.id = ct.id_terminy where ct.id_czynnosci = @idCzynnosci " + whereString;
                    cp.AddParameter("@login", user.Login);
                }
                cp.AddParameter("@idCzynnosci", id);
                result = cp.GetDataTable("Czynnosci.GetTerminy");

                result.Columns.Add("DATA_OD", typeof(string));
                result.Columns.Add("DATA_DO", typeof(string));
                result.Columns.Add("DATA_WYKONANIA", typeof(string));
                for (int i = 0; i < result.Rows.Count; i++)
                {
                    DataRow row = result.Rows[i];
                    row.BeginEdit();
                    // DATA_WYKONANIA may be null and then becomes an empty string. DATA_OD and
                    // DATA_DO are cast directly and must be set.
                    row["DATA_WYKONANIA"] = row.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)row["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_OD"] = ((DateTime)row["DATA_OD_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row["DATA_DO"] = ((DateTime)row["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    row.EndEdit();
                }
                // The raw _DT columns are dropped only after every row is converted.
                result.Columns.Remove("DATA_WYKONANIA_DT");
                result.Columns.Remove("DATA_OD_DT");
                result.Columns.Remove("DATA_DO_DT");
                result.AcceptChanges();
            }
            return result;
        }

        /// <summary>
        /// Returns the saved search filter for this module as client XML. A null from
        /// getUstawieniaSzukaja is returned as null. An empty string means nothing is saved, and a
        /// default is built from the employee's sz_czynnosci_wykonawca and sz_czynnosci_fakt
        /// columns.
        /// </summary>
        public string GetUstawienieSzukaja()
        {
            string xml = getUstawieniaSzukaja("czy");

            if (xml == null)
                return null;

            if (xml.Equals(String.Empty))
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    cp.CommandText = "select sz_czynnosci_wykonawca, sz_czynnosci_fakt from PRACOWNICY where symbol=@symbol";
                    // The symbol is the trimmed login cut to at most 5 characters, so "ABCDEFG"
                    // becomes "ABCDE" and "AB" stays "AB".
                    cp.AddParameter("@symbol", user.Login.Trim().Substring(0, Math.Min(5, user.Login.Trim().Length)));
                    DbDataReader reader = cp.ExecuteReader();
                    bool jestPracownik = reader.Read();

                    // Without an employee row, or with null columns, the performer filter is empty
                    // and Fakturowane is -1.
                    string wykonawca = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_czynnosci_wykonawca")) ? "" : (string)reader["sz_czynnosci_wykonawca"];
                    int fakturowane = !jestPracownik || reader.IsDBNull(reader.GetOrdinal("sz_czynnosci_fakt")) ? -1 : (int)reader["sz_czynnosci_fakt"];

                    XDocument doc = new XDocument();

                    // The default holds two properties in a classes/class/properties/property
                    // tree: OsobaWykCz as String and Fakturowane as Integer.
                    doc.Add(
                        new XElement("classes",
                            new XElement("class",
                                new XElement("properties",
                                    new XElement("property",
                                        new XAttribute("name", "OsobaWykCz"),
                                        new XAttribute("type", "String"),
                                        wykonawca),
                                     new XElement("property",
                                        new XAttribute("name", "Fakturowane"),
                                        new XAttribute("type", "Integer"),
                                        fakturowane)))));
                    xml = doc.ToString();
                }
            }

            // Each SetField links a stored property name to a filter name and type. The target
            // names mirror the filter parameters of GetLista, such as FAKTUROWANIE, POCZTA and
            // OS_WYKONUJACA.
            XmlFilterReader xmlFilterReader = new XmlFilterReader(xml);
            xmlFilterReader.SetField("Fakturowane", "FAKTUROWANIE", "Integer");
            xmlFilterReader.SetField("Pocztowe", "POCZTA", "Integer");
            xmlFilterReader.SetField("OsobaWykCz", "OS_WYKONUJACA", "String");
            xmlFilterReader.SetField("GrupaCz", "GRUPA", "String");
            xmlFilterReader.SetField("DataWykOd", "DATA_WYKONANIA_OD", "DateTime");
            xmlFilterReader.SetField("DataWykDo", "DATA_WYKONANIA_DO", "DateTime");
            xmlFilterReader.SetField("PriorCz", "KATEGORIA", "String");
            xmlFilterReader.SetField("OpisCz", "OPIS_WYKONANIA", "String");
            xmlFilterReader.SetField("Odbiorca", "NAZWA_ODBIORCY", "String");
            xmlFilterReader.SetField("Wysylka", "WYSYLKA", "String");
            xmlFilterReader.SetField("NumerWewC", "NUMER_WEWNETRZNY", "String");
            xmlFilterReader.SetField("NumerPorzC", "NUMER_PORZADKOWY", "String");
            xmlFilterReader.SetField("NumerPolC", "NUMER_POLECONEGO", "String");
            xmlFilterReader.SetField("Zatwierdzone", "ZATWIERDZONE", "Integer");
            xmlFilterReader.SetField("Obciazyc", "OBCIAZAC", "Integer");
            return xmlFilterReader.GetClientXml();
        }

        /// <summary>
        /// Lists zadania linked to a czynnosci row through czynnosci_zadania. Employees see only
        /// rows in prawa_zadania for their login. With PrZadGrupy 1, the performer, ordering or
        /// entering person must share a group with the login; with 2, one of them must be the
        /// login.
        /// </summary>
        public DataTable GetZadania(int id)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DataTable zadania;

                if (user.JestKlientem)
                {
                    cp.CommandText = @"select z.ID, OPIS, DATA_OD as DATA_OD_DT, DATA_DO as DATA_DO_DT, CZAS, OS_WYKONUJACA, OS_ZLECAJACA, DATA_WYKONANIA as DATA_WYKONANIA_DT, STATUS, PRIORYTET
								   from zadania z 
									join czynnosci_zadania cz on z.id = cz.id_zadania where cz.id_czynnosci = @idCzynnosci";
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
									join czynnosci_zadania cz on z.id = cz.id_zadania where cz.id_czynnosci = @idCzynnosci " + filtrOsWpr;
                }

                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@idCzynnosci", id);
                zadania = cp.GetDataTable("Czynnosci.GetZadania");

                zadania.Columns.Add("DATA_DO", typeof(string));
                zadania.Columns.Add("DATA_OD", typeof(string));
                zadania.Columns.Add("DATA_WYKONANIA", typeof(string));

                for (int i = 0; i < zadania.Rows.Count; i++)
                {
                    DataRow drow = zadania.Rows[i];
                    drow.BeginEdit();

                    // DATA_DO is required. DATA_WYKONANIA and DATA_OD may be null and then become
                    // empty strings.
                    drow["DATA_WYKONANIA"] = drow.IsNull("DATA_WYKONANIA_DT") ? "" : ((DateTime)drow["DATA_WYKONANIA_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    drow["DATA_DO"] = ((DateTime)drow["DATA_DO_DT"]).ToString(BOKonfiguracja.MaskaDaty());
                    drow["DATA_OD"] = drow.IsNull("DATA_OD_DT") ? "" : ((DateTime)drow["DATA_OD_DT"]).ToString(BOKonfiguracja.MaskaDaty());

                    drow.EndEdit();
                }

                zadania.Columns.Remove("DATA_WYKONANIA_DT");
                zadania.Columns.Remove("DATA_DO_DT");
                zadania.Columns.Remove("DATA_OD_DT");
                zadania.AcceptChanges();

                return zadania;
            }
        }

        /// <summary>
        /// Saves a czynnosci row and its links in one transaction. ModyfikatorCzynnosci gets the
        /// ids of the unassigned company and case, and the generic insert returns a table whose
        /// UDALO_SIE flag decides the outcome. On success the links are replaced for dane["ID"],
        /// which must hold the record id by then, and the transaction is committed. Otherwise it is
        /// rolled back, and the result table is returned either way.
        /// </summary>
        public DataTable Insert(bool wymusUpdate, DateTime date, Dictionary<string, string> dane, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan, List<int> idDolaczonychTerminow, List<int> idDolaczonychDokumentow)
        {
            DataTable result;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.BeginTransaction();

                ModyfikatorCzynnosci modyfikator = new ModyfikatorCzynnosci(GetIdFirmyNieprzypisanej(), GetIdSprawyNieprzypisanej());

                result = insert(cp, DAL.TableId.CZYNNOSCI_TABLE_ID, "czynnosci", modyfikator, wymusUpdate, date, dane);

                if ((bool)result.Rows[0]["UDALO_SIE"])
                {
                    int id = int.Parse(dane["ID"]);
                    // The link updates run inside the same transaction, so the commit stores the
                    // record and its links together.
                    UpdateKosztowCzynnosci(cp, id, idDolaczonychKosztow);
                    UpdateZadanCzynnosci(cp, id, idDolaczonychZadan);
                    UpdateTerminowCzynnosci(cp, id, idDolaczonychTerminow);
                    UpdateDokumentowCzynnosci(cp, id, idDolaczonychDokumentow);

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
        /// Replaces all cost links: every existing row for the record is deleted, then one row per
        /// listed id is inserted with an id drawn from a database generator. An empty list leaves
        /// no links, and a repeated id is inserted twice.
        /// </summary>
        private void UpdateKosztowCzynnosci(ConnectionProvider cp, int idCzynnosci, List<int> idDolaczonychKosztow)
        {
            cp.CommandText = "delete from czynnosci_koszty where id_czynnosci = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idCzynnosci);
            cp.ExecuteNonQuery();

            foreach (int idKosztu in idDolaczonychKosztow)
            {
                cp.CommandText = "insert into czynnosci_koszty(id,id_koszty,id_czynnosci) values(GEN_ID(GEN_CZYNNOSCI_KOSZTY, 1),@id_kosztu,@id_czynnosci)";
                cp.ClearParameters();
                cp.AddParameter("@id_kosztu", idKosztu);
                cp.AddParameter("@id_czynnosci", idCzynnosci);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replacement, for zadania links.
        /// </summary>
        private void UpdateZadanCzynnosci(ConnectionProvider cp, int idCzynnosci, List<int> idDolaczonychZadan)
        {
            cp.CommandText = "delete from czynnosci_zadania where id_czynnosci = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idCzynnosci);
            cp.ExecuteNonQuery();

            foreach (int idZadania in idDolaczonychZadan)
            {
                cp.CommandText = "insert into czynnosci_zadania(id,id_zadania,id_czynnosci) values(GEN_ID(GEN_CZYNNOSCI_KOSZTY, 1),@id_zadania,@id_czynnosci)";
                cp.ClearParameters();
                cp.AddParameter("@id_zadania", idZadania);
                cp.AddParameter("@id_czynnosci", idCzynnosci);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same delete-then-insert replacement, for terminy links.
        /// </summary>
        private void UpdateTerminowCzynnosci(ConnectionProvider cp, int idCzynnosci, List<int> idDolaczonychTerminow)
        {
            cp.CommandText = "delete from czynnosci_terminy where id_czynnosci = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", idCzynnosci);
            cp.ExecuteNonQuery();

            foreach (int idTerminu in idDolaczonychTerminow)
            {
                cp.CommandText = "insert into czynnosci_terminy(id,id_czynnosci,id_terminy) values(GEN_ID(GEN_CZYNNOSCI_TERMINY_ID, 1), @id_czynnosci, @id_terminu)";
                cp.ClearParameters();
                cp.AddParameter("@id_terminu", idTerminu);
                cp.AddParameter("@id_czynnosci", idCzynnosci);
                cp.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Documents are synchronised by difference rather than delete-then-insert. Links missing
        /// from the new list are deleted one by one, and only ids not yet linked are inserted, so
        /// kept link rows keep their ids. With current links {1, 2} and new list {2, 3}, link 1 is
        /// deleted, 2 is kept and 3 is inserted.
        /// </summary>
        private void UpdateDokumentowCzynnosci(ConnectionProvider cp, int id, List<int> idDolaczonychDokumentow)
        {
            List<int> idDokumentowCzynnosci = new List<int>();

            cp.CommandText = "select dokument_id from DOKUMENTY_TERMINY_CZYNNOSCI where czynnosc_id = @id";
            cp.ClearParameters();
            cp.AddParameter("@id", id);
            DbDataReader reader = cp.ExecuteReader();

            while (reader.Read())
            {
                idDokumentowCzynnosci.Add((int)reader["dokument_id"]);
            }
            // The reader is closed before the delete and insert commands run on the same provider.
            reader.Close();

            List<int> idDoUsuniecia = idDokumentowCzynnosci.Where(x => !idDolaczonychDokumentow.Contains(x)).ToList();

            foreach (var idDokumentu in idDoUsuniecia)
            {
                cp.CommandText = "delete from DOKUMENTY_TERMINY_CZYNNOSCI where czynnosc_id = @id and dokument_id = @idDokumentu";
                cp.ClearParameters();
                cp.AddParameter("@id", id);
                cp.AddParameter("@idDokumentu", idDokumentu);
                cp.ExecuteNonQuery();
            }

            foreach (int idDokumentu in idDolaczonychDokumentow)
            {
                if (!idDokumentowCzynnosci.Contains(idDokumentu))
                {
                    cp.CommandText = "INSERT INTO DOKUMENTY_TERMINY_CZYNNOSCI (ID, DOKUMENT_ID, CZYNNOSC_ID) values (GEN_ID(GEN_DOK_CZY_TER,1), @idDokumentu, @idCzynnosci)";
                    cp.ClearParameters();
                    cp.AddParameter("@idCzynnosci", id);
                    cp.AddParameter("@idDokumentu", idDokumentu);
                    cp.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets OBCIAZYC to 0 on the given records through ustawFlage, subject to its rights check
        /// and ID_KPIR condition.
        /// </summary>
        public void NieObciazaj(int[] id, BOUser user)
        {
            ustawFlage(id, user, "OBCIAZYC = 0");
        }

        /// <summary>
        /// Sets ZATWIERDZONA to 1 in the same way.
        /// </summary>
        public void Zatwierdz(int[] id, BOUser user)
        {
            ustawFlage(id, user, "ZATWIERDZONA = 1");
        }

        //Zmienia flage niezafakturowanych czynnosci, do ktorych uzytkownik ma prawo edycji
        private void ustawFlage(int[] id, BOUser user, string ustawienie)
        {
            // Nothing happens unless the passed user has a positive PrCzynnosci. The user argument
            // decides, not the instance field.
            if (user.PrCzynnosci > 0)
            {
                foreach (int idCzynnosci in id)
                {
                    bool czyEdytowalnaPozycja = false;
                    // Each id gets one provider for the rights check and a separate one for the
                    // update.
                    using (ConnectionProvider cp = CreateConnectionProvider())
                    {
                        // Only a right value above 1 allows the change. Ids that fail the check
                        // are skipped without error.
                        czyEdytowalnaPozycja = getPrawo(user, user.PrCzynnosciAdmin, user.PrCzynnosci, "czynnosci", idCzynnosci, cp) > 1;
                    }

                    if (czyEdytowalnaPozycja)
                    {
                        using (ConnectionProvider cp = CreateConnectionProvider())
                        {
                            // The id_kpir is null condition leaves records that already have an
                            // ID_KPIR unchanged. ustawienie is one of the fixed fragments passed
                            // by the two public wrappers.
                            cp.CommandText = "update czynnosci set " + ustawienie + " where id_kpir is null and id = @id";
                            cp.AddParameter("@id", idCzynnosci);
                            cp.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clients can never edit. Others can edit only when getPrawo returns exactly
        /// BOUser.Prawo.Edycja for this record, checked on the caller's provider.
        /// </summary>
        public bool czyEdycjaCzynnosci(BOUser user, int id, DAL.ConnectionProvider cp)
        {
            if (user.JestKlientem)
                return false;
            if (getPrawo(user, user.PrCzynnosciAdmin, user.PrCzynnosci, "czynnosci", id, cp) == (int)BOUser.Prawo.Edycja)
                return true;
            return false;
        }

    }
}
