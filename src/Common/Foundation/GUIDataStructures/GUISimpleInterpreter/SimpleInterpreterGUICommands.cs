using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Xml;
using System;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter
{
    /// <summary>
    /// Helps to implement and register SimpleInterpreter command functors, that
    /// need a member functor as C# functor instance and not only as function pointer,
    /// which is not possible.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ComVisible(false)]
    public class SimpleInterpreterGUICommandsBase<T> where T : class
    {
        /// <summary>
        /// Creates the instance using the given dynamic environment and the pointer
        /// to the SimpleInterpreter where this commands instance shall be registered in.
        /// </summary>
        /// <param name="dynEnv"></param>
        /// <param name="sI"></param>
        public SimpleInterpreterGUICommandsBase(string dynEnv, SimpleInterpreter sI)
        {
            // The interpreter is required because both registration functors bind to its methods
            // right away.
            if (sI == null)
            {
                throw new ArgumentNullException("sI");
            }

            // dynEnv may be null. It is stored as given and then used as the default environment.
            m_DynEnv = dynEnv;
            m_SimpleInterpreter = sI;

            //register functor to get a XmlDocument
            RegisterInterpreterFunctorXmlNodeFunctor = new VoidFunctor<string, Functor<SimpleInterpreter, XmlNode, object>>(sI.AddFullInterpreterFunctor);
            //register functor to get a DocumentedCommand
            RegisterInterpreterFunctorDocumentedCommandFunctor = new VoidFunctor<string, DocumentedCommand>(sI.AddInterpreterFunctor);
        }
        private string m_DynEnv;

        /// <summary>
        /// Gets the dynamic environment.
        /// </summary>
        /// <value>The dynamic env.</value>
        public string DynamicEnv
        {
            get
            {
                return m_DynEnv;
            }
        }
        /// <summary>
        /// Gets the dynamic env XML node.
        /// </summary>
        /// <param name="sI">S I.</param>
        /// <param name="node">Node.</param>
        public string GetDynEnv(SimpleInterpreter sI, XmlNode node)
        {
            // The node attribute overrides the instance environment, which serves only as the
            // default.
            return sI.GetStringAttribute(node, "DynamicEnvironment", DynamicEnv);
        }
        /// <summary>
        /// Gets the dynamic env.
        /// </summary>
        /// <returns>The dynamic env.</returns>
        /// <param name="node">Node.</param>
        public string GetDynEnv(XmlNode node)
        {
            return GetDynEnv(SimpleInterpreter, node);
        }
        /// <summary>
        /// Gets the managed SimpleInterpreter.
        /// </summary>
        /// <value>The simple interpreter.</value>
        public SimpleInterpreter SimpleInterpreter
        {
            get
            {
                return m_SimpleInterpreter;
            }
        }
        private SimpleInterpreter m_SimpleInterpreter;

        /// <summary>
        /// Gets the sender from given XmlNode "def"
        /// </summary>
        /// <returns>The sender.</returns>
        /// <param name="sI">S I.</param>
        /// <param name="node">Node.</param>
        public T GetSender(SimpleInterpreter sI, XmlNode node)
        {
            // The node is ignored. The sender always comes from the current scope, and a value of
            // another type yields null.
            return sI.CurrentScope.Contents("sender") as T;
        }
        /// <summary>
        /// Gets the event args from given XmlNode "def"
        /// </summary>
        /// <param name="sI">S I.</param>
        /// <param name="node">Node.</param>
        public ViewControllerEventArgs GetEventArgs(SimpleInterpreter sI, XmlNode node)
        {
            object o = sI.CurrentScope.Contents("ViewControllerEventArgs");
            var vcEventArgs = o as ViewControllerEventArgs;
            // The ViewControllerEventArgs key is checked first. The EventArgs key is only a
            // fallback for scopes that use that name.
            if (vcEventArgs != null)
            {   //"historic default"
                return vcEventArgs;
            }
            //otherwise as "EventArgs" which was "more correct"
            o = sI.CurrentScope.Contents("EventArgs");
            vcEventArgs = o as ViewControllerEventArgs;   //can be null
            // Both lookups may fail, so callers must accept null event args.
            return vcEventArgs;
        }
        /// <summary>
        /// Gets the menu from given XmlNode "menu" fro creating a new Menu.
        /// </summary>
        /// <param name="sI">S I.</param>
        /// <param name="node">Node.</param>
        public object GetMenu(SimpleInterpreter sI, XmlNode node)
        {
            object o = sI.CurrentScope.Contents("ContextMenu");
            if (o != null)
            {
                // A ContextMenu from the scope takes precedence over creating a new menu.
                return o;
            }
            // The list lets a command run and collect items even without a real context menu.
            return new List<object>(); //this can be used to collect info about an AddElements call
        }
        /// <summary>
        /// Gets the sender from given context
        /// </summary>
        /// <returns>The sender.</returns>
        public T GetSender()
        {
            // Passing null is allowed because the node argument is never read when the sender is
            // resolved.
            return GetSender(null);
        }
        /// <summary>
        /// Gets the sender.
        /// </summary>
        /// <returns>The sender.</returns>
        /// <param name="node">Node.</param>
        public T GetSender(XmlNode node)
        {
            return GetSender(SimpleInterpreter, node);
        }
        /// <summary>
        /// Gets the event args from given context.
        /// </summary>
        /// <returns>The event arguments.</returns>
        public ViewControllerEventArgs GetEventArgs()
        {
            // Passing null is allowed because the event args lookup depends only on the current
            // scope.
            return GetEventArgs(null);
        }
        /// <summary>
        /// Gets the event args.
        /// </summary>
        /// <returns>The event arguments.</returns>
        /// <param name="node">Node.</param>
        public ViewControllerEventArgs GetEventArgs(XmlNode node)
        {
            return GetEventArgs(SimpleInterpreter, node);
        }
        /// <summary>
        /// Gets the menu "menu".
        /// </summary>
        /// <returns>The menu.</returns>
        /// <param name="node">Node.</param>
        public object GetMenu(XmlNode node)
        {
            return GetMenu(SimpleInterpreter, node);
        }
        /// <summary>
        /// adds a reflection based command transformation value
        /// function for registering on the supplied SimpleInterpreter
        /// Attention: Just a C# Method void sMethodName(object, string, ViewControllerEventArgs)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="methodName"></param>
        public void AddCommand(string name, string methodName)
        {
            var t = typeof(T);
            // The lookup needs an exact (object, string, ViewControllerEventArgs) signature on T.
            // An overload with other parameter types is not found.
            var mI = t.GetMethod(methodName, new Type[] { typeof(object), typeof(string), typeof(ViewControllerEventArgs) });
            var f = new VoidFunctor<T, object, string, ViewControllerEventArgs>(delegate (T sender, object menu, string dynEnv, ViewControllerEventArgs eA)
            {
                // Reflection is resolved once, at registration time. The sender is the invocation
                // target, so it must be an instance of T.
                mI.Invoke(sender, new object[] { menu, dynEnv, eA });
            });
            AddCommand(name, f);
        }

        /// <summary>
        /// adds a functor based command transformation value function
        /// for registering at the supplied SimpleInterpreter
        /// </summary>
        /// <param name="name"></param>
        /// <param name="f"></param>
        public void AddCommand(string name, VoidFunctor<T, object, string, ViewControllerEventArgs> f)
        {
            // Registration goes through the settable property, which the constructor preset to the
            // interpreter's AddFullInterpreterFunctor.
            RegisterInterpreterFunctorXmlNodeFunctor(name, GetInterpretFunctor(f));
        }

        /// <summary>
        /// Gets the interpret functor from a given VoidFunctor.
        /// </summary>
        /// <returns>The interpret functor.</returns>
        /// <param name="f">The voidFunctor</param>
        private Functor<SimpleInterpreter, XmlNode, object> GetInterpretFunctor(VoidFunctor<T, object, string, ViewControllerEventArgs> f)
        {
            return new Functor<SimpleInterpreter, XmlNode, object>(delegate (SimpleInterpreter sI, XmlNode node)
            {
                //get sender from context
                T sender = GetSender(sI, node);
                if (sender == null)
                {
                    return null;
                }
                //get event args from context
                ViewControllerEventArgs e = GetEventArgs(sI, node);
                //get the environment
                string dynEnv = GetDynEnv(sI, node);
                //get menu from context
                object menu = GetMenu(sI, node);
                //call the actual action-method.
                f.Invoke(sender, menu, dynEnv, e);
                //return the current menu
                return menu;
            });
        }

        /// <summary>
        /// Property which has to be set if the supplied SimpleInterpreter supports 
        /// registration of Functors of Form Functor{SimpleInterpreter, XmlNode, object}
        /// Functors know the sender and the dynamicEnv, where this functor is registered
        /// Readers expect that functors will be executed in this way
        /// 
        /// when UnfoldAddCommand is called, this functor may be called for
        /// "UnfoldingCommandName" and "CommandName". So the functor may be registered
        /// for "AbcDef", which will also be called for "AbcDefTemplate". This is useful
        /// to match templates and element in code.
        /// </summary>
        public VoidFunctor<string, Functor<SimpleInterpreter, XmlNode, object>> RegisterInterpreterFunctorXmlNodeFunctor { protected get; set; }
        /// <summary>
        /// Property which has to be set if the supplied SimpleInterpreter supports 
        /// registration of functors, which are just deceptions for the XmlNode 
        /// which will generated when the element or template is used.
        /// 
        /// The generated documentation reads this functor without instancing any 
        /// actual functor and without any relation to "sender" or "dynamicEnv".
        /// </summary>
        public VoidFunctor<string, DocumentedCommand> RegisterInterpreterFunctorDocumentedCommandFunctor { protected get; set; }
    }
    /// <summary>
    /// Class which can be used when the sender shall be substituted by a selectable, which
    /// shows an isSelected and a select property 
    /// (both based on the dynamicEnv supplied in a SimpleInterpreter functor).
    /// 
    /// Note: The setterFunction for the IProperty is based on IProperty.PossibleValuesSet. 
    /// If IProperty.PossibleValuesSet.Count is 0, then the will the getterFunction be 
    /// evaluated on the selection to determine the possible values set. If the 
    /// possibleSubValues set is != null, then it will be inserted in the 'value' set of the
    /// getterFunction.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ComVisible(false)]
    public class SimpleInterpreterGUISelectionCommands<T> : SimpleInterpreterGUICommandsBase<ISelectionProvider<T>>
    {
        public SimpleInterpreterGUISelectionCommands(string dynEnv, SimpleInterpreter sI) : base(dynEnv, sI) { }

        /// <summary>
        /// Registers directly on the given sI, not through the registration property, so the target
        /// interpreter may differ from the one held by this instance.
        /// </summary>
        public void AddAddMenuCommand<R>(SimpleInterpreter sI, string name, string text, Functor<ISelectionProvider<T>, IProperty<T, R>> propFunctor, R v)
        {
            Functor<SimpleInterpreter, XmlNode, object> interpretAddMenuItem = GetInterpretAddMenuItem(text, propFunctor, v);
            sI.AddFullInterpreterFunctor(name, interpretAddMenuItem);
        }

        /// <summary>
        /// Gets the interpret add menu element functor.
        /// </summary>
        /// <returns>The interpret add menu element functor.</returns>
        /// <param name="text">Text.</param>
        /// <param name="showFunctor">Functor checking if the menu item shall be shown or not (null will allways shown it).</param>
        /// <param name="enabledFunctor">Functor checking if the item always shall be enabled or not (null will allways make it disabled).</param>
        /// <param name="applyFunctor">Functor to apply the menu.</param>
        public Functor<SimpleInterpreter, XmlNode, object> GetInterpretAddMenuItem(
            string text,
            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> showFunctor,
            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> enabledFunctor,
            VoidFunctor<ISelectionProvider<T>, string, ViewControllerEventArgs> applyFunctor
            )
        {
            return new Functor<SimpleInterpreter, XmlNode, object>(delegate (SimpleInterpreter sI, XmlNode node)
            {
                //get sender from context
                ISelectionProvider<T> sP = GetSender(sI, node);
                // Sender resolution happens first, so a missing or mistyped sender skips every
                // functor below.
                if (sP == null)
                {
                    return null;
                }
                //get event arguments from context
                ViewControllerEventArgs eA = GetEventArgs(sI, node);
                //get the environment
                string dynEnv = GetDynEnv(sI, node);
                // The show decision is made once, when the menu is interpreted, not when it opens.
                // A null showFunctor always shows the item.
                if (showFunctor != null && (!showFunctor(sP, dynEnv, eA)))
                {
                    return null;
                }
                //get menu from context
                object menu = GetMenu(sI, node);
                // GetMenu never returns null, so this check is only a guard.
                if (menu == null)
                {
                    return null;
                }
                //create Menu
                var aMCItem = new GeneralMenuItem(text, "SimpleInterpreterGUISelectionCommands<" + typeof(T).ToString() + ">", dynEnv);
                //set enabled
                if (enabledFunctor != null)
                {
                    // The enabled state is evaluated lazily through the item's functor, using the
                    // selection provider and event args captured at build time.
                    aMCItem.EnabledFunctor = () => enabledFunctor(sP, dynEnv, eA);
                }
                //set fresh apply method
                aMCItem.Click += delegate (object a, EventArgs b)
                {
                    applyFunctor(sP, dynEnv, eA);
                };
                //add created menu this to the menu
                MenuHelper.AddMenuItem(menu, aMCItem);
                return menu;
            });

        }

        /// <summary>
        /// Gets the interpret add menu element functor.
        /// </summary>
        /// <returns>The interpret add menu element functor.</returns>
        /// <param name="text">Text.</param>
        /// <param name="showFunctor">Functor checking if the menu item shall be shown or not (null will allways shown it).</param>
        /// <param name="enabledFunctor">Functor checking if the item always shall be enabled or not (null will allways make it disabled).</param>
        /// <param name="applyFunctor">Functor to apply the menu.</param>
        public Functor<SimpleInterpreter, XmlNode, object> GetInterpretAddMenuItem(
            string text,
            Functor<ISelectionProvider<T>, bool> showFunctor,
            Functor<ISelectionProvider<T>, bool> enabledFunctor,
            VoidFunctor<ISelectionProvider<T>> applyFunctor
            )
        {

            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> sF = null;
            if (showFunctor != null)
            {
                // The adapter drops the environment and event args, and it is created only when a
                // functor is given, so the null meaning of show stays intact.
                sF = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA) { return showFunctor(sP); };
            }
            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> eF = null;
            if (enabledFunctor != null)
            {
                eF = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA)
                {
                    return enabledFunctor(sP);
                };
            }
            // The apply adapter is always created, so it calls applyFunctor on every click.
            VoidFunctor<ISelectionProvider<T>, string, ViewControllerEventArgs> aF
            = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA) { applyFunctor(sP); };
            return GetInterpretAddMenuItem(text, sF, eF, aF);
        }

        /// <summary>
        /// Gets the interpret add menu element functor.
        /// </summary>
        /// <returns>The interpret add menu element functor.</returns>
        /// <param name="text">Text.</param>
        /// <param name="showFunctor">Functor checking if the menu item shall be shown or not (null will allways shown it).</param>
        /// <param name="enabledFunctor">Functor checking if the item always shall be enabled or not (null will allways make it disabled).</param>
        /// <param name="applyFunctor">Functor to apply the menu.</param>
        public Functor<SimpleInterpreter, XmlNode, object> GetInterpretAddMenuItem(
            string text,
            Functor<IReadSet<T>, bool> showFunctor,
            Functor<IReadSet<T>, bool> enabledFunctor,
            VoidFunctor<IReadSet<T>> applyFunctor
            )
        {

            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> sF = null;
            if (showFunctor != null)
            {
                // SelectionReadSet is read at call time, so show and enabled see the selection as
                // it is at that moment.
                sF = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA) { return showFunctor(sP.SelectionReadSet); }; ;
            }
            Functor<ISelectionProvider<T>, string, ViewControllerEventArgs, bool> eF = null;
            if (enabledFunctor != null)
            {
                eF = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA) { return enabledFunctor(sP.SelectionReadSet); }; ;
            }
            // The apply adapter reads SelectionReadSet when clicked, so it sees the selection
            // current at click time.
            VoidFunctor<ISelectionProvider<T>, string, ViewControllerEventArgs> aF
            = delegate (ISelectionProvider<T> sP, string dynEvn, ViewControllerEventArgs eA) { applyFunctor(sP.SelectionReadSet); };
            return GetInterpretAddMenuItem(text, sF, eF, aF);
        }

        /// <summary>
        /// Gets the interpret add menu element functor.
        /// </summary>
        /// <returns>The interpret add menu element functor.</returns>
        /// <param name="text">Text.</param>
        /// <param name="propFunctor">
        /// propFunctor, showing the selectables propertie which value shall be set, null always shows
        /// </param>
        /// <param name="valueFunctor">value functor specifying the value for a selectable, which shall be applied to the propertie</param>
        public Functor<SimpleInterpreter, XmlNode, object> GetInterpretAddMenuItem<R>(
            string text,
            Functor<ISelectionProvider<T>, IProperty<T, R>> propFunctor,
            Functor<T, R> valueFunctor
            )
        {
            Functor<ISelectionProvider<T>, bool> showFunctor = delegate (ISelectionProvider<T> sP)
            {
                IProperty<T, R> prop = propFunctor(sP);
                //null cannot be set, every selection is responsible for itself
                if (prop == null)
                {
                    return false;
                }
                //every item shall be set, but none can be set 
                //(this can be evaluated without getter info
                //since the getter info can be itself a list)
                if (prop.SetterFunction == null)
                {
                    return false;
                }
                //'slow' evaluation can be done via settableFunction
                //(which expresses True, if at least one item can
                // be set.
                IFunction<T, Bool3> settableFunction = prop.SettableFunction;
                // Without a SettableFunction the check cannot be refined per item, so the entry is
                // shown whenever a setter exists, even for an empty selection.
                if (settableFunction == null)
                {
                    return true;
                }
                foreach (T t in sP.SelectionReadSet)
                {
                    // Only a definite false rules an item out, so an undecided Bool3 still counts
                    // as settable. One settable item anywhere in the selection is enough to show
                    // the entry, and the loop stops at the first one.
                    if (!(settableFunction.Apply(t).IsFalse))
                    {
                        return true; //at least one propertie is setable
                    }
                }
                // Reached for an empty selection, or when every selected item reports that it
                // cannot be set.
                return false;
            };
            VoidFunctor<ISelectionProvider<T>> applyFunctor = delegate (ISelectionProvider<T> sP)
            {
                //get the propertie setter
                IFunction<Pair<T, R>, bool> setterF = propFunctor(sP).SetterFunction;
                // The menu is built long before the click, so the property is fetched again here.
                // A property that lost its setter in the meantime makes the click do nothing.
                if (setterF == null)
                {
                    return;
                }
                //create the parameter set for the setter
                var setterParams
                = new List<Pair<T, R>>(
                  new FunctorApplyEnumerable<T, Pair<T, R>>(
                    delegate (T t) { return FTuple.Get(t, valueFunctor(t)); }, sP.SelectionReadSet
                         )
                    )
                    ;
                //call the actual setter function; its result is lazy, so the empty loop runs every assignment
                foreach (bool b in setterF.Apply(setterParams)) { }
            };
            // No enabled functor is passed here, so the shown-or-hidden decision alone decides
            // whether the entry appears.
            return GetInterpretAddMenuItem(text, showFunctor, null, applyFunctor);
        }

        /// <summary>
        /// Gets the interpret add menu element functor
        /// </summary>
        /// <returns>The interpret add menu element functor.</returns>
        /// <param name="text">Text.</param>
        /// <param name="propFunctor">
        /// propFunctor with it's value pinned to always return the same propertie value
        /// </param>
        /// <param name="v">value pinned within the given propFunctor.</param>
        public Functor<SimpleInterpreter, XmlNode, object> GetInterpretAddMenuItem<R>(
            string text,
            Functor<ISelectionProvider<T>, IProperty<T, R>> propFunctor,
            R v
            )
        {
            // The value is captured once and returned for every item, so all selected items
            // receive the same value.
            return GetInterpretAddMenuItem<R>(text, propFunctor, delegate (T a) { return v; });
        }
    }
}
