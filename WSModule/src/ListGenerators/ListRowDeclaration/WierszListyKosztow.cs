/*
 * Holds one cost list row as get/set properties without logic. Amounts are doubles and start at 0,
 * while VAT is a string, so any numeric work on it happens elsewhere.
 */
using System;

namespace WSModule.ListGenerators.ListRowDeclaration
{
  public class WierszListyKosztow : IListRow
  {
    private String _DATA;
    private String _OPIS;
    private String _OSOBA_WPR;
    /// <summary>
    /// Like WARTOSC and WARTOSC_BR, a double, so values carry binary floating-point rounding.
    /// </summary>
    private double _KWOTA;
    private String _WALUTA;
    private double _WARTOSC;
    private String _VAT;
    private double _WARTOSC_BR;
    private String _RODZAJ;
    private String _KOLOR_CZCIONKI;
    private String _KOLOR;

    public String DATA
    {
      get { return _DATA; }
      set { _DATA = value; }
    }
    public String OPIS
    {
      get { return _OPIS; }
      set { _OPIS = value; }
    }
    public String OSOBA_WPR
    {
      get { return _OSOBA_WPR; }
      set { _OSOBA_WPR = value; }
    }
    public double KWOTA
    {
      get { return _KWOTA; }
      set { _KWOTA = value; }
    }
    public String WALUTA
    {
      get { return _WALUTA; }
      set { _WALUTA = value; }
    }
    public double WARTOSC
    {
      get { return _WARTOSC; }
      set { _WARTOSC = value; }
    }
    public String VAT
    {
      get { return _VAT; }
      set { _VAT = value; }
    }
    public double WARTOSC_BR
    {
      get { return _WARTOSC_BR; }
      set { _WARTOSC_BR = value; }
    }
    public String RODZAJ
    {
      get { return _RODZAJ; }
      set { _RODZAJ = value; }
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

    /// <summary>
    /// Starts at 0 and FAKTUROWAC at false until set.
    /// </summary>
    public int ID_KPIR { get; set; }
    public Boolean FAKTUROWAC { get; set; }
    public String UWAGI { get; set; }
  }
}
