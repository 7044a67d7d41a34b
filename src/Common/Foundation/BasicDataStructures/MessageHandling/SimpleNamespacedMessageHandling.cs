#pragma warning disable 1591

namespace torneTec.Common.Foundation.BasicDataStructures.MessageHandling
{
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.FundamentalTypes;

/// <summary>
/// Utility class for message handling, i.e.organizing of stuff and thread (and task) specific message context. Provider
/// for functors conforming with/to the methods of IMessageHandling.
/// An example for a message context is the "address chain" used to identify pins, blocks, etc.
/// </summary>
[ComVisible(false)]
public class SimpleNamespacedMessageHandling
{
    /// <summary>Instance of Functor<string, string, IList<Pair<string, object>> to create context.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>> createContextFunctor;

    /// <summary>Instance of Functor<string, string, IList<Pair<string, object>, IMessageContext> to create context.</summary>
    /// <remarks> Finally, this should be the only functor to create context. parentCxt==null indicates a root context.</remarks>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <param name="parentCtx">Any context which is the parent, i.e.in the hierarchy above the returned one. Can be null.</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> createContextFunctor1;

    /// <summary>Instance of Functor to peek the current context.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <returns>null if iMessageStackImpl is null, otherwise the head of iMessageStackImpl</returns>
    private Functor<string, string, IList<Pair<string, object>>, IMessageContext> peekContextFunctor;

    /// <summary>Instance of Functor to remove/pop context.</summary>
    private VoidFunctor<string, string, IList<Pair<string, object>>> popContextFunctor;

    /// <summary>Instance of Functor to push context.</summary>
    private VoidFunctor<string, string, IMessageContext, IList<Pair<string, object>>> pushContextFunctor;

    /// <summary>Instance of Functor for Info(..)</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>> infoFunctor;

    /// <summary>Instance of Functor for Info(..)</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <param name="msgCtx">The current context istsef.</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> infoFunctor1;

    /// <summary>Instance of Functor for Trace(..)</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>> traceFunctor;

    /// <summary>Instance of Functor for Trace(..)</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <param name="msgCtx">The current context istsef.</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> traceFunctor1;

    /// <summary>Instance of Functor to get the IMessageContextStack, i.e. the content of relevantMessageStackImpl.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    private Functor<string, string, IMessageContextStack> getMessageContextStackFunctor;

    /// <summary>Instance of Functor to set the IMessageContextStack, i.e. the content of relevantMessageStackImpl.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="mCS">The messag context stack.</param>
    private VoidFunctor<string, string, IMessageContextStack> setMessageContextStackFunctor;

    /// <summary>Instance of Functor to call before the first thread based context usage.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>> initializeThreadFunctor;

    /// <summary>Instance of Functor to call before the first thread based context usage.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <param name="msgCtx">The current context istsef.</param>
    private VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> initializeThreadFunctor1;

    /// <summary>Utility class for thread local data structures.</summary>
    private static ThreadLocal<Containers.LinkedList<IMessageContext>> relevantMessageStackImpl = new ThreadLocal<Containers.LinkedList<IMessageContext>>();

    /// <summary>Gets the relevant context call stack.</summary>
    /// <param name="callContextSlotName">A free to choose name, e.g. callContextSlotName="biCxt".</param>
    /// <returns>The message context stack.</returns>
    private Containers.LinkedList<IMessageContext> GetRelevantMessageStack(string callContextSlotName)
    {
        // The slot name is ignored here; every instance shares one static ThreadLocal, so each
        // thread has exactly one stack regardless of the name passed. A thread that never set a
        // value reads null.
        return relevantMessageStackImpl.Value;
    }

    /// <summary>Sets the relevant message context stack</summary>
    /// <param name="callContextSlotName">A free to choose name, e.g. callContextSlotName="biCxt".</param>
    /// <param name="messageStackImpl">The current message context stack.</param>
    private void SetRelevantMessageStack(string callContextSlotName, Containers.LinkedList<IMessageContext> messageStackImpl)
    {
        // Storing null clears the stack for the current thread only; other threads keep their own
        // value.
        relevantMessageStackImpl.Value = messageStackImpl;
    }

