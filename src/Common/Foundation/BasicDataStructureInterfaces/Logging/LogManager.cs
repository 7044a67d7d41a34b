/*
 * Holds the process-wide log manager, replaceable through Instance and initially a
 * DefaultLogManager, plus one shared no-op logger.
 */
using Microsoft.CodeAnalysis;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.Logging
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class LogManager
    {
        /// <summary>
        /// Singleton instance
        /// </summary>
        public static ILogManager Instance { get; set; } = new DefaultLogManager();

        public static ILogger NoOpLogger { get; } = new NoOpLogger();
    }
}
