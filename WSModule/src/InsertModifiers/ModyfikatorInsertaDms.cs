using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using System.Data.Common;
using BO;
using NLog;

namespace WSModule.InsertModifiers
{
  public class ModyfikatorInsertaDms : IInsertModifier
  {
    #region IImportDodawanieInsertaDmsRecordModifier Members

    public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      return new Dictionary<string,bool>();
    }

    /// <summary>
    /// On insert one round trip yields the new ID from GEN_DOKUMENTY plus the server's time and
    /// user. The returned dictionary is always empty; all changes are made in pola.
    /// </summary>
    public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();

      //wstawienie nowego identyfikatora dokumentu jeśli nie ma go w imporcie
      if (czyInsert)
      {
        cp.CommandText = "select GEN_ID(GEN_DOKUMENTY, 1), CURRENT_TIMESTAMP, CURRENT_USER from RDB$DATABASE";
        DbDataReader reader = cp.ExecuteReader();
        reader.Read();
        // The indexer overwrites any ID already in pola. The Add calls below throw if their keys
        // are already present, so the import must not supply them.
        pola["ID"] = reader.GetInt32(0).ToString();

        //wstawienie daty wprowadzenia
        pola.Add("DATA_WPROWADZENIA", reader.GetDateTime(1).ToString(BOKonfiguracja.MaskaDatyICzasu()));

        //wstawienie osoby wprowadzającej
        pola.Add("OS_WPROWADZAJACA", reader.GetString(2));
        reader.Close();

        //wstawienie pustej lokalizacji, nie może tutaj być nulla ze względu na sql
        pola.Add("LOKALIZACJA", " ");

        pola.Add("KWOTA_WIND", "0");

      }

      if (!czyInsert)
      {
        //nie można w updejcie zmienić nazwy oraz typu dokumentu (typ bez sensu bo zmiana LDM -> 1 nie będzie miała wpływu)
        pola.Remove("NAZWA");
        pola.Remove("TYP");
      }
      return result;
    }

    public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
    {
  
    }
    #endregion
  }
}
