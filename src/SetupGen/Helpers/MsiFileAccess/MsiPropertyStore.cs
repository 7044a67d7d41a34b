using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Logging;
using WindowsInstaller;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// This class is responsible for storing MSI properties.
    /// </summary>
    public class MsiPropertyStore
    {
        /// <summary>
        /// The property dictionary.
        /// </summary>
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        /// <summary>
        /// The special properties found in the custom action table.
        /// </summary>
        private readonly Dictionary<string, string> specialProperties = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MsiPropertyStore" /> class.
        /// </summary>
        /// <param name="paramInstallerConnector">The MSI interface instance..</param>
        public MsiPropertyStore(MsInstallerConnector paramInstallerConnector)
        {
            // Both tables are read eagerly in the constructor, so a built store always holds a
            // complete snapshot of the package.
            if (null == paramInstallerConnector)
            {
                throw new ArgumentNullException("paramInstallerConnector", Resources.Error_ParamterMsiDatabaseNotNull);
            }

            Logger.Instance.LogTraceMessage("Reading properties from the property table of Msi file {0}:", paramInstallerConnector.MsiFileInfo.FullName);

            try
            {
                // Every row of the Property table goes through ReadPropertyRow; a later duplicate
                // name overwrites the earlier value.
                paramInstallerConnector.ReadTable(
                    MsiContainerConstants.PropertyTableFormat,
                    "SELECT * FROM `Property`",
                    null,
                    this.ReadPropertyRow);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Could not get the Property list from the MSI file \"{0}\", exception: \"{1}\".", paramInstallerConnector.MsiFileInfo.FullName, ex.Message);
                throw new MsiAccessException(string.Format("Could not get the Property list from the MSI file \"{0}\".", paramInstallerConnector.MsiFileInfo.FullName), ex);
            }

            Logger.Instance.LogTraceMessage("Finished reading property table.");

            Logger.Instance.LogTraceMessage("Extracting properties from the custom action table of Msi file {0}:", paramInstallerConnector.MsiFileInfo.FullName);

            // The CustomAction table is read after the Property table, and its values go into a
            // separate dictionary, so they never overwrite normal properties.
            try
            {
                paramInstallerConnector.ReadTable(
                    MsiContainerConstants.CustomActionTableFormat,
                    "SELECT * FROM `CustomAction`",
                    null,
                    this.ReadCustomActionRow);
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorMessage("Error reading custom action table from MSI file \"{0}\", exception: \"{1}\".", paramInstallerConnector.MsiFileInfo.FullName, ex.Message);
                throw new MsiAccessException(string.Format("Error reading custom action table from MSI file \"{0}\".", paramInstallerConnector.MsiFileInfo.FullName), ex);
            }

            Logger.Instance.LogTraceMessage("Finished reading directory properties from the custom action table.");
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="MsiPropertyStore"/> class from being created.
        /// </summary>
        private MsiPropertyStore()
        {
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public IDictionary<string, string> Properties
        {
            get
            {
                return this.properties;
            }
        }

        /// <summary>
        /// Gets the special properties.
        /// </summary>
        /// <value>The special properties.</value>
        public IDictionary<string, string> SpecialProperties
        {
            get
            {
                return this.specialProperties;
            }
        }

        /// <summary>
        /// Adds multiple properties to the property store.
        /// </summary>
        /// <param name="newProperties">The new properties.</param>
        public void AddProperties(IDictionary<string, string> newProperties)
        {
            // Entries are applied in enumeration order, and existing keys are overwritten rather
            // than raising an error.
            foreach (var newProperty in newProperties)
            {
                this.AddProperty(newProperty.Key, newProperty.Value);
            }
        }

        /// <summary>
        /// Adds a property to the property store.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public void AddProperty(string name, string value)
        {
            // Unlike Dictionary.Add, a duplicate name replaces the value. A null name still throws
            // from the dictionary.
            if (this.Properties.ContainsKey(name))
            {
                this.Properties[name] = value;
                Logger.Instance.LogTraceMessage("Overwrite property: \"{0}\"=\"{1}\"", name, value);
            }
            else
            {
                this.Properties.Add(name, value);
                Logger.Instance.LogTraceMessage("New property: \"{0}\"=\"{1}\"", name, value);
            }
        }

        /// <summary>
        /// Adds a special property to the property store.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public void AddSpecialProperty(string name, string value)
        {
            if (this.SpecialProperties.ContainsKey(name))
            {
                this.SpecialProperties[name] = value;
                Logger.Instance.LogTraceMessage("Overwrite special property: \"{0}\"=\"{1}\"", name, value);
            }
            else
            {
                this.SpecialProperties.Add(name, value);
                Logger.Instance.LogTraceMessage("New special property: \"{0}\"=\"{1}\"", name, value);
            }
        }

        /// <summary>
        /// Method to read the property rows.
        /// </summary>
        /// <param name="rowRecord">The current row.</param>
        /// <returns>
        /// false if read has to stop with the last row. Else forever true.
        /// </returns>
        private bool ReadPropertyRow(Record rowRecord)
        {
            // Record fields are 1-based: field 1 is the property name, field 2 its value.
            string propertyName = rowRecord[1];
            string propertyValue = rowRecord[2];

            this.AddProperty(propertyName, propertyValue);

            // Always true, so the whole table is read.
            return true;
        }

        /// <summary>
        /// Method to read the custom action rows.
        /// </summary>
        /// <param name="rowRecord">The current row.</param>
        /// <returns>
        /// false if read has to stop with the last row. Else forever true.
        /// </returns>
        private bool ReadCustomActionRow(Record rowRecord)
        {
            // Field 1 is the action name and field 4 its target, which is stored as the property
            // value.
            string customActionName = rowRecord[1];
            string customActionExecCommand = rowRecord[4];

            // "SetDirINSTALLDIR" yields "INSTALLDIR". Only upper-case letters, digits and
            // underscores match, so a name with a lower-case suffix is skipped.
            Match matchSetDirProp = Regex.Match(customActionName, "^SetDir([A-Z0-9_]+)$");

            if (matchSetDirProp.Success)
            {
                string propertyName = matchSetDirProp.Groups[1].ToString();
                string propertyValue = customActionExecCommand;

                Logger.Instance.LogTraceMessage("Found \"SetDirProperty\": \"{0}\"=\"{1}\".", propertyName, propertyValue);

                this.AddSpecialProperty(propertyName, propertyValue);
            }

            // Both patterns write into the same dictionary, so a SetDir and a SetGuiProp action
            // with the same suffix overwrite each other, and the row read later wins.
            Match matchSetGuiProp = Regex.Match(customActionName, "^SetGuiProp([A-Z0-9_]+)$");

            if (matchSetGuiProp.Success)
            {
                string propertyName = matchSetGuiProp.Groups[1].ToString();
                string propertyValue = customActionExecCommand;

                Logger.Instance.LogTraceMessage("Found \"SetGuiProperty\": \"{0}\"=\"{1}\".", propertyName, propertyValue);

                this.AddSpecialProperty(propertyName, propertyValue);
            }

            return true;
        }
    }
}
