using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using BO;
using DAL;

namespace WSModule
{
    public class WSCommon : WSBase
    {
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public WSCommon()
        { }

        public WSCommon(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        public string Loguj(string user, string password)
        {
            //Baza z ustawien aplikacji, uzytkownik bazy = login
            var builder = new DbConnectionStringBuilder();
            builder["data source"] = ConfigurationManager.AppSettings["serwerBazy"];
            builder["initial catalog"] = ConfigurationManager.AppSettings["bazaDanych"];
            builder["user id"] = user;
            builder["password"] = password;
            builder["charset"] = "WIN1250";
            try
            {
                using (var cp = new ConnectionProvider(builder.ConnectionString, null))
                {
                    cp.Connection.Open();
                }
            }
            catch (DbException ex)
            {
                logger.Info(ex, "Logowanie do bazy nieudane: " + user);
                return "";
            }
            return builder.ConnectionString;
        }

        public void SetUpConnectionString(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public int GetNrKpWeb()
        {
            throw new NotImplementedException();
        }

        public bool CzyKlient(string connectionString, string user)
        {
            using (var cp = new ConnectionProvider(connectionString, null))
            {
                cp.CommandText = "select count(*) from pracownicy_firmy where symbol = @login";
                cp.AddParameter("@login", user);
                return (int)cp.ExecuteScalar() > 0;
            }
        }

        public BOLicencja GetInfoDaneLicencyjne(string user, string password, bool czyKlient, DateTime clientDate)
        {
            return KomponentLicencji.PobierzLicencje(user, password, czyKlient, clientDate);
        }

        public static DateTime GetCurrentDbDate(string connectionString, DAL.ConnectionProvider cp)
        {
            throw new NotImplementedException();
        }

        public bool CzyUzytkownikAktywny(string user)
        {
            throw new NotImplementedException();
        }

        public bool CzyZablokowanyUzytkownik(string user)
        {
            throw new NotImplementedException();
        }

        public bool CzyUzytownikMusiZmienicHaslo(string user)
        {
            throw new NotImplementedException();
        }

        public bool CzyZalogownyUzytkownik(string user, string connectionString, DAL.ConnectionProvider cp)
        {
            throw new NotImplementedException();
        }

        public bool CzyDobraLiczbaKlientow(int usersCountWWW, string user)
        {
            throw new NotImplementedException();
        }

        public bool CzyDobraLiczbaUzytkownikow(int usersCountWeb, string user)
        {
            throw new NotImplementedException();
        }

        public BOUser StworzUzytkownika(string user, string password, BOLicencja licencja)
        {
            using (var cp = CreateConnectionProvider())
            {
                var firmyKlienta = new List<BOCompany>();
                cp.CommandText = "select f.id, f.nazwa from pracownicy_firmy pf join firmy f on f.id = pf.id_firmy where pf.symbol = @login order by f.nazwa";
                cp.AddParameter("@login", user);
                using (var dr = cp.ExecuteReader())
                    while (dr.Read())
                        firmyKlienta.Add(new BOCompany { Id = dr.GetInt32(0), Name = dr.GetString(1) });

                cp.CommandText = "select * from pracownicy where symbol = @login";
                using (var dr = cp.ExecuteReader())
                {
                    if (!dr.Read())
                        throw new BOException("80035");
                    Func<string, int> pr = kolumna => (int)dr[kolumna];
                    var bouser = new BOUser(user, password, (dr["IMIE"] + " " + dr["NAZWISKO"]).Trim(), pr("FILTRY"),
                        dr["SZ_DOK_SPR_ZAKONCZONA"] as int?, dr["SZ_DOK_WPROWADZAJACY"] as string, dr["SZ_DOK_DMS_STATUS"] as int?,
                        pr("PR_ADMIN"), pr("PR_FIRMY_ADMIN"), pr("PR_SPRAWY_ADMIN"), pr("PR_CZYNNOSCI_ADMIN"), pr("PR_KALENDARZ_ADMIN"),
                        pr("PR_ZADANIA_ADMIN"), pr("PR_KOSZTY_ADMIN"), pr("PR_DOKUMENTY_ADMIN"),
                        pr("PR_FIRMY"), pr("PR_CZYNNOSCI"), pr("PR_DOKUMENTY"), pr("PR_KALENDARZ"), pr("PR_ZADANIA"), pr("PR_KOSZTY"),
                        pr("PR_FAKTUROWANIE"), pr("PR_ANALITYKA"), pr("PR_BIBLIOTEKA"), pr("PR_PRACOWNICY"), pr("PR_SLOWNIKI"), pr("PR_PARAMETRY"),
                        pr("PR_SPRAWY"), pr("PR_CZYN_GRUPY"), pr("PR_DOK_GRUPY"), pr("PR_TER_GRUPY"), pr("PR_ZAD_GRUPY"), pr("PR_KOS_GRUPY"),
                        firmyKlienta, pr("PR_DOKUMENTY_POBIERZ"), pr("UDOSTEPNIJ_SZCZEGOLY_FIRMOM") != 0, pr("UWAGI_NA_GRIDACH") != 0,
                        pr("SYGNATURA_SAD_NA_GRIDACH") != 0, pr("SPR_INNI_PROWADZACY_NA_GRIDZIE") != 0);
                    bouser.Licencja = licencja;
                    return bouser;
                }
            }
        }

        public bool GetAreAlertsEnabled()
        {
            throw new NotImplementedException();
        }

        public void ZalogujUzytkownika(string user)
        {
            throw new NotImplementedException();
        }

        public void WylogujUzytkownika(string login, string connectionString)
        {
            throw new NotImplementedException();
        }

        public bool OdswiezSesje(string login, string connectionString)
        {
            throw new NotImplementedException();
        }

        public DataTable GetWaluty()
        {
            throw new NotImplementedException();
        }

        public string GetWersja()
        {
            throw new NotImplementedException();
        }

        public DataTable GetPracownicy(BOUser user, bool ukryjNieaktywnych)
        {
            throw new NotImplementedException();
        }

        public DataTable GetKonfiguracja()
        {
            throw new NotImplementedException();
        }

        public bool CzyBazaSadowDziala()
        {
            throw new NotImplementedException();
        }

        public int GetOknoPoczatkowe()
        {
            throw new NotImplementedException();
        }

        public DataTable GetGrupy()
        {
            throw new NotImplementedException();
        }

        public DataSet GetDrzewkoInstytucji()
        {
            throw new NotImplementedException();
        }

        public int GetEdycjaCzasTworca()
        {
            throw new NotImplementedException();
        }

        public DataTable GetInstytucjeWybranegoRegionu(bool b, int poziom, int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetPracownicyFak(BOUser user)
        {
            throw new NotImplementedException();
        }

        public DataTable GetWydzialyWybranejInstytucji(int idInstytucji)
        {
            throw new NotImplementedException();
        }

        public int IdRegionuDlaInstytucji(int idInstytucji, out int poziomInstytucji)
        {
            throw new NotImplementedException();
        }

        public static int obliczStrone(IComparable id, int nrStrony, int iloscNaStronie, int aktualnaPozycja, int il)
        {
            throw new NotImplementedException();
        }

    }
}
