/*
 * Builds the paged list of calendar entries (terminy) for one request. SelectListaQuery, FromQuery
 * and WhereQuery each return one clause of a query over terminy joined to SPRAWY and FIRMY.
 * FromQuery and WhereQuery also bind the parameters their text names on the ConnectionProvider
 * they are given. The constructor takes every filter value at once and reads the database's
 * current time, which AddToResultList uses to colour overdue entries while turning each reader row
 * into a stored display row. GetResult returns those rows as a DataTable, and PrepareFilterXml
 * writes the filter values back into a stored XML filter together with a derived calendar view
 * code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using WSModule.ListGenerators.ListRowDeclaration;
using WSModule.Extenders;
using System.Globalization;

namespace WSModule.ListGenerators
{
  /// <summary>
  /// Calendar implementation of IListGenerator that holds the filter values of one request and the
  /// rows read so far.
  /// </summary>
  public class GeneratorListyKalendarza : IListGenerator
    {
        //WARTOSCI FILTROW
        private int _pozycje;
        private string _wykonawca;
        private string _grupa;
        private string _wprowadzajacy;

        /// <summary>
        /// The date filters are kept as text and parsed with DateTime.Parse in the current culture
        /// each time they are used; a null or empty string means that bound is not applied.
        /// </summary>
        private string _data_od;
        private string _data_do;
        private string _data_wykonania_od;
        private string _data_wykonania_do;

        private string _kategoria;
        private string _opis;

        private int _widokTer;
        /// <summary>
        /// Database time read once in the constructor; every row is coloured against this moment,
        /// not against the time the row is read.
        /// </summary>
        private DateTime _teraz;
        private BO.BOUser _user;
        /// <summary>
        /// Rows accumulate across AddToResultList calls and nothing here clears the list, so
        /// GetResult returns every row added since construction.
        /// </summary>
        private List<WierszListyKalendarza> _result = new List<WierszListyKalendarza>();

        public GeneratorListyKalendarza()
        {
        }

        /// <summary>
        /// Stores the filters and opens a ConnectionProvider only to fetch the current time; the
        /// using block disposes it before the constructor returns.
        /// </summary>
        public GeneratorListyKalendarza(string connectionString, BO.BOUser user, int pozycje, string wykonawca, string grupa, string wprowadzajacy, 
                                        string data_od, string data_do, string data_wykonania_od, string data_wykonania_do, string kategoria, string opis, int widokTer)
        {
            _user = user;
            _pozycje = pozycje;
            _wykonawca = wykonawca;
            _grupa = grupa;
            _wprowadzajacy = wprowadzajacy;

            _data_od = data_od;
            _data_do = data_do;
            _data_wykonania_od = data_wykonania_od;
            _data_wykonania_do = data_wykonania_do;

            _kategoria = kategoria;
            _opis = opis;

            _widokTer = widokTer;
            
            using (DAL.ConnectionProvider cp = new DAL.ConnectionProvider(connectionString, user))
            {
                _teraz = cp.AktulanyCzas(true);
            }
        }

        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            // FIRST/SKIP paging with a one-based page number: 20 rows per page and page 3 give
            // "first 20 skip 40". Company or SPRAWY names equal to '!@nieprzypisany@!' are shown
            // as 'Nieprzypisany', and KOLOR is looked up from the entry's category in
            // kategorie_czynnosci.
            return @"select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)) + @" c.ID, f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else f.NAZWA end as NAZWA_FIRMY, s.ID as ID_SPRAWY, case when s.NAZWA = '!@nieprzypisany@!' then 'Nieprzypisany' else s.NAZWA end as NAZWA_SPRAWY, " +
                                    @"c.DATA_OD, c.DATA_DO, c.DATA_WYKONANIA, c.OS_WYKONUJACA, c.OPIS, c.CYKL_ID, c.UWAGI, c.KATEGORIA, (select KOLOR from kategorie_czynnosci where nazwa = c.KATEGORIA) as KOLOR";
        }

        public override string FromQuery(bool isAdmin, string login, DAL.ConnectionProvider cp, BO.BOUser user)
        {
          // Exactly one of three access branches below writes the FROM clause.
          StringBuilder from = new StringBuilder();
           
          /**** odfiltorwywanie po klientach ****/

          if (user.JestKlientem)
          {
            // For client users, AppendClientsCompanyFilter writes its condition into the FIRMY
            // join, between the " and (" opened here and the closing parentheses appended after
            // it.
            from.Append(@" from ((terminy c ");
            from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and (");
            DAL.Utils.AppendClientsCompanyFilter(cp, user, from);
            from.Append(" ))");
          }
          else
          {
            if (isAdmin || user.PrKalendarzAdmin > 0)
            {
              // Administrators and users with calendar admin rights see every non-private entry,
              // plus private entries whose OS_WPROWADZAJACA matches the database CURRENT_USER.
              from.Append(@" from ((terminy c ");
              from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and (c.PRYWATNY=0 or (c.PRYWATNY=1 and c.OS_WPROWADZAJACA = CURRENT_USER))) ");
            }
            else // informator
            {
              // All other users get only the entries PRAWA_TERMINY returns for their login,
              // matched on id_terminu, so @login is bound only in this branch.
              from.Append(" from (((terminy c join PRAWA_TERMINY(1, @login) p on p.id_terminu=c.id )");
              from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy) ");
              cp.AddParameter("@login", login);
            }
          }

          cp.AddParameter("@idNieprzypisanej", BO.BOKonfiguracja.IdNieprzypisanejFirmy);

          return from.ToString();
        }

        /// <summary>
        /// Starts from "where 1 = 1" so that every optional condition can be appended with a
        /// leading " and", in any combination. Each condition is added to the text together with
        /// the binding of its parameter on cp.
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
              // positive id in sprawyList or any id in firmyList. An empty firmyList combined with
              // only zero or negative sprawy ids restricts nothing.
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

            // Keeps entries whose performer symbol is listed in grupy_osoby as a member of the
            // chosen group.
            if (!string.IsNullOrEmpty(_grupa))
            {
              where.Append(" and c.os_wykonujaca in (select g.symbol from grupy_osoby g where g.grupa = @grupa) ");
              cp.AddParameter("@grupa", _grupa);
            }
            
            where.GlueWhereEqual(cp, _wprowadzajacy, "os_wprowadzajaca");

            where.GlueWhereEqual(cp, _kategoria, "kategoria");

            where.GlueWhereContains(cp,  _opis, "opis");

            // Together with the next condition this is an overlap test: an entry matches when it
            // ends on or after data_od and starts before the day after data_do. For example, if
            // both bounds are day D, the parameters are D 00:00 and D+1 00:00, so an entry running
            // from 23:00 the evening before to 01:00 on D still matches.
            if (!string.IsNullOrEmpty(_data_od))
            {
                where.Append(" and c.data_do >= @data_od ");
                cp.AddParameter("@data_od", DateTime.Parse(_data_od));
            }
            if (!string.IsNullOrEmpty(_data_do))
            {
                where.Append(" and c.data_od < @data_do ");
                // AddDays(1) makes the strict "<" cover the whole of the named last day.
                cp.AddParameter("@data_do", DateTime.Parse(_data_do).AddDays(1));
            }

            // The completion-date range uses the same half-open form: from the start of
            // data_wykonania_od up to, but not including, midnight after data_wykonania_do.
            if (!string.IsNullOrEmpty(_data_wykonania_od))
            {
                where.Append(" and c.data_wykonania >= @data_wykonania_od ");
                cp.AddParameter("@data_wykonania_od", DateTime.Parse(_data_wykonania_od));
            }
            if (!string.IsNullOrEmpty(_data_wykonania_do))
            {
                where.Append(" and c.data_wykonania < @data_wykonania_do ");
                cp.AddParameter("@data_wykonania_do", DateTime.Parse(_data_wykonania_do).AddDays(1));
            }

            // PrTerGrupy 1 keeps entries whose performer or enterer shares at least one group with
            // the current user, and 2 keeps only entries the user performs or entered. Other
            // values add nothing, and only one of the two branches can run, so @userLogin is bound
            // at most once.
            if (_user.PrTerGrupy == 1)
            {
                where.Append(@" and (c.OS_WYKONUJACA in"+
                @"( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@userLogin)) ")
                    .Append(@" or c.OS_WPROWADZAJACA in"+
                @"( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@userLogin))) ");
                cp.AddParameter("@userLogin", _user.Login);
            }
            if (_user.PrTerGrupy == 2)
            {
                where.Append(" and (c.OS_WYKONUJACA = @userLogin or c.OS_WPROWADZAJACA = @userLogin) ");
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
            " wprowadzajacy: " + _wprowadzajacy +

            " dataod: " + _data_od +
            " dataDo: " + _data_do +
            " dataWykonaniaOd: " + _data_wykonania_od +
            " dataWykonaniaDo: " + _data_wykonania_do +

            " kategoria: " + _kategoria +
            " opis: " + _opis +

            " widokTer"+ _widokTer;

        }

        /// <summary>
        /// Reads one row, decides whether it is an all-day entry, and formats its dates to match.
        /// </summary>
        public override void AddToResultList(DbDataReader reader)
        {            
            DateTime DATA_OD = reader.GetDateTime(reader.GetOrdinal("DATA_OD"));
            DateTime DATA_DO = reader.GetDateTime(reader.GetOrdinal("DATA_DO"));

            // An entry is all-day when it spans at least one day, its length is an exact multiple
            // of 1440 minutes, and it starts at 00:00. For example, 00:00 to 00:00 two days later
            // is 2880 minutes, 2880 % 1440 = 0, so it counts; 09:00 to 09:00 the next day fails
            // the midnight test.
            bool calodzienny = ((Math.Abs(DATA_DO.Subtract(DATA_OD).Days) >= 1)
                                && ((DATA_DO.Subtract(DATA_OD).TotalMinutes % 1440 == 0) && (DATA_OD.Hour == 0)) && (DATA_OD.Minute == 0));
                          
            // An all-day end is the midnight after the last day, so one day is subtracted to show
            // the last day covered; DATA_DO_US below also uses this shifted value.
            if (calodzienny)
                DATA_DO = DATA_DO.Subtract(new TimeSpan(1, 0, 0, 0));
            
            // A NULL category colour becomes "0" before it goes through ReplaceRedAndBlueInColor.
            String kolor = reader.IsDBNull(reader.GetOrdinal("KOLOR")) ? "0" : reader.GetString(reader.GetOrdinal("KOLOR"));
            var kol = ReplaceRedAndBlueInColor(kolor);

            // Uncompleted entries are black when they start at or after _teraz and red when they
            // started earlier; completed entries are grey. A NULL OPIS is replaced with the
            // trimmed company and SPRAWY names, JEST_CYKL is true whenever CYKL_ID is not NULL,
            // and the _US strings always use MM/dd/yyyy HH:mm in en-US, whatever masks are
            // configured.
            _result.Add(new WierszListyKalendarza
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")),
                DATA_OD = calodzienny ? DATA_OD.ToString(BO.BOKonfiguracja.MaskaDaty()) : DATA_OD.ToString(BO.BOKonfiguracja.MaskaDatyICzasuBezSek()),
              DATA_DO = calodzienny ? DATA_DO.ToString(BO.BOKonfiguracja.MaskaDaty()) : DATA_DO.ToString(BO.BOKonfiguracja.MaskaDatyICzasuBezSek()),                                               
                DATA_WYKONANIA = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(BO.BOKonfiguracja.MaskaDaty()),
                OS_WYKONUJACA = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA")),
                OPIS = reader.IsDBNull(reader.GetOrdinal("OPIS")) ? string.Format("Firma: {0}; Sprawa: {1}", reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")).Trim(), reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")).Trim()) : reader.GetString(reader.GetOrdinal("OPIS")),
                UWAGI = reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? "" : reader.GetString(reader.GetOrdinal("UWAGI")),
                JEST_CYKL = reader.IsDBNull(reader.GetOrdinal("CYKL_ID")) ? false : true,
                KATEGORIA = reader.GetString(reader.GetOrdinal("KATEGORIA")),
                KOLOR_CZCIONKI = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? (DateTime.Compare(DATA_OD, _teraz) >= 0 ? BO.BOColor.czarny : BO.BOColor.czerwony) : BO.BOColor.szary,
                KOLOR = kol,
                DATA_OD_US = DATA_OD.ToString("MM/dd/yyyy HH:mm", CultureInfo.CreateSpecificCulture("en-US")),
                DATA_DO_US = DATA_DO.ToString("MM/dd/yyyy HH:mm", CultureInfo.CreateSpecificCulture("en-US")),
              CALODZIENNY = calodzienny              
            });
        }

        public override DataTable GetResult()
        {
            // Converts the collected rows into a DataTable named "GetLista" through the
            // ToDataTable extension.
            return _result.ToDataTable("GetLista");
        }

      /// <summary>
      /// Loads the previous filter XML and overwrites each calendar field with the current values.
      /// Dates are stored as OLE Automation dates, or 0 when the filter is empty.
      /// </summary>
      public override string PrepareFilterXml(string oldFilter, DAL.ConnectionProvider cp, string filterTableId)
      {
        //-konstruktor w zaleznosci od starego filtra, jak stary nie istnieje to zaladuj domyslny taki jak za moich czasow z aplikacji
        XmlFilterCreator xfc = new XmlFilterCreator(oldFilter);
        //-update wartosci
        xfc.UpdateFiled("WykonaneTer", _pozycje);
        xfc.UpdateFiled("OsobaWykTer", _wykonawca);
        xfc.UpdateFiled("GrupaTer", _grupa);
        xfc.UpdateFiled("OsobaWprowTer", _wprowadzajacy);
        xfc.UpdateFiled("DataOdTer", string.IsNullOrEmpty(_data_od) ? 0 : DateTime.Parse(_data_od).ToOADate());
        xfc.UpdateFiled("DataDoTer", string.IsNullOrEmpty(_data_do) ? 0 : DateTime.Parse(_data_do).ToOADate());
        xfc.UpdateFiled("DataWykOdTer", string.IsNullOrEmpty(_data_wykonania_od) ? 0 : DateTime.Parse(_data_wykonania_od).ToOADate());
        xfc.UpdateFiled("DataWykDoTer", string.IsNullOrEmpty(_data_wykonania_do) ? 0 : DateTime.Parse(_data_wykonania_do).ToOADate());
        xfc.UpdateFiled("KategoriaTer", _kategoria);
        xfc.UpdateFiled("OpisTer", _opis);
        
        //wyznacz widok ter na podstawie dat od i do
        int widok;
        // WidokTer is 4 when the request came with view 1 or when either date bound is missing;
        // otherwise it is derived from the span between the two dates.
        if (_widokTer == 1)
        {
          widok = 4;
        }
        else if ((string.IsNullOrEmpty(_data_od)) || (string.IsNullOrEmpty(_data_do)))
        {
          widok = 4;
        }
        else                                      
        {
          // For example, Monday to Sunday differ by 6 days and give 2, Monday to Friday differ by
          // 4 and give 1, and one single day gives 0. The 1st to the 30th of a 30-day month differ
          // by 29, which is DaysInMonth - 1, so that range gives 3; any other span falls back to
          // 1.
          DateTime dataOd = DateTime.Parse(_data_od);
          DateTime dataDo = DateTime.Parse(_data_do);
          //2 - tydz
          if ((dataDo.Subtract(dataOd).Days == 6) && (dataOd.DayOfWeek == DayOfWeek.Monday))
            widok = 2;
          //1 - dnie_rob
          else if ((dataDo.Subtract(dataOd).Days == 4) && (dataOd.DayOfWeek == DayOfWeek.Monday))
            widok = 1;
          //0 - dzien
          else if (dataDo.Subtract(dataOd).Days == 0)
            widok = 0;
          //3 - mies
          else if ( (dataOd.Day == 1)  && (dataDo.Subtract(dataOd).Days == (DateTime.DaysInMonth(dataDo.Year, dataDo.Month) - 1)) )
            widok = 3;
          else
            widok = 1;
        }
        xfc.UpdateFiled("WidokTer", widok);
        return xfc.GetResult();
      }

        public override List<string> GetFilterTableId()
        {
            // The calendar list has a single filter table id, "kal".
            var result = new List<string>
            {
                "kal"
            };
            return result;
        }

        public override int TableId
        {
            get { return DAL.TableId.TERMINY_TABLE_ID; }
        }
    }


}
