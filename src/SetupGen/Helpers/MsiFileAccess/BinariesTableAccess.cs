using System;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.Helpers.MsInstallerInterface;


namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// Class to read the Msi database table "Binaries".
    /// </summary>
    public static class BinariesTableAccess
    {

        #region Definitions

        /// <summary>
        /// Definition of the format of the table "Binaries".
        /// </summary>
        private static readonly MsInstallerDbTableDefinition BinariesTableFormat = MsiContainerConstants.BSBinariesTableFormat;

        #endregion

        #region Constants

        /// <summary>
        /// Name of the database table "Binaries".
        /// </summary>
        private const string BinariesTableName = "CT_BS_Binaries";

        #endregion


        /// <summary>
        /// Get a database stream row containing binary data from the Msi container by specifying the stream \"name\".
        /// </summary>
        /// <param name="installerConnector">Connector to the installer database.</param>
        /// <param name="name">Id/Name of the stream.</param>
        /// <returns>Binary data as byte[], null if error happened. </returns>
        public static byte[] GetBinaryData(MsInstallerConnector installerConnector, string name)
        {
            Logger logger = Logger.Instance;
            string msiName;

            if (installerConnector == null)
            {
                throw new ArgumentNullException("installerConnector", Resources.Error_ParameterInstallerConnectorNotNull);
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name", Resources.Error_ParameterNameNotNull);
            }

            // SQL Statement to read the ICE table "Binaries"
            string sqlSelect = string.Format("SELECT * FROM `{0}` WHERE `Name` = '{1}'", BinariesTableName, name);

            // Stays null when no row matches the name, so callers get null rather than an
            // exception for an absent entry.
            byte[] msiData = null;

            // Anonymous function to process the Msi file in the Msi-SQL-engine context
            MsInstallerConnector.ReadRow readDelegate = delegate(WindowsInstaller.Record binariesRecord)
            {
                // Get a copy of the name from a pseudo object that understands the Msi-SQL-engine
                msiName = binariesRecord[1];

                // The WHERE clause should already filter by name; this guards against the query
                // returning a different row.
                if (msiName != name)
                {
                    // This should never happen!
                    throw new MsiAccessException(string.Format(
                        "Binaries table \"{0}\" in MSI file \"{1}\": error reading entry \"{2}\".",
                        BinariesTableName, installerConnector.MsiFileInfo.FullName, name));
                }


                // Get a copy of the length specifier
                int msiLength = binariesRecord.get_IntegerData(3);
                // Now get the double check length value from the Record structure
                int dataLength = binariesRecord.get_DataSize(2);
                // Column 3 holds the stored length and column 2 the stream; a mismatch means the
                // entry is inconsistent, so nothing is returned.
                if (msiLength != dataLength)
                {
                    throw new MsiAccessException(string.Format(
                        "Binaries table \"{0}\" in MSI file \"{1}\": length of entry \"{2}\" not in sync with actual length of data.",
                        BinariesTableName, installerConnector.MsiFileInfo.FullName, name));
                }

                // Get a copy of the stream data as byte array
                string msiDataString = binariesRecord.ReadStream(2, msiLength, WindowsInstaller.MsiReadStream.msiReadStreamBytes);

                // ReadStream in byte mode returns one character per byte, so the string length
                // must equal the byte count.
                if (msiDataString.Length != msiLength)
                {
                    // This should never happen!
                    throw new MsiAccessException(string.Format(
                        "Binaries table \"{0}\" in MSI file \"{1}\": not all data of entry \"{2}\" could be read.",
                        BinariesTableName, installerConnector.MsiFileInfo.FullName, name));
                }

                // Each character carries a single byte value (0 to 255), so Convert.ToByte maps it
                // back one to one; e.g. a 3-character string gives a 3-byte array.
                msiData = new byte[msiLength];
                for (int i = 0; i < msiLength; i++)
                {
                    msiData[i] = Convert.ToByte(msiDataString[i]);
                }

                // Only the requested entry is needed, so stop reading further rows.
                return false;
            };

            // Any failure, including the consistency checks thrown inside the delegate, is logged
            // and rewrapped as MsiAccessException with the original as inner exception.
            try
            {
                // Now use the Msi connector to open the Msi Database, execute the SQL statement
                // with the Msi-SQL-engine and process the resulting table with our anonymous delegate.
                installerConnector.ReadTable(BinariesTableFormat, sqlSelect, null, readDelegate);
            }
            catch (Exception e)
            {
                logger.LogErrorMessage(
                    "Could not get binary data \"{0}\" from MSI file \"{1}\", exception: \"{2}\".",
                    name,
                    installerConnector.MsiFileInfo.FullName,
                    e.Message);

                // ReThrow the exception
                throw new MsiAccessException(
                    string.Format(
                        "Could not get binary data \"{0}\" from MSI file \"{1}\".",
                        name,
                        installerConnector.MsiFileInfo.FullName),
                    e);
            }

            // Null only if no row matched; every read error throws instead.
            return msiData;
        }

    }       // end of class BinariesTableAccess

}       // end of namespace torneTec.SetupGen.Helpers.MsiFileAccess
