using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// The context is used inside the command function provided by <see cref="DocumentedCommandBuilder"/>.
    /// It can be utilized to set or retrieve values. The return values are always of the type requested when creating the Add method.
    /// </summary>
    [ComVisible(false)]
    public class DocumentedCommandBuilderContext
    {
        /// <summary>
        /// Values of the parameters by their name.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Collection containing all child nodes without role tags.
        /// </summary>
        private readonly ICollection<XmlNode> childNodesWithoutRole = new Collection<XmlNode>();

        /// <summary>
        /// Default constructor for context used by documented command.
        /// </summary>
        /// <param name="simpleInterpreter">SimpleInterpreter responsible for the execution of the command.</param>
        /// <param name="node">Node currently hit and which is interpreted.</param>
        public DocumentedCommandBuilderContext(SimpleInterpreter simpleInterpreter, XmlNode node)
        {
            // The interpreter and node are stored as given and can be read by CommandFunc. A null
            // node is accepted.
            this.SimpleInterpreter = simpleInterpreter;
            this.Node = node;
        }

        /// <summary>
        /// The simple interpreter within which the documented command was hit.
        /// </summary>
        public SimpleInterpreter SimpleInterpreter
        {
            private set;
            get;
        }

        /// <summary>
        /// Node to be interpreted.
        /// </summary>
        public XmlNode Node
        {
            private set;
            get;
        }

        /// <summary>
        /// Gets a value indicating if a value is set.
        /// </summary>
        /// <param name="name">Name of the value for which the information should be retrieved.</param>
        /// <returns>True if the value is set. Otherwise false.</returns>
        public bool IsValueSet(string name)
        {
            // This returns true even when the stored value is null, for example a null-converted
            // attribute.
            return this.values.ContainsKey(name);
        }

        /// <summary>
        /// Collection containing all child nodes without role tags.
        /// </summary>
        internal ICollection<XmlNode> ChildNodesWithoutRole
        {
            get
            {
                // The collection is mutable and lives as long as this context.
                // DocumentedCommandBuilder fills it while interpreting the node.
                return this.childNodesWithoutRole;
            }
        }

        /// <summary>
        /// Sets a value of a certain type.
        /// </summary>
        /// <param name="name">Name of value to be set.</param>
        /// <param name="value">Value to be set.</param>
        internal void SetValue(string name, object value)
        {
            // The indexer overwrites any earlier value of the same name, so the last assignment
            // wins.
            this.values[name] = value;
        }

        /// <summary>
        /// Tries to get the variable value and returns true if method succeeds
        /// </summary>
        /// <param name="name">Name of the value to be retrieved.</param>
        /// <param name="value">The value if it is set. Otherwise null.</param>
        /// <returns>True if the value is set. Otherwise false.</returns>
        internal bool TryGetValue(string name, out object value)
        {
            if (!this.values.TryGetValue(name, out object valueInDict))
            {
                // When the name is absent, value is null and the method returns false. A stored
                // null can only be told apart through the return value.
                value = null;
                return false;
            }

            value = valueInDict;
            return true;
        }
    }
}
