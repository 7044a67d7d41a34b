#region Using Directives

using System;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Holds the handlers of an event and connects its owner upstream only while someone listens:
    /// ConnectFunctor runs when the first handler arrives, UnConnectFunctor when the last one leaves.
    /// A struct, so a field of this type is usable without being assigned; its state is created on
    /// first use (or by new) and then shared by all copies.
    /// </summary>
    [ComVisible(false)]
    public struct EventWrapper<TSender, TArgs> : IDisposable
    {
        private sealed class State
        {
            internal VoidFunctor<TSender, TArgs> Handlers;
            internal VoidFunctor<object> Connect;
            internal VoidFunctor<object> UnConnect;
            internal bool Connected;
            internal bool IgnoreEventHandlers;
        }

        private State m_State;

        public EventWrapper()
        {
            m_State = new State();
        }

        private State S
        {
            get
            {
                if (m_State == null)
                    m_State = new State();
                return m_State;
            }
        }

        /// <summary>
        /// Called with null when the first handler is connected.
        /// </summary>
        public VoidFunctor<object> ConnectFunctor
        {
            get { return m_State == null ? null : m_State.Connect; }
            set { lock (S) { m_State.Connect = value; } }
        }

        /// <summary>
        /// Called with null when the last handler is removed.
        /// </summary>
        public VoidFunctor<object> UnConnectFunctor
        {
            get { return m_State == null ? null : m_State.UnConnect; }
            set { lock (S) { m_State.UnConnect = value; } }
        }

        public void SetConnectFunctors(VoidFunctor<object> connect, VoidFunctor<object> unConnect)
        {
            lock (S)
            {
                m_State.Connect = connect;
                m_State.UnConnect = unConnect;
            }
        }

        public void AddConnectFunctors(VoidFunctor<object> connect, VoidFunctor<object> unConnect)
        {
            lock (S)
            {
                m_State.Connect += connect;
                m_State.UnConnect += unConnect;
            }
        }

        public void ClearConnectionFunctors()
        {
            SetConnectFunctors(null, null);
        }

        /// <summary>
        /// While set, added handlers are dropped and nothing is raised: for objects that never change.
        /// </summary>
        public bool IgnoreEventHandlers
        {
            get { return m_State != null && m_State.IgnoreEventHandlers; }
            set { S.IgnoreEventHandlers = value; }
        }

        public bool HasEventHandlers
        {
            get { return m_State != null && m_State.Handlers != null; }
        }

        public event VoidFunctor<TSender, TArgs> Event
        {
            add { ConnectEventHandler(value); }
            remove { UnConnectEventHandler(value); }
        }

        public void ConnectEventHandler(VoidFunctor<TSender, TArgs> handler)
        {
            TryConnectEventHandler(handler);
        }

        public void UnConnectEventHandler(VoidFunctor<TSender, TArgs> handler)
        {
            TryUnConnectEventHandler(handler);
        }

        /// <summary>
        /// Returns false when the handler was not added (null, or handlers are ignored).
        /// </summary>
        public bool TryConnectEventHandler(VoidFunctor<TSender, TArgs> handler)
        {
            State s = S;
            lock (s)
            {
                if (handler == null || s.IgnoreEventHandlers)
                    return false;
                s.Handlers += handler;
                EnsureConnected(s);
                return true;
            }
        }

        /// <summary>
        /// Returns false when the handler was not connected.
        /// </summary>
        public bool TryUnConnectEventHandler(VoidFunctor<TSender, TArgs> handler)
        {
            State s = m_State;
            if (s == null || handler == null)
                return false;
            lock (s)
            {
                if (s.Handlers == null)
                    return false;
                int count = s.Handlers.GetInvocationList().Length;
                s.Handlers -= handler;
                if (s.Handlers == null)
                    Disconnect(s);
                return s.Handlers == null || s.Handlers.GetInvocationList().Length != count;
            }
        }

        public void RaiseEvent(TSender sender, TArgs eA)
        {
            State s = m_State;
            if (s == null)
                return;
            VoidFunctor<TSender, TArgs> handlers;
            lock (s)
            {
                if (s.IgnoreEventHandlers)
                    return;
                handlers = s.Handlers;
            }
            if (handlers != null)
                handlers(sender, eA);
        }

        /// <summary>
        /// Unconnects upstream, keeping the handlers; EnsureConnected connects again.
        /// </summary>
        public void Disconnect()
        {
            State s = m_State;
            if (s != null)
                lock (s)
                    Disconnect(s);
        }

        /// <summary>
        /// Connects upstream when there are handlers and it is not connected yet.
        /// </summary>
        public void EnsureConnected()
        {
            State s = m_State;
            if (s != null)
                lock (s)
                    EnsureConnected(s);
        }

        /// <summary>
        /// Runs update when hasHandlers tells that handlers are connected, under the lock of this wrapper.
        /// </summary>
        public void ModifyConnection(Functor<bool> hasHandlers, VoidFunctor update)
        {
            lock (S)
            {
                if (hasHandlers())
                    update();
            }
        }

        /// <summary>
        /// Drops all handlers, unconnects upstream and forgets the connect functors.
        /// </summary>
        public void Dispose()
        {
            State s = m_State;
            if (s == null)
                return;
            lock (s)
            {
                Disconnect(s);
                s.Handlers = null;
                s.Connect = null;
                s.UnConnect = null;
            }
        }

        private static void EnsureConnected(State s)
        {
            if (s.Connected || s.Handlers == null)
                return;
            s.Connected = true;
            if (s.Connect != null)
                s.Connect(null);
        }

        private static void Disconnect(State s)
        {
            if (!s.Connected)
                return;
            s.Connected = false;
            if (s.UnConnect != null)
                s.UnConnect(null);
        }
    }
}