    /// <summary>
    /// Internal utility function to easier retrieve the current context.
    /// </summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <returns>PeekContext(labelNamespace, label, namedArgs).</returns>
    private IMessageContext GetCurrentContext(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        // Throws NullReferenceException if no peek functor was set, for example before
        // SetDefaultContextFunctors has run.
        return this.peekContextFunctor(labelNamespace, label, namedArgs);
    }

    /// <summary>
    /// Static means to ensure that only one functor is called and the right one. Prefers label only.
    /// This functions idenifies the correct functor and does the invocation. Independent from a concrete
    /// SimpleMessageHandling instance.
    /// </summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <param name="f">Baseline functor not dependent on a message context.</param>
    /// <param name="f1">Message context dependent functor.</param>
    private void CallCorrectFunctor(
        string labelNamespace,
        string label,
        IList<Pair<string, object>> namedArgs,
        VoidFunctor<string, string, IList<Pair<string, object>>> f,
        VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> f1)
    {
        // The plain functor wins over the context-dependent one. The setters always null the other
        // one, so normally at most one of the pair is set.
        if (f != null)
        {
            f(labelNamespace, label, namedArgs);
            return;
        }
        if (f1 != null)
        {
            // The current context is peeked only on this branch, so a plain functor never triggers
            // the peek or its thread initialization.
            f1(labelNamespace, label, namedArgs, this.GetCurrentContext(labelNamespace, label, namedArgs));
            return;
        }
        // nothing to do...
        return;
    }

    /// <summary>IMessageHandling factory method. Will delegate the request to the factory provided by this class.</summary>
    /// <param name="labelNamespace">The store-able name space.</param>
    /// <returns>The SimpleMessageHandling.</returns>
    public IMessageHandling CreateMessageHandling(string labelNamespace)
    {
        return new SimpleMessageHandling(labelNamespace, this);
    }

    /// <summary>Instantiates the message handling factory.</summary>
    public void InitializeMessageHandlingFactory()
    {
        // Registers this instance's factory method globally, so every later request for message
        // handling is served by this instance.
        MessageHandlingFactory.SetMessageHandlingFunctor(CreateMessageHandling);
    }

