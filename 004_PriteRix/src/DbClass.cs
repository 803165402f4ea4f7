/*
 * Wraps the native ace64 database engine: tables are opened by alias through P/Invoke, tracked in
 * an in-memory list, and then read, written, searched, locked and indexed. Most public methods act
 * on a shared current selection rather than taking a table argument. Initialize must run first; it
 * sets engine-wide date and deletion settings, opens a local connection, creates the table and
 * query lists and sets the lock wait. OpenFile is the common path behind the open methods: it
 * picks a connection, opens the DBF with its CDX, tags the handle as a table and records alias,
 * path and first index. ActivateAlias, SetIndex, ActivateQuery and sx_Select change the current
 * file and index handles, which navigation, field access, seeks, scopes and locks then use;
 * RecLock and BuildTempIndex save and restore that selection around their own work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PriteRix.Classes;
using static PriteRix.Classes.Logger;

namespace PriteRix
{
    /// <summary>
    /// Each instance holds its own engine state: the open-table list, saved queries, connection
    /// handles and the current selection. Every IntPtr here is a native engine handle, and
    /// IntPtr.Zero means none.
    /// </summary>
    public class DbClass
    {
        #region Reserved space (db)
        //To access at the variables in the class Global
        private Global _global = null;
        /// <summary>
        /// Supplies the ini reader, the company parameters (path, short name, module flags) and the
        /// DB reference that SeekKey and others call through. It must be assigned before Initialize
        /// or any open.
        /// </summary>
        public Global Global
        {
            get { return _global; }
            set { _global = value; }
        }
        //To access at the variables in the class Tools
        private Tools _tools = null;
        /// <summary>
        /// Must be assigned before Initialize, which reads UseIniFile and Val through it. It is
        /// also used for exclusive-open checks, padding query names, temporary paths and creating
        /// folders.
        /// </summary>
        public Tools Tools
        {
            get { return _tools; }
            set { _tools = value; }
        }
        //To retrieve the description of error occurring in ADS access
        public string LastErrorMessage
        {
            // Set by OpenFile, GetTableHandleFromAliasBad, the catches in the field read and write
            // methods, and RecLock. A success never clears it, so it may still describe an earlier
            // failure.
            get;
            set;
        }

        #endregion

        #region Advantage Clases
        /// <summary>
        /// Index kinds accepted by sx_Index: IDX_UNIQUE maps to ADS_UNIQUE, IDX_EMPTY to ADS_CUSTOM
        /// and IDX_NONE to ADS_DEFAULT.
        /// </summary>
        private const int IDX_NONE = 0;
        private const int IDX_UNIQUE = 1;
        private const int IDX_EMPTY = 2;
        private const int ADS_NONE = 0;
        /// <summary>
        /// Open modes used inside this class. OpenFile turns EXCLUSIVE into ADS_EXCLUSIVE and any
        /// other value, READONLY included, into ADS_SHARED.
        /// </summary>
        private const int READWRITE = 0;
        private const int READONLY = 1;
        private const int EXCLUSIVE = 2;
        /// <summary>
        /// The width that query names are padded or cut to. It is also the capacity of the
        /// index-handle arrays in AddQuery and sx_Index and the tag-name buffer size.
        /// </summary>
        private const int MAX_STR_LEN = 25;
        /// <summary>
        /// Open option bit flags. ADS_READONLY is also tested against AdsGetTableOpenOptions in
        /// RecLock and IsOpenFileReadOnly.
        /// </summary>
        private const int ADS_EXCLUSIVE = 0x0001;
        private const int ADS_READONLY = 0x0002;
        private const int ADS_SHARED = 0x0004;
        private const int ADS_CLIPPER_MEMOS = 0x0008;
        private const int ADS_DEFAULT = 0x0000;
        private const int ADS_DATABASE_TABLE = 0;
        private const int ADS_NTX = 1;
        private const int ADS_CDX = 2;
        private const int ADS_ADT = 3;
        private const UInt16 ADS_ANSI = 1;
        private const UInt16 ADS_OEM = 2;
        private const int ADS_CHECKRIGHTS = 0x0001;
        private const int ADS_IGNORERIGHTS = 0x0002;
        private const int ADS_COMPATIBLE_LOCKING = 0;
        private const int ADS_PROPRIETARY_LOCKING = 1;
        private const int ADS_SOFTSEEK = 0x0001;
        private const int ADS_HARDSEEK = 0x0002;
        private const int ADS_SEEKGT = 0x0004;
        /// <summary>
        /// Handle-type values. OpenFile stores ADS_TABLE as each table handle's user value, and
        /// ActivateAlias reads it back to tell tables from other handles.
        /// </summary>
        private const int ADS_TABLE = 2;
        private const int ADS_INDEX_ORDER = 3;
        private const int ADS_STATEMENT = 4;
        private const int ADS_CURSOR = 5;
        private const int ADS_DICTIONARY_CONNECTION = 6;
        private const int ADS_DICTIONARY = 7;
        /// <summary>
        /// Only ADS_LOCAL_SERVER is passed when connecting in this class.
        /// </summary>
        private const Int16 ADS_LOCAL_SERVER = 0x0001;
        private const Int16 ADS_REMOTE_SERVER = 0x0002;
        private const Int16 ADS_AIS_SERVER = 0x0004;
        /// <summary>
        /// RecNo reads record numbers with ADS_IGNOREFILTERS, while the record counts use
        /// ADS_RESPECTSCOPES.
        /// </summary>
        private const UInt16 ADS_RESPECTFILTERS = 1;
        private const UInt16 ADS_IGNOREFILTERS = 2;
        private const UInt16 ADS_RESPECTSCOPES = 3;
        private const int ADS_TYPE_UNKNOW = 0;
        private const int ADS_LOGICAL = 1;
        private const int ADS_NUMERIC = 2;
        private const int ADS_DATE = 3;
        private const int ADS_STRING = 4;
        private const int ADS_MEMO = 5;
        private const int ADS_BINARY = 6;
        private const int ADS_IMAGE = 7;
        private const int ADS_VARCHAR = 8;
        private const int ADS_COMPACTDATE = 9;
        private const int ADS_DOUBLE = 10;
        private const int ADS_INTEGER = 11;
        private const int ADS_SHORTINT = 12;
        private const int ADS_TIME = 13;
        private const int ADS_TIMESTAMP = 14;
        /// <summary>
        /// Seeks and scopes in this class always pass their keys as ADS_STRINGKEY.
        /// </summary>
        private const int ADS_RAWKEY = 1;
        private const int ADS_STRINGKEY = 2;
        private const int ADS_DOUBLEKEY = 4;
        private const int ADS_CURSOR_READONLY = 1;
        private const int ADS_CURSOR_READWRITE = 2;
        private const int ADS_BASENAME = 1;
        private const int ADS_BASENAMEANDEXT = 2;
        private const int ADS_FULLPATHNAME = 3;
        private const int ADS_DATADICTIONARY_NAME = 4;
        /// <summary>
        /// Selects which end of an index scope is read or set.
        /// </summary>
        private const int ADS_TOP = 1;
        private const int ADS_BOTTOM = 2;
        private const int ADS_ASCENDING = 0;
        /// <summary>
        /// Index option bits that CreateNewIndexes and sx_Index combine. For example, a unique
        /// descending compound tag gets 0x0001 | 0x0002 | 0x0008 = 0x000B.
        /// </summary>
        private const int ADS_UNIQUE = 0x0001;
        private const int ADS_COMPOUND = 0x0002;
        private const int ADS_CUSTOM = 0x0004;
        private const int ADS_DESCENDING = 0x0008;
        private const int ADS_USER_DEFINED = 0x0010;
        /// <summary>
        /// AE_TABLE_READONLY stops RecordAdd's retries at once. AE_TABLE_NOT_SHARED, and in the
        /// first attempt AE_IS_CURSOR_HANDLE, count as a successful lock.
        /// </summary>
        private const int AE_SUCCESS = 0;
        private const int AE_TABLE_READONLY = 5072; // 0x00001390
        private const int AE_TABLE_NOT_SHARED = 5064; // 0x00001388
        private const int AE_IS_CURSOR_HANDLE = 5115; // 0x000013BB
        /// <summary>
        /// ActivateQuery sets its filters with ADS_RESOLVE_DYNAMIC.
        /// </summary>
        private const int ADS_RESOLVE_IMMEDIATE = 0x0001;
        private const int ADS_RESOLVE_DYNAMIC = 0x0002;
        #endregion

        /// <summary>
        /// Registry of the tables this instance opened or created. Alias lookups take the first
        /// matching entry, and CloseAlias, FileCloseAll and FilesOpenAll remove entries. It stays
        /// null until Initialize runs.
        /// </summary>
        private List<AdsPropertyClass> colAdsTable;
        /// <summary>
        /// Saved query definitions keyed by padded name. AddQuery keeps at most one entry per name.
        /// </summary>
        private List<QueryClass> colAdsQuery;
        /// <summary>
        /// Seconds that LockTable and LockRecord keep retrying; 0 means a single attempt.
        /// </summary>
        private int LockTimeOut;

        /// <summary>
        /// Used by OpenFile for USERS and LICENSES when it is non-zero; otherwise those aliases go
        /// through HandleLocalConnection.
        /// </summary>
        private IntPtr HandleStartUserInClientServerConnection = IntPtr.Zero;
        /// <summary>
        /// Opened by Initialize on the root of the Windows folder's drive, for example C:\.
        /// ExecuteSQL falls back to it.
        /// </summary>
        private IntPtr HandleLocalConnection = IntPtr.Zero;
        /// <summary>
        /// Created on demand by the first OpenFile of another alias while the company path is set.
        /// CreateSqlStatement, CreateNewTable and GetAlias use it.
        /// </summary>
        private IntPtr HandleDossierConnection = IntPtr.Zero;
        /// <summary>
        /// The current selection shared by most methods: the file handle, the index handle that
        /// navigation prefers when it is non-zero, and the alias text. ActivateAlias, SetIndex,
        /// ActivateQuery and sx_Select change them.
        /// </summary>
        private IntPtr CurrentSelectedFileHandle = IntPtr.Zero;
        private IntPtr CurrentSelectedIndexHandle = IntPtr.Zero;
        private string CurrentSelectedFileAlias = "";
        /// <summary>
        /// Set by ActivateQuery to the padded name of the last query it applied.
        /// </summary>
        private string CurrentQueryName = "";

        /// <summary>
        /// Native entry points in ace64.dll. Each integer result is an engine error code, where
        /// AE_SUCCESS (0) means success.
        /// </summary>
        [DllImport("ace64.dll")]
        private static extern int AdsSetDateFormat(byte[] pucFormat);
        [DllImport("ace64.dll")]
        private static extern int AdsCloseAllTables();
        [DllImport("ace64.dll")]
        private static extern int AdsSetEpoch(int usCentury);
        [DllImport("ace64.dll")]
        private static extern int AdsShowDeleted(int bShowDeleted);
        [DllImport("ace64.dll")]
        private static extern int AdsConnect26(string pucServerName, int usServerTypes, out IntPtr phConnect);
        [DllImport("ace64.dll")]
        private static extern int AdsCacheOpenCursors(int usOpen);
        [DllImport("ace64.dll")]
        private static extern long AdsEnableEncryption(long hTable, string pucPassword);
        [DllImport("ace64.dll")]
        private static extern int AdsOpenTable(IntPtr hConnect, string pucName, string pucAlias, int usTableType, ushort usCharType, int usLockType, int usCheckRights, int ulOptions, out IntPtr phTable);
        [DllImport("ace64.dll")]
        private static extern int AdsGetAllTables(out IntPtr[] ahTables, byte[] pusArrayLen);
        /// <summary>
        /// Imports declared with an out byte buffer are called with the first element of a
        /// preallocated byte array as the buffer start. The ref length carries the buffer size in
        /// and the written length out.
        /// </summary>
        [DllImport("ace64.dll")]
        private static extern int AdsGetTableAlias(IntPtr hTable, out byte pucAlias, ref int pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetHandleLong(IntPtr hObj, out IntPtr pulVal);
        [DllImport("ace64.dll")]
        private static extern long AdsGetLastError(long pulErrCode, string pucBuf, int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern long AdsGetErrorString(long ulErrCoden, string pucBuf, int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsSetHandleLong(IntPtr hObj, int ulVal);
        /// <summary>
        /// Called with the first slot of an IntPtr array in the same way. pusArrayLen goes in as
        /// the array capacity and comes back as the number of indexes reported.
        /// </summary>
        [DllImport("ace64.dll")]
        private static extern int AdsGetAllIndexes(IntPtr hTable, out IntPtr ahIndex, ref int pusArrayLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetRecordCount(IntPtr hTable, ushort usFilterOption, out IntPtr pulCount);
        [DllImport("ace64.dll")]
        private static extern int AdsGetRecordLength(IntPtr hTable, ref int pulLength);
        [DllImport("ace64.dll")]
        private static extern int AdsEnableEncryption(IntPtr hTable, string pucPassword);
        [DllImport("ace64.dll")]
        private static extern int AdsLocate(IntPtr hTable, string pucExpr, int bForward, out IntPtr pbFound);
        [DllImport("ace64.dll")]
        private static extern int AdsContinue(IntPtr hTable, out IntPtr pbFound);
        [DllImport("ace64.dll")]
        private static extern int AdsGotoTop(IntPtr hObj);
        [DllImport("ace64.dll")]
        private static extern int AdsGotoBottom(IntPtr hObj);
        [DllImport("ace64.dll")]
        private static extern int AdsAtEOF(IntPtr hTable, out IntPtr pbEof);
        [DllImport("ace64.dll")]
        private static extern int AdsAtBOF(IntPtr hTable, out IntPtr pbEof);
        [DllImport("ace64.dll")]
        private static extern int AdsGetFieldType(IntPtr hTable, byte[] pucFldName, out IntPtr pusType);
        [DllImport("ace64.dll")]
        private static extern int AdsGetDouble(IntPtr hTable, byte[] pucFldName, ref double pdValue);
        [DllImport("ace64.dll")]
        private static extern int AdsGetDateFormat(byte[] pucFormat, out IntPtr pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetDate(IntPtr hTable, byte[] pucFldName, byte[] pucBuf, out IntPtr pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetLogical(IntPtr hTable, byte[] pucFldName, out IntPtr epbValue);
        [DllImport("ace64.dll")]
        private static extern int AdsSkip(IntPtr hObj, int lRecs);
        [DllImport("ace64.dll")]
        private static extern int AdsGetString(IntPtr hTable, byte[] pucFldName, out byte pucBuf, ref int pulLen, ushort usOption);
        [DllImport("ace64.dll")]
        private static extern int AdsSeek(IntPtr hIndex, byte[] pucKey, int usKeyLen, int usDataType, int usSeekType, out IntPtr pbFound);
        [DllImport("ace64.dll")]
        private static extern int AdsCreateSQLStatement(IntPtr hConnect, out IntPtr phStatement);
        [DllImport("ace64.dll")]
        private static extern int AdsClearSQLParams(IntPtr hStatement);
        [DllImport("ace64.dll")]
        private static extern int AdsGetFieldLength(IntPtr hTable, byte[] pucFldName, out IntPtr pulLength);
        [DllImport("ace64.dll")]
        private static extern int AdsStmtSetTableRights(IntPtr hStatement, int usCheckRights);
        [DllImport("ace64.dll")]
        private static extern int AdsStmtSetTableCharType(IntPtr hStatement, int usCharType);
        [DllImport("ace64.dll")]
        private static extern int AdsStmtSetTableReadOnly(IntPtr hStatement, int usReadOnly);
        [DllImport("ace64.dll")]
        private static extern int AdsGetTableFilename(IntPtr hTable, int usOption, byte[] pucName, ref int pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsExecuteSQL(IntPtr hStatement, out IntPtr phCursor);
        [DllImport("ace64.dll")]
        private static extern int AdsPrepareSQL(IntPtr hStatement, byte[] pucSQL);
        [DllImport("ace64.dll")]
        private static extern int AdsStmtSetTableLockType(IntPtr hStatement, int usLockType);
        [DllImport("ace64.dll")]
        private static extern int AdsGetDeleted(byte[] pbShowDeleted);
        [DllImport("ace64.dll")]
        private static extern int AdsGetNumFields(IntPtr hTable, out IntPtr pusCount);
        [DllImport("ace64.dll")]
        private static extern int AdsGetFieldName(IntPtr hTable, int usFld, byte[] pucName, ref int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetLastError(out IntPtr pulErrCode, byte[] pucBuf, ref int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetErrorString(int ulErrCode, out byte[] pucBuf, out IntPtr pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetErrorString(int ulErrCode, byte[] pucBuf, ref int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsCloseSQLStatement(IntPtr hStatement);
        [DllImport("ace64.dll")]
        private static extern int AdsStmtSetTableType(IntPtr hStatement, int usTableType);
        [DllImport("ace64.dll")]
        private static extern int AdsGetEpoch(out IntPtr pusCentury);
        [DllImport("ace64.dll")]
        private static extern int AdsCloseTable(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsIsIndexCompound(IntPtr hIndex, out IntPtr pbCompound);
        [DllImport("ace64.dll")]
        private static extern int AdsGetIndexName(IntPtr hIndex, byte[] pucName, ref int pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsCloseIndex(IntPtr hIndex);
        [DllImport("ace64.dll")]
        private static extern int AdsGetRecordNum(IntPtr hTable, int usFilterOption, out IntPtr pulRec);
        [DllImport("ace64.dll")]
        private static extern int AdsGetRecord(IntPtr hTable, byte[] pucRec, ref int pulLen);
        [DllImport("ace64.dll")]
        private static extern int AdsSetRecord(IntPtr hObj, byte[] pucRec, ref int ulLeng);
        [DllImport("ace64.dll")]
        private static extern int AdsGotoRecord(IntPtr hTable, int ulRec);
        [DllImport("ace64.dll")]
        private static extern int AdsGetIndexHandle(IntPtr hTable, byte[] pucIndexOrder, out IntPtr phIndex);
        [DllImport("ace64.dll")]
        private static extern int AdsClearAOF(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsSetAOF(IntPtr hTable, string pucFilter, int usResolve);
        [DllImport("ace64.dll")]
        private static extern int AdsIsIndexDescending(IntPtr hIndex, out IntPtr pbDescending);
        [DllImport("ace64.dll")]
        private static extern int AdsSetScope(IntPtr hIndex, ushort usScopeOption, byte[] pucScope, int usScopeLen, int usDataType);
        [DllImport("ace64.dll")]
        private static extern int AdsAppendRecord(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsSetString(IntPtr htable, byte[] pucFldName, byte[] pucBuff, int ulLen);
        [DllImport("ace64.dll")]
        private static extern int AdsSetDouble(IntPtr hTable, byte[] pucFldName, double dValue);
        [DllImport("ace64.dll")]
        private static extern int AdsSetLogical(IntPtr hTable, byte[] pucFldName, int bValue);
        [DllImport("ace64.dll")]
        private static extern int AdsSetDate(IntPtr hTable, byte[] pucFldName, byte[] pucValue, int uLen);
        [DllImport("ace64.dll")]
        private static extern int AdsSetBinary(IntPtr hTable, byte[] pucFldName, int usBinaryType, int ulTotalLength, int ulOffset, byte[] pucBuf, int ulLen);
        [DllImport("ace64.dll")]
        private static extern int AdsIsTableEncrypted(IntPtr hTable, byte[] pbEncrypted);
        [DllImport("ace64.dll")]
        private static extern int AdsGetVersion(byte[] pulMajor, byte[] pulMinor, byte[] pucLetter, byte[] pucDesc, byte[] pusDescLen);
        [DllImport("ace64.dll")]
        private static extern int AdsUnlockTable(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsFlushFileBuffers(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsGetFieldNum(IntPtr hTable, byte[] pucFldName, out IntPtr pusNum);
        [DllImport("ace64.dll")]
        private static extern int AdsCreateTable(IntPtr hConnect, byte[] pucName, byte[] pucAlias, int usTableType, int usCharType, int usLockType, int udCheckRights, int usMemoSize, byte[] pucFields, out IntPtr phTable);
        [DllImport("ace64.dll")]
        private static extern int AdsCreateIndex(IntPtr hObj, byte[] pucFileName, byte[] pucTag, byte[] pucKeyExpr, byte[] pucConditions, byte[] pucWhile, int ulOptions, out IntPtr phIndex);
        [DllImport("ace64.dll")]
        private static extern int AdsGetIndexOrderByHandle(IntPtr hIndex, out IntPtr pusIndexOrder);
        [DllImport("ace64.dll")]
        private static extern int AdsGetIndexHandleByOrder(IntPtr hTable, int usIndexOrder, out IntPtr phIndex);
        [DllImport("ace64.dll")]
        private static extern int AdsDeleteRecord(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsGetRecordCount(IntPtr hObj, int usFilterOptions, out IntPtr pulCount);
        [DllImport("ace64.dll")]
        private static extern int AdsLockTable(IntPtr hTable);
        [DllImport("ace64.dll")]
        private static extern int AdsGetTableOpenOptions(IntPtr hTable, out int pulOptions);
        [DllImport("ace64.dll")]
        private static extern int AdsGetNumLocks(IntPtr hTable, out int pulNum);
        [DllImport("ace64.dll")]
        private static extern int AdsLockRecord(IntPtr hTable, int ulRec);
        [DllImport("ace64.dll")]
        private static extern int AdsExtractKey(IntPtr hIndex, byte[] pucKey, ref int pusLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetScope(IntPtr hIndex, int usScopeOption, byte[] pucScope, ref int pusBufLen);
        [DllImport("ace64.dll")]
        private static extern int AdsGetIndexExpr(IntPtr hIndex, byte[] pucExpr, ref int pusLen);

        /// <summary>
        /// Sets engine-wide options before any connection exists, opens the local connection and
        /// creates the two lists. Every open, lookup and query method uses those lists, so calling
        /// one before Initialize throws NullReferenceException.
        /// </summary>
        public void Initialize()
        {
            int result = 0;
            // Dates are exchanged as ten ASCII characters in day/month/year order. GetFieldValue
            // reads dates into a 10-byte buffer that depends on this width.
            byte[] dateFormat = new ASCIIEncoding().GetBytes("DD/MM/YYYY");
            result = AdsSetDateFormat(dateFormat);
            // Sets the engine's epoch, which governs how two-digit years are expanded.
            result = AdsSetEpoch(2000);
            // Deleted records are hidden from navigation and counts for the whole engine session.
            result = AdsShowDeleted(0);
            result = AdsCacheOpenCursors(0);
            // windir is unset off Windows; the temporary folder's root is used then.
            result = AdsConnect26(new DirectoryInfo(Environment.GetEnvironmentVariable("windir", EnvironmentVariableTarget.Machine) ?? Path.GetTempPath()).Root.Name, ADS_LOCAL_SERVER, out HandleLocalConnection);
            colAdsTable = new List<AdsPropertyClass>();
            colAdsQuery = new List<QueryClass>();
            // The LockTimeOut key in the Connection section is used when the ini is in use and the
            // value isn't blank; Tools.Val turns its text into a number. Otherwise the wait is 2
            // seconds.
            if (Tools.UseIniFile && Global.WinbooksIni.ReadValue("Connection", "LockTimeOut").Trim() != "")
            {
                sx_SetLockTimeOut(Tools.Val(Global.WinbooksIni.ReadValue("Connection", "LockTimeOut")));
            }
            else
            {
                sx_SetLockTimeOut(2);
            }
        }

        /// <summary>
        /// The value is in seconds. LockTable and LockRecord compute a deadline of TickCount plus
        /// this value times 1000, so 2 gives a 2000 ms retry window and 0 turns retrying off.
        /// </summary>
        public void sx_SetLockTimeOut(int nbrSeconds)
        {
            LockTimeOut = nbrSeconds;
        }

        /// <summary>
        /// Accepts only SHARED or EXCLUSIVE, in any case; other modes and missing files return
        /// false before the engine is touched. The index path is the upper-cased file path with
        /// .DBF replaced, so c:\data\act.dbf becomes C:\DATA\ACT.CDX. OpenFile skips the index when
        /// that file doesn't exist.
        /// </summary>
        public bool OpenFileExternal(string AliasName, string FileName, string WhichMode)
        {
            int openMode;
            switch (WhichMode.ToUpper())
            {
                case "SHARED":
                    openMode = READWRITE;
                    break;
                case "EXCLUSIVE":
                    openMode = EXCLUSIVE;
                    break;
                default:
                    return false;
            }
            if (!File.Exists(FileName))
            {
                return false;
            }
            string indexName = FileName.ToUpper().Replace(".DBF", ".CDX");
            long result = OpenFile(FileName, indexName, AliasName, openMode);
            return result.Equals(1L);
        }

        /// <summary>
        /// The common open path. It returns 1 on success, or 0 on failure with LastErrorMessage
        /// set. A table already registered under the same alias is closed first, so reopening an
        /// alias replaces its handle.
        /// </summary>
        private int OpenFile(string filename, string indexname, string alias, int openmode)
        {
            IntPtr connection = IntPtr.Zero;
            IntPtr tableHandle = IntPtr.Zero;
            // The capacity for index handles; AdsGetAllIndexes overwrites it with the number
            // found.
            int indexCount = 15;
            int result = 0;
            int options = openmode == EXCLUSIVE ? ADS_EXCLUSIVE : ADS_SHARED;
            // USERS and LICENSES go through the client-server connection when one exists, else
            // through the local one. This test ignores case.
            if (alias.ToUpper().Equals("USERS") || alias.ToUpper().Equals("LICENSES"))
            {
                if (HandleStartUserInClientServerConnection != IntPtr.Zero)
                {
                    connection = HandleStartUserInClientServerConnection;
                }
                else
                {
                    connection = HandleLocalConnection;
                }
            }
            else if (!string.IsNullOrEmpty(Global.SocParam.PathName) && HandleDossierConnection == IntPtr.Zero)
            {
                // The company connection is made once, by the first other alias opened while
                // SocParam.PathName is set. If it can't be made, the engine's error text and code
                // go into LastErrorMessage as 'text (Code: n)' and the open fails.
                result = AdsConnect26(Global.SocParam.PathName, ADS_LOCAL_SERVER, out HandleDossierConnection);
                if (HandleDossierConnection == IntPtr.Zero)
                {
                    LastErrorMessage = string.Format("{0} (Code: {1})", ConvertADSErrNumToString(result), result);
                    return 0;
                }
                if (new FileInfo(filename).Directory.Equals(Global.SocParam.PathName))
                {
                    connection = HandleDossierConnection;
                }
            }
            // An alias that got no connection above uses the company connection, even while that
            // handle is still IntPtr.Zero.
            if (connection == IntPtr.Zero)
            {
                connection = HandleDossierConnection;
            }
            // Refuses a file that Tools reports as held exclusively. USERS (exact upper case) and
            // aliases ending in PARAM are exempt.
            if (!alias.Equals("USERS") && !alias.EndsWith("PARAM") && Tools.IsFileOpenInExclusive(filename))
            {
                LastErrorMessage = "File early opend in exclusive mode";
                return 0;
            }
            // Closes a previous table under this alias so that the new handle replaces it in
            // colAdsTable.
            CloseAlias(alias);
            // Opens the file as a CDX table with ANSI characters, compatible locking and rights
            // checking off. options is either ADS_EXCLUSIVE or ADS_SHARED.
            result = AdsOpenTable(connection, filename, alias, ADS_CDX, ADS_ANSI, ADS_COMPATIBLE_LOCKING, ADS_IGNORERIGHTS, options, out tableHandle);
            if (!result.Equals(AE_SUCCESS))
            {
                LastErrorMessage = "File can't be open in asked mode";
                return 0;
            }
            if (tableHandle != IntPtr.Zero)
            {
                // Stores ADS_TABLE as the handle's user value. ActivateAlias reads it back to
                // decide whether to restore the alias's saved index.
                result = AdsSetHandleLong(tableHandle, ADS_TABLE);
            }
            IntPtr recordCount = IntPtr.Zero;
            result = AdsGetRecordCount(tableHandle, ADS_IGNOREFILTERS, out recordCount);
            IntPtr[] indexHandles = new IntPtr[indexCount];
            // Indexes are only listed when the index file exists, and an open table that then
            // reports none makes the call fail. With no index file, indexHandles[0] stays
            // IntPtr.Zero and the table is navigated without an index.
            if (!string.IsNullOrEmpty(indexname) && File.Exists(indexname))
            {
                result = AdsGetAllIndexes(tableHandle, out indexHandles[0], ref indexCount);
                if (indexCount.Equals(0))
                {
                    LastErrorMessage = "Indexes corrupted";
                    return 0;
                }
            }
            // Registers the table. ActiveIndexHandle starts as the first index the engine reports,
            // and ActivateAlias later restores it as the current index.
            AdsPropertyClass property = new AdsPropertyClass();
            property.Alias = alias;
            property.Base = filename;
            property.Handle = tableHandle;
            property.ActiveIndexHandle = indexHandles[0];
            colAdsTable.Add(property);
            return 1;
        }

        /// <summary>
        /// Builds a per-company alias. Text from the first '-' on is dropped, and '-' plus the
        /// company connection handle's decimal value is appended, so 'ACT-7' becomes 'ACT-'
        /// followed by that number. USERS is returned as is, and without a company connection only
        /// the stripped name comes back.
        /// </summary>
        protected string GetAlias(string Alias)
        {
            if (Alias.Equals("USERS"))
            {
                return Alias;
            }
            if (Alias.IndexOf('-') > -1)
            {
                Alias = Alias.Substring(0, Alias.IndexOf('-'));
            }
            if (HandleDossierConnection.Equals(IntPtr.Zero))
            {
                return Alias;
            }
            return Alias + "-" + Convert.ToString(HandleDossierConnection);
        }

        /// <summary>
        /// Closes the table registered under the exact alias. Only when the engine reports success
        /// is the matching entry removed; an unknown alias passes IntPtr.Zero to the engine and
        /// leaves the list as it is.
        /// </summary>
        public void CloseAlias(string Alias)
        {
            int result = 0;
            IntPtr hHandle = GetTableHandleFromAlias(Alias);
            result = AdsCloseTable(hHandle);
            if (result.Equals(AE_SUCCESS))
            {
                AdsPropertyClass found = null;
                // Keeps the last entry holding that handle. If there is none, Remove(null) just
                // returns false.
                foreach (AdsPropertyClass item in colAdsTable.Where(hh => hh.Handle.Equals(hHandle)))
                {
                    found = item;
                }
                colAdsTable.Remove(found);
            }
        }

        /// <summary>
        /// Closes the engine table only; its colAdsTable entry stays. Callers such as FileCloseAll
        /// and FilesOpenAll clear the list themselves.
        /// </summary>
        public void CloseAlias(IntPtr hHandle)
        {
            int result = 0;
            result = AdsCloseTable(hHandle);
        }

        /// <summary>
        /// Asks the engine for the text of an error code in a 26-byte buffer, decodes it as ASCII
        /// and trims trailing NUL bytes.
        /// </summary>
        public string ConvertADSErrNumToString(long AdsErrorNum)
        {
            long result = 0L;
            int messageLength = 26;
            byte[] messageBuffer = new byte[messageLength];
            result = AdsGetErrorString((int)AdsErrorNum, messageBuffer, ref messageLength);
            string message = new ASCIIEncoding().GetString(messageBuffer).TrimEnd('\0');
            return message;
        }

        /// <summary>
        /// Opens USERS.DBF from the ini's user folder in shared mode, makes it current, sets the
        /// password and checks it. On success USERS stays open and selected. Without ini use, or
        /// with the file missing, it returns false.
        /// </summary>
        public bool OpenUserFile(bool IsExclusive)
        {
            string userFile = Global.WinbooksIni.UserDbfPath + "\\USERS.DBF";
            if (!Tools.UseIniFile)
            {
                return false;
            }
            if (!File.Exists(userFile))
            {
                return false;
            }
            if (!OpenFileExternal("USERS", userFile, "SHARED"))
            {
                return false;
            }
            // The password is seven characters of the Serial value in the Install section,
            // starting at index 1. A serial shorter than eight characters throws
            // ArgumentOutOfRangeException.
            string key = Global.WinbooksIni.ReadValue("Install", "Serial").Substring(1, 7);
            ActivateAlias("USERS");
            SetPassword(key);
            // Finding the SYSTEM row is the test that the file can be read with this password;
            // otherwise the error message names the file.
            if (!Locate("NAME='SYSTEM'", true))
            {
                LastErrorMessage = string.Format("The user file ({0}) is unreadable or corresponds to another Winbooks software !", userFile);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs the same check as OpenUserFile for a given folder or USERS.DBF path and serial, but
        /// closes the USERS alias after the check either way. A path not ending in users.dbf (any
        /// case) gets \USERS.DBF appended, so D:\W becomes D:\W\USERS.DBF.
        /// </summary>
        public bool TryToReadUserFiles(string path, string serial)
        {
            if (!path.ToLower().EndsWith("users.dbf"))
            {
                path += "\\USERS.DBF";
            }
            if (!File.Exists(path))
            {
                return false;
            }
            if (!OpenFileExternal("USERS", path, "SHARED"))
            {
                return false;
            }
            ActivateAlias("USERS");
            SetPassword(serial.Substring(1, 7));
            if (!Locate("NAME='SYSTEM'", true))
            {
                CloseAlias("USERS");
                return false;
            }
            CloseAlias("USERS");
            return true;
        }

        /// <summary>
        /// Makes an alias the current selection; a blank or unregistered alias leaves the selection
        /// as it was. The index handle is reset first, so a table without a saved active index is
        /// navigated in record order.
        /// </summary>
        public void ActivateAlias(string alias)
        {
            int result = 0;
            IntPtr tableHandle = IntPtr.Zero;
            IntPtr handleType = IntPtr.Zero;
            if (string.IsNullOrEmpty(alias))
            {
                return;
            }
            tableHandle = GetTableHandleFromAlias(alias.Trim());
            if (tableHandle != IntPtr.Zero)
            {
                CurrentSelectedFileHandle = tableHandle;
                CurrentSelectedFileAlias = alias.Trim();
                CurrentSelectedIndexHandle = IntPtr.Zero;
                // A handle tagged ADS_TABLE by OpenFile gets the alias's saved index back. For any
                // other handle, the current file handle is replaced by the first index handle the
                // engine lists for it.
                result = AdsGetHandleLong(tableHandle, out handleType);
                if (handleType.ToInt64() == ADS_TABLE)
                {
                    CurrentSelectedIndexHandle = GetLastIndexHandleInCollection(alias);
                    return;
                }
                CurrentSelectedFileHandle = CursorIndexHandle(tableHandle);
            }
        }

        /// <summary>
        /// Returns the first of at most five index handles the engine lists for the handle, or
        /// IntPtr.Zero when none is written.
        /// </summary>
        private IntPtr CursorIndexHandle(IntPtr tablehandle)
        {
            int result = 0;
            int indexCount = 5;
            IntPtr[] indexHandles = new IntPtr[indexCount];
            result = AdsGetAllIndexes(tablehandle, out indexHandles[0], ref indexCount);
            return indexHandles[0];
        }

        /// <summary>
        /// Returns the ActiveIndexHandle of the first entry whose alias equals the trimmed name.
        /// The stored alias itself isn't trimmed for the comparison.
        /// </summary>
        private IntPtr GetLastIndexHandleInCollection(string aliasname)
        {
            foreach (AdsPropertyClass item in colAdsTable.Where(x => x.Alias == aliasname.Trim()))
            {
                return item.ActiveIndexHandle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the handle of the first entry whose alias matches exactly, case included.
        /// IntPtr.Zero means not registered; IsAlias tests for it and the wrappers pass it on.
        /// </summary>
        public IntPtr GetTableHandleFromAlias(string AliasName)
        {
            foreach (AdsPropertyClass item in colAdsTable.Where(h => h.Alias.Equals(AliasName)))
            {
                return item.Handle;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Looks the alias up among the tables the engine itself reports as open, not in
        /// colAdsTable. A cursor match wins over a table match. Two or more matches set an
        /// alias-conflict message and return IntPtr.Zero.
        /// </summary>
        public IntPtr GetTableHandleFromAliasBad(string AliasName)
        {
            int aliasLength = 11;
            int found = 0;
            int result = 0;
            int maxTables = 99;
            int bufferLength = aliasLength;
            IntPtr handleType = IntPtr.Zero;
            IntPtr[] tables = new IntPtr[maxTables];
            byte[] tableCount = new byte[1];
            byte[] aliasBuffer;
            IntPtr tableHandle = IntPtr.Zero;
            IntPtr cursorHandle = IntPtr.Zero;
            result = AdsGetAllTables(out tables, tableCount);
            for (int i = 0; i < tableCount[0]; i++)
            {
                aliasBuffer = new byte[bufferLength];
                aliasLength = bufferLength;
                // Each alias is read into a fresh 11-byte buffer. The returned length cuts the
                // decoded text before it is compared with the trimmed name.
                result = AdsGetTableAlias(tables[i], out aliasBuffer[0], ref aliasLength);
                result = AdsGetHandleLong(tables[i], out handleType);
                if (new ASCIIEncoding().GetString(aliasBuffer).Substring(0, aliasLength).Equals(AliasName.Trim()))
                {
                    if (handleType.ToInt64() == ADS_TABLE)
                    {
                        tableHandle = tables[i];
                        found++;
                    }
                    if (handleType.ToInt64() == ADS_CURSOR)
                    {
                        cursorHandle = tables[i];
                        found++;
                    }
                }
            }
            if (found > 1)
            {
                LastErrorMessage = "Alias name conflict : " + AliasName;
                return IntPtr.Zero;
            }
            if (cursorHandle != IntPtr.Zero)
            {
                return cursorHandle;
            }
            return tableHandle;
        }

        /// <summary>
        /// Enables decryption on the current file handle, so ActivateAlias must have selected the
        /// table first. Returns true only when the engine reports success.
        /// </summary>
        private bool SetPassword(string Key)
        {
            int result = 0;
            result = AdsEnableEncryption(CurrentSelectedFileHandle, Key);
            return result == AE_SUCCESS;
        }

        /// <summary>
        /// FromBegin true starts a forward locate of the filter expression on the current file;
        /// false continues the previous locate. The result is the engine's found flag alone.
        /// </summary>
        public bool Locate(string Filter, bool FromBegin)
        {
            int result = 0;
            IntPtr found = IntPtr.Zero;
            if (FromBegin)
            {
                result = AdsLocate(CurrentSelectedFileHandle, Filter, 1, out found);
            }
            else
            {
                result = AdsContinue(CurrentSelectedFileHandle, out found);
            }
            return found != IntPtr.Zero;
        }

        /// <summary>
        /// True when the alias has an entry in colAdsTable; the engine isn't asked.
        /// </summary>
        public bool IsAlias(string AliasName)
        {
            return !GetTableHandleFromAlias(AliasName).Equals(IntPtr.Zero);
        }

        /// <summary>
        /// Moves through the current index when one is set, so 'top' follows key order and scope;
        /// otherwise the file handle is used.
        /// </summary>
        public void MoveTop()
        {
            AdsGotoTop(CurrentSelectedIndexHandle.Equals(IntPtr.Zero) ? CurrentSelectedFileHandle : CurrentSelectedIndexHandle);
        }

        public void MoveBottom()
        {
            AdsGotoBottom(CurrentSelectedIndexHandle.Equals(IntPtr.Zero) ? CurrentSelectedFileHandle : CurrentSelectedIndexHandle);
        }

        /// <summary>
        /// IntPtr.Zero falls back to the current file handle, not to the current index.
        /// </summary>
        public void MoveTop(IntPtr hTable)
        {
            AdsGotoTop(hTable.Equals(IntPtr.Zero) ? CurrentSelectedFileHandle : hTable);
        }

        /// <summary>
        /// BOF and EOF are read from the current file handle, even when navigation moved through
        /// the index handle.
        /// </summary>
        public bool SelectionBof()
        {
            return SelectionBof(CurrentSelectedFileHandle);
        }

        public bool SelectionBof(IntPtr hHandle)
        {
            IntPtr atBof = IntPtr.Zero;
            int result = AdsAtBOF(hHandle, out atBof);
            return !atBof.Equals(IntPtr.Zero);
        }

        public bool SelectionEof()
        {
            return SelectionEof(CurrentSelectedFileHandle);
        }

        public bool SelectionEof(IntPtr hTable)
        {
            IntPtr atEof = IntPtr.Zero;
            AdsAtEOF(hTable, out atEof);
            return atEof != IntPtr.Zero;
        }

        public void MoveNext()
        {
            // Skips one record forward in index order when an index is current, else in record
            // order. MovePrevious does the same with -1.
            AdsSkip(CurrentSelectedIndexHandle.Equals(IntPtr.Zero) ? CurrentSelectedFileHandle : CurrentSelectedIndexHandle, 1);
        }

        public void MoveNext(IntPtr hTable)
        {
            AdsSkip(hTable, 1);
        }

        public void MovePrevious()
        {
            AdsSkip(CurrentSelectedIndexHandle.Equals(IntPtr.Zero) ? CurrentSelectedFileHandle : CurrentSelectedIndexHandle, -1);
        }

        public object GetFieldValue(string fieldname)
        {
            // Accepts 'FIELD' for the current table or 'ALIAS->FIELD'; in the second form both
            // parts are upper-cased.
            IntPtr tableHandle = ExtractFieldNameAndAlias(ref fieldname);
            return GetFieldValue(tableHandle, fieldname);
        }

        public string GetStringValue(string fieldname)
        {
            // A null from GetFieldValue (an unhandled type or a failed read) becomes an empty
            // string. Character fields come back at full field width, trailing spaces included.
            object value = GetFieldValue(fieldname);
            if (value != null)
            {
                return value.ToString();
            }
            return string.Empty;
        }

        public decimal GetDecimalValue(string fieldname)
        {
            // Null becomes 0; other values go through Converter.GetDecimal, and numeric fields
            // arrive as double.
            object value = GetFieldValue(fieldname);
            if (value != null)
            {
                return Converter.GetDecimal(value);
            }
            return decimal.Zero;
        }

        public int GetIntValue(string fieldname)
        {
            object value = GetFieldValue(fieldname);
            if (value != null)
            {
                return Converter.GetInt32(value);
            }
            return 0;
        }

        public DateTime GetDateValue(string fieldname)
        {
            // Passes the value on even when it is null, so the Converter decides what an
            // unreadable date becomes. Date fields arrive as ten-character DD/MM/YYYY text.
            object value = GetFieldValue(fieldname);
            return Converter.GetDateTime(value);
        }

        public bool GetBooleanValue(string fieldname)
        {
            // False for null; otherwise Converter.ToBoolean decides, and logical fields arrive as
            // bool.
            object value = GetFieldValue(fieldname);
            return value != null && Converter.ToBoolean(value);
        }

        /// <summary>
        /// Reads a field of the handle's current record in a form chosen by its engine type:
        /// logical as bool, the four numeric kinds as double, date as text, and character as
        /// Windows-1252 text. Memo, binary and other types give null. An exception also gives null
        /// and leaves its message in LastErrorMessage.
        /// </summary>
        public object GetFieldValue(IntPtr hTable, string fieldname)
        {
            IntPtr fieldType = IntPtr.Zero;
            int result = 0;
            byte[] fieldNameBytes = new ASCIIEncoding().GetBytes(fieldname);
            result = AdsGetFieldType(hTable, fieldNameBytes, out fieldType);
            try
            {
                switch (fieldType.ToInt32())
                {
                    case ADS_LOGICAL:
                        {
                            IntPtr logicalValue = IntPtr.Zero;
                            result = AdsGetLogical(hTable, fieldNameBytes, out logicalValue);
                            // The engine's flag reads as true only when it is 1.
                            return logicalValue.ToInt32().Equals(1);
                        }
                    case ADS_NUMERIC:
                    case ADS_DOUBLE:
                    case ADS_INTEGER:
                    case ADS_SHORTINT:
                        {
                            double doubleValue = 0d;
                            result = AdsGetDouble(hTable, fieldNameBytes, ref doubleValue);
                            return doubleValue;
                        }
                    case ADS_DATE:
                        {
                            // Ten bytes fit the DD/MM/YYYY format set in Initialize.
                            int dateLength = 10;
                            IntPtr dateBufferLength = new IntPtr(dateLength);
                            byte[] dateBuffer = new byte[dateLength];
                            result = AdsGetDate(hTable, fieldNameBytes, dateBuffer, out dateBufferLength);
                            return new ASCIIEncoding().GetString(dateBuffer);
                        }
                    case ADS_STRING:
                        {
                            IntPtr fieldLength = IntPtr.Zero;
                            result = AdsGetFieldLength(hTable, fieldNameBytes, out fieldLength);
                            // The buffer is sized to the declared field length, so a 30-character
                            // field yields 30 bytes and the text keeps its padding.
                            int stringLength = fieldLength.ToInt32();
                            byte[] stringBuffer = new byte[stringLength];
                            result = AdsGetString(hTable, fieldNameBytes, out stringBuffer[0], ref stringLength, ADS_NONE);
                            // Decoding with code page 1252 keeps accented letters that ASCII would
                            // turn into '?'.
                            return Encoding.GetEncoding(1252).GetString(stringBuffer);
                        }
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Splits 'act-&gt;name' into the handle of ACT and the field name NAME, updating the
        /// caller's string through ref. A name without '-&gt;' is left unchanged and the current
        /// file handle is returned. An unregistered alias yields IntPtr.Zero.
        /// </summary>
        public IntPtr ExtractFieldNameAndAlias(ref string fieldname)
        {
            int separator = fieldname.IndexOf("->");
            if (!separator.Equals(-1))
            {
                string alias = fieldname.Substring(0, separator).ToUpper();
                // For 'act->name' the separator is at 3, so the field starts at 5 with length 9 -
                // 3 - 2 = 4, giving 'name' before upper-casing.
                fieldname = fieldname.Substring(separator + 2, fieldname.Length - separator - 2).ToUpper();
                return GetTableHandleFromAlias(alias);
            }
            return CurrentSelectedFileHandle;
        }

        /// <summary>
        /// Closes the engine handles of registered tables and then empties colAdsTable, so no alias
        /// resolves afterwards. The current-selection fields keep their old values.
        /// </summary>
        public void FileCloseAll()
        {
            foreach (AdsPropertyClass item in colAdsTable)
            {
                if (!item.Equals("USERS"))
                {
                    CloseAlias(item.Handle);
                }
            }
            colAdsTable.Clear();
        }

        public void FileClose(string alias)
        {
            CloseAlias(alias);
        }

        /// <summary>
        /// Tries to open the file for reading with FileShare.None, and any IOException, such as a
        /// sharing violation, counts as open. FileNotFoundException derives from IOException, so a
        /// missing file also returns true. The probe stream is closed in finally.
        /// </summary>
        public bool IsExternalOpen(string pathFile)
        {
            FileInfo fileInfo = new FileInfo(pathFile);
            FileStream stream = null;
            try
            {
                stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Opens &lt;path&gt;\&lt;name&gt;_PARAM.DBF with its CDX under the fixed alias PARAM, so
        /// path 'D:\S ' and name 'AB' give D:\S\AB_PARAM.DBF. Only EXCLUSIVE (any case) opens
        /// exclusively; any other mode opens shared.
        /// </summary>
        public bool OpenFileParam(string path, string name, string mode)
        {
            int openMode = 0;
            string fileName = string.Format("{0}\\{1}_PARAM.DBF", path.Trim(), name.Trim());
            string indexName = string.Format("{0}\\{1}_PARAM.CDX", path.Trim(), name.Trim());
            switch (mode.ToUpper())
            {
                case "EXCLUSIVE":
                    openMode = EXCLUSIVE;
                    break;
                default:
                    openMode = READWRITE;
                    break;
            }
            return OpenFile(fileName, indexName, "PARAM", openMode).Equals(1);
        }

        /// <summary>
        /// Reads up to 11 bytes of the handle's alias and trims trailing NULs. PutFieldValue,
        /// PutBlobValue and the logging paths use it to rebuild 'ALIAS-&gt;' names or log entries.
        /// </summary>
        public string GetTableAliasFromHandle(IntPtr handle)
        {
            int aliasLength = 11;
            int result = 0;
            byte[] aliasBuffer = new byte[aliasLength];
            result = AdsGetTableAlias(handle, out aliasBuffer[0], ref aliasLength);
            return new ASCIIEncoding().GetString(aliasBuffer).TrimEnd('\0');
        }

        public string GetCurrentAlias()
        {
            return CurrentSelectedFileAlias;
        }

        /// <summary>
        /// Builds the key by appending the number, so 'List' and 12 give 'List12'. It is then
        /// padded with spaces to 25 characters and upper-cased.
        /// </summary>
        public bool IsQuery(string QueryName, long nFormNum)
        {
            string name = QueryName + nFormNum.ToString();
            if (name.Length < MAX_STR_LEN)
            {
                name = name.PadRight(MAX_STR_LEN);
            }
            return IsQuery(name.ToUpper());
        }

        /// <summary>
        /// Pads to 25 characters, cuts longer names to their first 25 and upper-cases, then
        /// compares exactly with the stored names. A stored name only matches if it was saved in
        /// the same padded upper-case form.
        /// </summary>
        public bool IsQuery(string QueryName)
        {
            if (QueryName.Length < MAX_STR_LEN)
            {
                QueryName = QueryName.PadRight(MAX_STR_LEN);
            }
            string theKey = QueryName.Substring(0, MAX_STR_LEN).ToUpper();
            return colAdsQuery.Any(v => v.Name.Equals(theKey));
        }

        /// <summary>
        /// Seeks the current index with the key as a string key of its own length; with no current
        /// index the engine gets IntPtr.Zero. key2 is a fallback, tried only when key misses and
        /// key2 isn't blank.
        /// </summary>
        public bool SeekKey(string key, bool lSoftSeek = false, string key2 = "")
        {
            int keyLength = key.Length;
            int result = 0;
            byte[] keyBytes = new ASCIIEncoding().GetBytes(key);
            IntPtr found = IntPtr.Zero;
            // A hard seek counts only an exact key match, reported by the found flag being 1.
            if (!lSoftSeek)
            {
                result = AdsSeek(CurrentSelectedIndexHandle, keyBytes, keyLength, ADS_STRINGKEY, ADS_HARDSEEK, out found);
                if (!found.ToInt32().Equals(1) && !string.IsNullOrWhiteSpace(key2))
                {
                    keyLength = key2.Length;
                    keyBytes = new ASCIIEncoding().GetBytes(key2);
                    result = AdsSeek(CurrentSelectedIndexHandle, keyBytes, keyLength, ADS_STRINGKEY, ADS_HARDSEEK, out found);
                }
                return found.ToInt32().Equals(1);
            }
            // A soft seek lands on the nearest key at or after the one asked for. Success means
            // the pointer isn't at EOF, checked through Global.DB; key2 is only tried when the
            // first seek ended at EOF.
            result = AdsSeek(CurrentSelectedIndexHandle, keyBytes, keyLength, ADS_STRINGKEY, ADS_SOFTSEEK, out found);
            if (Global.DB.SelectionEof() && !string.IsNullOrWhiteSpace(key2))
            {
                keyLength = key2.Length;
                keyBytes = new ASCIIEncoding().GetBytes(key2);
                result = AdsSeek(CurrentSelectedIndexHandle, keyBytes, keyLength, ADS_STRINGKEY, ADS_SOFTSEEK, out found);
            }
            return !Global.DB.SelectionEof();
        }

        /// <summary>
        /// Reopens a company's working tables. Every registered table except PARAM is closed, the
        /// list is rebuilt holding only the PARAM entry, and the fixed set of tables is opened in
        /// order. The first table that fails makes the method return false, and the tables opened
        /// before it stay registered.
        /// </summary>
        public bool FilesOpenAll(string year, string wichmode)
        {
            bool fileExist = true;
            AdsPropertyClass paramTable = null;
            int openMode;
            foreach (AdsPropertyClass item in colAdsTable)
            {
                if (item.Alias.Equals("PARAM"))
                {
                    paramTable = item;
                }
                else
                {
                    CloseAlias(item.Handle);
                }
            }
            colAdsTable.Clear();
            if (paramTable != null)
            {
                colAdsTable.Add(paramTable);
            }
            // Only the exact upper-case text SHARED opens shared; anything else opens exclusively.
            openMode = wichmode == "SHARED" ? READWRITE : EXCLUSIVE;
            if (!FileOpen("ACT", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("ACF", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("CSF", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("ZIPCODE", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("CURRENCY", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("TABLE", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("COUNTRY", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("DBK", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("CODEVAT", year, out fileExist, openMode))
            {
                return false;
            }
            if (!FileOpen("MEMO", year, out fileExist, openMode))
            {
                return false;
            }
            // Module tables are added only when SocParam reports that module in use.
            if (Global.SocParam.IsInvoice)
            {
                if (!FileOpen("IART", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("IHDC", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("ILDC", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("ILAYOUT", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("MEMOINV", year, out fileExist, openMode))
                {
                    return false;
                }
            }
            if (Global.SocParam.IsAnalytical)
            {
                if (!FileOpen("ANF", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("ANT", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("ANMEMO", year, out fileExist, openMode))
                {
                    return false;
                }
            }
            if (Global.SocParam.IsAsset)
            {
                if (!FileOpen("ASF", year, out fileExist, openMode))
                {
                    return false;
                }
                if (!FileOpen("AST", year, out fileExist, openMode))
                {
                    return false;
                }
            }
            if (Global.SocParam.IsCoda)
            {
                if (!FileOpen("BNKCODA", year, out fileExist, openMode))
                {
                    return false;
                }
                // The non-short-circuit & calls FileOpen first, which sets fileExist. BNKCARDS and
                // BNKSKEY therefore abort the run only when the file exists but can't be opened; a
                // missing file is skipped.
                if (!FileOpen("BNKCARDS", year, out fileExist, openMode) & fileExist)
                {
                    return false;
                }
                if (!FileOpen("BNKSKEY", year, out fileExist, openMode) & fileExist)
                {
                    return false;
                }
                if (!FileOpen("OPCODA", year, out fileExist, openMode))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds &lt;PathName&gt;\&lt;SocShortName&gt;_&lt;alias&gt;.DBF and the matching CDX, so
        /// D:\S, AB and ACT give D:\S\AB_ACT.DBF. fileExist becomes false only when the DBF is
        /// missing, which lets callers tell a missing file from a failed open.
        /// </summary>
        public bool FileOpen(string alias, string year, out bool fileExist, int openMode = 0)
        {
            fileExist = true;
            string fileName = "{0}\\{1}_{2}.DBF";
            string indexName = "{0}\\{1}_{2}.CDX";
            // DBK files carry the year as a two-digit number, so year '3' gives AB_DBK_03.DBF.
            // Here year must parse as an integer or Convert.ToInt32 throws; other aliases ignore
            // year.
            if (alias.Equals("DBK"))
            {
                fileName = "{0}\\{1}_{2}_{3:00}.DBF";
                indexName = "{0}\\{1}_{2}_{3:00}.CDX";
                fileName = string.Format(fileName, Global.SocParam.PathName, Global.SocParam.SocShortName, alias, Convert.ToInt32(year));
                indexName = string.Format(indexName, Global.SocParam.PathName, Global.SocParam.SocShortName, alias, Convert.ToInt32(year));
            }
            else
            {
                fileName = string.Format(fileName, Global.SocParam.PathName, Global.SocParam.SocShortName, alias);
                indexName = string.Format(indexName, Global.SocParam.PathName, Global.SocParam.SocShortName, alias);
            }
            if (!File.Exists(fileName))
            {
                fileExist = false;
                return false;
            }
            return OpenFile(fileName, indexName, alias, openMode) == 1;
        }

        /// <summary>
        /// Returns the table's full path, cut to the length the engine reports within a 255-byte
        /// buffer.
        /// </summary>
        public string BaseName(IntPtr hAlias)
        {
            int result = 0;
            int nameLength = 255;
            byte[] nameBuffer = new byte[nameLength];
            result = AdsGetTableFilename(hAlias, ADS_FULLPATHNAME, nameBuffer, ref nameLength);
            return new ASCIIEncoding().GetString(nameBuffer).Substring(0, nameLength);
        }

        /// <summary>
        /// Same as BaseName(IntPtr), after an alias lookup in colAdsTable.
        /// </summary>
        public string BaseName(string alias)
        {
            int result = 0;
            int nameLength = 255;
            IntPtr tableHandle = IntPtr.Zero;
            byte[] nameBuffer = new byte[nameLength];
            tableHandle = GetTableHandleFromAlias(alias);
            result = AdsGetTableFilename(tableHandle, ADS_FULLPATHNAME, nameBuffer, ref nameLength);
            return new ASCIIEncoding().GetString(nameBuffer).Substring(0, nameLength);
        }

        public void CloseSqlStatement(IntPtr hCursor)
        {
            int result = 0;
            result = AdsCloseSQLStatement(hCursor);
        }

        /// <summary>
        /// Prepares SQL on the company connection for CDX tables with a read-only cursor. Bracketed
        /// aliases of registered tables are replaced in the caller's text through ref before
        /// preparing. The statement handle is returned only if preparing succeeds, else
        /// IntPtr.Zero.
        /// </summary>
        public IntPtr CreateSqlStatement(ref string statement)
        {
            int result = 0;
            IntPtr statementHandle = IntPtr.Zero;
            result = AdsCreateSQLStatement(HandleDossierConnection, out statementHandle);
            result = AdsStmtSetTableType(statementHandle, ADS_CDX);
            result = AdsStmtSetTableRights(statementHandle, ADS_IGNORERIGHTS);
            result = AdsStmtSetTableCharType(statementHandle, ADS_ANSI);
            result = AdsStmtSetTableReadOnly(statementHandle, ADS_CURSOR_READONLY);
            result = AdsStmtSetTableLockType(statementHandle, ADS_COMPATIBLE_LOCKING);
            foreach (AdsPropertyClass item in colAdsTable)
            {
                // For example, 'SELECT * FROM [ACT]' becomes SELECT * FROM  "D:\S\AB_ACT.DBF" with
                // spaces around the quoted path. The match is case-sensitive and uses the trimmed
                // alias.
                if (!statement.IndexOf("[" + item.Alias.Trim() + "]").Equals(-1))
                {
                    statement = statement.Replace("[" + item.Alias.Trim() + "]", " \"" + item.Base.Trim() + "\" ");
                }
            }
            byte[] statementBytes = new ASCIIEncoding().GetBytes(statement);
            result = AdsPrepareSQL(statementHandle, statementBytes);
            if (result.Equals(AE_SUCCESS))
            {
                return statementHandle;
            }
            return IntPtr.Zero;
        }

        public IntPtr ExecuteSqlStatement(IntPtr hstatement)
        {
            int result = 0;
            IntPtr cursor = IntPtr.Zero;
            // Returns the cursor handle the engine wrote, or IntPtr.Zero if there was none.
            result = AdsExecuteSQL(hstatement, out cursor);
            return cursor;
        }

        public string ExecuteSQL(string SqlStatement, bool ObsoleteParamWithDeleted, IntPtr handleConnection)
        {
            // Runs on the given connection. When that returns an empty string and no connection
            // was given, the same text is tried on the local connection.
            string result = ExecutePrivateSql(SqlStatement, handleConnection);
            if (result == string.Empty && handleConnection == IntPtr.Zero)
            {
                result = ExecutePrivateSql(SqlStatement, HandleLocalConnection);
            }
            return result;
        }

        private string ExecutePrivateSql(string SqlStatement, IntPtr handleConnection)
        {
            IntPtr statementHandle = IntPtr.Zero;
            byte[] showDeleted = new byte[1];
            byte[] tableCount = new byte[1];
            tableCount[0] = 99;
            IntPtr[] tables = new IntPtr[tableCount[0]];
            int result = AdsCreateSQLStatement(handleConnection != IntPtr.Zero ? handleConnection : HandleDossierConnection, out statementHandle);
            result = AdsClearSQLParams(statementHandle);
            result = AdsStmtSetTableType(statementHandle, ADS_CDX);
            result = AdsStmtSetTableRights(statementHandle, ADS_IGNORERIGHTS);
            result = AdsStmtSetTableCharType(statementHandle, ADS_ANSI);
            result = AdsStmtSetTableReadOnly(statementHandle, ADS_CURSOR_READONLY);
            result = AdsStmtSetTableLockType(statementHandle, ADS_COMPATIBLE_LOCKING);
            result = AdsGetDeleted(showDeleted);
            AdsGetAllTables(out tables, tableCount);
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw record image of the alias's current record: up to 4000 bytes, cut to the
        /// engine's reported length, with one space appended. PutRecValue removes that last
        /// character again.
        /// </summary>
        public string GetRecordValue(string AliasName)
        {
            int recordLength = 4000;
            byte[] recordBuffer = new byte[recordLength];
            AdsGetRecord(GetTableHandleFromAlias(AliasName), recordBuffer, ref recordLength);
            return new ASCIIEncoding().GetString(recordBuffer).Substring(0, recordLength) + " ";
        }

        public bool PutRecValue(string strrecordbuffer)
        {
            Log log = null;
            return PutRecValue(strrecordbuffer, ref log);
        }

        /// <summary>
        /// Writes a whole record image to the current record of the current alias. The buffer minus
        /// its last character must be exactly the record length; for a 120-byte record that means a
        /// 121-character string such as GetRecordValue returns. A wrong length or a failed lock
        /// returns false.
        /// </summary>
        public bool PutRecValue(string strRecordBuffer, ref Log myLog)
        {
            strRecordBuffer = strRecordBuffer.Substring(0, strRecordBuffer.Length - 1);
            if (RecordSize(GetCurrentAlias()) != strRecordBuffer.Length)
            {
                return false;
            }
            if (!RecLock(GetCurrentAlias(), RecNo()))
            {
                return false;
            }
            int recordLength = strRecordBuffer.Length;
            // ASCII encoding turns any non-ASCII character into '?', one byte per character, so
            // the byte count equals the checked length.
            byte[] recordBytes = new ASCIIEncoding().GetBytes(strRecordBuffer);
            AdsSetRecord(CurrentSelectedFileHandle, recordBytes, ref recordLength);
            if (myLog != null)
            {
                // The log key joins alias and record number, for example ACT_PutRecordValue_15.
                myLog.AddValue(Global.DB.GetCurrentAlias() + "_PutRecordValue_" + Global.DB.RecNo().ToString(), strRecordBuffer);
            }
            return true;
        }

        public int GetRecordCount()
        {
            int result = 0;
            IntPtr count = IntPtr.Zero;
            // Counts records on the current file handle with ADS_RESPECTSCOPES. SelectionReccount
            // does the same on the current index handle.
            result = AdsGetRecordCount(CurrentSelectedFileHandle, ADS_RESPECTSCOPES, out count);
            return count.ToInt32();
        }

        public int GetRecordCount(IntPtr cursor)
        {
            int result = 0;
            IntPtr count = IntPtr.Zero;
            result = AdsGetRecordCount(cursor, ADS_RESPECTSCOPES, out count);
            return count.ToInt32();
        }

        public int GetFieldsCount()
        {
            return GetFieldsCount(CurrentSelectedFileHandle);
        }

        public int GetFieldsCount(IntPtr cursor)
        {
            int result = 0;
            IntPtr count = IntPtr.Zero;
            result = AdsGetNumFields(cursor, out count);
            return count.ToInt32();
        }

        /// <summary>
        /// Fetches the engine's last error text into a 500-byte buffer, cut to the reported length.
        /// The error code itself is discarded.
        /// </summary>
        public string GetError()
        {
            int result = 0;
            int messageLength = 500;
            byte[] messageBuffer = new byte[messageLength];
            IntPtr errorCode = IntPtr.Zero;
            result = AdsGetLastError(out errorCode, messageBuffer, ref messageLength);
            return new ASCIIEncoding().GetString(messageBuffer).Substring(0, messageLength);
        }

        public string GetFieldName(int idx, IntPtr htable)
        {
            int result = 0;
            int nameLength = 50;
            byte[] nameBuffer = new byte[nameLength];
            // idx is the engine's field position. The name comes back from a 50-byte buffer, cut
            // to length and trimmed.
            result = AdsGetFieldName(htable, idx, nameBuffer, ref nameLength);
            return new ASCIIEncoding().GetString(nameBuffer).Substring(0, nameLength).Trim();
        }

        public string GetFieldName(int idx)
        {
            return GetFieldName(idx, CurrentSelectedFileHandle);
        }

        public string sx_GetScope(int TopOrBottom = 0)
        {
            int scopeLength = 50;
            byte[] scopeBuffer = new byte[scopeLength];
            // 0 reads the top scope of the current index and any other value the bottom; the text
            // is trimmed from a 50-byte buffer.
            if (TopOrBottom == 0)
            {
                AdsGetScope(CurrentSelectedIndexHandle, ADS_TOP, scopeBuffer, ref scopeLength);
            }
            else
            {
                AdsGetScope(CurrentSelectedIndexHandle, ADS_BOTTOM, scopeBuffer, ref scopeLength);
            }
            return new ASCIIEncoding().GetString(scopeBuffer).Substring(0, scopeLength).Trim();
        }

        /// <summary>
        /// Saves a named query definition for ActivateQuery; nothing is applied to the table yet.
        /// Alias and name go through Tools.UnTrim with widths 10 and 25, the same form
        /// ActivateQuery and RemoveQuery compare against.
        /// </summary>
        public void AddQuery(string alias, string queryname, string indexname, string filterexpression, long recnum, string begscope, string endscope, string comment = "")
        {
            QueryClass itemCol = new QueryClass();
            int result = 0;
            int indexCount = MAX_STR_LEN;
            int nameBufferSize = 255;
            int nameLength = 0;
            IntPtr[] indexHandles = new IntPtr[MAX_STR_LEN];
            IntPtr isCompound = IntPtr.Zero;
            byte[] nameBuffer;
            itemCol.Alias = Tools.UnTrim(alias, 10);
            itemCol.Name = Tools.UnTrim(queryname, MAX_STR_LEN);
            itemCol.IndexName = indexname;
            itemCol.BegScope = begscope;
            itemCol.EndScope = endscope;
            itemCol.Comment = comment;
            itemCol.FilterExpression = filterexpression;
            // Lists up to 25 index handles of the alias's table. Those reported as compound and
            // returning a non-empty name are closed.
            result = AdsGetAllIndexes(GetTableHandleFromAlias(alias), out indexHandles[0], ref indexCount);
            for (int i = 0; i < indexCount - 1; i++)
            {
                nameBuffer = new byte[nameBufferSize];
                nameLength = nameBufferSize;
                result = AdsIsIndexCompound(indexHandles[i], out isCompound);
                if (isCompound.ToInt32().Equals(1))
                {
                    result = AdsGetIndexName(indexHandles[i], nameBuffer, ref nameLength);
                    string indexName = new ASCIIEncoding().GetString(nameBuffer).Substring(0, nameLength);
                    if (!string.IsNullOrEmpty(indexName))
                    {
                        result = AdsCloseIndex(indexHandles[i]);
                    }
                }
            }
            // Replacing by name keeps at most one saved query per name, so ActivateQuery's loop
            // applies a single definition.
            colAdsQuery.RemoveAll(v => v.Name.Equals(itemCol.Name));
            colAdsQuery.Add(itemCol);
        }

        public int RecNo()
        {
            return RecNo(CurrentSelectedFileHandle);
        }

        public int RecNo(string aliasname)
        {
            return RecNo(GetTableHandleFromAlias(aliasname));
        }

        public int RecNo(IntPtr hAlias)
        {
            int result = 0;
            IntPtr recordNumber = IntPtr.Zero;
            // Returns the engine's physical record number, ignoring filters, as an int.
            result = AdsGetRecordNum(hAlias, ADS_IGNOREFILTERS, out recordNumber);
            return recordNumber.ToInt32();
        }

        /// <summary>
        /// Applies a saved query: it selects the query's alias, makes its index current, replaces
        /// any filter, sets the scope and tries to stay on the same record. An unknown name does
        /// nothing.
        /// </summary>
        public void ActivateQuery(string queryname)
        {
            int result = 0;
            queryname = Tools.UnTrim(queryname, MAX_STR_LEN);
            foreach (QueryClass query in colAdsQuery.Where(item => item.Name.Equals(queryname)))
            {
                int recordNumber = 0;
                IntPtr indexHandle = IntPtr.Zero;
                IntPtr isDescending = IntPtr.Zero;
                byte[] indexNameBytes = new ASCIIEncoding().GetBytes(query.IndexName);
                ActivateAlias(query.Alias);
                // Looks the tag up on the current file. If that isn't the current index, it is
                // looked up again on the alias's registered table handle and made current.
                result = AdsGetIndexHandle(CurrentSelectedFileHandle, indexNameBytes, out indexHandle);
                if (!CurrentSelectedIndexHandle.Equals(indexHandle))
                {
                    result = AdsGetIndexHandle(GetTableHandleFromAlias(query.Alias.Trim()), indexNameBytes, out indexHandle);
                    CurrentSelectedIndexHandle = indexHandle;
                }
                // The old filter is always cleared first, so a blank filter leaves the table
                // unfiltered. A new filter is resolved dynamically.
                result = AdsClearAOF(CurrentSelectedFileHandle);
                if (!string.IsNullOrWhiteSpace(query.FilterExpression.Trim()))
                {
                    AdsSetAOF(CurrentSelectedFileHandle, query.FilterExpression.Trim(), ADS_RESOLVE_DYNAMIC);
                }
                recordNumber = RecNo(CurrentSelectedFileHandle);
                // Stores the index as the alias's active index, so later ActivateAlias calls
                // return to it.
                foreach (AdsPropertyClass table in colAdsTable.Where(x => x.Alias == query.Alias.Trim()))
                {
                    table.ActiveIndexHandle = CurrentSelectedIndexHandle;
                }
                result = AdsIsIndexDescending(CurrentSelectedIndexHandle, out isDescending);
                byte[] begScope = new ASCIIEncoding().GetBytes(query.BegScope);
                byte[] endScope = new ASCIIEncoding().GetBytes(query.EndScope);
                // On a descending index, BegScope becomes the top scope and EndScope the bottom.
                // On an ascending index they swap, so BegScope 'A' is set as the bottom scope.
                if (isDescending.ToInt32().Equals(1))
                {
                    result = AdsSetScope(CurrentSelectedIndexHandle, ADS_TOP, begScope, begScope.Length, ADS_STRINGKEY);
                    result = AdsSetScope(CurrentSelectedIndexHandle, ADS_BOTTOM, endScope, endScope.Length, ADS_STRINGKEY);
                }
                else
                {
                    result = AdsSetScope(CurrentSelectedIndexHandle, ADS_BOTTOM, begScope, begScope.Length, ADS_STRINGKEY);
                    result = AdsSetScope(CurrentSelectedIndexHandle, ADS_TOP, endScope, endScope.Length, ADS_STRINGKEY);
                }
                // Returns to the remembered record. If the pointer then sits at EOF or BOF, for
                // instance because that record is outside the new scope or filter, the query
                // starts at the top.
                if (!recordNumber.Equals(0))
                {
                    MoveAbsolute(recordNumber, CurrentSelectedFileHandle);
                }
                if (SelectionEof() || SelectionBof())
                {
                    MoveTop();
                }
                CurrentQueryName = queryname;
            }
        }

        public void MoveAbsolute(int recno)
        {
            MoveAbsolute(recno, CurrentSelectedFileHandle);
        }

        public void MoveAbsolute(int recno, string alias)
        {
            MoveAbsolute(recno, GetTableHandleFromAlias(alias));
        }

        public void MoveAbsolute(int recno, IntPtr halias)
        {
            int result = 0;
            // Goes to a physical record number on the given handle.
            result = AdsGotoRecord(halias, recno);
        }

        public bool RecordAdd()
        {
            Log log = null;
            return RecordAdd(ref log);
        }

        public bool RecordAdd(ref Log myLog)
        {
            return RecordAdd(CurrentSelectedFileHandle, ref myLog);
        }

        public bool RecordAdd(string Alias)
        {
            Log log = null;
            return RecordAdd(Alias, ref log);
        }

        public bool RecordAdd(string Alias, ref Log myLog)
        {
            return RecordAdd(GetTableHandleFromAlias(Alias), ref myLog);
        }

        public bool RecordAdd(IntPtr hHandle)
        {
            Log log = null;
            return RecordAdd(hHandle, ref log);
        }

        /// <summary>
        /// Appends a blank record to the handle and retries at once on failure. A read-only table
        /// stops immediately, and any other error is retried until 5000 failures, so the engine is
        /// called at most 5000 times. On success the log gets the alias and RecNo() of the current
        /// file, which is the new record only when hHandle is the current file.
        /// </summary>
        public bool RecordAdd(IntPtr hHandle, ref Log myLog)
        {
            int result = AdsAppendRecord(hHandle);
            int attempts = 0;
            while (!result.Equals(AE_SUCCESS))
            {
                if (result.Equals(AE_TABLE_READONLY))
                {
                    if (myLog != null)
                    {
                        myLog.AddValue("addrecord_failed_file", GetTableAliasFromHandle(hHandle));
                    }
                    return false;
                }
                attempts++;
                if (attempts.Equals(5000))
                {
                    if (myLog != null)
                    {
                        myLog.AddValue("addrecord_failed_file", GetTableAliasFromHandle(hHandle));
                    }
                    return false;
                }
                result = AdsAppendRecord(hHandle);
            }
            if (myLog != null)
            {
                myLog.AddValue("file_addrecord", GetTableAliasFromHandle(hHandle));
                myLog.AddValue("record_no_added", RecNo().ToString());
            }
            return true;
        }

        public bool FieldExist(string FieldName)
        {
            // True when the engine reports a non-zero field number; 'ALIAS->FIELD' is accepted.
            return GetFieldNum(FieldName) != 0;
        }

        public bool PutFieldValue(string fieldname, object fieldvalue)
        {
            IntPtr tableHandle = ExtractFieldNameAndAlias(ref fieldname);
            return PutFieldValue(tableHandle, fieldname, fieldvalue);
        }

        public bool PutFieldValue(string fieldname, object fieldvalue, ref Log myLog)
        {
            IntPtr tableHandle = ExtractFieldNameAndAlias(ref fieldname);
            if (myLog != null)
            {
                // Logs the name (upper-cased when an alias was given) and the trimmed value, empty
                // for null, before writing.
                myLog.AddValue(fieldname.Trim(), fieldvalue == null ? "" : fieldvalue.ToString().Trim());
            }
            return PutFieldValue(tableHandle, fieldname, fieldvalue);
        }

        /// <summary>
        /// Writes a value to a field of the handle's current record, chosen by engine type. Logical
        /// and numeric values go through Convert; date and character values must be strings.
        /// Logical, numeric and character writes return the engine's success. Other types fall
        /// through to the stamping step and return true only for a successful date write;
        /// exceptions return false with LastErrorMessage set.
        /// </summary>
        public bool PutFieldValue(IntPtr hTable, string fieldname, object fielvalue)
        {
            string alias;
            int result = 0;
            IntPtr fieldType = IntPtr.Zero;
            byte[] fieldNameBytes = new ASCIIEncoding().GetBytes(fieldname);
            result = AdsGetFieldType(hTable, fieldNameBytes, out fieldType);
            try
            {
                switch (fieldType.ToInt32())
                {
                    case ADS_LOGICAL:
                        // true becomes 1 and false 0; numeric values and text such as '1' also
                        // convert.
                        result = AdsSetLogical(hTable, fieldNameBytes, Convert.ToInt32(fielvalue));
                        return result.Equals(AE_SUCCESS);
                    case ADS_NUMERIC:
                    case ADS_DOUBLE:
                    case ADS_INTEGER:
                    case ADS_SHORTINT:
                        result = AdsSetDouble(hTable, fieldNameBytes, Convert.ToDouble(fielvalue));
                        return result.Equals(AE_SUCCESS);
                    case ADS_DATE:
                        {
                            // Date text is handed over with its own length, and the engine's
                            // date format set in Initialize (DD/MM/YYYY) decides how it is read.
                            byte[] dateBytes = new ASCIIEncoding().GetBytes((string)fielvalue);
                            int dateLength = dateBytes.Length;
                            result = AdsSetDate(hTable, fieldNameBytes, dateBytes, dateLength);
                            break;
                        }
                    case ADS_STRING:
                        {
                            // Text is converted to Windows-1252 bytes. The length passed is the
                            // character count, which equals the byte count for characters that
                            // code page holds.
                            byte[] valueBytes = new UTF8Encoding().GetBytes((string)fielvalue);
                            valueBytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding(1252), valueBytes);
                            result = AdsSetString(hTable, fieldNameBytes, valueBytes, ((string)fielvalue).Length);
                            return result.Equals(AE_SUCCESS);
                        }
                }
                // Reached by date writes and by types not handled above. If the field isn't one of
                // these four and the table has both DATESTAMP and TIMESTAMP, they are set to now
                // in the current culture's short formats, and USERNAME to WBAUTO when it exists.
                // The name check keeps those stamp writes from stamping again.
                if (fieldname.ToUpper().Trim() != "DATESTAMP" && fieldname.ToUpper().Trim() != "TIMESTAMP" && fieldname.ToUpper().Trim() != "USERNAME" && fieldname.ToUpper().Trim() != "LOGINNAME")
                {
                    alias = GetTableAliasFromHandle(hTable);
                    if (FieldExist(alias + "->DATESTAMP") && FieldExist(alias + "->TIMESTAMP"))
                    {
                        PutFieldValue(alias + "->DATESTAMP", DateTime.Now.ToShortDateString());
                        PutFieldValue(alias + "->TIMESTAMP", DateTime.Now.ToShortTimeString());
                        if (FieldExist(alias + "->USERNAME"))
                        {
                            PutFieldValue(alias + "->USERNAME", "WBAUTO");
                        }
                    }
                }
                // Only a date write reaches here with a result worth reporting; every other type
                // ends with false.
                return fieldType.ToInt32() == ADS_DATE && result.Equals(AE_SUCCESS);
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Writes text into a binary or memo field of the current record, which must be lockable.
        /// Encrypted tables on an engine whose version is 7.00 or above are written
        /// as a string. Everything else is written as a single binary chunk.
        /// </summary>
        public bool PutBlobValue(string fieldName, string fieldvalue)
        {
            int valueLength = 0;
            IntPtr tableHandle;
            string alias = string.Empty;
            tableHandle = ExtractFieldNameAndAlias(ref fieldName);
            alias = GetTableAliasFromHandle(tableHandle);
            // Locks the target record first, using the alias's own record number; a failed lock
            // returns false without writing.
            if (!RecLock(alias, Global.DB.RecNo(alias)))
            {
                return false;
            }
            // The length is the character count, 0 for an empty value; ASCII gives one byte per
            // character, so it matches the bytes.
            valueLength = string.IsNullOrEmpty(fieldvalue) ? 0 : fieldvalue.Length;
            byte[] fieldNameBytes = new ASCIIEncoding().GetBytes(fieldName);
            byte[] valueBytes = new ASCIIEncoding().GetBytes(fieldvalue);
            // Only the major version is checked, so '7.10' gives 7. If the version can't be read,
            // '0.0' sends the write down the binary path.
            if (int.Parse(GetADSVersionNumber().Split('.')[0]) >= 7 && Global.DB.FileIsEncrypted(alias))
            {
                return AdsSetString(tableHandle, fieldNameBytes, valueBytes, valueLength) == AE_SUCCESS;
            }
            return AdsSetBinary(tableHandle, fieldNameBytes, ADS_BINARY, valueLength, 0, valueBytes, valueLength) == AE_SUCCESS;
        }

        /// <summary>
        /// Takes an alias despite the parameter name. Returns true only when the engine call
        /// succeeds and reports a non-zero flag.
        /// </summary>
        public bool FileIsEncrypted(string fieldname)
        {
            int result = 0;
            byte[] encrypted = new byte[1];
            IntPtr tableHandle = GetTableHandleFromAlias(fieldname);
            result = AdsIsTableEncrypted(tableHandle, encrypted);
            return result == AE_SUCCESS && encrypted[0] != 0;
        }

        public string GetADSVersionNumber()
        {
            byte[] major = new byte[1];
            byte[] minor = new byte[1];
            byte[] description = new byte[512];
            byte[] letter = new byte[1];
            byte[] descriptionLength = new byte[1];
            if (AdsGetVersion(major, minor, letter, description, descriptionLength) == AE_SUCCESS)
            {
                // Formats the major number and a two-digit minor, so 11 and 1 become '11.01';
                // '0.0' means the call failed.
                return major[0].ToString() + "." + string.Format("{0:00}", minor[0]);
            }
            return "0.0";
        }

        public int GetFieldNum(string fieldname)
        {
            IntPtr tableHandle = ExtractFieldNameAndAlias(ref fieldname);
            return GetFieldNum(tableHandle, fieldname);
        }

        public int GetFieldNum(IntPtr hTable, string fieldname)
        {
            int result = 0;
            IntPtr fieldNumber = IntPtr.Zero;
            byte[] fieldNameBytes = new ASCIIEncoding().GetBytes(fieldname);
            result = AdsGetFieldNum(hTable, fieldNameBytes, out fieldNumber);
            // 0 when the field is missing, which FieldExist relies on.
            return fieldNumber.ToInt32();
        }

        /// <summary>
        /// Creates &lt;Path&gt;\&lt;Name&gt;.DBF on the company connection from a definition string
        /// with one 'name,type,length,decimals;' entry per field, so Fields("CODE","C",10) gives
        /// CODE,Char,10,0;. On success the new open table is registered under the trimmed alias.
        /// </summary>
        public bool CreateNewTable(FileStructure filestructure)
        {
            int result = 0;
            IntPtr tableHandle = IntPtr.Zero;
            string fileName = filestructure.Path + "\\" + filestructure.Name + ".DBF";
            string fieldDefinitions = "";
            foreach (Fields field in filestructure.Fields)
            {
                fieldDefinitions += field.Name + "," + GetTypeToString(field.Type) + "," + field.Len + "," + field.Decimal + ";";
            }
            byte[] fileNameBytes = new ASCIIEncoding().GetBytes(fileName);
            byte[] fieldBytes = new ASCIIEncoding().GetBytes(fieldDefinitions);
            byte[] aliasBytes = new ASCIIEncoding().GetBytes(filestructure.Alias);
            result = AdsCreateTable(HandleDossierConnection, fileNameBytes, aliasBytes, ADS_CDX, ADS_ANSI, ADS_COMPATIBLE_LOCKING, ADS_IGNORERIGHTS, 0, fieldBytes, out tableHandle);
            if (result.Equals(AE_SUCCESS))
            {
                AdsPropertyClass property = new AdsPropertyClass();
                property.Alias = filestructure.Alias.Trim();
                // Base holds the folder here, while OpenFile stores the full file name.
                // CreateSqlStatement substitutes Base for bracketed aliases.
                property.Base = filestructure.Path.Trim();
                property.ActiveIndexHandle = IntPtr.Zero;
                property.Order = 0;
                property.Handle = tableHandle;
                colAdsTable.Add(property);
            }
            return result.Equals(AE_SUCCESS);
        }

        /// <summary>
        /// Creates a compound index tag in the named file with no condition, adding unique and
        /// descending flags as requested. On success the new tag becomes the alias's active index
        /// through SetIndex.
        /// </summary>
        public bool CreateNewIndexes(IndexStructure indexstructure)
        {
            int result = 0;
            int options = 0;
            IntPtr indexHandle = IntPtr.Zero;
            IntPtr indexOrder = IntPtr.Zero;
            byte[] fileNameBytes = new ASCIIEncoding().GetBytes(indexstructure.FileName);
            byte[] tagBytes = new ASCIIEncoding().GetBytes(indexstructure.Name);
            byte[] keyBytes = new ASCIIEncoding().GetBytes(indexstructure.Key);
            byte[] conditionBytes = new byte[0];
            byte[] whileBytes = new byte[0];
            switch (indexstructure.Type)
            {
                case IndexStructure.IndexType.idxNone:
                    if (indexstructure.Direction == IndexStructure.IndexDirection.idxDescend)
                    {
                        options = ADS_COMPOUND | ADS_DESCENDING;
                    }
                    else
                    {
                        options = ADS_COMPOUND;
                    }
                    break;
                case IndexStructure.IndexType.idxUnique:
                    if (indexstructure.Direction == IndexStructure.IndexDirection.idxDescend)
                    {
                        options = ADS_UNIQUE | ADS_COMPOUND | ADS_DESCENDING;
                    }
                    else
                    {
                        options = ADS_UNIQUE | ADS_COMPOUND;
                    }
                    break;
            }
            result = AdsCreateIndex(GetTableHandleFromAlias(indexstructure.Alias), fileNameBytes, tagBytes, keyBytes, conditionBytes, whileBytes, options, out indexHandle);
            if (result.Equals(AE_SUCCESS))
            {
                result = AdsGetIndexOrderByHandle(indexHandle, out indexOrder);
                SetIndex(indexstructure.Alias, indexstructure.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the order number of a tag on the current table, or -1 when the engine can't find
        /// the tag.
        /// </summary>
        public int sx_TagArea(string cpTagName)
        {
            IntPtr indexHandle;
            IntPtr indexOrder = IntPtr.Zero;
            byte[] tagBytes = new ASCIIEncoding().GetBytes(cpTagName);
            if (AdsGetIndexHandle(CurrentSelectedFileHandle, tagBytes, out indexHandle) == AE_SUCCESS)
            {
                AdsGetIndexOrderByHandle(indexHandle, out indexOrder);
                return indexOrder.ToInt32();
            }
            return -1;
        }

        /// <summary>
        /// Builds a unique standalone index on the alias in the temporary folder, or C:\Temp\Auto\
        /// when none is configured, under a random GUID file name. The previously current alias, if
        /// any, is made current again afterwards. Returns the new index's order, or -1.
        /// </summary>
        public int BuildTempIndex(string AliasName, string the_IndexKey, string the_Condition = "")
        {
            string indexFile = string.Empty;
            string condition = string.Empty;
            string previousAlias = Global.DB.GetCurrentAlias();
            string tempPath = Tools.GetWinbooksTemporaryPath();
            if (string.IsNullOrWhiteSpace(tempPath))
            {
                tempPath = "C:\\Temp\\Auto\\";
            }
            tempPath = tempPath.Trim();
            // Adds a trailing backslash, so D:\Tmp becomes D:\Tmp\.
            if (tempPath[tempPath.Length - 1] != '\\')
            {
                tempPath += "\\";
            }
            condition = the_Condition.ToString();
            ActivateAlias(AliasName);
            indexFile = tempPath + Guid.NewGuid().ToString() + ".cdx";
            // Draws new GUIDs until no file of that name exists.
            while (File.Exists(indexFile))
            {
                indexFile = tempPath + Guid.NewGuid().ToString() + ".cdx";
            }
            int order = sx_Index(indexFile, the_IndexKey, IDX_UNIQUE, 0, condition);
            if (previousAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(previousAlias);
            }
            return order;
        }

        /// <summary>
        /// Creates an index file on the current table from the key and condition, with no tag name,
        /// and returns its order number, or -1 when no handle comes back. A the_j of -1 returns -1
        /// before anything is done.
        /// </summary>
        public int sx_Index(string the_IndexFileName, string the_IndexKey, int IndexType, int the_j, string StringCondition)
        {
            IntPtr[] indexHandles = new IntPtr[MAX_STR_LEN];
            int indexCount = MAX_STR_LEN;
            IntPtr indexHandle = IntPtr.Zero;
            int result;
            IntPtr indexOrder = IntPtr.Zero;
            int options = 0;
            switch (IndexType)
            {
                case IDX_UNIQUE:
                    options = ADS_UNIQUE;
                    break;
                case IDX_EMPTY:
                    options = ADS_CUSTOM;
                    break;
                case IDX_NONE:
                    options = ADS_DEFAULT;
                    break;
            }
            if (the_j == -1)
            {
                return -1;
            }
            // Makes sure the index file's folder exists. The name must contain a backslash, or
            // Substring gets length -1 and throws.
            Tools.CreateDirectoryIfNotExist(the_IndexFileName.Substring(0, the_IndexFileName.LastIndexOf("\\")));
            AdsGetAllIndexes(CurrentSelectedFileHandle, out indexHandles[0], ref indexCount);
            byte[] fileNameBytes = new ASCIIEncoding().GetBytes(the_IndexFileName);
            byte[] keyBytes = new ASCIIEncoding().GetBytes(the_IndexKey);
            byte[] conditionBytes = new ASCIIEncoding().GetBytes(StringCondition);
            result = AdsCreateIndex(CurrentSelectedFileHandle, fileNameBytes, null, keyBytes, conditionBytes, null, options, out indexHandle);
            if (indexHandle != IntPtr.Zero)
            {
                AdsGetIndexOrderByHandle(indexHandle, out indexOrder);
                return indexOrder.ToInt32();
            }
            return -1;
        }

        /// <summary>
        /// OrderNum 0 names the current index; other values are looked up by order on the current
        /// file. 'tag_err' comes back when no index handle is found.
        /// </summary>
        public string sx_Tagname(int OrderNum)
        {
            int nameLength = 255;
            byte[] nameBuffer = new byte[nameLength];
            IntPtr indexHandle = IntPtr.Zero;
            if (OrderNum != 0)
            {
                AdsGetIndexHandleByOrder(CurrentSelectedFileHandle, OrderNum, out indexHandle);
            }
            else
            {
                indexHandle = CurrentSelectedIndexHandle;
            }
            if (indexHandle != IntPtr.Zero)
            {
                AdsGetIndexName(indexHandle, nameBuffer, ref nameLength);
                return new ASCIIEncoding().GetString(nameBuffer).Substring(0, nameLength);
            }
            return "tag_err";
        }

        /// <summary>
        /// Selects the table whose Order equals workArea and restores its saved index. 0 returns 0
        /// at once, and an unmatched area returns 0 without changing the selection.
        /// </summary>
        public int sx_Select(int workArea)
        {
            if (workArea == 0)
            {
                return 0;
            }
            string alias = string.Empty;
            for (int i = 0; i < colAdsTable.Count - 1; i++)
            {
                if (colAdsTable[i].Order == workArea)
                {
                    alias = colAdsTable[i].Alias;
                    break;
                }
            }
            if (alias != string.Empty)
            {
                CurrentSelectedFileHandle = GetTableHandleFromAlias(alias);
                CurrentSelectedFileAlias = alias;
                CurrentSelectedIndexHandle = IntPtr.Zero;
                foreach (AdsPropertyClass item in colAdsTable.Where(x => x.Alias == CurrentSelectedFileAlias.Trim()))
                {
                    CurrentSelectedIndexHandle = item.ActiveIndexHandle;
                }
                return 1;
            }
            return 0;
        }

        public int sx_WorkArea(string aliasName = "")
        {
            // Returns the Order of the alias, or of the current alias when the argument is blank
            // or '0', and -1 when it isn't registered.
            if (string.IsNullOrEmpty(aliasName) || aliasName == "0")
            {
                aliasName = CurrentSelectedFileAlias;
            }
            foreach (AdsPropertyClass item in colAdsTable.Where(x => x.Alias == aliasName.Trim()))
            {
                return item.Order;
            }
            return -1;
        }

        private string GetTypeToString(string type)
        {
            // Maps one-letter types, in either case, to engine type names, so 'c' gives Char. Any
            // other text passes through unchanged.
            switch (type.ToUpper())
            {
                case "C":
                    return "Char";
                case "N":
                    return "Numeric";
                case "L":
                    return "Logical";
                case "D":
                    return "Date";
                case "M":
                    return "Memo";
            }
            return type;
        }

        public void FlushAndUnlock()
        {
            FlushAndUnlock(CurrentSelectedFileHandle);
        }

        public void FlushAndUnlock(string alias)
        {
            FlushAndUnlock(GetTableHandleFromAlias(alias));
        }

        /// <summary>
        /// Releases the locks held on the handle, then flushes its buffers to disk.
        /// </summary>
        public void FlushAndUnlock(IntPtr hHandle)
        {
            int result = 0;
            result = AdsUnlockTable(hHandle);
            result = AdsFlushFileBuffers(hHandle);
        }

        public void FlushButDontUnlock()
        {
            FlushButDontUnlock(Global.DB.GetCurrentAlias());
        }

        public void FlushButDontUnlock(string AliasName)
        {
            IntPtr tableHandle = GetTableHandleFromAlias(AliasName);
            AdsFlushFileBuffers(tableHandle);
        }

        public void Flush()
        {
            // Flushes through the current index handle, unlike FlushButDontUnlock, which flushes
            // the current alias's table handle.
            Flush(CurrentSelectedIndexHandle);
        }

        public void Flush(string alias)
        {
            Flush(GetTableHandleFromAlias(alias));
        }

        public void Flush(IntPtr hHandle)
        {
            int result = 0;
            result = AdsFlushFileBuffers(hHandle);
        }

        /// <summary>
        /// Makes a tag the active index of an alias: each matching entry stores the handle, and it
        /// becomes the current index when the alias is the current table. An empty alias or unknown
        /// tag stores IntPtr.Zero, which means record order.
        /// </summary>
        public void SetIndex(string alias, string indexname)
        {
            IntPtr indexHandle = IntPtr.Zero;
            int result = 0;
            byte[] indexNameBytes = new ASCIIEncoding().GetBytes(indexname);
            if (!string.IsNullOrEmpty(alias))
            {
                result = AdsGetIndexHandle(GetTableHandleFromAlias(alias), indexNameBytes, out indexHandle);
            }
            foreach (AdsPropertyClass item in colAdsTable.Where(v => v.Alias.Equals(alias)))
            {
                item.ActiveIndexHandle = indexHandle;
            }
            if (GetTableHandleFromAlias(alias).Equals(CurrentSelectedFileHandle))
            {
                CurrentSelectedIndexHandle = indexHandle;
            }
        }

        /// <summary>
        /// Sets the current index's scope after matching accented letters to the index's case. On
        /// an ascending index, BottomScope is set as the top scope and TopScope as the bottom; on a
        /// descending one each keeps its own side. Always returns 1.
        /// </summary>
        public int sx_SetScope(string TopScope, string BottomScope)
        {
            TopScope = ConvertUcaseToAdvantageUpper(TopScope);
            BottomScope = ConvertUcaseToAdvantageUpper(BottomScope);
            // Code page 1252 stores each accented letter as one byte, so the byte length equals
            // the text length.
            byte[] topBytes = Encoding.GetEncoding(1252).GetBytes(TopScope);
            byte[] bottomBytes = Encoding.GetEncoding(1252).GetBytes(BottomScope);
            IntPtr isDescending = IntPtr.Zero;
            AdsIsIndexDescending(CurrentSelectedIndexHandle, out isDescending);
            if (isDescending == IntPtr.Zero)
            {
                AdsSetScope(CurrentSelectedIndexHandle, ADS_TOP, bottomBytes, bottomBytes.Length, ADS_STRINGKEY);
                AdsSetScope(CurrentSelectedIndexHandle, ADS_BOTTOM, topBytes, topBytes.Length, ADS_STRINGKEY);
            }
            else
            {
                AdsSetScope(CurrentSelectedIndexHandle, ADS_TOP, topBytes, TopScope.Length, ADS_STRINGKEY);
                AdsSetScope(CurrentSelectedIndexHandle, ADS_BOTTOM, bottomBytes, BottomScope.Length, ADS_STRINGKEY);
            }
            return 1;
        }

        public string CurrentIndexKeyExpr()
        {
            return sx_IndexKey();
        }

        public string sx_IndexKey()
        {
            int exprLength = 255;
            byte[] exprBuffer = new byte[exprLength];
            // Returns the key expression of the current index, upper-cased, or an empty string
            // when the engine call fails, for example with no current index.
            if (AdsGetIndexExpr(CurrentSelectedIndexHandle, exprBuffer, ref exprLength) == AE_SUCCESS)
            {
                return new ASCIIEncoding().GetString(exprBuffer).Substring(0, exprLength).ToUpper();
            }
            return string.Empty;
        }

        /// <summary>
        /// Blank text returns empty. For PARAM, or an index whose key expression lacks UPPER, the
        /// text is unchanged. Otherwise each listed upper-case accented letter becomes its
        /// lower-case form, so 'ÉCOLE' becomes 'éCOLE'.
        /// </summary>
        public string ConvertUcaseToAdvantageUpper(string UcaseString)
        {
            string converted = UcaseString;
            if (string.IsNullOrWhiteSpace(converted))
            {
                return string.Empty;
            }
            if (GetCurrentAlias() == "PARAM")
            {
                return converted;
            }
            if (CurrentIndexKeyExpr().ToUpper().IndexOf("UPPER") < 0)
            {
                return converted;
            }
            converted = converted.Replace("é".ToUpper(), "é");
            converted = converted.Replace("è".ToUpper(), "è");
            converted = converted.Replace("ë".ToUpper(), "ë");
            converted = converted.Replace("ê".ToUpper(), "ê");
            converted = converted.Replace("à".ToUpper(), "à");
            converted = converted.Replace("â".ToUpper(), "â");
            converted = converted.Replace("ä".ToUpper(), "ä");
            converted = converted.Replace("ù".ToUpper(), "ù");
            converted = converted.Replace("ú".ToUpper(), "ú");
            converted = converted.Replace("û".ToUpper(), "û");
            converted = converted.Replace("ü".ToUpper(), "ü");
            converted = converted.Replace("î".ToUpper(), "î");
            converted = converted.Replace("ï".ToUpper(), "ï");
            converted = converted.Replace("ô".ToUpper(), "ô");
            converted = converted.Replace("ö".ToUpper(), "ö");
            converted = converted.Replace("ç".ToUpper(), "ç");
            return converted;
        }

        public bool RecordDelete()
        {
            Log log = null;
            return RecordDelete(ref log);
        }

        public bool RecordDelete(ref Log myLog)
        {
            return RecordDelete(CurrentSelectedFileHandle, ref myLog);
        }

        public bool RecordDelete(string alias)
        {
            Log log = null;
            return RecordDelete(alias, ref log);
        }

        public bool RecordDelete(string alias, ref Log myLog)
        {
            return RecordDelete(GetTableHandleFromAlias(alias), ref myLog);
        }

        public bool RecordDelete(IntPtr htable)
        {
            Log log = null;
            return RecordDelete(htable, ref log);
        }

        /// <summary>
        /// Marks the handle's current record deleted. With a log, the table and record number are
        /// written before the call and the outcome after it; deleted records stay hidden because
        /// Initialize turned showing them off.
        /// </summary>
        public bool RecordDelete(IntPtr htable, ref Log myLog)
        {
            if (myLog != null)
            {
                myLog.AddValue("delete_record_table", GetTableAliasFromHandle(htable));
                myLog.AddValue("delete_record_nr", RecNo(htable).ToString());
            }
            int result = AdsDeleteRecord(htable);
            if (myLog != null)
            {
                myLog.AddValue("delete_success", result.Equals(AE_SUCCESS) ? "true" : "false");
            }
            return result.Equals(AE_SUCCESS);
        }

        /// <summary>
        /// Moves to the physical record on the alias and deletes it, leaving the pointer on that
        /// record.
        /// </summary>
        public bool RecordDelete(string alias, int recordnum)
        {
            IntPtr tableHandle = GetTableHandleFromAlias(alias);
            MoveAbsolute(recordnum, tableHandle);
            return RecordDelete(tableHandle);
        }

        public int RecordSize(string AliasName)
        {
            IntPtr tableHandle = IntPtr.Zero;
            int recordLength = 0;
            tableHandle = GetTableHandleFromAlias(AliasName);
            // Record length in bytes; PutRecValue compares its buffer against it.
            AdsGetRecordLength(tableHandle, ref recordLength);
            return recordLength;
        }

        public int SelectionReccount()
        {
            int result = 0;
            IntPtr count = IntPtr.Zero;
            // Counts through the current index handle, so the index's scope limits the count.
            result = AdsGetRecordCount(CurrentSelectedIndexHandle, ADS_RESPECTSCOPES, out count);
            return count.ToInt32();
        }

        public void RemoveQuery(string QueryName)
        {
            // Names are stored padded by AddQuery; the unpadded name never matched.
            colAdsQuery.RemoveAll(v => v.Name.Equals(Tools.UnTrim(QueryName, MAX_STR_LEN)));
        }

        /// <summary>
        /// Locks a record of an alias while keeping the caller's selection and position. A
        /// read-only table returns false, and a table with no visible records returns true without
        /// locking. myRecNo 0 stays on the current record.
        /// </summary>
        public bool RecLock(string AliasName, int myRecNo)
        {
            int currentRecNo;
            string previousAlias = GetCurrentAlias();
            ActivateAlias(AliasName);
            currentRecNo = RecNo();
            int openOptions;
            AdsGetTableOpenOptions(CurrentSelectedFileHandle, out openOptions);
            if ((openOptions & ADS_READONLY) != 0)
            {
                if (previousAlias.Trim() != "")
                {
                    ActivateAlias(previousAlias);
                }
                return false;
            }
            // MoveTop followed by an EOF check detects an empty table or scope. The saved position
            // is restored on either path.
            MoveTop();
            if (SelectionEof())
            {
                MoveAbsolute(currentRecNo);
                if (previousAlias.Trim() != "")
                {
                    ActivateAlias(previousAlias);
                }
                return true;
            }
            MoveAbsolute(currentRecNo);
            if (myRecNo != 0)
            {
                MoveAbsolute(myRecNo);
            }
            int lockCount;
            AdsGetNumLocks(CurrentSelectedFileHandle, out lockCount);
            // With more than 490 locks already held, for example 491, the whole table is locked
            // instead of one more record.
            bool lockWholeTable = lockCount > 490;
            bool locked = lockWholeTable ? LockTable() : LockRecord(myRecNo);
            if (!locked)
            {
                LastErrorMessage = string.Format("RecLock Error : Can not lock record {0} of the table {1}.", myRecNo, AliasName);
            }
            // Puts the pointer back where the caller had it before the alias is switched back.
            if (currentRecNo != RecNo())
            {
                MoveAbsolute(currentRecNo);
            }
            if (previousAlias.Trim() != "")
            {
                ActivateAlias(previousAlias);
            }
            return locked;
        }

        /// <summary>
        /// Locks the current file. Success, a table not opened shared and a cursor handle all count
        /// as locked at once. Otherwise the call is repeated without pause until LockTimeOut
        /// seconds have passed, 2000 ms with the default of 2.
        /// </summary>
        public bool LockTable()
        {
            long timeout;
            int result = AdsLockTable(CurrentSelectedFileHandle);
            if (result == AE_SUCCESS || result == AE_TABLE_NOT_SHARED || result == AE_IS_CURSOR_HANDLE)
            {
                return true;
            }
            if (LockTimeOut != 0)
            {
                timeout = Environment.TickCount + LockTimeOut * 1000;
                while (Environment.TickCount < timeout)
                {
                    result = AdsLockTable(CurrentSelectedFileHandle);
                    if (result == AE_SUCCESS || result == AE_TABLE_NOT_SHARED)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Locks one record of the current file, counting a table not opened shared as success. On
        /// failure the call is repeated without pause until LockTimeOut seconds have passed.
        /// </summary>
        public bool LockRecord(int myRecNo)
        {
            int result = AdsLockRecord(CurrentSelectedFileHandle, myRecNo);
            int timeout;
            bool locked = result == AE_SUCCESS || result == AE_TABLE_NOT_SHARED;
            if (!locked && LockTimeOut != 0)
            {
                timeout = Environment.TickCount + LockTimeOut * 1000;
                while (Environment.TickCount < timeout)
                {
                    result = AdsLockRecord(CurrentSelectedFileHandle, myRecNo);
                    locked = result == AE_SUCCESS || result == AE_TABLE_NOT_SHARED;
                    if (locked)
                    {
                        return true;
                    }
                }
            }
            return locked;
        }

        public string GetIndexTagName()
        {
            int nameLength = MAX_STR_LEN;
            byte[] nameBuffer = new byte[nameLength];
            int result = AdsGetIndexName(CurrentSelectedIndexHandle, nameBuffer, ref nameLength);
            // Decodes the whole 25-byte buffer, so a shorter name keeps trailing NUL characters.
            return new ASCIIEncoding().GetString(nameBuffer);
        }

        public string sx_KeyData()
        {
            int keyLength = 100;
            byte[] keyBuffer = new byte[keyLength];
            // Returns the current index key of the current record, decoded from the whole 100-byte
            // buffer, or an empty string on failure.
            if (AdsExtractKey(CurrentSelectedIndexHandle, keyBuffer, ref keyLength) == AE_SUCCESS)
            {
                return new ASCIIEncoding().GetString(keyBuffer);
            }
            return "";
        }

        /// <summary>
        /// Like OpenFileExternal, but with an explicit index file; without one the table opens with
        /// no active index. A path whose file-name part is empty, such as one ending in a
        /// separator, returns false.
        /// </summary>
        public bool FileOpenExternal(string aliasName, string fileName, string whichMode, string cIndexFile = null)
        {
            int openMode;
            switch (whichMode.ToUpper())
            {
                case "SHARED":
                    openMode = READWRITE;
                    break;
                case "EXCLUSIVE":
                    openMode = EXCLUSIVE;
                    break;
                default:
                    return false;
            }
            return !string.IsNullOrEmpty(Path.GetFileName(fileName)) && OpenFile(fileName, cIndexFile, aliasName, openMode) != 0;
        }

        /// <summary>
        /// Moves the cursor to Position, reads its ROWID text and turns the last six characters
        /// into a number. Each character's place in the 64-symbol table is weighted 1, 64, 4096 and
        /// so on from the right. 0 comes back if the ROWID can't be read.
        /// </summary>
        public int GetRecordNumberFromPositionInCursor(IntPtr hCursor, int Position)
        {
            int recordNumber = 0;
            int multiplier = 0;
            int digit = 0;
            string base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
            AdsGotoRecord(hCursor, Position);
            byte[] fieldNameBytes = new ASCIIEncoding().GetBytes("ROWID");
            IntPtr fieldLength = IntPtr.Zero;
            AdsGetFieldLength(hCursor, fieldNameBytes, out fieldLength);
            int rowIdLength = fieldLength.ToInt32();
            byte[] rowIdBuffer = new byte[rowIdLength];
            if (AdsGetString(hCursor, fieldNameBytes, out rowIdBuffer[0], ref rowIdLength, ADS_NONE) == AE_SUCCESS)
            {
                string rowId = Encoding.GetEncoding(1252).GetString(rowIdBuffer);
                string encoded = rowId.Substring(0, rowIdLength).Substring(rowIdLength - 6);
                multiplier = 1;
                for (int i = encoded.Length - 1; i >= 0; i--)
                {
                    digit = base64Chars.IndexOf(encoded.Substring(i, 1)) - 1;
                    recordNumber += multiplier * digit;
                    multiplier *= 64;
                }
            }
            return recordNumber;
        }

        /// <summary>
        /// False for an alias that isn't registered; otherwise true when the table was opened with
        /// the read-only option.
        /// </summary>
        public bool IsOpenFileReadOnly(string alias)
        {
            IntPtr tableHandle = GetTableHandleFromAlias(alias);
            if (tableHandle != IntPtr.Zero)
            {
                int openOptions;
                AdsGetTableOpenOptions(tableHandle, out openOptions);
                if ((openOptions & ADS_READONLY) != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One registered table: its alias, engine handle, path (the file for opened tables, the
        /// folder for created ones), the index restored on activation, and the work-area number
        /// that sx_Select and sx_WorkArea use.
        /// </summary>
        internal class AdsPropertyClass
        {
            public string Alias { get; set; }
            public IntPtr Handle { get; set; }
            public string Base { get; set; }
            public IntPtr ActiveIndexHandle { get; set; }
            public int Order { get; set; }
        }

        /// <summary>
        /// A saved query definition that ActivateQuery applies: alias and index tag to select,
        /// filter text, and the two scope ends.
        /// </summary>
        internal class QueryClass
        {
            public string Alias { get; set; }
            public string Name { get; set; }
            public string FilterExpression { get; set; }
            public string IndexName { get; set; }
            public long RecordNumber { get; set; }
            public string BegScope { get; set; }
            public string EndScope { get; set; }
            public string Comment { get; set; }
        }

        /// <summary>
        /// Input to CreateNewTable, which turns Fields, in list order, into the definition string.
        /// Fields starts as an empty list.
        /// </summary>
        public class FileStructure
        {
            public IList<DbClass.Fields> Fields;
            public string Name { get; set; }
            public string Alias { get; set; }
            public string Path { get; set; }

            public FileStructure()
            {
                this.Fields = new List<DbClass.Fields>();
            }
        }

        /// <summary>
        /// Type is a one-letter code C, N, L, D or M, or an engine type name that GetTypeToString
        /// passes through. Decimal defaults to 0.
        /// </summary>
        public class Fields
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public int Len { get; set; }
            public int Decimal { get; set; }

            public Fields()
            {
            }

            public Fields(string name, string type, int len, int ddecimal = 0)
            {
                Name = name;
                Type = type;
                Len = len;
                Decimal = ddecimal;
            }
        }

        /// <summary>
        /// Input to CreateNewIndexes: FileName is the index file, Name the tag, and Alias the open
        /// table the index is built on.
        /// </summary>
        public class IndexStructure
        {
            public string Alias { get; set; }
            public string Name { get; set; }
            public string Key { get; set; }
            public IndexType Type { get; set; }
            public string FileName { get; set; }
            public IndexDirection Direction { get; set; }

            public IndexStructure()
            {
            }

            public IndexStructure(string alias, string name, string filename, string key, IndexType type, IndexDirection direction)
            {
                Alias = alias;
                Name = name;
                Key = key;
                Type = type;
                Direction = direction;
                FileName = filename;
            }

            public enum IndexDirection
            {
                idxDescend = 0,
                idxAscend = 1,
            }

            public enum IndexType
            {
                idxNone = 0,
                idxUnique = 1,
            }
        }
    }
}
