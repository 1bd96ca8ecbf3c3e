using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace KPWeb.Tests
{
    /// <summary>Świeża baza z db/kpbaza.sql na lokalnym serwerze Firebird, jedna na przebieg testów.</summary>
    public class BazaTestowa
    {
        public static string KatalogProjektu
        {
            get
            {
                var katalog = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test output folder to the first folder holding db/kpbaza.sql.
                while (!File.Exists(Path.Combine(katalog.FullName, "db", "kpbaza.sql")))
                    katalog = katalog.Parent;
                return katalog.FullName;
            }
        }

        public static string HasloSysdba
        {
            get
            {
                // The environment variable wins over the password file.
                var haslo = Environment.GetEnvironmentVariable("ISC_PASSWORD");
                if (!string.IsNullOrEmpty(haslo))
                    return haslo;
                return File.ReadAllLines("/etc/firebird/3.0/SYSDBA.password")
                    .First(l => l.StartsWith("ISC_PASSWORD=")).Substring("ISC_PASSWORD=".Length).Trim('"');
            }
        }

        public string Plik { get; }
        public string ConnectionString { get; }

        public BazaTestowa()
        {
            // Masking the hash keeps the suffix in 0..65535, so one checkout always reuses one
            // file name; the old file is deleted so the script builds a fresh database.
            Plik = Path.Combine(Path.GetTempPath(), "kpweb_testy_" + (KatalogProjektu.GetHashCode() & 0xffff) + ".fdb");
            if (File.Exists(Plik))
                File.Delete(Plik);
            var proces = Process.Start(new ProcessStartInfo("bash", "db/utworz_baze.sh " + Plik)
            {
                WorkingDirectory = KatalogProjektu,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Output is read before WaitForExit so it can go into the exception text.
            string wyjscie = proces.StandardOutput.ReadToEnd() + proces.StandardError.ReadToEnd();
            proces.WaitForExit();
            if (proces.ExitCode != 0)
                throw new Exception("db/utworz_baze.sh: " + wyjscie);
            ConnectionString = PolaczenieDla("SYSDBA", HasloSysdba);
        }

        public string PolaczenieDla(string login, string haslo)
        {
            // Pooling is off, so no pooled connection keeps the database file open.
            return new FbConnectionStringBuilder
            {
                DataSource = "localhost",
                Database = Plik,
                UserID = login,
                Password = haslo,
                Charset = "WIN1250",
                Pooling = false
            }.ToString();
        }
    }

    /// <summary>
    /// xUnit builds one BazaTestowa for every class in the "Baza" collection and runs those classes
    /// one after another.
    /// </summary>
    [CollectionDefinition("Baza")]
    public class KolekcjaBazy : ICollectionFixture<BazaTestowa>
    {
    }
}
