/*
 * Wraps a native DMS client library, bound by ordinal DllImport entry points, behind
 * IDmsSynchronizerAccess. Each non-obsolete public method of DmsSynchronizerAccess takes the
 * static lock, makes one native call and passes its DmsReturnType to handleDmsSynchronizerResult.
 * That method returns on DMS_OK and otherwise throws a typed exception. Most exceptions from the
 * try blocks go to handleDmsSynchronizerException, which always throws, either unchanged or as
 * BOException or DmsUserFriendlyException. Login stores the session token in the instance for
 * ServerSearch and DispatchEvent, while every other call except Login takes a token parameter.
 * DmsSynchronizerAccessMock implements the interface with members that all throw
 * NotImplementedException.
 */
using BO;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ELDETEC.KPWeb.WSModule.Adapters;
using WSModule.Adapters.DmsSynchronizerExceptions;
using WSModule.Enums;

namespace WSModule.Adapters
{
    public class DmsSynchronizerAccess : IDmsSynchronizerAccess
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock is shared by every DmsSynchronizerAccess instance in the process.
        /// Native calls from different sessions and threads run one at a time, and a slow call
        /// holds up all the others.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// Session token from the constructor or the last successful Login. Only ServerSearch and
        /// DispatchEvent read it, because the other methods declare a token parameter that hides
        /// this field.
        /// </summary>
        private int token = -1;
        int tok = -1;
        public DmsSynchronizerAccess(int token)
        {
            this.token = token;
        }

