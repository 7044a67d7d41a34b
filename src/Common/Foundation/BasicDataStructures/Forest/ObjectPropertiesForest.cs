using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
	
namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    /// <summary>
    /// Forest whose children of a node are built from the properties of the object behind the node.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObjectPropertiesForest<T> : BasicForest<T>
    {
        #region Private fields
        /// <summary>
        /// The set of member variables to enumerate.
        /// </summary>
        private BindingFlags m_BindingFlags;
        /// <summary>
        /// Used to retrieve a "recognizable" object from node T
        /// (e.g. a pair of an underlying project and the user invoked Click,
        /// which can be enumerated for plugable implementations of commands, etc.)
        /// </summary>
        private Functor<T, object> m_GetAsObjectFunctor;
        /// <summary>
        /// Used to build nodes, which are then extracted by GetAsObjectFunctor 
        /// when enumerated next time.
        /// </summary>
        private Functor<T, object, PropertyInfo, T> m_GetAsNodeFunctor;
        #endregion

        #region Private methods
        /// <summary>
        /// Per default the node itself is the object whose properties are enumerated;
        /// nodes built as pairs of object and property are not enumerated further.
        /// </summary>
        private object GetAsObjectDefaultFunctor(T t)
        {
            // A node that is itself an object/property pair yields no object, so default-built
            // children stay leaves and the tree stops one level below a plain object.
            if (t as Pair<object, PropertyInfo> != null)
            {
                return null;
            }
            else
            {
                return t;
            }
        }
        /// <summary>
        /// The default behavior for GetAsNodeDefaultFunctor essentially puts
        /// both arguments as keys for the new node of type Pair<object, PropertyInfo>,
        /// and casts it into T.
        /// </summary>
        private T GetAsNodeDefaultFunctor(T parent, object obj, PropertyInfo pI)
        {
            // The cast through object compiles for any T but throws InvalidCastException at
            // runtime unless T can hold a Pair<object, PropertyInfo>; forests with another T must
            // replace GetAsNodeFunctor.
            return (T)(object)new Pair<object, PropertyInfo>(obj, pI);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Used to retrieve a "recognizable" object from node T
        /// (e.g. a pair of an underlying project and the user invoked Click,
        /// which can be enumerated for plugable implementations of commands, etc.)
        /// </summary>
        public Functor<T, object> GetAsObjectFunctor 
        {
            get { return m_GetAsObjectFunctor; }
            // Replacing a functor affects only Children calls made afterwards; nodes already built
            // keep their shape.
            set { m_GetAsObjectFunctor = value; }
        }
        /// <summary>
        /// Used to build nodes, which are then extracted by GetAsObjectFunctor 
        /// when enumerated next time.
        /// </summary>
        public Functor<T, object, PropertyInfo, T> GetAsNodeFunctor 
        {
            get { return m_GetAsNodeFunctor; }
            set { m_GetAsNodeFunctor = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Default constructor which defines BindingFlags.Instance | BindingFlags.Public
        /// </summary>
        public ObjectPropertiesForest()
            : this(BindingFlags.Instance | BindingFlags.Public)
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ObjectPropertiesForest(BindingFlags bindingFlags)
        {
            m_BindingFlags = bindingFlags;
            // The defaults pair with each other: nodes built by the node functor are exactly the
            // ones the object functor refuses to descend into.
            m_GetAsObjectFunctor = new Functor<T, object>(GetAsObjectDefaultFunctor);
            m_GetAsNodeFunctor = new Functor<T, object, PropertyInfo, T>(GetAsNodeDefaultFunctor);
        }
        /// <summary>
        /// Children are the properties of the object returned by GetAsObjectFunctor for t,
        /// each turned into a T by the hook GetAsNodeFunctor.
        /// </summary>
        public override IEnumerable<T> Children(T t)
        {
            // A null object means t has no children, and an empty enumeration is returned instead
            // of null.
            object obj = m_GetAsObjectFunctor(t);
            if (obj != null)
            {
                // Properties are read once per Children call; with the default flags only public
                // instance properties appear, and no property values are read here.
                PropertyInfo[] pIs = obj.GetType().GetProperties(m_BindingFlags);
                // The node functor is applied as the enumeration is walked, so each walk builds
                // fresh nodes for the same properties.
                return new FunctorApplyEnumerable<PropertyInfo, T>
                    (
                        (pI) => m_GetAsNodeFunctor(t, obj, pI),
                        pIs
                    );
            }
            return new EmptyEnumerable<T>();
        }
        #endregion
    }
}
