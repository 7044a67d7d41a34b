/*
 * Carries only a success flag, fixed when the object is constructed and read back through Success.
 */
#region Using Directives

using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public class ProblemDesc : IProblemDesc
    {
        public ProblemDesc (bool success)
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
