using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using BO;
using DAL;

namespace WSModule
{
    public class WSDokumentyDms : WSBase, IWSDokumenty
    {
        public WSDokumentyDms(string connectionString, BOUser user, string prawo, ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter)
            : base(connectionString, user, prawo)
        {
            this.dmsAdapter = dmsAdapter;
        }

        private readonly ELDETEC.KPWeb.WSModule.Adapters.IDmsAdapter dmsAdapter;

        public void ClearDmsSearchTable()
        {
            throw new NotImplementedException();
        }

        public void Wyloguj()
        {
            throw new NotImplementedException();
        }

        public DataTable AnulujFinalna(int idDokumentu, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public DataTable AnulujWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public void ClearFullTextSearch()
        {
            throw new NotImplementedException();
        }

        public void FullTextSearch(string queryText)
        {
            throw new NotImplementedException();
        }

        public DataTable GetCzynnosc(int idCzynnosci)
        {
            throw new NotImplementedException();
        }

        public DataSet GetDaneSzczegolowe(int id, bool czyIdDokumentuGlownego)
        {
            throw new NotImplementedException();
        }

        public int GetIdDokumentuGlownego(int id)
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

        public DataTable GetKoszt(int idKosztu)
        {
            throw new NotImplementedException();
        }

        public DataSet GetLista(string id, List<int> listaFirm, List<int> caseList, int nrStrony, int iloscNaStronie, string poleSortowania, bool rosnaco, string nrPorzadkowyOd, string nrPorzadkowyDo, string kategoria, string nazwa, string uwagi, string opisWersji, string osobaWprowadzajaca, string numerPorzadkowy, string nrWewnetrzny, string dataWprowadzeniaOd, string dataWprowadzeniaDo, bool pierwszeWejscie, WSBase.PoprzedniaGetLista poprzedniaGetLista, int status, string dataModyfikacjiOd, string dataModyfikacjiDo, int sprawyZakonczone, string osobaTworzaca, bool bezFirmy, bool bezSprawy)
        {
            throw new NotImplementedException();
        }

        public DataTable GetSprawy(int idFirmy, int idSprawy)
        {
            throw new NotImplementedException();
        }

        public DataTable GetTermin(int idTerminu)
        {
            throw new NotImplementedException();
        }

        public string GetUstawienieSzukaja()
        {
            throw new NotImplementedException();
        }

        public DataTable GetWersje(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable Insert(int idDokumentu, string dataPobrania, bool wymus, Dictionary<string, string> dane, object plik, int idDokumentuZrodlowego, string idSzablonu, List<int> idDolaczonychCzynnosci, List<int> idDolaczonychTerminow, List<int> idDolaczonychKosztow, List<int> idDolaczonychZadan, string polaSprawaId, string polaCzynnosciId, string polaNumer, int wersja, int licznikZmian, Enums.DmsDocumentStatus stan)
        {
            throw new NotImplementedException();
        }

        public DataTable ListaSzablonowDokumentow()
        {
            throw new NotImplementedException();
        }

        public DataTable NowaWersja(int idDokumentu, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public DataTable NowaWersjaZHistorycznej(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public string[] PrzywrocDokumenty(int[] idDokumentow)
        {
            throw new NotImplementedException();
        }

        public string[] UsunDokumenty(int[] idDokumentow, bool absolute, bool isVersionId)
        {
            throw new NotImplementedException();
        }

        public DataTable UtworzFinalna(int idDokumentu, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public DataTable ZapiszWersje(int idDokumentu, string nazwa, string opisWersji, string url, int licznikZmian)
        {
            throw new NotImplementedException();
        }

        public int DolaczDokumentyTerminuDoCzynnosci(int idTerminu, int idCzynnosci)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDokumentyCzynnosci(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDokumentySprawy(int id)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDokumentyTerminu(int id)
        {
            throw new NotImplementedException();
        }

        public void PrzeniesDokumentyZadaniaDoCzynnosci(int idZadania, int idCzynnosci)
        {
            throw new NotImplementedException();
        }

        public DataTable GetSimpleData(int idDokumentu, string resultTableName)
        {
            throw new NotImplementedException();
        }

        public DataTable GetDokumentyWybor(int idSprawy)
        {
            throw new NotImplementedException();
        }

    }
}
