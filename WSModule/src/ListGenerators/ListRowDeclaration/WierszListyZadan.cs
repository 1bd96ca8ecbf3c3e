/*
 * Holds one task list row as get/set properties, with one derived flag. POGRUBIONY is not stored:
 * it is computed from PRIORYTET on every read.
 */
using System;

namespace WSModule.ListGenerators.ListRowDeclaration
{
  public class WierszListyZadan : IListRow
  {
    private String _DATA_OD;
    private String _DATA_DO;
    private String _DATA_WYKONANIA;
    private String _OS_WYKONUJACA;
    private String _OPIS;
    private String _KATEGORIA;
    private String _KOLOR_CZCIONKI;
    private String _KOLOR;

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
    /// <summary>
    /// A double that starts at 0.
    /// </summary>
    public double CZAS { get; set; }
    public String OPIS
    {
      get { return _OPIS; }
      set { _OPIS = value; }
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
    public String OS_ZLECAJACA { get; set; }
    public String OS_WPROWADZAJACA { get; set; }
    public int PRIORYTET { get; set; }
    public int STATUS { get; set; }

    /// <summary>
    /// Read-only: it is true only when PRIORYTET is 2, so PRIORYTET 1 or 3 gives false, and it
    /// changes whenever PRIORYTET does.
    /// </summary>
    public Boolean POGRUBIONY
    {
      get { return this.PRIORYTET == 2; }
    }
  }
}
