/*
 * Prepares the field map of a document record for insert or update by changing pola in place; the
 * returned dictionaries stay empty. waliduj requires ID_SPRAWY and NAZWA and defaults LOKALIZACJA
 * and KWOTA_WIND. On insert, modyfikuj takes an ID from GEN_DOKUMENTY and stamps the entering user
 * and date. It then handles the file by TYP: -1 has the KPCom.KPDms COM object build a file from
 * SZABLON and copies it to _tmpPath, while 0 and 4 complete the name and check the location.
 * sprawdzLokalizacjeINazwePliku maps an alias prefix in LOKALIZACJA onto a configured directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using System.Data.Common;
using BO;
using NLog;
using System.Data;
using System.IO;
using System.Data.SqlTypes;
using System.Reflection;

namespace WSModule.InsertModifiers
{
  public class ModyfikatorDokumentu : IInsertModifier
  {
    /// <summary>
    /// Supplies the login and password passed to the COM template call.
    /// </summary>
    private BOUser _user;
    private string _connectionString;
    /// <summary>
    /// The generated file is copied to this path, and any file already there is deleted first.
    /// </summary>
    private string _tmpPath;
    private string _rozszerzenieKopiowanegoDokuemntu; 

    public ModyfikatorDokumentu(string connectionString, BOUser user, string tmpPath, string rozszerzenieKopiowanegoDokuemntu)
    {
      _user = user;
      _connectionString = connectionString;
      _tmpPath = tmpPath;
      _rozszerzenieKopiowanegoDokuemntu = rozszerzenieKopiowanegoDokuemntu;
    }
    #region IDokumentyRecordModifier Members

    /// <summary>
    /// Each configured entry has the form alias=directory, and the first entry whose
    /// separator-wrapped alias begins LOKALIZACJA is used. For example, with separator "\" and
    /// entry "dok=D:\Docs\", "\dok\a\" drops its first 3+2 characters to "a\" and becomes
    /// "D:\Docs\a\". The +2 assumes a one-character separator.
    /// </summary>
    private void sprawdzLokalizacjeINazwePliku(Dictionary<string, string> pola)
    {
      string[] katalogiDokumentow = BOKonfiguracja.KatalogiDokumentow();

      bool foundFlag = false;

      //Sprawdza czy dokument meczy się z którymś z parametrów ścieżek ukrytych w konfigu
      foreach (string p in katalogiDokumentow)
      {
        string[] ustawienie = p.Split('=');
        if (pola["LOKALIZACJA"].StartsWith(BOKonfiguracja.PathSeparator() + ustawienie[0] + BOKonfiguracja.PathSeparator()))
        {
          pola["LOKALIZACJA"] = pola["LOKALIZACJA"].Substring(ustawienie[0].Length + 2).Insert(0, ustawienie[1]);
          //plik musi zostać w folderze z konfigu
          if (!Path.GetFullPath(pola["LOKALIZACJA"] + pola["NAZWA"]).StartsWith(Path.GetFullPath(ustawienie[1])))
          {
            throw new BOException("50020");
          }
                            //Sprawdza czy na docelowej lokalizacji istnieje już plik o takiej nazwie
          if (System.IO.File.Exists(pola["LOKALIZACJA"] + pola["NAZWA"]))
          {
            throw new BOException("50019");
          }

          // The checks above run against the configured path, and only the result of
          // ZamienNaSciezkeMapowanegoDysku is stored.
          pola["LOKALIZACJA"] = WSDokumenty.ZamienNaSciezkeMapowanegoDysku(pola["LOKALIZACJA"]);
          foundFlag = true;
          break;
        }
      }
      //Sprawdza czy flaga została ustawiona jeśli nie to znaczy że nie udało się znaleźć żadnego wpisu w konfigu
      if (!foundFlag)
      {
        throw new BOException("50020");
      }
    }

    /// <summary>
    /// Uses ContainsKey before reading, so absent keys fail or get defaults instead of throwing
    /// KeyNotFoundException. It also writes the LOKALIZACJA and KWOTA_WIND defaults into pola.
    /// </summary>
    public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      Dictionary<string,bool> result = new Dictionary<string,bool>(); 

      //nr sprawy jest wymagany
      if (!pola.ContainsKey("ID_SPRAWY") || String.IsNullOrEmpty(pola["ID_SPRAWY"]))
      {
        throw new BOException("50014");
      }
      
      if (!pola.ContainsKey("LOKALIZACJA") || String.IsNullOrEmpty(pola["LOKALIZACJA"]))
      {
        pola["LOKALIZACJA"] = "";
      }

      //weryfikuje czy ustawiona jest nazwa dokumentu
      if (!pola.ContainsKey("NAZWA") || String.IsNullOrEmpty(pola["NAZWA"]))
      {
        throw new BOException("50017");
      }

      //ustawienie domyślnej kwoty wind
      if (!pola.ContainsKey("KWOTA_WIND") || String.IsNullOrEmpty(pola["KWOTA_WIND"]))
      {
        pola["KWOTA_WIND"] = "0";
      }
      
      return result;
    }

    public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();

      //wstawienie nowego identyfikatora dla dokumentu
      if (czyInsert)
      {
        cp.CommandText = "select GEN_ID(GEN_DOKUMENTY, 1) as ID from RDB$DATABASE";
        DbDataReader reader = cp.ExecuteReader();
        if (reader.Read())
        {
          pola["ID"] = reader.GetInt32(0).ToString();
          reader.Close();
        }
        else
        {
          throw new BOException("50044");
        }

        // A generator result of 0 is refused.
        if (pola["ID"] == "0")
        {
          throw new BOException("50045");
        }
      }

      //wstawienie osoby i daty wprowadzenia
      if (czyInsert)
      {
        cp.CommandText = "select current_user as ID from RDB$DATABASE";
        DbDataReader reader = cp.ExecuteReader();
        if (reader.Read())
        {
          pola["OS_WPROWADZAJACA"] = reader.GetString(0);
          reader.Close();
        }
        else
        {
          throw new BOException("50046");
        }

        WSCommon c = new WSCommon();
        pola["DATA_WPROWADZENIA"] = c.GetData(cp.Connection.ConnectionString, true);
      }   

      //ulokowanie pliku uprzednio skopiowanego pod temp path dla inserta
      if (czyInsert)
      {
        // On insert, pola must hold TYP; types other than 0, 4 and -1 get an empty LOKALIZACJA.
        if (pola["TYP"].Equals("0") || pola["TYP"].Equals("4") || pola["TYP"].Equals("-1"))
        {
          if (pola["TYP"].Equals("-1"))
          {
            // The location is checked before the COM call, so a bad location fails before any file
            // is created.
            sprawdzLokalizacjeINazwePliku(pola);
            String inputFilePath = "";

            Object[] pars = new Object[5];
            pars[0] = _user.Login;
            pars[1] = _user.Haslo;
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            csb.ConnectionString = _connectionString;
            // Joins the data source and initial catalog as "server:catalog", for example "srv:db".
            pars[2] = (string)csb["data source"] + ":" + (string)csb["initial catalog"];
            pars[3] = pola["SZABLON"];
            pars[4] = pola["ID"];

            // Prepare the modifiers (true indicates pass by reference):
            ParameterModifier byRefModifier = new ParameterModifier(5);
            // Marks the fifth argument, the ID, to be passed by reference in the late-bound call.
            byRefModifier[4] = true;
            ParameterModifier[] modifiers = { byRefModifier };
            try
            {
              // With throwOnError false, an unregistered ProgID gives null, and CreateInstance
              // then throws; the outer catch wraps that as 50048.
              Type comMainType = Type.GetTypeFromProgID("KPCom.KPDms", false);
              object comMain = Activator.CreateInstance(comMainType);
              inputFilePath = (String)comMainType.InvokeMember("SzablonKP",
                    BindingFlags.GetProperty, null, comMain, pars, modifiers, null, null);
              FileInfo fi = new FileInfo(inputFilePath);
              try
              {
                // File.Copy without overwrite throws if the target exists, so the old temp file is
                // removed first.
                if (File.Exists(_tmpPath))
                  File.Delete(_tmpPath);
                // Contains checks for a dot anywhere: "umowa" with a ".docx" file becomes
                // "umowa.docx", but "a.b" is left as is.
                if (!pola["NAZWA"].Contains("."))
                  pola["NAZWA"] += fi.Extension;
                File.Copy(inputFilePath, _tmpPath);
              }
              catch (Exception ex)
              {
                throw new BOException("50018", ex);
              }
            }
            catch (BOException)
            {
              throw;
            }
            catch (Exception ex)
            {
              throw new BOException("50048", ex);
            }
            pola["TYP"] = "0";
          }
          else
          {
            //dodanie rozszerzenia kopiowanego dokumentu, jeśli nazwa go nie ma
            if (!pola["NAZWA"].Contains("."))
              pola["NAZWA"] += _rozszerzenieKopiowanegoDokuemntu;
            // The extension is added before the check, so the existence test uses the final name.
            sprawdzLokalizacjeINazwePliku(pola);  

          }
        }
        else
        {
          pola["LOKALIZACJA"] = "";
        }
      }
      else
      {        
          // On update, pola carries no LOKALIZACJA at all.
          pola.Remove("LOKALIZACJA");
      }

      //Usunięcie wartości szablon nie będącej częscią bazy ale wymaganej przy załadowywaniu pliku argumentu wird z kpcom
      if (pola.ContainsKey("SZABLON"))
      {
        // Removed on every path, after the COM call has used it.
        pola.Remove("SZABLON");
      }

      return result;
    }

    public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
    {
      // Adds the key only when it is absent; an existing value is kept, even an empty one.
      if (!pola.ContainsKey("PRZENIESIONY"))
      {
        pola.Add("PRZENIESIONY", "0");
      }
    }
    #endregion
  }
}
