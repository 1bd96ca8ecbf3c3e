/*
 * Implements IInsertModifier for several record kinds, each working on a field map (pola) of
 * string values keyed by field name. waliduj throws BOException with a code when required entries
 * are missing or invalid. modyfikuj fills in or rewrites entries, draws new IDs from database
 * generators when czyInsert is true, and looks up settings or category rows. dodajPolaObowiazkowe
 * adds defaults for absent keys. Every method shown returns an empty dictionary, so its whole
 * effect lies in the changes to pola, the queries run on the shared ConnectionProvider, and the
 * exceptions thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BO;
using DAL;

namespace WSModule.InsertModifiers
{
    /// <summary>
    /// Modifier for firmy rows. It checks the name fields, assigns an ID from GEN_FIRMY, takes
    /// invoice texts from USTAWIENIA, resolves the category to ID_POLA, and stamps the inserting
    /// user and the entry date.
    /// </summary>
    public class ModyfikatorInsertaFirmy : IInsertModifier
    {
        /// <summary>
        /// NAZWA and FIRMA_OBS are read through the indexer, so both keys must be present, or a
        /// KeyNotFoundException is thrown before any BOException. KATEGORIA may be absent but must
        /// not be empty when present. No database query runs here.
        /// </summary>
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, bool>();

            if (string.IsNullOrEmpty(pola["NAZWA"]))
            {
                throw new BOException("00000");
            }
            if (pola.ContainsKey("KATEGORIA") && string.IsNullOrEmpty(pola["KATEGORIA"]))
            {
                throw new BOException("00002");
            }
            if (string.IsNullOrEmpty(pola["FIRMA_OBS"]))
            {
                throw new BOException("00003");
            }


            return result;
        }


        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, string>();
          	System.Data.Common.DbDataReader reader;
            if (czyInsert)
            {
                // GEN_ID(GEN_FIRMY, 1) advances that generator by one and returns the new value,
                // and RDB$DATABASE supplies the single row the select needs. The value is written
                // into pola["ID"], which the category lookup below relies on.
                cp.CommandText = "select GEN_ID(GEN_FIRMY, 1) as ID from RDB$DATABASE";
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("00004");
                }

                // A generator result of 0 is rejected as an ID.
                if (pola["ID"] == "0")
                {
                    throw new BOException("00005");
                }
				
                //Pobierz teksty komunikatu na fakturze
                cp.CommandText = "select KON_OPIS_NA_FAKTURE, KON_PKWIU from USTAWIENIA";
                reader = cp.ExecuteReader();
                string opis = null, sww = null;
                // OPIS and SWW are added only when USTAWIENIA returns a row. A NULL column comes
                // through as null, because the as string cast turns DBNull into null.
                if (reader.Read())
                {
                    opis = reader["KON_OPIS_NA_FAKTURE"] as string;
                    sww = reader["KON_PKWIU"] as string;

                    pola.Add("OPIS", opis);
                    pola.Add("SWW", sww);

                    reader.Close();
                }
            }

            // Runs on both insert and update. An empty or whitespace full name falls back to
            // NAZWA; for example, NAZWA "ABC" with NAZWA_PELNA " " gives NAZWA_PELNA "ABC". The
            // NAZWA_PELNA key must be present.
            if (string.IsNullOrWhiteSpace(pola["NAZWA_PELNA"]))
            {
                pola["NAZWA_PELNA"] = pola["NAZWA"];
            }

            string kategoria = null;
            // When KATEGORIA is absent, the stored row for pola["ID"] is read, so that ID must
            // parse as an int. Its trimmed kategoria text is used only when the row's ID_POLA is
            // NULL. A row that already has ID_POLA leaves kategoria null, and the lookup below is
            // skipped.
            if (pola.ContainsKey("KATEGORIA"))
            {
                kategoria = pola["KATEGORIA"];
            }
            else
            {
                cp.CommandText = "select s.ID_POLA, s.kategoria from firmy s where s.ID = @id";
                cp.AddParameter("@id", int.Parse(pola["ID"]));
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    if (reader.IsDBNull(reader.GetOrdinal("ID_POLA")))
                        kategoria = reader.GetString(reader.GetOrdinal("kategoria")).Trim();
                }
                reader.Close();
            }

            if (kategoria != null)
            {
                // Matches the category by exact name in kategorie_klientow and adds ID_POLA, or
                // null when that column is NULL. When no row matches, the ID_POLA key is not added
                // at all.
                cp.CommandText = "select ID_POLA from kategorie_klientow where nazwa = @kategoria";
                cp.AddParameter("@kategoria", kategoria);
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola.Add("ID_POLA", reader.IsDBNull(reader.GetOrdinal("ID_POLA")) ? null : reader.GetInt32(reader.GetOrdinal("ID_POLA")).ToString());
                }
                reader.Close();
            }

            // Guarantees the key exists so the indexer below cannot throw. A null value skips the
            // XML step.
            if (!pola.ContainsKey("POLA_DANE"))
            {
                pola.Add("POLA_DANE", null);
            }
            if (!string.IsNullOrEmpty(pola["POLA_DANE"]))
            {
                // Prefixes an XML declaration unless the trimmed text already starts with "<?xml
                // ". It then encodes the text as UTF-8 bytes and decodes those bytes as
                // windows-1250, so each non-ASCII character becomes as many characters as it has
                // UTF-8 bytes; for example, a character stored in two UTF-8 bytes comes back as
                // two characters.
                pola["POLA_DANE"] = (pola["POLA_DANE"].Trim().StartsWith("<?xml ") ? "" : "<?xml version=\"1.0\" encoding=\"UTF-8\"?>") + Encoding.GetEncoding("windows-1250").GetString(Encoding.UTF8.GetBytes(pola["POLA_DANE"]));
            }


            // An empty DATA_URODZENIA is removed, so the map no longer carries the key rather than
            // carrying an empty string.
            if (pola.ContainsKey("DATA_URODZENIA") && string.IsNullOrEmpty(pola["DATA_URODZENIA"]))
            {
                pola.Remove("DATA_URODZENIA");
            }
            
            // OS_WPISUJACA from the caller is always dropped. On insert it is replaced by the
            // database current_user, and on update the key stays absent.
            if (pola.ContainsKey("OS_WPISUJACA"))
            {
            	pola.Remove("OS_WPISUJACA");
            }
            
            if (czyInsert)
            {
              cp.CommandText = "select current_user as ID from RDB$DATABASE";
              reader = cp.ExecuteReader();
              if (reader.Read())
              {
                  pola.Add("OS_WPISUJACA", reader.GetString(0));
                  reader.Close();
              }
              else
              {
                  throw new BOException("20008");
              }
            }


            // DATA_WPROWADZENIA follows the same pattern: any value from the caller is dropped. On
            // insert the new value comes from cp.AktulanyCzas(false), formatted as yyyy-MM-dd.
            if ((pola.ContainsKey("DATA_WPROWADZENIA")))
            {
              pola.Remove("DATA_WPROWADZENIA");
            }
            if (czyInsert)
            {
              pola.Add("DATA_WPROWADZENIA", cp.AktulanyCzas(false).ToString("yyyy-MM-dd"));
            }


            return result;
        }

        /// <summary>
        /// Adds a default only for each absent key, and leaves existing entries alone, even empty
        /// ones. All defaults are strings, such as VAT "23" and KURS "1".
        /// </summary>
        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
            if (!pola.ContainsKey("OSWIADCZENIE"))
            {
                pola.Add("OSWIADCZENIE", "0");
            }
            if (!pola.ContainsKey("ZESTAWIENIE_GODZINOWE"))
            {
                pola.Add("ZESTAWIENIE_GODZINOWE", "0");
            }
            if (!pola.ContainsKey("FORMA_PLATNOSCI"))
            {
                pola.Add("FORMA_PLATNOSCI", "przelew");
            }
            if (!pola.ContainsKey("STAWKA_RYCZALTU"))
            {
                pola.Add("STAWKA_RYCZALTU", "0.0");
            }
            if (!pola.ContainsKey("LIMIT_RYCZALTU"))
            {
                pola.Add("LIMIT_RYCZALTU", "0.0");
            }
            if (!pola.ContainsKey("KWOTA_DO_GODZ"))
            {
                pola.Add("KWOTA_DO_GODZ", "0.0");
            }
            if (!pola.ContainsKey("JEZYK_FAKTURY_POLSKI"))
            {
                pola.Add("JEZYK_FAKTURY_POLSKI", "1");
            }
            if (!pola.ContainsKey("DATA_ROZLICZ_NADG"))
            {
                // Stores the literal text current_timestamp, not a time computed here.
                pola.Add("DATA_ROZLICZ_NADG", "current_timestamp");
            }
            if (!pola.ContainsKey("OKRES_ROZLICZ_NADG"))
            {
                pola.Add("OKRES_ROZLICZ_NADG", "1 miesiąc");
            }
            if (!pola.ContainsKey("RYCZALT_ADMIN"))
            {
                pola.Add("RYCZALT_ADMIN", "0");
            }
            if (!pola.ContainsKey("STAWKI_Z_FIRM"))
            {
                pola.Add("STAWKI_Z_FIRM", "0");
            }
            if (!pola.ContainsKey("FORMA_ROZLICZENIA"))
            {
                pola.Add("FORMA_ROZLICZENIA", "0");
            }
            if (!pola.ContainsKey("KWOTA"))
            {
                pola.Add("KWOTA", "0");
            }
            if (!pola.ContainsKey("KURS"))
            {
                pola.Add("KURS", "1");
            }
            if (!pola.ContainsKey("VAT"))
            {
                pola.Add("VAT", "23");
            }
            if (!pola.ContainsKey("VAT_POZYCJI"))
            {
                pola.Add("VAT_POZYCJI", "23");
            }
            if (!pola.ContainsKey("WALUTA_FAKTURY"))
            {
                pola.Add("WALUTA_FAKTURY", "PLN");
            }
            if (!pola.ContainsKey("WALUTA_RYCZALTU"))
            {
                pola.Add("WALUTA_RYCZALTU", "PLN");
            }
            if (!pola.ContainsKey("WALUTA_STAWEK"))
            {
                pola.Add("WALUTA_STAWEK", "PLN");
            }
            if (!pola.ContainsKey("LIMIT_GODZ_W_RYCZALCIE"))
            {
                pola.Add("LIMIT_GODZ_W_RYCZALCIE", "0");
            }
            // When SZABLON_FAK is absent, it is taken from the first szablony_fak row with
            // domyslny = 1, and BOException 00006 is thrown when there is no such row. The early
            // return after a match works only because this is the last check; a default added
            // below it would be skipped whenever a template is found.
            if (!pola.ContainsKey("SZABLON_FAK"))
            {
                cp.CommandText = "select nazwa from szablony_fak where domyslny = 1";
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola.Add("SZABLON_FAK", reader.GetString(0));
                    reader.Close();
                    return;
                }
                reader.Close();
                throw new BOException("00006");
            }
        }
    }

    /// <summary>
    /// Modifier for firm contacts. On insert it sets ID_FIRMY from the constructor value and ID
    /// from GEN_KONTAKTY_FIRMY. On update it changes nothing, and waliduj accepts every map.
    /// </summary>
    public class ModyfikatorInsertaKontaktuFirmy : IInsertModifier
    {
        private int _idFirmy;

        public ModyfikatorInsertaKontaktuFirmy(int idFirmy)
        {
            _idFirmy = idFirmy;
        }

        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            return new Dictionary<string, bool>();
        }

        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            if (czyInsert)
            {
                // ID_FIRMY is forced from the constructor only on insert; on update the caller's
                // value stays.
                pola["ID_FIRMY"] = _idFirmy.ToString();

                cp.CommandText = "select GEN_ID(GEN_KONTAKTY_FIRMY, 1) as ID from RDB$DATABASE";
                var reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("00007");
                }
            }
            return new Dictionary<string, string>();
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
          //nothing
        }
    }

    /// <summary>
    /// Modifier for repertorium records. It ties each record to the constructor's _idSprawy, draws
    /// a new ID from GEN_REP_FIRMY on insert, and normalizes zero references and the AKTUALNY flag.
    /// </summary>
    public class ModyfikatorInsertaRekorduRepertorium : IInsertModifier
    {
        private int _idSprawy;

        public ModyfikatorInsertaRekorduRepertorium(int idSprawy)
        {
            _idSprawy = idSprawy;
        }

        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            return new Dictionary<string, bool>();
        }

        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            // ID_REPERTORIUM is overwritten on every call, on update as well as insert.
            pola["ID_REPERTORIUM"] = _idSprawy.ToString();

            if (czyInsert)
            {
                cp.CommandText = "select GEN_ID(GEN_REP_FIRMY, 1) as ID from RDB$DATABASE";
                var reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("10016");
                }
            }

            //Pola kluczy obcych na NULL
            if (pola["ID_FIRMY"] == "0") { pola["ID_FIRMY"] = null; }
            // ID_FIRMY, ID_SAD, ID_SAD_WYDZIAL and ZNACZNIK are read through the indexer, so all
            // four keys must be present.
            if (pola["ID_SAD"] == "0") { pola["ID_SAD"] = null; }
            if (pola["ID_SAD_WYDZIAL"] == "0") { pola["ID_SAD_WYDZIAL"] = null; }
            // Any ZNACZNIK other than exactly "1" forces AKTUALNY to "0". With "1", AKTUALNY keeps
            // the caller's value.
            if (!pola["ZNACZNIK"].Equals("1")) { pola["AKTUALNY"] = "0"; }


            return new Dictionary<string, string>();
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
          //nothing
        }
    }
    
    public class ModyfikatorZadan : IInsertModifier
    {
        /// <summary>
        /// Every key read through the indexer must be present. ID must be non-empty even for an
        /// insert, although modyfikuj overwrites it with a generated value when czyInsert is true.
        /// A missing OS_WYKONUJACA and a missing OS_ZLECAJACA both report code 40003. KATEGORIA is
        /// required here, while the other modifiers in this file accept it as absent.
        /// </summary>
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, bool>();

            if (string.IsNullOrEmpty(pola["ID"])) { throw new BOException("40001"); }
            if (string.IsNullOrEmpty(pola["ID_SPRAWY"])) { throw new BOException("40002"); }
            if (string.IsNullOrEmpty(pola["OS_WYKONUJACA"])) { throw new BOException("40003"); }
            if (string.IsNullOrEmpty(pola["OS_ZLECAJACA"])) { throw new BOException("40003"); }
            if (string.IsNullOrEmpty(pola["DATA_WPROWADZENIA"])) { throw new BOException("40005"); }
            if (string.IsNullOrEmpty(pola["OPIS"])) { throw new BOException("60002"); }
            if (!pola.ContainsKey("KATEGORIA") || string.IsNullOrEmpty(pola["KATEGORIA"])) { throw new BOException("40008"); }

            return result;
        }


        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, string>();
          	System.Data.Common.DbDataReader reader;
            if (czyInsert)
            {
                // Draws the task ID from GEN_ZADANIA. Codes 40012 and 40013 are shared with
                // ModyfikatorKalendarza.
                cp.CommandText = "select GEN_ID(GEN_ZADANIA, 1) as ID from RDB$DATABASE";
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("40012");
                }

                if (pola["ID"] == "0")
                {
                    throw new BOException("40013");
                }
            }
            
            return result;
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
            if (!pola.ContainsKey("PRYWATNY"))
            {
                pola.Add("PRYWATNY", "0");
            }
        }
    }

    public class ModyfikatorKalendarza : IInsertModifier
    {
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, bool>();

            // ID, ID_SPRAWY, OS_WYKONUJACA, DATA_WPROWADZENIA, DATA_OD and DATA_DO must all be
            // present keys. KATEGORIA may be absent but must not be empty.
            if (string.IsNullOrEmpty(pola["ID"])) { throw new BOException("40001"); }
            if (string.IsNullOrEmpty(pola["ID_SPRAWY"])) { throw new BOException("40002"); }
            if (string.IsNullOrEmpty(pola["OS_WYKONUJACA"])) { throw new BOException("40003"); }
            if (string.IsNullOrEmpty(pola["DATA_WPROWADZENIA"])) { throw new BOException("40005"); }
            if (pola.ContainsKey("KATEGORIA") && string.IsNullOrEmpty(pola["KATEGORIA"])) { throw new BOException("40008"); }

            // Compares the two dates as strings, so the order matches time order only when both
            // use the same most-significant-first, zero-padded layout such as yyyy-MM-dd. A start
            // later than the end throws 40027.
            if(pola["DATA_OD"].CompareTo(pola["DATA_DO"])>0){throw new BOException("40027");}

            return result;
        }


        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, string>();
          	System.Data.Common.DbDataReader reader;
            if (czyInsert)
            {
                // The calendar entry ID comes from GEN_TERMINY_ID and goes through the same zero
                // check as the other generators.
                cp.CommandText = "select GEN_ID(GEN_TERMINY_ID, 1) as ID from RDB$DATABASE";
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("40012");
                }

                if (pola["ID"] == "0")
                {
                    throw new BOException("40013");
                }
            }

            // A CYKL_ID of "0" becomes null, like the zero references in the repertorium modifier.
            // An absent key stays absent.
            if(pola.ContainsKey("CYKL_ID") && pola["CYKL_ID"].Equals("0")){ pola["CYKL_ID"] = null; }

            return result;
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
            if (!pola.ContainsKey("PRYWATNY"))
            {
                pola.Add("PRYWATNY", "0");
            }
        }
    }

    public class ModyfikatorKosztow : IInsertModifier
    {
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, bool>();

            // Nine checks, each with its own code from 60000 to 60008. RODZAJ is the only optional
            // key and is checked only when present.
            if (string.IsNullOrEmpty(pola["ID"])) { throw new BOException("60000"); }
            if (string.IsNullOrEmpty(pola["ID_SPRAWY"])) { throw new BOException("60001"); }
            if (string.IsNullOrEmpty(pola["OPIS"])) { throw new BOException("60002"); }
            if (pola.ContainsKey("RODZAJ") && string.IsNullOrEmpty(pola["RODZAJ"])) { throw new BOException("60003"); }
            if (string.IsNullOrEmpty(pola["DATA"])) { throw new BOException("60004"); }
            if (string.IsNullOrEmpty(pola["OSOBA_WPR"])) { throw new BOException("60005"); }
            if (string.IsNullOrEmpty(pola["KWOTA"])) { throw new BOException("60006"); }
            if (string.IsNullOrEmpty(pola["VAT"])) { throw new BOException("60007"); }
            if (string.IsNullOrEmpty(pola["WALUTA"])) { throw new BOException("60008"); }
            return result;
        }


        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, string>();
          	System.Data.Common.DbDataReader reader;
            if (czyInsert)
            {
                // The cost ID comes from GEN_KOSZTY, and a result of 0 is rejected with 60011.
                cp.CommandText = "select GEN_ID(GEN_KOSZTY, 1) as ID from RDB$DATABASE";
                reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola["ID"] = reader.GetInt32(0).ToString();
                    reader.Close();
                }
                else
                {
                    throw new BOException("60010");
                }

                if (pola["ID"] == "0")
                {
                    throw new BOException("60011");
                }
            }

            return result;
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
            if (!pola.ContainsKey("KURS"))
            {
                pola.Add("KURS", "1");
            }
        }
    }

    public class ModyfikatorSprawy : IInsertModifier
    {
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
          var result = new Dictionary<string, bool>();

            //sprawdza czy taka sama sprawa juz istnieje dla tego klienta
            cp.CommandText = "select count(*) from sprawy where id_firmy = @idFirmy and nazwa = @nazwa and id <> @idSprawy";
            // Parameters are cleared first so that any left on the provider from earlier commands
            // do not go into this query.
            cp.ClearParameters();
            cp.AddParameter("@idSprawy", pola["ID"]);
            cp.AddParameter("@idFirmy", pola["ID_FIRMY"]);
            cp.AddParameter("@nazwa", pola["NAZWA"]);
            System.Data.Common.DbDataReader reader = cp.ExecuteReader();
            // Another case with the same ID_FIRMY and NAZWA but a different ID triggers 10019.
            // This query runs before the empty-field checks below, using whatever values the map
            // holds.
            if (reader.Read() && reader.GetInt32(0) > 0)
            {
                reader.Close();
                throw new BOException("10019");
            }
            reader.Close();

            
            //Wyleć wyjątkiem kiedy brakuje pola klienta
            if (string.IsNullOrEmpty(pola["ID_FIRMY"]))
            {
                throw new BOException("10009");
            }
            //Wyleć wyjątkiem kiedy brakuje pola nazwa
            if (string.IsNullOrEmpty(pola["NAZWA"]))
            {
                throw new BOException("10010");
            }
            //Wyleć wyjątkiem przy niewypełnionej kategorii
            if (pola.ContainsKey("KATEGORIA") && string.IsNullOrEmpty(pola["KATEGORIA"]))
            {
                throw new BOException("10011");
            }

            return result;
        }


        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            var result = new Dictionary<string, string>();
            
            if (czyInsert)
            {
                //Wyciagniecie ustawienia bieżącego użytkownika
                cp.CommandText = "select current_user as ID from RDB$DATABASE";
                System.Data.Common.DbDataReader mydr = cp.ExecuteReader();
                if (mydr.Read())
                {
                    // Unlike the firm modifier, this overwrites the caller's OS_WPISUJACA in place
                    // instead of removing it first, and on update the caller's value is kept.
                    pola["OS_WPISUJACA"] = mydr.GetString(0);
                    mydr.Close();
                }
                else
                {
                    throw new BOException("10006");
                }

                //Przypisanie aktualnej daty przyjęcia do pola przy dodawaniu nowej sprawy jeżeli pole przyjęcia nie jest uzupełnione i osoba prowadząca to osoba przyjmująca
                if (pola.ContainsKey("DATA_PRZYJECIA") && pola["DATA_PRZYJECIA"] == null && pola["OS_WPISUJACA"].Equals(pola["OS_PROWADZACA"]))
                {
                    // Only an explicit null value triggers this, not an empty string or a missing
                    // key. The date is the local DateTime.Now formatted with
                    // BOKonfiguracja.MaskaDaty().
                    pola["DATA_PRZYJECIA"] = DateTime.Now.ToString(BOKonfiguracja.MaskaDaty());
                }
                //Pobierz teksty komunikatu na fakturze
                cp.CommandText = "select SPR_OPIS_NA_FAKTURE, SPR_PKWIU from USTAWIENIA";
                mydr = cp.ExecuteReader();
                string opis = null, sww = null;
                // Reads the SPR_ columns instead of the KON_ columns used for firms. When
                // USTAWIENIA returns no row, neither OPIS nor SWW is added.
                if (mydr.Read())
                {
                    opis = mydr["SPR_OPIS_NA_FAKTURE"] as string;
                    sww = mydr["SPR_PKWIU"] as string;

                    pola.Add("OPIS", opis);
                    pola.Add("SWW", sww);

                    mydr.Close();
                }
            }

            //Generuj id dla nowej sprawy
            if (czyInsert) {
                // The case ID is generated only after the user and settings lookups, so until this
                // point pola["ID"] still holds the caller's value.
                cp.CommandText = "select GEN_ID(GEN_SPRAWY, 1) as ID from RDB$DATABASE";
                System.Data.Common.DbDataReader mydr = cp.ExecuteReader();
                if (mydr.Read())
                {
                    pola["ID"] = mydr.GetInt32(0).ToString();
                    mydr.Close();
                }
                else
                {
                    throw new BOException("10007");
                }

                if (pola["ID"] == "0")
                {
                    throw new BOException("10008");
                }

                
            }

            string kategoria = null;
            // Resolves the category the same way as for firms, but against sprawy and
            // kategorie_spraw. When KATEGORIA is absent, pola["ID"] must parse as an int, and the
            // stored category is used only if that case's ID_POLA is NULL.
            if (pola.ContainsKey("KATEGORIA"))
            {
                kategoria = pola["KATEGORIA"];
            }
            else
            {
                cp.CommandText = "select s.ID_POLA, s.kategoria from sprawy s where s.ID = @id";
                cp.AddParameter("@id", int.Parse(pola["ID"]));
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    if (reader.IsDBNull(reader.GetOrdinal("ID_POLA")))
                        kategoria = reader.GetString(reader.GetOrdinal("kategoria")).Trim();
                }
                reader.Close();
            }

            if (kategoria != null)
            {
                cp.CommandText = "select ID_POLA from kategorie_spraw where nazwa = @kategoria";
                cp.AddParameter("@kategoria", kategoria);
                System.Data.Common.DbDataReader reader = cp.ExecuteReader();
                if (reader.Read())
                {
                    pola.Add("ID_POLA", reader.IsDBNull(reader.GetOrdinal("ID_POLA")) ? null : reader.GetInt32(reader.GetOrdinal("ID_POLA")).ToString());
                }
                reader.Close();
            }

            
            // POLA_DANE is read through the indexer and must already be present; the firm modifier
            // adds the key when it is missing. The declaration prefix and windows-1250 conversion
            // work as in the firm modifier.
            if (!string.IsNullOrEmpty(pola["POLA_DANE"]))
            {
                pola["POLA_DANE"] = (pola["POLA_DANE"].Trim().StartsWith("<?xml ") ? "" : "<?xml version=\"1.0\" encoding=\"UTF-8\"?>") + Encoding.GetEncoding("windows-1250").GetString(Encoding.UTF8.GetBytes(pola["POLA_DANE"]));
            }
            return result;
        }

        /// <summary>
        /// FORMA_ROZLICZENIA defaults to "6" here but to "0" for firms. The other shared keys,
        /// KWOTA, KURS and VAT, get the same defaults as for firms.
        /// </summary>
        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
            if (!pola.ContainsKey("FORMA_ROZLICZENIA"))
            {
                pola.Add("FORMA_ROZLICZENIA", "6");
            }
            if (!pola.ContainsKey("KWOTA"))
            {
                pola.Add("KWOTA", "0");
            }
            if (!pola.ContainsKey("ROZLICZ_OSTAT"))
            {
                pola.Add("ROZLICZ_OSTAT", "0");
            }
            if (!pola.ContainsKey("ZAKONCZONA"))
            {
                pola.Add("ZAKONCZONA", "0");
            }
            if (!pola.ContainsKey("ROZLICZAC"))
            {
                pola.Add("ROZLICZAC", "1");
            }
            if (!pola.ContainsKey("KURS"))
            {
                pola.Add("KURS", "1");
            }
            if (!pola.ContainsKey("VAT"))
            {
                pola.Add("VAT", "23");
            }
        }
    }

    /// <summary>
    /// A modifier that does nothing: validation accepts every map, modyfikuj leaves pola untouched,
    /// and no defaults are added.
    /// </summary>
    public class SzybkiModyfikatorKalendarza : IInsertModifier
    {
        public Dictionary<string, bool> waliduj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            return new Dictionary<string, bool>();
        }

        public Dictionary<string, string> modyfikuj(ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert)
        {
            return new Dictionary<string, string>();
        }

        public void dodajPolaObowiazkowe(ConnectionProvider cp, Dictionary<string, string> pola)
        {
          //nothing
        }
    }
}
