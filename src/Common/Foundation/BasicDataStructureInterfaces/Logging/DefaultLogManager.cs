/*
 * Default log manager that returns the one shared no-op logger from LogManager for any requested
 * name or type.
 */
using Microsoft.CodeAnalysis;
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.Logging
{
    internal class DefaultLogManager : ILogManager
    {

        public ILogger GetLogger(string name)
        {
            return LogManager.NoOpLogger;
        }

        public ILogger GetLogger(Type type)
        {
            return LogManager.NoOpLogger;
        }
    }
}
