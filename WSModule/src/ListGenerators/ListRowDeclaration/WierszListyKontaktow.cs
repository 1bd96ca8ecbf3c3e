/*
 * Holds one contact list row as get/set properties, some backed by explicit fields and the rest
 * auto-implemented, with no logic. Strings start as null, KOLOR as 0 and both flags as false until
 * set.
 */
using System;

namespace WSModule.ListGenerators.ListRowDeclaration
{
  public class WierszListyKontaktow : IListRow
  {
    private String _NAZWA_PELNA;
    private String _NIP;
    private String _KOD;
    private String _ULICA;
    private String _MIASTO;
    private String _RODZAJ_DZIALALNOSCI;
    private String _KATEGORIA;
    private String _OS_WPROWADZAJACA;
    private String _COMPANYMAINTELEPHONENUMBER;
    private String _BUSINESSFAXNUMBER;
    private String _EMAIL;
    private String _WWW;
    /// <summary>
    /// Unlike KOLOR in the document's other row types, which is a string, this one is an int, so an
    /// unset row reads as 0.
    /// </summary>
    private int _KOLOR;
    /// <summary>
    /// Defaults to false.
    /// </summary>
    private Boolean _DZWONEK;

    public String NAZWA_PELNA
    {
      get { return _NAZWA_PELNA; }
      set { _NAZWA_PELNA = value; }
    }
    public String NIP
    {
      get { return _NIP; }
      set { _NIP = value; }
    }
    public String KOD
    {
      get { return _KOD; }
      set { _KOD = value; }
    }
    public String ULICA
    {
      get { return _ULICA; }
      set { _ULICA = value; }
    }
    public String MIASTO
    {
      get { return _MIASTO; }
      set { _MIASTO = value; }
    }
    public String RODZAJ_DZIALALNOSCI
    {
      get { return _RODZAJ_DZIALALNOSCI; }
      set { _RODZAJ_DZIALALNOSCI = value; }
    }
    public String KATEGORIA
    {
      get { return _KATEGORIA; }
      set { _KATEGORIA = value; }
    }
    public String OS_WPROWADZAJACA
    {
      get { return _OS_WPROWADZAJACA; }
      set { _OS_WPROWADZAJACA = value; }
    }
    public String COMPANYMAINTELEPHONENUMBER
    {
      get { return _COMPANYMAINTELEPHONENUMBER; }
      set { _COMPANYMAINTELEPHONENUMBER = value; }
    }
    public String BUSINESSFAXNUMBER
    {
      get { return _BUSINESSFAXNUMBER; }
      set { _BUSINESSFAXNUMBER = value; }
    }
    public String EMAIL
    {
      get { return _EMAIL; }
      set { _EMAIL = value; }
    }
    public String WWW
    {
      get { return _WWW; }
      set { _WWW = value; }
    }
    public int KOLOR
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
    /// Auto-implemented, with the same defaults as the field-backed properties.
    /// </summary>
    public Boolean EURO { get; set; }
    public String OS_WPISUJACA { get; set; }
    public String DATA_WPROWADZENIA { get; set; }
    public String ZRODLO_DANYCH { get; set; }
    public String WARTOSC_UNIWERSALNA { get; set; }
  }
}
