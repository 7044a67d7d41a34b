using System;
using System.IO;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Logging;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// This class is responsible for accessing msi files
    /// </summary>
    public class MsiFile : IDisposable
    {
        /// <summary>
        /// The msi property store
        /// </summary>
        private readonly MsiPropertyStore propertyStore;

        /// <summary>
        /// The file info
        /// </summary>
        private FileInfo fileInfo;

        /// <summary>
        /// The msi interface
        /// </summary>
        private MsInstallerConnector installerConnector;

        /// <summary>
        /// The features store
        /// </summary>
        private MsiFeatureStore featureStore;

        /// <summary>
        /// A indicator wether the class was disposed yet
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiFile" /> class.
        /// </summary>
        /// <param name="fileName">The file name of the msi file.</param>
        /// <exception cref="MsiAccessException"></exception>
        public MsiFile(string fileName)
        {
            // A null name is rejected before any installer object exists, so no cleanup is needed
            // on this path.
            if (null == fileName)
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterFileNameNotNull);
                throw new ArgumentNullException("fileName", Resources.Error_ParameterFileNameNotNull);
            }

            // Any failure while opening the package or reading its tables is turned into a single
            // MsiAccessException, and the partly built state is torn down first.
            try
            {
                this.fileInfo = new FileInfo(fileName);
                this.installerConnector = new MsInstallerConnector(this.MsiFileInfo);

                // Disable the visibility of the widows install dialog
                this.installerConnector.Installer.UILevel = WindowsInstaller.MsiUILevel.msiUILevelBasic;
                // This second assignment replaces the first, so only msiUILevelHideCancel is in
                // effect for the installer.
                this.installerConnector.Installer.UILevel = WindowsInstaller.MsiUILevel.msiUILevelHideCancel;

                // Try to access the features inside the msi file
                this.featureStore = new MsiFeatureStore(this.MsInstallerConnector);

                // Try to access the properties inside the msi file
                this.propertyStore = new MsiPropertyStore(this.MsInstallerConnector);
            }
            catch (Exception e)
            {
                // Both stores are dropped so that a failed construction leaves no half-read data
                // behind.
                this.featureStore = null;
                this.propertyStore = null;

                // Disposing the connector may throw again; that error is swallowed so the original
                // exception is still the one reported.
                try
                {
                    if (this.MsiDatabaseIsInitialized())
                    {
                        // Cleanup
                        this.installerConnector.Dispose();
                    }
                }
                catch
                {
                    // Fire and forget
                }
                finally
                {
                    // The finally block always rethrows, so the constructor never returns normally
                    // after a failure.
                    this.installerConnector = null;
                    this.fileInfo = null;

                    Logger.Instance.LogErrorMessage("Can't get the needed information from MSI file: \"{0}\", exception: \"{1}\".", fileName, e.Message);
                    throw new MsiAccessException(string.Format("Can't get the needed information from MSI file: \"{0}\".", fileName), e);
                }
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="MsiFile"/> class from being created.
        /// </summary>
        protected MsiFile()
        {
        }

        /// <summary>
        /// Gets the MSI property store.
        /// </summary>
        /// <value>The MSI property store.</value>
        public MsiPropertyStore MsiPropertyStore
        {
            get
            {
                return this.propertyStore;
            }
        }

        /// <summary>
        /// Gets the MSI features.
        /// </summary>
        /// <value>The MSI features.</value>
        public MsiFeatureStore MsiFeatures
        {
            get
            {
                return this.featureStore;
            }
        }

        /// <summary>
        /// Gets the MSI file information.
        /// </summary>
        /// <value>The MSI file information.</value>
        public FileInfo MsiFileInfo
        {
            get
            {
                return this.fileInfo;
            }
        }

        /// <summary>
        /// Gets the msi installer connector.
        /// </summary>
        /// <value>The msi installer connector.</value>
        protected MsInstallerConnector MsInstallerConnector
        {
            get
            {
                return this.installerConnector;
            }
        }

        /// <summary>
        /// Gets the package DB data.
        /// </summary>
        /// <returns>The package db data as a byte array</returns>
        /// <exception cref="MsiAccessException"> is thrown if the database connector object is not initialized.</exception>
        public byte[] GetPackageDbData()
        {
            byte[] packageDbData;

            if (this.MsiDatabaseIsInitialized())
            {
                // The data is read from the Binary table row keyed "CumulativePackageDB"; a
                // package without that row depends on what BinariesTableAccess returns.
                packageDbData = BinariesTableAccess.GetBinaryData(this.MsInstallerConnector, "CumulativePackageDB");
            }
            else
            {
                // The file name may already be null after a dispose, so the message falls back to
                // "unknown".
                throw new MsiAccessException(string.Format("The msi database interface is not initialized. Can't read the packageDB from file \"{0}\".", this.MsiFileInfo != null ? this.MsiFileInfo.FullName : "unknown"));
            }

            return packageDbData;
        }

        /// <summary>
        /// Gets the action DB data.
        /// </summary>
        /// <returns>The action db data as a byte array</returns>
        /// <exception cref="MsiAccessException"> is thrown if the database connector object is not initialized.</exception>
        public byte[] GetActionDbData()
        {
            byte[] actionDbData;

            if (this.MsiDatabaseIsInitialized())
            {
                // Same as the package DB, but the data comes from the Binary row keyed "Dialogs".
                actionDbData = BinariesTableAccess.GetBinaryData(this.MsInstallerConnector, "Dialogs");
            }
            else
            {
                throw new MsiAccessException(string.Format("The msi database interface is not initialized. Can't read the actionDB from file \"{0}\".", this.MsiFileInfo != null ? this.MsiFileInfo.FullName : "unknown"));
            }

            return actionDbData;
        }

        /// <summary>
        /// Close the msi file
        /// </summary>
        public void CloseMsiFile()
        {
            // Closing twice is harmless: after the first dispose the connector is expected to
            // report itself as not initialized, and the call only logs.
            if (this.MsiDatabaseIsInitialized())
            {
                Logger.Instance.LogTraceMessage("Closing the msi database interface for file \"{0}\".", this.fileInfo != null ? this.fileInfo.FullName : "unknown");
                this.installerConnector.Dispose();
            }
            else
            {
                Logger.Instance.LogTraceMessage("Can't close the msi database interface for file \"{0}\". Not initialized.", this.fileInfo != null ? this.fileInfo.FullName : "unknown");
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs only once; later calls return without touching the connector.
            if (this.disposed)
            {
                return;
            }

            try
            {
                // An error while closing is logged and rethrown, yet the finally block still
                // clears the fields and marks the object disposed, so a retry does nothing.
                this.CloseMsiFile();
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Error disposing the MsiFileInfo object for msi file \"{0}\". Exception: \"{1}\".", this.MsiFileInfo != null ? this.MsiFileInfo.FullName : "unknown", e.Message);
                Logger.Instance.LogFatalMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(e));
                throw;
            }
            finally
            {
                // The property store is readonly and is not cleared here, so MsiPropertyStore
                // still returns its data after dispose.
                this.featureStore = null;
                this.installerConnector = null;
                this.fileInfo = null;
                this.disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Checks the disposed.
        /// </summary>
        protected void CheckDisposed()
        {
            // Not called anywhere in this class; the public members do not check for disposal.
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Checks if the database for the container is initialized.
        /// </summary>
        /// <returns><code>true</code> if the database object is initialized.</returns>
        protected bool MsiDatabaseIsInitialized()
        {
            // Both the reference and the connector's own state are checked, because the reference
            // stays set after CloseMsiFile.
            return this.installerConnector != null && this.installerConnector.IsInitialized();
        }
    }
}
