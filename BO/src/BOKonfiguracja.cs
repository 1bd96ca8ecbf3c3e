/*
 * Supplies program-wide settings: date and time format strings, folders read from appSettings,
 * parts of a connection string and two settable ids. SetUp stores the application path, and until
 * it runs TempDirectory falls back to the system temp folder. Each entry read from the fileRoots
 * and mappedDiskDictionary settings gets a trailing separator, so callers can append file names
 * directly. KatalogBazySadow builds on SciezkaDoBazy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Configuration;
using System.Data.Common;

namespace BO
{
  /// <summary>
  /// Metody statyczne udostępniające wartości z konfiguracji.
  /// </summary>
  public static class BOKonfiguracja
  {
    /// <summary>
    /// Stays null until SetUp runs; TempDirectory checks it to choose between the system temp
    /// folder and a temp folder under this path.
    /// </summary>
    private static string _appPath;
    public static bool IsInitialized
    {
      get;
      private set;
    }
    public static string Nieprzypisany()
    {
      return "!@nieprzypisany@!";
    }
    /// <summary>
    /// Zwraca katalog temp w lokalizacji programu.
    /// </summary>
    public static string TempDirectory()
    {
      
      // Without SetUp the system temp path is returned as is and no folder is created.
      if (_appPath == null)
        return Path.GetTempPath();
      var result = Path.Combine(_appPath, "temp");
      if (!Directory.Exists(result))
        Directory.CreateDirectory(result);
      // A backslash is appended here whatever PathSeparator returns, so this branch always ends in
      // a backslash.
      return result + @"\";
    }
   /// <summary>
    ///  Tablica Katalogow dokumentow 
    /// </summary>
    public static string[] KatalogiDokumentow()
    {
      if (ConfigurationManager.AppSettings["fileRoots"] == null)
        return new string[0];
      // Entries are split on semicolons; an empty entry, such as one after a trailing semicolon,
      // becomes just the separator.
      var result = ConfigurationManager.AppSettings["fileRoots"].Split(';');
      for (var i = 0; i < result.Length;i++)
      {
        // Entries already ending in the platform separator or a forward slash are kept, so on
        // Windows "C:\docs;D:\arch/" gives "C:\docs\" and "D:\arch/".
        if (!result[i].EndsWith(PathSeparator()) && !result[i].EndsWith("/"))
          result[i] = result[i] + PathSeparator();
      }
      return result;
    }
    public static Dictionary<string,string> SciezkiSiecioweMapowanychDyskow()
    {
      if (ConfigurationManager.AppSettings["mappedDiskDictionary"] == null)
        return new Dictionary<string, string>();
      // Each entry must be a key=value pair; entries with no '=' or more than one are dropped, and
      // both sides get a trailing separator, so on Windows "Z:=\\srv\dane" maps "Z:\" to
      // "\\srv\dane\". A repeated key makes ToDictionary throw.
      return ConfigurationManager.AppSettings["mappedDiskDictionary"].Split(';')
        .Select(s => s.Split('=')).Where(w => w.Length == 2).ToDictionary
        (k => k[0].EndsWith(PathSeparator()) ? k[0] : k[0] + PathSeparator(),
         v => v[1].EndsWith(PathSeparator()) ? v[1] : v[1] + PathSeparator());
    }
    /// <summary>
    /// Format czasu: 'yyyy-MM-dd'
    /// </summary>
    public static string MaskaDaty()
    {
      return "yyyy-MM-dd";
    }
    /// <summary>
    /// Format czasu: 'HH:mm:ss'
    /// </summary>
    public static string MaskaCzasu()
    {
      return "HH:mm:ss";
    }
    /// <summary>
    /// Format czasu: yyyy-MM-dd HH:mm:ss
    /// </summary>
    public static string MaskaDatyICzasu()
    {
      return "yyyy-MM-dd HH:mm:ss";
    }
    /// <summary>
    /// Format czasu: yyyy-MM-dd HH:mm
    /// </summary>
    public static string MaskaDatyICzasuBezSek()
    {
      return "yyyy-MM-dd HH:mm";
    }

    public static string KatalogBazySadow(string connectionString)
    {
      string result = SciezkaDoBazy(connectionString); 
      int i = result.Length-1;
      char znak = i >= 0 ? result[i] : '\\';
      // Removes characters from the end until a backslash or forward slash is last, so
      // "C:\bazy\kp.fdb" becomes "C:\bazy\"; a value with no slash ends up empty, and an empty
      // value skips the loop.
      while (i >= 0 && znak != '\\' && znak!='/')
      {
        result = result.Remove(i, 1);
        i--;
        if (i >= 0)
          znak = result[i];
      }
      return result;
    }

    /// <summary>
    /// Parses the connection string with DbConnectionStringBuilder and returns its initial catalog
    /// entry, which KatalogBazySadow treats as a file path.
    /// </summary>
    public static string SciezkaDoBazy(string connectionString)
    {
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
      builder.ConnectionString = connectionString;
      return (string)builder["initial catalog"];      
    }
	
    /// <summary>
    /// Zwraca adres serwera z connection stringa 
    /// </summary>
    public static string AdresSerweraBazy(string connectionString)
    {
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
      builder.ConnectionString = connectionString;
      return (string)builder["data source"];     
    }
    /// <summary>
    /// Zwraca wartość zmiennej systemowej 'separator katalogów'
    /// </summary>
    public static string PathSeparator()
    {
      return Path.DirectorySeparatorChar.ToString();
    }
	
    /// <summary>
    /// Plain static holders for two ids, each 0 until some caller assigns it; nothing in this class
    /// sets them.
    /// </summary>
    private static int idNieprzypisanejFirmy;
    public static int IdNieprzypisanejFirmy
    {
      get
      {
        return idNieprzypisanejFirmy;
      }
      set
      {
        idNieprzypisanejFirmy = value;
      }
    }
    private static int idNieprzypisanejSprawy;
    public static int IdNieprzypisanejSprawy
    {
      get
      {
        return idNieprzypisanejSprawy;
      }
      set
      {
        idNieprzypisanejSprawy = value;
      }
    }

    /// <summary>
    /// Inicjuje obiekt w przypadku gdy restart website'u powoduje błędy przy pierwszym ładowaniu bo dll się nie aktualizuje
    /// </summary>
    public static void SetUp(string appPath)
    {
      _appPath = appPath;
      IsInitialized = true;
    }
  }
}
