/*
 * Builds a forest over generic objects, where each node's children come from GetChildren1 with a
 * fixed hierarchy name and extra arguments. Reading a node's children hands that node to an
 * exposed-objects manager, whose expose functor subscribes the forest's handler to the node's
 * Changed event. The manager's IgnoreExpose flag is cleared only while the forest's own Changed
 * event has a listener. When any exposed object changes, all subscriptions are dropped and the
 * forest raises a change with null args.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest {

	/// <summary>
	/// Generic item forest
	/// </summary>
	/// <typeparam name="T">The type of the node in this IForest instance.</typeparam>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class GenericObjectForest<T> : BasicForest<T>
	{
		#region Private members ---------------


		/// <summary>
		/// Passed together with m_AddArgs to GetChildren1 on every child lookup.
		/// </summary>
		private string m_HierarchyName;

		/// <summary>
		/// The Args for GetChildren(hiearchyName,addArgs) of the OI managed infrastructure.
		/// </summary>
		private IList m_AddArgs;

		/// <summary>
		/// The object carying all exposed generic objects.
		/// </summary>
		private ExposedObjectsManager<IGenericObject> m_ExposedObjectsManager;

		/// <summary>
		/// The handler.
		/// </summary>
		private readonly VoidFunctor<object, GenericObjectChangedEventArgs> eventHandler;

		#endregion

		/// <summary>
		/// Called by GetForest Factories
		/// </summary>
		public GenericObjectForest(string hierarchyName, IList addArgs)
		{
			this.m_HierarchyName = hierarchyName;
			this.m_AddArgs = addArgs;
			m_ExposedObjectsManager = new ExposedObjectsManager<IGenericObject>();
			m_ExposedObjectsManager.ExposeFunctor = Expose;
			m_ExposedObjectsManager.UnExposeFunctor = UnExpose;
			m_ExposedObjectsManager.IgnoreExpose = true;
			// The handler is static and receives this forest as its third argument through the
			// helper, and it reaches the manager through that argument.
			eventHandler = EventHandlerHelper.Create<object, GenericObjectChangedEventArgs, GenericObjectForest<T>>(GenericObjectChangedEventHandler, this);
			// Connecting clears IgnoreExpose. Disconnecting first drops every subscription and
			// then sets the flag back, so no objects stay subscribed without a listener.
			ChangedWrapper.ConnectFunctor = delegate { m_ExposedObjectsManager.IgnoreExpose = false; };
			ChangedWrapper.UnConnectFunctor = delegate { m_ExposedObjectsManager.UnExposeAll (); m_ExposedObjectsManager.IgnoreExpose = true; };
        }

        #region Overridden methods

        public override IEnumerable<T> Children(T t)
        {
            // Nodes that are not IGenericObject count as having no children.
            var genericObject = t as IGenericObject;
            if (genericObject == null)
            {
                return new EmptyEnumerable<T>();
            }
            // The node is exposed before its children are returned, so a later change on this
            // parent triggers a refresh.
            m_ExposedObjectsManager.Expose(genericObject);
            return WrapTypelessEnumerable<T>.Create(genericObject.GetChildren1(m_HierarchyName, m_AddArgs));
        }
        #endregion

        #region Event Handlers

        private void Expose (IGenericObject gO)
        {
            gO.Changed += eventHandler;
        }

        private void UnExpose (IGenericObject gO)
        {
            gO.Changed -= eventHandler; 
        }


        private static void GenericObjectChangedEventHandler(object sender, GenericObjectChangedEventArgs eA, GenericObjectForest <T> weakThis)
        {
            // Every subscription is dropped before raising, so objects are subscribed again only
            // as listeners re-read children.
            weakThis.m_ExposedObjectsManager.UnExposeAll();
            weakThis.RaiseEvent(null);
        }
        #endregion

        #region ToString
        /// <summary>
        /// Overload from implicit Object with additional information
        /// </summary>
        /// <returns>The String</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("GenericObjectForest(");
            DebugHelper.AppendDebugInfo(this, sb, true);
            sb.Append(")");
            return sb.ToString();
        }
        #endregion
    }
}
