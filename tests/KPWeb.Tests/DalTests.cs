/*
 * Tests the ConnectionProvider data-access class against the shared test database, and separately
 * checks BOException's message lookup, which needs no database. The database tests cover four
 * things: parameters that outlive a change of command text until ClearParameters, the server clock
 * read with and without its time part, rollback and commit of transactions, and how GetDataTable
 * names and types its columns.
 */
using System;
using BO;
using DAL;
using Xunit;

namespace KPWeb.Tests
{
    [Collection("Baza")]
    public class DalTests
    {
        /// <summary>
        /// Fixture of the "Baza" collection; only its ConnectionString is used.
        /// </summary>
        private readonly BazaTestowa baza;

        public DalTests(BazaTestowa baza)
        {
            this.baza = baza;
        }

        [Fact]
        public void ZapytanieZParametrami_ParametryTrwajaDoClearParameters()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                // The parameters are bound before CommandText is set, and they are reused
                // unchanged by the second command.
                cp.AddParameter("@a", 2);
                cp.AddParameter("@b", 3);
                cp.CommandText = "select cast(@a as integer) + cast(@b as integer) from rdb$database";
                Assert.Equal(5, (int)cp.ExecuteScalar());
                cp.CommandText = "select cast(@a as integer) * cast(@b as integer) from rdb$database";
                Assert.Equal(6, (int)cp.ExecuteScalar());
                // After clearing, only the freshly added @a is bound, and it now holds 7.
                cp.ClearParameters();
                cp.AddParameter("@a", 7);
                cp.CommandText = "select cast(@a as integer) from rdb$database";
                Assert.Equal(7, (int)cp.ExecuteScalar());
            }
        }

        [Fact]
        public void AktulanyCzas_ZCzasemLubSamaDataSerwera()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
                Assert.Equal(cp.AktulanyCzas(true).Date, cp.AktulanyCzas(false));
        }

        [Fact]
        public void Transakcja_WycofanaZnikaZatwierdzonaZostaje()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = "select count(*) from waluty";
                int przed = (int)cp.ExecuteScalar();

                cp.BeginTransaction();
                cp.CommandText = "insert into waluty (symbol) values ('XT1')";
                cp.ExecuteNonQuery();
                // The rolled-back insert leaves the count as it was.
                cp.RollBackTransaction();
                cp.CommandText = "select count(*) from waluty";
                Assert.Equal(przed, (int)cp.ExecuteScalar());

                cp.BeginTransaction();
                cp.CommandText = "insert into waluty (symbol) values ('XT2')";
                Assert.Equal(1, cp.ExecuteNonQuery());
                cp.EndTransaction();
                // A rollback after EndTransaction does not remove XT2, so the insert was committed
                // by EndTransaction and the row stays in the table.
                cp.RollBackTransaction();
                cp.CommandText = "select count(*) from waluty";
                Assert.Equal(przed + 1, (int)cp.ExecuteScalar());
            }
        }

        [Fact]
        public void GetDataTable_NazwaKolumnyLogiczneICountJakoInt()
        {
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = "select count(*) as ile, 1 as domyslna, current_timestamp as teraz from rdb$database";
                // The second argument names the column that is returned as bool. Column names come
                // back upper case, count(*) reads as int and current_timestamp as DateTime.
                var tabela = cp.GetDataTable("Test.Tabela", "domyslna");
                Assert.Equal("Test.Tabela", tabela.TableName);
                Assert.Equal(1, (int)tabela.Rows[0]["ILE"]);
                Assert.True((bool)tabela.Rows[0]["DOMYSLNA"]);
                Assert.IsType<DateTime>(tabela.Rows[0]["TERAZ"]);
            }
        }
    }

    public class BOExceptionTests
    {
        [Fact]
        public void BOException_CzytaTrescKoduZKomunikatow()
        {
            var ex = new BOException("80035", "szczegoly");
            Assert.Equal("80035", ex.Kod);
            Assert.Contains("hasło", ex.Klient);
            // Serwis is the client text plus a newline and the detail passed to the constructor.
            Assert.Equal(ex.Klient + "\nszczegoly", ex.Serwis);
            Assert.Equal("", BOException.SprawdzPlikZKomunikatami());
        }
    }
}
