/*
 * Holds one case list row as get/set properties with no logic. SORT_ROK, SORT_MIESIAC and SORT_NR
 * are separate ints that start at 0. POGRUBIONY here is a stored flag that callers set directly.
 */
using System;

namespace WSModule.ListGenerators.ListRowDeclaration
{
  public class WierszListySpraw : IListRow
  {
    private String _NUMER_PORZADKOWY;
    private String _NUMER_WEWNETRZNY;
    private String _KATEGORIA;
    private String _OS_PROWADZACA;
    private String _OS_ZLECAJACA;
    private Boolean _POGRUBIONY;
    private String _KOLOR_CZCIONKI;
    private String _KOLOR;
    private Boolean _DZWONEK;
    /// <summary>
    /// Stays 0 when not filled, like SORT_MIESIAC and SORT_NR.
    /// </summary>
    private int _SORT_ROK;
    private int _SORT_MIESIAC;
    private int _SORT_NR;

    public String NUMER_PORZADKOWY
    {
      get { return _NUMER_PORZADKOWY; }
      set { _NUMER_PORZADKOWY = value; }
    }
    public String NUMER_WEWNETRZNY
    {
      get { return _NUMER_WEWNETRZNY; }
      set { _NUMER_WEWNETRZNY = value; }
    }
    public String KATEGORIA
    {
      get { return _KATEGORIA; }
      set { _KATEGORIA = value; }
    }
    public String OS_PROWADZACA
    {
      get { return _OS_PROWADZACA; }
      set { _OS_PROWADZACA = value; }
    }
    public String OS_ZLECAJACA
    {
      get { return _OS_ZLECAJACA; }
      set { _OS_ZLECAJACA = value; }
    }
    public Boolean POGRUBIONY
    {
      get { return _POGRUBIONY; }
      set { _POGRUBIONY = value; }
    }
    public String KOLOR_CZCIONKI
    {
      get { return _KOLOR_CZCIONKI; }
      set { _KOLOR_CZCIONKI = value; }
    }
    public String KOLOR
    {
      get { return _KOLOR; }
      set { _KOLOR = value; }
    }
    public Boolean DZWONEK
    {
      get { return _DZWONEK; }
      set { _DZWONEK = value; }
    }

    /// <summary>
    /// Auto-implemented and false by default, as DZWONEK and POGRUBIONY are.
    /// </summary>
    public Boolean EURO { get; set; }
    public int SORT_ROK
    {
      get { return _SORT_ROK; }
      set { _SORT_ROK = value; }
    }
    public int SORT_MIESIAC
    {
      get { return _SORT_MIESIAC; }
      set { _SORT_MIESIAC = value; }
    }
    public int SORT_NR
    {
      get { return _SORT_NR; }
      set { _SORT_NR = value; }
    }
    public String UWAGI { get; set; }
    public String SAD { get; set; }
    public String SYGNATURA { get; set; }
    public String ETAP { get; set; }
    public String WARTOSC_UNIWERSALNA { get; set; }
  }
}
