/*
 * Holds a signed-in user's login, password, display name, a numeric level per module and per
 * group, and display flags. The constructor also derives, once, the list of table names the user
 * may read, based on which module levels are above zero. The short constructor delegates to the
 * full one with an empty client-company list, download level 0, company details shared and all
 * grid flags off. JestKlientem follows the current company list, and MakeReadOnly lowers the
 * levels in place without rebuilding the table list.
 */
using System.Collections.Generic;
using System.Linq;

namespace BO
{
	public class BOUser
	{
		/// <summary>Poziom prawa zwracany przez WSBase.getPrawo (2 = edycja).</summary>
		public enum Prawo { Edycja = 2 }

		private string _login;
		private string _haslo;
        private int _prAdmin;
        private int _prFirmyAdmin;
        private int _prSprawyAdmin;
        private int _prCzynnosciAdmin;
        private int _prKalendarzAdmin;
        private int _prKosztyAdmin;
        private int _prDokumentyAdmin;
        private int _prFirmy;
        private int _prCzynnosci;
        private int _prDokumenty;
        private int _prKalendarz;
        private int _prKoszty;
        private int _prZadania;
        private int _prFakturowanie;
        private int _prAnalityka;
        private int _prBiblioteka;
        private int _prPracownicy;
        private int _prSlowniki;
        private int _prParametry;
        private int _prSprawy;
        private int _prCzynGrupy;
        private int _prDokGrupy;
        private int _prTerGrupy;
        private int _prZadGrupy;
        private int _prKosGrupy;
        private int _prZadaniaAdmin;
		private string _nazwa;
	    private readonly int _filtry;
		private bool _udostepnijSzczegolyFirmom;
        /// <summary>
        /// Client companies of the user; a non-empty list is what makes JestKlientem true.
        /// </summary>
        private List<BOCompany> _firmyKlienta;
		private int _prDokumentyPobierz;
		private bool _uwagiNaGridach;
	    private readonly bool _sygnaturaSadNaGridach;
        private readonly bool _sprawyInniProwadzacyNaGridzie;
        private int _dmsSessionId;

        /// <summary>
        /// Set from the constructor's filtry argument and freely changeable afterwards.
        /// </summary>
        public int Filtry { get; set; }

        /// <summary>
        /// These three values are copied unchanged from the constructor and play no part in
        /// building the table list.
        /// </summary>
        public int? SzDokSprZakonczona{get; set; }

        public string SzDokWprowadzajacy { get; set; }
        public int? SzDokDmsStatus { get; set; }

	    /// <summary>
	    /// Neither constructor sets this, so it stays null until a caller assigns it.
	    /// </summary>
	    public BOLicencja Licencja { get; set; }

		/// <summary>
		/// Delegates with a new empty company list, so JestKlientem is false, PrDokumentyPobierz is
		/// 0, UdostepnijSzczegolyFirmom is true and the three grid flags are false. The table list
		/// is built exactly as in the full constructor.
		/// </summary>
		public BOUser(string login, string haslo, string nazwa, int filtry, int? szDokSprZakonczona, string szDokWprowadzajacy, int? szDokDmsStatus,
			int prAdmin, int prFirmyAdmin, int prSprawyAdmin, int prCzynnosciAdmin, int prKalendarzAdmin, int prZadaniaAdmin, int prKosztyAdmin, int prDokumentyAdmin,
			int prFirmy, int prCzynnosci, int prDokumenty, int prKalendarz, int prZadania, int prKoszty, int prFakturowanie, int prAnalityka, int prBiblioteka, int prPracownicy, int prSlowniki, int prParametry,
			int prSprawy, int prCzynGrupy, int prDokGrupy, int prTerGrupy, int prZadaniaGrupy, int prKosGrupy) :
			this(
				login, haslo, nazwa, filtry, szDokSprZakonczona, szDokWprowadzajacy, szDokDmsStatus, prAdmin, prFirmyAdmin, prSprawyAdmin, prCzynnosciAdmin, prKalendarzAdmin, prZadaniaAdmin, prKosztyAdmin, prDokumentyAdmin, prFirmy, prCzynnosci, 
				prDokumenty, prKalendarz, prZadania, prKoszty, prFakturowanie, prAnalityka, prBiblioteka, prPracownicy, prSlowniki, prParametry, prSprawy, prCzynGrupy, prDokGrupy,
				prTerGrupy, prZadaniaGrupy, prKosGrupy, new List<BOCompany>(), 0, true, false, false, false)
		{

		}

