/*
 * Every field, amounts and dates included, is a string auto-property, so the row does no parsing,
 * arithmetic or checks. The fields default to null, unlike the IListRow names, which default to
 * "".
 */
namespace WSModule.ListGenerators.ListRowDeclaration
{
	public class WierszListyFinansow : IListRow
	{
		#region NR_DOKUMENTU
		public string NR_DOKUMENTU
		{
			get;
			set;
		}
		#endregion
		#region KLIENT
		public string KLIENT
		{
			get;
			set;
		}
		#endregion
		#region DATA
		/// <summary>
		/// The dates are text. Any date logic must parse them first.
		/// </summary>
		public string DATA
		{
			get;
			set;
		}
		#endregion
		#region DATA_PLATNOSCI
		public string DATA_PLATNOSCI
		{
			get;
			set;
		}
		#endregion
		#region DATA_PROGOWA
		public string DATA_PROGOWA
		{
			get;
			set;
		}
		#endregion
		#region DATA_SPRZEDAZY
		public string DATA_SPRZEDAZY
		{
			get;
			set;
		}
		#endregion
		#region WYZNACZNIK
		public string WYZNACZNIK
		{
			get;
			set;
		}
		#endregion
		#region WARTOSC_NETTO
		/// <summary>
		/// The amounts are strings, so summing them needs parsing, and text order differs from
		/// numeric order: "100" sorts before "20".
		/// </summary>
		public string WARTOSC_NETTO
		{
			get;
			set;
		}
		#endregion
		#region WARTOSC_BRUTTO
		public string WARTOSC_BRUTTO
		{
			get;
			set;
		}
		#endregion
		#region KWOTA_UREGULOWANA
		public string KWOTA_UREGULOWANA
		{
			get;
			set;
		}
		#endregion
		#region KWOTA_DO_UREGULOWANIA
		public string KWOTA_DO_UREGULOWANIA
		{
			get;
			set;
		}
		#endregion
		#region FORMA_PLATNOSCI
		public string FORMA_PLATNOSCI
		{
			get;
			set;
		}
		#endregion
		#region ZATWIERDZONO
		public string ZATWIERDZONO
		{
			get;
			set;
		}
		#endregion
		#region KONTO
		public string KONTO
		{
			get;
			set;
		}
		#endregion
		#region OSTATECZNE
		public string OSTATECZNE
		{
			get;
			set;
		}
		#endregion
		#region KWOTA_PODATEK
		public string KWOTA_PODATEK
		{
			get;
			set;
		}
		#endregion
		#region UWAGI
		public string UWAGI
		{
			get;
			set;
		}
		#endregion
	}
}
