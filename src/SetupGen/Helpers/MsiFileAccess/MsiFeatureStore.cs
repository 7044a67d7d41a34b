using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PackageDB;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// Container Class to store and read the database tables "Feature" from an Msi installation package.
    /// </summary>
    /// <remarks>
    /// This class is expected to work on a Msi package created by WiX.
    /// </remarks>
    public class MsiFeatureStore
    {
        #region Definitions

        /// <summary>
        /// Definition of the format of the table "Feature".
        /// </summary>
        private static readonly MsInstallerDbTableDefinition FeatureTableFormat = MsiContainerConstants.FeatureTableFormat;

        #endregion

        #region Constants

        /// <summary>
        /// Name of the standard Msi table with the contents of the packages and their hierarchy.
        /// </summary>
        private const string FeatureTableName = "Feature";

        /// <summary>
        /// Number of columns in the Msi database table "Feature".
        /// </summary>
        private const int FeatureTableNumColumns = 8;

        #endregion

        /// <summary>
        /// All the features collected from the "Feature" database table of the Msi package.
        /// </summary>
        private readonly Dictionary<string, MsiFeature> featuresById = new Dictionary<string, MsiFeature>();

        /// <summary>
        /// Mapping from guid to MsiFeaure.
        /// </summary>
        private readonly Dictionary<Guid, MsiFeature> featuresByGuid = new Dictionary<Guid, MsiFeature>();


        /// <summary>
        /// Initializes a new instance of the <see cref="MsiFeatureStore"/> class and reads the datastream "ReducedPackageDB" and the feature table into the Msi features objects  
        /// Note! The database must already be opened by the Msi connector!
        /// </summary>
        /// <param name="installerConnector">The MsInstallerConnector is used to access all Msi procedures like open, modify queries, transforms, control view...</param>
        public MsiFeatureStore(MsInstallerConnector installerConnector)
        {
            // The package tree is loaded first, since the guid mapping below looks up packages in
            // it.
            if (installerConnector == null)
            {
                throw new ArgumentNullException("installerConnector", Resources.Error_ParameterInstallerConnectorNotNull);
            }

            // Read the compressed and serialized package tree from the Msi container binaries,
            // decompress, deserialize the package tree.
            try
            {
                // "ReducedPackageDB",
                byte[] packageDB = BinariesTableAccess.GetBinaryData(installerConnector, MsiContainerConstants.ReducedPackageDBBinaryTableRowName);
                // Null binary data (entry not found) reaches DeSerializePackageTree here; whatever
                // it throws is wrapped below.
                this.PackageTree = PackageTree.DeSerializePackageTree(packageDB);
                this.PackageTree.Name = "FeatureStore_" + installerConnector.MsiFileInfo.Name;
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage(
                    "Could not get the package DB from MSI file \"{0}\", exception: \"{1}\".",
                    installerConnector.MsiFileInfo.FullName,
                    e.Message);
                // ReThrow the exception
                throw new MsiAccessException(string.Format("Could not get the package DB from MSI file \"{0}\".", installerConnector.MsiFileInfo.FullName), e);
            }


            Logger.Instance.LogTraceMessage("Reading features from Msi file {0}:", installerConnector.MsiFileInfo.FullName);

            // Anonymous function to process the Msi file in the Msi-SQL-engine context
            MsInstallerConnector.ReadRow readDelegate = delegate(WindowsInstaller.Record featureRecord)
            {
                // Get the raw data from the record object
                string featureId = featureRecord[1];
                // Title is read before the duplicate check so that the log message can name it.
                string title = featureRecord[3];

                // If a package is added twice (two different HWs with even the same title)
                // we have to ignore the second appearance!
                if (this.FeaturesById.ContainsKey(featureId))
                {
                    Logger.Instance.LogErrorMessage(
                        "new MsiFeatureStore: ignoring duplicate feature ID:\"{0}\", title:\"{1}\" in MSI file \"{2}\"",
                        featureId,
                        title,
                        installerConnector.MsiFileInfo.FullName);
                    // Returning true keeps reading; only the first row with a given id is kept.
                    return true;
                }

                // Store the row in our features array
                MsiFeature newFeature = new MsiFeature();
                newFeature.FeatureID = featureId;
                newFeature.Feature_Parent = featureRecord[2];
                newFeature.Title = title;
                newFeature.Description = featureRecord[4];
                newFeature.Display = featureRecord.get_IntegerData(5);
                newFeature.Level = featureRecord.get_IntegerData(6);
                newFeature.Directory_ = featureRecord[7];
                try
                {
                    // Casting an int to a Flags enum does not validate the value, so unknown bits
                    // are kept as they are rather than rejected.
                    newFeature.Attributes = (MsiFeature.MsiFeatureAttributes)featureRecord.get_IntegerData(8);
                }
                catch (ArgumentException e)
                {
                    Logger.Instance.LogErrorMessage(
                        "Features table \"{0}\" in MSI file \"{1}\": unknown attribute 0x{2:x4} for msiFeature.Attributes, exception: \"{3}\".",
                        FeatureTableName,
                        installerConnector.MsiFileInfo.FullName,
                        featureRecord.get_IntegerData(8),
                        e.Message);
                    // ReThrow the exception
                    throw new MsiAccessException(string.Format(
                        "Features table \"{0}\" in MSI file \"{1}\": unknown attribute 0x{2:x4} for msiFeature.Attributes.",
                        FeatureTableName,
                        installerConnector.MsiFileInfo.FullName,
                        featureRecord.get_IntegerData(8)),
                            e);
                }

                // Safe to Add: the duplicate check above already skipped existing ids.
                this.FeaturesById.Add(newFeature.FeatureID, newFeature);
                Logger.Instance.LogTraceMessage("    FeatureId; \"{0}\", Title: \"{1}\"", featureId, title);

                // We want to process all table elements, so let the installer connector go until EOF is reached.
                return true;
            };

            // Any exception from the delegate, including the attribute error, ends up wrapped here
            // too.
            try
            {
                // Now use the Msi connector to open the Msi Database, execute the SQL statement
                // with the Msi-SQL-engine and process the resulting table with our anonymous delegate.
                installerConnector.ReadTable(FeatureTableFormat, MsiContainerConstants.FeaturesTableSqlSelectAll, null, readDelegate);
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage(
                    "Could not get the list of features from MSI file \"{0}\", exception: \"{1}\".",
                    installerConnector.MsiFileInfo.FullName,
                    e.Message);
                // ReThrow the exception
                throw new MsiAccessException(
                    string.Format(
                        "Could not get the list of features from MSI file \"{0}\".",
                        installerConnector.MsiFileInfo.FullName),
                    e);
            }

            Logger.Instance.LogTraceMessage("Finished reading features from Msi file.");


            // Get the feature sizes from the DB, the "redo"-Msi-API is
            // far to slow
            GetFeatureSizesBySql(installerConnector.MsiFileInfo.FullName, FeaturesById);

            // Now map the features to their guids and packages
            Logger.Instance.LogTraceMessage("Adding package information to the features:");
            // Sizes must be filled before this loop only for logging consistency; the guid map is
            // built from the same feature objects, so both dictionaries share instances.
            foreach (MsiFeature feature in this.Features)
            {
                Guid featureGuid;
                // Features whose id does not match the guid pattern are kept by id but never
                // appear in the guid map.
                if (MsiFeature.FeatureIdToGuid(feature.FeatureID, out featureGuid))
                {
                    // Check for uniqueness
                    if (!this.FeaturesByGuid.ContainsKey(featureGuid))
                    {
                        this.FeaturesByGuid.Add(featureGuid, feature);
                    }
                    else
                    {
                        // For two ids differing only in the 4-digit suffix, the first feature seen
                        // keeps the guid.
                        Logger.Instance.LogInfoMessage("'Guid'-feature \"{0}\" with this guid already added (MSI file \"{1}\")", feature.FeatureID, installerConnector.MsiFileInfo.FullName);
                    }

                    // A missing package is only logged; the feature stays in both maps.
                    Package package = this.PackageTree.GetPackageByGuid(featureGuid);
                    if (package == null)
                    {
                        Logger.Instance.LogErrorMessage("Found 'Guid'-feature without corresponding package: \"{0}\" in MSI file \"{1}\"", feature.FeatureID, installerConnector.MsiFileInfo.FullName);
                    }
                    else
                    {
                        Logger.Instance.LogTraceMessage("    feature: \"{0}\" package name: \"{1}\"", feature.FeatureID, package.Name);
                    }
                }
                else
                {
                    Logger.Instance.LogTraceMessage("Found feature without corresponding package: \"{0}\" in MSI file \"{1}\"", feature.FeatureID, installerConnector.MsiFileInfo.FullName);
                }
            }
            Logger.Instance.LogTraceMessage("Finished adding package information to the features.");
        }


        /// <summary>
        /// Prevents a default instance of the MsiFeatureStore class from being created.
        /// </summary>
        private MsiFeatureStore()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the features (from the Msi file)
        /// </summary>
        public ICollection<MsiFeature> Features
        {
            // A live view of the dictionary values, not a copy.
            get { return this.featuresById.Values; }
        }

        /// <summary>
        /// Gets a collection of keys (guid) that can be used to store and retrive features (from the Msi file).
        /// </summary>
        public ICollection<Guid> FeatureGuids
        {
            get { return this.FeaturesByGuid.Keys; }
        }

        /// <summary>
        /// Gets or sets the extracted package tree, which identfies the Msi features and hierarchy.
        /// </summary>
        public PackageTree PackageTree { get; private set; }


        /// <summary>
        /// Gets the mapping feature id -> features.
        /// </summary>
        private Dictionary<string, MsiFeature> FeaturesById
        {
            get { return this.featuresById; }
        }

        /// <summary>
        /// Gets mapping guid -> features.
        /// </summary>
        private Dictionary<Guid, MsiFeature> FeaturesByGuid
        {
            get { return this.featuresByGuid; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The get feature sizes by SQL...
        /// </summary>
        /// <param name="msiFile">
        /// The msi file.
        /// </param>
        /// <param name="featuresById">
        /// The features by id.
        /// </param>
        public static void GetFeatureSizesBySql(string msiFile, Dictionary<string, MsiFeature> featuresById)
        {
            // Sizes are skipped when the file path is empty, the file is missing, or any argument
            // contains "nofeaturesize"; every feature is then set to 0.
            bool doNotCalculate = false;

            if (string.IsNullOrEmpty(msiFile))
            {
                Logger.Instance.LogWarningMessage("No msi file defined, skipping feature size!");
                doNotCalculate = true;
            }
            else
            {
                if (!File.Exists(msiFile))
                {
                    Logger.Instance.LogWarningMessage("Msi file not found: {0}, skipping feature size!", msiFile);
                    doNotCalculate = true;
                }
                else
                {
                    Logger.Instance.LogTraceMessage("Reading feature size from {0}", msiFile);

                    string[] argv = Environment.GetCommandLineArgs();
                    foreach (string arg in argv)
                    {
                        // A substring match, so any argument containing the text (with or without
                        // dashes) disables size calculation.
                        if (arg.Contains("nofeaturesize"))
                        {
                            doNotCalculate = true;
                            Logger.Instance.LogTraceMessage("Dont check feature size for each feature: CommandLine argument --nofeaturesize was set.");
                            break;
                        }
                    }
                }
            }

            if (doNotCalculate)
            {
                // This message is also logged for the empty path and missing file cases, not only
                // for the switch.
                Logger.Instance.LogTraceMessage("Dont check feature size for each feature: CommandLine argument --nofeaturesize was set.");

                foreach (MsiFeature feature in featuresById.Values)
                {
                    feature.Size = 0;
                }
            }
            else
            {
                // Late-bound creation of the Windows Installer automation object by ProgID.
                object installerObject = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
                WindowsInstaller.Installer installer = installerObject as WindowsInstaller.Installer;
                // If the cast fails, nothing is done and the feature sizes keep their previous
                // values.
                if (installer != null)
                {
                    // Opened read-only (mode 0).
                    WindowsInstaller.Database database = installer.OpenDatabase(msiFile, 0);

                    foreach (MsiFeature feature in featuresById.Values)
                    {
                        long size = 0;

                        try
                        {
                            // Sums FileSize over all files of all components linked to the
                            // feature; the parameter "?" is bound to the feature id.
                            string strSelect =
                                "SELECT FileSize FROM File, FeatureComponents WHERE FeatureComponents.Component_= File.Component_ AND FeatureComponents.Feature_=?";

                            WindowsInstaller.View view = database.OpenView(strSelect);
                            WindowsInstaller.Record parameters = installer.CreateRecord(1);
                            parameters[1] = feature.FeatureID;
                            view.Execute(parameters);
                            WindowsInstaller.Record record = view.Fetch();
                            // Fetch returns null once there are no more rows, which ends the loop;
                            // each record is released before fetching the next.
                            while (record != null)
                            {
                                string filesizestr = record[1];
                                long nfilesize = 0;
                                // A feature with files of 100 and 250 bytes gets 350; a
                                // non-numeric size throws and the whole feature falls back to 0.
                                nfilesize = Convert.ToInt64(filesizestr);
                                size = size + nfilesize;
                                if (Marshal.IsComObject(record)) Marshal.FinalReleaseComObject(record);
                                record = view.Fetch();
                            }

                            view.Close();
                            if (Marshal.IsComObject(parameters)) Marshal.FinalReleaseComObject(parameters);
                            if (Marshal.IsComObject(view)) Marshal.FinalReleaseComObject(view);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogErrorMessage(
                                "Can't get feature cost of feature \"{0}\". Exception: \"{1}\".",
                                feature.FeatureID,
                                ex.Message);
                            Logger.Instance.LogErrorMessage(
                                "Stack trace: {0}",
                                Logger.Instance.GetFullStackTrace(ex));

                            Logger.Instance.LogErrorMessage("Setting size to 0.");
                            // On failure the partial sum is dropped, so a feature gets either its
                            // full total or 0.
                            size = 0;
                        }

                        // Goes through the Size setter, which turns any negative total into 0.
                        feature.Size = size;
                    }

                    // Views and records are not released if an exception happens mid-query; only
                    // the database is released here.
                    if (Marshal.IsComObject(database)) Marshal.FinalReleaseComObject(database);
                }
            }
        }

        /// <summary>
        /// Gets the sizes of the features (in bytes)
        /// </summary>
        /// <param name="msiFile">
        /// The MSI file.
        /// </param>
        /// <param name="featuresById">
        /// The mapping feature id -> feature.
        /// </param>
        /// <returns>
        /// The mapping feature id -> size in bytes
        /// </returns>
        public static Dictionary<string, long> GetFeatureSizesBySql(string msiFile, IList<string> featuresById)
        {
            // Keys are the input strings as given, so a guid-form input stays guid-form in the
            // result.
            Dictionary<string, long> result = new Dictionary<string, long>();

            bool doNotCalculate = false;

            if (string.IsNullOrEmpty(msiFile))
            {
                Logger.Instance.LogWarningMessage("No msi file defined, skipping feature size!");
                doNotCalculate = true;
            }
            else
            {
                if (!File.Exists(msiFile))
                {
                    Logger.Instance.LogWarningMessage("Msi file not found: {0}, skipping feature size!", msiFile);
                    doNotCalculate = true;
                }
                else
                {
                    Logger.Instance.LogTraceMessage("Reading feature size from {0}", msiFile);

                    string[] argv = Environment.GetCommandLineArgs();
                    foreach (string arg in argv)
                    {
                        if (arg.Contains("nofeaturesize"))
                        {
                            doNotCalculate = true;
                            Logger.Instance.LogTraceMessage("Dont check feature size for each feature: CommandLine argument --nofeaturesize was set.");
                            break;
                        }
                    }
                }
            }

            if (doNotCalculate)
            {
                Logger.Instance.LogTraceMessage("Dont check feature size for each feature.");

                // A duplicate entry in the input list makes Add throw.
                foreach (string feature in featuresById)
                {
                    result.Add(feature, 0);
                }
            }
            else
            {
                object installerObject = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer");
                WindowsInstaller.Installer installer = installerObject as WindowsInstaller.Installer;
                // If the installer object cannot be cast, the result is returned empty, not filled
                // with zeros.
                if (installer != null)
                {
                    WindowsInstaller.Database database = installer.OpenDatabase(msiFile, 0);

                    foreach (string feature in featuresById)
                    {
                        string featureId = feature;
                        // Make sure the guid is changed back to _GUID00XX
                        if (!feature.StartsWith("_", StringComparison.OrdinalIgnoreCase))
                        {
                            featureId = Text.ConvertGuidToFeatureId(feature);                            
                        }
                        long size = 0;

                        try
                        {
                            string strSelect =
                                "SELECT FileSize FROM File, FeatureComponents WHERE FeatureComponents.Component_= File.Component_ AND FeatureComponents.Feature_=?";

                            WindowsInstaller.View view = database.OpenView(strSelect);
                            WindowsInstaller.Record parameters = installer.CreateRecord(1);
                            // The query uses the converted id, while logging and the result key
                            // use the original string.
                            parameters[1] = featureId;
                            view.Execute(parameters);
                            WindowsInstaller.Record record = view.Fetch();
                            while (record != null)
                            {
                                string filesizestr = record[1];

                                long nfilesize = 0;
                                nfilesize = Convert.ToInt64(filesizestr);
                                size = size + nfilesize;

                                if (Marshal.IsComObject(record)) Marshal.FinalReleaseComObject(record);
                                record = view.Fetch();
                            }

                            view.Close();
                            if (Marshal.IsComObject(parameters)) Marshal.FinalReleaseComObject(parameters);
                            if (Marshal.IsComObject(view)) Marshal.FinalReleaseComObject(view);
                        }
                        catch (Exception ex)
                        {
                            Logger.Instance.LogErrorMessage(
                                "Can't get feature cost of feature \"{0}\". Exception: \"{1}\".",
                                feature,
                                ex.Message);
                            Logger.Instance.LogErrorMessage(
                                "Stack trace: {0}",
                                Logger.Instance.GetFullStackTrace(ex));

                            Logger.Instance.LogErrorMessage("Setting size to 0.");
                            // Partial sums are discarded, so a failed feature reports 0 bytes.
                            size = 0;
                        }

                        Logger.Instance.LogTraceMessage("Feature \"{0}\" size: {1} bytes.", feature, size);
                        // Throws on duplicate input entries, since the key is the original string.
                        result.Add(feature, size);
                    }

                    if (Marshal.IsComObject(database)) Marshal.FinalReleaseComObject(database);
                }
            }

            return result;
        }

        /// <summary>
        /// Search the feature store for a specified MsiFeature and return it.
        /// </summary>
        /// <param name="featureID">The string identifying the Msi feature like "_BED944FEB062437080281029E9D5788C1000".</param>
        /// <returns>The MsiFeature or null if not found.</returns>
        public MsiFeature GetFeatureByID(string featureID)
        {
            MsiFeature msiFeature;
            // Throws if featureID is null; a missing key leaves msiFeature null.
            this.FeaturesById.TryGetValue(featureID, out msiFeature);

            return msiFeature;
        }


        /// <summary>
        /// Search the feature store for a specified MsiFeature by its guid and return it.
        /// </summary>
        /// <param name="featureGuid">The Guid of the feature.</param>
        /// <returns>The MsiFeature or null if not found.</returns>
        public MsiFeature GetFeatureByGuid(Guid featureGuid)
        {
            MsiFeature msiFeature;
            // Only features whose id matched the guid pattern and were first for their guid can be
            // found here.
            this.FeaturesByGuid.TryGetValue(featureGuid, out msiFeature);

            return msiFeature;
        }

        #endregion
    }       // end of class MsiFeatureStore

}       // end of namespace torneTec.SetupGen.Helpers.MsiFileAccess
