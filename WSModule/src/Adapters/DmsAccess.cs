using System;
using System.Linq;
using BO;
using DAL;
using NLog;
using WSModule.Enums;
using WSModule.Factories;
using System.Data.Common;

namespace WSModule.Adapters
{
    /// <summary>
    /// Every method reuses one ConnectionProvider, so each one clears parameters before setting its
    /// own command.
    /// </summary>
    public class DmsAccess
    {
        private ConnectionProvider cp;

        public DmsAccess(string connectionString, BOUser user)
        {
            cp = new ConnectionProvider(connectionString, user);
        }

        public DmsAccess(ConnectionProvider cp)
        {
            this.cp = cp;
        }


        /// <summary>
        /// Na podstawie ID wersji dokumentu zwraca ID najnowszej wersji tego samego dokumentu
        /// </summary>
        /// <param name="docVersionId">ID wersji dokumentu</param>
        /// <returns>ID dobrej wersji dokumentu</returns>
        public int GetHeadVersionIdByVersionId(int docVersionId)
        {
            // Without this, parameters left over from the previous query on cp would still be
            // attached.
            cp.ClearParameters();
            cp.CommandText =
                "select id from dokumenty_wersje where head = 1 and id_dokumentu = (select id_dokumentu from dokumenty_wersje where id = @id)";
            cp.AddParameter("@id", docVersionId);
            // ExecuteScalar takes the first row. When no head row exists it returns null, and the
            // cast throws.
            return (int) cp.ExecuteScalar();
        }

        /// <summary>
        /// Na podstawie ID dokumentu zwraca ID najnowszej wersji dokumentu
        /// </summary>
        /// <param name="docId">ID dokumentu</param>
        /// <returns>ID dobrej wersji dokumentu</returns>
        public int GetHeadVersionIdByDocId(int docId)
        {
            cp.ClearParameters();
            cp.CommandText =
                "select id from dokumenty_wersje where head = 1 and id_dokumentu = @id";
            cp.AddParameter("@id", docId);
            return (int)cp.ExecuteScalar();
        }


        //zwraca aktualny status dokumentu, z bazy danych
        /// <summary>
        /// Zwraca aktualny status dokumentu, odczytany z bazy danych.
        /// </summary>
        /// <param name="docVersionId">ID wersji dokumentu</param>
        /// <returns>stan dokumentu</returns>
        public DmsDocumentStatus GetDocumentStatus(int docVersionId)
        {
            cp.ClearParameters();
            cp.CommandText = "select stan from dokumenty_wersje where id = @idDokumentu";
            cp.AddParameter("@idDokumentu", docVersionId);
            return (DmsDocumentStatus) cp.ExecuteScalar();
        }


        /// <summary>
        /// Zwraca informację, czy dokument jest oznaczony jako usunięty.
        /// </summary>
        /// <param name="docVersionId">ID wersji dokumentu</param>
        /// <returns>true dla pliku usuniętego (w Kancelarii)</returns>
        public bool IsDocumentDeleted(int docVersionId)
        {
            cp.ClearParameters();
            cp.CommandText = "select d.usuniety from dokumenty d join dokumenty_wersje dw on dw.id_dokumentu = d.id where dw.id = @id";
            cp.AddParameter("@id", docVersionId);
            // Only an integer value of 1 counts as deleted.
            return ((int)cp.ExecuteScalar()) == 1;
        }


        //zmienia dane dokumentu w tabeli DOKUMENTY_WERSJE i DOKUMENTY
        /// <summary>
        /// Zmienia nazwę, opis i link docelowy dla wersji dokumentu. 
        /// Dodatkowo, w zależności od tego, czy zmieniono kluczowe dane (np. brak powyżej),
        /// zwracana jest odpowiedź, czy dokument powinien być edytowalny czy nie.
        /// </summary>
        /// <param name="docVersionId">ID wersji dokumentu</param>
        /// <param name="name">nowa nazwa wyświetlana wersji dokumentu</param>
        public bool UpdateDocumentVersion(int docVersionId, string name, string description, string url)
        {
            bool restrictEditing = false;

            cp.ClearParameters();
            cp.CommandText =
                "select dw.nazwa, dw.link, d.typ, dw.opis from dokumenty_wersje dw join dokumenty d on dw.id_dokumentu = d.id where dw.id = @id";
            cp.AddParameter("@id", docVersionId);

            using (DbDataReader dr = cp.ExecuteReader())
            {
                dr.Read();
                // Type 1 never restricts editing. Other types restrict it when the trimmed name
                // changes, e.g. stored "Umowa  " vs "Umowa" does not restrict.
                if ((int) dr["typ"] != 1)
                {
                    restrictEditing = restrictEditing || !((string) dr["nazwa"]).Trim().Equals(name.Trim());
                    // Type 2 also restricts on a link change: null to a value, a value to null, or
                    // different trimmed text.
                    if ((int) dr["typ"] == 2)
                    {
                        restrictEditing = restrictEditing ||
                                          (dr.IsDBNull(dr.GetOrdinal("link")) && url != null ||
                                           !dr.IsDBNull(dr.GetOrdinal("link")) && url == null ||
                                           url != null && !((string) dr["link"]).Trim().Equals(url.Trim()));
                    }
                }
                // The reader has to be closed before cp runs the update below on the same
                // provider.
                if (!dr.IsClosed)
                    dr.Close();
            }

            cp.ClearParameters();
            // The update runs whatever restrictEditing is; the result only tells the caller about
            // editability.
            cp.CommandText = "update dokumenty_wersje set nazwa = @name, opis = @desc, link = @url where id = @id";
            cp.AddParameter("@id", docVersionId);
            cp.AddParameter("@name", name);
            cp.AddParameter("@desc", description);
            cp.AddParameter("@url", url);
            cp.ExecuteNonQuery();


            int docId = GetDocumentIdByVersion(docVersionId);

            //no i w tabeli dokumenty
            cp.ClearParameters();
            // The document name follows whichever version was renamed last.
            cp.CommandText = "update dokumenty set nazwa = @name where id = @docid";
            cp.AddParameter("@docid", docId);
            cp.AddParameter("@name", name);
            cp.ExecuteNonQuery();

            return restrictEditing;
        }


        public int GetDocumentIdByVersion(int documentVersionId)
        {
            cp.ClearParameters();
            cp.CommandText = "select ID_DOKUMENTU from dokumenty_wersje where id = @id";
            cp.AddParameter("@id", documentVersionId);
            return (int) cp.ExecuteScalar();
        }

        /// <summary>
        /// Sprawdza, czy istnieje dokument o danym ID, w przypadku błędu używane do decyzji
        /// czy plik (z jakiegoś powodu) jeszcze istnieje
        /// </summary>
        /// <param name="documentVersionId">ID wersji dokumentu</param>
        internal bool DocumentExists(int documentVersionId)
        {
            cp.ClearParameters();
            cp.CommandText = "select count(*) from dokumenty_wersje where id = @id";
            cp.AddParameter("@id", documentVersionId);
            // count(*) always returns one row, so a missing version gives false rather than an
            // exception.
            return (int) cp.ExecuteScalar() > 0;
        }

        internal string GetDocumentFileName(int docVersionId)
        {
            cp.ClearParameters();
            cp.CommandText = "select nazwa from dokumenty_wersje where id = @id";
            cp.AddParameter("@id", docVersionId);
            // Returns null when the version does not exist.
            return (string) cp.ExecuteScalar();
        }
    }
}
