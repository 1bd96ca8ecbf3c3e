/*
 * Base class for web-service modules that share a connection string and the current user. Methods
 * that touch the database open a new ConnectionProvider per call from both of them. It reads
 * settings and the server clock, checks per-record rights, builds paged list DataSets with company
 * and matter tree tables, deletes rows with readable foreign-key messages, and builds and runs
 * validated insert and update statements. For list loading, the caller passes in a
 * PoprzedniaGetLista object that lives between calls; it holds the last filter, id lists, rows,
 * tree tables, timestamps and total count that the next call compares against. The ids of the
 * unassigned company and matter are cached in BOKonfiguracja after the first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using DAL;
using BO;
using System.Globalization;
using System.Xml;
using System.Text.RegularExpressions;
using WSModule.ListGenerators;
using WSModule.InsertModifiers;
using System.Security.Principal;
using NLog;
using ListRowDeclaration = WSModule.ListGenerators.ListRowDeclaration;

namespace WSModule
{
    /// <summary>
    /// Subclasses must have connectionString and user set, through a constructor or SetUser, before
    /// any method that calls CreateConnectionProvider.
    /// </summary>
    public class WSBase
    {
        /// <summary>
        /// Set only by the four-argument constructor; with the other constructors it stays null.
        /// </summary>
        protected WSDokumentyDms dokumentyDms;

        /// <summary>
        /// Current user. CreateConnectionProvider, GetBlokady, podajPracownika, getFiltryFlag and
        /// both GetListaBase variants read it. getPrawo and Delete take their own user argument
        /// instead.
        /// </summary>
        protected BO.BOUser user;
        private Logger logger = LogManager.GetCurrentClassLogger();

        protected WSBase()
        {            
        }
        /// <summary>
        /// Stores the connection string and user; dokumentyDms is left null.
        /// </summary>
        protected WSBase(string connectionString, BO.BOUser user,string prawo)
        {
            this.user = user;
            this.connectionString = connectionString;
        }
        protected WSBase(string connectionString, BO.BOUser user, string prawo, WSDokumentyDms dokumentyDms)
        {
            this.user = user;
            this.connectionString = connectionString;
            this.dokumentyDms = dokumentyDms;
        }
        /// <summary>
        /// Replaces the user for all later calls, because every provider created afterwards is
        /// built with this field.
        /// </summary>
        public void SetUser(BO.BOUser user)
        {
            this.user = user;
        }
        
        /// <summary>
        /// Each call returns a new provider that the caller owns and must dispose, which is why
        /// callers wrap it in using.
        /// </summary>
        protected ConnectionProvider CreateConnectionProvider()
        {
            return new ConnectionProvider(connectionString, user);
        }
        
        protected string connectionString;
        /// <summary>
        /// The three masks are field initializers, so they are read from BOKonfiguracja once, when
        /// the instance is constructed. The insert method uses maskaDatyICzasu to format the KIEDY
        /// column.
        /// </summary>
        protected string maskaDaty = BOKonfiguracja.MaskaDaty();
        protected string maskaCzasu = BOKonfiguracja.MaskaCzasu();
        protected string maskaDatyICzasu = BOKonfiguracja.MaskaDatyICzasu();
        protected string nieprzypisany = "!@nieprzypisany@!";

        /// <summary>
        /// Returns null unchanged. Otherwise it removes every character that is neither a letter, a
        /// digit nor whitespace, then trims. Strings are immutable, so foreach walks the original
        /// text while pozycja tracks the index in the shrinking copy. It advances only when a
        /// character is kept. For "a-b " the '-' is removed at index 1, giving "ab ", and the trim
        /// gives "ab".
        /// </summary>
        protected string popraw(string lancuch)
        {
            if(lancuch == null)
                return lancuch;
            int pozycja = 0;
            foreach(Char ch in lancuch)
            {
                if(!Char.IsLetterOrDigit(ch) && !Char.IsWhiteSpace(ch))
                    lancuch = lancuch.Remove(pozycja, 1);
                else
                    pozycja++;
            }
            lancuch = lancuch.Trim();
            return lancuch;
        }
        
        /// <summary>
        /// Date-only variant of the overload below.
        /// </summary>
        public string GetData(string connectionString)
        {
            return GetData(connectionString, false);
        }

        /// <summary>
        /// Reads current_timestamp from the one-row rdb$database table, so the value comes from the
        /// database server's clock and not the web server's. It is formatted with the date mask, or
        /// the date-and-time mask when withTime is true. A missing row raises error 80042. It uses
        /// the connectionString argument, not the field.
        /// </summary>
        public string GetData(string connectionString, bool withTime)
        {
            string sReturn;
            using (ConnectionProvider cp = new ConnectionProvider(connectionString, user))
            {
                cp.CommandText = "select current_timestamp from rdb$database";
                DbDataReader dr = cp.ExecuteReader();
                if (dr.Read())
                {
                    if (withTime)
                        sReturn = dr.GetDateTime(0).ToString(BOKonfiguracja.MaskaDatyICzasu());
                    else
                        sReturn = dr.GetDateTime(0).ToString(BOKonfiguracja.MaskaDaty());
                    // The reader is closed before the connection so the provider can close
                    // cleanly.
                    dr.Close();
                }
                else
                    throw new BOException("80042");//Błąd odczytu daty
                cp.Connection.Close();
            }            
            return sReturn.Trim();
        }
        /// <summary>
        /// Returns true when the table's last modification time is later than the time stored in
        /// poprzedniaGetLista, or when both are DateTime.MinValue, meaning nothing has ever been
        /// recorded. Example: stored 10:00 and database 10:05 gives true; both 10:05 gives false.
        /// </summary>
        protected bool wymusPierwszeWejscieJesliDaneSieZmienily(PoprzedniaGetLista poprzedniaGetLista, int idTabeli)
        {
            using (var cp = CreateConnectionProvider())
            {
                DateTime dataOstatniejModyfikacji = cp.DataOstatniejModyfikacji(idTabeli);

                if (poprzedniaGetLista.DataAktualizacjiDanych.CompareTo(dataOstatniejModyfikacji) < 0 || (dataOstatniejModyfikacji.Equals(DateTime.MinValue) && poprzedniaGetLista.DataAktualizacjiDanych.Equals(DateTime.MinValue)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the company whose name equals BOKonfiguracja.Nieprzypisany(). If no row
        /// matches, the null scalar cannot be unboxed to int, and the caller turns that failure
        /// into error 80009.
        /// </summary>
        private int getIdNieprzypisanejFirmy(ConnectionProvider connectionProvider)
        {
            connectionProvider.CommandText = "select id from firmy where nazwa = @nazwa";
            connectionProvider.AddParameter("@nazwa", BOKonfiguracja.Nieprzypisany());
            return (int)connectionProvider.ExecuteScalar();
        }

        /// <summary>
        /// Same lookup for the matters table; a missing row ends up as error 80010 in the caller.
        /// </summary>
        private int getIdNieprzypisanejSprawy(ConnectionProvider connectionProvider)
        {
            connectionProvider.CommandText = "select id from sprawy where nazwa = @nazwa";
            connectionProvider.AddParameter("@nazwa", BOKonfiguracja.Nieprzypisany());
            return (int)connectionProvider.ExecuteScalar();
        }

        /// <summary>
        /// Lazy cache: 0 means "not loaded yet". Once loaded, the id is kept in BOKonfiguracja and
        /// reused without a query. Any failure, including a missing row, is reported as error
        /// 80009.
        /// </summary>
        public int GetIdFirmyNieprzypisanej()
        {
            try
            {
                if (BOKonfiguracja.IdNieprzypisanejFirmy == 0)
                    using (var cp = CreateConnectionProvider())
                        BOKonfiguracja.IdNieprzypisanejFirmy = getIdNieprzypisanejFirmy(cp);
                return BOKonfiguracja.IdNieprzypisanejFirmy;
            }
            catch (Exception)
            {
                throw new BOException("80009");//Błąd pobierania identyfikatora firmy biblioteki
            }
        }

        /// <summary>
        /// Same caching pattern as GetIdFirmyNieprzypisanej, using
        /// BOKonfiguracja.IdNieprzypisanejSprawy. Failures become error 80010.
        /// </summary>
        public int GetIdSprawyNieprzypisanej()
        {
            try
            {
                if (BOKonfiguracja.IdNieprzypisanejSprawy == 0)
                    using (var cp = CreateConnectionProvider())
                        BOKonfiguracja.IdNieprzypisanejSprawy = getIdNieprzypisanejSprawy(cp);
                return BOKonfiguracja.IdNieprzypisanejSprawy;
            }
            catch
            {
                throw new BOException("80010");//Błąd pobierania identyfikatora sprawy biblioteki
            }
        }

        /// <summary>
        /// Returns the value from the first row of FAKTURY_USTAWIENIA, or 0 when the table has no
        /// row.
        /// </summary>
        public int GetZatwierdzanieCzynnosci()
        {
            int zatwierdzanieCzynnosci = 0;

            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select ZATWIERDZANIE_CZYNNOSCI from FAKTURY_USTAWIENIA";
                DbDataReader dr = cp.ExecuteReader();

                if (dr.Read())
                {
                    zatwierdzanieCzynnosci = dr.GetInt32(dr.GetOrdinal("ZATWIERDZANIE_CZYNNOSCI"));
                }
            }

            return zatwierdzanieCzynnosci;
        }

        /// <summary>
        /// True only when the setting equals exactly 1. A missing row, or any other value, gives
        /// false.
        /// </summary>
        public bool GetUkryjNieaktywneWSzukaju()
        {
            int ukryjNieaktywneWszukaju = 0;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select UKRYJ_NIEAKTYWNYCH_W_SZUKAJU from USTAWIENIA";
                DbDataReader dr = cp.ExecuteReader();
                if (dr.Read())
                {
                    ukryjNieaktywneWszukaju = dr.GetInt32(dr.GetOrdinal("UKRYJ_NIEAKTYWNYCH_W_SZUKAJU"));
                }
            }
            return ukryjNieaktywneWszukaju == 1;
        }

        public List<int> IdSprawDlaFirm(int[] idFirm, int[] idSpraw)
        {
            if (idSpraw.Length == 0 && idFirm.Length == 0)
                return new List<int>();
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                StringBuilder query = new StringBuilder("select distinct s.id from sprawy s where ");
                for (int i = 0; i < idFirm.Length; i++)
                {
                    query.Append("s.id_firmy = @idFirmy").Append(i);
                    if (i < idFirm.Length - 1)
                        query.Append(" or ");
                    cp.AddParameter("@idFirmy" + i, idFirm[i]);
                }
                for (int i = 0; i < idSpraw.Length; i++)
                {
                    // An " or " is needed before a matter condition unless it is the very first
                    // condition of the whole where clause.
                    if (idFirm.Length > 0 || i > 0)
                        query.Append(" or ");
                    query.Append("s.id = @idSprawy").Append(i);
                    cp.AddParameter("@idSprawy" + i, idSpraw[i]);
                }

                cp.CommandText = query.ToString();
                List<int> sprawy = new List<int>();
                DbDataReader dr = cp.ExecuteReader();
                while (dr.Read())
                    sprawy.Add(dr.GetInt32(0));
                return sprawy;
            }
        }

        /// <summary>
        /// Thin wrapper that opens its own provider for ConnectionProvider.IdFirmyDlaSprawy.
        /// </summary>
        public int IdFirmyDlaSprawy(int idSpraw)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
                return cp.IdFirmyDlaSprawy(idSpraw);
        }

        public int getPrawo(BOUser user, int prawoModulAdmin, int prawo, string nazwa, int id, ConnectionProvider cp)
        {
            if (user.JestKlientem)
            {
                if (nazwa.Equals("firmy") && user.PrFirmy > 0)
                    return 1;
                if (nazwa.Equals("sprawy") && user.PrSprawy > 0)
                    return 1;
                if (nazwa.Equals("czynnosci") && user.PrCzynnosci > 0)
                    return 1;
                if (nazwa.Equals("terminy") && user.PrKalendarz > 0)
                    return 1;
                if (nazwa.Equals("zadania") && user.PrZadania > 0)
                    return 1;
                if ((nazwa.Equals("dokumenty") || nazwa.Equals("dokumentyDms")) && user.PrDokumenty > 0)
                    return 1;
                if (nazwa.Equals("koszty") && user.PrKoszty > 0)
                    return 1;
                return 0;
            }

            // Defaults meaning "no lock": -1 days and DateTime.MinValue. For activities,
            // GetBlokady may overwrite them from the settings table.
            int iloscDni = -1;
            DateTime czynnosciBlokujPrzedData = DateTime.MinValue;

            // Only the SQL text is chosen here; parameters are added later, separately for each
            // rights level. For "czynnosci" the SQL is built later, because it depends on the lock
            // settings.
            if (nazwa.Equals("firmy"))
                cp.CommandText = "select id_firmy from prawa_firmy(@prawo,@login) where id_firmy=@id";
            else if (nazwa.Equals("sprawy"))
                cp.CommandText = "select id_sprawy from prawa_sprawy(@prawo,@login) where id_sprawy=@id";
            else if (nazwa.Equals("czynnosci"))
                GetBlokady(ref iloscDni, ref czynnosciBlokujPrzedData);
            else if (nazwa.Equals("terminy"))
                cp.CommandText = "select id_terminu from prawa_terminy(@prawo,@login) where id_terminu=@id";
            else if (nazwa.Equals("zadania"))
                cp.CommandText = "select id_zadania from prawa_zadania(@prawo,@login) where id_zadania=@id";
            else if (nazwa.Equals("dokumenty"))
                cp.CommandText = "select id_dokumentu from prawa_dokumenty(@prawo,@login) where id_dokumentu=@id";
            else if (nazwa.Equals("dokumentyDms"))
                cp.CommandText = "select id_dokumentu from prawa_dokumenty(@prawo,@login) where id_dokumentu= (select id_dokumentu from dokumenty_wersje where id = @id)";
            else if (nazwa.Equals("koszty"))
                cp.CommandText = "select id_kosztu from prawa_koszty(@prawo,@login) where id_kosztu=@id";

            if (user.PrAdmin > 0 || prawoModulAdmin > 0)
                if (prawo == 2)
                    return 2;

            if (prawo >= 2)
            {
                cp.ClearParameters();
                cp.AddParameter("@prawo", 2);
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@id", id);

                if (nazwa.Equals("czynnosci"))
                {
                    // The time lock applies only when a day limit or a cutoff date is configured.
                    if (iloscDni > -1 || czynnosciBlokujPrzedData != DateTime.MinValue)
                    {
                        //dla wersji fv i prawa czynnosciami mniejszave niz 3 stosuj blokade
                        if (user.Licencja.TypKlucza == 0 || (int)user.Licencja.TypKlucza >= 1 && (user.PrFakturowanie < 2 && user.PrCzynnosci < 3))
                        {
                            // The activity passes only if it is at most @iloscDni whole days old
                            // and was performed on or after the cutoff date. A day limit of -1
                            // becomes int.MaxValue, so only the date counts. Example: with a limit
                            // of 7, an activity 10 days old gives floor(10) > 7, no row is found,
                            // and the user can get at most level 1 below.
                            cp.CommandText = "select id_czynnosci from prawa_czynnosci(@prawo,@login) where id_czynnosci=@id and id_czynnosci in" +
                                "(select id from czynnosci where id = @id and floor(current_timestamp-data_wykonania ) <= @iloscDni and data_wykonania >= @czynnosciBlokujPrzedData)";
                            cp.AddParameter("@iloscDni", iloscDni == -1 ? int.MaxValue : iloscDni);
                            cp.AddParameter("@czynnosciBlokujPrzedData", czynnosciBlokujPrzedData);
                        }
                        else
                            cp.CommandText = "select id_czynnosci from prawa_czynnosci(@prawo,@login) where id_czynnosci=@id";
                    }
                    else
                        cp.CommandText = "select id_czynnosci from prawa_czynnosci(@prawo,@login) where id_czynnosci=@id";
                }

                // Any returned row means the user holds level 2 for this id.
                DbDataReader dr = cp.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return 2;
                }
                dr.Close();
            }

            // For admins, any positive request that did not return 2 above is granted level 1
            // without a query.
            if (user.PrAdmin > 0 || prawoModulAdmin > 0)
                if (prawo > 0)
                    return 1;
            if (prawo > 0)
            {
                cp.ClearParameters();
                cp.AddParameter("@prawo", 1);
                cp.AddParameter("@login", user.Login);
                cp.AddParameter("@id", id);

                // The level-1 check for activities uses the query without the time lock, so a
                // locked activity can still be read at level 1.
                if (nazwa.Equals("czynnosci"))
                    cp.CommandText = "select id_czynnosci from prawa_czynnosci(@prawo,@login) where id_czynnosci=@id";

                DbDataReader dr = cp.ExecuteReader();
                if (dr.Read())
                {
                    dr.Close();
                    return 1;
                }
                dr.Close();
            }
            return 0;
        }

        /// <summary>
        /// Fills the ref arguments from faktury_ustawienia, but only when the same license and
        /// rights condition used in getPrawo holds. Otherwise, and for NULL columns or a missing
        /// row, the values the caller passed in stay unchanged.
        /// </summary>
        public void GetBlokady(ref int iloscDni, ref DateTime czynnosciBlokujPrzedData)
        {
            //dla wersji fv i prawa czynnosciami mniejszave niz 3 stosuj blokade
            if (user.Licencja.TypKlucza == 0 || (int)user.Licencja.TypKlucza >= 1 && (user.PrFakturowanie < 2 && user.PrCzynnosci < 3))
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    cp.CommandText = "select czynnosci_ilosc_dni, CZYNNOSCI_BLOKUJ_PRZED_DATA from faktury_ustawienia";
                    DbDataReader dr = cp.ExecuteReader();
                    if (dr.Read())
                    {
                        if (!dr.IsDBNull(0))
                            iloscDni = dr.GetInt32(0);
                        if (!dr.IsDBNull(1))
                            czynnosciBlokujPrzedData = dr.GetDateTime(1);
                    }
                    if (!dr.IsClosed)
                    {
                        dr.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns "" for a null or empty login without querying. Otherwise it returns "SYMBOL:
        /// IMIE NAZWISKO" with each part trimmed. If no employee matches, ExecuteScalar gives null
        /// and null is returned.
        /// </summary>
        protected string podajPracownika(string login)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                if (string.IsNullOrEmpty(login))
                    return "";
                cp.CommandText = "select first 1 trim(SYMBOL) || ': ' || trim(IMIE) || ' ' || trim(NAZWISKO) as NAZWA from pracownicy where symbol = @symbol";
                cp.AddParameter("@symbol", login.Trim());
                return (string)cp.ExecuteScalar();
            }
        }
        /// <summary>
        /// Builds an XML document with a declaration, a root KP element with Typ="Klienci", and one
        /// Poz child carrying clientId, clientName, operation, Mail and Status. Null or empty
        /// arguments become empty attributes, so all five attributes are always present.
        /// </summary>
        protected XmlDocument getChangeFirmXml(string clientId, string clientName, string operation, string mail, string status)
        {
            XmlDocument activeServices = new XmlDocument();
            activeServices.AppendChild(activeServices.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement kpElement = activeServices.CreateElement("KP");
            kpElement.SetAttribute("Typ", "Klienci");
            activeServices.AppendChild(kpElement);
            XmlElement clientElement = activeServices.CreateElement("Poz");
            if (!string.IsNullOrEmpty(clientId))
                clientElement.SetAttribute("clientId", clientId);
            else
                clientElement.SetAttribute("clientId", "");
            if (!string.IsNullOrEmpty(clientName))
                clientElement.SetAttribute("clientName", clientName);
            else
                clientElement.SetAttribute("clientName", "");
            if (!string.IsNullOrEmpty(operation))
                clientElement.SetAttribute("operation", operation);
            else
                clientElement.SetAttribute("operation", "");
            if (!string.IsNullOrEmpty(mail))
                clientElement.SetAttribute("Mail", mail);
            else
                clientElement.SetAttribute("Mail", "");
            if (!string.IsNullOrEmpty(status))
                clientElement.SetAttribute("Status", status);
            else
                clientElement.SetAttribute("Status", "");
            kpElement.AppendChild(clientElement);
            return activeServices;
        }
        /// <summary>
        /// Loads one company and passes its fields to the string overload. If the id does not match
        /// exactly one row, every field stays "", and the document is still returned, with empty
        /// attributes.
        /// </summary>
        protected XmlDocument getChangeFirmXml(int id, int typOperacji)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select ID, NAZWA, EMAIL, AKTYWNY as STATUS from firmy where id = @id";
                cp.AddParameter("@id", id);
                DataTable dt = cp.ExecuteReader().ToDataTable();
                foreach (DataRow dr in dt.Rows)
                {
                    // A NULL EMAIL is replaced with "" first, because the (string) cast below
                    // cannot take DBNull.
                    dr["EMAIL"] = (dr["EMAIL"] == DBNull.Value ? "" : dr["EMAIL"]);
                }
                string clientId = "", clientName = "", operation = "", Email = "", Status = "";
                if (dt.Rows.Count.Equals(1))
                {
                    clientId = dt.Rows[0]["ID"].ToString();
                    clientName = ((string)dt.Rows[0]["NAZWA"]).Trim();
                    operation = typOperacji.ToString();
                    Email = ((string)dt.Rows[0]["EMAIL"]).Trim();
                    Status = dt.Rows[0]["STATUS"].ToString();
                }

                return getChangeFirmXml(clientId, clientName, operation, Email, Status);
            }
        }

        /// <summary>
        /// Same document shape as getChangeFirmXml, including Typ="Klienci". The Poz element
        /// carries matterId, clientId, matterName and operation, and empty or null values become
        /// empty attributes.
        /// </summary>
        protected XmlDocument getChangeMatterXml(string matterId, string clientId, string matterName, string operation)
        {
            XmlDocument activeServices = new XmlDocument();
            activeServices.AppendChild(activeServices.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement kpElement = activeServices.CreateElement("KP");
            kpElement.SetAttribute("Typ", "Klienci");
            activeServices.AppendChild(kpElement);
            XmlElement clientElement = activeServices.CreateElement("Poz");
            if (!string.IsNullOrEmpty(matterId))
                clientElement.SetAttribute("matterId", matterId);
            else
                clientElement.SetAttribute("matterId", "");
            if (!string.IsNullOrEmpty(clientId))
                clientElement.SetAttribute("clientId", clientId);
            else
                clientElement.SetAttribute("clientId", "");
            if (!string.IsNullOrEmpty(matterName))
                clientElement.SetAttribute("matterName", matterName);
            else
                clientElement.SetAttribute("matterName", "");
            if (!string.IsNullOrEmpty(operation))
                clientElement.SetAttribute("operation", operation);
            else
                clientElement.SetAttribute("operation", "");
            kpElement.AppendChild(clientElement);
            return activeServices;
        }

        /// <summary>
        /// Loads one matter. When the id does not give exactly one row, it returns a document with
        /// all attributes empty.
        /// </summary>
        protected XmlDocument getChangeMatterXml(int id, int typOperacji)
        {
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                cp.CommandText = "select ID, ID_FIRMY, NAZWA from sprawy where id = @id";
                cp.AddParameter("@id", id);
                DataTable dt = cp.ExecuteReader().ToDataTable();
                string matterId = "", clientId = "", matterName = "", operation = "";
                if (dt.Rows.Count == 1)
                {
                    matterId = dt.Rows[0]["ID"].ToString();
                    clientId = dt.Rows[0]["ID_FIRMY"].ToString();
                    matterName = ((string)dt.Rows[0]["NAZWA"]).Trim();
                    operation = typOperacji.ToString();
                }
                return getChangeMatterXml(matterId, clientId, matterName, operation);
            }
        }

        /// <summary>
        /// In-memory list pipeline. It gets rows from the generator, or copies them from
        /// poprzedniaGetLista, then filters them by the selected matters, sorts them, cuts out one
        /// page, and adds extra columns. It then packs the page, a ListaInfo metadata row and the
        /// three tree tables into one DataSet. Rows are rebuilt when no rows are stored, when the
        /// filter text changed, or when the generator's WymusAktualizacje value does not equal the
        /// stored DataAktualizacjiDanych. Rebuilding also stores the new rows and trees through
        /// UaktualnijPoprzedniaGetListe.
        /// </summary>
        protected DataSet GetListaBase(IGeneratorListy generatorListy, IComparable id, List<int> listaSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie)
        {
            bool odswiezDrzewo = false;
            string dataAktualizacjiDanychDLaTabeli = generatorListy.WymusAktualizacje();
            string filtr = generatorListy.GetFiltr();
            List<ListRowDeclaration.IListRow> query = null;
            DataTable firmyDrzewkoTable = null;
            DataTable sprawyDrzewkoTable = null;
            DataTable folderyDrzewkoTable = null;
            if (poprzedniaGetLista.Query == null || !filtr.Equals(poprzedniaGetLista.Filtr) || !dataAktualizacjiDanychDLaTabeli.Equals(poprzedniaGetLista.DataAktualizacjiDanych))
            {
                //wymuszenie ponownego zaladowania tabeli drzewka
                if (pierwszeWejscie)
                    query = generatorListy.GenerujListePrzyPierwszymWejsciu();
                else
                {
                    query = generatorListy.GenerujListeZFiltrami();
                }
                firmyDrzewkoTable = UtworzDrzewkoFirm(query, generatorListy);
                sprawyDrzewkoTable = UtworzDrzewkoSpraw(query, generatorListy);
                folderyDrzewkoTable = UtworzDrzewkoFolderow(query, generatorListy);
                odswiezDrzewo = UaktualnijPoprzedniaGetListe(query, firmyDrzewkoTable, sprawyDrzewkoTable, folderyDrzewkoTable, poprzedniaGetLista, filtr);
            }
            else
                odswiezDrzewo = PobierzPoprzedniaGetListe(out query, out firmyDrzewkoTable, out sprawyDrzewkoTable, out folderyDrzewkoTable, poprzedniaGetLista, pierwszeWejscie);

            //filtrowanie query po IdSpraw
            query = FiltrujPoDrzewku(query, listaSpraw);

            //sortowanie
            ((ISorter)query).Sort(poleSortowania, rosnaco);

            int il;
            int str;
            // A request without paging (nrStrony 0) that returns more than 1000 rows is forced
            // onto page 1. Only iloscNaStronie rows are then returned, and STRONNICUJ becomes
            // true.
            if (query.Count > 1000 && nrStrony == 0)
            {
                nrStrony = 1;
            }
            // PrzytnijListe also reports the total row count (il) and the page actually used
            // (str), which both go into ListaInfo.
            DataTable main = PrzytnijListe(query, id, nrStrony, iloscNaStronie, out il, out str).ToDataTable("GetLista");
            //przystrajanie main
            main = generatorListy.DodajDodatkoweKolumny(main);

            DataTable metadane = new DataTable("ListaInfo");
            metadane.Columns.Add("ILOSC", typeof(int));
            metadane.Columns.Add("STRONA", typeof(int));
            metadane.Columns.Add("ODSWIEZ_DRZEWKO", typeof(bool));
            metadane.Columns.Add("STRONNICUJ", typeof(bool));
            // STRONNICUJ tells the client whether the result is paged; it is true for any positive
            // nrStrony, including one forced above.
            metadane.Rows.Add(new object[] {il, str, odswiezDrzewo, (nrStrony > 0 ? true : false) });

            DataSet dane = new DataSet { Tables = { main, metadane } };
            // A DataTable can belong to only one DataSet. Cached tree tables still sit in the
            // DataSet returned by the previous call, so they are detached from it here; otherwise
            // adding them to dane would throw.
            if (firmyDrzewkoTable.DataSet != null)
                firmyDrzewkoTable.DataSet.Tables.Clear();
            if (sprawyDrzewkoTable.DataSet != null)
                sprawyDrzewkoTable.DataSet.Tables.Clear();
            if (folderyDrzewkoTable.DataSet != null)
                folderyDrzewkoTable.DataSet.Tables.Clear();
            dane.Tables.Add(firmyDrzewkoTable);
            dane.Tables.Add(sprawyDrzewkoTable);
            dane.Tables.Add(folderyDrzewkoTable);
            // Marks all rows as unchanged, so the returned DataSet carries no pending row states.
            dane.AcceptChanges();

            return dane;
        }

        /// <summary>
        /// Returns true on first entry. Otherwise it takes the latest modification time of
        /// contacts, matters and the given table, and compares it with the time stored for the
        /// tree. When the tree is refreshed, the stored time moves forward. Example: stored 09:00,
        /// with contacts 08:00, matters 09:30 and the table 08:45, gives a maximum of 09:30, so the
        /// method returns true and stores 09:30.
        /// </summary>
        protected bool CzyOdswiezycDrzewo(bool pierwszeWejscie, PoprzedniaGetLista poprzedniaGetLista, int idTabeli)
        {
            if (pierwszeWejscie)
                return true;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                DateTime dataModyfikacji = cp.DataOstatniejModyfikacji(TableId.KONTAKTY_TABLE_ID);
                DateTime dataModyfikacjiSpraw = cp.DataOstatniejModyfikacji(TableId.SPRAWY_TABLE_ID);
                DateTime dataModyfikacjiTabeli = cp.DataOstatniejModyfikacji(idTabeli);
                dataModyfikacji = dataModyfikacji > dataModyfikacjiSpraw ? dataModyfikacji : dataModyfikacjiSpraw;
                dataModyfikacji = dataModyfikacji > dataModyfikacjiTabeli ? dataModyfikacji : dataModyfikacjiTabeli;
                // Both times being MinValue means nothing has been recorded yet, which also forces
                // a refresh.
                if (poprzedniaGetLista.DataOstatenijAktualizacjiDanychDrzewka < dataModyfikacji || (dataModyfikacji.Equals(DateTime.MinValue) && poprzedniaGetLista.DataOstatenijAktualizacjiDanychDrzewka.Equals(DateTime.MinValue)))
                {
                    poprzedniaGetLista.DataOstatenijAktualizacjiDanychDrzewka = dataModyfikacji;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// SQL-driven list loader. It narrows the id lists for client users and works out which
        /// page holds the requested id. It optionally rebuilds the company and matter tree, then
        /// reads one page through the generator, widening the filter when it gets no rows. It
        /// computes the total count, appends ListaInfo metadata, and may save the user's filter.
        /// State in poprzedniaGetLista (filter, id lists, modification time, total count) decides
        /// whether the count must be queried again. BOException passes through; other exceptions
        /// are wrapped with a text listing the call parameters.
        /// </summary>
        protected DataSet GetListaBase(int id, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, List<int> firmyList, List<int> sprawyList, ListGenerators.IListGenerator generatorListy, PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie, bool odswiezDrzewo)
        {
            // Comma-separated matter ids, used only for the trace messages.
            StringBuilder sprawyTekst = new StringBuilder();
            foreach (int spr in sprawyList)
                sprawyTekst.Append(spr).Append(",");
            string postapienieInfo = string.Format("Ladowanie listy. Parametry: id: {0} nrStrony: {1} iloscNaStronie: {2} poleSortowania: {3} pierwszeWejscie: {4} odswiezDrzewo: {5} listaSpraw: {6} generator: {7}", id, nrStrony, iloscNaStronie, poleSortowania, pierwszeWejscie, odswiezDrzewo, sprawyTekst, generatorListy.QueryFilter());
            logger.Trace(postapienieInfo);
            try
            {
                if (user.JestKlientem)
                {
                    logger.Trace("jest klientem");
                    // For clients, an empty matter list stays empty, which the trace message calls
                    // all of the client's matters.
                    if (sprawyList.Count == 0)
                        logger.Trace("wszystkie sprawy klienta");
                    else
                    {
                        //filtrowanie id spraw pod katem uprawnien
                        List<int> sprawyKlienta = IdSprawDlaFirm(user.FirmyKlienta.Select(w => w.Id).ToArray(), new int[] { });
                        logger.Trace("przefiltrowane spray klienta");
                        for (int i = 0; i < sprawyList.Count; i++)
                            if (!sprawyKlienta.Contains(sprawyList[i]))
                            {
                                sprawyList.RemoveAt(i);
                                i--;
                            }
                        // If none of the requested matters is allowed, the list is replaced with
                        // all of the client's matters and not left empty.
                        if (sprawyList.Count == 0)
                            sprawyList = sprawyKlienta;
                    }
                    sprawyTekst = new StringBuilder();
                    foreach (int spr in sprawyList)
                        sprawyTekst.Append(spr).Append(",");
                    logger.Trace("wyswietlane sprawy dla klienta: {0}", sprawyTekst.ToString());
                }

                //sprawdzanie spojnosci danych
                if (id.CompareTo(0) > 0 && nrStrony >= 0)
                {
                    logger.Trace("nrStrony = -1");
                    nrStrony = -1;
                }
                // Neither an id nor a page number (0 or more) was given, so there is nothing to
                // load.
                if (id.CompareTo(0) <= 0 && nrStrony < 0)
                    throw new BOException("80047");//Nie podano wymaganych informacji o numerze strony i idCzynnosci
                if (iloscNaStronie <= 0)
                    throw new BOException("80048");//Nie podano ilosci czynnosci

                // A changed filter text means the filter must be saved, all counts recomputed and
                // the tree rebuilt. First entry alone also forces a full recount.
                bool zapiszFiltr = poprzedniaGetLista.Filtr != generatorListy.QueryFilter();
                bool refreshAll = poprzedniaGetLista.Filtr != generatorListy.QueryFilter()|| pierwszeWejscie;
                odswiezDrzewo = odswiezDrzewo || poprzedniaGetLista.Filtr != generatorListy.QueryFilter();
                logger.Trace("zapiszFiltr: " + (zapiszFiltr ? "1" : "0"));
                logger.Trace("refreshAll: " + (refreshAll ? "1" : "0"));

                poprzedniaGetLista.Filtr = generatorListy.QueryFilter();
                // The stored count can be reused only when neither the filter nor the company and
                // matter id sets changed. The sets are compared by size plus membership, so order
                // does not matter. Example: stored {3,5} and new {5,3} count as the same.
                bool sprawyIdAreTheSame = poprzedniaGetLista.SprawyIdList != null && poprzedniaGetLista.FirmyIdList != null;
                if (!refreshAll && sprawyIdAreTheSame)
                {
                    sprawyIdAreTheSame = poprzedniaGetLista.FirmyIdList.Count == firmyList.Count;
                    if (sprawyIdAreTheSame)
                    {
                        foreach (int sp in firmyList)
                            if (!poprzedniaGetLista.FirmyIdList.Contains(sp))
                            {
                                sprawyIdAreTheSame = false;
                                break;
                            }
                    }

                    if (sprawyIdAreTheSame)
                    {
                        sprawyIdAreTheSame = poprzedniaGetLista.SprawyIdList.Count == sprawyList.Count;
                        if (sprawyIdAreTheSame)
                        {
                            foreach (int sp in sprawyList)
                                if (!poprzedniaGetLista.SprawyIdList.Contains(sp))
                                {
                                    sprawyIdAreTheSame = false;
                                    break;
                                }
                        }
                        logger.Trace("sprawdzono czy id z drzewka sa takie same jak poprzednio");
                    }
                }
                logger.Trace("sprawyIdsAreTheSame: " + (sprawyIdAreTheSame ? "1" : "0"));

                // The caller's list objects are stored by reference, so later changes to
                // sprawyList in this method also show up in the stored SprawyIdList.
                poprzedniaGetLista.SprawyIdList = sprawyList;
                poprzedniaGetLista.FirmyIdList = firmyList;


                DataTable firmDrzewkoTable = new DataTable("GetDrzewkoFirmy");
                firmDrzewkoTable.Columns.Add("ID_FIRMY", typeof(int));
                firmDrzewkoTable.Columns.Add("NAZWA", typeof(string));

                DataTable sprawDrzewkoTable = new DataTable("GetDrzewkoSprawy");
                sprawDrzewkoTable.Columns.Add("ID_FIRMY", typeof(int));
                sprawDrzewkoTable.Columns.Add("ID_SPRAWY", typeof(int));
                sprawDrzewkoTable.Columns.Add("NAZWA", typeof(string));

                logger.Trace("laczenie z baza");
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    DbDataReader dr = null;
                    //order by
                    string orderby = "";
                    // In ascending order, c.id is added as a tie-breaker so equal sort values keep
                    // a stable order between pages. In descending order, no tie-breaker is added.
                    if (!string.IsNullOrEmpty(poleSortowania))
                        orderby = " order by " + poleSortowania + (rosnaco ? ", c.id" : " desc");
                    string orderByDrzewko = " order by NAZWA_FIRMY, NAZWA_SPRAWY";

                    #region GetListaInfo

                    logger.Trace("GetListaInfo");
                    // Records the table's last modification time, for the checks done on the next
                    // call.
                    poprzedniaGetLista.DataAktualizacjiDanych = cp.DataOstatniejModyfikacji(generatorListy.TableId);

                    int nStrony = nrStrony;
                    int iStronie = iloscNaStronie;

                    // Page 0 means "no paging": the first 1000 rows are fetched as one page.
                    if (nStrony == 0)
                    {
                        iStronie = 1000;
                        nStrony = 1;
                    }

                    #endregion

                    #region Drzewko
                    if (generatorListy.SelectTreeQuery() != null)
                    {
                        // Counts the rows that come before the requested id in the full sorted
                        // result and turns that count into a page number. Example: 45 earlier rows
                        // and 20 per page give 45/20+1 = 3. If the id is absent, the count covers
                        // all rows, so the page is the one just past the last row.
                        if (nStrony < 0)
                        {
                            logger.Trace("szukanie strony na ktorej znajduje sie id");
                            cp.CommandText = "select c.id " + (!string.IsNullOrEmpty(generatorListy.SortColumnGen(poleSortowania)) ? ", " + generatorListy.SortColumnGen(poleSortowania) : poleSortowania) + " " +
                                generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, true) + orderby;
                            logger.Trace("1: " + cp.CommandText);
                            dr = cp.ExecuteReader();
                            int ilosc = 0;
                            bool idZnalezione = false;
                            while (dr.Read())
                                if (dr.GetInt32(0) == id)
                                {
                                    idZnalezione = true;
                                    break;
                                }
                                else
                                    ilosc++;
                            if (!dr.IsClosed)
                                dr.Close();
                            if (!idZnalezione)
                                logger.Trace("id nie zostalo znalezione");
                            nStrony = ilosc / iStronie + 1;
                        }
                        if (odswiezDrzewo)
                        {
                            #region Tworzenie drzewka

                            try
                            {
                                logger.Trace("budowanie drzewka");
                                // Tree rows arrive ordered by company name and then matter name. A
                                // company row is added only when ID_FIRMY changes from the
                                // previous row.
                                cp.CommandText = generatorListy.SelectTreeQuery() + generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, false) + orderByDrzewko;
                                logger.Trace("2: " + cp.CommandText);
                                dr = cp.ExecuteReader();
                                int oldIdFirmy = -1;
                                int idFirmyNieprzypisany = GetIdFirmyNieprzypisanej();
                                bool jestNieprzypisany = false;
                                string NieprzypisanyNazwa = "";
                                while (dr.Read())
                                {
                                    int idFirm = dr.GetInt32(dr.GetOrdinal("ID_FIRMY"));
                                    // Rows of the unassigned company are kept out of the normal
                                    // company list. One row for it is later inserted at the top,
                                    // labelled "Nieprzypisane" when its stored name is
                                    // "Nieprzypisany" and "Biblioteka" otherwise.
                                    if (idFirmyNieprzypisany == idFirm)
                                    {
                                        NieprzypisanyNazwa = dr.GetString(dr.GetOrdinal("NAZWA_FIRMY")).Trim();
                                        jestNieprzypisany = true;
                                        continue;
                                    }
                                    if (idFirm != oldIdFirmy)
                                    {
                                        firmDrzewkoTable.Rows.Add(new object[] { idFirm, dr.GetString(dr.GetOrdinal("NAZWA_FIRMY")) });
                                        oldIdFirmy = idFirm;
                                    }
                                    // Matter rows are added only when the tree query returns four
                                    // columns, that is, when it includes the matter columns.
                                    if (dr.FieldCount == 4)
                                        sprawDrzewkoTable.Rows.Add(new object[] { idFirm, dr.GetInt32(dr.GetOrdinal("ID_SPRAWY")), dr.GetString(dr.GetOrdinal("NAZWA_SPRAWY")) });
                                }
                                if (jestNieprzypisany)
                                {
                                    logger.Trace("jest nieprzypisany");
                                    DataRow nieprzypisanyRow = firmDrzewkoTable.NewRow();
                                    nieprzypisanyRow["ID_FIRMY"] = idFirmyNieprzypisany;
                                    nieprzypisanyRow["NAZWA"] = NieprzypisanyNazwa.Equals("Nieprzypisany") ? "Nieprzypisane" : "Biblioteka";
                                    firmDrzewkoTable.Rows.InsertAt(nieprzypisanyRow, 0);
                                }
                                logger.Trace("drzewko przeczytane");
                            }
                            catch (Exception ex)
                            {
                                throw ex;
                            }
                            finally
                            {
                                if (dr != null && !dr.IsClosed)
                                    dr.Close();
                            }
                            #endregion
                        }
                    }
                    #endregion Drzewko

                    #region GetLista

                    // Reads one page. If the page is empty, it searches the page of the id, or
                    // falls back to page 1, and reads again. It then computes the total. If the
                    // result is still empty while matters are selected, it retries with a wider
                    // filter: first the whole company of a single selected matter, once, and then
                    // no matter filter at all. The loop ends when rows are found or the matter
                    // list is empty.
                    bool jeszczeRaz = true;
                    bool Raz = false;

                    DataTable lista = null;
                    // Starts from the stored total; it is replaced only when a recount is needed
                    // below.
                    int rowsAll = poprzedniaGetLista.AllCount;
                    logger.Trace("generowanie listy");
                    while (jeszczeRaz)
                    {
                        logger.Trace("jeszczeRaz: " + (jeszczeRaz ? "1" : "0"));
                        cp.ClearParameters();
                        cp.CommandText = generatorListy.SelectListaQuery(iStronie, nStrony) + generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, true) + orderby;
                        logger.Trace("3: " + cp.CommandText);
                        if (dr != null && !dr.IsClosed)
                            dr.Close();
                        dr = cp.ExecuteReader();
                        if (!dr.Read())
                        {
                            logger.Trace("nie ma krotek listy");
                            //wyszukanie strony na ktorej znajduje sie czynnosc
                            if (!dr.IsClosed)
                                dr.Close();
                            // Same position search as above, run when the requested page came back
                            // empty.
                            if (id > 0)
                            {
                                logger.Trace("szukanie id i ustalanie jego pozycji");
                                cp.CommandText = "select c.id" + (string.IsNullOrEmpty(poleSortowania) ? "" : ", " + poleSortowania) + " " +
                                    generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, true) + orderby;
                                logger.Trace("4: " + cp.CommandText);
                                dr = cp.ExecuteReader();
                                int ilosc = 0;
                                bool idZnalezione = false;
                                while (dr.Read())
                                    if (dr.GetInt32(0) == id)
                                    {
                                        idZnalezione = true;
                                        break;
                                    }
                                    else
                                        ilosc++;
                                if (!dr.IsClosed)
                                    dr.Close();
                                if (!idZnalezione)
                                    logger.Trace("id nie zostalo znalezione");
                                nStrony = ilosc / iStronie + 1;
                            }
                            else
                            {
                                logger.Trace("nStrony = 1");
                                nStrony = 1;
                            }

                            logger.Trace("nr strony zostal okreslony");
                            cp.CommandText = generatorListy.SelectListaQuery(iStronie, nStrony) + generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, true) + orderby;
                            logger.Trace("5: " + cp.CommandText);
                            dr = cp.ExecuteReader();
                        }
                        else//czytanie listy
                        {
                            // The first row was already consumed by the Read test above, so it is
                            // added before the loop reads the rest.
                            generatorListy.AddToResultList(dr);
                            logger.Trace("odczytano pierwsza krotke wyniku");
                        }
                        while (dr.Read())
                            generatorListy.AddToResultList(dr);
                        logger.Trace("krotki list przeczytane");
                        if (!dr.IsClosed)
                            dr.Close();
                        //Obliczanie sumarycznej ilosci wierszy (bez podzialu na strony)
                        logger.Trace("Obliczanie sumarycznej ilosci krotek (bez podzialu na strony)");
                        lista = generatorListy.GetResult();
                        if (refreshAll || !sprawyIdAreTheSame)
                        {
                            logger.Trace("trzeba na nowo pobrac listy i policzyc");
                            // A partly filled page must be the last page, so the total is derived
                            // without a count query. Example: page 3, 20 per page and 7 rows give
                            // 2*20+7 = 47.
                            if (lista.Rows.Count < iloscNaStronie)
                            {
                                logger.Trace("liczba wyniku jest mniejsza niz na stronie");
                                rowsAll = (nStrony - 1) * (iloscNaStronie) + lista.Rows.Count;
                            }
                            else
                            {
                                logger.Trace("pobieranie wszystkiego");
                                cp.CommandText = "select count(*) " + generatorListy.FromQuery(user.PrAdmin > 0, user.Login, cp, user) + generatorListy.WhereQuery(cp, firmyList, sprawyList, true);
                                dr = cp.ExecuteReader();
                                if (dr.Read())
                                    rowsAll = dr.GetInt32(0);
                            }
                            // Saved so the next call can skip counting when filters and id lists
                            // are unchanged.
                            poprzedniaGetLista.AllCount = rowsAll;
                        }

                        jeszczeRaz = lista.Rows.Count == 0 && sprawyList.Count > 0;
                        if (jeszczeRaz)
                        {
                            logger.Trace("jeszcze raz");
                            if (!Raz)
                            {
                                // Applies to a single real matter, or to a real matter paired with
                                // -1. Max() picks the larger id, so for {-1, 12} it looks up
                                // matter 12. The first retry then filters by that matter's company
                                // alone, and Raz stops this branch from running a second time.
                                if ((sprawyList.Count == 1 && !sprawyList.Contains(-1)) || (sprawyList.Count == 2 && sprawyList.Contains(-1)))
                                {
                                    logger.Trace("dla spraw nie ma wynikow, to moze dla calej firmy");
                                    cp.CommandText = "select id_firmy from sprawy where id = @id";
                                    cp.ClearParameters();
                                    cp.AddParameter("@id", sprawyList.Max());
                                    int idFirmy = (int)cp.ExecuteScalar();
                                    sprawyList = new List<int>();
                                    firmyList = new List<int> { idFirmy };
                                    Raz = true;
                                    continue;
                                }
                            }
                            logger.Trace("nie ma dla firmy wynikow, bez filtra");
                            // Last retry: no matter filter. Clear empties the same list object
                            // that was stored in poprzedniaGetLista.SprawyIdList.
                            sprawyList.Clear();
                        }
                    }

                    #endregion GetLista

                    #region GetDrzeweFolderow

                    // Folder tree is always returned empty here, with the same columns as
                    // UtworzDrzewkoFolderow.
                    DataTable folderDrzewkoTable = new DataTable("GetDrzewkoFoldery");
                    folderDrzewkoTable.Columns.Add("ID_SPRAWY", typeof(string));
                    folderDrzewkoTable.Columns.Add("ID_FOLDERU", typeof(string));
                    folderDrzewkoTable.Columns.Add("NAZWA", typeof(string));
                    folderDrzewkoTable.Columns.Add("ID_PARENT", typeof(string));

                    #endregion GetDrzeweFolderow

                    DataSet dane = new DataSet();
                    dane.Tables.Add(lista);
                    dane.Tables.Add(firmDrzewkoTable);
                    dane.Tables.Add(sprawDrzewkoTable);
                    dane.Tables.Add(folderDrzewkoTable);

                    #region metadata
                    DataTable metadane = new DataTable("ListaInfo");
                    metadane.Columns.Add("ILOSC", typeof(int));
                    metadane.Columns.Add("STRONA", typeof(int));
                    metadane.Columns.Add("ODSWIEZ_DRZEWKO", typeof(bool));
                    metadane.Columns.Add("STRONNICUJ", typeof(bool));
                    // STRONNICUJ is true when paging was requested, or when exactly 1000 rows came
                    // back under the 1000-row cap used for page 0, which means more rows may
                    // exist.
                    metadane.Rows.Add(new object[] { rowsAll, nStrony, odswiezDrzewo, (((nrStrony != 0) || (lista.Rows.Count == 1000)) ? true : false) });
                    dane.Tables.Add(metadane);
                    #endregion metadata

                    #region Zapis filtrow

                    // Filters are saved only when they changed or on a full refresh, and only for
                    // users whose FILTRY flag is 2. For each filter column named by the generator,
                    // the stored XML is read, merged through PrepareFilterXml and written back. It
                    // is an update when the user already has a szukaj row, and an insert
                    // otherwise.
                    if ((zapiszFiltr || refreshAll) && getFiltryFlag(cp) == 2)
                    {
                        logger.Trace("zapis parametrow filtra");
                        foreach (string idPolaFiltra in generatorListy.GetFilterTableId())
                        {
                            cp.CommandText = "select " + idPolaFiltra + " from szukaj where symbol = @user";
                            cp.ClearParameters();
                            cp.AddParameter("@user", user.Login);
                            dr = cp.ExecuteReader();
                            string filtrZBazy = null;
                            bool isParamInSearchTable = false;
                            if (dr.Read())
                            {
                                if (dr.IsDBNull(dr.GetOrdinal(idPolaFiltra)))
                                    filtrZBazy = null;
                                else
                                    filtrZBazy = Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes((string)dr[idPolaFiltra]));
                                isParamInSearchTable = true;
                            }
                            if (!dr.IsClosed)
                                dr.Close();
                            logger.Trace("stary filtr: " + filtrZBazy);
                            string nowyFiltr = generatorListy.PrepareFilterXml(filtrZBazy, cp, idPolaFiltra);

                            nowyFiltr = Encoding.GetEncoding("windows-1250").GetString(Encoding.UTF8.GetBytes(nowyFiltr));

                            logger.Trace("nowy fitlr: " + nowyFiltr);
                            cp.ClearParameters();
                            if (isParamInSearchTable)
                            {
                                logger.Trace("aktualizacja pola filtra");
                                cp.CommandText = "update szukaj set " + idPolaFiltra + " = @nowyFiltr where symbol = @user";
                                cp.AddParameter("@user", user.Login);
                            }
                            else
                            {
                                logger.Trace("wstawianie pola filtra");
                                cp.CommandText = "insert into szukaj(symbol," + idPolaFiltra + ") values(current_user,@nowyFiltr)";
                            }
                            cp.AddParameter("@nowyFiltr", nowyFiltr);
                            int ile = cp.ExecuteNonQuery();
                            logger.Trace("wstawiono: " + ile);
                        }

                    }
                    #endregion Zapis filtrow

                    return dane;
                }
            }
            catch (BOException ex)
            {
                logger.TraceException("wyjatek boexception", ex);
               throw ex;
            }
            catch (Exception ex)
            {
                logger.Error("blad ladowania listy", ex);
                throw new Exception(postapienieInfo, ex);
            }
        }
        
        /// <summary>
        /// Builds the company tree from the in-memory rows: distinct (ID_FIRMY, NAZWA) pairs
        /// ordered by company name. Rows whose matter name is "Nieprzypisany" or "Biblioteka" are
        /// skipped. The anonymous types make Distinct compare by value.
        /// </summary>
        public virtual DataTable UtworzDrzewkoFirm(List<ListRowDeclaration.IListRow> query, IGeneratorListy generatorListy)
        {
            var nazwyNieprzypisanejFirmy = query.Where(q => q.NAZWA_FIRMY.Trim().Equals("Nieprzypisany") || q.NAZWA_FIRMY.Trim().Equals("Biblioteka")).Select(q => new { NAZWA = q.NAZWA_FIRMY });
            // The special row is added only when exactly one distinct special company name occurs.
            // If both "Nieprzypisany" and "Biblioteka" are present, the count is 2 and no row is
            // added.
            bool isNieprzypisanyPresent = nazwyNieprzypisanejFirmy.Distinct().Count() == 1;
            DataTable table = query.Where(q => !q.NAZWA_SPRAWY.Trim().Equals("Nieprzypisany") && !q.NAZWA_SPRAWY.Trim().Equals("Biblioteka"))
                .OrderBy(q => q.NAZWA_FIRMY)
                .Select(q => new { ID_FIRMY = q.ID_FIRMY, NAZWA = q.NAZWA_FIRMY })
                .Distinct()
                .ToDataTable("GetDrzewkoFirmy");
            if (isNieprzypisanyPresent)
            {
                DataRow nieprzypisanyRow = table.NewRow();
                nieprzypisanyRow["ID_FIRMY"] = GetIdFirmyNieprzypisanej();
                nieprzypisanyRow["NAZWA"] = nazwyNieprzypisanejFirmy.First().NAZWA.Trim().Equals("Nieprzypisany") ? "Nieprzypisane" : "Biblioteka";
                // The special row always goes first, whatever the alphabetical order.
                table.Rows.InsertAt(nieprzypisanyRow, 0);
            }
            return table;
        }

        /// <summary>
        /// Distinct (ID_SPRAWY, NAZWA, ID_FIRMY) triples, ordered by company and then matter name.
        /// The same special matter names are excluded as in the company tree.
        /// </summary>
        public virtual DataTable UtworzDrzewkoSpraw(List<ListRowDeclaration.IListRow> query, IGeneratorListy generatorListy)
        {
            return query
                .Where(q => !q.NAZWA_SPRAWY.Trim().Equals("Nieprzypisany") && !q.NAZWA_SPRAWY.Trim().Equals("Biblioteka"))
                .OrderBy(q => q.NAZWA_FIRMY).ThenBy(q => q.NAZWA_SPRAWY)
                .Select(q => new { ID_SPRAWY = q.ID_SPRAWY, NAZWA = q.NAZWA_SPRAWY, ID_FIRMY = q.ID_FIRMY })
                .Distinct()
                .ToDataTable("GetDrzewkoSprawy");
        }

        /// <summary>
        /// Virtual hook: the base version returns an empty folder table with the expected columns,
        /// for subclasses to fill.
        /// </summary>
        public virtual DataTable UtworzDrzewkoFolderow(List<ListRowDeclaration.IListRow> query, IGeneratorListy generatorListy)
        {
            DataTable table = new DataTable("GetDrzewkoFoldery");
            table.Columns.Add("ID_SPRAWY", typeof(string));
            table.Columns.Add("ID_FOLDERU", typeof(string));
            table.Columns.Add("NAZWA", typeof(string));
            table.Columns.Add("ID_PARENT", typeof(string));
            return table;
        }

        /// <summary>
        /// Rebuilds the out values from the stored state. The stored rows are copied into a new
        /// list of the same runtime type, through its first constructor, so that later filtering
        /// and sorting cannot reorder the stored list. On first entry it returns the stored trees
        /// and true, which tells the client to redraw them. Otherwise it returns empty tree tables
        /// with string columns and false.
        /// </summary>
        public bool PobierzPoprzedniaGetListe(out List<ListRowDeclaration.IListRow> query, out DataTable firmyDrzewkoTable, out DataTable sprawyDrzewkoTable, out DataTable folderyDrzewkoTable, PoprzedniaGetLista poprzedniaGetLista, bool pierwszeWejscie)
        {
            //Obieg dla Query
            query = (List<ListRowDeclaration.IListRow>)poprzedniaGetLista.Query.GetType().GetConstructors()[0].Invoke(null);
            foreach (ListRowDeclaration.IListRow zm in poprzedniaGetLista.Query)
                query.Add(zm);

            // to zeby nie trzebabylo sie na nowo pobierac tych danych, bo sie zaswiecaly badziewnie przy nowym filtrze			
			if (pierwszeWejscie)
            {
                firmyDrzewkoTable = poprzedniaGetLista.DrzewkoFirm;
                sprawyDrzewkoTable = poprzedniaGetLista.DrzewkoSpraw;
                folderyDrzewkoTable = poprzedniaGetLista.DrzewkoFolderow;
                return true;
            }
            else
            {
                DataTable newTable = new DataTable("GetDrzewkoFirmy");
                newTable.Columns.Add("ID_FIRMY", typeof(string));
                newTable.Columns.Add("NAZWA", typeof(string));
                firmyDrzewkoTable = newTable;

                newTable = new DataTable("GetDrzewkoSprawy");
                newTable.Columns.Add("ID_SPRAWY", typeof(string));
                newTable.Columns.Add("NAZWA", typeof(string));
                newTable.Columns.Add("ID_FIRMY", typeof(string));
                sprawyDrzewkoTable = newTable;

                newTable = new DataTable("GetDrzewkoFoldery");
                newTable.Columns.Add("ID_SPRAWY", typeof(string));
                newTable.Columns.Add("ID_FOLDERU", typeof(string));
                newTable.Columns.Add("NAZWA", typeof(string));
                newTable.Columns.Add("ID_PARENT", typeof(string));
                folderyDrzewkoTable = newTable;
                return false;
            }
        }
        
        /// <summary>
        /// Stores a new list holding the same row objects (a shallow copy), together with the
        /// filter text and the three tree tables. It always returns true, which callers pass on as
        /// "refresh the tree".
        /// </summary>
        public virtual bool UaktualnijPoprzedniaGetListe(List<ListRowDeclaration.IListRow> query, DataTable firmyDrzewkoTable, DataTable sprawyDrzewkoTable, DataTable folderyDrzewkoTable, PoprzedniaGetLista poprzedniaGetLista, string filtr)
        {
            poprzedniaGetLista.Query = (List<ListRowDeclaration.IListRow>)query.GetType().GetConstructors()[0].Invoke(null);

            foreach (ListRowDeclaration.IListRow zm in query)
                poprzedniaGetLista.Query.Add(zm);

            poprzedniaGetLista.Filtr = filtr;
            poprzedniaGetLista.DrzewkoFirm = firmyDrzewkoTable;
            poprzedniaGetLista.DrzewkoSpraw = sprawyDrzewkoTable;
            poprzedniaGetLista.DrzewkoFolderow = folderyDrzewkoTable;
            return true;
        }

        /// <summary>
        /// Finds the position of id in the list, or -1 when the id is not positive or is not found.
        /// It lets WSCommon.obliczStrone pick the page, reports the total in il and the page in
        /// str, and for a non-zero nrStrony returns only that page's slice. Example: 45 rows, 20
        /// per page and page 3 start at index 40, with 5 left, so rows 40 to 44 are returned. With
        /// nrStrony 0 the list passed in is returned itself.
        /// </summary>
        public List<ListRowDeclaration.IListRow> PrzytnijListe(List<ListRowDeclaration.IListRow> query, IComparable id, int nrStrony, int iloscNaStronie, out int il, out int str)
        {
            bool idZnalezione = false;
            int aktualnaPozycja = 0;
            List<ListRowDeclaration.IListRow> result = query;
            // String ids are compared against "0" and other ids against the integer 0, because
            // IComparable.CompareTo needs an argument of the same type.
            if ((id is string) ? id.CompareTo("0") > 0 : id.CompareTo(0) > 0)
                foreach (ListRowDeclaration.IListRow row in result)
                {
                    if (row.ID.Equals(id))
                    {
                        idZnalezione = true;
                        break;
                    }
                    aktualnaPozycja++;
                }
            if (!idZnalezione)
                aktualnaPozycja = -1;
            il = result.Count();
            str = WSCommon.obliczStrone(id, nrStrony, iloscNaStronie, aktualnaPozycja, il);
            if (nrStrony != 0)
            {
                int pozostale = result.Count - iloscNaStronie * (str - 1);
                result = result.GetRange(iloscNaStronie * (str - 1), iloscNaStronie > pozostale ? pozostale : iloscNaStronie);
            }
            return result;
        }

        /// <summary>
        /// Keeps only rows whose ID_SPRAWY is in idSpraw. An empty idSpraw returns the input
        /// unchanged. The scan relies on query being ordered by ID_SPRAWY ascending, and it sorts
        /// the caller's idSpraw list in place. If nothing matches a single matter, a second pass
        /// uses all matters of that matter's company. If both passes find nothing, the unfiltered
        /// query is returned.
        /// </summary>
        public List<ListRowDeclaration.IListRow> FiltrujPoDrzewku(List<ListRowDeclaration.IListRow> query, List<int> idSpraw)
        {
            if (!idSpraw.Count.Equals(0))
            {
                using (ConnectionProvider cp = CreateConnectionProvider())
                {
                    List<ListRowDeclaration.IListRow> przefiltrowane = (List<ListRowDeclaration.IListRow>)query.GetType().GetConstructors()[0].Invoke(null); ;
                    // At most two passes: the original ids and, for a single id, the company's
                    // ids.
                    int count = 2;
                    do
                    {
                        idSpraw.Sort();
                        int j = -1;
                        int mnoznik = 100;
                        // For each target id, it jumps ahead 100 rows at a time until it reaches a
                        // row whose ID_SPRAWY is greater than or equal to the target. It then
                        // walks forward from j+1 to the first matching row and collects the run of
                        // equal rows. j is moved back one so that the next target's search starts
                        // at the last collected row. Example: with 250 rows and the target at rows
                        // 180 to 184, it probes row 99 (too small, j=99), then probes row 199,
                        // scans from 100 to 180, and collects rows 180 to 184.
                        for (int i = 0; i < idSpraw.Count && j < query.Count - 1; )
                        {
                            int indexWCalosci = j + mnoznik;
                            int index = indexWCalosci < query.Count() ? indexWCalosci : query.Count() - 1;
                            if (query[index].ID_SPRAWY >= idSpraw[i])
                            {
                                j++;
                                for (; query[j].ID_SPRAWY < idSpraw[i]; j++) ;
                                while (j < query.Count() && query[j].ID_SPRAWY.Equals(idSpraw[i]))
                                {
                                    przefiltrowane.Add(query[j]);// Powyżej jest Last>=czynnosci[i], poniżej jest czynnosc[i]==Last.idSprawy
                                    j++;
                                }
                                i++;
                                j--;
                            }
                            else
                                j = index;
                        }
                        count--;
                        if (przefiltrowane.Count == 0 && idSpraw.Count == 1)//jeżeli dla danego pojedynczego idSprawy nic nie ma, to może usunięte zostało powiązanie jakiejś sprawy do foldera, a niekoniecznie, ze usunięte sprawy
                        {
                            int idFirmy = cp.IdFirmyDlaSprawy(idSpraw[0]);
                            cp.CommandText = "select ID from sprawy where id_firmy = @idFirmy";
                            cp.ClearParameters();
                            cp.AddParameter("@idFirmy", idFirmy);
                            idSpraw = new List<int>();
                            DbDataReader dr = cp.ExecuteReader();
                            while (dr.Read())
                                idSpraw.Add((int)dr["ID"]);
                        }
                        else
                            count = 0;
                    }
                    while (przefiltrowane.Count == 0 && count > 0);
                    if (przefiltrowane.Count > 0)
                        query = przefiltrowane;
                }
            }
            return query;
        }
        #region DeleteTABELA

        //Poprawiony na potrzeby modułu dokumenty, ale zostawione kompatybilności
        public DataTable Delete(string nazwaTabeli, int[] id, BOUser user, czyIstnieje f)
        {
            List<int> poprawnieUsuniete;
            return Delete(nazwaTabeli, id, user, f, out poprawnieUsuniete);
        }

        //Taka jakby delegata funkcja
        public delegate bool czyIstnieje(BOUser user, int idCzynnosci, ConnectionProvider cp);

        /// <summary>
        /// Deletes each id from nazwaTabeli whose rights check passes; poprawnieUsuniete lists
        /// those where the delete affected a row. A foreign-key violation does not stop the loop:
        /// it adds a readable line naming the blocking relation and sets BLAD_ZALEZNOSCI. Any other
        /// database error aborts with 80028, and a BOException is rethrown as it is. The result is
        /// a one-row "Addons" table with the two error flags and KOMUNIKAT, which always starts
        /// with the header line.
        /// </summary>
        public DataTable Delete(string nazwaTabeli, int[] id, BOUser user, czyIstnieje f, out List<int> poprawnieUsuniete)
        {
            poprawnieUsuniete = new List<int>();
            DataTable returnedTable;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                bool bladPrawa = false;
                bool bladZaleznosci = false;
                StringBuilder info = new StringBuilder();
                info.AppendLine("Usunięcie wybranych elementów nie powiodło się z następujących powodów:");
                foreach (int idTemp in id)
                {
                    if (f(user, idTemp, cp)) //if mamy odpowiednie uprawnienia
                    {
                        cp.CommandText = string.Format("delete from {0} where ID=@id", nazwaTabeli);
                        cp.ClearParameters();
                        cp.AddParameter("@id", idTemp);
                        try
                        {
                            if (cp.ExecuteNonQuery() > 0)
                            {
                                poprawnieUsuniete.Add(idTemp);
                            }
                        }
                        catch (Exception ex)
                        {
                            #region ErrorHandling
                            if (ex is BOException)
                                throw (BOException)ex;
                            if (ex.Message.Contains("violation of FOREIGN KEY"))
                            {
                                // The constraint name is taken from the database error text. A
                                // name not listed below adds no line but still marks a dependency
                                // error.
                                Capture regexMatch = Regex.Match(ex.Message, "violation of FOREIGN KEY constraint \"(?<constraint>.*)\" on table").Groups["constraint"];
                                if(regexMatch != null)
                                    switch (regexMatch.Value)
                                    {
                                        case "INTEG_243":
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane dokumenty.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        //czynnosci
                                        case "INTEG_236":
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane czynności.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        //faktury pozycje
                                        case "INTEG_247":
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane pozycje faktur.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        //terminy
                                        case "FK_TERMINY_1":
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane terminy.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        case "FK_FAKTURY_POZYCJE_2":
                                            //dokumenty
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane dokumenty.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        //wpisy w kpir na firmie
                                        case "FK_KPIR":
                                            info.AppendLine(string.Format("Firma {0} posiada wpisy w KPIR.", pobierzNazweFirmy(cp, idTemp)));
                                            break;
                                        //repertorium firmy
                                        case "INTEG_340":
                                            info.AppendLine(string.Format("Firma {0} posiada powiązania z repertorium firmy.", pobierzNazweFirmy(cp, idTemp)));
                                            break;
                                        //sprawy
                                        case "INTEG_279":
                                            info.AppendLine(string.Format("Firma {0} posiada powiązane sprawy.", pobierzNazweFirmy(cp, idTemp)));
                                            break;
                                        //wpłaty
                                        case "FK_WPLATY_1":
                                            info.AppendLine(string.Format("Firma {0} posiada powiązane wpłaty.", pobierzNazweFirmy(cp, idTemp)));
                                            break;
                                        //koszty
                                        case "INTEG_262":
                                            info.AppendLine(string.Format("Sprawa {0} posiada powiązane koszty.", pobierzNazweSprawyZFirma(cp, idTemp)));
                                            break;
                                        default:
                                            break;
                                    }
                                bladZaleznosci = true;
                            }
                            else
                                throw new BOException("80028", ex);

                            #endregion ErrorHandling
                        }
                    }
                    else
                        bladPrawa = true;
                }

                returnedTable = new DataTable("Addons");
                returnedTable.Columns.Add("BLAD_PRAWA", typeof(int));
                returnedTable.Columns.Add("BLAD_ZALEZNOSCI", typeof(int));
                returnedTable.Columns.Add("KOMUNIKAT", typeof(string));
                returnedTable.Rows.Add(new object[] { bladPrawa, bladZaleznosci, info.ToString() });
                cp.Connection.Close();
            }

            return returnedTable;
        }

        /// <summary>
        /// Returns "matter (company)" with both names trimmed, or null when the matter does not
        /// exist.
        /// </summary>
        private string pobierzNazweSprawyZFirma(ConnectionProvider connectionProvider, int id)
        {
            connectionProvider.CommandText = string.Format("select f.nazwa nazwa_firmy, s.nazwa nazwa_sprawy from sprawy s join firmy f on s.id_firmy = f.id where s.id=@id");
            connectionProvider.ClearParameters();
            connectionProvider.AddParameter("@id", id);
            DbDataReader result = connectionProvider.ExecuteReader();
            if (result.Read())
                return string.Format("{0} ({1})", ((string)result["nazwa_sprawy"]).Trim(), ((string)result["nazwa_firmy"]).Trim());
            return null;
        }
        /// <summary>
        /// Returns the trimmed company name, or null when the id is not found.
        /// </summary>
        private string pobierzNazweFirmy(ConnectionProvider connectionProvider, int id)
        {
            connectionProvider.CommandText = string.Format("select f.nazwa nazwa_firmy from firmy f where f.id=@id");
            connectionProvider.ClearParameters();
            connectionProvider.AddParameter("@id", id);
            DbDataReader result = connectionProvider.ExecuteReader();
            if (result.Read())
                return string.Format("{0}", ((string)result["nazwa_firmy"]).Trim());
            return null;
        }
        #endregion DeleteTABELA

        #region INSERT
        protected void fillInsert(ConnectionProvider cp, Dictionary<string, string> dic, string nazwaTabeli)
        {
            if (dic.Count.Equals(0))
                throw new BOException("80003");//"Nie przygotowano danych do wstawienia 
            StringBuilder query = new StringBuilder("insert into ");
            query.Append(nazwaTabeli);
            query.Append("(");
            cp.ClearParameters();
            foreach (string key in dic.Keys)
            {
                query.Append(key);
                query.Append(",");
            }
            // Removes the trailing comma left by the loop.
            query.Remove(query.Length - 1, 1);
            query.Append(") values(");
            foreach (KeyValuePair<string, string> para in dic)
            {
                if (para.Value != null && para.Value.Equals("current_timestamp"))
                {
                    query.Append(para.Value);
                    query.Append(",");
                }
                else
                {
                    query.Append("@");
                    query.Append(para.Key);
                    query.Append(",");
                    cp.AddParameter("@" + para.Key, para.Value);
                }
            }
            query.Remove(query.Length - 1, 1);
            query.Append(")");
            cp.CommandText = query.ToString();
        }
        protected void fillUpdate(ConnectionProvider cp, Dictionary<string, string> dic, string nazwaTabeli)
        {
            if (dic.Count.Equals(0))
                throw new BOException("80024");//"Nie przygotowano danych do wstawienia 
            StringBuilder query = new StringBuilder("update ");
            query.Append(nazwaTabeli);
            query.Append(" set ");
            cp.ClearParameters();
            foreach (KeyValuePair<string, string> para in dic)
            {
                if (para.Value != null && para.Value.Equals("current_timestamp"))
                {
                    query.Append(para.Key);
                    query.Append("=");
                    query.Append(para.Value);
                    query.Append(",");
                }
                else if (!para.Key.Equals("ID"))
                {
                    query.Append(para.Key);
                    query.Append("=@");
                    query.Append(para.Key);
                    query.Append(",");
                    cp.AddParameter("@" + para.Key, para.Value);
                }
            }
            query.Remove(query.Length - 1, 1);
            query.Append(" where id=@ID");
            cp.AddParameter("@ID", dic["ID"]);
            cp.CommandText = query.ToString();
        }

        /// <summary>
        /// Saves one row inside the caller's transaction. An ID of "0" means insert and any other
        /// value means update. The steps run in order: validate, check for newer changes by other
        /// users, modify fields, add mandatory fields on insert, build the SQL, execute, read the
        /// server time. The result is a one-row table with the status, conflict details and one
        /// extra column for each validated or modified field. Most failures roll back and close the
        /// connection before throwing.
        /// </summary>
        protected DataTable insert(ConnectionProvider cp, int? idTabli, string nazwaTabeli, IInsertModifier modyfikator, bool wymusUpdate, DateTime? data, Dictionary<string, string> dane)
        {
            if (cp == null)
                throw new BOException("80025");//"Nie otwarto połączenia z bazą danych"

            if (string.IsNullOrEmpty(nazwaTabeli))
            {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw new BOException("80026");//"Nie podano nazwy tabeli do wstawienia danych"
            }

            if (dane == null || dane.Count == 0)
            {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw new BOException("80027");//"Nie przekazano danych do wstawienia"
            }
            // The dictionary must contain an "ID" key; the value "0" selects an insert.
            bool czyWstawiamy = dane["ID"] == "0";
            bool czyByla = false;

            // The result table is named after the calling method: the caller's class name without
            // its first two characters, a dot, then the method name. Example: a caller
            // WSFirmy.Zapisz gives "Firmy.Zapisz".
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackTrace().GetFrame(1);
            StringBuilder resultTableName = new StringBuilder();
            resultTableName.Append(frame.GetMethod().ReflectedType.Name.Remove(0, 2));
            resultTableName.Append(".");
            resultTableName.Append(frame.GetMethod().Name);
            DataTable returnedTable = new DataTable(resultTableName.ToString());
            returnedTable.Columns.Add("ID", typeof(int));
            returnedTable.Columns.Add("UDALO_SIE", typeof(bool));
            returnedTable.Columns.Add("KTO", typeof(string));
            returnedTable.Columns.Add("KIEDY", typeof(string));
            returnedTable.Columns.Add("CO", typeof(string));
            returnedTable.Columns.Add("DATA_POBRANIA", typeof(string));
            DataRow newRow = returnedTable.NewRow();
            newRow.BeginEdit();
            try
            {
                Dictionary<string, bool> walidacjaWszystkichPol;
                // Each validated field becomes a bool column holding its result. A KONIEC key set
                // to true stops the save and returns UDALO_SIE=false, with the per-field results.
                walidacjaWszystkichPol = modyfikator.waliduj(cp, dane, czyWstawiamy);
                foreach (KeyValuePair<string, bool> poleZwalidowane in walidacjaWszystkichPol)
                    if (poleZwalidowane.Key != "KONIEC")
                    {
                        returnedTable.Columns.Add(poleZwalidowane.Key, typeof(bool));
                        newRow[poleZwalidowane.Key] = poleZwalidowane.Value;
                    }
                if (walidacjaWszystkichPol.ContainsKey("KONIEC") && walidacjaWszystkichPol["KONIEC"])
                {
                    newRow["UDALO_SIE"] = false;
                    newRow.EndEdit();
                    returnedTable.Rows.Add(newRow);
                    returnedTable.AcceptChanges();
                    return returnedTable;
                }
            }
            catch (Exception ex)
            {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw ex;
            }
            DbDataReader dr = null;
            // The conflict check runs only for updates that pass the client's read time and a
            // table id, and that are not forced. It looks at changes made by other database users.
            if (data != null && idTabli != null && !wymusUpdate && !czyWstawiamy)
            {
                cp.CommandText = "select DATA_MODYFIKACJI, KTO_MODYFIKOWAL, TERAZ, TYP from GET_CZAS_NAJNOWSZEJ_ZMIANY(@idTabli,@id) where KTO_MODYFIKOWAL <> CURRENT_USER";
                cp.ClearParameters();
                cp.AddParameter("@idTabli", idTabli);
                cp.AddParameter("@id", dane["ID"]);
                try
                {
                    dr = cp.ExecuteReader();
                }
                catch (Exception ex)
                {
                    cp.RollBackTransaction();
                    cp.Connection.Close();
                    throw new BOException("80004", ex);
                }

                // The first update or delete newer than the client's read time fills KTO, KIEDY
                // and CO, and ends the save without writing. Insert entries (type 0) are ignored.
                while (!czyByla && dr.Read())
                {
                    DateTime dataModyfikacji = dr.GetDateTime(0);

                    switch (dr.GetInt32(3))
                    {
                        case 1://update
                            if (DateTime.Compare(dataModyfikacji, data.Value) > 0)
                            {
                                newRow["UDALO_SIE"] = false;
                                newRow["KTO"] = dr.GetString(1).Trim();
                                newRow["KIEDY"] = dataModyfikacji.ToString(maskaDatyICzasu, CultureInfo.CreateSpecificCulture("pl-PL"));
                                newRow["CO"] = "Update";
                                czyByla = true;
                            }
                            break;
                        case 2://delete
                            if (DateTime.Compare(dataModyfikacji, data.Value) > 0)
                            {
                                newRow["UDALO_SIE"] = false;
                                newRow["KTO"] = dr.GetString(1).Trim(); ;
                                newRow["KIEDY"] = dataModyfikacji.ToString(maskaDatyICzasu, CultureInfo.CreateSpecificCulture("pl-PL"));
                                newRow["CO"] = "Delete";
                                czyByla = true;
                            }
                            break;
                        case 0:
                        default://insert
                            break;
                    }
                }
                dr.Close();
                if (czyByla)
                {
                    newRow.EndEdit();
                    returnedTable.Rows.Add(newRow);
                    returnedTable.AcceptChanges();
                    return returnedTable;
                }
            }

            //Dane sprawdzone - modyfikujemy je do formatu naszej bazy
            try
            {
                Dictionary<string, string> modyfikacjaPolDodatkowo;
                // Fields the modifier derives become string columns in the result. If a KONIEC key
                // is present, whatever its value, the save stops with UDALO_SIE=false.
                modyfikacjaPolDodatkowo = modyfikator.modyfikuj(cp, dane, czyWstawiamy);
                if (modyfikacjaPolDodatkowo.ContainsKey("KONIEC"))
                {
                    newRow["UDALO_SIE"] = false;
                    newRow.EndEdit();
                    returnedTable.Rows.Add(newRow);
                    returnedTable.AcceptChanges();
                    return returnedTable;
                }
                foreach (KeyValuePair<string, string> polePowstaleDystansem in modyfikacjaPolDodatkowo)
                    if (polePowstaleDystansem.Key != "KONIEC")
                    {
                        returnedTable.Columns.Add(polePowstaleDystansem.Key, typeof(string));
                        newRow[polePowstaleDystansem.Key] = polePowstaleDystansem.Value;
                    }
            }
            catch (Exception ex)
            {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw ex;
            }

            if (czyWstawiamy)
                try
                {
                    modyfikator.dodajPolaObowiazkowe(cp, dane);
                }
                catch (Exception ex)
                {
                    cp.RollBackTransaction();
                    cp.Connection.Close();
                    throw ex;
                }

            if (czyWstawiamy)
                fillInsert(cp, dane, nazwaTabeli);
            else
                fillUpdate(cp, dane, nazwaTabeli);

            //Wykonaj zapytanie i zware dane

            try
            {
                // Exactly one row must be affected; any other count raises 80005, which is then
                // rewrapped with a code chosen from the message.
                if (cp.ExecuteNonQuery() != 1)
                    throw new BOException("80005", cp.CommandText);
            }
            catch (Exception ex)
            {
                // An error message naming FIRMY_IDX or SPRAWY_IDX is mapped to its own code, 00015
                // or 10015; everything else becomes 80006.
                string kodBledu = "80006";
                if (ex.Message.Contains("FIRMY_IDX"))
                    kodBledu = "00015";
                if (ex.Message.Contains("SPRAWY_IDX"))
                    kodBledu = "10015";
                cp.RollBackTransaction();
                throw new BOException(kodBledu, cp.CommandText, ex);
            }

            try
            {
                // DATA_POBRANIA is the server time right after the write, so the client can pass
                // it as the read time for its next update's conflict check.
                newRow["DATA_POBRANIA"] = cp.AktulanyCzas(true);
            }
            catch (Exception ex)
            {
                cp.RollBackTransaction();
                cp.Connection.Close();
                throw new BOException("80007", ex);//Udało się wykonać zapytanie o wstawienie krotki a nie udało się pobrać daty utworzenia/modyfikacji
            }


            newRow["UDALO_SIE"] = true;
            // The reported ID is read back from dane["ID"], so for an insert the dictionary must
            // hold the final id by this point; if it still holds "0", 0 is reported.
            newRow["ID"] = int.Parse(dane["ID"]);
            newRow.EndEdit();
            returnedTable.Rows.Add(newRow);
            returnedTable.AcceptChanges();
            return returnedTable;
        }

        /// <summary>
        /// Rolls back, closes the connection and rethrows; it never returns normally. The overloads
        /// below wrap an error code in a BOException first.
        /// </summary>
        protected void cofnijInsert(ConnectionProvider cp, Exception ex)
        {
            cp.RollBackTransaction();
            cp.Connection.Close();
            throw ex;
        }
        protected void cofnijInsert(ConnectionProvider cp, string kodBledu)
        {
            cofnijInsert(cp, new BOException(kodBledu));
        }
        protected void cofnijInsert(ConnectionProvider cp, string kodBledu, Exception ex)
        {
            cofnijInsert(cp, new BOException(kodBledu, ex));
        }        

        #endregion INSERT

        #region Szukaj
        /// <summary>
        /// Returns the FILTRY flag of the current employee, and 0 for clients without a query. The
        /// lookup uses at most the first five characters of the trimmed login; for example
        /// "abcdefg" becomes "abcde". Parameters are cleared afterwards so the provider can be
        /// reused; the parameter list must be empty on entry, because AddParameter appends to it.
        /// </summary>
        protected int getFiltryFlag(ConnectionProvider cp)
        {
            if (user.JestKlientem)
                return 0;

            cp.CommandText = "select FILTRY from PRACOWNICY where symbol=@symbol";
            cp.AddParameter("@symbol", user.Login.Trim().Substring(0, Math.Min(5, user.Login.Trim().Length)));
            int flaga = (int)cp.ExecuteScalar();
            cp.ClearParameters();
            return flaga;
        }

        /// <summary>
        /// Maps the FILTRY flag to the module's stored filter: 0 or unknown gives null, 1 gives an
        /// empty string, and 2 reads column modul of the user's szukaj row. For flag 2 it gives
        /// null when there is no row or the value is NULL; otherwise the text is converted the same
        /// way as in GetListaBase.
        /// </summary>
        protected string getUstawieniaSzukaja(string modul)
        {
            string filtr = null;
            using (ConnectionProvider cp = CreateConnectionProvider())
            {
                switch (getFiltryFlag(cp))
                {
                    case 0:
                    default:
                        return null;
                    case 1:
                        return string.Empty;
                    case 2:
                        cp.CommandText = "select " + modul + " from szukaj where symbol = @login";
                        cp.AddParameter("@login", user.Login);
                        DbDataReader dr = cp.ExecuteReader();
                        if (dr.Read() && !dr.IsDBNull(dr.GetOrdinal(modul)))
                            filtr = Encoding.UTF8.GetString(Encoding.GetEncoding("windows-1250").GetBytes((string)dr[modul]));
                        return filtr;
                }
            }
        }

        #endregion Szukaj
        #region Update
        /// <summary>
        /// Returns true when newValue differs from the database value, comparing by the runtime
        /// type of dbValue. Strings are compared trimmed. Numbers and times treat a blank newValue
        /// as zero. Doubles accept a comma as the decimal mark: "1,5" against 1.5 gives false.
        /// DateTime parsing uses the current culture. Other types compare their ToString text with
        /// commas turned into dots.
        /// </summary>
        protected bool compareNewValueWithDbValue(string newValue, object dbValue)
        {
            switch (dbValue)
            {
                case string s:
                    if (newValue.Trim() != s.Trim())
                    {
                        return true;
                    }
                    break;
                case DateTime dbData:
                    if (DateTime.Parse(newValue) != dbData)
                    {
                        return true;
                    }
                    break;
                case double dbDouble:
                    newValue = string.IsNullOrWhiteSpace(newValue) ? "0" : newValue;
                    if (dbDouble != double.Parse(newValue.Replace(",", "."), CultureInfo.InvariantCulture))
                    {
                        return true;
                    }
                    break;
                case int aInt:
                    newValue = string.IsNullOrWhiteSpace(newValue) ? "0" : newValue;
                    if (aInt != int.Parse(newValue))
                    {
                        return true;
                    }
                    break;
                case TimeSpan timeSpan:
                    newValue = string.IsNullOrWhiteSpace(newValue) ? "0:00:00" : newValue;
                    if (timeSpan != TimeSpan.Parse(newValue))
                    {
                        return true;
                    }
                    break;
                default:
                    if (dbValue.ToString().Replace(',', '.') != newValue.Replace(',', '.'))
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Per-list state passed between calls of GetListaBase; the caller must pass the same
        /// instance each time for the comparisons to work.
        /// </summary>
        public class PoprzedniaGetLista
        {
            #region filtr sprawy firmy


            private string _filtr;

            /// <summary>
            /// The first GetListaBase stores the generator's GetFiltr() here through
            /// UaktualnijPoprzedniaGetListe, while the second stores QueryFilter().
            /// </summary>
            public string Filtr
            {
                get { return _filtr;  }
                set {  _filtr = value; }
            }

            #endregion

            /// <summary>
            /// Do sprawdzenia czy mozna uzyc poprzedniego query
            /// </summary>
            public List<int> SprawyIdList
            {
                // Holds the same list object the caller passed in, not a copy.
                get;set;
            }

            public List<int> FirmyIdList
            {
                get;set;
            }
            /// <summary>
            /// DateTime.MinValue means "never recorded". The freshness checks treat a MinValue on
            /// both the stored side and the database side as needing a refresh.
            /// </summary>
            private DateTime _dataAktualizacjiDanych = DateTime.MinValue;
            private DateTime _dataOstatenijAktualizacjiDanychDrzewka = DateTime.MinValue;
            private List<ListRowDeclaration.IListRow> _query;

            /// <summary>
            /// Rows kept by the in-memory GetListaBase. They are always stored and read back as
            /// copies of the list, sharing the same row objects.
            /// </summary>
            public List<ListRowDeclaration.IListRow> Query
            {
                get { return _query;  }
                set { _query = value; }
            }


            private DataTable _drzewkoFirm;

            public DataTable DrzewkoFirm
            {
                get { return _drzewkoFirm;  }
                set { _drzewkoFirm = value; }
            }

            private DataTable _drzewkoSpraw;

            public DataTable DrzewkoSpraw
            {
                get { return _drzewkoSpraw;  }
                set { _drzewkoSpraw = value; }
            }

            private DataTable _drzewkoFolderow;

            public DataTable DrzewkoFolderow
            {
                get { return _drzewkoFolderow;  }
                set {  _drzewkoFolderow = value; }
            }

            public DateTime DataAktualizacjiDanych
            {
                get { return _dataAktualizacjiDanych;  }
                set { _dataAktualizacjiDanych = value; }
            }

            public DateTime DataOstatenijAktualizacjiDanychDrzewka
            {
                get { return _dataOstatenijAktualizacjiDanychDrzewka;  }
                set { _dataOstatenijAktualizacjiDanychDrzewka = value; }
            }

            private int _allCount;

            /// <summary>
            /// Last computed total row count; it is reused when the filter and the company and
            /// matter id sets are unchanged.
            /// </summary>
            public int AllCount
            {
                get { return _allCount; }
                set { _allCount = value; }
            }

        }
    }


}
