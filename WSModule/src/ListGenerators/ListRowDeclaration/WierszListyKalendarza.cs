/*
 * Holds one calendar list row as plain get/set properties with no logic. A new row has null
 * strings and false flags until a list generator fills it. Dates are kept as strings, so their
 * format is whatever the code filling the row writes.
 */
using System;

namespace WSModule.ListGenerators.ListRowDeclaration
{
  public class WierszListyKalendarza : IListRow
  {
    private String _DATA_OD;
    private String _DATA_DO;
    private String _DATA_WYKONANIA;
    private String _OS_WYKONUJACA;
    private String _OPIS;
    private String _UWAGI;
    /// <summary>
    /// Defaults to false when the source does not set it.
    /// </summary>
    private Boolean _JEST_CYKL;
    private String _KATEGORIA;
    private String _KOLOR_CZCIONKI;
    private String _KOLOR;
    private String _DATA_OD_US;
    private String _DATA_DO_US;
    /// <summary>
    /// Defaults to false, as JEST_CYKL does.
    /// </summary>
    private Boolean _CALODZIENNY;

    public String DATA_OD
    {
      get { return _DATA_OD; }
      set { _DATA_OD = value; }
    }
    public String DATA_DO
    {
      get { return _DATA_DO; }
      set { _DATA_DO = value; }
    }
    public String DATA_WYKONANIA
    {
      get { return _DATA_WYKONANIA; }
      set { _DATA_WYKONANIA = value; }
    }
    public String OS_WYKONUJACA
    {
      get { return _OS_WYKONUJACA; }
      set { _OS_WYKONUJACA = value; }
    }
    public String OPIS
    {
      get { return _OPIS; }
      set { _OPIS = value; }
    }
    public String UWAGI
    {
      get { return _UWAGI; }
      set { _UWAGI = value; }
    }
    public Boolean JEST_CYKL
    {
      get { return _JEST_CYKL; }
      set { _JEST_CYKL = value; }
    }
    public String KATEGORIA
    {
      get { return _KATEGORIA; }
      set { _KATEGORIA = value; }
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
    public String DATA_OD_US
    {
      get { return _DATA_OD_US; }
      set { _DATA_OD_US = value; }
    }
    public String DATA_DO_US
    {
      get { return _DATA_DO_US; }
      set { _DATA_DO_US = value; }
    }
    public Boolean CALODZIENNY
    {
      get { return _CALODZIENNY; }
      set { _CALODZIENNY = value; }
    }
  }
}
