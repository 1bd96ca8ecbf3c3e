/*
 * Validates and rewrites the field map of a czynnosci record in place, and every returned
 * dictionary stays empty. waliduj throws a BOException at the first missing or refused field.
 * modyfikuj then does several things in order. On insert it stamps the entry date, the current
 * database user and a new ID from GEN_CZYNNOSCI. It fills the CZAS_FAK and OSOBA_FAK defaults and
 * routes P_ID_ODBIORCY by PODMIOT. It resolves ID_POLA from the category and normalises POLA_DANE
 * and DANE_ODBIORCY. Each query reuses the one ConnectionProvider by setting CommandText before
 * executing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DAL;
using System.Data.Common;
using BO;

namespace WSModule.InsertModifiers
{
  public class ModyfikatorCzynnosci : IInsertModifier
  {
    int _idNieprzypisanejFirmy;
    /// <summary>
    /// waliduj refuses any ID_SPRAWY whose text equals this number's decimal string.
    /// </summary>
    int _idNieprzypisanejSprawy;

    public ModyfikatorCzynnosci(int idNieprzypisanejFirmy, int idNieprzypisanejSprawy)
    {
      _idNieprzypisanejFirmy = idNieprzypisanejFirmy;
      _idNieprzypisanejSprawy = idNieprzypisanejSprawy;
    }

    /// <summary>
    /// Checks stop at the first failure by throwing, and cp and czyInsert are not read. ID_SPRAWY,
    /// DATA_WYKONANIA, ID and OS_WYKONUJACA must be present as keys, because the indexer throws
    /// KeyNotFoundException before any emptiness check runs.
    /// </summary>
    public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      Dictionary<string, bool> result = new Dictionary<string, bool>();

      // This is a plain string comparison: with the value 7, "7" is refused but "07" passes.
      if (pola["ID_SPRAWY"].Equals(_idNieprzypisanejSprawy.ToString()))
      {
        throw new BOException("20014");
      }

      if (String.IsNullOrEmpty(pola["DATA_WYKONANIA"]))
      {
        throw new BOException("20001");
      }

      if (String.IsNullOrEmpty(pola["ID_SPRAWY"]))
      {
        throw new BOException("20002");
      }

      if (String.IsNullOrEmpty(pola["ID"]))
      {
        throw new BOException("20003");
      }

      // KATEGORIA may be absent, but if it is sent it must not be empty.
      if (pola.ContainsKey("KATEGORIA"))
      {
        if (String.IsNullOrEmpty(pola["KATEGORIA"]))
        {
          throw new BOException("20004");
        }
      }

      if (String.IsNullOrEmpty(pola["OS_WYKONUJACA"]))
      {
        throw new BOException("20005");
      }

      return result;
    }

    public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();

      if (czyInsert)
      {
        DateTime teraz = cp.AktulanyCzas(false);
        pola["DATA_WPROWADZENIA"] = teraz.ToString("yyyy-MM-dd");
      }

      DbDataReader reader;

      // A missing or empty CZAS_FAK takes the value of CZAS, and OSOBA_FAK likewise takes
      // OS_WYKONUJACA; a value the caller already gave is kept.
      if (!pola.ContainsKey("CZAS_FAK"))
      {
        pola.Add("CZAS_FAK", pola["CZAS"]);
      }

      if (!pola.ContainsKey("OSOBA_FAK"))
      {
        pola.Add("OSOBA_FAK", pola["OS_WYKONUJACA"]);
      }

      if (String.IsNullOrEmpty(pola["CZAS_FAK"]))
      {
        pola["CZAS_FAK"] = pola["CZAS"];
      }

      if (String.IsNullOrEmpty(pola["OSOBA_FAK"]))
      {
        pola["OSOBA_FAK"] = pola["OS_WYKONUJACA"];
      }

      //dla inserta, pobranie nazwy usera wprowadzającego czynność
      if (czyInsert)
      {
        //pobranie osoby wpisującej
        cp.CommandText = "select current_user as ID from RDB$DATABASE";
        reader = cp.ExecuteReader();
        if (reader.Read())
        {
          pola["OS_WPISUJACA"] = reader.GetString(0);
          reader.Close();
        }
        else
        {
          throw new BOException("20008");
        }
      }

      //dla inserta, pobrać nowy indetyfikator do czynności
      if (czyInsert)
      {
        // The new generator value replaces any ID the caller sent, so on insert the category
        // lookup below queries this new ID.
        cp.CommandText = "select GEN_ID(GEN_CZYNNOSCI, 1) as ID from RDB$DATABASE";
        reader = cp.ExecuteReader();
        if (reader.Read())
        {
          pola["ID"] = reader.GetInt32(0).ToString();
          reader.Close();
        }
        else
        {
          throw new BOException("20009");
        }
      }

      // PODMIOT "2" puts P_ID_ODBIORCY into ID_SAD, "1" puts it into ID_ODBIORCY, and any other
      // value sets both to null. Add throws if either key is already in pola.
      if (pola["PODMIOT"].Equals("2"))
      {
        pola.Add("ID_SAD", pola["P_ID_ODBIORCY"]);
        pola.Add("ID_ODBIORCY", null);
      }
      else if (pola["PODMIOT"].Equals("1"))
      {
        pola.Add("ID_SAD", null);
        pola.Add("ID_ODBIORCY", pola["P_ID_ODBIORCY"]);
      }
      else
      {
        pola.Add("ID_SAD", null);
        pola.Add("ID_ODBIORCY", null);
      }

      pola.Remove("P_ID_ODBIORCY");
      pola.Remove("PODMIOT");

      string kategoria = null;
      if (pola.ContainsKey("KATEGORIA"))
      {
        kategoria = pola["KATEGORIA"];
      }
      else
      {
        cp.CommandText = "select s.ID_POLA, s.kategoria from czynnosci s where s.ID = @id";
        cp.AddParameter("@id", int.Parse(pola["ID"]));
        reader = cp.ExecuteReader();
        // The stored category is used only when the row exists and its ID_POLA is null; otherwise
        // kategoria stays null and no ID_POLA is added.
        if (reader.Read() && reader.IsDBNull(reader.GetOrdinal("ID_POLA")))
        {
          kategoria = reader.GetString(reader.GetOrdinal("kategoria")).Trim();
        }
        reader.Close();
      }

      //jesli kategoria nie jest nullem to trzeba ustawić id_pola jesli kategoria ma zdefiniowane pole
      if (kategoria != null)
      {
        cp.CommandText = "select ID_POLA from kategorie_czynnosci where nazwa = @kategoria";
        cp.AddParameter("@kategoria", kategoria);
        reader = cp.ExecuteReader();
        if (reader.Read())
        {
          // ID_POLA is added only when a category row matches, and it is null when the column is
          // null.
          pola.Add("ID_POLA", reader.IsDBNull(reader.GetOrdinal("ID_POLA")) ? null : reader.GetInt32(reader.GetOrdinal("ID_POLA")).ToString());
        }
        reader.Close();
      }

      // A UTF-8 XML declaration is prepended unless the trimmed text already starts with "<?xml ".
      // The text is then encoded as UTF-8 bytes and decoded as windows-1250, so ASCII is unchanged
      // and each two-byte UTF-8 letter becomes two characters.
      if (!String.IsNullOrEmpty(pola["POLA_DANE"]))
      {
        //dodawanie informacji o enkodingu
        pola["POLA_DANE"] = (pola["POLA_DANE"].Trim().StartsWith("<?xml ") ? "" : "<?xml version=\"1.0\" encoding=\"UTF-8\"?>") + System.Text.Encoding.GetEncoding("windows-1250").GetString(Encoding.UTF8.GetBytes(pola["POLA_DANE"]));
      }

      if (!String.IsNullOrEmpty(pola["DANE_ODBIORCY"]))
      {
        // For example "a\nb" becomes "a\r\nb", and an existing "\r\n" becomes "\r\r\n".
        pola["DANE_ODBIORCY"] = pola["DANE_ODBIORCY"].Replace("\n", "\r\n");
      }

      return result;
    }

    public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
    {
    }
  }
}
