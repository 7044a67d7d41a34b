/*
 * Hands out IMessageHandling instances per label namespace through a functor registered once at
 * startup. Until that registration, GetMessageHandlingInstance builds an EmergencyMessageHandling
 * for each call. These keep only Info messages, in one static buffer shared by all such instances.
 * The first SetMessageHandlingFunctor call that finds no functor stores it and replays the
 * buffered Infos through instances from that functor, inside a context opened before the replay
 * and popped after it. Later registrations are rejected and only reported as an Info.
 */
using Microsoft.CodeAnalysis;
using torneTec.Common.Foundation;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class MessageHandlingFactory
        {
            #region fields

            /// <summary>
            /// Stays null until a non-null functor is registered; while it is null, every instance
            /// request gets a fresh emergency handler.
            /// </summary>
            static Functor<string, IMessageHandling> messageHandlingFunctor;

            #endregion

            #region methods

            /// <summary>
            /// Only the first registration takes effect. The field is assigned before the replay,
            /// so each GetMessageHandlingInstance call inside the loop already goes through f, and
            /// each buffered Info is re-sent under the namespace it was originally logged with.
            /// </summary>
            public static void SetMessageHandlingFunctor(Functor<string, IMessageHandling> f)
            {
                if (messageHandlingFunctor is null)
                {
                    messageHandlingFunctor = f;
                    if (EmergencyMessageHandling.Infos.Any())
                    {
                        // The replay is bracketed on this one instance by CreateContext before the
                        // loop and PopContext after it.
                        var mH = GetMessageHandlingInstance("Foundation.BasicDataStructureInterfaces");

                        mH.CreateContext($"Infos sent before {nameof(MessageHandlingFactory)} was initialized");
                        foreach (var i in EmergencyMessageHandling.Infos)
                        {
                            // Item1 is the label namespace, Item2 the label and Item3 the named
                            // arguments, exactly as Info1 recorded them.
                            GetMessageHandlingInstance(i.Item1).Info1(i.Item2, i.Item3);
                        }
                        mH.PopContext($"All Infos sent before {nameof(MessageHandlingFactory)} was initialized resent");
                    }
                }
                else
                {
                    // A repeated registration leaves the first functor in place; the attempt is
                    // logged through that functor, with the rejected functor as a named argument.
                    var mH = GetMessageHandlingInstance("Foundation.BasicDataStructureInterfaces");
                    mH.Info("Tried to register MessageHandlingFunctor again", mH.Arg("Functor", f));
                }
            }

            /// <summary>
            /// Returns whatever the registered functor yields for labelNamespace; with none
            /// registered, it returns a new EmergencyMessageHandling bound to that namespace.
            /// </summary>
            public static IMessageHandling GetMessageHandlingInstance(string labelNamespace)
            {
                if (messageHandlingFunctor != null)
                    return messageHandlingFunctor.Invoke(labelNamespace);
                else return new EmergencyMessageHandling(labelNamespace);
            }

            #endregion

            #region parallel implementation of MessageHandling-types

            /// <summary>
            /// Fallback used before registration. Info and Info1 are the only methods that retain
            /// anything. Context and trace calls do nothing or return empty placeholder objects,
            /// while BeginInvokeForwardMessageStack and InitializeThread throw
            /// NotImplementedException.
            /// </summary>
            class EmergencyMessageHandling : IMessageHandling
            {
                /// <summary>
                /// Static, so it is shared by all emergency instances; entries are (namespace,
                /// label, named arguments) in the order Info1 appended them.
                /// </summary>
                public static IEnumerable<Tuple<string, string, IList<Pair<string, object>>>> Infos => infos;
                static IList<Tuple<string, string, IList<Pair<string, object>>>> infos = new List<Tuple<string, string, IList<Pair<string, object>>>>();

                public EmergencyMessageHandling(string labelNamespace)
                    => this.labelNamespace = labelNamespace;

                string labelNamespace;

                public void CreateContext1(string label, IList<Pair<string, object>> namedArgs)
                { }
                public void CreateContext(string label, params Pair<string, object>[] namedArgs)
                    => CreateContext1(label, namedArgs);

                public IMessageContext PeekContext1(string label, IList<Pair<string, object>> namedArgs)
                {
                    return new EmergencyContext();
                }
                public IMessageContext PeekContext(string label, params Pair<string, object>[] namedArgs)
                => PeekContext1(label, namedArgs);

                public void PopContext1(string label, IList<Pair<string, object>> namedArgs)
                { }
                public void PopContext(string label, params Pair<string, object>[] namedArgs)
                => PopContext1(label, namedArgs);

                public void PushContext1(string label, IMessageContext context, IList<Pair<string, object>> namedArgs)
                { }
                public void PushContext(string label, IMessageContext context, params Pair<string, object>[] namedArgs)
                => PushContext1(label, context, namedArgs);

                public IMessageContextStack GetCurrentMessageContextStack(string label)
                {
                    return new EmergencyContextStack();
                }

                public void SetMessageContextStack(string label, IMessageContextStack msgCxtStack)
                { }

                /// <summary>
                /// Appends under a lock on the list, so Info calls from several threads do not
                /// interleave inside List.Add; the namedArgs list is kept by reference, not copied.
                /// </summary>
                public void Info1(string label, IList<Pair<string, object>> namedArgs)
                {
                    lock (infos)
                        infos.Add(Tuple.Create(labelNamespace, label, namedArgs));
                }
                /// <summary>
                /// The params array passed here is the list that ends up stored in the buffer.
                /// </summary>
                public void Info(string label, params Pair<string, object>[] namedArgs)
                => Info1(label, namedArgs);

                public void Trace1(string label, IList<Pair<string, object>> namedArgs)
                { }
                public void Trace(string label, params Pair<string, object>[] namedArgs)
                => Trace1(label, namedArgs);

                public IAsyncResult BeginInvokeForwardMessageStack(string label, VoidFunctor f, AsyncCallback asyncCallback)
                {
                    throw new NotImplementedException();
                }

                public void InitializeThread1(string label, IList<Pair<string, object>> namedArgs)
                {
                    throw new NotImplementedException();
                }
                public void InitializeThread(string label, params Pair<string, object>[] namedArgs)
                => InitializeThread1(label, namedArgs);
            }

            /// <summary>
            /// Dispose does nothing, so returned stacks and contexts can sit in using blocks
            /// without effect.
            /// </summary>
            sealed class EmergencyContextStack : IMessageContextStack
                {
                    #region IDisposable implementation

                    public void Dispose()
                    { }

                    #endregion
                }

            class EmergencyContext : IMessageContext
                {
                    #region IDisposable implementation

                    public void Dispose()
                    { }

                    #endregion
                }
            #endregion
        }
}
