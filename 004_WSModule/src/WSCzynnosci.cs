using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using BO;
using DAL;

namespace WSModule
{
    public class WSCzynnosci : WSBase
    {
        public WSCzynnosci(string connectionString, BOUser user, string prawo)
            : base(connectionString, user, prawo)
        { }

        public void DoPolaDolaczModul(int idPola, int id, int numerPola)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCzynnosci(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCzynnosciDokumentu(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCzynnosciNiepodpieteWybor(int idSprawy, int idDokumentu)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCzynnosciWybor(int idSprawy)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDaneSzczegolowe(int idCzynnosci)
        {
            throw new NotImplementedException();
        }

        public int GetIdSadu(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetKategorie()
        {
            throw new NotImplementedException();
        }

        public DataTable GetKonfiguracja()
        {
            throw new NotImplementedException();
        }

        public DataSet GetLista(int id, List<int> listaFirm, List<int> listaSpraw, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, int fakturowanie, int poczta, string os_wykonujaca, string grupa, string data_wykonania_od, string data_wykonania_do, string kategoria, string opis_wykonania, string nazwa_odbiorcy, string wysylka, string numer_wewnetrzny, string numer_porzadkowy, string numer_poleconego, int zatwierdzone, WSBase.PoprzedniaGetLista poprzedniaGetLista, int obciazac, bool pierwszeWejscie)
        {
            throw new NotImplementedException();
        }

        public DataTable GetNumeryPoleconych()
        {
            throw new NotImplementedException();
        }

        public DataTable GetNumeryPorzadkowe()
        {
            throw new NotImplementedException();
        }

        public DataTable GetNumeryWewnetrzne()
        {
            throw new NotImplementedException();
        }

        public DataTable GetOdbiorcy()
        {
            throw new NotImplementedException();
        }

        public DataTable GetOpisy(string kategoria, int p2)
        {
            throw new NotImplementedException();
        }

        public DataTable GetSimpleData(int idCzynnosci, string resultTableName)
        {
            throw new NotImplementedException();
        }

        public DataTable GetSposobyWysylki()
        {
            throw new NotImplementedException();
        }

        public DataTable GetSprawy(int id, int idFirmy)
        {
            throw new NotImplementedException();
        }

        public DataTable GetSzablon(string kategoria)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTerminy(int id)
        {
            throw new NotImplementedException();
        }

        public string GetUstawienieSzukaja()
        {
            throw new NotImplementedException();
        }

        public DataTable GetZadania(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable Insert(bool wymusUpdate, DateTime date, Dictionary<string, string> dane, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan, List<int> idDolaczonychTerminow, List<int> idDolaczonychDokumentow)
        {
            throw new NotImplementedException();
        }

        public void NieObciazaj(int[] id, BOUser user)
        {
            throw new NotImplementedException();
        }

        public void Zatwierdz(int[] id, BOUser user)
        {
            throw new NotImplementedException();
        }

        public bool czyEdycjaCzynnosci(BOUser user, int id, DAL.ConnectionProvider cp)
        {
            throw new NotImplementedException();
        }

    }
}
