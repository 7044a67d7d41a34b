/*
 * Holds a success flag set once in the constructor; Success only reads it back, so an instance
 * never changes after creation.
 */
#region Using Directives

using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Simple fixed problem description
    /// </summary>
    [ComVisible(false)]
    public class SimpleProblemDesc : IProblemDesc
    {
        public SimpleProblemDesc (bool success)
        {
            m_Success = success;
        }

        private bool m_Success;

        public bool Success
        {
            get { return m_Success; }
        }
    }
}
