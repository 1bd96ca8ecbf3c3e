using System.Collections.Generic;
using WSModule.Enums;

namespace WSModule.Adapters
{
	/// <summary>
	/// Interfejs dostępu do usług synchronizatora DMS
	/// </summary>
	public interface IDmsSynchronizerAccess
	{
		void ClearCacheForUser(string user);

		int CreateFile(
				int token,
				int matterId,
				string comments,
				string localization,
				string kind,
				string fileName,
				int incomeDate,
				string user,
				int type,
				string internalNumber,
				string link,
				string opisWersji,
                bool wwwUdost);

		void DeleteFile(int id);

		/// <summary>
		/// Pobierz numer wersji na zasobach DMS
		/// </summary>
		int GetFileChangeId(int id);

		/// <summary>
		/// Pobierz aktualny rozmiar pliku na zasobach DMS
		/// </summary>
		ulong GetFileSize(int id);

		/// <summary>
		/// Czy wersja istnieje na zasobach DMS
		/// </summary>
		bool HasFile(int id);

		/// <summary>
		/// Zablokuj na zasobach DMS - czy nikt nie zablokował
		/// </summary>
		bool LockFile(int id);

		/// <summary>
		/// Przenieś wersję w DMS do innej sprawy
		/// </summary>
		void MoveFile(int id, int newMatterId);

		/// <summary>
		/// Przenieś sprawę w DMS do innego klienta
		/// </summary>
		void MoveMatter(int id, int newClientId);

		// Pobierz dane
		byte[] Read(int token, int id);

		/// <summary>
		/// Zmień nazwę klienta na zasobach DMS na bieżącą
		/// </summary>
		void RenameClient(int id);

		/// <summary>
		/// Zmień nazwę sprawy na zasobach DMS na bieżącą
		/// </summary>
		void RenameMatter(int id);

		/// <summary>
		/// Wyślij na z D1 informację o zmienionch danych klienta, żeby nastapiła aktualizacja drzewa
		/// </summary>
		void SetClientChanged(int clientId);

		/// <summary>
		/// Zaktualizuj wersję na zasobach DMS
		/// </summary>
		void SetFileChanged(int id);

		/// <summary>
		/// Ustaw prawa użytkownikowi do wersji na zasobach DMS
		/// </summary>
		void SetFilePermission(int id, string user, int permission);

		/// <summary>
		/// Ustaw ID zmiany na korzeniu (wyślij na D1 informację o zmianie w drzewie)
		/// </summary>
		void SetRootChanged();

		/// <summary>
		/// Odblokuj na zasobach DMS
		/// </summary>
		void UnlockFile(int id);

		// wrzuć dane
		void Write(int token, int id, byte[] data);

		/// <summary>
		/// Metoda pobiera listę dostępnych operacji, jakie można wykonać na danej wersji dokumentu
		/// </summary>
		/// <param name="docVersionId">Id wersji dokumentu</param>
		/// <param name="user">Nazwa użytkownika</param>
		/// <returns>Lista dostępnych operacji</returns>
		List<DmsOperation> GetFileOperations(int docVersionId, string user);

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
		/// Loguje użytkownika dla celów wywoływania zdarzeń DMS.
		/// </summary>
		/// <param name="login">Login operatora.</param>
		/// <param name="password">Hasło operatora.</param>
		/// <param name="kpDbPath">Ścieżka bazy KP (łączna z DMS).</param>
		int Login(string login, string password, string kpDbPath);

        List<DmsOperation> GetDocumentOperations(string userLogin, int token, int docVersionId);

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
    }
}
