/*
 * Builds the paged document list and a company/case tree from SQL fragments shaped by the user's
 * rights and by filters captured in the constructor. FromQuery and WhereQuery register their named
 * parameters on the shared ConnectionProvider. AddToResultList maps each reader row to a
 * WierszListyDokumentow, including a file-system check that decides whether the document may be
 * copied, and GetResult returns the rows as a DataTable. PrepareFilterXml saves either the
 * document filter or just the case-finished filter, depending on the table id it is given.
 */
using DAL;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using WSModule.ListGenerators.ListRowDeclaration;
using WSModule.Extenders;
using System.Data.Common;
using System.Linq;
using System.IO;

namespace WSModule.ListGenerators
{
    public class GeneratorListyDokumentow : IListGenerator
    {
        private BO.BOUser _user;
        private String _rodzaj;
        private string _uwagi;
        private int _numerPorzadkowyOd;
        private int _numerPorzadkowyDo;
        private string _numerWewnetrzny;
        private string _numerPorzadkowy;
        private string _plik;
        private string _dataWprowadzeniaOd;
        private string _dataWprowadzeniaDo;
        private string _wprowadzajacy;
        /// <summary>
        /// A negative value means no filter on finished cases; 0 or more is compared with
        /// s.zakonczona.
        /// </summary>
        private readonly int _sprawyZakonczone;
        private Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only appended to by AddToResultList, and read by GetResult.
        /// </summary>
        private List<WierszListyDokumentow> _list = new List<WierszListyDokumentow>();

        /// <summary>
        /// A zero ordinal bound is stored as -1, which PrepareFilterXml saves. WhereQuery applies a
        /// bound only when it is above zero, so 0 and -1 both mean no bound.
        /// </summary>
        public GeneratorListyDokumentow(BO.BOUser user, string rodzaj, string uwagi, int numerPorzadkowyOd, int numerPorzadkowyDo, string numerPorzadkowy
            , string numerWewnetrzny, string plik, string dataWprowadzeniaOd, string dataWprowadzeniaDo, string wprowadzajacy, int sprawyZakonczone)
        {
            _user = user;
            _rodzaj = rodzaj;
            _uwagi = uwagi;
            _numerPorzadkowyOd = numerPorzadkowyOd == 0 ? -1 : numerPorzadkowyOd;
            _numerPorzadkowyDo = numerPorzadkowyDo == 0 ? -1 : numerPorzadkowyDo;
            _numerWewnetrzny = numerWewnetrzny;
            _numerPorzadkowy = numerPorzadkowy;
            _plik = plik;
            _dataWprowadzeniaOd = dataWprowadzeniaOd;
            _dataWprowadzeniaDo = dataWprowadzeniaDo;
            _wprowadzajacy = wprowadzajacy;
            _sprawyZakonczone = sprawyZakonczone;
        }

        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            StringBuilder sqlSelect = new StringBuilder();

            // FIRST/SKIP paging with a 1-based page number, as in the activity list. Companies and
            // cases named '!@nieprzypisany@!' are shown as 'Biblioteka'.
            sqlSelect.Append("select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)) + " c.ID, f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else f.NAZWA end as NAZWA_FIRMY, s.ID as ID_SPRAWY, case when s.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else s.NAZWA end as NAZWA_SPRAWY, " +
                "c.RODZAJ, c.NUMER_PORZADKOWY, c.NUMER_WEWNETRZNY, (SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(c.TYP)) AS TYP_NAZWA, " +
                "c.TYP, c.LOKALIZACJA, c.NAZWA, " +
                "c.DATA_WPROWADZENIA, c.UWAGI, (select KOLOR from rodzaje_dokumentow where nazwa = c.RODZAJ) as KOLOR");

            return sqlSelect.ToString();
        }

        /// <summary>
        /// Gives distinct company and case pairs, with the same 'Biblioteka' naming, for building a
        /// tree over the same FROM and WHERE fragments.
        /// </summary>
        public override string SelectTreeQuery()
        {
            StringBuilder sqlTreeQuery = new StringBuilder();

            sqlTreeQuery.Append("select distinct f.ID as ID_FIRMY, case when f.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else f.NAZWA end as NAZWA_FIRMY, s.ID as ID_SPRAWY, case when s.NAZWA = '!@nieprzypisany@!' then 'Biblioteka' else s.NAZWA end as NAZWA_SPRAWY");

            return sqlTreeQuery.ToString();
        }

