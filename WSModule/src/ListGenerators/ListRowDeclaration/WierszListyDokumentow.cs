/*
 * Row with text fields, an int TYP with its separate text name, a colour and one boolean flag, all
 * plain get/set. Identity, ordering and the f/s keys come from IListRow.
 */
namespace WSModule.ListGenerators.ListRowDeclaration
{
	public class WierszListyDokumentow : IListRow
	{
		#region RODZAJ
		private string _RODZAJ;
		public string RODZAJ
		{
			get { return  _RODZAJ; }
			set {  _RODZAJ = value;  }
		}
		#endregion
		#region NUMER_PORZADKOWY
		private string _NUMER_PORZADKOWY;
		public string NUMER_PORZADKOWY
		{
			get { return  _NUMER_PORZADKOWY; }
			set {  _NUMER_PORZADKOWY = value;  }
		}
        #endregion
        #region NUMER_WEWNETRZNY
        private string _NUMER_WEWNETRZNY;
        public string NUMER_WEWNETRZNY
        {
            get { return _NUMER_WEWNETRZNY; }
            set { _NUMER_WEWNETRZNY = value; }
        }
        #endregion
        #region TYP
        /// <summary>
        /// TYP_NAZWA and TYP are stored separately and nothing keeps them in step, so whoever fills
        /// the row must set both.
        /// </summary>
        private string _TYP_NAZWA;
        public string TYP_NAZWA
        {
            get { return _TYP_NAZWA; }
            set { _TYP_NAZWA = value; }
        }
        private int _TYP;
        public int TYP
        {
            get { return _TYP; }
            set { _TYP = value; }
        }
        #endregion
        #region LOKALIZACJA
        private string _LOKALIZACJA;
		public string LOKALIZACJA
		{
			get { return  _LOKALIZACJA; }
			set {  _LOKALIZACJA = value;  }
		}
		#endregion
		#region NAZWA
		private string _NAZWA;
		public string NAZWA
		{
			get { return  _NAZWA; }
			set {  _NAZWA = value;  }
		}
		#endregion
		#region DATA_WPROWADZENIA
		/// <summary>
		/// The date is kept as text, with no parsing or check here.
		/// </summary>
		private string _DATA_WPROWADZENIA;
		public string DATA_WPROWADZENIA
		{
			get { return  _DATA_WPROWADZENIA; }
			set {  _DATA_WPROWADZENIA = value;  }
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
        #region KOLOR
        /// <summary>
        /// The colour is text with no format check. It must be decimal integer text to pass
        /// ReplaceRedAndBlueInColor.
        /// </summary>
        private string _KOLOR;
        public string KOLOR
        {
            get { return _KOLOR; }
            set { _KOLOR = value; }
        }
        #endregion
        #region _MOZNA_KOPIOWAC
        /// <summary>
        /// Defaults to false, so a row that never sets it reads as false.
        /// </summary>
        private bool _MOZNA_KOPIOWAC;
        public bool MOZNA_KOPIOWAC
        {
            get { return _MOZNA_KOPIOWAC; }
            set { _MOZNA_KOPIOWAC = value; }
        }
        #endregion
    }
}
