/*
 * Builds the paged activity list in three SQL fragments: SelectListaQuery gives the columns,
 * FromQuery gives the joins and access rules, and WhereQuery gives the filters. All three use
 * filter values captured by the constructor, and FromQuery and WhereQuery register their named
 * parameters on the shared ConnectionProvider. AddToResultList turns each reader row into a
 * WierszListyCzynnosci and keeps it in a list, which GetResult returns as a DataTable.
 * PrepareFilterXml writes the same values back into a saved filter XML, and QueryFilter flattens
 * them into readable text.
 */
using DAL;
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
    public class GeneratorListyCzynnosci : IListGenerator
    {
        /// <summary>
        /// For _fakturowanie, _poczta, _zatwierdzone and _obciazac, only the values 0 and 1 add a
        /// condition in WhereQuery, so -1 or any other value leaves that filter off.
        /// </summary>
        private int _fakturowanie;
        private int _poczta;
        private string _os_wykonujaca;
        private string _grupa;
        /// <summary>
        /// Date bounds stay strings here and are parsed with DateTime.Parse only inside WhereQuery
        /// and PrepareFilterXml, so a malformed value throws there rather than in the constructor.
        /// </summary>
        private string _data_wykonania_od;
        private string _data_wykonania_do;
        private string _kategoria;
        private string _opis_wykonania;
        private string _nazwa_odbiorcy;
        private string _wysylka;
        private string _numer_wewnetrzny;
        private string _numer_porzadkowy;
        private string _numer_poleconego;
        private int _zatwierdzone;
        private BO.BOUser _user;
        /// <summary>
        /// Not a WHERE condition: AddToResultList uses it only for the italics flag, where it must
        /// equal 1.
        /// </summary>
        private int _zatwierdzanieCzynnosci;
        private int _obciazac;
        /// <summary>
        /// AddToResultList only appends to this list, and GetResult converts everything added so
        /// far.
        /// </summary>
        private List<WierszListyCzynnosci> _result = new List<WierszListyCzynnosci>();

        /// <summary>
        /// Leaves _user null, but SelectListaQuery, WhereQuery and AddToResultList all read _user,
        /// so building and reading a query needs the full constructor.
        /// </summary>
        public GeneratorListyCzynnosci() { }

        /// <summary>
        /// Stores every argument unchanged, with no parsing or validation.
        /// </summary>
        public GeneratorListyCzynnosci(BO.BOUser user, int fakturowanie, int poczta, string os_wykonujaca, string grupa,
            string data_wykonania_od, string data_wykonania_do, string kategoria, string opis_wykonania, string nazwa_odbiorcy,
            string wysylka, string numer_wewnetrzny, string numer_porzadkowy, string numer_poleconego, int zatwierdzone, int obziazac, int zatwierdzanieCzynnosci)
        {
            _user = user;
            _fakturowanie = fakturowanie;
            _poczta = poczta;
            _os_wykonujaca = os_wykonujaca;
            _grupa = grupa;
            _data_wykonania_od = data_wykonania_od;
            _data_wykonania_do = data_wykonania_do;
            _kategoria = kategoria;
            _opis_wykonania = opis_wykonania;
            _nazwa_odbiorcy = nazwa_odbiorcy;
            _wysylka = wysylka;
            _numer_wewnetrzny = numer_wewnetrzny;
            _numer_porzadkowy = numer_porzadkowy;
            _numer_poleconego = numer_poleconego;
            _zatwierdzone = zatwierdzone;

            _zatwierdzanieCzynnosci = zatwierdzanieCzynnosci;
            _obciazac = obziazac;
        }

        /// <summary>
        /// Paging uses FIRST/SKIP with a 1-based page number; for example, 20 rows per page and
        /// page 3 give first 20 skip 40, which is rows 41 to 60.
        /// </summary>
        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            StringBuilder queryList = new StringBuilder();
            // The execution date column holds only the date part, so the separate time column is
            // added to it and the sum is cast to TIMESTAMP, giving one date-and-time value.
            queryList.Append("select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)) + " c.ID, f.NAZWA as NAZWA_FIRMY, s.NAZWA as NAZWA_SPRAWY," +
                             "c.NUMER_PORZADKOWY, cast(cast(c.DATA_WYKONANIA as DATE) + c.DATA_WYKONANIA_CZAS as TIMESTAMP) as DATA_WYKONANIA, c.KATEGORIA, c.OS_WYKONUJACA, c.CZAS, c.CZAS_FAK, c.OPIS_WYKONANIA,");
            // AddToResultList checks the same UwagiNaGridach flag before looking up UWAGI, because
            // asking the reader for a column that was not selected would fail.
            if (_user.UwagiNaGridach) queryList.Append("c.UWAGI,");
            // KOLOR comes from the kc alias, which exists only because FromQuery always appends
            // the KATEGORIE_CZYNNOSCI join.
            queryList.Append("s.id_firmy as ID_FIRMY, s.ID as ID_SPRAWY, c.ID_KPIR, c.ZATWIERDZONA, kc.KOLOR, c.POCZTOWA, c.OBCIAZYC");
            return queryList.ToString();
        }

        public override String FromQuery(Boolean isAdmin, String login, ConnectionProvider cp, BO.BOUser user)
        {
            StringBuilder fromClause = new StringBuilder();

            if (user.JestKlientem)
            {
                //Szczególne uprawnienia dla klienta
                fromClause.Append(" from ((czynnosci c ");
                // The client company filter is written inside the FIRMY join condition, in the
                // parentheses opened here and closed just below.
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej and (");
                Utils.AppendClientsCompanyFilter(cp, user, fromClause);
                fromClause.Append(" )");

                // When the user has UdostepnijSzczegolyFirmom, clients also see only activities
                // with www_udost = 1. This closing parenthesis also closes the outer join group.
                if (user.UdostepnijSzczegolyFirmom)
                    fromClause.Append(" and c.www_udost = 1) ");
                else
                    fromClause.Append(") ");
            }
            else if (isAdmin || user.PrCzynnosciAdmin > 0)
            {
                //Admin lub pracownik z takimi samymi uprawnieniami jak admin
                fromClause.Append(" from ((czynnosci c ");
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej)");
            }
            else
            {
                //Użytkownik
                fromClause.Append(" from (((czynnosci c join PRAWA_CZYNNOSCI(1, @prawaLogin) p on p.id_czynnosci=c.id )");
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej)");
                // @prawaLogin is registered only in this branch, because only this FROM text calls
                // PRAWA_CZYNNOSCI.
                cp.AddParameter("@prawaLogin", login);
            }
            // This is an inner join on the category name, so an activity whose category has no
            // KATEGORIE_CZYNNOSCI row is left out of the list.
            fromClause.Append(" join KATEGORIE_CZYNNOSCI kc on c.KATEGORIA=kc.NAZWA ");

            // Dodanie parametru @idNieprzypisanej
            cp.AddParameter("@idNieprzypisanej", BO.BOKonfiguracja.IdNieprzypisanejFirmy);

            return fromClause.ToString();
        }

        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            StringBuilder whereClause = new StringBuilder();

            // The always-true start lets every later condition begin with " and ", whatever
            // combination of filters is active.
            whereClause.Append(" where 1 = 1 ");

            if (isSprawyFilterEnabled)
            {
                //pobieranie id spraw dla firm i wybranych pod spraw
                if (sprawyList.Any(w => w > 0) || firmyList.Count > 0)
                {
                    // Reached only when the filter is enabled and at least one positive case id or
                    // any company id was passed. A case list of zeros alone, with no companies,
                    // adds nothing.
                    whereClause.Append(GetIdSprawFilter(firmyList, sprawyList, cp));
                }
            }

            // The group or self restriction is skipped when the searched performer equals the
            // user's own login.
            if (_os_wykonujaca != _user.Login)
            {
                // Value 1 limits rows to activities performed or entered by anyone who shares a
                // group with the user.
                if (_user.PrCzynGrupy == 1)//Wyszukiwanie po grupie
                {
                    whereClause.Append(" and (c.OS_WYKONUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@grupyLogin))\r\n" +
                                        "                                        or c.OS_WPISUJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@grupyLogin))) ");
                    cp.AddParameter("@grupyLogin", _user.Login);
                }

                // Value 2 limits rows to activities the user performed or entered. Other values
                // add no restriction.
                if (_user.PrCzynGrupy == 2)//Wyszukiwanie po sobie
                {
                    whereClause.Append(" and (c.OS_WYKONUJACA =@grupyLogin or c.OS_WPISUJACA =@grupyLogin) ");
                    cp.AddParameter("@grupyLogin", _user.Login);
                }
            }
            SqlBuilder.GlueWhereEqual(whereClause, cp, _os_wykonujaca, "os_wykonujaca");
            SqlBuilder.GlueWhereEqual(whereClause, cp, _kategoria, "kategoria");
            SqlBuilder.GlueWhereContains(whereClause, cp, _opis_wykonania, "opis_wykonania");

            if (!String.IsNullOrEmpty(_nazwa_odbiorcy))
            {
                whereClause.Append(" and (c.nazwa_obiorcy like @nazwa_odbiorcy or f.nazwa like @nazwa_odbiorcy)");
                // The name is wrapped in % on both sides, so it matches anywhere in either the
                // recipient name or the company name.
                cp.AddParameter("@nazwa_odbiorcy", "%" + _nazwa_odbiorcy + "%");
            }

            SqlBuilder.GlueWhereEqual(whereClause, cp, _wysylka, "wysylka");
            SqlBuilder.GlueWhereContains(whereClause, cp, _numer_wewnetrzny, "numer_wewnetrzny");
            SqlBuilder.GlueWhereContains(whereClause, cp, _numer_porzadkowy, "numer_porzadkowy");
            SqlBuilder.GlueWhereContains(whereClause, cp, _numer_poleconego, "numer_poleconego");

            // Selects activities whose category has the matching poczta flag. -1 skips this, and
            // any value other than 0 or 1 also adds nothing.
            if (_poczta != -1)
            {
                if (_poczta == 0)
                {
                    whereClause.Append(" and c.kategoria in (select kc.nazwa from kategorie_czynnosci kc where kc.poczta = 0)");
                }

                if (_poczta == 1)
                {
                    whereClause.Append(" and c.kategoria in (select kc.nazwa from kategorie_czynnosci kc where kc.poczta = 1)");
                }
            }
            // Value 0 keeps activities with no ID_KPIR whose case does not have settlement form 5,
            // and does not have form 6 with a company using form 5.
            if (_fakturowanie == 0)
            {
                whereClause.Append(" and c.id_kpir is Null " +
                                    "and 0 = (select count(sp.id) from sprawy sp, firmy fi where fi.id=sp.id_firmy and  sp.id=c.id_sprawy and (sp.forma_rozliczenia=5 or (sp.forma_rozliczenia=6 and fi.forma_rozliczenia=5)))");
            }

            // Value 1 keeps activities with obciazyc = 0, plus those with an ID_KPIR whose case
            // passes the same settlement-form test as the 0 branch.
            if (_fakturowanie == 1)
            {
                whereClause.Append(" and (c.obciazyc = 0 or (c.id_kpir is not Null " +
                                 "and 0 = (select count(sp.id) from sprawy sp, firmy fi where fi.id=sp.id_firmy and  sp.id=c.id_sprawy and (sp.forma_rozliczenia=5 or (sp.forma_rozliczenia=6 and fi.forma_rozliczenia=5)))))");
            }

            if (_zatwierdzone == 0)
            {
                whereClause.Append(" and c.zatwierdzona = 0");
            }
            if (_zatwierdzone == 1)
            {
                whereClause.Append(" and c.zatwierdzona = 1");
            }
            if (_obciazac == 0)
                whereClause.Append(" and c.obciazyc = 0");
            if (_obciazac == 1)
                whereClause.Append(" and c.obciazyc = 1");
            // The group filter matches on the performer only, through the members of the
            // grupy_osoby group.
            if (!String.IsNullOrEmpty(_grupa))
            {
                whereClause.Append(" and c.os_wykonujaca in (select g.symbol from grupy_osoby g where g.grupa = @grupa)");
                cp.AddParameter("@grupa", _grupa);
            }

            if (!String.IsNullOrEmpty(_data_wykonania_od))
            {
                whereClause.Append(" and c.data_wykonania >= @data_wykonania_od");
                cp.AddParameter("@data_wykonania_od", DateTime.Parse(_data_wykonania_od));
            }

            if (!String.IsNullOrEmpty(_data_wykonania_do))
            {
                whereClause.Append(" and c.data_wykonania < @data_wykonania_do");
                // The end date gets one day added and is compared with strict "<". An end day D
                // therefore becomes "< D+1 at midnight", which includes everything on D, whatever
                // the time of day.
                cp.AddParameter("@data_wykonania_do", DateTime.Parse(_data_wykonania_do).AddDays(1));
            }

            return whereClause.ToString();
        }

        public override string QueryFilter()
        {
            // Includes _zatwierdzanieCzynnosci even though WhereQuery does not filter on it.
            return "fakturowanie: " + _fakturowanie + " poczta: " + _poczta + " osWykonujaca: " + _os_wykonujaca + " grupa: " + _grupa + " dataWykonaniaOd: " + _data_wykonania_od + " dataWykonaniaDo: " + _data_wykonania_do + " kategoria: "
                              + _kategoria + " opisWykonania: " + _opis_wykonania + " nazwaOdbiorcy: " + _nazwa_odbiorcy + " wysylka: " + _wysylka + " numerWewnetrzny: " + _numer_wewnetrzny + " numerPorzadkowy: " + _numer_porzadkowy
                              + " numerPolaconeg: " + _numer_poleconego + " zatwierdzone: " + _zatwierdzone + " zatwierdzanieCzynnosci: " + _zatwierdzanieCzynnosci + " obciazac: " + _obciazac;
        }

        /// <summary>
        /// KURSYWA is true only when the row has no ID_KPIR, ZATWIERDZONA is 1 and
        /// _zatwierdzanieCzynnosci is 1. CZY_PRZYCHODZACA compares the trimmed category with one
        /// fixed category name.
        /// </summary>
        public override void AddToResultList(DbDataReader reader)
        {
            // The category colour is passed through ReplaceRedAndBlueInColor before it is stored
            // in KOLOR.
            String colorString = reader.GetString(reader.GetOrdinal("KOLOR"));
            String nColor = ReplaceRedAndBlueInColor(colorString);

            // UWAGI relies on && short-circuiting, so the column is looked up only when it was
            // selected. The font colour is black when ID_KPIR is null and OBCIAZYC is 1, and grey
            // otherwise. Nullable date, description and ID_KPIR become "" or 0.
            _result.Add(new WierszListyCzynnosci()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")),
                NUMER_PORZADKOWY = reader.GetString(reader.GetOrdinal("NUMER_PORZADKOWY")),
                DATA_WYKONANIA = reader.IsDBNull(reader.GetOrdinal("DATA_WYKONANIA")) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_WYKONANIA")).ToString(BO.BOKonfiguracja.MaskaDatyICzasu()),
                KATEGORIA = reader.GetString(reader.GetOrdinal("KATEGORIA")),
                OS_WYKONUJACA = reader.GetString(reader.GetOrdinal("OS_WYKONUJACA")),
                CZAS = reader.GetDouble(reader.GetOrdinal("CZAS")),
                CZAS_FAK = reader.GetDouble(reader.GetOrdinal("CZAS_FAK")),
                OPIS_WYKONANIA = reader.IsDBNull(reader.GetOrdinal("OPIS_WYKONANIA")) ? "" : reader.GetString(reader.GetOrdinal("OPIS_WYKONANIA")),
                UWAGI = _user.UwagiNaGridach && !reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? reader.GetString(reader.GetOrdinal("UWAGI")) : "",
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                KOLOR_CZCIONKI = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) && (int)reader["OBCIAZYC"] == 1 ? BO.BOColor.czarny : BO.BOColor.szary,
                KOLOR = nColor,
                KURSYWA = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) && reader.GetInt32(reader.GetOrdinal("ZATWIERDZONA")).Equals(1) && _zatwierdzanieCzynnosci.Equals(1),
                OBCIAZYC = reader.GetInt32(reader.GetOrdinal("OBCIAZYC")) == 1,
                ZATWIERDZONA = reader.GetInt32(reader.GetOrdinal("ZATWIERDZONA")) == 1,
                ID_KPIR = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) ? 0 : reader.GetInt32(reader.GetOrdinal("ID_KPIR")),
                POCZTOWA = reader.GetInt32(reader.GetOrdinal("POCZTOWA")) == 1,
                CZY_PRZYCHODZACA = reader.GetString(reader.GetOrdinal("KATEGORIA")).Trim() == "Korespondencja przychodząca"
            });
        }

        public override DataTable GetResult()
        {
            // Converts the rows gathered so far into a DataTable named "GetLista".
            return _result.ToDataTable("GetLista");
        }

        /// <summary>
        /// Dates are stored as OLE Automation numbers, with 0 for an empty bound. filterTableId is
        /// not checked, and _zatwierdzanieCzynnosci is not saved.
        /// </summary>
        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            var creator = new XmlFilterCreator(oldFilter);
            creator.UpdateFiled("Fakturowane", _fakturowanie);
            creator.UpdateFiled("Pocztowe", _poczta);
            creator.UpdateFiled("OsobaWykCz", _os_wykonujaca);
            creator.UpdateFiled("GrupaCz", _grupa);
            creator.UpdateFiled("DataWykOd", (String.IsNullOrEmpty(_data_wykonania_od) ? 0 : DateTime.Parse(_data_wykonania_od).ToOADate()));
            creator.UpdateFiled("DataWykDo", (String.IsNullOrEmpty(_data_wykonania_do) ? 0 : DateTime.Parse(_data_wykonania_do).ToOADate()));
            creator.UpdateFiled("PriorCz", _kategoria);
            creator.UpdateFiled("OpisCz", _opis_wykonania);
            creator.UpdateFiled("Odbiorca", _nazwa_odbiorcy);
            creator.UpdateFiled("Wysylka", _wysylka);
            creator.UpdateFiled("NumerWewC", _numer_wewnetrzny);
            creator.UpdateFiled("NumerPorzC", _numer_porzadkowy);
            creator.UpdateFiled("NumerPolC", _numer_poleconego);
            creator.UpdateFiled("Zatwierdzone", _zatwierdzone);
            creator.UpdateFiled("Obciazyc", _obciazac);

            return creator.GetResult();
        }

        public override List<string> GetFilterTableId()
        {
            // Returns the single filter table id this generator uses.
            return new List<string> { "czy" };
        }

        public override int TableId => DAL.TableId.CZYNNOSCI_TABLE_ID;
    }
}
