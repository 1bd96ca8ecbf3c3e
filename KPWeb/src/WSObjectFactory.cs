/*
 * Builds module objects from the connection string and user held in the session state, one new
 * object per call. Modules that work with DMS documents also get the DMS documents module and the
 * session's adapter, which CreateWSDokumentyDms creates on first need and writes back into the
 * session. Whether DMS is used depends on the licence key type and the DmsDziala flag.
 */
using System;
using BO;
using WSModule;
using WSModule.Adapters;

namespace KPWeb
{
    /// <summary>Tworzy obiekty modułów dla połączenia, użytkownika i adaptera DMS sesji.</summary>
    public class WSObjectFactory
    {
        private readonly IStanSesji stanSesji;

        public WSObjectFactory(IStanSesji s)
        {
            stanSesji = s;
        }

        private bool czyLicencjaDms()
        {
            var typ = stanSesji.Licencja?.TypKlucza;
            // Only the DMS and DMSpro key types count; without a licence the type is null and the
            // check fails.
            return typ == BOLicencja.TKluczProgramType.DMS || typ == BOLicencja.TKluczProgramType.DMSpro;
        }

        public WSCommon CreateWSCommon() => new WSCommon(stanSesji.ConnectionString, stanSesji.User, "");
        public WSKontakty CreateWSKontakty() => new WSKontakty(stanSesji.ConnectionString, stanSesji.User, "");
        public WSCzynnosci CreateWSCzynnosci() => new WSCzynnosci(stanSesji.ConnectionString, stanSesji.User, "");
        public WSKoszty CreateWSKoszty() => new WSKoszty(stanSesji.ConnectionString, stanSesji.User, "");
        public WSFinanse CreateFinanse() => new WSFinanse(stanSesji.ConnectionString, stanSesji.User, "");
        public WSSprawy CreateWSSprawy() => new WSSprawy(stanSesji.ConnectionString, stanSesji.User, "", CreateWSDokumentyDms(), stanSesji.dmsAdapter);
        /// <summary>
        /// The as cast gives null when the session holds an IDmsAdapter that is not a DmsAdapter.
        /// </summary>
        public WSKalendarz CreateWSKalendarz() => new WSKalendarz(stanSesji.ConnectionString, stanSesji.User, "", CreateWSDokumentyDms(), stanSesji.dmsAdapter as DmsAdapter);
        public WSZadania CreateWSZadania() => new WSZadania(stanSesji.ConnectionString, stanSesji.User, "", CreateWSDokumentyDms(), stanSesji.dmsAdapter as DmsAdapter);

        /// <summary>Moduł dokumentów bez DMS; przy licencji DMS moduł DokumentyDms też z niego czyta (rodzaje, sprawy, koszty, zadania).</summary>
        public WSDokumenty CreateWSDokumenty() => new WSDokumenty(stanSesji.ConnectionString, stanSesji.User, "");

        /// <summary>Moduł dokumentów DMS; null bez licencji DMS albo gdy DMS nie działa (powód w KomunikatDms).</summary>
        public WSDokumentyDms CreateWSDokumentyDms()
        {
            // Checked before the adapter is touched, so without a licence or with DMS down no
            // adapter is created.
            if (!czyLicencjaDms() || !stanSesji.DmsDziala)
                return null;
            try
            {
                // Written back into the session state, so later calls in the same session reuse
                // this adapter.
                if (stanSesji.dmsAdapter == null)
                    stanSesji.dmsAdapter = new DmsAdapter(stanSesji.ConnectionString, stanSesji.User);
                return new WSDokumentyDms(stanSesji.ConnectionString, stanSesji.User, "", stanSesji.dmsAdapter);
            }
            catch (Exception ex)
            {
                // A failure while creating the adapter or the module is kept in KomunikatDms and
                // reported as null, which PlikDms turns into BOException 50073.
                stanSesji.KomunikatDms = ex.Message;
                return null;
            }
        }

        /// <summary>Moduł dokumentów wybrany przez licencję.</summary>
        public IWSDokumenty CreateIWSDokumenty() => czyLicencjaDms() ? (IWSDokumenty)CreateWSDokumentyDms() : CreateWSDokumenty();
    }
}
