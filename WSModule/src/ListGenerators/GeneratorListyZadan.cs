/*
 * Builds the paged list of tasks (zadania) for one request. SelectListaQuery, FromQuery and
 * WhereQuery each return one clause of a query over zadania joined to SPRAWY and FIRMY. FromQuery
 * and WhereQuery also bind the parameters their text names on the ConnectionProvider they are
 * given. The constructor takes every filter value at once and reads the database's current time,
 * which AddToResultList uses to mark overdue tasks while turning each reader row into a stored
 * display row. GetResult returns those rows as a DataTable, and PrepareFilterXml writes the filter
 * values back into a stored XML filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using WSModule.ListGenerators.ListRowDeclaration;
using WSModule.Extenders;


namespace WSModule.ListGenerators
{
  /// <summary>
  /// Task implementation of IListGenerator that holds the filter values of one request and the rows
  /// read so far.
  /// </summary>
  public class GeneratorListyZadan : IListGenerator
    {
        //WARTOSCI FILTROW
        private int _pozycje;
        private string _wykonawca;
        private string _grupa;
        private string _zlecajacy;
        private string _wprowadzajacy;
        /// <summary>
        /// Deadline range; both bounds are tested against c.data_do in WhereQuery.
        /// </summary>
        private string _termin_od;
        private string _termin_do;
        /// <summary>
        /// Start range, tested against c.data_od.
        /// </summary>
        private string _rozpoczecie_od;
        private string _rozpoczecie_do;
        /// <summary>
        /// Completion range, tested against c.data_wykonania. All six date strings are parsed with
        /// DateTime.Parse when used, and an empty one means that bound is not applied.
        /// </summary>
        private string _wykonanie_od;
        private string _wykonanie_do;
        private string _kategoria;
        private string _opis;
        /// <summary>
        /// _status and _priorytet filter only when they are zero or greater; a negative value means
        /// no filter.
        /// </summary>
        private int _status;
        private int _priorytet;
        /// <summary>
        /// Database time read once in the constructor; overdue colouring compares deadlines against
        /// this moment.
        /// </summary>
        private DateTime _teraz;
        private BO.BOUser _user;
        /// <summary>
        /// Rows accumulate across AddToResultList calls and nothing here clears the list, so
        /// GetResult returns every row added since construction.
        /// </summary>
        private List<WierszListyZadan> _result = new List<WierszListyZadan>();

        public GeneratorListyZadan()
        {
        }

        /// <summary>
        /// Stores the filters and opens a ConnectionProvider only to fetch the current time; the
        /// using block disposes it before the constructor returns.
        /// </summary>
        public GeneratorListyZadan(string connectionString, BO.BOUser user, int pozycje, string wykonawca, string grupa, string wprowadzajacy, string zlecajacy,  
                                    string termin_od, string termin_do, string rozpoczecie_od, string rozpoczecie_do, string wykonanie_od, string wykonanie_do, string kategoria, string opis,
                                    int status, int priorytet)
        {
            _user = user;
            _pozycje = pozycje;
            _wykonawca = wykonawca;
            _zlecajacy = zlecajacy;
            _grupa = grupa;
            _wprowadzajacy = wprowadzajacy;
            _termin_od = termin_od;
            _termin_do = termin_do;
            _rozpoczecie_od = rozpoczecie_od;
            _rozpoczecie_do = rozpoczecie_do;
            _wykonanie_od = wykonanie_od;
            _wykonanie_do = wykonanie_do;
            _kategoria = kategoria;
            _opis = opis;
            _status = status;
            _priorytet = priorytet;

            using (DAL.ConnectionProvider cp = new DAL.ConnectionProvider(connectionString, user))
            {
                _teraz = cp.AktulanyCzas(true);
            }
        }

        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            // FIRST/SKIP paging with a one-based page number: 10 rows per page and page 1 give
            // "first 10 skip 0". Compared with the calendar list, this also selects CZAS,
            // OS_ZLECAJACA, OS_WPROWADZAJACA, STATUS and PRIORYTET, which AddToResultList reads by
            // name.
            return @"select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)) + @" c.ID, f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else f.NAZWA end as NAZWA_FIRMY, s.ID as ID_SPRAWY, c.CZAS, case when s.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else s.NAZWA end as NAZWA_SPRAWY, " +
                                    @"c.DATA_OD, c.DATA_DO, c.DATA_WYKONANIA, c.OS_WYKONUJACA, c.OS_ZLECAJACA, c.OS_WPROWADZAJACA, c.OPIS, c.STATUS, c.PRIORYTET, c.KATEGORIA, (select KOLOR from kategorie_czynnosci where nazwa = c.KATEGORIA) as KOLOR";
        }

        public override string FromQuery(bool isAdmin, string login, DAL.ConnectionProvider cp, BO.BOUser user)
        {
            // Exactly one of three access branches below writes the FROM clause.
            StringBuilder from = new StringBuilder();
            
            /**** odfiltorwywanie po klientach ****/

            if (user.JestKlientem)
            {
                // For client users, AppendClientsCompanyFilter writes its condition into the FIRMY
                // join, between the " and (" opened here and the closing parentheses appended
                // after it.
                from.Append(@" from ((zadania c ");
                from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and (");
                DAL.Utils.AppendClientsCompanyFilter(cp, user, from);                         
                from.Append(" ))");
            }
            else
            {
              if (isAdmin || user.PrZadaniaAdmin > 0)
              {
                // Administrators and users with task admin rights see every non-private task, plus
                // private tasks whose OS_WPROWADZAJACA matches the database CURRENT_USER.
                from.Append(@" from ((zadania c ");
                from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and (c.PRYWATNY=0 or (c.PRYWATNY=1 and c.OS_WPROWADZAJACA = CURRENT_USER))) ");
              }
              else // informator
              {
                // All other users get only the tasks PRAWA_ZADANIA returns for their login,
                // matched on id_zadania, so @login is bound only in this branch.
                from.Append(" from (((zadania c join PRAWA_ZADANIA(1, @login) p on p.id_zadania=c.id )");
                from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy) ");
                cp.AddParameter("@login", login);
              }
            }
            cp.AddParameter("@idNieprzypisanej", BO.BOKonfiguracja.IdNieprzypisanejFirmy);

            return from.ToString();
        }

        /// <summary>
        /// Starts from "where 1 = 1" so that every optional condition can be appended with a
        /// leading " and". Each condition is added to the text together with the binding of its
        /// parameter on cp.
        /// </summary>
        public override string WhereQuery(DAL.ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {

/* przygotowanie parametrów */
         
            StringBuilder where = new StringBuilder();
            where.Append(" where 1 = 1 ");

          // 2013-10-08 wskażnik uprawnień do spraw

          if (isSprawyFilterEnabled)
          {
            // The SPRAWY filter is added only when it is enabled and there is at least one
            // positive id in sprawyList or any id in firmyList.
            if (sprawyList.Any(w => w > 0) || firmyList.Count > 0)
            {
              where.Append(GetIdSprawFilter(firmyList, sprawyList, cp));
            }
          }         

            switch (_pozycje)
            {
                case 0: //niewykonane
                    where.Append(" and c.data_wykonania is null ");
                    break;
                case 1: // wykonane
                    where.Append(" and c.data_wykonania is not null ");
                    break;
                default:
                    
                   break;

            }

            where.GlueWhereEqual(cp, _wykonawca, "os_wykonujaca");

            // Keeps tasks whose performer symbol is listed in grupy_osoby as a member of the
            // chosen group.
            if (!string.IsNullOrEmpty(_grupa))
            {
              where.Append(" and c.os_wykonujaca in (select g.symbol from grupy_osoby g where g.grupa = @grupa) ");
              cp.AddParameter("@grupa", _grupa);
            }
            
            where.GlueWhereEqual(cp, _zlecajacy, "os_zlecajaca");         

            where.GlueWhereEqual(cp, _wprowadzajacy, "os_wprowadzajaca");

            where.GlueWhereEqual(cp, _kategoria, "kategoria");

            where.GlueWhereContains(cp,  _opis, "opis");

            // Both deadline bounds test c.data_do, so a task matches when its deadline lies
            // between the start of termin_od and the end of termin_do. Under SQL NULL comparison,
            // a task with no deadline fails either bound.
            if (!string.IsNullOrEmpty(_termin_od))
            {
                where.Append(" and c.data_do >= @termin_od ");
                cp.AddParameter("@termin_od", DateTime.Parse(_termin_od));
            }
            if (!string.IsNullOrEmpty(_termin_do))
            {
                where.Append(" and c.data_do < @termin_do ");
                // AddDays(1) keeps the whole last day: with termin_do set to day D the parameter
                // is D+1 00:00, so a deadline of D 18:00 is still included.
                cp.AddParameter("@termin_do", DateTime.Parse(_termin_do).AddDays(1));
            }

            // The start-date range applies the same half-open form to c.data_od.
            if (!string.IsNullOrEmpty(_rozpoczecie_od))
            {
                where.Append(" and c.data_od >= @rozpoczecie_od "); 
                cp.AddParameter("@rozpoczecie_od", DateTime.Parse(_rozpoczecie_od));
            }
            if (!string.IsNullOrEmpty(_rozpoczecie_do))
            {
                where.Append(" and c.data_od < @rozpoczecie_do ");
                cp.AddParameter("@rozpoczecie_do", DateTime.Parse(_rozpoczecie_do).AddDays(1));
            }

            // The completion-date range applies the same form to c.data_wykonania.
            if (!string.IsNullOrEmpty(_wykonanie_od))
            {
                where.Append(" and c.data_wykonania >= @wykonanie_od ");
                cp.AddParameter("@wykonanie_od", DateTime.Parse(_wykonanie_od));
            }
            if (!string.IsNullOrEmpty(_wykonanie_do))
            {
                where.Append(" and c.data_wykonania < @wykonanie_do ");
                cp.AddParameter("@wykonanie_do", DateTime.Parse(_wykonanie_do).AddDays(1));
            }

            // Status is passed to GlueWhereEqual as text; 0 is a real filter value here, and only
            // negative values skip the condition.
            if (_status >= 0)
            {
                where.GlueWhereEqual(cp, _status.ToString(), "status");
            }

            if (_priorytet >= 0)
            {
                where.GlueWhereEqual(cp, _priorytet.ToString(), "priorytet");
            }

            // PrZadGrupy 1 keeps tasks whose performer, requester or enterer shares at least one
            // group with the current user, and 2 keeps only tasks in which the user holds one of
            // those three roles. Only one branch can run, so @userLogin is bound at most once.
            if (_user.PrZadGrupy == 1)
            {
                where.Append(@" and (c.OS_WYKONUJACA in"+
                @"( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@userLogin)) ")
                    .Append(@" or c.OS_ZLECAJACA in"+
                @"( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@userLogin)) ")
                    .Append(@" or c.OS_WPROWADZAJACA in"+
                @"( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@userLogin))) ");
                cp.AddParameter("@userLogin", _user.Login);
            }
            if (_user.PrZadGrupy == 2)
            {
                where.Append(" and (c.OS_WYKONUJACA = @userLogin or c.OS_ZLECAJACA = @userLogin or c.OS_WPROWADZAJACA = @userLogin) ");
                cp.AddParameter("@userLogin", _user.Login);
            }
            
            return where.ToString();
        }

        public override string QueryFilter()
        {

          // One-line text summary of every filter value; an empty filter shows nothing after its
          // label.
          return
            "pozycje: " + _pozycje +
            " wykonaca: " + _wykonawca +
            " grupa: " + _grupa +
            " zlecajacy: " + _zlecajacy +
            " wprowadzajacy: " + _wprowadzajacy +
            " terminod: " + _termin_od +
            " termindo: " + _termin_do +
            " rozpoczecieOd: " + _rozpoczecie_od +
            " rozpoczecieDo: " + _rozpoczecie_do +
            " wykonanieOd: " + _wykonanie_od +
            " wykonanieDo: " + _wykonanie_do +
            " kategoria: " + _kategoria +
            " opis: " + _opis +
            " status: " + _status +
            " priorytet: " + _priorytet;          

        }
       
        /// <summary>
        /// Reads one task row. Unlike calendar entries, every date is formatted date-only, and a
        /// NULL DATA_OD, DATA_DO or DATA_WYKONANIA becomes an empty string.
        /// </summary>
        public override void AddToResultList(DbDataReader reader)
        {
            DateTime? DATA_DO = reader.IsDBNull(reader.GetOrdinal("DATA_DO")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DATA_DO"));
            // A NULL category colour becomes "0" before it goes through ReplaceRedAndBlueInColor.
            String kolor = reader.IsDBNull(reader.GetOrdinal("KOLOR")) ? "0" : reader.GetString(reader.GetOrdinal("KOLOR"));
            var kol = ReplaceRedAndBlueInColor(kolor);
            
            // Uncompleted tasks are black when they have no deadline or the deadline is at or
            // after _teraz, and red otherwise; completed tasks are grey. Because the deadline
            // keeps its time, a task due at 08:00 counts as overdue once _teraz is past 08:00 that
            // day. A NULL CZAS becomes 0, and a NULL OPIS is replaced with the trimmed company and
            // SPRAWY names.
            _result.Add(new WierszListyZadan
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")),
                DATA_DO = DATA_DO.HasValue ? DATA_DO.Value.ToString(BO.BOKonfiguracja.MaskaDaty()) : "",
                DATA_OD = reader.IsDBNull(reader.GetOrdinal("DATA_OD")) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_OD")).ToString(BO.BOKonfiguracja.MaskaDaty()),
                DATA_WYKONANIA = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(BO.BOKonfiguracja.MaskaDaty()),
                OS_ZLECAJACA = reader.GetString(reader.GetOrdinal("OS_ZLECAJACA")),
                OS_WPROWADZAJACA = reader.GetString(reader.GetOrdinal("OS_WPROWADZAJACA")),
                OS_WYKONUJACA = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA")),
                CZAS =  !reader.IsDBNull(reader.GetOrdinal("CZAS")) ? reader.GetDouble(reader.GetOrdinal("CZAS")) : 0,
                OPIS = reader.IsDBNull(reader.GetOrdinal("OPIS")) ? string.Format("Firma: {0}; Sprawa: {1}", reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")).Trim(), reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")).Trim()) : reader.GetString(reader.GetOrdinal("OPIS")),
                KATEGORIA = reader.GetString(reader.GetOrdinal("KATEGORIA")),
                KOLOR_CZCIONKI = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? (reader.IsDBNull(reader.GetOrdinal("DATA_DO")) || (DateTime.Compare(reader.GetDateTime(reader.GetOrdinal("DATA_DO")), _teraz) >= 0) ? BO.BOColor.czarny : BO.BOColor.czerwony )  : BO.BOColor.szary,
                KOLOR = kol,
                PRIORYTET = reader.GetInt32(reader.GetOrdinal("PRIORYTET")),
                STATUS = reader.GetInt32(reader.GetOrdinal("STATUS"))
            });
        }

        public override DataTable GetResult()
        {
            // Converts the collected rows into a DataTable named "GetLista" through the
            // ToDataTable extension.
            return _result.ToDataTable("GetLista");
        }

        /// <summary>
        /// Loads the previous filter XML and overwrites each task field with the current values.
        /// Dates are stored as OLE Automation dates, or 0 when the filter is empty, and unlike the
        /// calendar list no view code is derived.
        /// </summary>
        public override string PrepareFilterXml(string oldFilter, DAL.ConnectionProvider cp, string filterTableId)
        {
            //-konstruktor w zaleznosci od starego filtra, jak stary nie istnieje to zaladuj domyslny taki jak za moich czasow z aplikacji
            XmlFilterCreator xfc = new XmlFilterCreator(oldFilter);
            //-update wartosci
            xfc.UpdateFiled("DataRozOdZad", string.IsNullOrEmpty(_rozpoczecie_od) ? 0 : DateTime.Parse(_rozpoczecie_od).ToOADate());
            xfc.UpdateFiled("DataRozDoZad", string.IsNullOrEmpty(_rozpoczecie_do) ? 0 : DateTime.Parse(_rozpoczecie_do).ToOADate());
            xfc.UpdateFiled("DataWykOdZad", string.IsNullOrEmpty(_wykonanie_od) ? 0 : DateTime.Parse(_wykonanie_od).ToOADate());
            xfc.UpdateFiled("DataWykDoZad", string.IsNullOrEmpty(_wykonanie_do) ? 0 : DateTime.Parse(_wykonanie_do).ToOADate());
            xfc.UpdateFiled("DataZakOdZad", string.IsNullOrEmpty(_termin_od) ? 0 : DateTime.Parse(_termin_od).ToOADate());
            xfc.UpdateFiled("DataZakDoZad", string.IsNullOrEmpty(_termin_do) ? 0 : DateTime.Parse(_termin_do).ToOADate());
            xfc.UpdateFiled("GrupaZad", _grupa);
            xfc.UpdateFiled("KategoriaZad", _kategoria);
            xfc.UpdateFiled("OpisZad", _opis);            
            xfc.UpdateFiled("PriorytetZad", _priorytet);
            xfc.UpdateFiled("StatusZad", _status);
            xfc.UpdateFiled("WprowadzajacyZad", _wprowadzajacy);
            xfc.UpdateFiled("WykonaneZad", _pozycje);
            xfc.UpdateFiled("WykonawcaZad", _wykonawca);
            xfc.UpdateFiled("ZlecajacyZad", _zlecajacy);   
            return xfc.GetResult();
        }

        public override List<string> GetFilterTableId()
        {
            // The task list has a single filter table id, "zad".
            var result = new List<string>
            {
                "zad"
            };
            return result;
        }

        public override int TableId
        {
            get { return DAL.TableId.ZADANIA_TABLE_ID; }
        }

    }
}
