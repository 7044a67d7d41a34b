using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsInstaller;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Provides a interface for accessing the database connection of msi files.
    /// </summary>
    public class MsInstallerConnector : IDisposable
    {
        /// <summary>
        /// Actions that can be applied to a fetched record of a view.
        /// </summary>
        public enum ViewModifyAction
        {
            /// <summary>
            /// This is a local sentinel, not a Windows Installer value. ModifyTable skips the
            /// Modify call for it, so it must never reach the cast to MsiViewModify.
            /// </summary>
            msiViewModifyNone = -99,
            msiViewModifySeek = -1,
            /// <summary>
            /// The numeric values from Refresh onward must match MsiViewModify exactly, because
            /// ModifyTable converts between the two with a plain cast.
            /// </summary>
            msiViewModifyRefresh = 0,     // sync record values with current database values
            msiViewModifyInsert = 1,      // insert; fly record must have all primary keys
            msiViewModifyUpdate = 2,      // update; fetched record must be primed
            msiViewModifyAssign = 3,      // replace existing record or create new
            msiViewModifyReplace = 4,     // replace record; fetched record must be primed
            msiViewModifyMerge = 5,       // update if fetched record else insert; fly record must have all primary keys
            msiViewModifyDelete = 6,      // delete; fetched record must be primed
            msiViewModifyInsertTemporary = 7,  // insert temporary; fly record must have all primary keys
            /// <summary>
            /// These four members have no explicit values, so they continue from 7 as 8 to 11.
            /// Inserting a member above them would shift their values.
            /// </summary>
            msiViewModifyValidate,       // validate record changes at current cursor, no data change
            msiViewModifyValidateNew,    // validate data of a new record before insert
            msiViewModifyValidateField,  // validate field in place during update
            msiViewModifyValidateDelete   // validate data of a record before delete
        }

        /// <summary>
        /// Declaration of the delegate used in the Read method.
        /// </summary>
        /// <param name="rowRecord">
        /// The reference to the record.
        /// </param>
        /// <returns>
        /// True, to continue. False to stop reading the table.
        /// </returns>
        public delegate bool ReadRow(Record rowRecord);

        /// <summary>
        /// Declaration of the delegate used in the Modify method.
        /// </summary>
        /// <param name="rowRecord">
        /// The reference to the record.
        /// </param>
        /// <param name="modifyAction">
        /// When you return true in the modify method, this ref
        /// parameter must contain the used modification action: INSERT, UPDATE.
        /// </param>
        /// <returns>
        /// True, to continue reading further modifyRows. False to stop reading the further modifyRows.
        /// </returns>
        public delegate bool ModifyRow(Record rowRecord, out ViewModifyAction modifyAction);

        /// <summary>
        /// The used database access Mode for the MSI file.
        /// </summary>
        public MsiOpenDatabaseMode cnMsiDBOpenMode { get; private set; }

        /// <summary>
        /// File information about the used MSI file.
        /// </summary>
        public FileInfo MsiFileInfo { get; private set; }

        /// <summary>
        /// Handle to the installer object.
        /// </summary>
        Installer windowsInstaller = null;

        /// <summary>
        /// Handle to the opened database.
        /// </summary>
        private Database m_MsInstallerDatabase;

        /// <summary>
        /// A flag to detect multiple Disposes calls.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Creates and initializes the MsInstallerConnector.
        /// </summary>
        /// <param name="msiFileInfo">
        /// The file information of the MSI file you would like to open.<br/>
        /// Please note that the datebase can only be opened in read only mode.<br/>
        /// If you would like to change database entries, use the <see cref="MsInstallerConnector(FileInfo, bool)"/> constructor.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Is thrown, when the msiFileInfo parameter is null.
        /// </exception>
        /// <exception cref="MsiAccessException">
        /// When the msi file does not exist or the win installer could not be accessed or the file could not be opened.
        /// </exception>
        public MsInstallerConnector(FileInfo msiFileInfo)
            : this(msiFileInfo, false)
        {
        }

        /// <summary>
        /// Creates and initializes the MsInstallerConnector.
        /// </summary>
        /// <param name="msiFileInfo">
        /// The file information of the MSI file you would like to open.
        /// </param>
        /// <param name="readWrite">
        /// Specifies the read/write state of the database. Set this parameter to true if you would like to alter table entries.
        /// Set it to false to open the database in a read only mode. The default is false, only allowing a read only access to
        /// the table databases.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Is thrown, when the msiFileInfo parameter is null.
        /// </exception>
        /// <exception cref="MsiAccessException">
        /// When the msi file does not exist or the win installer could not be accessed or the file could not be opened.
        /// </exception>
        public MsInstallerConnector(FileInfo msiFileInfo, bool readWrite)
            : base()
        {
            // Parameter check
            if (msiFileInfo == null)
            {
                // The null check must come before anything else touches msiFileInfo.
                throw new ArgumentNullException("msiFileInfo", "MSI file info is empty.");
            }
            // Check, if the file exists.
            if (false == msiFileInfo.Exists)
            {
                // The existence check runs before the installer interface is started, so a missing
                // file costs no service wait.
                throw new MsiAccessException("MSI file \"" + msiFileInfo.Name + "\" doesn't exist.");
            }

            // Init the interface wrapper.
            InitializeMsInstallerInterface();

            // Writable access uses transact mode, so changes are only written to the file when
            // Dispose commits them.
            MsiOpenDatabaseMode msiOpenDatabaseMode = readWrite ? MsiOpenDatabaseMode.msiOpenDatabaseModeTransact : MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly;

            cnMsiDBOpenMode = msiOpenDatabaseMode;

            // Open the database.
            try
            {
                // If opening the database fails, the installer interface has already been created.
                // It is released in the catch block so that the failed constructor leaves no COM
                // object behind.
                MsInstallerDatabase = windowsInstaller.OpenDatabase(msiFileInfo.FullName, msiOpenDatabaseMode);
            }
            catch (Exception e)
            {
                // Call release in case of errors.
                ReleaseMsInstallerInterface();

                MsInstallerDatabase = null;

                Logger.Instance.LogErrorMessage("Could not initialize database connector on MSI file \"{0}\", exception: \"{1}\".", msiFileInfo.FullName, e.Message);

                throw new MsiAccessException(string.Format("Could not initialize database connector on MSI file \"{0}\".", msiFileInfo.FullName), e);
            }

            // MsiFileInfo is only set after a successful open. The error paths in the other
            // methods dereference it.
            MsiFileInfo = msiFileInfo;
        }

        /// <summary>
        /// The default constructor is disabled. Please use the class overloaded constructor.
        /// </summary>
        private MsInstallerConnector()
        {
        }

        public Installer Installer => windowsInstaller;

        /// <summary>
        /// Provides access to the opened database of the msi file.
        /// </summary>
        public Database MsInstallerDatabase
        {
            get
            {
                return m_MsInstallerDatabase;
            }
            private set
            {
                m_MsInstallerDatabase = value;
            }
        }

        /// <summary>
        /// Detects if the connector has been properly initialized.
        /// </summary>
        /// <returns>
        /// Returns true, if the connection has been initialized.
        /// </returns>
        public bool IsInitialized()
        {
            // This reports whether the installer object exists, not whether the database is open.
            // After Dispose it returns false.
            return (null != windowsInstaller);
        }

        /// <summary>
        /// Verify if the table in the msi file has the expected format.
        /// </summary>
        /// <param name="tableDefinition">
        /// The definition of the table to check.
        /// </param>
        /// <exception cref="MsiTableNotFoundException">
        /// If the table is not found.
        /// </exception>
        /// <exception cref="MsiAccessException">
        /// If an error is detected while trying to access the msi file to verify the integrity.
        /// </exception>
        /// <remarks>
        /// The check includes, if the table exists. After that the column count, the column names and the column
        /// types are verified.
        /// </remarks>
        public void VerifyTableFormat(MsInstallerDbTableDefinition tableDefinition)
        {
            // Backticks quote the table name in the view query, so names that collide with SQL
            // keywords still work.
            string SqlSelectCommand = @"SELECT * FROM `" + tableDefinition.TableName + "`";
            View listViewTable = null;
            View table = null;
            bool Equals = true;

            if (false == IsInitialized())
            {
                throw new InvalidOperationException("MsInstallerDbConnector is not initialized");
            }

            CheckDisposed();

            Record record = null;
            bool FoundMatch;

            try
            {
                // _Tables is the system table that lists user tables. It is scanned first so that
                // a missing table produces MsiTableNotFoundException instead of a generic view
                // error.
                const string ListViewSqlSelect = @"SELECT * FROM `_Tables`";
                listViewTable = MsInstallerDatabase.OpenView(ListViewSqlSelect);
                listViewTable.Execute(null);

                record = listViewTable.Fetch();
                FoundMatch = false;

                // The scan stops at the first match or when Fetch returns null at the end of the
                // list.
                while (false == FoundMatch && null != record)
                {
                    // Record fields are 1-based. Field 1 of _Tables is the table name, and the
                    // comparison is case-sensitive.
                    string tableName = record[1];
                    if (tableDefinition.TableName == tableName)
                    {
                        FoundMatch = true;
                    }

                    record = listViewTable.Fetch();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Error checking MSI file \"{0}\" for table \"{1}\", exception: \"{2}\".", MsiFileInfo.FullName, tableDefinition.TableName, e.Message);
                throw new MsiAccessException(string.Format("Error checking MSI file \"{0}\" for table \"{1}\".", MsiFileInfo.FullName, tableDefinition.TableName), e);
            }
            finally
            {
                // If the loop exited on a match, record holds the row after it, which still has to
                // be released here.
                if (null != record)
                {
                    if (Marshal.IsComObject(record)) Marshal.FinalReleaseComObject(record);
                    record = null;
                }

                if (null != listViewTable)
                {
                    listViewTable.Close();
                    if (Marshal.IsComObject(listViewTable)) Marshal.FinalReleaseComObject(listViewTable);
                    listViewTable = null;
                }
            }

            // The table wasn't found.
            if (!FoundMatch)
            {
                throw new MsiTableNotFoundException(string.Format("Table \"{0}\" could not be found in MSI file \"{1}\".", tableDefinition.TableName, MsiFileInfo.FullName));
            }

            Record RecordNames = null;
            Record RecordTypes = null;

            int i;
            try
            {
                table = MsInstallerDatabase.OpenView(SqlSelectCommand);
                table.Execute(null);

                // These are the column information records for the view. Their field i+1 describes
                // column i of the table definition.
                RecordNames = table[MsiColumnInfo.msiColumnInfoNames];
                RecordTypes = table[MsiColumnInfo.msiColumnInfoTypes];

                // Any count mismatch sets Equals to false and skips the per-column loop entirely.
                if (tableDefinition.TableNumColumns != RecordNames.FieldCount ||
                    tableDefinition.TableNumColumns != RecordTypes.FieldCount)
                {
                    Equals = false;
                }

                // The loop stops at the first mismatching column. i then ends below
                // TableNumColumns, which also makes the final check fail.
                for (i = 0; Equals && tableDefinition.TableNumColumns > i; i++)
                {
                    // Case insensitive check.
                    if (!tableDefinition.TableColumnNames[i].Equals(RecordNames[i + 1], StringComparison.CurrentCultureIgnoreCase) ||
                        !tableDefinition.TableColumnTypes[i].Equals(RecordTypes[i + 1], StringComparison.CurrentCultureIgnoreCase))
                    {
                        Equals = false;
                    }
                }
            }
            catch (System.SystemException e)
            {
                Logger.Instance.LogErrorMessage("Could not verify the format of the table \"{0}\" in MSI file: \"{1}\", exception: \"{2}\".", tableDefinition.TableName, MsiFileInfo.FullName, e.Message);
                throw new MsiAccessException(string.Format("Could not verify the format of the table \"{0}\" in MSI file: \"{1}\".", tableDefinition.TableName, MsiFileInfo.FullName), e);
            }
            finally
            {
                if (null != RecordNames)
                {
                    if (Marshal.IsComObject(RecordNames)) Marshal.FinalReleaseComObject(RecordNames);
                    RecordNames = null;
                }
                if (null != RecordTypes)
                {
                    if (Marshal.IsComObject(RecordTypes)) Marshal.FinalReleaseComObject(RecordTypes);
                    RecordTypes = null;
                }
                if (null != table)
                {
                    table.Close();
                    if (Marshal.IsComObject(table)) Marshal.FinalReleaseComObject(table);
                    table = null;
                }
            }

            // This passes only when every column was compared and matched, meaning i reached
            // TableNumColumns and Equals is still true.
            if (tableDefinition.TableNumColumns != i || !Equals)
            {
                throw new MsiAccessException("Table \"" + tableDefinition.TableName + "\" in MSI file: \"" + MsiFileInfo.FullName + "\" does not have the expected format.");
            }
        }

        /// <summary>
        /// Reads the content of the MSI table.
        /// </summary>
        /// <param name="tableDefinition">The used table definition. Use null to skip the check, if the table has the correct format.</param>
        /// <param name="sqlSelectCommand">The custom select statement to read the data.</param>
        /// <param name="sqlSelectCommandParameters">
        /// The custom parameter used in the SQL select query. You can add parameters to
        /// the query by using the ? placeholder at the desired position in the query, like "SELECT * FROM `media` WHERE `media`.`Cabinet` = ?".
        ///
        /// In that example you can pass a record containing the cabinet name, e.g. "data1.cab" in the record and this record will
        /// then be incorporated into the "?" placeholder.
        /// </param>
        /// <param name="readRow">
        /// A callback function to handle any record data.
        /// Called for each record available in the table.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// If the MsInstallerConnector object has not been initialized via the constructor.
        /// </exception>
        /// <exception cref="MsiTableNotFoundException">
        /// If the table is not found.
        /// </exception>
        /// <exception cref="MsiAccessException">
        /// If an error is detected while trying to handle the records in the msi.
        /// </exception>
        public void ReadTable(MsInstallerDbTableDefinition tableDefinition, string sqlSelectCommand, Record sqlSelectCommandParameters, ReadRow readRow)
        {
            View view = null;
            Record record = null;

            if (false == IsInitialized())
            {
                throw new InvalidOperationException("MsInstallerDbConnector is not initialized");
            }

            CheckDisposed();

            try
            {
                // Format verification is optional. With a null definition the query runs without
                // any schema check.
                if (null != tableDefinition)
                {
                    VerifyTableFormat(tableDefinition);
                }

                view = MsInstallerDatabase.OpenView(sqlSelectCommand);
                view.Execute(sqlSelectCommandParameters);

                record = view.Fetch();

                // The readRow callback sees each record before the next Fetch. A record it keeps
                // beyond the call may be released by the finally block if it is the current one.
                while (null != record)
                {
                    // Returning false stops the read. The current record is then released in
                    // finally.
                    if (!readRow(record))
                    {
                        break;
                    }

                    record = view.Fetch();
                }
            }
            catch (MsiTableNotFoundException)
            {
                // Forwards the specific exception. No additional logging required here.
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Could not read from MSI table in file \"{0}\", exception: \"{1}\".", MsiFileInfo.FullName, e.Message);

                throw new MsiAccessException("Could not read from MSI table in file \"" + MsiFileInfo.FullName + "\".", e);
            }
            finally
            {
                if (null != record)
                {
                    if (Marshal.IsComObject(record)) Marshal.FinalReleaseComObject(record);
                    record = null;
                }

                if (null != view)
                {
                    view.Close();
                    if (Marshal.IsComObject(view)) Marshal.FinalReleaseComObject(view);
                    view = null;
                }
            }
        }

        /// <summary>
        /// Reads the table and modifies (the modification is specified in a parameter returned by the ModifyRow parameter).
        /// </summary>
        /// <param name="tableDefinition">The used table definition. Use null to skip the check, if the table has the correct format.</param>
        /// <param name="sqlSelectCommand">The custom select statement to read the data.</param>
        /// <param name="sqlSelectCommandParameters">
        /// The custom parameter used in the SQL select query. You can add parameters to
        /// the query by using the ? placeholder at the desired position in the query, like "SELECT * FROM `media` WHERE `media`.`Cabinet` = ?".
        ///
        /// In that example you can pass a record containing the cabinet name, e.g. "data1.cab" in the record and this record will
        /// then be incorporated into the "?" placeholder.
        /// </param>
        /// <param name="modifyRow">
        /// A callback function to handle any record data.
        /// Called for each record available in the table. The callback specifies what modification is to be performed.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// If the MsInstallerConnector object has not been initialized via the constructor. May also be thrown
        /// when the msi is opened in read only mode.
        /// </exception>
        /// <exception cref="MsiTableNotFoundException">
        /// If the table is not found.
        /// </exception>
        /// <exception cref="MsiAccessException">
        /// If an error is detected while trying to handle the records in the msi.
        /// </exception>
        public void ModifyTable(MsInstallerDbTableDefinition tableDefinition, string sqlSelectCommand, Record sqlSelectCommandParameters, ModifyRow modifyRow)
        {
            View view = null;
            Record record = null;

            if (false == IsInitialized())
            {
                throw new InvalidOperationException("MsInstallerDbConnector is not initialized");
            }

            CheckDisposed();

            // Writes need transact mode. Read-only mode is rejected before any view is opened.
            if (MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly == cnMsiDBOpenMode)
            {
                // The read/write mode is specified by specifying the appropriate flag in MsiOpenDatabase.
                throw new InvalidOperationException("MsInstallerDbConnector is opened in read only mode. Can't modify table \"" + tableDefinition.TableName + "\".");
            }

            try
            {
                if (null != tableDefinition)
                {
                    VerifyTableFormat(tableDefinition);
                }

                view = MsInstallerDatabase.OpenView(sqlSelectCommand);

                view.Execute(sqlSelectCommandParameters);

                record = view.Fetch();

                while (null != record)
                {
                    ViewModifyAction modifyAction;

                    // The callback decides whether to continue. Returning false stops before its
                    // modifyAction is applied to this record.
                    if (!modifyRow(record, out modifyAction))
                    {
                        break;
                    }

                    // Ignore the action, if the user interface doesn't want any modification for this column.
                    if (ViewModifyAction.msiViewModifyNone != modifyAction)
                    {
                        // The cast relies on ViewModifyAction values matching MsiViewModify.
                        // Modify acts on the record just fetched by this same view.
                        view.Modify((MsiViewModify)(modifyAction), record);
                    }

                    record = view.Fetch();
                }
            }
            catch (MsiTableNotFoundException)
            {
                // Forwards the specific exception. No additional logging required here.
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Could not read from MSI table in file \"{0}\", exception: \"{1}\".", MsiFileInfo.FullName, e.Message);

                throw new MsiAccessException("Could not read from MSI table in file \"" + MsiFileInfo.FullName + "\".", e);
            }
            finally
            {
                if (null != record)
                {
                    if (Marshal.IsComObject(record)) Marshal.FinalReleaseComObject(record);
                    record = null;
                }

                if (null != view)
                {
                    view.Close();
                    if (Marshal.IsComObject(view)) Marshal.FinalReleaseComObject(view);
                    view = null;
                }
            }
        }

        /// <summary>
        /// Commits pending changes and releases the MSI database and the installer interface.
        /// </summary>
        /// <remarks>
        /// Whenever possible, use the "using" statement to access the
        /// MSI database connection. This statement guarantees the call of this method.
        /// </remarks>
        public void Dispose()
        {
            // A second Dispose call returns immediately, so the committed database is never
            // released twice.
            if (disposed)
            {
                return;
            }

            // Commit runs before the release, so the changes are written while the database object
            // is still alive. The finally block clears state even if Commit throws.
            try
            {
                // Commits any unsaved changes to the MSI file, equals saving the data.
                MsInstallerDatabase.Commit();

                // Releases every runtime reference to the database COM object, which closes the
                // file handle now instead of at finalization.
                int deleted = Marshal.IsComObject(m_MsInstallerDatabase) ? Marshal.FinalReleaseComObject(m_MsInstallerDatabase) : 0;
            }
            finally
            {
                MsInstallerDatabase = null;

                // The installer object is released after the database that was opened through it.
                ReleaseMsInstallerInterface();

                MsiFileInfo = null;

                disposed = true;
            }
        }

        /// <summary>Private helper function which checks, if the object has already been disposed or not.<br/>This is important, since all
        /// other inherited instance methods shall not be called after it once has been disposed.</summary>
        /// <exception cref="System.ObjectDisposedException">If the object already has been disposed.</exception>
        protected void CheckDisposed()
        {
            if (disposed)
            {
                throw new System.ObjectDisposedException(this.GetType().FullName);
            }
        }

        #region Private functions

        /// <summary>
        /// Initializes the MsInstallerWrapper.
        /// </summary>
        private void InitializeMsInstallerInterface()
        {
            Logger.Instance.LogTraceMessage("InitializeMsInstallerInterface");

            // Throws if the object has already been disposed, so a disposed connector cannot
            // create a new installer.
            CheckDisposed();

            if (MsInstallerInterfaceIsInitialized())
            {
                return;
            }

            try
            {
                // !!! DO NOT REMOVE !!!
                // This is a workaround to get a warm up msi installer service.
                // Before the change, we always had a service timeout in the VB installers
                // as well as in the MSI and EXE installers.
                // After starting one of these installers, we had to wait (depending on the machines)
                // between 30s and more than 1 1/2 minute.
                // Sending a mutex (_MSIExecute) seems to help and reduces the waiting time to
                // the usual wait time "after restart" for the msi installer service.
                // http://support.microsoft.com/kb/896173

                Logger.Instance.LogTraceMessage("Creating _MSIExecute mutex");
                // Opens or creates the machine-wide _MSIExecute mutex and waits up to 5 seconds to
                // own it before the installer COM object is created.
                Mutex msiMutex = new Mutex(false, @"Global\_MSIExecute");
                Logger.Instance.LogTraceMessage("Time before wait: ({0})", DateTime.Now.ToString("HH:mm:ss.ffffff"));
                Logger.Instance.LogTraceMessage("Waiting {0} seconds for the MSI service to be ready.", 5);
                // Returns false on timeout. An abandoned mutex throws instead, and the general
                // catch below turns that into MsiAccessException.
                bool msiMutexWaitCompleted = msiMutex.WaitOne(5000, false);
                Logger.Instance.LogTraceMessage("Time after wait: ({0})", DateTime.Now.ToString("HH:mm:ss.ffffff"));
                msiMutex.ReleaseMutex();
                msiMutex.Close();

                // A timeout aborts initialization, so no installer object is created and
                // windowsInstaller stays null.
                if (msiMutexWaitCompleted)
                {
                    Logger.Instance.LogTraceMessage("MSI is ready");
                }
                else
                {
                    Logger.Instance.LogErrorMessage("Timeout waiting for the MSI service to be ready.");
                    throw new MsiAccessException("Timeout waiting for the MSI service to be ready.");
                }

                // Type Library = import installer.idl
                windowsInstaller = (Installer)new MsInstallerAutomationComInterop();
            }
            catch (MsiAccessException e)
            {
                Logger.Instance.LogErrorMessage("Error waiting for MSI service");
                Logger.Instance.LogErrorMessage("Reason: " + e.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(e));
                throw;
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Could not initialize MSI database interface, exception: \"{0}\".", e.Message);
                throw new MsiAccessException("Could not initialize MSI database interface.", e);
            }
        }

        /// <summary>
        /// Checks if the table interface has been initialized.
        /// </summary>
        /// <returns>True if the MSI interface, false otherwise.</returns>
        private bool MsInstallerInterfaceIsInitialized()
        {
            return (null != windowsInstaller);
        }

        /// <summary>
        /// Releases the MSI installer interface.
        /// </summary>
        private void ReleaseMsInstallerInterface()
        {
            Logger.Instance.LogTraceMessage("ReleaseMsInstallerInterface");
            if (MsInstallerInterfaceIsInitialized())
            {
                try
                {
                    Logger.Instance.LogTraceMessage("Call FinalReleaseComObject");
                    // FinalReleaseComObject drops all runtime references at once. Any Database
                    // obtained from this installer should already be released.
                    int refCountCOMObject = Marshal.IsComObject(windowsInstaller) ? Marshal.FinalReleaseComObject(windowsInstaller) : 0;
                    Logger.Instance.LogTraceMessage("FinalReleaseComObject returns {0}.", refCountCOMObject);
                }
                catch (Exception e)
                {
                    Logger.Instance.LogErrorMessage("Could not release MSI database interface for msi file \"{0}\", exception: \"{1}\"", null != MsiFileInfo ? MsiFileInfo.FullName : "unknown", e.Message);
                    string msg = string.Format("Could not release MSI database interface for msi file \"{0}\".", null != MsiFileInfo ? MsiFileInfo.FullName : "unknown");
                    throw new MsiAccessException(msg, e);
                }

                finally
                {
                    // The field is cleared even when the release throws, so a later release
                    // attempt will not touch the same object again.
                    windowsInstaller = null;
                }
            }
            else
            {
                Logger.Instance.LogTraceMessage("No need to release, because the Installer is not initialized.");
            }
        }

        #endregion
    }

    /// <summary>
    /// This class stores all necessary data to define a table.
    /// </summary>
    public class MsInstallerDbTableDefinition
    {
        /// <summary>
        /// The table name.
        /// </summary>
        public readonly string TableName;

        /// <summary>
        /// The number of columns of the table.
        /// </summary>
        public readonly uint TableNumColumns;

        /// <summary>
        /// The names of the columns of the table.
        /// </summary>
        public readonly string[] TableColumnNames;

        /// <summary>
        /// The column types of the table.
        /// </summary>
        public readonly string[] TableColumnTypes;

        /// <summary>
        /// Definition of a columns of a table.
        /// </summary>
        /// <param name="tableName">
        /// The name of the table.
        /// </param>
        /// <param name="numColumns">
        /// The number of columns of the table.
        /// </param>
        /// <param name="columnNames">
        /// The names of the columns.
        /// </param>
        /// <param name="columnTypes">
        /// The column types.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// When the table name is null.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// When the table name is empty or the number of columns doesn't match the column name list, or if the
        /// column type list.
        /// </exception>
        public MsInstallerDbTableDefinition(string tableName, uint numColumns, string[] columnNames, string[] columnTypes)
        {
            // Parameter check.
            if (null == tableName)
            {
                // A null table name is rejected separately from an empty one, so callers get
                // ArgumentNullException rather than ArgumentException.
                throw new ArgumentNullException("tableName", Resources.Error_ParameterTableNameNotNull);
            }

            if (string.Empty == tableName)
            {
                throw new ArgumentException(Resources.Error_ParameterTableNameNotEmpty, "tableName");
            }

            // columnNames and columnTypes must both be non-null and have exactly numColumns
            // entries. A null array throws NullReferenceException here.
            if (columnNames.Length != numColumns ||
                columnTypes.Length != numColumns)
            {
                throw new ArgumentException(Resources.Error_ColumnTypesColumnNameColumnMismatch, "numColumns");
            }

            TableName = tableName;
            TableNumColumns = numColumns;
            // The arrays are stored by reference, so later changes by the caller also change this
            // definition.
            TableColumnNames = columnNames;
            TableColumnTypes = columnTypes;
        }

        /// <summary>
        /// Default constructor is disabled.
        /// </summary>
        private MsInstallerDbTableDefinition()
        {
        }
    }
}
