using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Some helper methods to handle IDebug
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class DebugHelper
    {
        /// <summary>
        /// A function to avoid warnings when a parameter is unused.
        /// </summary>
        public static void Use(object obj)
        {
        }

        /// <summary>
        /// Returns the debug id from a member of IDebug. The method returns null, if this is not the case.
        /// </summary>
        public static object GetDebugId(object obj)
        {
            // Objects that do not implement IDebug yield null rather than throwing.
            IDebug iD = obj as IDebug;
            if (iD != null)
                return iD.DebugId;
            return null;
        }

        /// <summary>
        /// Sets the debug tag. It calls the method on the argument obj, if this a member of IDebug.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void SetDebugTag(object obj, object tag)
        {
            // Marked Conditional("DEBUG"), so calls to it are removed in builds without DEBUG and
            // the tag stays unset there.
            IDebug iD = obj as IDebug;
            if (iD != null)
                iD.DebugTag = tag;
        }
        
        /// <summary>
        /// Returns the debug tag from a member of IDebug. The method returns null, if this is not the case.
        /// </summary>
        public static object GetDebugTag(object obj)
        {
            IDebug iD = obj as IDebug;
            if (iD != null)
                return iD.DebugTag;
            return null;
        }

        /// <summary>
        /// Adds the ids.
        /// </summary>
        public static bool AppendDebugInfo(object obj, StringBuilder sB, bool first)
        {
            // Appends the id, then the tag, separated by ", "; a leading separator is only written
            // when an earlier entry exists.
            object id = GetDebugId(obj);
            if (id != null)
            {
                if (!first)
                    sB.Append(", ");
                first = false;
                sB.Append(id);
            }
            object o = DebugHelper.GetDebugTag(obj);
            if (o != null)
            {
                if (!first)
                    sB.Append(", ");
                first = false;
                sB.Append(o);
            }
            // Returns the updated flag so that several calls can share one StringBuilder; it stays
            // true only if nothing was appended.
            return first;
        }
    }
}
