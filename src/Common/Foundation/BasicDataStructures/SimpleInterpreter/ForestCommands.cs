/*
 * Registers commands on a SimpleInterpreter that build forest objects, mostly IForest<T>, from XML
 * command nodes. Each factory method creates a DocumentedCommand, fills in its help text,
 * arguments and return type, and attaches a functor. When that functor runs, it interprets every
 * child XmlNode, dispatches on the child's role to collect forests, properties, functors or flags,
 * and then builds the forest. Most factories also read a RefCount value, first from the node's
 * attribute and then overridden by a RefCount child, and call DecrementRefCounterNoFree on the
 * result when it is true. AddCommands registers the factories under converted names, and the two
 * filter commands share ExtractForestAndFilter and GetInheritProperty.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// This class offers methods for adding commands related to forest classes to a SimpleInterpreter
    /// </summary>
    [ComVisible(false)]
    public static class ForestCommands
    {
        /// <summary>
        /// Will be used as command name for a special command
        /// </summary>
        private const string ApplyTopnodes = "ApplyTopnodes"; 

        /// <summary>
        /// adds all forest related functor to given SimpleInterpreter
        /// </summary>
        /// <typeparam name="T">Type argument every forest is instanciated with</typeparam>
        /// <param name="sI">SimpleInterpreter to add commands</param>
        /// <param name="nameConverterFunctor">functor converting names of the commands</param>
        public static void AddCommands<T>(SimpleInterpreter sI, Functor<string, string> nameConverterFunctor)
        {
            // Each base name is passed through nameConverterFunctor before registration, so the
            // interpreter only knows the converted names. Each factory below is called once here
            // and returns a new DocumentedCommand bound to T. Calling this method again with
            // another T on the same interpreter registers a second set of commands; what happens
            // when converted names collide is up to AddInterpreterFunctor.
            sI.AddInterpreterFunctor(nameConverterFunctor("CombineForests"), GetCombineForestsInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateFilteredForest"), GetFilteredForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateFlattenedForest"), GetFlattenedForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateDelayedForest"), GetDelayedForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateTieredLevelledForest"), GetTieredLevelledForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateCacheForest"), GetCacheForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateDispatchForest"), GetDispatchForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateFileSystemForest"), GetFileSystemForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateFunctorBasedForest"), GetFunctorBasedForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateGenericObjectForest"), GetGenericForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateManipulateChildrenForest"), GetManipulateChildrenForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateManipulateElementsForest"), GetManipulateElementsForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateRestrictedForest"), GetRestrictedForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateObjectPropertiesForest"), GetObjectPropertiesForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateStoreTopNodesForest"), GetStoreTopNodesForestInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateSkipElementsForest"), GetSkipElementForestDocumentedCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateDecoratorForest"), GetCreateDecoratorForest<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateDebugForest"), GetCreateDebugForest<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateEmptyForest"), GetCreateEmptyForestDocumentedCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("CreateSelfChildIfNoChildrenForest"), GetCreateSelfChildIfNoChildrenForestDocumentedCommand<T>());
            sI.AddInterpreterFunctor(nameConverterFunctor("ApplyChildren"), GetApplyChildrenInterpreterFunction<T>());
            // This name goes through the converter like the others, but the builder inside
            // GetApplyTopNodesInterpreterFunction receives the raw constant. The registered name
            // and the builder's own name therefore differ whenever the converter changes the
            // string.
            sI.AddInterpreterFunctor(nameConverterFunctor(ApplyTopnodes), GetApplyTopNodesInterpreterFunction<T>());
        }

        /// <summary>
        /// adds all forest related functor to given SimpleInterpreter (those which require two types)
        /// </summary>
        /// <typeparam name="T">Type argument every forest is instanciated with</typeparam>
        /// <typeparam name="R">second type argument</typeparam>
        /// <param name="sI">SimpleInterpreter to add commands</param>
        /// <param name="nCF">functor converting names of the commands</param>
        public static void AddCommands<T, R>(SimpleInterpreter sI, Functor<string, string> nCF)
        {
            // Only the grouping command needs a second type argument R for its group values, so it
            // lives in this separate overload. A caller who wants it must call this overload in
            // addition to the single-type one.
            sI.AddInterpreterFunctor(nCF("CreateGroupChildrenForest"), GetGroupChildrenForestDocumentedCommand<T, R>());
        }

        /// <summary>
        /// returns an instance of DocumentedCommand. When interpreted, it creates a CombineForestsForest by interpreting
        /// all XMLNode childs. A child with role RefCount determines the reference counting setting instead.
        /// </summary>
        /// <typeparam name="T">type of elements in created IForest</typeparam>
        /// <returns>DocumentedCommand for creating CombineForestsForest</returns>
        public static DocumentedCommand GetCombineForestsInterpreterFunction<T>()
        {
            // The lines before SetFullCommandFunctor only describe the command. The behaviour
            // lives in the lambda, which runs each time the interpreter meets a node carrying this
            // command's registered name.
            DocumentedCommand command = new DocumentedCommand("Create IForest that combines multiple IForest");
            // typeof(T).ToString() puts the concrete element type into the help text; for T =
            // string the text reads "IForest<System.String>".
            command.LongDescription = "Convert all children into IForest<" + typeof(T).ToString() +
                "> and combine them using CombineForestsForest.";
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing combination of all children", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    // The RefCount attribute on the command node is only the starting value. A
                    // child with role RefCount, handled later in the loop, replaces it, and with
                    // several such children the last one in document order wins.
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    CombineForestsForest<T> fo = new CombineForestsForest<T>();
                    // Every child is interpreted before its role is checked, so even the RefCount
                    // child is evaluated through sI.Interpret. Children are processed in document
                    // order.
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        // Any child whose role is not RefCount, including a child with no role at
                        // all, is treated as a source of a forest.
                        if (sI.GetRoleAttribute(n) == "RefCount")
                        {
                            refCount = sI.ConvertToBool(obj);
                        }
                        else
                        {
                            IForest<T> f = sI.ConvertToIForest<T>(n, obj);
                            // A child that does not convert to IForest<T> is skipped without
                            // aborting. A node with no usable children therefore still yields an
                            // empty CombineForestsForest rather than null.
                            if (f!=null)
                            {
                                fo.AddForest(f);
                            }
                        }
                    }

                    // The reference counting call comes only after every forest has been added.
                    // The same flag-then-call pattern closes most factories in this class.
                    if (refCount)
                    {
                        fo.DecrementRefCounterNoFree();
                    }

                    return fo;
                }
            );

            return command;
        }

        /// <summary>
        /// returns an instance of DocumentedCommand. It interprets its childs to find an IForest<T> and an IProperty<T, bool>
        /// If such instances are found, an instance of FilteredForest is created.
        /// </summary>
        /// <typeparam name="T">type of elements in created IForest</typeparam>
        /// <returns>DocumentedCommand for creating FilteredForests</returns>
        public static DocumentedCommand GetFilteredForestInterpreterFunction<T>()
        {
            // The filtered and flattened commands declare identical roles and arguments and share
            // ExtractForestAndFilter. They differ only in the forest class they construct.
            DocumentedCommand command = new DocumentedCommand("Create IForest that filters elements from a given IForest");
            command.AddRole<IForest<T>>("Forest", "IForest to apply filter to");
            command.AddRole<IProperty<T, bool>>("FilterProperty", "IProperty used to determine if an element belongs to the filtered IForest");
            command.AddArgument<bool>("InheritProperty", "Use inheritance to determine the real value of FilterProperty");
            command.AddArgument<bool>("InheritTrue", "If InheritProperty this determines if true or false is propagated upwards");
            command.AddRole<IEqualityComparer<T>>("EqualityComparer", "EqualityComparer used for inheritance");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing sub forest of given forest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    IForest<T> baseForest;
                    IProperty<T, bool> prop;
                    bool refCount;
                    // ExtractForestAndFilter reads all children and the RefCount, InheritProperty
                    // and InheritTrue attributes. It may replace the filter with an inheritance
                    // wrapper before returning, and it sets refCount as well.
                    if (!ExtractForestAndFilter<T>(sI, node, out baseForest, out prop, out refCount))
                    {
                        // When extraction fails, the lambda returns baseForest as it stands. That
                        // is null if no forest child was found, or the unfiltered base forest when
                        // only the filter is missing.
                        return baseForest;
                    }

                    // prop here may already be the InheritProperty wrapper built by
                    // GetInheritProperty, not the property given in the XML.
                    FilteredForest<T> forest = new FilteredForest<T>(baseForest, prop);
                    if (refCount)
                    {
                        forest.DecrementRefCounterNoFree();
                    }

                    return forest;
                }
            );
            return command;
        }

        /// <summary>
        /// returns an instance of DocumentedCommand. It interprets its childs to find an IForest<T> and an IProperty<T, bool>
        /// If such instances are found, an instance of FlattenedForest is created.
        /// </summary>
        /// <typeparam name="T">type of elements in created IForest</typeparam>
        /// <returns>DocumentedCommand for creating FlattenedForests</returns>
        public static DocumentedCommand GetFlattenedForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that filters elements from a given IForest and flattens hierarchy if necessary");
            command.AddRole<IForest<T>>("Forest", "IForest to apply filter to");
            command.AddRole<IProperty<T, bool>>("FilterProperty", "IProperty used to determine if an element belongs to the filtered IForest");
            command.AddArgument<bool>("InheritProperty", "Use inheritance to determine the real value of FilterProperty");
            command.AddArgument<bool>("InheritTrue", "If InheritProperty this determines if true or false is propagated upwards");
            command.AddRole<IEqualityComparer<T>>("EqualityComparer", "EqualityComparer used for inheritance");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing flattened sub forest of given forest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                IForest<T> baseForest;
                IProperty<T, bool> prop;
                bool refCount;
                // Extraction, inheritance wrapping and the RefCount override work exactly as in
                // the filtered command above.
                if (!ExtractForestAndFilter<T>(sI, node, out baseForest, out prop, out refCount))
                {
                    // As in the filtered command, a missing filter returns the base forest
                    // unchanged, and a missing forest returns null.
                    return baseForest;
                }

                FlattenedForest<T> forest = new FlattenedForest<T>(baseForest, prop);
                if (refCount)
                {
                    forest.DecrementRefCounterNoFree();
                }

                return forest;
            }
            );
            return command;
        }


        /// <summary>
        /// returns an instance of DocumentedCommand. The created commands interprets all child nodes and searches for an IForest.
        /// If an IForest is found a new instance of DelayedForest is created.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating DelayedForests</returns>
        public static DocumentedCommand GetDelayedForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that behaves like given IForest with delay");
            // CallDelayTicks is declared as an attribute, and the lambda reads it only from the
            // command node's attributes; a child node cannot set it.
            command.AddAttribute<int>("CallDelayTicks", "Number of ticks every call is delayed");
            command.AddRole<IForest<T>>("Forest", "IForest to apply delay to");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing given forest but with delayed operations", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                IForest<T> forest = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                // Every child except the RefCount one is treated as the wrapped forest.
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    if (sI.GetRoleAttribute(n) == "RefCount")
                    {
                        refCount = sI.ConvertToBool(obj);
                    }
                    else
                    {
                        // Each conversion overwrites forest, even when it yields null. A later
                        // child that cannot be converted therefore discards an earlier valid
                        // forest, and only the last non-RefCount child counts.
                        forest = sI.ConvertToIForest<T>(n, obj);
                    }
                }

                // Without a forest no DelayedForest is built, and the RefCount value is not used.
                if (forest == null)
                {
                    return null;
                }

                DelayedForest<T> df = new DelayedForest<T>(forest);
                if (refCount)
                {
                    df.DecrementRefCounterNoFree();
                }
                // TimeSpan(long) counts 100-nanosecond ticks, so CallDelayTicks="10000" gives 1 ms
                // and a missing attribute gives zero delay. Because GetIntAttribute yields an int,
                // the largest delay is 2,147,483,647 ticks, about 214.7 seconds. The delay is set
                // after the reference counting call.
                df.CallDelay = new TimeSpan(sI.GetIntAttribute(node, "CallDelayTicks", 0));

                return df;
            }
            );

            return command;
        }

        /// <summary>
        /// returns an instance of DocumentedCommand. The created commands interprets all child nodes and searches for an IForest.
        /// If an IForest is found it is added to a new ITieredLevelledForest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating TieredLevelledForests</returns>
        public static DocumentedCommand GetTieredLevelledForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create ILevelledForest where every level is defined by an IForest");
            command.LongDescription = "Every child is interpreted as IForest<" + typeof(T).ToString() + ">. " +
                "The n-th child represents the n-th tier of the created levelled forest.";
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<ILevelledForest<T>>("ILevelledForest representing combination of IForests in tiers", null);
            command.AddIndex("ILevelledForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
                {
                    // The levelled forest is created before the loop so that levels can be
                    // appended in child order.
                    LevelledForest.TieredLevelledForest<T> res = new LevelledForest.TieredLevelledForest<T>();
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    // Order matters: the n-th non-RefCount child becomes the n-th tier, and
                    // RefCount children do not count as tiers. With children forest A, RefCount,
                    // forest B, the tiers are A then B.
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        if (sI.GetRoleAttribute(n) == "RefCount")
                        {
                            refCount = sI.ConvertToBool(obj);
                        }
                        else
                        {
                            IForest<T> tier = sI.ConvertToIForest<T>(n, obj);
                            // A single failed conversion aborts the whole command with null, even
                            // after earlier tiers were already added to res.
                            if (tier == null)
                            {
                                return null;
                            }
                            res.AddLevel(tier);
                        }
                    }

                    // The reference counting call is reached only when every tier converted.
                    if (refCount)
                    {
                        res.DecrementRefCounterNoFree();
                    }

                    return res;
                }
            );
            return command;
        }



        /// <summary>
        /// returns a documented command that caches an IForest
        /// </summary>
        /// <typeparam name="T">type of the forest</typeparam>
        /// <returns>DocumentedCommand for creating CacheForests</returns>
        public static DocumentedCommand GetCacheForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that behaves like given IForest but caches it");
            command.AddRole<IForest<T>>("Forest", "IForest to cache");
            command.AddRole<IEqualityComparer<T>>("EqualityComparer", "Equality comparer for nodes");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing cached given forest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                IForest<T> forest = null;
                IEqualityComparer<T> ec = null;
                // RefCount starts from the attribute and can be overridden by a RefCount child, as
                // in the other factories.
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Roles select the slot. Any role other than RefCount or EqualityComparer,
                    // including a missing role, feeds the forest slot, and the last such child
                    // wins.
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "EqualityComparer":
                            // This is a plain type test with no interpreter conversion. An object
                            // that does not implement IEqualityComparer<T> leaves ec null, and no
                            // error is reported.
                            ec = obj as IEqualityComparer<T>;
                            break;
                        default:
                            forest = sI.ConvertToIForest<T>(n, obj);
                            break;
                    }
                }
                // A missing forest yields null before any CacheForest is built, whatever comparer
                // was found.
                if (forest == null)
                {
                    return null;
                }
                // ec is passed on even when null; the CacheForest constructor decides what a null
                // comparer means.
                CacheForest<T> res = new CacheForest<T>(forest, ec);
                if (refCount)
                {
                    res.DecrementRefCounterNoFree();
                }
                return res;
            }
            );

            return command;
        }

        /// <summary>
        /// returns a documented command that creates a DispatchForest. The commands interprets all childs and searches for a functor returning
        /// IForest to determine the dispatching mechanism.
        /// </summary>
        /// <typeparam name="T">type of the created IForest</typeparam>
        /// <returns>DocumentedCommand for creating DispatchForests</returns>
        public static DocumentedCommand GetDispatchForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that dispatches to IForest");
            command.AddRole<Functor<T, IForest<T>>>("Dispatcher", "Functor used to dispatch to IForests");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing dispatched forest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                Functor<T, IForest<T>> func = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Only RefCount has special handling. Every other child is converted to a
                    // Functor<T, IForest<T>>.
                    if(sI.GetRoleAttribute(n)=="RefCount")
                    {
                        refCount = sI.ConvertToBool(obj);
                    }
                    else
                    {
                        // Each conversion overwrites func, so the last non-RefCount child decides,
                        // even if its conversion returns null.
                        func = sI.ConvertToFunctor<T, IForest<T>>(n, obj);
                    }
                }

                // Without a dispatcher functor the command returns null instead of an empty
                // DispatchForest.
                if (func == null)
                {
                    return null;
                }

                // The DispatchForest receives only the functor; there are no other settings to
                // apply.
                DispatchForest<T> res = new DispatchForest<T>(func);
                if(refCount)
                {
                    res.DecrementRefCounterNoFree();
                }
                return res;
            }
            );

            return command;
        }

        /// <summary>
        /// returns a documented command that creates a FileSystemForest. The command interprets all its childs and may search for an argument
        /// giving a SearchPattern for the FileSystemForest.
        /// </summary>
        /// <typeparam name="T">type of instance created</typeparam>
        /// <returns>DocumentedCommand for creating FileSystemForests</returns>
        public static DocumentedCommand GetFileSystemForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest representing the file system");
            command.AddArgument<string>("SearchPattern", "Pattern used to determine which files and directories are included (default '*')");
            command.AddAttribute<bool>("DirectoryForest", "If true only directories, no files are included (default false)");
            command.AddRole<System.Collections.Generic.IEnumerable<T>>("TopNodes", "Top nodes of created IForest");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing cached given forest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                System.Collections.Generic.IEnumerable<T> topNodes = null;
                // SearchPattern starts from the attribute, defaulting to null, and a SearchPattern
                // child overrides it. When neither is present, null is passed on, and any default
                // pattern is chosen inside the FileSystemForest factories.
                string searchPattern = sI.GetStringAttribute(node, "SearchPattern", null);
                // DirectoryForest is read only from the command node's attributes; no child role
                // sets it.
                bool directoryForest = sI.GetBoolAttribute(node, "DirectoryForest", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "SearchPattern":
                            searchPattern = sI.ConvertToString(obj);
                            break;
                        default:
                            // Any child that is neither RefCount nor SearchPattern is taken as the
                            // top nodes, and the last one wins. topNodes stays null when no such
                            // child exists.
                            topNodes = sI.ConvertToIEnumerable<T>(n, obj);
                            break;
                    }
                }

                IForest<T> res = null;
                // The flag picks between the two factory methods of FileSystemForest; both receive
                // the same topNodes and searchPattern.
                if (directoryForest)
                {
                    res = FileSystemForest.DirectoryForest<T>(topNodes, searchPattern);
                }
                else
                {
                    res = FileSystemForest.Create<T>(topNodes, searchPattern);
                }
                // The factories return IForest<T>, so the result is cast to DisposableBase to
                // reach the reference counting method. The cast assumes the factory's result
                // derives from that class.
                if (refCount)
                {
                    ((DisposableBase)res).DecrementRefCounterNoFree();
                }

                return res;
            }
            );
                

            return command;
        }

        /// <summary>
        /// returns a documented command that creates a FunctorBasedForest. The command interprets all its children for functors to create
        /// a FunctorBasedForest.
        /// </summary>
        /// <typeparam name="T">type of instance created</typeparam>
        /// <returns>DocumentedCommand for creating FunctorBasedForests</returns>
        public static DocumentedCommand GetFunctorBasedForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest based on functors");
            command.AddRole<Functor<System.Collections.Generic.IEnumerable<T>>>("TopNodesFunctor", "Functor used to determine the TopNodes");
            command.AddRole<Functor<T, System.Collections.Generic.IEnumerable<T>>>("ChildNodesFunctor", "Functor used to determine the TopNodes");
            command.AddRole<Functor<T, bool>>("IsLeafFunctor", "Functor used to determine the TopNodes");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest based on functors", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) => 
            {
                Functor<System.Collections.Generic.IEnumerable<T>> topNodes = null;
                Functor<T, System.Collections.Generic.IEnumerable<T>> childFunc = null;
                Functor<T, bool> leafFunc = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                // All three functors start as null and stay null when their role child is absent.
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Each known role fills exactly one slot. A repeated role overwrites the
                    // earlier value.
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "TopNodesFunctor":
                            topNodes = sI.ConvertToFunctor<System.Collections.Generic.IEnumerable<T>>(n, obj);
                            break;
                        case "ChildNodesFunctor":
                            childFunc = sI.ConvertToFunctor<T, System.Collections.Generic.IEnumerable<T>>(n, obj);
                            break;
                        case "IsLeafFunctor":
                            leafFunc = sI.ConvertToFunctorToBool<T>(n, obj);
                            break;
                        default:
                            // An unexpected role is reported through Steerer.Error, but the loop
                            // continues and the forest is still built. Whether the error stops
                            // processing depends on the Steerer.
                            sI.Steerer.Error("GetFunctorBasedForestInterpreterFunction: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }
                // Only the top-nodes functor goes into the constructor. The child and leaf
                // functors are assigned afterwards as properties, null included.
                Forest.FunctorBasedForest<T> res = new Forest.FunctorBasedForest<T>(topNodes);
                res.ChildNodesFunctor = childFunc;
                res.IsLeafFunctor = leafFunc;
                if (refCount)
                {
                    res.DecrementRefCounterNoFree();
                }

                return res;
            }
            );

            return command;
        }

        /// <summary>
        /// returns a documented command that creates a GenericObjectForest. The command interprets all its children for the hierarchy name as well
        /// as optional additional arguments passed to a created GenericObjectForest
        /// </summary>
        /// <typeparam name="T">type of the GenericObjectForest</typeparam>
        /// <returns>DocumentedCommand for creating GenericObjectForests</returns>
        public static DocumentedCommand GetGenericForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create GenericObjectForest");
            command.AddArgument<string>("HierarchyName", "Name of hierarchy used to calculate the forest information");
            // AddMultiRole with a null role documents the free-form children that end up in the
            // args list below.
            command.AddMultiRole<object>(null, "Additional argument passed");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest based on GenericObjectForest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    // HierarchyName comes from the attribute first and can be replaced by a
                    // HierarchyName child; null is passed on when neither exists.
                    string hName = sI.GetStringAttribute(node, "HierarchyName", null);
                    List<object> args = new List<object>();
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    foreach(XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        switch (sI.GetRoleAttribute(n))
                        {
                            case "RefCount":
                                refCount = sI.ConvertToBool(obj);
                                break;
                            case "HierarchyName":
                                hName = sI.ConvertToString(obj);
                                break;
                            default:
                                // Every child that is neither RefCount nor HierarchyName is
                                // appended in document order. With children X, HierarchyName, Y,
                                // args becomes [X, Y].
                                args.Add(obj);
                                break;
                        }
                    }

                    // The collected arguments are handed over as a List<object>, even when it is
                    // empty.
                    Forest.GenericObjectForest<T> res = new Forest.GenericObjectForest<T>(hName, args);
                    if (refCount)
                    {
                        res.DecrementRefCounterNoFree();
                    }

                    return res;
                }
            );
            return command;
        }

        /// <summary>
        /// returns a documented command that creates a ManipulateChildrenForest. The command interprets all its children for the base forest, as well as
        /// for the functors needed for the creation of the returned forest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating ManipulateChildrenForests</returns>
        public static DocumentedCommand GetManipulateChildrenForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest based on IForest by manipulating result enumerables");
            command.AddRole<IForest<T>>("BaseForest", "Base forest to transform");
            command.AddRole<Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>>("TransformEnumerableFunctor", "Functor used to transform enumerables");
            command.AddRole<Functor<T, bool>>("IsLeafFunctor", "Functor used to determine the leaf nodes");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest transforming a given IForest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor( (sI, node) => 
                {
                    IForest<T> baseForest = null;
                    Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>> func = null;
                    Functor<T, bool> leafFunc = null;
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        // Roles map one-to-one to the base forest, the enumerable transform and
                        // the leaf functor, and later duplicates overwrite earlier ones.
                        switch (sI.GetRoleAttribute(n))
                        {
                            case "RefCount":
                                refCount = sI.ConvertToBool(obj);
                                break;
                            case "BaseForest":
                                baseForest = sI.ConvertToIForest<T>(n, obj);
                                break;
                            case "TransformEnumerableFunctor":
                                func = sI.ConvertToFunctor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>(n, obj);
                                break;
                            case "IsLeafFunctor":
                                leafFunc = sI.ConvertToFunctorToBool<T>(n, obj);
                                break;
                            default:
                                // Unknown roles are reported but do not prevent construction.
                                sI.Steerer.Error("GetManipulateChildrenForestInterpreterFunction: Unexpected child role", sI.GetRoleAttribute(n), n);
                                break;
                        }
                    }

                    // The base forest goes into the constructor, which receives it even when null.
                    // The two functors are set as properties afterwards and may also be null.
                    Forest.ManipulateChildrenForest<T> res = new Forest.ManipulateChildrenForest<T>(baseForest);
                    res.EnumerableFunctor = func;
                    res.IsLeafFunctor = leafFunc;
                    if (refCount)
                    {
                        res.DecrementRefCounterNoFree();
                    }

                    return res;
                }
            );
            return command;
        }

        /// <summary>
        /// returns a documented command that creates a ManipulateElementsForest. The command interprets all its children for the base forest, as well as
        /// for the functors needed for the creation of the returned forest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating ManipulateElementsForests</returns>
        public static DocumentedCommand GetManipulateElementsForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest based on IForest by manipulating result enumerables");
            command.AddRole<IForest<T>>("BaseForest", "Base forest to transform");
            command.AddRole<Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>>("TransformTopNodesEnumerableFunctor", "Functor used to transform enumerable of top nodes");
            command.AddRole<Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>>("TransformChildNodesEnumerableFunctor", "Functor used to transform enumerable of child nodes");
            command.AddRole<Functor<T, bool>>("IsLeafFunctor", "Functor used to determine the leaf nodes");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest transforming a given IForest", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                IForest<T> baseForest = null;
                Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>> topNodesFunc = null;
                Functor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>> childFunc = null;
                Functor<T, bool> leafFunc = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Two separate transform slots exist: one for the top-node enumerable and one
                    // for child enumerables. Both use the same functor type and the same
                    // converter.
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "BaseForest":
                            baseForest = sI.ConvertToIForest<T>(n, obj);
                            break;
                        case "TransformTopNodesEnumerableFunctor":
                            topNodesFunc = sI.ConvertToFunctor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>(n, obj);
                            break;
                        case "TransformChildNodesEnumerableFunctor":
                            childFunc = sI.ConvertToFunctor<System.Collections.Generic.IEnumerable<T>, System.Collections.Generic.IEnumerable<T>>(n, obj);
                            break;
                        case "IsLeafFunctor":
                            leafFunc = sI.ConvertToFunctorToBool<T>(n, obj);
                            break;
                        default:
                            sI.Steerer.Error("GetManipulateChildrenForestInterpreterFunction: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                // Each collected functor is assigned to its own property of
                // ManipulateElementsForest without checking for null, so a missing role leaves
                // that property null.
                Forest.ManipulateElementsForest<T> res = new Forest.ManipulateElementsForest<T>(baseForest);
                res.TopNodesFunctor = topNodesFunc;
                res.ChildrenFunctor = childFunc;
                res.IsLeafFunctor = leafFunc;
                if (refCount)
                {
                    res.DecrementRefCounterNoFree();
                }

                return res;
            }
            );
            return command;
        }

        /// <summary>
        /// returns a documented command that creates a RestrictedForest. The command interprets all its children for the base forest, as well as
        /// for the argument needed for the creation of the returned forest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating RestrictedForests</returns>
        public static DocumentedCommand GetRestrictedForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest based on IForest by restricting elements that have children");
            // Worked case: if RestrictProperty(t) is false for a node t, f.Children(t) is empty
            // even when BaseForest.Children(t) is not. If it is true, the base children pass
            // through unchanged.
            command.LongDescription = "For the returned IForest f, f.Children(t) first uses " +
                "r=RestrictProperty(t) to determine, if t has any children. If r==false then f.Children(t) returns an empty enumerable. " +
                "Otherwise it returns BaseForest.Children(t).";
            command.AddRole<IForest<T>>("BaseForest", "Base forest to restrict");
            command.AddRole<IProperty<T, bool>>("RestrictProperty", "IProperty used to determine if an element has no children or has the children of BaseForest");
            command.AddArgument<bool>("Invert", "If true the meaning of RestrictProperty is inverted");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest based on BaseForest with more elements having no children", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    IForest<T> baseForest = null;
                    IProperty<T, bool> restrict = null;
                    // Invert, like RefCount, starts from an attribute and can be overridden by a
                    // child with the same role.
                    bool invert = sI.GetBoolAttribute(node, "Invert", false);
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        switch (sI.GetRoleAttribute(n))
                        {
                            case "RefCount":
                                refCount = sI.ConvertToBool(obj);
                                break;
                            case "BaseForest":
                                baseForest = sI.ConvertToIForest<T>(n, obj);
                                break;
                            case "RestrictProperty":
                                // The restrict property goes through the interpreter's
                                // bool-property converter, unlike the filter commands, which try
                                // several casts first.
                                restrict = sI.ConvertToIPropertyToBool<T>(n, obj);
                                break;
                            case "Invert":
                                invert = sI.ConvertToBool(obj);
                                break;
                            default:
                                sI.Steerer.Error("GetRestrictedForestInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                                break;
                        }
                    }

                    // ForestCreator receives the collected values as they are, including nulls,
                    // and applies invert itself.
                    IForest<T> res = ForestCreator.CreateRestrictedForest<T>(baseForest, restrict, invert);
                    if (refCount)
                    {
                        ((DisposableBase)res).DecrementRefCounterNoFree();
                    }

                    return res;
                }
            );

            return command;
        }

        /// <summary>
        /// returns a documented command that creates an ObjectPropertiesForest. The command interprets all its children for the binding flags, as well as
        /// for the functors needed for the creation of the returned forest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating ObjectPropertiesForests</returns>
        public static DocumentedCommand GetObjectPropertiesForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest based on .NET properties");
            command.AddArgument<BindingFlags>("BindingFlags", "Binding flags for relevant .NET properties");
            command.AddRole<Functor<T, object>>("GetAsObjectFunctor", "");
            command.AddRole<Functor<T, object, PropertyInfo, T>>("GetAsNodeFunctor", "");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest representing .NET property hierarchy", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                // Public instance properties are the default when no BindingFlags attribute or
                // child is given.
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
                string bindingFlags = sI.GetStringAttribute(node, "BindingFlags", null);
                if (bindingFlags != null)
                {
                    // Enum.Parse accepts comma-separated names, so "Instance, NonPublic" combines
                    // two flags. An unknown name throws ArgumentException before any child is
                    // interpreted.
                    flags = (BindingFlags)Enum.Parse(typeof(BindingFlags), bindingFlags);
                }
                Functor<T, object> asO = null;
                Functor<T, object, PropertyInfo, T> asN = null;
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "BindingFlags":
                            // This is an unboxing cast with no conversion, so a child must produce
                            // a boxed BindingFlags value or an InvalidCastException is thrown. A
                            // child overrides any attribute value.
                            flags = (BindingFlags)obj;
                            break;
                        case "GetAsObjectFunctor":
                            // The object functor goes through the interpreter's converter.
                            asO = sI.ConvertToFunctor<T, object>(n, obj);
                            break;
                        case "GetAsNodeFunctor":
                            // The node functor is taken by plain type test only, so a mismatched
                            // value becomes null without an error.
                            asN = obj as Functor<T, object, PropertyInfo, T>;
                            break;
                        default:
                            sI.Steerer.Error("GetObjectPropertiesForestInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                // flags is fixed at construction, while the functors are optional extras set
                // afterwards.
                Forest.ObjectPropertiesForest<T> res = new Forest.ObjectPropertiesForest<T>(flags);
                // Each functor is assigned only when found, so ObjectPropertiesForest keeps
                // whatever values it set itself for a missing functor.
                if (asO != null)
                {
                    res.GetAsObjectFunctor = asO;
                }
                if (asN != null)
                {
                    res.GetAsNodeFunctor = asN;
                }
                if (refCount)
                {
                    res.DecrementRefCounterNoFree();
                }

                return res;
            }
            );

            return command;
        }

        /// <summary>
        /// returns a documented command that creates a StoreTopNodesForest. The command interprets all its children to find an argument determining
        /// the TopNodes of the returned forest.
        /// </summary>
        /// <typeparam name="T">type of the IForest created</typeparam>
        /// <returns>DocumentedCommand for creating StoreTopNodesForests</returns>
        public static DocumentedCommand GetStoreTopNodesForestInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest storing top nodes");
            command.AddRole<System.Collections.Generic.IEnumerable<T>>("TopNodes", "Top nodes to store in forest");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest storing top nodes", null);
            command.AddIndex("IForest", "Creation");
            command.SetFullCommandFunctor((sI, node) =>
            {
                System.Collections.Generic.IEnumerable<T> topNodes = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "TopNodes":
                            // Top nodes are converted with ConvertToIEnumerable and may stay null
                            // when no TopNodes child exists.
                            topNodes = sI.ConvertToIEnumerable<T>(n, obj);
                            break;
                        default:
                            sI.Steerer.Error("GetStoreTopNodesForestInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                // The base class is instantiated directly with the collected top nodes.
                Forest.StoreTopNodesEnumerableForestBase<T> f = new Forest.StoreTopNodesEnumerableForestBase<T>(topNodes);
                if (refCount)
                {
                    f.DecrementRefCounterNoFree();
                }

                return f;
            }
            );
           
            return command;
        }

        /// <summary>
        /// returns a documented command that creates a GroupChildrenForest.
        /// </summary>
        /// <typeparam name="T">type of instances the forest has</typeparam>
        /// <typeparam name="R">type of grouping property</typeparam>
        /// <returns>a documented command creating a GroupChildrenForest</returns>
        public static DocumentedCommand GetGroupChildrenForestDocumentedCommand<T, R>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest grouping children of a BaseForest");
            command.AddRole<IForest<T>>("BaseForest", "Forest the children of which will be grouped");
            command.AddRole<IProperty<T, R>>("GroupProperty", "Property used to determine the grouping of children");
            command.AddRole<IEqualityComparer<R>>("GroupEquality", "Equality comparer used to determine if group values are equal");
            command.AddRole<Functor<T, System.Collections.Generic.IEnumerable<T>, R, T>>("CreateGroupInstanceFunctor", "Functor used to create a group instance");
            command.AddRole<Functor<IForest<T>, T, System.Collections.Generic.IEnumerable<T>>>("GroupInstanceChildrenFunctor", "Functor used to determine the children of a group instance");
            command.AddRole<Functor<T, bool>>("IsGroupInstanceFunctor", "Functor used to determine if an element is a group instance");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>("IForest grouping children of BaseForest", null);
            // The command is listed under three index keys, so it appears in the Creation, IForest
            // and Group sections of the help.
            command.AddIndex("Creation", "IForest", "Group");
            command.SetFullCommandFunctor((sI, node)=>
            {
                IForest<T> baseForest = null;
                IProperty<T, R> group = null;
                IEqualityComparer<R> equality = null;
                Functor<T, System.Collections.Generic.IEnumerable<T>, R, T> createGroupInstance = null;
                Functor<IForest<T>, T, System.Collections.Generic.IEnumerable<T>> groupInstanceChildren = null;
                Functor<T, bool> isGroupInstance = null;
                bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Three slots use interpreter converters: BaseForest, GroupProperty and
                    // IsGroupInstanceFunctor. The comparer and the two multi-argument functors are
                    // taken by plain type tests.
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "RefCount":
                            refCount = sI.ConvertToBool(obj);
                            break;
                        case "BaseForest":
                            baseForest = sI.ConvertToIForest<T>(n, obj);
                            break;
                        case "GroupProperty":
                            group = sI.ConvertToIProperty<T, R>(n, obj);
                            break;
                        case "GroupEquality":
                            // A GroupEquality value of the wrong type silently becomes null.
                            equality = obj as IEqualityComparer<R>;
                            break;
                        case "CreateGroupInstanceFunctor":
                            // Unlike the single-argument functors, these functor types have no
                            // converter here, so the child must already produce exactly this
                            // delegate type.
                            createGroupInstance = obj as Functor<T, System.Collections.Generic.IEnumerable<T>, R, T>;
                            break;
                        case "GroupInstanceChildrenFunctor":
                            groupInstanceChildren = obj as Functor<IForest<T>, T, System.Collections.Generic.IEnumerable<T>>;
                            break;
                        case "IsGroupInstanceFunctor":
                            isGroupInstance = sI.ConvertToFunctorToBool<T>(n, obj);
                            break;
                        default:
                            sI.Steerer.Error("GetGroupChildrenForestDocumentedCommand<T, R>: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                // All six collected values are forwarded, including any nulls; ForestCreator
                // decides which of them are required.
                IForest<T> res = ForestCreator.CreateGroupChildrenForest<T, R>(baseForest, group, equality, createGroupInstance,
                    groupInstanceChildren, isGroupInstance);
                // As in the other ForestCreator-based commands, the result is cast to
                // DisposableBase before the reference counting call.
                if (refCount)
                {
                    ((DisposableBase)res).DecrementRefCounterNoFree();
                }

                return res;
            }
            );

            return command;
        }

        /// <summary>
        /// converts given object obj to a Functor&lt;T, T, bool&gt;.
        /// </summary>
        /// <typeparam name="T">type argument of functor</typeparam>
        /// <param name="node">node which should be converted</param>
        /// <param name="obj">object obtained by interpretation of node</param>
        /// <returns>Functor&lt;T, T, bool&gt; for testing if two instances are equal that may be null</returns>
        private static Functor<T, T, bool> ConvertToAreEqualFunctor<T>(XmlNode node, object obj)
        {
            // The node parameter is not used; the conversion is a pure type test that returns null
            // for any other object.
            return obj as Functor<T, T, bool>;
        }

        /// <summary>
        /// returns a DocumentedCommand that constructs a SkipElementsForest
        /// </summary>
        /// <typeparam name="T">type of the instance the forest</typeparam>
        /// <returns>DocumentedCommand that constructs SkipElementsForests</returns>
        public static DocumentedCommand GetSkipElementForestDocumentedCommand<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that uses a skipForest to calculate children, but the elements of skipForest are not contained");
            // Worked case: if baseForest.Children(x) = {z} and skipForest.Children(z) = {y1, y2},
            // then f.Children(x) = {y1, y2}, and z itself never appears as a child of x.
            command.LongDescription = "You have a baseForest and a skipForest to define the returned forest f. " +
                "f.TopNodes == baseForest.TopNodes. y is in f.Children(x) iff there exists z in baseForest.Children(x) with y in skipForest.Children(z)";
            // The short form also shows the equality functor dropping any child equal to the
            // original node, which is why an IsEqualFunctor role exists.
            command.ShortDescription = "baseForest.Children(node).SelectMany(elem => skipForest.Children(elem).Where(child => !areEqualF(child, node)));";
            command.AddRole<IForest<T>>("BaseForest", "IForest defining TopNodes and elements to be skipped by SkipForest");
            command.AddRole<IForest<T>>("SkipForest", "IForest used to calculate the children of th node to be skipped");
            command.AddRole<Functor<T, T, bool>>("IsEqualFunctor", "Functor used to decide if elements are equal");
            command.AddArgument<bool>("RefCount", "If true created instance can take part in reference counting");
            command.SetReturn<IForest<T>>(null, null);
            command.AddIndex("Creation", "IForest", "Skip");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    IForest<T> baseForest = null;
                    IForest<T> skipForest = null;
                    Functor<T, T, bool> eqFunctor = null;
                    bool refCount = sI.GetBoolAttribute(node, "RefCount", false);
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        // Each child is interpreted and then assigned by role; repeated roles
                        // overwrite earlier values.
                        object obj = sI.Interpret(n);
                        switch (sI.GetRoleAttribute(n))
                        {
                            case "RefCount":
                                refCount = sI.ConvertToBool(obj);
                                break;
                            case "BaseForest":
                                baseForest = sI.ConvertToIForest<T>(n, obj);
                                break;
                            case "SkipForest":
                                skipForest = sI.ConvertToIForest<T>(n, obj);
                                break;
                            case "IsEqualFunctor":
                                eqFunctor = ConvertToAreEqualFunctor<T>(n, obj);
                                break;
                            default:
                                sI.Steerer.Error("GetSkipElementForestDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                                break;
                        }
                    }
                    // Both forests are required. If either is missing, the command returns null
                    // and the equality functor is never used.
                    if (baseForest == null || skipForest == null)
                    {
                        return null;
                    }
                    if (eqFunctor == null)
                    {
                        // Without an IsEqualFunctor, the Equals method of
                        // EqualityComparer<T>.Default is converted to a Functor<T, T, bool>. For
                        // types overriding Equals, that override decides.
                        eqFunctor = System.Collections.Generic.EqualityComparer<T>.Default.Equals;
                    }

                    // The creator receives the defaulted functor, so eqFunctor is never null at
                    // this point.
                    IForest<T> res = ForestCreator.GetSkipElementForest<T>(baseForest, skipForest, eqFunctor);
                    if (refCount)
                    {
                        ((DisposableBase)res).DecrementRefCounterNoFree();
                    }

                    return res;
                }
            );

            return command;
        }

        /// <summary>
        /// returns a DocumentedCommand which creates a DecoratorForest
        /// </summary>
        /// <typeparam name="T">type of instances of create DecoratorForest</typeparam>
        /// <returns>documented command which creates a DecoratorForest</returns>
        public static DocumentedCommand GetCreateDecoratorForest<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create a DecoratorForest instance");
            // This command declares no RefCount argument, and its lambda never calls the reference
            // counting method.
            command.AddRole<IForest<T>>("Decorated", "IForest decorated by the created decorator forest (can be null)");
            command.SetReturn<Forest.DecoratorForest<T>>("New DecoratorForest instance", null);
            command.AddIndex("Creation", "IForest", "Decorator");
            command.SetFullCommandFunctor((sI, node) =>
            {
                IForest<T> decorated = null;
                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    // Only the Decorated role is accepted. Any other role is reported and
                    // otherwise ignored.
                    if (sI.GetRoleAttribute(n) == "Decorated")
                    {
                        decorated = sI.ConvertToIForest<T>(n, obj);
                    }
                    else
                    {
                        sI.Steerer.Error("GetCreateDecoratorForest<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                    }
                }

                // A DecoratorForest is created even when decorated is still null; the role
                // description allows null.
                return new Forest.DecoratorForest<T>(decorated);
            }
            );

            return command;
        }

        /// <summary>
        /// returns a DocumentedCommand which creates a DebugForest
        /// </summary>
        /// <typeparam name="T">type of created DebugForest</typeparam>
        /// <returns>DocumentedCommand creating a DebugForest</returns>
        public static DocumentedCommand GetCreateDebugForest<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create an IForest for debugging purposes");
            command.LongDescription = "Sometimes it is difficult to debug a certain instance of an IForest, because there are many instances of the same class and " +
                "the debugger stops at a breakpoint all the time. In such situations you can use this command. " +
                "It basically creates a decorator forest, but with its own code, so that you can set a breakpoint there and stop only for this one forest.";
            command.AddArgument<string>("Name", "Name to help identify instance if you choose to create more than 1");
            command.AddRole<IForest<T>>("Decorated", "IForest decorated by the created decorator forest (can be null)");
            command.SetReturn<Forest.DecoratorForest<T>>("New DecoratorForest instance", null);
            command.AddIndex("Creation", "IForest", "Decorator", "Debug");
            command.SetFullCommandFunctor((sI, node) => 
                {
                    IForest<T> decorated = null;
                    // Name starts from the attribute and can be overridden by a Name child.
                    string name = sI.GetStringAttribute(node, "Name", null);
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        if (sI.GetRoleAttribute(n) == "Name")
                        {
                            name = sI.ConvertToString(obj);
                        }
                        else
                        {
                            // Every non-Name child becomes the decorated forest, with no
                            // unexpected-role error as in the decorator command, and the last one
                            // wins.
                            decorated = sI.ConvertToIForest<T>(n, obj);
                        }
                    }

                    // The result is a DebugForest, although SetReturn declares DecoratorForest<T>.
                    return new Forest.DebugForest<T>(name, decorated);
                }
            );

            return command;
        }

        /// <summary>
        /// creates a DocumentedCommand which creates an instance of EmptyForest
        /// </summary>
        /// <typeparam name="T">type of elements in EmptyForest</typeparam>
        /// <returns>garnisched DocumentedCommand to create an EmptyForest</returns>
        public static DocumentedCommand GetCreateEmptyForestDocumentedCommand<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest that has no TopNodes and no children");
            command.SetReturn<IForest<T>>("IForest with no TopNodes and no children", null);
            command.AddIndex("Creation", "IForest");
            command.SetFullCommandFunctor((sI, node) =>
                {
                    // The node's children are never interpreted; the command returns
                    // ForestCreator's empty forest for every call.
                    return ForestCreator.CreateEmpty<T>();
                }
            );
            return command;
        }

        /// <summary>
        /// creates a DocumentedCommand for the creation of a SelfChildIfNoChildrenForest
        /// </summary>
        /// <typeparam name="T">type of element in forest</typeparam>
        /// <returns>DocumentedCommand creating a SelfChilIfNoChildrenForest</returns>
        public static DocumentedCommand GetCreateSelfChildIfNoChildrenForestDocumentedCommand<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Create IForest forest that behaves like a given IForest baseForest except that if " +
                "baseForest.Children(t) is the empty sequence then forest.Children(t) is the sequence containing t");
            command.AddRole<IForest<T>>("Forest", "IForest to change");
            command.SetReturn<IForest<T>>("IForest behaving like argument Forest except if Forest.Children(t) is empty sequence then " +
                "it returns sequence representing t", null);
            command.SetFullCommandFunctor((sI, node) => 
                {
                    IForest<T> forest = null;
                    foreach (XmlNode n in node.ChildNodes)
                    {
                        object obj = sI.Interpret(n);
                        // Only the Forest role is accepted; others are reported through
                        // Steerer.Error and ignored.
                        if (sI.GetRoleAttribute(n) == "Forest")
                        {
                            forest = sI.ConvertToIForest<T>(n, obj);
                        }
                        else
                        {
                            sI.Steerer.Error("GetCreateSelfChildIfNoChildrenForestDocumentedCommand<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                        }
                    }

                    // forest is passed on even when null; ForestCreator decides how to handle that
                    // case.
                    return ForestCreator.CreateSelfChildIfNoChildren<T>(forest);
                }
            );

            return command;
        }

        /// <summary>
        /// creates a DocumentedCommand for creating the enumerable of children of all arguments passed to it
        /// </summary>
        /// <typeparam name="T">type of argument for which children are searched</typeparam>
        /// <returns>DocumentedCommand creating the children of all arguments</returns>
        public static DocumentedCommand GetApplyChildrenInterpreterFunction<T>()
        {
            DocumentedCommand command = new DocumentedCommand("Returns a flattened enumerable created from the children of an enumerable of nodes. Nodes.SelectMany(Forest.Children)");
            command.LongDescription = "This commands gets an IForest Forest and Nodes for which the children in the Forest have to be queried.";
            command.AddRole<IForest<T>>("Forest", "Forest in which the children are queried");
            command.AddMultiRole<IEnumerable<T>>("Nodes", "Add nodes for which the children are queried");
            command.AddMultiRole<T>("Node", "Add a node for which the children are queried");
            command.AddArgument<bool>("Intersect", "Intersect all the resulting sequences");
            command.AddRole<IEqualityComparer<T>>("EqualityComparer", "IEqualityComparer used to compare elements for equality");
            command.SetReturn<IEnumerable<T>>("Sequence of children", null);
            command.AddIndex("IForest", "Children");
            command.SetFullCommandFunctor((sI, node) => 
            {
                IForest<T> forest = null;
                // nodesList is put into nodes before the loop, so Node children added later are
                // still seen. Individual Node values are therefore processed first, before any
                // Nodes enumerables, whatever their order in the XML.
                List<T> nodesList = new List<T>();
                List<IEnumerable<T>> nodes = new List<IEnumerable<T>>();
                nodes.Add(nodesList);
                // Intersect defaults to false, in which case all children are simply concatenated.
                bool intersect = sI.GetBoolAttribute(node, "Intersect", false);
                IEqualityComparer<T> equalityComparer = null;

                foreach (XmlNode n in node.ChildNodes)
                {
                    object obj = sI.Interpret(n);
                    switch (sI.GetRoleAttribute(n))
                    {
                        case "Forest":
                            forest = sI.ConvertToIForest<T>(n, obj);
                            break;
                        case "Nodes":
                            // The converted enumerable is appended even when null; null entries
                            // are skipped during evaluation.
                            nodes.Add(sI.ConvertToIEnumerable<T>(n, obj));
                            break;
                        case "Node":
                            // A Node value is cast directly to T without any interpreter
                            // conversion. A value of another type throws InvalidCastException.
                            nodesList.Add((T)obj);
                            break;
                        case "Intersect":
                            intersect = sI.ConvertToBool(obj);
                            break;
                        case "EqualityComparer":
                            // The comparer only matters in intersect mode, where it is given to
                            // the Set instances.
                            equalityComparer = sI.ConvertToIEqualityComparer<T>(n, obj);
                            break;
                        default:
                            sI.Steerer.Error("GetApplyChildrenInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(n), n);
                            break;
                    }
                }

                // Without a forest nothing is queried and the command returns null, even if nodes
                // were collected.
                if (forest == null)
                {
                    return null;
                }

                IEnumerable<T> f = null;

                if (!intersect)
                {
                    // Concatenation keeps duplicates and order. With Children(a) = {1, 2, 3} and
                    // Children(b) = {2, 3, 4}, the result is [1, 2, 3, 2, 3, 4].
                    List<T> l = new List<T>();
                    foreach (IEnumerable<T> e in nodes)
                    {
                        if (e != null)
                        {
                            foreach (T t in e)
                            {
                                l.AddRange(forest.Children(t));
                            }
                        }
                    }
                    f = l;
                }
                else
                {
                    // In intersect mode a Set built with the optional comparer holds the running
                    // intersection.
                    Set<T> set = new Set<T>(equalityComparer);
                    bool init = true;
                    foreach (IEnumerable<T> e in nodes)
                    {
                        if (e != null)
                        {
                            foreach (T t in e)
                            {
                                IEnumerable<T> ie = forest.Children(t);
                                // The first node's children seed the set. Each later node's
                                // children are intersected with it.
                                if (init)
                                {
                                    init = false;
                                    set.Add(ie);
                                }
                                else
                                {
                                    // A new set collects the elements of ie that are already in
                                    // the running set, then replaces it. With {1, 2, 3} and then
                                    // {2, 3, 4}, the set becomes {2, 3}.
                                    Set<T> intersection = new Set<T>(equalityComparer);
                                    foreach (T tt in ie)
                                    {
                                        if (set.IsIn(tt))
                                        {
                                            intersection.Add(tt);
                                        }
                                    }
                                    set = intersection;
                                }
                                // Once the intersection is empty, the break leaves only the inner
                                // loop. Later enumerables in nodes are still processed, but
                                // intersecting with an empty set keeps the result empty.
                                if (set.Count == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // When no nodes were given at all, the set is never seeded and an empty set is
                    // returned.
                    f = set;
                }

                return f;
            }
            );

            return command;
        }

        /// <summary>
        /// Unlike the other factories, this one uses DocumentedCommandBuilder. Each role is
        /// declared through the builder, which returns an accessor that the command body calls at
        /// run time.
        /// </summary>
        private static DocumentedCommand GetApplyTopNodesInterpreterFunction<T>()
        {
            DocumentedCommandBuilder builder = new DocumentedCommandBuilder(ApplyTopnodes)
            {
                ShortDescription = "Queries the Topnodes of the given forest."
            };
            // The returned delegate reads the Forest role from a builder context; calling it is
            // the only way the body sees the forest.
            Func<DocumentedCommandBuilderContext, IForest<T>, IForest<T>> getForest = builder.AddRole<IForest<T>>("Forest", "The forest of which the Topnodes are queried.");

            builder.CommandFunc = context =>
            {
                // The accessor is called with the current context and null as its second argument.
                var forest = getForest(context, null);

                // The null-conditional operator makes the command return null instead of throwing
                // when no forest was supplied.
                return forest?.TopNodes;
            };

            builder.SetReturn<IEnumerable<T>>("The Topnodes.");

            // The command is taken from the builder after the body and return type have been set.
            return builder.Command;
        }

        /// <summary>
        /// returns IProperty with inheritance defined by parameters
        /// </summary>
        /// <typeparam name="T">type argument of network</typeparam>
        /// <param name="prop">base property</param>
        /// <param name="forest">base network</param>
        /// <param name="eC">equality comparer used for relation in network</param>
        /// <param name="inheritProperty">determines if inheritance should be used</param>
        /// <param name="inheritTrue">determines direction of inheritance (up/down in inheritance hierarchy)</param>
        /// <param name="refCount">If true created instance can take part in reference counting</param>
        /// <returns>IProperty with inheritance defined by parameters</returns>
        private static IProperty<T, bool> GetInheritProperty<T>(IProperty<T, bool> prop, IForest<T> forest, IEqualityComparer<T> eC, bool inheritProperty, bool inheritTrue, bool refCount)
        {
            // Without inheritance the original property is returned unchanged, and the refCount
            // flag is not applied to it.
            if (!inheritProperty)
            {
                return prop;
            }
            // Three identity functors are prepared, and only lInClause changes. Each maps
            // (element, value) to the value.
            Functor<T, bool, bool> lInClause = (t1, b1) => b1;
            Functor<T, bool, bool> finalFunction = (t1, b1) => b1;
            Functor<T, bool, bool> initFunction = (t1, b1) => b1;
            if (!inheritTrue)
            {
                // With inheritTrue false, lInClause negates its input, so a true value becomes
                // false before it reaches InheritProperty.
                lInClause = (t1, b1) => !b1;
            }
            // The wrapper receives the base property, the possibly negated lInClause, the forest,
            // the two identity functions and the comparer, in that order.
            Property.InheritProperty<T, bool, bool> res = new Property.InheritProperty<T, bool, bool>(prop,
                lInClause,
                forest, finalFunction, initFunction, eC);
            // The refCount flag of the enclosing command is applied to the wrapper as well.
            if (refCount)
            {
                res.DecrementRefCounterNoFree();
            }
            return res;
        }

        /// <summary>
        /// interprets all children of give XML node. It searches for a child with role Forest to set return parameter forest. It also searches for a child with
        /// role FilterProperty to set filter. Furthermore it searches for arguments InheritProperty and InheritTrue to determine wether inheritance should be used
        /// for properties.
        /// </summary>
        /// <typeparam name="T">type argument of filter and forest</typeparam>
        /// <param name="sI">SimpleInterpreter beeing used for interpretation</param>
        /// <param name="node">XmlNode to interpret</param>
        /// <param name="forest">IForest obtained by interpretation (if found)</param>
        /// <param name="filter">IProperty obtained by interpretation (if found)</param>
        /// <param name="refCount">out parameter determining refCounting setting</param>
        /// <returns>true if forest and properties could be created, false otherwise</returns>
        private static bool ExtractForestAndFilter<T>(SimpleInterpreter sI, XmlNode node, out IForest<T> forest, out IProperty<T, bool> filter, out bool refCount)
        {
            // Out parameters must be assigned on every path, so all of them get values before the
            // loop. The defaults are RefCount false, InheritProperty false and InheritTrue true.
            forest = null;
            filter = null;
            refCount = sI.GetBoolAttribute(node, "RefCount", false);
            bool inheritProperty = sI.GetBoolAttribute(node, "InheritProperty", false);
            bool inheritTrue = sI.GetBoolAttribute(node, "InheritTrue", true);
            IEqualityComparer<T> eC = null;

            foreach (XmlNode n in node.ChildNodes)
            {
                object obj = sI.Interpret(n);
                string role;
                // Children without a Role attribute are accepted only if they are already an
                // IForest<T>. Other values are ignored, and a later forest replaces an earlier
                // one.
                if (!sI.HasAttribute(n, "Role", out role))
                {
                    // for compatibility
                    IForest<T> f2 = obj as IForest<T>;
                    if (f2 != null)
                    {
                        forest = f2;
                    }
                    continue;
                }
                switch (role)
                {
                    case "RefCount":
                        refCount = sI.ConvertToBool(obj);
                        break;
                    case "Forest":
                        // A Forest-role child is taken by plain type test, not ConvertToIForest. A
                        // value that is not an IForest<T> is skipped with continue, and any
                        // earlier forest is kept.
                        IForest<T> f = obj as IForest<T>;
                        if (f == null)
                        {
                            continue;
                        }
                        forest = f;
                        break;
                    case "FilterProperty":
                        // The filter is resolved in up to three steps: a direct IProperty<T, bool>
                        // cast, wrapping an IProperty<T, object>, and finally the interpreter's
                        // bool-property converter.
                        IProperty<T, bool> prop = obj as IProperty<T, bool>;
                        // try to cast an IProperty<T, object>
                        if (prop == null)
                        {
                            IProperty<T, object> outer = obj as IProperty<T, object>;
                            if (outer != null)
                            {
                                // The object-valued property becomes the inner part of a
                                // ConcatProperties, whose outer function maps each object to a
                                // bool.
                                Property.ConcatProperties<T, object, bool> concat = new Property.ConcatProperties<T, object, bool>();
                                concat.SetInnerProperty(outer);
                                // FilterDefaultBoolValue, default true, and FilterInvert, default
                                // false, are read from the child node n, not from the command
                                // node.
                                concat.SetOuterFunction(sI.MapToBoolFunctor(sI.GetBoolAttribute(n, "FilterDefaultBoolValue", true),
                                    sI.GetBoolAttribute(n, "FilterInvert", false)));
                                prop = concat;
                            }
                        }
                        if (prop == null)
                        {
                            prop = sI.ConvertToIPropertyToBool<T>(n, obj);
                        }
                        // A failed conversion does not clear the filter, so an earlier valid
                        // FilterProperty child stays in effect.
                        if (prop != null)
                        {
                            filter = prop;
                        }
                        break;
                    case "InheritProperty":
                        inheritProperty = sI.ConvertToBool(obj);
                        break;
                    case "InheritTrue":
                        inheritTrue = sI.ConvertToBool(obj);
                        break;
                    case "EqualityComparer":
                        eC = sI.ConvertToIEqualityComparer<T>(n, obj);
                        break;
                    // Unknown roles are ignored without any error report, unlike most commands in
                    // this class, which call Steerer.Error.
                    default:
                        break;
                }
            }

            // The inheritance wrapper is built only when a filter exists and inheritance is
            // requested. The forest passed in may still be null at this point.
            if (filter != null& inheritProperty)
            {
                filter = GetInheritProperty<T>(filter, forest, eC, inheritProperty, inheritTrue,
                    refCount);
            }

            // Success requires both a forest and a filter. Callers use a false result to skip
            // building the filtered or flattened forest.
            return (forest != null && filter != null);
        }
    }
}
