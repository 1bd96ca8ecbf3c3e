/*
 * Builds a paged list of financial documents from the kpir table joined to FIRMY, turns each
 * result row into a display-ready WierszListyFinansow, and saves the filter settings as XML. The
 * constructor stores the filter values unparsed. SelectListaQuery, FromQuery and WhereQuery return
 * query fragments, and WhereQuery also registers its parameters on the ConnectionProvider, so its
 * WHERE text and those parameters must go to the same command. AddToResultList runs once per
 * reader row and appends to _list, and GetResult returns everything gathered so far as a
 * DataTable. PrepareFilterXml and QueryFilter both re-read the same stored filters, one to save
 * them and one as a readable summary.
 */
using BO;
using DAL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Data;
using WSModule.Extenders;
using WSModule.ListGenerators.ListRowDeclaration;
using System.Text;

namespace WSModule.ListGenerators
{
    public class GeneratorListyFinansow : IListGenerator
    {
        /// <summary>
        /// Leaves every filter null or zero and _user null; because _rozliczone is then 0,
        /// WhereQuery still adds the unsettled-documents condition.
        /// </summary>
        public GeneratorListyFinansow()
        {

        }

        /// <summary>
        /// Dates and amounts are kept as strings and parsed only later, so a malformed date throws
        /// in WhereQuery or PrepareFilterXml rather than here.
        /// </summary>
        public GeneratorListyFinansow(BOUser user, string dataOd, string dataDo, string dataPlatnosciOd, string dataPlatnosciDo, int rozliczone, string kwotaOd, string kwotaDo, int sprzedawca)
	    {
            _user = user;
            _dataOd = dataOd;
            _dataDo = dataDo;
            _dataPlatnosciOd = dataPlatnosciOd;
            _dataPlatnosciDo = dataPlatnosciDo;
            _rozliczone = rozliczone;
            _kwotaOd = kwotaOd;
            _kwotaDo = kwotaDo;
            _sprzedawca = sprzedawca;
	        
	    }

        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            // Page numbers start at 1: with ilNaStronie 20 and nStrony 3 the query skips 40 rows
            // and returns rows 41 to 60, while nStrony 1 gives skip 0.
            return "select first " + ilNaStronie + " skip " + ilNaStronie * (nStrony - 1) + " c.ID, c.NR_DOKSUFFIX, f.NAZWA as KLIENT, c.DATA, c.DATA_PLATNOSCI, c.DATA_PROGOWA, c.DATA_SPRZEDAZY, c.KWOTA_PODATEK, " +
                                     "c.WYZNACZNIK, c.FORMA, c.KONTO, c.OSTATECZNE, c.KWOTA, c.KWOTA_NETTO, c.KWOTA_UREGULOWANA, c.KWOTA_DO_UREGULOWANIA, c.WYSTAWIONO, c.ZALICZKOWA, c.NR_PARAGONU, c.UWAGI ";
        }