        /// <summary>
        /// Defaults to false; neither constructor sets it.
        /// </summary>
        public bool AreAlertsEnabled { get; set; }
        /// <summary>
        /// The field initializer runs before either constructor body, so the Add calls below always
        /// have a list to append to. The constructor later replaces this instance with a
        /// de-duplicated copy, and the field stays public and writable.
        /// </summary>
        public List<string> TabeleKtoreMozeCzytac = new List<string>();

        /// <summary>
        /// Stores every argument first, then builds TabeleKtoreMozeCzytac. The module blocks read
        /// the Pr properties, which return the fields. The field assignments must therefore stay
        /// above those blocks, or every level would read as 0 and only the three base tables would
        /// be added.
        /// </summary>
        public BOUser(string login, string haslo, string nazwa, int filtry, int? szDokSprZakonczona, 
			string szDokWprowadzajacy, int? szDokDmsStatus, int prAdmin, int prFirmyAdmin, int prSprawyAdmin, int prCzynnosciAdmin, int prKalendarzAdmin, int prZadaniaAdmin, int prKosztyAdmin, int prDokumentyAdmin,
			int prFirmy, int prCzynnosci, int prDokumenty, int prKalendarz, int prZadania, int prKoszty, int prFakturowanie, int prAnalityka, int prBiblioteka, int prPracownicy, int prSlowniki, int prParametry,
			int prSprawy, int prCzynGrupy, int prDokGrupy, int prTerGrupy, int prZadaniaGrupy, int prKosGrupy, List<BOCompany> firmyKlienta, int prDokumnetyPobierz, bool udostepnijSzczegolyFirmom, bool uwagiNaGridach, bool sygnaturaSadNaGridach, bool sprawyInniProwadzacyNaGridzie)
		{
		    Filtry = filtry;
		    SzDokSprZakonczona = szDokSprZakonczona;
		    SzDokWprowadzajacy = szDokWprowadzajacy;
		    SzDokDmsStatus = szDokDmsStatus;
		    _udostepnijSzczegolyFirmom = udostepnijSzczegolyFirmom;

		    // Starts at -1 rather than the int default of 0, until a caller assigns it.
		    DmsSessionId = -1;

		    _login = login;
			_haslo = haslo;
            _prAdmin = prAdmin;
            _prFirmyAdmin = prFirmyAdmin;
            _prSprawyAdmin = prSprawyAdmin;
            _prCzynnosciAdmin = prCzynnosciAdmin;
            _prKalendarzAdmin = prKalendarzAdmin;
            _prZadaniaAdmin = prZadaniaAdmin;
            _prKosztyAdmin = prKosztyAdmin;
            _prDokumentyAdmin = prDokumentyAdmin;
            _prFirmy = prFirmy;
            _prCzynnosci = prCzynnosci;
            _prDokumenty = prDokumenty;
            _prKalendarz = prKalendarz;
            _prZadania = prZadania;
            _prKoszty = prKoszty;
            _prFakturowanie = prFakturowanie;
            _prAnalityka = prAnalityka;
            _prBiblioteka = prBiblioteka;
            _prPracownicy = prPracownicy;
            _prSlowniki = prSlowniki;
            _prParametry = prParametry;
            _prSprawy = prSprawy;
            _prCzynGrupy = prCzynGrupy;
            _prDokGrupy = prDokGrupy;
            _prTerGrupy = prTerGrupy;
		    _prZadGrupy = prZadaniaGrupy;
		    _prKosGrupy = prKosGrupy;
            _nazwa = nazwa;

			_firmyKlienta = firmyKlienta;
		    _prDokumentyPobierz = prDokumnetyPobierz;
		    _uwagiNaGridach = uwagiNaGridach;
		    _sygnaturaSadNaGridach = sygnaturaSadNaGridach;
		    _sprawyInniProwadzacyNaGridzie = sprawyInniProwadzacyNaGridzie;
            // These three tables are readable whatever the levels, so a user with every module
            // level at 0 ends with exactly these three entries.
            TabeleKtoreMozeCzytac.Add("FAKTURY_USTAWIENIA");
            TabeleKtoreMozeCzytac.Add("instytucja");
            TabeleKtoreMozeCzytac.Add("prawa");

            // Each module block below adds its tables only when that level is above zero; a zero
            // or negative level adds nothing. Admin levels, group levels, PrParametry and
            // PrDokumentyPobierz never feed the list. Every block except the PrSlowniki one adds
            // GRUPY_OSOBY, so any other positive module level brings it in.
            if (PrFirmy > 0)
		    {
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("KONTAKTY_FIRMY");
                TabeleKtoreMozeCzytac.Add("KONTA_FIRMY");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_OS");
                TabeleKtoreMozeCzytac.Add("STAWKI_FIRM");
                TabeleKtoreMozeCzytac.Add("STAWKI_SPRAW");
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("TERMINY");
                TabeleKtoreMozeCzytac.Add("FAKTURY_POZYCJE");
                TabeleKtoreMozeCzytac.Add("WINDYKACJA_WPLATY");

            }

            // Adds SPRAWY with the PRAWA_SPRAWY pair, and also the PRAWA_FIRMY pair and REP_FIRMY,
            // which no other block adds. Most of these names repeat the PrFirmy block and collapse
            // at the Distinct call.
            if (PrSprawy > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("REP_FIRMY");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");
                TabeleKtoreMozeCzytac.Add("STAWKI_FIRM");
                TabeleKtoreMozeCzytac.Add("STAWKI_SPRAW");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("TERMINY");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_OS");
                TabeleKtoreMozeCzytac.Add("FAKTURY_POZYCJE");
                TabeleKtoreMozeCzytac.Add("WINDYKACJA_WPLATY");
            }

            // PrCzynnosci brings SPRAWY plus its own PRAWA_CZYNNOSCI pair together with the
            // PRAWA_SPRAWY pair. The PrKoszty, PrKalendarz, PrZadania and PrDokumenty blocks
            // follow the same pattern with their own pairs.
            if (PrCzynnosci > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("WINDYKACJA_WPLATY");



            }

            if (PrKoszty > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_KOSZTY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_KOSZTY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");

            }

            // PrFakturowanie adds KPIR, WPLATY, WEZWANIA_POZYCJE and KATEGORIE_HIST together with
            // the PRAWA_FINANSE and PRAWA_FIRMY pairs; it adds no PRAWA_SPRAWY pair.
            if (PrFakturowanie > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("FAKTURY_POZYCJE");
                TabeleKtoreMozeCzytac.Add("KATEGORIE_HIST");
                TabeleKtoreMozeCzytac.Add("KPIR");
                TabeleKtoreMozeCzytac.Add("STAWKI_FIRM");
                TabeleKtoreMozeCzytac.Add("STAWKI_SPRAW");
                TabeleKtoreMozeCzytac.Add("WEZWANIA_POZYCJE");
                TabeleKtoreMozeCzytac.Add("WPLATY");
                TabeleKtoreMozeCzytac.Add("PRAWA_FINANSE_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FINANSE_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_OS");
            }

            // Unlike the blocks around it, this one adds no SPRAWY. A user with only PrBiblioteka
            // set ends with seven entries: the three base tables plus these four.
            if (PrBiblioteka > 0)
            {
                TabeleKtoreMozeCzytac.Add("BIBLIO");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_BIBLIO_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_BIBLIO_OS");
            }

            if (PrKalendarz > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("TERMINY");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");
                TabeleKtoreMozeCzytac.Add("WINDYKACJA_WPLATY");

            }

            if (PrZadania > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("TERMINY");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_ZADANIA_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_ZADANIA_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");


            }

            // PrDokumenty adds the widest set of permission pairs of any block except
            // PrPracownicy: the DOKUMENTY, SPRAWY, TERMINY and CZYNNOSCI pairs.
            if (PrDokumenty > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("TERMINY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("DOKUMENTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("PRAWA_DOKUMENTY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_DOKUMENTY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_OS");
                TabeleKtoreMozeCzytac.Add("WINDYKACJA_WPLATY");
            }

            // PrAnalityka adds no permission pairs, only data tables: KPIR and the PRZYCHODY,
            // PRZYCHODY2 and PRZYCH tables.
            if (PrAnalityka > 0)
            {
                TabeleKtoreMozeCzytac.Add("SPRAWY");
                TabeleKtoreMozeCzytac.Add("CZYNNOSCI");
                TabeleKtoreMozeCzytac.Add("KOSZTY");
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("KPIR");
                TabeleKtoreMozeCzytac.Add("PRZYCHODY");
                TabeleKtoreMozeCzytac.Add("PRZYCHODY2");
                TabeleKtoreMozeCzytac.Add("PRZYCH"); 
            }


            // PrPracownicy adds GRUPA, which only this block adds, plus KATEGORIE_HIST. It also
            // adds every PRAWA pair named in this constructor except PRAWA_ZADANIA.
            if (PrPracownicy > 0)
            {
                TabeleKtoreMozeCzytac.Add("GRUPY_OSOBY");
                TabeleKtoreMozeCzytac.Add("GRUPA");
                TabeleKtoreMozeCzytac.Add("PRAWA_BIBLIO_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_BIBLIO_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_CZYNNOSCI_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_DOKUMENTY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_DOKUMENTY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_FINANSE_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FINANSE_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_FIRMY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_KOSZTY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_KOSZTY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_SPRAWY_OS");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_GR");
                TabeleKtoreMozeCzytac.Add("PRAWA_TERMINY_OS");
                TabeleKtoreMozeCzytac.Add("KATEGORIE_HIST");

            }

            // PrSlowniki adds only STAWKI_FIRM, which PrFirmy, PrSprawy and PrFakturowanie also
            // bring.
            if (PrSlowniki > 0)
            {
                TabeleKtoreMozeCzytac.Add("STAWKI_FIRM");
            }

            // Removes repeats using the default ordinal, case-sensitive string equality. For
            // example, PrFirmy=1 with PrSprawy=1 adds SPRAWY twice and keeps it once, while a name
            // added with different casing would survive as a separate entry. ToList produces a new
            // list instance.
            TabeleKtoreMozeCzytac = TabeleKtoreMozeCzytac.Distinct().ToList();
		}

		public string Login => this._login;

	    public string Nazwa => this._nazwa;

	    public string Haslo => this._haslo;

        public int PrAdmin => this._prAdmin;

        public int PrFirmy => this._prFirmy;

        public int PrCzynnosci => this._prCzynnosci;

        public int PrDokumenty => this._prDokumenty;

        public int PrKalendarz => this._prKalendarz;

        public int PrKoszty => this._prKoszty;

        public int PrFakturowanie => this._prFakturowanie;

        public int PrAnalityka => this._prAnalityka;

        public int PrBiblioteka => this._prBiblioteka;

        public int PrPracownicy => this._prPracownicy;

        public int PrSlowniki => this._prSlowniki;

        public int PrParametry => this._prParametry;

        public int PrSprawy => this._prSprawy;

        public int PrCzynGrupy => this._prCzynGrupy;

		public int PrDokGrupy => this._prDokGrupy;

	    public int PrTerGrupy => this._prTerGrupy;

        public int PrZadGrupy => this._prZadGrupy;

        public int PrKosGrupy => this._prKosGrupy;

        /// <summary>
        /// The setter replaces the list. JestKlientem reads whichever list is current, and the
        /// table list does not depend on it.
        /// </summary>
        public List<BOCompany> FirmyKlienta
		{
			get { return _firmyKlienta; }
			set { _firmyKlienta = value;}
		}

		/// <summary>
		/// True once the list holds at least one company. It assumes FirmyKlienta is not null,
		/// since Count is read directly.
		/// </summary>
		public bool JestKlientem => _firmyKlienta.Count > 0;

	    /// <summary>
	    /// Settable after construction; it is 0 when the short constructor was used.
	    /// </summary>
	    public int PrDokumentyPobierz
		{
			get { return _prDokumentyPobierz; }
			set { _prDokumentyPobierz = value;}
		}

		public bool UdostepnijSzczegolyFirmom => _udostepnijSzczegolyFirmom;

	    public bool UwagiNaGridach => _uwagiNaGridach;

	    public bool SygnaturaSadNaGridach => _sygnaturaSadNaGridach;

	    public bool SprawyInniProwadzacyNaGridzie => _sprawyInniProwadzacyNaGridzie;

	    public int PrFirmyAdmin => this._prFirmyAdmin;

        public int PrSprawyAdmin => this._prSprawyAdmin;

        public int PrCzynnosciAdmin => this._prCzynnosciAdmin;

        public int PrKalendarzAdmin => this._prKalendarzAdmin;

        public int PrKosztyAdmin => this._prKosztyAdmin;

        public int PrDokumentyAdmin => this._prDokumentyAdmin;

        public int DmsSessionId { get; set; }

		public int PrZadaniaAdmin => this._prZadaniaAdmin;

        public int PrZadania => this._prZadania;

        /// <summary>
        /// Both full-text search members are set only by callers; they default to false and null.
        /// </summary>
        public bool IsFullTextSearchFilterEnabled { get; set; }

        public string FullTextSearchFilterCurrentPhrase { get; set; }

		/// <summary>
		/// Zeroes the eight admin levels and caps every other module and group level at 1 with
		/// Math.Min. So 3 becomes 1, 1 stays 1, 0 stays 0, and a negative level is unchanged, which
		/// means no capped level keeps Prawo.Edycja (2). A level above zero stays above zero, so
		/// the table list built in the constructor still matches. PrDokumentyPobierz, the flags and
		/// Filtry are left as they are.
		/// </summary>
		public void MakeReadOnly()
		{
			_prAdmin = 0;
			_prFirmyAdmin = 0;
			_prSprawyAdmin = 0;
			_prCzynnosciAdmin = 0;
			_prKalendarzAdmin = 0;
			_prKosztyAdmin = 0;
			_prDokumentyAdmin = 0;
			_prZadaniaAdmin = 0;
			_prFirmy = System.Math.Min(_prFirmy, 1);
			_prCzynnosci = System.Math.Min(_prCzynnosci, 1);
			_prDokumenty = System.Math.Min(_prDokumenty, 1);
			_prKalendarz = System.Math.Min(_prKalendarz, 1);
			_prKoszty = System.Math.Min(_prKoszty, 1);
			_prZadania = System.Math.Min(_prZadania, 1);
			_prFakturowanie = System.Math.Min(_prFakturowanie, 1);
			_prAnalityka = System.Math.Min(_prAnalityka, 1);
			_prBiblioteka = System.Math.Min(_prBiblioteka, 1);
			_prPracownicy = System.Math.Min(_prPracownicy, 1);
			_prSlowniki = System.Math.Min(_prSlowniki, 1);
			_prParametry = System.Math.Min(_prParametry, 1);
			_prSprawy = System.Math.Min(_prSprawy, 1);
			_prCzynGrupy = System.Math.Min(_prCzynGrupy, 1);
			_prDokGrupy = System.Math.Min(_prDokGrupy, 1);
			_prTerGrupy = System.Math.Min(_prTerGrupy, 1);
			_prZadGrupy = System.Math.Min(_prZadGrupy, 1);
			_prKosGrupy = System.Math.Min(_prKosGrupy, 1);
		}
    }
}
