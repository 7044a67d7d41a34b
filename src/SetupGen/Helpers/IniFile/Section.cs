using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// One named section. Each setting name maps to all its values in the order added, and setting
    /// names are compared case-sensitively, unlike section names.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// The m_ section name
        /// </summary>
        private string m_SectionName = string.Empty;

        /// <summary>
        /// The m_ settings
        /// </summary>
        private Dictionary<string, IList<string>> m_Settings = new Dictionary<string, IList<string>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Section" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Section(string name)
        {
            this.m_SectionName = name;
        }

        /// <summary>
        /// <para>
        /// Read-only access to the name of the Ini-File section
        /// </para>
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return this.m_SectionName;
            }
        }

        /// <summary>
        /// <para>Adds a setting with the given name and value to the section. </para>
        /// <para>If a setting with the same name already exists, the value becomes another value of the setting.</para>
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void AddSetting(string name, string value)
        {
            // already contained.
            if (this.ContainsSetting(name))
            {
                // add value to setting
                IList<string> values = this.m_Settings[name];
                // A duplicate name keeps every value in order; nothing is replaced.
                values.Add(value);
            }
            else
            {
                // first setting of this name, create new name, 
                IList<string> values = new List<string>();
                values.Add(value);
                // Lists start with one value, so the [0] in Setting holds unless a caller empties
                // a list through Settings or AllSettings.
                this.m_Settings.Add(name, values);
            }
        }

        /// <summary>
        /// Determines whether the section contains a setting with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>True, if setting exists</returns>
        public bool ContainsSetting(string name)
        {
            return this.m_Settings.ContainsKey(name);
        }

        /// <summary>
        /// <para>Read-only access to all settings in the section.</para>
        /// </summary>
        /// <value>The settings.</value>
        public Dictionary<string, IList<string>> Settings
        {
            get
            {
                // This returns the internal dictionary itself, so edits through it change the
                // section directly.
                return this.m_Settings;
            }
        }

        /// <summary>
        /// Gets the first value of the setting with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>First value of the setting with the given name</returns>
        public string Setting(string name)
        {
            if (this.ContainsSetting(name))
            {
                return this.m_Settings[name][0];
            }

            // A missing name gives null, not an exception. A value read from "Key=" gives "".
            return null;
        }

        /// <summary>
        /// Gets all values of the setting with the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IList<string> AllSettings(string name)
        {
            if (this.ContainsSetting(name))
            {
                // This returns the stored list itself, so adding to it adds values to the setting.
                return this.m_Settings[name];
            }

            // A new empty list is returned each time, and adding to it does not create the
            // setting.
            return new List<string>();
        }

        /// <summary>
        /// Gets the key enumerator.
        /// </summary>
        /// <returns>The value enumerator</returns>
        public IEnumerator<string> GetKeyEnumerator()
        {
            return this.m_Settings.Keys.GetEnumerator();
        }

        /// <summary>
        /// Gets all settings enumerator.
        /// </summary>
        /// <returns>The value enumerator</returns>
        public IEnumerator<IList<string>> GetAllSettingsEnumerator()
        {
            return this.m_Settings.Values.GetEnumerator();
        }
    }
}
