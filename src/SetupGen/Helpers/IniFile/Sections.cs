using System.Collections.Specialized;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// Lookup by name ignores case, the base class default. Names may repeat, and lookup by name
    /// returns the first match.
    /// </summary>
    public class Sections : NameObjectCollectionBase
    {
        /// <summary>
        /// The m_ section
        /// </summary>
        private Section m_Section;

        /// <summary>
        /// Initializes a new instance of the <see cref="Sections" /> class.
        /// </summary>
        public Sections()
        {
        }

        /// <summary>
        /// Adds the section.
        /// </summary>
        /// <param name="name">The name.</param>
        public void AddSection(string name)
        {
            // The new section is kept as the target for AddSetting, so settings always go to the
            // most recently added section.
            this.m_Section = new Section(name);
            base.BaseAdd(name, this.m_Section);
        }

        /// <summary>
        /// Adds the setting.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void AddSetting(string name, string value)
        {
            // m_Section is null before any AddSection call, so this would throw
            // NullReferenceException. FromString avoids that by rejecting settings before the
            // first header.
            this.m_Section.AddSetting(name, value);
        }

        /// <summary>
        /// Gets the specified type section.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public Section GetSection(string name)
        {
            // Returns null for an unknown name.
            return (Section)base.BaseGet(name);
        }

        /// <summary>
        /// Gets the specified type section.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public Section GetSection(int index)
        {
            return (Section)base.BaseGet(index);
        }
    }
}
