/*
 * Reads product information XML files through a SimpleInterpreter and exposes what they contain to
 * ProductEnvironment through two functors that the static constructor installs.
 * ReadProductInformationFiles registers one handler per element name. For each file it sets the
 * file's directory as the base for relative paths and then interprets the XML. The handlers append
 * value-producing functors to a static dictionary keyed by name. Rooted-path lookups are answered
 * from a separate list set by SetSolutionInformation. All state is static, so results from every
 * read accumulate for the lifetime of the process.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Provides a set of commands for using with the
    /// <see cref="SimpleInterpreter"/> to read Prod File.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ProductInformationCommands : SimpleInterpreterCommandBase
    {
        /// <summary>
        /// Maps an information name to the functors that produce its values; handlers append to it
        /// while files are read, and CollectInfos invokes the functors on lookup.
        /// </summary>
        private static ExtendedDictionary<string, List<Functor<Object>>> s_ProductEnvironmentSolutionInformationsDict;
        /// <summary>
        /// Pairs of a base location and its information string, searched only for rooted-path
        /// lookups; SetSolutionInformation replaces the whole list.
        /// </summary>
        private static List<Tuple<Uri, String>> solutionInfos;
        /// <summary>
        /// Directory of the file currently being interpreted; relative paths in PythonScript and
        /// GenericAttribut elements are combined with it.
        /// </summary>
        private static String currentPathInSolution;
        /// <summary>
        /// Version set by the two-argument ReadProductInformationFiles; it stays set for later
        /// reads and overrides ProductEnvironment.ProductVersion in Version matching.
        /// </summary>
        private static String productVersion;

        #region Constructors

        static ProductInformationCommands()
        {
            if (s_ProductEnvironmentSolutionInformationsDict == null)
            {
                solutionInfos = new List<Tuple<Uri, String>>();
                s_ProductEnvironmentSolutionInformationsDict = new ExtendedDictionary<string, List<Functor<Object>>>();
                ProductEnvironment.Setter.SetSolutionInformationFunctor(
                   (String name) =>
                   {
                       bool isRootedPath = false;
                       // Path.IsPathRooted can throw on a name with invalid path characters; the
                       // catch leaves isRootedPath false, so such a name is looked up as a plain key
                       // instead.
                       try
                       {
                           if (Path.IsPathRooted(name))
                           {
                               isRootedPath = true;
                               // A rooted name ending in a separator has an empty file name, so
                               // "." is appended: for example, C:\sol\ becomes C:\sol\. before the
                               // Uri is built.
                               if (String.IsNullOrEmpty(Path.GetFileName(name)))
                               {
                                   name = Path.Combine(name, ".");
                               }
                           }
                       }
                       catch
                       {
                           // do nothing;
                       }

                       if (isRootedPath)
                       {
                           Uri namePath = new Uri(name);
                           return solutionInfos.Where(t => t.Item1.IsBaseOf(namePath)).OrderByDescending(t => t.Item1.Segments.Length).Select(t => t.Item2).ToList();
                       }
                       // Names that are not rooted paths go to the dictionary; an unknown name
                       // yields an empty list.
                       return CollectInfos(name).ToList();
                   }

               );
                ProductEnvironment.Setter.SetSetSolutionInformationFunctor(
                   (String name, List<Functor<Object>> v) => s_ProductEnvironmentSolutionInformationsDict[name] = v
               );
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="ProductInformationCommands"/> class.
        /// </summary>
        /// <param name="dynEnv">The dynamic environment for this instance.</param>
        /// <param name="sI">The interpreter for this instance.</param>
        public ProductInformationCommands(string dynEnv, SimpleInterpreter sI)
            : base(dynEnv, sI)
        {

        }

        #endregion

        #region Commands


        private static Functor<SimpleInterpreter, XmlNode, Object> GetSingleProductInformationCommand()
        {
            return (sI, node) =>
            {
                // Only an element whose UniqueName attribute has this fixed value is considered;
                // any other value makes the whole element return null.
                bool isConfigDesc = node.Attributes != null && node.Attributes["UniqueName"].Value.Equals("ConfigurationDesk");
                if (!isConfigDesc)
                {
                    return null;
                }
                XmlNodeList list = node.SelectNodes("Versions");
                isConfigDesc = false;
                if (list != null)
                {
                    foreach (XmlNode n in list)
                    {
                        // Because of the short-circuit, once one Versions child matches, the
                        // remaining ones are not interpreted.
                        isConfigDesc = isConfigDesc || sI.Interpret(n).Equals(true);
                    }
                }
                if (!isConfigDesc)
                {
                    return null;
                }
                // The element's content is interpreted only when the UniqueName check and at least
                // one Versions check both pass.
                return SimpleInterpreter.InterpretSequence(sI, node);
            };
        }

        private static Functor<SimpleInterpreter, XmlNode, Object> GetVersionsCommand()
        {
            return (sI, node) =>
            {
                bool res = false;
                foreach (XmlNode n in node.ChildNodes)
                {
                    // Returns true if any child Version matches; children after the first match
                    // are not interpreted because of the short-circuit.
                    res = res || sI.Interpret(n).Equals(true);
                }
                return res;
            };
        }

        private static Functor<SimpleInterpreter, XmlNode, Object> GetVersionCommand()
        {
            return (sI, node) =>
            {
                string foundVersion = productVersion ?? ProductEnvironment.ProductVersion;
                if (foundVersion == null)
                {
                    return false;
                }
                // For a product version of 7.3b.2, the parts are "7", "3b" and "2". Major must
                // equal "7", minor is compared with its leading digits "3", and maintenance is
                // compared with "2" exactly.
                string[] versions = foundVersion.Split('.');
                if (versions.Count() < 2)
                {
                    return false;
                }
                if (node.Attributes == null)
                {
                    return false;
                }
                bool isVersion = node.Attributes["MajorVersion"].Value.Equals(versions.ElementAt(0));
                isVersion = isVersion && node.Attributes["MinorVersion"].Value.Equals(versions.ElementAt(1).TakeWhile(Char.IsDigit).Aggregate("", (s, c) => s + c));
                // MaintenanceVersion is optional on the element, and it is also skipped when the
                // product version has only two parts, such as 24.1.
                if (versions.Count() > 2 && node.Attributes["MaintenanceVersion"] != null)
                {
                    isVersion = isVersion && node.Attributes["MaintenanceVersion"].Value.Equals(versions.ElementAt(2));
                }

                return isVersion;
            };
        }

        private static Functor<SimpleInterpreter, XmlNode, Object> GetPythonScriptCommand()
        {
            return (sI, node) =>
            {
                if (node.Attributes["Enabled"] != null)
                {
                    string value = node.Attributes["Enabled"].Value;
                    // Only the exact strings "0" and "false" disable a script; any other value, or
                    // no Enabled attribute, keeps it.
                    if (value == "0" || value == "false")
                    {
                        return null;
                    }
                }
                string absScriptPath = Path.Combine(currentPathInSolution, node.Attributes["RelativePath"].Value);
                // A null from the indexer is treated as meaning there is no list yet for this key.
                if (s_ProductEnvironmentSolutionInformationsDict["PythonScripts"] == null)
                {
                    s_ProductEnvironmentSolutionInformationsDict["PythonScripts"] = new List<Functor<Object>>();
                }

                IEnumerable<string> argList = new EmptyEnumerable<string>();
                XmlNodeList argsNodes = node.SelectNodes("Arguments");
                if (argsNodes != null)
                {
                    foreach (XmlNode n in argsNodes)
                    {
                        List<string> args = sI.Interpret(n) as List<string>;
                        if (args != null)
                        {
                            // Arguments from several Arguments children are chained in document
                            // order.
                            argList = argList.Concat(args);
                        }
                    }
                }
                // Each enabled script adds one functor yielding its absolute path and arguments;
                // the element itself returns null.
                s_ProductEnvironmentSolutionInformationsDict["PythonScripts"].Add(() => new Tuple<String, IEnumerable<string>>(absScriptPath, argList));
                return null;
            };
        }

        private static Functor<SimpleInterpreter, XmlNode, Object> GetArgumentsCommand()
        {
            return (sI, node) =>
            {
                List<string> argList = new List<string>();
                foreach (XmlNode n in node.ChildNodes)
                {
                    // Each child's interpreted result is turned into a string; an Argument child
                    // gives its inner text.
                    argList.Add(sI.Interpret(n).ToString());
                }
                return argList;
            };
        }

        private static Functor<SimpleInterpreter, XmlNode, Object> GetGenericAttributCommand()
        {
            return (sI, node) =>
            {
                string name = node.Attributes["Name"].Value;
                string value = node.Attributes["Value"].Value;
                // A name such as RelativePathToData is stored as PathToData, and its value is
                // resolved against the current file's directory.
                if (name.StartsWith("RelativePathTo", StringComparison.Ordinal))
                {
                    value = Path.Combine(currentPathInSolution, value);
                    name = name.Remove(0, "Relative".Length);
                }

                if (s_ProductEnvironmentSolutionInformationsDict[name] == null)
                {
                    s_ProductEnvironmentSolutionInformationsDict[name] = new List<Functor<Object>>();
                }
                // Repeated names append further values rather than replacing earlier ones.
                s_ProductEnvironmentSolutionInformationsDict[name].Add(() => value);
                return s_ProductEnvironmentSolutionInformationsDict;
            };
        }




        #endregion

        void RegisterCommands(SimpleInterpreter sI, Functor<string, string> translateName)
        {
            // Container elements use InterpretSequence, while leaf elements get the dedicated
            // handlers below; translateName lets callers map each element name before it is
            // registered.
            sI.AddFullInterpreterFunctor(translateName("ProductInformation"), SimpleInterpreter.InterpretSequence);
            sI.AddFullInterpreterFunctor(translateName("SingleProductInformation"), GetSingleProductInformationCommand());
            sI.AddFullInterpreterFunctor(translateName("Versions"), GetVersionsCommand());
            sI.AddFullInterpreterFunctor(translateName("Version"), GetVersionCommand());
            sI.AddFullInterpreterFunctor(translateName("ExtensionScripts"), SimpleInterpreter.InterpretSequence);
            sI.AddFullInterpreterFunctor(translateName("PythonScript"), GetPythonScriptCommand());
            sI.AddFullInterpreterFunctor(translateName("Arguments"), GetArgumentsCommand());
            sI.AddFullInterpreterFunctor(translateName("Argument"), (sI1, node) => node.InnerText);
            sI.AddFullInterpreterFunctor(translateName("GenericAttributes"), SimpleInterpreter.InterpretSequence);
            sI.AddFullInterpreterFunctor(translateName("GenericAttribut"), GetGenericAttributCommand());

        }


        /// <summary>
        /// Reads product information files for the given product version.
        /// </summary>
        /// <param name="prodVersion">The product version to match.</param>
        /// <param name="files">The files.</param>
        public static void ReadProductInformationFiles(string prodVersion, params string[] files)
        {
            productVersion = prodVersion;
            ReadProductInformationFiles(files);
        }

        /// <summary>
        /// Reads product information files.
        /// </summary>
        /// <param name="files">The files.</param>
        public static void ReadProductInformationFiles(params string[] files)
        {
            SimpleInterpreter sI = new SimpleInterpreter();
            // Each call builds a new interpreter, but the collected results go into the static
            // dictionary and so add to those from earlier calls.
            ProductInformationCommands comm = new ProductInformationCommands("ProductInformationCommands", sI);
            comm.RegisterCommands(sI, (name) => name);
            foreach (string file in files)
            {
                var fi = ProbeForFile(file);
                // Files that cannot be found are skipped silently.
                if (fi.Exists)
                {
                    // Set before interpreting so that every relative path in this file resolves
                    // against its own directory.
                    currentPathInSolution = Path.GetDirectoryName(fi.FullName);
                    XmlReader reader = XmlReader.Create(fi.FullName);
                    sI.Interpret(reader);
                }
            }

        }

        public static void SetSolutionInformation(params Tuple<Uri, String>[] infos)
        {
            // Replaces all previous entries; passing null just clears the list.
            solutionInfos.Clear();
            if (infos != null)
            {
                solutionInfos.AddRange(infos);
            }
        }

        private static IEnumerable<object> CollectInfos(string name)
        {
            if (s_ProductEnvironmentSolutionInformationsDict.ContainsKey(name))
            {
                // Iteration is lazy, so the stored functors run only when the caller enumerates;
                // the lookup functor does this at once through ToList.
                foreach (var x in s_ProductEnvironmentSolutionInformationsDict.Apply(name))
                {
                    yield return x();
                }
            }
        }

        private static FileInfo ProbeForFile(string file)
        {
            if (File.Exists(file))
            {
                return new FileInfo(file);
            }
            else
            {
                // A relative name that does not exist as given is tried against the application
                // base directory.
                if (!Path.IsPathRooted(file))
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                    if (File.Exists(path))
                    {
                        return new FileInfo(path);
                    }
                }
            }
            // Falls back to the name as given, so the caller sees Exists as false and skips the
            // file.
            return new FileInfo(file);
        }
    }
}
