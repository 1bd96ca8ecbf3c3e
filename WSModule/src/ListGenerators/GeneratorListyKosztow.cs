/*
 * Builds the paged list of cost entries as SQL and maps each result row, with the choices shaped
 * by the BOUser passed to the full constructor. The select, from and where parts are separate
 * fragments. FromQuery and WhereQuery add their parameters to the ConnectionProvider they are
 * given, so the same provider must run the combined statement. The UWAGI column is selected and
 * read only when the user's UwagiNaGridach flag is set, so SelectListaQuery and AddToResultList
 * must agree on it. Rows gather in _list until GetResult returns them as a DataTable, and
 * PrepareFilterXml stores the same filter values in XML.
 */
using BO;
using DAL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using WSModule.Extenders;

namespace WSModule.ListGenerators
{
    public class GeneratorListyKosztow : IListGenerator
    {
        #region Param

        /// <summary>
        /// 0 keeps entries not yet invoiced, and 1 keeps entries that are either not to be charged
        /// or already invoiced. Any other value applies no invoicing filter.
        /// </summary>
        private int _zafakturowane;
        /// <summary>
        /// 0 or 1 filters on c.fakturowac with that value, and any other value applies no filter.
        /// </summary>
        private int _obciazenie;
        private string _rodzaj;
        private string _wprowadzajacy;
        private string _data_od;
        private string _data_do;
        private string _opis;

        /// <summary>
        /// Supplies UwagiNaGridach for the select and row mapping, plus PrKosGrupy and Login for
        /// the group filter in WhereQuery.
        /// </summary>
        private readonly BOUser _user;
        private readonly List<ListRowDeclaration.WierszListyKosztow> _list = new List<ListRowDeclaration.WierszListyKosztow>();

        #endregion

        #region Konstruktor

        public GeneratorListyKosztow()
        { }

        /// <summary>
        /// Takes the dates as text, which DateTime.Parse reads when the query and the XML are
        /// built.
        /// </summary>
        public GeneratorListyKosztow(BOUser user, int zafakturowane, int obciazenie, string rodzaj, string wprowadzajacy, string data_od, string data_do, string opis)
        {
            this._user = user;
            this._zafakturowane = zafakturowane;
            this._obciazenie = obciazenie;
            this._rodzaj = rodzaj;
            this._wprowadzajacy = wprowadzajacy;
            this._data_od = data_od;
            this._data_do = data_do;
            this._opis = opis;
        }

        #endregion

        #region Publiczne

        /// <summary>
        /// Pages with "first N skip N*(nStrony-1)". For example, 50 rows on page 2 skips 50. The
        /// rodzaje_kosztow subquery gives the colour that AddToResultList cleans.
        /// </summary>
        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            string queryString = "select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)) + " c.ID, f.ID as ID_FIRMY, f.NAZWA as NAZWA_FIRMY, s.ID as ID_SPRAWY, s.NAZWA as NAZWA_SPRAWY, " +
                            "c.DATA, c.OPIS, c.OSOBA_WPR, c.KWOTA, c.WALUTA, c.WARTOSC, c.VAT, c.WARTOSC_BR, c.RODZAJ, c.ID_KPIR, (select KOLOR from rodzaje_kosztow where nazwa = c.RODZAJ) as KOLOR, c.FAKTUROWAC";
            StringBuilder select = new StringBuilder(queryString);
            // Adds UWAGI only for users who show remarks on grids. AddToResultList reads the
            // column under the same flag.
            if (_user.UwagiNaGridach)
            {
                select.Append(",c.UWAGI");
            }
            return select.ToString();
        }

