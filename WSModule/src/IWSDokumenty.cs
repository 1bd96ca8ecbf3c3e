/*
 * Declares document lookups and moves keyed by int ids. Five methods return a DataTable, with
 * GetSimpleData naming its table by resultTableName; one returns an int and one returns nothing.
 */
using System.Data;
using BO;

namespace WSModule {
    using ELDETEC.KPWeb.WSModule;

    public interface IWSDokumenty {
        int DolaczDokumentyTerminuDoCzynnosci(int idTerminu, int idCzynnosci);

        DataTable GetDokumentyCzynnosci(int id);

        DataTable GetDokumentySprawy(int id);

        DataTable GetDokumentyTerminu(int id);

        void PrzeniesDokumentyZadaniaDoCzynnosci(int idZadania, int idCzynnosci);

        DataTable GetSimpleData(int idDokumentu, string resultTableName);

        DataTable GetDokumentyWybor(int idSprawy);
    }
}
