using System;
using System.Runtime.InteropServices;
using System.IO;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Provides a class to be used for the service point of <see cref="SimpleInterpreter"/>
    /// <para>Intended to be remotely loaded by a client to access this public interface</para>
    /// </summary>
    [ComVisible(false)]
    public class ServicePoint : MarshalByRefObject
    {
        #region private/protected members
        /// <summary>
        /// A single static field shared by all instances and clients in the application domain;
        /// setting it switches the interpreter for every later call.
        /// </summary>
        static private SimpleInterpreter s_CurrentInterpreter = null;
        #endregion

        #region public properties
        /// <summary>
        /// Static property for setting the <see cref="SimpleInterpreter"/> instance to be accessible by this class
        /// </summary>
        static public SimpleInterpreter CurrentInterpreter
        {
            get
            {
                return s_CurrentInterpreter;
            }
            set
            {
                s_CurrentInterpreter = value;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Interprets the file specified by the provided path by the <see cref="CurrentInterpreter"/> and returns the result
        /// <para>If no interpreter was set <c>null</c> is returned, too</para>
        /// </summary>
        /// <param name="filePath">Path for XML file to be interpreted</param>
        /// <returns>Result of interpreting <paramref name="filePath"/> if <see cref="CurrentInterpreter"/> is not null, else <c>null</c></returns>
        public object Interpret(string filePath)
        {
            object rV = null;
            // Checking for null first means a call made before any interpreter is set returns null
            // instead of throwing, which the caller cannot tell apart from a null result.
            if (CurrentInterpreter != null)
            {
                rV = CurrentInterpreter.Interpret(filePath);
            }
            return rV;
        }

        /// <summary>
        /// Interprets the stream provided and returns the result
        /// <para>If no interpreter was set <c>null</c> is returned, too</para>
        /// </summary>
        /// <param name="s">Stream to be interpreted</param>
        /// <returns>Result of interpreting <paramref name="s"/> if <see cref="CurrentInterpreter"/> is not null, else <c>null</c></returns>
        public object Interpret(Stream s)
        {
            object rV = null;
            if (CurrentInterpreter != null)
            {
                rV = CurrentInterpreter.Interpret(s);
            }
            return rV;
        }
        #endregion
    }
}
