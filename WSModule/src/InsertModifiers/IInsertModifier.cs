using System.Collections.Generic;
using WSModule.Enums;

namespace WSModule.InsertModifiers
{
    /// <summary>
    /// Per-module hook for a page's fields: waliduj reports a true/false status per passed
    /// parameter, and modyfikuj returns a new field list that callers use in place of pola.
    /// </summary>
    public interface IInsertModifier
    {
        /// <summary>
        /// Interfejs walidatora inserta do poszczególnego modułu
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="pola"></param>
        /// <param name="czyInsert"></param>
        /// <returns>Zwraca słownik walidujący: parametr przekazany / status [true/false] </returns>
        Dictionary<string, bool> waliduj(DAL.ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert);
        /// <summary>
        /// Interfejs modyfikatora inserta do poszczególnego modułu
        /// </summary>
        /// <param name="cp"></param>
        /// <param name="pola"></param>
        /// <param name="czyInsert"></param>
        /// <returns>Zwraca nową listę pól strony.</returns>
        Dictionary<string, string> modyfikuj(DAL.ConnectionProvider cp, Dictionary<string, string> pola, bool czyInsert);
        /// <summary>
        /// Returns nothing, so any added fields reach the caller only by changing the passed pola
        /// dictionary in place.
        /// </summary>
        void dodajPolaObowiazkowe(DAL.ConnectionProvider cp, Dictionary<string, string> pola);
    }
}
