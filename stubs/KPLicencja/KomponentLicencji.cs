// Stand-in for KP's COM licence component (outside code, not available here). It is a licence check,
// so it always refuses: every call throws COMException, and Common_Loguj answers 80068.
using System;
using System.Runtime.InteropServices;
using BO;

namespace WSModule
{
    public static class KomponentLicencji
    {
        /// <summary>Dane licencji programu KP dla loginu; komponent niedostępny: zawsze COMException.</summary>
        public static BOLicencja PobierzLicencje(string user, string password, bool czyKlient, DateTime clientDate)
        {
            throw new COMException("Komponent licencji KP jest niedostępny.", unchecked((int)0x80040154));
        }
    }
}
