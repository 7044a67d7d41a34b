/*
 * Forwards log messages at trace, info, warning and error level, plus error-summary output and
 * clearing, to replaceable static functors. Each wrapper method calls its functor only when one is
 * set, so logging before startup installs the functors does nothing.
 */
namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LoggerServicePoint
    {
        // this is not thread save. It is the reponsibility of the client to set the functors correctly on startup!
        private static VoidFunctor<string> s_LogTraceFunctor;
        public static VoidFunctor<string> LogTraceFunctor
        {
            get
            {
                return s_LogTraceFunctor;
            }
            set
            {
                s_LogTraceFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no trace functor is set. The message string is passed through unchanged.
        /// </summary>
        public static void LogTrace(string s)
        {
            if (LogTraceFunctor != null)
            {
                LogTraceFunctor(s);
            }
        }

        private static VoidFunctor<string> s_LogInfoFunctor;
        public static VoidFunctor<string> LogInfoFunctor
        {
            get
            {
                return s_LogInfoFunctor;
            }
            set
            {
                s_LogInfoFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no info functor is set.
        /// </summary>
        public static void LogInfo(string s)
        {
            if (LogInfoFunctor != null)
            {
                LogInfoFunctor(s);
            }
        }

        private static VoidFunctor<string> s_LogWarningFunctor;
        public static VoidFunctor<string> LogWarningFunctor
        {
            get
            {
                return s_LogWarningFunctor;
            }
            set
            {
                s_LogWarningFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no warning functor is set.
        /// </summary>
        public static void LogWarning(string s)
        {
            if (LogWarningFunctor != null)
            {
                LogWarningFunctor(s);
            }
        }

        private static VoidFunctor<string> s_LogErrorFunctor;
        public static VoidFunctor<string> LogErrorFunctor
        {
            get
            {
                return s_LogErrorFunctor;
            }
            set
            {
                s_LogErrorFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no error functor is set.
        /// </summary>
        public static void LogError(string s)
        {
            if (LogErrorFunctor != null)
            {
                LogErrorFunctor(s);
            }
        }

        /// <summary>
        /// Parameterless hook. The shown code does not define what the summary contains; that is up
        /// to the installed functor.
        /// </summary>
        private static VoidFunctor m_LogErrorSummaryFunctor;
        public static VoidFunctor LogErrorSummaryFunctor
        {
            get
            {
                return m_LogErrorSummaryFunctor;
            }
            set
            {
                m_LogErrorSummaryFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no summary functor is set.
        /// </summary>
        public static void LogErrorSummary()
        {
            if (LogErrorSummaryFunctor != null)
            {
                LogErrorSummaryFunctor();
            }
        }

        private static VoidFunctor m_ClearErrorSummaryFunctor;
        public static VoidFunctor ClearErrorSummaryFunctor
        {
            get
            {
                return m_ClearErrorSummaryFunctor;
            }
            set
            {
                m_ClearErrorSummaryFunctor = value;
            }
        }

        /// <summary>
        /// No-op when no clear functor is set. The summary and clear hooks are independent and can
        /// be set separately.
        /// </summary>
        public static void ClearErrorSummary()
        {
            if (ClearErrorSummaryFunctor != null)
            {
                ClearErrorSummaryFunctor();
            }
        }
    }
}
