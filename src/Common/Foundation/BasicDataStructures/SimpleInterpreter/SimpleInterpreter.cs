/*
 * Interprets programs written as XML. Each node is evaluated by looking up a handler under its
 * local name in a chain of command tables and calling it with the interpreter and the node. Most
 * handlers in turn interpret their children, often telling them apart by a Role attribute.
 * Variables live in a stack of Scope objects rooted at a global scope, so handlers such as For,
 * Let, Foreach and Proc push a scope, interpret a body and pop it again in a finally block. Errors
 * and warnings are mostly reported through the current ISteerer and answered with null, while
 * exceptions thrown inside handlers are wrapped once, together with the stack of nodes being
 * interpreted. The built-in commands cover sequencing, file inclusion, .NET reflection, literals,
 * logic, loops, variables, procedures, external processes, steerer access, XML element
 * construction and email, and a large set of helpers reads typed attributes and converts
 * interpreted values into functors, properties and other types.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.IO;
using System.IO.Compression;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Steerer;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Holds the state of one interpreter: the command and documentation tables with their level
    /// stacks, the variable scope stack, the stack of nodes being interpreted and the steerer used
    /// for reports. A root instance creates all of these itself. An instance made by
    /// CreateDerivedInterpreter shares its base's tables, global scope and top scope and starts
    /// with its base's steerer, but keeps stacks of its own.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SimpleInterpreter : Misc.DisposableBase
    {
        /**************
         * *************************************************************
         * ***********************************************************
         *   Private variables
         * ***********************************************************
         * *************************************************************
         * *************/

        #region Private Variables
        private readonly SimpleInterpreter m_BaseInterpreter = null;
        /// <summary>
        /// Command table consulted by Interpret, mapping a node's local name to its handler. It is
        /// always the top entry of m_InterpreterFunctorsStack, because the constructor,
        /// PushCommandScope and PopCommandScope set the two together.
        /// </summary>
        private ExtendedDictionary<string, Functor<SimpleInterpreter, System.Xml.XmlNode, object>> m_InterpreterFunctors;
        /// <summary>
        /// One command table per command level. The bottom entry is the table created in the root
        /// constructor, or for a derived interpreter the base's current table at creation time.
        /// </summary>
        private Stack<ExtendedDictionary<string, Functor<SimpleInterpreter, System.Xml.XmlNode, object>>> m_InterpreterFunctorsStack;
        /// <summary>
        /// Documentation registered through AddInterpreterFunctor(name, DocumentedCommand), kept
        /// parallel to m_InterpreterFunctors. For names missing here, GetCommandDocumenation builds
        /// documentation from the handler's attributes.
        /// </summary>
        private ExtendedDictionary<string, DocumentedCommand> m_CommandDocumentation;
        /// <summary>
        /// Pushed and popped in the same calls as m_InterpreterFunctorsStack, so both stacks always
        /// have the same depth.
        /// </summary>
        private Stack<ExtendedDictionary<string, DocumentedCommand>> m_CommandDocumentationStack;
        /// <summary>
        /// Root of all variable scopes. PushNewScope() without an argument parents new scopes on
        /// this scope rather than on the current top, so such scopes see globals but not enclosing
        /// locals.
        /// </summary>
        private Scope m_GlobalScope;
        /// <summary>
        /// The top entry is where CreateVariable, AssignVariable, UnAssignVariable and
        /// VariableContents act. PopScope never removes the last entry, so Peek stays valid during
        /// interpretation.
        /// </summary>
        private Stack<Scope> m_ScopeStack;
        /// <summary>
        /// Nodes whose handlers are currently running, with the innermost on top. Interpret pushes
        /// before calling a handler and pops in finally; GetCallStack reports the contents in error
        /// messages and in wrapped exceptions.
        /// </summary>
        private Stack<System.Xml.XmlNode> m_CallStack;
        /// <summary>
        /// Target for errors, warnings, infos and traces. The Steerer setter turns null into a new
        /// SimpleSteerer, and both constructor branches set a steerer, so the field is non-null
        /// after construction.
        /// </summary>
        private ISteerer m_Steerer;
        /// <summary>
        /// Extra context passed along with 'No functor for tag' reports. Interpret(string) sets it
        /// to the file path while that file runs and restores the previous value afterwards.
        /// </summary>
        private string m_GlobalInterpretContext = null;
        #endregion

        /*****************
         * ***********************************************************************************
         * ***********************************************************************************
         *   Public functions
         * ***********************************************************************************
         * ***********************************************************************************
         * ***************/

        #region Public Functions
        public void AddInterpreterFunctor(string name, Functor<XmlNode, object> f)
        {
            // One-argument handlers are wrapped so every table entry has the full (interpreter,
            // node) signature. The wrapper keeps the original functor so that GetAttributes can
            // read the documentation attributes of the user's method. Only the current command
            // level is written, so a name added inside LetCommandScope disappears when that level
            // is popped.
            m_InterpreterFunctors[name] = WrappedCommand.Create(f);
        }

        /// <summary>
        /// Handler that receives the interpreter as well as the node. Registering a name that
        /// already exists at the current level replaces the earlier entry there.
        /// </summary>
        public void AddFullInterpreterFunctor(string name, Functor<SimpleInterpreter, XmlNode, object> f)
        {
            m_InterpreterFunctors[name] = f;
        }

        public void AddInterpreterFunctor(string name, DocumentedCommand cmd)
        {
            // The functor goes into the command table and the DocumentedCommand into the
            // documentation table under the same name, so GetCommandDocumenation returns it
            // directly instead of building documentation from attributes.
            AddFullInterpreterFunctor(name, cmd.GetFullCommandFunctor());
            m_CommandDocumentation[name] = cmd;
        }

        /// <summary>
        /// Starts a new command level. A fresh command table and a fresh documentation table are
        /// pushed, and each gets the previous level's Apply as its default function, so names not
        /// registered at the new level are resolved by the enclosing levels. Everything registered
        /// afterwards goes into the new tables.
        /// </summary>
        public void PushCommandScope()
        {
            ExtendedDictionary<string, Functor<SimpleInterpreter, XmlNode, object>> newInterpreterFunctors = new ExtendedDictionary<string, Functor<SimpleInterpreter, XmlNode, object>>();
            // The default function is bound to the table that is current before this push, so
            // lookups chain level by level down to the constructor's table.
            newInterpreterFunctors.SetDefaultFunction(new Functor<string, Functor<SimpleInterpreter, XmlNode, object>>(m_InterpreterFunctors.Apply));
            newInterpreterFunctors.CacheCaculatedValue = true;
            m_InterpreterFunctorsStack.Push(newInterpreterFunctors);
            m_InterpreterFunctors = newInterpreterFunctors;
            ExtendedDictionary<string, DocumentedCommand> newCommandDocumentation = new ExtendedDictionary<string, DocumentedCommand>();
            newCommandDocumentation.SetDefaultFunction(new Functor<string, DocumentedCommand>(m_CommandDocumentation.Apply));
            newCommandDocumentation.CacheCaculatedValue = true;
            m_CommandDocumentationStack.Push(newCommandDocumentation);
            m_CommandDocumentation = newCommandDocumentation;
        }

        /// <summary>
        /// Undoes one PushCommandScope by dropping the top tables and making the new tops current.
        /// Calls must match earlier pushes: popping the bottom entry empties the stacks, and Peek
        /// then throws InvalidOperationException.
        /// </summary>
        public void PopCommandScope()
        {
            m_InterpreterFunctorsStack.Pop();
            m_InterpreterFunctors = m_InterpreterFunctorsStack.Peek();
            m_CommandDocumentationStack.Pop();
            m_CommandDocumentation = m_CommandDocumentationStack.Peek();
        }

        /// <summary>
        /// Returns the keys of the current level's table only. Names that exist only at enclosing
        /// levels are reached through the default function rather than being stored as keys of this
        /// table.
        /// </summary>
        public IEnumerable<string> GetRegisteredCommandNames()
        {
            return m_InterpreterFunctors.Keys;
        }

        /// <summary>
        /// Returns the attribute of type T on the functor's target method, or null when it is
        /// absent; Attribute.GetCustomAttribute throws AmbiguousMatchException if several are
        /// present.
        /// </summary>
        private T GetCustomAttribute<T>(Functor<XmlNode, object> f) where T : System.Attribute
        {
            return (T)(object)System.Attribute.GetCustomAttribute(f.Method, typeof(T));
        }

        /// <summary>
        /// Collects the SICmd attributes of a handler's method into the out parameters and into
        /// args, which the caller supplies and which is only appended to. The result is true only
        /// when a short description is found, because DocumentedCommand is built from that
        /// description.
        /// </summary>
        private bool GetAttributes(Functor<SimpleInterpreter, System.Xml.XmlNode, object> f,
        out SICmdShortDescriptionAttribute sD, out SICmdLongDescriptionAttribute lD,
        IList<SICmdArgumentAttribute> args, out SICmdReturnAttribute rA, out SICmdIndexAttribute index)
        {
            MemberInfo mI = f.Method;
            // Handlers registered as Functor<XmlNode, object> are WrappedCommand instances whose
            // Method is WrappedCommand.Apply. Their attributes must therefore be read from the
            // wrapped command's method instead.
            WrappedCommand wC = f.Target as WrappedCommand;
            if (wC != null)
            {
                mI = wC.Command.Method;
            }
            sD = null;
            lD = null;
            rA = null;
            index = null;
            // Inherited attributes are included. For each single-valued kind the last attribute
            // found wins. Argument attributes are all appended in the order reflection returns
            // them.
            foreach (System.Attribute a in System.Attribute.GetCustomAttributes(mI, true))
            {
                Type aT = a.GetType();
                if (aT == typeof(SICmdShortDescriptionAttribute))
                {
                    sD = (SICmdShortDescriptionAttribute)a;
                    continue;
                }
                if (aT == typeof(SICmdLongDescriptionAttribute))
                {
                    lD = (SICmdLongDescriptionAttribute)a;
                    continue;
                }
                if (aT == typeof(SICmdIndexAttribute))
                {
                    index = (SICmdIndexAttribute)a;
                    continue;
                }
                if (aT == typeof(SICmdReturnAttribute))
                {
                    rA = (SICmdReturnAttribute)a;
                    continue;
                }
                // Argument kinds are matched with IsSubclassOf as well, so attributes derived from
                // SICmdArgumentAttribute also count. The other kinds must match their type
                // exactly.
                if (aT == typeof(SICmdArgumentAttribute) || aT.IsSubclassOf(typeof(SICmdArgumentAttribute)))
                {
                    args.Add((SICmdArgumentAttribute)a);
                    continue;
                }
            }
            return sD != null;
        }

        /// <summary>
        /// Returns the explicitly registered documentation if there is any; otherwise builds a
        /// DocumentedCommand from the attributes of the handler method. Null is returned when the
        /// name has no handler or its method has no short description. A built result is not
        /// stored, so every call builds a new one.
        /// </summary>
        public DocumentedCommand GetCommandDocumenation(string name)
        {
            // Checked first because commands registered with a DocumentedCommand carry
            // documentation that attributes would not provide. A null entry is treated as not
            // registered.
            DocumentedCommand docCmd = m_CommandDocumentation[name];
            if (docCmd != null)
            {
                return docCmd;
            }
            Functor<SimpleInterpreter, System.Xml.XmlNode, object> f = m_InterpreterFunctors[name];
            if (f == null)
            {
                return null;
            }
            List<SICmdArgumentAttribute> args = new List<SICmdArgumentAttribute>();
            SICmdShortDescriptionAttribute sD;
            SICmdLongDescriptionAttribute lD;
            SICmdReturnAttribute rA;
            SICmdIndexAttribute index;
            if (GetAttributes(f, out sD, out lD, args, out rA, out index))
            {
                docCmd = new DocumentedCommand(sD.Description);
                if (lD != null)
                {
                    docCmd.LongDescription = lD.Description;
                }
                foreach (SICmdArgumentAttribute arg in args)
                {
                    // Each argument attribute maps one to one onto a general argument. Its flags
                    // for attribute, role, order dependence and multiplicity are copied unchanged.
                    docCmd.AddGeneralArgument(arg.Type, arg.Name, arg.ShortDescription, arg.LongDescription, arg.IsAttribute, arg.IsRole, arg.IsOrderDependent, arg.IsMulti);
                }
                if (rA != null)
                {
                    docCmd.SetReturn1(rA.Type, rA.ShortDescription, rA.LongDescription);
                }
                if (index != null)
                {
                    docCmd.AddIndex1(index.Index);
                }
            }
            return docCmd;
        }

        /// <summary>
        /// All variable operations act on the top scope; how a name is found through parent scopes
        /// is decided by Scope.
        /// </summary>
        public void CreateVariable(object name, object value)
        {
            m_ScopeStack.Peek().Create(name, value);
        }

        public void AssignVariable(object name, object value)
        {
            m_ScopeStack.Peek().Assign(name, value);
        }
        public void UnAssignVariable(object name)
        {
            m_ScopeStack.Peek().Remove(name);
        }

        public object VariableContents(object name)
        {
            return m_ScopeStack.Peek().Contents(name);
        }

        /// <summary>
        /// Handlers such as For, Let and Proc read this to parent the scopes they create on the
        /// caller's current scope.
        /// </summary>
        public Scope CurrentScope
        {
            get { return m_ScopeStack.Peek(); }
        }

        /// <summary>
        /// The scope's parent is whatever the caller built it with; the stack only decides which
        /// scope is current.
        /// </summary>
        public void PushNewScope(Scope scope)
        {
            m_ScopeStack.Push(scope);
        }

        /// <summary>
        /// The parent is the global scope, not the current top, so variables of enclosing local
        /// scopes are not visible from the new scope. ConvertToEventHandler uses this form.
        /// </summary>
        public void PushNewScope()
        {
            PushNewScope(new Scope(m_GlobalScope));
        }

        /// <summary>
        /// Keeps at least one entry: when only the bottom scope is left, the call does nothing, so
        /// unbalanced pops cannot empty the stack.
        /// </summary>
        public void PopScope()
        {
            if (m_ScopeStack.Count > 1)
            {
                m_ScopeStack.Pop();
            }
        }

        public ISteerer Steerer
        {
            get
            {
                return m_Steerer;
            }
            set
            {
                // Null is replaced by a default SimpleSteerer so that every caller can report
                // through Steerer without a null check.
                if (value == null)
                {
                    value = new SimpleSteerer();
                }
                m_Steerer = value;
            }
        }

        public string GlobalInterpretContext
        {
            get { return m_GlobalInterpretContext; }
            set { m_GlobalInterpretContext = value; }
        }

        /// <summary>
        /// Creates a root interpreter with its own global scope and the full set of built-in
        /// commands.
        /// </summary>
        public SimpleInterpreter()
            : this((SimpleInterpreter)null)
        {

        }

        /// <summary>
        /// The new interpreter shares this one's command tables, documentation tables, global scope
        /// and current top scope, and starts with the same steerer. Commands it adds without first
        /// pushing a command level therefore land in this interpreter's current table.
        /// </summary>
        public SimpleInterpreter CreateDerivedInterpreter()
        {
            return new SimpleInterpreter(this);
        }
        #endregion



        /*****************
         * ***********************************************************************************
         * ***********************************************************************************
         *   Interpretation stuff
         * ***********************************************************************************
         * ***********************************************************************************
         * ***************/
        #region Private class
        private class WrappedCommand
        {
            /// <summary>
            /// Public so that GetAttributes can reach the wrapped method and read its attributes.
            /// </summary>
            public Functor<XmlNode, object> Command;
            /// <summary>
            /// Returns a full-signature functor bound to a new wrapper, so the functor's Target is
            /// that wrapper.
            /// </summary>
            public static Functor<SimpleInterpreter, XmlNode, object> Create(Functor<XmlNode, object> command)
            {
                return new Functor<SimpleInterpreter, XmlNode, object>(new WrappedCommand(command).Apply);
            }
            public WrappedCommand(Functor<XmlNode, object> command)
            {
                Command = command;
            }
            /// <summary>
            /// The interpreter argument is dropped; only the node reaches the wrapped command.
            /// </summary>
            public object Apply(SimpleInterpreter sI, XmlNode node)
            {
                return Command.Invoke(node);
            }
        }
        #endregion

        /// <summary>
        /// Builds either a root or a derived interpreter. A derived one gets new stacks that start
        /// with the base's current scope and current tables. Pushing and popping on either side
        /// therefore does not move the other's stacks, while entries added to a shared table are
        /// seen by both.
        /// </summary>
        private SimpleInterpreter(SimpleInterpreter baseInterpreter)
        {
            {
                m_BaseInterpreter = baseInterpreter;
                if (baseInterpreter != null)
                {
                    m_GlobalScope = baseInterpreter.m_GlobalScope;
                    m_ScopeStack = new Stack<Scope>();
                    // Only the base's top scope is taken. It becomes the bottom of the derived
                    // stack, so PopScope on the derived interpreter never pops below it.
                    m_ScopeStack.Push(baseInterpreter.m_ScopeStack.Peek());
                    m_CallStack = new Stack<XmlNode>();
                    m_CommandDocumentation = baseInterpreter.m_CommandDocumentation;
                    m_CommandDocumentationStack = new Stack<ExtendedDictionary<string, DocumentedCommand>>();
                    m_CommandDocumentationStack.Push(baseInterpreter.m_CommandDocumentationStack.Peek());
                    m_GlobalInterpretContext = baseInterpreter.m_GlobalInterpretContext;
                    // The same table object as the base's current level, not a copy.
                    m_InterpreterFunctors = baseInterpreter.m_InterpreterFunctors;
                    m_InterpreterFunctorsStack = new Stack<ExtendedDictionary<string, Functor<SimpleInterpreter, XmlNode, object>>>();
                    m_InterpreterFunctorsStack.Push(m_InterpreterFunctors);
                    m_Steerer = baseInterpreter.m_Steerer;
                }
                else
                {
                    // Root case: the global scope has no parent and becomes the bottom of the
                    // scope stack.
                    m_GlobalScope = new Scope(null);
                    m_ScopeStack = new Stack<Scope>();
                    m_ScopeStack.Push(m_GlobalScope);
                    m_CallStack = new Stack<XmlNode>();
                    // Declared before it is assigned so that the lambda can call itself for parent
                    // elements.
                    Func<XmlElement, string> getXPath = null;
                    {
                        // Builds an XPath-like location for an element: its name, with a 1-based
                        // position when it has same-named siblings, prefixed by the path of its
                        // parent element. For example, the second <Int> under a root <Sequence>
                        // yields /Sequence/Int[2]. The document node is not an XmlElement, so the
                        // recursion stops at the root element.
                        getXPath = element =>
                        {
                            string path = "/" + element.Name;
                            var parent = element.ParentNode as XmlElement;
                            if (parent != null)
                            {
                                // SelectNodes with the bare element name selects the parent's
                                // children of that name, so the count covers same-named siblings
                                // only.
                                XmlNodeList siblings = parent.SelectNodes(element.Name);
                                if (siblings != null)
                                {
                                    if (siblings.Count > 1)
                                    {
                                        // The position is one plus the number of same-named
                                        // siblings that come before this element in document
                                        // order.
                                        int index = 1 + siblings.Cast<XmlElement>().TakeWhile(sibling => sibling != element).Count();
                                        path = path + "[" + index.ToString() + "]";
                                    }
                                }
                                path = getXPath(parent) + path;
                            }
                            return path;
                        };
                    }
                    // Functor used as both the error and the warning functor of the root's default
                    // steerer. If it receives a parent steerer other than the interpreter's
                    // current one, the report is passed to that steerer's Error. Each argument is
                    // then labelled 'Argument n'. Element arguments, and text arguments inside an
                    // element, are described by the element's path from getXPath; all other
                    // arguments by Convert.ToString.
                    VoidFunctor<ISteerer, string, object[]> errorWarningFunctor = (parentSteerer, name, args) =>
                    {
                        if (parentSteerer != null && parentSteerer != this.Steerer)
                        {
                            parentSteerer.Error(name, args);
                        }
                        List<Pair<string, object>> listArgs = new List<Pair<string, object>>();
                    var index = 0;
                        foreach(var arg in args)
                        {
                            string s = "Argument " + Convert.ToString(index++);
                            object val = Convert.ToString(arg);
                            var e = arg as XmlElement;
                            if (e != null)
                            {
                                s = s + " Node XPath";
                                val = getXPath(e);
                            }
                            var t = arg as XmlText;
                            if (t != null && t.ParentNode != null)
                            {
                                var el = t.ParentNode as XmlElement;
                                if (el != null)
                                {
                                    s = s + " Text XPath";
                                    val = getXPath(el);
                                }
                            }
                            listArgs.Add(new Pair<string, object>(s, val));
                        }
                    };
                    // Assigned through the property. The functor reads this.Steerer when a report
                    // is made, so it compares against whichever steerer is current at that moment.
                    Steerer = new SimpleSteerer {ErrorFunctor = errorWarningFunctor, WarningFunctor = errorWarningFunctor};
                    // Bottom command table; every later PushCommandScope chains down to it.
                    m_InterpreterFunctors = new ExtendedDictionary<string, Functor<SimpleInterpreter, XmlNode, object>>();
                    m_InterpreterFunctorsStack = new Stack<ExtendedDictionary<string, Functor<SimpleInterpreter, XmlNode, object>>>();
                    m_InterpreterFunctorsStack.Push(m_InterpreterFunctors);
                    m_CommandDocumentation = new ExtendedDictionary<string, DocumentedCommand>();
                    m_CommandDocumentationStack = new Stack<ExtendedDictionary<string, DocumentedCommand>>();
                    m_CommandDocumentationStack.Push(m_CommandDocumentation);
                    // Interpret dispatches on LocalName. '#document' is the local name of a loaded
                    // XmlDocument and 'xml' that of the XML declaration, so interpreting a whole
                    // document runs its top-level children in order. The declaration has no
                    // children and yields null, so the result is the root element's result.
                    AddFullInterpreterFunctor("#document", InterpretSequence);
                    AddFullInterpreterFunctor("xml", InterpretSequence);
                    // Commands registered with a DocumentedCommand also get an entry in the
                    // documentation table. Those registered as plain functors are documented on
                    // demand from their SICmd attributes.
                    AddInterpreterFunctor("LetCommandScope", GetLetCommandScopeDocumentedCommand());
                    AddInterpreterFunctor("AddInterpreterCommand", GetAddInterpreterCommandDocumentedCommand());
                    AddInterpreterFunctor("CreateDocumentedCommand", GetCreateDocumentedCommandDocumentedCommand());
                    AddFullInterpreterFunctor("Sequence", InterpretSequence);
                    AddFullInterpreterFunctor("Include", InterpretInclude);
                    AddFullInterpreterFunctor("Array", InterpretArray);
                    AddFullInterpreterFunctor("Steerer", InterpretSteerer);


                    AddInterpreterFunctor("DotNetType", GetCreateDotNetTypeDocumentedCommand());
                    AddFullInterpreterFunctor("Construct", InterpretConstruct);
                    AddFullInterpreterFunctor("DirectoryInfo", InterpretDirectoryInfo);
                    AddFullInterpreterFunctor("StringList", InterpretStringList);
                    AddInterpreterFunctor("AddEventHandler", GetAddEventHandlerDocumentedCommand());
                    AddFullInterpreterFunctor("CallMethod", InterpretCallMethod);
                    AddFullInterpreterFunctor("ApplyMethod", InterpretApplyMethod);
                    AddFullInterpreterFunctor("Property", InterpretProperty);
                    AddFullInterpreterFunctor("Null", InterpretGetNull);
                    AddFullInterpreterFunctor("Bool", InterpretInnerAsBool);
                    AddFullInterpreterFunctor("Bool3", InterpretInnerAsBool3);
                    AddFullInterpreterFunctor("Int", InterpretInnerAsInt);
                    AddFullInterpreterFunctor("UInt", InterpretInnerAsUInt);
                    AddFullInterpreterFunctor("Byte", InterpretInnerAsByte);
                    AddFullInterpreterFunctor("SByte", InterpretInnerAsSByte);
                    // One generic parse command serves Long, Float and Double, each fixed to its
                    // type when it is registered.
                    AddInterpreterFunctor("Long", GetParseWithArithmeticDocumentedCommand<long>());
                    AddInterpreterFunctor("Float", GetParseWithArithmeticDocumentedCommand<float>());
                    AddInterpreterFunctor("Double", GetParseWithArithmeticDocumentedCommand<double>());
                    AddFullInterpreterFunctor("String", InterpretInnerAsString);
                    // NTuple produces NTuple<object> and StringNTuple produces NTuple<string>;
                    // both come from the same generic factory.
                    AddInterpreterFunctor("NTuple", InterpretNTuple<object>());
                    AddInterpreterFunctor("StringNTuple", InterpretNTuple<string>());
                    AddInterpreterFunctor("Guid", GetGuidDocumentedCommand());

                    AddFullInterpreterFunctor("Equal", InterpretEqual);
                    AddFullInterpreterFunctor("And", InterpretAnd);
                    AddFullInterpreterFunctor("Or", InterpretOr);
                    AddFullInterpreterFunctor("Not", InterpretNot);
                    AddFullInterpreterFunctor("Sum", InterpretSum);
                    AddFullInterpreterFunctor("Concat", InterpretConcat);

                    AddFullInterpreterFunctor("Hold", InterpretHold);
                    AddFullInterpreterFunctor("Eval", InterpretEval);

                    AddFullInterpreterFunctor("If", InterpretIf);
                    AddFullInterpreterFunctor("While", InterpretWhile);
                    AddFullInterpreterFunctor("For", InterpretFor);
                    AddInterpreterFunctor("Foreach", GetForeachDocumentedCommand());

                    AddFullInterpreterFunctor("Create", InterpretCreate);
                    AddFullInterpreterFunctor("Assign", InterpretAssign);
                    AddFullInterpreterFunctor("Variable", InterpretVariable);
                    AddFullInterpreterFunctor("Let", InterpretLet);
                    AddFullInterpreterFunctor("Expr", InterpretExpr);
                    AddFullInterpreterFunctor("VoidFunctor", InterpretVoidFunctor);
                    AddFullInterpreterFunctor("Proc", InterpretProc);

                    AddFullInterpreterFunctor("Debug", InterpretDebug);
                    AddFullInterpreterFunctor("DebuggerBreak", InterpretDebuggerBreak);
                    AddFullInterpreterFunctor("DebuggerInfo", InterpretDebuggerInfo);

                    AddFullInterpreterFunctor("Execute", InterpretExecute);
                    AddFullInterpreterFunctor("QuerySteerer", EvalQuerySteerer);
                    AddFullInterpreterFunctor("QuerySteerer1", EvalQuerySteerer1);
                    AddFullInterpreterFunctor("OutputToSteerer", EvalOutputToSteerer);
                    AddFullInterpreterFunctor("InterpreterSteerer", EvalInterpreterSteerer);

                    AddInterpreterFunctor("XmlNode", CreateXmlNodeDocumentedCommand());

                    AddFullInterpreterFunctor("MailMessage", EvalMailMessage);
                    // These two handlers pass this, the interpreter whose constructor registered
                    // them, rather than the invoking sI. Derived interpreters share this table, so
                    // when they run these commands the registering root interpreter is passed.
                    AddFullInterpreterFunctor("MessageTemplate", (sI, node) => {return torneTec.Common.Foundation.BasicDataStructures.MessageHandling.MessageTemplate.InterpretMessageTemplate(node, this);});
                    AddFullInterpreterFunctor("FormatArgTemplate", (sI, node) => {return torneTec.Common.Foundation.BasicDataStructures.MessageHandling.MessageTemplate.InterpretFormatArgTemplate(node, this);});

                }
            }
        }

        /// <summary>
        /// A null encoding means the encoding is detected from the stream's byte order mark.
        /// </summary>
        public TextReader CreateTextReader(Stream s)
        {
            return CreateTextReader(s, null);
        }

        /// <summary>
        /// Virtual so that subclasses can change how byte streams become text. With enc null,
        /// StreamReader detects UTF-8, UTF-16 or UTF-32 from a byte order mark and otherwise reads
        /// UTF-8. With enc given, a byte order mark is still honoured and enc is used when none is
        /// present.
        /// </summary>
        public virtual TextReader CreateTextReader(Stream s, Encoding enc)
        {
            StreamReader sR;
            if (enc == null)
            {
                sR = new System.IO.StreamReader(s, true);
            }
            else
            {
                sR = new System.IO.StreamReader(s, enc);
            }
            return sR;
        }

        /// <summary>
        /// Comments are skipped while reading, so comment nodes never reach Interpret, which has no
        /// handler for '#comment' and would report them as errors.
        /// </summary>
        public System.Xml.XmlReader CreateXmlReader(TextReader tR)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = false;
            return XmlReader.Create(tR, settings);
        }

        public System.Xml.XmlReader CreateXmlReader(Stream s)
        {
            return CreateXmlReader(s, null);
        }

        public virtual System.Xml.XmlReader CreateXmlReader(Stream s, Encoding enc)
        {
            System.IO.TextReader tR = CreateTextReader(s, enc);
            return CreateXmlReader(tR);
        }

        /// <summary>
        /// Makes the file path the GlobalInterpretContext while the file runs. The stream is closed
        /// and the previous context restored in finally, so a file run by Include reports its own
        /// path and the outer file's context comes back afterwards, even on an exception.
        /// </summary>
        public object Interpret(string filePath)
        {
            Stream s = File.OpenRead(filePath);
            string oldGlobalContext = GlobalInterpretContext;
            try
            {
                GlobalInterpretContext = filePath;
                return Interpret(s);
            }
            finally
            {
                s.Close();
                GlobalInterpretContext = oldGlobalContext;
            }
        }

        /// <summary>
        /// The string is encoded as UTF-16 bytes and read back with Encoding.Unicode, so decoding
        /// matches encoding. The context is saved and put back in finally, whatever the
        /// interpretation did to it.
        /// </summary>
        public object InterpretXMLString(string xmlString)
        {
            MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(xmlString));
            string oldGlobalContext = GlobalInterpretContext;
            try
            {
                return Interpret(ms, Encoding.Unicode);
            }
            finally
            {
                GlobalInterpretContext = oldGlobalContext;
            }
        }

        public object Interpret(Stream s)
        {
            return Interpret(s, null);
        }

        public object Interpret(Stream s, Encoding enc)
        {
            System.Xml.XmlReader xR = CreateXmlReader(s, enc);
            return Interpret(xR);
        }

        public object Interpret(TextReader tR)
        {
            System.Xml.XmlReader xR = CreateXmlReader(tR);
            return Interpret(xR);
        }

        /// <summary>
        /// Loads the whole document first and then interprets the XmlDocument node itself, which
        /// dispatches to the '#document' command.
        /// </summary>
        public object Interpret(System.Xml.XmlReader xR)
        {
            System.Xml.XmlDocument xD = new System.Xml.XmlDocument();
            xD.Load(xR);
            return Interpret(xD);
        }

        /// <summary>
        /// Interprets proc to obtain a functor over an argument list, such as the result of a Proc
        /// node, and invokes it with args. Any other result is reported as an error and answered
        /// with null.
        /// </summary>
        public object Apply(System.Xml.XmlNode proc, List<object> args)
        {
            Functor<List<object>, object> f = Interpret(proc) as Functor<List<object>, object>;
            if (f == null)
            {
                Steerer.Error("SimpleInterpreter_Apply= Proc could not be interpreted as functor", new object[] { proc, args });
                return null;
            }
            return f.Invoke(args);
        }

        /// <summary>
        /// Central dispatch: looks up the handler for the node's local name in the current command
        /// table and runs it with this interpreter. A null node or an unknown name is reported
        /// through the steerer and yields null instead of throwing. Text nodes have the local name
        /// '#text', so they are handled only if a command of that name is registered.
        /// </summary>
        public object Interpret(XmlNode node)
        {
            if (node == null)
            {
                Steerer.Error("SimpleInterpreter_Interpret= Node to interpret is null");
                return null;
            }
            // LocalName ignores any namespace prefix, so p:Sequence runs the Sequence command;
            // names not at the current level resolve through the enclosing levels.
            Functor<SimpleInterpreter, XmlNode, object> f = m_InterpreterFunctors[node.LocalName];
            if (f == null)
            {
                Steerer.Error("SimpleInterpreter_Interpret= No functor for tag", new object[] { node, node.LocalName, GlobalInterpretContext, GetCallStack() });
                return null;
            }
            // Pushed just before the handler runs and popped in finally, so the stack reflects the
            // nesting even when a handler throws.
            m_CallStack.Push(node);
            object result = null;
            try
            {
                result = f.Invoke(this, node);
            }
            catch (Exception e)
            {
                // Exception here is the nested SimpleInterpreter.Exception. An exception already
                // wrapped by a nested Interpret call therefore passes up unchanged and keeps the
                // innermost call stack.
                throw e;
            }
            catch (System.Exception e)
            {
                // Any other exception is wrapped once, with this interpreter and the call stack.
                // The catch runs before the finally, so the failing node is still on m_CallStack
                // and appears in the list.
                throw new Exception(e, this, GetCallStack().ToArray());
            }
            finally
            {
                m_CallStack.Pop();
            }
            return result;
        }

        /// <summary>
        /// Combines the base interpreter's call stack with this one's. Base entries come first, and
        /// within each stack Stack.ToArray lists the innermost node first.
        /// </summary>
        private System.Collections.Generic.List<System.Xml.XmlNode> GetCallStack()
        {
            System.Collections.Generic.List<System.Xml.XmlNode> l = new List<System.Xml.XmlNode>();
            if (m_BaseInterpreter != null)
            {
                l.AddRange(m_BaseInterpreter.GetCallStack());
            }
            l.AddRange(m_CallStack.ToArray());
            return l;
        }
        public object[] GetInterpretAllChildren(System.Xml.XmlNode node)
        {
            return GetInterpretAllChildren(node, 0);
        }

        /// <summary>
        /// Interprets each child after skipping the first start children and returns the results in
        /// order. Children named 'Ignore' are still interpreted, but their results are dropped. For
        /// example, children A, B, Ignore, C with start 1 interpret B, Ignore and C and return [b,
        /// c]. Skipping happens before the Ignore check, so an Ignore child among the first start
        /// children is simply skipped.
        /// </summary>
        public object[] GetInterpretAllChildren(System.Xml.XmlNode node, int start)
        {
            var result = new List<object>();
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                if (start > 0)
                {
                    start--;
                    continue;
                }
                object o = Interpret(child);
                if (child.LocalName != "Ignore")
                {
                    result.Add(o);
                }
            }
            object[] res = new object[result.Count];
            result.CopyTo(res);
            return res;
        }

        /// <summary>
        /// Left fold over the children. start is the initial accumulator, combineFct merges each
        /// child's result into it, and checkStop, if given, ends the loop as soon as it returns
        /// true for the new accumulator, leaving later children uninterpreted. A null node returns
        /// start unchanged. Unlike GetInterpretAllChildren, this passes results of Ignore children
        /// to combineFct like any other.
        /// </summary>
        public object InterpretCombineChildrenBinaryLazy(System.Xml.XmlNode node, object start, Functor<object, object, object> combineFct, Functor<object, bool> checkStop)
        {
            if (node == null)
            {
                return start;
            }
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object v = Interpret(child);
                start = combineFct.Invoke(start, v);
                if (checkStop != null && checkStop.Invoke(start))
                {
                    break;
                }
            }
            return start;
        }

        /*****************************
         * ***********************************************************************************
         * ***********************************************************************************
         *    DocumentedCommand generators
         * ***********************************************************************************
         * ***********************************************************************************
         * *************************/
        public static DocumentedCommand GetLetCommandScopeDocumentedCommand()
        {
            // Handler for LetCommandScope. The children run between PushCommandScope and a
            // PopCommandScope in finally. Commands added inside with AddInterpreterCommand are
            // therefore visible to later siblings but gone once the node finishes, even after an
            // exception. The result is that of the last child.
            DocumentedCommand docCmd = new DocumentedCommand("Push scope onto stack managing scopes with available commands, interpret children and pop scope again");
            docCmd.SetReturn<object>("Result returned by last child of node", null);
            docCmd.SetFullCommandFunctor((sI, node) =>
                            {
                                sI.PushCommandScope();
                                try
                                {
                                    object o = null;
                                    foreach (System.Xml.XmlNode xN in node.ChildNodes)
                                    {
                                        o = sI.Interpret(xN);
                                    }
                                    return o;
                                }
                                finally
                                {
                                    sI.PopCommandScope();
                                }
                            });
            return docCmd;
        }

        /// <summary>
        /// Handler for AddInterpreterCommand. The name comes from the Name attribute, and a child
        /// with Role Name overrides it because it is read afterwards. The Command child is
        /// converted by ConvertToDocumentedCommand and registered at the current command level.
        /// Nothing is registered when either the name or the command is missing, but the converted
        /// command, possibly null, is still returned.
        /// </summary>
        public static DocumentedCommand GetAddInterpreterCommandDocumentedCommand()
        {
            DocumentedCommand docCmd = new DocumentedCommand("Add command to interpreter");
            docCmd.AddArgument<string>("Name", "Name of command to add to interpreter", null);
            docCmd.AddRole<DocumentedCommand>("Command", "Implementation of command to add to interpreter", null);
            docCmd.SetReturn<DocumentedCommand>("Command added to interpreter", null);
            docCmd.SetFullCommandFunctor((sI, node) =>
            {
                string name = sI.GetStringAttribute(node, "Name", null);
                DocumentedCommand dC = null;
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Every child is interpreted before its role is checked, so a child with an
                    // unexpected role still runs before the error is reported; the other
                    // role-based handlers work the same way.
                    object childC = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "Name":
                            name = sI.ConvertToString(childC);
                            break;
                        case "Command":
                            dC = sI.ConvertToDocumentedCommand(child, childC);
                            break;
                        default:
                            sI.Steerer.Error("GetAddInterpreterCommandDocumentedCommand: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                            break;
                    }
                }
                if (dC != null && !string.IsNullOrEmpty(name))
                {
                    sI.AddInterpreterFunctor(name, dC);
                }
                return dC;
            });
            return docCmd;
        }

        /// <summary>
        /// Handler for CreateDocumentedCommand. Children with Role Description and Functor supply
        /// the description and the implementation. The functor child goes through
        /// ConvertToInterpreterFunctor, so a full interpreter functor, a one-argument node functor
        /// or an XmlNode body are all accepted. Missing parts stay null and are passed on as they
        /// are; the result can feed the Command role of AddInterpreterCommand.
        /// </summary>
        public static DocumentedCommand GetCreateDocumentedCommandDocumentedCommand()
        {
            DocumentedCommand dC = new DocumentedCommand("Create a DocumentedCommand instance");
            dC.AddArgument<string>("Description", "Short description of the created documented command", null);
            dC.AddArgument<Functor<XmlNode, object>>("Functor", "Functor used to execute the documented command", null);
            dC.SetReturn<DocumentedCommand>("DocumentedCommand constructed from arguments", null);
            dC.SetFullCommandFunctor((sI, node) =>
            {
                string description = null;
                Functor<SimpleInterpreter, XmlNode, object> fctr = null;

                foreach (XmlNode child in node.ChildNodes)
                {
                    object childC = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "Description":
                            description = sI.ConvertToString(childC);
                            break;
                        case "Functor":
                            fctr = sI.ConvertToInterpreterFunctor(child, childC);
                            break;
                        default:
                            sI.Steerer.Error("GetCreateDocumentedCommandDocumentedCommand: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                            break;
                    }
                }
                var res = new DocumentedCommand(description);
                res.SetFullCommandFunctor(fctr);
                return res;
            });
            return dC;
        }

        /******************
        * ***********************************************************************************
        * ***********************************************************************************
        *   Interpret functors
        * ***********************************************************************************
        * ***********************************************************************************
        * ***************/
        #region Interpreter Functors
        /*************
         * ***********************************************************
         *  Array and create batch
         * ***********************************************************
         * **********/
        [SICmdShortDescription("Interpret all children and return as Array")]
        [SICmdLongDescription("Interpret all the children consequtively and return them stored in an Array")]
        [SICmdReturn(typeof(Array), "Array of interpreted children")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretArray(SimpleInterpreter sI, XmlNode node)
        {
            // Returns the object[] from GetInterpretAllChildren, so results of Ignore children are
            // left out of the array.
            return sI.GetInterpretAllChildren(node);
        }

        /// <summary>
        /// Handler for Steerer. Children without a Role are collected as elements; the others set
        /// the base steerer, add steerers to combine or functors, or set the creator name. The
        /// creator selects which ISteererServicePoint factory builds the result. It comes from the
        /// Creator attribute and defaults to FromElements, and unknown names also fall back to
        /// FromElements. The base steerer defaults to the interpreter's current one.
        /// </summary>
        [SICmdShortDescription("Create an ISteerer instance")]
        [SICmdLongDescription("Create an ISteerer instance based on the interpreted children." +
        "One base steerer can be specified by role BaseSteerer. Any number of key/value pairs can be specified. One child "+
        "is interpreted as key the next child is interpreted as value.")]
        [SICmdMultiArgument("Creator", typeof(string), "Describes way, how to create new ISteerer"+
        "(CombineSteerers, FromComplexFunctors, FromFunctors, FromNamedFunctors, FromElements)")]
        [SICmdRole("BaseSteerer", typeof(ISteerer), "ISteerer instance used as base for new ISteerer instance")]
        [SICmdMultiRole("Steerer", typeof(ISteerer), "ISteerer used when Creator is 'CombineSteerers'")]
        [SICmdMultiRole("Functor", typeof(Functor<ISteerer, string, ICollection, object>), "Functor used when Creator is 'FromFunctors'")]
        [SICmdMultiRole("ComplexFunctor", typeof(Functor<ISteerer, string, ICollection, NTuple<object>>), "Functor used when Createor is 'FromComplexFunctors'")]
        [SICmdMultiRole(null, typeof(object), "Name or value used when Creator is 'FromElements' (the default) or 'FromNamedFunctors'")]
        [SICmdReturn(typeof(ISteerer), "Created ISteerer")]
        [SICmdIndex(".NET", "Construct", "ISteerer")]
        public static object InterpretSteerer(SimpleInterpreter sI, XmlNode node)
        {
            List<object> elements = new List<object>();
            List<Functor<ISteerer, string, ICollection, object>> fctrs = new List<Functor<ISteerer, string, ICollection, object>>();
            List<Functor<ISteerer, string, ICollection, NTuple<object>>> cFctrs = new List<Functor<ISteerer, string, ICollection, NTuple<object>>>();
            ISteerer baseSteerer = sI.Steerer;
            List<ISteerer> steerers = new List<ISteerer>();
            string creator = sI.GetStringAttribute(node, "Creator", "FromElements");


            foreach (XmlNode child in node.ChildNodes)
            {
                // The role is read only to route the result; every child is interpreted whatever
                // its role.
                string role = sI.GetRoleAttribute(child);
                object childC = sI.Interpret(child);
                if (role == null)
                {
                    elements.Add(childC);
                    continue;
                }
                switch (role)
                {
                    case "BaseSteerer":
                        // The 'as' casts mean a child of the wrong type contributes null here
                        // rather than failing.
                        baseSteerer = childC as ISteerer;
                        break;
                    case "Steerer":
                        steerers.Add(childC as ISteerer);
                        break;
                    case "Creator":
                        creator = sI.ConvertToString(childC);
                        break;
                    case "Functor":
                        fctrs.Add(childC as Functor<ISteerer, string, ICollection, object>);
                        break;
                    case "ComplexFunctor":
                        cFctrs.Add(childC as Functor<ISteerer, string, ICollection, NTuple<object>>);
                        break;
                    default:
                        sI.Steerer.Error("InterpretSteerer: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                        break;
                }
            }
            switch (creator)
            {
                case "CombineSteerers":
                    return ISteererServicePoint.CombineSteerers1(baseSteerer, steerers);
                case "FromComplexFunctors":
                    return ISteererServicePoint.CreateFromComplexFunctors1(baseSteerer, cFctrs);
                case "FromFunctors":
                    return ISteererServicePoint.CreateFromFunctors1(baseSteerer, fctrs);
                case "FromNamedFunctors":
                    return ISteererServicePoint.CreateFromNamedFunctors1(baseSteerer, elements);
                case "FromElements":
                default:
                    return ISteererServicePoint.CreateFromElements1(baseSteerer, elements);
            }
        }

        /**********
         * ***********************************************************
         *  Workflow
         * ***********************************************************
         * *****/

        [SICmdShortDescription("Include and interpret another XML file")]
        [SICmdArgument("File", typeof(string), "Name of file to include (no path)", (string)null)]
        [SICmdMultiArgument("Path", typeof(DirectoryInfo), "Directory to search in for file (can also be a String)")]
        [SICmdArgument("FilePattern", typeof(string), "File pattern for files to load")]
        [SICmdArgument("MaxFiles", typeof(int), "Maximal number of files to load (default is infinity)")]
        [SICmdArgument("SearchOption", typeof(SearchOption), "Search option for files from specified directories (default is SearchOption.TopDirectoryOnly)")]
        [SICmdReturn(null, "Return value of the file that was included last")]
        [SICmdIndex("File", "Programflow")]
        public static object InterpretInclude(SimpleInterpreter sI, XmlNode node)
        {
            // Handler for Include. Explicit files and search directories are gathered from
            // attributes and Role children. Each existing explicit file is interpreted in order,
            // then the matching files of each existing directory. MaxFiles is one budget shared by
            // both phases. The result is the return value of the last file interpreted, or null if
            // none was.
            List<FileInfo> files = new List<FileInfo>();
            string file = sI.GetStringAttribute(node, "File", null);
            if (file != null)
            {
                files.Add(new FileInfo(file));
            }
            List<DirectoryInfo> dirs = new List<DirectoryInfo>();
            // The Path attribute gives one directory; more come from Path Role children, which may
            // be DirectoryInfo objects or strings.
            string dir = sI.GetStringAttribute(node, "Path", null);
            if (dir != null)
            {
                dirs.Add(new DirectoryInfo(dir));
            }
            string filePattern = sI.GetStringAttribute(node, "FilePattern", null);
            // Int32.MaxValue as the default puts no practical limit on the number of files.
            int maxFiles = sI.GetIntAttribute(node, "MaxFiles", Int32.MaxValue);
            // GetEnumAttribute throws for a SearchOption name that Enum.Parse does not know.
            SearchOption searchOption = sI.GetEnumAttribute(node, "SearchOption", SearchOption.TopDirectoryOnly);

            foreach (XmlNode child in node.ChildNodes)
            {
                object fDObj = sI.Interpret(child);
                switch (sI.GetRoleAttribute(child))
                {
                    case "File":
                        FileInfo fileObj = fDObj as FileInfo;
                        if (fileObj != null)
                        {
                            files.Add(fileObj);
                            break;
                        }
                        string fileStr = fDObj as string;
                        if (fileStr != null)
                        {
                            files.Add(new FileInfo(fileStr));
                            break;
                        }
                        // A File child that is neither a FileInfo nor a string is dropped. Here
                        // continue and break have the same effect, because the switch ends the
                        // loop body.
                        continue;
                    case "FilePattern":
                        filePattern = fDObj as string;
                        break;
                    case "Path":
                        DirectoryInfo dirObj = fDObj as DirectoryInfo;
                        if (dirObj != null)
                        {
                            dirs.Add(dirObj);
                            break;
                        }
                        // A Path child that is not a DirectoryInfo is taken as a path string. A
                        // value of any other type makes the 'as' yield null, and DirectoryInfo's
                        // constructor rejects null with ArgumentNullException.
                        dirs.Add(new DirectoryInfo(fDObj as string));
                        break;
                    case "MaxFiles":
                        // Unboxing casts: a MaxFiles child must yield an int, such as an <Int>
                        // node, and a SearchOption child must yield a SearchOption value.
                        maxFiles = (int)fDObj;
                        break;
                    case "SearchOption":
                        searchOption = (SearchOption)fDObj;
                        break;
                    default:
                        sI.Steerer.Warning("SimpleInterpreter_InterpretInclude= Argument ignored", new object[] { node, child, fDObj });
                        break;
                }
            }
            
            object res = null;
            foreach (FileInfo f in files)
            {
                // Missing files are reported as warnings and do not use up the MaxFiles budget.
                if (f == null || !f.Exists)
                {
                    sI.Steerer.Warning("SimpleInterpreter_InterpretInclude= File does not exist", new object[] { node, f });
                    continue;
                }
                // Goes through Interpret(string), so the included file is the error context while
                // it runs and the previous context is restored afterwards.
                res = sI.Interpret(f.FullName);
                // The budget is decremented after loading, so a MaxFiles of 0 or less still loads
                // the first existing explicit file. Example: MaxFiles 2, one explicit file and a
                // directory with three matches loads the explicit file, then one directory file,
                // and stops.
                maxFiles--;
                if (maxFiles <= 0)
                {
                    break;
                }
            }
            foreach (DirectoryInfo d in dirs)
            {
                if (d == null || !d.Exists)
                {
                    continue;
                }
                // Checked before each directory is listed, so an exhausted budget skips the
                // remaining directories entirely.
                if (maxFiles <= 0)
                {
                    break;
                }
                // Without a FilePattern every file matches, in the order GetFiles returns them.
                foreach (FileInfo f in d.GetFiles(filePattern ?? "*", searchOption))
                {
                    res = sI.Interpret(f.FullName);
                    maxFiles--;
                    if (maxFiles <= 0)
                    {
                        break;
                    }
                }
            }
           
            return res;
        }

        [SICmdShortDescription("Interpret all children consecutively and return last result")]
        [SICmdLongDescription("Interpret all children consecutively and return the result of the interpretation of the last child")]
        [SICmdIndex("Programflow")]
        public static object InterpretSequence(SimpleInterpreter sI, XmlNode node)
        {
            // Children run in order in the current scope, and the last child's result is returned,
            // or null when there are no children. This handler also serves the '#document' and
            // 'xml' names.
            object obj = null;
            foreach (XmlNode child in node.ChildNodes)
            {
                obj = sI.Interpret(child);
            }
            return obj;
        }

        /*******************
         * ***********************************************************
         *  Object construction
         * ***********************************************************
         * ********************/
        public static DocumentedCommand GetCreateDotNetTypeDocumentedCommand()
        {
            // Handler for DotNetType. TypeName, ThrowOnError and IgnoreCase come from attributes,
            // may be overridden by Role children, and are passed to Type.GetType. Names without an
            // assembly qualification are resolved only in the calling assembly and the core
            // library. With ThrowOnError false, an unknown name yields null.
            DocumentedCommand cmd = new DocumentedCommand("Create a .NET type");
            cmd.AddArgument<string>("TypeName", "Name of .NET type to create", null);
            cmd.AddArgument<bool>("ThrowOnError", "Throw exception if type could not be found", null);
            cmd.AddArgument<bool>("IgnoreCase", "Ignore case in name of .NET type", null);
            cmd.AddIndex(".NET type", "type");
            cmd.SetFullCommandFunctor((sI, node) =>
            {
                string typeName = sI.GetStringAttribute(node, "TypeName", null);
                bool throwOnError = sI.GetBoolAttribute(node, "ThrowOnError", false);
                bool ignoreCase = sI.GetBoolAttribute(node, "IgnoreCase", false);
                foreach (XmlNode child in node.ChildNodes)
                {
                    object childC = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "TypeName":
                            typeName = sI.ConvertToString(childC);
                            break;
                        case "ThrowOnError":
                            throwOnError = sI.ConvertToBool(childC);
                            break;
                        case "IgnoreCase":
                            ignoreCase = sI.ConvertToBool(childC);
                            break;
                        default:
                            sI.Steerer.Error("GetCreateDotNetTypeDocumentedCommand: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                            break;
                    }
                }
                return Type.GetType(typeName, throwOnError, ignoreCase);
            });
            return cmd;
        }

        /// <summary>
        /// Handler for Construct. The Type attribute is resolved with Type.GetType, all children
        /// are interpreted as constructor arguments, and the public constructor is chosen by the
        /// arguments' runtime types. For example, Type 'System.Text.StringBuilder' with one
        /// &lt;Int&gt;16&lt;/Int&gt; child looks up StringBuilder(Int32). A missing type name, an
        /// unknown type or a missing constructor is reported and yields null.
        /// </summary>
        [SICmdShortDescription("Construct a .NET object")]
        [SICmdLongDescription("Construct a .NET object of type specified by attribute 'Type' using the interpreted children as arguments")]
        [SICmdAttribute("Type", typeof(string), "Full name of type to construct")]
        [SICmdReturn(null, "Constructed .NET instance")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretConstruct(SimpleInterpreter sI, XmlNode node)
        {
            System.Xml.XmlNode typeName = node.Attributes.GetNamedItem("Type");
            if (typeName == null)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretConstruct= No typename", new object[] { node });
                return null;
            }
            Type type = Type.GetType(typeName.InnerText);
            if (type == null)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretConstruct= No type of this name", new object[] { node, typeName.InnerText });
                return null;
            }
            // Results of Ignore children are excluded from the arguments.
            object[] args = sI.GetInterpretAllChildren(node);
            Type[] types = new Type[args.Length];
            int index = 0;
            foreach (object o in args)
            {
                // Parameter types come from the runtime types, so every argument must be non-null;
                // a null result has no type and GetType then throws NullReferenceException.
                types[index] = o.GetType();
                index++;
            }
            System.Reflection.ConstructorInfo constr = type.GetConstructor(types);
            if (constr == null)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretConstruct= No constructor found",
                        new object[] { node, type, types });
                return null;
            }
            return constr.Invoke(args);
        }

        /// <summary>
        /// Handler for DirectoryInfo. The base directory comes from the BaseDir attribute or a
        /// BaseDir Role child. The string form of every other non-null child result is added, in
        /// order, as a further path segment. FileHelper.CreateDirectoryInfo combines them and also
        /// receives ForceExists and the interpreter's steerer.
        /// </summary>
        [SICmdShortDescription("Create a DirectoryInfo instance")]
        [SICmdLongDescription("With argument 'BaseDir' it is possible to specify a base directory. With children with no "+
        "role it is possible to specify further names of subdirectories. The command returns the directory specified by the "+
        "concatenation of the base directory and all the names.")]
        [SICmdAttribute("ForceExists", typeof(bool), "If true force existence of directory (default is false)")]
        [SICmdArgument("BaseDir", typeof(DirectoryInfo), "Base directory for directory to be constructed", (string)null)]
        [SICmdReturn(typeof(DirectoryInfo), "Created DirectoryInfo")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretDirectoryInfo(SimpleInterpreter sI, XmlNode node)
        {
            bool forceExists = sI.GetBoolAttribute(node, "ForceExists", false);
            DirectoryInfo baseDir = null;
            string baseDirString = sI.GetStringAttribute(node, "BaseDir", null);
            if (baseDirString != null)
            {
                baseDir = new DirectoryInfo(baseDirString);
            }
            List<string> names = new List<string>();
            foreach (XmlNode child in node.ChildNodes)
            {
                object childObj = sI.Interpret(child);
                // Any child whose role is not BaseDir counts as a name, including children with
                // other roles.
                if (sI.GetRoleAttribute(child) == "BaseDir")
                {
                    // A BaseDir child that does not yield a DirectoryInfo resets the base to null.
                    baseDir = childObj as DirectoryInfo;
                    continue;
                }
                if (childObj != null)
                {
                    names.Add(childObj.ToString());
                }
            }
            string[] n = new string[names.Count];
            names.CopyTo(n);
            return FileHelper.CreateDirectoryInfo(sI.Steerer, forceExists, baseDir, n);
        }

        [SICmdShortDescription("Construct a List<String>")]
        [SICmdLongDescription("Interpret all children, convert the returned values to String and return them all in a List<String> instance.")]
        [SICmdReturn(typeof(List<string>), "List with String representation of all children")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretStringList(SimpleInterpreter sI, XmlNode node)
        {
            // Null results are skipped, so the list can be shorter than the number of children;
            // results of Ignore children are already excluded by GetInterpretAllChildren.
            List<string> l = new List<string>();
            foreach (object o in sI.GetInterpretAllChildren(node))
            {
                if (o != null)
                {
                    l.Add(o.ToString());
                }
            }
            return l;
        }

        /*********
         * ***********************************************************
         *  .NET interpretation
         * ***********************************************************
         * ***************/

        public static DocumentedCommand GetAddEventHandlerDocumentedCommand()
        {
            // Handler for AddEventHandler. Non-null Target results and named handlers, converted
            // by ConvertToNamedEventHandler, are collected. Then, for every target and every
            // handler, the event is looked up by name on the target's runtime type and the handler
            // is added, or removed when Remove is true. Events the type lacks are skipped
            // silently. The list of targets is returned.
            DocumentedCommand dC = new DocumentedCommand("Add event handlers to events");
            dC.AddMultiRole<object>("Target", "Object to add event handlers to", null);
            dC.AddMultiRole<Pair<string, System.EventHandler>>("NamedEventHandler", "Event name and handler for the event", null);
            dC.AddArgument<bool>("Remove", "Remove event handlers instead of adding", null);
            dC.SetReturn<IEnumerable<object>>("Sequence of control to which event handlers were added", null);
            dC.AddIndex("Control", "Event");

            dC.SetFullCommandFunctor((sI, node) =>
            {
                List<object> ctrls = new List<object>();
                List<Pair<string, System.EventHandler>> handlers = new List<Pair<string, System.EventHandler>>();
                bool remove = sI.GetBoolAttribute(node, "Remove", false);
                foreach (XmlNode child in node.ChildNodes)
                {
                    object childC = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "Target":
                            if (childC == null)
                            {
                                continue;
                            }
                            ctrls.Add(childC);
                            break;
                        case "NamedEventHandler":
                            Pair<string, EventHandler> eH = sI.ConvertToNamedEventHandler(child, childC);
                            if (eH == null)
                            {
                                continue;
                            }
                            handlers.Add(eH);
                            break;
                        case "Remove":
                            remove = sI.ConvertToBool(childC);
                            break;
                        default:
                            sI.Steerer.Error("GetAddEventHandlerDocumentedCommand: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                            break;
                    }
                }
                foreach (object ctrl in ctrls)
                {
                    foreach (Pair<string, EventHandler> eH in handlers)
                    {
                    // Type.GetEvent(string) finds public events only. The lookup is repeated for
                    // each target because targets may be of different types.
                    EventInfo eI = ctrl.GetType().GetEvent(eH.First);
                    if (eI == null)
                    {
                        continue;
                    }
                    if (remove)
                    {
                        eI.RemoveEventHandler(ctrl, eH.Second);
                        continue;
                    }
                    eI.AddEventHandler(ctrl, eH.Second);
                    }
                }
                return ctrls;
            });
            return dC;
        }
        /// <summary>
        /// Returns the value returned by the method; InterpretMethodCall does the work.
        /// </summary>
        [SICmdShortDescription("Call a method on a .NET object and return result")]
        [SICmdLongDescription("Attribute method specifies the name of the method to call. The first child is interpreted as the object on which the method is called. All further children are interpreted as argument to the method call.")]
        [SICmdAttribute("Method", typeof(string), "Name of method to call")]
        [SICmdReturn(null, "Result of method call")]
        [SICmdIndex(".NET")]
        public static object InterpretCallMethod(SimpleInterpreter sI, XmlNode node)
        {
            return sI.InterpretMethodCall(node, false);
        }

        /// <summary>
        /// Returns the target object instead of the method's result, so several calls can be made
        /// on the same object in one expression.
        /// </summary>
        [SICmdShortDescription("Call a method on a .NET object and return object on which method was called")]
        [SICmdLongDescription("Attribute method specifies the name of the method to call. The first child is interpreted as the object on which the method is called. All further children are interpreted as argument to the method call.")]
        [SICmdAttribute("Method", typeof(string), "Name of method to call")]
        [SICmdReturn(null, "Object on which method was called")]
        [SICmdIndex(".NET")]
        public static object InterpretApplyMethod(SimpleInterpreter sI, XmlNode node)
        {
            return sI.InterpretMethodCall(node, true);
        }

        /// <summary>
        /// The first child is interpreted as the target object and the remaining children as
        /// arguments. The method named by the Method attribute is then called through
        /// Type.InvokeMember, which chooses among overloads using the arguments. No children, or a
        /// null target, are reported through the steerer and yield null; exceptions from the called
        /// method propagate to Interpret.
        /// </summary>
        public object InterpretMethodCall(XmlNode node, bool returnSender)
        {
            System.Xml.XmlNode method = node.Attributes.GetNamedItem("Method");
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                Steerer.Error("SimpleInterpreter_InterpretMethodCall= No object", new object[] { node, returnSender });
                return null;
            }
            System.Xml.XmlNode objNode = (System.Xml.XmlNode)childIt.Current;
            object obj = Interpret(objNode);
            if (obj == null)
            {
                Steerer.Error("SimpleInterpreter_InterpretMethodCall= object is null", new object[] { node });
                return null;
            }
            // Index 1 skips the first child, which has already been interpreted as the target;
            // interpreting it again would repeat its side effects.
            object[] args = GetInterpretAllChildren(node, 1);
            object res = obj.GetType().InvokeMember(method.InnerText, System.Reflection.BindingFlags.InvokeMethod, null, obj, args);
            if (returnSender)
            {
                return obj;
            }
            return res;
        }

        /// <summary>
        /// Handler for Property. All children are interpreted. The first is the object; with two or
        /// more children the second is written to the public property named by PropertyName,
        /// otherwise the property is read. Children after the second are interpreted but not used.
        /// The value read or written is returned. A missing or null object, or an unknown property,
        /// is reported and yields null.
        /// </summary>
        [SICmdShortDescription("Get or set value of a .NET property")]
        [SICmdLongDescription("The first child is interpreted as object from which a property is got or set. Attribute 'PropertyName' describes the name of the property to get or to set. If there are more than 1 child, the property is set to the second child, otherwise it is got. ")]
        [SICmdAttribute("PropertyName", typeof(string), "Name of property to get or set")]
        [SICmdReturn(null, "Value of property or value that was assigned to property")]
        [SICmdIndex(".NET")]
        public static object InterpretProperty(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            string propName = sI.GetStringAttribute(node, "PropertyName", null);
            object[] children = sI.GetInterpretAllChildren(node);
            if (children.Length < 1)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretProperty= No object", new object[] { node });
                return null;
            }
            object obj = children[0];
            if (obj == null)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretProperty= Null reference", new object[] { node });
                return null;
            }
            System.Reflection.PropertyInfo propInfo = obj.GetType().GetProperty(propName);
            if (propInfo == null)
            {
                sI.Steerer.Error("SimpleInterpreter_InterpretProperty= No property of this name", new object[] { node, propName });
                return null;
            }
            object val = null;
            if (children.Length == 1)
            {
                val = propInfo.GetValue(obj, null);
            }
            else
            {
                val = children[1];
                propInfo.SetValue(obj, val, null);
            }
            return val;
        }

        [SICmdShortDescription("Return null value")]
        [SICmdReturn(typeof(object), "Value null")]
        [SICmdIndex(".NET", "Construct", "Null")]
        public static object InterpretGetNull(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            return null;
        }

        [SICmdShortDescription("Convert inner text of tag to bool")]
        [SICmdReturn(typeof(bool), "Inner text as bool")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsBool(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Boolean.Parse accepts 'true' or 'false' in any letter case with surrounding
            // whitespace and throws FormatException otherwise, unlike GetBoolAttribute, which
            // falls back to a default.
            return System.Boolean.Parse(node.InnerText);
        }

        [SICmdShortDescription("Convert inner text of tag to bool")]
        [SICmdReturn(typeof(bool), "Inner text as bool")]
        [SICmdIndex("Bool3", "Construct")]
        public static object InterpretInnerAsBool3(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            bool r;
            // Text that Boolean.TryParse rejects, such as an empty element, yields Bool3.Unknown
            // instead of an error; 'True' yields new Bool3(true).
            if (!Boolean.TryParse(node.InnerText, out r))
            {
                return Bool3.Unknown;
            }
            return new Bool3(r);
        }

        [SICmdShortDescription("Convert inner text of tag to int")]
        [SICmdReturn(typeof(int), "Inner text as int")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsInt(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Int32.Parse uses the current culture and throws for invalid or out-of-range text;
            // for example '3000000000' throws OverflowException.
            return System.Int32.Parse(node.InnerText);
        }

        [SICmdShortDescription("Convert inner text of tag to uint")]
        [SICmdReturn(typeof(uint), "Inner text as uint")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsUInt(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Negative text such as '-1' is out of range for uint and throws OverflowException.
            return System.UInt32.Parse(node.InnerText);
        }

        [SICmdShortDescription("Convert inner text of tag to byte")]
        [SICmdReturn(typeof(byte), "Inner text as byte")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsByte(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Only 0 to 255 fit; '256' throws OverflowException.
            return System.Byte.Parse(node.InnerText);
        }

        [SICmdShortDescription("Convert inner text of tag to sbyte")]
        [SICmdReturn(typeof(sbyte), "Inner text as sbyte")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsSByte(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Only -128 to 127 fit; '128' throws OverflowException.
            return System.SByte.Parse(node.InnerText);
        }
        /// <summary>
        /// Builds a parse command for T. Arithmetic&lt;T&gt;.Parse converts the inner text, so its
        /// rules decide which formats are accepted. The description text includes T's full name,
        /// for example 'System.Int64'.
        /// </summary>
        public static DocumentedCommand GetParseWithArithmeticDocumentedCommand<T>()
        {
            DocumentedCommand dC = new DocumentedCommand("Convert inner text of tag to '" +
            typeof(T).ToString() + "' using Arithmetic");
            dC.SetReturn<T>("Inner text converted to '" + typeof(T).ToString() + "'", null);
            dC.SetFullCommandFunctor((sI, node) =>
            {
                return torneTec.Common.Foundation.BasicDataStructureInterfaces.Arithmetic<T>.Parse(node.InnerText);
            });
            return dC;
        }

        [SICmdShortDescription("Convert inner text of tag to String")]
        [SICmdAttribute("Contents", typeof(string), "String to be returned (sometimes necessary because if string is specified as InnerText, it is not possible to specify a string consisting of blanks")]
        [SICmdAttribute("Standardize", typeof(bool), "Standardize the specified string, i.e. replace \'\\r\\n\' by the adequate control characters, default is false")]
        [SICmdReturn(typeof(string), "Inner text as String")]
        [SICmdIndex(".NET", "Construct")]
        public static object InterpretInnerAsString(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // A Contents attribute takes precedence over the inner text and is returned without
            // standardizing. This lets a script give a string that consists only of blanks.
            string s = sI.GetStringAttribute(node, "Contents", null);
            if (s != null)
            {
                return s;
            }
            s = node.InnerText;
            if (sI.GetBoolAttribute(node, "Standardize", false))
            {
                // Replaces the four-character sequence backslash, r, backslash, n with a real
                // carriage return and line feed. For example, the six-character inner text a\r\nb
                // becomes 'a', CR, LF, 'b'. No other escapes are handled.
                s = s.Replace("\\r\\n", "\r\n");
            }
            return s;
        }
        public static DocumentedCommand GetGuidDocumentedCommand()
        {
            // Contents is parsed by the Guid constructor, which throws FormatException for text
            // that is not a GUID; without Contents the command returns Guid.Empty.
            DocumentedCommand dC = new DocumentedCommand("Creates a Guid instance");
            dC.AddAttribute<string>("Contents", "Contents of Guid to specifiy", null);
            dC.SetFullCommandFunctor((sI, node) =>
            {
                string s = sI.GetStringAttribute(node, "Contents", null);
                if (s != null)
                {
                    return new Guid(s);
                }
                return Guid.Empty;
            });
            return dC;
        }
        /// <summary>
        /// Handler factory for NTuple&lt;T&gt;. The pieces of StringValues, split at commas, come
        /// first; each is cast to T unchanged and without trimming, so 'a, b' gives 'a' and ' b'.
        /// The result of each child follows, cast to T. For NTuple&lt;object&gt;, StringValues
        /// 'a,b' and one &lt;Int&gt;3&lt;/Int&gt; child give ('a', 'b', 3). For the string variant,
        /// a non-string child result makes the cast throw InvalidCastException.
        /// </summary>
        public static DocumentedCommand InterpretNTuple<T>()
        {
            DocumentedCommand dC = new DocumentedCommand("Create an NTuple<" + typeof(T).ToString() + ">");
            dC.AddAttribute<string>("StringValues", "Comma separated string values to be contained in NTuple", null);
            dC.AddPositionalArgument<T>("Value to add to NTuple", null);
            dC.SetReturn<NTuple<T>>("NTuple containing the specified elements", null);

            dC.SetFullCommandFunctor((sI, node) =>
            {
                IList<T> l = new List<T>();
                string n = sI.GetStringAttribute(node, "StringValues", null);
                if (n != null)
                {
                    foreach (string s in n.Split(','))
                    {
                        l.Add((T)(object)s);
                    }
                }
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Results of Ignore children are not filtered out here, unlike in
                    // GetInterpretAllChildren.
                    T e = (T)sI.Interpret(child);
                    l.Add(e);
                }
                return new NTuple<T>(l);
            });
            return dC;
        }

        /***********
         * ***********************************************************
         *  Comparison
         * ***********************************************************
         * **************/


        [SICmdShortDescription("Return true if all children are equal to first child")]
        [SICmdLongDescription("If attribute 'Unequal' is false (the default) return true if all children are equal to the first child, otherwise false. If attribute 'Unequal' is true return true if all children are not equal to the first child, otherwise true.")]
        [SICmdAttribute("Unequal", typeof(bool), "If true check for unequality (default false)")]
        [SICmdReturn(typeof(bool), "True if all children are equal to first child")]
        [SICmdIndex("Comparison")]
        public static object InterpretEqual(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Compares every later child with the first using Object.Equals. It returns false at
            // the first mismatch, or with Unequal true at the first match, and children after that
            // point are not interpreted. Zero or one child yields true. Example: 1, 1, 2 returns
            // false at the third child. Boxed values of different types are unequal, so
            // <Int>1</Int> and <Long>1</Long> do not match.
            Functor<object, object, bool> failsComparison = (o1, o2) => !Object.Equals(o1, o2);
            if (sI.GetBoolAttribute(node, "Unequal", false))
            {
                failsComparison = (o1, o2) => Object.Equals(o1, o2);
            }
            bool isFirst = true;
            object v1 = null;
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object v2 = sI.Interpret(child);
                if (isFirst)
                {
                    isFirst = false;
                    v1 = v2;
                    continue;
                }
                if (failsComparison(v1, v2))
                {
                    return false;
                }
            }
            return true;
        }

        [SICmdShortDescription("Lazy And")]
        [SICmdLongDescription("Return true if all children evaluate to true, otherwise false. Evaluate only as many children as necessary.")]
        [SICmdReturn(typeof(bool), "And of children")]
        [SICmdIndex("Bool algebra")]
        public static object InterpretAnd(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Starts at true, ANDs in each child's result and stops once the accumulator is false,
            // so later children are skipped. A null result leaves the accumulator unchanged, and
            // any other non-bool result fails the cast. Example: true, null, false, X stops after
            // false and never interprets X. No children give true.
            return sI.InterpretCombineChildrenBinaryLazy(node, true, (o1, o2) =>
                            {
                                if (o2 == null)
                                {
                                    return o1;
                                }
                                return (bool)o1 && (bool)o2;
                            }, b =>
                            {
                                return !(bool)b;
                            });
        }

        [SICmdShortDescription("Lazy Or")]
        [SICmdLongDescription("Return false if all children evaluate to false, otherwise true. Evaluate only as many children as necessary.")]
        [SICmdReturn(typeof(bool), "Or of children")]
        [SICmdIndex("Bool algebra")]
        public static object InterpretOr(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Starts at false and stops once the accumulator is true. Besides a bool, a child may
            // yield an IEnumerable<bool>, which counts as true if any element is true; a null
            // result leaves the accumulator unchanged. Example: false followed by a sequence
            // [false, true] gives true after the second child. No children give false.
            return sI.InterpretCombineChildrenBinaryLazy(node, false, (o1, o2) =>
            {
                if (o2 == null)
                {
                    return o1;
                }
                bool b2;
                // A boxed bool has exactly type bool, so this branch takes plain bool results; in
                // the else branch the cast fails for other types.
                if (o2.GetType() == typeof(bool))
                {
                    b2 = (bool)o2;
                }
                else if (o2 is IEnumerable<bool>)
                {
                    b2 = false;
                    foreach (bool o in ((IEnumerable<bool>)o2))
                    {
                        if (o)
                        {
                            b2 = true;
                            break;
                        }
                    }
                }
                else
                {
                    b2 = (bool)o2;
                }
                return (bool)o1 || b2;
            }, b =>
            {
                return (bool)b;
            });
        }

        [SICmdShortDescription("Logically invert argument")]
        [SICmdLongDescription("Return false if child evaluates to true and true if child evaluates to false")]
        [SICmdReturn(typeof(bool), "Logical inverse of child")]
        [SICmdIndex("Bool algebra")]
        public static object InterpretNot(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Only the first child is interpreted and negated, because the loop returns on its
            // first pass. A non-bool result fails the cast. A node without children throws
            // ArgumentException instead of reporting through the steerer.
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                return !(bool)sI.Interpret(child);
            }
            throw new System.ArgumentException("No argument specified for operation 'Not'");
        }

        [SICmdShortDescription("Sum of children")]
        [SICmdLongDescription("Return the sum of all children (currently only int is supported)")]
        [SICmdReturn(typeof(int), "Sum of children")]
        [SICmdIndex("Arithmetic")]
        public static object InterpretSum(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Each result is unboxed as int, so every child must yield an int, as <Int> does; a
            // <Long> or a null result throws. Results of Ignore children are excluded, and no
            // children give 0.
            object[] os = sI.GetInterpretAllChildren(node);
            int sum = 0;
            foreach (int a in os)
            {
                sum = sum + a;
            }
            return sum;
        }

        [SICmdShortDescription("String concatenation of children")]
        [SICmdLongDescription("Return the string concatenation of all children")]
        [SICmdReturn(typeof(string), "Concatenation of children")]
        [SICmdIndex("String")]
        public static object InterpretConcat(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Results are appended in their ToString form, and StringBuilder.Append skips null, so
            // null results add nothing. Example: <String>a</String><Int>1</Int> gives 'a1'.
            object[] os = sI.GetInterpretAllChildren(node);
            StringBuilder sB = new StringBuilder();
            foreach (object a in os)
            {
                sB.Append(a);
            }
            return sB.ToString();
        }

        /**********
         * ***********************************************************
         *  Expression manipulation
         * ***********************************************************
         * *******/

        [SICmdShortDescription("Return first child uninterpreted")]
        [SICmdLongDescription("Return the first child uninterpreted (as XmlNode). If attribute 'AsFunctor' is true (default is false) return the first uninterpreted child as Functor<Object> that returns this child.")]
        [SICmdAttribute("AsFunctor", typeof(bool), "If true wrap first child in functor (default is false)")]
        public static object InterpretHold(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Returns the first child node itself, uninterpreted, or null when there is none;
            // further children are ignored. With AsFunctor true, the node is wrapped in a
            // Functor<object> that interprets it with sI each time it is invoked, in whatever
            // scope is current at that moment.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            object res = childIt.Current;
            if (sI.GetBoolAttribute(node, "AsFunctor", false))
            {
                XmlNode child = (XmlNode)res;
                res = new Functor<object>(() => sI.Interpret(child));
            }
            return res;
        }

        [SICmdShortDescription("Evaluate first child multiple times")]
        [SICmdLongDescription("Evaluate the first child as often as specified by attribute 'NumEvals' or until the result is not an XmlNode any more. ")]
        [SICmdAttribute("NumEvals", typeof(int), "Maximal number of times to evaluate first child (default is 1)")]
        public static object InterpretEval(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Starts from the first child node itself and interprets repeatedly, up to NumEvals
            // times, as long as the current value is an XmlNode. For example, NumEvals 2 with a
            // <Hold><Int>5</Int></Hold> child first yields the <Int> node and then 5. NumEvals of
            // 0 or less returns the child node uninterpreted; the default 1 behaves like
            // interpreting the first child.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            object res = childIt.Current;
            int numEvals = sI.GetIntAttribute(node, "NumEvals", 1);
            for (int i = 0; i < numEvals; i++)
            {
                XmlNode nextNode = res as XmlNode;
                if (nextNode == null)
                {
                    return res;
                }
                res = sI.Interpret(nextNode);
            }
            return res;
        }

        [SICmdShortDescription("If first child is true interpret second child otherwise third child")]
        [SICmdLongDescription("Interpret the first child to a bool b. If b then interpret the second child if it exists and return the result. If !b then interpret the third child if it exists and return the result.")]
        [SICmdIndex("Programflow")]
        public static object InterpretIf(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // The first child is the condition and must yield a bool; a non-bool or null result
            // makes the cast throw. True interprets the second child, false the third. A missing
            // branch yields null, and without a second child null is returned whatever the
            // condition. The branch not taken is never interpreted, and further children are
            // ignored.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            bool b = (bool)sI.Interpret((System.Xml.XmlNode)childIt.Current);
            if (!childIt.MoveNext())
            {
                return null;
            }
            if (b)
            {
                return sI.Interpret((System.Xml.XmlNode)childIt.Current);
            }
            if (!childIt.MoveNext())
            {
                return null;
            }
            return sI.Interpret((System.Xml.XmlNode)childIt.Current);
        }

        [SICmdShortDescription("While loop")]
        [SICmdLongDescription("Interpret the first child as bool b. If !b then terminate the command and return the result of the last interpretation of the second child (null if the second child was never interpreted). Interpret the second child and start over again.")]
        [SICmdIndex("Programflow")]
        public static object InterpretWhile(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // The first child is the condition and the second, if present, the body; further
            // children are ignored. The condition is interpreted again before each pass and must
            // yield a bool. The result is the body's last result, or null if the loop never ran.
            // With only a condition child, body stays null and each pass goes through Interpret's
            // null-node report.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            System.Xml.XmlNode cond = (System.Xml.XmlNode)childIt.Current;
            System.Xml.XmlNode body = null;
            if (childIt.MoveNext())
            {
                body = (System.Xml.XmlNode)childIt.Current;
            }
            object res = null;
            while ((bool)sI.Interpret(cond))
            {
                res = sI.Interpret(body);
            }
            return res;
        }

        [SICmdShortDescription("For loop with integer values")]
        [SICmdLongDescription("Interpret the first child as bool b. Introduce new scope with new variable of name defined by attribute 'VariableName'. Initially set the loop variable to attribute 'Start' and then increase it by 1 for every loop until it reaches attribute 'End' ('End' is excluded). For every loop interpret all the children that have no role.")]
        [SICmdAttribute("VariableName", typeof(string), "Name of loop variable")]
        [SICmdArgument("Start", typeof(int), "Start value for the variable (default is 0)")]
        [SICmdArgument("End", typeof(int), "First value not included in the values of the loop (default int.MaxValue)")]
        [SICmdIndex("Programflow")]
        public static object InterpretFor(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for For. Start and End come from attributes and may be overridden by Start
            // or End Role children, which are interpreted once up front and must yield ints. All
            // other children form the loop body; they are only collected here and run in order
            // once per iteration. The loop runs while Start is at most i and i is below End, so
            // Start 2 and End 5 give 2, 3 and 4. The result is the last body result, or null when
            // Start is not below End.
            string varName = sI.GetStringAttribute(node, "VariableName", null);
            int start = sI.GetIntAttribute(node, "Start", 0);
            int end = sI.GetIntAttribute(node, "End", Int32.MaxValue);
            List<System.Xml.XmlNode> l = new List<System.Xml.XmlNode>();
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                switch (sI.GetRoleAttribute(child))
                {
                    case "Start":
                        start = (int)sI.Interpret(child);
                        break;
                    case "End":
                        end = (int)sI.Interpret(child);
                        break;
                    default:
                        l.Add(child);
                        break;
                }
            }
            // One scope serves the whole loop, as a child of the current scope. The variable is
            // created once and reassigned on each pass, so variables the body creates in this
            // scope persist across iterations until the scope is popped in finally.
            Scope childScope = new Scope(sI.CurrentScope);
            sI.PushNewScope(childScope);
            try
            {
                object res = null;
                // Created with the start value so the variable exists in this scope before the
                // first Assign.
                childScope.Create(varName, start);
                for (int i = start; i < end; i++)
                {
                    childScope.Assign(varName, i);
                    foreach (System.Xml.XmlNode child in l)
                    {
                        res = sI.Interpret(child);
                    }
                }
                return res;
            }
            finally
            {
                sI.PopScope();
            }

        }

        /// <summary>
        /// Handler factory for Foreach. The variable name defaults to 'v' and may be replaced by a
        /// Variable Role child of any type. The Values child must yield a non-generic IEnumerable,
        /// and the Body child is kept uninterpreted. For each value, a fresh scope gets the
        /// variable and the body is interpreted; the results are collected into a list. Missing
        /// values or a missing body yield null.
        /// </summary>
        public static DocumentedCommand GetForeachDocumentedCommand()
        {
            DocumentedCommand dC = new DocumentedCommand("Execute command for each value of a sequence");
            dC.AddArgument<object>("Variable", "Name of variable for the value of each iteration (default is \"v\")", null);
            dC.AddRole<System.Collections.IEnumerable>("Values", "IEnumerable with values to iterate over", null);
            dC.AddRole<object>("Body", "Body to be executed for each iteration", null);
            dC.SetReturn<IEnumerable<object>>("Sequence of results of loop", null);
            dC.AddIndex("Programflow", "Loop");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                object varName = sI.GetStringAttribute(node, "Variable", "v");
                System.Collections.IEnumerable vs = null;
                XmlNode body = null;

                // Captured before the children run, so every iteration's scope has the same
                // parent. Each iteration gets its own scope, so variables the body creates do not
                // survive to the next value, unlike in For.
                Scope currScope = sI.CurrentScope;
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    string role = sI.GetRoleAttribute(child);
                    // The body is held back here so that it runs only inside the loop, once per
                    // value.
                    if (role == "Body")
                    {
                        body = child;
                        continue;
                    }
                    object childC = sI.Interpret(child);
                    switch (role)
                    {
                        case "Variable":
                            varName = childC;
                            break;
                        case "Values":
                            vs = childC as System.Collections.IEnumerable;
                            break;
                        default:
                            sI.Steerer.Error("GetForeachDocumentedCommand: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                            break;
                    }
                }
                if (varName == null || vs == null || body == null)
                {
                    return null;
                }
                List<object> res = new List<object>();
                foreach (object v in vs)
                {
                    Scope childScope = new Scope(currScope);
                    sI.PushNewScope(childScope);
                    try
                    {
                        sI.CreateVariable(varName, v);
                        res.Add(sI.Interpret(body));
                    }
                    finally
                    {
                        sI.PopScope();
                    }
                }
                return res;
            });
            return dC;
        }

        /******************
        * ***********************************************************
        *  Variables
        * ***********************************************************
        * ***************/

        [SICmdShortDescription("Assign value to variable")]
        [SICmdLongDescription("The first child specifies the name v of the variable to be assigned. If no second child exist v is cleared. Otherwise v is set to the value the second child is interpreted to.")]
        [SICmdIndex("Programflow", "Variable")]
        public static object InterpretAssign(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Assign. The first child is interpreted to get the variable name, so a
            // name is written as, for example, <String>x</String>. The second child gives the
            // value, which AssignVariable stores through the current scope and which is also
            // returned. Without a second child the name is removed from the current scope. A null
            // name does nothing, and further children are ignored.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            object varName = sI.Interpret((System.Xml.XmlNode)childIt.Current);
            if (varName == null)
            {
                return null;
            }
            if (childIt.MoveNext())
            {
                object value = sI.Interpret((System.Xml.XmlNode)childIt.Current);
                sI.AssignVariable(varName, value);
                return value;
            }
            else
            {
                sI.UnAssignVariable(varName);
                return null;
            }
        }

        [SICmdShortDescription("Create new variable in current scope")]
        [SICmdLongDescription("Create a new variable of name specified by attribute 'VariableName' and assign it the value of the second child. If no second child exist remove the variable from the current scope.")]
        [SICmdAttribute("VariableName", typeof(string), "Name of variable to create")]
        [SICmdIndex("Programflow", "Variable")]
        public static object InterpretCreate(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Create. The name comes from the VariableName attribute, or failing that
            // from interpreting the first child; the next child supplies the value. With the
            // attribute present, the first child is therefore the value: <Create
            // VariableName='x'><Int>3</Int></Create> and
            // <Create><String>x</String><Int>3</Int></Create> both create x = 3 in the top scope.
            // Without a value child the name is removed instead.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            object varName = sI.GetStringAttribute(node, "VariableName", null);
            if (varName == null)
            {
                if (!childIt.MoveNext())
                {
                    return null;
                }
                varName = sI.Interpret((System.Xml.XmlNode)childIt.Current);
            }
            if (varName == null)
            {
                return null;
            }
            if (childIt.MoveNext())
            {
                object value = sI.Interpret((System.Xml.XmlNode)childIt.Current);
                sI.CreateVariable(varName, value);
                return value;
            }
            else
            {
                sI.UnAssignVariable(varName);
                return null;
            }
        }

        [SICmdShortDescription("Get contents of a variable")]
        [SICmdLongDescription("Get the contents of the variable of name specified by attribute 'VariableName'.")]
        [SICmdAttribute("VariableName", typeof(string), "Name of variable to create")]
        [SICmdIndex("Programflow", "Variable")]
        public static object InterpretVariable(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Reads a variable through the current top scope. The name is the VariableName
            // attribute or, if it is absent, the result of the first child; a missing or null name
            // yields null.
            object varName = sI.GetStringAttribute(node, "VariableName", null);
            if (varName == null)
            {
                System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
                if (!childIt.MoveNext())
                {
                    return null;
                }
                varName = sI.Interpret((System.Xml.XmlNode)childIt.Current);
            }
            if (varName == null)
            {
                return null;
            }
            object value = sI.VariableContents(varName);
            return value;
        }

        [SICmdShortDescription("Functional let statement")]
        [SICmdLongDescription("The first child is the body of the statement. The remaining children specify variable values with their name attributed as attribute 'LetVariableName' or as second choice 'Name'. The command creates a new scope and evaluates all children starting with the second child. After a child has been evaluated a variable of the attribute 'Name' of the child is created. Then the body (the first child) is evaluated and the result of the evaluation is returned as the result of the command.")]
        [SICmdIndex("Programflow", "Variable")]
        public static object InterpretLet(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Let. The first child is the body. Each later child is interpreted, and
            // if it carries a LetVariableName attribute, or else a Name attribute, its result is
            // bound under that name in a new scope. Bindings are evaluated in the caller's scope
            // before the new scope is pushed, so one binding cannot see another. Children without
            // either attribute run only for their side effects.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            Scope childScope = new Scope(sI.CurrentScope);
            XmlNode body = (XmlNode)childIt.Current;
            // Example: <Let><Sum><Variable VariableName='x'/><Variable
            // VariableName='y'/></Sum><Int Name='x'>1</Int><Int Name='y'>2</Int></Let> binds x = 1
            // and y = 2 and yields 3.
            while (childIt.MoveNext())
            {
                XmlNode child = (XmlNode)childIt.Current;
                object v = sI.Interpret(child);
                object childName = sI.GetStringAttribute(child, "LetVariableName", null);
                if (childName == null)
                {
                    childName = sI.GetStringAttribute(child, "Name", null);
                }
                if (childName != null)
                {
                    childScope.Create(childName, v);
                }
            }
            // The scope is pushed only after all bindings exist, and PopScope in finally removes
            // it even when the body throws.
            sI.m_ScopeStack.Push(childScope);
            object res = null;
            try
            {
                res = sI.Interpret(body);
            }
            finally
            {
                sI.PopScope();
            }
            return res;
        }

        /***********
         * ***********************************************************
         * Functional abstraction
         * ***********************************************************
         * *********/

        [SICmdShortDescription("Evaluate a function call")]
        [SICmdLongDescription("The first child is interpreted as a functor f of type Functor<List<Object>, Object>. The remaining children are interpreted as arguments of f. f is called with all these arguments and the result returned by f is returned by the command.")]
        [SICmdIndex("Programflow")]
        public static object InterpretExpr(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Expr. The first child must yield a Functor<List<object>, object>, such
            // as the result of a Proc. If it does not, null is returned and the argument children
            // are not interpreted. Otherwise each remaining child is interpreted, in order, into
            // the argument list, and the functor is invoked with that list.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return null;
            }
            System.Xml.XmlNode fun = (System.Xml.XmlNode)childIt.Current;
            Functor<List<object>, object> f = sI.Interpret(fun) as Functor<List<object>, object>;
            if (f == null)
            {
                return null;
            }
            List<object> args = new List<object>();
            while (childIt.MoveNext())
            {
                args.Add(sI.Interpret((System.Xml.XmlNode)childIt.Current));
            }
            return f.Invoke(args);
        }

        [SICmdShortDescription("Return VoidFunctor that evaluates all children in a new scope")]
        [SICmdLongDescription("Create and return a new VoidFunctor f that when executed first creates a new scope and then interprets all the children.")]
        public static object InterpretVoidFunctor(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Captures the scope that is current when the VoidFunctor node is interpreted. Each
            // later invocation pushes a fresh child of that scope, interprets every child of the
            // node, discards the results and pops, so variables created in one invocation are gone
            // in the next.
            Scope parent = sI.CurrentScope;
            return new VoidFunctor(() =>
                            {
                                try
                                {
                                    Scope child = new Scope(parent);
                                    sI.PushNewScope(child);
                                    sI.GetInterpretAllChildren(node);
                                }
                                finally
                                {
                                    sI.PopScope();
                                }
                            });
        }

        [SICmdShortDescription("Create a procedure")]
        [SICmdLongDescription("The first child is the body of the procedure. The remaining children specify the names of the arguments of the procedure. This command returns a Functor<List<Object>, Object> f that assigns to values passed in the list to variables of the specified names and the interprets the body. The result of this interpretation is returned.")]
        [SICmdReturn(typeof(Functor<List<object>, object>), "Functor that assigns the values in the passed list to the arguments and evaluates the body")]
        [SICmdIndex("Programflow")]
        public static object InterpretProc(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Proc. The first child is the body, kept uninterpreted; the remaining
            // children are interpreted now, once, to obtain the parameter names. The returned
            // functor captures the current scope, so the body later sees what was visible where
            // Proc was interpreted, plus the arguments. Without children, the functor always
            // yields null. Example:
            // <Proc><Sum>...</Sum><String>a</String><String>b</String></Proc> has parameters a and
            // b.
            System.Collections.IEnumerator childIt = node.ChildNodes.GetEnumerator();
            if (!childIt.MoveNext())
            {
                return new Functor<List<object>, object>((args) => null);
            }
            System.Xml.XmlNode body = (System.Xml.XmlNode)childIt.Current;
            List<object> names = new List<object>();
            while (childIt.MoveNext())
            {
                names.Add(sI.Interpret((System.Xml.XmlNode)childIt.Current));
            }
            Scope parentScope = sI.CurrentScope;
            return new Functor<List<object>, object>(args => sI.EvalBodyWithArgs(body, parentScope, names, args));
        }

        /// <summary>
        /// Binds names to args by position in a new scope whose parent is parentScope, interprets
        /// node there and pops the scope in finally. Surplus names are bound to null and surplus
        /// arguments are ignored: names [a, b, c] with args [1, 2] give a = 1, b = 2, c = null. A
        /// null body yields null without creating a scope.
        /// </summary>
        public object EvalBodyWithArgs(System.Xml.XmlNode node, Scope parentScope, List<object> names, List<object> args)
        {

            if (node == null)
            {
                return null;
            }
            Scope argScope = new Scope(parentScope);
            System.Collections.Generic.IEnumerator<object> argsIt = args.GetEnumerator();
            bool more = argsIt.MoveNext();
            int i = 0;
            foreach (object k in names)
            {
                if (more)
                {
                    argScope.Create(k, argsIt.Current);
                    more = argsIt.MoveNext();
                    i++;
                }
                else
                {
                    argScope.Create(k, null);
                }
            }
            PushNewScope(argScope);
            object res = null;
            try
            {
                res = Interpret(node);
            }
            finally
            {
                PopScope();
            }
            return res;
        }

        /************+
         * ***********************************************************
         * Debugging
         * ***********************************************************
         * **********/

        [SICmdShortDescription("Print the children to System.Diagnostics.Debug.Print()")]
        [SICmdLongDescription("Interpret every child and print it using System.Diagnostics.Debug.Print()")]
        [SICmdIndex("Debugging")]
        public static object InterpretDebug(SimpleInterpreter sI, XmlNode node)
        {
            // Debug.Print is conditional on DEBUG. When this code is compiled without DEBUG, the
            // call is omitted together with its argument, the Interpret of the child, so the
            // children then have no effect. The result is always null.
            foreach (XmlNode child in node.ChildNodes)
            {
                System.Diagnostics.Debug.Print("{0}", sI.Interpret(child));
            }
            return null;
        }

        [SICmdShortDescription("Break in debugger")]
        [SICmdLongDescription("Interpret all the child nodes. If none evaluates to false break in the debugger.")]
        [SICmdIndex("Debugging")]
        public static object InterpretDebuggerBreak(SimpleInterpreter sI, XmlNode node)
        {
            // Children are interpreted in order, and the handler returns null without breaking as
            // soon as one yields false. A result that is not a bool, including null, makes the
            // cast throw; that is caught and counted as not false. If no child yields false,
            // including when there are no children, Debugger.Break is called.
            foreach (XmlNode child in node.ChildNodes)
            {
                object b = sI.Interpret(child);
                try
                {
                    if (!(bool)b)
                    {
                        return null;
                    }
                }
                catch { }
            }
            System.Diagnostics.Debugger.Break();
            return null;
        }

        [SICmdShortDescription("Return debugger information")]
        [SICmdAttribute("Launch", typeof(bool), "If true launch/attach debugger (default false)")]
        [SICmdAttribute("DefaultCategory", typeof(bool), "If true return DefaultCategory")]
        [SICmdAttribute("IsAttached", typeof(bool), "If true return information if a debugger is attached")]
        [SICmdAttribute("IsLogging", typeof(bool), "If true return if process is logging")]
        [SICmdIndex("Debugging")]
        public static object InterpretDebuggerInfo(SimpleInterpreter sI, XmlNode node)
        {
            // Only the first of Launch, DefaultCategory, IsAttached and IsLogging that is set to
            // true is honoured, checked in that order; with none set, null is returned.
            if (sI.GetBoolAttribute(node, "Launch", false))
            {
                // A launch is only attempted when no debugger is attached; otherwise true is
                // returned directly.
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    return System.Diagnostics.Debugger.Launch();
                }
                return true;
            }
            if (sI.GetBoolAttribute(node, "DefaultCategory", false))
            {
                return System.Diagnostics.Debugger.DefaultCategory;
            }
            if (sI.GetBoolAttribute(node, "IsAttached", false))
            {
                return System.Diagnostics.Debugger.IsAttached;
            }
            if (sI.GetBoolAttribute(node, "IsLogging", false))
            {
                return System.Diagnostics.Debugger.IsLogging();
            }
            return null;
        }

        /**********
         * ***********************************************************
         * Execution of external programs
         * ***********************************************************
         * *********/

        private void AdjustAllowedExitCodeSet(Set<int> allowedExitCodeSet, string s)
        {
            // A null list leaves the set unchanged. Otherwise the set is replaced, not extended,
            // by the parsed codes: '0,3' allows 0 and 3, while '3' alone makes exit code 0 a
            // failure. Entries go through Int32.Parse, so surrounding blanks are accepted, but an
            // empty entry as in '0,,3' throws FormatException.
            if (s == null)
            {
                return;
            }
            string[] ss = s.Split(',');
            allowedExitCodeSet.Clear();
            foreach (string s1 in ss)
            {
                allowedExitCodeSet.Add(Int32.Parse(s1));
            }
        }

        [SICmdShortDescription("Execute an external command")]
        [SICmdArgument("Command", typeof(string), "Name of command to execute")]
        [SICmdAttribute("Arguments", typeof(string), "String specifying arguments for the external command")]
        [SICmdMultiRole("Argument", typeof(string), "Additional argument for the external command")]
        [SICmdArgument("WorkingDirectory", typeof(string), "WorkingDirectory to start external command in")]
        [SICmdArgument("AllowedExitCodes", typeof(string), "Comma separated list of ints that are allowed exit codes of the command")]
        [SICmdArgument("WaitForProcessMilliseconds", typeof(int), "Number of milliseconds before termininating the external command (to prevent hanging)")]
        public static object InterpretExecute(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for Execute. Command, arguments, working directory, steerer, timeout and
            // allowed exit codes are collected from attributes and Role children. The steerer is
            // then layered with the timeout and working directory, and the command runs through
            // ProcessHelper.ExecuteCommand, whose result is returned. Without a command, the error
            // is reported and null is returned.
            ISteerer effSt = null;
            string effCommand = sI.GetStringAttribute(node, "Command", null);
            string effArguments = sI.GetStringAttribute(node, "Arguments", "");
            string effWorkingDir = sI.GetStringAttribute(node, "WorkingDirectory", null);
            // -1 marks that no timeout was given; only values of 0 or more are passed on.
            int waitForProcessMilliseconds = sI.GetIntAttribute(node, "WaitForProcessMilliseconds", -1);
            Set<int> allowedExitCodeSet = new Set<int>();
            allowedExitCodeSet.Add(0);
            // By default only exit code 0 is allowed. The checker reads the set when it is called,
            // so later adjustments from the attribute or from children still take effect.
            Functor<int, bool> allowedExitCodeChecker = (exitCode) =>
            {
                return allowedExitCodeSet.Contains(exitCode);
            };

            sI.AdjustAllowedExitCodeSet(allowedExitCodeSet, sI.GetStringAttribute(node, "AllowedExitCodes", null));

            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object childC = sI.Interpret(child);
                switch (sI.GetRoleAttribute(child))
                {
                    case "Command":
                        effCommand = sI.ConvertToString(childC);
                        break;
                    case "Argument":
                        // Each Argument child is appended after a single blank, and no blank is
                        // added while the running string is empty. Example: Arguments '-a' with
                        // Argument children x and y gives '-a x y'; without the attribute the
                        // result is 'x y'.
                        effArguments = (effArguments == "" ? "" : effArguments + " ") + sI.ConvertToString(childC);
                        break;
                    case "WorkingDirectory":
                        effWorkingDir = sI.ConvertToString(childC);
                        break;
                    case "Steerer":
                        effSt = childC as ISteerer;
                        break;
                    case "WaitForProcessMilliseconds":
                        // Unboxing cast: the child must yield an int.
                        waitForProcessMilliseconds = (int)childC;
                        break;
                    case "AllowedExitCodes":
                        sI.AdjustAllowedExitCodeSet(allowedExitCodeSet, sI.ConvertToString(childC));
                        break;
                    default:
                        sI.Steerer.Error("InterpretExecute: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                        break;
                }
            }
            // Resolved after the loop, so errors while interpreting children go to the
            // interpreter's steerer; the Steerer child only affects the execution itself.
            if (effSt == null)
            {
                effSt = sI.Steerer;
            }
            if (effCommand == null)
            {
                effSt.Error("SimpleInterpreter_InterpretExecute= No command specified",
                        new object[] { node, effArguments, effWorkingDir });
                return null;
            }
            if (waitForProcessMilliseconds >= 0)
            {
                // Each setting adds one layer over the previous steerer through
                // CreateFromElements, with one name/value pair: waitForProcessMilliseconds with
                // the number, or WorkingDirectory with a DirectoryInfo.
                effSt = ISteererServicePoint.CreateFromElements(effSt, new object[]{"waitForProcessMilliseconds", waitForProcessMilliseconds});
            }
            if (effWorkingDir != null)
            {
                effSt = ISteererServicePoint.CreateFromElements(effSt, new object[]{"WorkingDirectory", new DirectoryInfo(effWorkingDir)});
            }
            return ProcessHelper.ExecuteCommand(effSt, effCommand, effArguments, allowedExitCodeChecker);
        }

        /**********
         * ***********************************************************
         * Steerer
         * ***********************************************************
         * *********/

        [SICmdShortDescription("Query an ISteerer")]
        [SICmdRole("Steerer", typeof(ISteerer), "ISteerer instance to query (default ISteerer associated with SimpleInterpreter)")]
        [SICmdArgument("Name", typeof(string), "Name of query to ISteerer instance")]
        [SICmdMultiArgument("Argument", typeof(object), "Argument to provide to query")]
        [SICmdReturn(typeof(object), "Result of query")]
        public static object EvalQuerySteerer1(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for QuerySteerer1. The query name comes from the Name attribute or a Name
            // Role child. An Argument attribute, if present, becomes the first argument, followed
            // by each Argument Role child's result in order. The query goes through Query to the
            // steerer from a Steerer Role child or, by default, the interpreter's steerer.
            ISteerer effSt = null;
            string effName = sI.GetStringAttribute(node, "Name", null);
            List<object> effArgs = new List<object>();
            string arg = sI.GetStringAttribute(node, "Argument", null);
            if (arg != null)
            {
                effArgs.Add(arg);
            }
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object childC = sI.Interpret(child);
                switch (sI.GetRoleAttribute(child))
                {
                    case "Steerer":
                        effSt = childC as ISteerer;
                        break;
                    case "Name":
                        effName = sI.ConvertToString(childC);
                        break;
                    case "Argument":
                        effArgs.Add(childC);
                        break;
                    default:
                        sI.Steerer.Error("EvalQuerySteerer1: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                        break;
                }
            }
            if (effSt == null)
            {
                effSt = sI.Steerer;
            }
            object[] args = effArgs.ToArray();
            return effSt.Query(effName, args);
        }

        [SICmdShortDescription("Query an ISteerer")]
        [SICmdLongDescription("The command needs to have at least 2 children.  The first child must be an ISteerer, the second child a String representing the query. All additional children are interpreted as arguments to the query. The command returns the result of the query.")]
        public static object EvalQuerySteerer(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Positional form. All children are interpreted first; the first result must be an
            // ISteerer and the second a string name, and the rest become the argument list passed
            // to QueryValue. Each missing or mistyped part is reported and yields null.
            object[] os = sI.GetInterpretAllChildren(node);
            if (os.Length < 2)
            {
                sI.Steerer.Error("SimpleInterpreter_EvalQuerySteerer= Need 2 children", new object[] { node, os });
                return null;
            }
            ISteerer steerer = os[0] as ISteerer;
            if (steerer == null)
            {
                sI.Steerer.Error("SimpleInterpreter_EvalQuerySteerer= Steerer is null", new object[] { node });
                return null;
            }
            string name = os[1] as string;
            if (name == null)
            {
                sI.Steerer.Error("SimpleInterpreter_EvalQuerySteerer= No name to query", new object[] { node });
                return null;
            }
            var args = new List<object>();
            for (int i = 2; i < os.Length; i++)
            {
                args.Add(os[i]);
            }
            return steerer.QueryValue(name, args);
        }

        [SICmdShortDescription("Return ISteerer associated with interpreter")]
        [SICmdLongDescription("Every SimpleInterpreter has an associated ISteerer instance. Return this instance.")]
        [SICmdRole("NewSteerer", typeof(ISteerer), "ISteerer instance to set as ISteerer associated with SimpleInterpreter")]
        [SICmdReturn(typeof(torneTec.Common.Foundation.BasicDataStructureInterfaces.ISteerer), "ISteerer associated with SimpleInterpreter")]
        [SICmdIndex("ISteerer", "SimpleInterpreter")]
        public static object EvalInterpreterSteerer(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Every child is interpreted. A child with Role NewSteerer that yields an ISteerer
            // replaces the interpreter's steerer, with the last such child winning; other children
            // are reported as errors after they have run. A null or non-steerer result leaves the
            // steerer unchanged. The steerer in effect afterwards is returned.
            ISteerer newSt = null;
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object childC = sI.Interpret(child);
                if (sI.GetRoleAttribute(child) == "NewSteerer")
                {
                    newSt = childC as ISteerer;
                    continue;
                }
                sI.Steerer.Error("EvalInterpreterSteerer: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
            }
            if (newSt != null)
            {
                sI.Steerer = newSt;
            }
            return sI.Steerer;
        }

        [SICmdShortDescription("Output information to steerer")]
        [SICmdLongDescription("An ISteerer supports writing information. Write information to an ISteerer instance.")]
        [SICmdRole("Steerer", typeof(ISteerer), "ISteerer instance to write to (default is instance associated with interpreter)")]
        [SICmdRole("ParentSteerer", typeof(ISteerer), "Parent steerer to pass to call (default Steerer itself)")]
        [SICmdArgument("Level", typeof(string), "Level of output (Error, Warning, Info, Trace) (default Info)")]
        [SICmdArgument("Name", typeof(string), "Name of output inforamtion")]
        [SICmdMultiRole("Argument", typeof(Object), "Argument to pass to call")]
        [SICmdReturn(typeof(ISteerer), "ISteerer instance that was written to")]
        public static object EvalOutputToSteerer(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for OutputToSteerer. Name and the Argument results go to the chosen
            // steerer's Error, Warning, Info or Trace method, depending on Level, which comes from
            // the attribute or a Level child and defaults to Info. An unrecognised level writes
            // nothing. The steerer written to, by default the interpreter's, is returned.
            ISteerer steerer = null;
            ISteerer parentSteerer = null;

            string level = sI.GetStringAttribute(node, "Level", "Info");
            string name = sI.GetStringAttribute(node, "Name", null);
            List<object> argsL = new List<object>();

            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object childC = sI.Interpret(child);
                switch (sI.GetRoleAttribute(child))
                {
                    case "Steerer":
                        steerer = childC as ISteerer;
                        break;
                    case "ParentSteerer":
                        parentSteerer = childC as ISteerer;
                        break;
                    case "Level":
                        level = sI.ConvertToString(childC);
                        break;
                    case "Name":
                        name = sI.ConvertToString(childC);
                        break;
                    case "Argument":
                        argsL.Add(childC);
                        break;
                    default:
                        sI.Steerer.Error("EvalOutputToSteerer: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                        break;
                }
            }
            object[] args = argsL.ToArray();
            if (steerer == null)
            {
                steerer = sI.Steerer;
            }
            if (parentSteerer == null)
            {
                parentSteerer = steerer;
            }
            switch (level)
            {
                case "Error":
                    steerer.Error(name, args);
                    break;
                case "Warning":
                    steerer.Warning(name, args);
                    break;
                case "Info":
                    steerer.Info(name, args);
                    break;
                case "Trace":
                    steerer.Trace(name, args);
                    break;
                default:
                    break;
            }
            return steerer;
        }

        /// <summary>
        /// Handler factory for XmlNode. It creates an element named by Prefix, LocalName and
        /// NamespaceURI, which come from attributes and may be overridden by Role children.
        /// Attributes come from the Attributes list and from Attribute Role children. Clones of the
        /// XmlNode results of children without a recognised role are appended as child nodes.
        /// </summary>
        private static DocumentedCommand CreateXmlNodeDocumentedCommand()
        {
            DocumentedCommand dC = new DocumentedCommand("Create an XmlNode instance");
            dC.AddArgument<string>("Prefix", "Prefix of the local name of the created XmlNode", null);
            dC.AddArgument<string>("LocalName", "Local name of the created XmlNode", null);
            dC.AddArgument<string>("NamespaceURI", "Namespace URI of the local name of the created XmlNode", null);
            dC.AddArgument<string>("Attributes", "Comma separated list of even length specifying attribute names and attribute values", null);
            dC.AddRole<Pair<string, string>>("Attribute", "Pair representing attribute name and attribute value", null);
            dC.AddRole<XmlNode>("Child", "Child XmlNode the clone of which is added to created XmlNode", null);
            dC.SetReturn<System.Xml.XmlNode>("XmlNode instance as described by the arguments", null);

            dC.SetFullCommandFunctor((sI, node) =>
            {
                string prefix = sI.GetStringAttribute(node, "Prefix", null);
                string localName = sI.GetStringAttribute(node, "LocalName", null);
                string namespaceUri = sI.GetStringAttribute(node, "NamespaceURI", null);
                List<Pair<string, string>> attrs = new List<Pair<string, string>>();
                // Read as alternating names and values, without trimming: 'id,1,kind,x' gives
                // id='1' and kind='x'. The list is expected to have an even number of entries.
                string name_values = sI.GetStringAttribute(node, "Attributes", null);
                if (name_values != null)
                {
                    IEnumerator<string> e = ((IEnumerable<string>)name_values.Split(new char[] { ',' })).GetEnumerator();
                    while (e.MoveNext())
                    {
                        string name = e.Current;
                        e.MoveNext();
                        attrs.Add(new Pair<string, string>(name, e.Current));
                    }
                }
                List<XmlNode> children = new List<XmlNode>();
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object childC = sI.Interpret(child);
                    switch (sI.GetRoleAttribute(child))
                    {
                        case "Prefix":
                            prefix = sI.ConvertToString(childC);
                            break;
                        case "LocalName":
                            localName = sI.ConvertToString(childC);
                            break;
                        case "NamespaceURI":
                            namespaceUri = sI.ConvertToString(childC);
                            break;
                        case "Attribute":
                            // A child whose result is not a Pair<string, string> is skipped.
                            Pair<string, string> p = childC as Pair<string, string>;
                            if (p == (Pair<string, string>)null)
                            {
                                continue;
                            }
                            attrs.Add(p);
                            break;
                        default:
                            // Results that are not XmlNodes are ignored. Cloning leaves the
                            // original node in place, since AppendChild would otherwise move a
                            // node that already has a parent.
                            XmlNode childCNode = childC as XmlNode;
                            if (childCNode != null)
                            {
                                children.Add(childCNode.Clone());
                            }
                            break;
                    }
                }
                // Created through the command node's OwnerDocument, so the element belongs to the
                // script's document; attribute names are created without a namespace.
                XmlNode result = node.OwnerDocument.CreateElement(prefix, localName, namespaceUri);
                foreach (Pair<string, string> a in attrs)
                {
                    XmlAttribute attr = node.OwnerDocument.CreateAttribute(a.First);
                    attr.InnerText = a.Second;
                    result.Attributes.Append(attr);
                }
                foreach (var c in children)
                {
                    result.AppendChild(c);
                }
                return result;
            });
            return dC;
        }

        /*********
         * ***********************************************************
         * Email
         * ***********************************************************
        * **********/

        private System.Net.Mail.MailAddress ObjectToMailAddress(object v)
        {
            // A MailAddress passes through, and any other non-null value is converted from its
            // trimmed ToString form. Null is passed to MailAddress as an empty string.
            if (v == null)
            {
                return new System.Net.Mail.MailAddress("");
            }
            System.Net.Mail.MailAddress mA = v as System.Net.Mail.MailAddress;
            if (mA != null)
            {
                return mA;
            }
            return new System.Net.Mail.MailAddress(v.ToString().Trim());
        }

        /// <summary>
        /// Adds a value of several shapes to a recipient collection. A single MailAddress is added
        /// directly, as is each element of an IEnumerable&lt;MailAddress&gt;. A string goes to
        /// MailAddressCollection.Add, which parses a comma-separated list. For any other
        /// enumerable, each element is added recursively by the same rules. Null and other values
        /// are ignored.
        /// </summary>
        private void AddToMailAddressCollection(System.Net.Mail.MailAddressCollection clct, object v)
        {
            if (v == null)
            {
                return;
            }
            System.Net.Mail.MailAddress mA = v as System.Net.Mail.MailAddress;
            if (mA != null)
            {
                clct.Add(mA);
                return;
            }
            IEnumerable<System.Net.Mail.MailAddress> aS = v as IEnumerable<System.Net.Mail.MailAddress>;
            if (aS != null)
            {
                foreach (System.Net.Mail.MailAddress a in aS)
                {
                    clct.Add(a);
                }
                return;
            }
            // The string check must come before the general IEnumerable check; a string is an
            // enumerable of chars and would otherwise be split into single characters.
            string s = v as string;
            if (s != null)
            {
                clct.Add(s);
                return;
            }
            System.Collections.IEnumerable e = v as System.Collections.IEnumerable;
            if (e != null)
            {
                foreach (object e1 in e)
                {
                    this.AddToMailAddressCollection(clct, e1);
                }
                return;
            }
        }

        /// <summary>
        /// An SmtpClient passes through. Otherwise the value's string form is used as the host
        /// name, with a built-in default host when the value is null.
        /// </summary>
        private System.Net.Mail.SmtpClient ObjectToSmtpClient(object v)
        {
            System.Net.Mail.SmtpClient sC = v as System.Net.Mail.SmtpClient;
            if (sC != null)
            {
                return sC;
            }
            string s = "mail.company.example";
            if (v != null)
            {
                s = v.ToString();
            }
            return new System.Net.Mail.SmtpClient(s);
        }

        [SICmdShortDescription("Create (and optionally send) an email")]
        [SICmdAttribute("MailImmediately", typeof(bool), "If true send email immediately (default true)")]
        [SICmdRole("MailMessage", typeof(System.Net.Mail.MailMessage), "Message to mail")]
        [SICmdRole("From", typeof(System.Net.Mail.MailAddress), "Sender of email (default username@company.example")]
        [SICmdMultiRole("To", typeof(System.Net.Mail.MailAddress), "Recipient of email")]
        [SICmdRole("CC", typeof(System.Net.Mail.MailAddress), "")]
        [SICmdRole("Bcc", typeof(System.Net.Mail.MailAddress), "")]
        [SICmdRole("ReplyTo", typeof(System.Net.Mail.MailAddress), "")]
        [SICmdRole("Sender", typeof(System.Net.Mail.MailAddress), "")]
        [SICmdRole("Body", typeof(System.String), "Body of email")]
        [SICmdRole("Attachment", typeof(System.Net.Mail.Attachment), "")]
        [SICmdRole("Priority", typeof(System.Net.Mail.MailPriority), "")]
        [SICmdRole("Subject", typeof(System.String), "Subject of email")]
        [SICmdRole("SmtpClient", typeof(System.Net.Mail.SmtpClient), "(default mail.company.example)")]
        public static object EvalMailMessage(SimpleInterpreter sI, System.Xml.XmlNode node)
        {
            // Handler for MailMessage. The message starts with the current user name
            // (Environment.UserName) at a fixed domain as sender, and with an SMTP client for a
            // fixed host; each child is then applied by its role. When MailImmediately is true,
            // the default, the message is traced and sent synchronously. The message is returned
            // either way.
            System.Net.Mail.MailMessage m = new System.Net.Mail.MailMessage();
            m.From = new System.Net.Mail.MailAddress(System.Environment.UserName + "@company.example");
            System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient("mail.company.example");
            foreach (System.Xml.XmlNode child in node.ChildNodes)
            {
                object childC = sI.Interpret(child);
                switch (sI.GetRoleAttribute(child))
                {
                    case "MailMessage":
                        // Replaces the whole message, so fields set by earlier children are lost;
                        // a MailMessage child has to come first. A result that is not a
                        // MailMessage leaves m null for the children that follow.
                        m = childC as System.Net.Mail.MailMessage;
                        break;
                    case "From":
                        m.From = sI.ObjectToMailAddress(childC);
                        break;
                    case "To":
                        sI.AddToMailAddressCollection(m.To, childC);
                        break;
                    case "CC":
                        sI.AddToMailAddressCollection(m.CC, childC);
                        break;
                    case "Bcc":
                        sI.AddToMailAddressCollection(m.Bcc, childC);
                        break;
                    case "ReplyTo":
                        sI.AddToMailAddressCollection(m.ReplyToList, childC);
                        break;
                    case "Sender":
                        m.Sender = sI.ObjectToMailAddress(childC);
                        break;
                    case "Body":
                        m.Body = childC as string;
                        // IsBodyHtml is read from the Body child itself and defaults to false.
                        m.IsBodyHtml = sI.GetBoolAttribute(child, "IsBodyHtml", false);
                        break;
                    case "Attachment":
                        m.Attachments.Add(childC as System.Net.Mail.Attachment);
                        break;
                    case "Priority":
                        // Only an actual MailPriority value is applied; anything else leaves the
                        // priority unchanged.
                        if (childC == null || childC.GetType() != typeof(System.Net.Mail.MailPriority))
                        {
                            break;
                        }
                        m.Priority = (System.Net.Mail.MailPriority)childC;
                        break;
                    case "Subject":
                        m.Subject = childC as string;
                        break;
                    case "SmtpClient":
                        smtp = sI.ObjectToSmtpClient(childC);
                        break;
                    default:
                        sI.Steerer.Error("EvalMailMessage: Unexpected child role", new object[] { sI.GetRoleAttribute(child), child });
                        break;
                }
            }
            if (sI.GetBoolAttribute(node, "MailImmediately", true))
            {
                sI.Steerer.Trace("SimpleInterpreter_EvalMailMessage= Mailing email", new object[] { node, m, smtp });
                smtp.Send(m);
            }
            return m;
        }
        #endregion

        /// <summary>
        /// Carries a non-interpreter exception thrown while a handler ran, with the interpreter,
        /// its top scope at construction time and the call stack of nodes. Only Interpret creates
        /// it, and the original exception is kept as InnerException.
        /// </summary>
        public class Exception : System.Exception
        {
            private SimpleInterpreter simpleInterpreter;
            private Scope scope;
            private System.Collections.Generic.IList<System.Xml.XmlNode> callStack;
            public SimpleInterpreter SimpleInterpreter
            {
                get
                {
                    return simpleInterpreter;
                }
            }
            public Scope Scope
            {
                get
                {
                    return scope;
                }
            }
            public System.Collections.Generic.IList<System.Xml.XmlNode> CallStack
            {
                get
                {
                    return callStack;
                }
            }
            internal Exception(System.Exception innerException, SimpleInterpreter sI, System.Collections.Generic.IList<System.Xml.XmlNode> callStack)
                : base("SimpleInterpreter exception", innerException)
            {
                simpleInterpreter = sI;
                // Read while the innermost Interpret handles the exception, before the finally
                // blocks of enclosing handlers have popped their scopes.
                scope = sI.CurrentScope;
                this.callStack = callStack;
            }
        }

        /// <summary>
        /// Drops the command table and clears this instance's scope stack, so the interpreter
        /// cannot interpret or reach variables afterwards. Only this instance's references are
        /// cleared; tables and Scope objects shared with other interpreters are left as they are.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            m_InterpreterFunctors = null;
            m_ScopeStack.Clear();
            m_ScopeStack = null;
        }

        /// <summary>
        /// A null node, a node without an attribute collection such as a text node, a missing
        /// attribute and unparseable text all give defaultValue. Boolean.TryParse accepts 'true'
        /// and 'false' in any case with surrounding blanks, so '1' or 'yes' fall back to the
        /// default.
        /// </summary>
        public bool GetBoolAttribute(System.Xml.XmlNode node, string attrName, bool defaultValue = false)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes[attrName];
            if (attr == null)
            {
                return defaultValue;
            }
            bool r;
            if (!System.Boolean.TryParse(attr.InnerText, out r))
            {
                return defaultValue;
            }
            return r;
        }

        /// <summary>
        /// Returns whether the attribute exists and parses. v is false whenever the result is
        /// false, so callers can tell a parsed 'false' from an absent attribute by the return
        /// value.
        /// </summary>
        public bool HasBoolAttribute(System.Xml.XmlNode node, string attrName, out bool v)
        {
            v = false;
            if (node == null || node.Attributes == null)
            {
                return false;
            }
            System.Xml.XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
            {
                return false;
            }
            return System.Boolean.TryParse(attr.InnerText, out v);
        }

        /// <summary>
        /// Same pattern, with Bool3.TryParse deciding which texts parse.
        /// </summary>
        public Bool3 GetBool3Attribute(System.Xml.XmlNode node, string attrName, Bool3 defaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes[attrName];
            if (attr == null)
            {
                return defaultValue;
            }
            Bool3 r;
            if (!Bool3.TryParse(attr.InnerText, out r))
            {
                return defaultValue;
            }
            return r;
        }

        /// <summary>
        /// Int32.TryParse with the current culture; text that is non-numeric or out of range, such
        /// as '12abc', gives defaultValue.
        /// </summary>
        public int GetIntAttribute(System.Xml.XmlNode node, string attrName, int defaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes[attrName];
            if (attr == null)
            {
                return defaultValue;
            }
            int r;
            if (!System.Int32.TryParse(attr.InnerText, out r))
            {
                return defaultValue;
            }
            return r;
        }

        /// <summary>
        /// Same pattern for long, with Int64.TryParse.
        /// </summary>
        public long GetLongAttribute(System.Xml.XmlNode node, string attrName, long defaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes[attrName];
            if (attr == null)
            {
                return defaultValue;
            }
            long r;
            if (!System.Int64.TryParse(attr.InnerText, out r))
            {
                return defaultValue;
            }
            return r;
        }

        /// <summary>
        /// v is 0 whenever the result is false.
        /// </summary>
        public bool HasIntAttribute(System.Xml.XmlNode node, string attrName, out int v)
        {
            v = 0;
            if (node == null || node.Attributes == null)
            {
                return false;
            }
            System.Xml.XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
            {
                return false;
            }
            return System.Int32.TryParse(attr.InnerText, out v);
        }

        /// <summary>
        /// Parsed with en-US number formatting through HasFloatAttribute, so '1.5' and '1e3' parse
        /// on any machine culture, while '1,5' fails and yields defaultValue.
        /// </summary>
        public float GetFloatAttribute(System.Xml.XmlNode node, string attrName, float defaultValue)
        {
            float t;
            if (HasFloatAttribute(node, attrName, out t))
            {
                return t;
            }
            return defaultValue;
        }

        public bool HasFloatAttribute(System.Xml.XmlNode node, string attrName, out float v)
        {
            v = 0;
            if (node == null || node.Attributes == null)
            {
                return false;
            }
            System.Xml.XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
            {
                return false;
            }
            // NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding
            // blanks, but no thousands separators.
            return System.Single.TryParse(attr.InnerText, System.Globalization.NumberStyles.Float,
                    new System.Globalization.CultureInfo("en-US").NumberFormat, out v);
        }

        /// <summary>
        /// Same rules as GetFloatAttribute, using double.
        /// </summary>
        public double GetDoubleAttribute(System.Xml.XmlNode node, string attrName, double defaultValue)
        {
            double v;
            if (HasDoubleAttribute(node, attrName, out v))
            {
                return v;
            }
            return defaultValue;
        }

        public bool HasDoubleAttribute(System.Xml.XmlNode node, string attrName, out double v)
        {
            v = 0;
            if (node == null || node.Attributes == null)
            {
                return false;
            }
            System.Xml.XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
            {
                return false;
            }
            return System.Double.TryParse(attr.InnerText, System.Globalization.NumberStyles.Float,
                    new System.Globalization.CultureInfo("en-US").NumberFormat, out v);
        }

        /// <summary>
        /// Returns the attribute text unchanged, without trimming, including an empty string when
        /// the attribute is present but empty; only an absent attribute yields defaultValue.
        /// </summary>
        public string GetStringAttribute(System.Xml.XmlNode node, string attrName, string defaultValue = null)
        {
            string s;
            if (HasAttribute(node, attrName, out s))
            {
                return s;
            }
            return defaultValue;
        }

        /// <summary>
        /// v is null whenever the result is false.
        /// </summary>
        public bool HasAttribute(System.Xml.XmlNode node, string attrName, out string v)
        {
            v = null;
            if (node == null || node.Attributes == null)
            {
                return false;
            }
            System.Xml.XmlAttribute attr = node.Attributes[attrName];
            if (attr == null)
            {
                return false;
            }
            v = attr.InnerText;
            return true;
        }

        public string GetNameAttribute(System.Xml.XmlNode node, string defaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes["Name"];
            if (attr == null)
            {
                return defaultValue;
            }
            return attr.InnerText;
        }

        /// <summary>
        /// The Role attribute is how children of most handlers say which argument they supply; the
        /// single-argument overload returns null for children without one.
        /// </summary>
        public string GetRoleAttribute(System.Xml.XmlNode node, string defaultValue)
        {
            return GetStringAttribute(node, "Role", defaultValue);
        }

        public string GetRoleAttribute(System.Xml.XmlNode node)
        {
            return GetRoleAttribute(node, null);
        }

        /// <summary>
        /// Read by the conversion methods to select special conversions such as Constant, Cast,
        /// Cast1, Cast2 and Generic.
        /// </summary>
        public string GetImplementationAttribute(System.Xml.XmlNode node)
        {
            return GetStringAttribute(node, "Implementation", null);
        }

        public string GetTypeAttribute(System.Xml.XmlNode node, string defaultValue)
        {
            if (node == null || node.Attributes == null)
            {
                return defaultValue;
            }
            System.Xml.XmlNode attr = node.Attributes["Type"];
            if (attr == null)
            {
                return defaultValue;
            }
            return attr.InnerText;
        }

        /// <summary>
        /// Present text is resolved with ITypeServicePoint.TypeForName; only an absent attribute
        /// yields defaultValue.
        /// </summary>
        public IType GetITypeAttribute(System.Xml.XmlNode node, string attrName, IType defaultValue)
        {
            string s = GetStringAttribute(node, attrName, null);
            if (s != null)
            {
                return torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.TypeForName(s);
            }
            return defaultValue;
        }

        /// <summary>
        /// An absent attribute yields defaultValue. Present text goes to Enum.Parse, which is
        /// case-sensitive, accepts numeric strings and comma-separated flag names, and throws
        /// ArgumentException for unknown names instead of falling back.
        /// </summary>
        public EnumType GetEnumAttribute<EnumType>(System.Xml.XmlNode node, string attrName, EnumType defaultValue)
        {
            string t = GetStringAttribute(node, attrName, null);
            if (t == null)
            {
                return defaultValue;
            }
            return (EnumType)Enum.Parse(typeof(EnumType), t);
        }

        /// <summary>
        /// Same as GetEnumAttribute, but an absent attribute yields null.
        /// </summary>
        public System.Nullable<EnumType> GetEnumNullableAttribute<EnumType>(System.Xml.XmlNode node, string attrName) where EnumType : struct
        {
            string t = GetStringAttribute(node, attrName, null);
            if (t == null)
            {
                return null;
            }
            return (EnumType)Enum.Parse(typeof(EnumType), t);
        }

        public bool GetWithTopNodesAttribute(System.Xml.XmlNode node, bool defaultValue)
        {
            return GetBoolAttribute(node, "WithTopNodes", defaultValue);
        }

        /// <summary>
        /// Maps arbitrary values to bool. A bool is XORed with invert; null, strings and other
        /// non-bool values give defaultValue, which is not inverted (the failed cast is caught).
        /// With invert true and default false, true maps to false, false maps to true, and both 5
        /// and 'x' map to false.
        /// </summary>
        public Functor<object, bool> MapToBoolFunctor(bool defaultValue, bool invert)
        {
            return v =>
            {
                if (v == null || v is System.String)
                {
                    return defaultValue;
                }
                try
                {
                    return ((bool)v) ^ invert;
                }
                catch { }
                return defaultValue;
            };
        }

        /// <summary>
        /// Reads DefaultBoolValue and Invert from the node, falling back to the given values.
        /// </summary>
        private Functor<object, bool> MapToBoolFunctor(System.Xml.XmlNode node, bool defaultValue, bool invert)
        {
            return MapToBoolFunctor(GetBoolAttribute(node, "DefaultBoolValue", defaultValue),
                   GetBoolAttribute(node, "Invert", invert));
        }

        /// <summary>
        /// Tries, in order: an existing IProperty; an ExtendedDictionary, wrapped as a
        /// SimpleProperty that reads through the dictionary and writes through its Set; and
        /// anything ConvertToIFunction accepts, made into a property by
        /// PropertyCreator.GenericProperty. Null when none of these apply.
        /// </summary>
        public IProperty<T, R> ConvertToIProperty<T, R>(System.Xml.XmlNode node, object obj)
        {
            IProperty<T, R> p = obj as IProperty<T, R>;
            if (p != null)
            {
                return p;
            }
            ExtendedDictionary<T, R> d = obj as ExtendedDictionary<T, R>;
            if (d != null)
            {
                SimpleProperty<T, R> res = new SimpleProperty<T, R>();
                res.GetterFunction = d;
                res.SetSetterFunction(d.Set);
                return res;
            }
            IFunction<T, R> f = ConvertToIFunction<T, R>(node, obj);
            if (f != null)
            {
                return PropertyCreator.GenericProperty(f);
            }
            return null;
        }

        /// <summary>
        /// Converts object to property with object of class T as getter argument and bool as getter return type.
        /// </summary>
        public IProperty<T, bool> ConvertToIPropertyToBool<T>(System.Xml.XmlNode node, object obj)
        {
            // Falls back in three steps: a bool-valued property, a function to bool, and finally a
            // property to object whose values are mapped to bool. In that mapping null gives
            // false, a bool gives its own value and any other value gives true, so a property
            // returning 'abc' becomes one returning true.
            IProperty<T, bool> p = ConvertToIProperty<T, bool>(node, obj);
            if (p != null)
            {
                return p;
            }
            IFunction<T, bool> f = ConvertToIFunctionToBool<T>(node, obj);
            if (f != null)
            {
                return PropertyCreator.GenericProperty(f);
            }
            IProperty<T, object> p1 = ConvertToIProperty<T, object>(node, obj);
            if (p1 != null)
            {
                return ConcatPropertyFunction<T, object, bool>.Create(bObj => (bObj != null) ? (bObj.GetType() != typeof(System.Boolean) || (bool)bObj) : false, p1);
            }
            return null;
        }

        /// <summary>
        /// Converts object to property with object of class T as getter argument and Bool3 as getter return type.
        /// If not directly possible dynamically converts the object to Property<T, bool> and then converts the
        /// result with the identity and the BoolToBool3 functor.
        /// </summary>
        public IProperty<T, Bool3> ConvertToIPropertyToBool3<T>(System.Xml.XmlNode node, object obj)
        {
            // The bool fallback maps true and false to Bool3.True and Bool3.False, so a property
            // built this way never returns Bool3.Unknown.
            IProperty<T, Bool3> p = ConvertToIProperty<T, Bool3>(node, obj);
            if (p != null)
            {
                return p;
            }
            IProperty<T, bool> p1 = ConvertToIPropertyToBool<T>(node, obj);
            if (p1 != null)
            {
                return ConcatPropertyFunction<T, bool, Bool3>.Create(b => (b) ? Bool3.True : Bool3.False, p1);
            }
            return null;
        }

        /// <summary>
        /// Converts object to property with object of class T as getter argument and System.String
        /// </summary>
        public IProperty<T, System.String> ConvertToIPropertyToString<T>(System.Xml.XmlNode node, object obj)
        {
            // The object fallback maps null to the empty string and every other value to its
            // ToString().
            IProperty<T, System.String> p = ConvertToIProperty<T, System.String>(node, obj);
            if (p != null)
            {
                return p;
            }
            IProperty<T, object> p1 = ConvertToIProperty<T, object>(node, obj);
            if (p1 != null)
            {
                ConcatProperties<T, object, System.String> res = new ConcatProperties<T, object, System.String>();
                res.SetInnerProperty(p1);
                res.SetOuterFunction(obj1 => (obj1 == null) ? "" : obj1.ToString());
                return res;
            }
            return null;
        }

        /// <summary>
        /// Accepts an IType directly, or anything whose string form names a type for
        /// ITypeServicePoint.TypeForName; null yields null.
        /// </summary>
        public torneTec.Common.Foundation.BasicDataStructureInterfaces.IType ConvertToIType(System.Xml.XmlNode node, object obj)
        {
            torneTec.Common.Foundation.BasicDataStructureInterfaces.IType t = obj as torneTec.Common.Foundation.BasicDataStructureInterfaces.IType;
            if (t != null)
            {
                return t;
            }
            System.String n = ConvertToString(obj);
            if (n != null)
            {
                return torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.TypeForName(n);
            }
            return null;
        }

        /// <summary>
        /// Tries an IFunction, then an IProperty's getter, then, with Implementation Generic and a
        /// non-object signature, an object-to-object function whose results are cast to R. Finally
        /// it tries ConvertToFunctor without its IFunction fallback and wraps the result as a
        /// SimpleFunction.
        /// </summary>
        public IFunction<T, R> ConvertToIFunction<T, R>(System.Xml.XmlNode node, object obj)
        {
            IFunction<T, R> f = obj as IFunction<T, R>;
            if (f != null)
            {
                return f;
            }
            IProperty<T, R> p = obj as IProperty<T, R>;
            if (p != null)
            {
                return p.GetterFunction;
            }
            if (GetImplementationAttribute(node) == "Generic")
            {
                // The object/object signature skips this branch, which ends the recursion of the
                // call below.
                if (typeof(T) != typeof(object) || typeof(R) != typeof(object))
                {
                    IFunction<object, object> fG = ConvertToIFunction<object, object>(node, obj);
                    if (fG != null)
                    {
                        return new SimpleFunction<T, R>(x =>
                                    {
                                        // The cast to R happens on every call, so an incompatible
                                        // result fails when the function is applied, not when it
                                        // is converted.
                                        return (R)fG.Apply(x);
                                    });
                    }
                }
            }
            // tryFunction false keeps ConvertToFunctor from calling back into ConvertToIFunction,
            // which would loop between the two.
            Functor<T, R> fun = ConvertToFunctor<T, R>(node, obj, false);
            if (fun != null)
            {
                return new SimpleFunction<T, R>(fun);
            }
            return null;
        }

        /// <summary>
        /// Accepts an IFunction to bool directly, otherwise a functor from ConvertToFunctorToBool
        /// without its function fallback, again to avoid mutual recursion.
        /// </summary>
        public IFunction<T, System.Boolean> ConvertToIFunctionToBool<T>(System.Xml.XmlNode node, object obj)
        {
            IFunction<T, System.Boolean> f = obj as IFunction<T, System.Boolean>;
            if (f != null)
            {
                return f;
            }
            Functor<T, System.Boolean> t = ConvertToFunctorToBool<T>(node, obj, false);
            if (t != null)
            {
                return new SimpleFunction<T, System.Boolean>(t);
            }
            return null;
        }

        /// <summary>
        /// With Implementation Constant or ConstantFunctor true, obj itself is cast to T now and
        /// returned by every call. Otherwise an existing Functor&lt;T&gt; is used, or another
        /// delegate is rebound as Functor&lt;T&gt; on the same target and method. Null when none of
        /// these apply.
        /// </summary>
        public Functor<T> ConvertToFunctor<T>(System.Xml.XmlNode node, object obj)
        {
            if (GetImplementationAttribute(node) == "Constant")
            {
                T val = (T)obj;
                return () => val;
            }
            if (GetBoolAttribute(node, "ConstantFunctor", false))
            {
                T val = (T)obj;
                return () => val;
            }
            Functor<T> res = obj as Functor<T>;
            if (res != null)
            {
                return res;
            }
            System.Delegate del = obj as System.Delegate;
            if (del != null)
            {
                // Delegate.CreateDelegate with the target and method builds a Functor<T> that
                // calls the same method on the same object; the method's signature must be
                // compatible with Functor<T>.
                Functor<T> res1 = System.Delegate.CreateDelegate(typeof(Functor<T>), del.Target, del.Method) as Functor<T>;
                if (res1 != null)
                {
                    return res1;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as the three-argument overload with the IFunction fallback enabled.
        /// </summary>
        public Functor<T, R> ConvertToFunctor<T, R>(System.Xml.XmlNode node, object obj)
        {
            return ConvertToFunctor<T, R>(node, obj, true);
        }

        /// <summary>
        /// Implementation Constant ignores the argument and returns obj cast to R; Cast returns the
        /// argument itself cast to R and ignores obj. Otherwise it tries, in order, an existing
        /// Functor&lt;T, R&gt;, a generic dictionary, a non-generic dictionary, a dictionary keyed
        /// by string, a rebound delegate and, if tryFunction is true, ConvertToIFunction. Null when
        /// nothing applies.
        /// </summary>
        public Functor<T, R> ConvertToFunctor<T, R>(System.Xml.XmlNode node, object obj, bool tryFunction)
        {
            string impl = GetImplementationAttribute(node);
            switch (impl)
            {
                case "Constant":
                    {
                        // obj is cast once, here, so a value of the wrong type fails at conversion
                        // time rather than when the functor is called.
                        R val = (R)obj;
                        return t => val;
                    }
                case "Cast":
                    {
                        // The cast goes through object, so it succeeds only for reference
                        // conversions and unboxing to R, and it is checked on each call.
                        return t => (R)(object)t;
                    }
                default:
                    {
                        Functor<T, R> res = obj as Functor<T, R>;
                        if (res != null)
                        {
                            return res;
                        }
                        break;
                    }
            }

            IDictionary<T, R> dict = obj as IDictionary<T, R>;
            if (dict != null)
            {
                // Looks the argument up with the dictionary's indexer, which by the IDictionary
                // contract throws KeyNotFoundException for a missing key.
                return t =>
                {
                    return dict[t];
                };
            }



            System.Collections.IDictionary d = obj as System.Collections.IDictionary;
            if (d != null)
            {
                // A non-generic dictionary such as Hashtable returns null for a missing key; the
                // cast to R accepts that only when R is a reference type or a nullable type.
                return t =>
                {
                    return (R)d[t];
                };
            }



            IDictionary<string, R> d1 = obj as IDictionary<string, R>;
            if (d1 != null)
            {
                // Keys are matched by the argument's ToString(), and a missing key yields
                // default(R) instead of throwing. Example: a Dictionary<string, int> holding key
                // '5' maps the int 5 to its value.
                return t =>
                {
                    string key = null;
                    if (t != null)
                    {
                        key = t.ToString();
                    }
                    R res = default(R);
                    if (d1.TryGetValue(key, out res))
                    {
                        return res;
                    }
                    return default(R);
                };
            }
            System.Delegate del = obj as System.Delegate;
            if (del != null)
            {
                // CreateDelegate throws when the signature is incompatible; that is caught and the
                // remaining conversions are tried.
                try
                {
                    // Dynamic conversion of methods, e. g. Method(int) can be converted to Functor<int, object>
                    Functor<T, R> res1 = System.Delegate.CreateDelegate(typeof(Functor<T, R>), del.Target, del.Method) as Functor<T, R>;
                    if (res1 != null)
                    {
                        return res1;
                    }
                }
                catch { }
            }
            if (tryFunction)
            {
                IFunction<T, R> f = ConvertToIFunction<T, R>(node, obj);
                if (f != null)
                {
                    return new Functor<T, R>(f.Apply);
                }
            }
            return null;
        }

        /// <summary>
        /// Two-argument version. Constant returns obj; Cast1 and Cast2 return the first or the
        /// second argument cast to R. Otherwise an existing functor or a rebound delegate is used;
        /// dictionaries and IFunction are not considered here.
        /// </summary>
        public Functor<T1, T2, R> ConvertToFunctor<T1, T2, R>(System.Xml.XmlNode node, object obj)
        {
            string impl = GetImplementationAttribute(node);
            switch (impl)
            {
                case "Constant":
                    {
                        R val = (R)obj;
                        return (t1, t2) => val;
                    }
                case "Cast1":
                    {
                        return (t1, t2) => (R)(object)t1;
                    }
                case "Cast2":
                    {
                        return (t1, t2) => (R)(object)t2;
                    }
                default:
                    {
                        Functor<T1, T2, R> res = obj as Functor<T1, T2, R>;
                        if (res != null)
                        {
                            return res;
                        }
                        break;
                    }
            }
            System.Delegate del = obj as System.Delegate;
            if (del != null)
            {
                try
                {
                    Functor<T1, T2, R> res1 = System.Delegate.CreateDelegate(typeof(Functor<T1, T2, R>), del.Target, del.Method) as Functor<T1, T2, R>;
                    if (res1 != null)
                    {
                        return res1;
                    }
                }
                catch { }
            }
            return null;
        }

        public Functor<T, bool> ConvertToFunctorToBool<T>(System.Xml.XmlNode node, object obj)
        {
            return ConvertToFunctorToBool<T>(node, obj, true);
        }

        /// <summary>
        /// Tries ConvertToFunctor&lt;T, bool&gt;, which already includes the IFunction fallback,
        /// then, if tryFunction is true, an IFunction or IProperty to bool. Last, only when the
        /// node has UseDefaultConversion true, any functor to object is combined with
        /// MapToBoolFunctor using DefaultBoolValue (default true) and Invert. With that attribute,
        /// a functor returning 'abc' maps to true, and one returning false with Invert true also
        /// maps to true.
        /// </summary>
        public Functor<T, bool> ConvertToFunctorToBool<T>(System.Xml.XmlNode node, object obj, bool tryFunction)
        {
            Functor<T, bool> f = ConvertToFunctor<T, bool>(node, obj);
            if (f != null)
            {
                return f;
            }
            if (tryFunction)
            {
                IFunction<T, bool> fB = ConvertToIFunctionToBool<T>(node, obj);
                if (fB != null)
                {
                    return new Functor<T, bool>(fB.Apply);
                }
                IProperty<T, bool> pB = ConvertToIPropertyToBool<T>(node, obj);
                if (pB != null)
                {
                    IFunction<T, bool> f1 = pB.GetterFunction;
                    if (f1 != null)
                    {
                        return new Functor<T, bool>(f1.Apply);
                    }
                }
            }
            if (GetBoolAttribute(node, "UseDefaultConversion", false))
            {
                Functor<T, object> fDefault = ConvertToFunctor<T, object>(node, obj);
                if (fDefault != null)
                {
                    bool defaultValue = GetBoolAttribute(node, "DefaultBoolValue", true);
                    bool invert = GetBoolAttribute(node, "Invert", false);
                    Functor<object, bool> m = MapToBoolFunctor(defaultValue, invert);
                    return t =>
                    {
                        return m(fDefault(t));
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// A DocumentedCommand is returned as it is. Otherwise a full interpreter functor, an
        /// XmlNode body or a one-argument node functor is wrapped in a new DocumentedCommand, whose
        /// description is the node's Description attribute, or null if it is absent.
        /// </summary>
        public DocumentedCommand ConvertToDocumentedCommand(System.Xml.XmlNode node, object obj)
        {
            DocumentedCommand dCmd = obj as DocumentedCommand;
            if (dCmd != null)
            {
                return dCmd;
            }
            Functor<SimpleInterpreter, System.Xml.XmlNode, object> fCmd = ConvertToFullInterpreterFunctor(node, obj);
            if (fCmd != null)
            {
                dCmd = new DocumentedCommand(GetStringAttribute(node, "Description", null));
                dCmd.SetFullCommandFunctor(fCmd);
                return dCmd;
            }
            Functor<SimpleInterpreter, XmlNode, object> cmd = ConvertToInterpreterFunctor(node, obj);
            if (cmd != null)
            {
                dCmd = new DocumentedCommand(GetStringAttribute(node, "Description", null));
                dCmd.SetFullCommandFunctor(cmd);
                return dCmd;
            }
            return null;
        }

        /// <summary>
        /// Accepts a full functor, adapts a Functor&lt;XmlNode, object&gt; by ignoring the
        /// interpreter, or turns an XmlNode into a command body. For a body, each call pushes a new
        /// scope, binds the invoking node to the variable 'node', interprets the body and pops in
        /// finally. Registered as MyCmd, interpreting &lt;MyCmd X='1'/&gt; runs the body with node
        /// set to that element.
        /// </summary>
        public Functor<SimpleInterpreter, System.Xml.XmlNode, object> ConvertToInterpreterFunctor(System.Xml.XmlNode node, object obj)
        {
            Functor<SimpleInterpreter, System.Xml.XmlNode, object> fCmd = obj as Functor<SimpleInterpreter, System.Xml.XmlNode, object>;
            if (fCmd != null)
            {
                return fCmd;
            }
            Functor<System.Xml.XmlNode, object> fNCmd = obj as Functor<System.Xml.XmlNode, object>;
            if (fNCmd != null)
            {
                return (sI1, node1) => fNCmd(node1);
            }
            System.Xml.XmlNode iNode = obj as System.Xml.XmlNode;
            if (iNode != null)
            {
                return (sI, n) =>
                {
                    // CurrentScope here is that of the converting interpreter, read when the
                    // command runs; the static variant below uses the invoking interpreter's scope
                    // instead.
                    sI.PushNewScope(new Scope(CurrentScope));
                    try
                    {
                        sI.CreateVariable("node", n);
                        return sI.Interpret(iNode);
                    }
                    finally
                    {
                        sI.PopScope();
                    }
                };
            }
            return null;
        }

        /// <summary>
        /// Static counterpart without the one-argument node functor case. For a body, the new
        /// scope's parent is the invoking interpreter's current scope at call time.
        /// </summary>
        public static Functor<SimpleInterpreter, System.Xml.XmlNode, object> ConvertToFullInterpreterFunctor(System.Xml.XmlNode node, object obj)
        {
            Functor<SimpleInterpreter, System.Xml.XmlNode, object> fCmd = obj as Functor<SimpleInterpreter, System.Xml.XmlNode, object>;
            if (fCmd != null)
            {
                return fCmd;
            }
            System.Xml.XmlNode iNode = obj as System.Xml.XmlNode;
            if (iNode != null)
            {
                fCmd = (sI, n) =>
                                {
                                    sI.PushNewScope(new Scope(sI.CurrentScope));
                                    try
                                    {
                                        sI.CreateVariable("node", n);
                                        return sI.Interpret(iNode);
                                    }
                                    finally
                                    {
                                        sI.PopScope();
                                    }
                                };
                return fCmd;
            }
            return null;
        }

        /// <summary>
        /// Only a direct cast; anything else yields null.
        /// </summary>
        public IForest<T> ConvertToIForest<T>(System.Xml.XmlNode node, object obj)
        {
            IForest<T> f = obj as IForest<T>;
            if (f != null)
            {
                return f;
            }
            return null;
        }

        public IEqualityComparer<T> ConvertToIEqualityComparer<T>(System.Xml.XmlNode node, object obj)
        {
            // Only a direct cast; anything else yields null.
            return obj as IEqualityComparer<T>;
        }

        /// <summary>
        /// Accepts an IComparer&lt;T&gt;, or a Functor&lt;T, T, int&gt; wrapped as a comparer.
        /// Unlike the other conversions, failure throws ArgumentException instead of returning
        /// null.
        /// </summary>
        public IComparer<T> ConvertToIComparer<T>(System.Xml.XmlNode node, object obj)
        {
            IComparer<T> c = obj as IComparer<T>;
            if (c != null)
            {
                return c;
            }
            Functor<T, T, int> c1 = obj as Functor<T, T, int>;
            if (c1 != null)
            {
                return new FunctorBasedComparer<T>(c1);
            }
            throw new System.ArgumentException("Cannot convert to IComparer");
        }

        public IEnumerable<T> ConvertToIEnumerable<T>(System.Xml.XmlNode node, object obj)
        {
            // Only a direct cast; anything else, including a non-generic enumerable, yields null.
            return obj as IEnumerable<T>;
        }

        /// <summary>
        /// Null yields default(EnumType), the enum's zero value, and a value of that enum type is
        /// returned as it is. Anything else goes through ToString and Enum.Parse, so the int 1
        /// becomes the enum value 1, while an unknown name throws ArgumentException.
        /// </summary>
        public EnumType ConvertToEnumType<EnumType>(System.Xml.XmlNode node, object obj)
        {
            if (obj == null)
            {
                return default(EnumType);
            }
            if (obj.GetType() == typeof(EnumType))
            {
                return (EnumType)obj;
            }
            System.String s = obj.ToString();
            return (EnumType)Enum.Parse(typeof(EnumType), s);
        }

        /// <summary>
        /// Same as ConvertToEnumType, but null yields null.
        /// </summary>
        public System.Nullable<EnumType> ConvertToEnumNullableType<EnumType>(System.Xml.XmlNode node, object obj) where EnumType : struct
        {
            if (obj == null)
            {
                return null;
            }
            if (obj.GetType() == typeof(EnumType))
            {
                return (EnumType)obj;
            }
            System.String s = obj.ToString();
            if (s == null)
            {
                return null;
            }
            return (EnumType)Enum.Parse(typeof(EnumType), s);
        }

        public bool ConvertToBool(object obj)
        {
            // These unboxing casts require the exact boxed type: ConvertToLong on the result of
            // <Int> throws InvalidCastException, while <Long> works. Null throws as well, because
            // the target types are value types.
            return (bool)obj;
        }

        public int ConvertToInt(System.Xml.XmlNode node, object obj)
        {
            return (int)obj;
        }

        public long ConvertToLong(System.Xml.XmlNode node, object obj)
        {
            return (long)obj;
        }

        public float ConvertToFloat(System.Xml.XmlNode node, object obj)
        {
            return (float)obj;
        }

        public double ConvertToDouble(System.Xml.XmlNode node, object obj)
        {
            return (double)obj;
        }

        public string ConvertToString(object obj)
        {
            // Null stays null, and anything else becomes its ToString(); handlers use this for
            // Role children that supply names and other strings.
            if (obj == null)
            {
                return null;
            }
            return obj.ToString();
        }

        /// <summary>
        /// A FileInfo passes through, and any other value is taken as a path; existence is not
        /// checked. ConvertToDirectory below follows the same rules.
        /// </summary>
        public System.IO.FileInfo ConvertToFile(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            FileInfo f = obj as FileInfo;
            if (f != null)
            {
                return f;
            }
            f = new FileInfo(obj.ToString());
            return f;
        }
        public System.IO.DirectoryInfo ConvertToDirectory(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            DirectoryInfo f = obj as DirectoryInfo;
            if (f != null)
            {
                return f;
            }
            f = new DirectoryInfo(obj.ToString());
            return f;
        }

        /// <summary>
        /// Returns true and sets tS only for an actual TimeSpan; otherwise tS keeps the caller's
        /// value. obj must not be null.
        /// </summary>
        public bool ConvertToTimeSpan(System.Xml.XmlNode node, object obj, ref TimeSpan tS)
        {
            if (typeof(TimeSpan) == obj.GetType())
            {
                tS = (TimeSpan)obj;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Expects either actual EventHandler or an XmlNode, when invoked creates
        /// variables sender and EventArgs in function parameters scope and interprets
        /// node (typically Let).
        /// </summary>
        public EventHandler ConvertToEventHandler(System.Xml.XmlNode node, object obj)
        {
            // The handler captures this interpreter and fctNode. Each time the event fires, it
            // pushes a child of the global scope (PushNewScope()), so variables of the scope where
            // the handler was created are not visible, and the result of interpreting the node is
            // discarded.
            EventHandler del = obj as EventHandler;
            if (del != null)
            {
                return del;
            }
            System.Xml.XmlNode fctNode = obj as System.Xml.XmlNode;
            if (fctNode != null)
            {
                del = (sender, e) =>
                        {
                            PushNewScope();
                            try
                            {
                                CreateVariable("sender", sender);
                                CreateVariable("EventArgs", e);
                                Interpret(fctNode);
                            }
                            finally
                            {
                                PopScope();
                            }
                        };
                return del;
            }
            return null;
        }

        /// <summary>
        /// A Pair passes through. For an XmlNode, EventName is read from that node first and then
        /// from node, the child that produced it: &lt;Hold Role='NamedEventHandler'
        /// EventName='Click'&gt;&lt;Let&gt;...&lt;/Let&gt;&lt;/Hold&gt; yields 'Click' paired with
        /// a handler that interprets the Let. Without an event name, null is returned.
        /// </summary>
        public Pair<string, EventHandler> ConvertToNamedEventHandler(System.Xml.XmlNode node, object obj)
        {
            Pair<string, EventHandler> p = obj as Pair<string, EventHandler>;
            if (p != (Pair<string, EventHandler>)null)
            {
                return p;
            }
            System.Xml.XmlNode iNode = obj as System.Xml.XmlNode;
            if (iNode != null)
            {
                string eventName = GetStringAttribute(iNode, "EventName", null);
                if (eventName == null)
                {
                    eventName = GetStringAttribute(node, "EventName", null);
                }
                if (eventName != null)
                {
                    EventHandler e = ConvertToEventHandler(node, obj);
                    return FTuple.Get<string, EventHandler>(eventName, e);
                }
            }
            return null;
        }
    }
}
