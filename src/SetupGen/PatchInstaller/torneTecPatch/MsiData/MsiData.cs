using System;
using System.Collections.Generic;
using System.IO;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch.MsiData
{
    /// <summary>
    /// Msi Wrapper Class
    /// </summary>
    public class MsiData
    {
        /// <summary>
        /// Reads the all properties from msi file property table.
        /// </summary>
        /// <param name="file">The msi file name with path.</param>
        /// <returns>A Dictionary with the msi names and values.</returns>
        /// <exception cref="System.IO.FileNotFoundException">File not found: 'fileName'</exception>
        /// <exception cref="System.Exception">Failed to get values from table Property from msi file: 'fileName'</exception>
        public virtual Dictionary<string, string> ReadAllPropertiesFromMsiFilePropertyTable(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("File not exists: '" + file + @"'");
            }

            // Uses the Windows Installer automation object found by ProgID; CreateObject throws
            // when none is registered.
            var nativeObj = Microsoft.VisualBasic.Interaction.CreateObject("WindowsInstaller.Installer") as WindowsInstaller.Installer;
            var propertiesTable = new Dictionary<string, string>();

            try
            {
                // Mode 0 opens the database read-only.
                var database = nativeObj?.OpenDatabase(file, 0);
                var databaseView = database?.OpenView("Select * from Property");

                databaseView?.Execute(null);
                var databaseRecord = databaseView?.Fetch();
                while (databaseRecord != null)
                {
                    // Field 1 is the property name and field 2 its value; a duplicate name makes
                    // Add throw, which the catch below wraps.
                    propertiesTable.Add(databaseRecord[1], databaseRecord[2]);
                    databaseRecord = databaseView.Fetch();
                }

                databaseView?.Close();
            }
            catch (Exception e)
            {
                // Any COM or lookup failure comes out as this one exception type, with the
                // original kept as the inner exception.
                throw new Exception("Failed to get values from table <Property> from msi file: <" + file + ">", e);
            }

            return propertiesTable;
        }
    }
}