        public override string SelectTreeQuery()
        {
            // Yields only the distinct client company ids, with the name columns left as empty
            // strings.
            return "select distinct f.ID as ID_FIRMY, '' as NAZWA_FIRMY, '' as NAZWA_SPRAWY ";
        }
        public override string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user)
        {
            var sbFrom = new StringBuilder();

            // The outer parenthesis wraps the whole join, giving " from (kpir c join FIRMY f on
            // f.id=c.id_klienta and ( filter ) [and c.www_udost = 1]) ".
            sbFrom.Append(" from (kpir c ");
            sbFrom.Append(" join FIRMY f on f.id=c.id_klienta and (");

            // Whatever the helper appends sits inside the parenthesis opened just above, so the
            // closing one below keeps it as a single condition of the join.
            Utils.AppendClientsCompanyFilter(cp, user, sbFrom);

            sbFrom.Append(" )");

            // Here the sharing flag goes into the join's ON clause, ahead of the parenthesis that
            // closes the join, so only documents marked www_udost = 1 are joined.
            if (user.UdostepnijSzczegolyFirmom)
            {
                sbFrom.Append(" and c.www_udost = 1) ");
            }
            else
            {
                sbFrom.Append(") ");
            }

            return sbFrom.ToString();
        }
        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            var sbWhere = new StringBuilder();

            // The always-true start lets every optional filter below begin with "and", whichever
            // of them are present.
            sbWhere.Append(" where 1 = 1 ");

            if (!String.IsNullOrEmpty(_dataOd))
            {
                sbWhere.Append(" and c.data >= @dataOd ");
                // DateTime.Parse uses the current culture and throws FormatException on text it
                // cannot read, so the date strings must match that culture.
                cp.AddParameter("@dataOd", DateTime.Parse(_dataOd));
            }
            if (!String.IsNullOrEmpty(_dataDo))
            {
                sbWhere.Append(" and c.data <= @dataDo ");
                cp.AddParameter("@dataDo",DateTime.Parse(_dataDo));
            }
            if (!String.IsNullOrEmpty(_dataPlatnosciOd))
            {
                sbWhere.Append(" and c.data_platnosci >= @dataPlatnosciOd ");
                cp.AddParameter("@dataPlatnosciOd", DateTime.Parse(_dataPlatnosciOd));
            }
            if (!String.IsNullOrEmpty(_dataPlatnosciDo))
            {
                sbWhere.Append(" and c.data_platnosci <= @dataPlatnosciDo ");
                cp.AddParameter("@dataPlatnosciDo",DateTime.Parse(_dataPlatnosciDo));
            }
            // A document counts as settled when the paid amount covers the total, with the sign
            // taken into account: total 100 and paid 100 passes, and total -50 with paid -50
            // passes through the second branch because -50 >= -50. A null paid amount makes both
            // comparisons unknown, so that row is left out.
            if (_rozliczone == 1)
            {
                // faktura rozliczona wtedy, gdy kwota jest równa (faktura/fv) kwocie uregulowana (faktura/fv)
                sbWhere.Append(" and ((cast(c.kwota as float)<=cast(c.kwota_uregulowana as float) and cast(c.kwota as float)>=0) or (cast(c.kwota as float)>=cast(c.kwota_uregulowana as float) and cast(c.kwota as float)<0)) ");
            }
            if (_rozliczone == 0)
            {
                // This is the exact opposite of the settled test, plus rows whose paid amount is
                // null: total -50 with paid -20 lands here because -50 < -20. A _rozliczone other
                // than 0 or 1 skips both blocks.
                sbWhere.Append(" and (((cast(c.kwota as float)>cast(c.kwota_uregulowana as float) and cast(c.kwota as float)>=0) or (cast(c.kwota as float)<cast(c.kwota_uregulowana as float) and cast(c.kwota as float)<0)) or c.kwota_uregulowana is null)");
            }
            if (!String.IsNullOrEmpty(_kwotaOd))
            {
                sbWhere.Append(" and c.kwota >= @kwotaOd ");
                // A decimal comma is swapped for a dot, so "12,50" is sent as "12.50"; the value
                // goes in as a string, not a number.
                cp.AddParameter("@kwotaOd", _kwotaOd.Replace(",", "."));
            }
            if (!String.IsNullOrEmpty(_kwotaDo))
            {
                sbWhere.Append(" and c.kwota <= @kwotaDo ");
                cp.AddParameter("@kwotaDo", _kwotaDo.Replace(",", "."));
            }
            if (_sprzedawca > 0)
            {
                sbWhere.Append(" and c.sprzedawca = @sprzedawca");
                cp.AddParameter("@sprzedawca", _sprzedawca);
            }

            return sbWhere.ToString();
        }
        public override string QueryFilter()
        {
            // A null filter field appears as nothing after its label, because string concatenation
            // treats null as empty.
            return "dataOd: " + _dataOd + 
                " dataDo: " + _dataDo +
                " dataPlatnosciOd: " + _dataPlatnosciOd + 
                " dataPlatnosciDo: " + _dataPlatnosciDo +
                " rozliczone: " + _rozliczone +
                " kwotaOd: " + _kwotaOd +
                " kwotaDo: " + _kwotaDo +
                " sprzedawca: " + _sprzedawca;
        }
        public override void AddToResultList(DbDataReader reader)
        {
            // The raw type code is trimmed before the exact string comparisons below; a code that
            // no branch matches is kept as it stands.
            var wartoscWyznacznika = reader.GetString(reader.GetOrdinal("WYZNACZNIK")).Trim();
            var wezw_ostateczne = reader.GetInt32(reader.GetOrdinal("OSTATECZNE"));
            var nr_paragonu = reader.IsDBNull(reader.GetOrdinal("NR_PARAGONU")) ? null : reader.GetString(reader.GetOrdinal("NR_PARAGONU")).Trim();
            var zaliczkowa = reader.GetInt32(reader.GetOrdinal("ZALICZKOWA"));
            var wystawiono = reader.GetInt32(reader.GetOrdinal("WYSTAWIONO"));

            // The order of the branches matters. An invoice with a receipt number and zaliczkowa 1
            // becomes "Faktura do paragonu", because that test comes before the advance-invoice
            // one. An invoice with no receipt and zaliczkowa 1 fails the first two tests and ends
            // up as "Faktura zaliczkowa".
            if (wartoscWyznacznika == "faktura" && nr_paragonu == null && wystawiono == 1 && zaliczkowa == 0)
            {
                wartoscWyznacznika = "Faktura VAT";
            }
            else if (wartoscWyznacznika == "faktura" && nr_paragonu == null && wystawiono == 0 && zaliczkowa == 0)
            {
                wartoscWyznacznika = "Faktura proforma";
            }
            else if (wartoscWyznacznika == "faktura" && nr_paragonu != null)
            {
                wartoscWyznacznika = "Faktura do paragonu";
            }
            else if (wartoscWyznacznika == "faktura" && zaliczkowa == 1)
            {
                wartoscWyznacznika = "Faktura zaliczkowa";
            }
            else if (wartoscWyznacznika == "korekta")
            {
                wartoscWyznacznika = "Faktura korygująca";
            }
            else if (wartoscWyznacznika == "nota")
            {
                wartoscWyznacznika = "Nota odsetkowa";
            }
            else if (wartoscWyznacznika == "nota ksi")
            {
                wartoscWyznacznika = "Nota księgowa";
            }
            else if (wartoscWyznacznika == "wezwanie" && wezw_ostateczne == 0)
            {
                wartoscWyznacznika = "Wezwanie do zapłaty";
            }
            else if (wartoscWyznacznika == "wezwanie" && wezw_ostateczne == 1)
            {
                wartoscWyznacznika = "Wezwanie ostateczne do zapłaty";
            }
            else if (wartoscWyznacznika == "paragon")
            {
                wartoscWyznacznika = "Paragon";
            }

            // Amounts are formatted "#0.00" and any dot is replaced by a comma, so 1234.5 becomes
            // "1234,50". A null paid amount shows as "", and a null outstanding amount shows as
            // "0,00". OSTATECZNE reads WYZNACZNIK again because the local variable now holds the
            // display label. UWAGI is filled only when the user has UwagiNaGridach set.
            _list.Add(new WierszListyFinansow()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                NR_DOKUMENTU = reader.GetString(reader.GetOrdinal("NR_DOKSUFFIX")),
                DATA = reader.GetDateTime(reader.GetOrdinal("DATA")).ToString(BOKonfiguracja.MaskaDaty()),
                DATA_PLATNOSCI = reader.GetDateTime(reader.GetOrdinal("DATA_PLATNOSCI")).ToString(BOKonfiguracja.MaskaDaty()),
                DATA_PROGOWA = reader.IsDBNull(reader.GetOrdinal("DATA_PROGOWA")) ? "" : reader.GetDateTime(reader.GetOrdinal("DATA_PROGOWA")).ToString(BOKonfiguracja.MaskaDaty()),
                DATA_SPRZEDAZY = reader.GetDateTime(reader.GetOrdinal("DATA_SPRZEDAZY")).ToString(BOKonfiguracja.MaskaDaty()),
                WYZNACZNIK = wartoscWyznacznika,
                WARTOSC_NETTO = reader.GetDouble(reader.GetOrdinal("KWOTA_NETTO")).ToString("#0.00").Replace('.', ','),
                WARTOSC_BRUTTO = reader.GetDouble(reader.GetOrdinal("KWOTA")).ToString("#0.00").Replace('.', ','),
                KWOTA_UREGULOWANA = reader.IsDBNull(reader.GetOrdinal("KWOTA_UREGULOWANA")) ? "" : reader.GetDouble(reader.GetOrdinal("KWOTA_UREGULOWANA")).ToString("#0.00").Replace('.', ','),
                KWOTA_DO_UREGULOWANIA = reader.IsDBNull(reader.GetOrdinal("KWOTA_DO_UREGULOWANIA")) ? 0.ToString("#0.00").Replace('.', ',') : reader.GetDouble(reader.GetOrdinal("KWOTA_DO_UREGULOWANIA")).ToString("#0.00").Replace('.', ','),
                FORMA_PLATNOSCI = reader.IsDBNull(reader.GetOrdinal("FORMA")) ? "" : reader.GetString(reader.GetOrdinal("FORMA")),
                ZATWIERDZONO = reader.GetInt32(reader.GetOrdinal("WYSTAWIONO")) == 1 ? "tak" : "nie",
                KONTO = reader.IsDBNull(reader.GetOrdinal("KONTO")) ? "" : reader.GetString(reader.GetOrdinal("KONTO")).Trim(),
                OSTATECZNE = reader.GetString(reader.GetOrdinal("WYZNACZNIK")).Trim() != "wezwanie" ? "" : (wezw_ostateczne == 0 ? "nie" : "tak"),
                KLIENT = reader.GetString(reader.GetOrdinal("KLIENT")),
                KWOTA_PODATEK = reader.GetString(reader.GetOrdinal("KWOTA_PODATEK")),
                UWAGI = _user.UwagiNaGridach && !reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? reader["UWAGI"] as string : ""
            });
        }
        public override DataTable GetResult()
        {
            // Returns every row added since this instance was created, since _list is never
            // cleared.
            return _list.ToDataTable("GetLista");
        }
        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            var xmlCreator = new XmlFilterCreator(oldFilter);

            // Dates are stored as OLE Automation day numbers, and an empty or null filter is
            // stored as 0.0.
            xmlCreator.UpdateFiled("FinDataOd",( _dataOd == null || _dataOd == "") ? 0.0 : DateTime.Parse(_dataOd).ToOADate());
            xmlCreator.UpdateFiled("FinDataDo", (_dataDo == null || _dataDo == "") ? 0.0 : DateTime.Parse(_dataDo).ToOADate());
            xmlCreator.UpdateFiled("FinDataPlOd", (_dataPlatnosciOd == null || _dataPlatnosciOd == "") ? 0.0 : DateTime.Parse(_dataPlatnosciOd).ToOADate());
            xmlCreator.UpdateFiled("FinDataPlDo",( _dataPlatnosciDo == null || _dataPlatnosciDo == "") ? 0.0 : DateTime.Parse(_dataPlatnosciDo).ToOADate());
            xmlCreator.UpdateFiled("FinStan", _rozliczone);
            double kwota = 0;
            // Unlike WhereQuery, the amount is parsed with the current culture and no comma swap;
            // null or unreadable text is stored as 0.0.
            xmlCreator.UpdateFiled("FinKwotaOd", Double.TryParse(_kwotaOd, out kwota) ? kwota : 0.0);
            xmlCreator.UpdateFiled("FinKwotaDo", Double.TryParse(_kwotaDo, out kwota) ? kwota : 0.0);
            xmlCreator.UpdateFiled("Sprzed", _sprzedawca);

            return xmlCreator.GetResult();
        }

        public override List<string> GetFilterTableId()
        {
            // Only one filter table id, "fin", applies to this list.
            return new List<string>() { "fin" };
        }

        public override int TableId { get { return DAL.TableId.FINANSE_TABLE_ID; } }

        #region Pola klasy

        private string _dataOd;
        private string _dataDo;
        private string _dataPlatnosciOd;
        private string _dataPlatnosciDo;
        /// <summary>
        /// 1 means settled, 0 means unsettled, and any other value means no settlement filter.
        /// </summary>
        private int _rozliczone;
        private string _kwotaOd;
        private string _kwotaDo;
        /// <summary>
        /// Values of 0 or less add no seller filter.
        /// </summary>
        private int _sprzedawca;
        private BOUser _user;
        /// <summary>
        /// Filled one row per AddToResultList call and read by GetResult.
        /// </summary>
        private List<WierszListyFinansow> _list = new List<WierszListyFinansow>();

        #endregion

    }
}
