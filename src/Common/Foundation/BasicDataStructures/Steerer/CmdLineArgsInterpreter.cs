/*
 * Turns command-line style options into a steerer that answers queries for them, and offers string
 * converters that can serve as option creators. Callers first register each option name as simple
 * (a fixed automatic value), optional (one following value passed through a creator) or cumulative
 * (every following value appended to a list). The instance Parse then walks the arguments, fills a
 * name-to-value table and wraps it over a base steerer. The static Parse overloads instead read a
 * steerer from a file or stream through the SimpleInterpreter and combine it with the given one,
 * and CommandHelp and CommandParameters render the registered options as help text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;

using System.Text;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Collections;
using Command=torneTec.Common.Foundation.FundamentalTypes.NTuple<object>;
using System.Collections.Generic;
using STRING = System.String;
using INT = System.Int32;
using FLOAT = System.Single;
using DOUBLE = System.Double;
using BOOL = System.Boolean;
using System.Resources;

namespace torneTec.Common.Foundation.BasicDataStructures.Steerer
{
    [ComVisible(false)]
    public class CmdLineArgsInterpreter
    {
        /// <summary>
        /// When set, ObjectToString uses this functor to render option values in help text, in
        /// place of null-to-empty and ToString.
        /// </summary>
        Functor<ISteerer, object, string> m_ObjectToStringFunctor;
        #region inserting std converters into the SimpleInterpreter
        public object ToBool(object obj) { return Boolean.Parse(obj.ToString()); }
        public object ToInt(object obj) { return Int32.Parse(obj.ToString()); }
        /// <summary>
        /// Single.Parse and Double.Parse follow the current culture, so the decimal separator
        /// accepted depends on it.
        /// </summary>
        public object ToFloat(object obj) { return Single.Parse(obj.ToString()); }
        public object ToDouble(object obj) { return Double.Parse(obj.ToString()); }

        /// <summary>
        /// Virtual so a subclass can resolve the path differently; null or empty input gives null
        /// rather than a FileInfo.
        /// </summary>
        public virtual FileInfo FindFile(object obj)
        {
            if (obj == null)
                return null;

            STRING str = obj.ToString();
            if (str == null || str == "")
                return null;
            return new FileInfo(str);
        }

        public FileInfo ToFileInfo(object obj)
        {
            return FindFile(obj);
        }

        public FileInfo ToExistingFileInfo(object obj)
        {
            FileInfo fI = FindFile(obj);
            // Null from FindFile passes through unchecked, so only a non-empty path that is
            // missing on disk raises the exception.
            if (fI != null && !fI.Exists)
                throw new Exception("File '" + fI.FullName + "' does not exist");
            return fI;
        }

        /// <summary>
        /// Hook for the value returned on null or empty input by both directory converters.
        /// </summary>
        public virtual DirectoryInfo InvalidDirectoryInfo() { return null; }

        public DirectoryInfo ToDirectoryInfo(object obj)
        {
            if (obj == null)
                return InvalidDirectoryInfo();


            STRING str = obj.ToString();
            if (str == null || str == "")
                return InvalidDirectoryInfo(); 

            return new DirectoryInfo(str);
        }

        public DirectoryInfo ToExistingDirectoryInfo(object obj)
        {
            if (obj == null)
                return InvalidDirectoryInfo();


            STRING str = obj.ToString();
            if (str == null || str == "")
                return InvalidDirectoryInfo();

            DirectoryInfo res = new DirectoryInfo(str);
            if (!res.Exists)
                throw new Exception("Directory '" + res.FullName + "' does not exist");

            return res;
        }



        public object ToStringList(object obj)
        {
            if (obj == null)
                return null;

            STRING str = obj.ToString();


            // A single space stands for a null list, while an empty string yields an empty list.
            if (str == " ")
                return null;

            List<STRING> res = new List<STRING>();
            if (str == "")
                return res;

            // decoding the string list if given as simple option given in a command line parameter
            // first the '\ ' and then the '\\' are decoded
            str = str.Replace(@"\\", "\u00B2");
            // Escaped backslashes are replaced before escaped spaces so that an element ending in
            // a backslash, encoded as "x\\ y", splits into "x\" and "y" instead of the second
            // backslash being read as escaping the space.
            str = str.Replace(@"\ ", "\u00B5");

            // Only unescaped spaces remain, so they act as separators; for example "a\ b c\\d"
            // becomes "a b" and "c\d".
            STRING[] parts = str.Split(' ');
            foreach (STRING part in parts) {
                STRING val = part.Replace("\u00B5", " ");
                val = val.Replace("\u00B2", @"\");

                res.Add(val);
            }

            return res;
        }


        /// <summary>
        /// Inverse of ToStringList: backslashes are doubled first, then spaces escaped, so ["a b",
        /// "c\d"] becomes "a\ b c\\d"; anything not enumerable gives null.
        /// </summary>
        public static object ToStringListRepresentation(object l)
        {
            IEnumerable enumerable = l as IEnumerable;
            if (enumerable == null)
                return null;
            StringBuilder builder = new StringBuilder();
            BOOL first = true;
            foreach (object obj in enumerable)
            {
               if (first)
                   first = false;
               else
                   builder.Append(" ");

               STRING val = obj.ToString().Replace(@"\", @"\\");
                val = val.Replace(" ", @"\ ");
               builder.Append(val);
            }
            return builder.ToString();
        }



        public object ToIntList(object obj)
        {
            if (obj == null)
                return null;

            STRING str = obj.ToString();



            if (str == " ")
                return null;

            // An empty string splits into one empty part, which Int32.Parse rejects with an
            // exception.
            STRING[] parts = str.Split(' ');
            List<INT> res = new List<INT>();
            foreach (STRING part in parts) {
                res.Add(Int32.Parse(part));
            }

            return res;
        }

         public object ToFloatList(object obj)
        {

            if (obj == null)
                return null;
            STRING str = obj.ToString();



            if (str == " ")
                return null;

            // As in ToIntList, values are separated by single spaces and each part must parse, or
            // the whole call throws.
            STRING[] parts = str.Split(' ');

            List<FLOAT> res = new List<FLOAT>();
            foreach (STRING part in parts){
                res.Add(Single.Parse(part));
            }

            return res;
        }
        #endregion
        /// <summary>
        /// Printed as the first line of CommandHelp, before the parameter list.
        /// </summary>
        public String CommandDescription;

        /// <summary>
        /// Which fields are set decides the kind: HasAutomaticValue for simple options, Creator
        /// alone for optional ones, and Creator plus CumulativeCreateListFunctor for cumulative
        /// ones.
        /// </summary>
        private class ArgumentDescription
        {
            public BOOL HasAutomaticValue;
            public object AutomaticValue;
            public Functor<object, IList> CumulativeCreateListFunctor;
            public Functor<STRING, object> Creator;
            public STRING Description;

            public ArgumentDescription()
            {
            }


        }


        /// <summary>
        /// Keyed by option name without the leading - or /; registering a name again replaces its
        /// earlier description.
        /// </summary>
        ExtendedDictionary<STRING, ArgumentDescription> m_ArgDescs;

        public Functor<ISteerer, object, string> ObjectToStringFunctor
        {
            get { return m_ObjectToStringFunctor; }
            set { m_ObjectToStringFunctor = value; }
        }

        /// <summary>
        /// Null gives an empty string unless a custom functor is set, which then sees null too.
        /// </summary>
        public string ObjectToString(ISteerer steerer, object obj)
        {
            Functor<ISteerer, object, string> f2s = ObjectToStringFunctor;
            if (f2s != null)
                return f2s(steerer, obj);
            else if (obj == null)
                return "";
            else
                return obj.ToString();
        }


        public CmdLineArgsInterpreter()             
        {
            m_ArgDescs = new ExtendedDictionary<string, ArgumentDescription>();
        }

        public void AddSimpleOptionalArgument(STRING name, object automaticValue, string desc)
        {
            ArgumentDescription ad = new ArgumentDescription();
            ad.HasAutomaticValue = true;
            ad.AutomaticValue = automaticValue;
            ad.Description = desc;

            m_ArgDescs[name] = ad;
        }

        public void AddOptionalArgument(STRING name, Functor<STRING, object> creator, STRING desc)
        {
            if (creator == null)
                creator = delegate(string v) { return v; };

            ArgumentDescription ad = new ArgumentDescription();
            ad.Creator = creator;
            ad.Description = desc;

            m_ArgDescs[name] = ad;
        }

        public void AddCumulativeArgument(STRING name, Functor<STRING, object> creator, STRING desc)
        {
            if (creator == null)
                creator = delegate(string v) { return v; };

            ArgumentDescription ad = new ArgumentDescription();

            // Seeds the option's list from the base steerer's value: an existing IList is reused
            // and appended to as that same object, anything else starts a new empty list.
            ad.CumulativeCreateListFunctor = delegate(object obj)
            {
                IList l = obj as IList;
                if (l != null)
                    return l;
                else
                    return new List<object>();
            };

            ad.Creator = creator;
            ad.Description = desc;

            m_ArgDescs[name] = ad;
        }

        public static ISteerer Parse(ISteerer steerer, STRING fileName)
        {
            FileInfo fI = new FileInfo(fileName);
            return Parse(steerer, fI);
        }
        public static ISteerer Parse(ISteerer steerer, FileInfo fI)
        {
            // A missing file leaves the steerer unchanged instead of throwing.
            if (!fI.Exists)
                return steerer;
            Stream stream = fI.OpenRead();
            ISteerer st = Parse(steerer, stream);
            stream.Close();
            return st;
        }
        public static ISteerer Parse(ISteerer steerer, Stream stream)
        {
            SimpleInterpreter.SimpleInterpreter interpreter = new SimpleInterpreter.SimpleInterpreter();
            ISteerer contextSteerer = interpreter.Interpret(stream) as ISteerer;
            
            // If the stream does not interpret to a steerer, the given steerer is returned as it
            // is, possibly null.
            if (contextSteerer == null)
                contextSteerer = steerer;
            else if (steerer != null)
                contextSteerer = ISteererServicePoint.CombineSteerers(steerer, contextSteerer, steerer);

            return contextSteerer;
        }

        public static ISteerer ParseCmdLineFile(ISteerer steerer, STRING name)
        {
            FileInfo program = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            // The name is a search pattern in the executable's directory; only exactly one match
            // is parsed, and zero or several matches leave the steerer unchanged.
            FileInfo[] fileInfos = program.Directory.GetFiles(name);
            if (fileInfos.Length == 1)
                steerer = (ISteerer)Parse(steerer, fileInfos[0]);

            return steerer;
        }


        // Parses a sequence of strings (presumably taken as arguments from the command line).
        // ArgumentDescriptions should have been added by AddSimpleOptionalArgument(), AddOptionalArgument()
        // or AddCumulativeArgument() before the call of Parse().
        // Every argument starts with - or / followed by the option name. Simple optional arguments
        // take their automatic value, all other options take the following string converted by their creator.
        // Cumulative options collect all their values in a list.
        // The result is a new steerer answering the parsed options and delegating all other queries to steerer.
        // The exceptions are:
        // * arguments which don't start with - or /
        // * arguments which aren't added by AddSimpleOptionalArgument, AddOptionalArgument or AddCumulativeArgument
        // * options which require a value but are the last argument
        public ISteerer Parse(ISteerer steerer, IEnumerable<STRING> eN)
        {
            ExtendedDictionary<string, object> eD = new ExtendedDictionary<string, object>();
            // setting up the lists of the cumulative arguments

            foreach (STRING s in m_ArgDescs.Keys)
            {
                // Cumulative lists are prepared before any argument is read, so the returned
                // steerer answers them even when the option never appears; this queries steerer,
                // so it must not be null when cumulative options exist.
                ArgumentDescription ad = m_ArgDescs[s];
                if (ad.CumulativeCreateListFunctor != null)
                    eD[s] = ad.CumulativeCreateListFunctor(steerer.Query(s));                
            }



            IEnumerator<STRING> eIt = eN.GetEnumerator();
            while (eIt.MoveNext())
            {
                STRING val = eIt.Current;

                if (val[0] != '-' && val[0] != '/')
                    throw new Exception(val + " should start with - or /");

                // Example: with -v simple, -n optional via ToInt and -f cumulative, "-v -n 3 -f a
                // -f b" stores v as its automatic value, n as 3 and appends "a" and "b" to f's
                // list.
                STRING name = val.Substring(1);
                ArgumentDescription ad = m_ArgDescs[name];

                if (ad == null)
                    throw new Exception(val + " is not supported");
                // Simple options consume no following argument.
                if (ad.HasAutomaticValue) {
                    eD[name] = ad.AutomaticValue;
                    continue;
                }

                if (!eIt.MoveNext())
                    throw new Exception("Option " + val + " requires a value");

                if (ad.CumulativeCreateListFunctor != null) {
                    ((IList)eD[name]).Add(ad.Creator(eIt.Current));
                    continue;
                }

                // A repeated non-cumulative option keeps only its last value.
                eD[name] = ad.Creator(eIt.Current);
       
            }

            
            return ISteererServicePoint.CreateFromComplexFunctors(steerer,
                delegate(ISteerer baseSteerer, STRING name, ICollection args)
                {
                    if (!eD.ContainsKey(name))
                        return null;
                    object result = eD.Apply(name);
                    // Each found value is wrapped in a one-element tuple as the query result.
                    Command command = Command.Create(result);
                    return command;
                    
                }
            );
            
        }

        public string CommandHelp(ISteerer values)
        {
            // A null CommandDescription concatenates as empty, so the help then starts with a bare
            // newline.
            string result = CommandDescription + "\n";
            
            // Help lists every simple option, regardless of its current value.
            string p = CommandParameters(values, "  ", true);
            if (p != null && p != "")
                result += p;


                return result;
        }

        public string CommandParameters(ISteerer values, string indent)
        {
            return CommandParameters(values, indent, false);
        }


        public string CommandParameters(ISteerer values, string indent, BOOL allSimpleOptionals) 
        {
            string result = "";
            foreach (STRING name in m_ArgDescs.Keys)
            {
                ArgumentDescription ad = m_ArgDescs[name];
                string unit = indent;
                // The branch depends on a non-null automatic value, so a simple option registered
                // with null is printed like a valued one.
                if (ad.AutomaticValue != null)
                {
                    // Without allSimpleOptionals, a simple option is skipped unless the steerer's
                    // value for it counts as equal to its automatic value under !=.
                    if (!allSimpleOptionals)
                        if (values.Query(name) != ad.AutomaticValue)
                            continue;

                    // Example: name "v" with description "verbose" and indent "  " gives "  -v
                    // verbose".
                    unit += "-" + name + "    " + m_ArgDescs[name].Description;
                }
                else
                    unit += "-" + name + " (" + ObjectToString(values, values.Query(name)) + ")   " + m_ArgDescs[name].Description;

                result += unit + "\n";
            }
            return result;


        }
    }
}
