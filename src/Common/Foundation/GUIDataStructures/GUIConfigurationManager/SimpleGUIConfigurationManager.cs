/*
 * Holds a GUI configuration as dictionaries of functors, keyed by name and, depending on the kind,
 * also by element type, type pair, relation name or map name. The dictionaries are filled through
 * the public Add and Set methods or by interpreting XML configuration files with a
 * SimpleInterpreter. Create builds an instance, registers the interpreter commands, runs an
 * optional initializer and then interprets each file, so every command a file uses must be
 * registered before that file is read. Each command handler collects names, interprets the
 * remaining children by their role attribute, wraps the result into a functor of an
 * IFunction<string, object> of arguments, and stores it. The Get…1 overrides look a functor up,
 * call it through Apply with the caller's arguments and cast the result.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using System.Xml;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using System.Linq;
using torneTec.Common.Foundation.GUIDataStructures.ToolTipInfo;
using torneTec.Common.Foundation.GUIDataStructures.Column;
using torneTec.Common.Foundation.BasicDataStructures.ReadSet;
using System.IO;

namespace torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager
{
    /// <summary>
    /// Implementation of <see cref="IGUIConfigurationManager"/>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleGUIConfigurationManager :
        GUIConfigurationManagerBase
    {
        /// <summary>
        /// Property functors, keyed first by the pair (element type T, value type R) and then by
        /// name. Every stored functor returns object, and GetProperty1 casts the result back to
        /// IProperty&lt;T, R&gt;. Because the key holds both types exactly, a property registered
        /// with R = object is not found by a lookup with R = string.
        /// </summary>
        private ExtendedDictionary<Pair<Type, Type>,
            InheritDictionary<string, Functor<
            IFunction<string, object>, object>>> propertyDictionary;
        /// <summary>
        /// Forest functors, keyed by forest element type and then by name; filled by
        /// AddForestFunctor and the SetForest command, read by GetForest1.
        /// </summary>
        private ExtendedDictionary<Type,
            InheritDictionary<string, Functor<
            IFunction<string, object>, object>>> forestDictionary;
        /// <summary>
        /// Role-name lists, keyed by element type and then by forest or chain name. Both
        /// InterpretSetForest and InterpretSetSignalChain write here from their ContentRoles
        /// attribute, so a forest and a signal chain with the same T and name write to the same
        /// entry.
        /// </summary>
        private ExtendedDictionary<Type,
            InheritDictionary<string, IEnumerable<string>>> hierarchyRoleDictionary;
        /// <summary>
        /// Column-forest functors, keyed by element type and then by name; each stored functor
        /// yields an IForest&lt;IColumn&lt;T&gt;&gt; typed as object and is cast back by
        /// GetColumns1.
        /// </summary>
        private ExtendedDictionary<Type,
            InheritDictionary<string, Functor<
            IFunction<string, object>, object>>> columnsDictionary;
        /// <summary>
        /// Signal-chain functors, keyed by the chain's element type and then by name; each yields
        /// an ISignalChain&lt;T&gt; typed as object.
        /// </summary>
        private ExtendedDictionary<Type,
            InheritDictionary<string, Functor<
            IFunction<string, object>, object>>> signalChainDictionary;
        /// <summary>
        /// Settings adjusters, keyed by name only. Each entry turns arguments into an adjuster that
        /// maps (part name, current value) to the value to use.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, Functor<string, object, object>>> settingsAdjusterDictionary;
        /// <summary>
        /// Relation functors, keyed by relation name and then by entity name; each yields a read
        /// set of string tuples.
        /// </summary>
        private ExtendedDictionary<string,
            InheritDictionary<string, Functor<
            IFunction<string, object>, IReadSet<NTuple<string>>>>> relationDictionary;
        /// <summary>
        /// Arbitrary object functors grouped into named maps; the SetObject command uses the empty
        /// string as map name when none is given.
        /// </summary>
        private ExtendedDictionary<string,
            InheritDictionary<string, Functor<
            IFunction<string, object>, object>>> objectDictionary;
        /// <summary>
        /// Factories for context-menu functors, keyed by entity name: given arguments, an entry
        /// returns the functor that builds a ContextMenuStrip for a sender and event.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, Functor<
            object, ViewControllerEventArgs, ContextMenuStrip>>> contextMenuStripFunctorDictionary;
        /// <summary>
        /// Factories for tool-tip functors, keyed by entity name, in the same two-stage shape as
        /// the context-menu dictionary.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, Functor<
            object, ViewControllerEventArgs, IToolTipInfo>>> toolTipInfoFunctorDictionary;

        /// <summary>
        /// Handler factories for click and drag events, keyed by entity name; each maps arguments
        /// to an event handler. The matching interpreter commands hold these dictionary instances
        /// from the moment they are registered.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> clickFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> doubleClickFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> dragDropFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> dragEnterFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> dragLeaveFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> dragOverFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> giveFeedbackDragFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> queryContinueDragFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> startDragFunctorDictionary;
        /// <summary>
        /// Factories for IViewControllerDragDrop objects; GetViewControllerDragDrop1 falls back to
        /// the base class when the lookup yields nothing.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, IViewControllerDragDrop>>
            viewControllerDragDropDictionary;

        /// <summary>
        /// Handler factories for keyboard and mouse events, in the same shape as the click and drag
        /// dictionaries above.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> keyDownFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> keyUpFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> keyPressFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> mouseDownFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> mouseUpFunctorDictionary;
        private InheritDictionary<string, Functor<
            IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>>> mouseMoveFunctorDictionary;
        /// <summary>
        /// Factories for IViewControllerMouse objects; GetViewControllerMouse1 falls back to the
        /// base class when the lookup yields nothing.
        /// </summary>
        private InheritDictionary<string, Functor<
            IFunction<string, object>, IViewControllerMouse>>
            viewControllerMouseDictionary;

        /// <summary>
        /// Turns a property into a column, given arguments, the element type and the property. Only
        /// the property-forest branch of GetAsColumnForestFunctor calls it; the field is null until
        /// SetCreateIColumnFromIProppertyFunctor runs, and it is read when a column list is built,
        /// so it must be set by then.
        /// </summary>
        private Functor<IFunction<string, object>, Type, object, object> createIColumnFromIProppertyFunctor;

        /// <summary>
        /// Per-element-type overrides for turning an IProperty&lt;T, object&gt; into a column.
        /// GetColumnForProperty uses PropertyColumn&lt;T&gt; when the lookup for typeof(T) gives no
        /// functor.
        /// </summary>
        private ExtendedDictionary<Type, Functor<IFunction<string, object>, object, object>> getColumnForPropertyFunctors;

        /// <summary>
        /// Create a new instance using the given initializer and using all
        /// files in the start directory matching the given file extension
        /// </summary>
        /// <param name="initializer">Initializer to be called</param>
        /// <param name="namePattern">Pattern of file names to be interpreted</param>
        /// <returns>The created instance</returns>
        public static IGUIConfigurationManager Create(VoidFunctor<SimpleInterpreter, IGUIConfigurationManager> initializer,
            string namePattern)
        {
            // Only files directly in the application's startup directory are searched, using
            // namePattern as a file-system search pattern for DirectoryInfo.GetFiles; the files
            // are interpreted in the order GetFiles returns them.
            DirectoryInfo di = new DirectoryInfo(Application.StartupPath);
            FileInfo[] fileNames = di.GetFiles(namePattern);
            return Create(initializer, fileNames);
        }

        /// <summary>
        /// Create a new instance using the given initializer and files
        /// </summary>
        /// <param name="initializer">Initializer to be called</param>
        /// <param name="files">Files to be interpreted</param>
        /// <returns>The created instance</returns>
        public static IGUIConfigurationManager Create(VoidFunctor<SimpleInterpreter, IGUIConfigurationManager> initializer,
            IEnumerable<FileInfo> files)
        {
            SimpleInterpreter sI = new SimpleInterpreter();
            SimpleGUIConfigurationManager gUICM = new SimpleGUIConfigurationManager();

            // Standard commands are registered before the initializer runs, so the initializer can
            // add program-specific commands beside them. Create calls neither
            // RegisterTypedStandardInterpreterCommands overload itself; an initializer can do so
            // for each element type it needs, which makes SetForest, SetColumns, SetSignalChain
            // and SetProperty available to the files.
            gUICM.RegisterStandardInterpreterCommands(sI);

            // use initialization function to register commands that are specific to the program
            if (initializer != null)
            {
                initializer(sI, gUICM);
            }

            // All files are interpreted on the same interpreter and the same manager, so a later
            // file writes into the same dictionaries as an earlier one and uses the same
            // registered commands.
            foreach (FileInfo file in files)
            {
                sI.Interpret(file.FullName);
            }

            return gUICM;
        }

        /// <summary>
        /// Replaces eD with an empty two-level dictionary whose default function creates an empty
        /// inner InheritDictionary for any outer key. That way code such as
        /// propertyDictionary[key][name] = f can write without first creating the inner level, and
        /// a getter can index two levels deep for a key never written.
        /// </summary>
        private void InitExtendedDictionary<T, R>(ref ExtendedDictionary<T,
            InheritDictionary<string, R>> eD)
        {
            eD = new ExtendedDictionary<T, InheritDictionary<string, R>>();
            eD.SetDefaultFunction(delegate(T a)
            {
                return new InheritDictionary<string, R>();
            }
            );
            // The Add and Set methods write into the inner dictionary the outer indexer hands
            // back; this only works if that created dictionary is kept for its key rather than
            // made afresh on the next lookup, which is what this flag is set for.
            eD.CacheCaculatedValue = true;
        }

        /// <summary>
        /// Calls f with args, or returns defaultValue when no functor is stored. The getters use it
        /// so a missing entry gives null, or for settings adjusters an identity function, while a
        /// stored functor that itself returns null passes that null through unchanged.
        /// </summary>
        private T Apply<T>(Functor<IFunction<string, object>, T> f, IFunction<string, object> args,
            T defaultValue)
        {
            if (f == null)
            {
                return defaultValue;
            }
            return f(args);
        }

        /// <summary>
        /// Converts a relation value into a tuple. An NTuple&lt;string&gt; is returned as it is, a
        /// single string becomes a one-element tuple, any other sequence of strings becomes a tuple
        /// of its items in order, and anything else gives null. For example, the string "x" yields
        /// a tuple holding just "x".
        /// </summary>
        private NTuple<string> GetAsStringNTuple(object obj)
        {
            NTuple<string> s = obj as NTuple<string>;
            if (s != null)
            {
                return s;
            }
            string p = obj as string;
            if (p != null)
            {
                return NTuple<string>.Create(p);
            }
            IEnumerable<string> re = obj as IEnumerable<string>;
            if (re != null)
            {
                return new NTuple<string>(re);
            }
            return null;
        }

        private IProperty<T, R> GetAsProperty<
            T, R>(SimpleInterpreter sI, XmlNode node, object obj)
        {
            // Plain cast: a value of another type raises InvalidCastException while the file is
            // being interpreted, and null passes through as null. GetAsForest, GetAsColumnForest
            // and GetAsSignalChain follow the same rule.
            return (IProperty<T, R>)obj;
        }

        private IForest<T> GetAsForest<T>(object obj)
        {
            return (IForest<T>)obj;
        }

        private IForest<IColumn<T>> GetAsColumnForest<T>(IFunction<string, object> args,
            object obj)
        {
            return (IForest<IColumn<T>>)obj;
        }

        /// <summary>
        /// Normalises the value of a TypedFunctor child of the SetColumns command into a functor
        /// from arguments to a column forest. Three shapes are accepted, checked in this order; any
        /// other value gives null, and the caller then adds nothing for that child.
        /// </summary>
        private Functor<IFunction<string, object>, IForest<IColumn<T>>> GetAsColumnForestFunctor<T>(
            object obj)
        {
            Functor<IFunction<string, object>, IForest<IColumn<T>>> f =
                obj as Functor<IFunction<string, object>, IForest<IColumn<T>>>;
            if (f != null)
            {
                return f;
            }
            Functor<IForest<IColumn<T>>> f1 = obj as Functor<IForest<IColumn<T>>>;
            if (f1 != null)
            {
                // A parameterless forest functor is wrapped so that it ignores the arguments.
                return delegate(IFunction<string, object> args1)
                {
                    return f1();
                }
                ;
            }
            Functor<IFunction<string, object>, IForest<IProperty<T, object>>> f2 =
                obj as Functor<IFunction<string, object>, IForest<IProperty<T, object>>>;
            if (f2 != null)
            {
                // A functor that yields a forest of properties is adapted: each call evaluates it
                // once with the arguments, returns null if it gives none, and otherwise builds a
                // forest of columns on top of the property forest.
                return delegate(IFunction<string, object> args1)
                {
                    IForest<IProperty<T, object>> pF = f2(args1);
                    if (pF == null)
                    {
                        return null;
                    }
                    // The delegate handed to FunctorBasedForest reads pF.TopNodes each time it
                    // runs and converts every top-level property through
                    // createIColumnFromIProppertyFunctor with typeof(T). The result is cast to
                    // IColumn<T>, so the converter must return a column of the same element type.
                    FunctorBasedForest<IColumn<T>> fBF =
                        new FunctorBasedForest<IColumn<T>>(delegate()
                        {
                            List<IColumn<T>> cols = new List<IColumn<T>>();
                            foreach (IProperty<T, object> prop in pF.TopNodes)
                            {
                                cols.Add((IColumn<T>)createIColumnFromIProppertyFunctor(args1, typeof(T), prop));
                            }
                            return cols;
                        }
                        );
                    // Relays any change of the property forest as a change of the column forest;
                    // the event arguments are not translated, RaiseEvent receives null.
                    VoidFunctor<IForest<IProperty<T, object>>,
                        ForestChangedEventArgs<IProperty<T, object>>> eH =
                        delegate(IForest<IProperty<T, object>> a, ForestChangedEventArgs<IProperty<T, object>> b)
                        {
                            fBF.RaiseEvent(null);
                            return;
                        }
                        ;
                    // Subscription to pF.Changed follows the column forest's Changed wrapper:
                    // ConnectFunctor adds eH and UnConnectFunctor removes it. Removal needs the
                    // very delegate that was added, which is why eH is kept in one variable
                    // instead of being written as two separate anonymous methods.
                    fBF.ChangedWrapper.ConnectFunctor =
                        delegate(object a)
                        {
                            pF.Changed += eH;
                            return;
                        }
                        ;
                    fBF.ChangedWrapper.UnConnectFunctor =
                        delegate(object a)
                        {
                            pF.Changed -= eH;
                            return;
                        }
                        ;
                    return fBF;
                }
                ;
            }
            return null;
        }

        /// <summary>
        /// Normalises the value of an untyped Functor child of SetColumns. A functor of arguments
        /// is used as it is, and a parameterless functor is wrapped to ignore the arguments;
        /// anything else gives null and the child is then skipped.
        /// </summary>
        private Functor<IFunction<string, object>, object> GetAsColumnForestFunctor(
            object obj)
        {
            Functor<IFunction<string, object>, object> f =
                obj as Functor<IFunction<string, object>, object>;
            if (f != null)
            {
                return f;
            }
            Functor<object> f1 = obj as Functor<object>;
            if (f1 != null)
            {
                return delegate(IFunction<string, object> a)
                {
                    return f1();
                }
                ;
            }
            return null;
        }

        /// <summary>
        /// Converts a Column child to a column. The checks run in order, so a value that is both an
        /// IColumn&lt;T&gt; and a property is used as a column. A property of T goes through
        /// GetColumnForProperty, and a property over IEnumerable&lt;T&gt; becomes a hierarchy
        /// column; anything else yields null, which the caller still adds as a column.
        /// </summary>
        private IColumn<T> GetAsColumn<T>(IFunction<string, object> args,
            object obj)
        {
            IColumn<T> c = obj as IColumn<T>;
            if (c != null)
            {
                return c;
            }
            IProperty<T, object> p = obj as IProperty<T, object>;
            if (p != null)
            {
                return GetColumnForProperty(args, p);
            }
            IProperty<IEnumerable<T>, object> r = obj as IProperty<IEnumerable<T>, object>;
            if (r != null)
            {
                return GetHierarchyColumnForProperty(args, r);
            }
            return null;
        }

        /// <summary>
        /// A functor yielding a property of T is wrapped so that each result becomes a column
        /// through GetColumnForProperty with the same arguments. Otherwise obj is cast directly:
        /// null gives null, which the caller skips, and a functor of another type raises
        /// InvalidCastException.
        /// </summary>
        private Functor<IFunction<string, object>, IColumn<T>> GetAsColumnFunctor<T>(
            object obj)
        {
            Functor<IFunction<string, object>, IProperty<T, object>> p =
                obj as Functor<IFunction<string, object>, IProperty<T, object>>;
            if (p != null)
            {
                return delegate(IFunction<string, object> args)
                {
                    return GetColumnForProperty(args, p(args));
                }
                ;
            }
            return (Functor<IFunction<string, object>, IColumn<T>>)obj;
        }

        private ISignalChain<T> GetAsSignalChain<
            T>(object obj)
        {
            return (ISignalChain<T>)obj;
        }

        private Type GetAsType<T>(object obj)
        {
            return (Type)obj;
        }

        private Functor<object, ViewControllerEventArgs,
            ContextMenuStrip> GetAsContextMenuStripFunctor(object obj)
        {
            // Uses as: a value of another type yields null, and the Constant role then stores a
            // factory that always returns null.
            return obj as Functor<object, ViewControllerEventArgs, ContextMenuStrip>;
        }

        /// <summary>
        /// Accepts a functor that already yields IToolTipInfo, or one yielding any object. For the
        /// latter each result is adapted: null stays null, an IToolTipInfo passes through, and
        /// anything else becomes a SimpleToolTipInfo built from its ToString(); a functor returning
        /// the string "Row 3" thus gives a tool tip built from "Row 3". Other values give null.
        /// </summary>
        private Functor<object, ViewControllerEventArgs,
            IToolTipInfo> GetAsToolTipInfoFunctor(object obj)
        {
            Functor<object, ViewControllerEventArgs, IToolTipInfo> r =
                obj as Functor<object, ViewControllerEventArgs, IToolTipInfo>;
            if (r != null)
            {
                return r;
            }
            Functor<object, ViewControllerEventArgs, object> f =
                obj as Functor<object, ViewControllerEventArgs, object>;
            if (f != null)
            {
                return delegate(object sender, ViewControllerEventArgs eA)
                {
                    object s = f(sender, eA);
                    if (s == null)
                    {
                        return null;
                    }
                    IToolTipInfo iTI = s as IToolTipInfo;
                    if (iTI != null)
                    {
                        return iTI;
                    }
                    return new SimpleToolTipInfo(s.ToString());
                }
                ;
            }
            return null;
        }

        private VoidFunctor<object, ViewControllerEventArgs> GetAsViewControllerEventHandler(
            object obj)
        {
            // Uses as: a Constant of another type gives a handler factory that always yields null.
            return obj as VoidFunctor<object, ViewControllerEventArgs>;
        }

        /// <summary>
        /// Looks up an override for typeof(T). When one is registered, its result is cast to
        /// IColumn&lt;T&gt;, so it must produce a column of the same element type; otherwise a
        /// PropertyColumn&lt;T&gt; wraps the property directly. args is null when this is reached
        /// for a Column child of SetColumns.
        /// </summary>
        private IColumn<T> GetColumnForProperty<T>(IFunction<string, object> args,
            IProperty<T, object> prop)
        {
            Functor<IFunction<string, object>, object, object> f =
                getColumnForPropertyFunctors[typeof(T)];
            if (f != null)
            {
                return (IColumn<T>)f(args, prop);
            }
            return new PropertyColumn<T>(prop);
        }

        private IColumn<T> GetHierarchyColumnForProperty<T>(IFunction<string, object> args, IProperty<IEnumerable<T>, object> prop)
        {
            // A property whose element is a sequence of T always maps to
            // HierarchyPropertyColumn<T>; the per-type overrides in getColumnForPropertyFunctors
            // do not apply here.
            return new HierarchyPropertyColumn<T>(prop);
        }

        /// <summary>
        /// Add functor returning a property
        /// </summary>
        /// <typeparam name="T">Element type of property</typeparam>
        /// <typeparam name="R">Value type of property</typeparam>
        /// <param name="name">Name of the property</param>
        /// <param name="f">Functor to calculate the property from arguments in the
        /// first argument and the optionally the context in the second argument</param>
        public void AddPropertyFunctor<T, R>(IEnumerable<string> name,
            Functor<IFunction<string, object>, IProperty<T, R>> f)
        {
            // The typed functor is wrapped into one returning object so that every entry in
            // propertyDictionary has the same type. f runs again on each lookup, and GetProperty1
            // casts its result back.
            Functor<IFunction<string, object>, object> func =
                delegate(IFunction<string, object> args)
                {
                    return f(args);
                }
                ;
            propertyDictionary[new Pair<Type, Type>(typeof(T),
                typeof(R))][name] = func;
        }

        /// <summary>
        /// Add functor returning a forest
        /// </summary>
        /// <typeparam name="T">Element type of propery</typeparam>
        /// <param name="name">Name of the property</param>
        /// <param name="f">Functor to calculate the property from arguments in the
        /// first argument and the optionally the context in the second argument</param>
        public void AddForestFunctor<T>(IEnumerable<string> name,
            Functor<IFunction<string, object>, IForest<T>> f)
        {
            // Same wrapping as AddPropertyFunctor, keyed by typeof(T) alone.
            Functor<IFunction<string, object>, object> func =
                delegate(IFunction<string, object> args)
                {
                    return f(args);
                }
                ;
            forestDictionary[typeof(T)][name] = func;
        }

        /// <summary>
        /// Add names of roles to use for hierachy columns for an forest
        /// </summary>
        /// <typeparam name="T">Element type of the forest</typeparam>
        /// <param name="name">Name of the forest (not the name of a hierarchy column)</param>
        /// <param name="roles">Names of roles to consider for consecutive calls
        /// to GetIProperty</param>
        public void AddHierarchyRole<T>(IEnumerable<string> name,
            IEnumerable<string> roles)
        {
            // GetHierarchyRoles returns this sequence for the same T and name; it is stored as a
            // value, not as a functor, so no arguments are involved.
            hierarchyRoleDictionary[typeof(T)][name] = roles;
        }

        /// <summary>
        /// Add functor for creation of IForest&lt;IColumn&lt;T&gt; functors
        /// </summary>
        /// <typeparam name="T">Element type of properties</typeparam>
        /// <param name="name">Name of the property</param>
        /// <param name="f">Functor to calculate the property from arguments in the
        /// first argument and the optionally the context in the second argument</param>
        public void AddColumnsFunctor<T>(IEnumerable<string> name,
            Functor<IFunction<string, object>, IForest<IColumn<T>>> f)
        {
            // Same wrapping as AddPropertyFunctor; GetColumns1 casts the result back to
            // IForest<IColumn<T>>.
            Functor<IFunction<string, object>, object> func =
                delegate(IFunction<string, object> args)
                {
                    return f(args);
                }
                ;
            columnsDictionary[typeof(T)][name] = func;
        }

        /// <summary>
        /// Add functor for creation of ISignalChain&lt;T&gt; instances
        /// </summary>
        /// <typeparam name="T">Element type of the chain</typeparam>
        /// <param name="name">Name of the chain</param>
        /// <param name="f">Functor to calculate the chain from arguments in the
        /// first argument and the optionally the context in the second argument</param>
        public void AddSignalChainFunctor<T>(IEnumerable<string> name,
            Functor<IFunction<string, object>, ISignalChain<T>> f)
        {
            // Same wrapping as AddPropertyFunctor; GetSignalChain1 casts the result back to
            // ISignalChain<T>.
            Functor<IFunction<string, object>, object> func =
                delegate(IFunction<string, object> args)
                {
                    return f(args);
                }
                ;
            signalChainDictionary[typeof(T)][name] = func;
        }

        /// <summary>
        /// Add functor for relations (e.g., properties between columns, ...)
        /// </summary>
        /// <param name="relation">Name of the relation</param>
        /// <param name="name">Name of the entity on the one side of the relation</param>
        /// <param name="f">Functor calculating the other side of the relation</param>
        public void AddRelatedFunctor(string relation, IEnumerable<string> name,
            Functor<IFunction<string, object>, IReadSet<NTuple<string>>> f)
        {
            // Stores f as it is; unlike the SetRelation command with KeepExisting, this does not
            // merge with whatever is already stored for the relation and name.
            relationDictionary[relation][name] = f;
        }

        /// <summary>
        /// Add functor for arbitrary objects
        /// </summary>
        /// <param name="mapName">Name of the map to store the functor in</param>
        /// <param name="name">Name of the functor</param>
        /// <param name="f">Functor returning the object when called with a function
        /// returning parameters as first argument</param>
        public void AddObjectFunctor(string mapName, IEnumerable<string> name,
            Functor<IFunction<string, object>, object> f)
        {
            // The map is created on first use by the outer dictionary's default function, so any
            // map name can be used without preparation.
            objectDictionary[mapName][name] = f;
        }

        /// <summary>
        /// Add context menu strip for named entity
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <param name="f">Functor returning a context menu strip obtaining an
        /// IFunction&lt;string, object&gt; of arguments as its first input and a
        /// ViewControllerEventArgs as its second input
        /// </param>
        public void AddContextMenuStripFunctorFunctor(IEnumerable<string> name,
            Functor<IFunction<string, object>, Functor<
            object, ViewControllerEventArgs, ContextMenuStrip>> f)
        {
            // Stored without wrapping, since the dictionary already holds functors of exactly this
            // type; the click and double-click methods below store their functors the same way.
            contextMenuStripFunctorDictionary[name] = f;
        }

        /// <summary>
        /// Add tool tip info for named entity
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <param name="f">Functor obtaining an IFunction&lt;string, object&gt; of arguments
        /// and returning a functor that calculates the tool tip info
        /// </param>
        public void AddToolTipInfoFunctor(IEnumerable<string> name,
            Functor<IFunction<string, object>, Functor<
            object, ViewControllerEventArgs, IToolTipInfo>> f)
        {
            toolTipInfoFunctorDictionary[name] = f;
        }

        /// <summary>
        /// Add click event handler
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <param name="f">Functor obtaining an IFunction&lt;string, object&gt; of arguments
        /// and returning the event handler
        /// </param>
        public void AddClickFunctorFunctor(IEnumerable<string> name,
            Functor<IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>> f)
        {
            clickFunctorDictionary[name] = f;
        }

        /// <summary>
        /// Add double click event handler
        /// </summary>
        /// <param name="name">Name of the entity</param>
        /// <param name="f">Functor obtaining an IFunction&lt;string, object&gt; of arguments
        /// and returning the event handler
        /// </param>
        public void AddDoubleClickFunctorFunctor(IEnumerable<string> name,
            Functor<IFunction<string, object>, VoidFunctor<
            object, ViewControllerEventArgs>> f)
        {
            doubleClickFunctorDictionary[name] = f;
        }

        /// <summary>
        /// Add functor creating IColumn&lt;T&gt;
        /// </summary>
        /// <typeparam name="T">Element type of property for which to create a column</typeparam>
        /// <param name="f">Functor obtaining an
        /// IFunction&lt;string, object&gt; as its first and IProperty&lt;T, object&gt; as its second argument
        /// </param>
        public void AddColumnForPropertyFunctor<T>(
            Functor<IFunction<string, object>, object, object> f)
        {
            // Registered per element type. GetColumnForProperty calls f with the arguments and an
            // IProperty<T, object>, then casts the result to IColumn<T>, so f must return a column
            // of this T.
            getColumnForPropertyFunctors[typeof(T)] = f;
        }

        /// <summary>
        /// Add functor obtaining
        /// creating IColumn&lt;T&gt;
        /// </summary>
        /// <param name="f">Functor obtaining an
        /// IFunction&lt;string, object&gt; as its first and object as its second argument
        /// </param>
        public void SetCreateIColumnFromIProppertyFunctor(
            Functor<IFunction<string, object>, Type, object, object> f)
        {
            // Used only when a SetColumns TypedFunctor child yields a forest of properties; a
            // later call replaces the converter for every such forest that has not yet built its
            // columns.
            createIColumnFromIProppertyFunctor = f;
        }

        /// <summary>
        /// Clear all registered properties, forests, columns and relations.
        /// </summary>
        public void Clear()
        {
            // Each two-level dictionary is rebuilt with a default inner dictionary, which lets the
            // getters index two levels deep without null checks.
            InitExtendedDictionary(ref propertyDictionary);
            InitExtendedDictionary(ref forestDictionary);
            InitExtendedDictionary(ref hierarchyRoleDictionary);
            InitExtendedDictionary(ref columnsDictionary);
            InitExtendedDictionary(ref relationDictionary);
            InitExtendedDictionary(ref objectDictionary);
            InitExtendedDictionary(ref signalChainDictionary);

            // Commands made by SetViewControllerEventHandlerDocumentedCommand and
            // SetViewControllerInstanceDocumentedCommand hold the dictionary instances that
            // existed when they were registered. After a later Clear they still write into those
            // old instances while the getters read these new ones, so commands need to be
            // registered after the last Clear.
            settingsAdjusterDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, Functor<string, object, object>>>();
            contextMenuStripFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, Functor<
                object, ViewControllerEventArgs, ContextMenuStrip>>>();
            toolTipInfoFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, Functor<
                object, ViewControllerEventArgs, IToolTipInfo>>>();

            clickFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            doubleClickFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            dragDropFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            dragEnterFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            dragLeaveFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            dragOverFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            giveFeedbackDragFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            queryContinueDragFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            startDragFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            viewControllerDragDropDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, IViewControllerDragDrop>>();

            keyDownFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            keyUpFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            keyPressFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            mouseDownFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            mouseUpFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            mouseMoveFunctorDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>();
            viewControllerMouseDictionary = new InheritDictionary<string, Functor<
                IFunction<string, object>, IViewControllerMouse>>();

            // Created without a default function; GetColumnForProperty checks its lookup result
            // for null and then uses PropertyColumn<T>.
            getColumnForPropertyFunctors =
                new ExtendedDictionary<Type, Functor<IFunction<string, object>, object, object>>();
        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        public SimpleGUIConfigurationManager()
        {
            // Clear doubles as the initialiser: no dictionary field has an initialiser of its own.
            Clear();
        }

        /// <summary>
        /// Registers interpreter commands for interpreting configurations
        /// </summary>
        /// <param name="sI">SimpleInterpreter to use</param>
        public void RegisterStandardInterpreterCommands(SimpleInterpreter sI)
        {
            // The identity converter keeps every command name as written, for example
            // "ConfigurationManagerSetObject".
            RegisterStandardInterpreterCommands(sI, delegate(string name)
            {
                return name;
            }
            );
        }

        /// <summary>
        /// Registers interpreter commands for interpreting configurations (with a
        /// functor given that converts command names for configuration manager commands)
        /// </summary>
        /// <param name="sI">SimpleInterpreter to use</param>
        /// <param name="nC">Functor that transforms command name based on intendend purpose</param>
        public override void RegisterStandardInterpreterCommands(SimpleInterpreter sI,
            Functor<string, string> nC)
        {
            // Base commands are registered first; every name below passes through nC, so a caller
            // can give all of them a common prefix or suffix.
            base.RegisterStandardInterpreterCommands(sI, nC);

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetSettingsAdjuster"),
                SetSettingsAdjusterDocumentedCommand());

            // SetRelation is registered as a full functor over the raw XML node rather than
            // through a DocumentedCommand.
            sI.AddFullInterpreterFunctor(nC("ConfigurationManagerSetRelation"),
                delegate(SimpleInterpreter mySI, XmlNode node)
                {
                    return InterpretSetRelation(node, mySI);
                }
                );

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetObject"),
                SetObjectDocumentedCommand());

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetContextMenuStripFunctor"),
                SetContextMenuStripFunctorDocumentedCommand());

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetToolTipInfoFunctor"),
                SetToolTipInfoFunctorDocumentedCommand());

            // Each event command receives its own dictionary instance now, at registration; the
            // second argument only becomes part of the command's description.
            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetClickEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                clickFunctorDictionary, "Click"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetDoubleClickEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                doubleClickFunctorDictionary, "DoubleClick"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetDragDropEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                dragDropFunctorDictionary, "DragDrop"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetDragEnterEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                dragEnterFunctorDictionary, "DragEnter"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetDragLeaveEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                dragLeaveFunctorDictionary, "DragLeave"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetDragOverEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                dragOverFunctorDictionary, "DragOver"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetGiveFeedbackDragEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                giveFeedbackDragFunctorDictionary, "GiveFeedback"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetQueryContinueEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                queryContinueDragFunctorDictionary, "QueryContinue"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetStartDragEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                startDragFunctorDictionary, "StartDrag"));

            // The DragDrop and Mouse instance commands share one generic builder, with T taken
            // from the dictionary's type as IViewControllerDragDrop or IViewControllerMouse.
            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetViewControllerDragDrop"),
                SetViewControllerInstanceDocumentedCommand(
                viewControllerDragDropDictionary, "DragDrop"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetKeyDownEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                keyDownFunctorDictionary, "KeyDown"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetKeyUpEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                keyUpFunctorDictionary, "KeyUp"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetKeyPressEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                keyPressFunctorDictionary, "KeyPress"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetMouseDownEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                mouseDownFunctorDictionary, "MouseDown"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetMouseUpEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                mouseUpFunctorDictionary, "MouseUp"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetMouseMoveEventHandler"),
                SetViewControllerEventHandlerDocumentedCommand(
                mouseMoveFunctorDictionary, "MouseMove"));

            sI.AddInterpreterFunctor(nC(
                "ConfigurationManagerSetViewControllerMouse"),
                SetViewControllerInstanceDocumentedCommand(
                viewControllerMouseDictionary, "Mouse"));
        }

        /// <summary>
        /// Registers interpreter commands for interpreting configurations (for the case
        /// that the given simple interpreter was parameterized e.g., with the type of items
        /// before registering to this)
        /// </summary>
        /// <typeparam name="T">Element type of parameterized simple interpreter</typeparam>
        /// <param name="sI">SimpleInterpreter to use</param>
        /// <param name="nC">Functor that transforms command name based on intendend purpose</param>
        public override void RegisterTypedStandardInterpreterCommands<T>(SimpleInterpreter sI,
            Functor<string, string> nC)
        {
            // T is fixed when these commands are registered, so each element type needs its own
            // registration. The command names are fixed strings, so registering a second T on the
            // same interpreter needs an nC that yields different names, or both registrations use
            // the same name.
            base.RegisterTypedStandardInterpreterCommands<T>(sI, nC);

            sI.AddFullInterpreterFunctor(nC("ConfigurationManagerSetForest"),
                delegate(SimpleInterpreter mySI, XmlNode node)
                {
                    return InterpretSetForest<T>(node, mySI);
                }
                );

            sI.AddFullInterpreterFunctor(nC("ConfigurationManagerSetColumns"),
                delegate(SimpleInterpreter mySI, XmlNode node)
                {
                    return InterpretSetColumns<T>(node, mySI);
                }
                );

            sI.AddFullInterpreterFunctor(nC("ConfigurationManagerSetSignalChain"),
                delegate(SimpleInterpreter mySI, XmlNode node)
                {
                    return InterpretSetSignalChain<T>(node, mySI);
                }
                );
        }

        /// <summary>
        /// Registers interpreter commands for interpreting configurations (for the case
        /// that the given simple interpreter was parameterized e.g., with the type of items
        /// and the type of values before registering to this)
        /// </summary>
        /// <typeparam name="T">Element type of parameterized simple interpreter</typeparam>
        /// <typeparam name="R">Value type of parameterized simple interpreter</typeparam>
        /// <param name="sI">SimpleInterpreter to use</param>
        /// <param name="nC">Functor that transforms command name based on intendend purpose</param>
        public override void RegisterTypedStandardInterpreterCommands<T, R>(SimpleInterpreter sI,
            Functor<string, string> nC)
        {
            base.RegisterTypedStandardInterpreterCommands<T, R>(sI, nC);

            // Registers the SetProperty command for exactly one (T, R) pair; the command stores
            // under that pair regardless of what the file contains.
            sI.AddInterpreterFunctor(nC("ConfigurationManagerSetProperty"),
                GetInterpretSetProperty<T, R>());
        }

        /// <summary>
        /// Returns a <see cref="DocumentedCommand">DocumentedCommand</see> for interpreting
        /// a this new set property command.
        /// </summary>
        /// <typeparam name="T">Element type of the property to set</typeparam>
        /// <typeparam name="R">Value type of the property to set</typeparam>
        public DocumentedCommand GetInterpretSetProperty<T, R>()
        {
            // Builds the SetProperty command for one (T, R) pair; the command's result is the
            // functor it stored.
            DocumentedCommand d = new DocumentedCommand("Set IProperty in IGUIConfigurationManager");

            AddDefaultArguments(d);
            AddDefaultArguments1<IProperty<T, R>>(d);
            d.SetReturn<Functor<IFunction<string, object>, object>>(
                "Functor set to create IProperty for Args", null);
            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                // Names come from the node's attributes first; children for which GetNameFromChild
                // returns true receive the same list and are not interpreted as values.
                IList<string> names = GetNamesFromAttributes(node, sI);

                // Each value child replaces func, so with several of them the last one wins; with
                // none, or with a TypedFunctor of the wrong type, null is stored under the names
                // and GetProperty1 then returns null.
                Functor<IFunction<string, object>, object> func = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (!GetNameFromChild(child, sI, names))
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "Constant":
                                {
                                    // A Constant is cast at once, so a wrong type fails while the
                                    // file is read; the same property instance is then returned
                                    // for every call, whatever the arguments.
                                    IProperty<T, R> prop = GetAsProperty<T, R>(sI, child, obj);
                                    func = delegate(IFunction<string, object> args)
                                    {
                                        return prop;
                                    }
                                    ;
                                }
                                break;
                            case "TypedFunctor":
                                {
                                    // The typed functor is wrapped so it fits the object-returning
                                    // dictionary; a value of another type leaves func null.
                                    Functor<IFunction<string, object>, IProperty<T, R>> f =
                                        obj as Functor<IFunction<string, object>, IProperty<T, R>>;
                                    if (f != null)
                                    {
                                        func = delegate(IFunction<string, object> args)
                                        {
                                            return f(args);
                                        }
                                        ;
                                    }
                                    else
                                    {
                                        func = null;
                                    }
                                }
                                break;
                            case "Functor":
                                // An untyped Functor is stored as it is. Its result is only cast
                                // when GetProperty1 is called, and a result of another type then
                                // raises InvalidCastException there.
                                func = obj as Functor<IFunction<string, object>, object>;
                                break;
                            default:
                                // After Steerer.Error returns, the loop continues with the next
                                // child, and func keeps whatever an earlier child set.
                                sI.Steerer.Error(
                                    "GetInterpretSetProperty<T, R>: Unexpected child role",
                                    sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                }

                // Keyed by the (T, R) pair this command was built for, which is the same key
                // GetProperty1 builds for a lookup.
                propertyDictionary[
                    new Pair<Type, Type>(typeof(T), typeof(R))][names] = func;
                return func;
            }
            );
            return d;
        }

        /// <summary>
        /// Helper function for forest interpretation that is specific for the type of
        /// items stored in the forest.
        /// </summary>
        /// <typeparam name="T">Element type of parameterized simple interpreter</typeparam>
        /// <param name="node">XML node containing the command</param>
        /// <param name="sI">SimpleInterpreter to use</param>
        public object InterpretSetForest<T>(XmlNode node, SimpleInterpreter sI)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);
            // ContentRoles is optional. When present it is split by SplitString and stored as the
            // forest's hierarchy roles under the same T and names, after the forest itself.
            string hierarchyRoleNames = sI.GetStringAttribute(node, "ContentRoles", null);
            IEnumerable<string> hierarchyRoles = (hierarchyRoleNames != null)
                ? SplitString(hierarchyRoleNames) : null;

            Functor<IFunction<string, object>, object> func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                // Cast at once; the same forest instance is returned for every
                                // call, whatever the arguments.
                                IForest<T> forest = GetAsForest<T>(obj);
                                func = delegate(IFunction<string, object> a)
                                {
                                    return forest;
                                }
                                ;
                            }
                            break;
                        case "TypedFunctor":
                            {
                                // The typed functor is wrapped into an object-returning one; a
                                // value of another type leaves func null.
                                Functor<IFunction<string, object>, IForest<T>> f =
                                    obj as Functor<IFunction<string, object>, IForest<T>>;
                                if (f != null)
                                {
                                    func = delegate(IFunction<string, object> a)
                                    {
                                        return f(a);
                                    }
                                    ;
                                }
                                else
                                {
                                    func = null;
                                }
                            }
                            break;
                        case "Functor":
                            // Stored unchecked; GetForest1 casts its result to IForest<T> on each
                            // lookup.
                            func = obj as Functor<IFunction<string, object>, object>;
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetForest<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // A null func is stored too, so GetForest1 then returns null for these names.
            forestDictionary[typeof(T)][names] = func;
            if (hierarchyRoles != null)
            {
                AddHierarchyRole<T>(names, hierarchyRoles);
            }
            return func;
        }

        /// <summary>
        /// Flushes the pending single-column functors into one forest functor. The list is copied
        /// and then cleared: the new functor closes over the copy, so clearing the caller's list
        /// for the next group does not empty the group just added. Each call of the added functor
        /// evaluates every column functor with its arguments and wraps the results, in order, in a
        /// StoreTopNodesEnumerableForestBase.
        /// </summary>
        private void AddForestFunctorsForColumnFunctors<T>(List<Functor<IFunction<string, object>, object>> forestFunctors,
            List<Functor<IFunction<string, object>, IColumn<T>>> colFunctors)
        {
            // An empty group adds nothing, so the flushes before each forest child and at the end
            // have no effect when no columns are pending.
            if (colFunctors.Count == 0)
            {
                return;
            }
            List<Functor<IFunction<string, object>, IColumn<T>>> colFunctorsCopy =
                new List<Functor<IFunction<string, object>, IColumn<T>>>(colFunctors);
            colFunctors.Clear();
            forestFunctors.Add(delegate(IFunction<string, object> args1)
            {
                List<IColumn<T>> cols = new List<IColumn<T>>();
                foreach (Functor<IFunction<string, object>, IColumn<T>> f in colFunctorsCopy)
                {
                    cols.Add(f(args1));
                }
                return new StoreTopNodesEnumerableForestBase<IColumn<T>>(cols);
            }
            );
        }

        /// <summary>
        /// Helper function for columns interpretation that is specific for the type of
        /// items stored in the forest.
        /// </summary>
        /// <typeparam name="T">Element type of parameterized simple interpreter</typeparam>
        /// <param name="node">XML node containing the command</param>
        /// <param name="sI">SimpleInterpreter to use</param>
        public object InterpretSetColumns<T>(XmlNode node, SimpleInterpreter sI)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);

            // forestFunctors holds one entry per forest in document order; colFunctors gathers
            // consecutive Column and ColumnFunctor children until a forest child or the end of the
            // node flushes them into one forest. For children Column A, Column B, Constant F,
            // ColumnFunctor C the result is three forests: (A, B), then F, then (C).
            List<Functor<IFunction<string, object>, object>> forestFunctors =
                new List<Functor<IFunction<string, object>, object>>();
            List<Functor<IFunction<string, object>, IColumn<T>>> colFunctors =
                new List<Functor<IFunction<string, object>, IColumn<T>>>();

            // eArgs stays null throughout this method, so Column children are converted with null
            // arguments, including any column-for-property override they reach.
            IFunction<string, object> eArgs = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                // Pending columns are flushed before the forest is added, so
                                // columns written before F stay before it.
                                AddForestFunctorsForColumnFunctors(forestFunctors, colFunctors);
                                IForest<IColumn<T>> forest = GetAsColumnForest<T>(eArgs, obj);
                                forestFunctors.Add(delegate(IFunction<string, object> a)
                                {
                                    return forest;
                                }
                                );
                            }
                            break;
                        case "Column":
                            {
                                // The column is built once, here, and the same instance is
                                // returned on every call.
                                IColumn<T> col = GetAsColumn<T>(eArgs, obj);
                                colFunctors.Add(delegate(IFunction<string, object> a)
                                {
                                    return col;
                                }
                                );
                            }
                            break;
                        case "ColumnFunctor":
                            {
                                // A null result from GetAsColumnFunctor is skipped; otherwise the
                                // functor is kept and evaluated anew each time the forest is
                                // built.
                                Functor<IFunction<string, object>, IColumn<T>> col = GetAsColumnFunctor<T>(obj);
                                if (col != null)
                                {
                                    colFunctors.Add(col);
                                }
                            }
                            break;
                        case "TypedFunctor":
                            {
                                Functor<IFunction<string, object>, IForest<IColumn<T>>> f =
                                    GetAsColumnForestFunctor<T>(obj);
                                if (f != null)
                                {
                                    // The flush happens only when the child yields a usable
                                    // functor, so an unusable TypedFunctor child does not split
                                    // the pending columns into two groups.
                                    AddForestFunctorsForColumnFunctors(forestFunctors, colFunctors);
                                    Functor<IFunction<string, object>, object> f1 =
                                        delegate(IFunction<string, object> args1)
                                        {
                                            // Adapts the typed forest functor to the
                                            // object-returning type that forestFunctors holds.
                                            return f(args1);
                                        }
                                        ;
                                    forestFunctors.Add(f1);
                                }
                            }
                            break;
                        case "Functor":
                            {
                                Functor<IFunction<string, object>, object> f =
                                    GetAsColumnForestFunctor(obj);
                                if (f != null)
                                {
                                    AddForestFunctorsForColumnFunctors(forestFunctors, colFunctors);
                                    forestFunctors.Add(f);
                                }
                            }
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetColumns<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }
            // Final flush for columns that follow the last forest child, or for a node made only
            // of columns.
            AddForestFunctorsForColumnFunctors(forestFunctors, colFunctors);

            Functor<IFunction<string, object>, object> func = null;
            // No forests gives a null func; a single forest functor is stored as it is; two or
            // more are combined into one.
            if (forestFunctors.Count > 0)
            {
                if (forestFunctors.Count == 1)
                {
                    func = forestFunctors[0];
                }
                else
                {
                    // Each call evaluates every forest functor with the same arguments and casts
                    // each result to IForest<IColumn<T>>, so a Functor child yielding anything
                    // else raises InvalidCastException here. The forests are then added to a
                    // CombineForestsForest in document order.
                    func = delegate(IFunction<string, object> args1)
                    {
                        List<IForest<IColumn<T>>> fs = new List<IForest<IColumn<T>>>();
                        foreach (Functor<IFunction<string, object>, object> func1 in forestFunctors)
                        {
                            fs.Add((IForest<IColumn<T>>)func1(args1));
                        }

                        CombineForestsForest<IColumn<T>> comF = new CombineForestsForest<IColumn<T>>();
                        foreach (IForest<IColumn<T>> f in fs)
                        {
                            comF.AddForest(f);
                        }
                        return comF;
                    }
                    ;
                }
            }
            // Stored even when null, so GetColumns1 then returns null for these names.
            columnsDictionary[typeof(T)][names] = func;
            return func;
        }

        /// <summary>
        /// Helper function for signal chain interpretation that is specific for the type of
        /// values stored in the signal chain.
        /// </summary>
        /// <typeparam name="T">Element type of parameterized simple interpreter</typeparam>
        /// <param name="node">XML node containing the command</param>
        /// <param name="sI">SimpleInterpreter to use</param>
        public object InterpretSetSignalChain<T>(XmlNode node, SimpleInterpreter sI)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);
            // As in InterpretSetForest, optional ContentRoles are split and written to the same
            // hierarchy-role dictionary, keyed by the chain's T and names.
            string hierarchyRoleNames = sI.GetStringAttribute(node, "ContentRoles", null);
            IEnumerable<string> hierarchyRoles = (hierarchyRoleNames != null)
                ? SplitString(hierarchyRoleNames) : null;

            // Only Constant and Functor are accepted; unlike SetForest there is no TypedFunctor
            // role, so such a child is reported as unexpected.
            Functor<IFunction<string, object>, object> func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                // Cast at once; the same chain instance is returned for every
                                // call.
                                ISignalChain<T> sC = GetAsSignalChain<T>(obj);
                                func = delegate(IFunction<string, object> a)
                                {
                                    return sC;
                                }
                                ;
                            }
                            break;
                        case "Functor":
                            func = obj as Functor<IFunction<string, object>, object>;
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetSignalChain<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // Stored even when null, in which case GetSignalChain1 returns null for these names.
            signalChainDictionary[typeof(T)][names] = func;
            if (hierarchyRoles != null)
            {
                AddHierarchyRole<T>(names, hierarchyRoles);
            }
            return func;
        }

        /// <summary>
        /// Accepts a functor already of the adjuster-factory type, or an untyped functor of
        /// arguments whose result is checked on each call: an adjuster is used as it is, anything
        /// else, null included, is replaced by the identity adjuster. Any other value gives null.
        /// </summary>
        private static Functor<IFunction<string, object>, Functor<string, object, object>>
        ConvertToSettingsAdjusterFunctor(SimpleInterpreter sI, XmlNode node, object obj)
        {
            Functor<IFunction<string, object>, Functor<string, object, object>> f =
                obj as Functor<IFunction<string, object>, Functor<string, object, object>>;
            if (f != null)
            {
                return f;
            }
            Functor<IFunction<string, object>, object> f1 =
                obj as Functor<IFunction<string, object>, object>;
            if (f1 != null)
            {
                return delegate(IFunction<string, object> args)
                {
                    Functor<string, object, object> sFunctor1 =
                        f1(args) as Functor<string, object, object>;
                    if (sFunctor1 != null)
                    {
                        return sFunctor1;
                    }
                    // Identity adjuster: every part keeps its current value, so ("Width", 120)
                    // returns 120.
                    return delegate(string name1, object obj1)
                    {
                        return obj1;
                    }
                    ;
                }
                ;
            }
            return null;
        }

        private DocumentedCommand SetSettingsAdjusterDocumentedCommand()
        {
            DocumentedCommand d = new DocumentedCommand(
                "Set functor returning a settings adjuster");

            d.AddAttribute<string>("Names", "Comma separated list of strings specifying the name", null);
            d.AddRole<Functor<string, object, object>>("Constant",
                "Constant value from which a constant functor is created", null);
            d.AddRole<object>("DefineConstant",
                "Value to be used for part Name (define by Name attribut of child node)", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("DefineFunctor",
                "Functor to be used to calculate value for part Name (define by Name attribut of child node)",
                null);
            d.AddRole<Functor<IFunction<string, object>, Functor<string, object, object>>>("Functor",
                "Functor to use (and return)", null);
            d.SetReturn<Functor<IFunction<string, object>, Functor<string, object, object>>>(
                "Functor used to calculate settings adjuster", null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                IList<string> names = GetNamesFromAttributes(node, sI);

                Functor<IFunction<string, object>, Functor<string, object, object>> func = null;
                // Both dictionaries belong to one command invocation and are shared by the
                // adjusters it creates; each DefineConstant or DefineFunctor child adds one part
                // name to its dictionary.
                ExtendedDictionary<string, object> defineConstantDict = new ExtendedDictionary<string, object>();
                ExtendedDictionary<string, Functor<IFunction<string, object>, object>> defineFunctorDict =
                    new ExtendedDictionary<string, Functor<IFunction<string, object>, object>>();
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (!GetNameFromChild(child, sI, names))
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "Constant":
                                {
                                    // Hard cast: a Constant that is not an adjuster raises
                                    // InvalidCastException while the file is read.
                                    Functor<string, object, object> c = (Functor<string, object, object>)obj;
                                    func = delegate(IFunction<string, object> a)
                                    {
                                        return c;
                                    }
                                    ;
                                }
                                // continue skips the error report after the switch; only a role
                                // matching no case, a missing role included, reaches it.
                                continue;
                            case "DefineConstant":
                                // The part name comes from the child's Name attribute. func is
                                // rebuilt on every DefineConstant child but always reads the whole
                                // dictionary: with parts Width = 100 and Height = 50, the adjuster
                                // maps ("Width", 80) to 100 and ("Color", x) to x.
                                defineConstantDict[sI.GetNameAttribute(child, null)] = obj;
                                func = delegate(IFunction<string, object> args)
                                {
                                    return delegate(string part, object cValue)
                                    {
                                        object dValue;
                                        if (!defineConstantDict.TryGetValue(part, out dValue))
                                        {
                                            return cValue;
                                        }
                                        return dValue;
                                    }
                                    ;
                                }
                                ;
                                continue;
                            case "DefineFunctor":
                                // The part's functor is called with the arguments given when the
                                // adjuster was obtained; parts without an entry keep their current
                                // value.
                                defineFunctorDict[sI.GetNameAttribute(child, null)] =
                                    (Functor<IFunction<string, object>, object>)obj;
                                // The last of the Constant, DefineConstant, DefineFunctor and
                                // Functor children decides func, so when DefineConstant and
                                // DefineFunctor children are mixed, only the dictionary of the
                                // later kind is consulted.
                                func = delegate(IFunction<string, object> args)
                                    {
                                        return delegate(string part, object cValue)
                                        {
                                            Functor<IFunction<string, object>, object> f;
                                            if (!defineFunctorDict.TryGetValue(part, out f))
                                            {
                                                return cValue;
                                            }
                                            return f(args);
                                        }
                                        ;
                                    }
                                ;
                                continue;
                            case "Functor":
                                // A functor of an unsupported type gives null, which
                                // GetSettingsAdjuster1 later treats as no adjuster.
                                func = ConvertToSettingsAdjusterFunctor(sI, child, obj);
                                continue;
                        }
                        sI.Steerer.Error(
                        "SetSettingsAdjusterDocumentedCommand: Unexpected child role",
                            sI.GetRoleAttribute(child), child);
                    }
                }
                // Stored even when null; GetSettingsAdjuster1 then falls back to the identity
                // adjuster.
                settingsAdjusterDictionary[names] = func;
                return func;
            }
            );
            return d;
        }

        private object InterpretSetRelation(XmlNode node, SimpleInterpreter sI)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);
            // The relation name comes from the Relation attribute or from a Relation child; a
            // child overrides the attribute because it is read later.
            string rName = sI.GetStringAttribute(node, "Relation", null);
            Set<NTuple<string>> values = new Set<NTuple<string>>();
            string valuesStr = sI.GetStringAttribute(node, "Values", null);
            // KeepExisting defaults to false, so a repeated SetRelation for the same relation and
            // names normally replaces the earlier tuples.
            bool keepExisting = sI.GetBoolAttribute(node, "KeepExisting", false);
            if (valuesStr != null)
            {
                // Values is split on ';' into tuples and each tuple into parts by SplitString, so
                // Values="x;y" adds the tuples SplitString("x") and SplitString("y").
                string[] words = valuesStr.Split(';');
                foreach (string word in words)
                {
                    values.Add(new NTuple<string>(SplitString(word)));
                }
            }
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Relation":
                            rName = GetAsString(obj);
                            break;
                        case "Value":
                            // Each Value child adds one more tuple; a value GetAsStringNTuple
                            // cannot convert adds null to the set.
                            values.Add(GetAsStringNTuple(obj));
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetRelation: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            Functor<IFunction<string, object>, IReadSet<NTuple<string>>> set;

            // KeepExisting reads the functor currently stored for this relation and names before
            // it is replaced below.
            if (keepExisting)
            {
                Functor<IFunction<string, object>, IReadSet<NTuple<string>>> f_subSet =
                    relationDictionary[rName][names];
                if (f_subSet == null)
                {
                    set = delegate(IFunction<string, object> args)
                    {
                        return values;
                    }
                    ;
                }
                else
                {
                    // With an earlier entry yielding {(a)} and values {(b)}, the new functor
                    // yields a lazy read set over (a) then (b). The earlier functor runs with the
                    // same arguments on each call, so repeated KeepExisting commands nest, each
                    // adding its own values.
                    set = delegate(IFunction<string, object> args)
                    {
                        return new LazyIEnumerableBasedReadSet<NTuple<string>>(
                            f_subSet(args).Concat(values));
                    }
                    ;
                }
            }
            else
            {
                // Without KeepExisting every call returns the same values set instance, whatever
                // the arguments.
                set = delegate(IFunction<string, object> args)
                {
                    return values;
                }
                ;
            }
            relationDictionary[rName][names] = set;
            // Returns the collected set itself rather than the stored functor, unlike the other
            // Set commands.
            return values;
        }

        private DocumentedCommand SetObjectDocumentedCommand()
        {
            DocumentedCommand d = new DocumentedCommand("Set functor returning an object");

            d.AddArgument<string>("MapName", "Name of the map to set (default is \"\")", null);
            d.AddAttribute<string>("Names", "Comma separated list of strings specifying the name", null);
            d.AddRole<object>("Constant", "Constant value from which a constant functor is created", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("Functor",
                "Functor to use (and return)", null);
            d.SetReturn<Functor<IFunction<string, object>, object>>(
                "Functor used to calculate Object", null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                // MapName defaults to the empty string. A MapName child overrides it, and since
                // the map is used only after the loop, the child's position among the other
                // children does not matter.
                string mapName = sI.GetStringAttribute(node, "MapName", "");
                IList<string> names = GetNamesFromAttributes(node, sI);

                Functor<IFunction<string, object>, object> func = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (!GetNameFromChild(child, sI, names))
                    {
                        object obj = sI.Interpret(child);
                        string role = sI.GetRoleAttribute(child);
                        switch (role)
                        {
                            case "MapName":
                                mapName = sI.ConvertToString(obj);
                                break;
                            case "Constant":
                                {
                                    // obj is declared inside the loop body, so each Constant
                                    // captures its own value; the same object is returned on every
                                    // call.
                                    func = delegate(IFunction<string, object> a)
                                    {
                                        return obj;
                                    }
                                    ;
                                }
                                break;
                            case "Functor":
                                // A value that is not a functor of arguments leaves func null.
                                func = obj as Functor<IFunction<string, object>, object>;
                                break;
                            default:
                                sI.Steerer.Error(
                                "SetObjectDocumentedCommand: Unexpected child role",
                                    sI.GetRoleAttribute(child), child);
                                break;
                        }
                    }
                }

                objectDictionary[mapName][names] = func;
                return func;
            }
            );
            return d;
        }

        private DocumentedCommand SetContextMenuStripFunctorDocumentedCommand()
        {
            DocumentedCommand d = new DocumentedCommand(
                "Set functor returning view controller event handler for context menus");

            d.AddRole<Functor<object, ViewControllerEventArgs,
                ContextMenuStrip>>("Constant",
                "Set to a functor that always evaluates to the given value", null);
            d.AddRole<Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, ContextMenuStrip>>>("TypedFunctor",
                "Set to the given functor", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("Functor",
                "Functor that does not have the correct type and hence has to be wrapped",
                null);
            d.SetReturn<Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, ContextMenuStrip>>>("Functor that was actually set",
                null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                // The command only declares its roles; the work is done by
                // InterpretSetContextMenuStripFunctor.
                return InterpretSetContextMenuStripFunctor(node, sI);
            }
            );
            return d;
        }

        private object InterpretSetContextMenuStripFunctor(XmlNode node, SimpleInterpreter sI)
        {
            // As in the other Set commands, the last value child decides func, and a missing or
            // unusable value stores null.
            IList<string> names = GetNamesFromAttributes(node, sI);

            Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, ContextMenuStrip>> func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                Functor<object, ViewControllerEventArgs,
                                    ContextMenuStrip> cMSF = GetAsContextMenuStripFunctor(obj);
                                func = delegate(IFunction<string, object> a)
                                {
                                    return cMSF;
                                }
                                ;
                            }
                            break;
                        case "TypedFunctor":
                            // Conversion of the child's value is left to the interpreter's
                            // ConvertToFunctor, which receives the child node as well.
                            func = sI.ConvertToFunctor<IFunction<string, object>,
                                        Functor<object, ViewControllerEventArgs, ContextMenuStrip>>(
                                        child, obj);
                            break;
                        case "Functor":
                            {
                                Functor<IFunction<string, object>, object> f =
                                    sI.ConvertToFunctor<IFunction<string, object>, object>(child, obj);
                                if (f == null)
                                {
                                    func = null;
                                    // This break leaves the switch, not the loop, so later
                                    // children are still processed.
                                    break;
                                }
                                // On each call the untyped result is narrowed with as, so a result
                                // of another type gives no context-menu functor rather than an
                                // exception.
                                func = delegate(IFunction<string, object> args)
                                {
                                    return f(args) as Functor<
                                        object, ViewControllerEventArgs, ContextMenuStrip>;
                                }
                                ;
                            }
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetContextMenuStripFunctor: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // Stored even when null; GetContextMenuStripFunctor1 then returns null for these
            // names.
            contextMenuStripFunctorDictionary[names] = func;
            return func;
        }

        private DocumentedCommand SetToolTipInfoFunctorDocumentedCommand()
        {
            DocumentedCommand d = new DocumentedCommand(
                "Set functor returning view controller event handler for tool tips");

            d.AddAttribute<string>("Names", "Comma separated list of strings specifying the names.",
                null);
            d.AddRole<Functor<object, ViewControllerEventArgs,
                IToolTipInfo>>("Constant",
                "Set to a functor that always evaluates to the given value", null);
            d.AddRole<Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, IToolTipInfo>>>("TypedFunctor",
                "Set to the given functor", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("Functor",
                "Functor that does not have the correct type and hence has to be wrapped",
                null);
            d.SetReturn<Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, IToolTipInfo>>>("Functor that was actually set",
                null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                return InterpretSetToolTipInfoFunctor(node, sI);
            }
            );
            return d;
        }

        private object InterpretSetToolTipInfoFunctor(XmlNode node, SimpleInterpreter sI)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);

            Functor<IFunction<string, object>,
                Functor<object, ViewControllerEventArgs, IToolTipInfo>> func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                Functor<object, ViewControllerEventArgs,
                                    IToolTipInfo> cMSF = GetAsToolTipInfoFunctor(obj);
                                func = delegate(IFunction<string, object> a)
                                {
                                    return cMSF;
                                }
                                ;
                            }
                            break;
                        case "TypedFunctor":
                            func = sI.ConvertToFunctor<IFunction<string, object>,
                                        Functor<object, ViewControllerEventArgs, IToolTipInfo>>(
                                        child, obj);
                            break;
                        case "Functor":
                            {
                                Functor<IFunction<string, object>, object> f =
                                    sI.ConvertToFunctor<IFunction<string, object>, object>(child, obj);
                                if (f == null)
                                {
                                    func = null;
                                    break;
                                }
                                // On each call the untyped result is narrowed with as, so a result
                                // of another type gives no tool-tip functor rather than an
                                // exception.
                                func = delegate(IFunction<string, object> args)
                                {
                                    return f(args) as Functor<
                                        object, ViewControllerEventArgs, IToolTipInfo>;
                                }
                                ;
                            }
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetToolTipInfoFunctor: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // Stored even when null; GetToolTipInfoFunctor1 then returns null for these names.
            toolTipInfoFunctorDictionary[names] = func;
            return func;
        }

        /// <summary>
        /// One builder serves all fifteen event kinds registered above; eD is captured by the
        /// command, and purpose only appears in the description text.
        /// </summary>
        private DocumentedCommand SetViewControllerEventHandlerDocumentedCommand(
            InheritDictionary<string, Functor<IFunction<string, object>,
            VoidFunctor<object, ViewControllerEventArgs>>> eD,
            string purpose)
        {
            DocumentedCommand d = new DocumentedCommand(
                "Set functor returning view controller event handler for " + purpose);

            d.AddRole<VoidFunctor<object, ViewControllerEventArgs>>(
                "Constant", "Set to a functor that always evaluates to the given value", null);
            d.AddRole<Functor<IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>("TypedFunctor", "Set to the given functor", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("Functor",
                "Functor that does not have the correct type and hence has to be wrapped",
                null);
            d.SetReturn<Functor<IFunction<string, object>, VoidFunctor<
                object, ViewControllerEventArgs>>>("Functor that was actually set", null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                return InterpretSetViewControllerEventHandler(node, sI, eD);
            }
            );
            return d;
        }

        /// <summary>
        /// Writes into eD, the dictionary captured at registration, rather than into a field, which
        /// is how one method fills fifteen different dictionaries.
        /// </summary>
        private object InterpretSetViewControllerEventHandler(XmlNode node,
            SimpleInterpreter sI, InheritDictionary<string, Functor<IFunction<string, object>,
            VoidFunctor<object, ViewControllerEventArgs>>> eD)
        {
            IList<string> names = GetNamesFromAttributes(node, sI);

            Functor<IFunction<string, object>,
                VoidFunctor<object, ViewControllerEventArgs>>
                func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                VoidFunctor<object, ViewControllerEventArgs> vCEH =
                                    GetAsViewControllerEventHandler(obj);
                                func = delegate(IFunction<string, object> a)
                                {
                                    return vCEH;
                                }
                                ;
                            }
                            break;
                        case "TypedFunctor":
                            func = sI.ConvertToFunctor<IFunction<string, object>,
                                VoidFunctor<object, ViewControllerEventArgs>>(child, obj);
                            break;
                        case "Functor":
                            {
                                Functor<IFunction<string, object>, object> f =
                                    sI.ConvertToFunctor<IFunction<string, object>, object>(child, obj);
                                if (f == null)
                                {
                                    func = null;
                                    break;
                                }
                                func = delegate(IFunction<string, object> args)
                                {
                                    // Narrowed with as on each call, so a result of another type
                                    // gives no handler rather than an exception.
                                    return f(args) as VoidFunctor<object, ViewControllerEventArgs>;
                                }
                                ;
                            }
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetViewControllerEventHandler: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // Stored even when null; the matching Get…Functor1 then returns null for these names.
            eD[names] = func;
            return func;
        }

        /// <summary>
        /// The class constraint on T is what allows the as-cast of a Constant in
        /// InterpretSetViewControllerInstance.
        /// </summary>
        private DocumentedCommand SetViewControllerInstanceDocumentedCommand<T>(
            InheritDictionary<string, Functor<IFunction<string, object>, T>> eD,
            string purpose) where T : class
        {
            DocumentedCommand d = new DocumentedCommand(
                "Set IViewController" + purpose);

            d.AddAttribute<string>("Names", "Comma separated list of strings specifying the names.",
                null);
            d.AddRole<T>("Constant", "Set to a functor that always evaluates to the given value", null);
            d.AddRole<Functor<
                IFunction<string, object>, T>>("TypedFunctor", "Set to the given functor", null);
            d.AddRole<Functor<IFunction<string, object>, object>>("Functor",
                "Functor that does not have the correct type and hence has to be wrapped",
                null);
            d.SetReturn<Functor<
                IFunction<string, object>, T>>("Functor that was actually set", null);

            d.SetFullCommandFunctor(delegate(SimpleInterpreter sI, XmlNode node)
            {
                return InterpretSetViewControllerInstance<T>(node, sI, eD);
            }
            );
            return d;
        }

        private object InterpretSetViewControllerInstance<T>(XmlNode node, SimpleInterpreter sI,
            InheritDictionary<string, Functor<IFunction<string, object>, T>> eD) where T : class
        {
            IList<string> names = GetNamesFromAttributes(node, sI);

            Functor<IFunction<string, object>, T>
                func = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                if (!GetNameFromChild(child, sI, names))
                {
                    object obj = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);
                    switch (role)
                    {
                        case "Constant":
                            {
                                // A Constant of another type becomes null here, so the stored
                                // functor then always yields null.
                                T vCEH = obj as T;
                                func = delegate(IFunction<string, object> a)
                                {
                                    return vCEH;
                                }
                                ;
                            }
                            break;
                        case "TypedFunctor":
                            func = sI.ConvertToFunctor<IFunction<string, object>, T>(child, obj);
                            break;
                        case "Functor":
                            {
                                Functor<IFunction<string, object>, object> f =
                                    sI.ConvertToFunctor<IFunction<string, object>, object>(child, obj);
                                if (f == null)
                                {
                                    func = null;
                                    break;
                                }
                                func = delegate(IFunction<string, object> args)
                                {
                                    // Here the result is cast with (T), so unlike a Constant, a
                                    // result of another type raises InvalidCastException on each
                                    // call; null passes through.
                                    return (T)f(args);
                                }
                                ;
                            }
                            break;
                        default:
                            sI.Steerer.Error(
                            "InterpretSetViewControllerEventHandler: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }
            }

            // Stored even when null; the getter then falls back to the base implementation.
            eD[names] = func;
            return func;
        }

        /// <summary>
        /// Return a property of the given kind addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <typeparam name="T">Element type of the property</typeparam>
        /// <typeparam name="R">Value type of the property</typeparam>
        /// <param name="name">Name to select the property</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The property with or without given default whatever was possible</returns>
        public override IProperty<T, R> GetProperty1<T, R>(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Apply<object> is spelled out because the stored functors return object. The cast
            // back to IProperty<T, R> passes null through and raises InvalidCastException when an
            // untyped Functor entry returned something else.
            return (IProperty<T, R>)Apply<object>(propertyDictionary[new Pair<
                Type, Type>(typeof(T), typeof(R))][name], args, null);
        }

        /// <summary>
        /// Return a forest of the given kind addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <typeparam name="T">Element type of the forest</typeparam>
        /// <param name="name">Name to select the forest</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The forest with or without given default whatever was possible</returns>
        public override IForest<T> GetForest1<T>(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Same lookup and cast as GetProperty1, keyed by typeof(T) alone; a missing entry
            // gives null.
            return (IForest<T>)Apply<object>(forestDictionary[typeof(T)][name], args, null);
        }

        /// <summary>
        /// Return a hierarchy role of the given forest column addressed by the given name.
        /// </summary>
        /// <typeparam name="T">Element type of the forest</typeparam>
        /// <param name="name">Name to select the forest</param>
        /// <returns>The hierarchy role with or without given default whatever was possible</returns>
        public override IEnumerable<string> GetHierarchyRoles<T>(IEnumerable<string> name)
        {
            // Returned exactly as stored by AddHierarchyRole or a ContentRoles attribute; no
            // arguments are involved.
            return hierarchyRoleDictionary[typeof(T)][name];
        }

        /// <summary>
        /// Return columns of the given forest addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <typeparam name="T">Element type of the forest columns</typeparam>
        /// <param name="name">Name to select the forest columns</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The columns with or without given default whatever was possible</returns>
        public override IForest<IColumn<T>> GetColumns1<T>(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // A SetColumns entry combining several forests comes back as a CombineForestsForest; a
            // missing entry gives null.
            return (IForest<IColumn<T>>)Apply<object>(columnsDictionary[typeof(T)][name], args, null);
        }

        /// <summary>
        /// Return a signal chain of the given kind addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <typeparam name="T">Element type of the signal chain</typeparam>
        /// <param name="name">Name to select the signal chain</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The signal chain with or without given default whatever was possible</returns>
        public override ISignalChain<T> GetSignalChain1<T>(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Same lookup and cast as GetForest1, against the signal-chain dictionary.
            return (ISignalChain<T>)Apply<object>(signalChainDictionary[typeof(T)][name], args, null);
        }

        /// <summary>
        /// Return a settings adjusting functor addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <param name="name">Name to select the settings adjuster</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The settings adjuster with or without given default whatever was possible</returns>
        public override Functor<string, object, object> GetSettingsAdjuster1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Falls back to the identity adjuster when no functor is stored for the name, so
            // callers can apply the result without a null check; a stored functor is still called
            // and its result returned as it is.
            return Apply(settingsAdjusterDictionary[name], args,
                delegate(string partName, object cValue)
            {
                return cValue;
            }
            );
        }

        /// <summary>
        /// Return a set of n-tuples addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <param name="relation">Name of the kind of relation</param>
        /// <param name="name">Name to select the relation</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The relations with or without given default whatever was possible</returns>
        public override IReadSet<NTuple<string>> GetRelated1(string relation, IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Apply takes its type from the dictionary here, so no cast is needed; a missing entry
            // gives null, not an empty set.
            return Apply(relationDictionary[relation][name], args, null);
        }

        /// <summary>
        /// Return an object addressed by the given name and transferring
        /// arguments by the functor given
        /// </summary>
        /// <param name="mapName">Name of the map</param>
        /// <param name="name">Name to select the object</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>The object with or without given default whatever was possible</returns>
        public override object GetObject1(string mapName, IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // The map is created on demand by the outer dictionary, so an unknown map name gives
            // null rather than an error.
            return Apply(objectDictionary[mapName][name], args, null);
        }

        /// <summary>
        /// Return a functor that is expected to return a functor that will return the context
        /// menu stip or null
        /// </summary>
        /// <param name="name">Name to select the functor</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>A functor returning the context menu stip or null</returns>
        public override Functor<
            object, ViewControllerEventArgs, ContextMenuStrip>
            GetContextMenuStripFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Both stages can yield null: no stored factory, or a factory whose result is null.
            return Apply(contextMenuStripFunctorDictionary[name], args,
                null);
        }

        /// <summary>
        /// Return a functor that will return the tool tip info or null
        /// </summary>
        /// <param name="name">Name to select the functor</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>A functor returning the tool tip info or null</returns>
        public override Functor<
            object, ViewControllerEventArgs, IToolTipInfo>
            GetToolTipInfoFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(toolTipInfoFunctorDictionary[name], args,
                null);
        }

        /// <summary>
        /// Return a click event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetClickFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Null when nothing is stored or the factory returns null; callers must check before
            // invoking the handler. The other handler getters below behave the same way.
            return Apply(clickFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a double click event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetDoubleClickFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(doubleClickFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a drag drop event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetDragDropFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(dragDropFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a drag enter event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetDragEnterFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(dragEnterFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a drag leave event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetDragLeaveFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(dragLeaveFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a drag over event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetDragOverFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(dragOverFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a Give Feedback drag event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetGiveFeedbackDragFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(giveFeedbackDragFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a query continue drag event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetQueryContinueDragFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(queryContinueDragFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a start drag event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetStartDragFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(startDragFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a view controller drag drop instance
        /// </summary>
        /// <param name="name">Name to select the view controller drag drop</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>A view controller drag drop or null</returns>
        public override IViewControllerDragDrop GetViewControllerDragDrop1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Falls back to the base implementation only when no factory is stored or the stored
            // one yields null.
            IViewControllerDragDrop dD = Apply(viewControllerDragDropDictionary[name], args, null);
            if (dD != null)
            {
                return dD;
            }
            return base.GetViewControllerDragDrop1(name, args);
        }

        /// <summary>
        /// Return a key down event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetKeyDownFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(keyDownFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a key up event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetKeyUpFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(keyUpFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a key press event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetKeyPressFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(keyPressFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a mouse down event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetMouseDownFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(mouseDownFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a mouse up event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetMouseUpFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(mouseUpFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a mouse move event handler
        /// </summary>
        /// <param name="name">Name to select the event handler</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>An event handler or null</returns>
        public override VoidFunctor<
            object, ViewControllerEventArgs> GetMouseMoveFunctor1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            return Apply(mouseMoveFunctorDictionary[name], args, null);
        }

        /// <summary>
        /// Return a view controller mouse manager
        /// </summary>
        /// <param name="name">Name to select the view controller mouse</param>
        /// <param name="args">Functor transferring arguments</param>
        /// <returns>A view controller mouse or null</returns>
        public override IViewControllerMouse GetViewControllerMouse1(IEnumerable<string> name,
            IFunction<string, object> args)
        {
            // Same fallback as GetViewControllerDragDrop1: the base implementation answers only
            // when the configured factory is missing or yields null.
            IViewControllerMouse vCM = Apply(viewControllerMouseDictionary[name], args, null);
            if (vCM != null)
            {
                return vCM;
            }
            return base.GetViewControllerMouse1(name, args);
        }
    }
}
