/*
 * Row with text fields, two double values and several boolean flags, all plain get/set with no
 * checks. Identity, ordering and the f/s keys come from IListRow.
 */
namespace WSModule.ListGenerators.ListRowDeclaration
{
	public class WierszListyCzynnosci : IListRow
	{
		#region NUMER_PORZADKOWY
		private string _NUMER_PORZADKOWY;
		public string NUMER_PORZADKOWY
		{
			get { return  _NUMER_PORZADKOWY; }
			set {  _NUMER_PORZADKOWY = value;  }
		}
		#endregion
		#region DATA_WYKONANIA
		/// <summary>
		/// The date is held as text, not as a DateTime, and this row does no parsing or format
		/// check on it.
		/// </summary>
		private string _DATA_WYKONANIA;
		public string DATA_WYKONANIA
		{
			get { return  _DATA_WYKONANIA; }
			set {  _DATA_WYKONANIA = value;  }
		}
		#endregion
		#region KATEGORIA
		private string _KATEGORIA;
		public string KATEGORIA
		{
			get { return  _KATEGORIA; }
			set {  _KATEGORIA = value;  }
		}
        #endregion
        #region OS_WYKONUJACA
        private string _OS_WYKONUJACA;
        public string OS_WYKONUJACA
        {
            get { return _OS_WYKONUJACA; }
            set { _OS_WYKONUJACA = value; }
        }
        #endregion
        #region CZAS
        /// <summary>
        /// The doubles start at 0, so an unset value reads as 0 rather than as missing.
        /// </summary>
        private double _CZAS;
		public double CZAS
		{
			get { return  _CZAS; }
			set {  _CZAS = value;  }
		}
		#endregion
		#region CZAS_FAK
		private double _CZAS_FAK;
		public double CZAS_FAK
		{
			get { return  _CZAS_FAK; }
			set {  _CZAS_FAK = value;  }
		}
		#endregion
		#region OPIS_WYKONANIA
		private string _OPIS_WYKONANIA;
		public string OPIS_WYKONANIA
		{
			get { return  _OPIS_WYKONANIA; }
			set {  _OPIS_WYKONANIA = value;  }
		}
		#endregion
		#region UWAGI
		private string _UWAGI;
		public string UWAGI
		{
			get { return  _UWAGI; }
			set {  _UWAGI = value;  }
		}
		#endregion
		#region KOLOR_CZCIONKI
		/// <summary>
		/// Colours are held as text with no format check. IListGenerator.ReplaceRedAndBlueInColor
		/// needs decimal integer text and throws on anything else.
		/// </summary>
		private string _KOLOR_CZCIONKI;
		public string KOLOR_CZCIONKI
		{
			get { return  _KOLOR_CZCIONKI; }
			set {  _KOLOR_CZCIONKI = value;  }
		}
        #endregion
        #region KOLOR
        private string _KOLOR;
        public string KOLOR
        {
            get { return _KOLOR; }
            set { _KOLOR = value; }
        }
        #endregion
        #region KURSYWA
        /// <summary>
        /// Boolean flags default to false, the same as an explicit false, so an unset flag cannot
        /// be told from a false one.
        /// </summary>
        private bool _KURSYWA;
        public bool KURSYWA
        {
            get { return _KURSYWA; }
            set { _KURSYWA = value; }
        }
        #endregion
        
        /// <summary>
        /// Klucz główny wiersza kpir.
        /// </summary>
        public int ID_KPIR { get; set; }
        /// <summary>
        /// Czy czynność obciąża?
        /// </summary>
        public bool OBCIAZYC { get; set; }
        /// <summary>
        /// Czy czynność jest zatwierdzona?
        /// </summary>
        public bool ZATWIERDZONA { get; set; }
        /// <summary>
        /// Czy przychodząca jest pocztowa?
        /// </summary>
        public bool POCZTOWA { get; set; }
        /// <summary>
        /// Czy czynność jest przychodzącą?
        /// </summary>
        public bool CZY_PRZYCHODZACA { get; set; }
    }
}
