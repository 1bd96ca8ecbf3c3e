/*
 * Wraps one Firebird connection holding a single pending command. Callers set CommandText and add
 * parameters, then call an Execute method or GetDataTable, and each of these builds a new
 * FbCommand from that state through utworzPolecenie. The connection opens on the first command or
 * on BeginTransaction, and an open transaction is attached to every command created after it.
 * Scalar and table results have BIGINT values narrowed to int when they fit. The helper queries at
 * the end run their own fixed SQL on the same connection and transaction, and Dispose rolls back a
 * transaction that was never ended.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BO;
using FirebirdSql.Data.FirebirdClient;

namespace DAL
{
    /// <summary>
    /// Połączenie z bazą Firebird z jednym poleceniem (CommandText + parametry) i opcjonalną transakcją.
    /// Parametry trwają między zmianami CommandText aż do ClearParameters().
    /// </summary>
    public class ConnectionProvider : IDisposable
    {
        private readonly FbConnection connection;
        private readonly Dictionary<string, object> parametry = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null when no transaction is open; set by BeginTransaction and cleared by EndTransaction
        /// and RollBackTransaction.
        /// </summary>
        private FbTransaction transakcja;
        private readonly BOUser user;

        public ConnectionProvider(string connectionString, BOUser user)
        {
            connection = new FbConnection(connectionString);
            this.user = user;
        }

        public string CommandText { get; set; }

        public DbConnection Connection => connection;

        public void AddParameter(string name, object value)
        {
            parametry[name] = value ?? DBNull.Value;
        }

        public void ClearParameters()
        {
            parametry.Clear();
        }

        private FbCommand utworzPolecenie()
        {
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            // Each call builds a new command from the current CommandText, stored parameters and
            // transaction; the parameters are not cleared, so the next command gets them again.
            var polecenie = new FbCommand(CommandText, connection, transakcja);
            foreach (var p in parametry)
                polecenie.Parameters.AddWithValue(p.Key, p.Value);
            return polecenie;
        }

        /// <summary>Firebird 3 zwraca BIGINT dla count(*) i gen_id; kod rzutuje wyniki na (int).</summary>
        private static object naInt(object wartosc)
        {
            // Example: a count(*) that returns 42L becomes the int 42; a long outside the int
            // range, or any value that is not a long, comes back unchanged.
            return wartosc is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : wartosc;
        }

        public DbDataReader ExecuteReader()
        {
            // polecenia nie zwalniamy: zwolnienie zamyka czytnik
            return utworzPolecenie().ExecuteReader();
        }

        public object ExecuteScalar()
        {
            using (var polecenie = utworzPolecenie())
                return naInt(polecenie.ExecuteScalar());
        }

        public int ExecuteNonQuery()
        {
            using (var polecenie = utworzPolecenie())
                return polecenie.ExecuteNonQuery();
        }

        /// <summary>Wynik CommandText jako tabela o nazwie tableName; kolumny booleanColumns (0/1) jako bool.</summary>
        public DataTable GetDataTable(string tableName, params string[] booleanColumns)
        {
            // The column schema is built from the reader before any row is read: a column named in
            // booleanColumns becomes bool, and any other BIGINT column becomes int so the naInt
            // values below fit it.
            var tabela = new DataTable(tableName);
            using (var dr = ExecuteReader())
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    var typ = dr.GetFieldType(i);
                    if (Array.Exists(booleanColumns, k => k.Equals(dr.GetName(i), StringComparison.OrdinalIgnoreCase)))
                        typ = typeof(bool);
                    else if (typ == typeof(long))
                        typ = typeof(int);
                    string nazwa = dr.GetName(i);
                    // Duplicate names, such as two ID columns from a join, get "1" appended until
                    // unique: the second ID becomes ID1, a third becomes ID11.
                    while (tabela.Columns.Contains(nazwa))
                        nazwa += "1";
                    tabela.Columns.Add(nazwa, typ);
                }
                while (dr.Read())
                {
                    var wiersz = tabela.NewRow();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // NULL fields are skipped, so the new row keeps DBNull in that column.
                        if (dr.IsDBNull(i))
                            continue;
                        // A bool column treats any non-zero number as true; other values go
                        // through naInt to match the int type chosen for BIGINT columns.
                        wiersz[i] = tabela.Columns[i].DataType == typeof(bool) ? Convert.ToInt32(dr.GetValue(i)) != 0 : naInt(dr.GetValue(i));
                    }
                    tabela.Rows.Add(wiersz);
                }
            }
            // Marks the loaded rows as unchanged, so only edits made later show up as row changes.
            tabela.AcceptChanges();
            return tabela;
        }

        public void BeginTransaction()
        {
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            // Every command created after this call runs inside the new transaction.
            transakcja = connection.BeginTransaction();
        }

        public void EndTransaction()
        {
            // Does nothing without a transaction; clearing the reference afterwards makes later
            // commands run without one.
            transakcja?.Commit();
            transakcja = null;
        }

        public void RollBackTransaction()
        {
            // Rollback is skipped when the connection is already closed, and the reference is
            // cleared either way, so Dispose can call this without checking.
            if (transakcja != null && connection.State != ConnectionState.Closed)
                transakcja.Rollback();
            transakcja = null;
        }

        /// <summary>Aktualny czas serwera bazy danych (bez zCzasem sama data).</summary>
        public DateTime AktulanyCzas(bool zCzasem)
        {
            using (var polecenie = utworzPolecenie())
            {
                // The new command still carries the current transaction, but its text and the
                // copied parameters are replaced, so the pending CommandText and AddParameter
                // values are neither used nor changed.
                polecenie.CommandText = zCzasem ? "select current_timestamp from rdb$database" : "select current_date from rdb$database";
                polecenie.Parameters.Clear();
                return (DateTime)polecenie.ExecuteScalar();
            }
        }

        /// <summary>Czas ostatniej zmiany danych modułu (TableId); DateTime.MinValue gdy nieznany.</summary>
        public DateTime DataOstatniejModyfikacji(int idTabeli)
        {
            using (var polecenie = utworzPolecenie())
            {
                polecenie.CommandText = "select max(data_modyfikacji) from zmiany where id_tabeli = @idTabeli";
                polecenie.Parameters.Clear();
                polecenie.Parameters.AddWithValue("@idTabeli", idTabeli);
                var wynik = polecenie.ExecuteScalar();
                // max() over no matching rows gives NULL, which is not a DateTime, so a table id
                // with no changes returns DateTime.MinValue.
                return wynik is DateTime data ? data : DateTime.MinValue;
            }
        }

        public int IdFirmyDlaSprawy(int idSprawy)
        {
            using (var polecenie = utworzPolecenie())
            {
                polecenie.CommandText = "select id_firmy from sprawy where id = @idSprawy";
                polecenie.Parameters.Clear();
                polecenie.Parameters.AddWithValue("@idSprawy", idSprawy);
                // A missing case gives null and so 0; a result of any type other than int also
                // gives 0.
                return polecenie.ExecuteScalar() is int idFirmy ? idFirmy : 0;
            }
        }

        public void Dispose()
        {
            // A transaction never ended with EndTransaction is rolled back before the connection
            // is released.
            RollBackTransaction();
            connection.Dispose();
        }
    }
}
