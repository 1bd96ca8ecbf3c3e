/*
 * On insert, sets ID_FIRMY to the constructor's value and ID to the next
 * GEN_FIRMY_ODBIORCY_GIODO_ID value, overwriting any values the caller sent. On update pola is
 * left untouched, and validation accepts everything.
 */
using System.Collections.Generic;
using System.Linq;
using BO;
using DAL;

namespace WSModule.InsertModifiers
{
  public class ModyfikatorInsertaOdbiorcyGiodoFirmy :IInsertModifier {
    int _idFirmy;

    public ModyfikatorInsertaOdbiorcyGiodoFirmy(int idFirmy)
    {
      _idFirmy = idFirmy;
    }

    public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      return new Dictionary<string,bool>();
    }

    public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      if (czyInsert) {
        pola["ID_FIRMY"] = _idFirmy.ToString();

        //pobranie id odbiorcy
        cp.CommandText = "select GEN_ID(GEN_FIRMY_ODBIORCY_GIODO_ID, 1) as ID from RDB$DATABASE";
        System.Data.Common.DbDataReader reader = cp.ExecuteReader();
        if (reader.Read()) {
          pola["ID"] = reader.GetInt32(0).ToString();
          reader.Close();
        }
        else {
          // Thrown when the generator query returns no row.
          throw new BOException("00007");
        }
      }
      
      return new Dictionary<string, string>();
    }

    public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
    {
    }
  }
}
