/*
 * Builds the paged SQL for the list of cases and turns the rows it returns into list rows.
 * SelectListaQuery and SelectTreeQuery name columns of the aliases c and f, which only FromQuery
 * introduces, so the pieces work only when joined; FromQuery and WhereQuery add their parameters
 * to the ConnectionProvider passed in. The filter values from the constructor drive WhereQuery,
 * QueryFilter and PrepareFilterXml, while the user's display settings add optional columns that
 * AddToResultList must read under the same settings. FromQuery limits rows by role: clients see
 * their own companies' cases, admins all cases, and others the cases granted by PRAWA_SPRAWY.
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
    public class GeneratorListySpraw : IListGenerator
    {
        #region Param

        /// <summary>
        /// Filter flags with three states: 0 and 1 each add a condition in WhereQuery, and any
        /// other value adds none.
        /// </summary>
        private int _zakonczone;
        private int _przyjete;
        /// <summary>
        /// A number held as text; empty or "-1" means no type filter.
        /// </summary>
        private string _typ;
        private string _nazwa;
        private string _numer_wewnetrzny;
        private string _numer_porzadkowy;
        private string _kategoria;
        private string _osoba_zlecajaca;
        private string _osoba_prowadzaca;
        private string _etap;
        /// <summary>
        /// Date filters are strings read with DateTime.Parse in the current culture, so an
        /// unreadable value throws in WhereQuery and PrepareFilterXml.
        /// </summary>
        private string _data_przyjecia_od;
        private string _data_przyjecia_do;
        private string _data_zakonczenia_od;
        private string _data_zakonczenia_do;
        private string _sygnatura;
        private string _sad;
        private string _wartosc_uniwersalna;
        private string _strona;

        /// <summary>
        /// Set only by the full constructor; SelectListaQuery and AddToResultList read its display
        /// settings.
        /// </summary>
        private readonly BOUser _user;
        /// <summary>
        /// Rows gathered across AddToResultList calls; nothing in this class clears it, so one
        /// instance builds one result.
        /// </summary>
        private readonly List<ListRowDeclaration.WierszListySpraw> _list = new List<ListRowDeclaration.WierszListySpraw>();

        #endregion

        #region Konstruktor

        public GeneratorListySpraw()
        { }

        public GeneratorListySpraw(BOUser user, int zakonczone, int przyjete, string typ, string nazwa, string numer_wewnetrzny, string numer_porzadkowy, string kategoria, string osoba_zlecajaca, string osoba_prowadzaca, string etap, string data_przyjecia_od, string data_przyjecia_do, string data_zakonczenia_od, string data_zakonczenia_do, string sygnatura, string sad, string wartosc_uniwersalna, string strona)
        {
            this._user = user;
            this._zakonczone = zakonczone;
            this._przyjete = przyjete;
            this._typ = typ;
            this._nazwa = nazwa;
            this._numer_wewnetrzny = numer_wewnetrzny;
            this._numer_porzadkowy = numer_porzadkowy;
            this._kategoria = kategoria;
            this._osoba_zlecajaca = osoba_zlecajaca;
            this._osoba_prowadzaca = osoba_prowadzaca;
            this._etap = etap;
            this._data_przyjecia_od = data_przyjecia_od;
            this._data_przyjecia_do = data_przyjecia_do;
            this._data_zakonczenia_od = data_zakonczenia_od;
            this._data_zakonczenia_do = data_zakonczenia_do;
            this._sygnatura = sygnatura;
            this._sad = sad;
            this._wartosc_uniwersalna = wartosc_uniwersalna;
            this._strona = strona;
        }

        #endregion

        #region Publiczne

        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            StringBuilder select = new StringBuilder();
            // Firebird FIRST/SKIP pages the result with nStrony counted from 1: ilNaStronie = 20
            // and nStrony = 3 give first 20 skip 40, the rows 41 to 60.
            select.Append("select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)))
                .Append(" c.ID, f.ID as ID_FIRMY, f.NAZWA as NAZWA_FIRMY, c.ID as ID_SPRAWY, c.NAZWA as NAZWA_SPRAWY, ")
                .Append("c.NUMER_PORZADKOWY, c.NUMER_WEWNETRZNY, c.KATEGORIA, c.OS_PROWADZACA, c.OSOBA_ZLECAJACA, c.ETAP, c.WARTOSC_UNIWERSALNA, ")
                .Append("c.DATA_PRZYJECIA, c.ZAKONCZONA, c.ROZLICZ_OSTAT, c.SORT_ROK, c.SORT_MIESIAC, c.SORT_NR, ")
                .Append("(select il_godzin_niezafakt from alarm_sprawy(c.id, c.limit_godz)) as IL_GODZIN_NIEZAFAKT, (select kwota_niezafakt from alarm_budzet_sprawy(c.id, c.limit_budzet)) as KWOTA_NIEZAFAKT, ")
                .Append("(select KOLOR from kategorie_spraw where nazwa = c.KATEGORIA) as KOLOR");
            // Each optional column added here is read in AddToResultList only under the same user
            // setting; changing one side alone makes GetOrdinal fail for a missing column.
            if (_user.UwagiNaGridach)
            {
                select.Append(", c.UWAGI");
            }
            if (_user.SygnaturaSadNaGridach)
            {
                // The court is taken from rep_firmy rows with znacznik = 1, ordered by aktualny
                // descending and then by id; SAD and SYGNATURA use two subqueries with the same
                // order, so both come from the same row.
                select.Append(", (select first 1 r.NAZWA_FIRMY from rep_firmy r where r.id_repertorium = c.id and r.znacznik = 1 order by r.aktualny desc, r.id) as SAD")
                    .Append(", (select first 1 r.SYGNATURA from rep_firmy r where r.id_repertorium = c.id and r.znacznik = 1 order by r.aktualny desc, r.id) as SYGNATURA");
            }
            if (_user.SprawyInniProwadzacyNaGridzie)
            {
                // list() joins the trimmed symbols with ", " and gives NULL when the case has no
                // other leading persons.
                select.Append(", (select list(trim(i.SYMBOL), ', ') from sprawy_inni_prowadzacy i where i.id_sprawy = c.id) as INNI_PROWADZACY");
            }
            return select.ToString();
        }

        public override string SelectTreeQuery()
        {
            StringBuilder select = new StringBuilder();
            // distinct over only company and case columns yields one row per company and case pair
            // for the tree.
            select.Append("select distinct f.ID as ID_FIRMY, f.NAZWA as NAZWA_FIRMY, c.ID as ID_SPRAWY, c.NAZWA as NAZWA_SPRAWY");
            return select.ToString();
        }

        public override string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user)
        {
            StringBuilder from = new StringBuilder();

            // Client users see only cases of their own companies; AppendClientsCompanyFilter
            // writes 1 = 0 when the client has no companies, so nothing is listed.
            if (user.JestKlientem)
            {
                from.Append(" from (sprawy c ");
                from.Append(" join FIRMY f on f.id=c.id_firmy and f.id<>@idNieprzypisanej and (");
                Utils.AppendClientsCompanyFilter(cp, user, from);
                from.Append(" )");
                // With UdostepnijSzczegolyFirmom set, c.www_udost = 1 is added to the join
                // condition, so only cases marked for sharing are listed.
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
                // Admins and users with a positive PrSprawyAdmin see every case; the company with
                // id BOKonfiguracja.IdNieprzypisanejFirmy is left out in every branch.
                if (isAdmin || user.PrSprawyAdmin > 0)
                {
                    from.Append(" from (sprawy c ");
                    from.Append(" join FIRMY f on f.id=c.id_firmy and f.id<>@idNieprzypisanej)");
                }
                else
                {
                    // Other users see only the cases that the PRAWA_SPRAWY procedure returns for
                    // their login.
                    from.Append(" from ((sprawy c join PRAWA_SPRAWY(1, @loginPrawa) p on p.id_sprawy=c.id )");
                    from.Append(" join FIRMY f on f.id=c.id_firmy and f.id<>@idNieprzypisanej)");
                    cp.AddParameter("@loginPrawa", login);
                }
            }

            // Added after the branches because all three use @idNieprzypisanej.
            cp.AddParameter("@idNieprzypisanej", BOKonfiguracja.IdNieprzypisanejFirmy);

            return from.ToString();
        }

        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            StringBuilder where = new StringBuilder();
            where.Append(" where 1 = 1 ");
            // The id lists apply only when isSprawyFilterEnabled; an empty company list adds no
            // condition.
            if (isSprawyFilterEnabled)
            {
                if (firmyList.Count > 0)
                {
                    where.Append(" and f.id in (").Append(string.Join(",", firmyList)).Append(") ");
                }
                // The case list is used only when it holds at least one positive id, but then
                // every id in it, zero or negative ones included, goes into the in list.
                if (sprawyList.Any(w => w > 0))
                {
                    where.Append(" and c.id in (").Append(string.Join(",", sprawyList)).Append(") ");
                }
            }

            // 0 lists open cases and 1 finished ones; any other value, e.g. -1, adds neither
            // condition.
            if (_zakonczone == 0)
            {
                where.Append(" and c.zakonczona = 0");
            }

            if (_zakonczone == 1)
            {
                where.Append(" and c.zakonczona = 1");
            }

            // 0 lists cases with no acceptance date and 1 those that have one; any other value
            // adds neither condition.
            if (_przyjete == 0)
            {
                where.Append(" and c.data_przyjecia is null");
            }

            if (_przyjete == 1)
            {
                where.Append(" and c.data_przyjecia is not null");
            }

            if (!string.IsNullOrEmpty(_typ) && _typ != "-1")
            {
                where.Append(" and c.typ = @typ");
                // int.Parse throws for a type that is not a number.
                cp.AddParameter("@typ", int.Parse(_typ));
            }

            where.GlueWhereContains(cp, _nazwa, "nazwa")
                    .GlueWhereContains(cp, _numer_wewnetrzny, "numer_wewnetrzny")
                    .GlueWhereContains(cp, _numer_porzadkowy, "numer_porzadkowy")
                    .GlueWhereEqual(cp, _kategoria, "kategoria")
                    .GlueWhereEqual(cp, _osoba_zlecajaca, "osoba_zlecajaca")
                    .GlueWhereEqual(cp, _etap, "etap")
                    .GlueWhereContains(cp, _wartosc_uniwersalna, "wartosc_uniwersalna");

            // The upper-case name is matched against the main leading person and against the other
            // leading persons, so a case matches through either; the one parameter serves both
            // places.
            if (!string.IsNullOrEmpty(_osoba_prowadzaca))
            {
                where.Append(" and (upper(c.os_prowadzaca) = @osoba_prowadzaca or c.id in (select i.id_sprawy from sprawy_inni_prowadzacy i where upper(i.symbol) = @osoba_prowadzaca))");
                cp.AddParameter("@osoba_prowadzaca", _osoba_prowadzaca.ToUpper());
            }

            if (!string.IsNullOrEmpty(_data_przyjecia_od))
            {
                where.Append(" and c.data_przyjecia >= @data_przyjecia_od");
                cp.AddParameter("@data_przyjecia_od", DateTime.Parse(_data_przyjecia_od));
            }

            if (!string.IsNullOrEmpty(_data_przyjecia_do))
            {
                where.Append(" and c.data_przyjecia < @data_przyjecia_do");
                // Upper bounds add one day and use <, so the whole given day is included even when
                // the column holds a time; the end-date bound below works the same way.
                cp.AddParameter("@data_przyjecia_do", DateTime.Parse(_data_przyjecia_do).AddDays(1));
            }

            if (!string.IsNullOrEmpty(_data_zakonczenia_od))
            {
                where.Append(" and c.data_zakonczenia >= @data_zakonczenia_od");
                cp.AddParameter("@data_zakonczenia_od", DateTime.Parse(_data_zakonczenia_od));
            }

            if (!string.IsNullOrEmpty(_data_zakonczenia_do))
            {
                where.Append(" and c.data_zakonczenia < @data_zakonczenia_do");
                cp.AddParameter("@data_zakonczenia_do", DateTime.Parse(_data_zakonczenia_do).AddDays(1));
            }

            // Signature, court and party each match any rep_firmy row of the case in upper case;
            // court rows have znacznik = 1, party rows znacznik = 0, and the signature ignores
            // znacznik.
            if (!string.IsNullOrEmpty(_sygnatura))
            {
                where.Append(" and c.id in (select r.id_repertorium from rep_firmy r where upper(r.sygnatura) = @sygnatura)");
                cp.AddParameter("@sygnatura", _sygnatura.ToUpper());
            }

            if (!string.IsNullOrEmpty(_sad))
            {
                where.Append(" and c.id in (select r.id_repertorium from rep_firmy r where r.znacznik = 1 and upper(r.nazwa_firmy) = @sad)");
                cp.AddParameter("@sad", _sad.ToUpper());
            }

            if (!string.IsNullOrEmpty(_strona))
            {
                where.Append(" and c.id in (select r.id_repertorium from rep_firmy r where r.znacznik = 0 and upper(r.nazwa_firmy) = @strona)");
                cp.AddParameter("@strona", _strona.ToUpper());
            }

            return where.ToString();
        }

        public override string QueryFilter()
        {
            // Text summary of every filter value, with null values printed as empty.
            return "zakonczone: " + _zakonczone +
                    " przyjete: " + _przyjete +
                    " typ: " + _typ +
                    " nazwa: " + _nazwa +
                    " numerWewnetrzny: " + _numer_wewnetrzny +
                    " numerPorzadkowy: " + _numer_porzadkowy +
                    " kategoria: " + _kategoria +
                    " osobaZlecajaca: " + _osoba_zlecajaca +
                    " osobaProwadzaca: " + _osoba_prowadzaca +
                    " etap: " + _etap +
                    " dataPrzyjeciaOd: " + _data_przyjecia_od +
                    " dataPrzyjeciaDo: " + _data_przyjecia_do +
                    " dataZakonczeniaOd: " + _data_zakonczenia_od +
                    " dataZakonczeniaDo: " + _data_zakonczenia_do +
                    " sygnatura: " + _sygnatura +
                    " sad: " + _sad +
                    " wartoscUniwersalna: " + _wartosc_uniwersalna +
                    " strona: " + _strona;
        }

        public override void AddToResultList(DbDataReader reader)
        {
            // A NULL KOLOR is passed on as "0".
            string kolor = reader.IsDBNull(reader.GetOrdinal("KOLOR")) ? "0" : reader.GetString(reader.GetOrdinal("KOLOR"));
            string czysty_kolor = ReplaceRedAndBlueInColor(kolor);
            string osProwadzaca = reader.IsDBNull(reader.GetOrdinal("OS_PROWADZACA")) ? "" : reader.GetString(reader.GetOrdinal("OS_PROWADZACA")).Trim();
            // INNI_PROWADZACY exists only when SelectListaQuery added it; its names follow the
            // main person after ", ", so "AB" and "CD, EF" give "AB, CD, EF".
            if (_user.SprawyInniProwadzacyNaGridzie && !reader.IsDBNull(reader.GetOrdinal("INNI_PROWADZACY")))
            {
                osProwadzaca += (osProwadzaca.Length > 0 ? ", " : "") + reader.GetString(reader.GetOrdinal("INNI_PROWADZACY"));
            }

            // ID and ID_SPRAWY both hold c.ID. POGRUBIONY marks cases with no acceptance date, the
            // font is black for open cases, gray for finished ones with ROZLICZ_OSTAT = 1 and red
            // for other finished ones, and DZWONEK and EURO are set when IL_GODZIN_NIEZAFAKT or
            // KWOTA_NIEZAFAKT is negative.
            _list.Add(new ListRowDeclaration.WierszListySpraw()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID_FIRMY")),
                ID_SPRAWY = reader.GetInt32(reader.GetOrdinal("ID_SPRAWY")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")).Trim(),
                NAZWA_SPRAWY = reader.GetString(reader.GetOrdinal("NAZWA_SPRAWY")).Trim(),
                NUMER_PORZADKOWY = reader.IsDBNull(reader.GetOrdinal("NUMER_PORZADKOWY")) ? "" : reader.GetString(reader.GetOrdinal("NUMER_PORZADKOWY")).Trim(),
                NUMER_WEWNETRZNY = reader.IsDBNull(reader.GetOrdinal("NUMER_WEWNETRZNY")) ? "" : reader.GetString(reader.GetOrdinal("NUMER_WEWNETRZNY")).Trim(),
                KATEGORIA = reader.IsDBNull(reader.GetOrdinal("KATEGORIA")) ? "" : reader.GetString(reader.GetOrdinal("KATEGORIA")).Trim(),
                OS_PROWADZACA = osProwadzaca,
                OS_ZLECAJACA = reader.IsDBNull(reader.GetOrdinal("OSOBA_ZLECAJACA")) ? "" : reader.GetString(reader.GetOrdinal("OSOBA_ZLECAJACA")).Trim(),
                ETAP = reader.IsDBNull(reader.GetOrdinal("ETAP")) ? "" : reader.GetString(reader.GetOrdinal("ETAP")).Trim(),
                WARTOSC_UNIWERSALNA = reader.IsDBNull(reader.GetOrdinal("WARTOSC_UNIWERSALNA")) ? "" : reader.GetString(reader.GetOrdinal("WARTOSC_UNIWERSALNA")).Trim(),
                POGRUBIONY = reader.IsDBNull(reader.GetOrdinal("DATA_PRZYJECIA")),
                KOLOR_CZCIONKI = reader.GetInt32(reader.GetOrdinal("ZAKONCZONA")) == 0 ? BOColor.czarny : reader.GetInt32(reader.GetOrdinal("ROZLICZ_OSTAT")) == 1 ? BOColor.szary : BOColor.czerwony,
                KOLOR = czysty_kolor,
                DZWONEK = !reader.IsDBNull(reader.GetOrdinal("IL_GODZIN_NIEZAFAKT")) && reader.GetDouble(reader.GetOrdinal("IL_GODZIN_NIEZAFAKT")) < 0,
                EURO = !reader.IsDBNull(reader.GetOrdinal("KWOTA_NIEZAFAKT")) && reader.GetDouble(reader.GetOrdinal("KWOTA_NIEZAFAKT")) < 0,
                SORT_ROK = reader.IsDBNull(reader.GetOrdinal("SORT_ROK")) ? 0 : reader.GetInt32(reader.GetOrdinal("SORT_ROK")),
                SORT_MIESIAC = reader.IsDBNull(reader.GetOrdinal("SORT_MIESIAC")) ? 0 : reader.GetInt32(reader.GetOrdinal("SORT_MIESIAC")),
                SORT_NR = reader.IsDBNull(reader.GetOrdinal("SORT_NR")) ? 0 : reader.GetInt32(reader.GetOrdinal("SORT_NR")),
                UWAGI = !_user.UwagiNaGridach || reader.IsDBNull(reader.GetOrdinal("UWAGI")) ? "" : reader.GetString(reader.GetOrdinal("UWAGI")),
                SAD = !_user.SygnaturaSadNaGridach || reader.IsDBNull(reader.GetOrdinal("SAD")) ? "" : reader.GetString(reader.GetOrdinal("SAD")).Trim(),
                SYGNATURA = !_user.SygnaturaSadNaGridach || reader.IsDBNull(reader.GetOrdinal("SYGNATURA")) ? "" : reader.GetString(reader.GetOrdinal("SYGNATURA")).Trim()
            });
        }

        public override DataTable GetResult()
        {
            return _list.ToDataTable("GetLista");
        }

        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            XmlFilterCreator filterCreator = new XmlFilterCreator(oldFilter);
            // Turns null into an empty string, so every text field is passed as a string.
            Func<string, string> tekst = w => w ?? "";
            filterCreator.UpdateFiled("Zakonczona", _zakonczone);
            filterCreator.UpdateFiled("Przyjete", _przyjete);
            // An empty type is written as -1, the same value WhereQuery treats as no filter; a
            // type that is not a number throws.
            filterCreator.UpdateFiled("SprRodzajSad", string.IsNullOrEmpty(_typ) ? -1 : Int32.Parse(_typ));
            filterCreator.UpdateFiled("Sprawa", tekst(_nazwa));
            filterCreator.UpdateFiled("NumerWew", tekst(_numer_wewnetrzny));
            filterCreator.UpdateFiled("NumerPorz", tekst(_numer_porzadkowy));
            filterCreator.UpdateFiled("KategoriaSpr", tekst(_kategoria));
            filterCreator.UpdateFiled("OsobaZlecSp", tekst(_osoba_zlecajaca));
            filterCreator.UpdateFiled("OsobaWykSp", tekst(_osoba_prowadzaca));
            filterCreator.UpdateFiled("Etap", tekst(_etap));
            filterCreator.UpdateFiled("Sygn", tekst(_sygnatura));
            filterCreator.UpdateFiled("Sad", tekst(_sad));
            filterCreator.UpdateFiled("Pozwany", tekst(_strona));
            // Dates are passed as OLE Automation day numbers, with 0 for an empty date.
            filterCreator.UpdateFiled("DataPrzyOd", string.IsNullOrEmpty(_data_przyjecia_od) ? 0 : DateTime.Parse(_data_przyjecia_od).ToOADate());
            filterCreator.UpdateFiled("DataPrzyDo", string.IsNullOrEmpty(_data_przyjecia_do) ? 0 : DateTime.Parse(_data_przyjecia_do).ToOADate());
            filterCreator.UpdateFiled("DataZakOd", string.IsNullOrEmpty(_data_zakonczenia_od) ? 0 : DateTime.Parse(_data_zakonczenia_od).ToOADate());
            filterCreator.UpdateFiled("DataZakDo", string.IsNullOrEmpty(_data_zakonczenia_do) ? 0 : DateTime.Parse(_data_zakonczenia_do).ToOADate());

            return filterCreator.GetResult();
        }

        public override List<string> GetFilterTableId()
        {
            return new List<string>() { "spr" };
        }

        public override int TableId
        {
            // DAL.TableId is written out in full because inside this property the bare name
            // TableId means the property itself.
            get { return DAL.TableId.SPRAWY_TABLE_ID; }
        }

        #endregion
    }
}
