/*
 * Declares document operations on a DMS, mostly keyed by document version id. They cover checkout,
 * save, cancel and final-version steps, file content as byte arrays, locking with a change
 * counter, client and matter notifications, full-text search, logout and dispatch of case and
 * document events.
 */
using System.Collections.Generic;
using WSModule.Enums;
using DAL;

namespace ELDETEC.KPWeb.WSModule.Adapters
{
    public interface IDmsAdapter
    {
        DmsDocumentStatus GetDocumentStatus(int docVersionId);
        void CancelFinalVersion(int docVersionId, string currentUserName);
        int CancelVersion(int documentVersionId, string currentUserName);
        void CreateFinalVersion(int docVersionId, string currentUserName);
        int CreateNewCheckoutVersion(int documentVersionId, string currentUserName);
        int CreateNewVersion(int sourceVersionId, string currentUserName);
        /// <summary>
        /// Takes a ConnectionProvider with no overload without one, as DocumentExists does.
        /// </summary>
        int GetHeadVersionIdByVersionId(ConnectionProvider cp, int sourceVersionId);
        int GetHeadVersionIdByMainDocumentId(int mainDocumentId);
        byte[] GetDocumentFile(int docVersionId);
        /// <summary>
        /// The ref parameter lets an implementation hand back a file name alongside the bytes.
        /// </summary>
        byte[] GetDocumentFile(int docVersionId, ref string documentFileName);
        void LockDocument(int docVersionId, int changeCounter);
        void UnlockDocument(int docVersionId);
        /// <summary>
        /// Overloaded with and without a ConnectionProvider, as GetDocumentStatus is; the cp
        /// versions let the caller supply the connection used.
        /// </summary>
        void UpdateDocumentVersion(ConnectionProvider cp, int docVersionId, string name, string description, string url);
        void UpdateDocumentVersion(int docVersionId, string name, string description, string url);
        List<DmsOperation> GetDocumentOperations(int docVersionId);
        int SaveVersion(int documentVersionId, string currentUserName);
        int GetDocumentMainId(int documentVersionId);
        int GetDocumentChangedId(int documentVersion);
        string DeleteDocument(int docVersionId, string currentUserName, bool absolute);
        string RestoreDocument(int docVersionId, string currentUserName);
        /// <summary>
        /// Same parameters as IDmsSynchronizerAccess.CreateFile without its leading token.
        /// </summary>
        int CreateFile(int matterId, string comments, string localization, string kind, string fileName, int incomeDate, string user, int type, string internalNumber, string link,
            string opisWersji, bool wwwUdost);
        void SetDocumentFile(int documentVersionId, byte[] file);
        DmsDocumentStatus GetDocumentStatus(ConnectionProvider cp, int docVersionId);

        void SetClientChanged(int clientId);
        void SetMatterChanged(int documentVersionId, int newMatterId);
        bool DocumentExists(ConnectionProvider cp, int documentVersionId);
        void NotifyMatterNameChanged(int matterId);
        void NotifyClientNameChanged(int clientId);
        void NotifyClientCreated();
        void NotifyMatterClientChanged(int matterId, int newClientId);
        void NotifyMatterCreated(int clientId);
        void NotifyClientDeleted();
        void NotifyMatterDeleted(int clientId);
        bool HasFile(int docVerId);
        void LogOut();
        void IncreaseChangeCount(int idWersjiDokumentu);
        void FullTextSearch(string queryText);
        void DispatchCaseChangedEvent(int caseId);
        void DispatchCaseInsertEvent(int caseId);
        void DispatchDocumentCreateEvent(int documentId);
    }
}
