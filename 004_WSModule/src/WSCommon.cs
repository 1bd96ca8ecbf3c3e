using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using BO;
using DAL;

namespace WSModule
{
    public class WSCommon : WSBase
    {
        public WSCommon()
        { }

        public WSCommon(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        public string Loguj(string user, string password)
        {
            throw new NotImplementedException();
        }

        public void SetUpConnectionString(string connectionString)
        {
            throw new NotImplementedException();
        }

        public int GetNrKpWeb()
        {
            throw new NotImplementedException();
        }

        public bool CzyKlient(string connectionString, string user)
        {
            throw new NotImplementedException();
        }

        public BOLicencja GetInfoDaneLicencyjne(string user, string password, bool czyKlient, DateTime clientDate)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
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
