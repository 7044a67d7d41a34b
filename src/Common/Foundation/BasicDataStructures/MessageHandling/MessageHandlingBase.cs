/*
 * Turns params-array message calls into list-based abstract hooks: each public convenience method
 * passes its label and named arguments unchanged to the matching method with the "1" suffix, which
 * subclasses implement. BeginInvokeForwardMessageStack reads the caller's current message context
 * stack for a label and then schedules work on the thread pool. Before it runs the functor, it
 * installs that stack on the worker thread, so the background work runs with the caller's stack
 * for that label.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.MessageHandling
{
    [ComVisible(false)]
    public abstract class MessageHandlingBase : IMessageHandling
    {
        public abstract void CreateContext1(string label, IList<Pair<string, object>> namedArgs);
        public abstract IMessageContext PeekContext1(string label, IList<Pair<string, object>> namedArgs);
        public abstract void PopContext1(string label, IList<Pair<string, object>> namedArgs);
        public abstract void PushContext1(string label, IMessageContext context, IList<Pair<string, object>> namedArgs);
        public abstract void Info1(string label, IList<Pair<string, object>> namedArgs);
        public abstract void Trace1(string label, IList<Pair<string, object>> namedArgs);

        #region Additional methods
        public abstract IMessageContextStack GetCurrentMessageContextStack(string label);
        public abstract void SetMessageContextStack(string label, IMessageContextStack msgCxtStack);
        public abstract void  InitializeThread1(string label, IList<Pair<string, object>> namedArgs);


        #endregion

        /// <summary>
        /// A params array already implements IList, so it is handed over as is; when no named
        /// arguments are written, C# passes an empty array rather than null.
        /// </summary>
        public void CreateContext(string label, params Pair<string, object>[] namedArgs) { CreateContext1(label, namedArgs); }
        public IMessageContext PeekContext(string label, params Pair<string, object>[] namedArgs) { return PeekContext1(label, namedArgs); }
        public void PopContext(string label, params Pair<string, object>[] namedArgs) { PopContext1(label, namedArgs); }
        public void PushContext(string label, IMessageContext context, params Pair<string, object>[] namedArgs) { PushContext1(label, context, namedArgs); }
        public void Info(string label, params Pair<string, object>[] namedArgs) { Info1(label, namedArgs); }
        public void Trace(string label, params Pair<string, object>[] namedArgs) { Trace1(label, namedArgs); }
        /// <summary>
        /// The returned Task serves as the IAsyncResult, and an exception thrown by f is captured
        /// in that task.
        /// </summary>
        public virtual IAsyncResult BeginInvokeForwardMessageStack(string label, VoidFunctor f, AsyncCallback asyncCallback)
        {
            // The stack has to be read here, on the calling thread; reading it inside the lambda
            // would read it on the worker thread instead.
            IMessageContextStack mCS = GetCurrentMessageContextStack(label);
            // The stack is set before f runs, so f runs with the captured stack.
            return System.Threading.Tasks.Task.Run(() => { SetMessageContextStack(label, mCS); f(); });
        }

        public void InitializeThread(string label, params Pair<string, object>[] namedArgs) { InitializeThread1(label, namedArgs); }
    }
}