    /// <summary>Utility function to reuse part of the defaul implementation within inheriting classes.</summary>
    /// <param name="callContextSlotName">The threadlocal context slot name.</param>
    /// <param name="contextCreator">The functor where logic for context creation could be overwritten.</param>
    /// <param name="contextCloser">The functor where logic for context terimation could be overwritten.</param>
    public void SetDefaultContextFunctors(
        string callContextSlotName,
        Functor<string, string, IList<Pair<string, object>>, IMessageContext, IMessageContext> contextCreator,
        VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> contextCloser)
    {
        // A null closer is replaced by a no-op so the pop delegate can call it unconditionally.
        if (contextCloser == null)
        {
            contextCloser = delegate (string a, string b, IList<Pair<string, object>> c, IMessageContext d) { };
        }

        // peekContextFunctor
        Functor<string, string, IList<Pair<string, object>>, IMessageContext> peekContextFunctor =
            delegate (string namespce, string label, IList<Pair<string, object>> args)
            {
                Containers.LinkedList<IMessageContext> messageStackImpl = GetRelevantMessageStack(callContextSlotName);
                // A non-null list means this thread already has a stack; its head is the innermost
                // context.
                if (messageStackImpl != null)
                {
                    return messageStackImpl.Payload;
                }
                else
                {
                    // On a thread with no stack, thread initialization is asked for once through
                    // the "Foundation" handling instance, which is expected to install a stack,
                    // and then the slot is read again.
                    MessageHandlingFactory.GetMessageHandlingInstance("Foundation")
                        .InitializeThread("SimpleNamespacedMessageHandling.PeekMsgtxtFunctor");
                    messageStackImpl = GetRelevantMessageStack(callContextSlotName);
                    if (messageStackImpl != null)
                    {
                        return messageStackImpl.Payload;
                    }
                    else
                    {
                        // Still no stack after initialization, so callers must accept null as "no
                        // current context".
                        return null;
                    }
                }
            };
        SetPeekContextFunctor(peekContextFunctor);

        // popContextFunctor
        VoidFunctor<string, string, IList<Pair<string, object>>> popContextFunctor =
            delegate (string namespce, string label, IList<Pair<string, object>> args)
            {
                // Throws NullReferenceException when popping on a thread with no stack; pops must
                // match earlier pushes on the same thread.
                Containers.LinkedList<IMessageContext> messageStackImpl = GetRelevantMessageStack(callContextSlotName);
                // The closer sees the context before it is removed, so it can still use it as the
                // current one.
                contextCloser(namespce, label, args, messageStackImpl.Payload);
                // Popping just moves the slot to the tail; the removed node is not changed, so
                // earlier snapshots taken through GetMessageContextStack still include it.
                SetRelevantMessageStack(callContextSlotName, messageStackImpl.Tail);
            };
        SetPopContextFunctor(popContextFunctor);

        // pushContextFunctor
        VoidFunctor<string, string, IMessageContext, IList<Pair<string, object>>> pushContextFunctor =
            delegate (string namespce, string label, IMessageContext msgCxt, IList<Pair<string, object>> args)
            {
                Containers.LinkedList<IMessageContext> messageStackImpl = GetRelevantMessageStack(callContextSlotName);
                // Push prepends a new node to the existing list without altering it, so the stack
                // is persistent: old heads remain valid snapshots. Pushing onto an empty thread
                // gives a one-element list whose tail is null.
                messageStackImpl = new Containers.LinkedList<IMessageContext>(msgCxt, messageStackImpl);
                SetRelevantMessageStack(callContextSlotName, messageStackImpl);
            };
        SetPushContextFunctor(pushContextFunctor);

        // createContextFunctor
        VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> createContextFunctor =
            delegate (string namespce, string label, IList<Pair<string, object>> args, IMessageContext parentCxt)
            {
                // The parent comes from the caller; CallCorrectFunctor passes the current head, so
                // a new context is created under the current one and then becomes the head itself.
                IMessageContext msgCxt = contextCreator(namespce, label, args, parentCxt);
                pushContextFunctor(namespce, label, msgCxt, args);
            };
        SetCreateContextFunctor(createContextFunctor);

        // getMessageContextStackFunctor
        Functor<string, string, IMessageContextStack> getMessageContextStackFunctor =
            delegate (string namespce, string label)
            {
                Containers.LinkedList<IMessageContext> messageStackImpl = GetRelevantMessageStack(callContextSlotName);
                // The wrapper holds the current list node, not a copy; since pushes and pops never
                // mutate nodes, it keeps the state of this moment.
                return new MessageStack(namespce, label, messageStackImpl);
            };
        SetGetMessageContextStackFunctor(getMessageContextStackFunctor);

        // setMessageContextStackFunctor
        VoidFunctor<string, string, IMessageContextStack> setMessageContextStackFunctor =
            delegate (string namespce, string label, IMessageContextStack msgCxtStack)
            {
                // The cast throws InvalidCastException for any IMessageContextStack not created by
                // MessageStack.
                MessageStack ms = (MessageStack)msgCxtStack;
                // Restoring a stack replaces this thread's whole context chain with the saved one,
                // including null.
                SetRelevantMessageStack(callContextSlotName, ms.StackImpl);
            };
        SetSetMessageContextStackFunctor(setMessageContextStackFunctor);
    }

    /// <summary>Utility function to easen the need to write wrapper functions changing the order of parameters.</summary>
    /// <param name="infoFunctorFunctor">Just throw anything away except the functor you need.</param>
    public void SetDefaultInfoFunctor(
        Functor<IMessageContext, VoidFunctor<string, string, IList<Pair<string, object>>>> infoFunctorFunctor)
    {
        VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> infoFunctor =
            delegate (string namespce, string label, IList<Pair<string, object>> args, IMessageContext msgCxt)
            {
                // The outer functor is asked per call, so the context decides which info output
                // receives the message.
                infoFunctorFunctor(msgCxt)(namespce, label, args);
            };
        SetInfoFunctor(infoFunctor);
    }

