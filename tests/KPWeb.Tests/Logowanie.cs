using System;
using System.Linq;
using BO;
using DAL;
using WSModule;
using WSModule.Factories;

namespace KPWeb.Tests
{
    /// <summary>
    /// Stan, który zostawia udany Common_Loguj (licencja KP jest za komponentem, który tu zawsze odmawia):
    /// użytkownik Firebird i jego wiersz PRACOWNICY, połączenie tego użytkownika z bazą (jak z WSCommon.Loguj,
    /// którego ustawienia z Web.config sprawdzają testy przez hosta), User z WSCommon.StworzUzytkownika.
    /// </summary>
    public static class Logowanie
    {
        public const string Haslo = "haslo1";

        /// <summary>Tworzy (albo zmienia) użytkownika bazy i pracownika o podanych kolumnach PRACOWNICY.</summary>
        public static void UtworzPracownika(BazaTestowa baza, string login, params (string kolumna, object wartosc)[] kolumny)
        {
            // The login and password go straight into the statement text. "create or alter" lets a
            // test call this again for a login that already exists instead of failing.
            using (var cp = new ConnectionProvider(baza.ConnectionString, null))
            {
                cp.CommandText = "create or alter user " + login + " password '" + Haslo + "'";
                cp.ExecuteNonQuery();
                // Any earlier PRACOWNICY row for the login is removed, so a repeated call replaces
                // the rights columns instead of inserting a duplicate.
                cp.CommandText = "delete from pracownicy where symbol = @login";
                cp.AddParameter("@login", login);
                cp.ExecuteNonQuery();
                // @login stays bound from the delete and the insert reuses it. Each extra column
                // gets a parameter named after it, so a column name must also be a valid parameter
                // name.
                foreach (var k in kolumny)
                    cp.AddParameter("@" + k.kolumna, k.wartosc);
                // For kolumny (PR_ADMIN, 1) the insert is "(symbol, imie, nazwisko, PR_ADMIN)
                // values (@login, 'Jan', @login, @PR_ADMIN)". The surname is always the login,
                // which is why tests expect "Jan " + login.
                cp.CommandText = "insert into pracownicy (symbol, imie, nazwisko" + string.Concat(kolumny.Select(k => ", " + k.kolumna)) +
                    ") values (@login, 'Jan', @login" + string.Concat(kolumny.Select(k => ", @" + k.kolumna)) + ")";
                cp.ExecuteNonQuery();
            }
        }

        public static BOLicencja Licencja(string login, string typProgramu = "Gold")
        {
            // The licence runs from a year ago to a year ahead of today, so it is current whenever
            // the test runs.
            return new BOLicencja(DateTime.Today.AddYears(-1), DateTime.Today.AddYears(1), login, Haslo, 10, "STALA", "Kancelaria testowa", "",
                DateTime.Today.AddYears(1).ToString("yyyy-MM-dd"), typProgramu, true, 10, 10, "", "", 0, 0, 0);
        }

        /// <summary>Pracownik z podanymi kolumnami PRACOWNICY zalogowany jak po Common_Loguj.</summary>
        public static StanSesji Zaloguj(BazaTestowa baza, string login, params (string kolumna, object wartosc)[] kolumny)
        {
            // The session connects as the new database user, not as the owner in
            // baza.ConnectionString, so that login's rights apply.
            UtworzPracownika(baza, login, kolumny);
            var wscommon = new WSCommon();
            string connectionString = baza.PolaczenieDla(login, Haslo);
            wscommon.SetUpConnectionString(connectionString);
            var licencja = Licencja(login);
            return new StanSesji(null)
            {
                ConnectionString = connectionString,
                Licencja = licencja,
                User = wscommon.StworzUzytkownika(login, Haslo, licencja),
                Zalogowany = true
            };
        }

        /// <summary>Jak Zaloguj, z wpisem sesji (Sesje[login]) jak go zostawia logowanie.</summary>
        public static StanSesji ZalogujZWpisemSesji(BazaTestowa baza, string login, params (string kolumna, object wartosc)[] kolumny)
        {
            var stan = Zaloguj(baza, login, kolumny);
            // The entry is keyed by login and reuses the session's connection string and User.
            stan.Sesje[login] = new SessionState(null) { ConnectionString = stan.ConnectionString, User = stan.User };
            return stan;
        }

        /// <summary>Usługa dla danego stanu sesji, jak ją buduje host.</summary>
        public static KPWebServices Usluga(IStanSesji stan)
        {
            return new KPWebServices(stan, null, new DmsFactory());
        }
    }
}
