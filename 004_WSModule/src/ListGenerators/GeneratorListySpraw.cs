using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using BO;
using DAL;

namespace WSModule.ListGenerators
{
    public class GeneratorListySpraw : IListGenerator
    {
        public GeneratorListySpraw(BOUser user, int zakonczone, int przyjete, string typ, string nazwa, string numer_wewnetrzny, string numer_porzadkowy, string kategoria, string osoba_zlecajaca, string osoba_prowadzaca, string etap, string data_przyjecia_od, string data_przyjecia_do, string data_zakonczenia_od, string data_zakonczenia_do, string sygnatura, string sad, string wartosc_uniwersalna, string strona)
        {
            throw new NotImplementedException();
        }

        public override string SelectListaQuery(int ilNaStronie, int nStrony) { throw new NotImplementedException(); }
        public override string FromQuery(bool isAdmin, string login, ConnectionProvider cp, BOUser user) { throw new NotImplementedException(); }
        public override string WhereQuery(ConnectionProvider cp, List<int> firmyList, List<int> sprawyList, bool isSprawyFilterEnabled) { throw new NotImplementedException(); }
        public override string QueryFilter() { throw new NotImplementedException(); }
        public override void AddToResultList(DbDataReader reader) { throw new NotImplementedException(); }
        public override DataTable GetResult() { throw new NotImplementedException(); }
        public override List<string> GetFilterTableId() { throw new NotImplementedException(); }
        public override int TableId => DAL.TableId.SPRAWY_TABLE_ID;
    }
}
