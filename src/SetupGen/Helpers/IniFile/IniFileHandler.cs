namespace torneTec.SetupGen.Helpers.IniFile
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using torneTec.SetupGen.Logging;

    /// <summary>
    /// <para>Implements a class for internal handling and manipulation of *.ini files.</para>
    /// <para>The class stores all ini file contents inside .Net framework classes and objects. The hierarchy supports one single IniFileHandler class, 
    /// containing a .Net framework class Sections. Sections holds instances of another class Section, holding a collection of IniFileEntry instances. </para>
    /// <para>   
    /// This class needs .Net 3.5.
    /// </para>
    /// </summary>
    public class IniFileHandler
    {
        /// <summary>
        /// The sections
        /// </summary>
        private Sections sections = new Sections();

        /// <summary>
        /// The line endings
        /// </summary>
        private readonly string[] LineEndings = { "\r\n", "\n", "\r" };

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileHandler" /> class.
        /// </summary>
        public IniFileHandler()
        {
        }

        /// <summary>
        /// <para>
        /// Read-only access to the all Sections of the ini file.
        /// </para>
        /// </summary>
        /// <value>The sections.</value>
        public Sections Sections
        {
            get
            {
                // Returns the live collection, so changes made through it show up in ToString and
                // WriteFile. ReadFile replaces it with a new collection.
                return this.sections;
            }
        }

        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Section</returns>
        public Section GetSection(string name)
        {
            // Lookup goes through NameObjectCollectionBase, whose default key comparison ignores
            // case, so "Setup" and "SETUP" find the same section. If a name was added twice, the
            // first section with that name is returned, and null is returned when no name matches.
            Section _return = null;

            // <START> Access to the hashtable to find the section.
            // -----------------------------------------------------
            _return = this.Sections.GetSection(name);
            // -----------------------------------------------------
            // <ENDE>

            return _return;
        }

        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>Section</returns>
        public Section GetSection(int index)
        {
            // The index is the position in the order the sections were added. An index out of
            // range throws ArgumentOutOfRangeException from the base collection.
            Section _return = null;

            // <START> Access to the hashtable to find the section.
            // -----------------------------------------------------
            _return = this.Sections.GetSection(index);
            // -----------------------------------------------------
            // <ENDE>

            return _return;
        }

        /// <summary>
        /// <para>
        /// Reads the content of an ini file specified with <paramref name="iniFileName"/> in the Ini-file handler.
        /// </para>
        /// <para>
        /// All previous content of the Ini-file handler gets deleted before the new content gets read and stored.
        /// </para>
        /// <para>
        /// Empty section names are eitherinvalid should an error.
        /// </para>
        /// <para>
        /// A name = value pair before the first section header is invalid (should i.e. be treated as an error).       
        /// </para>
        /// <para>
        /// Any other input followed by a line end, i.e. no section header, no name = value pair is to be st treated as a comment.
        /// Missing semikolon is not significat for the comment.
        /// </para>
        /// <para>
        /// This <b>includes</b> e.g:
        /// </para>
        /// <para>
        /// <tt>
        /// abc]
        /// </tt>
        /// </para> 
        /// <para>
        /// or
        /// </para> 
        /// <para>
        /// <tt>
        /// abc No = sign here = Nonsense
        /// </tt>
        /// </para> 
        /// </summary>
        /// <param name="iniFileName">File name of the ini-File.</param>
        /// <returns><c>true</c> if read successfully; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">If no file name is given as path parameter <paramref name="iniFileName"/>.</exception>
        /// <exception cref="ArgumentException">If the length of the path parameter <paramref name="iniFileName"/> is 0.</exception>
        /// <exception cref="FileNotFoundException">If the specified file doesn't exist.</exception>
        public bool ReadFile(string iniFileName)
        {
            // Check for special arguments
            if (null == iniFileName)
            {
                // Null is checked before the empty check so that callers get ArgumentNullException
                // for null and ArgumentException only for "".
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterIniFileNameNotNull);
                throw new ArgumentNullException("iniFileName", Resources.Error_ParameterIniFileNameNotNull);
            }

            if (string.IsNullOrEmpty(iniFileName))
            {
                Logger.Instance.LogFatalMessage(Resources.Error_ParameterIniFileNameNotEmpty);
                throw new ArgumentException(Resources.Error_ParameterIniFileNameNotEmpty, "iniFileName");
            }

            string exceptionMsg;
            // A missing file is reported as an exception, not as a false return. Only read and
            // decode failures below turn into false.
            if (!File.Exists(iniFileName))
            {
                exceptionMsg = string.Format("The file {0} does not exist.", iniFileName);
                Logger.Instance.LogFatalMessage(exceptionMsg);
                throw new FileNotFoundException(exceptionMsg);
            }

            Logger.Instance.LogTraceMessage("Read ini file: \"{0}\"", iniFileName);

            bool _return;
            try 
            {
                // File.OpenText reads UTF-8 and consumes a byte order mark, such as the one
                // WriteFile writes.
                StreamReader fileStreamReader = File.OpenText(iniFileName);
                string iniFileString = fileStreamReader.ReadToEnd();
                fileStreamReader.Close();
                fileStreamReader.Dispose();
                // The previous content is dropped before the new content is decoded.
                this.sections = new Sections();
                // FromString rethrows its exceptions after logging, and the catch below turns them
                // into a false return.
                _return = this.FromString(iniFileString);
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Error reading ini file: \"{0}\", exception: \"{1}\".", iniFileName, e.Message);
                _return = false;
            }

            Logger.Instance.LogTraceMessage("Finished reading ini file.");
            return _return;            
        }
       
        /// <summary>
        /// Creates the section instances <see cref="Section"/> from the given <paramref name="iniFileString"/>.
        /// </summary>
        /// <param name="iniFileString">The ini file string.</param>
        /// <returns><c>true</c> if decoding was performed without errors.</returns>
        public bool FromString(string iniFileString)
        {
            Logger.Instance.LogTraceMessage("Decode ini file from string");
            bool _return = true;
            int line = 0;

            try 
            {
                // Separators are tried in array order at each position, so "\r\n" is matched as
                // one line end before "\r" or "\n" alone. Otherwise every CRLF line end would add
                // an empty line and throw off the line numbers in the error messages.
                string[] lines = iniFileString.Split(LineEndings, StringSplitOptions.None);
                // This stays empty until the first header, and the check on currentSection.Length
                // relies on that to reject settings before any section.
                string currentSection = string.Empty;

                foreach (string rawLine in lines) 
                {
                    // The count starts at 1 and includes skipped blank and comment lines, so
                    // logged numbers match the file.
                    line++;

                    // All empty lines or lines consisting only of white spaces get ignored.
                    string l = rawLine.Trim();
                    // Only lines whose first non-blank character is ';' are comments. Every other
                    // line must be a header or a name=value pair, or parsing stops with an error.
                    if (l.Length > 0 && !l.StartsWith(";")) 
                    {
                        if (l.StartsWith("[")) 
                        {
                            // This drops the first and last characters of the trimmed line: "[
                            // Setup ]" gives " Setup " and then "Setup". A line that is only "["
                            // makes Substring throw, and the catch below logs and rethrows.
                            currentSection = l.Substring(1, l.Length - 2);
                            currentSection = currentSection.Trim();
                            if (0 < currentSection.Length) 
                            {
                                // Later settings go into this section until the next header. A
                                // repeated header name adds a second section instead of reopening
                                // the first.
                                this.sections.AddSection(currentSection);
                            }
                            else 
                            {
                                // (18.09.2007) This is an error, an empty section name is not allowed. 
                                Logger.Instance.LogErrorMessage("Error in line {0}: empty section name.", line);
                                // Parsing stops at the first error, and sections and settings read
                                // before it stay in the handler.
                                _return = false;
                                break;
                            }
                        }
                        else 
                        {
                            if (0 < currentSection.Length)
                            {
                                string name = string.Empty;
                                string value = string.Empty;
                                // Only the first '=' splits the line, so "Path=a=b" gives name
                                // "Path" and value "a=b". An empty value, as in "Key=", is
                                // allowed.
                                int index = l.IndexOf("=");
                                if (-1 != index)
                                {
                                    name = l.Substring(0, index).Trim();
                                    value = l.Substring(index + 1, l.Length - (index + 1)).Trim();

                                    if (0 < name.Length)
                                    {
                                        this.sections.AddSetting(name, value);
                                        // This skips the error handling below; every other path in
                                        // this branch ends the loop.
                                        continue;
                                    }

                                    // (18.09.2007) This is an error.
                                    Logger.Instance.LogErrorMessage("Error in line {0}: empty name in name = value pair.", line);
                                    _return = false;
                                    break;
                                }
                                // (18.09.2007) This is an error.
                                Logger.Instance.LogErrorMessage("Error in line {0}: no '=' found.", line);
                                _return = false;
                                break;
                            }

                            // (18.09.2007) This is an error.
                            Logger.Instance.LogErrorMessage("Error in line {0}: name = value not allowed without preceding section header.", line);
                            _return = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Error decoding ini file string, exception: \"{0}\".", e.Message);
                _return = false;
                // The exception is rethrown after logging, so the false set above is never
                // returned from here.
                throw;
            }

            // After an early break, the count is the number of the failing line, not the total
            // number of lines.
            Logger.Instance.LogTraceMessage("Finished decoding ini file from string. {0} lines read", line);
            return _return;
        }

        /// <summary>
        /// <para>
        /// Writes the file.
        /// </para>
        /// <para>
        /// The current system ini file content will be written to the file. If the file doesn't exit, however, its full path exists, it will be created, 
        /// if the path doesn't exit an exception will be thrown.
        /// </para>
        /// </summary>
        /// <param name="fileName">The full path name of the file to write to.</param>
        public void WriteFile(string fileName)
        {
            try 
            {
                // ToString returns an empty string both when there are no sections and when
                // building the text fails.
                string iniFileString = this.ToString();

                // Is there content to write? 
                // Should only happen, if contents are added to the ini file handler before writing begins...
                if (iniFileString.Length > 0)
                {
                    // FileMode.Create truncates an existing file. A missing directory throws
                    // DirectoryNotFoundException, which is logged and rethrown.
                    using (FileStream iniFile = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        // Encoding.UTF8 makes the writer put a byte order mark at the start of the
                        // file.
                        using (StreamWriter sw = new StreamWriter(iniFile, Encoding.UTF8))
                        {
                            sw.Write(iniFileString);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Can't write ini file \"{0}\": Exception: \"{1}\".", fileName, e.Message);
                Logger.Instance.LogErrorMessage(Logger.Instance.GetFullStackTrace(e));
                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>      
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string returnValue = string.Empty;

            try 
            {
                StringBuilder settings = new StringBuilder();

                // Loop over all sections in the IniFile
                for (int sectionCount = 0; sectionCount < this.Sections.Count; sectionCount++)
                {
                    // Sections are written in the order they were added.
                    Section iniFileSection = this.Sections.GetSection(sectionCount);

                    // Section name..
                    settings.Append("[");
                    settings.Append(iniFileSection.Name);
                    settings.Append("]");
                    // Lines always end in CRLF, whatever line endings the file that was read used.
                    settings.Append(LineEndings[0]);

                    // .. and all its Ini file settings.
                    foreach (string name in iniFileSection.Settings.Keys)
                    {
                        // There can be more than one value to one name in the Ini File
                        IList<string> iniFileSectionsValues = iniFileSection.Settings[name];

                        // Write all values of the Ini file setting into the file, delimited by LineFeed characters.
                        foreach (string iniFileSectionValue in iniFileSectionsValues)
                        {
                            // Each value gets its own "name=value" line, so "Key=a" and "Key=b"
                            // read back into one list. Text is written as stored after trimming,
                            // so spacing around '=' and comment lines are not reproduced.
                            settings.Append(name);
                            settings.Append("=");
                            settings.Append(iniFileSectionValue);
                            settings.Append(LineEndings[0]);
                        }
                    }

                    // End of one Ini file section.
                    settings.Append(LineEndings[0]);
                }

                returnValue = settings.ToString();
            }
            catch (Exception)
            {
                // Partial output is discarded, and callers see the same empty string as for a
                // handler with no sections.
                returnValue = string.Empty;
            }

            return returnValue;
        }
    }
}
