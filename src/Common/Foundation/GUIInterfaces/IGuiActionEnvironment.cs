using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// The context passed to actions. It works as a string-keyed function and as a relation, so a
    /// key can map to several values.
    /// </summary>
    [ComVisible(false)]
    public interface IGuiActionEnvironment : IFunction<string,object>, IRelation<string,object>
    {
        /// <summary>
        /// This method can be used to check which of the requirements are
        /// satisfied by the given element.
        /// </summary>
        IReadSet<string> GetSatisfiedRequirements(object element);
        /// <summary>
        /// This method can be used to check which of the relevant elements
        /// have a given requirement.
        /// </summary>
        IEnumerable<object> GetRelevantElementsForRequirement(string requirement);
        /// <summary>
        /// Element like SignalGroup or WindowTopLevel chosen by mouse
        /// </summary>
        IEnumerable<object> RelevantElements { get; }

        /// <summary>
        /// Control that triggered the action if applicabke
        /// </summary>
        Control Sender { get; }

        /// <summary>
        /// Element under mouse if applicabke
        /// </summary>
        object Target { get; }
    }
}
