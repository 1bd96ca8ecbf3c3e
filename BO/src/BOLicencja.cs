/*
 * Holds licence data passed in once through the constructor and exposes it read-only, apart from
 * the settable DataLicencjiKp. The constructor maps the programType string onto TKluczProgramType.
 * TabelaDanych then packs the stored values into a fresh single-row DataTable, formatting both
 * dates with BOKonfiguracja.MaskaDaty.
 */
using System;
using System.Data;

namespace BO
{
  public class BOLicencja
  {
    /// <summary>
    /// kptSilver is the enum default (0), and so it is also what an unmatched program type leaves
    /// in _typKlucza.
    /// </summary>
    public enum TKluczProgramType { kptSilver, kptGold, kptPlatinum, kptCorporate, DMS, DMSpro }    

    /// <summary>
    /// The only field with a public setter, so the LIC_DATE column reflects any later change to it.
    /// </summary>
    private DateTime _dataLicencjiKp;

    public DateTime DataLicencjiKp
    {
      get { return _dataLicencjiKp; }
      set { _dataLicencjiKp = value; }
    }
    /// <summary>
    /// Has no property; it is read only when TabelaDanych fills SUP_DATE.
    /// </summary>
    private DateTime _dataWsparcia;
    private string _userName;

    private TKluczProgramType _typKlucza;
    public TKluczProgramType TypKlucza
    {
      get { return _typKlucza; }
    }
    private int _usersCount;
    private string _licType;
    private string _name;
    private string _nip;
    private string _dateTmp;
    private string _programType;
    /// <summary>
    /// Has no property either and leaves the object only through the PASSWORD column.
    /// </summary>
    private string _password;
    /// <summary>
    /// Every argument is stored as given with no validation; only programType is interpreted.
    /// </summary>
    public BOLicencja(DateTime dataLicencjiKp, DateTime dataWsparcia, string userName, string password, int usersCount,
      string licType, string name, string nip, string dateTmp, string programType, bool www, int usersCountWWW, int usersCountWeb, string wersja, string miesiacRok,
      int daysBetween, int subscriptionMessage, int supportDaysBetween)
    {
      _dataLicencjiKp = dataLicencjiKp;
      _dataWsparcia = dataWsparcia;
      _userName = userName;
      _usersCount = usersCount;
      _licType = licType;
      _name = name;
      _nip = nip;
      _dateTmp = dateTmp;
      _programType = programType;
      _password = password;
      _www = www;
      _usersCountWWW = usersCountWWW;
      _wersja = wersja;
      _miesiacRok = miesiacRok;
      _usersCountWeb = usersCountWeb;
      _daysBetween = daysBetween;
      _supportDaysBetween = supportDaysBetween;
      _subscriptionMessage = subscriptionMessage;
      // Matching is exact and case-sensitive: "gold" or "Gold " hits no case and leaves _typKlucza
      // at kptSilver, while ProgramType still returns the raw string.
      switch (_programType)
      {
        case "Silver":
          _typKlucza = TKluczProgramType.kptSilver;
          break;
        case "Platinum":
          _typKlucza = TKluczProgramType.kptPlatinum;
          break;
        case "Corporate":
          _typKlucza = TKluczProgramType.kptCorporate;
          break;
        case "Gold":
          _typKlucza = TKluczProgramType.kptGold;
          break;
        case "DMS":
          _typKlucza = TKluczProgramType.DMS;
          break;
        case "DMSpro":
          _typKlucza = TKluczProgramType.DMSpro;
          break;
      }
    }
    public string UserName
    {
      get { return _userName; }
    }
    public int UsersCount
    {
      get { return _usersCount; }
    }

    public int UsersCountWWW
    {
      get { return _usersCountWWW; }
    }

    public int UsersCountWeb
    {
      get { return _usersCountWeb; }
    }

    public string LicType
    {
      get { return _licType; }
    }
    public string Name
    {
      get { return _name; }
    }
    public string Nip
    {
      get { return _nip; }
    }
    public string DateTmp
    {
      get { return _dateTmp; }
    }
    public string ProgramType
    {
      get { return _programType; }
    }
    private bool _www;
    public bool WWW
    {
      get { return _www; }
    }
    /// <summary>
    /// Some constructor arguments land in fields declared here; www and usersCountWWW have
    /// properties but are never written to TabelaDanych, while wersja and miesiacRok appear only in
    /// it.
    /// </summary>
    private int _usersCountWWW;
    private string _wersja;
    private string _miesiacRok;
    private int _usersCountWeb;
    private int _daysBetween;
    private int _supportDaysBetween;
    public int DaysBetween
    {
      get { return _daysBetween; }
    }

    public int SupportDaysBetween
    {
      get { return _supportDaysBetween; }
    }
    private int _subscriptionMessage;
    public int SubscriptionMessage
    {
      get { return _subscriptionMessage; }
    }

    /// <summary>
    /// Builds a new table on every read, so a caller changing one returned table affects neither
    /// the object nor later reads.
    /// </summary>
    public DataTable TabelaDanych
    {
      get
      {
        // The column order differs from the order in which cells are filled; cells are set by
        // name, so the order matters only to consumers that read by position.
        DataTable table = new DataTable() { Columns = { { "USER_NAME", typeof(string) }, 
                                                        { "PASSWORD", typeof(string) }, 
                                                        { "DB_VERSION", typeof(string) },                                                       
                                                        { "USERS_COUNT", typeof(int) }, 
                                                        { "LIC_TYPE", typeof(string) }, 
                                                        { "NAME", typeof(string) }, 
                                                        { "NIP", typeof(string) }, 
                                                        { "DATE_TMP", typeof(string) }, 
                                                        { "PROGRAM_TYPE", typeof(string) }, 
                                                        { "MIESIAC_ROK", typeof(string) }, 
                                                        { "DAYS_BETWEEN", typeof(int) }, 
                                                        { "SUBSCRIPTION_MESSAGE", typeof(int) },
                                                        { "LIC_DATE", typeof(string) },
                                                        { "SUP_DATE", typeof(string) },
                                                        { "SUPPORT_DAYS_BETWEEN", typeof(int) }
                                        }
        };
        
        DataRow row = table.NewRow();
        row.BeginEdit();
        row["USER_NAME"] = _userName;
        row["PASSWORD"] = _password;
        // USERS_COUNT is filled from the usersCountWeb argument, not from UsersCount.
        row["USERS_COUNT"] = _usersCountWeb; 
        row["LIC_TYPE"] = _licType;
        row["NAME"] = _name;
        row["NIP"] = _nip; 
        row["DATE_TMP"] = _dateTmp; 
        row["PROGRAM_TYPE"] = _programType; 
        row["DB_VERSION"] = _wersja; 
        row["MIESIAC_ROK"] = _miesiacRok; 
        row["DAYS_BETWEEN"] = _daysBetween;
        row["SUBSCRIPTION_MESSAGE"] = _subscriptionMessage;
        // Dates become strings under the yyyy-MM-dd mask, so only the day is kept and the time of
        // day is dropped.
        row["LIC_DATE"] = _dataLicencjiKp.ToString(BOKonfiguracja.MaskaDaty());
        row["SUP_DATE"] = _dataWsparcia.ToString(BOKonfiguracja.MaskaDaty());
        row["SUPPORT_DAYS_BETWEEN"] = _supportDaysBetween; 
        row.EndEdit();
        table.Rows.Add(row);
        // AcceptChanges marks the added row Unchanged, so the table reports no pending changes to
        // whoever receives it.
        table.AcceptChanges();
        table.TableName = "Common.GetDaneLicencyjne";
        return table;
      }
    }
  }
}