        /// <summary>
        /// Same three access variants as the activity list, but with PRAWA_DOKUMENTY and
        /// PrDokumentyAdmin. The unassigned company is not excluded here; SelectListaQuery renames
        /// it instead.
        /// </summary>
        public override String FromQuery(Boolean isAdmin, String login, ConnectionProvider cp, BO.BOUser user)
        {
            StringBuilder fromClause = new StringBuilder();

            if (user.JestKlientem)
            {
                //Szczególne uprawnienia dla klienta
                fromClause.Append(" from ((dokumenty c ");
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and (");
                Utils.AppendClientsCompanyFilter(cp, user, fromClause);
                fromClause.Append(" )");

                if (user.UdostepnijSzczegolyFirmom)
                    fromClause.Append(" and c.www_udost = 1) ");
                else
                    fromClause.Append(") ");
            }
            else if (isAdmin || user.PrDokumentyAdmin > 0)
            {
                //Admin lub pracownik z takimi samymi uprawnieniami jak admin
                fromClause.Append(" from ((dokumenty c ");
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy)");
            }
            else
            {
                //Użytkownik
                fromClause.Append(" from (((dokumenty c join PRAWA_DOKUMENTY(1, @prawaLogin) p on p.id_dokumentu=c.id )");
                fromClause.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy)");
                // Registered only in this branch, because only this FROM text references
                // @prawaLogin.
                cp.AddParameter("@prawaLogin", login);
            }