    /// <summary>Sets the first create context functor.</summary>
    /// <param name="f">A non null functor to become the new createContextFunctor.</param>
    public void SetCreateContextFunctor(VoidFunctor<string, string, IList<Pair<string, object>>> f)
    {
        // Setting one variant clears the other, keeping at most one active for CallCorrectFunctor.
        this.createContextFunctor = f;
        this.createContextFunctor1 = null;
    }

    /// <summary>Sets the second create context functor.</summary>
    /// <param name="f">A non null functor to become the new createContextFunctor.</param>
    public void SetCreateContextFunctor(VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> f)
    {
        this.createContextFunctor = null;
        this.createContextFunctor1 = f;
    }

    /// <summary>Sets the peek context functor.</summary>
    /// <param name="f">A non null functor to become the new peekContextFunctor.</param>
    public void SetPeekContextFunctor(Functor<string, string, IList<Pair<string, object>>, IMessageContext> f)
    {
        this.peekContextFunctor = f;
    }

    /// <summary>Sets the pop context functor.</summary>
    /// <param name="f">A non null functor to become the new popContextFunctor.</param>
    public void SetPopContextFunctor(VoidFunctor<string, string, IList<Pair<string, object>>> f)
    {
        this.popContextFunctor = f;
    }

    /// <summary>Sets the push context functor.</summary>
    /// <param name="f">A non null functor to become the new pushContextFunctor.</param>
    public void SetPushContextFunctor(VoidFunctor<string, string, IMessageContext, IList<Pair<string, object>>> f)
    {
        this.pushContextFunctor = f;
    }

    /// <summary>Sets the get message context stack functor.</summary>
    /// <param name="f">A non null functor to become the new getMessageContextStackFunctor.</param>
    public void SetGetMessageContextStackFunctor(Functor<string, string, IMessageContextStack> f)
    {
        this.getMessageContextStackFunctor = f;
    }

    /// <summary>Sets the set message context stack functor.</summary>
    /// <param name="f">A non null functor to become the new setMessageContextStackFunctor.</param>
    public void SetSetMessageContextStackFunctor(VoidFunctor<string, string, IMessageContextStack> f)
    {
        this.setMessageContextStackFunctor = f;
    }

    /// <summary>Sets the first info functor.</summary>
    /// <param name="f">A non null functor to become the new infoFunctor.</param>
    public void SetInfoFunctor(VoidFunctor<string, string, IList<Pair<string, object>>> f)
    {
        this.infoFunctor = f;
        this.infoFunctor1 = null;
    }

    /// <summary>Sets the second info functor.</summary>
    /// <param name="f">A non null functor to become the new infoFunctor.</param>
    public void SetInfoFunctor(VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> f)
    {
        this.infoFunctor = null;
        this.infoFunctor1 = f;
    }

    /// <summary>Sets the first trace functor.</summary>
    /// <param name="f">A non null functor to become the new traceFunctor.</param>
    public void SetTraceFunctor(VoidFunctor<string, string, IList<Pair<string, object>>> f)
    {
        this.traceFunctor = f;
        this.traceFunctor1 = null;
    }

    /// <summary>Sets the second trace functor.</summary>
    /// <param name="f">A non null functor to become the new traceFunctor.</param>
    public void SetTraceFunctor(VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> f)
    {
        this.traceFunctor = null;
        this.traceFunctor1 = f;
    }

    /// <summary>Sets the first initialize thread functor.</summary>
    /// <param name="f">A non null functor to become the new initializeThreadFunctor.</param>
    public void SetInitializeThreadFunctor(VoidFunctor<string, string, IList<Pair<string, object>>> f)
    {
        this.initializeThreadFunctor = f;
        this.initializeThreadFunctor1 = null;
    }

