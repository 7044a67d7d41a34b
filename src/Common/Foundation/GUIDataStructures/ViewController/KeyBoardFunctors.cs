/*
 * Builds keyboard handlers from interpreter XML. AddCommands registers three documented commands
 * with a SimpleInterpreter. The key down and key up commands interpret their child nodes and
 * collect those with role KeyHandler into a table keyed by the KeyCode attribute, then return one
 * functor. At event time that functor reads the key from KeyEventArgs.KeyData, looks up the
 * handler, asks a check functor built on LManager whether the key may run, and only then calls it.
 * A handler may be wrapped so that the event's Handled and SuppressKeyPress flags are set after it
 * runs, and the key press command returns a handler that does nothing.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;

using torneTec.Common.Foundation.GUIInterfaces;

using torneTec.Common.Foundation.GUIDataStructures.ViewController;

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    [ComVisible(false)]
    public static class KeyBoardFunctors
    {
        /// <summary>
        /// Each command name passes through nameTransformationFunctor before registration, so the
        /// caller decides the name the interpreter knows it by.
        /// </summary>
        public static void AddCommands(SimpleInterpreter sI, Functor<string, string> nameTransformationFunctor)
        {
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateHandleKeyDownFunctor"), GetHandleKeyDownFunctorInterpreterFunction());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateHandleKeyUpFunctor"), GetHandleKeyUpFunctorInterpreterFunction());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateHandleKeyPressFunctor"), GetHandleKeyPressFunctorInterpreterFunction());
        }   // AddCommands

        /// <summary>
        /// obj is the already interpreted child, and anything that is not a key handler functor is
        /// ignored. The child attributes SetHandled and SuppressKeyPress override the node-level
        /// defaults passed in.
        /// </summary>
        private static void ExtractKeyHandler(SimpleInterpreter sI, XmlNode child, object obj, ExtendedDictionary<int, VoidFunctor<object, ViewControllerEventArgs>> dispatcher, Bool3 defaultSetHandled, Bool3 defaultSuppressKeyPress)
        {
            if (obj is VoidFunctor<object, ViewControllerEventArgs>)
            {
                VoidFunctor<object, ViewControllerEventArgs> functor = (VoidFunctor<object, ViewControllerEventArgs>)obj;

                Bool3 setHandled = sI.GetBool3Attribute(child, "SetHandled", defaultSetHandled);
                Bool3 suppressKeyPress = sI.GetBool3Attribute(child, "SuppressKeyPress", defaultSuppressKeyPress);
                // When both flags are Unknown the handler is stored unwrapped, so it leaves the
                // event arguments as it found them.
                if (!setHandled.IsUnknown || !suppressKeyPress.IsUnknown)
                {
                    // The lambda must call this separate local because it captures variables, not
                    // values: calling functor inside it would call the wrapper itself once functor
                    // is reassigned below.
                    VoidFunctor<object, ViewControllerEventArgs> originalHandler = functor;

                    functor = (sender, eA) =>
                {
                    // The flags are written after the handler runs, so they override whatever the
                    // handler set. The cast expects KeyEventArgs, which the dispatching functors
                    // below test for before they call any handler.
                    originalHandler(sender, eA);

                    KeyEventArgs keyEventArgs = (KeyEventArgs)eA.OriginalEventArgs;
                    if (!setHandled.IsUnknown)
                        keyEventArgs.Handled = setHandled.IsTrue;
                    if (!suppressKeyPress.IsUnknown)
                        keyEventArgs.SuppressKeyPress = suppressKeyPress.IsTrue;
                };
                }

                // A child without KeyCode gets -1 and is not registered. The value is matched
                // against KeyData, which holds the key plus modifier flags: Ctrl+A is Keys.Control
                // (131072) plus Keys.A (65), so its KeyCode must be 131137.
                int keyCode = sI.GetIntAttribute(child, "KeyCode", -1);
                if (keyCode != -1)
                    dispatcher.Set(keyCode, functor);
            }
        }   // ExtractKeyHandler

        /// <summary>
        /// Shared documentation for the key down and key up commands: one argument role, two Bool3
        /// attributes, the Keyboard index and the return type.
        /// </summary>
        private static void AddStandardHandlerArguments(DocumentedCommand dC)
        {
            dC.AddArgument<VoidFunctor<object, ViewControllerEventArgs>>("KeyHandler", "Handler for key specified by attribute 'KeyCode'");

            dC.AddAttribute<Bool3>("DefaultSetHandled", "Specifies if and to which value by default event argument property Handled should be set");
            dC.AddAttribute<Bool3>("DefaultSuppressKeyPress", "Specifies if and to which value by default event argument property SuppressKeyPress should be set");

            dC.AddIndex("Keyboard");

            dC.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that handles a key event");
        }   // AddStandardHandlerArguments

        /// <summary>
        /// The returned functor joins the key code and staticEnv with a bar, e.g. key 65 and
        /// environment X give "65|X", and opens an LManager group under that name that is disposed
        /// on exit. It returns true when ApplyComplex accepts the group. Otherwise, if the group's
        /// description has exactly four entries, entry 1 selects a message handler, which receives
        /// entry 2 as text and a pair of entry 3 and entry 0. In that case the result is still
        /// false.
        /// </summary>
        private static Functor<int, bool> GetCheckFunctor(string staticEnv)
        {
            return (keyCode) =>
            {
                using (IDisposable group = LManager.Group(null, keyCode.ToString() + "|" + staticEnv))
                {
                    if (LManager.ApplyComplex(group))
                        return true;
                    else
                    {
                        string[] description = LManager.Description(group).ToArray();
                        if (description.Count() == 4)
                        {
                            IMessageHandling hM = MessageHandlingFactory.GetMessageHandlingInstance(description[1]);
                            if (hM != null)
                                hM.Info(description[2], new Pair<string, object>(description[3], description[0]));
                        }
                    }
                    return false;
                }
            };
        }   // GetCheckFunctor

        /// <summary>
        /// df maps a key value to a handler, and check decides whether that handler may run. Events
        /// whose original arguments are not KeyEventArgs are ignored.
        /// </summary>
        public static VoidFunctor<object, ViewControllerEventArgs> GetKeyDownFunctor(Functor<int, VoidFunctor<object, ViewControllerEventArgs>> df, Functor<int, bool> check)
        {
            return (sender, v) =>
            {
                if (!(v.OriginalEventArgs is KeyEventArgs))
                    return;

                KeyEventArgs originalEventArgs = (KeyEventArgs)v.OriginalEventArgs;

                VoidFunctor<object, ViewControllerEventArgs> functor = df((int)originalEventArgs.KeyData);
                // Because of the &&, check runs only for keys that have a handler, so the LManager
                // lookup and any info message happen just for registered keys.
                if (functor != null && check((int)originalEventArgs.KeyData))
                    functor(sender, v);
            };
        }   // GetKeyDownFunctor

        public static DocumentedCommand GetHandleKeyDownFunctorInterpreterFunction()
        {
            DocumentedCommand dC = new DocumentedCommand("Get functor that handles a key down event");
            AddStandardHandlerArguments(dC);

            // Runs once per interpreted node. The dispatcher is new each time and captured by the
            // returned functor, so every node has its own key table.
            dC.SetFullCommandFunctor((sI, node) =>
            {
                ExtendedDictionary<int, VoidFunctor<object, ViewControllerEventArgs>> dispatcher = new ExtendedDictionary<int, VoidFunctor<object, ViewControllerEventArgs>>();
                Functor<int, bool> check = GetCheckFunctor(sI.GetStringAttribute(node, "staticEnv", ""));

                // By default every registered handler marks the event as handled, while
                // SuppressKeyPress stays untouched unless an attribute sets it.
                Bool3 defaultSetHandled = sI.GetBool3Attribute(node, "DefaultSetHandled", Bool3.True);
                Bool3 defaultSuppressKeyPress = sI.GetBool3Attribute(node, "DefaultSuppressKeyPress", Bool3.Unknown);
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Every child is interpreted, whatever its role, before its role is checked.
                    object obj = sI.Interpret(child);
                    if (sI.GetRoleAttribute(child) == "KeyHandler")
                        ExtractKeyHandler(sI, child, obj, dispatcher, defaultSetHandled, defaultSuppressKeyPress);
                }
                // The lookup runs at event time, so it sees the table as the loop above filled it.
                return GetKeyDownFunctor((k) => dispatcher[k], check);
            });

            return dC;
        }   // GetHandleKeyDownFunctorInterpreterFunction

        /// <summary>
        /// Same dispatch as GetKeyDownFunctor, used for key up events.
        /// </summary>
        public static VoidFunctor<object, ViewControllerEventArgs> GetKeyUpFunctor(Functor<int, VoidFunctor<object, ViewControllerEventArgs>> df, Functor<int, bool> check)
        {
            return (sender, v) =>
            {
                if (!(v.OriginalEventArgs is KeyEventArgs))
                    return;

                KeyEventArgs originalEventArgs = (KeyEventArgs)v.OriginalEventArgs;

                VoidFunctor<object, ViewControllerEventArgs> functor = df((int)originalEventArgs.KeyData);
                if (functor != null && check((int)originalEventArgs.KeyData))
                    functor(sender, v);
            };
        }   // GetKeyUpFunctor

        public static DocumentedCommand GetHandleKeyUpFunctorInterpreterFunction()
        {
            DocumentedCommand dC = new DocumentedCommand("Get functor that handles a key up event");
            AddStandardHandlerArguments(dC);

            // Same construction as the key down command, with the same defaults, ending in
            // GetKeyUpFunctor.
            dC.SetFullCommandFunctor((sI, node) =>
            {
                ExtendedDictionary<int, VoidFunctor<object, ViewControllerEventArgs>> dispatcher = new ExtendedDictionary<int, VoidFunctor<object, ViewControllerEventArgs>>();
                Functor<int, bool> check = GetCheckFunctor(sI.GetStringAttribute(node, "staticEnv", ""));

                Bool3 defaultSetHandled = sI.GetBool3Attribute(node, "DefaultSetHandled", Bool3.True);
                Bool3 defaultSuppressKeyPress = sI.GetBool3Attribute(node, "DefaultSuppressKeyPress", Bool3.Unknown);
                foreach (XmlNode child in node.ChildNodes)
                {
                    object obj = sI.Interpret(child);
                    if (sI.GetRoleAttribute(child) == "KeyHandler")
                        ExtractKeyHandler(sI, child, obj, dispatcher, defaultSetHandled, defaultSuppressKeyPress);
                }
                return GetKeyUpFunctor((k) => dispatcher[k], check);
            });

            return dC;
        }   // GetHandleKeyUpFunctorInterpreterFunction

        /// <summary>
        /// The returned handler ignores its sender and arguments.
        /// </summary>
        public static VoidFunctor<object, ViewControllerEventArgs> GetKeyPressFunctor()
        {
            return (sender, v) => { };
        }   // GetKeyPressFunctor
        
        public static DocumentedCommand GetHandleKeyPressFunctorInterpreterFunction()
        {
            DocumentedCommand dC = new DocumentedCommand("Get functor that handles a key press event");

            // Children are interpreted, but none is registered, and the command returns the
            // do-nothing handler of GetKeyPressFunctor.
            dC.SetFullCommandFunctor((sI, node) =>
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    sI.Interpret(child);
                    sI.GetRoleAttribute(child);
                }
                return GetKeyPressFunctor();
            });

            return dC;
        }   // GetHandleKeyPressFunctorInterpreterFunction
    }   // KeyBoardFunctors
}   // torneTec.Common.Foundation.GUIDataStructures.ViewController