            return fromClause.ToString();
        }

        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            StringBuilder whereClause = new StringBuilder();

            whereClause.Append(" where 1 = 1 ");


            // Unlike the activity list, this group or self restriction applies regardless of any
            // searched person. Value 1 matches entries by anyone sharing a group with the user,
            // and value 2 matches only the user.
            if (_user.PrDokGrupy == 1)//Wyszukiwanie po grupie
            {
                whereClause.Append(" and (c.OS_WPROWADZAJACA in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@grupyLogin))) ");
                cp.AddParameter("@grupyLogin", _user.Login);
            }

            if (_user.PrDokGrupy == 2)//Wyszukiwanie po sobie
            {
                whereClause.Append(" and (c.OS_WPROWADZAJACA =@grupyLogin) ");
                cp.AddParameter("@grupyLogin", _user.Login);
            }

            if (isSprawyFilterEnabled)
            {
                //pobieranie id spraw dla firm i wybranych pod spraw
                if (sprawyList.Any(w => w > 0) || firmyList.Count > 0)
                {
                    // Applied only when the filter is enabled and a positive case id or any
                    // company id was passed.
                    whereClause.Append(GetIdSprawFilter(firmyList, sprawyList, cp));
                }
            }

            if (_sprawyZakonczone >= 0)
            {
                whereClause.Append(" and s.zakonczona = @sprawyZakonczone ");

                cp.AddParameter("@sprawyZakonczone", _sprawyZakonczone);
            }

            SqlBuilder.GlueWhereEqual(whereClause, cp, _rodzaj, "rodzaj");
            SqlBuilder.GlueWhereContains(whereClause, cp, _plik, "nazwa");
            SqlBuilder.GlueWhereContains(whereClause, cp, _uwagi, "uwagi");

            SqlBuilder.GlueWhereContains(whereClause, cp, _numerWewnetrzny, "numer_wewnetrzny");
            SqlBuilder.GlueWhereContains(whereClause, cp, _numerPorzadkowy, "numer_porzadkowy");
            SqlBuilder.GlueWhereEqual(whereClause, cp, _wprowadzajacy, "os_wprowadzajaca");

            if (_numerPorzadkowyOd > 0)
            {
                // The ordinal range is compared with c.sort_nr, while the text ordinal filter
                // above uses numer_porzadkowy.
                whereClause.Append(" and (c.sort_nr >= @id_od) ");
                cp.AddParameter("@id_od", _numerPorzadkowyOd);
            }

            if (_numerPorzadkowyDo > 0)
            {
                whereClause.Append(" and (c.sort_nr <= @id_do) ");
                cp.AddParameter("@id_do", _numerPorzadkowyDo);
            }

            if (!String.IsNullOrEmpty(_dataWprowadzeniaOd))
            {
                whereClause.Append(" and c.DATA_WPROWADZENIA >= @data_wprowadzenia_od");
                cp.AddParameter("@data_wprowadzenia_od", DateTime.Parse(_dataWprowadzeniaOd));
            }

            if (!String.IsNullOrEmpty(_dataWprowadzeniaDo))
            {
                whereClause.Append(" and c.DATA_WPROWADZENIA < @data_wprowadzenia_do");
                // One day is added and the comparison is strict, so the whole end day is included.
                cp.AddParameter("@data_wprowadzenia_do", DateTime.Parse(_dataWprowadzeniaDo).AddDays(1));
            }

            return whereClause.ToString();
        }

        public override string QueryFilter()
        {
            return "rodzaj: " + _rodzaj + " numerPorzadkowyOd: " + _numerPorzadkowyOd + " numerPorzadkowyDo: " + _numerPorzadkowyDo + " numerWewnetrzny: " + _numerWewnetrzny
                  + " plik: " + _plik + " dataWporwadzeniaOd: " + _dataWprowadzeniaOd + " dataWprowadzeniaDo: " + _dataWprowadzeniaDo + " wprowadzajacay: " + _wprowadzajacy + " sprawyZakonczone: " + _sprawyZakonczone;
        }

        /// <summary>
        /// TYP_NAZWA exists only as a subquery alias, so it is turned back into its defining
        /// expression. Any other column name passes through unchanged.
        /// </summary>
        public override string SortColumnGen(string sortColumn)
        {
            if (sortColumn== "TYP_NAZWA")
            {
                return "(SELECT TYP_NAZWA FROM GETDOKTYPNAZWA(c.TYP)) AS TYP_NAZWA";
            }
            else
            {
                return sortColumn;
            }
        }
        public override void AddToResultList(DbDataReader reader)
        {
            // A null TYP gives 0 in typ, while TYP in the row becomes -1. The isDbNull flag keeps
            // these two cases apart for MOZNA_KOPIOWAC.
            int typ = reader.IsDBNull(reader.GetOrdinal("TYP")) ? 0 : reader.GetInt32(reader.GetOrdinal("TYP"));
            var isDbNull = reader.IsDBNull(reader.GetOrdinal("TYP"));
            // The type's colour is adjusted by ReplaceRedAndBlueInColor before it is stored.
            string colorString = reader.GetString(reader.GetOrdinal("KOLOR"));
            string nColor = ReplaceRedAndBlueInColor(colorString);

            // MOZNA_KOPIOWAC runs a file-system check for each row whose TYP is 0 or 4. Such a row
            // can be copied only if the converted location has a non-empty virtual path and the
            // file exists. The name is appended directly to the converted location, so that
            // location needs a trailing separator for the check to find the file. Rows with any
            // other or a null TYP are always marked copyable.
            _list.Add(new WierszListyDokumentow()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")),
                RODZAJ = reader.GetString(reader.GetOrdinal("RODZAJ")),
                NUMER_PORZADKOWY = reader.GetString(reader.GetOrdinal("NUMER_PORZADKOWY")),
                NUMER_WEWNETRZNY = reader.IsDBNull(reader.GetOrdinal("NUMER_WEWNETRZNY")) ? "" : reader.GetString(reader.GetOrdinal("NUMER_WEWNETRZNY")),
                TYP_NAZWA = reader.GetString(reader.GetOrdinal("TYP_NAZWA")),
                TYP = isDbNull == true ? -1 : typ,
                LOKALIZACJA = WSDokumenty.ZamienNaSciezkeSieciowa(reader.GetString(reader.GetOrdinal("LOKALIZACJA"))),
                NAZWA = reader.GetString(reader.GetOrdinal("NAZWA")),
                DATA_WPROWADZENIA = reader.GetDateTime(reader.GetOrdinal("DATA_WPROWADZENIA")).ToString(BO.BOKonfiguracja.MaskaDaty()),
                UWAGI = reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? "" : reader.GetString(reader.GetOrdinal("UWAGI")),
                KOLOR = nColor,
                MOZNA_KOPIOWAC = (!isDbNull && ((typ == 0) || (typ == 4)))
                    ? WSDokumenty.GetSciezkaWirtualnaPodfunkcja(WSDokumenty.ZamienNaSciezkeSieciowa(reader.GetString(reader.GetOrdinal("LOKALIZACJA")))).Length != 0
                        && File.Exists(WSDokumenty.ZamienNaSciezkeSieciowa(reader.GetString(reader.GetOrdinal("LOKALIZACJA"))) + reader.GetString(reader.GetOrdinal("NAZWA")))
                    : true
            });
        }

        /// <summary>
        /// Returns every row gathered so far as a DataTable named "GetLista".
        /// </summary>
        public override DataTable GetResult()
        {
            return _list.ToDataTable("GetLista");
        }

        /// <summary>
        /// "dok" saves the document filters, with dates as OLE Automation numbers or 0 when empty.
        /// "spr" saves only the finished-case flag. Any other id throws.
        /// </summary>
        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            if (filterTableId == "dok")
            {
                var creator = new XmlFilterCreator(oldFilter);
                creator.UpdateFiled("RodzajDok", _rodzaj);
                creator.UpdateFiled("Zakonczona", _sprawyZakonczone);
                creator.UpdateFiled("DokUwagi", _uwagi);
                creator.UpdateFiled("NrDokOd", _numerPorzadkowyOd);
                creator.UpdateFiled("NrDokDo", _numerPorzadkowyDo);
                creator.UpdateFiled("NumerWewD", _numerWewnetrzny);
                creator.UpdateFiled("DokDataWprowOd", (String.IsNullOrEmpty(_dataWprowadzeniaOd) ? 0 : DateTime.Parse(_dataWprowadzeniaOd).ToOADate()));
                creator.UpdateFiled("DokDataWprowDo", (String.IsNullOrEmpty(_dataWprowadzeniaDo) ? 0 : DateTime.Parse(_dataWprowadzeniaDo).ToOADate()));
                creator.UpdateFiled("Plik", _plik);
                creator.UpdateFiled("Wprowadzajacy", _wprowadzajacy);

                return creator.GetResult();
            }

            if (filterTableId == "spr")
            {
                var creator = new XmlFilterCreator(oldFilter);
                creator.UpdateFiled("Zakonczona", _sprawyZakonczone);

                return creator.GetResult();
            }

            throw new IndexOutOfRangeException("Wrong filter table id");
        }

        public override List<string> GetFilterTableId()
        {
            // Lists the only ids PrepareFilterXml accepts.
            return new List<string> { "dok", "spr" };
        }

        public override int TableId => DAL.TableId.DOKUMENTY_TABLE_ID;
    }
}
