using ELDETEC.KPWeb.WSModule.Adapters;
using System.Collections.Generic;
using WSModule.Enums;
using System;

namespace WSModule.Adapters
{
    /// <summary>
    /// Interfejs dostępu do usług synchronizatora DMS
    /// </summary>
    public interface IDmsSynchronizerAccess
    {
        /// <summary>
        /// Creates a file in DMS for the given matter. token is the DMS id, the same value Login
        /// returns and Logout takes.
        /// </summary>
        int CreateFile(int token, int matterId, string comments, string localization, string kind, string fileName, int incomeDate, string user, int type, string internalNumber, string link,
            string opisWersji, bool wwwUdost);
        /// <summary>
        /// Metoda wywołująca wskazaną operację dla danej wersji dokumentu
        /// </summary>
        /// <param name="token">Id DMSa</param>
        /// <param name="docVersionId">Id wersji dokumentu</param>
        /// <param name="user">Nazwa użytkownika</param>
        /// <param name="operation">Wywoływana operacja</param>
        /// <param name="documentType">Typ dokumentu</param>
        /// <exception cref="System.Exception">Rzuca wyjątek</exception>
        void InvokeFileOperation(int token, int docVersionId, string user, DmsOperation operation, int documentType);
        /// <summary>
        /// Current form of GetFileOperations below, with the DMS token added. Operations returned
        /// here are the ones to pass to InvokeFileOperation.
        /// </summary>
        List<DmsOperation> GetDocumentOperations(string userLogin, int token, int docVersionId);
        /// <summary>
        /// Loguje użytkownika dla celów wywoływania zdarzeń DMS.
        /// </summary>
        /// <param name="login">Login operatora.</param>
        /// <param name="password">Hasło operatora.</param>
        /// <param name="kpDbPath">Ścieżka bazy KP (łączna z DMS).</param>
        int Login(string login, string password, string kpDbPath);
        /// <summary>
        /// Wylogowanie użytkownika z systemu DMS.
        /// </summary>
        /// <param name="token">Token użytkownika - DMSID.</param>
        void Logout(int token);
        /// <summary>
        /// Wywołanie procedury serwerowej wyszukiwania dokumentów.
        /// </summary>
        void ServerSearch(string queryText);
        /// <summary>
        /// Zgłoszenie zdarzenia DMS.
        /// </summary>
        /// <param name="entityId">Unikalny indeks na zasobach DMS. L.p. nie może się zmieniać.</param>
        /// <param name="dmsAlertType">Typ zdarzenia. Patrz definicję enuma DMS_ALERT_TYPE na serwerze DMS.</param>
        void DispatchEvent(int entityId, string dmsAlertType);
        /// <summary>
        /// Reads raw bytes stored under id, within the session given by token.
        /// </summary>
        byte[] Read(int token, int id);
        void Write(int token, int id, byte[] data);

        /// <summary>
        /// Members from here on are kept for existing callers. [Obsolete] without the error flag
        /// turns each call into a compiler warning, not an error.
        /// </summary>
        [Obsolete]
        void ClearCacheForUser(string user);
        /// <summary>
        /// Zmień nazwę sprawy na zasobach DMS na bieżącą
        /// </summary>
        [Obsolete]
        void RenameMatter(int id);
        /// <summary>
        /// Zmień nazwę klienta na zasobach DMS na bieżącą
        /// </summary>
        [Obsolete]
        void RenameClient(int id);
        /// <summary>
        /// Wyślij na z D1 informację o zmienionch danych klienta, żeby nastapiła aktualizacja drzewa
        /// </summary>
        [Obsolete]
        void SetClientChanged(int docVersionId);
        /// <summary>
        /// Ustaw ID zmiany na korzeniu (wyślij na D1 informację o zmianie w drzewie)
        /// </summary>
        [Obsolete]
        void SetRootChanged();
        /// <summary>
        /// Przenieś sprawę w DMS do innego klienta
        /// </summary>
        [Obsolete]
        void MoveMatter(int id, int newClientId);
        [Obsolete]
        void DeleteFile(int id);
        /// <summary>
        /// Zablokuj na zasobach DMS - czy nikt nie zablokował
        /// </summary>
        [Obsolete]
        bool LockFile(int id);
        /// <summary>
        /// Czy wersja istnieje na zasobach DMS
        /// </summary>
        [Obsolete]
        bool HasFile(int id);
        /// <summary>
        /// Pobierz numer wersji na zasobach DMS
        /// </summary>
        [Obsolete]
        int GetFileChangeId(int id);
        /// <summary>
        /// Pobierz aktualny rozmiar pliku na zasobach DMS
        /// </summary>
        [Obsolete]
        ulong GetFileSize(int id);
        /// <summary>
        /// Zaktualizuj wersję na zasobach DMS
        /// </summary>
        [Obsolete]
        void SetFileChanged(int id);
        /// <summary>
        /// Przenieś wersję w DMS do innej sprawy
        /// </summary>
        [Obsolete]
        void MoveFile(int id, int newMatterId);
        /// <summary>
        /// Ustaw prawa użytkownikowi do wersji na zasobach DMS
        /// </summary>
        [Obsolete]
        void SetFilePermission(int id, string user, int permission);
        /// <summary>
        /// Odblokuj na zasobach DMS
        /// </summary>
        [Obsolete]
        void UnlockFile(int id);
        /// <summary>
        /// Metoda pobiera listę dostępnych operacji, jakie można wykonać na danej wersji dokumentu
        /// </summary>
        /// <param name="docVersionId">Id wersji dokumentu</param>
        /// <param name="user">Nazwa użytkownika</param>
        /// <returns>Lista dostępnych operacji</returns>
        [Obsolete]
        List<DmsOperation> GetFileOperations(int docVersionId, string user);
    }
}