        /// <summary>
        /// Every import binds by export ordinal rather than by name, so each ordinal must match the
        /// native export table. Strings marshalled as LPStr go out as single-byte ANSI text even
        /// where CharSet is Unicode. Each string is paired with a length taken from string.Length.
        /// </summary>
        [DllImport("KPDMSClient.dll", EntryPoint = "#1", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsLogin(
                    [MarshalAs(UnmanagedType.LPStr)] string login,
                    int loginLen,
                    [MarshalAs(UnmanagedType.LPStr)] string password,
                    int passwordLen,
                    [MarshalAs(UnmanagedType.LPStr)] string kpDbPath,
                    int kpDbPathLen,
                    out int token
            );

        [DllImport("KPDMSClient.dll", EntryPoint = "#2", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsLogout(int token);

        [DllImport("KPDMSClient.dll", EntryPoint = "#3", CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsCreateDocument(
                int token,
                int matterId,
                [MarshalAs(UnmanagedType.LPStr)] string comments,
                int commentsLen,
                [MarshalAs(UnmanagedType.LPStr)] string localization,
                int localizationLen,
                [MarshalAs(UnmanagedType.LPStr)] string kind,
                int kindLen,
                [MarshalAs(UnmanagedType.LPStr)] string fileName,
                int fileNameLen,
                [MarshalAs(UnmanagedType.LPStr)] string user,
                int userLen,
                int type,
                int libraryId,
                int incomeDate,
                int vindicationDate1,
                int vindicationDate2,
                double vindicationValue,
                [MarshalAs(UnmanagedType.LPStr)] string vindicationComments,
                int vindicationCommentsLen,
                [MarshalAs(UnmanagedType.LPStr)] string documentNumber,
                int documentNumberLen,
                [MarshalAs(UnmanagedType.LPStr)] string internalNumber,
                int internalNumberLen,
                [MarshalAs(UnmanagedType.LPStr)] string deleteOperationUser,
                int deleteOperationUserLen,
                int deleted,
                int webAccess,
                [MarshalAs(UnmanagedType.LPStr)] string link,
                int linkLen,
                [MarshalAs(UnmanagedType.LPStr)] string versionDescription,
                int versionDescriptionLen,
                out int id_in_documents,
                out int id_in_documents_versions

        );

        /// <summary>
        /// operations receives a pointer to a native buffer of operationsCount int values, which
        /// GetDocumentOperations copies into managed memory.
        /// </summary>
        [DllImport("KPDMSClient.dll", EntryPoint = "#4", CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsGetDocumentOperations(
                        int token,
                        int id,
                        [MarshalAs(UnmanagedType.LPStr)] string user,
                        int usrlen,
                        ref IntPtr operations,
                        out int operationsCount);

        [DllImport("KPDMSClient.dll", EntryPoint = "#5", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsInvokeDocumentOperation(int token, int id, [MarshalAs(UnmanagedType.LPStr)] string user, int usrlen, int operation);

        /// <summary>
        /// With no CharSet setting, dmsWrite and dmsCheckSave marshal their path with the DllImport
        /// default, which is ANSI.
        /// </summary>
        [DllImport("KPDMSClient.dll", EntryPoint = "#6", CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsWrite(int token, int id, string filePath, int filePathLen);

        [DllImport("KPDMSClient.dll", EntryPoint = "#7", CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsCheckSave(int token, int id, string filePath, int filePathLen);

        [DllImport("KPDMSClient.dll", EntryPoint = "#8", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsRead(int token, int id, string filePath, int filePathLen);

        [DllImport("KPDMSClient.dll", EntryPoint = "#9", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsServerSearch(int token, string value, int valueLen);

        [DllImport("KPDMSClient.dll", EntryPoint = "#14", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsServerNotificationsSend(int token, string type, int typeLen, int id);

        [DllImport("KPDMSClient.dll", EntryPoint = "#15", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern DmsReturnType dmsServerNotificationsCancel(int token, string type, int typeLen, int id);

        /// <summary>
        /// Every member marked Obsolete here throws InvalidOperationException immediately, without
        /// taking the lock or calling the native library. They fill the IDmsSynchronizerAccess
        /// members of the same names, which are also marked Obsolete.
        /// </summary>
        [Obsolete]
        public void RenameMatter(int id)
        {
            throw new InvalidOperationException("There is no RenameMatter method any more!");
        }

        [Obsolete]
        public void RenameClient(int id)
        {
            throw new InvalidOperationException("There is no RenameClient method any more!");
        }

        [Obsolete]
        public void SetClientChanged(int docVersionId)
        {
            throw new InvalidOperationException("There is no SetClientChanged method any more!");
        }

        [Obsolete]
        public void SetRootChanged()
        {
            throw new InvalidOperationException("There is no SetRootChanged method any more!");
        }

        [Obsolete]
        public void MoveMatter(int id, int newClientId)
        {
            throw new InvalidOperationException("There is no MoveMatter method any more!");
        }

        [Obsolete]
        public void DeleteFile(int id)
        {
            throw new InvalidOperationException("There is no DeleteFile method any more!");
        }

        [Obsolete]
        public bool LockFile(int id)
        {
            throw new InvalidOperationException("There is no LockFile method any more!");
        }

        [Obsolete]
        public bool HasFile(int id)
        {
            throw new InvalidOperationException("There is no HasFile method any more!");
        }

        [Obsolete]
        public int GetFileChangeId(int id)
        {
            throw new InvalidOperationException("There is no GetFileChangeId method any more!");
        }

        [Obsolete]
        public ulong GetFileSize(int id)
        {
            throw new InvalidOperationException("There is no GetFileSize method any more!");
        }

        [Obsolete]
        public void SetFileChanged(int id)
        {
            throw new InvalidOperationException("There is no SetFileChanged method any more!");
        }

        [Obsolete]
        public void MoveFile(int id, int newMatterId)
        {
            throw new InvalidOperationException("There is no MoveFile method any more!");
        }

        [Obsolete]
        public void SetFilePermission(int id, string user, int permission)
        {
            throw new InvalidOperationException("There is no SetFilePermission method any more!");
        }

        [Obsolete]
        public void UnlockFile(int id)
        {
            throw new InvalidOperationException("There is no UnlockFile method any more!");
        }

        [Obsolete]
        public List<DmsOperation> GetFileOperations(int docVersionId, string user)
        {
            throw new InvalidOperationException("There is no GetFileOperations method any more!");
        }

        [Obsolete]
        public void ClearCacheForUser(string user)
        {
            throw new InvalidOperationException("There is no ClearCacheForUser method any more!");
        }

        /// <summary>
        /// Creates a DMS document and returns only the id of its version record,
        /// id_in_documents_versions; the document id from the same call is not returned. Null
        /// strings are sent as empty with length 0. For example, fileName "a.docx" goes with length
        /// 6, and null goes as "" with 0.
        /// </summary>
        public int CreateFile(int token, int matterId, string comments, string localization, string kind, string fileName,
            int incomeDate, string user, int type, string internalNumber, string link, string opisWersji, bool wwwUdost)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - CreateFile {0}; {1}; {2}; {3}; {4}; {5}; {6}; {7}; {8}; {9};", matterId, comments, localization, kind, fileName, user, type, internalNumber, link, opisWersji);
                try
                {
                    if (opisWersji == null)
                        opisWersji = "";

                    int id_in_documents;
                    int id_in_documents_versions;
                    // Fields this method does not expose are sent as fixed values: -1 for
                    // libraryId, -700000 for both vindication dates, 0 for the vindication value
                    // and deleted, and empty strings with length 0. webAccess is wwwUdost
                    // inverted: true sends 0 and false sends 1.
                    handleDmsSynchronizerResult(dmsCreateDocument(
                        token,
                        matterId,
                        comments ?? "",
                        comments == null ? 0 : comments.Length,
                        localization ?? "",
                        localization == null ? 0 : localization.Length,
                        kind ?? "",
                        kind == null ? 0 : kind.Length,
                        fileName ?? "",
                        fileName == null ? 0 : fileName.Length,
                        user ?? "",
                        user == null ? 0 : user.Length,
                        type,
                        -1,//documentType,
                        incomeDate,
                        -700000,//vindicationDate1,
                        -700000,//vindicationDate2,
                        0,//  vindicationValue,
                        "", // vindicationComments,
                        0,
                        "",//documentNumber,
                        0,
                        internalNumber ?? "",
                        internalNumber == null ? 0 : internalNumber.Length,
                        "",//deleteOperationUser,
                        0,
                        0,//deleted,
                        wwwUdost ? 0 : 1,
                        link ?? "",
                        link == null ? 0 : link.Length,
                        opisWersji ?? "",//versionDescription,
                        opisWersji == null ? 0 : opisWersji.Length,
                        out id_in_documents,
                        out id_in_documents_versions));

                    return id_in_documents_versions;
                }
                catch (Exception e)
                {
                    // handleDmsSynchronizerException always throws, so callers receive the mapped
                    // exception, or e itself for the types it rethrows unchanged.
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Asks the DMS to run operation on a document version for user, passing the enum's int
        /// value. A null user fails at user.Length with NullReferenceException before the native
        /// call, and the general catch maps that to BOException "50072".
        /// </summary>
        public void InvokeFileOperation(int token, int docVersionId, string user, DmsOperation operation, int documentType)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - InvokeFileOperation {0}; {1}; {2}; {3};", docVersionId, user, operation, documentType);
                string path = "";
                int length = 0;
                try
                {
                    handleDmsSynchronizerResult(dmsInvokeDocumentOperation(token, docVersionId, user, user.Length, (int)operation));
                }
                catch (DmsSynchronizerGenericErrorException)
                {
                    // This catch precedes the general one, so a DMS generic error skips
                    // handleDmsSynchronizerException and leaves as DmsUserFriendlyException. An
                    // exception thrown here is not caught by the sibling catch below. With path
                    // empty, the message is the Klient text of BOException "50077".
                    throw new DmsUserFriendlyException(string.IsNullOrEmpty(path) ? new BOException("50077").Klient : path.Substring(0, length));
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Returns the DmsOperation values the native call reports for userLogin and the given
        /// version, in the order of the native buffer.
        /// </summary>
        public List<DmsOperation> GetDocumentOperations(string userLogin, int token, int docVersionId)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - GetOperations {0};", docVersionId);
                try
                {
                    IntPtr operations;
                    operations = new IntPtr();
                    int operationsCount;

                    // After DMS_OK, the native side has set operations to a buffer and
                    // operationsCount to its length. On any other result,
                    // handleDmsSynchronizerResult throws before the copy.
                    handleDmsSynchronizerResult(dmsGetDocumentOperations(token, docVersionId, userLogin, userLogin.Length, ref operations, out operationsCount));
                    int[] managedArray = new int[operationsCount];
                    Marshal.Copy(operations, managedArray, 0, operationsCount);
                    // Each int is cast to DmsOperation as is, so a number outside the enum's named
                    // values stays a raw enum value. A buffer of 3 ints gives a 3-element list in
                    // the same order.
                    return managedArray.Select(s => (DmsOperation)s).ToList();
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Logs in with the given credentials and database path, returns the new session token and
        /// stores it in this instance for ServerSearch and DispatchEvent. The trace records login
        /// and kpDbPath but not the password. A null argument fails at its Length before the native
        /// call and becomes BOException "50072".
        /// </summary>
        public int Login(string login, string password, string kpDbPath)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - Login {0}; {1};", login, kpDbPath);
                try
                {
                    int tok;

                    handleDmsSynchronizerResult(dmsLogin(login, login.Length, password, password.Length, kpDbPath, kpDbPath.Length, out tok));
                    this.tok = tok;
                    this.token = tok;
                    return tok;
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Ends the DMS session identified by the token parameter, which need not be the token
        /// stored in this instance.
        /// </summary>
        public void Logout(int token)
        {
            lock (syncObj) {
                try
                {
                    handleDmsSynchronizerResult(dmsLogout(token));
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Runs a server-side search for queryText using the stored token. A null queryText fails
        /// at its Length and becomes BOException "50072".
        /// </summary>
        public void ServerSearch(string queryText)
        {
            lock (syncObj)
            {
                try
                {
                    handleDmsSynchronizerResult(dmsServerSearch(token, queryText, queryText.Length));
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Sends a server notification of type dmsAlertType for entityId using the stored token.
        /// The native call takes the type before the id, the reverse of this method's parameters.
        /// </summary>
        public void DispatchEvent(int entityId, string dmsAlertType)
        {
            lock (syncObj)
            {
                try
                {
                    handleDmsSynchronizerResult(dmsServerNotificationsSend(token, dmsAlertType, dmsAlertType.Length, entityId));
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Fetches a document's content by having the native call write it to a fresh temporary
        /// file, then reading that file into memory.
        /// </summary>
        public byte[] Read(int token, int id)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - Read {0};", id);

                try
                {
                    // A new GUID per call keeps repeated reads from sharing a file name. The name
                    // is the 36-character GUID string with no extension, placed in TempDirectory.
                    string fullFilePath = Path.Combine(BOKonfiguracja.TempDirectory(), Guid.NewGuid().ToString());
                    try
                    {
                        handleDmsSynchronizerResult(dmsRead(token, id, fullFilePath, fullFilePath.Length));

                        return File.ReadAllBytes(fullFilePath);
                    }
                    finally
                    {
                        // Runs whether the native call or the read fails. File.Delete does nothing
                        // when the file does not exist, so a failed native call still surfaces its
                        // own exception.
                        File.Delete(fullFilePath);
                    }
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Uploads data by writing it to a temporary file whose path the native call reads, and
        /// removes the file in the finally block once that call returns. Null data fails in
        /// File.WriteAllBytes and becomes BOException "50072".
        /// </summary>
        public void Write(int token, int id, byte[] data)
        {
            lock (syncObj)
            {
                logger.Trace("DMS - Write {0};", id);
                try
                {
                    var path = Path.Combine(BOKonfiguracja.TempDirectory(), Guid.NewGuid().ToString());
                    File.WriteAllBytes(path, data);
                    var file = new FileInfo(path);

                    //for .doc files needed for word extensions
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT) //pod Mono brak GetAccessControl
                    {
                    // Turning access-rule protection off lets the temporary file take the access
                    // rules inherited from its directory, and SetAccessControl applies that change
                    // to the file.
                    var acl = file.GetAccessControl();
                    acl.SetAccessRuleProtection(false, true);
                    file.SetAccessControl(acl);
                    file.GetAccessControl().SetAuditRuleProtection(false, true);
                    }

                    try
                    {
                        handleDmsSynchronizerResult(dmsWrite(token, id, path, path.Length));
                    }
                    finally
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception e)
                {
                    handleDmsSynchronizerException(e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Turns a native result into control flow: DMS_OK returns, each known error code throws
        /// its own exception, and any value without a case throws the base
        /// DmsSynchronizerException. Every result is first written to the debug log.
        /// </summary>
        private void handleDmsSynchronizerResult(DmsReturnType receivedValue)
        {
            logger.Debug(String.Format("DMS {0};", receivedValue));

            switch (receivedValue)
            {
                case DmsReturnType.DMS_FILE_ALREADY_EXISTS:
                    throw new DmsSynchronizerFileAlreadyExistsException();
                case DmsReturnType.DMS_FILE_ALREADY_LOCKED:
                    throw new DmsSynchronizerFileAlreadyLockedException();
                case DmsReturnType.DMS_GENERIC_ERROR:
                    throw new DmsSynchronizerGenericErrorException();
                case DmsReturnType.DMS_INVALID_ID:
                    throw new DmsSynchronizerInvalidIdException();
                case DmsReturnType.DMS_NET_ERROR:
                    throw new DmsSynchronizerNetErrorException();
                case DmsReturnType.DMS_UNKNOWN_FILE_OPERATION:
                    throw new DmsSynchronizerUnknownFileOperationException();
                case DmsReturnType.DMS_FILE_OPERATION_FAILED:
                    throw new DmsSynchronizerFileOperationFailedException();
                case DmsReturnType.DMS_FILE_OPERATION_FAILED_NO_PERMISSION:
                    // The no-permission code is raised as DmsDeadLockException with
                    // DealLockType.State, not as
                    // DmsSynchronizerFileOperationFailedNoPermissionException. Callers catching
                    // DmsSynchronizerException therefore do not see it.
                    throw new DmsDeadLockException(DealLockType.State);
                case DmsReturnType.DMS_INVALID_TOKEN:
                    throw new DmsSynchronizerInvalidTokenException();
                case DmsReturnType.DMS_OK:
                    return;
                default:
                    throw new DmsSynchronizerException();
            }
        }

        /// <summary>
        /// Rethrows exception so the catch clauses can sort it by type, which means this method
        /// never returns normally. Narrower types must stay above broader ones: the DMS subclasses
        /// above DmsSynchronizerException, and DllNotFoundException, itself a SystemException,
        /// above SystemException.
        /// </summary>
        private void handleDmsSynchronizerException(Exception exception)
        {
            logger.DebugException("DMS - handle exception " + exception.Message + " " + exception.InnerException, exception);
            try
            {
                throw exception;
            }
            catch (DmsSynchronizerGenericErrorException e)
            {
                // Generic DMS errors become BOException "50077", with the original as the inner
                // exception.
                throw new BOException("50077", e);
            }
            catch (DmsSynchronizerNetErrorException e)
            {
                // Network errors become BOException "50075".
                throw new BOException("50075", e);
            }
            catch (DmsSynchronizerFileAlreadyExistsException e)
            {
                // The file-exists message is carried over as the user-facing text.
                throw new DmsUserFriendlyException(e.Message);
            }
            catch (DmsDeadLockException e)
            {
                // DmsDeadLockException does not derive from DmsSynchronizerException, so it needs
                // its own clause to pass through unchanged.
                throw e;
            }
            catch (DmsSynchronizerFileOperationFailedNoPermissionException e)
            {
                throw e;
            }
            catch (DmsSynchronizerException e)
            {
                // Remaining DMS exceptions, such as invalid token, invalid id or already locked,
                // pass through unchanged.
                throw e;
            }
            catch (DllNotFoundException e)
            {
                // Raised at the first native call when the library cannot be loaded, and mapped to
                // BOException "50073".
                throw new BOException("50073", e);
            }
            catch (SystemException e)
            {
                // Other runtime failures, such as I/O errors on the temporary files or null
                // arguments, become BOException "50072".
                throw new BOException("50072", e);
            }
            catch (Exception e)
            {
                // Anything else becomes BOException "50074".
                throw new BOException("50074", e);
            }
        }
    }

    public class DmsSynchronizerAccessMock : IDmsSynchronizerAccess
    {
        public int CreateFile(int token, int matterId, string comments, string localization, string kind, string fileName,
            int incomeDate, string user, int type, string internalNumber, string link, string opisWersji, bool wwwUdost)
        {
            throw new NotImplementedException();
        }

        public void InvokeFileOperation(int token, int docVersionId, string user, DmsOperation operation, int documentType)
        {
            throw new NotImplementedException();
        }

        public int Login(string login, string password, string kpDbPath)
        {
            throw new NotImplementedException();
        }

        public void Logout(int token)
        {
            throw new NotImplementedException();
        }

        public void ServerSearch(string queryText)
        {
            throw new NotImplementedException();
        }

        public void DispatchEvent(int entityId, string dmsAlertType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This public void method is not the interface member. Calls through
        /// IDmsSynchronizerAccess reach the explicit implementation below, which returns
        /// List&lt;DmsOperation&gt;.
        /// </summary>
        public void GetDocumentOperations(string userLogin, int token, int docVersionId)
        {
            throw new NotImplementedException();
        }

        List<DmsOperation> IDmsSynchronizerAccess.GetDocumentOperations(string userLogin, int token, int docVersionId)
        {
            throw new NotImplementedException();
        }

        public void ClearCacheForUser(string user)
        {
            throw new NotImplementedException();
        }

        public void DeleteFile(int id)
        {
            throw new NotImplementedException();
        }

        public int GetFileChangeId(int id)
        {
            throw new NotImplementedException();
        }

        public ulong GetFileSize(int id)
        {
            throw new NotImplementedException();
        }

        public bool HasFile(int id)
        {
            throw new NotImplementedException();
        }

        public bool LockFile(int id)
        {
            throw new NotImplementedException();
        }

        public void MoveFile(int id, int newMatterId)
        {
            throw new NotImplementedException();
        }

        public void MoveMatter(int id, int newClientId)
        {
            throw new NotImplementedException();
        }

        public byte[] Read(int token, int id)
        {
            throw new NotImplementedException();
        }

        public void RenameClient(int id)
        {
            throw new NotImplementedException();
        }

        public void RenameMatter(int id)
        {
            throw new NotImplementedException();
        }

        public void SetClientChanged(int clientId)
        {
            throw new NotImplementedException();
        }

        public void SetFileChanged(int id)
        {
            throw new NotImplementedException();
        }

        public void SetFilePermission(int id, string user, int permission)
        {
            throw new NotImplementedException();
        }

        public void SetRootChanged()
        {
            throw new NotImplementedException();
        }

        public void UnlockFile(int id)
        {
            throw new NotImplementedException();
        }

        public void Write(int token, int id, byte[] data)
        {
            throw new NotImplementedException();
        }

        public List<DmsOperation> GetFileOperations(int docVersionId, string user)
        {
            throw new NotImplementedException();
        }
    }
}
