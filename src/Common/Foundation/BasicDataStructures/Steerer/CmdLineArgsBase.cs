/*
 * Declares command-line options with their defaults, then turns an argument array into a steerer
 * that answers queries by option name. Each Add method registers the option and its converter with
 * the wrapped CmdLineArgsInterpreter and records a default, either as a plain value or as a
 * functor. ParseCmdLineArguments later layers these defaults over the caller's steerer, reads an
 * optional per-command XML file, and lets the interpreter parse the arguments on top. A built-in
 * help option turns parsing into printing help, and the pause options decide whether the console
 * waits for RETURN.
 */
using System;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Steerer
{
    [ComVisible(false)]
    public class CmdLineArgsBase
    {
        #region Properties
        public CmdLineArgsInterpreter CmdLineArgsInterpreter
        {
            get { return m_CLI; }
        }
        #endregion

        #region membervariables
        CmdLineArgsInterpreter m_CLI;
        /// <summary>
        /// Flat list of alternating entries, a name followed by its default value; after the
        /// constructor it holds "help" then false. Each Add method that takes a plain default
        /// appends one such pair, and a repeated name is appended again rather than replaced.
        /// </summary>
        List<object> m_ValueList;
        /// <summary>
        /// Same alternating layout as m_ValueList, but each name is followed by a functor that is
        /// handed to ISteererServicePoint.CreateFromNamedFunctors1 when parsing.
        /// </summary>
        List<object> m_FunctorList;
        /// <summary>
        /// Used to locate the optional file named after the command plus ".CmdLineArgs.xml"; when
        /// null, no file is read.
        /// </summary>
        string m_CmdName;
        #endregion

        public CmdLineArgsBase(ISteerer steerer, string cmdName, string cmdVersion, string cmdDesc)
            : this(steerer, cmdName, cmdVersion, cmdDesc, new CmdLineArgsInterpreter())
        {

        }

        /// <summary>
        /// Sets the interpreter's description to "name version: desc", for example "tool 1.2:
        /// Converts data", and registers the help option before any other option is added.
        /// </summary>
        public CmdLineArgsBase(ISteerer steerer, string cmdName, string cmdVersion, string cmdDesc, CmdLineArgsInterpreter cLI)
        {
            m_CmdName = cmdName;
            m_ValueList = new List<object>();
            m_FunctorList = new List<object>();
            m_CLI = cLI;
            m_CLI.CommandDescription = cmdName + " " + cmdVersion + ": " + cmdDesc;

            // For help the value given to the interpreter is true and the recorded default is
            // false; ParseCmdLineArguments casts the "help" query to bool and relies on this
            // default pair when help is not given.
            AddSimpleOptionalArgument(
                "help",
                "Help for this command",
                true, false);
        }

        /// <summary>
        /// Records a default without registering a converter or description with the interpreter,
        /// so the name gets a value in the steerer but is not declared as an option here.
        /// </summary>
        public void SetDefaultValue(string name, object value)
        {
            m_ValueList.Add(name);
            m_ValueList.Add(value);
        }

        public void SetDefaultFunctor(string name, Functor<ISteerer, string, ICollection, object> f )
        {
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        /// <summary>
        /// Builds the result in layers: the functor defaults over the given steerer, then the value
        /// defaults, then the command's XML file if m_CmdName is set, and finally the parsed args.
        /// When help is true it returns ShowHelp's result, which is null, so a null result means
        /// help was printed.
        /// </summary>
        public ISteerer ParseCmdLineArguments(ISteerer steerer, string[] args)
        {
            // create a steerer with the default values and functors
            ISteerer realSteerer = ISteererServicePoint.CreateFromNamedFunctors1(steerer, m_FunctorList);
            realSteerer = ISteererServicePoint.CreateFromElements1(realSteerer, m_ValueList);

            if (m_CmdName != null)
                realSteerer = CmdLineArgsInterpreter.ParseCmdLineFile(realSteerer, m_CmdName + ".CmdLineArgs.xml");

            var resultSteerer = m_CLI.Parse(realSteerer, args);
            if ((bool)resultSteerer.Query("help"))
                return ShowHelp(resultSteerer);

            return resultSteerer;
        }

        /// <summary>
        /// checkedValue goes to the interpreter together with the description, while defaultValue
        /// is recorded in m_ValueList under the same name.
        /// </summary>
        public void AddSimpleOptionalArgument(string name, string desc, object checkedValue, object defaultValue)
        {
            m_CLI.AddSimpleOptionalArgument(name, checkedValue, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }
        
        /// <summary>
        /// Each pair of Add methods below follows one pattern: register the option with one of the
        /// interpreter's converters (ToBool here) and record a default; the variant ending in 1
        /// records a functor in m_FunctorList instead of a fixed value.
        /// </summary>
        public void AddOptionalBoolArgument(string name, string desc, bool defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToBool, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }

        public void AddOptionalBoolArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToBool, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        public void AddOptionalStringArgument(string name, string desc, string defaultValue)
        {
            // Passes no converter; the null is cast so that the call binds to the Functor<string,
            // object> overload.
            m_CLI.AddOptionalArgument(name, (Functor<string, object>) null, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }

        public void AddOptionalStringArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, (Functor<string, object>)null, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }
        
        public void AddOptionalIntArgument(string name, string desc, Int32 defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToInt, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }

        public void AddOptionalIntArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToInt, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        public void AddOptionalDirectoryArgument(string name, string desc, System.IO.DirectoryInfo defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToDirectoryInfo, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }

        public void AddOptionalDirectoryArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToDirectoryInfo, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        public void AddOptionalExistingDirectoryArgument(string name, string desc, System.IO.DirectoryInfo defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToExistingDirectoryInfo, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);

        }
        public void AddOptionalExistingDirectoryArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToExistingDirectoryInfo, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        public void AddOptionalFileArgument(string name, string desc, System.IO.FileInfo defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToFileInfo, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);
        }
        public void AddOptionalFileArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToFileInfo, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        public void AddOptionalExistingFileArgument(string name, string desc, System.IO.FileInfo defaultValue)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToExistingFileInfo, desc);
            m_ValueList.Add(name);
            m_ValueList.Add(defaultValue);

        }

        public void AddOptionalExistingFileArgument1(string name, string desc, Functor<ISteerer, string, ICollection, object> f)
        {
            m_CLI.AddOptionalArgument(name, m_CLI.ToExistingFileInfo, desc);
            m_FunctorList.Add(name);
            m_FunctorList.Add(f);
        }

        /// <summary>
        /// Prints the interpreter's help text for the given steerer, waits if IsDoPause says so,
        /// and returns null. It is virtual, so a subclass can change the output.
        /// </summary>
        public virtual ISteerer ShowHelp(ISteerer steerer)
        {
            Console.WriteLine(m_CLI.CommandHelp(steerer));
            PauseAtEnd(steerer);
            return null;
        }

        /// <summary>
        /// Reads two optional bool entries, and "pause" is checked last so it wins. dontPause=true
        /// alone gives false, pause=true gives true whatever dontPause says, and with neither
        /// present the result is false.
        /// </summary>
        public virtual bool IsDoPause(ISteerer steerer)
        {
            bool pause = false;
            object tempValue = steerer.Query("dontPause");
            if (tempValue != null)
            {
                pause = !(bool)tempValue;
            }

            tempValue = steerer.Query("pause");
            if (tempValue != null)
            {
                pause = (bool)tempValue;
            }

            return pause;
        }

        /// <summary>
        /// When IsDoPause is true, blocks in Console.Read until input arrives.
        /// </summary>
        public virtual void PauseAtEnd(ISteerer steerer)
        {
            if (IsDoPause(steerer))
            {
                Console.WriteLine("Press RETURN to terminate");
                Console.Read();
            }
        }


    }
}
