/*
 * Row with text fields, int keys and many independent boolean flags, all plain get/set with no
 * cross-checks. Equality, ordering and hashing still come only from IListRow.ID, so
 * MAIN_DOCUMENT_ID and the flags never make two rows differ.
 */
namespace WSModule.ListGenerators.ListRowDeclaration
{
	public class WierszListyDokumentowDms : IListRow
	{
        #region MAIN_DOCUMENT_ID
        /// <summary>
        /// An int that defaults to 0. Unlike the IComparable ID, it takes no part in equality or
        /// ordering.
        /// </summary>
        private int _MAIN_DOCUMENT_ID;
        public int MAIN_DOCUMENT_ID
        {
            get { return _MAIN_DOCUMENT_ID; }
            set { _MAIN_DOCUMENT_ID = value; }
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
		#region NAZWA
		private string _NAZWA;
		public string NAZWA
		{
			get { return  _NAZWA; }
			set {  _NAZWA = value;  }
		}
		#endregion
		#region LINK
		private string _LINK;
		public string LINK
		{
			get { return  _LINK; }
			set {  _LINK = value;  }
		}
		#endregion
		#region TYP
        /// <summary>
        /// TYP_NAZWA is an auto-property beside the backed TYP. Nothing links the two, so both must
        /// be set together.
        /// </summary>
        public string TYP_NAZWA { get; set; }
        private int _TYP;
        public int TYP
        {
            get { return _TYP; }
            set { _TYP = value; }
        }
		#endregion
		#region WERSJA
		private string _WERSJA;
		public string WERSJA
		{
			get { return  _WERSJA; }
			set {  _WERSJA = value;  }
		}
		#endregion
		#region OSOBA_PROWADZACA
		private string _OSOBA_PROWADZACA;
		public string OSOBA_PROWADZACA
		{
			get { return  _OSOBA_PROWADZACA; }
			set {  _OSOBA_PROWADZACA = value;  }
		}
		#endregion
		#region EDYTOWANY
		/// <summary>
		/// EDYTOWANY and DMS_EDYTOWANY are separate fields and no code here ties one to the other.
		/// </summary>
		private bool _EDYTOWANY;
		public bool EDYTOWANY
		{
			get { return  _EDYTOWANY; }
			set {  _EDYTOWANY = value;  }
		}
		#endregion
		#region STATUS
		private string _STATUS;
		public string STATUS
		{
			get { return  _STATUS; }
			set {  _STATUS = value;  }
		}
		#endregion
		#region RODZAJ
		private string _RODZAJ;
		public string RODZAJ
		{
			get { return  _RODZAJ; }
			set {  _RODZAJ = value;  }
		}
		#endregion
		#region OPIS
		private string _OPIS;
		public string OPIS
		{
			get { return  _OPIS; }
			set {  _OPIS = value;  }
		}
		#endregion
		#region OPIS_WERSJI
		private string _OPIS_WERSJI;
		public string OPIS_WERSJI
		{
			get { return  _OPIS_WERSJI; }
			set {  _OPIS_WERSJI = value;  }
		}
		#endregion
		#region WERSJA_FINALNA
		/// <summary>
		/// Defaults to false, like every flag in this row.
		/// </summary>
		private bool _WERSJA_FINALNA;
		public bool WERSJA_FINALNA
		{
			get { return  _WERSJA_FINALNA; }
			set {  _WERSJA_FINALNA = value;  }
		}
		#endregion
		#region DMS_EDYTOWANY
		private bool _DMS_EDYTOWANY;
		public bool DMS_EDYTOWANY
		{
			get { return  _DMS_EDYTOWANY; }
			set {  _DMS_EDYTOWANY = value;  }
		}
		#endregion
		#region DMS_POZA
		private bool _DMS_POZA;
		public bool DMS_POZA
		{
			get { return  _DMS_POZA; }
			set {  _DMS_POZA = value;  }
		}
        #endregion
        #region MOZNA_KOPIOWAC
        /// <summary>
        /// Auto-property that defaults to false, so leaving it unset is the same as false.
        /// </summary>
        public bool MOZNA_KOPIOWAC { get; set; }
        #endregion
        #region DELETED
        /// <summary>
        /// Only a flag. A row marked DELETED still compares equal to another row with the same ID.
        /// </summary>
        private bool _DELETED;
        /// <summary>
        /// Czy dokument jest usunięty
        /// </summary>
        public bool DELETED
        {
            get { return _DELETED; }
            set { _DELETED = value; }
        }
        #endregion
        #region OS_TWORZĄCA
        /// <summary>
        /// A text field kept apart from OSOBA_PROWADZACA. Neither is derived from the other.
        /// </summary>
        public string OS_TWORZACA { get; set; }
        #endregion
        #region CAN_DELETE
        /// <summary>
        /// Czy dokument może być usunięty
        /// </summary>
        public bool CAN_DELETE { get; set; }
        #endregion
    }
}
