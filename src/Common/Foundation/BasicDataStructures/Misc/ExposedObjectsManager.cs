#region Using Directives

using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Remembers the objects whose events are listened to: Expose subscribes an object once (through
    /// ExposeFunctor), UnExposeAll unsubscribes all of them (through UnExposeFunctor).
    /// </summary>
    [ComVisible(false)]
    public class ExposedObjectsManager<T>
    {
        private readonly HashSet<T> m_Exposed = new HashSet<T>();

        public VoidFunctor<T> ExposeFunctor { get; set; }

        public VoidFunctor<T> UnExposeFunctor { get; set; }

        /// <summary>
        /// When set, objects it returns false for are not exposed.
        /// </summary>
        public Functor<T, bool> IsRelevantFunctor { get; set; }

        /// <summary>
        /// While set, Expose does nothing.
        /// </summary>
        public bool IgnoreExpose { get; set; }

        public void Expose(T t)
        {
            if (IgnoreExpose || t == null)
                return;
            if (IsRelevantFunctor != null && !IsRelevantFunctor(t))
                return;
            lock (m_Exposed)
            {
                if (!m_Exposed.Add(t))
                    return;
            }
            if (ExposeFunctor != null)
                ExposeFunctor(t);
        }

        public void UnExposeAll()
        {
            List<T> exposed;
            lock (m_Exposed)
            {
                exposed = new List<T>(m_Exposed);
                m_Exposed.Clear();
            }
            if (UnExposeFunctor != null)
                foreach (T t in exposed)
                    UnExposeFunctor(t);
        }
    }
}
