/*
 * Provides interpreter commands for path and environment lookups, and for loading product
 * environment settings from XML scripts. It also keeps a process-wide table of generic
 * information. RegisterCommands binds each command factory to a translated name on a
 * SimpleInterpreter. ReadProductEnvironmentFiles builds such an interpreter with untranslated
 * names and runs each script file through it, and IncludeProductEnvironmentInformation lets a
 * script run further files in that same interpreter. The basic information commands write to and
 * read from ProductEnvironment, while the generic information command installs getter and setter
 * functors on ProductEnvironment that route through the two static dictionaries. Those
 * dictionaries are shared by all instances and interpreters, so values stored by one script stay
 * visible to later ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// This class adds some special General Commands to the SimpleInterpreter.
    /// </summary>
    [ComVisible(false)]
    public class MiscCommands : SimpleInterpreterCommandBase
    {
        /// <summary>
        /// Static table from information name to a functor that produces the value on demand. It is
        /// shared by every interpreter and read through the getter installed on ProductEnvironment.
        /// </summary>
        private static ExtendedDictionary<string, Functor<object>> s_ProductEnvironmentGenericInformationDict;
        // sideeffect functors register handlers for SetProductEnvironmentGenericInformation
        // the handlers are called with name of key and value to be set in the dictionary
        private static ExtendedDictionary<string, VoidFunctor<string, Functor<object>>> s_ProductEnvironmentGenericInformationSideeffectDict;

        /// <summary>
        /// This method registers an sideeffect method with the specified name.
        /// </summary>
        /// <param name="name">A string containing the name of generic information for which to register handler</param>
        /// <param name="f">The handler taking a string and a functor as argument. The string is the name of the generic information</param>
        public static void SetProductEnvironmentGenericInformationSideeffectFunctor(string name, VoidFunctor<string, Functor<object>> f)
        {
            // Indexer assignment replaces any handler already stored under the name, so each name
            // has at most one side-effect handler. The dictionary is created in the static
            // constructor, so it exists before this can run.
            s_ProductEnvironmentGenericInformationSideeffectDict[name] = f;
        }

        /// <summary>
        /// Creates both shared dictionaries once for the type; the null checks leave them untouched
        /// if they are already set.
        /// </summary>
        static MiscCommands()
        {
            if (s_ProductEnvironmentGenericInformationDict == null)
            {
                s_ProductEnvironmentGenericInformationDict = new ExtendedDictionary<string, Functor<object>>();
                // For a name with no explicit entry, this default builds a functor that reads
                // AppDomain.CurrentDomain.GetData for that name. Values stored with UseAppDomain,
                // or by other code through SetData, can therefore be read through the same table.
                // The lookup happens when the functor is invoked, not when it is created.
                s_ProductEnvironmentGenericInformationDict.SetDefaultFunction(
                    new Functor<string, Functor<object>>(
                        str =>
                        {
                            return new Functor<object>(
                                () =>
                                {
                                    return AppDomain.CurrentDomain.GetData(str);
                                });
                        }));
            }
            if (s_ProductEnvironmentGenericInformationSideeffectDict == null)
            {
                s_ProductEnvironmentGenericInformationSideeffectDict = new ExtendedDictionary<string, VoidFunctor<string, Functor<object>>>();
            }
        }

        /// <summary>
        /// Creates an instance of the Commands-Class.
        /// </summary>
        /// <param name="dynEnv">A handle to a dynamic environment.</param>
        /// <param name="sI">A SimpleInterpreter instance.</param>
        public MiscCommands(string dynEnv, SimpleInterpreter sI)
            : base(dynEnv, sI)
        {
            // Kept so the one-argument RegisterCommands can target the interpreter given here.
            justForRegistering = sI;
        }

        private readonly SimpleInterpreter justForRegistering;

        /// <summary>
        /// Registers the supported commands to the interpreter.
        /// </summary>
        /// <param name="translateName">delegate used for translate names of interpreter commands</param>
        public void RegisterCommands(Functor<string, string> translateName)
        {
            RegisterCommands(justForRegistering, translateName);
        }

        /// <summary>
        /// Registers the supported commands to the interpreter.
        /// </summary>
        /// <param name="sI">The interpreter to which to add the functors.</param>
        /// <param name="translateName">delegate used for translate names of interpreter commands</param>
        public void RegisterCommands(SimpleInterpreter sI, Functor<string, string> translateName)
        {
            // translateName maps each fixed English command name to the name a script must use;
            // ReadProductEnvironmentFiles passes an identity mapping. Ten commands are added. The
            // EnvironmentVariable and SetProductEnvironmentGenericInformation factories are
            // instance methods, which is why this method is not static.
            sI.AddInterpreterFunctor(translateName("ParentDirectory"), MiscCommands.GetParentDirectoryCommand());
            sI.AddInterpreterFunctor(translateName("CombinePath"), MiscCommands.GetCombinePathCommand());
            sI.AddInterpreterFunctor(translateName("SpecialFolder"), MiscCommands.GetSpecialFolderCommand());
            sI.AddInterpreterFunctor(translateName("EnvironmentVariable"), GetEnvironmentVariableCommand());
            sI.AddInterpreterFunctor(translateName("BaseDirectory"), MiscCommands.GetBaseDirectoryCommand());
            sI.AddInterpreterFunctor(translateName("ExecutingAssemblyDirectory"), MiscCommands.GetExecutingAssemblyDirectoryCommand());

            sI.AddInterpreterFunctor(translateName("SetProductEnvironmentBasicInformation"), MiscCommands.GetSetProductEnvironmentBasicInformationCommand());
            sI.AddInterpreterFunctor(translateName("SetProductEnvironmentGenericInformation"), GetSetProductEnvironmentGenericInformationCommand());
            sI.AddInterpreterFunctor(translateName("GetProductEnvironmentBasicInformation"), MiscCommands.GetGetProductEnvironmentBasicInformationCommand());
            sI.AddInterpreterFunctor(translateName("IncludeProductEnvironmentInformation"), MiscCommands.GetIncludeProductEnvironmentInformationCommand());
        }

        /// <summary>
        /// Registers the property commands with the specified interpreter.
        /// </summary>
        /// <param name="rf">A delegate to a register function.</param>
        /// <param name="si">An interpreter instance.</param>
        public static void RegisterPropertyCommands(VoidFunctor<string, DocumentedCommand> rf, SimpleInterpreter si)
        {
            // Only the basic-information getter is passed to the register function, under its
            // untranslated name.
            rf("GetProductEnvironmentBasicInformation", GetGetProductEnvironmentBasicInformationCommand());
        }

        /// <summary>
        /// Gets the get parent directory command.
        /// </summary>
        /// <returns>The get parent directory command.</returns>
        public static DocumentedCommand GetParentDirectoryCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets the parent directory (like System.IO.Path.GetDirectoryName).");
            // The Path role only documents the command; the functor below does not check roles and
            // treats every child as a candidate path.
            result.AddRole<string>("Path", "The path for getting the parent directory.", null);
            result.SetReturn<string>("The name of the parent directory", null);
            result.AddIndex(new string[] { "FileSystem" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    string path = null;

                    // Every child is interpreted and the last one that yields a string wins;
                    // non-string results are ignored. If no child yields a string, the command
                    // returns null.
                    foreach (XmlNode argNode in node.ChildNodes)
                    {
                        if (sI.Interpret(argNode) is string p)
                        {
                            path = p;
                        }
                    }
                    if (path == null)
                    {
                        return null;
                    }
                    // Trailing backslashes are trimmed first because GetDirectoryName treats a
                    // trailing separator as an empty last segment: "C:\a\b\" would give "C:\a\b",
                    // while the trimmed "C:\a\b" gives "C:\a". Only backslashes are trimmed, not
                    // forward slashes.
                    return Path.GetDirectoryName(path.TrimEnd('\\'));
                });
            return result;
        }

        /// <summary>
        /// Gets the get combine path command.
        /// </summary>
        /// <returns>The get combine path command.</returns>
        public static DocumentedCommand GetCombinePathCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Combines multiple strings to a path (like System.IO.Path.Combine).");
            // As with ParentDirectory, roles are not checked; every child that yields a string
            // becomes a part.
            result.AddMultiRole<string>("Path", "A partial part to be combined.", null);
            result.SetReturn<string>("A combined path.", null);
            result.AddIndex(new string[] { "FileSystem" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    var paths = new List<string>();

                    // String results are collected in child order, and any child that yields
                    // another type is dropped.
                    foreach (XmlNode argNode in node.ChildNodes)
                    {
                        if (sI.Interpret(argNode) is string p)
                        {
                            paths.Add(p);
                        }
                    }
                    // Path.Combine inserts separators between parts, so "C:\x", "y" and "z.txt"
                    // give "C:\x\y\z.txt". A rooted part discards everything before it. With no
                    // string parts the array is empty and the result is an empty string.
                    return Path.Combine(paths.ToArray());
                });
            return result;
        }

        /// <summary>
        /// Gets the get base directory command.
        /// </summary>
        /// <returns>The get base directory command.</returns>
        public static DocumentedCommand GetBaseDirectoryCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets the BaseDirectory of the assembly resolver.");
            result.SetReturn<string>("The base directory's path.", null);
            result.AddIndex(new string[] { "FileSystem" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // The node is ignored. The result is the same base directory that ProbeForFile
                    // uses to retry relative paths.
                    return AppDomain.CurrentDomain.BaseDirectory;
                });
            return result;
        }

        /// <summary>
        /// Gets the get executing assembly directory command.
        /// </summary>
        /// <returns>The get executing assembly directory command.</returns>
        public static DocumentedCommand GetExecutingAssemblyDirectoryCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets the directory of the executing assembly.");
            result.SetReturn<string>("The directory of the executing assembly.", null);
            // Unlike the other file-system commands, this one makes no AddIndex call, so it gets
            // no index entry.
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // CodeBase is a file URI. UriBuilder and UnescapeDataString turn it back into
                    // a local path, decoding escapes such as %20.
                    UriBuilder uri = new UriBuilder(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase));
                    return Uri.UnescapeDataString(uri.Path);
                });
            return result;
        }

        /// <summary>
        /// Gets the get special folder command.
        /// </summary>
        /// <returns>The get special folder command.</returns>
        public static DocumentedCommand GetSpecialFolderCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets a special folder path.");
            result.AddArgument<string>("Name", "The name of the special folder (see Environment.SpecialFolder).", null);
            result.SetReturn<string>("The special folder's path.", null);
            result.AddIndex(new string[] { "FileSystem" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // Name is read only as an attribute and must match an
                    // Environment.SpecialFolder member name exactly, for example
                    // "ApplicationData", because this TryParse overload is case-sensitive. A
                    // missing or unknown name returns null instead of throwing.
                    if (!Enum.TryParse<Environment.SpecialFolder>(sI.GetStringAttribute(node, "Name", null), out var f))
                    {
                        return null;
                    }
                    return Environment.GetFolderPath(f);
                });
            return result;
        }

        /// <summary>
        /// Gets the get environment variable command.
        /// </summary>
        /// <returns>The get environment variable command.</returns>
        public DocumentedCommand GetEnvironmentVariableCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets the value of an environment variable of the process (see Environment.GetEnvironmentVariable).");
            result.AddRole<string>("Name", "The name of the environment variable to read.", null);
            result.SetReturn<string>("The value of the environment variable.", null);
            result.AddIndex(new string[] { "Environment" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // The Name attribute gives the starting value. Any child with role Name then
                    // overrides it, and the last such child wins. Children with other roles are
                    // not interpreted at all.
                    var envVarName = sI.GetStringAttribute(node, "Name", null);
                    foreach (XmlNode argNode in node.ChildNodes)
                    {
                        if (sI.GetRoleAttribute(argNode) == "Name")
                        {
                            // The child is interpreted and converted through the interpreter, so
                            // the variable name can itself be computed by another command.
                            envVarName = sI.ConvertToString(sI.Interpret(argNode));
                        }
                    }
                    // A missing Name passes null, which makes
                    // Environment.GetEnvironmentVariable throw.
                    return Environment.GetEnvironmentVariable(envVarName);
                });
            return result;
        }

        /// <summary>
        /// Reads the ProductEnvironment files using some some standard pathes.
        /// </summary>
        public static void ReadProductEnvironmentFiles()
        {
            // The file name extension for a product environment file
            string productEnvironmentFilenameExtension = ".ProductEnvironment.xml";
            SimpleSteerer p = new SimpleSteerer();

            // The expected file sits in the application startup path and is named after the entry
            // assembly. For "Tool.exe" it is "Tool.ProductEnvironment.xml".
            // GetFileNameWithoutExtension strips only the last extension, so "My.Tool.exe" gives
            // "My.Tool.ProductEnvironment.xml".
            var entryAssemblyLocation = Assembly.GetEntryAssembly().Location;
            if (entryAssemblyLocation == null)
            {
                throw new System.ArgumentNullException("EntryAssemblyLocation could not be determined");
            }

            var productEnvironmentFilename = Path.Combine(
                                                Misc.FileHelper.ApplicationStartupPath(p),
                                                Path.GetFileNameWithoutExtension(entryAssemblyLocation) +
                                                productEnvironmentFilenameExtension);

            // Hands the single computed file name to the params overload.
            ReadProductEnvironmentFiles(productEnvironmentFilename);
        }

        /// <summary>
        /// Reads the ProductEnvironment files.
        /// </summary>
        /// <param name="files">An unspecified number of ProductEnvironment files.</param>
        public static void ReadProductEnvironmentFiles(params string[] files)
        {
            // Each call uses a fresh interpreter, so command registrations do not carry over
            // between calls. What the scripts write goes into ProductEnvironment and the static
            // dictionaries, and that does persist.
            var si = new SimpleInterpreter();
            var c = new MiscCommands("MiscCommands", si);
            // Identity translation means scripts read here must use the English command names.
            c.RegisterCommands(si, name => name);
            foreach (string file in files)
            {
                // ProbeForFile returns a FileInfo for every input. A missing file comes back with
                // Exists false, so both the check and the guard below can read Exists directly.
                FileInfo fileInfo = ProbeForFile(file);
                // The failure is reported with the path as originally given. Whatever Verify does
                // with it, the if below still skips interpreting a missing file.
                Assertion.Verify("Foundation.MiscCommands", fileInfo.Exists, string.Format("ReadProductEnvironmentFiles: File '{0}' does not exist.", file));

                if (fileInfo.Exists)
                {
                    // Files run in argument order in the same interpreter, so a later file sees
                    // ProductEnvironment values set by an earlier one. The returned value is not
                    // used.
                    var result = si.Interpret(fileInfo.FullName);
                }
            }
        }

        /// <summary>
        /// Gets the get set product environment basic information command.
        /// </summary>
        /// <returns>The get set product environment basic information command.</returns>
        public static DocumentedCommand GetSetProductEnvironmentBasicInformationCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Initializes the basic ProductEnvironment information.");
            result.AddPositionalArgument<object>("Sequence of key/value items. Key should be one of 'ProductName', 'ProductVersion', 'InstallationGuid', 'ProductDirectory', 'ProductRootDirectory', 'InstallationSetDirectory'.", null);
            result.AddIndex(new string[] { "ProductEnvironment" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // Holds the action chosen for the last key read. Null means the next child is
                    // taken as a key.
                    Action<string>? setter = null;

                    foreach (XmlNode argNode in node.ChildNodes)
                    {
                        // Each child is interpreted and cast to string, so a child yielding
                        // another type arrives as null, both as key and as value.
                        string? val = sI.Interpret(argNode) as string;

                        if (setter == null)
                        {
                            // Children alternate key then value. Tracing "ProductName", "Foo",
                            // "Bogus", "x", "ProductVersion", "1.0" sets the name to Foo, skips x,
                            // then sets the version to 1.0.
                            switch (val)
                            {
                                case "ProductName":
                                    setter = name =>
                                        {
                                            ProductEnvironment.Setter.SetProductName(name);
                                        };
                                    break;
                                case "ProductVersion":
                                    setter = version =>
                                        {
                                            ProductEnvironment.Setter.SetProductVersion(version);
                                        };
                                    break;
                                case "InstallationGuid":
                                    setter = guid =>
                                        {
                                            // The value must be text the Guid constructor accepts;
                                            // any other text or null makes it throw, ending the
                                            // command.
                                            ProductEnvironment.Setter.SetInstallationGuid(new Guid(guid));
                                        };
                                    break;
                                case "ProductDirectory":
                                    setter = dir =>
                                        {
                                            // DirectoryInfo only wraps the path, so the directory
                                            // does not have to exist at this point.
                                            ProductEnvironment.Setter.SetProductDirectory(new DirectoryInfo(dir));
                                        };
                                    break;
                                case "ProductRootDirectory":
                                    setter = dir =>
                                        {
                                            ProductEnvironment.Setter.SetProductRootDirectory(new DirectoryInfo(dir));
                                        };
                                    break;
                                case "InstallationSetDirectory":
                                    setter = dir =>
                                        {
                                            ProductEnvironment.Setter.SetInstallationSetDirectory(new DirectoryInfo(dir));
                                        };
                                    break;
                                default:
                                    // Unknown keys, a null key among them, get a no-op setter.
                                    // Their value child is still consumed, which keeps all later
                                    // pairs aligned.
                                    setter = v => { return; };
                                    break;
                            }
                            // The key child is consumed here; its value comes from the next child.
                            continue;
                        }
                        setter?.Invoke(val);
                        // Resetting makes the following child a key again. A key left without a
                        // value at the end is dropped without effect.
                        setter = null;
                    }
                    // The command yields null; its only effects are the ProductEnvironment.Setter
                    // calls.
                    return null;
                });
            return result;
        }

        /// <summary>
        /// Gets the get get product environment basic information command.
        /// </summary>
        /// <returns>The get get product environment basic information command.</returns>
        public static DocumentedCommand GetGetProductEnvironmentBasicInformationCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Gets basic information from ProductEnvironment.");
            result.AddArgument<string>("Name", "The name of the information to get. Must be one of 'ProductName', 'InstallationGuid', 'ProductDirectory', 'ProductRootDirectory', 'InstallationSetDirectory', 'GenericInformation'.", null);
            result.AddAttribute<string>("InfoName", "This is only relevant if name == 'GenericInformation'. It then specifies the name of the generic information to get.", null);
            result.SetReturn<object>("The specified value retrieved from ProductEnvironment.", null);
            result.AddIndex(new string[] { "ProductEnvironment" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // Name is read only from the attribute; child nodes are not consulted.
                    var name = sI.GetStringAttribute(node, "Name", null);
                    // ProductVersion has no case here, so it gives null like any unknown or
                    // missing name. Directory cases return FullName strings. GenericInformation
                    // forwards the InfoName attribute to ProductEnvironment.GetGenericInformation.
                    return name switch
                    {
                        "ProductName" => ProductEnvironment.ProductName,
                        "InstallationGuid" => ProductEnvironment.InstallationGuid,
                        "ProductDirectory" => ProductEnvironment.GetProductDirectory().FullName,
                        "ProductRootDirectory" => ProductEnvironment.GetProductRootDirectory().FullName,
                        "InstallationSetDirectory" => ProductEnvironment.GetInstallationSetDirectory().FullName,
                        "GenericInformation" => ProductEnvironment.GetGenericInformation(sI.GetStringAttribute(node, "InfoName", null)),
                        _ => null,
                    };
                });
            return result;
        }

        /// <summary>
        /// Gets the get set product environment generic information command.
        /// </summary>
        /// <returns>The get set product environment generic information command.</returns>
        public DocumentedCommand GetSetProductEnvironmentGenericInformationCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Set ProductEnvironment.GenericInformationFunctor");
            result.AddArgument<bool>("UseAppDomain", "Use AppDomain.CurrentDomain.SetData() to set the data", null);
            result.AddPositionalArgument<object>("Sequence of key and value items", null);
            result.SetReturn<IFunction<string, object>>("IFunction instance used to implement ProductEnvironment.GenericInformationFunctor", null);
            result.AddIndex(new string[] { "ProductEnvironment", "GenericInformation" });
            result.SetFullCommandFunctor((sI, node) =>
            {
                // The attribute sets the starting target. A UseAppDomain child can change it for
                // the pairs that follow it.
                var useAppDomainArg = sI.GetBoolAttribute(node, "UseAppDomain");
                // isKey flips on each child whose role is not UseAppDomain, so those children are
                // read as key, value, key, value.
                bool isKey = true;
                string keyArg = null;

                // We usually set information to the ProductEnvironment.
                // But for performance reasons we can set information to the AppDomain as well.
                // When getting the corresponding information the ProductEnvironment always checks
                // AppDomains.
                Action<string, XmlNode> argumentFunc = (pName, pNode) =>
                                                        {
                                                            // The default target stores a functor, not a value.
                                                            // sI interprets pNode again on every read, so the
                                                            // value is recomputed each time, and the interpreter
                                                            // must still be usable whenever ProductEnvironment
                                                            // asks for it.
                                                            s_ProductEnvironmentGenericInformationDict.Set(
                                                                pName,
                                                                new Functor<object>(
                                                                    () =>
                                                                    {
                                                                        return sI.Interpret(pNode);
                                                                    }));
                                                        };
                // The UseAppDomain attribute sets the starting target.
                if (useAppDomainArg)
                {
                    // The AppDomain target interprets the value node once, immediately, and stores
                    // the result. Reads then reach it through the dictionary's default function.
                    argumentFunc = (pName, pNode) =>
                        {
                            AppDomain.CurrentDomain.SetData(pName, sI.Interpret(pNode));
                        };
                }
                foreach (XmlNode argNode in node.ChildNodes)
                {
                    // A UseAppDomain child switches the target partway through and does not count
                    // as a key or a value, so pairing is unaffected. For children k1, v1,
                    // UseAppDomain=true, k2, v2, k1 goes into the dictionary and k2 into AppDomain
                    // data.
                    if (sI.GetRoleAttribute(argNode) == "UseAppDomain")
                    {
                        object useAppDomainArgValue = sI.Interpret(argNode);
                        // This ConvertToBool takes the node and is inherited from the base class,
                        // unlike the sI.ConvertToBool used by the include command.
                        if (ConvertToBool(argNode, useAppDomainArgValue))
                        {
                            argumentFunc = (pName, pNode) =>
                                {
                                    AppDomain.CurrentDomain.SetData(pName, sI.Interpret(pNode));
                                };
                        }
                        else
                        {
                            // A false value restores the default deferred storage in the shared
                            // dictionary.
                            argumentFunc = (pName, pNode) =>
                                {
                                    s_ProductEnvironmentGenericInformationDict.Set(
                                        pName,
                                        new Functor<object>(() =>
                                        {
                                            return sI.Interpret(pNode);
                                        }));
                                };
                        }
                    }
                    else
                    {
                        if (isKey == true)
                        {
                            object keyValue = sI.Interpret(argNode);
                            // The key is interpreted once, converted to string, and kept in keyArg
                            // until its value child arrives.
                            keyArg = ConvertToString(sI, argNode, keyValue);
                            isKey = false;
                        }
                        else
                        {
                            // The value node itself is passed, not its result. The current target
                            // decides whether it is interpreted now or on every read.
                            argumentFunc(keyArg, argNode);
                            isKey = true;
                        }
                    }
                }

                // Reinstalled on every run of the command. A name is resolved through Apply, and
                // the functor found there is invoked at read time. For names without an entry, the
                // default function from the static constructor supplies the AppDomain lookup.
                ProductEnvironment.Setter.SetGenericInformationFunctor(
                    name => s_ProductEnvironmentGenericInformationDict.Apply(name).Invoke()
                );

                // The setter stores v first and then calls the side-effect handler registered for
                // the name, if the lookup yields one. Because of that order, a handler that reads
                // the information already sees the new value.
                ProductEnvironment.Setter.SetSetGenericInformationFunctor(
                    (name, v) =>
                    {
                        s_ProductEnvironmentGenericInformationDict[name] = v;
                        var sideeffect = s_ProductEnvironmentGenericInformationSideeffectDict[name];
                        sideeffect?.Invoke(name, v);
                    });

                // Returns the shared static dictionary, which also holds entries from every
                // earlier run and interpreter.
                return s_ProductEnvironmentGenericInformationDict;
            });
            return result;
        }

        /// <summary>
        /// Gets the get include product environment information command.
        /// </summary>
        /// <returns>The get include product environment information command.</returns>
        public static DocumentedCommand GetIncludeProductEnvironmentInformationCommand()
        {
            DocumentedCommand result = new DocumentedCommand("Initializes the interpretation of additional ProductEnvironment configuration files.");
            result.AddMultiRole<string>("FileName", "The name of the file to be included.", null);
            result.AddArgument<bool>("IgnoreNoneExistentFiles", "Just ignore include files that do not exist", null);
            result.AddIndex(new string[] { "ProductEnvironment" });
            result.SetFullCommandFunctor(
                (sI, node) =>
                {
                    // The attribute gives the starting value. A child with role
                    // IgnoreNoneExistentFiles overrides it.
                    bool ignoreNoneExistentFilesArg = sI.GetBoolAttribute(node, "IgnoreNoneExistentFiles");
                    List<string> listOfArgs = new List<string>();

                    foreach (XmlNode argNode in node.ChildNodes)
                    {
                        // Every child is interpreted, the flag child included, before its role is
                        // checked.
                        var argValue = sI.Interpret(argNode);
                        if (sI.GetRoleAttribute(argNode) == "IgnoreNoneExistentFiles")
                        {
                            ignoreNoneExistentFilesArg = sI.ConvertToBool(argValue);
                        }
                        else
                        {
                            // Any other child is taken as a file name. Results that convert to
                            // null are dropped.
                            string actualArg = sI.ConvertToString(argValue);
                            if (actualArg != null)
                            {
                                listOfArgs.Add(actualArg);
                            }
                        }
                    }

                    // Files are handled only after all children are read, so a flag child placed
                    // after the file names still applies to all of them. Files run in the order
                    // listed.
                    foreach (string arg in listOfArgs)
                    {
                        FileInfo f = ProbeForFile(arg);

                        if (f != null && f.Exists)
                        {
                            // The included file runs in the same interpreter, so it can use the
                            // same commands, further includes among them, and sees values set
                            // earlier.
                            sI.Interpret(f.FullName);
                        }
                        else if (!ignoreNoneExistentFilesArg)
                        {
                            // Reached only for a missing file when ignoring is off. The message
                            // shows the FileInfo, whose text is the path as given.
                            Assertion.Verify("Foundation.MiscCommands", f.Exists, string.Format("IncludeProductEnvironmentInformation: File '{0}' does not exist.", f));
                        }
                    }

                    // The command yields null; its effect is running the included files.
                    return null;
                });
            return result;
        }

        /// <summary>An operation based on probing of the specified file.</summary>
        ///
        /// <param name="file">file to probe for.</param>
        ///
        /// <returns>The found file, or a FileInfo for the given path if it was not found.</returns>
        private static FileInfo ProbeForFile(string file)
        {
            // First tries the path exactly as given; a relative path is resolved here against the
            // current working directory.
            if (File.Exists(file))
            {
                return new FileInfo(file);
            }
            else if (!Path.IsPathRooted(file))
            {
                // A relative path not found there is retried under the application base directory,
                // so "Extra.xml" with base "C:\app\" becomes "C:\app\Extra.xml". Rooted paths get
                // no second try.
                string newPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

                if (File.Exists(newPath))
                {
                    return new FileInfo(newPath);
                }
            }

            // The fallback keeps the path as given. Callers therefore see Exists false and can
            // report the name they passed in.
            return new FileInfo(file);
        }
    }
}
