/*
 * Builds the interpreter commands that turn XML nodes into delegates for Windows Forms
 * drag-and-drop and paste handling over elements of type T. A drag starts from an
 * ISelectionProvider<T>: its selection is converted and packed into an IDataObject. On drag over,
 * drop and paste, GetRelevantReadSet turns the dragged data back into an IReadSet<T>, an
 * IDropOnDescription<T> describes the drop target, and functors registered per DragDropEffect
 * decide whether the effect is allowed and carry out the drop. The optional StandardConversions
 * object is static state that both directions of that conversion share. Each command interprets
 * its child nodes once, when the XML is interpreted, and keeps the results in closures; the
 * returned delegate is what runs on each event.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    /// <summary>
    /// Collection of several controller <see cref="SimpleInterpreter.DocumentedCommand">DocumentedCommands</see>.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class DragDropFunctors
    {
        #region Standard conversion object

        /// <summary>
        /// Two-way conversion between a set of elements and the object stored in a drag data
        /// object. ConvertTo is the default payload builder in
        /// GetStartDragFunctorInterpreterFunction, and ConvertFrom is the default reader in
        /// GetRelevantReadSet when no explicit conversion is passed.
        /// </summary>
        public interface IConversion
        {
            /// <summary>
            /// Produces the object put into the drag data object for the given elements; the
            /// start-drag functor aborts the drag when this returns null.
            /// </summary>
            object ConvertTo<T>(object sender, IReadSet<T> elems);

            /// <summary>
            /// Rebuilds the element set from the object found in the data object; its result is
            /// what every drop and paste functor receives as the read set.
            /// </summary>
            IReadSet<T> ConvertFrom<T>(object sender, object v);
        }

        /// <summary>
        /// Process-wide setting shared by every command built here; null means start drag uses the
        /// selection set itself and reading uses a plain cast to IReadSet&lt;T&gt;.
        /// </summary>
        private static IConversion s_StandardConversions;

        /// <summary>
        /// Read at functor build time for start drag but at event time for GetRelevantReadSet, so a
        /// later assignment affects drops of already built handlers yet not their drag start.
        /// </summary>
        public static IConversion StandardConversions
        {
            get { return s_StandardConversions; }
            set { s_StandardConversions = value; }
        }

        #endregion Standard conversion object

        /// <summary>
        /// Registers the one command that does not depend on the element type, under a fixed name.
        /// </summary>
        public static void AddCommands(torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI)
        {
            sI.AddInterpreterFunctor("CreateSwitchOnDragDropEffectFunctor", GetSwitchOnDragDropEffectFunctorInterpreterFunction());
        }

        /// <summary>
        /// Registers twelve typed commands; every name goes through nameTransformationFunctor so
        /// commands for different element types can live in one interpreter without name clashes.
        /// Three of the names come from the private constants declared further down.
        /// </summary>
        public static void AddCommands<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, Functor<string, string> nameTransformationFunctor)
        {
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateStartDragFunctor"), GetStartDragFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("DrawDropOnDescriptionSetter"), DocumentedCommandDrawDropOnDescriptionSetter<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("DropOnDescriptionFunctor"), DocumentedCommandDropOnDescriptionFunctor<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateSwitchOnDragOverEffectFunctor"), GetSwitchOnDragOverEffectFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor(CreateSwitchOnDragEffectFunctorCommandName), GetSwitchOnDragEffectFunctorsInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor(CreateSwitchOnDragEffectPasteFunctorCommandName), GetSwitchOnDragEffectPasteFunctor<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor(VoidDragEffectFunctorCommandName), VoidDragEffectFunctor<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateCanPasteOperationFunctor"), GetSwitchOnPasteOperationFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateSwitchOnDragDropEffectTypedFunctor"), GetSwitchOnDragDropEffectFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateAddToSetDropFunctor"), GetAddToSetFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("CreateCanAddToSetDropFunctor"), GetCanAddToSetFunctorInterpreterFunction<T>());
            sI.AddInterpreterFunctor(nameTransformationFunctor("GetPasteFunctor"), GetGetPasteFunctorDocumentedCommand<T>());
        }

        #region StartDrag

        /// <summary>
        /// Obtained anew from the factory on every access, always under the same category name, so
        /// logging for all drag operations in this class goes to one channel.
        /// </summary>
        private static IMessageHandling MessageHandlingInstance
        {
            get
            {
                return MessageHandlingFactory.GetMessageHandlingInstance("Foundation.GUIDataStructures.DragDropFunctors");
            }
        }

        /// <summary>
        /// Builds the handler that starts a drag; the sender must be an ISelectionProvider&lt;T&gt;
        /// and, for DoDragDrop to be called, also a Control.
        /// </summary>
        public static VoidFunctor<object, ViewControllerEventArgs> GetStartDragFunctor1<T>(Functor<object, IReadSet<T>, object> convertFunctor)
        {
            return (sender, eA) =>
            {
                // Senders that do not provide a selection of this element type are ignored rather
                // than reported.
                ISelectionProvider<T> sP = sender as ISelectionProvider<T>;
                if (sP == null)
                {
                    return;
                }

                // A null result from the conversion means there is nothing to drag, so no data
                // object is created and no drag starts.
                object v = convertFunctor(sender, sP.SelectionReadSet);
                if (v == null)
                {
                    return;
                }

                // The converted payload goes into the data object first; GetRelevantReadSet later
                // reads it back through the shared copy-paste format name.
                IDataObject dO = CopyPaste.GetNewDataObject();

                CopyPaste.AddDataToDataObject(dO, v);
                // The source control is stored under the key "Control" so the drop-on description
                // functor can record it as "OriginalSender" on the drop target side.
                Control control = sender as Control;
                dO.SetData("Control", control);

                var mH = MessageHandlingInstance;
                mH.Info(
                            "StartDragDrop",
                            MessageHandlingHelper.Arg(mH, "Control", control),
                            MessageHandlingHelper.Arg(mH, "Data", dO));

                // DoDragDrop does not return until the drag operation ends, so the second log
                // entry records the final effect chosen by the drop target; the source offers
                // Copy, Move and Link together.
                var dDE = control.DoDragDrop(dO, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);

                mH.Info(
                            "EndDragDrop",
                            MessageHandlingHelper.Arg(mH, "Control", control),
                            MessageHandlingHelper.Arg(mH, "Data", dO),
                            MessageHandlingHelper.Arg(mH, "Effect", dDE));
            };
        }

        /// <summary>
        /// Returns the "CreateStartDragFunctor" command; its only role, ConvertFunctor, decides how
        /// the selection is packed into the data object.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetStartDragFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Get functor that starts drag&drop operation for an ISelectionProvider<" + typeof(T).ToString() + ">");
            dC.AddRole<Functor<object, IReadSet<T>, object>>("ConvertFunctor", "Functor used to convert the sender and the set of elements to an object", null);
            dC.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor to start drag&drop operation", null);
            dC.AddIndex("DragDrop", "Start Drag");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                // Precedence of the converter: identity first, replaced by
                // StandardConversions.ConvertTo if set, replaced again by a ConvertFunctor child;
                // the last ConvertFunctor child wins.
                Functor<object, IReadSet<T>, object> convertFunctor = (v1, rS1) => rS1;
                var c = StandardConversions;
                if (c != null)
                {
                    convertFunctor = c.ConvertTo<T>;
                }

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);

                    // Every child is interpreted before its role is checked, so a child with an
                    // unexpected role still runs before the error is reported.
                    if (sI.GetRoleAttribute(child) == "ConvertFunctor")
                    {
                        // A ConvertFunctor value of the wrong delegate type becomes null here
                        // through the "as" cast.
                        convertFunctor = v as Functor<object, IReadSet<T>, object>;
                    }
                    else
                    {
                        sI.Steerer.Error("GetStartDragFunctorInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                    }
                }

                // A null converter, from a ConvertFunctor child of the wrong type, falls back to
                // identity, not to StandardConversions.
                if (convertFunctor == null)
                {
                    convertFunctor = (sender, rS) => rS;
                }

                return GetStartDragFunctor1<T>(convertFunctor);
            });
            return dC;
        }

        /// <summary>
        /// Reads the "Effect" attribute of a node as a DragDropEffects value; returns false and
        /// leaves dDE at None when the attribute is missing or cannot be parsed.
        /// </summary>
        public static bool TryGetDragDropEffect(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode node, out DragDropEffects dDE)
        {
            dDE = DragDropEffects.None;
            try
            {
                System.Windows.Forms.DragDropEffects result;
                // A missing attribute yields null, which Enum.Parse rejects with an exception that
                // the catch below turns into false.
                string effectAttribute = sI.GetStringAttribute(node, "Effect", null);
                // Parsing ignores case and accepts combined names, for example "copy, move" gives
                // Copy | Move; since the callers use the result as an exact dictionary key, such a
                // combined entry only matches an event whose effect is exactly that combination.
                result = (DragDropEffects)Enum.Parse(typeof(DragDropEffects), effectAttribute, true);
                dDE = result;
                return true;
            }
            catch (Exception e)
            {
                // Every parse failure is swallowed; callers treat false as "this child is not
                // bound to an effect" and skip it silently.
                DebugHelper.Use(e);
                return false;
            }
        }

        /// <summary>
        /// Non-generic command: children carrying an "Effect" attribute and evaluating to a plain
        /// event handler are grouped by effect, and the returned handler runs the group matching
        /// the drag event's current effect.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnDragDropEffectFunctorInterpreterFunction()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that can determine the DragDropEffect effect");
            dC.AddRole<VoidFunctor<object, ViewControllerEventArgs>>("EffectFunctor", "Functor used for effect specified by attribute 'Effect'", null);
            dC.SetReturn<BasicDataStructures.SimpleInterpreter.DocumentedCommand>("Functor that determines DragDropEffect", null);
            dC.AddIndex("DragDrop", "DragDropEffect");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                // One list of handlers per effect; several children with the same Effect all run,
                // in document order.
                ExtendedDictionary<DragDropEffects, IList<VoidFunctor<object, ViewControllerEventArgs>>> effectFunctors = new ExtendedDictionary<DragDropEffects, IList<VoidFunctor<object, ViewControllerEventArgs>>>();

                // An effect that no child registered gets an empty list, so both the Add below and
                // the lookup at event time need no key check.
                effectFunctors.SetDefaultFunction((DragDropEffects a) =>
                {
                    return new List<VoidFunctor<object, ViewControllerEventArgs>>();
                });

                // The Add calls below append to whatever list the indexer returns for an effect,
                // so that list has to be the same one read back at event time; caching calculated
                // values is switched on for that.
                effectFunctors.CacheCaculatedValue = true;

                // Children without a parseable Effect attribute, or whose value is not a
                // VoidFunctor<object, ViewControllerEventArgs>, are dropped without any error.
                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    DragDropEffects ddE;

                    if (TryGetDragDropEffect(sI, child, out ddE) == true)
                    {
                        VoidFunctor<object, ViewControllerEventArgs> dOo = v as VoidFunctor<object, ViewControllerEventArgs>;
                        if (dOo != null)
                        {
                            effectFunctors[ddE].Add(dOo);
                        }
                    }
                }

                // The returned handler only reacts to drag events; any other original event args
                // make it return at once.
                return (VoidFunctor<object, ViewControllerEventArgs>)((sender, eA) =>
                {
                    DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

                    if (dEA == null)
                    {
                        return;
                    }

                    // The key is the effect already set on the event, for example by a drag-over
                    // handler, so the handlers run here depend on what that earlier step allowed.
                    IList<VoidFunctor<object, ViewControllerEventArgs>> dOoLs = effectFunctors[dEA.Effect];
                    foreach (var effectFunctor in dOoLs)
                    {
                        effectFunctor(sender, eA);
                    }
                });
            });

            return dC;
        }

        /// <summary>
        /// Adapts the delegate shapes accepted for drop actions to one
        /// VoidFunctor&lt;IDropOnDescription&lt;T&gt;, IReadSet&lt;T&gt;&gt;; the shapes are tried
        /// in order and the first matching cast wins; null means no shape matched.
        /// </summary>
        private static VoidFunctor<IDropOnDescription<T>, IReadSet<T>> GetAsDropOnFunctor<T>(object obj)
        {
            {
                // Already in the target shape: used unchanged.
                VoidFunctor<IDropOnDescription<T>, IReadSet<T>> r = obj as VoidFunctor<IDropOnDescription<T>, IReadSet<T>>;
                if (r != null)
                {
                    return r;
                }
            }

            {
                // Parent/follower shape: receives the insertion position computed by
                // ExtractDropOnInfo plus the dropped set.
                VoidFunctor<T, T, IReadSet<T>> fObj = obj as VoidFunctor<T, T, IReadSet<T>>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T parent;
                        parent = default(T);
                        T follower;
                        follower = default(T);
                        // The action is skipped entirely when the description carries no drop-on
                        // element; both values would otherwise be defaults.
                        if (ExtractDropOnInfo<T>(dOD, ref parent, ref follower))
                        {
                            fObj(parent, follower, rS);
                        }
                    };
                }
            }

            {
                // Element shape: receives the element being dropped on, or default(T) when the
                // description has none, since the result of HasDropOn is not checked.
                VoidFunctor<T, IReadSet<T>> fObj = obj as VoidFunctor<T, IReadSet<T>>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T value;
                        value = default(T);
                        dOD.HasDropOn(ref value);
                        fObj(value, rS);
                    };
                }
            }

            {
                // Set-only shapes ignore the description and receive just the dropped elements;
                // IReadSet<T> is passed where IEnumerable<T> is expected.
                VoidFunctor<IReadSet<T>> fObj = obj as VoidFunctor<IReadSet<T>>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        fObj(rS);
                    };
                }
            }

            {
                VoidFunctor<IEnumerable<T>> fObj = obj as VoidFunctor<IEnumerable<T>>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        fObj(rS);
                    };
                }
            }

            // Callers treat null as "unusable child" and skip it without an error.
            return null;
        }

        /// <summary>
        /// Adapts a target-finding functor: either it already returns an
        /// IDropOnDescription&lt;T&gt;, or it returns an element that is wrapped as a drop-on
        /// description for that element; anything else gives null.
        /// </summary>
        public static Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> GetAsDropOnDescriptionFunctor<T>(object v)
        {
            {
                Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> fObj = v as Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>;
                if (fObj != null)
                {
                    return fObj;
                }
            }

            {
                Functor<object, ViewControllerEventArgs, T> fObj = v as Functor<object, ViewControllerEventArgs, T>;
                if (fObj != null)
                {
                    return (sender, eA) =>
                    {
                        // Each call wraps the element returned for this event, so the description
                        // reflects the current mouse position whenever the inner functor does.
                        return DropOnDescription<T>.CreateDropOn(fObj(sender, eA));
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Typed counterpart of the command above: children are drop actions keyed by Effect, and
        /// two optional roles supply the functor that describes the drop target.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnDragDropEffectFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that calls other functors based on the DragDropEffect");
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("RelevantElementFunctor", "Use role 'DropOnDescriptionFunctor' instead", null);
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("DropOnDescriptionFunctor", "Functor to calculate IDropOnDescription instance", null);
            dC.AddRole<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>("EffectFunctor", "Functor called for the effect specified by attribute 'Effect'", null);
            dC.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that determines IDropOnDescription dOD and then calls the adequate functors for the effect in dOD", null);
            dC.AddIndex("DragDrop", "DragDropEffect", "Drop on", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                ExtendedDictionary<DragDropEffects, IList<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>> effectFunctors = new ExtendedDictionary<DragDropEffects, IList<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>>();

                effectFunctors.SetDefaultFunction((DragDropEffects a) =>
                {
                    return new List<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>();
                });

                effectFunctors.CacheCaculatedValue = true;

                Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> dropOnDescFunctor = null;

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    // Both role names are accepted for the target functor; if several appear, the
                    // last one wins, and an unconvertible value resets it to null.
                    if ((role == "RelevantElementFunctor") || (role == "DropOnDescriptionFunctor"))
                    {
                        dropOnDescFunctor = GetAsDropOnDescriptionFunctor<T>(v);
                    }
                    else
                    {
                        DragDropEffects ddE;

                        // Every other child counts as a drop action only if it has a parseable
                        // Effect and one of the shapes accepted by GetAsDropOnFunctor.
                        if (TryGetDragDropEffect(sI, child, out ddE) == true)
                        {
                            var dOo = GetAsDropOnFunctor<T>(v);
                            if (dOo != null)
                            {
                                effectFunctors[ddE].Add(dOo);
                            }
                        }
                    }
                }

                // At event time the handler picks the action list by the event's current effect,
                // builds or queries the target description, and hands both to
                // ApplyDropOnDescriptionFunctors.
                return (VoidFunctor<object, ViewControllerEventArgs>)((sender, eA) =>
                {
                    DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

                    if (dEA == null)
                    {
                        return;
                    }

                    IList<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>> dOoLs = effectFunctors[dEA.Effect];
                    GetRelevantReadSet<T>(sender, dEA.Data, null);

                    // Stays null when no target functor was configured;
                    // ApplyDropOnDescriptionFunctors then builds a default description for the
                    // sender.
                    IDropOnDescription<T> dOD = null;

                    if (dropOnDescFunctor != null)
                    {
                        dOD = dropOnDescFunctor(sender, eA);
                    }

                    // No precondition functors are passed here, so every action registered for the
                    // effect runs.
                    ApplyDropOnDescriptionFunctors<T>(dOD, sender, dEA.Data, new List<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>(), dOoLs);
                });
            });
            return dC;
        }

        /// <summary>
        /// Shared final step of drop and paste: derives the read set from the data object, supplies
        /// a default description when none is given, then runs the actions only if every
        /// precondition holds.
        /// </summary>
        public static void ApplyDropOnDescriptionFunctors<T>(IDropOnDescription<T> dOD, object sender, IDataObject dO, IEnumerable<Functor<IDropOnDescription<T>, IReadSet<T>, bool>> canApplyFunctors, IEnumerable<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>> functors)
        {
            // The read set may be null when the data object lacks the expected format; the actions
            // receive it as it is and must cope with null.
            IReadSet<T> rS = GetRelevantReadSet<T>(sender, dO, null);

            // Default description: it names no drop-on element but carries the sender under "View"
            // and the sender control's additional data as a property.
            if (dOD == null)
            {
                DropOnDescription<T> dOD2 = new DropOnDescription<T>();
                dOD2.SetAdditionalValue("View", sender);
                // The cast requires the sender to be a Control (or null) whenever no description
                // was supplied.
                dOD2.SetAddtionalValueProperty(AdditionalControlData.GetAdditionalDataAsProperty((Control)sender));
                dOD = dOD2;
            }

            // All preconditions are checked before any action; the first false one stops the
            // method and no action runs, and an empty list lets every action run.
            foreach (var f in canApplyFunctors)
            {
                if (f(dOD, rS) == false)
                {
                    return;
                }
            }

            // Actions run in registration order, each with the same description and read set.
            foreach (var f in functors)
            {
                f(dOD, rS);
            }
        }

        #endregion StartDrag

        /// <summary>
        /// Returns the "GetPasteFunctor" command; its functor takes a data object and an effect, so
        /// the same drop actions used for drag-and-drop can serve a paste.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetGetPasteFunctorDocumentedCommand<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Create functor that can be used by the Paste command");
            dC.AddRole<object>("Sender", "Sender of the command", null);
            dC.AddRole<IDropOnDescription<T>>("DropOnDescription", "IDropOnDescription passed for pasting", null);
            dC.AddRole<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>("CanPasteFunctor", "Functor to check if adding objects is possible", null);
            dC.SetReturn<Functor<IDataObject, DragDropEffects, IOperationResult>>("Functor that can be used for pasting", null);
            dC.AddIndex("Copy", "Paste", "Functor");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                ExtendedDictionary<DragDropEffects, IList<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>> effectFunctors = new ExtendedDictionary<DragDropEffects, IList<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>>();

                effectFunctors.SetDefaultFunction((DragDropEffects a) =>
                {
                    return new List<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>();
                });

                effectFunctors.CacheCaculatedValue = true;

                ExtendedDictionary<DragDropEffects, IList<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>> canEffectFunctors = new ExtendedDictionary<DragDropEffects, IList<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>>();

                canEffectFunctors.SetDefaultFunction((DragDropEffects a) =>
                {
                    return new List<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>();
                });

                canEffectFunctors.CacheCaculatedValue = true;

                Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> dropOnDescFunctor = null;

                // Sender and event args are captured from the interpreter state at the moment the
                // command is interpreted, not when the paste happens; a Sender child replaces the
                // sender.
                object sender = sI.CurrentScope.Contents("sender");
                // The cast requires the "EventArgs" variable to hold a ViewControllerEventArgs or
                // null.
                var eA = (ViewControllerEventArgs)sI.VariableContents("EventArgs");

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    switch (role)
                    {
                        case "Sender":
                            sender = v;
                            break;

                        // A fixed description is captured once; if the value is not an
                        // IDropOnDescription<T>, the captured value is null and the default
                        // description is built at paste time.
                        case "DropOnDescription":
                            {
                                var dOD = v as IDropOnDescription<T>;
                                dropOnDescFunctor = (v1, eA1) =>
                                {
                                    return dOD;
                                };
                            }
                            break;

                        case "DropOnDescriptionFunctor":
                            dropOnDescFunctor = GetAsDropOnDescriptionFunctor<T>(v);
                            break;

                        // A precondition needs both a parseable Effect and an accepted shape;
                        // otherwise the child is skipped without error.
                        case "CanPasteFunctor":
                            {
                                DragDropEffects ddE;
                                if (!TryGetDragDropEffect(sI, child, out ddE))
                                {
                                    break;
                                }

                                var cdOo = GetAsCanDropFunctor<T>(v);
                                if (cdOo == null)
                                {
                                    break;
                                }

                                canEffectFunctors[ddE].Add(cdOo);
                            }
                            break;

                        // Every child with any other role is treated as a paste action bound to
                        // its Effect attribute.
                        default:
                            {
                                DragDropEffects ddE;

                                if (TryGetDragDropEffect(sI, child, out ddE) == true)
                                {
                                    var dOo = GetAsDropOnFunctor<T>(v);
                                    if (dOo != null)
                                    {
                                        effectFunctors[ddE].Add(dOo);
                                    }
                                }
                            }
                            break;
                    }
                }

                // The effect passed by the caller selects both the precondition list and the
                // action list; an effect with nothing registered gets empty lists, so nothing
                // happens and no precondition blocks.
                return (IDataObject dO, DragDropEffects effects) =>
                {
                    // When a target functor exists it is called with the captured sender and event
                    // args, so the description is that of the event seen when the command was
                    // interpreted.
                    ApplyDropOnDescriptionFunctors<T>(dropOnDescFunctor != null ? dropOnDescFunctor.Invoke(sender, eA) : null, sender, dO, canEffectFunctors[effects], effectFunctors[effects]);

                    // A new SimpleOperationResult is returned whether or not the preconditions let
                    // the actions run.
                    return new torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper.SimpleOperationResult();
                };
            });

            return dC;
        }

        /// <summary>
        /// Maps the event's KeyState to the effect the user asks for; the comparison is by exact
        /// value, so any bit besides the listed ones falls through to Move.
        /// </summary>
        public static DragDropEffects UserWantedDropEffect(object sender, ViewControllerEventArgs eA)
        {
            DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

            // KeyState 8 or 9 gives Copy, 4 or 5 gives Link; for example KeyState 12 equals
            // neither and yields Move.
            if ((dEA.KeyState == 8) || (dEA.KeyState == 9))
            {
                return DragDropEffects.Copy;
            }
            else if ((dEA.KeyState == 4) || (dEA.KeyState == 5))
            {
                return DragDropEffects.Link;
            }
            else
            {
                return DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Translates a drop-on description into the pair (parent, follower) used by insert-style
        /// actions; returns false, with both set to default, when no drop-on element is present.
        /// </summary>
        public static bool ExtractDropOnInfo<T>(IDropOnDescription<T> dOD, ref T parent, ref T follower)
        {
            T tObj;
            tObj = default(T);
            Bool3 dOileft = Bool3.Unknown;
            Bool3 dOileaf = Bool3.Unknown;
            // Besides the element, HasDropOn fills the leaf flag, whose three states choose the
            // branch below.
            if (dOD.HasDropOn(ref tObj, ref dOileft, ref dOileaf))
            {
                T grandparent;
                grandparent = default(T);
                IEnumerable<T> grandparentsLs = null;
                // The element at index 1 of "ParentsOfValue" is taken as the enclosing element;
                // when the list is missing or too short, it stays default(T).
                if (dOD.HasAdditionalValue<IEnumerable<T>>("ParentsOfValue", ref grandparentsLs))
                {
                    grandparent = grandparentsLs.AccessIndex(1, default(T));
                }

                // Leaf flag true: the result is inserted under the enclosing element, ahead of the
                // dropped-on element, which becomes the follower.
                if (dOileaf.IsTrue)
                {
                    parent = grandparent;
                    follower = tObj;
                }
                else
                if (dOileaf.IsUnknown)
                {
                    // Leaf flag unknown: the dropped-on element itself becomes the parent and no
                    // follower is given.
                    parent = tObj;
                    follower = default(T);
                }
                else
                {
                    // Leaf flag false: the enclosing element is the parent, and the follower comes
                    // from the "FollowerValue" entry, staying default when that entry is absent.
                    parent = grandparent;
                    dOD.HasAdditionalValue<T>("FollowerValue", ref follower);
                }

                return true;
            }
            else
            {
                // Both ref arguments are reset, so callers cannot see values they passed in.
                parent = default(T);
                follower = default(T);

                return false;
            }
        }

        /// <summary>
        /// Adapts the accepted shapes of "can drop" predicates to one
        /// Functor&lt;IDropOnDescription&lt;T&gt;, IReadSet&lt;T&gt;, bool&gt;, tried in order; a
        /// boxed bool becomes a constant predicate, and null or any other value gives null.
        /// </summary>
        public static Functor<IDropOnDescription<T>, IReadSet<T>, bool> GetAsCanDropFunctor<T>(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            {
                Functor<IDropOnDescription<T>, IReadSet<T>, bool> r = obj as Functor<IDropOnDescription<T>, IReadSet<T>, bool>;
                if (r != null)
                {
                    return r;
                }
            }

            {
                // With the parent/follower shape, a description without a drop-on element answers
                // false without calling the predicate, due to the short-circuit &&.
                Functor<T, T, IReadSet<T>, bool> fObj = obj as Functor<T, T, IReadSet<T>, bool>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T parent;
                        parent = default(T);
                        T follower;
                        follower = default(T);
                        return ExtractDropOnInfo<T>(dOD, ref parent, ref follower) && fObj(parent, follower, rS);
                    };
                }
            }

            {
                // Element shape: the predicate receives the dropped-on element, or default(T) if
                // the description names none.
                Functor<T, IReadSet<T>, bool> fObj = obj as Functor<T, IReadSet<T>, bool>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T value;
                        value = default(T);
                        dOD.HasDropOn(ref value);
                        return fObj(value, rS);
                    };
                }
            }

            {
                // Set-only shapes receive only the dropped elements; HasDropOn is still called but
                // its result is not passed on.
                Functor<IReadSet<T>, bool> fObj = obj as Functor<IReadSet<T>, bool>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T value;
                        value = default(T);
                        dOD.HasDropOn(ref value);
                        return fObj(rS);
                    };
                }
            }

            {
                Functor<IEnumerable<T>, bool> fObj = obj as Functor<IEnumerable<T>, bool>;
                if (fObj != null)
                {
                    return (IDropOnDescription<T> dOD, IReadSet<T> rS) =>
                    {
                        T value;
                        value = default(T);
                        dOD.HasDropOn(ref value);
                        return fObj(rS);
                    };
                }
            }

            // Exact type test on the boxed value, for example a child evaluating to false yields a
            // predicate that refuses every drop.
            if (obj.GetType() == typeof(bool))
            {
                bool result = (bool)obj;
                return (IDropOnDescription<T> a, IReadSet<T> c) =>
                {
                    return result;
                };
            }

            return null;
        }

        /// <summary>
        /// Turns the dragged data back into elements; the payload is read under the shared
        /// copy-paste format name, and a missing payload gives null without calling any conversion.
        /// </summary>
        public static IReadSet<T> GetRelevantReadSet<T>(object sender, IDataObject dO, Functor<object, object, IReadSet<T>> conversion)
        {
            object v = dO.GetData(torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper.CopyPasteHelper.DefaultdSPACEFormatName);

            if (v == null)
            {
                return null;
            }
            else
            {
                // Conversion precedence: the explicit conversion argument, then
                // StandardConversions.ConvertFrom, then a direct cast; every caller in this class
                // passes null here, so the last two decide.
                if (conversion != null)
                {
                    return conversion(sender, v);
                }
                else
                {
                    var c = StandardConversions;
                    if (c != null)
                    {
                        return c.ConvertFrom<T>(sender, v);
                    }
                    else
                    {
                        // The cast gives null when the payload is not an IReadSet<T>, which
                        // callers see the same way as missing data.
                        return v as IReadSet<T>;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the "CreateCanPasteOperationFunctor" command, whose functor answers whether a
        /// paste of a data object with a given effect is possible, by calling the single predicate
        /// registered for that effect.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnPasteOperationFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Call functors based on DragDropEffect");
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("RelevantElementFunctor", "Use role 'DropOnDescriptionFunctor' instead", null);
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("DropOnDescriptionFunctor", "Functor to calculate IDropOnDescription instance", null);
            dC.AddRole<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>("EffectFunctor", "Functor called for the effect specified by attribute 'Effect'", null);
            dC.SetReturn<Functor<IDataObject, DragDropEffects, bool>>("Functor that determines IDropOnDescription dOD and then calls the adequate functors for the effect in dOD", null);
            dC.AddIndex("DragDrop", "DragDropEffect", "Drag over", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                // One predicate per effect; a later child with the same Effect replaces the
                // earlier one.
                ExtendedDictionary<DragDropEffects, Functor<IDropOnDescription<T>, IReadSet<T>, bool>> effectFunctors = new ExtendedDictionary<DragDropEffects, Functor<IDropOnDescription<T>, IReadSet<T>, bool>>();

                Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> dropOnDescFunctor = null;

                // Sender and event args are taken from interpreter variables when the command is
                // interpreted and stay fixed for every call of the returned functor.
                object sender = sI.VariableContents("sender");
                var eA = (ViewControllerEventArgs)sI.VariableContents("EventArgs");

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    switch (role)
                    {
                        case "DropOnDescription":
                            {
                                var dOD = v as IDropOnDescription<T>;
                                dropOnDescFunctor = (v1, eA1) =>
                                {
                                    return dOD;
                                };
                            }
                            break;

                        // Both role names are handled alike; an unconvertible value leaves the
                        // target functor null, which leads to the default description below.
                        case "RelevantElementFunctor":
                        case "DropOnDescriptionFunctor":
                            dropOnDescFunctor = GetAsDropOnDescriptionFunctor<T>(v);
                            break;

                        default:
                            {
                                DragDropEffects ddE;

                                if (TryGetDragDropEffect(sI, child, out ddE) == true)
                                {
                                    Functor<IDropOnDescription<T>, IReadSet<T>, bool> cdOo = GetAsCanDropFunctor<T>(v);
                                    if (cdOo != null)
                                    {
                                        effectFunctors[ddE] = cdOo;
                                    }
                                }
                            }
                            break;
                    }
                }

                // Without a predicate for the requested effect, the answer is false and the data
                // object is not read at all.
                return (IDataObject dO, DragDropEffects dDE) =>
                {
                    Functor<IDropOnDescription<T>, IReadSet<T>, bool> functor = effectFunctors[dDE];

                    if (functor == null)
                    {
                        return false;
                    }

                    IReadSet<T> rS = GetRelevantReadSet<T>(sender, dO, null);
                    IDropOnDescription<T> dOD;
                    if (dropOnDescFunctor != null)
                    {
                        dOD = dropOnDescFunctor(sender, eA);
                    }
                    else
                    {
                        // This default description carries only the sender control's additional
                        // data; unlike the one in ApplyDropOnDescriptionFunctors, it has no "View"
                        // entry.
                        DropOnDescription<T> dOD2 = new DropOnDescription<T>();
                        dOD2.SetAddtionalValueProperty(AdditionalControlData.GetAdditionalDataAsProperty((Control)sender));
                        dOD = dOD2;
                    }

                    // The answer is exactly the predicate's result, evaluated on the current data
                    // object and a description that may be the target functor's null result.
                    return functor(dOD, rS);
                };
            });

            return dC;
        }

        #region Functors where effects are determined by user

        /// <summary>
        /// Wraps a bool-returning drop predicate so it can be registered where a drop action is
        /// expected; the result is discarded and a missing role yields an action that does nothing.
        /// </summary>
        private static BasicDataStructures.SimpleInterpreter.DocumentedCommand VoidDragEffectFunctor<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommandBuilder commandBuilder = new BasicDataStructures.SimpleInterpreter.DocumentedCommandBuilder(VoidDragEffectFunctorCommandName)
            {
                ShortDescription = "Converts an EffectFunctor to a VoidFunctor by removing its return value."
            };

            var getDragOverEffectFunctor = commandBuilder.AddRole<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>("DragEffectFunctor", "Functor called for the effect specified by attribute 'Effect'");
            commandBuilder.AddIndex("DragDrop", "DragDropEffect", "IDropOnDescription");

            commandBuilder.CommandFunc = content =>
            {
                // The role is read once when the command is interpreted; null is the default when
                // the child is absent.
                var dragOverEffectFunctor = getDragOverEffectFunctor(content, null);

                return new VoidFunctor<IDropOnDescription<T>, IReadSet<T>>
                (
                    (dropOnDescription, readSet) =>
                    {
                        if (dragOverEffectFunctor == null)
                        {
                            return;
                        }
                        dragOverEffectFunctor(dropOnDescription, readSet);
                    }
                );
            };

            commandBuilder.SetReturn<VoidFunctor<IDropOnDescription<T>, IReadSet<T>, bool>>("Functor that executes the embedded functor without returning its return value.");

            return commandBuilder.Command;
        }

        /// <summary>
        /// Returns the drag-over command: it decides the user's wanted effect from the key state
        /// and lets the predicate registered for that effect allow or refuse the drop.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnDragOverEffectFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Call functors based on DragDropEffect");
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("RelevantElementFunctor", "Use role 'DropOnDescriptionFunctor' instead");
            dC.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("DropOnDescriptionFunctor", "Functor to calculate IDropOnDescription instance");
            dC.AddRole<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>("EffectFunctor", "Functor called for the effect specified by attribute 'Effect'");
            dC.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that determines IDropOnDescription dOD and then calls the adequate functors for the effect in dOD");
            dC.AddIndex("DragDrop", "DragDropEffect", "Drag over", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                // One predicate per effect, a later child replacing an earlier one with the same
                // Effect.
                ExtendedDictionary<DragDropEffects, Functor<IDropOnDescription<T>, IReadSet<T>, bool>> dragOverEffectFunctors = new ExtendedDictionary<DragDropEffects, Functor<IDropOnDescription<T>, IReadSet<T>, bool>>();

                Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> dropOnDescFunctor = null;

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    if ((role == "RelevantElementFunctor") || (role == "DropOnDescriptionFunctor"))
                    {
                        dropOnDescFunctor = GetAsDropOnDescriptionFunctor<T>(v);
                    }
                    else
                    {
                        DragDropEffects ddE;

                        if (TryGetDragDropEffect(sI, child, out ddE) == true)
                        {
                            Functor<IDropOnDescription<T>, IReadSet<T>, bool> cdOo = GetAsCanDropFunctor<T>(v);
                            if (cdOo != null)
                            {
                                dragOverEffectFunctors[ddE] = cdOo;
                            }
                        }
                    }
                }

                // The handler sets the drag event's Effect, which is what Windows Forms shows to
                // the user and passes on to the drop.
                return (VoidFunctor<object, ViewControllerEventArgs>)((sender, eA) =>
                {
                    DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

                    if (dEA == null)
                    {
                        return;
                    }

                    // Reset first, so every early return below leaves the drop refused.
                    dEA.Effect = DragDropEffects.None;

                    // Only the single effect from the key state is considered; other allowed
                    // effects are not tried as alternatives.
                    DragDropEffects ddE = UserWantedDropEffect(sender, eA);

                    // The predicate is picked by the wanted effect; the code treats a null result
                    // as "this effect is not supported".
                    Functor<IDropOnDescription<T>, IReadSet<T>, bool> functor = dragOverEffectFunctors[ddE];

                    if (functor == null)
                    {
                        return;
                    }

                    IReadSet<T> rS = GetRelevantReadSet<T>(sender, dEA.Data, null);
                    IDropOnDescription<T> dOD;
                    if (dropOnDescFunctor != null)
                    {
                        dOD = dropOnDescFunctor(sender, eA);
                    }
                    else
                    {
                        DropOnDescription<T> dOD2 = new DropOnDescription<T>();
                        dOD2.SetAddtionalValueProperty(AdditionalControlData.GetAdditionalDataAsProperty((Control)sender));
                        dOD = dOD2;
                    }

                    // A target functor that finds no description refuses the drop.
                    if (dOD == null)
                    {
                        return;
                    }

                    // Only a true answer grants the wanted effect; false leaves None from the
                    // reset above.
                    if (functor(dOD, rS) == true)
                    {
                        dEA.Effect = ddE;
                    }
                });
            });
            return dC;
        }

        /// <summary>
        /// Command names that go through the name transformation in AddCommands; the builders use
        /// the same constant so the documented name and the registered name agree before
        /// transformation.
        /// </summary>
        private const string CreateSwitchOnDragEffectFunctorCommandName = "CreateSwitchOnDragEffectFunctor";
        private const string CreateSwitchOnDragEffectPasteFunctorCommandName = "CreateSwitchOnDragEffectPasteFunctor";
        private const string VoidDragEffectFunctorCommandName = "VoidDragEffectFunctor";

        /// <summary>
        /// Builds the drag command based on effect selection functors: "can do" functors may veto
        /// the effect and replace the description, "do" functors carry out the operation inside a
        /// transaction, all done by DetermineDropOnDescriptionDeterminationAndCallFunctor.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnDragEffectFunctorsInterpreterFunction<T>()
        {
            var commandBuilder = new BasicDataStructures.SimpleInterpreter.DocumentedCommandBuilder(CreateSwitchOnDragEffectFunctorCommandName)
            {
                ShortDescription = "Call functors based on DragDropEffect"
            };

            var getDropOnDescriptionFunctor = commandBuilder.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("DropOnDescriptionFunctor", "Functor to calculate IDropOnDescription instance");
            // A null transaction from this functor is the agreed signal that no operation is
            // possible at the moment.
            var getTransactionFunctor = commandBuilder.AddRole<Functor<IDisposable>>("TransactionFunctor", "Functor used to create transaction in which operations are performed. Can be null indicating that no transaction could be created, thus currently no operation is supported.");

            // Multi roles: any number of children with these roles are collected and run in order.
            var getEffectSelectionFunctorsCanDo = commandBuilder.AddMultiRole<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, Pair<bool, IDropOnDescription<T>>>>("EffectSelectionFunctorCanDo", "Functor called every time the drag over operation is performed. Should return true iff a drop is possible for this effect.");
            var getEffectSelectionFunctorsDo = commandBuilder.AddMultiRole<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, IDisposable, Pair<bool, IReadSet<T>>>>("EffectSelectionFunctor", "Functor called every time the drag drop operation is performed. Should return true iff a drop was performed for this effect.");

            commandBuilder.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that determines IDropOnDescription dOD and then calls the adequate functors for the effect in dOD");

            commandBuilder.AddIndex("DragDrop", "DragDropEffect", "Drag over", "IDropOnDescription");

            // Role values are resolved once, when the command is interpreted; the returned handler
            // uses them on every drag event.
            commandBuilder.CommandFunc = content =>
            {
                var dropOnDescFunctor = getDropOnDescriptionFunctor(content, null);
                // When no transaction functor is configured, each operation gets a fresh
                // DisposableBase, so disposal after the operation is always possible.
                var transactionFunctor = getTransactionFunctor(content, () => new BasicDataStructures.Misc.DisposableBase());
                var effectSelectionFunctorsCanDo = getEffectSelectionFunctorsCanDo(content);
                var effectSelectionFunctorsDo = getEffectSelectionFunctorsDo(content);

                return DetermineDropOnDescriptionDeterminationAndCallFunctor<T>(dropOnDescFunctor,
                    transactionFunctor,
                    effectSelectionFunctorsCanDo,
                    effectSelectionFunctorsDo);
            };

            return commandBuilder.Command;
        }

        /// <summary>
        /// Paste counterpart of the command above: it runs the same can-do and do functors for a
        /// data object and an effect handed over by the paste logic instead of a drag event.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetSwitchOnDragEffectPasteFunctor<T>()
        {
            var commandBuilder = new BasicDataStructures.SimpleInterpreter.DocumentedCommandBuilder(CreateSwitchOnDragEffectPasteFunctorCommandName)
            {
                ShortDescription = "Call functors based on DragDropEffect"
            };

            // A fixed description takes precedence over the description functor when both are
            // given.
            var getDropOnDescription = commandBuilder.AddRole<IDropOnDescription<T>>("DropOnDescription", "IDropOnDescription instance");
            var getDropOnDescriptionFunctor = commandBuilder.AddRole<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("DropOnDescriptionFunctor", "Functor to calculate IDropOnDescription instance");
            var getTransactionFunctor = commandBuilder.AddRole<Functor<IDisposable>>("TransactionFunctor", "Functor to use for the operations");
            var getSender = commandBuilder.AddRole<object>("Sender", "Sender object of the operation");

            var getEffectSelectionFunctorsCanDo = commandBuilder.AddMultiRole<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, Pair<bool, IDropOnDescription<T>>>>("EffectSelectionFunctorCanDo", "Functor called every time the drag over operation is performed. Should return true iff a drop is possible for this effect.");
            var getEffectSelectionFunctorsDo = commandBuilder.AddMultiRole<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, IDisposable, Pair<bool, IReadSet<T>>>>("EffectSelectionFunctor", "Functor called every time the drag drop operation is performed. Should return true iff a drop was performed for this effect.");

            commandBuilder.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that determines IDropOnDescription dOD and then calls the adequate functors for the effect in dOD");

            commandBuilder.AddIndex("DragDrop", "DragDropEffect", "Drag over", "IDropOnDescription");

            commandBuilder.CommandFunc = content =>
            {
                var dropOnDescFunctor = getDropOnDescriptionFunctor(content, null);
                var dropOnDescription = getDropOnDescription(content, null);
                var transactionFunctor = getTransactionFunctor(content, () => new BasicDataStructures.Misc.DisposableBase());
                // The sender defaults to the scope variable "sender" at interpretation time; a
                // Sender child overrides it.
                var sender = getSender(content, content.SimpleInterpreter.CurrentScope.Contents("sender"));
                // The event args are read once here and reused for each paste, which is what the
                // description functor receives.
                var eA = (ViewControllerEventArgs) content.SimpleInterpreter.VariableContents("EventArgs");
                var effectSelectionFunctorsCanDo = getEffectSelectionFunctorsCanDo(content);
                var effectSelectionFunctorsDo = getEffectSelectionFunctorsDo(content);

                return
                    new Functor<IDataObject, DragDropEffects, IOperationResult>
                        ((dO, effects) =>
                        {
                            // Without any description source the paste does nothing, yet still
                            // reports a result.
                            if ((dropOnDescription != null) || (dropOnDescFunctor != null))
                            {
                                // The transaction is disposed when the operations are finished,
                                // even when they throw; the effect and description returned by
                                // ExecuteDropOperations are not used for a paste.
                                using (var transaction = transactionFunctor())
                                {
                                    ExecuteDropOperations(
                                        effectSelectionFunctorsCanDo,
                                        effectSelectionFunctorsDo, effects,
                                        dropOnDescription ?? dropOnDescFunctor(sender, eA),
                                        GetRelevantReadSet<T>(sender, dO, null),
                                        transaction);
                                }
                            }

                            // The result object is created the same way whether or not any
                            // operation ran.
                            return new torneTec.Common.Foundation.GUIDataStructures.CopyPasteHelper.SimpleOperationResult();
                        });
            };

            return commandBuilder.Command;
        }

        /// <summary>
        /// Core handler used for drag over and drop: it derives the wanted effect, read set and
        /// target, runs the effect selection functors in a transaction, writes the resulting effect
        /// into the event and finally runs any stored draw action.
        /// </summary>
        private static VoidFunctor<object, ViewControllerEventArgs> DetermineDropOnDescriptionDeterminationAndCallFunctor<T>(Functor<object, ViewControllerEventArgs, IDropOnDescription<T>> dropOnDescFunctor, Functor<IDisposable> transactionFunctor, IEnumerable<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, Pair<bool, IDropOnDescription<T>>>> canDoFunctors, IEnumerable<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, IDisposable, Pair<bool, IReadSet<T>>>> doFunctors)
        {
            return (sender, eA) =>
            {
                DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

                if (dEA == null)
                {
                    return;
                }

                // Missing functor lists mean the handler leaves the event's effect as it was.
                if ((canDoFunctors == null) || (doFunctors == null))
                {
                    return;
                }

                // The effect comes from the key state only; for example a KeyState of 8 requests
                // Copy no matter which effects the source allowed.
                DragDropEffects dDE = UserWantedDropEffect(sender, eA);
                // An empty set stands in for missing or unconvertible data, so the functors never
                // receive null here.
                var rS = GetRelevantReadSet<T>(sender, dEA.Data, null) ?? new Set<T>();
                IDropOnDescription<T> dOD;

                // The default description mirrors the one in ApplyDropOnDescriptionFunctors, with
                // "View" and the sender control's additional data; the cast requires the sender to
                // be a Control.
                if (dropOnDescFunctor != null)
                {
                    dOD = dropOnDescFunctor(sender, eA);
                }
                else
                {
                    DropOnDescription<T> dOD2 = new DropOnDescription<T>();
                    dOD2.SetAdditionalValue("View", sender);
                    dOD2.SetAddtionalValueProperty(AdditionalControlData.GetAdditionalDataAsProperty((Control)sender));
                    dOD = dOD2;
                }

                // A target functor that returns null stops the handler before the effect is
                // touched.
                if (dOD == null)
                {
                    return;
                }

                // A using statement accepts a null resource, so the null check inside is reached
                // without an exception.
                using (var transaction = transactionFunctor())
                {
                    // No transaction means the operation is currently impossible, so the effect
                    // becomes None and no functor runs.
                    if (transaction == null)
                    {
                        dDE = DragDropEffects.None;
                    }
                    else
                    {
                        var result = ExecuteDropOperations(canDoFunctors, doFunctors, dDE, dOD, rS, transaction);

                        // The effect and the description may both be changed by the functors; the
                        // updated description is used for the draw action below.
                        dDE = result.Item1;
                        dOD = result.Item2;
                    }
                }

                // Whatever the outcome, the decided effect is written back, so None appears
                // whenever the functors refused the drop.
                dEA.Effect = dDE;

                // Finally, check for draw actions.
                Action<IDropOnDescription<T>> transactionAction = null;
                // The drop-on description command stores a deferred draw action under this name
                // when AddDrawActionToDescription is set; running it here lets it see the
                // description as updated by the functors.
                if (dOD.HasAdditionalValue("DrawDropOnDescriptionAction", ref transactionAction) == true)
                {
                    transactionAction(dOD);
                }
            };
        }

        /// <summary>
        /// Runs the can-do functors, which may veto the effect and replace the description, then
        /// the do functors, which pass a changing read set along; returns the final effect,
        /// description and read set.
        /// </summary>
        private static Tuple<DragDropEffects, IDropOnDescription<T>, IReadSet<T>> ExecuteDropOperations<T>(IEnumerable<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, Pair<bool, IDropOnDescription<T>>>> canDoFunctors, IEnumerable<Functor<DragDropEffects, IDropOnDescription<T>, IReadSet<T>, IDisposable, Pair<bool, IReadSet<T>>>> doFunctors, DragDropEffects wantedEffect, IDropOnDescription<T> dropOnDescription, IReadSet<T> readSet, IDisposable transaction)
        {
            var atLeastOneSucceeded = false;
            var atLeastOneCanDoHadExecuted = false;

            // Every can-do functor receives the description returned by the previous one, so they
            // act as a chain.
            foreach (var f in canDoFunctors)
            {
                atLeastOneCanDoHadExecuted = true;
                Pair<bool, IDropOnDescription<T>> r;

                try
                {
                    // An exception ends the whole can-do phase; the remaining can-do functors are
                    // skipped, and since the flag above is already set, no success so far means
                    // None.
                    r = f(wantedEffect, dropOnDescription, readSet);
                }
                catch (Exception)
                {
                    break;
                }

                // A null result neither counts as success nor as failure and keeps the current
                // description.
                if (r == null)
                {
                    continue;
                }

                if (r.First)
                {
                    atLeastOneSucceeded = true;
                }

                // The description is taken over even when the functor answered false.
                dropOnDescription = r.Second;
            }

            if (atLeastOneCanDoHadExecuted && !atLeastOneSucceeded)
            {
                // Because there are canX functors and none of them returned with success,
                // we know that we cannot do the requested operation. So, set the effect to none.
                wantedEffect = DragDropEffects.None;
            }

            // Do functors run even when the effect was set to None, so they must check the effect
            // they receive; for example with a refused Move they get None.
            var firstIteration = true;
            foreach (var f in doFunctors)
            {
                Pair<bool, IReadSet<T>> r = null;

                try
                {
                    // An exception ends the do phase; results of earlier do functors stay in
                    // effect.
                    r = f(wantedEffect, dropOnDescription, readSet, transaction);
                }
                catch (Exception)
                {
                    break;
                }

                if (r == null)
                {
                    continue;
                }

                // The read set returned becomes the input of the next do functor.
                readSet = r.Second;

                // After the first non-null result, whatever its boolean, the description is copied
                // and marked with "InitialDropOperationSucceeded" set to true; later results do
                // not add the mark again.
                if (firstIteration)
                {
                    firstIteration = false;
                    var newDropOnDescriptionCandidate = DropOnDescription<T>.Create(dropOnDescription);
                    newDropOnDescriptionCandidate.SetAdditionalValue("InitialDropOperationSucceeded", true);
                    dropOnDescription = newDropOnDescriptionCandidate;
                }
            }

            // A "RelevantDragDropEffect" entry on the final description overrides the effect
            // decided so far, for example turning a requested Move into Copy.
            DragDropEffects updatedEffect = wantedEffect;
            if (dropOnDescription.HasAdditionalValue("RelevantDragDropEffect", ref updatedEffect))
            {
                wantedEffect = updatedEffect;
            }

            return new Tuple<DragDropEffects, IDropOnDescription<T>, IReadSet<T>>(wantedEffect, dropOnDescription, readSet);
        }

        /// <summary>
        /// Builds a setter that marks the given elements as true through the property; with the
        /// "OnlyNewValues" attribute, elements for which the getter already yields true are left
        /// out.
        /// </summary>
        private static VoidFunctor<IEnumerable<T>> SetterFromProperty<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode node, IProperty<T, bool> prop)
        {
            bool onlyNewValues = sI.GetBoolAttribute(node, "OnlyNewValues", false);

            return (eN) =>
            {
                IEnumerable<T> elemsToSet = eN;

                if (onlyNewValues)
                {
                    // The getter results are paired with the input elements and filtered with the
                    // predicate !b; for example with getter values true, false, false for a, b, c
                    // only b and c are set.
                    var settable = prop.GetterFunction.Apply(eN);
                    elemsToSet = CompareEnumerables.Filter<T, bool>(eN, settable, (v, b) => !b);
                }

                // The result of the setter is iterated to its end with an empty loop body; the
                // values are discarded, only the iteration matters.
                foreach (var bspn1 in prop.SetterFunction.Apply(new FunctorApplyEnumerable<T, Pair<T, bool>>((v) => FTuple.Get(v, true), elemsToSet))) { }
            };
        }

        /// <summary>
        /// Conversion is left to the interpreter; null means the value is not such a functor.
        /// </summary>
        private static Functor<IDropOnDescription<T>, VoidFunctor<IEnumerable<T>>> GetAsSetterFunctor<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode child, object v)
        {
            Functor<IDropOnDescription<T>, VoidFunctor<IEnumerable<T>>> result = sI.ConvertToFunctor<IDropOnDescription<T>, VoidFunctor<IEnumerable<T>>>(child, v);

            if (result != null)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Maps each element of the set to a sequence and joins the sequences; for example a
        /// mapping a to {a1} and b to {b1, b2} over {a, b} gives a1, b1, b2.
        /// </summary>
        private static Functor<IReadSet<T>, IEnumerable<T>> GetSetConverterFunctor<T>(Functor<T, IEnumerable<T>> f)
        {
            return (rS) =>
            {
                return new JoinEnumerables<T>(from t in rS select f(t));
            };
        }

        /// <summary>
        /// Chooses how an element expands over the forest from two flags; the four combinations
        /// give four different sequences.
        /// </summary>
        private static Functor<T, IEnumerable<T>> GetSetConverterFunctor<T>(IForest<T> forest, bool includeSource, bool complexHull)
        {
            // Neither flag: only the direct children of the element.
            if (!includeSource && !complexHull)
            {
                return new Functor<T, IEnumerable<T>>(forest.Children);
            }

            // Only IncludeSource: the element itself followed by its direct children.
            if (!complexHull)
            {
                return (t) =>
                {
                    return new JoinEnumerables<T>(new IEnumerable<T>[] { new T[] { t }, forest.Children(t) });
                };
            }

            // Only ComplexHull: a breadth-first enumeration of the forest started at the element's
            // children, so the element itself is not included.
            if (!includeSource)
            {
                return (t) =>
                {
                    return new ForestBreadthFirstEnumerable<T>(forest, forest.Children(t));
                };
            }

            // Both flags: a depth-first enumeration of the forest started at the element itself.
            return (t) =>
            {
                return new ForestDepthFirstEnumerable<T>(forest, new T[] { t });
            };
        }

        /// <summary>
        /// Adapts a SetConverter value to a functor from read set to elements; a null value means
        /// identity, and unmatched types give null.
        /// </summary>
        private static Functor<IReadSet<T>, IEnumerable<T>> GetAsSetConverterFunctor<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode node, object v)
        {
            if (v == null)
            {
                return (rS) =>
                {
                    return rS;
                };
            }

            {
                Functor<IReadSet<T>, IEnumerable<T>> fObj = v as Functor<IReadSet<T>, IEnumerable<T>>;
                if (fObj != null)
                {
                    return fObj;
                }
            }

            {
                Functor<IEnumerable<T>, IEnumerable<T>> f = v as Functor<IEnumerable<T>, IEnumerable<T>>;
                if (f != null)
                {
                    return (rS) =>
                    {
                        return f(rS);
                    };
                }
            }

            {
                // A forest value uses the "IncludeSource" and "ComplexHull" attributes of the
                // converter's own node, both false by default.
                IForest<T> forest = v as IForest<T>;
                if (forest != null)
                {
                    return GetSetConverterFunctor<T>(GetSetConverterFunctor(forest, sI.GetBoolAttribute(node, "IncludeSource", false), sI.GetBoolAttribute(node, "ComplexHull", false)));
                }
            }

            {
                Functor<T, IEnumerable<T>> f = v as Functor<T, IEnumerable<T>>;
                if (f != null)
                {
                    return GetSetConverterFunctor<T>(f);
                }
            }

            return null;
        }

        #endregion Functors where effects are determined by user

        /// <summary>
        /// Returns the "DropOnDescriptionFunctor" command: its functor queries the event info for
        /// the drop target, records sender data on a copy, and either draws the target on the
        /// sender at once or stores the draw step for later.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand DocumentedCommandDropOnDescriptionFunctor<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that calculates IDropOnDescription");
            dC.AddArgument<string>("QueryName", "Name of query used to get IDropOnDescription from ViewControllerEventArgs (default is 'AtPoint')");
            dC.AddArgument<string>("QueryArg", "Argument of query used to get IDropOnDescription from ViewControllerEventArgs (default is 'DropOnDescription')");
            dC.AddArgument<bool>("setDrawDropOnDescription", "Set the determined IDropOnDescription instance to DrawDropOnDescription of the sender");
            dC.AddArgument<Functor<IDropOnDescription<T>, bool>>("setDrawDropOnDescriptionFunctor", "Set functor that determines if an IDropOnDescription should be drawn");
            dC.AddArgument<bool>("resetDrawDropOnDescription", "Set DrawDropOnDescription of the sender interpreted as TreeView to null");
            dC.AddArgument<bool>("AddDrawActionToDescription", "If set to true, the draw action is not executed immediately, but added to the DropOnDescription as additional argument \"DrawDropOnDescriptionAction\".");
            dC.AddArgument<bool>("overrideDrawDropOnDescription", "If set to true, the draw action will always be executed, and the result if something really has to be drawn will be added to the DropOnDescription as additional argument \"DropOnDescriptionSet\".");
            dC.SetReturn<Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>>("Functor calculating the IDropOnDescription for the mouse position");
            dC.AddIndex("IDrawDropOnDescriptionTarget", "DropOnDescription", "Drop");

            dC.SetFullCommandFunctor((sI, node) =>
            {
                // Attribute values are only defaults; child nodes with the same names override
                // them.
                bool setDrawOnDescription = sI.GetBoolAttribute(node, "setDrawDropOnDescription", false);
                Functor<IDropOnDescription<T>, bool> setDrawOnDescriptionFunctor = null;
                bool resetDrawOnDescription = sI.GetBoolAttribute(node, "resetDrawDropOnDescription", false);

                bool addDrawActionToDescription = sI.GetBoolAttribute(node, "AddDrawActionToDescription", false);
                bool overrideDrawDropOnDescription = sI.GetBoolAttribute(node, "overrideDrawDropOnDescription", false);

                // The description is obtained by eA.Info.Query with "AtPoint" and
                // "DropOnDescription" unless other values are given.
                string queryName = sI.GetStringAttribute(node, "QueryName", "AtPoint");
                string queryArg = sI.GetStringAttribute(node, "QueryArg", "DropOnDescription");

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    switch (role)
                    {
                        case "QueryName":
                            queryName = sI.ConvertToString(v);
                            break;

                        case "QueryArg":
                            queryArg = sI.ConvertToString(v);
                            break;

                        // A boolean child discards any predicate set earlier, so the constant
                        // applies unless a later predicate child replaces it again; child order
                        // therefore matters.
                        case "setDrawDropOnDescription":
                            setDrawOnDescription = sI.ConvertToBool(v);
                            setDrawOnDescriptionFunctor = null;
                            break;

                        case "setDrawDropOnDescriptionFunctor":
                            setDrawOnDescriptionFunctor = sI.ConvertToFunctorToBool<IDropOnDescription<T>>(child, v);
                            break;

                        case "resetDrawDropOnDescription":
                            resetDrawOnDescription = sI.ConvertToBool(v);
                            break;

                        case "AddDrawActionToDescription":
                            addDrawActionToDescription = sI.ConvertToBool(v);
                            break;

                        case "overrideDrawDropOnDescription":
                            overrideDrawDropOnDescription = sI.ConvertToBool(v);
                            break;

                        // An unknown role is reported through the steerer; the other children are
                        // still processed if that call returns.
                        default:
                            sI.Steerer.Error("DocumentedCommandDropOnDescriptionFunctor<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }

                // Without a predicate child, the decision to draw is the constant flag for every
                // description.
                if (setDrawOnDescriptionFunctor == null)
                {
                    setDrawOnDescriptionFunctor = _ => setDrawOnDescription;
                }

                return (Functor<object, ViewControllerEventArgs, IDropOnDescription<T>>)((sender, eA) =>
                {
                    // The queried description is wrapped in a new DropOnDescription before
                    // additional values are set on it; when the query yields nothing, the code
                    // checks rVal for null.
                    DropOnDescription<T> rVal = DropOnDescription<T>.Create(eA.Info.Query(queryName, queryArg) as IDropOnDescription<T>);
                    if (rVal != null)
                    {
                        rVal.SetAdditionalValue("sender", sender);
                    }

                    DragEventArgs dEA = eA.OriginalEventArgs as DragEventArgs;

                    // The "Control" entry comes from the start-drag functor, so "OriginalSender"
                    // is recorded only for drags started there.
                    if (dEA != null && dEA.Data.GetDataPresent("Control") && rVal != null)
                    {
                        Control control = (Control)dEA.Data.GetData("Control");
                        rVal.SetAdditionalValue("OriginalSender", control);
                    }

                    // The draw step takes its description as argument, so when deferred it draws
                    // the description as changed by the effect functors, not the one computed
                    // here.
                    var myTransactionAction = new Action<IDropOnDescription<T>>((dOd2) =>
                    {
                        if (overrideDrawDropOnDescription || setDrawOnDescriptionFunctor(dOd2) == true)
                        {
                            // With override, the sender is always given a copy that records the
                            // predicate's answer in "DropOnDescriptionSet" and the reset flag in
                            // "DropOnDescriptionReset", leaving the decision to the drawing
                            // target; for example, with the predicate false, a description is
                            // still drawn with "DropOnDescriptionSet" false.
                            if (overrideDrawDropOnDescription == true)
                            {
                                DropOnDescription<T> dOD3 = DropOnDescription<T>.Create(dOd2);
                                dOD3.SetAdditionalValue("DropOnDescriptionSet", setDrawOnDescriptionFunctor(dOd2));
                                dOD3.SetAdditionalValue("DropOnDescriptionReset", resetDrawOnDescription);
                                dOd2 = dOD3;
                            }

                            // Senders that cannot draw a description are ignored.
                            IDrawDropOnDescriptionTarget<T> dDODT = sender as IDrawDropOnDescriptionTarget<T>;
                            if (dDODT != null)
                            {
                                dDODT.DrawDropOnDescription = dOd2;
                            }
                        }
                        else
                        {
                            // Without override and with the predicate false, the drawn description
                            // is cleared only when resetDrawDropOnDescription is set; otherwise
                            // the previous drawing remains.
                            if (resetDrawOnDescription == true)
                            {
                                IDrawDropOnDescriptionTarget<T> dDODT = sender as IDrawDropOnDescriptionTarget<T>;
                                if (dDODT != null)
                                {
                                    dDODT.DrawDropOnDescription = null;
                                }
                            }
                        }
                    });

                    // Deferring needs a description to carry the action; with a null description
                    // the step runs at once with null.
                    if (addDrawActionToDescription == true &&
                        rVal != null)
                    {
                        rVal.SetAdditionalValue("DrawDropOnDescriptionAction", myTransactionAction);
                    }
                    else
                    {
                        myTransactionAction(rVal);
                    }

                    return rVal;
                });
            });
            return dC;
        }

        /// <summary>
        /// Returns the command whose handler clears the drawn drop target on the sender, typically
        /// after a drag leaves or ends; senders that are not IDrawDropOnDescriptionTarget&lt;T&gt;
        /// are left alone.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand DocumentedCommandDrawDropOnDescriptionSetter<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that sets the DrawDropOnDescription of its first argument if it is a IDrawDropOnDescriptionTarget<" + typeof(T).ToString() + ">");
            dC.SetReturn<VoidFunctor<object, ViewControllerEventArgs>>("Functor that sets the DrawDropOnDescription of its first argument to null");
            dC.AddIndex("DragDrop", "IDrawDropOnDescriptionTarget");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                return (VoidFunctor<object, ViewControllerEventArgs>)((sender, eA) =>
                {
                    IDrawDropOnDescriptionTarget<T> drawDropOnDescriptionTarget = sender as IDrawDropOnDescriptionTarget<T>;
                    if (drawDropOnDescriptionTarget == null)
                    {
                        return;
                    }

                    drawDropOnDescriptionTarget.DrawDropOnDescription = null;
                });
            });
            return dC;
        }

        #region Special drop functor interpreter functions

        /// <summary>
        /// Return command whose functor sets the dropped elements through an <see cref="IProperty{T, bool}"/>.
        /// The property is given by the role "Property", the role "PropertyFunctor" or the attribute "FromDropOnDescription".
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetAddToSetFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that sets elements");
            dC.AddAttribute<string>("FromDropOnDescription", "Name to get relevant object from IDropOnDescription");
            dC.AddRole<IProperty<T, bool>>("Property", "IProperty represeting action when elements are dropped");
            dC.AddRole<Functor<IDropOnDescription<T>, VoidFunctor<IEnumerable<T>>>>("PropertyFunctor", "");
            dC.AddRole<Functor<IReadSet<T>, IEnumerable<T>>>("SetConverter", "Functor used to get the elements from the provided IReadSet");

            dC.SetReturn<VoidFunctor<IDropOnDescription<T>, IReadSet<T>>>("Functor representing action when elements are dropped on");
            dC.AddIndex("DragDrop", "Drop on", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                Functor<IDropOnDescription<T>, VoidFunctor<IEnumerable<T>>> setterFunctor = null;
                {
                    // With "FromDropOnDescription", the property is looked up on each drop from
                    // the named additional value of the description; if none converts to a
                    // property, the drop does nothing.
                    string name = sI.GetStringAttribute(node, "FromDropOnDescription", null);
                    if (name != null)
                    {
                        setterFunctor = ((dOD) =>
                        {
                            object dOO = null;
                            dOD.HasAdditionalValue(name, ref dOO);
                            var prop = sI.ConvertToIPropertyToBool<T>(node, dOO);

                            if (prop == null)
                            {
                                return (eN) =>
                                {
                                    return;
                                };
                            }

                            return SetterFromProperty<T>(sI, node, prop);
                        });
                    }
                }

                // By default the dropped set is used unchanged as the elements to set.
                Functor<IReadSet<T>, IEnumerable<T>> setConverter = (rS) =>
                {
                    return rS;
                };

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    switch (role)
                    {
                        // A Property or PropertyFunctor child replaces the setter chosen from the
                        // attribute; if several are given, the last one wins.
                        case "Property":
                            {
                                var prop = sI.ConvertToIPropertyToBool<T>(child, v);
                                var setter = SetterFromProperty<T>(sI, child, prop);

                                setterFunctor = (dOD) =>
                                {
                                    return setter;
                                };
                            }
                            break;

                        case "PropertyFunctor":
                            setterFunctor = GetAsSetterFunctor<T>(sI, child, v);
                            break;

                        case "SetConverter":
                            setConverter = GetAsSetConverterFunctor<T>(sI, child, v);
                            break;

                        default:
                            sI.Steerer.Error("GetAddToSetFunctorInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }

                // A null read set, from missing or unconvertible drag data, makes the drop a
                // no-op.
                return (VoidFunctor<IDropOnDescription<T>, IReadSet<T>>)((dropOnDesc, rS) =>
                {
                    if (rS == null)
                    {
                        return;
                    }

                    // The setter is resolved per drop, so a setter derived from the description
                    // can depend on the current target.
                    var settable = setterFunctor(dropOnDesc);
                    if (settable == null)
                    {
                        return;
                    }

                    settable(setConverter(rS));
                });
            });
            return dC;
        }

        /// <summary>
        /// The returned functor yields the object as left by HasAdditionalValue, which is null
        /// unless that call fills it.
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetAdditionalDropOnValueFunctorInterpreterFunction<T>()
        {
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that reads additional value from IDropOnDescription");
            dC.SetReturn<Functor<IDropOnDescription<T>, object>>("Functor that returns additional value in IDropOnDescription");
            dC.AddIndex("DragDrop", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                string name = null;
                return (Functor<IDropOnDescription<T>, object>)((dOD) =>
                {
                    object obj = null;
                    dOD.HasAdditionalValue(name, ref obj);
                    return obj;
                });
            });

            return dC;
        }

        /// <summary>
        /// Builds a predicate that answers whether the property could set any of the elements, with
        /// the same "OnlyNewValues" filter as SetterFromProperty.
        /// </summary>
        private static Functor<IEnumerable<T>, bool> CanSetFromProperty<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode node, IProperty<T, bool> prop)
        {
            bool onlyNewValues = sI.GetBoolAttribute(node, "OnlyNewValues", false);

            return (eN) =>
            {
                IEnumerable<T> elemsToSet = eN;

                if (onlyNewValues)
                {
                    var settable = prop.GetterFunction.Apply(eN);
                    elemsToSet = CompareEnumerables.Filter<T, bool>(eN, settable, (v, b) => !b);
                }

                // The first element whose settable answer is not definitely false, true or
                // unknown, gives true.
                foreach (var bspn1 in prop.SettableFunction.Apply(elemsToSet))
                {
                    if (!bspn1.IsFalse)
                    {
                        return true;
                    }
                }
                // An empty element sequence, for example when every element is filtered out as
                // already set, gives false.
                return false;
            };
        }

        /// <summary>
        /// Conversion is left to the interpreter; null means the value is not such a functor.
        /// </summary>
        private static Functor<IDropOnDescription<T>, Functor<IEnumerable<T>, bool>> GetAsCanSetFunctor<T>(BasicDataStructures.SimpleInterpreter.SimpleInterpreter sI, System.Xml.XmlNode child, object v)
        {
            Functor<IDropOnDescription<T>, Functor<IEnumerable<T>, bool>> result = sI.ConvertToFunctor<IDropOnDescription<T>, Functor<IEnumerable<T>, bool>>(child, v);

            if (result != null)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Return command whose functor decides if the dropped elements can be set through an <see cref="IProperty{T, bool}"/>.
        /// The property is given by the role "Property", the role "PropertyFunctor" or the attribute "FromDropOnDescription".
        /// </summary>
        public static BasicDataStructures.SimpleInterpreter.DocumentedCommand GetCanAddToSetFunctorInterpreterFunction<T>()
        {
            // Mirrors the add-to-set command, but builds the predicate used before dropping
            // instead of the action.
            BasicDataStructures.SimpleInterpreter.DocumentedCommand dC = new BasicDataStructures.SimpleInterpreter.DocumentedCommand("Return functor that decides if elements can be added");
            dC.AddAttribute<string>("FromDropOnDescription", "Name to get relevant object from IDropOnDescription");
            dC.AddRole<IProperty<T, bool>>("Property", "IProperty represeting action when elements are dropped");
            dC.AddRole<Functor<IDropOnDescription<T>, Functor<IEnumerable<T>, bool>>>("PropertyFunctor", "");

            dC.SetReturn<Functor<IDropOnDescription<T>, IReadSet<T>, bool>>("Functor representing action when elements are dropped on");
            dC.AddIndex("DragDrop", "Drop on", "IDropOnDescription");
            dC.SetFullCommandFunctor((sI, node) =>
            {
                Functor<IDropOnDescription<T>, Functor<IEnumerable<T>, bool>> canSetFunctor = null;
                {
                    // A description without a convertible property under the named value answers
                    // false for that drop.
                    string name = sI.GetStringAttribute(node, "FromDropOnDescription", null);
                    if (name != null)
                    {
                        canSetFunctor = ((dOD) =>
                        {
                            object dOO = null;
                            dOD.HasAdditionalValue(name, ref dOO);
                            var prop = sI.ConvertToIPropertyToBool<T>(node, dOO);

                            if (prop == null)
                            {
                                return (eN) =>
                                {
                                    return false;
                                };
                            }

                            return CanSetFromProperty<T>(sI, node, prop);
                        });
                    }
                }

                foreach (System.Xml.XmlNode child in node.ChildNodes)
                {
                    object v = sI.Interpret(child);
                    string role = sI.GetRoleAttribute(child);

                    switch (role)
                    {
                        // A Property or PropertyFunctor child replaces the predicate chosen from
                        // the attribute; the last such child wins.
                        case "Property":
                            {
                                var prop = sI.ConvertToIPropertyToBool<T>(child, v);
                                var canSetter = CanSetFromProperty<T>(sI, child, prop);

                                canSetFunctor = (dOD) =>
                                {
                                    return canSetter;
                                };
                            }
                            break;

                        case "PropertyFunctor":
                            canSetFunctor = GetAsCanSetFunctor<T>(sI, child, v);
                            break;

                        default:
                            sI.Steerer.Error("GetCanAddToSetFunctorInterpreterFunction<T>: Unexpected child role", sI.GetRoleAttribute(child), child);
                            break;
                    }
                }

                // A null read set refuses the drop, matching the add-to-set action, which ignores
                // it.
                return (Functor<IDropOnDescription<T>, IReadSet<T>, bool>)((dropOnDesc, rS) =>
                {
                    if (rS == null)
                    {
                        return false;
                    }

                    // A null predicate from the description refuses the drop as well.
                    var canSettable = canSetFunctor(dropOnDesc);
                    if (canSettable == null)
                    {
                        return false;
                    }

                    return canSettable(rS);
                });
            });
            return dC;
        }

        #endregion Special drop functor interpreter functions
    }
}
