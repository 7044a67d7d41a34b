/*
 * Base for commands that register XML-driven functions with a SimpleInterpreter. AddCommand
 * overloads pass an optional name translator over the command name, adapt the handler to the
 * interpreter's full (interpreter, node) form, and register it. Accessors such as GetBool and
 * GetString first evaluate a node through the virtual GetValue, then run the result through a
 * virtual conversion. A subclass can therefore change how nodes are evaluated, or how results are
 * typed, in one place. Scope helpers read the "sender" and "EventArgs" entries of the
 * interpreter's current scope.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    [ComVisible(false)]
    public abstract class SimpleInterpreterCommandBase
    {
        private String m_DynEnv;

        /// <summary>
        /// When null, command names are registered unchanged.
        /// </summary>
        private Functor<String, String> m_NameTranslator;

        public Functor<String, String> NameTranslator
        {
            get { return m_NameTranslator; }
            set { m_NameTranslator = value; }
        }

        public String DynamicEnv
        { get { return m_DynEnv; } }

        /// <summary>
        /// A DynamicEnvironment attribute on the node overrides the environment given to the
        /// constructor; without the attribute, DynamicEnv is returned.
        /// </summary>
        public String GetDynEnv(SimpleInterpreter sI, XmlNode node)
        { return sI.GetStringAttribute(node, "DynamicEnvironment", DynamicEnv); }

        /// <summary>
        /// Only dynEnv is kept; the interpreter argument is not stored.
        /// </summary>
        public SimpleInterpreterCommandBase(String dynEnv, SimpleInterpreter sI)
        { m_DynEnv = dynEnv; }

        public Object GetSender(SimpleInterpreter sI)
        { return this.GetSender(sI, null); }

        /// <summary>
        /// The node is not consulted; the value always comes from the "sender" entry of the current
        /// scope.
        /// </summary>
        public Object GetSender(SimpleInterpreter sI, XmlNode node)
        { return sI.CurrentScope.Contents("sender"); }

        /// <summary>
        /// The as cast gives null when the scope entry is not an EventArgs.
        /// </summary>
        public EventArgs GetEventArgs(SimpleInterpreter sI, XmlNode node)
        { return sI.CurrentScope.Contents("EventArgs") as EventArgs; }

        public virtual void AddCommand(SimpleInterpreter sI, String name, DocumentedCommand dC)
        {
            // Read into a local so the null check and the call use the same delegate.
            Functor<String, String> translator = m_NameTranslator;
            if (translator != null)
            {
                name = translator(name);
            }
            sI.AddInterpreterFunctor(name, dC);
        }

        public virtual void AddCommand(SimpleInterpreter sI, String name, Functor<XmlNode, Object> f)
        {
            Functor<String, String> translator = m_NameTranslator;
            if (translator != null)
            {
                name = translator(name);
            }
            // Wraps the node-only handler so it fits the full signature; the interpreter passed at
            // call time is discarded.
            sI.AddFullInterpreterFunctor(name, new Functor<SimpleInterpreter, XmlNode, Object>((sI1, node) => f(node)));
        }

        public virtual void AddCommand(SimpleInterpreter sI, String name, Functor<SimpleInterpreter, XmlNode, Object> f)
        {
            Functor<String, String> translator = m_NameTranslator;
            if (translator != null)
            {
                name = translator(name);
            }
            sI.AddFullInterpreterFunctor(name, f);
        }

        public virtual void AddCommand(SimpleInterpreter sI, String name, Functor<XmlNode, SimpleInterpreter, Object> f)
        {
            // Reorders the arguments into the full form and goes through the virtual overload
            // above, so name translation happens once, there.
            Functor<SimpleInterpreter, XmlNode, Object> full = (sI1, node) => f(node, sI1);
            this.AddCommand(sI, name, full);
        }

        #region Conversion methods

        /// <summary>
        /// Null maps to false; any non-null value that is not a boxed bool throws
        /// InvalidCastException on the unboxing cast.
        /// </summary>
        public virtual bool ConvertToBool(XmlNode node, Object o)
        {
            if (o == null)
            {
                return false;
            }
            return (bool)o;
        }

        public virtual String ConvertToString(SimpleInterpreter sI, XmlNode node, Object o)
        { return sI.ConvertToString(o); }


        public virtual bool ConvertToTimeSpan(SimpleInterpreter sI, XmlNode node, Object o, ref TimeSpan tS)
        { return sI.ConvertToTimeSpan(node, o, ref tS); }
        #endregion Conversion methods

        #region Accessor methods
        /// <summary>
        /// Evaluation and conversion are separate virtual steps, so overriding GetValue changes
        /// what every accessor sees.
        /// </summary>
        public virtual bool GetBool(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToBool(node, o);
        }

        public virtual String GetString(SimpleInterpreter sI, XmlNode node)
        {
            Object o = GetValue(sI, node);
            return this.ConvertToString(sI, node, o);
        }
        #endregion Accessor methods

        #region Server methods
        /// <summary>
        /// Default evaluation hands the node to the interpreter.
        /// </summary>
        public virtual Object GetValue(SimpleInterpreter sI, XmlNode node)
        {
            return sI.Interpret(node);
        }

        public virtual String GetRole(SimpleInterpreter sI, XmlNode node)
        {
            return sI.GetRoleAttribute(node);
        }

        public virtual bool GetBoolAttribute(SimpleInterpreter sI, XmlNode node, String name, bool defaultValue)
        {
            return sI.GetBoolAttribute(node, name, defaultValue);
        }
        #endregion Server methods
    }
}
