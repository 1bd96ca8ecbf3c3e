using ELDETEC.KPWeb.WSModule.Adapters;
using System.Collections.Generic;
using WSModule.Enums;
using System;

namespace WSModule.Adapters
{
    public interface IDmsSynchronizerAccess
    {
        int CreateFile(int token, int matterId, string comments, string localization, string kind, string fileName, int incomeDate, string user, int type, string internalNumber, string link,
            string opisWersji, bool wwwUdost);
        void InvokeFileOperation(int token, int docVersionId, string user, DmsOperation operation, int documentType);
        List<DmsOperation> GetDocumentOperations(string userLogin, int token, int docVersionId);
        int Login(string login, string password, string kpDbPath);
        void Logout(int token);
        void ServerSearch(string queryText);
        void DispatchEvent(int entityId, string dmsAlertType);
        byte[] Read(int token, int id);
        void Write(int token, int id, byte[] data);

        [Obsolete]
        void ClearCacheForUser(string user);
        [Obsolete]
        void RenameMatter(int id);
        [Obsolete]
        void RenameClient(int id);
        [Obsolete]
        void SetClientChanged(int docVersionId);
        [Obsolete]
        void SetRootChanged();
        [Obsolete]
        void MoveMatter(int id, int newClientId);
        [Obsolete]
        void DeleteFile(int id);
        [Obsolete]
        bool LockFile(int id);
        [Obsolete]
        bool HasFile(int id);
        [Obsolete]
        int GetFileChangeId(int id);
        [Obsolete]
        ulong GetFileSize(int id);
        [Obsolete]
        void SetFileChanged(int id);
        [Obsolete]
        void MoveFile(int id, int newMatterId);
        [Obsolete]
        void SetFilePermission(int id, string user, int permission);
        [Obsolete]
        void UnlockFile(int id);
        [Obsolete]
        List<DmsOperation> GetFileOperations(int docVersionId, string user);
    }
}