    /// <summary>Sets the second initialize thread functor.</summary>
    /// <param name="f">A non null functor to become the new initializeThreadFunctor.</param>
    public void SetInitializeThreadFunctor(VoidFunctor<string, string, IList<Pair<string, object>>, IMessageContext> f)
    {
        this.initializeThreadFunctor = null;
        this.initializeThreadFunctor1 = f;
    }

    /// <summary>Invokation of the right createContextFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void CreateContext1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        CallCorrectFunctor(labelNamespace, label, namedArgs, this.createContextFunctor, this.createContextFunctor1);
    }

    /// <summary>Invokation of the right peekContextFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    /// <returns>The peekContextFunctor(labelNamespace, label, namedArgs).</returns>
    public IMessageContext PeekContext1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        return this.GetCurrentContext(labelNamespace, label, namedArgs);
    }

    /// <summary>Invokation of the right popContextFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void PopContext1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        // Unlike create, info and trace, pop and push have no alternative variant and throw if
        // unset.
        this.popContextFunctor(labelNamespace, label, namedArgs);
    }

    /// <summary>Invokation of the right pushContextFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="context">A non null unique instance.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void PushContext1(string labelNamespace, string label, IMessageContext context, IList<Pair<string, object>> namedArgs)
    {
        this.pushContextFunctor(labelNamespace, label, context, namedArgs);
    }

    /// <summary>Invokation of the getMessageContextStackFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <returns>The getMessageContextStackFunctor.</returns>
    public IMessageContextStack GetMessageContextStack(string labelNamespace, string label)
    {
        return this.getMessageContextStackFunctor(labelNamespace, label);
    }

    /// <summary>Invokation of the setMessageContextStackFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="mCS">A not null context stack.</param>
    public void SetMessageContextStack(string labelNamespace, string label, IMessageContextStack mCS)
    {
        this.setMessageContextStackFunctor(labelNamespace, label, mCS);
    }

    /// <summary>Invokation of the right infoFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void Info1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        CallCorrectFunctor(labelNamespace, label, namedArgs, this.infoFunctor, this.infoFunctor1);
    }

    /// <summary>Invokation of the right traceFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void Trace1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        CallCorrectFunctor(labelNamespace, label, namedArgs, this.traceFunctor, this.traceFunctor1);
    }

    /// <summary>Invokation of the right initializeThreadFunctor.</summary>
    /// <param name="labelNamespace"> A store-able name space.</param>
    /// <param name="label">Store-able label.</param>
    /// <param name="namedArgs">Store-able context information. Avoid anything device bound!</param>
    public void InitializeThread1(string labelNamespace, string label, IList<Pair<string, object>> namedArgs)
    {
        CallCorrectFunctor(labelNamespace, label, namedArgs, this.initializeThreadFunctor, this.initializeThreadFunctor1);
    }

    /// <summary>Provides means to easier setup a new instance of IMessageContextStack in this implementation context.</summary>
    public class MessageStack : IMessageContextStack, System.IDisposable
    {
        private string labelNamespace;
        private string label;
        private Containers.LinkedList<IMessageContext> stackImpl;

        /// <summary>Initializes a new instance of the MessageStack class.</summary>
        /// <param name="labelNamespace"> A store-able name space.</param>
        /// <param name="label">Store-able label.</param>
        /// <param name="stackImpl">A storeable message context.</param>
        public MessageStack(string labelNamespace, string label, Containers.LinkedList<IMessageContext> stackImpl)
        {
            this.labelNamespace = labelNamespace;
            this.label = label;
            this.stackImpl = stackImpl;
        }

        /// <summary>Gets the described store-able message context.</summary>
        public Containers.LinkedList<IMessageContext> StackImpl
        {
            get { return this.stackImpl; }
        }

        /// <summary>
        /// Disposing does nothing; the wrapped list stays in use if it was restored into a thread.
        /// </summary>
        public void Dispose()
        {
            // No cleanup needed.
        }
    }
}
}
#pragma warning restore 1591
