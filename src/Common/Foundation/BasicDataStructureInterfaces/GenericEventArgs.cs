using System;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Event data as a bag of named values, for events that need no dedicated argument class.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public class GenericEventArgs : EventArgs
	{
        private IDictionary<string, object> dict;

        /// <summary>
        /// Constructor
        /// </summary>
        public GenericEventArgs()
        {
            dict = new Dictionary<string, object>();
        }
        
        /// <summary>
        /// Set an value with a name.
        /// </summary>
        /// <param name="name">Name of the value.</param>
        /// <param name="v">The value itself.</param>
        public void SetValue(string name, object v)
        {
            // Setting a name again overwrites the earlier value instead of throwing; a null name
            // throws.
            dict[name] = v;
        }
        
        /// <summary>
        /// Returns a value with a certain name.
        /// </summary>
        /// <param name="name">Name of the value.</param>
        /// <returns>The value with the given name. If not set return null.</returns>
        public object GetValue(string name)
        {
            object v;
            // A missing name and a name stored with null both return null, so callers cannot tell
            // them apart.
            if (dict.TryGetValue(name, out v))
                return v;
            else
                return null;
        }
	}
}