        /// <summary>
        /// Client users reach costs through their case's firm, filtered by
        /// Utils.AppendClientsCompanyFilter. Admins and users with PrKosztyAdmin above zero see
        /// every cost. Everyone else sees only costs returned by PRAWA_KOSZTY(1, login). Every
        /// branch excludes the unassigned firm.
        /// </summary>
        public override string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user)
        {
            StringBuilder from = new StringBuilder();

            if (user.JestKlientem)
            {
                from.Append(" from ((koszty c ");
                // The "and (" left open here is closed by the " )" after the client filter is
                // appended.
                from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej and (");
                Utils.AppendClientsCompanyFilter(cp, user, from);
                from.Append(" )");
                // When this flag is set, clients also see only costs marked www_udost = 1. Either
                // branch closes the outer parenthesis opened by "((koszty c".
                if (user.UdostepnijSzczegolyFirmom)
                {
                    from.Append(" and c.www_udost = 1) ");
                }
                else
                {
                    from.Append(") ");
                }

            }
            else
            {
                if (isAdmin || user.PrKosztyAdmin > 0)
                {
                    from.Append(" from ((koszty c ");
                    from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej)");
                }
                else
                {
                    from.Append(" from (((koszty c join PRAWA_KOSZTY(1, @loginPrawa) p on p.id_kosztu=c.id )");
                    from.Append(" join SPRAWY s on s.id=c.id_sprawy) join FIRMY f on f.id=s.id_firmy and f.id<>@idNieprzypisanej)");
                    cp.AddParameter("@loginPrawa", login);
                }
            }

            // Added after the branches because every from variant above refers to
            // @idNieprzypisanej.
            cp.AddParameter("@idNieprzypisanej", BOKonfiguracja.IdNieprzypisanejFirmy);

            return from.ToString();
        }

        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            StringBuilder where = new StringBuilder();
            where.Append(" where 1 = 1 ");
            // The case/firm filter is added only when enabled and when at least one positive case
            // id or any firm id was given. With case ids {0} and no firms, nothing is added.
            if (isSprawyFilterEnabled)
            {
                if (sprawyList.Any(w => w > 0) || firmyList.Count > 0)
                {
                    where.Append(GetIdSprawFilter(firmyList, sprawyList, cp));
                }
            }

            // Both checks test the same field, so at most one of these two conditions is applied.
            if (_zafakturowane == 0)
            {
                where.Append(" and c.id_kpir is Null");
            }

            if (_zafakturowane == 1)
            {
                where.Append(" and (c.fakturowac = 0 or c.id_kpir is not Null)");
            }

            if (_obciazenie == 0)
            {
                where.Append(" and c.fakturowac = 0");
            }

            if (_obciazenie == 1)
            {
                where.Append(" and c.fakturowac = 1");
            }

            where.GlueWhereContains(cp, _rodzaj, "rodzaj")
                    .GlueWhereContains(cp, _wprowadzajacy, "osoba_wpr")
                    .GlueWhereContains(cp, _opis, "opis");

            // The start date is inclusive.
            if (!string.IsNullOrEmpty(_data_od))
            {
                where.Append(" and c.data >= @data_od");
                cp.AddParameter("@data_od", DateTime.Parse(_data_od));
            }

            // The end date is moved to midnight of the next day and compared with "<". So an end
            // date of day D keeps costs entered at any time on D.
            if (!string.IsNullOrEmpty(_data_do))
            {
                where.Append(" and c.data < @data_do");
                cp.AddParameter("@data_do", DateTime.Parse(_data_do).AddDays(1));
            }

            // PrKosGrupy 1 limits results to entries whose author shares any group with the
            // current user. PrKosGrupy 2 limits them to the user's own entries. Only one of the
            // two branches can add @loginUzytkownika.
            if (_user.PrKosGrupy == 1)
            {
                where.Append(" and (c.OSOBA_WPR in( select DISTINCT symbol from grupy_osoby where grupa in (select grupa from grupy_osoby where symbol=@loginUzytkownika))) ");
                cp.AddParameter("@loginUzytkownika", _user.Login);
            }

            if (_user.PrKosGrupy == 2)
            {
                where.Append(" and (c.OSOBA_WPR =@loginUzytkownika) ");
                cp.AddParameter("@loginUzytkownika", _user.Login);
            }
            return where.ToString();
        }

        /// <summary>
        /// Builds a readable summary of the filter values for this list.
        /// </summary>
        public override string QueryFilter()
        {
            return "zafakturowane: " + _zafakturowane +
                    " obciazenie: " + _obciazenie +
                    " rodzaj: " + _rodzaj +
                    " wprowadzajcay: " + _wprowadzajacy +
                    " dataOd: " + _data_od +
                    " dataDo: " + _data_do +
                    " opis: " + _opis;
        }

        /// <summary>
        /// KOLOR keeps the cleaned colour as text and is not parsed. A null KOLOR column is not
        /// checked here.
        /// </summary>
        public override void AddToResultList(DbDataReader reader)
        {
            string kolor = reader.GetString(reader.GetOrdinal("KOLOR"));
            string czysty_kolor = ReplaceRedAndBlueInColor(kolor);

            // The font is BOColor.czarny only when the entry has no ID_KPIR and FAKTUROWAC is 1;
            // otherwise it is BOColor.szary. ID_KPIR becomes 0 when null. The || short-circuits,
            // so UWAGI is never looked up unless it was selected.
            _list.Add(new ListRowDeclaration.WierszListyKosztow()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")),
                DATA = reader.GetDateTime(reader.GetOrdinal("DATA")).ToString(BOKonfiguracja.MaskaDaty()),
                OPIS = reader.GetString(reader.GetOrdinal("OPIS")),
                KWOTA = reader.GetDouble(reader.GetOrdinal("KWOTA")),
                WALUTA = reader.GetString(reader.GetOrdinal("WALUTA")),
                WARTOSC = reader.GetDouble(reader.GetOrdinal("WARTOSC")),
                VAT = reader.GetString(reader.GetOrdinal("VAT")),
                WARTOSC_BR = reader.GetDouble(reader.GetOrdinal("WARTOSC_BR")),
                RODZAJ = reader.GetString(reader.GetOrdinal("RODZAJ")),
                KOLOR_CZCIONKI = (reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) && (int)reader["FAKTUROWAC"] == 1) ? BOColor.czarny : BOColor.szary,
                KOLOR = czysty_kolor,
                OSOBA_WPR = reader.GetString(reader.GetOrdinal("OSOBA_WPR")),
                FAKTUROWAC = reader.GetInt32(reader.GetOrdinal("FAKTUROWAC")) == 1 ? true : false,
                ID_KPIR = reader.IsDBNull(reader.GetOrdinal("ID_KPIR")) ? 0 : reader.GetInt32(reader.GetOrdinal("ID_KPIR")),
                UWAGI = !_user.UwagiNaGridach || reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? "" : reader.GetString(reader.GetOrdinal("UWAGI"))
            });
        }

        /// <summary>
        /// Turns the gathered rows into a DataTable named "GetLista".
        /// </summary>
        public override DataTable GetResult()
        {
            return _list.ToDataTable("GetLista");
        }

        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            XmlFilterCreator filterCreator = new XmlFilterCreator(oldFilter);
            // Dates are stored as OLE Automation numbers, with 0 meaning no date.
            filterCreator.UpdateFiled("FinDataKosztOd", string.IsNullOrEmpty(_data_od) ? 0 : DateTime.Parse(_data_od).ToOADate());
            filterCreator.UpdateFiled("FinDataKosztDo", string.IsNullOrEmpty(_data_do) ? 0 : DateTime.Parse(_data_do).ToOADate());
            filterCreator.UpdateFiled("KosztFakt", _zafakturowane);
            filterCreator.UpdateFiled("KosztObc", _obciazenie);
            filterCreator.UpdateFiled("RodzajKosz", _rodzaj);
            filterCreator.UpdateFiled("OsobaKoszt", _wprowadzajacy);
            filterCreator.UpdateFiled("OpisKoszt", _opis);

            return filterCreator.GetResult();
        }

        /// <summary>
        /// Identifies this list's stored filter as "kos".
        /// </summary>
        public override List<string> GetFilterTableId()
        {
            return new List<string>() { "kos" };
        }

        public override int TableId
        {
            // Reports DAL.TableId.ZADANIA_TABLE_ID as this list's table id.
            get { return DAL.TableId.ZADANIA_TABLE_ID; }
        }
        #endregion
    }
}
