/*
 * Builds the paged firm list and its filters as SQL for one user. SelectListaQuery, FromQuery and
 * WhereQuery each return one SQL fragment. FromQuery and WhereQuery add their parameters to the
 * ConnectionProvider they are given, so that same provider must run the joined statement. The
 * where fragment uses the aliases c and k that the from fragment introduces. Each row the reader
 * yields goes through AddToResultList into list, and GetResult turns those rows into a DataTable.
 * PrepareFilterXml and QueryFilter give the same filter values as stored XML and as plain text.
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
    /// <summary>
    /// Holds one set of firm filter values, fixed at construction, and turns them into SQL
    /// fragments, a text summary and XML.
    /// </summary>
    public class GeneratorListyKontaktow : IListGenerator
    {
        #region Param
        //zmienne

        private string _firma = null;
        /// <summary>
        /// Filter values as passed to the constructor. The WhereQuery branches that test
        /// IsNullOrEmpty skip a criterion whose value is null or empty.
        /// </summary>
        private string _kategoria = null;
        private string _osobaProwadzaca = null;
        private string _kancelaria = null;
        private string _nip = null;
        /// <summary>
        /// Only "0" and "1" filter on activity in WhereQuery. PrepareFilterXml parses any other
        /// non-empty value as an integer.
        /// </summary>
        private string _aktywny = null;
        private string _osoba = null;
        private string _kod = null;
        private string _miasto = null;
        private readonly string _ulica;
        private string _kraj = null;
        private string _spolkaMatka = null;
        /// <summary>
        /// Used only by WhereQuery, where it is matched as a substring against the firm's phone and
        /// fax columns.
        /// </summary>
        private string _telefon = null;
        private string _wartoscUniwersalna = null;

        /// <summary>
        /// Gets one row for each AddToResultList call, in reader order, until GetResult converts
        /// it.
        /// </summary>
        private List<ListRowDeclaration.WierszListyKontaktow> list = new List<ListRowDeclaration.WierszListyKontaktow>();
        #endregion

        #region Konstruktor

        /// <summary>
        /// Leaves every filter null, so the null-checked branches of WhereQuery add no condition
        /// and PrepareFilterXml writes -1 for Kanc, Aktywny and Spolka.
        /// </summary>
        public GeneratorListyKontaktow()
        { }

        public GeneratorListyKontaktow(string firma, string kategoria, string osobaProwadzaca, string kancelaria, string nip, string aktywny, string osoba, string kod, string miasto, string ulica, string kraj, string spolkaMatka, string telefon, string wartoscUniwersalna)
        {
            this._firma = firma;
            this._kategoria = kategoria;
            this._osobaProwadzaca = osobaProwadzaca;
            this._kancelaria = kancelaria;
            this._nip = nip;
            this._aktywny = aktywny;
            this._osoba = osoba;
            this._kod = kod;
            this._miasto = miasto;
            this._ulica = ulica;
            this._kraj = kraj;
            this._spolkaMatka = spolkaMatka;
            this._telefon = telefon;
            this._wartoscUniwersalna = wartoscUniwersalna;
        }
        #endregion

        #region Publiczne

        /// <summary>
        /// nStrony counts from 1. With ilNaStronie = 20 and nStrony = 3 the text becomes "first 20
        /// skip 40", which returns rows 41 to 60. The scalar subqueries add hours and amount not
        /// yet invoiced, plus the category colour that AddToResultList reads back.
        /// </summary>
        public override string SelectListaQuery(int ilNaStronie, int nStrony)
        {
            StringBuilder select = new StringBuilder();
            select.Append("select first " + ilNaStronie + " skip " + (ilNaStronie * (nStrony - 1)))
                .Append(" c.ID, c.NAZWA as NAZWA_FIRMY, c.NAZWA_PELNA, c.OS_WPISUJACA, c.DATA_WPROWADZENIA, c.ZRODLO_DANYCH, ")
                .Append("c.NIP, c.KOD, c.ULICA, c.MIASTO, c.RODZAJ_DZIALALNOSCI, c.KATEGORIA,")
                .Append("c.OS_WPROWADZAJACA, c.COMPANYMAINTELEPHONENUMBER, c.BUSINESSFAXNUMBER, c.EMAIL, c.WARTOSC_UNIWERSALNA,")
                .Append("c.WWW, (select il_godzin_niezafakt from alarm_firmy(c.id, c.limit_godz)) as IL_GODZIN_NIEZAFAKT, (select kwota_niezafakt from ALARM_BUDZET_FIRMY(c.id, c.limit_budzet)) as KWOTA_NIEZAFAKT, (select KOLOR from kategorie_klientow where nazwa = c.KATEGORIA) as KOLOR");
            return select.ToString();
        }

        /// <summary>
        /// Admins, users with PrFirmyAdmin above zero and client users see every firm. All other
        /// users are limited to the firms that PRAWA_FIRMY(1, login) returns. In both cases the
        /// inner join to kancelarie drops firms whose firma_obs matches no kancelaria, and the
        /// configured unassigned firm is excluded.
        /// </summary>
        public override string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user)
        {
            StringBuilder from = new StringBuilder();

            if (isAdmin || user.PrFirmyAdmin > 0 || user.JestKlientem)
            {
                // Opens one parenthesis, which the shared join on kancelarie below closes.
                from.Append(" from (firmy c ");
            }
            else
            {
                // Opens two parentheses: the inner one closes after the rights join, the outer one
                // after the kancelarie join.
                from.Append(" from ((firmy c join PRAWA_FIRMY(1, @loginPrawa) p on p.id_firmy=c.id )");
                cp.AddParameter("@loginPrawa", login);
            }
            // Introduces alias k, which the kancelaria condition in WhereQuery needs.
            from.Append(" join kancelarie k on k.id=c.firma_obs and c.id<>@idNieprzypisanej) ");
            cp.AddParameter("@idNieprzypisanej", BOKonfiguracja.IdNieprzypisanejFirmy);
            return from.ToString();
        }

        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled)
        {
            // Starting with "1 = 1" lets every later condition begin with "and", whichever of them
            // are added.
            StringBuilder where = new StringBuilder();
            where.Append(" where 1 = 1 ");

            where.GlueWhereContains(cp, _firma, "nazwa")
                    .GlueWhereEqual(cp, _kategoria, "kategoria")
                    .GlueWhereEqual(cp, _osobaProwadzaca, "os_wprowadzajaca")
                    .GlueWhereContains(cp, _nip, "nip")
                    .GlueWhereContains(cp, _kod, "kod")
                    .GlueWhereEqual(cp, _miasto, "miasto")
                    .GlueWhereContains(cp, _ulica, "ulica")
                    .GlueWhereEqual(cp, _kraj, "kraj")
                    .GlueWhereEqual(cp, _spolkaMatka, "sp_matka")
                    .GlueWhereContains(cp, _wartoscUniwersalna, "wartosc_uniwersalna");
            // The same %value% pattern is tested against each phone and fax column inside one
            // bracketed OR group. A firm matches if any single number contains the text.
            if (!string.IsNullOrEmpty(_telefon))
            {
                cp.AddParameter("@telefon", "%" + _telefon + "%");
                where.Append("and (c.COMPANYMAINTELEPHONENUMBER like @telefon");
                where.Append(" or c.MOBILETELEPHONENUMBER like @telefon");
                where.Append(" or c.BUSINESSTELEPHONENUMBER like @telefon");
                where.Append(" or c.BUSINESS2TELEPHONENUMBER like @telefon");
                where.Append(" or c.ASSISTANTTELEPHONENUMBER like @telefon");
                where.Append(" or c.PRIMARYTELEPHONENUMBER like @telefon");
                where.Append(" or c.HOMETELEPHONENUMBER like @telefon");
                where.Append(" or c.HOME2TELEPHONENUMBER like @telefon");
                where.Append(" or c.OTHERTELEPHONENUMBER like @telefon");
                where.Append(" or c.BUSINESSFAXNUMBER like @telefon");
                where.Append(" or c.HOMEFAXNUMBER like @telefon");
                where.Append(" or c.OTHERFAXNUMBER like @telefon");
                where.Append(" or c.CARTELEPHONENUMBER like @telefon");
                where.Append(" or c.PAGERNUMBER like @telefon");
                where.Append(" or c.ISDNNUMBER like @telefon");
                where.Append(" or c.RADIOTELEPHONENUMBER like @telefon");
                where.Append(" or c.TELEXNUMBER like @telefon");
                where.Append(" or c.TTYTDDTELEPHONENUMBER like @telefon");
                where.Append(" or c.CALLBACKTELEPHONENUMBER like @telefon)");
            }
            
            // A switch on a null string falls to default, so a missing value adds no activity
            // filter, just like any text other than "0" or "1".
            switch (_aktywny)
            {
                case "0": where.Append(" and c.aktywny = 0 "); break;
                case "1": where.Append(" and c.aktywny = 1 "); break;
                default: break;
            }
            
            // Both the surname and the pattern are upper-cased, so the substring match on the
            // firm's contacts ignores case. For example, "kow" matches "Kowalski".
            if (!string.IsNullOrEmpty(_osoba))
            {
                where.Append(" and c.id in (select id_firmy from kontakty_firmy where UPPER(nazwisko) like @osoba)");
                cp.AddParameter("@osoba", "%" + _osoba.ToUpper() + "%");
            }
            
            // The kancelaria id is bound as the raw string it came in as.
            if (!string.IsNullOrEmpty(_kancelaria))
            {
                where.Append(" and k.id = @kancelaria");
                cp.AddParameter("@kancelaria", _kancelaria);
            }

            return where.ToString();
        }

        /// <summary>
        /// Builds a readable summary of the filter values. Null values print as empty text after
        /// their label.
        /// </summary>
        public override string QueryFilter()
        {
            return "firma: " + _firma +
                    " kategoria: " + _kategoria +
                    " osobaProwadzaca: " + _osobaProwadzaca +
                    " kancelaria: " + _kancelaria +
                    " nip: " + _nip +
                    " aktywny: " + _aktywny +
                    " osoba: " + _osoba +
                    " kod: " + _kod +
                    " miasto: " + _miasto +
                    " ulica: " + _ulica +
                    " kraj: " + _kraj +
                    " spolkaMatka: " + _spolkaMatka +
                    " wartosc uniwersalna" + _wartoscUniwersalna;
        }

        public override void AddToResultList(DbDataReader reader)
        {
            // The category colour goes through ReplaceRedAndBlueInColor and is then parsed. If
            // parsing fails, TryParse leaves idKolor at 0, and that 0 is stored as KOLOR.
            string kolor = reader.GetString(reader.GetOrdinal("KOLOR"));
            string czysty_kolor = ReplaceRedAndBlueInColor(kolor);
            int idKolor;
            Int32.TryParse(czysty_kolor, out idKolor);
            // Both ID and ID_FIRMY come from the firm's ID column. Nullable text columns become ""
            // instead of failing, and most values are trimmed. DZWONEK and EURO are true only when
            // the alarm value is non-null and below zero. For example, -2.5 hours gives true,
            // while 0 or null gives false. Dates are formatted with the configured date mask.
            list.Add(new ListRowDeclaration.WierszListyKontaktow()
            {
                ID = reader.GetInt32(reader.GetOrdinal("ID")),
                ID_FIRMY = reader.GetInt32(reader.GetOrdinal("ID")),
                NAZWA_FIRMY = reader.GetString(reader.GetOrdinal("NAZWA_FIRMY")).Trim(),
                NAZWA_PELNA = reader.GetString(reader.GetOrdinal("NAZWA_PELNA")).Trim(),
                NIP = reader.GetString(reader.GetOrdinal("NIP")).Trim(),
                KOD = !reader.IsDBNull(reader.GetOrdinal("KOD")) ? reader.GetString(reader.GetOrdinal("KOD")).Trim() : "",
                ULICA = !reader.IsDBNull(reader.GetOrdinal("ULICA")) ? reader.GetString(reader.GetOrdinal("ULICA")).Trim() : "",
                MIASTO = !reader.IsDBNull(reader.GetOrdinal("MIASTO")) ? reader.GetString(reader.GetOrdinal("MIASTO")).Trim() : "",
                RODZAJ_DZIALALNOSCI = !reader.IsDBNull(reader.GetOrdinal("RODZAJ_DZIALALNOSCI")) ? reader.GetString(reader.GetOrdinal("RODZAJ_DZIALALNOSCI")).Trim() : "",
                KATEGORIA = reader.GetString(reader.GetOrdinal("KATEGORIA")).Trim(),
                OS_WPROWADZAJACA = !reader.IsDBNull(reader.GetOrdinal("OS_WPROWADZAJACA")) ? reader.GetString(reader.GetOrdinal("OS_WPROWADZAJACA")).Trim() : "",
                COMPANYMAINTELEPHONENUMBER = !reader.IsDBNull(reader.GetOrdinal("COMPANYMAINTELEPHONENUMBER")) ? reader.GetString(reader.GetOrdinal("COMPANYMAINTELEPHONENUMBER")).Trim() : "",
                BUSINESSFAXNUMBER = !reader.IsDBNull(reader.GetOrdinal("BUSINESSFAXNUMBER")) ? reader.GetString(reader.GetOrdinal("BUSINESSFAXNUMBER")).Trim() : "",
                EMAIL = !reader.IsDBNull(reader.GetOrdinal("EMAIL")) ? reader.GetString(reader.GetOrdinal("EMAIL")).Trim() : "",
                WWW = !reader.IsDBNull(reader.GetOrdinal("WWW")) ? reader.GetString(reader.GetOrdinal("WWW")).Trim() : "",
                WARTOSC_UNIWERSALNA = !reader.IsDBNull(reader.GetOrdinal("WARTOSC_UNIWERSALNA")) ? reader.GetString(reader.GetOrdinal("WARTOSC_UNIWERSALNA")).Trim() : "",
                KOLOR = idKolor,
                DZWONEK = !reader.IsDBNull(reader.GetOrdinal("IL_GODZIN_NIEZAFAKT")) && reader.GetDouble(reader.GetOrdinal("IL_GODZIN_NIEZAFAKT")) < 0 ? true : false,
                EURO = !reader.IsDBNull(reader.GetOrdinal("KWOTA_NIEZAFAKT")) && reader.GetDouble(reader.GetOrdinal("KWOTA_NIEZAFAKT")) < 0 ? true : false,
                OS_WPISUJACA = !reader.IsDBNull(reader.GetOrdinal("OS_WPISUJACA")) ? reader.GetString(reader.GetOrdinal("OS_WPISUJACA")) : "",
                DATA_WPROWADZENIA = !reader.IsDBNull(reader.GetOrdinal("DATA_WPROWADZENIA")) ? reader.GetDateTime(reader.GetOrdinal("DATA_WPROWADZENIA")).ToString(BOKonfiguracja.MaskaDaty()) : "",
                ZRODLO_DANYCH = !reader.IsDBNull(reader.GetOrdinal("ZRODLO_DANYCH")) ? reader.GetString(reader.GetOrdinal("ZRODLO_DANYCH")) : ""
            });
        }

        /// <summary>
        /// Turns every row gathered so far into a DataTable named "GetLista".
        /// </summary>
        public override DataTable GetResult()
        {
            return list.ToDataTable("GetLista");
        }

        /// <summary>
        /// Selects each firm once, by id and name, with an empty NAZWA_SPRAWY column. It takes no
        /// paging values.
        /// </summary>
        public override string SelectTreeQuery()
        {
            StringBuilder select = new StringBuilder();
            select.Append("select distinct c.ID as ID_FIRMY, c.NAZWA as NAZWA_FIRMY, '' as NAZWA_SPRAWY ");
            return select.ToString();
        }

        /// <summary>
        /// Starts from the previously stored filter XML and overwrites each field with the current
        /// value.
        /// </summary>
        public override string PrepareFilterXml(string oldFilter, ConnectionProvider cp, string filterTableId)
        {
            XmlFilterCreator filterCreator = new XmlFilterCreator(oldFilter);
            filterCreator.UpdateFiled("Firma", _firma);
            filterCreator.UpdateFiled("Kategoria", _kategoria);
            filterCreator.UpdateFiled("OsobaWprow", _osobaProwadzaca);
            // Numeric fields store -1 when empty. Otherwise Int32.Parse converts the text, and it
            // throws FormatException on non-numeric input.
            filterCreator.UpdateFiled("Kanc", string.IsNullOrEmpty(_kancelaria) ? -1 : Int32.Parse(_kancelaria));
            filterCreator.UpdateFiled("NIP", _nip);
            filterCreator.UpdateFiled("Aktywny", string.IsNullOrEmpty(_aktywny) ? -1 : Int32.Parse(_aktywny));
            filterCreator.UpdateFiled("Kontakt", _osoba);
            filterCreator.UpdateFiled("Kod", _kod);
            filterCreator.UpdateFiled("Miasto", _miasto);
            filterCreator.UpdateFiled("Ulica", _ulica);
            filterCreator.UpdateFiled("Kraj", _kraj);
            filterCreator.UpdateFiled("Spolka", string.IsNullOrEmpty(_spolkaMatka) ? -1 : Int32.Parse(_spolkaMatka));
            filterCreator.UpdateFiled("WartoscUniwersalnaFir", _wartoscUniwersalna);

            return filterCreator.GetResult();
        }

        /// <summary>
        /// Identifies this list's stored filter as "kon".
        /// </summary>
        public override List<string> GetFilterTableId()
        {
            return new List<string>() { "kon" };
        }

        /// <summary>
        /// Reports the contacts table id for this list.
        /// </summary>
        public override int TableId
        {
            get { return DAL.TableId.KONTAKTY_TABLE_ID; }
        }

        #endregion
    }
}
