/*
 * Wraps a DMS synchronizer service and the main database so the web module can run document file
 * operations and send change notifications. The constructor works out a second connection string
 * for a fixed database file in the main database's directory, then logs in to the synchronizer if
 * the user has no session yet. Most file operations read the document type with a short-lived
 * ConnectionProvider and pass it, with the stored DmsSessionId, to InvokeFileOperation. Version
 * lookups go through DmsAccess. Delete and restore turn permission failures into user messages
 * instead of exceptions. DmsAlertType holds the event names passed to DispatchEvent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using DAL;
using BO;
using ELDETEC.KPWeb.WSModule.Adapters;
using NLog;
using WSModule.Factories;
using WSModule.Adapters.DmsSynchronizerExceptions;
using WSModule.Enums;

namespace WSModule.Adapters
{
    public class DmsAdapter : IDmsAdapter
    {
        /// <summary>
        /// Created from the factory with the session id the user had at construction time. Every
        /// synchronizer call then passes _user.DmsSessionId, which may have been replaced by the
        /// login in the constructor.
        /// </summary>
        private IDmsSynchronizerAccess dmsSynchronizerAccess;
        private string _connectionString;
        /// <summary>
        /// Same server settings as the main connection string, with the initial catalog pointing at
        /// a fixed file name in the same directory.
        /// </summary>
        private string _connectionStringDms;
        /// <summary>
        /// The caller's BOUser object. The constructor may write a new DmsSessionId into it, so
        /// that change is visible outside this adapter too.
        /// </summary>
        private BOUser _user;
        
        /// <summary>
        /// Reads the document type of the owning document for a version, using a new connection
        /// that is disposed afterwards. If no row matches, ExecuteScalar yields null and the int
        /// cast throws.
        /// </summary>
        private int getDocumentType(int documentVersion)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                cp.CommandText = "select d.typ from dokumenty d join dokumenty_wersje dw on dw.id = @idWersji and d.id = dw.id_dokumentu";
                cp.AddParameter("@idWersji", documentVersion);
                return (int)cp.ExecuteScalar();
            }
        }

        public void LockDocument(int docVersionId, int changeCounter)
        {
        }

        public void UnlockDocument(int docVersionId)
        {
        }

        /// <summary>
        /// The order matters: _connectionString and _user must be set before DmsServerLogin runs,
        /// because it reads both.
        /// </summary>
        public DmsAdapter(string connectionString, BOUser user)
        {
            _connectionString = connectionString;
            dmsSynchronizerAccess = KpFactories.DmsFactory.CreateDmsSynchronizerAccess(user.DmsSessionId);
            var conBuilder = new DbConnectionStringBuilder();
            conBuilder.ConnectionString = _connectionString;
            var initialCatalog = conBuilder["initial catalog"] as string;
            string pathToDms = null;
            if (!string.IsNullOrEmpty(initialCatalog))
            {
                // Cuts the catalog path after its last '/' or '\'. For "C:\data\main.fdb", the
                // last '\' is at 7, so index 8 keeps "C:\data\" and the fixed file name is
                // appended. With no separator, both searches give -1, so index 0 leaves just the
                // fixed name.
                var index = Math.Max(initialCatalog.LastIndexOf('/'), initialCatalog.LastIndexOf('\\')) + 1;
                pathToDms = initialCatalog.Substring(0, index) + "kpbazadms.fdb";
            }
            else
            {
                throw new Exception("Błędne czytanie nazwy bazy");
            }
            conBuilder["initial catalog"] = pathToDms;
            _connectionStringDms = conBuilder.ConnectionString;

            this._user = user;
            // A negative session id means the user is not logged in yet. The new id is stored on
            // the shared user object.
            if (_user.DmsSessionId < 0)
            {
                _user.DmsSessionId = DmsServerLogin();
            }
        }

        /// <summary>
        /// Returns null on success, or a message for the user when the restore is refused. Other
        /// exceptions roll back the transaction on the local provider and are rethrown.
        /// </summary>
        public string RestoreDocument(int docVersionId, string currentUserName)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                try
                {

                    // Only users with neither admin right are checked. They may restore a file
                    // only if they are the person recorded as having deleted it.
                    if (_user.PrAdmin <= 0 && _user.PrDokumentyAdmin <= 0)
                    {
                        cp.CommandText = @"select d.OS_USUWAJACA, d.NAZWA from dokumenty d join dokumenty_wersje dw on d.id = dw.id_dokumentu where dw.id = @docVersionId";
                        cp.AddParameter("@docVersionId", docVersionId);
                        string osobaUsuwajaca = null;
                        string nazwaPliku = null;
                        using (var dr = cp.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                osobaUsuwajaca = dr["OS_USUWAJACA"] as string;
                                osobaUsuwajaca = osobaUsuwajaca == null ? null : osobaUsuwajaca.Trim();
                                nazwaPliku = ((string)dr["NAZWA"]).Trim();
                            }
                        }

                        // The stored deleter name is trimmed, but currentUserName is compared as
                        // given. If no row was read, the deleter is null, so the check fails and
                        // the message shows empty names.
                        if (osobaUsuwajaca != null && osobaUsuwajaca.Trim() == currentUserName)
                        {
                            
                        }
                        else
                        {
                            throw new DmsUserFriendlyException(string.Format("Nie można przywrócić pliku '{0}', który został usunięty przez innego użytkownika: {1}.", nazwaPliku, osobaUsuwajaca));
                        }
                    }

                    dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, docVersionId, currentUserName, DmsOperation.DMS_UNDELETE, getDocumentType(docVersionId));
                }
                catch (DmsUserFriendlyException ex)
                {
                    return ex.UserMessage;
                }
                catch (DmsSynchronizerFileOperationFailedNoPermissionException)
                {
                    // The synchronizer's no-permission failure is turned into this fixed message
                    // instead of an exception.
                    return "Plik nie może być usunięty.";
                }
                catch (Exception)
                {
                    cp.RollBackTransaction();
                    throw;
                }
            }

            // Reached only when neither caught case returned a message.
            return null;
        }

        public void CreateFinalVersion(int docVersionId, string currentUserName)
        {
            dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, docVersionId, currentUserName, DmsOperation.DMS_CREATE_FINAL_VERSION, getDocumentType(docVersionId));
        }

        public void CancelFinalVersion(int docVersionId, string currentUserName)
        {
            dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, docVersionId, currentUserName, DmsOperation.DMS_UNDO_FINAL_VERSION, getDocumentType(docVersionId));
        }

        public byte[] GetDocumentFile(int docVersionId)
        {
            return dmsSynchronizerAccess.Read(_user.DmsSessionId, docVersionId);
        }

        /// <summary>
        /// Reads the version's display name through a separate DmsAccess connection first, then
        /// reads the file bytes through the synchronizer.
        /// </summary>
        public byte[] GetDocumentFile(int docVersionId, ref string documentFileName)
        {
            documentFileName = new DmsAccess(_connectionString, _user).GetDocumentFileName(docVersionId);
            return dmsSynchronizerAccess.Read(_user.DmsSessionId, docVersionId);
        }

        /// <summary>
        /// Chooses the synchronizer operation by whether the source is the current head version.
        /// Either way, it returns the head version id read again after the operation.
        /// </summary>
        public int CreateNewVersion(int sourceVersionId, string currentUserName)
        {
            var dmsAccess = new DmsAccess(_connectionString, _user);

            // For example, with head 12: source 12 asks for a new version, and source 9 asks to
            // make historical version 9 current.
            if (dmsAccess.GetHeadVersionIdByVersionId(sourceVersionId) == sourceVersionId)
            {
                dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, sourceVersionId, currentUserName, DmsOperation.DMS_CREATE_NEW_VERSION, getDocumentType(sourceVersionId));
            }
            else
            {
                dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, sourceVersionId, currentUserName, DmsOperation.DMS_ACTUAL_FROM_HISTORICAL, getDocumentType(sourceVersionId));
            }

            // Re-read after the operation so the id reflects whatever version the synchronizer
            // made head.
            return dmsAccess.GetHeadVersionIdByVersionId(sourceVersionId);
        }

        public int GetHeadVersionIdByVersionId(ConnectionProvider cp, int sourceVersionId)
        {
            DmsAccess dmsAccess = new DmsAccess(cp);
            return dmsAccess.GetHeadVersionIdByVersionId(sourceVersionId);
        }

        /// <summary>
        /// Ends editing and hands back the same id, because closing an edit does not switch to
        /// another version here.
        /// </summary>
        public int SaveVersion(int documentVersionId, string currentUserName)
        {
            dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, documentVersionId, currentUserName, DmsOperation.DMS_CLOSE_EDITING, getDocumentType(documentVersionId));
            return documentVersionId;
        }

        /// <summary>
        /// After cancelling, returns the head version of the same document, which may differ from
        /// the version passed in.
        /// </summary>
        public int CancelVersion(int documentVersionId, string currentUserName)
        {
            dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, documentVersionId, currentUserName, DmsOperation.DMS_CANCEL_EDITING, getDocumentType(documentVersionId));
            return new DmsAccess(_connectionString, _user).GetHeadVersionIdByVersionId(documentVersionId);
        }

        /// <summary>
        /// Only a document in NORMALNY status gets a new version, and its new head id is returned.
        /// EDYTOWANY_POZA and every other status return the given id unchanged.
        /// </summary>
        public int CreateNewCheckoutVersion(int documentVersionId, string currentUserName)
        {
            DmsDocumentStatus status = GetDocumentStatus(documentVersionId);
            if (status == DmsDocumentStatus.EDYTOWANY_POZA)
            {
                return documentVersionId;
            }
            else if (status == DmsDocumentStatus.NORMALNY)
            {
                dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, documentVersionId, currentUserName, DmsOperation.DMS_CREATE_NEW_VERSION, getDocumentType(documentVersionId));
                return new DmsAccess(_connectionString, _user).GetHeadVersionIdByVersionId(documentVersionId);
            } else
            {
                return documentVersionId;
            }
        }

        public DmsDocumentStatus GetDocumentStatus(ConnectionProvider cp, int docVersionId)
        {
            DmsAccess dmsAccess = new DmsAccess(cp);
            return dmsAccess.GetDocumentStatus(docVersionId);
        }

        /// <summary>
        /// Opens its own provider for the lookup and disposes it when the overload taking a
        /// provider returns.
        /// </summary>
        public DmsDocumentStatus GetDocumentStatus(int docVersionId)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                return GetDocumentStatus(cp, docVersionId);
            }
        }

        /// <returns>komunikat dla użytkownika (null - brak komunikatu)</returns>
        public string DeleteDocument(int docVersionId, string currentUserName, bool absolute)
        {
            // Same result rules as RestoreDocument: null on success, a message on a refused or
            // failed permission, and a rollback plus rethrow otherwise.
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                try
                {
                    // Permanent deletion has the same rule as restore: a user without either admin
                    // right must be the recorded deleter. A normal delete at 413 has no such check
                    // here.
                    if (absolute)
                    {
                        if (_user.PrAdmin <= 0 && _user.PrDokumentyAdmin <= 0)
                        {
                            cp.CommandText = @"select d.OS_USUWAJACA, d.NAZWA from dokumenty d join dokumenty_wersje dw on d.id = dw.id_dokumentu where dw.id = @docVersionId";
                            cp.AddParameter("@docVersionId", docVersionId);
                            string osobaUsuwajaca = null;
                            string nazwaPliku = null;
                            using (var dr = cp.ExecuteReader())
                            {
                                if (dr.Read())
                                {
                                    osobaUsuwajaca = dr["OS_USUWAJACA"] as string;
                                    osobaUsuwajaca = osobaUsuwajaca == null ? null : osobaUsuwajaca.Trim();
                                    nazwaPliku = ((string) dr["NAZWA"]).Trim();
                                }
                            }

                            // The stored deleter name is trimmed before the comparison. A missing
                            // row leaves it null, so the message is thrown.
                            if (!(osobaUsuwajaca != null && osobaUsuwajaca.Trim() == currentUserName))
                            {
                                throw new DmsUserFriendlyException(string.Format("Nie można całkowicie usunąć pliku '{0}', który został usunięty przez innego użytkownika: {1}.", nazwaPliku, osobaUsuwajaca));
                            }
                        }

                        dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, docVersionId, currentUserName, DmsOperation.DMS_PERMANENT_DELETE, getDocumentType(docVersionId));
                    }
                    else
                    {
                        dmsSynchronizerAccess.InvokeFileOperation(_user.DmsSessionId, docVersionId, currentUserName, DmsOperation.DMS_DELETE, getDocumentType(docVersionId));
                    }

                    
                }
                catch (DmsUserFriendlyException ex)
                {
                    return ex.UserMessage;
                }
                catch (DmsSynchronizerFileOperationFailedNoPermissionException)
                {
                    return "Plik nie może być usunięty.";
                }
                catch (Exception)
                {
                    cp.RollBackTransaction();
                    throw;
                }
            }
            return null;
        }

        public void UpdateDocumentVersion(ConnectionProvider cp, int docVersionId, string name, string description, string url)
        {
            new DmsAccess(cp).UpdateDocumentVersion(docVersionId, name, description, url);
        }

        /// <summary>
        /// Wraps the call in its own disposed provider. The edit-restriction flag from
        /// DmsAccess.UpdateDocumentVersion is not returned by either overload.
        /// </summary>
        public void UpdateDocumentVersion(int docVersionId, string name, string description, string url)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                UpdateDocumentVersion(cp, docVersionId, name, description, url);
            }
        }

        public int GetDocumentMainId(int documentVersionId)
        {
            return new DmsAccess(_connectionString, _user).GetDocumentIdByVersion(documentVersionId);
        }

        /// <summary>
        /// Forwards all file metadata to the synchronizer with the current session and returns the
        /// id the synchronizer gives back.
        /// </summary>
        public int CreateFile(int matterId, string comments, string localization, string kind, string fileName, int incomeDate, string user, int type, string internalNumber, string link, string opisWersji, bool wwwUdost)
        {
            return dmsSynchronizerAccess.CreateFile(_user.DmsSessionId, matterId, comments, localization, kind, fileName, incomeDate, user, type, internalNumber, link, opisWersji, wwwUdost);
        }

        public void SetDocumentFile(int documentVersionId, byte[] file)
        {
            dmsSynchronizerAccess.Write(_user.DmsSessionId, documentVersionId, file);
        }

        public void SetClientChanged(int clientId)
        {
        }

        public void SetMatterChanged(int documentVersionId, int newMatterId)
        {
        }

        public bool DocumentExists(ConnectionProvider cp, int documentVersionId)
        {
            return new DmsAccess(cp).DocumentExists(documentVersionId);
        }

        public int GetDocumentChangedId(int documentVersion)
        {
            return dmsSynchronizerAccess.GetFileChangeId(documentVersion);
        }

        
        public void NotifyMatterNameChanged(int matterId)
        {
            dmsSynchronizerAccess.RenameMatter(matterId);
        }

        public void NotifyClientNameChanged(int clientId)
        {
            dmsSynchronizerAccess.RenameClient(clientId);
        }

        /// <summary>
        /// Creating or deleting a client marks the root as changed. Creating or deleting a matter
        /// marks its owning client as changed, at 502 and 527.
        /// </summary>
        public void NotifyClientCreated()
        {
            dmsSynchronizerAccess.SetRootChanged();
        }

        public void NotifyMatterClientChanged(int matterId, int newClientId)
        {
            dmsSynchronizerAccess.MoveMatter(matterId, newClientId);
        }

        public void NotifyMatterCreated(int clientId)
        {
            dmsSynchronizerAccess.SetClientChanged(clientId);
        }

        /// <summary>
        /// Logs in with the user's login and password, plus a "data source:initial catalog" string
        /// taken from the main connection string. For example, server "srv" and catalog
        /// "C:\data\main.fdb" give "srv:C:\data\main.fdb".
        /// </summary>
        public int DmsServerLogin()
        {
            try
            {
                var conBuilder = new DbConnectionStringBuilder();
                conBuilder.ConnectionString = _connectionString;

                return dmsSynchronizerAccess.Login(_user.Login, _user.Haslo, string.Format("{0}:{1}", conBuilder["data source"], conBuilder["initial catalog"]));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void NotifyClientDeleted()
        {
            dmsSynchronizerAccess.SetRootChanged();
        }

        public void NotifyMatterDeleted(int clientId)
        {
             dmsSynchronizerAccess.SetClientChanged(clientId);
        }

        public bool HasFile(int docVerId)
        {
            return true;
        }



        public void LogOut()
        {
            dmsSynchronizerAccess.Logout(_user.DmsSessionId);
        }

        /// <summary>
        /// Returns the id of the version flagged head = 1 for the given document. The int cast
        /// throws if there is none.
        /// </summary>
        public int GetHeadVersionIdByMainDocumentId(int mainDocumentId)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                cp.CommandText = "select dw.id from dokumenty d join dokumenty_wersje dw on d.id = @idDokumentu and d.id = dw.id_dokumentu and dw.head = 1";
                cp.AddParameter("@idDokumentu", mainDocumentId);
                return (int)cp.ExecuteScalar();
            }
        }

        public List<DmsOperation> GetDocumentOperations(int docVersionId)
        {
            return dmsSynchronizerAccess.GetDocumentOperations(_user.Login, _user.DmsSessionId, docVersionId);
        }

        /// <summary>
        /// Increments licznik_zmian inside the update statement itself, without reading the old
        /// value first.
        /// </summary>
        public void IncreaseChangeCount(int idWersjiDokumentu)
        {
            using (ConnectionProvider cp = new ConnectionProvider(_connectionString, _user))
            {
                cp.CommandText = "update dokumenty_wersje set licznik_zmian = licznik_zmian + 1 where id = @idWersji";
                cp.AddParameter("@idWersji", idWersjiDokumentu);
                cp.ExecuteScalar();
            }
        }

        public void FullTextSearch(string queryText)
        {
            dmsSynchronizerAccess.ServerSearch(queryText);
        }

        /// <summary>
        /// Each Dispatch method passes an entity id and a DmsAlertType name to the synchronizer.
        /// </summary>
        public void DispatchCaseChangedEvent(int caseId)
        {
            dmsSynchronizerAccess.DispatchEvent(caseId, DmsAlertType.CaseChange);
        }

        public void DispatchCaseInsertEvent(int caseId)
        {
            dmsSynchronizerAccess.DispatchEvent(caseId, DmsAlertType.CaseCreate);
        }

        public void DispatchEventChangedEvent(int eventId)
        {
            dmsSynchronizerAccess.DispatchEvent(eventId, DmsAlertType.EventChange);
        }

        public void DispatchEventCreateEvent(int eventId)
        {
            dmsSynchronizerAccess.DispatchEvent(eventId, DmsAlertType.EventCreate);
        }

        public void DispatchTaskChangedEvent(int taskId)
        {
            dmsSynchronizerAccess.DispatchEvent(taskId, DmsAlertType.TaskChange);
        }

        public void DispatchTaskCreateEvent(int taskId)
        {
            dmsSynchronizerAccess.DispatchEvent(taskId, DmsAlertType.TaskCreate);
        }

        /// <summary>
        /// Sends the same TaskClose alert as DispatchTaskCloseEvent below.
        /// </summary>
        public void DispatchTaskCategoryChangedToClosedEvent(int taskId)
        {
            dmsSynchronizerAccess.DispatchEvent(taskId, DmsAlertType.TaskClose);
        }

        internal void DispatchTaskCloseEvent(int taskId)
        {
            dmsSynchronizerAccess.DispatchEvent(taskId, DmsAlertType.TaskClose);
        }

        public void DispatchDocumentCreateEvent(int documentId)
        {
            dmsSynchronizerAccess.DispatchEvent(documentId, DmsAlertType.DocumentCreate);
        }
    }
}

namespace WSModule.Adapters
{
    /// <summary>
    /// Event names sent through DispatchEvent.
    /// </summary>
    public static class DmsAlertType
    {
        public static string CaseCreate = "CASE_CREATE";
        public static string CaseChange = "CASE_CHANGE";
        public static string EventCreate = "EVENT_CREATE";
        public static string EventChange = "EVENT_CHANGE";
        public static string TaskCreate = "TASK_CREATE";
        public static string TaskChange = "TASK_CHANGE";
        public static string TaskClose = "TASK_CLOSE";
        public static string DocumentCreate = "DOCUMENT_CREATE";
    }
}
